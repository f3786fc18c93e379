// Stand-in for the Nancy web framework: responses, status codes and the helpers around them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Nancy
{
    /// <summary>
    /// Only these four codes are defined here, while Nancy's HttpStatusCode lists the standard HTTP
    /// status codes.
    /// </summary>
    public enum HttpStatusCode
    {
        OK = 200,
        NoContent = 204,
        NotFound = 404,
        InternalServerError = 500,
    }

    public class Response
    {
        public static readonly Action<Stream> NoBody = stream => { };

        public HttpStatusCode StatusCode { get; set; } = HttpStatusCode.OK;
        public string ContentType { get; set; } = "text/html";
        public string ReasonPhrase { get; set; }
        public IDictionary<string, string> Headers { get; set; } = new Dictionary<string, string>();
        /// <summary>Writes the body.</summary>
        public Action<Stream> Contents { get; set; } = NoBody;

        public static implicit operator Response(string body) => new Response
        {
            Contents = stream =>
            {
                var bytes = Encoding.UTF8.GetBytes(body ?? "");
                stream.Write(bytes, 0, bytes.Length);
            }
        };

        public static implicit operator Response(Action<Stream> contents) => new Response { Contents = contents };
    }

    public static class ResponseExtensions
    {
        /// <summary>Sends the body as a download with that file name (and content type, when given).</summary>
        public static Response AsAttachment(this Response response, string fileName, string contentType)
        {
            response.Headers["Content-Disposition"] = "attachment; filename=" + fileName;
            if (contentType != null)
                response.ContentType = contentType;
            return response;
        }
    }

    public static class MimeTypes
    {
        public static string GetMimeType(string fileName) => System.Web.MimeMapping.GetMimeMapping(fileName);
    }
}

namespace Nancy.Responses
{
    public class StreamResponse : Response
    {
        public StreamResponse(Func<Stream> source, string contentType)
        {
            ContentType = contentType;
            Contents = stream =>
            {
                using (var input = source())
                    input.CopyTo(stream);
            };
        }
    }
}

namespace Nancy.Helpers
{
    public static class HttpUtility
    {
        public static string UrlEncode(string text) => System.Web.HttpUtility.UrlEncode(text);
        public static string UrlDecode(string text) => System.Web.HttpUtility.UrlDecode(text);
        public static string HtmlDecode(string text) => System.Web.HttpUtility.HtmlDecode(text);
    }
}
