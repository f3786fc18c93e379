using NormeVex.SqlDataTools;
using System;

namespace SuperTicker.PlayerServer.Core
{
    /// <summary>
    /// Treats a story playlist as a subtopic, so the subtopic id passed to every query is the
    /// playlist ID rather than a topic ID.
    /// </summary>
    internal class StoryPlaylistHandler : StoryHandler
    {
        // Constructor
        public StoryPlaylistHandler(InstanceData instance) : base(instance) { }

        /// <summary>Supplies the command getting the broadcast name of the subtopic</summary>
        /// <param name="db">The data connection</param>
        /// <returns>The broadcast name command</returns>
        protected override string GetTopicBroadcastNameCommand(DataInstance db)
        {
            return
            @"SELECT SQL_CALC_FOUND_ROWS T.name as broadcastName
										FROM story_playlist T
										WHERE T.ID=@subtopicId";
        }

        /// <summary>Supplies the parameters for the topic query for broadcast name</summary>
        /// <param name="subtopicId">The subtopic id</param>
        /// <returns>The list of parameters</returns>
        protected override Tuple<string, object>[] GetTopicBroadcastNameParameters(long subtopicId)
        {
            return new Tuple<string, object>[] { new Tuple<string, object>("@subtopicId", subtopicId) };
        }

        /// <summary>Describes the order by clause by which the stories are introduced</summary>
        /// <returns>The order by clause</returns>
        protected override string GetOrderBy()
        {
            // Sorts by playlist priority first, with playlist ID breaking ties so stories from one
            // playlist stay together, then by story priority and story ID for a stable order.
            return string.Format("P.priority DESC, P.ID, {0}.priority DESC, {1}.ID", S, S);
        }

        // Command for determining the content
        protected override string GetHandlerCommand(InternalContentRequest contentRequest, DataInstance db)
        {
            // A story is included only when its output flag is set, its on-air start is null or
            // already past, and its expiry is null or not yet reached. The left join keeps stories
            // that have no alert type, leaving alertName and alertCode null.
            return string.Format(
            @"SELECT SQL_CALC_FOUND_ROWS PP.name as subtopic, {0}.ID as storyId, {1}.storyText as storyText, {2}.header as header, A.broadcastName as alertName, A.code as alertCode
										FROM story {3}
										LEFT JOIN story_alert_type A ON A.ID={4}.alertID
										INNER JOIN story_playlist_item P ON P.playlistID=@subtopicId AND {5}.ID=P.storyID
										INNER JOIN story_playlist PP ON PP.ID=@subtopicId
										WHERE {6}.output
										AND ({7}.onairstart IS NULL OR {8}.onairstart <= now())
										AND ({9}.expires IS NULL OR {10}.expires>=now())",
            S, S, S, S, S, S, S, S, S, S, S);
        }

    }
}
