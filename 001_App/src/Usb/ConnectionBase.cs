/*
 * Implements the CommandPacket transport over a TCP Socket, keeping the remote address, port and
 * timeouts in an EndpointSettings. Every write first drains unread input and reapplies socket
 * options. Reads loop against a deadline taken from the endpoint's read timeout, while the
 * socket's own receive timeout stays at 500 ms so each blocking Receive wakes up to check that
 * deadline. Closing shuts the socket down and then notifies the registered disconnect handlers.
 * The socket is supplied through SetSocket or by a subclass.
 */
using App.Monitoring;
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace App.Usb
{
    public abstract class ConnectionBase : CommandPacket
    {
        public delegate bool DisconnectHandler(object sender);

        /// <summary>
        /// Multicast delegate, changed only through the lock-free add and remove methods below.
        /// </summary>
        private ConnectionBase.DisconnectHandler disconnectHandlers;

        protected Socket socket;

        protected EndpointSettings endPoint;

        /// <summary>
        /// Retries Delegate.Combine until CompareExchange installs the result over an unchanged
        /// field, so concurrent adds and removes are not lost.
        /// </summary>
        public void AddDisconnectHandler(ConnectionBase.DisconnectHandler handler)
        {
            ConnectionBase.DisconnectHandler current;
            ConnectionBase.DisconnectHandler combined;
            do
            {
                current = this.disconnectHandlers;
                combined = (ConnectionBase.DisconnectHandler)System.Delegate.Combine(current, handler);
            }
            while ((object)System.Threading.Interlocked.CompareExchange<ConnectionBase.DisconnectHandler>(ref this.disconnectHandlers, combined, current) != current);
        }

        public void RemoveDisconnectHandler(ConnectionBase.DisconnectHandler handler)
        {
            ConnectionBase.DisconnectHandler current;
            ConnectionBase.DisconnectHandler remaining;
            do
            {
                current = this.disconnectHandlers;
                remaining = (ConnectionBase.DisconnectHandler)System.Delegate.Remove(current, handler);
            }
            while ((object)System.Threading.Interlocked.CompareExchange<ConnectionBase.DisconnectHandler>(ref this.disconnectHandlers, remaining, current) != current);
        }

        public EndpointSettings GetEndPoint()
        {
            return this.endPoint;
        }

        public Socket GetSocket()
        {
            return this.socket;
        }

        /// <summary>
        /// A connected socket's remote address and port are copied into the endpoint. A null or
        /// unconnected socket is stored without changing the endpoint.
        /// </summary>
        public void SetSocket(Socket connectedSocket)
        {
            if (connectedSocket != null && connectedSocket.Connected)
            {
                this.endPoint.SetAddress(((IPEndPoint)connectedSocket.RemoteEndPoint).Address);
                this.endPoint.SetPort(((IPEndPoint)connectedSocket.RemoteEndPoint).Port);
            }
            this.socket = connectedSocket;
        }

        public ConnectionBase()
        {
            // Default endpoint of any address and port 5120, used until a subclass, SetSocket or
            // SendFrame changes it.
            this.endPoint = new EndpointSettings(IPAddress.Any, 5120);
        }

        ~ConnectionBase()
        {
        }

        /// <summary>
        /// The receive timeout is fixed at 500 ms whatever the endpoint says, so ReadBytes and
        /// TryReadByte can poll their own deadlines. Returns false if the socket is null or
        /// disposed.
        /// </summary>
        protected bool ConfigureSocket()
        {
            bool result = false;
            try
            {
                this.socket.ReceiveTimeout = 500;
                this.socket.SendTimeout = this.endPoint.GetWriteTimeout();
                this.socket.Blocking = true;
                result = true;
            }
            catch
            {
            }
            return result;
        }

        /// <summary>
        /// Discards any bytes already waiting, so a following read sees only data that arrives
        /// after the write. Errors are ignored.
        /// </summary>
        protected void DrainReceiveBuffer()
        {
            try
            {
                while (this.socket.Available > 0)
                {
                    byte[] discard = new byte[this.socket.Available];
                    this.ReadBytes(discard, 0, this.socket.Available);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Expects an EndpointSettings; any other DataFrame makes the cast throw, and the method
        /// returns false. A different address or port closes the current socket, which runs the
        /// disconnect handlers, before the new settings take effect.
        /// </summary>
        public override bool SendFrame(DataFrame settings)
        {
            try
            {
                if (this.endPoint.GetAddress() != ((EndpointSettings)settings).GetAddress() || this.endPoint.GetPort() != ((EndpointSettings)settings).GetPort())
                {
                    this.Closed();
                }
                this.endPoint = (EndpointSettings)settings;
                return this.ConfigureSocket();
            }
            catch (Exception)
            {
                return false;
            }
        }

        public override DataFrame ReceiveFrame()
        {
            return this.endPoint;
        }

        /// <summary>
        /// Returns true once the socket is shut down and released, or when there was no socket. The
        /// handlers then run with this connection as sender, and their bool results are not used.
        /// An exception from the socket calls or from a handler makes the result false; if a socket
        /// call throws, the socket stays set and the handlers do not run.
        /// </summary>
        public override bool Closed()
        {
            bool result;
            try
            {
                if (this.socket != null)
                {
                    this.socket.Shutdown(SocketShutdown.Both);
                    this.socket.Disconnect(false);
                    this.socket.Close(1);
                    this.socket = null;
                }
                result = true;
                if (this.disconnectHandlers != null)
                {
                    this.disconnectHandlers(this);
                }
            }
            catch (Exception)
            {
                result = false;
            }
            return result;
        }

        public override bool WriteByte(byte value)
        {
            return this.WriteBytes(new byte[]
            {
                value
            }, 0, 1);
        }

        /// <summary>
        /// Success means a single Send accepted all count bytes. A socket error leaves sent at 0,
        /// so both a partial and a failed send return false.
        /// </summary>
        public override bool WriteBytes(byte[] buffer, int offset, int count)
        {
            int sent = 0;
            try
            {
                this.DrainReceiveBuffer();
                this.ConfigureSocket();
                sent = this.socket.Send(buffer, offset, count, SocketFlags.None);
            }
            catch (SocketException)
            {
            }
            catch (Exception)
            {
                sent = 0;
            }
            return sent == count;
        }

        /// <summary>
        /// Keeps receiving into buffer at offset plus the bytes read so far, until count bytes
        /// arrive, the deadline passes, or the peer closes (Receive returns 0). Returns how many
        /// bytes arrived. For example, a 2000 ms read timeout allows a few 500 ms receive waits,
        /// each followed by a 250 ms pause.
        /// </summary>
        public override int ReadBytes(byte[] buffer, int offset, int count)
        {
            int total = 0;
            DateTime deadline = DateTime.Now.AddMilliseconds((double)this.endPoint.GetReadTimeout());
            do
            {
                try
                {
                    if (DateTime.Now > deadline)
                    {
                        break;
                    }
                    int received = this.socket.Receive(buffer, offset + total, count - total, SocketFlags.None);
                    if (received == 0)
                    {
                        break;
                    }
                    total += received;
                }
                catch (SocketException ex)
                {
                    // Timeouts are expected while polling. Any other socket error closes the
                    // socket and is rethrown to the caller.
                    if (ex.SocketErrorCode != SocketError.TimedOut && ex.SocketErrorCode != SocketError.WouldBlock)
                    {
                        total = 0;
                        this.socket.Close();
                        throw ex;
                    }
                    Thread.Sleep(250);
                }
            }
            while (total < count);
            return total;
        }

        /// <summary>
        /// Waits for one byte until the read deadline. A zero-byte receive sleeps 10 ms and tries
        /// again. After a timeout, the pause is a fifth of the read timeout capped at 500 ms; for
        /// example, 1000 ms gives 200 ms. Other socket errors close the socket and end in false
        /// rather than an exception.
        /// </summary>
        public override bool TryReadByte(ref byte value)
        {
            bool result = false;
            byte[] buffer = new byte[1];
            try
            {
                DateTime deadline = DateTime.Now.AddMilliseconds((double)this.endPoint.GetReadTimeout());
                do
                {
                    try
                    {
                        if (DateTime.Now > deadline)
                        {
                            break;
                        }
                        result = (this.socket.Receive(buffer, 1, SocketFlags.None) == 1);
                        if (result)
                        {
                            value = buffer[0];
                        }
                        else
                        {
                            Thread.Sleep(10);
                        }
                    }
                    catch (SocketException ex)
                    {
                        result = false;
                        if (ex.SocketErrorCode != SocketError.TimedOut && ex.SocketErrorCode != SocketError.WouldBlock)
                        {
                            this.socket.Close();
                            throw ex;
                        }
                        Thread.Sleep(Math.Min(500, this.endPoint.GetReadTimeout() / 5));
                    }
                }
                while (!result);
            }
            catch (Exception)
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Sets both endpoint timeouts to the same value. Only the send timeout reaches the socket,
        /// because ConfigureSocket keeps receives at 500 ms.
        /// </summary>
        public override bool Delay(int timeout)
        {
            bool result;
            try
            {
                this.endPoint.SetReadTimeout(timeout);
                this.endPoint.SetWriteTimeout(timeout);
                result = this.ConfigureSocket();
            }
            catch (Exception)
            {
                result = false;
            }
            return result;
        }

        public override string PortName()
        {
            return this.endPoint.ToString();
        }

        /// <summary>
        /// Falls back to the exception's message when there is no socket or its remote end cannot
        /// be read.
        /// </summary>
        public override string ToString()
        {
            string result;
            try
            {
                result = this.socket.RemoteEndPoint.ToString();
            }
            catch (Exception ex)
            {
                result = ex.Message;
            }
            return result;
        }
    }
}
