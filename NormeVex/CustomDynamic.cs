/*
 * Stores every member in one dictionary, which dynamic member syntax and the IDictionary members
 * both reach, so a value set one way can be read the other. DeepCopy walks nested records and
 * lists recursively and builds new containers for them.
 */
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;

namespace NormeVex
{
    /// <summary>
    /// A record with members set and read by name, dynamically or as a dictionary. Reading a member
    /// that was never set throws, as on any other object.
    /// </summary>
    public class CustomDynamic : DynamicObject, IDictionary<string, object>
    {
        public IDictionary<string, object> BackingStore { get; } = new Dictionary<string, object>();

        /// <summary>
        /// A missing name gives false, which makes the runtime binder throw.
        /// </summary>
        public override bool TryGetMember(GetMemberBinder binder, out object result) => BackingStore.TryGetValue(binder.Name, out result);

        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            // Adds or overwrites; setting a member never fails.
            BackingStore[binder.Name] = value;
            return true;
        }

        /// <summary>
        /// Copies records, dictionaries and lists all the way down; other values are shared.
        /// </summary>
        public static dynamic DeepCopy(object source)
        {
            // The record case comes first, so any string-keyed dictionary, a CustomDynamic
            // included, comes back as a new CustomDynamic.
            switch (source)
            {
                case IDictionary<string, object> record:
                    var copy = new CustomDynamic();
                    foreach (var pair in record)
                        copy.Add(pair.Key, DeepCopy(pair.Value));
                    return copy;
                case string text:
                    return text;
                case IList list:
                    // Any IList, arrays included, comes back as a List<object>; an int[] {1, 2}
                    // becomes a List<object> holding 1 and 2.
                    return list.Cast<object>().Select(x => (object)DeepCopy(x)).ToList();
                default:
                    // Other values, such as numbers or class instances, are returned as they are,
                    // so both copies share them.
                    return source;
            }
        }

        /// <summary>
        /// A missing key reads as null.
        /// </summary>
        public object this[string key] { get => BackingStore.TryGetValue(key, out var value) ? value : null; set => BackingStore[key] = value; }
        /// <summary>
        /// These are live views of the dictionary, not snapshots.
        /// </summary>
        public ICollection<string> Keys => BackingStore.Keys;
        public ICollection<object> Values => BackingStore.Values;
        public int Count => BackingStore.Count;
        public bool IsReadOnly => false;
        /// <summary>
        /// Throws on a key already present, unlike the indexer, which overwrites.
        /// </summary>
        public void Add(string key, object value) => BackingStore.Add(key, value);
        public void Add(KeyValuePair<string, object> item) => BackingStore.Add(item);
        public void Clear() => BackingStore.Clear();
        public bool Contains(KeyValuePair<string, object> item) => BackingStore.Contains(item);
        public bool ContainsKey(string key) => BackingStore.ContainsKey(key);
        public void CopyTo(KeyValuePair<string, object>[] array, int arrayIndex) => BackingStore.CopyTo(array, arrayIndex);
        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => BackingStore.GetEnumerator();
        public bool Remove(string key) => BackingStore.Remove(key);
        public bool Remove(KeyValuePair<string, object> item) => BackingStore.Remove(item);
        public bool TryGetValue(string key, out object value) => BackingStore.TryGetValue(key, out value);
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
