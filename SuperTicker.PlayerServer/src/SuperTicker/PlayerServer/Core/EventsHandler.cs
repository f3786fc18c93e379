/*
 * Serves the "events" topic: it supplies SQL that selects the visible events of one calendar (the
 * subtopic) and the calendar's broadcast name, binding the subtopic ID as the only parameter. The
 * base handler calls these overrides, orders rows via GetOrderBy and passes each row through
 * ProcessSingle to build a nested ticker object.
 */
using Nancy;
using NormeVex;
using NormeVex.SqlDataTools;
using System;
using System.Collections.Generic;

using System.Linq.Expressions;
using Newtonsoft.Json;
using Nancy.Helpers;

namespace SuperTicker.PlayerServer.Core {
	internal class EventsHandler: BaseHandler {
		public EventsHandler(InstanceData instance) : base(instance) { }
		public override string Topic { get { return "events"; } }
		/// <summary>
		/// The alias is interpolated into every event query, so changing it renames the event table
		/// alias throughout.
		/// </summary>
		protected override string IdTableShorthand { get { return "E"; } }

		// just so i don't have to rewrite all the queries.
		protected string E { get { return IdTableShorthand; } }

		#region topics
			#region topicBroadcastName
				protected override string GetTopicBroadcastNameCommand(DataInstance db) {
					return 
						@"SELECT SQL_CALC_FOUND_ROWS C.broadcastName as broadcastName
								FROM event_calendar C
								WHERE C.ID=@subtopicId";
				}
				protected override Tuple<string, object>[] GetTopicBroadcastNameParameters(long subtopicId) {
					return new Tuple<string, object>[] {
						new Tuple<string, object>("@subtopicId", subtopicId)
					};
				}
			#endregion
		#endregion
		#region by content
			protected override string GetOrderBy() {
				return $"{E}.start, {E}.name";
			}

			#region handlerCommand
				protected override string GetHandlerCommand(InternalContentRequest contentRequest, DataInstance db) {
					// A row is returned only when its output flag is set and now lies within the
					// on-air start and expiry window, a NULL bound counting as open; the broadcast
					// name fills both calendar and subtopic.
					return $@"SELECT SQL_CALC_FOUND_ROWS {E}.ID, {E}.name, {E}.venue, {E}.start, {E}.end, {E}.details, {E}.status, C.broadcastName as calendar, C.broadcastName as subtopic
								FROM event {E}
								INNER JOIN event_calendar C ON C.ID={E}.calendarID
								WHERE C.ID=@subtopicId
								AND {E}.output
								AND ({E}.onairstart IS NULL OR {E}.onairstart <= now())
								AND ({E}.expires IS NULL OR {E}.expires >= now())";
				}
				protected override Tuple<string, object>[] GetParameters(InternalContentRequest contentRequest) {
					return new Tuple<string, object>[] {
						new Tuple<string, object>("@subtopicId", contentRequest.SubtopicId)
					};
				}
			#endregion
			#region row processing
				protected override object ProcessSingle(DataInstance db, int index, dynamic context, dynamic record, List<string> assetList) {
					dynamic ticker = new CustomDynamic();

					// The ticker holds this event object beside the row ID, position index and
					// rundown topics.
					dynamic @event = new CustomDynamic();
					ticker.@event = @event;
					ticker.type = "events";
					ticker.id = record.ID;
					ticker.index = index;
					ticker.topic = this.GetRundownTopics(context);
					@event.calendar = record.calendar;
					@event.name = record.name;
					@event.venue = record.venue;
					@event.details = HttpUtility.HtmlDecode(record.details);
					@event.status = record.status;
					@event.start = WrapValue(record.start);
					@event.end = WrapValue(record.end);
					// No end value marks the event all-day, so a NULL end gives allday true.
					@event.allday = record.end == null;

					// Tags and media are fetched through the event_tag and event_media tables,
					// keyed on eventID.
					this.GetDynamicFields(@event, context.request, db, "event_tag", "eventID", record.ID);
					@event.media = this.GetAssociatedMedia(context.request, db, "event_media", "eventID", record.ID, assetList);
					return ticker;
				}

			#endregion
		#endregion
	}
}
