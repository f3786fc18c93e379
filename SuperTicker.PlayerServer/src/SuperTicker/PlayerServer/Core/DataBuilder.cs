/*
 * Builds the content payload for one zone of a rundown set. The constructor maps each item table
 * name to a handler, and GetData pairs the caller's request echo with a response built by
 * Private_FindContent. That method reads the set's rundown entries for the zone in priority order
 * and places an iterator on the caller's current topic. It then asks each entry's handler for
 * items until the requested count is met or a full extra pass adds nothing. Progress lives on the
 * ContentRequest (start indices, record and subrecord positions, segment fill, shuffle ignore
 * lists) and is written back as a RequestResult, so the next request resumes where this one
 * stopped. ConstrainResults is a static helper that shuffles a batch, caps it and filters it
 * against a list of used ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BLSoft;
using Nancy;
using NormeVex;
using NormeVex.SqlDataTools;

namespace SuperTicker.PlayerServer.Core
{
    public class DataBuilder
    {
        /// <summary>
        /// Keyed by the rundown topic's itemTable column and filled once by LoadTypeHandlers.
        /// FindHandler yields null for a table with no entry, and the callers then treat that entry
        /// as having no content or no name.
        /// </summary>
        protected Dictionary<string, ITypeHandler> TypeHandlers = new Dictionary<string, ITypeHandler>();

        /// <summary>
        /// All handlers share the single InstanceData built here from the given instance.
        /// </summary>
        public DataBuilder(Instance instance)
        {
            LoadTypeHandlers(new InstanceData(instance));
        }

        #region Instance Methods

        /// <summary>
        /// Returns Rundown Set Information for XML Creation
        /// </summary>
        /// <param name="db"></param>
        /// <param name="rundownSetId"></param>
        /// <returns></returns>
        public static dynamic GetRundown(DataInstance db, long? rundownSetId)
        {
            // A missing set id returns null without querying the database.
            if( rundownSetId == null )
            {
                return null;
            }

            // Returns the set's single row, with only its ID and name.
            return db.QuerySingle<dynamic>( "SELECT ID, name FROM rundown_set WHERE ID=@setId", new Tuple<string, object>( "@setId", rundownSetId ) );
        }

        /// <summary>
        /// Retrieves Content For XML Creation
        /// </summary>
        /// <param name="request"></param>
        /// <param name="db"></param>
        /// <param name="contentRequest"></param>
        /// <returns></returns>
        public dynamic GetData(Request request, DataInstance db, ContentRequest contentRequest )
        {
            // Request echoes the caller's request. Data holds either the found content with its
            // locator, assets and ignore list, or only an error entry.
            return new
            {
                Request = contentRequest.GetRequest(),
                Data = GetResponse( request, db, contentRequest )
            };
        }

        /// <summary>
        /// Retrieves Content For XML Creation
        /// </summary>
        /// <param name="request"></param>
        /// <param name="db"></param>
        /// <param name="contentRequest"></param>
        /// <returns></returns>
        dynamic GetResponse(Request request, DataInstance db, ContentRequest contentRequest )
        {
            // Any exception is logged and the response is returned as built so far, with the
            // error's message under the error key.
            dynamic response = new CustomDynamic();

            try
            {
                // Private_FindContent builds a list eagerly and assigns contentRequest.Result as a
                // side effect, so Result.Assets can only be read after this call.
                var info = FindContent( request, db, contentRequest );

                if( info != null )
                {
                    response.Add( "locator", contentRequest.GetLocator( request ) );
                    response.Add( "assets", contentRequest.Result.Assets );
                    response.Add( "content", info );
                    response.Add( "ignore", contentRequest.Ignore );
                }
                else
                {
                    response.Add( "error", "No content was found." );
                }
            }
            catch(Exception e)
            {
                var msg = e.Message;
                ErrorLog.Log( "GetResponse", e );
                response.Add( "error", msg );
                return response;
            }
            return response;
        }

        /// <summary>
        /// Finds Content for a Content Request
        /// </summary>
        /// <param name="request"></param>
        /// <param name="db"></param>
        /// <param name="contentRequest"></param>
        /// <returns></returns>
        private object FindContent(Request request, DataInstance db, ContentRequest contentRequest)
        {
            // Thin wrapper that returns the list as a plain object for GetResponse.
            return Private_FindContent( request, db, contentRequest );
        }

        /// <summary>
        /// Moves rundown Iterator to Next Rundown In Set 
        /// </summary>
        /// <param name="rundownIt"></param>
        /// <param name="contentRequest"></param>
        /// <param name="consecutiveZeroes"></param>
        private static void MoveToNextRundown(System.Collections.IEnumerator rundownIt, ContentRequest contentRequest, out uint consecutiveZeroes)
        {
            // Once the iterator passes the last entry, its generic Current becomes null, and the
            // fill loop treats that as the signal to restart from the first entry.
            rundownIt.MoveNext();
            // Clears the per-entry progress (record and subrecord positions and segment fill) so
            // the next entry starts fresh, and resets the zero streak so it gets its own two
            // tries.
            contentRequest.Record.Set( null, 0 );
            contentRequest.SubRecord.Set( null, 0 );
            contentRequest.SegmentFilled = 0;
            consecutiveZeroes = 0;
        }

        private IEnumerable<dynamic> Private_FindContent(Request request, DataInstance db, ContentRequest contentRequest)
        {
            // Joins each rundown to its zone, scene type, scene, topic and subtopics for the
            // requested set and zone. Sorting by rundown priority, then subtopic priority, both
            // descending, fixes the order in which entries are visited.
            var rundown = db.QuerySet( @"select RS.ID as rsId, RS.subtopicID as subtopicId, RS.shuffle, RS.maxItems, Z.name as zoneName, T.name as topicType, T.`table` as sceneType, S.name as sceneName, RT.itemTable
                                                        FROM rundown R, zone Z, scene_type T, scene S, rundown_topic RT, rundown_subtopic RS
                                                        where setID=@setId
                                                        and Z.ID=R.zoneID
                                                        and T.ID=R.sceneTypeID
                                                        and S.ID=R.sceneID
                                                        and RS.topicID=RT.ID
                                                        and RS.rundownID=R.ID
                                                        and Z.name=@zoneName
                                                        order by R.priority DESC, RS.priority DESC", new Tuple<string, object>( "@zoneName", contentRequest.Zone ),
                new Tuple<string, object>( "@setId", contentRequest.SetId ) );

            var rundownEntries = new List<RundownEntry>();
            // Index is the row's position in this ordered list, which lets FindRundownIterator
            // locate an entry by position when its id no longer matches.
            foreach(dynamic entry in rundown)
            {
                rundownEntries.Add
                (
                    new RundownEntry
                    {
                        Index = rundownEntries.Count,
                        Id = entry.rsId,
                        SubtopicId = entry.subtopicId,
                        Type = entry.sceneType,
                        Scene = entry.sceneName,
                        ItemTable = entry.itemTable,
                        Shuffle = entry.shuffle,
                        MaxItems = entry.maxItems
                    }
                );
            }

            // This is null when the request carries no topic. The loop then starts at the first
            // entry and counts that as a restart.
            System.Collections.Generic.IEnumerator<RundownEntry> rundownIt = FindRundownIterator( rundownEntries, contentRequest.Topic );

            var rundownTopics = new List<string>();
            // Builds one broadcast name per entry in the same order, with null where no handler
            // exists. Every InternalContentRequest receives this list as RundownTopicList.
            for( int n = 0; n < rundownEntries.Count; n++ )
            {
                var topic = GetRundownTopicBroadcastName( request, db, rundownEntries[n], rundownEntries[n].SubtopicId );
                rundownTopics.Add( topic );
            }

            uint consecutiveZeroes = 0;
            // When resuming on a topic whose ExpectedLength for its MaxItems, the current
            // SegmentFilled and Count is zero, the topic is already full, so the loop skips to the
            // next entry before filling anything.
            if(contentRequest.Topic?.Id != null && rundownIt?.Current != null && InternalContentRequest.ExpectedLength(rundownIt.Current.MaxItems, contentRequest.SegmentFilled, contentRequest.Count ) == 0)
            {
                MoveToNextRundown( rundownIt, contentRequest, out consecutiveZeroes );
            }

            int restarts = 0,
                countAtLastCheck = 0;

            var content = new List<dynamic>();
            var assets = new List<string>();
            InternalContentRequest topicRequest = null;
            // Fill until the caller's Count is reached. restarts counts how often the iterator ran
            // off the end of the rundown and was restarted. countAtLastCheck holds the content
            // count at the last check, so a full extra pass that adds nothing ends the loop
            // instead of spinning.
            while( content.Count < contentRequest.Count )
            {
                // Once restarts exceeds the entry count, the loop ends if content has not grown
                // since the last check, and otherwise starts a new check. For example, with no
                // entries the first restart makes restarts 1, which is greater than 0, and content
                // is still 0, equal to countAtLastCheck, so the loop stops with nothing.
                if( restarts > rundownEntries.Count )
                {
                    if( countAtLastCheck == content.Count )
                    {
                        break;
                    }

                    countAtLastCheck = content.Count;
                    restarts = 0;
                }

                if( rundownIt?.Current == null )
                {
                    rundownIt = FindRundownIterator( rundownEntries );
                    restarts++;
                    continue;
                }

                // Asks only for what is still missing: with Count 10 and 4 items already gathered,
                // the request is for 6, bounded by this entry's MaxItems and Shuffle.
                topicRequest = new InternalContentRequest( contentRequest, rundownIt.Current.SubtopicId, contentRequest.Count - content.Count, rundownIt.Current.MaxItems, rundownIt.Current.Shuffle )
                {
                    Topic = { Id = rundownIt.Current.Id, Index = rundownIt.Current.Index },
                    AssetList = assets,
                    RundownTopicList = rundownTopics
                };

                // added is the number of wrapped items that FillContentRequest appended to
                // content.
                int added = FillContentRequest( request, db, rundownIt.Current, contentRequest, topicRequest, content );

                // Advances this entry's start index by added, so a later fetch from the same entry
                // continues after these items.
                contentRequest.AddToStartIndex( rundownIt.Current.Id, added );

                if( content.Count >= contentRequest.Count )
                {
                    break;
                }

                // An entry is finished when it delivered its expected length or has no MaxItems.
                // An uncapped entry also has its start index reset, so it begins again from the
                // start next time.
                if( added >= topicRequest.ExpectedLength() ||
                    rundownIt.Current.MaxItems == null )
                {
                    if( rundownIt.Current.MaxItems == null )
                    {
                        contentRequest.ResetToStart( rundownIt.Current.Id );
                    }

                    MoveToNextRundown( rundownIt, contentRequest, out consecutiveZeroes );
                    continue;
                }

                // The entry fell short. Its start index is reset and the loop stays on it, so the
                // next try reads from the beginning.
                contentRequest.ResetToStart( rundownIt.Current.Id );

                // A short fill that added something clears the streak and retries. Two consecutive
                // fills that add nothing move on to the next entry.
                consecutiveZeroes = (added == 0 ? consecutiveZeroes + 1 : 0);

                if( consecutiveZeroes >= 2 )
                {
                    MoveToNextRundown( rundownIt, contentRequest, out consecutiveZeroes );
                }
            }

            // If the iterator ran off the end, or was never positioned, an empty result with zero
            // segment fill is stored.
            if(rundownIt?.Current == null)
            {
                contentRequest.Result = new RequestResult( null, null, null, null, 0, null );
                return content;
            }

            // Otherwise the current entry's id and index are stored for the next request to resume
            // from. The last topic request's record positions, the start indices, the segment fill
            // and the shuffle ignore lists are stored with them.
            contentRequest.Result = new RequestResult( new RecordIdentifier( rundownIt.Current.Id, rundownIt.Current.Index ), topicRequest?.Result.Record, topicRequest?.Result.SubRecord, contentRequest.TopicStartIndices, contentRequest.SegmentFilled, contentRequest.ShuffleIgnore )
            {
                Assets = assets
            };
            return content;
        }

        /// <summary>
        /// One flattened row of the rundown query, in priority order.
        /// </summary>
        public class RundownEntry
        {
            public int Index { get; set; }
            public long Id { get; set; }
            public long SubtopicId { get; set; }
            public string Type { get; set; }
            public string Scene { get; set; }
            public string ItemTable { get; set; }
            public bool Shuffle { get; set; }
            /// <summary>
            /// Null means the entry is uncapped. The fill loop then treats a single fill as
            /// finishing the entry.
            /// </summary>
            public int? MaxItems { get; set; }
        }
        #endregion 

        #region Static Methods

        /// <summary>
        /// Final Contstraints of Content In Content Requests
        /// </summary>
        /// <param name="content"></param>
        /// <param name="shuffle"></param>
        /// <param name="maxItems"></param>
        /// <param name="used"></param>
        /// <returns></returns>
        public static IEnumerable<dynamic> ConstrainResults(List<dynamic> content, bool shuffle, int? maxItems, List<uint> used)
        {
            // Works on a copy, so shuffling and filtering leave the caller's list untouched.
            var result = new List<dynamic>(content);

            if(shuffle)
            {
                // A new generator seeded from the tick count is created on every call, and the
                // order is set by random sort keys.
                var rnd = new Random( Environment.TickCount );
                result = result.OrderBy( x => rnd.Next() ).ToList();
            }

            // First lets enure this batch fits our maxItems request
            if(maxItems == null || maxItems.Value <= 0)
            {
                // Without a positive cap, items are returned as they are, with no filtering
                // against used.
                return result;
            }

            // Drops items whose id is already in used, along with items that are not dictionaries,
            // then keeps at most maxItems. For example, with maxItems 3, ids 1 to 5 and used
            // {1,2}, the result is 3,4,5 and used becomes {1,2,3,4,5}.
            result = result.Where( x => { var item = x as IDictionary<string, object>; return item != null && !used.Contains((uint) item["id"]); }).Take( maxItems.Value ).ToList();

            used.AddRange( result.Select( x => { uint? value = (uint?) (x as IDictionary<string, object>)?["id"]; return value ?? 0; }) );

            if(result.Count >= maxItems)
            {
                return result;
            }

            // On a shortfall, used is cleared and the gap is filled from content items not already
            // chosen, in their original order. used then holds only those repeat ids. For example,
            // with maxItems 3, ids 1,2 and used {1}, the result is [2], then [2,1], and used ends
            // as {1}.
            int numberRequired = maxItems.Value - result.Count;
            used.Clear();

            var repeatList = content.Where( x => !result.Contains( x ) ).Take( numberRequired ).ToList();
            used.AddRange( repeatList.Select( x => { uint? value = (uint?) (x as IDictionary<string, object>)?["id"]; return value ?? 0; } ) );
            result.AddRange(repeatList);
            return result;
        }

        #endregion

        /// <summary>
        /// Fills Content Request using Handlers
        /// </summary>
        /// <param name="request"></param>
        /// <param name="db"></param>
        /// <param name="rundownEntry"></param>
        /// <param name="contentRequest"></param>
        /// <param name="internalRequest"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        private int FillContentRequest(Request request, DataInstance db, RundownEntry rundownEntry, ContentRequest contentRequest, InternalContentRequest internalRequest, List<dynamic> content )
        {
            // Finds the handler by the entry's item table. With no handler, the entry contributes
            // nothing and the fill loop counts that as zero added.
            ITypeHandler handler = FindHandler( rundownEntry.ItemTable );
            if( handler == null )
            {
                return 0;
            }

            var shuffleIgnoreDictionary = contentRequest.ShuffleIgnore;
            long? rdTopicId = internalRequest.Topic.Id;
            // A non-shuffled topic that still has shuffle-ignore ids recorded gets its start index
            // reset before the fetch.
            if( !internalRequest.Shuffle && 
                rdTopicId != null && shuffleIgnoreDictionary.ContainsKey(rdTopicId.Value) && 
                shuffleIgnoreDictionary[ rdTopicId.Value ].Any() )
            {
                contentRequest.ResetToStart(rdTopicId.Value);
            }

            // The handler fills internalRequest.Result. A false return adds nothing.
            if( !handler.Get( request, db, internalRequest ) )
            {
                return 0;
            }

            int priorCount = content.Count;

            var itemList = internalRequest.Result.Content.ToList();
            // Wraps each item with its dictionary id, the entry's subtopic, rundown topic id and
            // scene, and the raw item as data. rdIndex is set to null. The Select is deferred and
            // only runs at the AddRange below.
            var newContent = itemList.Select( x => new { id = (x as IDictionary<string, object>)?["id"], subtopicId = rundownEntry.SubtopicId, rdTopicId = rundownEntry.Id, rdIndex = (int?) null, scene = rundownEntry.Scene, data = x } );
            
            // For a shuffled topic, the ids of the returned items are appended to that topic's
            // ignore list, or a new list is created for it, and the list travels back with the
            // result.
            if( internalRequest.Shuffle && rdTopicId != null )
            {
                var shuffled = new List<long>();
                foreach(dynamic item in itemList)
                {
                    shuffled.Add( item.id );
                }
                List<long> topicShuffleIgnoreList;
                if( shuffleIgnoreDictionary.TryGetValue( rdTopicId.Value, out topicShuffleIgnoreList ) )
                {
                    topicShuffleIgnoreList.AddRange( shuffled );
                    shuffleIgnoreDictionary[ rdTopicId.Value ] = topicShuffleIgnoreList; //NOTE: not strictly needed as its by ref already?
                }
                else
                {
                    shuffleIgnoreDictionary.Add( rdTopicId.Value, shuffled );
                }
            }

            content.AddRange( newContent );
            // The count of items appended, which the fill loop compares against the expected
            // length.
            return content.Count - priorCount;
        }

        /// <summary>
        /// Gets Topic BroadCast Names For Broadcast XML, Rundown pill names
        /// </summary>
        /// <param name="request"></param>
        /// <param name="db"></param>
        /// <param name="rundownEntry"></param>
        /// <param name="subtopicId"></param>
        /// <returns></returns>
        private string GetRundownTopicBroadcastName(Request request, DataInstance db, RundownEntry rundownEntry, long subtopicId)
        {
            // Without a handler for the item table, no name exists and null goes into the topic
            // list.
            ITypeHandler handler = FindHandler( rundownEntry.ItemTable );
            if( handler == null )
            {
                return null;
            }

            return handler.GetRundownTopicBroadcastName( request, db, subtopicId );
        }

        /// <summary>
        /// Rundown Iterator Helper.
        /// </summary>
        /// <param name="topics"></param>
        /// <returns></returns>
        private static System.Collections.Generic.IEnumerator<RundownEntry> FindRundownIterator(System.Collections.Generic.IEnumerable<RundownEntry> topics)
        {
            // Positioned on the first entry. Current is null when the list is empty, which the
            // fill loop reads as exhausted.
            var it = topics.GetEnumerator();
            it.MoveNext();
            return it;
        }

        /// <summary>
        /// Rundown Iterator Helper.
        /// </summary>
        /// <param name="topics"></param>
        /// <param name="topic"></param>
        /// <returns></returns>
        private static System.Collections.Generic.IEnumerator<RundownEntry> FindRundownIterator(System.Collections.Generic.IEnumerable<RundownEntry> topics, RecordIdentifier topic)
        {
            // Searches by topic id first. If no entry has that id, or the id is null, the
            // enumerator is reset and advanced Index+1 times, so Index 2 lands on the third entry.
            // A position past the end returns null.
            var it = topics.GetEnumerator();
            if( topic == null)
            {
                return null;
            }

            if( topic.Id != null )
            {
                while( it.MoveNext() )
                {
                    if( it.Current == null )
                    {
                        continue;
                    }

                    if( topic.Id.Value == it.Current.Id )
                    {
                        return it;
                    }
                }
            }

            it.Reset();
            for( int n = 0; n <= topic.Index; n++ )
            {
                it.MoveNext();
            }

            if(it.Current == null)
            {
                return null;
            }
            return it;
        }

        #region Handlers

        /// <summary>
        /// Registers the Handlers in SuperTicker by item table
        /// </summary>
        /// <param name="instance"></param>
        protected void LoadTypeHandlers( InstanceData instance )
        {
            // Dictionary.Add throws on a duplicate key, so each item table name can be registered
            // only once.
            TypeHandlers.Add( "alert_topic", new AlertHandler( instance ) );
            TypeHandlers.Add( "closing_institution", new ClosingHandler( instance ) );
            TypeHandlers.Add( "closing_group", new ClosingGroupHandler( instance ) );
            TypeHandlers.Add( "closing_playlist", new ClosingPlaylistHandler( instance ) );
            TypeHandlers.Add( "custom_topic", new CustomHandler( instance ) );
            TypeHandlers.Add( "elc_contest", new ElectionHandler( instance ) );
            TypeHandlers.Add( "elc_event", new ElectionEventHandler( instance ) );
            TypeHandlers.Add( "elc_playlist", new ElectionPlaylistHandler( instance ) );
            TypeHandlers.Add( "event_calendar", new EventsHandler(instance ) );
            TypeHandlers.Add( "event_playlist", new EventPlaylistHandler( instance ) );
            TypeHandlers.Add( "fb_post_playlist", new FacebookPlaylistHandler( instance ) );
            TypeHandlers.Add( "fb_topic", new FacebookHandler( instance ) );
            TypeHandlers.Add( "league", new LeagueHandler( instance ) );
            TypeHandlers.Add( "promo_topic", new PromoHandler( instance ) );
            TypeHandlers.Add( "query", new QueryHandler( instance ) );
            TypeHandlers.Add( "score_playlist", new ScorePlaylistHandler( instance ) );
            TypeHandlers.Add( "sponsor", new SponsorHandler( instance ) );
            TypeHandlers.Add( "stock_playlist", new StockPlaylistHandler( instance ) );
            TypeHandlers.Add( "stock_topic", new StockHandler( instance ) );
            TypeHandlers.Add( "story_playlist", new StoryPlaylistHandler( instance ) );
            TypeHandlers.Add( "story_topic", new StoryHandler( instance ) );
            TypeHandlers.Add( "traffic_playlist", new TrafficPlaylistHandler( instance ) );
            TypeHandlers.Add( "traffic_report", new TrafficHandler( instance ) );
            TypeHandlers.Add( "tweet_playlist", new TwitterPlaylistHandler( instance ) );
            TypeHandlers.Add( "twitter_topic", new TwitterHandler( instance ) );
            TypeHandlers.Add( "weather_city", new WeatherHandler( instance ) );
            TypeHandlers.Add( "weather_playlist", new WeatherPlaylistHandler( instance ) );
        }

        /// <summary>
        /// Finds Handler by Name.
        /// </summary>
        /// <param name="itemTable"></param>
        /// <returns></returns>
        public ITypeHandler FindHandler(string itemTable)
        {
            ITypeHandler handler;
            // A name with no entry leaves handler at its default of null.
            TypeHandlers.TryGetValue( itemTable, out handler );
            return handler;
        }
        #endregion Handlers
    }
}
