/*
 * Buffers playout items for one named zone, fetched page by page from api/rundown and consumed
 * from the front of a list. Each response may carry a locator (topic, record and subrecord
 * positions, topic start indices, segment fill, per-topic shuffle ignore lists), which is stored
 * in fields and echoed back in the next query string so the next page continues from there.
 * SetRundown resets the locator and buffer and then loads synchronously, Refresh tops up the
 * buffer when it drops below a target, and Trim and Pop remove consumed items. refreshLock
 * serializes fetches and locator changes, while dataLock guards the item list and is taken inside
 * refreshLock.
 */
using Newtonsoft.Json;
using NormeVex;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SuperTicker.ClientAPI;

namespace SuperTicker.PlayerClient
{
    public class DataProvider : IDataProvider
    {
        /// <summary>
        /// Used when ReadCount is zero or negative.
        /// </summary>
        const int DefaultReadCount = 1;
        /// <summary>
        /// Null until SetRundown is called; RefreshContent returns without querying while it is
        /// null.
        /// </summary>
        private long? setId;
        /// <summary>
        /// A topicId is sent only when it has a value.
        /// </summary>
        private long? topicId;
        /// <summary>
        /// Locator positions use -1 to mean "not sent"; segmentFilled is sent only when greater
        /// than zero.
        /// </summary>
        private long topicIndex;
        private long recordIndex;
        private long subrecordIndex;
        private long segmentFilled;
        private object dataLock = new object();

        /// <summary>
        /// Items are appended at the end and removed at index 0; the properties read from them are
        /// data, data.type and scene.
        /// </summary>
        private List<dynamic> Data = new List<dynamic>();
        /// <summary>
        /// Keyed by topic id; entries are added or overwritten from responses and are cleared only
        /// by SetRundown.
        /// </summary>
        private Dictionary<long, long> topicStartIndices = new Dictionary<long, long>();
        /// <summary>
        /// Per-topic lists that are written into the query as bracketed lists; a topic with an
        /// empty list is skipped.
        /// </summary>
        private Dictionary<long, List<dynamic>> shuffleIgnore = new Dictionary<long, List<dynamic>>();

        private object refreshLock = new object();

        public DataProvider(string name, IDataAccess dataAccess)
        {
            this.Name = name;
            this.DataAccess = dataAccess;
            PopCount = new Dictionary<string, int>();
        }

        public string Name { get; private set; }
        private IDataAccess DataAccess { get; set; }

        public int ReadCount
        {
            get;
            set;
        }

        /// <summary>
        /// Maps a scene name to the most items a single Trim call may remove when that scene is at
        /// the front.
        /// </summary>
        public Dictionary<string, int> PopCount { get; set; }

        /// <summary>
        /// Returns the live list itself, without taking dataLock.
        /// </summary>
        public List<dynamic> Content
        {
            get
            {
                return Data;
            }
        }

        public string ContentType
        {
            get
            {
                // Yields the front item's data.type, or null when the buffer is empty or the front
                // item has no data part.
                lock (dataLock)
                {
                    var front = Data.FirstOrDefault();
                    return (front != null) ? ((front.data != null) ? front.data.type : null) : null;
                }
            }
        }

        public string TemplateName
        {
            get
            {
                // The scene is returned only when the front item also has a data part.
                lock (dataLock)
                {
                    var front = Data.FirstOrDefault();
                    return (front != null) ? ((front.data != null) ? front.scene : null) : null;
                }
            }
        }

        public int Count
        {
            // Read without taking dataLock.
            get { return Data.Count; }
        }

        public void Refresh(bool async = true)
        {
            int count = 0;
            lock (dataLock)
            {
                count = Data.Count;
            }

            // Example: with ReadCount 0, an async call targets max(1, 3) = 3 items and fetches
            // while fewer than 3 are buffered, whereas a synchronous call targets 1 and fetches
            // only when the buffer is empty.
            int readCount = (ReadCount > 0) ? ReadCount : DefaultReadCount;
            if (async)
            {
                readCount = Math.Max(readCount, 3); // default to at least 3 items read in background tasks
            }

            if (count < readCount)
            {
                RefreshContent(readCount, async);
            }
        }

