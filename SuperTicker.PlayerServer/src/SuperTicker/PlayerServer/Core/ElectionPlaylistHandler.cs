/*
 * Builds election-result content for one playlist, whose id arrives as the request's subtopic id.
 * GetHandlerCommand first reads the playlist's contests in priority order, records the playlist
 * name, then returns one SQL query that yields a row per candidate choice across those contests,
 * grouped by contest priority. ProcessSingle turns one such row into an "elections" item carrying
 * vote and poll percentages, plus party, office and area blocks that depend on flags of the
 * event's type.
 */
using System;
using BLSoft;
using NormeVex;
using System.Collections.Generic;
using NormeVex.SqlDataTools;
using System.Linq;

namespace SuperTicker.PlayerServer.Core
{
	internal class ElectionPlaylistHandler : BaseHandler
	{
		/// <summary>
		/// Keyed by playlist id, holding the name from the latest contest lookup for that playlist;
		/// nothing in this class reads it.
		/// </summary>
		protected Dictionary<long, string> PlaylistNames; 

		public ElectionPlaylistHandler(InstanceData instance) : base(instance)
		{
			PlaylistNames = new Dictionary<long, string>();
		}

		public override string Topic
		{
			get { return "elections"; }
		}

		protected override string IdTableShorthand
		{
			get { return "Q"; }
		}

		protected string Q { get { return IdTableShorthand; } }

		protected override string GetTopicBroadcastNameCommand(DataInstance db)
		{
			return @"SELECT SQL_CALC_FOUND_ROWS P.name as broadcastName
										FROM elc_playlist P
											WHERE P.ID = @subtopicId";
		}

		protected override Tuple<string, object>[] GetTopicBroadcastNameParameters(long subtopicId)
		{
			return new[]
			{
				new Tuple<string, object>("@subtopicId", subtopicId),
			};
		}

        /// <summary>
        /// No separate ordering is supplied; the row order is written into the query that
        /// GetHandlerCommand builds.
        /// </summary>
        protected override string GetOrderBy() { return null; }

		protected override string GetHandlerCommand(InternalContentRequest contentRequest, DataInstance db)
		{
			if (db == null || contentRequest == null)
				return null;

			// The WHERE clause keeps only contests listed in the playlist, and the descending
			// priority puts the highest-priority contest first, which becomes rank 1 below.
			var contestSql = @"SELECT C.ID as contestId, P.name as playlistName
								FROM elc_contest C
								LEFT JOIN elc_playlist_item I ON I.playlistId = @playlistId
								LEFT JOIN elc_playlist P ON P.ID=@playlistId
								WHERE C.ID = I.contestID
								ORDER BY I.Priority DESC";

			var contestIds = db.QuerySet(contestSql, "@playlistId", contentRequest.SubtopicId);

			// A playlist with no contests gives no command at all.
			if (contestIds.Count <= 0)
				return null;

			string contestIdIn = null;
			string priorityOrder = null;

			// Builds the IN list and CASE ranks in lookup order; contests 7 then 3 give "7,3" and
			// " WHEN 7 THEN 1 WHEN 3 THEN 2". Converting to Int64 means only integer text is
			// inlined into the SQL.
			var i = 1;
			foreach (var contestId in contestIds)
			{
				if (!string.IsNullOrEmpty(contestIdIn))
					contestIdIn += ",";
				
				contestIdIn += $"{Convert.ToInt64((object)contestId.contestId)}";
				priorityOrder += $" WHEN {Convert.ToInt64((object)contestId.contestId)} THEN {i++}";
			}

            // Every lookup row carries the same playlist name from the join, so the first row's
            // value stands for the playlist.
            if (!PlaylistNames.ContainsKey(contentRequest.SubtopicId))
				PlaylistNames.Add(contentRequest.SubtopicId, contestIds[0].playlistName);
			else
				PlaylistNames[contentRequest.SubtopicId] = contestIds[0].playlistName;

			// Each row is one choice, and totalVotes sums all choices in its contest for the
			// percentage. Soft-deleted office and event types are dropped, while a missing office
			// type passes through the NULL test. Rows sort by contest rank, then votes descending,
			// then by name.
			var query = $@"SELECT A.firstName as candidateFirst, A.lastName as candidateLast, A.headshotMediaID as candidateHeadshotId, A.notes as candidateNotes,
						O.ID as groupid,
						H.ID as choiceId, H.incumbent as choiceIncumbent, H.acclaimed as choiceAcclaimed, H.elected as choiceElected, H.votes as choiceVotes,
						elc_area.name as areaName, elc_area.nameShort as areaShort, elc_area.notes as areaNotes,
						elc_office.name as officeName, elc_office.nameShort as officeShort, elc_office.notes as officeNotes,
						O.pollsTotal, O.pollsReported, O.positions, O.notes, O.eligibleVotes, O.isSummary,
						T.name as officeTypeName, 
						elc_party.name as partyName, elc_party.nameShort as partyShort, elc_party.notes as partyNotes, elc_party.color as partyColor, elc_party.logoMediaID as partyLogoId,
						elc_event.name as eventName, elc_event.nameShort as eventShort, elc_event.date as eventDate, elc_event.notes as eventNotes,
						ET.name as eventTypeName, ET.useParties, ET.useOffices, ET.useAreas,
						(SELECT SUM(votes) from elc_choice where contestID=O.ID) as totalVotes
						FROM elc_contest O
							LEFT JOIN elc_area ON elc_area.ID=O.areaID
							INNER JOIN elc_office ON elc_office.ID=O.officeID
							LEFT JOIN elc_office_type T ON T.ID=elc_office.officeTypeID
							INNER JOIN elc_choice H ON H.contestID=O.ID
							INNER JOIN elc_candidate A ON H.candidateID=A.ID
							LEFT JOIN elc_party ON elc_party.ID=A.partyID
							INNER JOIN elc_event ON elc_event.ID=O.eventID
							INNER JOIN elc_type ET ON ET.ID=elc_event.typeID
							WHERE O.ID IN ({contestIdIn})
							AND (T.isDeleted IS NULL OR NOT T.isDeleted)
							AND (ET.isDeleted IS NULL OR NOT ET.isDeleted)
						ORDER BY
						   CASE O.ID
								  {priorityOrder}
						   END, choiceVotes DESC, A.lastName, A.firstName";

			if (query == null)
				return null;

			// The built text lacks SQL_CALC_FOUND_ROWS, so the MySQL modifier is inserted after
			// the first SELECT, letting FOUND_ROWS() report the full row count.
			if (!query.Contains("SQL_CALC_FOUND_ROWS"))
				query = query.Insert(query.IndexOf("SELECT", StringComparison.Ordinal) + "SELECT".Length, " SQL_CALC_FOUND_ROWS");

			return query;
		}

