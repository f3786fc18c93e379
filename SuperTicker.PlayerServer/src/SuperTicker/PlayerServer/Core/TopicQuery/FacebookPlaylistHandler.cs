/*
 * Builds the MySQL query that lists the saved Facebook posts in one playlist, each joined to the
 * user who posted it, with the highest playlist priority first. The paging values come from the
 * base handler, while @subtopicId and @maxHours are left as named query parameters.
 */
using System.Data.Common;

using RMGeneric;
using FacebookFinder;

namespace SuperTicker.PlayerServer.Core.TopicQuery
{
    class FacebookPlaylistHandler:FacebookHandler
    {
        public FacebookPlaylistHandler(InstanceData instance)
            : base(instance)
        {
        }

        protected override string Topic
        {
            get { return "facebook"; }
        }

        protected override string GetCommand(InternalContentRequest contentRequest)
        {
            // SQL_CALC_FOUND_ROWS lets FOUND_ROWS() report the full match count despite LIMIT
            // offset,count. A @maxHours of 0 or less turns off the age filter, while 24 keeps only
            // posts less than 24 whole hours old.
            return string.Format("SELECT SQL_CALC_FOUND_ROWS F.ID, F.message, F.likeCount, F.commentCount, F.fromAccount,\r\n\t                                    U.id as userId, U.name as userName, U.about as userAbout, U.description as userDescription, U.likeCount as userLikes, U.talkingCount as userMentions\r\n\t                                    FROM fb_post_saved F, fb_post_playlist_item I, fb_user U\r\n\t                                    WHERE I.playlistID=@subtopicId\r\n                                        AND F.ID=I.savedPostID\r\n                                        AND U.ID=F.userID\r\n                                        AND (@maxHours <= 0 OR TIMESTAMPDIFF(HOUR, F.created, now()) < @maxHours)\r\n                                        ORDER BY I.priority DESC\r\n                                        LIMIT {0},{1}", StartParameter(contentRequest), CountParameter(contentRequest));
        }
    }
}
