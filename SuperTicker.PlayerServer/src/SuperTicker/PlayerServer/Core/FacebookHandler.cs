/*
 * Supplies the Facebook-specific SQL and record shaping for a social media handler. The main query
 * selects approved posts for a subtopic, joins their search group, topic and author, optionally
 * drops posts older than a set number of hours, and is ordered newest first. Each row is then
 * turned by WrapPost into a dynamic wrapper holding the post, its author's account details and
 * avatar path, and media from fb_post_media. The alias from IdTableShorthand is spliced into both
 * the ORDER BY and the main query, so the two stay consistent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nancy;
using NormeVex;
using NormeVex.SqlDataTools;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
namespace SuperTicker.PlayerServer.Core
{
	class FacebookHandler : SocialMediaHandler
	{
		public FacebookHandler(InstanceData instance) : base(instance, "fb")
		{
		}

		public override string Topic
		{
			get
			{
				return "facebook";
			}
		}

		protected override string IdTableShorthand
		{
			get
			{
				return "F";
			}
		}

		/// <summary>
		/// Short alias used in string.Format below; changing IdTableShorthand renames the fb_post
		/// alias in every generated clause.
		/// </summary>
		protected string F
		{
			get
			{
				return IdTableShorthand;
			}
		}

		protected override string GetTopicBroadcastNameCommand(DataInstance db)
		{
			// Returns the constant 'Facebook' for the topic row whose ID matches @subtopicId;
			// SQL_CALC_FOUND_ROWS lets MySQL's FOUND_ROWS() report the match count afterwards.
			return @"SELECT SQL_CALC_FOUND_ROWS 'Facebook' as broadcastName
										FROM fb_topic T
										WHERE T.ID=@subtopicId";
		}

		protected override Tuple<string, object>[] GetTopicBroadcastNameParameters(long subtopicId)
		{
			return Tuple.Create("@subtopicId", (object)subtopicId).ListFromItem();
		}

		protected override string GetOrderBy()
		{
			return string.Format("{0}.time DESC", F);
		}

		protected override string GetHandlerCommand(InternalContentRequest contentRequest, DataInstance db)
		{
			// All eleven placeholders receive F, so with "F" each one becomes, for example,
			// "F.time". A @maxHours of zero or less turns off the age filter; with 24, only posts
			// less than 24 whole hours old pass.
			return string.Format(@"SELECT SQL_CALC_FOUND_ROWS {0}.ID, {1}.message, {2}.likeCount, {3}.commentCount, {4}.fromAccount, {5}.time as time, U.id as userId, U.name as userName, U.about as userAbout, U.description as userDescription, U.likeCount as userLikes, U.talkingCount as userMentions, T.topic, T.broadcastCount
										FROM fb_post {6}, fb_topic T, fb_search_group G, fb_user U
										WHERE T.ID=@subtopicId
										AND G.topicID=@subtopicId
										AND {7}.searchGroupID=G.ID
										AND U.ID={8}.userID
										AND {9}.approved
										AND (@maxHours <= 0 OR TIMESTAMPDIFF(HOUR, {10}.time, now()) < @maxHours)", F, F, F, F, F, F, F, F, F, F, F);
		}

		protected override Tuple<string, object>[] GetParameters(InternalContentRequest contentRequest)
		{
			// Names must match the @ parameters in GetHandlerCommand; SocialMediaExpiryHours
			// drives the age filter.
			return Tuple.Create("@subtopicId", contentRequest.SubtopicId as object)
				.Append(Tuple.Create("@maxHours", contentRequest.PlayerSettings.SocialMediaExpiryHours as object))
				.ToArray();
		}

		protected override dynamic ProcessSingle(DataInstance db, int index, dynamic context, dynamic record, List<string> assetList)
		{
			return WrapPost(db, index, record, context, "fb_post_media", assetList);
		}

		private dynamic GetFbUserImage(Request request, long? userId, string clientPathAlternate = null)
		{
			// Returns an object with id and an avatar path when userId is set, only a client path
			// when the alternate is given, and otherwise an empty object.
			dynamic user = new CustomDynamic();
			if (userId != null)
			{
				user.id = userId.Value;
				user.path = string.Format(GetFbUserImageFormat(request), userId.Value);
			}
			else if (clientPathAlternate != null)
			{
				user.path = string.Format(GetClientPathFormat(request, InstanceData.GraphicTemplate), clientPathAlternate);
			}
			return user;
		}

		protected dynamic WrapPost(DataInstance db, int index, dynamic record, dynamic context, string mediaTable, List<string> assetList)
		{
			dynamic wrapper = new CustomDynamic();
			dynamic post = new CustomDynamic();
			wrapper.facebook = post;
			wrapper.type = "facebook";
			wrapper.id = record.ID;
			wrapper.index = index;
			wrapper.topic = GetRundownTopics(context);

			// The account block is added only when the joined user row has a name; otherwise
			// post.account is never set.
			if (record.userName != null)
			{
				post.account = new CustomDynamic();
				post.account.name = record.userName;
				post.account.about = record.userAbout;
				post.account.description = record.userDescription;
				post.account.likes = record.userLikes;
				post.account.mentions = record.userMentions;
				post.account.media = GetFbUserImage(context.request, record.userId);
			}
			post.post = new CustomDynamic();
			post.post.message = record.message;
			post.post.likes = record.likeCount;
			post.post.name = record.fromAccount;
			post.post.time = record["time"];
			// Media rows are matched on postID equal to this record's ID in the given table, and
			// assetList is passed through.
			post.post.media = GetAssociatedMedia(context.request, db, mediaTable, "postID", record.ID, assetList);
			return wrapper;
		}
	}
}
