using System.IO;
using System.Xml.Serialization;

namespace NormeVex
{
    /// <summary>
    /// Reads and writes settings as XML files.
    /// </summary>
    public static class SettingsManager<T> where T : new()
    {
        private static readonly XmlSerializer serializer = new XmlSerializer(typeof(T));

        /// <summary>
        /// A missing file gives new settings, saved there first when createIfMissing is set.
        /// </summary>
        public static T LoadSettings(string file, bool createIfMissing)
        {
            if (!File.Exists(file))
            {
                var settings = new T();
                if (createIfMissing)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(file));
                    SaveSettings(settings, file);
                }
                return settings;
            }
            using (var stream = File.OpenRead(file))
                return (T)serializer.Deserialize(stream);
        }

        public static bool SaveSettings(T settings, string file)
        {
            using (var stream = File.Create(file))
                serializer.Serialize(stream, settings);
            return true;
        }
    }
}
