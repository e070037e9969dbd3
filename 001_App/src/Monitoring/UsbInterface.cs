namespace App.Monitoring
{
    using System;
    using System.Linq;
    using App.Files;
    using App.Remote;
    using App.Protocol;
    using App.Commands;
    using App.Settings;
    using App.Hardware;
    using App.Usb;

    public class UsbInterface : DeviceBase
    {
        /// <summary>
        /// Must agree with Baud, which returns 0x80.
        /// </summary>
        private const int PayloadSize = 128;
        private TransportLink transport;
        protected static DateTime LegacyCutoffDate = new DateTime(2008, 4, 28);

        public UsbInterface(int j)
            : base(j)
        {
            this.transport = new TransportLink(this);
        }

        public override bool HasKey()
        {
            bool j = base.HasKey();
            // IsReady becomes true only for a DownloadiRFv2 device. Connect itself can still
            // return true when the device is of another kind.
            if (j && (this.statusBuffer.GetKind() == DeviceKind.DownloadiRFv2))
            {
                this.connected = true;
            }
            // Runs even when the connection failed, and its result is not checked.
            this.SelectChannel(0xbb8);
            return j;
        }

        public override int Handle()
        {
            return 0x20;
        }

        public override int Baud()
        {
            return 0x80;
        }

        public override bool IsSupported()
        {
            return true;
        }

        public TransportLink GetTransport()
        {
            return this.transport;
        }

        public void SetTransport(TransportLink j)
        {
            this.transport = j;
        }

        public override bool IsReady()
        {
            return this.connected;
        }

        public override bool ReadStatus(ref MessageHeader j, int k)
        {
            bool m;
            // The device is queried only while the cached kind is Undefined; otherwise the cached
            // header is returned as it is.
            if (this.statusBuffer.GetKind() == DeviceKind.Undefined)
            {
                System.DateTime aa = System.DateTime.MinValue;
                // The status is read only when the device date is on or after the cutoff date. The
                // DateTime.MaxValue fallback from an unparseable date passes this check.
                if (this.ReadDate(ref aa) && (aa >= LegacyCutoffDate))
                {
                    m = this.transport.ReadStatus(ref j, k);
                }
                else
                {
                    m = false;
                }
            }
            else
            {
                j = this.statusBuffer;
                m = true;
            }
            return m;
        }

        public override bool SendCommand(DeviceSession.SessionStatus j, int k)
        {
            return true;
        }

        public override bool SetMode(Option j, int k)
        {
            // The timeout is raised to at least 2000 ms; the default of 1000 becomes 2000.
            k = Math.Max(0x7d0, k);
            bool m;
            if (this.transport.SetMode(j, k))
            {
                m = true;
            }
            else
            {
                m = false;
            }
            if (m)
            {
                if (j == Option.ModeC)
                {
                    m = this.SelectPrimaryChannel(k);
                }
                else
                {
                    m = this.OpenChannel(k);
                }
            }
            return m;
        }

        public override bool SelectChannel(int j)
        {
            return this.transport.SelectChannel(j);
        }

        public override bool OpenChannel(int j)
        {
            DataHeader k = new DataHeader();
            DeviceSerial m = new DeviceSerial();
            // Channels are tried in order: primary when its serial reports 0x81, then secondary
            // unless the device is a G3 at level 3 or above, then fallback.
            if (((IReader)this.primaryChannel).ReadPageParams(ref m, j) && (m.GetFamily() == 0x81))
            {
                this.activeChannel = this.primaryChannel;
            }
            else if (((IReader)this.secondaryChannel).TryReadLicense(ref k, j)
                && ((k.GetModel() != GuardusModel.GuardusG3) || (k.GetHardwareVersion() < 3)))
            {
                this.activeChannel = this.secondaryChannel;
            }
            else if (this.fallbackChannel.TryReadLicense(ref k, j))
            {
                this.activeChannel = this.fallbackChannel;
            }
            else
            {
                this.activeChannel = null;
            }
            return (this.activeChannel != null);
        }

        public override bool WriteBytes(byte[] j, int k, int m)
        {
            bool aa;
            // Data starting with 0xC0 goes out unwrapped; anything else is wrapped in a
            // checksummed frame.
            if (j[0] == 0xc0)
            {
                aa = base.WriteBytes(j, k, m);
            }
            else
            {
                aa = this.SendFrame(j, k, m, bufferSize);
            }
            return aa;
        }

        public override void SetTimeout(int j)
        {
        }
    }
}
