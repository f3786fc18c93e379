/*
 * Holds the bytes of one read, sized to exactly what arrived.
 */
using System;

namespace BLSoft.Net
{
    public class DataAvailableEventArgs : EventArgs
    {
        public byte[] Data { get; set; }
    }
}
