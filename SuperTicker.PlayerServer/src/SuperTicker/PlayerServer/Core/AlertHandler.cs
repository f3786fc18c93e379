/*
 * Supplies the "alerts" topic's SQL and row shaping to the BaseHandler it derives from. The main
 * query selects stories in the requested topic that are flagged for output and within their on-air
 * and expiry window, joined to their alert type and to the topic row, and orders them by priority.
 * ProcessSingle then turns each result row into a dynamic item holding a nested alert object.
 */
using NormeVex;
using NormeVex.SqlDataTools;
using System;
using System.Collections.Generic;
using BLSoft;
using Nancy;
using System.Dynamic;

namespace SuperTicker.PlayerServer.Core
{
	class AlertHandler : BaseHandler
	{
		public AlertHandler(InstanceData instance)
			: base(instance)
		{
		}

		public override string Topic
		{
			get
			{
				return "alerts";
			}
		}

		protected override string IdTableShorthand
		{
			get
			{
				return "S";
			}
		}

		string S
		{
			get { return IdTableShorthand; }
		}

		protected override string GetTopicBroadcastNameCommand(DataInstance db)
		{
			return
				@"SELECT SQL_CALC_FOUND_ROWS T.broadcastName as broadcastName
						FROM story_topic T
						WHERE T.ID=@subtopicId";
		}

		protected override Tuple<string, object>[] GetTopicBroadcastNameParameters(long subtopicId)
		{
			return new Tuple<string, object>[] {
				 new Tuple<string, object>("@subtopicId", subtopicId),
			};

		}

		protected override string GetOrderBy()
		{
			// Higher priority comes first, and ties fall back to ascending ID, so priorities 5, 5,
			// 2 on IDs 9, 3, 1 give 3, 9, 1.
			return $"{S}.priority DESC, {S}.ID";
		}


		protected override string GetHandlerCommand(InternalContentRequest contentRequest, DataInstance db)
		{
			// All ten placeholders take S, which must stay equal to the "story S" alias in FROM or
			// the column references break.
			return string.Format(
					@"SELECT SQL_CALC_FOUND_ROWS {0}.ID as storyId, {1}.storyText as storyText, {2}.header as header, T.broadcastName as subtopic, T.isAlert as isAlert, A.broadcastName as alertName, A.code as alertCode
						FROM story S
						LEFT JOIN story_alert_type A ON A.ID={3}.alertID
						INNER JOIN story_topic T ON T.ID=@topicId
						WHERE {4}.output
						AND {5}.topicID=@topicId
						AND ({6}.onairstart IS NULL OR {7}.onairstart <= now())
						AND ({8}.expires IS NULL OR {9}.expires>=now())",
					S, S, S, S, S, S, S, S, S, S
				);
		}

		protected override Tuple<string, object>[] GetParameters(InternalContentRequest contentRequest)
		{
			// The request's SubtopicId fills @topicId, which both filters the stories and selects
			// the one joined topic row.
			return new Tuple<string, object>[] {
				 new Tuple<string, object>("@topicId", contentRequest.SubtopicId),
			};
		}

		protected override object ProcessSingle(DataInstance db, int index, dynamic context, dynamic record, List<string> assetList)
		{
			dynamic item = new CustomDynamic();
			dynamic alert = new CustomDynamic();

			// Attached before the try, so a failure still returns the item, with whatever fields
			// were set, after logging.
			item.alert = alert;

			try
			{
				item.type = "alerts";
				item.id = record.storyId;
				item.index = index;
				item.topic = GetRundownTopics(context);

				alert.header = record.header;

				alert.code = record.alertCode;

				// Entities in the stored text are decoded, so "&amp;" becomes "&".
				alert.content = Nancy.Helpers.HttpUtility.HtmlDecode(record.storyText);

				GetDynamicFields(alert, context.request, db, "story_tag", "storyID", record.storyId);

				alert.media = GetAssociatedMedia(context.request, db, "story_media", "storyID", record.storyId, assetList);
			}
			catch (Exception ex)
			{
				ErrorLog.Log("WrapStory", ex);
			}

			return item;
		}


	}
}
