using System;
using System.IO;

namespace NormeVex
{
    /// <summary>
    /// Byte arrays kept as files in a folder named after the index; a file's write time is the
    /// time the item was cached.
    /// </summary>
    public class FileCache
    {
        private string folder;
        private readonly object cacheLock = new object();

        /// <summary>
        /// Opens the cache at folder/indexName and drops the items cached before olderThan.
        /// </summary>
        public void Rebuild(string folder, string indexName, DateTime olderThan)
        {
            lock (cacheLock)
            {
                this.folder = Path.Combine(folder, indexName);
                Directory.CreateDirectory(this.folder);
                foreach (var file in Directory.GetFiles(this.folder))
                    if (File.GetLastWriteTime(file) < olderThan)
                        File.Delete(file);
            }
        }

        private string ItemPath(string key) => Path.Combine(folder, Uri.EscapeDataString(key));

        /// <summary>
        /// Gives the item when it was cached no earlier than timestamp.
        /// </summary>
        public bool TryGetItem(string key, DateTime timestamp, out byte[] data)
        {
            data = null;
            lock (cacheLock)
            {
                var path = ItemPath(key);
                if (!File.Exists(path) || File.GetLastWriteTime(path) < timestamp)
                    return false;
                data = File.ReadAllBytes(path);
                return true;
            }
        }

        public void Add(string key, byte[] data)
        {
            if (data == null)
                return;
            lock (cacheLock)
                File.WriteAllBytes(ItemPath(key), data);
        }
    }
}
