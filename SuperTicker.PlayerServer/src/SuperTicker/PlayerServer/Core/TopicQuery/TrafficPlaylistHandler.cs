/*
 * Supplies the base TrafficHandler with the topic name and the MySQL query that returns one page
 * of traffic entries from a single traffic playlist.
 */
namespace SuperTicker.PlayerServer.Core.TopicQuery
{
    internal class TrafficPlaylistHandler : TrafficHandler
    {
        public TrafficPlaylistHandler(InstanceData instance) : base(instance)
        {
        }

        protected override string Topic => "traffic";

        protected override string GetCommand(InternalContentRequest contentRequest)
        {
            // Rows are traffic entries listed in playlist @subtopicId, highest item priority
            // first, with the playlist name returned as subtopic; the LEFT JOIN keeps entries that
            // have no type, with a null type. SQL_CALC_FOUND_ROWS lets a following FOUND_ROWS()
            // report the total before LIMIT, which takes the start and count from the request.
            return
                $"SELECT SQL_CALC_FOUND_ROWS R.ID, R.roadName, R.roadIconName, R.placeName, R.currentDriveTime, R.normalDriveTime, T.name as type, R.updateText, R.route, P.name as subtopic\r\n" +
                $"\t                                    FROM traffic R\r\n" +
                $"                                        INNER JOIN traffic_playlist_item I ON I.playlistID=@subtopicId\r\n" +
                $"                                        INNER JOIN traffic_playlist P ON P.ID=@subtopicId\r\n" +
                $"                                        LEFT JOIN traffic_type T ON R.typeID=T.ID\r\n" +
                $"                                        WHERE R.ID=I.trafficID\r\n" +
                $"                                        ORDER BY I.priority DESC\r\n" +
                $"                                        LIMIT {StartParameter(contentRequest)},{CountParameter(contentRequest)}";
        }
    }
}
