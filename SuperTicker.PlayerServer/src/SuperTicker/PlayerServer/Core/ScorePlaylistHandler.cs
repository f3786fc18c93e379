/*
 * Supplies the SQL and parameters that a league-style handler uses to list the scores in one score
 * playlist: the playlist's name, the score rows with their league and both teams, and their
 * ordering. Each query binds the same @subtopicId placeholder.
 */
namespace SuperTicker.PlayerServer.Core
{
    internal class ScorePlaylistHandler : LeagueHandler
    {
        public ScorePlaylistHandler(InstanceData instance) : base( instance )
        {
        }

        protected override string GetTopicBroadcastNameCommand(NormeVex.SqlDataTools.DataInstance db)
        {
            return @"SELECT SQL_CALC_FOUND_ROWS T.name as broadcastName
								FROM score_playlist T
								WHERE T.ID=@subtopicId";
        }

        protected override System.Tuple<string, object>[] GetTopicBroadcastNameParameters(long subtopicId)
        {
            return new[]
            {
                // ReSharper disable once RedundantCast
                new System.Tuple<string, object>("@subtopicId", subtopicId)
            };
        }

        /// <summary>
        /// P is the playlist item alias joined in GetHandlerCommand, so this ordering works only
        /// with that query. Higher item priority comes first, then earlier game start, then score
        /// ID to break ties.
        /// </summary>
        protected override string GetOrderBy()
        {
            return string.Format("P.priority DESC, {0}.gameStart ASC, {1}.ID ASC", S, S);
        }

        protected override string GetHandlerCommand(InternalContentRequest contentRequest, NormeVex.SqlDataTools.DataInstance db)
        {
            // Every placeholder is filled with S, which is also the alias given to the score
            // table, so all score columns refer to one row. A score is listed only if it and its
            // league have output set and now() falls inside its on-air window. A NULL onairstart
            // or expires leaves that side of the window open.
            return string.Format(@"SELECT SQL_CALC_FOUND_ROWS {0}.ID as scoreId, {1}.gameStart as gameStart, {2}.status as status, {3}.gameState as gamestate, {4}.pregameReport as pregameReport, {5}.inprogressReport as inprogressReport, {6}.finalReport as finalReport,
						L.ID as lId, L.name as lName, L.code as lCode, L.logoID as lLogoId, L.sport as lType,
						V.ID as vId, V.name as vName, V.code as vCode, V.location as vLocation, V.logoID as vLogoId, {7}.vscore as vScore,
						H.ID as hId, H.name as hName, H.code as hCode, H.location as hLocation, H.logoID as hLogoId, {8}.hscore as hScore
						FROM score {9}, league L, team V, team H, score_playlist_item P
						WHERE {10}.ID = P.scoreID
						AND L.ID = {11}.leagueID
						AND P.playlistId = @subtopicId
						AND V.ID = {12}.vteamID AND H.ID = {13}.hteamID
						AND {14}.output
						AND L.output
						AND ({15}.onairstart IS NULL OR {16}.onairstart <= now())
						AND ({17}.expires IS NULL OR {18}.expires >= now())", S, S, 
                        S, S, S, S, S, S, S, S, S, S, S, S, S, S, S, S, S);
        }

        /// <summary>
        /// The request's SubtopicId is the playlist ID that the handler query matches against
        /// P.playlistId.
        /// </summary>
        protected override System.Tuple<string, object>[] GetParameters(InternalContentRequest contentRequest)
        {
            return new[]
            {
                // ReSharper disable once RedundantCast
                new System.Tuple<string, object>("@subtopicId", contentRequest.SubtopicId)
            };
        }
    }
}