		/// <summary>
		/// No parameters are needed because the contest ids are already written into the query
		/// text.
		/// </summary>
		protected override Tuple<string, object>[] GetParameters(InternalContentRequest contentRequest)
		{
			return null;
		}

		protected override dynamic ProcessSingle(DataInstance db, int index, dynamic context, dynamic record, List<string> assetList)
		{
			dynamic wrapped = new CustomDynamic();
			dynamic choice = new CustomDynamic();

			wrapped.type = "elections";
			wrapped.choice = choice;

			// Any failure is logged and the partly filled item is still returned rather than
			// dropped.
			try
			{
				wrapped.topic = GetRundownTopics(context);
				wrapped.id = record.choiceId;
				wrapped.index = index;

				if (HasProperty(record, "groupid"))
					wrapped.groupid = record.groupid;

				choice.votes = record.choiceVotes;
				var total = record.totalVotes;
				// With 250 of 1000 votes the share is 0.25, shown as "25.0%"; a zero total yields
				// 0 to avoid dividing by zero.
				if (total > 0)
				{
					choice.percentage = Math.Round((double)record.choiceVotes / (double)total, 3);
				}
				else
				{
					choice.percentage = 0;
				}
				choice.percentagetext = (choice.percentage * 100d).ToString("N1") + "%";

                // Acclaimed candidates count as winners even when not marked elected.
                choice.winner = record.choiceElected || record.choiceAcclaimed;
				choice.incumbent = record.choiceIncumbent;
				choice.acclaimed = record.choiceAcclaimed;

				choice.polls = new CustomDynamic();

				choice.polls.total = record.pollsTotal;
				choice.polls.reported = record.pollsReported;

				// Without a positive poll total, the poll percentage fields are left out entirely.
				if (record.pollsTotal > 0)
				{
					choice.polls.percentage = Math.Round((double)record.pollsReported / (double)record.pollsTotal, 3);
					choice.polls.percentagetext = (choice.polls.percentage * 100d).ToString("N1") + "%";
				}

				choice.@event = new
				{
					name = record.eventName,
					code = record.eventShort,
					date = record.eventDate,
					details = record.eventNotes,
					type = record.eventTypeName,
				};
				choice.firstname = record.candidateFirst;
				choice.lastname = record.candidateLast;
				// Trim removes the stray space when either name part is empty.
				choice.name = string.Join(" ", record.candidateFirst, record.candidateLast).Trim();
				choice.details = record.candidateNotes;
				choice.media = GetMedia(context.request, db, record.candidateHeadshotId, assetList);

				// The party block needs both the event type's flag and a party row, since the LEFT
				// JOIN leaves partyName null for independents.
				if (record.useParties && record.partyName != null)
				{
					choice.party = new
					{
						name = record.partyName,
						code = record.partyShort,
						details = record.partyNotes,
						color = record.partyColor,
						media = GetMedia(context.request, db, record.partyLogoId, assetList),
					};
				}

				if (record.useOffices && record.officeName != null)
				{
					choice.office = new CustomDynamic();
					choice.office.name = record.officeName;
					choice.office.code = record.officeShort;
					choice.office.details = record.officeNotes;
					choice.office.type = record.officeTypeName;
				}

                // Unlike party and office, the area block is added whenever areas are used, so its
                // fields may be null when the contest has no area.
                if (record.useAreas)
                {
                    choice.area = new {
		                name = record.areaName,
		                code = record.areaShort,
		                details = record.areaNotes,
	                };
                }
	        }
	        catch (Exception ex)
	        {
		        ErrorLog.Log("WrapElectionPlaylist", ex);
	        }

			return wrapped;
		}
	}
}
