/*
 * Builds, pages and runs the SQL query for one content topic and stores the resulting rows on the
 * request. Subclasses supply the base SQL, its parameters, default ordering, the table alias for
 * IDs and per-row processing. Get fills a dynamic context, asks GetCommand for the final SQL, runs
 * it through db.Query with Process as the row callback, and saves the rows with SetResult.
 * GetCommand adds shuffle exclusions, ordering and a LIMIT sized from the request's start,
 * expected length and per-topic maximum. The static helpers build URL format strings from the
 * request's base URL, and GetPlaylistResult runs another handler for a sub-topic and tags its
 * items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using NormeVex;
using NormeVex.SqlDataTools;
using MySql.Data.MySqlClient;
using Nancy;
namespace SuperTicker.PlayerServer.Core
{
    internal abstract partial class BaseHandler : ITypeHandler
    {
        protected abstract string GetOrderBy();
        protected abstract string GetHandlerCommand(InternalContentRequest contentRequest, DataInstance db);
        protected abstract string GetTopicBroadcastNameCommand(DataInstance db);
        protected abstract Tuple<string, object>[] GetTopicBroadcastNameParameters(long subtopicId);
        protected abstract Tuple<string, object>[] GetParameters(InternalContentRequest contentRequest);
        public abstract string Topic { get; }
        protected abstract string IdTableShorthand { get; }
        protected abstract dynamic ProcessSingle(DataInstance db, int index, dynamic context, dynamic record, List<string> assetList);

        protected BaseHandler(InstanceData instanceData)
        {
            InstanceData = instanceData;
        }

        protected InstanceData InstanceData { get; }

        /// <summary>
        /// The doubled braces leave a literal {0} in the result, so callers fill in the id later
        /// with string.Format, e.g. ".../api/media?id={0}".
        /// </summary>
        protected static string GetMediaFormat(Request request)
        {
            return $"{Instance.GetBaseUrl(request)}/api/media?id={{0}}";
        }

        protected static string GetPromoFormat(Request request)
        {
            return $"{Instance.GetBaseUrl(request)}/api/promoart?id={{0}}";
        }

        protected static string GetFbUserImageFormat(Request request)
        {
            return $"{Instance.GetBaseUrl(request)}/api/fbuserimage?id={{0}}";
        }

        protected static string GetAvatarFormat(Request request)
        {
            return $"{Instance.GetBaseUrl(request)}/api/avatar?id={{0}}";
        }

        protected static string GetSavedAvatarFormat(Request request)
        {
            return $"{Instance.GetBaseUrl(request)}/api/avatar?id={{0}}&saved=1";
        }

        protected static string GetCameraFeedFormat(Request request)
        {
            return $"{Instance.GetBaseUrl(request)}/api/camerafeed?id={{0}}";
        }

        protected static string GetClientPathFormat(Request request, string projectPath)
        {
            return $"{Instance.GetBaseUrl(request)}/projects/{projectPath}/Resources/{{0}}";
        }

        protected static string GetByteArrayMediaFormat(Request request)
        {
            // The three placeholders are filled in order: {0} variable name, {1} subtopic id, {2}
            // id.
            return $"{Instance.GetBaseUrl(request)}/api/querymedia?varName={{0}}&subtopicId={{1}}&id={{2}}";
        }

        protected static string GetUrlMediaFormat(Request request)
        {
            return $"{Instance.GetBaseUrl(request)}/api/urlmedia?url={{0}}";
        }

        /// <summary>
        /// Starts from the handler's SQL and then appends or rewrites clauses in this order:
        /// shuffle exclusions, ORDER BY, an existing LIMIT, and finally an injected or appended
        /// LIMIT. Later steps rely on text added by earlier ones.
        /// </summary>
        protected virtual string GetCommand(InternalContentRequest contentRequest, DataInstance db = null)
        {
            var handlerCommand = GetHandlerCommand(contentRequest, db);
            // A handler with nothing to run (an empty playlist, a query row without SQL) gives no command.
            if (handlerCommand == null)
                return null;
            var command = new StringBuilder(handlerCommand);
            command.AppendLine();

            if (contentRequest.Shuffle)
            {
                // Exclusions apply only when the topic has an Id and its ShuffleIgnore list is
                // non-empty; e.g. ids 3 and 7 give " AND x.ID NOT IN (3, 7)". The AND attaches to
                // whatever condition the handler command ends with.
                if (contentRequest.Topic.Id != null && contentRequest.ShuffleIgnore.TryGetValue(contentRequest.Topic.Id.Value, out List<long> ignore) && ignore.Any())
                {
                    command.Append($" AND {IdTableShorthand}.ID NOT IN (");

                    for (var i = 0; i < ignore.Count; i++)
                    {
                        command.Append(ignore[i]);
                        if (i != ignore.Count - 1)
                        {
                            command.Append(", ");
                        }
                    }

                    command.AppendLine(")");
                }
            }

            // Shuffling replaces the handler's own order with RAND(). A null or empty order adds
            // no ORDER BY clause.
            var orderBy = contentRequest.Shuffle ? "RAND()" : GetOrderBy();

            if (!string.IsNullOrEmpty(orderBy))
            {
                command.AppendLine($" ORDER BY {orderBy}");
            }

            //start must be zero if selecting random
            var start = contentRequest.Shuffle ? 0 : contentRequest.Start;

            // The length is computed from contentRequest.Start, not from the zeroed shuffle start.
            var queryLength = QueryLength(contentRequest, db);

            // "[^\)]*$" only matches a LIMIT with no closing parenthesis after it, so a LIMIT
            // inside a parenthesised subquery is left alone.
            var limitPattern = new Regex(@"LIMIT (\d+), (\d+)[^\)]*$");
            var limitMatch = limitPattern.Match(command.ToString());
            var hasLimit = false;

            //start could be non zero
            if (limitMatch.Success)
            {
                hasLimit = true;
                var realStart = Convert.ToInt32(limitMatch.Groups[1].Value);
                var realLength = Convert.ToInt32(limitMatch.Groups[2].Value);

                // The handler's own offset is kept and the requested start is added to it.
                // Example: LIMIT 5, 20 with start 4 and queryLength 10 becomes LIMIT 9, 10.
                var newStart = realStart + start;
                // The new length never exceeds what is left of the handler's own window after
                // skipping start, nor the per-topic cap. If start is larger than realLength the
                // result is 0.
                var newLength = Math.Max(0, Math.Min(realLength - start, queryLength));

                command.Replace($"LIMIT {realStart}, {realLength}", $"LIMIT {newStart}, {newLength}");
            }
            else
            {
                //start must be zero, or NA for order by rand()
                var limitStartPattern = new Regex(@"LIMIT (\d+)[^\)]*$");
                limitMatch = limitStartPattern.Match(command.ToString());

                if (limitMatch.Success)
                {
                    hasLimit = true;

                    var existingLength = Convert.ToInt32(limitMatch.Groups[1].Value);

                    var newStart = start;
                    // A single-number LIMIT is a row count, so it becomes "LIMIT start, min(count
                    // - start, queryLength)". Example: LIMIT 30 with start 10 and queryLength 25
                    // becomes LIMIT 10, 20; a start past the count gives no rows.
                    var newLength = Math.Max(0, Math.Min(existingLength - start, queryLength));

                    command.Replace($"LIMIT {existingLength}", $"LIMIT {newStart}, {newLength}");
                }
            }

            // Used when the handler has no LIMIT of its own, or when it marks where the limit goes
            // with @injectLimit.
            var injectValue = $"{start}, {queryLength}";
            var injectLimit = $" LIMIT {injectValue}";

            //inject limit
            var hasLimitInject = command.ToString().Contains("@injectLimit");

            //replace @limit tag
            if (!hasLimitInject && !hasLimit)
            {
                command.AppendLine(injectLimit);
            }
            else if (hasLimitInject)
            {
                command.Replace("@injectLimit", injectLimit);
            }

            return command.ToString();
        }

        //looks for maxX in contentRequest.Maximums based on this.Topic
        protected virtual int? MaxPerTopic(InternalContentRequest contentRequest, DataInstance db = null)
        {
            // Maximums is treated as a string-keyed dictionary and the key is "max" plus Topic.
            // The stored value is unboxed straight to int, so it has to hold an int. A missing
            // dictionary or key means no cap.
            var dict = contentRequest.Maximums as IDictionary<string, object>;
            var checkProperty = $"max{Topic}";
            int? m = null;

            if (dict != null && dict.ContainsKey(checkProperty))
            {
                m = (int)dict[checkProperty];
            }

            return m;
        }

        private int QueryLength(InternalContentRequest contentRequest, DataInstance db = null)
        {
            var max = MaxPerTopic(contentRequest, db);
            var start = contentRequest.Start;

            if (max != null)
            {
                // The window is cut so that start plus length never passes the maximum. Example:
                // start 10, expected 20, max 25 gives min(30, 25) - 10 = 15. With max 5 the result
                // is clamped to 0.
                return Math.Max(0, Math.Min(start + contentRequest.ExpectedLength(), max.Value) - start);
            }

            return contentRequest.ExpectedLength();
        }

        /// <summary>
        /// The base implementation has no count query and returns null.
        /// </summary>
        protected virtual string GetCountCommand()
        {
            return null;
        }

        public virtual bool Get(Request request, DataInstance db, InternalContentRequest contentRequest)
        {
            // The context is passed to each row callback and carries the request, set and topic
            // ids and the asset list. CustomizeContext can add fields before the command is built.
            dynamic context = new CustomDynamic();
            context.request = request;
            context.contentRequest = contentRequest;
            context.setId = contentRequest.SetId;
            context.topicId = contentRequest.Topic.Id;
            context.assetList = contentRequest.AssetList;
            CustomizeContext(db, contentRequest, context);

            var command = GetCommand(contentRequest, db);

            // A null command gives empty content without touching the database. The record's Index
            // is passed to the query as the row offset.
            IEnumerable<dynamic> content = command == null ? new object[0] : db.Query<IEnumerable<dynamic>>(command, GetParameters(contentRequest), contentRequest.Record.Index, Process, (object)context);

            contentRequest.SetResult(content);

            // Returns whether any rows were produced, after SetResult has stored them.
            return contentRequest.Result.HasContent;
        }

        public virtual string GetRundownTopicBroadcastName(Request request, DataInstance db, long subtopicId)
        {
            var command = GetTopicBroadcastNameCommand(db);
            // Takes the first column of the first row as the name. When no row is returned, the
            // result is null.
            dynamic broadcastName = db.Query<string>(
                command,
                GetTopicBroadcastNameParameters(subtopicId),
                0,
                (dataInstance, reader, offset, context) =>
                {
                    if (!reader.Read())
                    {
                        return null;
                    }

                    return reader.GetString(0);
                },
                null);

            return broadcastName;
        }

        protected static RequestResult GetPlaylistResult(Request request, DataInstance db, ITypeHandler handler, string topicName, long subtopicId, ContentRequest sourceRequest)
        {
            // The nested request for the sub-topic keeps the source Count. Its Record is a clone
            // of the source's SubRecord, so the nested handler indexes from that sub-record, and
            // SubRecord is cleared so the nested request has none of its own.
            var internalRequest = new InternalContentRequest(sourceRequest, subtopicId, sourceRequest.Count, null, false)
            {
                Record = sourceRequest.SubRecord.Clone(),
                SubRecord = null
            };

            // Returns null rather than an empty result when the nested handler produces nothing.
            if (!handler.Get(request, db, internalRequest))
            {
                return null;
            }

            // Every returned item is labelled with the given topic name, so the items can be told
            // apart once merged with other results.
            foreach (dynamic content in internalRequest.Result.Content)
            {
                content.topic = topicName;
            }

            return internalRequest.Result;
        }
    }
}
