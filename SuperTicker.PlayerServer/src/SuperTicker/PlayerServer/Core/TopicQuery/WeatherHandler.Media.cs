/*
 * Builds a dynamic media record for one weather file, pairing the path a client would use with the
 * plain file name.
 */
using NormeVex;
using NormeVex.SqlDataTools;
using SuperTicker.PlayerServer.BLL;
using LSData.DataInstanceManager;
using Nancy;
using Nancy.Extensions;
using System.ServiceModel.Syndication;
using LSData.DataInstanceAgent;
using LSData;
using System.ServiceModel.Channels;
using static LSData.DataInstanceAgent.InstanceTopicQuery;
using TopicSubscriber;
using static SuperTicker.PlayerServer.Core.ScheduleDetailJson;
namespace SuperTicker.PlayerServer.Core.TopicQuery
{
    partial class WeatherHandler : BaseHandler
    {
        private object GetWeatherMedia(Request request, long id, string type, string projectPath, string filename)
        {
            dynamic media = new CustomDynamic();
            media.id = id;
            media.type = type;
            // The value from GetClientPathFormat serves as a composite format string, so filename
            // fills its {0} item, while local keeps the bare filename.
            media.path = string.Format(GetClientPathFormat(request, projectPath), filename);
            media.local = filename;

            return media;
        }
    }
}
