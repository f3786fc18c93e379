/*
 * Supplies the story topic's SQL, parameters and row ordering to BaseHandler, and turns each
 * result row into a dynamic item. The handler query and GetParameters share the @subtopicId name,
 * and ProcessSingle reads the column aliases storyId, header and storyText that the query defines,
 * so renaming one side means changing the other. S is the story table's alias in both the select
 * and the ORDER BY.
 */
using System;
using System.Collections.Generic;

using BLSoft;
using NormeVex;
using NormeVex.SqlDataTools;
using Chameleon.API;
using System.ServiceModel;
using System.Linq;
using System.Diagnostics;

using ReaderUtils;
using SuperTicker;
using Telerik.Windows.Controls.ScheduleView;

using System.Data.SqlClient;
using Nancy;
using Nancy.Helpers;
using Nancy.Hosting.Self;

namespace SuperTicker.PlayerServer.Core
{
	class StoryHandler : BaseHandler
	{
		public StoryHandler(InstanceData instance) : base(instance)
		{
		}

		public override string Topic => "story";
		protected override string IdTableShorthand => "S";

		protected string S => IdTableShorthand;
		protected override string GetTopicBroadcastNameCommand(DataInstance db)
		{
			string command = $@"SELECT SQL_CALC_FOUND_ROWS T.broadcastName as broadcastName
										FROM story_topic T
										WHERE T.ID=@subtopicId";
			return command;
		}


		protected override Tuple<string, object>[] GetTopicBroadcastNameParameters(long subtopicId)
		{
			List<Tuple<string, object>> parameters = new List<Tuple<string, object>>();
			parameters.Add(new Tuple<string, object>("@subtopicId", subtopicId));
			return parameters.ToArray();
		}

		protected override string GetOrderBy()
		{
			// Highest priority comes first, and ID breaks ties so stories with equal priority keep
			// a fixed order.
			return $"{S}.priority DESC, {S}.ID";
		}

		protected override string GetHandlerCommand(InternalContentRequest contentRequest, DataInstance db)
		{
			// Only rows flagged output in the requested topic are returned, and only inside their
			// air window, where a null onairstart or expires leaves that side open. The
			// story_topic join is on the parameter, not a story column, so every row carries the
			// same subtopic and isAlert; the left join keeps stories with no alert type, with null
			// alertName and alertCode.
			return $@"SELECT SQL_CALC_FOUND_ROWS {S}.ID as storyId, {S}.storyText as storyText, {S}.header as header, T.broadcastName as subtopic, T.isAlert as isAlert, A.broadcastName as alertName, A.code as alertCode
										FROM story {S}
										LEFT JOIN story_alert_type A ON A.ID={S}.alertID
										INNER JOIN story_topic T ON T.ID=@subtopicId
										WHERE {S}.output
										AND {S}.topicID=@subtopicId
										AND ({S}.onairstart IS NULL OR {S}.onairstart <= now())
										AND ({S}.expires IS NULL OR {S}.expires>=now())";
		}

		
		protected override Tuple<string, object>[] GetParameters(InternalContentRequest contentRequest)
		{
			List<Tuple<string, object>> parameters = new List<Tuple<string, object>>();
			parameters.Add(new Tuple<string, object>("@subtopicId", contentRequest.SubtopicId));
			return parameters.ToArray();
		}

		protected override object ProcessSingle(DataInstance db, int index, dynamic context, dynamic record, List<string> assetList)
		{
			dynamic item = new CustomDynamic();
			dynamic content = new CustomDynamic();
			item.story = content;
			// A failure is logged and the partly filled item is still returned, so it may lack
			// later fields such as media.
			try
			{
				item.type = "story";
				item.id = record.storyId;
				item.index = index;
				item.topic = GetRundownTopics(context);

				content.header = record.header;
				content.summary = content.header;
				// Stored text holds HTML entities, so &amp; becomes & here; summary and story then
				// copy header and this decoded text under other names.
				content.content = HttpUtility.HtmlDecode(record.storyText);
				content.story = content.content;

				GetDynamicFields(content, context.request, db, "story_tag", "storyID", record.storyId);
				content.media = GetAssociatedMedia(context.request, db, "story_media", "storyID", record.storyId, assetList);

			}
			catch (Exception exc)
			{
				ErrorLog.Log("WrapStory", exc);
			}


			return item;
		}
	}
}
