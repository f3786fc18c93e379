/*
 * Serves the "twitter" topic by reading one playlist's saved tweets a page at a time and turning
 * each row into content through the inherited tweet wrapping.
 */
using System.Collections.Generic;

namespace SuperTicker.PlayerServer.Core.TopicQuery
{
	internal class TwitterPlaylistHandler : TwitterHandler
	{
		public TwitterPlaylistHandler(InstanceData instance)
			: base(instance)
		{
		}

		override protected string Topic
		{
			get { return "twitter"; }
		}

		override protected string GetCommand(InternalContentRequest contentRequest)
		{
			// Rows are ordered by playlist priority and then by descending tweet ID. A @maxHours
			// of zero or less disables the age filter. SQL_CALC_FOUND_ROWS lets MySQL report the
			// total without the LIMIT.
			return string.Format(@"SELECT SQL_CALC_FOUND_ROWS T.ID, T.tweet, T.fromAccount, T.fromName
	                                    FROM saved_tweet T, tweet_playlist_item I
	                                    WHERE I.playlistID=@subtopicId
                                        AND T.ID=I.savedTweetID
                                        AND (@maxHours <= 0 OR TIMESTAMPDIFF(HOUR, T.created, now()) < @maxHours)
                                        ORDER BY I.priority DESC, T.tweetID DESC
                                        LIMIT {0},{1}", StartParameter(contentRequest), CountParameter(contentRequest));
		}

		override protected object ProcessSingle(NormeVex.SqlDataTools.DataInstance db, int index, dynamic context, dynamic record, List<string> assetList)
		{
			return WrapTweet(db, index, record, context, "saved_tweet_media", assetList);
		}
	}
}
