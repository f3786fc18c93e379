/*
 * Holds one promo or sponsor airing (its provider, item and channel ids, and start and end times),
 * filled in by Scene.
 */
using SuperTicker.ClientAPI;
using System;

namespace SuperTicker.PlayerClient
{
    public class AsRunRecord
    {
        public IDataProvider Provider { get; set; }
        public string Type { get; set; }
        public long Id { get; set; }
        public long ChannelId { get; set; }
        public DateTime? Start { get; set; }
        public DateTime? End { get; set; }
    }
}
