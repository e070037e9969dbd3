using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace App.Protocol
{
    /// <summary>
    /// Listens on one port of every local address and hands each accepted socket to the handlers
    /// on a pool thread, so a slow handshake does not hold up the next client.
    /// </summary>
    public class TcpServer
    {
        public delegate void SocketHandler(ref Socket socket);

        private SocketHandler accepted;
        private TcpListener listener;
        private int port;

        public int Port
        {
            get { return this.port; }
        }

        public bool IsListening
        {
            get { return this.listener != null; }
        }

        public void AddAccepted(SocketHandler handler)
        {
            lock (this)
            {
                // Combining with a null delegate gives the handler alone. The lock keeps a
                // concurrent add or remove from losing one change.
                this.accepted = (SocketHandler)Delegate.Combine(this.accepted, handler);
            }
        }

        public void RemoveAccepted(SocketHandler handler)
        {
            lock (this)
            {
                this.accepted = (SocketHandler)Delegate.Remove(this.accepted, handler);
            }
        }

        public bool Start(int port)
        {
            try
            {
                TcpListener listener = new TcpListener(IPAddress.Any, port);
                listener.Start();
                // The port and listener are stored only after listener.Start succeeds. A failed
                // start, such as a port in use, keeps the earlier values and returns false.
                this.port = port;
                this.listener = listener;
                Thread thread = new Thread(new ParameterizedThreadStart(this.AcceptLoop));
                thread.IsBackground = true;
                // The loop gets the listener as its argument, not the field. Stop clearing the
                // field therefore does not reach the loop; only stopping the listener ends it.
                thread.Start(listener);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool Stop()
        {
            try
            {
                if (this.listener != null)
                {
                    this.listener.Stop();
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                // The field is cleared even when Stop throws, so IsListening reads false
                // afterwards.
                this.listener = null;
            }
        }

        /// <summary>
        /// Ends when the listener is stopped (AcceptSocket then throws).
        /// </summary>
        private void AcceptLoop(object state)
        {
            try
            {
                while (true)
                {
                    // AcceptSocket blocks until a client connects. The socket goes straight to the
                    // pool and the loop returns to accepting.
                    ThreadPool.QueueUserWorkItem(new WaitCallback(this.HandleSocket), ((TcpListener)state).AcceptSocket());
                }
            }
            catch (Exception)
            {
            }
        }

        private void HandleSocket(object state)
        {
            Socket socket = (Socket)state;
            // A snapshot of the handlers, so changes made during the call do not affect it. With
            // no handler, the socket is closed rather than left open.
            SocketHandler handler = this.accepted;
            if (handler != null)
            {
                handler(ref socket);
            }
            else
            {
                socket.Close();
            }
        }
    }
}
