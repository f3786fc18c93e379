using System;
using System.Collections.Specialized;
using System.Net;
using System.Text;

namespace ReaderUtils
{
    public static class ContentGroups
    {
        /// <summary>
        /// Asks the Flow server whether the user and password are valid: POST {url}/validate with
        /// the form fields user and password answers "true" or "false".
        /// </summary>
        public static bool ValidateFlowCredentials(string url, string user, string password)
        {
            if (string.IsNullOrWhiteSpace(url))
                return false;
            try
            {
                using (var client = new WebClient())
                {
                    var answer = client.UploadValues(url.TrimEnd('/') + "/validate", new NameValueCollection { { "user", user ?? "" }, { "password", password ?? "" } });
                    return Encoding.UTF8.GetString(answer).Trim() == "true";
                }
            }
            catch (Exception ex) when (ex is WebException || ex is UriFormatException || ex is ArgumentException)
            {
                return false;
            }
        }
    }
}
