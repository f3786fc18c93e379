/*
 * Supplies the closing-group SQL to the base closing handler: one query reads a group's broadcast
 * name by subtopic ID, the other lists a group's institutions with their status, type and group
 * names.
 */
using System;
using NormeVex.SqlDataTools;
namespace SuperTicker.PlayerServer.Core
{
	class ClosingGroupHandler : ClosingHandler
	{
		public ClosingGroupHandler(InstanceData instance) : base(instance)
		{
		}

		protected override string GetTopicBroadcastNameCommand(DataInstance db)
		{
			// The subtopic ID is the group's ID, as in the handler query below.
			return @"SELECT SQL_CALC_FOUND_ROWS G.broadcastName as broadcastName
										FROM closing_group G
										WHERE G.ID=@subtopicId";
		}

		protected override Tuple<string, object>[] GetTopicBroadcastNameParameters(long subtopicId)
		{
			// The parameter name must match the @subtopicId placeholder in the broadcast-name
			// query.
			return new[]
			{
				new Tuple<string, object>("@subtopicId", subtopicId),
			};
		}

		protected override string GetHandlerCommand(InternalContentRequest contentRequest, DataInstance db)
		{
			// Institutions missing a status or type still appear, with null names; the group must
			// match the subtopic ID.
			return $@"SELECT SQL_CALC_FOUND_ROWS {C}.ID, {C}.name, S.name as status, T.broadcastName as institutionType, G.broadcastName as subtopic
										FROM closing_institution {C}
										LEFT JOIN closing_group G ON G.ID={C}.groupID
										LEFT JOIN closing_status S ON S.ID={C}.statusID
										LEFT JOIN closing_institution_type T ON {C}.typeID=T.ID
										WHERE G.ID=@subtopicId
										AND {C}.output";
		}
	}
}
