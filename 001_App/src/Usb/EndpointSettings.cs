using System.Net;
using App.Monitoring;

namespace App.Usb
{
    /// <summary>
    /// Settings of a TCP link (ConnectionBase): the peer's address and port with the timeouts.
    /// </summary>
    public class EndpointSettings : DataFrame
    {
        private IPAddress address;
        private int port;

        public EndpointSettings(IPAddress address, int port)
        {
            this.address = address;
            this.port = port;
            // Half a second each until Delay sets them, as ConfigureSocket's receive timeout, so a
            // reader on an accepted socket waits for its bytes.
            this.SetReadTimeout(500);
            this.SetWriteTimeout(500);
        }

        public IPAddress GetAddress() { return this.address; }
        public void SetAddress(IPAddress value) { this.address = value; }
        public int GetPort() { return this.port; }
        public void SetPort(int value) { this.port = value; }

        public override string ToString()
        {
            return new IPEndPoint(this.address, this.port).ToString();
        }
    }
}
