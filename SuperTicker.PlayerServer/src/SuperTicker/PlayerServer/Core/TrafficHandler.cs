/*
 * Serves the "traffic" topic by giving BaseHandler its SQL text, parameters and sort column, and
 * by shaping each returned row into a nested dynamic object. The query takes a subtopic id, joins
 * that traffic report to its traffic rows and their type names, and also returns the report's
 * broadcast name. ProcessSingle builds the object for one record. It adds a camera feed, whose
 * path comes from a per-request URL format and may gain a format query parameter chosen from the
 * MIME type, and then adds tag-based dynamic fields.
 */
using Nancy;
using Nancy.Helpers;
using System.Collections.Generic;
using NormeVex;
using NormeVex.SqlDataTools;

namespace SuperTicker.PlayerServer.Core
{
    class TrafficHandler : BaseHandler
    {
        public TrafficHandler(InstanceData instance) : base(instance)
        {
        }

        #region Properties

        public override string Topic => "traffic";
        protected override string IdTableShorthand => "R";
        /// <summary>
        /// R is the traffic table alias used in the query, so changing IdTableShorthand renames
        /// that alias too.
        /// </summary>
        protected string R => IdTableShorthand;

        #endregion

        #region BaseHandler Functions

        protected override string GetTopicBroadcastNameCommand(DataInstance db)
        {
            return
				@"SELECT SQL_CALC_FOUND_ROWS T.broadcastName as broadcastName
										FROM traffic_report T
										WHERE T.ID=@subtopicId";
        }

		protected override System.Tuple<string, object>[] GetTopicBroadcastNameParameters(long subtopicId)
		{
			// The parameter name must match the @subtopicId placeholder in the broadcast-name
			// query.
			return new System.Tuple<string, object>[]
			{
				new System.Tuple<string, object>("@subtopicId", subtopicId)
			};
		}

        protected override string GetOrderBy()
        {
            return "roadName";
        }

        protected override string GetHandlerCommand(InternalContentRequest contentRequest, DataInstance db)
        {
            // The output filter sits in the LEFT JOIN condition, not in WHERE, so a report with no
            // output-enabled traffic rows still returns one row with null traffic columns.
            return $@"SELECT SQL_CALC_FOUND_ROWS {R}.ID, {R}.roadName, {R}.roadIconName, {R}.placeName, {R}.currentDriveTime, {R}.normalDriveTime, T.name as type, {R}.updateText, {R}.route, TR.broadcastName as subtopic
										FROM traffic_report TR
										LEFT JOIN traffic {R} ON {R}.reportID=TR.ID AND {R}.output != 0
										LEFT JOIN traffic_type T ON {R}.typeID=T.ID
										WHERE TR.ID=@subtopicId";
        }

        protected override System.Tuple<string, object>[] GetParameters(InternalContentRequest contentRequest)
        {
			// Binds the request's subtopic id to the @subtopicId placeholder in the handler query.
			return new System.Tuple<string, object>[]
			{
				new System.Tuple<string, object>("@subtopicId", contentRequest.SubtopicId)
			};
        }

        protected override dynamic ProcessSingle(DataInstance db, int index, dynamic context, dynamic record, List<string> assetList)
        {
            dynamic dynamicObject = new CustomDynamic();
            dynamic trafficObject = new CustomDynamic();

            dynamicObject.traffic = trafficObject;
            dynamicObject.type = "traffic";
            dynamicObject.id = record.ID;
            dynamicObject.index = index;
            dynamicObject.topic = GetRundownTopics(context);

            // Only the road name and route are HTML-decoded; the other text fields are passed on
            // as stored.
            trafficObject.road = HttpUtility.HtmlDecode(record.roadName);
            trafficObject.media = record.roadIconName;
            trafficObject.type = record.type;
            trafficObject.location = record.placeName;
            // If record.ID is null, as in a row left empty by the LEFT JOIN, no alternate path is
            // given, so the camera object stays empty.
            trafficObject.camera = GetCameraFeed(context.request, record.ID, null);
            trafficObject.time = new CustomDynamic();
            trafficObject.time.current = record.currentDriveTime;
            trafficObject.time.normal = record.normalDriveTime;
            trafficObject.update = record.updateText;
            trafficObject.route = HttpUtility.HtmlDecode(record.route);

            GetDynamicFields(trafficObject, context.request, db, "traffic_tag", "trafficID", record.ID);

            return dynamicObject;
        }

        #endregion

        #region Helper Functions

        private dynamic GetCameraFeed(Request request, long? trafficId, string clientPathAlternate = null)
        {
            dynamic cameraObject = new CustomDynamic();

            if (trafficId != null)
            {
                cameraObject.id = trafficId.Value;

                // Build web stream URL
                var dynamicTestUrl = string.Format(GetCameraFeedFormat(request), trafficId.Value);

                // Check MIMEType override
                var mimeType = GetMimeType(dynamicTestUrl);

                // Attempt to get corresponding format
                if (!string.IsNullOrEmpty(mimeType))
                {
                    var format = GetFormatFromMimeType(mimeType);

                    if (!string.IsNullOrEmpty(format))
                    {
                        // For example, a URL "cam/5" with format "mp4" becomes "cam/5?format=mp4",
                        // while "cam/5?a=1" becomes "cam/5?a=1&format=mp4".
                        string extra = dynamicTestUrl.Contains("?") ? "&format" : "?format";
                        dynamicTestUrl += $"{extra}={format}";
                    }
                }

                cameraObject.path = dynamicTestUrl;
            }
            else if (clientPathAlternate != null)
            {
                // This branch runs only when there is no traffic id but an alternate client path
                // was given.
                cameraObject.path = string.Format(GetClientPathFormat(request, InstanceData.GraphicTemplate), clientPathAlternate);
            }

            return cameraObject;
        }

        #endregion
    }
}