        public void SetRundown(long setId, object content)
        {
            // Switching rundown resets every locator field so the first request starts at the
            // beginning of the new set. shuffleIgnore is not cleared here; the next response that
            // carries a locator replaces or clears it. The reset waits for a fetch in flight, so
            // its items and positions for the old set do not land after it.
            lock (refreshLock)
            {
                this.setId = setId;
                this.topicId = null;
                topicIndex = -1;
                recordIndex = -1;
                subrecordIndex = -1;
                segmentFilled = 0;
                topicStartIndices.Clear();
                lock (dataLock)
                {
                    Data.Clear();
                }
            }

            // Loads synchronously, so any content the first response carries is buffered before
            // SetRundown returns.
            RefreshContent(1, async: false);
        }

        /// <summary>
        /// Called only under refreshLock, so the locator fields cannot change while the query is
        /// built.
        /// </summary>
        private string GetQueryUrl(int count)
        {
            int shortfall = count - Data.Count;
            // Asks for at least two items: a target of 3 with 2 buffered gives 1, raised to 2; a
            // target of 5 with nothing buffered gives 5.
            shortfall = Math.Max(shortfall, 2);
            var url = string.Format("api/rundown?set={0}&zone={1}&count={2}", setId, Name, shortfall);
            if (topicId.HasValue)
            {
                url += "&topicId=" + topicId.Value;
            }
            if (topicIndex >= 0)
            {
                url += "&topicIndex=" + topicIndex;
            }
            if (recordIndex >= 0)
            {
                url += "&recordIndex=" + recordIndex;
            }
            if (subrecordIndex >= 0)
            {
                url += "&subrecordIndex=" + subrecordIndex;
            }
            if (segmentFilled > 0)
            {
                url += "&segmentFilled=" + segmentFilled;
            }
            // Each entry becomes its own parameter, e.g. topic 7 starting at 12 gives
            // &topicStartIndex7=12.
            foreach (var kvp in topicStartIndices)
            {
                url += string.Format("&topicStartIndex{0}=", kvp.Key) + kvp.Value;
            }
            // Example: topic 4 with ignores 10 and 11 gives &shuffleIgnore4=[10, 11].
            foreach (var kvp in shuffleIgnore)
            {
                if (kvp.Value.Count > 0)
                {
                    var ignored = kvp.Value;
                    url += string.Format("&shuffleIgnore{0}=[", kvp.Key);
                    for (int i = 0; i < ignored.Count; i++)
                    {
                        url += string.Format("{0}", ignored[i]);
                        if (i + 1 < ignored.Count)
                        {
                            url += ", ";
                        }
                    }
                    url += "]";
                }
            }
            return url;
        }

