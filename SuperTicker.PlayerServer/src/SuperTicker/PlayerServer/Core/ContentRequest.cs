/*
 * Holds the parameters of one rundown request: set, zone, topic, record and subrecord position,
 * count, limits and ignore lists. GetRequest turns these into a dynamic object that has only the
 * fields with a value. GetLocator builds the same kind of object from the positions in Result and
 * adds next, a query URL for api/rundown that carries those positions. AddToStartIndex and
 * ResetToStart change the per-topic start offsets between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nancy.Helpers;
using Nancy;
using NormeVex;

namespace SuperTicker.PlayerServer.Core
{
    public class ContentRequest
    {

        /// <summary>
        /// Copies another request. TopicStartIndices gets a new dictionary and Maximums a deep
        /// copy, but Ignore, ShuffleIgnore and PlayerSettings are the same instances as in source,
        /// so changes to them through either request show in both. Maximums is passed as null here
        /// and set only after the chained constructor has run.
        /// </summary>
        public ContentRequest(ContentRequest source) : this(source.SetId, source.Zone, new RecordIdentifier(source.Topic), new RecordIdentifier(source.Record),
            new RecordIdentifier(source.SubRecord), source.Count, null,new Dictionary<long, int>(source.TopicStartIndices), source.Ignore, source.ChannelId, source.PlayerSettings, source.SegmentFilled,source.ShuffleIgnore)
        {
            Maximums = CustomDynamic.DeepCopy(source.Maximums);
        }
        /// <summary>
        /// Start offset for each topic, keyed by topic id; AddToStartIndex reads a missing key as
        /// 0.
        /// </summary>
        public Dictionary<long, int> TopicStartIndices;

        /// <summary>
        /// Lists of ids for each topic, keyed by topic id, sent as shuffleIgnore entries.
        /// </summary>
        public Dictionary<long, List<long>> ShuffleIgnore;

        public ContentRequest(long setId, string zone, RecordIdentifier topic, RecordIdentifier record, RecordIdentifier subRecord, int count, dynamic maximums,
            Dictionary<long, int> topicStartIndices, List<uint> ignored, long? channelId, PlayerSettings playerSettings, int segmentFilled, Dictionary<long, List<long>> shuffleIgnore)
        {
            SetId = setId;
            // Zone is stored decoded; GetLocator encodes it again when it writes the next URL.
            Zone = HttpUtility.UrlDecode(zone);
            Topic = topic;
            Record = record;
            SubRecord = subRecord;
            // Count is kept at 1 or more, so a count of 0 or -4 becomes 1.
            Count = Math.Max(1,count);
            Maximums = maximums;
            TopicStartIndices = topicStartIndices;
            Ignore = ignored;
            ChannelId = channelId;
            PlayerSettings = playerSettings;
            SegmentFilled = segmentFilled;
            ShuffleIgnore = shuffleIgnore;
        }

        public void AddToStartIndex(long topicId, int toAdd)
        {
            // A topic with no entry starts at 0: with no key for topic 5, adding 3 stores 3, and
            // SegmentFilled grows by the same 3, for example from 2 to 5.
            var value = 0;
            TopicStartIndices.TryGetValue(topicId, out value);
            TopicStartIndices[topicId] = value + toAdd;
            SegmentFilled += toAdd;
        }

        public void ResetToStart(long topicId)
        {
            TopicStartIndices[topicId] = 0;
            // Resetting a topic's position also empties its shuffle ignore list.
            ResetShuffleIgnore(topicId);
        }

        public void ResetShuffleIgnore(long topicId)
        {
            // Only existing keys are replaced, so a topic that has no shuffle entry does not get
            // one.
            if (ShuffleIgnore.ContainsKey(topicId))
            {
                ShuffleIgnore[topicId] = new List<long>();
            }
        }


        public dynamic GetRequest()
        {
            return GetRequest(SetId, Zone, Topic, Record, SubRecord, Count, Maximums, TopicStartIndices, Ignore, SegmentFilled, ShuffleIgnore);
        }
        /// <summary>
        /// An identifier's Id is written only when it has a value, and its Index only when it is 0
        /// or more, so a negative index means no position. A null topic, record or subrecord is
        /// skipped.
        /// </summary>
        public static dynamic GetRequest(long setId, string zone, RecordIdentifier topic, RecordIdentifier record, RecordIdentifier subrecord, int count, dynamic maximums,
            Dictionary<long, int> topicStartIndices, IEnumerable<uint> ignored, int segmentFilled, Dictionary<long, List<long>> shuffleIgnore)
        {
            dynamic result = new CustomDynamic();
            result.setId = setId;
            result.zone = zone;

            if (topic != null)
            {
                if (topic.Id.HasValue)
                {
                    result.topicId = topic.Id;
                }
                if (topic.Index >= 0)
                {
                    result.topicIndex = topic.Index;
                }
            }
            if (record != null)
            {
                if (record.Id.HasValue)
                {
                    result.recordId = record.Id;
                }
                if (record.Index >= 0)
                {
                    result.recordIndex = record.Index;
                }

            }
            if (subrecord != null)
            {
                if (subrecord.Id.HasValue)
                {
                    result.subrecordId = subrecord.Id;
                }
                if (subrecord.Index >=0 )
                {
                    result.subrecordIndex = subrecord.Index;
                }
            }
            result.count = count;
            if (maximums != null)
            {
                // The deep copy means later edits to the result do not reach the maximums passed
                // in.
                result.maximums = CustomDynamic.DeepCopy(maximums);
            }
            if (topicStartIndices != null)
            {
                result.topicStartIndices  = new List<dynamic>();
                foreach (var pair in topicStartIndices)
                {
                    // Each entry becomes an object; the entry 7 → 5 gives { topicId = 7,
                    // startIndex = 5 }.
                    result.topicStartIndices.Add(new {topicId = pair.Key, startIndex = pair.Value });

                }
            }
            if (shuffleIgnore != null)
            {
                result.shuffleIgnore = new List<dynamic>();
                foreach (var item in shuffleIgnore)
                {
                    result.shuffleIgnore.Add(new { topicId = item.Key, ignores = item.Value });
                }
            }
            // The cast reuses ignored when it is already an array; otherwise it is enumerated once
            // into a new array.
            var idArray = ignored as uint[] ?? ignored.ToArray();
            if (idArray.Any())
            {
                result.ignored  = idArray;
            }
            // segmentFilled is left out when it is 0 or less, and ignored is left out when it is
            // empty.
            if (segmentFilled > 0)
            {
                result.segmentFilled = segmentFilled;
            }
            return result;
        }

        public long SetId { get; set; }


        public string Zone { get; set; }

        public RecordIdentifier Topic { get; set; }


        public RecordIdentifier Record { get; set; }

        public RecordIdentifier SubRecord { get; set; }

        public int Count { get; set; }

        public dynamic Maximums { get; set; }

        public List<uint> Ignore { get; set; }

        /// <summary>
        /// The position reached by the last run. GetLocator takes topic, record, subrecord, start
        /// indices and segment fill from here, not from this request's own fields.
        /// </summary>
        public RequestResult Result { get; set; }

        public long? ChannelId { get; set; }

        public PlayerSettings PlayerSettings { get; set; }

        public int SegmentFilled { get; set; }

        public object GetLocator(Request request)
        {
            if (Result == null)
            {
                // When there is no result yet, an empty RequestResult stands in for it.
                Result = new RequestResult(null,null, null, null, 0, null);
            }
            var locator = GetRequest(SetId, Zone, Result.Topic, Result.Record, Result.SubRecord, Count, Maximums, Result.TopicStartIndices, Ignore, Result.SegmentFilled, Result.ShuffleIgnore);
            // The base address comes from Instance.GetBaseUrl, and the zone is URL-encoded for the
            // query.
            locator.next = string.Format("{0}/api/rundown?set={1}&zone={2}&count={3}", Instance.GetBaseUrl(request), SetId, HttpUtility.UrlEncode(Zone), Count);

            #region Topic Retrieval
            if (Result.Topic.Id != null)
            {
                locator.next += string.Format("&topicId={0}", Result.Topic.Id);
            }
            if (Result.Topic.Index >= 0)
            {
                locator.next += string.Format("&topicIndex={0}", Result.Topic.Index);
            }

            #endregion

            var subRecordIndexWritten = false;
            #region subrecord retrieval

            if (Result.SubRecord.Index >= 0)
            {
                // The subrecord index is raised by one, so next asks for the following subrecord.
                locator.next += string.Format("&subrecordIndex={0}", Result.SubRecord.Index + 1);
                subRecordIndexWritten = true;
            }

            #endregion

            #region Record retrieval
            if (Result.Record.Id != null)
            {
                locator.next += string.Format("&recordId={0}", Result.Record.Id);
            }
            if (Result.Record.Index >= 0)
            {
                // The record index is raised only when no subrecord index was written. Record 2
                // with subrecord 3 gives recordIndex=2&subrecordIndex=4, while record 2 alone
                // gives recordIndex=3.
                locator.next += string.Format("&recordIndex={0}", Result.Record.Index + (subRecordIndexWritten? 0 : 1));
            }
            #endregion

            if (Result.TopicStartIndices != null)
            {
                foreach (var pair in Result.TopicStartIndices)
                {
                    // Each topic gets its own parameter name; topic 7 at offset 5 writes
                    // &topicStartIndex7=5.
                    locator.next += string.Format("&topicStartIndex{0}={1}", pair.Key, pair.Value);
                }
            }


            if (Maximums != null)
            {

                // Maximums is written only when it is a string-keyed dictionary. Each key becomes
                // a parameter name, and its value is written without encoding.
                var max = Maximums as IDictionary<string, object>;
                if (max != null)
                {
                    foreach (var pair in max)
                    {
                        locator.next += string.Format("&{0}={1}", pair.Key, pair.Value);
                    }
                }
            }
            if (Ignore.Count > 0)
            {
                // The ignored ids go out as one comma-joined list, for example &ignore=4,9.
                locator.next += string.Format("&ignore={0}", string.Join(",", Ignore));
            }

            if (SegmentFilled > 0)
            {
                locator.next += string.Format("&segmentFilled={0}", SegmentFilled);
            }

            // This part uses this request's ShuffleIgnore and SegmentFilled, not the ones in
            // Result. Topics with empty lists are skipped; the others write, for example,
            // &shuffleIgnore7=[1, 2].
            if (ShuffleIgnore != null && ShuffleIgnore.Any())
            {
                foreach (var ignoreSet in ShuffleIgnore)
                {
                    var ignoredIds = ignoreSet.Value;
                    if (!ignoredIds.Any())
                    {
                        continue;
                    }
                    locator.next += string.Format("&shuffleIgnore{0}=[", ignoreSet.Key);

                    for (int i = 0; i < ignoredIds.Count; i++)
                    {
                        locator.next += ignoredIds[i];
                        if (i != ignoredIds.Count -1)
                        {
                            locator.next += ", ";
                        }
                    }

                    locator.next += "]";
                }
            }
            
            return locator;
        }
    }
}
