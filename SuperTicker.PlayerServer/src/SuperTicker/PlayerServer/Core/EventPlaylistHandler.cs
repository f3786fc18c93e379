/*
 * Supplies the playlist-specific SQL, parameters and sort order for an events handler: one query
 * lists the events in a single event playlist, and the other reads that playlist's name. Both
 * queries are keyed by the same @subtopicId parameter.
 */
using System;

namespace SuperTicker.PlayerServer.Core
{
	class EventPlaylistHandler : EventsHandler
	{
		public EventPlaylistHandler(InstanceData instance) : base(instance)
		{
		}

		protected override string GetTopicBroadcastNameCommand(NormeVex.SqlDataTools.DataInstance db)
		{
			return @"SELECT SQL_CALC_FOUND_ROWS P.name as broadcastName
										FROM event_playlist P
										WHERE P.ID=@subtopicId";
		}

		protected override Tuple<string, object>[] GetTopicBroadcastNameParameters(long subtopicId)
		{
			// The name "@subtopicId" must match the placeholder in both SQL commands, or the value
			// stays unbound.
			return new Tuple<string, object>[] { new Tuple<string, object>("@subtopicId", subtopicId) };
		}

		protected override string GetOrderBy()
		{
			// Sorts by item priority, highest first, then by earliest start, then by name, so a
			// priority 5 event comes before a priority 2 event.
			return string.Format("I.priority DESC, {0}.start, {1}.name", E, E);
		}

		protected override string GetHandlerCommand(InternalContentRequest contentRequest, NormeVex.SqlDataTools.DataInstance db)
		{
			// The WHERE clause keeps only events linked to this playlist that are currently
			// visible. A NULL onairstart or expires leaves that side of the window open.
			return string.Format(@"SELECT SQL_CALC_FOUND_ROWS {0}.ID, {1}.name, {2}.venue, {3}.start, {4}.end, {5}.details, {6}.status, C.name as calendar, P.name as subtopic
										FROM event {7}
										INNER JOIN event_playlist_item I ON I.playlistID=@subtopicId
										INNER JOIN event_playlist P ON P.ID=@subtopicId
										INNER JOIN event_calendar C ON C.ID={8}.calendarID
										WHERE {9}.ID=I.eventID
										AND ({10}.onairstart IS NULL OR {11}.onairstart <= now())
										AND ({12}.expires IS NULL OR {13}.expires >= now())",
					E, E, E, E, E, E, E, E, E, E, E, E, E, E);
		}
	}
}
