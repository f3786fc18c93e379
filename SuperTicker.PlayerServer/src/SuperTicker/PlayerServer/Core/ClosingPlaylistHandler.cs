/*
 * Narrows the closings handler to one playlist: the subtopic id selects a closing_playlist row,
 * whose name becomes the broadcast name. Row processing and the C alias come from ClosingHandler;
 * only the queries, their parameter and the ordering change.
 */
using System;
using NormeVex;

namespace SuperTicker.PlayerServer.Core
{

	/// <summary>
	/// A handler for closings on a playlist.
	/// </summary>
	class ClosingPlaylistHandler : ClosingHandler
	{

		public ClosingPlaylistHandler(InstanceData instance) : base(instance)
		{
		}

		protected override string GetTopicBroadcastNameCommand(NormeVex.SqlDataTools.DataInstance db)
		{
			return @"SELECT SQL_CALC_FOUND_ROWS P.name as broadcastName
										FROM closing_playlist P
										WHERE P.ID=@subtopicId";
		}

		protected override Tuple<string, object>[] GetTopicBroadcastNameParameters(long subtopicId)
		{
			return new Tuple<string, object>[] {
				new Tuple<string, object>("@subtopicId", subtopicId)
			};
		}

		protected override string GetOrderBy()
		{
			return "I.priority DESC, " + C + ".name";
		}

		/// <summary>
		/// Returns any handler-specific commands.
		/// </summary>
		/// <returns>A list of commands.</returns>
		protected override string GetHandlerCommand(InternalContentRequest contentRequest, NormeVex.SqlDataTools.DataInstance db)
		{
			// The WHERE test on I.playlistID turns the LEFT joins into a filter, so only
			// institutions on this playlist with output set are returned.
			return @"SELECT SQL_CALC_FOUND_ROWS " + C + @".ID, " + C + @".name, S.name as status, T.broadcastName as institutionType, P.name as subtopic
										FROM closing_institution " + C + @"
										LEFT JOIN closing_playlist_item I ON " + C + @".ID=I.institutionID
										LEFT JOIN closing_playlist P ON P.ID=I.playlistID
										LEFT JOIN closing_status S ON S.ID=" + C + @".statusID
										LEFT JOIN closing_institution_type T ON " + C + @".typeID=T.ID
										WHERE I.playlistID=@subtopicId
										AND " + C + @".output";
		}
	}
}
