/*
 * Supplies the Twitter-specific SQL and record shaping that the SocialMediaHandler base uses to
 * build Twitter content. It provides a topic name query, a content query, ordering and query
 * parameters, and the base runs them against a DataInstance. Each returned row goes through
 * ProcessSingle, which wraps it into a dynamic object holding the account, avatar, decoded text
 * and media. The query clauses are built on the table alias T.
 */
using Nancy;
using Nancy.Helpers;
using NormeVex;
using NormeVex.SqlDataTools;

namespace SuperTicker.PlayerServer.Core
{
	class TwitterHandler : SocialMediaHandler
	{
		public TwitterHandler(InstanceData instance) : base(instance, "twitter")
		{

		}

		public override string Topic { get { return "twitter"; } }

		protected override string IdTableShorthand { get { return "T"; } }

		/// <summary>
		/// Short alias used as the SQL table alias in the format strings below, so it always
		/// matches IdTableShorthand.
		/// </summary>
		protected string T { get { return IdTableShorthand; } }

		protected override string GetTopicBroadcastNameCommand(DataInstance db)
		{
			return "SELECT SQL_CALC_FOUND_ROWS 'Twitter' as broadcastName\r\n" +
						"\t\t\t\t\t\t\t\t\t\tFROM twitter_topic T\r\n" +
						"\t\t\t\t\t\t\t\t\t\tWHERE T.ID=@subtopicId";
		}
		protected override System.Tuple<string, object>[] GetTopicBroadcastNameParameters(long subtopicId)
		{
			return new System.Tuple<string, object>[] {
				new System.Tuple<string,object>("@subtopicId", subtopicId)
			};
		}

		protected override string GetOrderBy()
		{
			// Produces "T.tweetID DESC", so the highest tweet IDs come first.
			return string.Format("{0}.tweetID DESC",T);
		}

		protected override string GetHandlerCommand(InternalContentRequest contentRequest, DataInstance db)
		{
			// Every placeholder from {0} to {7} receives T, so all columns refer to the tweet
			// table. A @maxHours of zero or less turns off the age filter. With 24, only tweets
			// created less than 24 hours ago are kept.
			return string.Format("SELECT SQL_CALC_FOUND_ROWS {0}.ID, {1}.tweet, {2}.fromAccount, {3}.fromName \r\n" +
						"\t\t\t\t\t\t\t\t\t\tFROM tweet {4}\r\n" +
						"\t\t\t\t\t\t\t\t\t\tWHERE {5}.topicID=@subtopicId\r\n" +
						"\t\t\t\t\t\t\t\t\t\tAND {6}.approved\r\n" +
						"\t\t\t\t\t\t\t\t\t\tAND (@maxHours <= 0 OR TIMESTAMPDIFF(HOUR, {7}.created, now()) < @maxHours)", T, T, T, T, T, T, T, T);
		}
		protected override System.Tuple<string, object>[] GetParameters(InternalContentRequest contentRequest)
		{
			return new System.Tuple<string, object>[] {
				new System.Tuple<string,object>("@subtopicId", contentRequest.SubtopicId),
				new System.Tuple<string, object>("@maxHours", contentRequest.PlayerSettings.SocialMediaExpiryHours)
			};
		}

		protected override dynamic ProcessSingle(DataInstance db, int index, dynamic context, dynamic record, System.Collections.Generic.List<string> assetList)
		{
			// Uses the "tweet_media" table, so the avatar path comes from the unsaved avatar
			// format.
			return WrapTweet(db, index, record, context, "tweet_media", assetList);
		}

		protected dynamic WrapTweet(DataInstance db, int index, dynamic record, dynamic context, string mediaTable, System.Collections.Generic.List<string> assetList)
		{
			dynamic result = new CustomDynamic();
			dynamic twitter = new CustomDynamic();
			result.twitter = twitter;
            // If any step throws, the error is logged and the partly filled result is still
            // returned.
            try
            {
                result.type = "twitter";
                result.id = record.ID;
                result.index = index;
                result.topic = GetRundownTopics(context);
                twitter.account = new CustomDynamic();
                twitter.account.handle = record.fromAccount;
                twitter.account.name = record.fromName;
                twitter.account.media = GetAvatarFromTweet(context.request, record.ID, mediaTable == "saved_tweet_media");
				twitter.account.hasmedia = (twitter.account.media != null);

				// Decodes HTML entities in the stored text, for example "&amp;" to "&".
				twitter.tweet = Nancy.Helpers.HttpUtility.HtmlDecode(record.tweet);

				twitter.media = GetAssociatedMedia(context.request, db, mediaTable, "tweetID", record.ID, assetList);
				// True when at least one media item was found.
				twitter.hasmedia = twitter.media.Count > 0;
			}
            catch (System.Exception e)
            {
                BLSoft.ErrorLog.Log("WrapTweet",e);
            }
			return result;
		}

		dynamic GetAvatarFromTweet(Request request, System.Nullable<long> tweetId, bool saved, string clientPathAlternate=null)
		{
			dynamic result = new CustomDynamic();

			// With no tweet ID, the path comes from clientPathAlternate through the graphic
			// template format. With neither, an empty object is returned.
			if (tweetId.HasValue)
			{
				result.id = tweetId.Value;
				result.path = string.Format(saved ? GetSavedAvatarFormat(request) : GetAvatarFormat(request), tweetId.Value);
			}
			else if (clientPathAlternate != null)
			{
				result.path = string.Format(GetClientPathFormat(request, InstanceData.GraphicTemplate), clientPathAlternate);
			}
			return result;
		}

	}
}
