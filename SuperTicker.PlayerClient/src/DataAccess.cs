/*
 * Fetches and posts data over HTTP for the player client. Relative URLs are turned into full
 * addresses built from the graphic settings, which are read through a delegate on each call. Query
 * and Post resolve the URL, then hand off to AbsoluteQuery or AbsolutePost. AbsoluteQuery calls
 * Get and picks a reader by the response content type. Caught request failures are logged through
 * ErrorLog and come back as null or false rather than being thrown.
 */
using BLSoft;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Net;

namespace SuperTicker.PlayerClient
{
    public class DataAccess : ClientAPI.IDataAccess
    {
        /// <summary>
        /// The delegate is invoked on every relative request, so changes to host, port or endpoint
        /// apply to the next call without building a new instance.
        /// </summary>
        private Func<ClientAPI.IGraphicSettings> ReadSettings;

        static DataAccess()
        {
            // The default proxy is process-wide, so nulling it also affects requests made
            // elsewhere that rely on the default.
            WebRequest.DefaultWebProxy = null;
        }

        public DataAccess(Func<ClientAPI.IGraphicSettings> readSettings)
        {
            ReadSettings = readSettings;
        }
        public static bool IsAbsoluteUrl(string url)
        {
            Uri result;
            return Uri.TryCreate(url, UriKind.Absolute, out result);
        }

        public virtual dynamic Query(string url)
        {
            if (!IsAbsoluteUrl(url))
            {
                var settings = ReadSettings();
                url = $"http://{settings.CustomDataHost}:{settings.CustomDataPort}/{settings.CustomDataEndpoint}/{url}";
            }

            return AbsoluteQuery(url);
        }

        public virtual bool Post(string url, dynamic contents)
        {
            if (!IsAbsoluteUrl(url))
            {
                var settings = ReadSettings();
                url = $"http://{settings.CustomDataHost}:{settings.CustomDataPort}/{settings.CustomDataEndpoint}/{url}";
            }

            // Serializing null contents yields the text "null", which is non-empty, so it is still
            // posted.
            string body = JsonConvert.SerializeObject(contents, Newtonsoft.Json.Formatting.Indented);
            return AbsolutePost(url, body);
        }

        private dynamic AbsoluteQuery(string url)
        {
            // Get returns null on failure, and a using block accepts a null resource.
            using (WebResponse response = Get(url))
            {
                if (response != null)
                {
                    // Content types are compared without their parameters, so
                    // "application/json; charset=utf-8" reads as JSON.
                    var contentType = response.ContentType.Split(';')[0].Trim();
                    // The result type depends on the content type: an ExpandoObject for JSON, a
                    // byte array for binary, image and video, a string for plain text, and null
                    // for HTML or anything unrecognized.
                    if (contentType == "application/json")
                        return JsonConvert.DeserializeObject<ExpandoObject>(ReadResponse(response), new JsonSerializerSettings() { ContractResolver = new CamelCasePropertyNamesContractResolver(), Formatting = Newtonsoft.Json.Formatting.Indented });
                    else if (contentType == "application/octet-stream" || contentType.StartsWith("image/") || contentType.StartsWith("video/"))
                        return ReadBinaryResponse(response);
                    else if (contentType == "text/plain")
                        return ReadResponse(response);
                    else if (contentType == "text/html")
                        return null;
                }
            }

            return null;
        }

        public static WebResponse Get(string uri, string userName = null, string password = null)
        {
            try
            {
                ErrorLog.Log(ErrorLogType.Info, $"GET {uri}");
                WebRequest webRequest = WebRequest.Create(uri);

                if (userName != null || password != null)
                    webRequest.Credentials = new NetworkCredential(userName, password);

                webRequest.Method = "GET";

                // WebRequest.GetResponse throws for HTTP error statuses, so those end in the catch
                // and return null. The caller must dispose the response.
                return webRequest.GetResponse();
            }
            catch (Exception ex)
            {
                ErrorLog.Log("DataAccess.Get", ex);
            }

            return null;
        }

        private static bool AbsolutePost(string uri, string body, string userName = null, string password = null)
        {
            try
            {
                ErrorLog.Log(ErrorLogType.Info, $"POST {uri}");
                WebRequest webRequest = WebRequest.Create(uri);

                // With an empty body the method stays at its default and nothing is sent. The
                // result still depends on the status code.
                if (!string.IsNullOrEmpty(body))
                {
                    byte[] byteArray = System.Text.Encoding.UTF8.GetBytes(body);

                    webRequest.Method = "POST";
                    webRequest.ContentType = "application/json";
                    webRequest.ContentLength = byteArray.Length;

                    using (Stream dataStream = webRequest.GetRequestStream())
                        dataStream.Write(byteArray, 0, byteArray.Length);
                }

                if (userName != null || password != null)
                    webRequest.Credentials = new NetworkCredential(userName, password);

                // Only status 200 counts as success, so 201 or 204 return false.
                using (var response = (HttpWebResponse)webRequest.GetResponse())
                    return response.StatusCode == HttpStatusCode.OK;
            }
            catch (Exception ex)
            {
                ErrorLog.Log("DataAccess.Post", ex);
            }
            return false;
        }

        public static string ReadResponse(WebResponse response)
        {
            // A null response reads as an empty string rather than throwing.
            if (response == null)
                return string.Empty;

            string result = null;

            // Disposing the reader also closes the response stream.
            using (var streamReader = new StreamReader(response.GetResponseStream()))
            {
                result = streamReader.ReadToEnd();
            }

            return result;
        }

        public static byte[] ReadBinaryResponse(WebResponse response)
        {
            try
            {
                Stream stream = response.GetResponseStream();
                List<byte> allBytes = new List<byte>();
                byte[] buffer = new byte[4096];
                // Starting at -1 guarantees the loop runs at least once. It stops when Read
                // returns 0, so a 5000-byte body takes several reads of at most 4096 bytes each,
                // followed by a final read of 0.
                int bytesRead = -1;

                while (stream.CanRead && bytesRead != 0)
                {
                    bytesRead = stream.Read(buffer, 0, buffer.Length);
                    allBytes.AddRange(ClientAPI.ContentManager.SubArray(buffer, 0, bytesRead));
                }

                return allBytes.ToArray();
            }
            catch (Exception ex)
            {
                // The exception is swallowed after logging the response URI, and the caller
                // receives null instead of partial data.
                ErrorLog.Log(ErrorLogType.NetworkNotice, $"Unable to download image from {response.ResponseUri}: {ex.Message}");
                return null;
            }
        }
    }
}
