using System;
using System.Collections.Generic;
using NormeVex;

namespace SuperTicker.PlayerServer.Core
{

	/// <summary>
	/// A handler for closings.
	/// </summary>
	class ClosingHandler : BaseHandler
	{

		public ClosingHandler(InstanceData instance) : base(instance)
		{
		}

		/// <summary>
		/// The ticker topic
		/// </summary>
		public override string Topic { get { return "closings"; } }

		/// <summary>
		/// The alias "C" is spliced into every query and the ORDER BY, so changing it renames the
		/// institution table alias everywhere at once.
		/// </summary>
		protected override string IdTableShorthand { get { return "C"; } }
		protected string C { get { return IdTableShorthand; } }

		protected override string GetTopicBroadcastNameCommand(NormeVex.SqlDataTools.DataInstance db)
		{
			return @"SELECT SQL_CALC_FOUND_ROWS T.broadcastName as broadcastName
										FROM closing_institution_type T
										WHERE T.ID=@subtopicId";
		}

		protected override Tuple<string,object>[] GetTopicBroadcastNameParameters(long subtopicId)
		{
			return new Tuple<string, object>[] {
				new Tuple<string, object>("@subtopicId", subtopicId)
			};
		}

		protected override string GetOrderBy()
		{
			return C + ".name";
		}

		/// <summary>
		/// Returns any handler-specific commands.
		/// </summary>
		/// <returns>A list of commands.</returns>
		protected override string GetHandlerCommand(InternalContentRequest contentRequest, NormeVex.SqlDataTools.DataInstance db)
		{
			// The subtopic column repeats the institution name because a single closing is its own
			// subtopic. Only rows whose output flag is set are returned.
			return @"SELECT SQL_CALC_FOUND_ROWS " + C + @".ID, " + C + @".name, S.name as status, T.broadcastName as institutionType, " + C + @".name as subtopic
										FROM closing_institution " + C + @"
										LEFT JOIN closing_status S ON S.ID=" + C + @".statusID
										LEFT JOIN closing_institution_type T ON " + C + @".typeID=T.ID
										WHERE " + C + @".ID=@subtopicId
										AND " + C + @".output";
		}

		/// <summary>
		/// Generates a SQL parameter list for the content request.
		/// </summary>
		/// <param name="contentRequest">The content request.</param>
		/// <returns>The SQL parameters.</returns>
		protected override Tuple<string, object>[] GetParameters(InternalContentRequest contentRequest)
		{
			return new Tuple<string, object>[] {
				new Tuple<string, object>("@subtopicId", contentRequest.SubtopicId)
			};
		}

		/// <summary>
		/// Process a single data row from a MySQL record returned from the database.
		/// </summary>
		/// <param name="context">The handler context.</param>
		/// <param name="record">The MySQL record.</param>
		/// <returns>A data object.</returns>
		protected override object ProcessSingle(NormeVex.SqlDataTools.DataInstance db, int index, dynamic context, dynamic record, List<string> assetList)
		{
			dynamic details = new CustomDynamic();
			dynamic closing = new CustomDynamic();

			// The shape here is the on-air entry. The closing's display fields sit in a nested
			// object, so the outer object carries only routing data: type, topic, id and position.
			closing.type = "closings";
			closing.closing = details;
			closing.topic = GetRundownTopics(context);
			closing.id = record.ID;
			// Index is the row's position as handed in by the caller, not the database ID.
			closing.index = index;

			details.name = record.name;

			// Both values come from LEFT JOINs, so they may be null when the institution has no
			// matching status or type row.
			details.type = record.institutionType;
			details.status = record.status;

			return closing;
		}
	}
}
