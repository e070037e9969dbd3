/*
 * Gives ConnectionBase an outbound connect and a liveness probe. One constructor wraps an accepted
 * socket and copies its remote address and port; the others only record an address to connect to
 * later. HasKey opens a new TCP socket to the endpoint and succeeds only if IsReady's probe does.
 * The probe peeks one byte without blocking, and treats a pending byte, or either of two listed
 * native error codes, as a live connection.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace App.Usb
{
    public class RemoteEndpoint : ConnectionBase
    {
        /// <summary>
        /// Errors while copying the endpoint, such as from an unconnected socket, are swallowed so
        /// that the socket is still kept.
        /// </summary>
        public RemoteEndpoint(Socket acceptedSocket)
        {
            this.socket = acceptedSocket;
            try
            {
                this.endPoint.SetAddress(((IPEndPoint)acceptedSocket.RemoteEndPoint).Address);
                this.endPoint.SetPort(((IPEndPoint)acceptedSocket.RemoteEndPoint).Port);
            }
            catch
            {
            }
        }

        public RemoteEndpoint(IPAddress address, int port)
        {
            this.endPoint.SetAddress(address);
            this.endPoint.SetPort(port);
        }

        public RemoteEndpoint()
        {
        }

        ~RemoteEndpoint()
        {
        }

        /// <summary>
        /// Returns false if creating or connecting the socket throws. Otherwise it returns
        /// IsReady's result on the new connection.
        /// </summary>
        public override bool HasKey()
        {
            try
            {
                IPEndPoint remoteEP = new IPEndPoint(this.endPoint.GetAddress(), this.endPoint.GetPort());
                this.socket = new Socket(remoteEP.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                this.socket.Connect(remoteEP);
                this.ConfigureSocket();
            }
            catch (Exception)
            {
                return false;
            }
            return this.IsReady();
        }

        public bool ConnectToEndPoint(IPEndPoint remote)
        {
            this.endPoint.SetAddress(remote.Address);
            this.endPoint.SetPort(remote.Port);
            return this.HasKey();
        }

        public bool ConnectToAddress(IPAddress address, int port)
        {
            this.endPoint.SetAddress(address);
            this.endPoint.SetPort(port);
            return this.HasKey();
        }

        /// <summary>
        /// Performs the same one-byte peek as IsReady and hides the base GetEndPoint. It restores
        /// the original blocking mode only when the result is true, and otherwise leaves the socket
        /// non-blocking.
        /// </summary>
        public new bool GetEndPoint()
        {
            bool result = false;
            int size = 1;
            byte[] peekBuffer = new byte[1];
            if (this.socket != null)
            {
                bool blocking = this.socket.Blocking;
                try
                {
                    this.socket.Blocking = false;
                    int received = this.socket.Receive(peekBuffer, 0, size, SocketFlags.Peek);
                    result = (received > 0);
                }
                catch (SocketException ex)
                {
                    int errorCode = ex.NativeErrorCode;
                    if (errorCode.Equals(10060) || ex.NativeErrorCode.Equals(10035))
                    {
                        result = true;
                    }
                }
                catch (Exception)
                {
                    result = false;
                }
                finally
                {
                    if (result)
                    {
                        this.socket.Blocking = blocking;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Switches the socket to non-blocking and peeks, so no byte is consumed. Received data
        /// means true, a zero result from a closed peer means false, and either listed native error
        /// code also counts as true. The original blocking mode is always restored, and a socket
        /// disposed in the meantime makes the result false.
        /// </summary>
        public override bool IsReady()
        {
            bool result = false;
            int size = 1;
            byte[] peekBuffer = new byte[1];
            if (this.socket != null)
            {
                bool blocking = this.socket.Blocking;
                try
                {
                    this.socket.Blocking = false;
                    int received = this.socket.Receive(peekBuffer, 0, size, SocketFlags.Peek);
                    result = (received > 0);
                }
                catch (SocketException ex)
                {
                    int errorCode = ex.NativeErrorCode;
                    if (errorCode.Equals(10060) || ex.NativeErrorCode.Equals(10035))
                    {
                        result = true;
                    }
                }
                catch (Exception)
                {
                    result = false;
                }
                finally
                {
                    try
                    {
                        this.socket.Blocking = blocking;
                    }
                    catch (ObjectDisposedException)
                    {
                        result = false;
                    }
                }
            }
            return result;
        }

        public override void SetTimeout(int timeout)
        {
        }
    }
}
