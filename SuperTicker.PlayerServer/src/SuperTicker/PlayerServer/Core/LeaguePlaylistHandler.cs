/*
 * Serves score content for a league playlist. It lists the playlist's leagues from the database,
 * then fills the requested count with scores fetched league by league through the "league"
 * handler. Paging state lives on the content request: the Record index marks the current league
 * and the SubRecord marks the position inside it, so a later request resumes where this one
 * stopped.
 */
using Nancy;
using Newtonsoft.Json.Linq;
using NormeVex;
using NormeVex.SqlDataTools;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;

namespace SuperTicker.PlayerServer.Core
{
    // Handles league score requests
    internal class LeaguePlaylistHandler : LeagueHandler
    {
        public LeaguePlaylistHandler(InstanceData instance) : base(instance)
        {
        }
 
        public override string Topic
        {
            get { return "score"; }
        }

        public override bool Get(Request request, DataInstance db, Core.InternalContentRequest contentRequest)
        {
            // The query is built from the request and the playlist id parameter, and it starts at
            // the current league index. A null set is reported through SetResult with the existing
            // positions, and the method returns false.
            dynamic records = db.QuerySet<dynamic>(GetCommand(contentRequest), GetParameters(contentRequest), contentRequest.Record.Index);
            if (records == null)
            {
                contentRequest.SetResult(null, contentRequest.Record, contentRequest.SubRecord);
                return false;
            }

            int count = contentRequest.Count;
            List<dynamic> items = new List<dynamic>();
            if (records.Count == 0)
            {
                contentRequest.SetResult(items);
            }
            else
            {
                // Stops when the leagues run out or the original count is filled. The local count
                // keeps the first request size, so with a count of 10 and a first league giving 4
                // scores, contentRequest.Count becomes 6 for the next league while the loop still
                // compares against 10.
                for(int i=0; i < records.Count && items.Count < count; i++)
                {
                    ITypeHandler handler = InstanceData.Builder.FindHandler("league");
                    dynamic result = GetPlaylistResult(request, db, handler, records[i].name, records[i].leagueId, contentRequest);

                    if (result != null && result.Success)
                    {
                        items.AddRange(result.Content);
                        // Stores the league's returned sub-position so a partly read league can
                        // resume there.
                        contentRequest.SetResult(items, contentRequest.Record, result.Record);
                        contentRequest.Count = count - items.Count;
                    }
                    else
                    {
                        // A league that yields no result still records the current positions, and
                        // the loop goes on to the next league.
                        contentRequest.SetResult(items, contentRequest.Record, contentRequest.SubRecord);
                    }

                    // This moves to the next league and resets its sub-position to zero, unless the
                    // count ran out inside this league, whose remaining scores come next time.
                    if (items.Count < count)
                    {
                        contentRequest.Record.Set(null, contentRequest.Record.Index+1);
                        contentRequest.SubRecord.Set(null, 0);
                    }
                }
            }
            
            // The outcome comes from the last SetResult call made above.
            return contentRequest.Result.Outcome;
        }

        protected override string GetCommand()
        {
            // Lists the playlist's leagues with a count of their output scores that are on air now
            // and not expired. The WHERE tests on S drop leagues that have no such score, and rows
            // come in descending playlist priority. The LIMIT placeholders are left for
            // formatting.
            return @"SELECT SQL_CALC_FOUND_ROWS P.name, L.ID as leagueId, L.code as leagueCode, count(*) as gameCount
                                        FROM league L
                                        LEFT JOIN league_playlist_item I on I.playlistId=@subtopicId
                                        LEFT JOIN score S on S.leagueID=L.ID
                                        LEFT JOIN league_playlist P on P.ID=@subtopicId
                                        WHERE L.ID = I.leagueID
                                        AND L.output
                                        AND S.output
                                        AND (S.onairstart IS NULL OR S.onairstart <= now())
                                        AND (S.expires IS NULL OR S.expires >= now())
                                        GROUP BY L.ID
                                        ORDER BY I.priority DESC
                                        LIMIT {0},{1}";
        }

        protected override Tuple<string, object>[] GetParameters(InternalContentRequest contentRequest)
        {
            // @subtopicId is the playlist id. The query uses it both to pick the playlist's items
            // and to read the playlist's name.
            return new Tuple<string, object>[]
            {
                new Tuple<string, object>("@subtopicId", contentRequest.SubtopicId)
            };
        }
    }
}
