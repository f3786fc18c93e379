/*
 * Serves Facebook posts for a ticker topic query. It builds a paged MySQL query for approved posts
 * in one subtopic, joining each post to its search group, topic and author, and binds the subtopic
 * id and an age limit. It then turns each row into a nested dynamic object holding the post, an
 * optional author account and media. Paging values, image path formats and media lookup come from
 * the base handler, while this class supplies the topic name, SQL, parameters and the shaping of
 * each row.
 */
using Nancy;
using NormeVex;
using NormeVex.SqlDataTools;
using System;
using System.Collections.Generic;

namespace SuperTicker.PlayerServer.Core.TopicQuery
{
    class FacebookHandler : BaseHandler
    {
        public FacebookHandler(InstanceData instance) : base(instance)
        {
        }

        protected override string Topic
        {
            get
            {
                return "facebook";
            }
        }

        protected override string GetCommand(InternalContentRequest contentRequest)
        {
            // SQL_CALC_FOUND_ROWS makes MySQL count every matching row despite LIMIT. A @maxHours
            // of zero or less turns off the age filter, so 24 keeps only posts under 24 hours old.
            // The start and count values are formatted straight into the text rather than bound as
            // parameters.
            return String.Format(@"SELECT SQL_CALC_FOUND_ROWS F.ID, F.message, F.likeCount, F.commentCount, F.fromAccount, F.time as time, U.id as userId, U.name as userName, U.about as userAbout, U.description as userDescription, U.likeCount as userLikes, U.talkingCount as userMentions, T.topic, T.broadcastCount
	                                    FROM fb_post F, fb_topic T, fb_search_group G, fb_user U
	                                    WHERE T.ID=@subtopicId
                                        AND G.topicID=@subtopicId
                                        AND F.searchGroupID=G.ID
                                        AND U.ID=F.userID
	                                    AND F.approved
                                        AND (@maxHours <= 0 OR TIMESTAMPDIFF(HOUR, F.time, now()) < @maxHours)
	                                    ORDER BY F.time DESC
                                        LIMIT {0},{1}", StartParameter(contentRequest), CountParameter(contentRequest));
        }

        protected override Tuple<string, object>[] GetParameters(InternalContentRequest contentRequest)
        {
            return new Tuple<string, object>[]
            {
                new Tuple<string, object>("@subtopicId", contentRequest.SubtopicId),
                new Tuple<string, object>("@maxHours", contentRequest.PlayerSettings.SocialMediaExpiryHours)
            };
        }
        protected override object ProcessSingle(DataInstance db, int index, dynamic context, dynamic record, List<string> assetList)
        {
            // Media rows are read from fb_post_media; WrapPost is protected so a subclass can pass
            // another table.
            return WrapPost(db, index, record, context, "fb_post_media", assetList);
        }

        /// <summary>
        /// A user id takes precedence over the client path; if both are null the object is returned
        /// empty.
        /// </summary>
        private dynamic GetFBUserImage(Request request, long? userId, string clientPathAlternate = null)
        {
            dynamic output = new CustomDynamic();

            if (userId != null)
            {
                output.id = userId.Value;
                output.path = String.Format(GetFBUserImageFormat(request), userId.Value);
            }
            else if (clientPathAlternate != null)
            {
                output.path = String.Format(GetClientPathFormat(request, InstanceData.GraphicTemplate), clientPathAlternate);
            }

            return output;
        }

        protected dynamic WrapPost(DataInstance db, int index, dynamic record, dynamic context, string mediaTable, List<string> assetList)
        {
            dynamic wrapper = new CustomDynamic();

            dynamic post = new CustomDynamic();

            wrapper.facebook = post;

            wrapper.type = "facebook";
            wrapper.id = record.ID;

            wrapper.index = index;

            wrapper.topic = "Facebook";

            // The account block is only added when the row carries a user name; otherwise post has
            // no account member.
            if (record.userName != null)
            {
                dynamic account = post.account = new CustomDynamic();
                account.name = record.userName;
                account.about = record.userAbout;
                account.description = record.userDescription;
                account.likes = record.userLikes;
                account.mentions = record.userMentions;
                account.media = GetFBUserImage(context.request, record.userId);
            }

            dynamic content = post.post = new CustomDynamic();

            content.message = record.message;
            content.likes = record.likeCount;
            content.name = record.fromAccount;
            content.time = record.time;
            // Media rows are matched on their postID column against this post's ID, and assetList
            // is handed on to the media lookup.
            content.media = GetAssociatedMedia(context.request, db, mediaTable, "postID", record.ID, assetList);

            return wrapper;
        }
    }
}
