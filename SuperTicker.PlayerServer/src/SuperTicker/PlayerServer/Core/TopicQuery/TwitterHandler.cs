/*
 * Serves the "twitter" topic to the base handler by building a paged query for approved tweets in
 * one subtopic, binding its parameters and turning each returned row into a dynamic object. The
 * object holds the account, the decoded text, an avatar path and the linked media. Derived
 * handlers can call WrapTweet with another media table, which also switches the avatar path
 * format.
 */
using BLSoft;
using Nancy;
using NormeVex;
using NormeVex.SqlDataTools;
using System;
using System.Collections.Generic;

#nullable disable
namespace SuperTicker.PlayerServer.Core.TopicQuery
{
    internal class TwitterHandler : BaseHandler
    {
        public TwitterHandler(InstanceData instance)
          : base(instance)
        {
        }

        protected override string Topic => "twitter";

        protected override string GetCommand(InternalContentRequest contentRequest) => string.Format("SELECT SQL_CALC_FOUND_ROWS T.ID, T.tweet, T.fromAccount, T.fromName \r\n\t                                    FROM tweet T\r\n\t                                    WHERE T.topicID=@subtopicId\r\n\t                                    AND T.approved\r\n                                        AND (@maxHours <= 0 OR TIMESTAMPDIFF(HOUR, T.created, now()) < @maxHours)\r\n\t                                    ORDER BY T.tweetID DESC\r\n                                        LIMIT {0},{1}"
          , (object)this.StartParameter(contentRequest), (object)this.CountParameter(contentRequest));

        protected override Tuple<string, object>[] GetParameters(
          InternalContentRequest contentRequest)
        {
            // These names must match the placeholders in GetCommand's SQL.
            Tuple<string, object>[] parameters = new Tuple<string, object>[2];
            parameters[0] = new Tuple<string, object>("@subtopicId", contentRequest.SubtopicId);
            parameters[1] = new Tuple<string, object>("@maxHours", contentRequest.PlayerSettings.SocialMediaExpiryHours);
            return parameters;
        }

        protected override object ProcessSingle(
          DataInstance db,
          int index,
          dynamic context,
          dynamic record,
          List<string> assetList)
        {
            return (object)this.WrapTweet(db, index, record, context, "tweet_media", assetList);
        }

        protected object WrapTweet(
          DataInstance db,
          int index,
          dynamic record,
          dynamic context,
          string mediaTable,
          List<string> assetList)
        {
            // Both objects are linked before the try, so a failure partway still returns the
            // fields set so far.
            dynamic data = new CustomDynamic();
            dynamic obj = (dynamic)new CustomDynamic();
            data.twitter = obj;
            try
            {
                data.type = "twitter";
                data.id = record.ID;
                data.index = index;
                data.topic = "Twitter";
                obj.account = new CustomDynamic();
                obj.account.handle = record.fromAccount;
                obj.account.name = record.fromName;
                // Decodes HTML entities, so "&amp;" becomes "&".
                obj.tweet = Nancy.Helpers.HttpUtility.HtmlDecode(record.tweet);
                // Only the exact name "saved_tweet_media" picks the saved-avatar format, and any
                // other table uses the normal one.
                if (mediaTable == "saved_tweet_media")
                {
                    obj.account.media = this.GetAvatarFromSavedTweet(context.request, record.ID);
                }
                else
                {
                    obj.account.media = this.GetAvatarFromTweet(context.request, record.ID);
                }
                // Fetches the rows in mediaTable whose tweetID equals this record's ID, passing
                // assetList through.
                obj.media = this.GetAssociatedMedia(context.request, db, mediaTable, "tweetID", record.ID, assetList);
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so the caller still gets the partly
                // filled object.
                ErrorLog.Log(nameof(WrapTweet), ex);
            }
            return (object)data;
        }

        /// <summary>
        /// With an id, the avatar format is filled with it at {0}. Without one, the client path
        /// format is filled with clientPathAlternate. With neither, an empty object is returned.
        /// </summary>
        private dynamic GetAvatarFromTweet(Request request, long? tweetId, string clientPathAlternate = null)
        {
            dynamic avatarFromTweet = (dynamic)new CustomDynamic();
            if (tweetId.HasValue)
            {
                avatarFromTweet.id = tweetId.Value;
                avatarFromTweet.path = string.Format(this.GetAvatarFormat(request), (object)tweetId.Value);
            }
            else if (clientPathAlternate != null)
                avatarFromTweet.path = string.Format(this.GetClientPathFormat(request, this.InstanceData.GraphicTemplate), (object)clientPathAlternate);
            return (object)avatarFromTweet;
        }

        /// <summary>
        /// Works like GetAvatarFromTweet, but builds the path from the saved-avatar format.
        /// </summary>
        private dynamic GetAvatarFromSavedTweet(
          Request request,
          long? tweetId,
          string clientPathAlternate = null)
        {
            dynamic tweet = (dynamic)new CustomDynamic();
            if (tweetId.HasValue)
            {
                tweet.id = tweetId.Value;
                tweet.path = string.Format(this.GetSavedAvatarFormat(request), (object)tweetId.Value);
            }
            else if (clientPathAlternate != null)
                tweet.path = string.Format(this.GetClientPathFormat(request, this.InstanceData.GraphicTemplate), (object)clientPathAlternate);
            return (object)tweet;
        }
    }
}
