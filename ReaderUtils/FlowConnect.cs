using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace ReaderUtils
{
    /// <summary>
    /// Client of the Flow server, which hands out the preferences (database location, name, port).
    /// GET {url}/preferences answers one "key=value" line per preference.
    /// </summary>
    public class FlowConnect
    {
        private readonly string url;

        public FlowConnect(string url)
        {
            this.url = url;
        }

        /// <summary>
        /// The server's preferences; empty when the URL is not set or does not answer.
        /// </summary>
        public FlowPreferences GetPreferences()
        {
            var preferences = new FlowPreferences();
            if (string.IsNullOrWhiteSpace(url))
                return preferences;
            try
            {
                using (var client = new WebClient())
                using (var reader = new StringReader(client.DownloadString(url.TrimEnd('/') + "/preferences")))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        var split = line.IndexOf('=');
                        if (split > 0)
                            preferences.Values[line.Substring(0, split).Trim()] = line.Substring(split + 1).Trim();
                    }
                }
            }
            catch (Exception ex) when (ex is WebException || ex is UriFormatException || ex is ArgumentException)
            {
            }
            return preferences;
        }
    }

    public class FlowPreferences
    {
        internal Dictionary<string, string> Values { get; } = new Dictionary<string, string>();

        /// <summary>
        /// The preference's value, or "" when it is missing.
        /// </summary>
        public string GetValue(string key)
        {
            return Values.TryGetValue(key, out var value) ? value : "";
        }
    }
}
