/*
 * Builds a paged MySQL query that lists the scores of one league, each with its league and its
 * visiting and home teams, and binds the league ID from the request's subtopic. The paging offset
 * and count come from base-class helpers and are written into the SQL text.
 */
using System;

namespace SuperTicker.PlayerServer.Core.TopicQuery {
    partial class LeagueHandler : BaseHandler {
        public LeagueHandler(InstanceData instance) : base(instance) {
        }

        protected override string Topic => "score";

        protected override string GetCommand(InternalContentRequest contentRequest) {
            // A score is listed only if its output flag is set and now falls within its on-air
            // start and expiry, where a null bound means open-ended. Ordering by start time, then
            // ID, keeps pages stable when games start together. SQL_CALC_FOUND_ROWS lets MySQL
            // report the total match count beyond LIMIT.
            return String.Format(@"SELECT SQL_CALC_FOUND_ROWS S.ID as scoreId, S.gameStart as gameStart, S.status as status, S.gameState as gamestate, S.pregameReport as pregameReport, S.inprogressReport as inprogressReport, S.finalReport as finalReport,
                                        L.ID as groupid, L.ID as lId, L.name as lName, L.code as lCode, L.logoID as lLogoId, L.sport as lType,
                                        V.ID as vId, V.name as vName, V.code as vCode, V.location as vLocation, V.logoID as vLogoId, S.vscore as vScore,
                                        H.ID as hId, H.name as hName, H.code as hCode, H.location as hLocation, H.logoID as hLogoId, S.hscore as hScore
                                        FROM score S
                                        LEFT JOIN league L on L.ID=@leagueId
                                        LEFT JOIN team V on V.ID=S.vteamID
                                        LEFT JOIN team H on H.ID=S.hteamID
                                        WHERE S.leagueID = @leagueId
                                        AND S.output
                                        AND (S.onairstart IS NULL OR S.onairstart <= now())
                                        AND (S.expires IS NULL OR S.expires >= now())
                                        ORDER BY S.gameStart, S.ID
                                        LIMIT {0},{1}", StartParameter(contentRequest), CountParameter(contentRequest));
        }

        protected override Tuple<string, object>[] GetParameters(InternalContentRequest contentRequest) {
            // This one parameter fills both @leagueId uses: the league join and the WHERE filter.
            return new[] {new Tuple<string, object>("@leagueId", contentRequest.SubtopicId), };
        }
    }
}
