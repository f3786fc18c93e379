/*
 * Supplies the "custom" topic's SQL and record shaping to the BaseHandler pipeline. The query
 * overrides return SQL text, and separate overrides return parameter tuples; both sides use the
 * name @subtopicId, so they must stay in step. ProcessSingle turns one query row into a dynamic
 * object, with the row's fields and tags under a nested custom member.
 */
using BLSoft;
using NormeVex;
using NormeVex.Automation;
using NormeVex.SqlDataTools;
using System;
using System.Collections.Generic;
using System.Web;

namespace SuperTicker.PlayerServer.Core
{
	#region Custom Content Topic Data Handling and Initialization

	class CustomHandler : BaseHandler
	{
		public CustomHandler(InstanceData instance)
			: base(instance)
		{
		}

		public override string Topic
		{
			get
			{
				return "custom";
			}
		}

		protected override string IdTableShorthand
		{
			get
			{
				return "C";
			}
		}

		// When composing the SQL string, the class accessor can use the abbreviation "C" in place of BaseHandler.IdTableShorthand
		// which is cumbersome to work with and causes readability issues.
		protected string C
		{
			get
			{
				return IdTableShorthand;
			}
		}

		#region Data Source / Dynamic Declaration Methods

		protected override string GetTopicBroadcastNameCommand(DataInstance db)
		{
			return @"SELECT SQL_CALC_FOUND_ROWS T.broadcastName as broadcastName
										FROM custom_topic T
										WHERE T.ID=@subtopicId";
		}

		protected override Tuple<string, object>[] GetTopicBroadcastNameParameters(long subtopicId)
		{
			return new Tuple<string, object>[]
			{
				new Tuple<string, object>("@subtopicId", subtopicId)
			};
		}

		protected override string GetOrderBy()
		{
			// Highest priority first, with ID breaking ties; for priorities 5, 5, 1 with IDs 9, 3,
			// 2 the order is 3, 9, 2.
			return $"{C}.priority DESC, {C}.ID";
		}

		/// <summary>
		/// The join matches custom_topic on the parameter rather than a column of custom, so every
		/// row gets the same subtopic name.
		/// </summary>
		protected override string GetHandlerCommand(InternalContentRequest contentRequest, DataInstance db)
		{
			// c = 'output' indicates that the record is valid and visible.
			return $@"SELECT SQL_CALC_FOUND_ROWS {C}.ID as customId, T.broadcastName as subtopic
                                        FROM custom {C}
                                        INNER JOIN custom_topic T ON T.ID=@subtopicId
                                        WHERE {C}.output
                                        AND {C}.topicID=@subtopicId";
		}

		protected override Tuple<string, object>[] GetParameters(InternalContentRequest contentRequest)
		{
			return new Tuple<string, object>[]
			{
				new Tuple<string, object>("@subtopicId", contentRequest.SubtopicId)
			};
		}
		#endregion

		#region Main Processing

		protected override object ProcessSingle(DataInstance db, int index, dynamic context, dynamic record, List<string> assetList)
		{
			#region Dynamic Data

			dynamic dynamicTopic = new CustomDynamic();

			dynamic dynamicData = new CustomDynamic();

			// Sets the value of the dynamic variable
			dynamicTopic.custom = dynamicData;

			try
			{
				dynamicTopic.type = "custom";

				dynamicTopic.id = record.customId;

				dynamicTopic.index = index;
				dynamicTopic.topic = GetRundownTopics(context);

				#endregion
				#region Set Tags and Record Fields

				// Field and tag values are read from custom_tag rows whose customID matches this
				// record.
				GetDynamicFields(dynamicData, context.request, db, "custom_tag", "customID", record.customId, context.setId);

				#endregion
			}
			catch (Exception e)
			{
				ErrorLog.Log("WrapCustom", e);
			}
			return dynamicTopic;
		}

		#endregion
	}
	#endregion
}
