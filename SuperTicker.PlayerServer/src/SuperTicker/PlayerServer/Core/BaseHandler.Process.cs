/*
 * Turns a MySQL result set into a list of dynamic records, then decorates them for paged output.
 * Every row becomes a record whose field dictionary maps column names to values, with database
 * nulls stored as null. After the reader is closed, the total number of matches comes from the
 * handler's own count command or, if there is none, from FOUND_ROWS(). ProcessResultSet gets the
 * first chance to handle all records together. If it returns null, each record goes through
 * ProcessSingle and is tagged with the total and with first or last flags.
 */
using System.Collections.Generic;
using MySql.Data.MySqlClient;
using NormeVex.SqlDataTools;

namespace SuperTicker.PlayerServer.Core
{
	abstract partial class BaseHandler: ITypeHandler
	{
        protected IEnumerable<object> Process(DataInstance db, MySqlDataReader reader, int offset, dynamic context)
        {
            var records = new List<object>();

            while (reader.Read())
            {
                dynamic record = new NormeVex.CustomDynamic();
                var fields = (IDictionary<string, object>)record.BackingStore;

                for (int loop = 0; loop < reader.FieldCount; loop++)
                {
                    var name = reader.GetName(loop);
                    var value = reader.GetValue(loop);

                    fields.Add(name, reader.IsDBNull(loop) ? null : value);
                }

                records.Add(record);
            }

            // The reader is closed before the count query runs through db.
            reader.Close();

            string countCommand = this.GetCountCommand();
            long resultTotal;

            if (countCommand != null)
            {
                resultTotal = (long)db.QueryValue(countCommand, GetParameters(context.contentRequest));
            }
            else
            {
                resultTotal = (long)db.QueryValue("SELECT FOUND_ROWS()", null, null);
            }

            // offset + 1 is the one-based position of the first record, so offset 20 starts at 21.
            List<object> result = ProcessResultSet(db, offset + 1, context, records, context.assetList, resultTotal);

            if (result != null)
            {
                return result;
            }

            result = new List<object>();

            for (int loop = 0; loop < records.Count; loop++)
            {
                // Positions continue from that start: offset 20, loop 2 gives 23.
                dynamic processed = ProcessSingle(db, offset + loop + 1, context, records[loop], context.assetList);
                IDictionary<string, object> item = processed as IDictionary<string, object>;
                // A result that is not a dictionary is added without any flags.
                if (item != null)
                {
                    item["indextotal"] = resultTotal;

                    if (item.ContainsKey("index"))
                    {
                        if (context.contentRequest.MaxItems > 0)
                        {
                            // Paged: with SegmentFilled 3 and MaxItems 10, loop 6 reaches 10 and
                            // is marked last; a one-item segment is marked first only.
                            if ((loop + 1) + context.contentRequest.SegmentFilled == 1)
                            {
                                item["firstitem"] = true;
                            }
                            else
                            {
                                if ((loop + 1) + context.contentRequest.SegmentFilled == context.contentRequest.MaxItems)
                                {
                                    item["lastitem"] = true;
                                }
                            }
                        }
                        else
                        {
                            // Unpaged: the item's own index is compared with 1 and with the total.
                            if (1 == processed.index)
                            {
                                item["firstitem"] = true;
                            }

                            if (resultTotal == processed.index)
                            {
                                item["lastitem"] = true;
                            }
                        }
                    }
                }

                result.Add(processed);
            }

            return result;
        }
	}
}
