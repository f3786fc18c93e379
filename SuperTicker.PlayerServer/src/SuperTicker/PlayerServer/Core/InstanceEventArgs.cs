/*
 * Event argument types carry a GPI input's device index, GPI index and state, an automation
 * connection flag, and a show name.
 */
using System;

namespace SuperTicker.PlayerServer.Core {
    public class GpiEventArgs : EventArgs {
        public int DeviceIndex { get; set; }
        public int GpiIndex { get; set; }
        public bool State { get; set; }
    }

    public class AutomationStatusChangedEventArgs : EventArgs {
        public bool IsConnected { get; set; }
    }

    public class ShowChangeEventArgs : EventArgs {
        public string ShowName { get; set; }
    }
}
