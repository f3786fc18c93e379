/*
 * Supplies the base Facebook handler with a query for saved posts in one playlist, joined to their
 * authors, and orders them by the playlist item's priority.
 */
using System;
using MySql.Data.MySqlClient;
using NormeVex.SqlDataTools;
namespace SuperTicker.PlayerServer.Core
{
	class FacebookPlaylistHandler : FacebookHandler
	{
		public FacebookPlaylistHandler(InstanceData instance)
			: base(instance)
		{
		}

		/// <summary>
		/// Sorts by playlist priority, highest first.
		/// </summary>
		protected override string GetOrderBy()
		{
			return "I.priority DESC";
		}

		protected override string GetHandlerCommand(InternalContentRequest contentRequest, DataInstance db)
		{
			// All nine placeholders receive F. A @maxHours of zero or less turns off the age
			// filter; 24 keeps posts created under 24 hours ago. SQL_CALC_FOUND_ROWS lets MySQL's
			// FOUND_ROWS() report the total match count regardless of any LIMIT.
			return String.Format(@"SELECT SQL_CALC_FOUND_ROWS {0}.ID, {1}.message, {2}.likeCount, {3}.commentCount, {4}.fromAccount, {4}.created as time,
						U.id as userId, U.name as userName, U.about as userAbout, U.description as userDescription, U.likeCount as userLikes, U.talkingCount as userMentions
						FROM fb_post_saved {5}, fb_post_playlist_item I, fb_user U
						WHERE I.playlistID=@subtopicId
						AND {6}.ID=I.savedPostID
						AND U.ID={7}.userID
						AND (@maxHours <= 0 OR TIMESTAMPDIFF(HOUR, {8}.created, now()) < @maxHours)",
				F, F, F, F, F, F, F, F, F);
		}
	}
}
