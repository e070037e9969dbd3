using System;
using App.Files;
using App.Messages;
using App.Remote;
using App.Usb;

namespace App.Monitoring
{
    /// <summary>
    /// The serial download interface: a serial port watched by an EventRelay. Its ThePipe step
    /// looks for a serial reader on the port with the reader's self test; other modes find
    /// nothing here.
    /// </summary>
    public class SerialInterface : SerialPortLink, IMonitor
    {
        private EventRelay relay;
        private SerialReader reader;

        public SerialInterface(string name) : base(name)
        {
            this.relay = new EventRelay(this);
            this.reader = new SerialReader(this);
        }

        public EventRelay Connection { get { return this.relay; } }

        public EventHandler Receive
        {
            get { return this.relay.GetReceive(); }
            set { this.relay.SetReceive(value); }
        }

        /// <summary>
        /// Opens the port, then starts watching it.
        /// </summary>
        public override bool HasKey()
        {
            return base.HasKey() && this.relay.Start();
        }

        public override bool Closed()
        {
            this.relay.Stop();
            this.relay.SetState(IRemoteDevice.StateOk);
            return base.Closed();
        }

        public bool ReadStatus(ref MessageHeader header, int timeout)
        {
            header.Reset();
            header.SetKind(DeviceKind.DownloadISerial);
            header.SetName(this.PortName());
            return true;
        }

        public bool SetMode(Option mode, int timeout)
        {
            return mode == Option.ThePipe && this.reader.TrySelfTest(timeout);
        }

        public IUsbDevice Info()
        {
            return this.reader;
        }

        public bool IsSupported()
        {
            return false;
        }
    }
}
