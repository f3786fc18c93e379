/*
 * Supplies the SQL and row shaping for the "elections" topic. The queries fetch every choice in
 * one contest, chosen by @subtopicId, with its candidate, party, office, area and event columns,
 * ordered by votes. CustomizeContext puts the contest's summed votes on the shared context.
 * ProcessSingle reads that total to compute each choice's vote share. ProcessSingle turns each row
 * into an item holding a nested choice object, and it adds the party, office and area only when
 * the event type's flags enable them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SuperTicker.PlayerServer.Core
{
	class ElectionHandler : BaseHandler
	{
		public ElectionHandler(InstanceData instance) : base(instance) { }

		public override string Topic => "elections";

		protected override string IdTableShorthand => "H";

		/// <summary>
		/// Alias for elc_choice in both the select and the ORDER BY, so the two stay in step when
		/// the shorthand changes.
		/// </summary>
		protected string H => IdTableShorthand;

		protected override string GetTopicBroadcastNameCommand(NormeVex.SqlDataTools.DataInstance db)
			=> @"SELECT SQL_CALC_FOUND_ROWS elc_event.name as broadcastName
									FROM elc_contest O
										INNER JOIN elc_event ON elc_event.ID = O.eventID
										WHERE O.ID=@subtopicId";

		protected override Tuple<string, object>[] GetTopicBroadcastNameParameters(long subtopicId)
		{
			return new[]
			{
								new Tuple<string,object>("@subtopicId", subtopicId)
						};
		}

		protected override string GetOrderBy()
		{
			// Highest vote count first. Ties are ordered by candidate surname, then first name,
			// using alias A for elc_candidate from the handler command.
			return $"{H}.votes DESC, A.lastName, A.firstName";
		}

		protected override string GetHandlerCommand(InternalContentRequest contentRequest, NormeVex.SqlDataTools.DataInstance db)
		{
			// The INNER joins on office, choice, candidate, event and type mean a contest with no
			// choices returns no rows. Area, office type and party are LEFT joins, so their
			// columns may be null. Office types and event types are kept when isDeleted is null or
			// false.
			return $@"SELECT SQL_CALC_FOUND_ROWS A.firstName as candidateFirst, A.lastName as candidateLast, A.headshotMediaID as candidateHeadshotId, A.notes as candidateNotes,
										O.ID as groupid,
										{H}.ID as choiceId, {H}.incumbent as choiceIncumbent, {H}.acclaimed as choiceAcclaimed, {H}.elected as choiceElected, {H}.votes as choiceVotes,
										elc_area.name as areaName, elc_area.nameShort as areaShort, elc_area.notes as areaNotes,
										elc_office.name as officeName, elc_office.nameShort as officeShort, elc_office.notes as officeNotes,
										O.pollsTotal, O.pollsReported, O.positions, O.notes, O.eligibleVotes, O.isSummary,
										T.name as officeTypeName, 
										elc_party.name as partyName, elc_party.nameShort as partyShort, elc_party.notes as partyNotes, elc_party.color as partyColor, elc_party.logoMediaID as partyLogoId,
										elc_event.name as eventName, elc_event.nameShort as eventShort, elc_event.date as eventDate, elc_event.notes as eventNotes,
										ET.name as eventTypeName, ET.useParties, ET.useOffices, ET.useAreas,
										elc_event.name as subtopic
										FROM elc_contest O
											LEFT JOIN elc_area ON elc_area.ID=O.areaID
											INNER JOIN elc_office ON elc_office.ID=O.officeID
											LEFT JOIN elc_office_type T ON T.ID=elc_office.officeTypeID
											INNER JOIN elc_choice {H} ON {H}.contestID=O.ID
											INNER JOIN elc_candidate A ON {H}.candidateID=A.ID
											LEFT JOIN elc_party ON elc_party.ID=A.partyID
											INNER JOIN elc_event ON elc_event.ID=O.eventID
											INNER JOIN elc_type ET ON ET.ID=elc_event.typeID
											WHERE O.ID=@subtopicId
											AND (T.isDeleted IS NULL OR NOT T.isDeleted)
											AND (ET.isDeleted IS NULL OR NOT ET.isDeleted)";
		}

		protected override void CustomizeContext(NormeVex.SqlDataTools.DataInstance db, InternalContentRequest contentRequest, NormeVex.CustomDynamic context)
		{
			dynamic ctx = context;
			// Sums over all choices in the contest; ProcessSingle divides each choice's votes by
			// this total.
			ctx.totalVotes = db.QueryValue(@"SELECT SUM(votes) from elc_choice where contestID=@subtopicId", "@subtopicId", contentRequest.SubtopicId);
		}

		protected override Tuple<string, object>[] GetParameters(InternalContentRequest contentRequest)
		{
			return new[]
			{
								new Tuple<string,object>("@subtopicId", contentRequest.SubtopicId)
						};
		}

		protected override dynamic ProcessSingle(NormeVex.SqlDataTools.DataInstance db, int index, dynamic context, dynamic record, List<string> assetList)
		{
			dynamic item = new NormeVex.CustomDynamic();
			dynamic choice = new NormeVex.CustomDynamic();
			item.type = "elections";
			item.choice = choice;
			try
			{
				item.id = record.choiceId;
				item.index = index;
				item.topic = GetRundownTopics(context);
				// groupid is copied only when the record carries that column.
				if (HasProperty(record, "groupid"))
				{
					item.groupid = record.groupid;
				}
				choice.votes = record.choiceVotes;
				// A zero total gives a percentage of 0 instead of dividing by zero.
				if (context.totalVotes > 0)
				{
					double share = (double)record.choiceVotes / (double)context.totalVotes;
					// Example: 1234 of 5000 votes gives 0.2468, which rounds to 0.247.
					share = System.Math.Round(share, 3);
					choice.percentage = share;
				}
				else choice.percentage = 0;
				// Example: 0.247 becomes "24.7%". N1 formatting uses the current culture's number
				// separators.
				choice.percentagetext = (choice.percentage * 100d).ToString("N1") + "%";
				// A choice counts as the winner if it was either elected or acclaimed.
				choice.winner = record.choiceElected || record.choiceAcclaimed;
				choice.incumbent = record.choiceIncumbent;
				choice.acclaimed = record.choiceAcclaimed;
				choice.polls = new NormeVex.CustomDynamic();
				choice.polls.total = record.pollsTotal;
				choice.polls.reported = record.pollsReported;
				// The poll percentage and its text are set only when pollsTotal is positive;
				// otherwise they are left off the choice.
				if (record.pollsTotal > 0)
				{
					double reportedShare = (double)record.pollsReported / (double)record.pollsTotal;
					reportedShare = System.Math.Round(reportedShare, 3);
					choice.polls.percentage = reportedShare;
					choice.polls.percentagetext = (reportedShare * 100).ToString("N1") + "%";
				}
				choice.@event = new { name = record.eventName, nameShort = record.eventShort, date = record.eventDate, notes = record.eventNotes, type = record.eventTypeName };
				choice.firstname = record.candidateFirst;
				choice.lastname = record.candidateLast;
				// Trim removes the joining space when one name part is empty, so "" and "Smith"
				// give "Smith".
				choice.name = string.Join(" ", record.candidateFirst, record.candidateLast).Trim();
				choice.details = record.candidateNotes;
				choice.media = GetMedia(context.request, db, record.candidateHeadshotId, assetList);
				// The party is included only when the event type uses parties and the candidate's
				// LEFT JOINed party exists.
				if (record.useParties && record.partyName != null)
				{
					choice.party = new
					{
						name = record.partyName,
						shortName = record.partyShort,
						details = record.partyNotes,
						color = record.partyColor,
						media = GetMedia(context.request, db, record.partyLogoId, assetList)
					};
				}
				// The office block needs both the event type's office flag and a non-null office
				// name.
				if (record.useOffices && record.officeName != null)
				{
					choice.office = new NormeVex.CustomDynamic();
					choice.office.name = record.officeName;
					choice.office.code = record.officeShort;
					choice.office.details = record.officeNotes;
					choice.office.type = record.officeTypeName;
				}
				// Unlike party and office, the area is added whenever the event type uses areas,
				// even if the LEFT JOIN found none, so its fields may be null.
				if (record.useAreas)
				{
					choice.area = new
					{
						name = record.areaName,
						short_name = record.areaShort,
						details = record.areaNotes
					};
				}
			}
			catch (Exception ex)
			{
				// Any failure is logged, and the partly filled item is still returned below.
				BLSoft.ErrorLog.Log("WrapElection", ex);
			}
			return item;
		}
	}
}
