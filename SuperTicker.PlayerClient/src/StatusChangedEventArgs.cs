/*
 * Event data carrying a status line and its details, each null when omitted.
 */
namespace SuperTicker.PlayerClient
{
    using System;

    public class StatusChangedEventArgs : EventArgs
    {
        public StatusChangedEventArgs(string status = null, string details = null)
        {
            this.Status = status;
            this.Details = details;
        }

        public string Status { get; set; }
        public string Details { get; set; }
    }
}
