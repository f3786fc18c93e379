/*
 * Turns database records into dynamic objects with API links, builds and runs a grouped zone query
 * from two lookup tables, and constructs instances. The fields hold the locks, signal, byte
 * buffer, command maps and queue shared by the class's other parts. WrapZone and WrapRundown take
 * a database, an index, a record and a context, so they can be passed as record wrappers.
 * GetGroups joins one SQL fragment per lookup entry into a single UNION query.
 */
using BLSoft;
using Chameleon.API;
using Microsoft.CSharp.RuntimeBinder;
using MySql.Data.MySqlClient;
using Nancy;
using Newtonsoft.Json;
using NormeVex;
using NormeVex.Automation;
using NormeVex.SqlDataTools;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Threading;
using Telerik.Windows.Controls.ScheduleView;

namespace SuperTicker.PlayerServer.Core
{
    public partial class Instance : IDisposable
    {
        private readonly object _graphicTemplateLock = new object();
        private readonly AutoResetEvent _signalShowChange = new AutoResetEvent(false);
        private List<byte> dataBuffer = new List<byte>();
        private readonly object dataBufferLock = new object();
        /// <summary>
        /// Keyed by a pair of integers, while CommandMap is keyed by string.
        /// </summary>
        private Dictionary<Tuple<int, int>, AutomationCommand> GpiCommandMap = new Dictionary<Tuple<int, int>, AutomationCommand>();
        private Dictionary<string, AutomationCommand> CommandMap = new Dictionary<string, AutomationCommand>();
        private readonly object commandMapLock = new object();
        private readonly object readLock = new object();
        private List<dynamic> CommandQueue = new List<dynamic>();
        private System.Threading.ReaderWriterLockSlim queueLock = new System.Threading.ReaderWriterLockSlim();
        private long commandId = 1;
        private readonly object serverLock = new object();

        /// <summary>
        /// The database and index are not used here. The count in the link comes from the context,
        /// not from the record. The zone name is URL-encoded so that spaces or ampersands in it do
        /// not break the query string.
        /// </summary>
        public dynamic WrapZone(DataInstance db, int index, dynamic record, dynamic context)
        {
            dynamic jsData = new CustomDynamic();
            jsData.name = record.name;
            jsData.count = record.count;
            jsData.link = String.Format("{0}/api/rundown?set={1}&zone={2}&count={3}", GetBaseUrl(context.request), record.setId, Nancy.Helpers.HttpUtility.UrlEncode(record.name), context.count);
            return jsData;
        }

        /// <summary>
        /// GetZones runs once for each rundown record, so wrapping N rundowns costs N extra zone
        /// lookups.
        /// </summary>
        public dynamic WrapRundown(DataInstance db, int index, dynamic record, dynamic context)
        {
            dynamic element = new CustomDynamic();
            element.id = record.setId;
            element.name = record.name;
            element.rundown = record.rundown;
            element.zones = GetZones(context.request, db, record.setId);
            return element;
        }

        public static List<object> GetGroups(DataInstance db, long setId, String zoneName, long? channelId)
        {
            try
            {
                //ok lets get the first set of data using the single headlines 
                var topics = SingleHeaderLookupTable.Select(x => String.Format(SingleFormat, x.LookupText, x.TopicTable, x.NameSource, x.CountSource, x.ValidationText, x.GroupBy));

                var playlists = PlaylistHeaderLookupTable.Select(x => String.Format(PlaylistFormat, x.LookupText, x.PlaylistTable, x.ItemTable, x.TopicTable, x.IdField, x.NameSource, x.CountSource, x.ValidationText, x.GroupBy));

                var topic = String.Join("\nUNION\n", topics);
                var playlist = String.Join("\nUNION\n", playlists);

                // Every fragment must expose zoneName, priority1 and priority2 for the ORDER BY to
                // work. UNION also drops rows that are exact duplicates across fragments.
                var query = topic + "\nUNION\n" +
                        playlist
                        + "\nORDER BY zoneName, priority1 DESC, priority2 DESC;";

                var data = db.QuerySet(query, new[] { new Tuple<string, object>("@setId", setId), new Tuple<string, object>("@zoneName", zoneName), new Tuple<string, object>("@channelId", channelId) });
                var resultSet = new List<dynamic>();
                // A row that lacks topic, name or count throws when it is read and is skipped.
                // Only those three columns are kept.
                foreach (dynamic element in data)
                {
                    try
                    {
                        resultSet.Add(new { topic = element.topic, name = element.name, count = element.count });
                    }
                    catch (Exception exception)
                    {
                        //Don't die on individual items - just keep going on the next one
                    }
                }
                return resultSet;
            }
            catch (Exception exception)
            {
                ErrorLog.Log("GetGroups", exception);
            }
            // Any failure building or running the query is logged and yields null rather than an
            // empty list, so callers must tell null apart from "no groups".
            return null;
        }

        /// <summary>
        /// One Instance is made per settings entry, and each runs the full constructor, including
        /// the automation update and the cache rebuild.
        /// </summary>
        public static List<Instance> LoadInstances(IEnumerable<CoreSettings> settings, string productCode)
        {
            return settings.Select(x => new Instance(x, productCode)).ToList();
        }

        /// <summary>
        /// Uses default settings and, unlike the other constructor, does not call
        /// UpdateAutomationState.
        /// </summary>
        public Instance(string productCode)
        {
            Settings = new CoreSettings();
            ProductCode = productCode;
            Builder = new DataBuilder(this);
            RebuildCache();
        }

        /// <summary>
        /// Builder is assigned before UpdateAutomationState and RebuildCache run, so it already
        /// exists during those calls.
        /// </summary>
        public Instance(CoreSettings settings, string productCode)
        {
            Settings = settings;
            ProductCode = productCode;

            Builder = new DataBuilder(this);
            UpdateAutomationState();
            RebuildCache();
        }
    }
}
