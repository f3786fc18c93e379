/*
 * Turns one joined score row into a nested dynamic object for the player feed. The root carries
 * the type, topic, id, index and an optional group id, and its score child holds league, home and
 * guest details, start time, clock state and a report. Each league and team gets a media lookup
 * and tag fields, with the media lookup given a PNG path under the league code. Any exception is
 * logged and the partly built root is still returned.
 */
using System;
using System.Collections.Generic;
using Nancy;
using NormeVex;
using NormeVex.SqlDataTools;
using Nancy.Helpers;
using System.Linq;

namespace SuperTicker.PlayerServer.Core {
	partial class LeagueHandler : BaseHandler {

		protected override dynamic ProcessSingle(DataInstance db, int index, dynamic context, dynamic record,
			List<string> assetList) {
			dynamic root = new CustomDynamic();
			dynamic league = new CustomDynamic();
			// The child is attached before it is filled, so fields set before an exception still
			// reach the caller.
			root.score = league;
			try {
				root.type = "score";
				root.topic = GetRundownTopics(context);
				root.id = record.scoreId;
				root.index = index;
				// A group id is copied only when the record has that column.
				if (HasProperty(record, "groupid")) root.groupid = record.groupid;
				league.league = new CustomDynamic();


				league.league.name = record.lName;
				league.league.code = record.lCode;
				league.league.type = record.lType;
				// The fallback path uses the URL-encoded league code as both folder and file name,
				// as in "leagues/NHL/NHL.png".
				league.league.media = GetMedia(context.request, db, record.lLogoId, context.setId,
					$"leagues/{HttpUtility.UrlEncode(record.lCode)}/{HttpUtility.UrlEncode(record.lCode)}.png", assetList);

				GetDynamicFields(league.league, context.request, db, "league_tag", "leagueID", record.lId);
				league.home = new CustomDynamic();
				league.home.name = record.hName;
				// Trim drops the separator when location is empty, so location "" and name "Hawks"
				// give "Hawks".
				league.home.full = string.Join(" ", new string[] {record.hLocation, record.hName}).Trim();
				league.home.location = record.hLocation;
				league.home.code = record.hCode;
				league.home.score = record.hScore;

				league.home.media = GetMedia(context.request, db, record.hLogoId, context.setId,
					$"leagues/{HttpUtility.UrlEncode(record.lCode)}/{HttpUtility.UrlEncode(record.hCode)}.png", assetList);

				GetDynamicFields(league.home, context.request, db, "team_tag", "teamID", record.hId);
				league.guest = new CustomDynamic();
				league.guest.name = record.vName;
				league.guest.full = string.Join(" ", new string[] {record.vLocation, record.vName}).Trim();
				league.guest.location = record.vLocation;
				league.guest.code = record.vCode;
				league.guest.score = record.vScore;

				league.guest.media = GetMedia(context.request, db, record.vLogoId, context.setId,
					$"leagues/{HttpUtility.UrlEncode(record.lCode)}/{HttpUtility.UrlEncode(record.vCode)}.png", assetList);

				GetDynamicFields(league.guest, context.request, db, "team_tag", "teamID", record.vId);
				league.start = WrapValue(record.gameStart);

				/* convert backing store current clock info (period/time) into something more user friendly */
				dynamic leagueFields = league.BackingStore;
				// The match is case-insensitive, and before the game the state shown is the
				// wrapped start time.
				if (string.Compare(record.gamestate, "Pregame", true) == 0) {
					leagueFields.Add("state", WrapValue(record.gameStart));
				}
				else {
					if (!string.IsNullOrEmpty(record.status)) {
						leagueFields.Add("state", record.status);
						// Splitting on both '/' and ' ' drops empty pieces, so a status such as
						// "5:32 / 2nd" gives gametime "5:32" and period "2nd".
						string[] statusParts = record.status.Split(new[] {'/', ' '}, StringSplitOptions.RemoveEmptyEntries);
						// A status with one piece, such as "Halftime", becomes the period with no
						// gametime.
						if (statusParts.Length < 2) leagueFields.Add("period", record.status.Trim());
						else {
							leagueFields.Add("gametime", statusParts[0].Trim());
							leagueFields.Add("period", statusParts[1].Trim());
						}
					}
					else {
						// With no status text, the raw game state is shown instead.
						leagueFields.Add("state", record.gamestate);
					}
				}

				#region StatusReport

				if (string.Compare(record.gamestate, "Pregame", true) == 0) {
					leagueFields.Add("report", Nancy.Helpers.HttpUtility.HtmlDecode(record.pregameReport));
					leagueFields.Add("pregame", true);
				}
				else {
					if (string.Compare(record.gamestate, "Final", true) == 0) {
						// A final game with no final report falls back to the in-progress report.
						leagueFields.Add("report", Nancy.Helpers.HttpUtility.HtmlDecode(string.IsNullOrEmpty(record.finalReport) ? record.inprogressReport : record.finalReport));
						leagueFields.Add("postgame", true);
					}
					else {
						// Any state other than Pregame or Final counts as in-game.
						leagueFields.Add("report", Nancy.Helpers.HttpUtility.HtmlDecode(record.inprogressReport));
						leagueFields.Add("ingame", true);
					}
				}


				#endregion

				GetDynamicFields(league, context.request, db, "score_tag", "scoreID", record.scoreId);
			}
			catch (Exception ex) {
				// Errors are logged under the name "WrapScore".
				BLSoft.ErrorLog.Log("WrapScore", ex);
			}


			return root;
		}
	}
}
