/*
 * Builds the MySQL query that lists one event playlist's events, paged, for the "events" topic,
 * plugging into the EventsHandler flow through the Topic and GetCommand overrides.
 */
using Nancy;
using Newtonsoft.Json.Linq;

namespace SuperTicker.PlayerServer.Core.TopicQuery
{
	internal class EventPlaylistHandler : EventsHandler
	{
		public EventPlaylistHandler(InstanceData instance)
			: base(instance)
		{ }

		protected override string Topic
		{
			get
			{
				return "events";
			}
		}

		protected override string GetCommand(InternalContentRequest contentRequest)
		{
			// Only events whose on-air window covers now are returned, highest playlist priority
			// first, then by start and name; SQL_CALC_FOUND_ROWS lets MySQL report the total
			// before LIMIT paging.
			return $@"SELECT SQL_CALC_FOUND_ROWS E.ID, E.name, E.venue, E.start, E.end, E.details, E.status, C.name as calendar, P.name as subtopic
	                                    FROM event E
                                        INNER JOIN event_playlist_item I ON I.playlistID=@subtopicId
                                        INNER JOIN event_playlist P ON P.ID=@subtopicId
                                        INNER JOIN event_calendar C ON C.ID=E.calendarID
                                        WHERE E.ID=I.eventID
	                                    AND (E.onairstart IS NULL OR E.onairstart <= now())
	                                    AND (E.expires IS NULL OR E.expires >= now())
                                        ORDER BY I.priority DESC, E.start, E.name
                                        LIMIT {StartParameter(contentRequest)},{CountParameter(contentRequest)}";
		}
	}
}
