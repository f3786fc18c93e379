/*
 * Holds TCP link parameters in a serializable object and wraps it in a model whose properties
 * write through to BackingStore and raise change notifications. A fresh object describes a
 * disabled link in client mode, with no host, on port 51000, retrying every 5000 ms.
 */
using System;

using NormeVex.ViewModel;

namespace NormeVex.Automation {
    public class TcpSettings : Serializable {
        /// <summary>
        /// Constructor
        /// </summary>
        public TcpSettings() {
            Port = 51000;
            Enabled = false;
            RetryInterval = 5000;
        }
        public string Host { get; set; }
        public int Port { get; set; }
        public bool ServerMode { get; set; }
        public bool Enabled { get; set; }
        public int RetryInterval { get; set; }
    }


    public class TcpSettingsModel : ModelBase<TcpSettings> {
        /// <summary>
        /// Sets RetryInterval again after the chained constructor has already ensured it is
        /// positive. For fresh settings the value stays 5000; the only effect is an extra
        /// notification.
        /// </summary>
        public TcpSettingsModel() : this( new TcpSettings() ) {
            RetryInterval = 5000;
        }

        public TcpSettingsModel( TcpSettings data ) : base( data ) {
            // Loaded settings with an interval of zero or less are corrected to 5000 ms.
            // WatchServer's own 5000 fallback is therefore reached only if the interval is later
            // set to zero or below.
            if (RetryInterval <= 0) {
                RetryInterval = 5000;
            }
        }

        public string Host {
            get { return BackingStore.Host; }
            set {
                BackingStore.Host = value;
                NotifyPropertyChanged( "Host" );
            }
        }

        public int Port {
            get { return BackingStore.Port; }
            set {
                BackingStore.Port = value;
                NotifyPropertyChanged( "Port" );
            }
        }

        public bool ServerMode {
            get { return BackingStore.ServerMode; }
            set {
                BackingStore.ServerMode = value;
                NotifyPropertyChanged( "ServerMode" );
            }
        }

        public bool IsEnabled {
            get { return BackingStore.Enabled; }
            set {
                // Raises a notification only on an actual change, so repeated identical sets stay
                // quiet.
                if (BackingStore.Enabled != value) {
                    BackingStore.Enabled = value;
                    NotifyPropertyChanged( "IsEnabled" );
                }
            }
        }

        public int RetryInterval {
            get { return BackingStore.RetryInterval; }
            set {
                BackingStore.RetryInterval = value;
                NotifyPropertyChanged( "RetryInterval" );
            }
        }

        public override string ToString() {
            // Shows the settings as their port number, for example "51000".
            return Port.ToString();
        }

    }
}
