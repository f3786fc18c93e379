/*
 * Builds a paged MySQL query listing the stocks in the playlist given by @subtopicId, under the
 * "financial" topic.
 */
namespace SuperTicker.PlayerServer.Core.TopicQuery
{
	class StockPlaylistHandler : StockHandler
	{
		public StockPlaylistHandler(InstanceData instance) : base(instance) { }

		protected override string Topic { get { return @"financial"; } }

		protected override string GetCommand(InternalContentRequest contentRequest)
		{
			// Joining items to the playlist row gives each stock the playlist name as subtopic;
			// SQL_CALC_FOUND_ROWS keeps the full match count despite LIMIT, and rows sort by item
			// priority, highest first.
			return string.Format(@"SELECT SQL_CALC_FOUND_ROWS S.ID, S.name, S.volume, S.symbol, S.priceChange, S.price, S.lastTrade, P.name as subtopic
	                                    FROM stock S, stock_playlist_item I, stock_playlist P
                                        WHERE I.playlistID=@subtopicId
                                        AND P.ID=@subtopicId
                                        AND S.ID=I.stockID
                                        ORDER BY I.priority DESC
                                        LIMIT {0},{1}",
											StartParameter(contentRequest), CountParameter(contentRequest));
		}
	}
}