        /// <summary>
        /// With async set, the synchronous path is scheduled on a task and the method returns at
        /// once; concurrent calls queue on refreshLock, and each builds its URL from the locator
        /// left by the one before it.
        /// </summary>
        private void RefreshContent(int count, bool async = true)
        {
            if (async)
            {
                Task.Factory.StartNew(() => RefreshContent(count, async: false));
                return;
            }

            using (var timer = new FunctionTimer("RefreshContent"))
            {
                lock (refreshLock)
                {
                    if (!setId.HasValue)
                    {
                        return;
                    }

                    // query api/rundown
                    var urlRemainder = GetQueryUrl(count);

                    // A null query result gives a null response through the ?. operator; the
                    // anonymous wrapper itself is never null.
                    var result = new { response = DataAccess.Query(urlRemainder)?.Data };
                    // Any exception below leaves the locator partly updated and the page's content
                    // unadded, because content is appended only after the locator is processed.
                    try
                    {
                        if (result != null)
                        {
                            if (result.response != null)
                            {
                                IDictionary<string, object> response = result.response as IDictionary<string, object>;
                                // Key presence is checked through the dictionary view of the
                                // response and locator.
                                if (response.ContainsKey("locator"))
                                {
                                    IDictionary<string, object> locator = result.response.locator as IDictionary<string, object>;
                                    // topicId and topicIndex are taken together; without topicId
                                    // both are reset, so neither is sent next time.
                                    if (locator.ContainsKey("topicId"))
                                    {
                                        topicId = result.response.locator.topicId;
                                        topicIndex = result.response.locator.topicIndex;
                                    }
                                    else
                                    {
                                        topicId = null;
                                        topicIndex = -1;
                                    }

                                    // Merges rather than replaces, so topics absent from this
                                    // response keep their earlier start index.
                                    foreach (dynamic o in result.response.locator.topicStartIndices)
                                    {
                                        topicStartIndices[o.topicId] = o.startIndex;
                                    }

                                    // When the key is absent, segmentFilled keeps its previous
                                    // value.
                                    if (locator.ContainsKey("segmentFilled"))
                                    {
                                        segmentFilled = result.response.locator.segmentFilled;
                                    }

                                    bool shuffleIgnoreExists = false;
                                    if (locator.ContainsKey("shuffleIgnore"))
                                    {
                                        shuffleIgnoreExists = (result.response.locator.shuffleIgnore.Count > 0);
                                    }

                                    // An absent or empty shuffleIgnore list clears every topic's
                                    // list; otherwise each listed topic is removed when its
                                    // ignores are empty or replaced when they are not, and
                                    // unlisted topics keep theirs.
                                    if (!shuffleIgnoreExists)
                                    {
                                        shuffleIgnore.Clear();
                                    }
                                    else
                                    {
                                        foreach (dynamic o in result.response.locator.shuffleIgnore)
                                        {
                                            if (o.ignores.Count == 0)
                                            {
                                                shuffleIgnore.Remove(o.topicId);
                                            }
                                            else
                                            {
                                                shuffleIgnore[o.topicId] = o.ignores;
                                            }
                                        }
                                    }


                                    // With subrecordIndex present, both record and subrecord
                                    // positions are taken as sent; a negative value then omits
                                    // them from the next query.
                                    if (locator.ContainsKey("subrecordIndex"))
                                    {
                                        if (result.response.locator.subrecordIndex >= 0)
                                        {
                                            recordIndex = result.response.locator.recordIndex;
                                            subrecordIndex = result.response.locator.subrecordIndex;
                                        }
                                        else
                                        {
                                            recordIndex = result.response.locator.recordIndex;
                                            subrecordIndex = result.response.locator.subrecordIndex;
                                        }
                                    }
                                    else if (locator.ContainsKey("recordIndex"))
                                    {
                                        recordIndex = result.response.locator.recordIndex;
                                        subrecordIndex = -1;
                                    }
                                    else
                                    {
                                        recordIndex = -1;
                                        subrecordIndex = -1;
                                    }
                                }

                                // A null item breaks into an attached debugger but is still
                                // appended with the rest of the page.
                                if (response.ContainsKey("content"))
                                {
                                    foreach (var item in result.response.content)
                                    {
                                        if (item == null)
                                        {
                                            System.Diagnostics.Debugger.Break();
                                        }
                                    }
                                    lock (dataLock)
                                    {
                                        Data.AddRange(result.response.content);
                                    }
                                }

                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors are logged and not rethrown; the lock statement still releases
                        // refreshLock.
                        BLSoft.ErrorLog.Log("RefreshContent", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Removes from the front the run of items sharing the front item's group id, capped by the
        /// PopCount entry for the front scene, or by the buffer size when the scene has none.
        /// </summary>
        public void Trim()
        {
            lock (dataLock)
            {
                if (Count > 0)
                {
                    var front = Data.FirstOrDefault();
                    var groupId = ContentManager.GetGroupId(front);
                    int popLimit = Count;
                    if (Count > 0)
                    {
                        int popCount = 0;
                        if (PopCount.TryGetValue(Data[0].scene, out popCount))
                        {
                            popLimit = popCount;
                        }
                    }
                    // Example: with items A and B in group 1 and C in group 2 and no PopCount
                    // entry, A and B are removed and the loop stops at C; with PopCount giving 1
                    // for A's scene, only A is removed.
                    for (int i = 0; i < popLimit && Data.Count > 0; i++)
                    {
                        // don't delete up to the other item's playout location
                        if (!(ContentManager.GetGroupId(Data[0]) == groupId))
                        {
                            break;
                        }
                        // Pop takes dataLock again, which is allowed because C# lock is re-entrant
                        // on the same thread.
                        Pop();
                    }
                }
            }
        }

        public void Pop()
        {
            // Does nothing when the buffer is empty; otherwise logs the front item's type before
            // removing it.
            lock (dataLock)
            {
                if (Data.Count > 0)
                {
                    // An item without a data part is logged with no type.
                    BLSoft.ErrorLog.Log(BLSoft.ErrorLogType.MESSAGE, string.Format("Removing data: {0}", Data[0].data?.type));
                    Data.RemoveAt(0);
                }
            }
        }

        /// <summary>
        /// Sends a record of what was played, with its id, channel and start and end times, to
        /// api/asrun through DataAccess; no buffer or locator state is read or changed.
        /// </summary>
        public void ProcessAsRun(string type, long id, long channelId, DateTime start, DateTime end)
        {
            var asRun = new
            {
                type = type,
                id = id,
                channelId = channelId,
                start = start,
                end = end
            };
            DataAccess.Post("api/asrun", asRun);
        }
    }
}
