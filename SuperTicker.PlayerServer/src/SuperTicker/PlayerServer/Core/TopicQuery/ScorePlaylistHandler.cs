/*
 * Builds the query for the "score" topic, which returns one page of scores from a single playlist,
 * each joined to its league and to its visiting and home teams. The three overrides supply
 * LeagueHandler with the topic name, the command text and the bind parameters. Only the paging
 * values are formatted into the text; the playlist id is bound as @subtopicId.
 */
using System;

namespace SuperTicker.PlayerServer.Core.TopicQuery
{
    class ScorePlaylistHandler : LeagueHandler
    {
        public ScorePlaylistHandler(InstanceData instance) : base(instance)
        {
        }
        protected override string Topic
        {
            get
            {
                return "score";
            }
        }
        /// <summary>
        /// A score is returned only if both the score and its league are flagged for output and
        /// now() falls inside the optional on-air/expiry window, where NULL means unbounded. Higher
        /// playlist priority sorts first, and gameStart then ID break ties so that paging stays
        /// stable. MySQL's LIMIT takes the offset and then the count, and SQL_CALC_FOUND_ROWS lets
        /// the unpaged total be read afterwards.
        /// </summary>
        protected override string GetCommand(InternalContentRequest contentRequest)
        {
            return string.Format(@"SELECT SQL_CALC_FOUND_ROWS S.ID as scoreId, S.gameStart as gameStart, S.status as status, S.gameState as gamestate, S.pregameReport as pregameReport, S.inprogressReport as inprogressReport, S.finalReport as finalReport,
                                        L.ID as lId, L.name as lName, L.code as lCode, L.logoID as lLogoId,
                                        V.ID as vId, V.name as vName, V.code as vCode, V.location as vLocation, V.logoID as vLogoId, S.vscore as vScore,
                                        H.ID as hId, H.name as hName, H.code as hCode, H.location as hLocation, H.logoID as hLogoId, S.hscore as hScore
                                        FROM score S, league L, team V, team H, score_playlist_item P
                                        WHERE S.ID = P.scoreID
                                        AND L.ID = S.leagueID
                                        AND P.playlistId = @subtopicId
                                        AND V.ID = S.vteamID AND H.ID = S.hteamID
                                        AND S.output
                                        AND L.output
                                        AND (S.onairstart IS NULL OR S.onairstart <= now())
                                        AND (S.expires IS NULL OR S.expires >= now())
                                        ORDER BY P.priority DESC, S.gameStart ASC, S.ID ASC LIMIT {0},{1}", StartParameter(contentRequest), CountParameter(contentRequest));
        }

        protected override Tuple<string, object>[] GetParameters(InternalContentRequest contentRequest)
        {
            return new Tuple<string, object>[]
                {
                    new Tuple<string, object>("@subtopicId", contentRequest.SubtopicId)
                };
        }
    }
}
