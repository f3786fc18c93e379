/*
 * Supplies stock-market data for the "financial" topic to a shared base handler. It provides the
 * SQL text, the parameter tuples and the sort column, and it turns each returned record into a
 * nested dynamic object. One subtopic id filters both the stock rows and their topic row, whose
 * market column serves as the subtopic or broadcast name.
 */
using System;
using System.Collections.Generic;
using NormeVex;
using NormeVex.SqlDataTools;
using BLSoft;
using Chameleon.API;


namespace SuperTicker.PlayerServer.Core
{
    internal class StockHandler : BaseHandler
    {
        public StockHandler(InstanceData instance) : base(instance)
        {
        }

        public override string Topic
        {
            get { return "financial"; }
        }
        protected override string IdTableShorthand
        {
            get
            {
                return "S";
            }
        }
        /// <summary>
        /// Mirrors IdTableShorthand so the query template can use a short alias, and changing that
        /// override renames every alias at once.
        /// </summary>
        protected string S
        {
            get
            {
                return IdTableShorthand;
            }
        }
        protected override string GetTopicBroadcastNameCommand(DataInstance db)
        {
            return @"SELECT SQL_CALC_FOUND_ROWS T.market as broadcastName
										FROM stock_topic T
										WHERE T.ID=@subtopicId";
        }
        protected override Tuple<string, object>[] GetTopicBroadcastNameParameters(long subtopicId)
        {
            return new Tuple<string, object>[] { new Tuple<string, object>("@subtopicId", subtopicId) };
        }
        protected override string GetOrderBy()
        {
            return "name";
        }
        protected override string GetHandlerCommand(InternalContentRequest contentRequest, DataInstance db)
        {
            // All ten placeholders take S, so with "S" the template reads "FROM stock S" and
            // "S.ID" and so on. Binding @subtopicId on both tables pairs each stock row with a
            // single market name, and the final clause keeps only rows whose output column is
            // true.
            return string.Format(@"SELECT SQL_CALC_FOUND_ROWS {0}.ID, {1}.name, {2}.volume, {3}.symbol, {4}.priceChange, {5}.price, {6}.lastTrade, T.market as subtopic
										FROM stock {7}, stock_topic T
										WHERE {8}.topicID=@subtopicId
										AND T.ID=@subtopicId
										AND {9}.output", S, S, S, S, S, S, S, S, S, S);
        }
        protected override Tuple<string, object>[] GetParameters(InternalContentRequest contentRequest)
        {
            return new Tuple<string, object>[] { new Tuple<string, object>("@subtopicId", contentRequest.SubtopicId) };
        }

        protected override dynamic ProcessSingle(DataInstance db, int index, dynamic context, dynamic record, List<String> assetList)
        {
            dynamic field = new CustomDynamic();
            dynamic topicData = new CustomDynamic();

            field.financial = topicData;
            field.type = "financial";
            field.id = record.ID;
            field.index = index;
            field.topic = GetRundownTopics(context);

            topicData.name = record.name;
            topicData.price = record.price;
            topicData.volume = record.volume;
            topicData.change = record.priceChange;
            topicData.symbol = record.symbol;
            // The sign of priceChange sets exactly one of the three flags: for example, 1.5 gives
            // increase, -0.2 gives decrease and 0 gives nochange.
            if (record.priceChange > 0)
            {
                topicData.increase = true;
                topicData.decrease = false;
                topicData.nochange = false;
            }
            else if (record.priceChange < 0)
            {
                topicData.increase = false;
                topicData.decrease = true;
                topicData.nochange = false;
            }
            else
            {
                topicData.increase = false;
                topicData.decrease = false;
                topicData.nochange = true;
            }
            // Tag lookup goes through stock_tag rows whose stockID matches this record, and it is
            // given topicData rather than the outer field.
            GetDynamicFields(topicData, context.request, db, "stock_tag", "stockID", record.ID);
            return field;
        }
    }
}
