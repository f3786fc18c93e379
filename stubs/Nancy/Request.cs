// Stand-in for the Nancy web framework: the request, its URL and its query values.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using System.IO;

namespace Nancy
{
    public class Url
    {
        public string Scheme { get; set; }
        public string HostName { get; set; }
        public int Port { get; set; }
        /// <summary>The host's base path, without a trailing slash ("" at the root).</summary>
        public string BasePath { get; set; }
        /// <summary>The path below the base path.</summary>
        public string Path { get; set; }
        public string Query { get; set; }

        public string SiteBase => $"{Scheme}://{HostName}:{Port}";

        public override string ToString() => SiteBase + BasePath + Path + Query;

        public static implicit operator string(Url url) => url?.ToString();
    }

    public class Request
    {
        /// <summary>
        /// No argument is checked here: an empty method is accepted, and a null url fails only when
        /// its query is read. Nancy's constructor throws argument exceptions for both.
        /// </summary>
        public Request(string method, Url url, Stream body)
        {
            Method = method;
            Url = url;
            Body = body;
            Query = DynamicDictionary.FromQueryString(url.Query);
        }

        public string Method { get; }
        public Url Url { get; }
        public string Path => Url.Path;
        /// <summary>The request body, seekable.</summary>
        public Stream Body { get; }
        public dynamic Query { get; }
    }

    /// <summary>
    /// Values by name, read as members or by index; a missing name gives a value equal to null.
    /// Names are case-insensitive.
    /// </summary>
    public class DynamicDictionary : DynamicObject, IDictionary<string, object>
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        internal static DynamicDictionary FromQueryString(string query)
        {
            var result = new DynamicDictionary();
            var parsed = System.Web.HttpUtility.ParseQueryString(query ?? "");
            foreach (string key in parsed)
                if (key != null)
                    result[key] = parsed[key];
            return result;
        }

        public dynamic this[string name]
        {
            get => values.TryGetValue(name, out var value) ? value : new DynamicDictionaryValue(null);
            set => values[name] = value is DynamicDictionaryValue ? value : new DynamicDictionaryValue(value);
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            result = this[binder.Name];
            return true;
        }

        public void Add(string key, object value) => this[key] = value;

        object IDictionary<string, object>.this[string key] { get => this[key]; set => this[key] = value; }
        public ICollection<string> Keys => values.Keys;
        public ICollection<object> Values => values.Values;
        public int Count => values.Count;
        public bool IsReadOnly => false;
        public bool ContainsKey(string key) => values.ContainsKey(key);
        public bool Remove(string key) => values.Remove(key);
        public bool TryGetValue(string key, out object value) => values.TryGetValue(key, out value);
        public void Add(KeyValuePair<string, object> item) => Add(item.Key, item.Value);
        public void Clear() => values.Clear();
        public bool Contains(KeyValuePair<string, object> item) => ((IDictionary<string, object>)values).Contains(item);
        public void CopyTo(KeyValuePair<string, object>[] array, int arrayIndex) => ((IDictionary<string, object>)values).CopyTo(array, arrayIndex);
        public bool Remove(KeyValuePair<string, object> item) => ((IDictionary<string, object>)values).Remove(item);
        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => values.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// One value of a DynamicDictionary: equal to null when missing, and converting to the usual
    /// types (a missing value gives the type's default, or null for nullable types).
    /// </summary>
    public class DynamicDictionaryValue : DynamicObject
    {
        public DynamicDictionaryValue(object value)
        {
            Value = value;
        }

        public object Value { get; }

        private string Text => Convert.ToString(Value, CultureInfo.InvariantCulture);

        public override string ToString() => Text ?? "";

        public override bool Equals(object obj) => obj is DynamicDictionaryValue other ? Equals(Value, other.Value) : obj == null ? Value == null : Text == Convert.ToString(obj, CultureInfo.InvariantCulture);

        public override int GetHashCode() => Value?.GetHashCode() ?? 0;

        public static bool operator ==(DynamicDictionaryValue value, object other) => value?.Value == null ? other == null || (other as DynamicDictionaryValue)?.Value == null : value.Equals(other);

        public static bool operator !=(DynamicDictionaryValue value, object other) => !(value == other);

        public static implicit operator string(DynamicDictionaryValue value) => value?.Value == null ? null : value.Text;

        /// <summary>
        /// Text that is not a number makes these numeric conversions throw a FormatException in
        /// this stub, while Nancy's DynamicDictionaryValue gives the type's default for it.
        /// </summary>
        public static implicit operator long?(DynamicDictionaryValue value) => value?.Value == null ? (long?)null : Convert.ToInt64(value.Value, CultureInfo.InvariantCulture);

        public static implicit operator long(DynamicDictionaryValue value) => ((long?)value).GetValueOrDefault();

        public static implicit operator int?(DynamicDictionaryValue value) => value?.Value == null ? (int?)null : Convert.ToInt32(value.Value, CultureInfo.InvariantCulture);

        public static implicit operator int(DynamicDictionaryValue value) => ((int?)value).GetValueOrDefault();

        public static implicit operator DateTime(DynamicDictionaryValue value) => value?.Value == null ? default : Convert.ToDateTime(value.Value, CultureInfo.InvariantCulture);
    }
}
