using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;

using NormeVex.ViewModel;

using BLSoft;

namespace NormeVex.Automation {

    /// <summary>
    /// Exception carrying the serial port settings of a failed connection
    /// </summary>
    public class SerialPortConnectionException : Exception {
        public SerialPortConnectionException( string message, Exception innerException, SerialPortSettings settings )
            : base( message, innerException ) {
                Settings = settings;
        }

        public SerialPortSettings Settings { get; set; }
    }

    /// <summary>
    /// This monitor provides a clean encapsulation of the serial port communications
    /// process including port handling, send/recieve functions,
    /// and process state management.
    /// </summary>
    public class SerialPortMonitor : ModelBase, IPortMonitor {

        private SerialPortSettingsModel _SerialSettings;
        /// <summary>
        /// The serial port connection settings
        /// </summary>
        public SerialPortSettingsModel SerialSettings {
            get { return _SerialSettings; }
            set {
                _SerialSettings = value;
                NotifyPropertyChanged( "SerialSettings" );
            }
        }

        /// <summary>
        /// The IPortMonitor interface property Settings
        /// </summary>
        public INotifyPropertyChanged Settings {
            get { return SerialSettings; }
        }

        private bool _IsConnected;
        /// <summary>
        /// True if the serial port is open
        /// </summary>
        public bool IsConnected {
            get {
                return _IsConnected;
            }
            set {
                if (value) {
                    // Makes one open attempt; the count of 2 only has to be above zero.
                    _IsConnected = doReconnect( 2 );
                } else {
                    doDisconnect();
                    _IsConnected = false;
                }
                NotifyPropertyChanged( "IsConnected" );
            }
        }

        /// <summary>
        /// Connect to the port
        /// </summary>
        /// <returns></returns>
        public bool Connect() {
            if (!IsConnected)
                IsConnected = true;

            return IsConnected;
        }

        /// <summary>
        /// Reopen the port connection
        /// </summary>
        public void Reconnect() {
            // Always closes and reopens, even if the port is already open.
            IsConnected = true;
        }

        /// <summary>
        /// The active serial port connector process.
        /// </summary>
        private SerialPort portController;

        /// <summary>
        /// Get the available list of serial COM ports
        /// </summary>
        /// <returns>List of COM ports</returns>
        public static List<string> GetAvailablePorts() {
            return SerialPort.GetPortNames().ToList();
        }

        /// <summary>
        /// Connect to the serial port using the current serial connection settings
        /// </summary>
        /// <returns>True if connected</returns>
        private bool doReconnect( int retryCount = 1 ) {
            bool result = false;

            if (retryCount > 0) {
                // Drops the old port first so its handler and handle are let go.
                doDisconnect();

                portController = new SerialPort();
                portController.Encoding = Encoding.UTF8;

                try {
                    List<string> ports = null;
                    try {
                        ports = SerialPort.GetPortNames().ToList();
                    } catch (Exception) {
                        ErrorLog.Log( ErrorLogType.Error, $"Could not enumerate serial ports!" );
                        return false;
                    }

                    // A name not in the current system list fails early, with no exception.
                    if (!ports.Contains( SerialSettings.PortName )) {
                        ErrorLog.Log( ErrorLogType.Error, $"Serial Port \"{SerialSettings.PortName}\" not available." );
                        return false;
                    }

                    portController.PortName = SerialSettings.PortName;
                    portController.DataReceived += ReceivePortData;
                    portController.BaudRate = SerialSettings.BaudRate;
                    portController.DataBits = SerialSettings.DataBits;
                    portController.Parity = SerialSettings.Parity;
                    portController.StopBits = SerialSettings.StopBits;

                    // Short pause before opening the port.
                    Thread.Sleep( 100 );

                    portController.Open();
                    result = true;
                } catch (Exception ex) {
                    // This sets IsConnected false from inside the setter that called it; the
                    // caller then stores false from the result.
                    Disconnect();
                    ErrorLog.Log( ErrorLogType.Catch, "SerialPortMonitor.doReconnect", ex.Message );
                }
            }
            return result;
        }

        /// <summary>
        /// Disconnect from the serial port
        /// </summary>
        private void doDisconnect() {
            // Taken under the receive handler's lock, so a handler running on the port's event
            // thread never reads a closed or disposed port.
            lock (portLock) {
                if (portController != null) {
                    portController.DataReceived -= ReceivePortData;
                    portController.Close();
                    portController.Dispose();
                    portController = null;
                }
            }
        }

        public void Disconnect() {
            IsConnected = false;
        }


        private object portLock = new object();
        /// <summary>
        /// Handler for the serial port receive event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ReceivePortData( object sender, EventArgs e ) {

            ErrorLog.Log( ErrorLogType.Debug, "SerialPortMonitor", "Received Data." );
            lock (portLock) {
                // BytesToRead is read under the lock, so a disconnect between events leaves
                // nothing to read, and a port not yet opened by a reconnect is skipped.
                if (portController != null && portController.IsOpen && portController.BytesToRead > 0) {
                    // Reads what is buffered now; a message may arrive spread over several events.
                    var bytes = new byte[portController.BytesToRead];
                    portController.Read( bytes, 0, bytes.Length );
                    if (bytes.Length == 0)
                        return;
                    OnIncomingData?.Invoke( this, new IncomingDataEventArgs() { Source = "SERIAL", Data = bytes } );
                }
            }
        }

        /// <summary>
        /// Write data to the serial port
        /// </summary>
        /// <param name="data">Data string to write</param>
        /// <returns>True if successful</returns>
        public bool Write( string data ) {
            if (portController != null && !String.IsNullOrWhiteSpace( data )) {
                try {
                    // The string is sent with the port's UTF-8 encoding set in doReconnect.
                    portController.Write( data );
                    return true;
                } catch (Exception ex) {
                    ErrorLog.Log( "SerialPortMonitor.Write", ex );
                }
            }
            return false;
        }


        /// <summary>
        /// Shown through the interface; the open logic here does not read it.
        /// </summary>
        private int _RetryCount = 5;
        public int RetryCount {
            get { return _RetryCount; }
            set {
                _RetryCount = value;
                NotifyPropertyChanged( "RetryCount" );
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public SerialPortMonitor() {
            SerialSettings = new SerialPortSettingsModel();
        }

        public event EventHandler<IncomingDataEventArgs> OnIncomingData;
        /// <summary>
        /// Clear up and dispose of resources
        /// </summary>
        public void Dispose() { Disconnect(); }
    }
}
