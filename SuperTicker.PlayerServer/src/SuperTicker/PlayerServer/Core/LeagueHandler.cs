/*
 * Supplies the SQL and bound parameters for a league's score feed by overriding the base handler's
 * hooks. One query looks up a league's code by ID. The other lists that league's currently visible
 * score rows, joined with the league and both teams, ordered by game start and then ID.
 */
using NormeVex.SqlDataTools;
using System;

namespace SuperTicker.PlayerServer.Core
{
    internal partial class LeagueHandler : BaseHandler
    {
        public LeagueHandler(InstanceData instance) : base(instance) { }
        public override string Topic { get { return "score"; } }
        protected override string IdTableShorthand { get { return "S"; } }
        /// <summary>
        /// Every numbered placeholder in the score query is filled with this alias, so the same "S"
        /// names the score table throughout.
        /// </summary>
        protected string S { get { return IdTableShorthand; } }
        protected override string GetTopicBroadcastNameCommand(DataInstance db)
        {
            // The parameter name @subtopicId here must match the name bound in
            // GetTopicBroadcastNameParameters.
            return $@"SELECT SQL_CALC_FOUND_ROWS L.code as broadcastName
										FROM league L
										WHERE L.ID=@subtopicId";
        }
        protected override Tuple<string, object>[] GetTopicBroadcastNameParameters(long subtopicId)
        {
            return new Tuple<string, object>[]
            {
                new Tuple<string, object>("@subtopicId", subtopicId),
            };
        }

        protected override string GetOrderBy()
        {
            // Produces "S.gameStart, S.ID", where ID breaks ties so rows with equal start times
            // keep a stable order.
            return string.Format("{0}.gameStart, {1}.ID", S, S);
        }

        protected override string GetHandlerCommand(InternalContentRequest contentRequest, DataInstance db)
        {
            // A row is returned only when its output flag is true and now() falls between
            // onairstart and expires, with a NULL bound left open. The left joins keep score rows
            // whose teams are missing, with team columns NULL. The league join uses @leagueId, so
            // the league columns are the same on every row.
            return string.Format(@"SELECT SQL_CALC_FOUND_ROWS {0}.ID as scoreId, {1}.gameStart as gameStart, {2}.status as status, {3}.gameState as gamestate, {4}.pregameReport as pregameReport, {5}.inprogressReport as inprogressReport, {6}.finalReport as finalReport,
										L.ID as lId, L.name as lName, L.code as lCode, L.logoID as lLogoId, L.sport as lType,
										V.ID as vId, V.name as vName, V.code as vCode, V.location as vLocation, V.logoID as vLogoId, {7}.vscore as vScore,
										H.ID as hId, H.name as hName, H.code as hCode, H.location as hLocation, H.logoID as hLogoId, {8}.hscore as hScore
										FROM score {9}
										LEFT JOIN league L on L.ID=@leagueId
										LEFT JOIN team V on V.ID={10}.vteamID
										LEFT JOIN team H on H.ID={11}.hteamID
										WHERE {12}.leagueID = @leagueId
										AND {13}.output
										AND ({14}.onairstart IS NULL OR {15}.onairstart <= now())
										AND ({16}.expires IS NULL OR {17}.expires >= now())",
                                            S, S, S, S, S, S, S, S, S, S, S, S, S, S, S, S, S, S);
        }
        protected override Tuple<string, object>[] GetParameters(InternalContentRequest contentRequest)
        {
            return new Tuple<string, object>[]
            {
                new Tuple<string, object>("@leagueId", contentRequest.SubtopicId),
            };
        }
    }
}
