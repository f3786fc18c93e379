/*
 * Listens on every local interface and accepts connections on a background thread. It wraps each
 * connection in a BLTcpClient, which stays in a locked list until it disconnects. All their data
 * comes out through one DataAvailable, so handlers tell connections apart by sender. Stop closes
 * the listener, which ends the accept loop.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace BLSoft.Net
{
    /// <summary>
    /// A TCP listener; each accepted connection is a BLTcpClient, and its data is raised as
    /// DataAvailable with that client as the sender.
    /// </summary>
    public class BLTcpServer
    {
        private TcpListener listener;
        private readonly List<BLTcpClient> clients = new List<BLTcpClient>();

        public event EventHandler<DataAvailableEventArgs> DataAvailable;

        /// <summary>
        /// Only records the port; nothing listens until Start, whose port replaces this one.
        /// </summary>
        public BLTcpServer(int port)
        {
            Port = port;
        }

        public int Port { get; private set; }

        public bool IsRunning => listener != null;

        public bool Start(int port)
        {
            Port = port;
            try
            {
                listener = new TcpListener(IPAddress.Any, port);
                listener.Start();
            }
            catch (SocketException ex)
            {
                ErrorLog.Log(ErrorLogType.NetworkNotice, "BLTcpServer", $"port {port}: {ex.Message}");
                listener = null;
                return false;
            }
            new Thread(AcceptLoop) { IsBackground = true, Name = "BLTcpServer " + port }.Start(listener);
            return true;
        }

        private void AcceptLoop(object state)
        {
            // The listener is passed in, so the loop keeps using the one it was started with after
            // Stop clears the field.
            var server = (TcpListener)state;
            try
            {
                while (true)
                {
                    var tcp = server.AcceptTcpClient();
                    var client = new BLTcpClient();
                    client.DataAvailable += (s, e) => DataAvailable?.Invoke(s, e);
                    client.Disconnected += (s, e) => { lock (clients) clients.Remove(client); };
                    // Added before Attach starts reading, so a connection that closes at once is
                    // already in the list when its Disconnected handler removes it.
                    lock (clients) clients.Add(client);
                    client.Attach(tcp, ((IPEndPoint)tcp.Client.RemoteEndPoint).Address.ToString());
                }
            }
            catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException || ex is InvalidOperationException)
            {
            }
        }

        public bool SendAll(string data, Encoding encoding)
        {
            lock (clients)
            {
                var sent = false;
                foreach (var client in clients)
                    sent |= client.Send(data, encoding);
                // True when at least one client took the data; with no clients it is false.
                return sent;
            }
        }

        public void Stop()
        {
            listener?.Stop();
            listener = null;
            lock (clients)
            {
                // Disconnect sets each client's closing flag, so none raises Disconnected; the
                // list is cleared here instead.
                clients.ForEach(c => c.Disconnect(false));
                clients.Clear();
            }
        }
    }
}
