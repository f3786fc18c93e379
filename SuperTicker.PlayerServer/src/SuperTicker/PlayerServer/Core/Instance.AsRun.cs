/*
 * Stores one airing reported by the player as a JSON body with id, start, end and type, then
 * answers with an empty response. The configured player row supplies the channel and player ids. A
 * "sponsor" airing is resolved to its campaign and written to asrun, and a "promo" airing is
 * written to promo_asrun. Any exception in parsing, lookup or insert is caught, logged and
 * answered with 500.
 */
using System;
using System.IO;
using BLSoft;
using Nancy;
using Newtonsoft.Json;
using NormeVex.SqlDataTools;

namespace SuperTicker.PlayerServer.Core
{
	/// <summary>
	/// Working instance
	/// </summary>
	public partial class Instance : IDisposable
    {
        /// <summary>
        /// Bad JSON, an unknown player or sponsor, or a database error is logged and answered with
        /// status 500, so the caller learns that the airing was not stored.
        /// </summary>
        public Response ProcessAsRun(Request request)
        {
            // Disposing the reader also closes the request body stream, so the body cannot be read
            // again after this block.
            using (var reader = new StreamReader(request.Body))
            {
                try
                {
                    // Rewinds the body because earlier handling may have left its position at the
                    // end; the reader has buffered nothing yet, so it sees the whole body.
                    request.Body.Seek(0, SeekOrigin.Begin);
                    dynamic stringContent = JsonConvert.DeserializeObject(reader.ReadToEnd());

                    // A payload missing any of these fields stores nothing but still gets the
                    // empty success response.
                    if (stringContent != null && stringContent.id != null && stringContent.start != null && stringContent.end != null)
                    {
                        // Json.NET turns ISO date strings into DateTime values while parsing; a
                        // value it cannot convert throws and leads to the 500 answer.
                        DateTime start = stringContent.start.Value;
                        DateTime end = stringContent.end.Value;

                        using (var instance = this.GetDataInstance())
                        {
                            var player = instance.QuerySingle<dynamic>("select ID as playerId, channelID as channelId from player where player_name=@playerName","@playerName", Settings.PlayerSettings.Name);
                            // A type other than sponsor or promo stores nothing.
                            if (stringContent.type == "sponsor")
                            {
                                var sponsor = instance.QuerySingle<dynamic>("select campaignId from sponsor where ID=@id", "@id", stringContent.id);
                                // A sponsor with no campaign is skipped without error.
                                if (sponsor.campaignId != null)
                                {
                                    instance.Execute(@"INSERT INTO asrun (`campaignID`, `start`, `end`, `channelID`)
														VALUES (@campaignId, @start, @end, @channelId)",
                                        new Tuple<string, object>("@campaignId", sponsor.campaignId),
                                        new Tuple<string, object>("@start", start),
                                        new Tuple<string, object>("@end", end),
                                        new Tuple<string, object>("@channelId", player.channelId));
                                }
                            }
                            else if (stringContent.type == "promo")
                            {
                                instance.Execute(@"INSERT INTO promo_asrun (`channelID`, `promoID`, `playerID`, `startTime`, `endTime`)
														VALUES (@channelId, @promoId, @playerId, @start, @end)",
                                    new Tuple<string, object>("@channelId", stringContent.channelId ?? player.channelId),
                                    new Tuple<string, object>("@promoId", stringContent.id),
                                    new Tuple<string, object>("@playerId", player.playerId),
                                    new Tuple<string, object>("@start", start),
                                    new Tuple<string, object>("@end", end));
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    ErrorLog.Log("ProcessAsRun", e);
                    return new Response() { StatusCode = HttpStatusCode.InternalServerError };
                }
            }
            return Response.NoBody;
        }
    }
}
