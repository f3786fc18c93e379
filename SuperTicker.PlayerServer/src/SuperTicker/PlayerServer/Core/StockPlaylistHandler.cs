/*
 * Supplies the SQL text, parameter binding and sort order a stock handler uses to load the stocks
 * of one playlist, keyed by its subtopic ID.
 */
using NormeVex.SqlDataTools;
using System;

namespace SuperTicker.PlayerServer.Core
{
	internal class StockPlaylistHandler : StockHandler
	{
		public StockPlaylistHandler(InstanceData instance) : base(instance) { }

		protected override string GetTopicBroadcastNameCommand(DataInstance db)
		{
			// Reads the playlist's name by its ID; db is not used here.
			return 	@"SELECT SQL_CALC_FOUND_ROWS T.name as broadcastName
						FROM stock_playlist T
						WHERE T.ID=@subtopicId";
		}

		protected override Tuple<string, object>[] GetTopicBroadcastNameParameters(long subtopicId)
		{
			// Binds the @subtopicId named in the name query.
			return new Tuple<string, object>[] { new Tuple<string, object>("@subtopicId", subtopicId) };
		}

		protected override string GetOrderBy()
		{
			return "I.priority DESC";
		}

		protected override string GetHandlerCommand(InternalContentRequest contentRequest, DataInstance db)
		{
			// All nine placeholders receive S, so every stock column and the join share one alias;
			// @subtopicId filters both items and playlist, tagging each row with the playlist
			// name.
			return string.Format(@"SELECT SQL_CALC_FOUND_ROWS {0}.ID, {1}.name, {2}.volume, {3}.symbol, {4}.priceChange, {5}.price, {6}.lastTrade, P.name as subtopic
										FROM stock {7}, stock_playlist_item I, stock_playlist P
										WHERE I.playlistID=@subtopicId
										AND P.ID=@subtopicId
										AND {8}.ID=I.stockID", S, S, S, S, S, S, S, S, S);
		}
	}
}
