/*
 * Event data for on-air changes. The constructor used sets ShowChanged, which tells a plain on/off
 * change apart from one that carries a show id.
 */
namespace SuperTicker.PlayerClient
{
    using System;

    public class OnlineStatusChangedEventArgs : EventArgs
    {
        public OnlineStatusChangedEventArgs(bool newState = false)
        {
            this.NewState = newState;
            ShowChanged = false;
        }

        /// <summary>
        /// ShowChanged is true here even when showId is null.
        /// </summary>
        public OnlineStatusChangedEventArgs(bool newState, long? showId)
        {
            this.NewState = newState;
            this.ShowId = showId;
            ShowChanged = true;
        }

        public bool NewState { get; set; }
        public long? ShowId { get; set; }
        public bool ShowChanged { get; set; }
    }
}
