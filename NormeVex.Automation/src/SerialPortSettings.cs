/*
 * Holds serial line parameters in a serializable object and wraps it in a model whose setters
 * write through to BackingStore and raise a change notification. The model keeps no values of its
 * own: every property reads and writes the wrapped settings, so whatever is saved from that object
 * reflects edits made through the model.
 */
using System;
using System.IO.Ports;
using BLSoft;

using NormeVex.ViewModel;

namespace NormeVex.Automation {
    public class SerialPortSettings : Serializable {
        /// <summary>
        /// Constructor
        /// </summary>
        public SerialPortSettings()
        {
            // Defaults describe a disabled port on COM1 at 9600 baud, 8 data bits, no parity and
            // one stop bit.
            PortName = "COM1";
            BaudRate = 9600;
            DataBits = 8;
            StopBits = StopBits.One;
            Parity = Parity.None;
            Enabled = false;
        }
        public string PortName { get;  set; }
        public int BaudRate { get;  set; }
        /// <summary>
        /// Kept as short, while SerialPort.DataBits is an int, so a value read from here widens
        /// without loss when assigned to a port.
        /// </summary>
        public short DataBits { get;  set; }
        public StopBits StopBits { get;  set; }
        public Parity Parity { get;  set; }

        public bool Enabled { get;  set; }
    }

    public class SerialPortSettingsModel : ModelBase<SerialPortSettings> {
        // Constructor
        public SerialPortSettingsModel() : this( new SerialPortSettings() ) { }
        /// <summary>
        /// Both constructors end here, so a model built without arguments wraps a fresh settings
        /// object holding the defaults above.
        /// </summary>
        public SerialPortSettingsModel( SerialPortSettings data ) : base( data ) { }

        public string PortName {
            get { return BackingStore.PortName; }
            set {
                BackingStore.PortName = value;
                NotifyPropertyChanged( "PortName" );
            } // Must be one of COM1, COM2 etc.
        }

        public int BaudRate {
            get { return BackingStore.BaudRate; }
            set {
                BackingStore.BaudRate = value;
                NotifyPropertyChanged( "BaudRate" );
            } // 9600,19200,57600,115200
        }

        public short DataBits {
            get { return BackingStore.DataBits; }
            set {
                BackingStore.DataBits = value;
                NotifyPropertyChanged( "DataBits" );
            } // Typically 8
        }

        public StopBits StopBits {
            get { return BackingStore.StopBits; }
            set {
                BackingStore.StopBits = value;
                NotifyPropertyChanged( "StopBits" );
            } // Typically 1
        }

        public Parity Parity {
            get { return BackingStore.Parity; }
            set {
                BackingStore.Parity = value;
                NotifyPropertyChanged( "Parity" );
            } // Typically 0
        }

        /// <summary>
        /// Unlike the other setters, this one raises a notification only when the value actually
        /// changes, so setting true twice notifies once.
        /// </summary>
        public bool IsEnabled {
            set {
                if (BackingStore.Enabled != value) {
                    BackingStore.Enabled = value;
                    NotifyPropertyChanged( "IsEnabled" );
                }
            }
            get { return BackingStore.Enabled; }
        }

        /// <summary>
        /// Lets a list of settings show as port names, for example "COM1"; a null PortName gives
        /// null.
        /// </summary>
        public override string ToString() {
            return PortName;
        }

    }
}
