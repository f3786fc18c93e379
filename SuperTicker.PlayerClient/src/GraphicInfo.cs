/*
 * Pairs a graphic's name with a flag saying whether it is enabled.
 */
using System;

namespace SuperTicker.PlayerClient
{
    public class GraphicInfo
    {
        public bool Enabled { get; set; }
        public String GraphicName { get; set; }
    }
}
