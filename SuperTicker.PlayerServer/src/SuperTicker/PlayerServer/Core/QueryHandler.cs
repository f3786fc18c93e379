/*
 * Serves the "query" topic by running SQL text stored in the query table and turning each result
 * row into a wrapper object for the player. GetHandlerCommand looks up the stored SQL and name by
 * subtopic id, caches the name in QueryNames and makes sure the SQL requests SQL_CALC_FOUND_ROWS.
 * ProcessSingle then maps each returned row's columns into a dynamic object, converting image
 * paths and byte arrays into media entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using NormeVex;
using NormeVex.SqlDataTools;
using BLSoft;
using MySql.Data.MySqlClient;
using SuperTicker.PlayerServer.Core;

namespace SuperTicker.PlayerServer.Core
{
	class QueryHandler : BaseHandler
	{
		/// <summary>
		/// Last query name seen for each subtopic id, overwritten on every request for that id.
		/// </summary>
		protected Dictionary<long, string> QueryNames;

		public QueryHandler( InstanceData instance )
			: base( instance )
		{
			QueryNames = new Dictionary<long, string>();
		}

		public override string Topic
		{
			get { return "query"; }
		}

		protected override string IdTableShorthand
		{
			get { return "Q"; }
		}

		protected string Q
		{
			get { return IdTableShorthand; }
		}

		protected override string GetTopicBroadcastNameCommand(DataInstance db)
		{
			return @"SELECT SQL_CALC_FOUND_ROWS T.name as broadcastName
										FROM query T
										WHERE T.ID=@subtopicId";
		}

		protected override Tuple<string, object>[] GetTopicBroadcastNameParameters(long subtopicId)
		{
			return new Tuple<string, object>[] { new Tuple<string, object>("@subtopicId", subtopicId) };
		}

		protected override string GetOrderBy()
		{
			return null;
		}

		protected override string GetHandlerCommand(InternalContentRequest contentRequest, DataInstance db)
		{
			if( db == null || contentRequest == null )
				return null;

			string getQueryCommand = string.Format(@"SELECT {0}.query as command, {1}.name as queryName FROM query {2} WHERE {3}.ID = @queryId", Q, Q, Q, Q);

			dynamic queryData = db.QuerySingle(getQueryCommand, "@queryId", contentRequest.SubtopicId);

			// Adds or replaces the entry, so repeated requests for the same subtopic keep only the
			// latest name.
			if( !QueryNames.ContainsKey(contentRequest.SubtopicId) )
				QueryNames.Add(contentRequest.SubtopicId, queryData.queryName);
			else QueryNames[contentRequest.SubtopicId] = queryData.queryName;

			var queryText = queryData.command as string;

			if( queryText == null )
				return null;

			// Only the first SELECT gets the modifier, and its casing is kept: "select a from t"
			// becomes "select SQL_CALC_FOUND_ROWS a from t". SQL with no SELECT is returned
			// unchanged.
			if( queryText.IndexOf("SQL_CALC_FOUND_ROWS", StringComparison.OrdinalIgnoreCase) < 0 )
			{
				int selectIndex = queryText.IndexOf("SELECT", StringComparison.OrdinalIgnoreCase);
				if( selectIndex >= 0 )
					queryText = queryText.Insert( selectIndex + "SELECT".Length, " SQL_CALC_FOUND_ROWS" );
			}

			return queryText;
		}

		/// <summary>
		/// The stored query text is used as is, with no parameters bound.
		/// </summary>
		protected override Tuple<string, object>[] GetParameters(InternalContentRequest contentRequest)
		{
			return null;
		}

		protected override object ProcessSingle(DataInstance db, int index, dynamic context, dynamic record, List<string> assetList)
		{
			var query = new CustomDynamic();

            dynamic wrapper = new CustomDynamic();

            wrapper.query = query;

            try
            {
                wrapper.type = "query";
                wrapper.id = index;
                wrapper.index = index;
                wrapper.topic = GetRundownTopics(context);

                string[] imgExtensions = new string[] { "bmp", "gif", "img", "jpe", "jpg", "jpeg", "pbm", "png" };

                foreach (var field in record)
                {
                    string stringVal = field.Value as string;

                    var key = field.Key.ToLower();

                    // A case-sensitive substring match, so "logo.png?v" counts as an image but
                    // "LOGO.PNG" does not.
                    if (stringVal != null && imgExtensions.Any(x => stringVal.Contains(String.Format(".{0}", x))))
                    {
                        if (stringVal.StartsWith("http://") || stringVal.StartsWith("https://"))
                            query.Add(key, GetUrlMedia(context.request, index, stringVal));
                        else query.Add(key, GetLocalMedia(context.request, db, index, context.setId, field.Value));
                    }
                    else if (field.Value is byte[])
                    {
						query.Add(key, GetByteArrayMedia(context.request, field.Key, index, context.contentRequest.SubtopicId));
                    }
                    else query.Add(key, field.Value);
                }

                // Keys are lowercased above, so any column named "index" in any casing wins over
                // the row position.
                if (!query.ContainsKey("index"))
                {
                    query.Add("index", index);
                }
            }
            catch (Exception ex)
            {
                // The wrapper is still returned, holding whatever fields were added before the
                // failure.
                ErrorLog.Log("WrapQuery", ex);
            }

			return wrapper;
		}
	}
}
