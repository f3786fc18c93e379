/*
 * Contract for a port connection: settings with change notification, a connection flag, a retry
 * count, an incoming-data event, and calls to connect, disconnect, reconnect and write text.
 */
using System;
using System.ComponentModel;

namespace NormeVex.Automation {
    public interface IPortMonitor : INotifyPropertyChanged, IDisposable {
        INotifyPropertyChanged Settings { get; }
        int RetryCount { get; set; }
        bool IsConnected { get; set;  }

        event EventHandler<IncomingDataEventArgs> OnIncomingData;

        bool Connect();
        void Disconnect();
        void Reconnect();

        bool Write( string data );
    }
}
