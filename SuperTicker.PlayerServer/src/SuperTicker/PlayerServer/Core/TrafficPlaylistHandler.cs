/*
 * Supplies the MySQL text and parameters for traffic playlists: a lookup of a playlist's name by
 * ID, and a listing of the traffic entries in that playlist with road, drive-time and type
 * details, ordered by item priority.
 */
using ReaderUtils;
using NormeVex.SqlDataTools;
using System;

namespace SuperTicker.PlayerServer.Core
{
    class TrafficPlaylistHandler : TrafficHandler
    {
        public TrafficPlaylistHandler(InstanceData instance) : base(instance) { }

        protected override string GetTopicBroadcastNameCommand(DataInstance db)
        {
            // The playlist name is returned under the column alias broadcastName.
            return @"SELECT SQL_CALC_FOUND_ROWS T.name as broadcastName
										FROM traffic_playlist T
										WHERE T.ID=@subtopicId";
        }

        protected override Tuple<string, object>[] GetTopicBroadcastNameParameters(long subtopicId)
        {
            return new Tuple<string, object>[]
            {
                new Tuple<string, object>("@subtopicId",subtopicId)
            };
        }

        protected override string GetOrderBy()
        {
            // Highest-priority items come first.
            return "I.priority DESC";
        }

        protected override string GetHandlerCommand(InternalContentRequest contentRequest, DataInstance db)
        {
            // The same R fills all eleven placeholders, acting as the traffic table's alias and
            // every column prefix; the WHERE ties each traffic row to an item of playlist
            // @subtopicId, while the LEFT JOIN keeps rows lacking a type.
            return String.Format(@"SELECT SQL_CALC_FOUND_ROWS {0}.ID, {1}.roadName, {2}.roadIconName, {3}.placeName, {4}.currentDriveTime, {5}.normalDriveTime, T.name as type, {6}.updateText, {7}.route, P.name as subtopic
										FROM traffic {8}
										INNER JOIN traffic_playlist_item I ON I.playlistID=@subtopicId
										INNER JOIN traffic_playlist P ON P.ID=@subtopicId
										LEFT JOIN traffic_type T ON {9}.typeID=T.ID
										WHERE {10}.ID=I.trafficID",R,R,R,R,R,R,R,R,R,R,R);
        }
    }
}
