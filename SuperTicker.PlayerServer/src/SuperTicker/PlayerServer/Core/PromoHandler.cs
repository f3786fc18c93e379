using Nancy;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SuperTicker.PlayerServer.Core {
	class PromoHandler : BaseHandler {
		public PromoHandler(InstanceData instance) : base(instance) { }

		public override string Topic => "promo";

		protected override string IdTableShorthand => "P";
		/// <summary>
		/// P is the table alias used throughout the query strings and ORDER BY.
		/// </summary>
		string P => IdTableShorthand; //shorthand for convenience

		protected override string GetTopicBroadcastNameCommand(NormeVex.SqlDataTools.DataInstance db) {
			//this is when you want some description of the topic to be displayed, like a broadcast name
			return @"SELECT SQL_CALC_FOUND_ROWS T.NickName as broadcastName
										FROM promo_topic T
										WHERE T.ID=@subtopicId";
		}

		protected override Tuple<string, object>[] GetTopicBroadcastNameParameters(long subtopicId) {
			return new[] { // these are params for the query above
				new Tuple<string, object>("@subtopicId", subtopicId)
			};
		}

		protected override string GetOrderBy() {
			return $"{P}.priority DESC"; // or customize this
		}

		protected override string GetHandlerCommand(InternalContentRequest contentRequest,
		NormeVex.SqlDataTools.DataInstance db) {
			//the context, if set in the CustomizeContext, can be referenced here as you build your command string
			return $@"SELECT SQL_CALC_FOUND_ROWS {P}.ID, {P}.artID, {P}.descriptor, T.NickName as subtopic FROM promo {P}
										INNER JOIN promo_topic T ON T.ID=@subtopicId
										INNER JOIN promo_channel PC ON PC.promoID = {P}.ID AND PC.channelID = @channelId
										WHERE {P}.spotID=T.SpotID
										AND {P}.output
										AND NOT {P}.deleted
										AND ({P}.endDate is NULL OR {P}.endDate >= current_date())
										AND ({P}.startDate is NULL OR {P}.startDate <= current_date())
										AND ({P}.endTime IS NULL OR {P}.endTime >= current_time())
										AND ({P}.startTime IS NULL OR {P}.startTime <= current_time())";
		}

		protected override Tuple<string, object>[] GetParameters(InternalContentRequest contentRequest) {
			return new[] { // these are params for the query above
				new Tuple<string, object>("@subtopicId", contentRequest.SubtopicId),
				new Tuple<string, object>("@channelId", contentRequest.ChannelId)
			};
		}

		/// <summary>
		/// ProcessSingle reads channelId from the context, so this must stay set.
		/// </summary>
		protected override void CustomizeContext(NormeVex.SqlDataTools.DataInstance db, InternalContentRequest contentRequest, NormeVex.CustomDynamic context) {
			//optional.  anything that your query above or your ProcessSingle below requires can go in the context here
			((dynamic)context).channelId = contentRequest.ChannelId;
		}

		protected override object ProcessSingle(NormeVex.SqlDataTools.DataInstance db, int index, dynamic context, dynamic record, List<string> assetList) {
			//if you need to pull captions or format a caption, you'll want to make an output object that you'll return (not the context, but a separate object)
			dynamic output = new NormeVex.CustomDynamic();
			dynamic promo = new NormeVex.CustomDynamic();
			output.promo = promo;

			output.type = "promo";

			output.topic = GetRundownTopics(context);
			output.id = record.ID;

			output.channelId = context.channelId;
			output.index = index;

			// artID is slotted into the format returned for this request, giving the media
			// reference the player loads.
			promo.media = string.Format(GetPromoFormat(context.request), record.artID);

			// Captions come back ordered by captionNumber, so the first element is the lowest
			// numbered caption.
			promo.captions = db.QuerySet<string>(
				@"SELECT captionContent FROM promo_caption WHERE promoID=@promoId ORDER BY captionNumber",
				new[] { new Tuple<string, object>("@promoId", record.ID) },
				rowPostStep: (dataInstance, ind, rec, ctxt) => {

					return rec.captionContent; //here you can build your object that you want to add to the captions array
				}).ToList();

			// Only promos with at least one caption get a caption field; with none, players see
			// the captions list empty and caption unset, so readers must treat caption as
			// optional.
			if(promo.captions.Count > 0) {
				promo.caption = promo.captions[0];
			}
			return output;
		}
	}
}
