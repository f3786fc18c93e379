using System.IO;
using System.Net;

namespace NormeVex
{
    /// <summary>
    /// Downloads a URL's content.
    /// </summary>
    public static class ImageLoader
    {
        public static byte[] LoadUrlToByteArray(string url)
        {
            return LoadUrlToByteArray(url, null, null, out _);
        }

        /// <summary>
        /// Credentials and proxy are used when given; mimeType gets the answer's content type.
        /// </summary>
        public static byte[] LoadUrlToByteArray(string url, ICredentials credentials, IWebProxy proxy, out string mimeType)
        {
            var request = WebRequest.Create(url);
            if (credentials != null)
                request.Credentials = credentials;
            if (proxy != null)
                request.Proxy = proxy;
            using (var response = request.GetResponse())
            using (var stream = response.GetResponseStream())
            using (var memory = new MemoryStream())
            {
                mimeType = response.ContentType;
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }
    }
}
