/*
 * Builds a dynamic media record for a weather item, pairing the id and type with a client path
 * built from the request, project path and filename.
 */
using NormeVex;
using NormeVex.SqlDataTools;
using Nancy;
using Nancy.Responses;
using Newtonsoft.Json.Linq;

namespace SuperTicker.PlayerServer.Core
{
    internal partial class WeatherHandler : BaseHandler
    {
        private static dynamic GetWeatherMedia(Request request, long id, string type, string projectPath, string filename)
        {
            dynamic data = new CustomDynamic();

            data.id = id;
            data.type = type;
            // The filename fills any placeholders in the format string that GetClientPathFormat
            // returns, while local keeps the bare filename.
            data.path = string.Format(GetClientPathFormat(request, projectPath), filename);
            data.local = filename;

            return data;
        }
    }
}
