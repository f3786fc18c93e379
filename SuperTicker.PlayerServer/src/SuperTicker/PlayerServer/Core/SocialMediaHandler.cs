/*
 * Base for social media handlers that caps how many items a topic returns. The cap is the smaller
 * of the configured limit and the broadcastCount column of the topic's row.
 */
using System;
using NormeVex.SqlDataTools;

namespace SuperTicker.PlayerServer.Core
{
    internal abstract class SocialMediaHandler : BaseHandler
    {
        private readonly string _topicTable;

        protected SocialMediaHandler(InstanceData instance, string topic) : base(instance)
        {
            // For topic "news", the count is read from the table news_topic.
            _topicTable = $"{topic}_topic";
        }

        protected override int? MaxPerTopic(InternalContentRequest contentRequest, NormeVex.SqlDataTools.DataInstance db = null)
        {
            var configCount = base.MaxPerTopic(contentRequest, db);

            var topicBroadcastCountQuery = 
                $@"SELECT broadcastCount " +
                $@"FROM {_topicTable} T " +
                $@"WHERE T.ID = @subtopicId";
            // With no db, the count stays null, so only the configured limit applies.
            var brightCoveBroadcastCount =
                (int?)db?.QueryValue(topicBroadcastCountQuery, "@subtopicId", contentRequest.SubtopicId, 0);
            if(configCount == null && brightCoveBroadcastCount == null)
                return null;
            if (brightCoveBroadcastCount == null)
                // ReSharper disable once PossibleInvalidOperationException
                return configCount.Value;
            // When both values are present, a config of 10 and a count of 4 give 4. When only the
            // count is present, it is returned unchanged.
            return configCount != null ? Math.Min(brightCoveBroadcastCount.Value, configCount.Value) : brightCoveBroadcastCount;
        }
    }
}
