/*
 * Carries a chunk of received bytes and a label naming its source.
 */
using System;

namespace NormeVex.Automation {
    public class IncomingDataEventArgs : EventArgs {
        public string Source { get; set; }
        public byte[] Data { get; set; }
    }
}
