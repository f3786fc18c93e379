/*
 * Builds the playlist query over saved tweets, its ordering, and the conversion of each returned
 * row through WrapTweet using the saved tweet media table.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using NormeVex.SqlDataTools;

namespace SuperTicker.PlayerServer.Core {
    internal class TwitterPlaylistHandler : TwitterHandler {
        public TwitterPlaylistHandler(InstanceData instance)
            : base(instance) {
        }
        protected override string GetOrderBy() {
            // Higher playlist priority comes first; within equal priority, larger tweet IDs come
            // first.
            return string.Format("I.priority DESC, {0}.tweetID DESC", T);
        }
        protected override string GetHandlerCommand(InternalContentRequest contentRequest, DataInstance db) {
            // A @maxHours of zero or less turns off the age filter; with 24, only tweets created
            // under 24 hours ago pass.
            return string.Format(@"SELECT SQL_CALC_FOUND_ROWS {0}.ID, {1}.tweet, {2}.fromAccount, {3}.fromName
										FROM saved_tweet {4}, tweet_playlist_item I
										WHERE I.playlistID=@subtopicId
										AND {5}.ID=I.savedTweetID
										AND (@maxHours <= 0 OR TIMESTAMPDIFF(HOUR, {6}.created, now()) < @maxHours)", T, T, T, T, T, T, T);
        }
        protected override object ProcessSingle(DataInstance db, int index, object context, object record, List<string> assetList) {
            return WrapTweet(db, index, (dynamic)record, (dynamic)context, "saved_tweet_media", assetList);
        }
    }
}
