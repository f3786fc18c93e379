/*
 * Runs a TCP link either as a listening server or as a client that keeps retrying until it reaches
 * the server. Setting IsRunning is the single switch: true calls doConnect and then reads back
 * whether the link came up, false calls doDisconnect. In client mode doConnect starts WatchServer,
 * a background task that makes one connect attempt and, on failure, waits and queues itself again.
 * A client Disconnected event cancels the current watch token and starts a fresh watch. Received
 * client data is raised as OnIncomingData, and progress text goes to Status through InvokeAction.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.IO.Pipes;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using BLSoft;
using BLSoft.Net;

using NormeVex.ViewModel;

namespace NormeVex.Automation {

    /// <summary>
    /// Exception type that keeps the TcpSettings in effect when it was created, so a handler can
    /// report which host and port were involved.
    /// </summary>
    public class TcpConnectionException : Exception {
        public TcpConnectionException( string message, Exception innerException, TcpSettings settings ) : base(message, innerException) {
            Settings = settings;
        }

        public TcpSettings Settings { get; set; }
    }

    public class TcpMonitor : ModelBase {
        private TcpSettingsModel _TcpSettings;

        /// <summary>
        /// The TCP connection settings
        /// </summary>
        public TcpSettingsModel TcpSettings {
            get { return _TcpSettings; }
            set {
                _TcpSettings = value;
                NotifyPropertyChanged( "TcpSettings" );
            }
        }

        /// <summary>
        /// The connection settings
        /// </summary>
        public INotifyPropertyChanged Settings {
            get { return TcpSettings; }
        }

        /// <summary>
        /// Backing flag that only the IsRunning setter changes.
        /// </summary>
        private bool _IsRunning;

        /// <summary>
        /// True if the server listener or the client is running
        /// </summary>
        public bool IsRunning {
            get { return _IsRunning; }
            set {
                // Running is judged after doConnect. In server mode it is the server's own
                // IsRunning, so a port that failed to open reads false. In client mode it is true
                // as soon as a client object exists, even before the watch task has connected.
                if (value) {
                    doConnect();
                    if (TcpSettings.ServerMode)
                        _IsRunning = tcpServer.IsRunning;
                    else
                        _IsRunning = tcpClient != null;
                } else {
                    doDisconnect();
                    _IsRunning = false;
                }
                // Raised in both branches, even when the value did not change.
                NotifyPropertyChanged( "IsRunning" );
            }
        }

        /// <summary>
        /// Start the TCP connection
        /// </summary>
        /// <returns>True if successfully started</returns>
        public bool Start() {
            // Connects only when not already running, so a second Start neither restarts a
            // listening server nor starts a second watch.
            if (!IsRunning)
                IsRunning = true;
            return IsRunning;
        }

        /// <summary>
        /// Stop the TCP connection
        /// </summary>
        public void Stop() {
            IsRunning = false;
        }

        private Task watchTask;
        /// <summary>
        /// Shared by WatchServer, the client's Disconnected handler and doDisconnect; null means no
        /// watch token is live, and the next WatchServer creates one.
        /// </summary>
        private CancellationTokenSource watchCancel;
        private object watchLock = new object();
        /// <summary>
        /// Serializes ReceivePortData calls, so OnIncomingData subscribers get one chunk at a time
        /// from this monitor.
        /// </summary>
        private object portLock = new object();
        private BLTcpServer tcpServer = null;
        private BLTcpClient tcpClient = null;


        /// <summary>
        /// Constructor
        /// </summary>
        public TcpMonitor( TcpSettingsModel settings = null ) {
            // A null argument falls back to default settings, so TcpSettings is non-null once
            // construction finishes.
            TcpSettings = settings ?? new TcpSettingsModel();
        }

        /// <summary>
        /// Start listening or start looking for the server
        /// </summary>
        private void doConnect() {
            if (TcpSettings.ServerMode) {
                // A server is rebuilt only when none exists or the previous one is not running.
                // Calling this while already listening keeps the current server.
                if (tcpServer == null || !tcpServer.IsRunning) {
                    tcpServer = new BLTcpServer( 0 );
                    tcpServer.DataAvailable += ReceivePortData;
                    // A port that fails to open leaves tcpServer set but not running, so
                    // IsRunning reads false and a later start builds a new server.
                    if (tcpServer.Start( TcpSettings.Port )) {
                        UpdateStatus( $"Listening on port {TcpSettings.Port}..." );
                    } else
                        UpdateStatus( $"Could not open port {TcpSettings.Port}" );
                }
            } else {
                // The client object and its handlers are created once and reused. Later connects
                // only start another watch.
                if (tcpClient == null) {
                    tcpClient = new BLTcpClient();
                    tcpClient.DataAvailable += ReceivePortData;
                    // When the client drops, the live token is cancelled and cleared, so the watch
                    // started next gets a fresh token.
                    tcpClient.Disconnected += (s, e) => {
                        if (watchCancel != null) {
                            watchCancel.Cancel();
                            watchCancel.Dispose();
                            watchCancel = null;
                        }
                        WatchServer();
                    };
                }
                WatchServer();
            }
        }

        private void WatchServer() {
            // Reuses an existing token source; a new one is made only after the previous one was
            // cancelled and set to null.
            if (watchCancel == null) watchCancel = new CancellationTokenSource();

            watchTask = Task.Factory.StartNew( () => {
                var token = watchCancel.Token;
                try {
                    // An empty or null host falls back to the loopback address.
                    string serverHost = TcpSettings.Host;
                    if (String.IsNullOrEmpty( serverHost ))
                        serverHost = "127.0.0.1";

                    // Marks the start of this attempt, so the retry delay below can tell a quick
                    // refusal from a slow timeout.
                    DateTime startTime = DateTime.Now;
                    UpdateStatus( $"Looking for server at {serverHost}:{TcpSettings.Port}" );
                    if (token.IsCancellationRequested) {
                        UpdateStatus( $"Stopped." );
                        return;
                    }

                    if (!tcpClient.Connect( serverHost, TcpSettings.Port )) {
                        if (token.IsCancellationRequested) return;
                        UpdateStatus( $"Could not find host at {serverHost}:{TcpSettings.Port}" );

                        // Check to see if timing is too rapid and wait another few moments if so
                        int waitTime = 0;
                        var timeDif = DateTime.Now.Subtract( startTime );
                        // A failed attempt that took under 2 seconds waits RetryInterval, or 5000
                        // ms if that is zero or less, before retrying; a slower failure retries at
                        // once with a wait of 0. For example, a refusal after 0.3 s with
                        // RetryInterval 3000 waits 3 s.
                        if (timeDif.TotalSeconds < 2) {
                            waitTime = TcpSettings.RetryInterval;
                            if (waitTime <= 0)
                                waitTime = 5000;
                        }
                        // WaitOne returns true when the token is cancelled during the wait, which
                        // ends the retry chain. A timeout queues another WatchServer while a
                        // client still exists.
                        if (!token.WaitHandle.WaitOne( waitTime ))
                            if (tcpClient != null) {
                                QueueTask( WatchServer );
                            }
                    } else {
                        UpdateStatus( $"Connected to server at {serverHost}:{TcpSettings.Port}" );
                        // If a stop was requested while the connect was in progress, the new
                        // connection is dropped again.
                        if(token.IsCancellationRequested) {
                            tcpClient.Disconnect( true );
                        }
                    }
                } catch (Exception) {
                }
            }, watchCancel.Token );
        }

        /// <summary>
        /// Disconnect from the TCP connection
        /// </summary>
        private void doDisconnect() {
            // The watch is cancelled first so no further retry is queued. The server and client
            // are then unhooked and released.
            if (watchCancel != null) {
                watchCancel.Cancel();
                watchCancel.Dispose();
                watchCancel = null;
            }
            if (tcpServer != null) {
                tcpServer.DataAvailable -= ReceivePortData;
                tcpServer.Stop();
                tcpServer = null;
            }
            if (tcpClient != null) {
                tcpClient.DataAvailable -= ReceivePortData;
                tcpClient.Disconnect( false );
                tcpClient = null;
            }
            UpdateStatus( $"Disconnected." );
        }

        /// <summary>
        /// Goes through Disconnect, so IsRunning is raised false as with Stop, and then sets a
        /// separate status text.
        /// </summary>
        public void Disable() {
            Disconnect();
            InvokeAction( () => Status = "Tcp connection is disabled." );
        }

        /// <summary>
        /// Disconnect from the port
        /// </summary>
        public void Disconnect() {
            IsRunning = false;
        }

        public event EventHandler<IncomingDataEventArgs> OnIncomingData;
        /// <summary>
        /// Handler for the TCP receive event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ReceivePortData( object sender, DataAvailableEventArgs e ) {
            // Only data whose sender is a BLTcpClient is forwarded; for any other sender the cast
            // gives null and nothing is raised.
            var asClient = sender as BLTcpClient;

            ErrorLog.Log( ErrorLogType.Debug, "Tcp Monitor", "Received Data." );
            lock (portLock) {
                if (asClient != null) {
                    var bytes = e.Data;
                    // Empty chunks are dropped and raise no event.
                    if (bytes.Length == 0)
                        return;
                    // The source label is the client's Host rather than a fixed string.
                    OnIncomingData?.Invoke( this, new IncomingDataEventArgs() { Source = asClient.Host, Data = bytes } );
                }
            }
        }

        /// <summary>
        /// Write data to the TCP connection
        /// </summary>
        /// <param name="data">Data string to write</param>
        /// <returns>True if successful</returns>
        public bool Write( string data ) {
            // A write needs the object for the current mode and non-blank text, otherwise it
            // returns false. Text goes out as ASCII, which turns non-ASCII characters into '?'.
            // Server mode sends through SendAll, client mode through Send.
            if ((TcpSettings.ServerMode ? tcpServer != null : tcpClient != null) && !String.IsNullOrWhiteSpace( data )) {
                if (TcpSettings.ServerMode) {
                    return tcpServer.SendAll( data, Encoding.ASCII );
                } else {
                    return tcpClient.Send( data, Encoding.ASCII );
                }
            }
            return false;
        }


        private int _RetryCount = 5;
        public int RetryCount {
            get { return _RetryCount; }
            set {
                _RetryCount = value;
                NotifyPropertyChanged( "RetryCount" );
            }
        }


        /// <summary>
        /// Starts as "Idle" until the first connect or disconnect reports progress.
        /// </summary>
        private string _Status = "Idle";
        /// <summary>
        /// Last connection status message or error message
        /// </summary>
        public string Status {
            get { return _Status; }
            set {
                _Status = value;

                NotifyPropertyChanged( "Status" );
            }
        }

        /// <summary>
        /// Update the Status message within an invoke context
        /// </summary>
        /// <param name="text">New status message</param>
        private void UpdateStatus( string text ) {
            // Status writes from doConnect, doDisconnect and the watch task all pass through
            // InvokeAction rather than setting the property directly.
            InvokeAction( () => {
                Status = text;
            } );
        }

        /// <summary>
        /// Clear up and dispose of resources
        /// </summary>
        public void Dispose() {
            // Same as Stop: the running flag goes false and the connection is released.
            Disconnect();
        }
    }
}
