using System;
using System.Net.Sockets;
using System.Threading;

namespace App.Protocol
{
    /// <summary>
    /// Wraps one accepted socket with a polling receive that restarts its deadline whenever bytes
    /// arrive.
    /// </summary>
    public class SocketChannel
    {
        /// <summary>
        /// Count of bytes stored by the last ReadData call; as a ushort it wraps past 65535, so
        /// a single read must stay below that size.
        /// </summary>
        public ushort TotalBytesReceived;
        /// <summary>
        /// Idle limit for ReadData, converted to ticks at 10000 ticks per millisecond, so the
        /// default 20000 is 200,000,000 ticks.
        /// </summary>
        public long TimeoutMilliseconds;
        private Socket socket;

        public SocketChannel()
        {
            TimeoutMilliseconds = 20000;
        }

        public Socket Socket
        {
            get { return this.socket; }
            set { this.socket = value; }
        }

        /// <summary>
        /// Fills buffer from offset until count bytes have arrived, the idle deadline passes or the
        /// peer disconnects; on return TotalBytesReceived holds how many were stored, which can be fewer
        /// than count.
        /// </summary>
        public void ReadData(ref byte[] buffer, int offset, int count)
        {
            byte[] chunk = new byte[count];
            this.TotalBytesReceived = 0;
            // A 1 ms receive timeout keeps a Receive call from blocking past the polling loop's
            // own deadline checks.
            this.Socket.ReceiveTimeout = 1;
            int index;
            int received;
            long deadline;
            deadline = DateTime.Now.Ticks + this.TimeoutMilliseconds * 10000;
            // Each pass also peeks the socket through Connected, so a closed peer ends the loop
            // before the deadline.
            while (this.TotalBytesReceived < count && deadline > DateTime.Now.Ticks && this.Connected())
            {
                received = 0;
                try
                {
                    if (this.Socket.Available > 0)
                    {
                        // Asks only for the bytes still missing, so data belonging to the next
                        // message stays queued in the socket.
                        received = this.Socket.Receive(chunk, count - this.TotalBytesReceived, SocketFlags.None);
                        if (received > 0)
                        {
                            for (index = 0; index < received; index++)
                            {
                                buffer[offset + this.TotalBytesReceived] = chunk[index];
                                this.TotalBytesReceived++;
                            }
                            // The deadline is idle time, not total time: any progress restarts the
                            // full window.
                            deadline = DateTime.Now.Ticks + this.TimeoutMilliseconds * 10000;
                        }
                        else
                        {
                            Thread.Sleep(1);
                        }
                    }
                    else
                    {
                        // Nothing is queued yet, so the loop waits 100 ms before polling again.
                        Thread.Sleep(100);
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Returns the requested length whether or not the send succeeded, because failures are
        /// swallowed.
        /// </summary>
        public int SendData(byte[] data, int length)
        {
            try
            {
                // Unread incoming bytes are thrown away first, so the next reply read does not
                // start with stale data.
                this.Clear();
                this.Socket.Send(data, length, SocketFlags.None);
            }
            catch
            {
            }
            return length;
        }

        /// <summary>
        /// Reads and drops everything queued on the socket until one poll finds nothing available.
        /// </summary>
        public void Clear()
        {
            int available = 0;
            byte idleRounds = 0;
            // With a limit of 1, the first empty poll ends the loop; any read resets the count.
            while (idleRounds < 1)
            {
                available = this.Socket.Available;
                if (available > 0)
                {
                    this.Socket.ReceiveTimeout = 1;
                    byte[] discarded = new byte[available];
                    this.Socket.Receive(discarded, available, SocketFlags.None);
                    idleRounds = 0;
                }
                else
                {
                    idleRounds++;
                }
            }
        }

        /// <summary>
        /// Uses a one-byte non-blocking peek, which tests the link without consuming data; the
        /// caller's blocking mode is restored in finally.
        /// </summary>
        public bool Connected()
        {
            bool connected = false;
            int size = 1;
            int received;
            byte[] probe = new byte[1];
            if (this.socket != null)
            {
                bool blocking = this.socket.Blocking;
                try
                {
                    this.socket.Blocking = false;
                    received = this.socket.Receive(probe, 0, size, SocketFlags.Peek);
                    // A peek that returns zero bytes means the peer closed the connection
                    // gracefully.
                    connected = received > 0;
                }
                catch (SocketException ex)
                {
                    // A timeout or would-block error means the socket is open but has no data yet,
                    // so it counts as connected; any other socket error counts as disconnected.
                    if (ex.NativeErrorCode.Equals(10060) || ex.NativeErrorCode.Equals(10035))
                    {
                        connected = true;
                    }
                }
                finally
                {
                    this.socket.Blocking = blocking;
                }
            }
            return connected;
        }
    }
}
