/*
 * Event data pairing a board and index with a boolean state.
 */
using System;

namespace SuperTicker.ClientAPI
{
    public class GPIEventArgs : EventArgs
    {
        public int Board { get; set; }
        public int Index { get; set; }
        public bool State { get; set; }
    }
}
