/*
 * Wraps an IScene, forwarding setup, online, offline and clear calls to it while tracking as-run
 * records for promo and sponsor content. Setup picks a pending record from the provider's content,
 * and SetOnline stamps its start time and makes it current. A later SetOnline, SetOffline or Clear
 * stamps the end time and reports the record to the provider on a background task. Setup must run
 * before SetOnline for a record to be tracked.
 */
using SuperTicker.ClientAPI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SuperTicker.PlayerClient
{
    public class Scene
    {
        /// <summary>
        /// The wrapped scene's done event is re-raised with this wrapper as sender.
        /// </summary>
        public Scene(IScene impl)
        {
            this.impl = impl;
            this.impl.DoneEvent += (s, e)=> {
                DoneEvent?.Invoke(this, EventArgs.Empty);
            };
        }

        public string Name { get { return impl.Name; } }

        public bool Setup(IDataProvider dataProvider)
        {
            var isSetUp = impl.Setup(dataProvider);
            AsRunRecord asRun = null;

            if (isSetUp)
            {
                // Only the first PopCount items, capped by the content size, are inspected; e.g.
                // PopCount 3 with 5 items checks indices 0 to 2, and with 2 items checks 0 and 1.
                var count = Math.Min(PopCount, dataProvider.Content.Count);

                for (var i = 0; i < count; i++)
                {
                    var item = dataProvider.Content[i];
                    var itemData = item.data as IDictionary<string, object>;

                    if (itemData != null)
                    {
                        // Each match replaces asRun, so the last promo or sponsor item in range
                        // wins.
                        if (itemData.ContainsKey("promo"))
                        {
                            asRun = new AsRunRecord();

                            asRun.Type = "promo";
                            asRun.Provider = dataProvider;
                            asRun.Id = (long)item.id;
                            asRun.ChannelId = (long)item.data.channelId;
                        }
                        else if (itemData.ContainsKey("sponsor"))
                        {
                            // Sponsor records leave ChannelId at its default of 0.
                            asRun = new AsRunRecord();

                            asRun.Type = "sponsor";
                            asRun.Provider = dataProvider;
                            asRun.Id = (long)item.id;
                        }
                    }
                }
            }

            // A failed setup or no match clears any pending record, so the next SetOnline starts
            // no record.
            nextAsRun = asRun;

            return isSetUp;
        }

        public bool SetOnline(int? framebufferIndex, int? layerOffset)
        {
            var now = DateTime.Now;

            // The previous airing ends at the same instant the next one starts, so consecutive
            // records share that timestamp.
            if (currentAsRun != null)
            {
                currentAsRun.End = now;
                CloseAsRun(currentAsRun);
            }

            currentAsRun = nextAsRun;
            nextAsRun = null;

            if (currentAsRun != null) currentAsRun.Start = now;

            return impl.SetOnline(framebufferIndex, layerOffset);
        }

        public bool SetOffline()
        {
            // The record is closed whatever impl.SetOffline returns.
            if (currentAsRun != null)
            {
                currentAsRun.End = DateTime.Now;
                CloseAsRun(currentAsRun);
                currentAsRun = null;
            }

            return impl.SetOffline();
        }

        public bool Clear()
        {
            if (currentAsRun != null)
            {
                currentAsRun.End = DateTime.Now;
                CloseAsRun(currentAsRun);
                currentAsRun = null;
            }
            return impl.Clear();
        }

        public event EventHandler DoneEvent;
        Queue<AsRunRecord> asRunQueue = new Queue<AsRunRecord>();

        void CloseAsRun(AsRunRecord asRun)
        {
            // A record missing either timestamp is dropped without being reported.
            if (!(asRun.Start.HasValue && asRun.End.HasValue)) return;

            // The report runs on a task that is not awaited, so callers return without waiting for
            // ProcessAsRun.
            Task.Factory.StartNew(()=> {
                asRun.Provider.ProcessAsRun(asRun.Type, asRun.Id, asRun.ChannelId, asRun.Start.Value, asRun.End.Value);
            });
        }

        public int ReadCount { get { return impl.ReadCount; } }
        public int PopCount { get { return impl.PopCount; } }
        public bool IsOnline { get { return impl.IsOnline; } }
        public bool IsScroll { get { return impl.IsScroll; } }

        /// <summary>
        /// currentAsRun is the airing now shown; nextAsRun is the one prepared by Setup and waiting
        /// for SetOnline.
        /// </summary>
        AsRunRecord currentAsRun;
        AsRunRecord nextAsRun;

        IScene impl;
    }
}
