/*
 * Answers a rundown request by turning query-string parameters into one of three lookups, with
 * every result serialized as JSON. If an "id" parameter is present, the rundown with that id is
 * returned. Otherwise, a missing zone or a set that is not a valid long falls back to the current
 * rundown for the configured player. In the remaining case, positions, count, ignore lists, "max"
 * counters, per-timeline start indexes and shuffle exclusions are parsed into a ContentRequest for
 * Builder.GetData. One data instance is opened for the whole request and disposed when it ends.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using BLSoft;
using Nancy;
using Nancy.Conventions;
using Nancy.Hosting.Self;
using NormeVex;
using NormeVex.SqlDataTools;
using Newtonsoft.Json;

namespace SuperTicker.PlayerServer.Core
{
    public partial class Instance
    {
        /// <summary>
        /// Shared scratch variables: parsedId and parsedIndex are reused for each identifier, and
        /// any value that fails to parse is simply not applied.
        /// </summary>
        public Response GetRundown(Request request)
        {
            var parsedIndex = 0;
            long parsedId = 0;
            var segment = 0;
            var count = 0;

            ErrorLog.Log(ErrorLogType.Log, request.Url);

            using (var dataInstance = GetDataInstance())
            {
                // With no explicit rundown id, the rundown is built from zone, set and position
                // parameters.
                if (request.Query["id"] == null)
                {
                    long id = -1;
                    var zone = request.Query["zone"];
                    var set = request.Query["set"];
                    // For example, set=abc or a missing zone means no content query is built, and
                    // the player's current rundown is returned instead.
                    if (zone == null || !Int64.TryParse(set, out id))
                    {
                        return ReturnObjectAsJson(GetCurrentRundown(request, Settings.PlayerSettings.Name));
                    }
                    
                    // A missing or invalid count leaves 0 here, which is raised to 1 when the
                    // ContentRequest is created.
                    Int32.TryParse(request.Query["count"], out count);
                    var topic = new RecordIdentifier();
                    // Id and Index are assigned only when their parameters parse, so absent values
                    // keep the RecordIdentifier defaults.
                    if (Int64.TryParse(request.Query["topicId"], out parsedId))
                        topic.Id = parsedId;
                    if (Int32.TryParse(request.Query["topicIndex"], out parsedIndex))
                        topic.Index = parsedIndex;

                    var record = new RecordIdentifier();
                    if (Int64.TryParse(request.Query["recordId"], out parsedId))
                        record.Id = parsedId;
                    if (Int32.TryParse(request.Query["recordIndex"], out parsedIndex))
                        record.Index = parsedIndex;

                    var subRecord = new RecordIdentifier();
                    if (Int64.TryParse(request.Query["subrecordId"], out parsedId))
                        subRecord.Id = parsedId;
                    if (Int32.TryParse(request.Query["subrecordIndex"], out parsedIndex))
                        subRecord.Index = parsedIndex;

                    List<uint> ignore = new List<uint>();
                    if (request.Query["ignore"] != null)
                    {
                        // The value is a comma-separated list such as "3,7"; an item that is not
                        // numeric, such as "3,x", makes uint.Parse throw.
                        var ignoreItems = (request.Query["ignore"].Value as string)?.Split(',');
                        if (ignoreItems != null)
                            ignore = ignoreItems.Select(uint.Parse).ToList();
                    }
                    Int32.TryParse(request.Query["segmentFilled"], out segment);

                    // The query is viewed as a dictionary so its keys can be enumerated; if this
                    // cast yields null, the three prefixed key sets below are skipped.
                    var dynamicStore = request.Query as IDictionary<string, object>;
                    // Every key starting with "max" whose value parses as an int is copied into
                    // the filters under the same name, e.g. maxNews=5 becomes filters["maxNews"] =
                    // 5.
                    var counters = dynamicStore?.Keys.Where(x => x.StartsWith("max"));
                    dynamic filters = new CustomDynamic();
                    if (counters != null)
                    {
                        foreach (var counter in counters)
                        {
                            int value;
                            if (Int32.TryParse(dynamicStore[counter].ToString(), out value))
                            {
                                filters.BackingStore[counter] = value;
                            }
                        }
                    }

                    var topicStartSet = dynamicStore?.Keys.Where(x => x.StartsWith("topicStartIndex"));
                    var timelineStartingIndex = new Dictionary<long, int>();
                    if (topicStartSet != null)
                    {
                        foreach (var keyValue in topicStartSet)
                        {
                            int startIndex;
                            long timelineId;
                            // The key suffix is the timeline id, so topicStartIndex12=3 maps
                            // timeline 12 to start index 3.
                            if (Int32.TryParse(dynamicStore[keyValue].ToString(), out startIndex) && Int64.TryParse(keyValue.Substring("topicStartIndex".Length), out timelineId))
                            {
                                timelineStartingIndex.Add(timelineId, startIndex);
                            }
                        }
                    }

                    var shuffleIgnoreSet = dynamicStore?.Keys.Where(x => x.StartsWith("shuffleIgnore"));
                    var shuffleIgnore = new Dictionary<long, List<long>>();
                    if (shuffleIgnoreSet != null)
                    {
                        foreach (var keyValue in shuffleIgnoreSet)
                        {
                            long timelineId;
                            if (Int64.TryParse(keyValue.Substring("shuffleIgnore".Length), out timelineId))
                            {
                                // The value is a JSON array of longs, e.g. shuffleIgnore7=[1,2]
                                // excludes ids 1 and 2 from shuffling on timeline 7.
                                var keys = JsonConvert.DeserializeObject<List<long>>(dynamicStore[keyValue].ToString());
                                shuffleIgnore.Add(timelineId, keys);
                            }
                        }
                    }

                    #region Positions
                    // Only when no id is given is the index clamped to be non-negative, so
                    // topicIndex=-2 becomes 0; with an id, the index stays as parsed.
                    if (topic.Id == null)
                        topic.Index = Math.Max(0, topic.Index);
                    if (record.Id == null)
                        record.Index = Math.Max(0, record.Index);
                    if (subRecord.Id == null)
                        subRecord.Index = Math.Max(0, subRecord.Index);
                    #endregion

                    ContentRequest content = new ContentRequest(id, zone, topic, record, subRecord, Math.Max(count, 1), filters, timelineStartingIndex, ignore, GetChannelId(dataInstance), Settings.PlayerSettings, segment, shuffleIgnore);

                    return ReturnObjectAsJson(Builder.GetData(request, dataInstance, content));
                }

                // The dynamic query value is converted implicitly to long here.
                long rundownId = request.Query["id"];
                return ReturnObjectAsJson(GetRundown(request, rundownId));
            }            
        }
    }
}
