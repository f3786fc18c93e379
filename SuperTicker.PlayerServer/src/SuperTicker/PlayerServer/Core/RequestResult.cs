/*
 * Holds a request's outcome: topic, record and subrecord positions, start indices keyed by long, a
 * fill count, shuffle exclusions, content and asset names. Null constructor arguments become fresh
 * unset identifiers and an empty dictionary, so those can be read without null checks.
 */
using System.Collections.Generic;
using System.Linq;

namespace SuperTicker.PlayerServer.Core
{
    public class RequestResult
    {
        public RequestResult(RecordIdentifier topic = null, RecordIdentifier record = null, RecordIdentifier subrecord = null, Dictionary<long, int> topicStartIndices = null, int segmentFilled = 0, Dictionary<long, List<long>> shuffleIgnore = null)
        {
            Topic = topic ?? new RecordIdentifier();
            Record = record ?? new RecordIdentifier();
            SubRecord = subrecord ?? new RecordIdentifier();
            TopicStartIndices = topicStartIndices ?? new Dictionary<long, int>();
            SegmentFilled = segmentFilled;
            // Unlike TopicStartIndices, ShuffleIgnore stays null when no argument is given.
            ShuffleIgnore = shuffleIgnore;
        }

        public RecordIdentifier Topic { get; set; }

        public RecordIdentifier Record { get; set; }

        public RecordIdentifier SubRecord { get; set; }
        
        public Dictionary<long, int> TopicStartIndices;

        public Dictionary<long, List<long>> ShuffleIgnore;

        public IEnumerable<object> Content { get; set; }

        public List<string> Assets { get; set; }

        public int SegmentFilled;

        /// <summary>
        /// False for both null and empty Content; Any stops after the first item.
        /// </summary>
        public bool HasContent => Content != null && Content.Any();
    }
}
