/*
 * Wraps a content request with a subtopic, item count, optional item cap and shuffle flag, and
 * stores the fetched content as a RequestResult built on a clone of the topic. The result's record
 * position comes either from the last item itself or from identifiers passed in by the caller.
 * Start picks the position to read from, and ExpectedLength works out how many items are still
 * wanted.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SuperTicker.PlayerServer.Core
{
    /// <summary>
    /// An internal representation of a content request, used for grouping leaf EDS together and for recursive EDS resolution.
    /// </summary>
    public class InternalContentRequest : ContentRequest
    {
        public InternalContentRequest(ContentRequest source, long subtopicId, int count, int? maxItems = null, bool shuffle = false) : base(source)
        {
            this.SubtopicId = subtopicId;
            this.Count = count;
            this.MaxItems = maxItems;
            this.Shuffle = shuffle;
        }

        public void SetResult(IEnumerable<object> content)
        {
            // An array is reused as is; any other sequence is materialised once so the later Any
            // and Last calls do not enumerate it again.
            var items = (content as object[]) ?? content.ToArray();
            this.Result = new RequestResult(this.Topic.Clone())
            {
                Content = items
            };

            if (!items.Any())
                return;

            // Read dynamically, so the last item must expose id and index members, and index must
            // convert to int.
            dynamic last = items.Last();

            if (last == null)
                return;

            this.Result.Record.Id = (long?)last.id;
            this.Result.Record.Index = (int)last.index;
        }

        public void SetResult(IEnumerable<object> content, RecordIdentifier record, RecordIdentifier subrecord)
        {
            var items = (content as object[]) ?? content.ToArray();
            Result = new RequestResult(Topic.Clone())
            {
                Content = items,
                Assets = AssetList.Distinct().ToList()
            };

            bool isEmpty = !items.Any();
            // On empty content or a null last item, the result keeps the record it was constructed
            // with.
            if (isEmpty || items.Last() == null)
            {
                return;
            }

            Result.Record = record.Clone();
            this.Result.SubRecord = subrecord.Clone();
        }

        #region Properties
        public long SubtopicId { get; set; }

        public List<String> AssetList { get; set; }

        public int? MaxItems { get; set; } // Maximum content items, constrains count and segmentFilled.

        public bool Shuffle { get; set; }

        /// <summary>
        /// Starting position in db for subtopic.
        /// </summary>
        public int Start
        {
            get
            {
                // Without a topic id, or a stored start for it, the request's own record index is
                // used, or 0 when there is no record.
                if (Topic.Id == null)
                    return Record?.Index ?? 0;

                int result;
                if (!TopicStartIndices.TryGetValue(Topic.Id.Value, out result))
                    return Record?.Index ?? 0;

                return result;
            }
        }

        public int ExpectedLength()
        {
            return ExpectedLength(MaxItems, SegmentFilled, Count);
        }

        public static int ExpectedLength(int? maxItems, int filled, int count)
        {
            // With maxItems 10, filled 7 and count 5 this gives min(5, 3) = 3; if filled is 12 it
            // clamps to 0; with no cap it is count.
            return maxItems != null ? Math.Max(0, Math.Min(count, maxItems.Value - filled)) : count;
        }
        #endregion

        public List<String> RundownTopicList { get; set; }
    }
}
