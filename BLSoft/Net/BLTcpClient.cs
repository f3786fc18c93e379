/*
 * Wraps a TcpClient whose stream is read by a background thread started in Attach, either after
 * Connect or by the server for an accepted socket. Each read is raised as DataAvailable on that
 * thread. When the stream ends or fails without a local Disconnect, the client closes itself and
 * raises Disconnected, and the closing flag is how the reader tells the two cases apart.
 */
using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace BLSoft.Net
{
    /// <summary>
    /// A TCP connection that raises DataAvailable for each chunk it reads, and Disconnected when
    /// the other side closes it.
    /// </summary>
    public class BLTcpClient
    {
        private TcpClient client;
        private NetworkStream stream;
        private bool closing;

        public event EventHandler<DataAvailableEventArgs> DataAvailable;
        public event EventHandler Disconnected;

        public BLTcpClient()
        {
        }

        public string Host { get; private set; }

        public bool Connect(string host, int port)
        {
            var tcp = new TcpClient();
            try
            {
                tcp.Connect(host, port);
            }
            catch (SocketException ex)
            {
                ErrorLog.Log(ErrorLogType.NetworkNotice, "BLTcpClient", $"{host}:{port} {ex.Message}");
                tcp.Close();
                return false;
            }
            Attach(tcp, host);
            return true;
        }

        internal void Attach(TcpClient tcp, string host)
        {
            client = tcp;
            stream = tcp.GetStream();
            Host = host;
            closing = false;
            new Thread(ReadLoop) { IsBackground = true, Name = "BLTcpClient " + host }.Start();
        }

        private void ReadLoop()
        {
            var buffer = new byte[4096];
            // Held locally so this loop keeps reading its own stream even if Attach later replaces
            // the field.
            var source = stream;
            try
            {
                int read;
                while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
                {
                    // Copied to an exact-size array because the next read reuses the buffer; a
                    // 10-byte read gives a 10-byte Data.
                    var data = new byte[read];
                    Array.Copy(buffer, data, read);
                    DataAvailable?.Invoke(this, new DataAvailableEventArgs { Data = data });
                }
            }
            catch (Exception ex) when (ex is System.IO.IOException || ex is ObjectDisposedException)
            {
            }
            // A zero-byte read (the peer closed) or a closed-socket exception ends the loop. After
            // a local Disconnect, closing is set and no event follows.
            if (!closing)
            {
                Disconnect(false);
                Disconnected?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool Send(string data, Encoding encoding)
        {
            try
            {
                var bytes = encoding.GetBytes(data);
                stream.Write(bytes, 0, bytes.Length);
                return true;
            }
            catch (Exception ex) when (ex is System.IO.IOException || ex is ObjectDisposedException || ex is NullReferenceException)
            {
                return false;
            }
        }

        /// <summary>
        /// Closes the connection; reuse is accepted for the socket API's sake, a new Connect opens a new socket anyway.
        /// </summary>
        public void Disconnect(bool reuse)
        {
            // Set before the close so the read loop, woken by the close, sees it and raises
            // nothing.
            closing = true;
            client?.Close();
            client = null;
        }
    }
}
