/*
 * Turns the contest results of one election event into one output item per candidate choice. The
 * overrides supply the SQL text, the subtopic-id parameter and the sort order, and ProcessSingle
 * reshapes each returned row. That reshaping covers vote and poll-reporting percentages, event
 * details, and optional party, office and area blocks gated by the event type's flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization.Json;

using BLSoft;
using NormeVex;
using NormeVex.SqlDataTools;

using System.ServiceModel.Syndication;
using Nancy.Responses;
namespace SuperTicker.PlayerServer.Core
{
    // show an election event with its offices and candidates
    internal class ElectionEventHandler : BaseHandler
    {
		public ElectionEventHandler(InstanceData instance) : base(instance) { }

		#region Handler abstracts

		public override string Topic {
            get { return "elections"; }
        }

		protected override string IdTableShorthand {
			get { return "E"; }
		}

		/// <summary>
		/// The query text writes alias E literally (elc_event E, E.name), so the shorthand must
		/// stay "E" for the formatted placeholders and the joins to agree.
		/// </summary>
		protected string E {
			get { return IdTableShorthand; }
		}

		protected override string GetTopicBroadcastNameCommand(DataInstance db) {
			return @"SELECT SQL_CALC_FOUND_ROWS E.name as broadcastName
						FROM elc_event E
							WHERE E.ID=@subtopicId";
		}

		protected override Tuple<string, object>[] GetTopicBroadcastNameParameters(long subtopicId) {
			return new Tuple<string, object>[] {
				new Tuple<string, object>("@subtopicId", subtopicId)
			};
		}

		protected override string GetOrderBy() {
			// Rows are grouped by area, then office, with the highest vote count first inside each
			// contest; ties fall back to candidate surname, then first name.
			return "areaName, officeName, C.votes DESC, A.lastName, A.firstName";
		}

		protected override string GetHandlerCommand(InternalContentRequest contentRequest, DataInstance db) {
			// Each row is one candidate choice in one contest, and totalVotes is a correlated
			// subquery summing every choice of that contest so each row can compute its own share.
			// The inner join to elc_choice drops contests without choices. A contest whose office
			// has no type still passes, because the left join leaves T.isDeleted null.
			return string.Format(@"SELECT SQL_CALC_FOUND_ROWS A.firstName as candidateFirst, A.lastName as candidateLast, A.headshotMediaID as candidateHeadshotId, A.notes as candidateNotes,
										O.ID as groupid,
										C.ID as choiceId, C.incumbent as choiceIncumbent, C.acclaimed as choiceAcclaimed, C.elected as choiceElected, C.votes as choiceVotes,
										elc_area.name as areaName, elc_area.nameShort as areaShort, elc_area.notes as areaNotes,
										elc_office.name as officeName, elc_office.nameShort as officeShort, elc_office.notes as officeNotes,
										O.pollsTotal, O.pollsReported, O.positions, O.notes, O.eligibleVotes, O.isSummary,
										T.name as officeTypeName, 
										elc_party.name as partyName, elc_party.nameShort as partyShort, elc_party.notes as partyNotes, elc_party.color as partyColor, elc_party.logoMediaID as partyLogoId,
										E.name as eventName, {0}.nameShort as eventShort, {1}.date as eventDate, {2}.notes as eventNotes,
										ET.name as eventTypeName, ET.useParties, ET.useOffices, ET.useAreas,
										E.name as subtopic,
										(SELECT SUM(votes) from elc_choice where contestID=O.ID) as totalVotes
										FROM elc_contest O
											LEFT JOIN elc_area ON elc_area.ID=O.areaID
											INNER JOIN elc_office ON elc_office.ID=O.officeID
											LEFT JOIN elc_office_type T ON T.ID=elc_office.officeTypeID
											INNER JOIN elc_choice C ON C.contestID=O.ID
											INNER JOIN elc_candidate A ON C.candidateID=A.ID
											LEFT JOIN elc_party ON elc_party.ID=A.partyID
											INNER JOIN elc_event E ON {3}.ID=O.eventID
											INNER JOIN elc_type ET ON ET.ID={4}.typeID
											WHERE {5}.ID=@subtopicId			
											AND (T.isDeleted IS NULL OR NOT T.isDeleted)
											AND (ET.isDeleted IS NULL OR NOT ET.isDeleted)",E,E,E,E,E,E);
		}

		protected override Tuple<string, object>[] GetParameters(InternalContentRequest contentRequest) {
			return new Tuple<string, object>[] {
				new Tuple<string, object>("@subtopicId", contentRequest.SubtopicId),
			};
		}

		/// <summary>
		/// If reading any field throws, the error is logged and the partly filled wrap is still
		/// returned, so a bad row can yield an item with type and an empty choice but no id.
		/// </summary>
		protected override object ProcessSingle(DataInstance db, int index, dynamic context, dynamic record, List<string> assetList) {
			dynamic wrap = new CustomDynamic();
			dynamic scores = new CustomDynamic();
			wrap.type = "elections";
			wrap.choice = scores;
			try {
				wrap.id = record.choiceId;
				wrap.index = index;
				wrap.topic = GetRundownTopics(context);
				if (HasProperty(record, "groupid")) { // groupid derives from contestID
					wrap.groupid = record.groupid;
				}
				scores.votes = record.choiceVotes;
				// With 1234 of 5000 votes the share is 0.2468, rounded to 0.247 and shown as
				// "24.7%"; a zero or missing total gives 0 and "0.0%" instead of dividing by zero.
				if (record.totalVotes > 0) {
					double percentage = Math.Round((double)record.choiceVotes / (double)record.totalVotes,3);
					scores.percentage = percentage;
				} else
					scores.percentage = 0;
				// N1 formats with the current culture, so the decimal separator follows the
				// server's locale.
				scores.percentagetext = (scores.percentage*100.0).ToString("N1")+"%";
				// A candidate counts as the winner if either elected or acclaimed.
				scores.winner = record.choiceElected || record.choiceAcclaimed;
				scores.incumbent = record.choiceIncumbent;
				scores.acclaimed = record.choiceAcclaimed;

				scores.polls = new CustomDynamic();
				scores.polls.total = record.pollsTotal;
				scores.polls.reported = record.pollsReported;
				// Unlike the vote share, the poll percentage and its text are left out entirely
				// when pollsTotal is zero, so consumers must handle their absence.
				if (record.pollsTotal > 0) {
					double reportPercentage = Math.Round((double)record.pollsReported / (double)record.pollsTotal, 3);
					scores.polls.percentage = reportPercentage;
					scores.polls.percentagetext = (reportPercentage * 100).ToString("N1") + "%";
				}

				scores.@event = new {
					name = record.eventName,
					shortname = record.eventShort,
					date = record.eventDate,
					notes = record.eventNotes,
					typename = record.eventTypeName
				};

				scores.firstname = record.candidateFirst;
				scores.lastname = record.candidateLast;
				// Join turns a null part into an empty string and Trim removes the leftover space,
				// so a missing first or last name leaves just the other.
				scores.name = string.Join(" ", record.candidateFirst, record.candidateLast).Trim();
				scores.details = record.candidateNotes;
				scores.media = GetMedia(context.request, db, record.candidateHeadshotId, assetList);

				// Party rows come from a left join, so candidates without a party get no party
				// block even when the event type uses parties.
				if (record.useParties && record.partyName != null) {
					scores.party = new {
						name = record.partyName,
						shortname = record.partyShort,
						details = record.partyNotes,
						color = record.partyColor,
						media = GetMedia(context.request, db, record.partyLogoId, assetList)
					};
				}
				if (record.useOffices && record.officeName != null) {
					scores.office = new CustomDynamic();
					scores.office.name = record.officeName;
					scores.office.code = record.officeShort;
					scores.office.details = record.officeNotes;
					scores.office.type = record.officeTypeName;
				}
				// Only the event type flag is checked here, so the area fields can be null when a
				// contest has no area.
				if (record.useAreas) {
					scores.area = new {
						name = record.areaName,
						shortname = record.areaShort,
						details = record.areaNotes,
					};
				}
			}
			catch (Exception ex) {
				ErrorLog.Log("WrapElection", ex);
			}
			return wrap;
		}

		#endregion
	}
}
