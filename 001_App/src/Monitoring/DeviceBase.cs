namespace App.Monitoring
{
    using System;
    using System.Text;
    using App.Commands;
    using App.Usb;
    using App.Remote;
    using App.Messages;
    using App.Hardware;
    using App.Files;
    using App.Settings;
    using App.Resources2;

    /// <summary>
    /// Base for serial data-logger devices: owns the channel handlers, the outgoing frame buffer
    /// and the cached status header, and leaves mode, channel and status handling to subclasses.
    /// </summary>
    public abstract class DeviceBase : NativeChannel, IMonitor, IUsbPort
    {
        protected	const int			BufferCapacity				= 512;
		protected	bool				connected;
		protected const int DefaultPayloadSize = 32;
        protected const int MaxPayloadSize = 240;
        protected CollectorHandler primaryChannel;
        protected SecondaryChannelType secondaryChannel;
        protected FallbackChannelType fallbackChannel;
        protected GprsCollector gprsChannel;
        protected IUsbDevice activeChannel;
        /// <summary>
        /// One shared buffer for every framed send, so concurrent SendFrame calls on the same
        /// instance would overwrite each other's frames.
        /// </summary>
        protected byte[] sendBuffer = new byte[BufferCapacity];
        protected MessageHeader statusBuffer;
        protected EventRelay notifier;
        private Option defaultMode = Option.ModeB;
        private int defaultTimeout = 1000;

        public abstract bool IsSupported();

        public abstract bool IsReady();

        public abstract bool OpenChannel(int j);

        public abstract bool ReadStatus(ref MessageHeader j, int k);

        public abstract bool SendCommand(DeviceSession.SessionStatus j, int k);

        public abstract bool SetMode(Option j, int k);

        public abstract bool SelectChannel(int j);

        public bool GetConnected()
        {
            return this.connected;
        }

        public EventRelay Connection
        {
            get { return this.notifier; }
        }

        EventHandler IMonitor.Receive
        {
            get { return this.notifier.GetReceive(); }
            set { this.notifier.SetReceive(value); }
        }

        /// <summary>
        /// All three channel handlers get TryConnect as their reconnect callback, so a channel that
        /// reconnects re-enters SetMode with the default mode and a 1000 ms timeout.
        /// </summary>
        public DeviceBase(int j) : base(j)
        {
            this.primaryChannel = new CollectorHandler(this);
            this.secondaryChannel = new SecondaryChannelType(this);
            this.fallbackChannel = new FallbackChannelType(this);
            this.gprsChannel = new GprsCollector(this);
            ((IChannelControl)this.fallbackChannel).SetHost(true);
            this.primaryChannel.WritePendingValue(new UsbCallback(this.TryConnect));
            this.secondaryChannel.WritePendingValue(new UsbCallback(this.TryConnect));
            this.fallbackChannel.WritePendingValue(new UsbCallback(this.TryConnect));
            this.notifier = new EventRelay(this);
        }

        public override int Handle()
        {
            return DefaultPayloadSize;
        }

        public override int Baud()
        {
            return MaxPayloadSize;
        }

        public IUsbDevice Info()
        {
            return this.activeChannel;
        }

        /// <summary>
        /// Reads a data header through the fallback channel; a GPRS collector is routed to the GPRS
        /// handler, anything else stays on the fallback. On any failure activeChannel is cleared,
        /// so callers must check it for null.
        /// </summary>
        protected bool SelectPrimaryChannel(int j)
        {
            bool k = true;
            try
            {
                DataHeader m = new DataHeader();
                if (!this.fallbackChannel.TryReadLicense(ref m, j))
                {
                    throw new Exception(StringTable.IF());
                }
                GuardusModel aa = m.GetModel();
                if (aa == GuardusModel.CollectorGPRS)
                {
                    this.activeChannel = this.gprsChannel;
                }
                else
                {
                    this.activeChannel = this.fallbackChannel;
                }
            }
            catch (Exception)
            {
                this.activeChannel = null;
                k = false;
            }
            return k;
        }

        /// <summary>
        /// Frame layout: start byte, two fixed bytes, the aa byte, a fixed 16-bit little-endian
        /// field at offsets 3 and 4, the length at offset 5, the payload from offset 6, then the
        /// inverted checksum. Example: m = 10 gives a 17-byte frame with the checksum at index 16.
        /// </summary>
        public bool SendFrame(byte[] j, int k, int m, int aa)
        {
            bool ab = false;
            try
            {
                this.sendBuffer[0] = 90;
                this.sendBuffer[1] = 2;
                this.sendBuffer[2] = (byte)aa;
                ProtocolUtilities.WriteUInt16LittleEndian(this.sendBuffer, 1666, 3);
                // The length is stored in one byte and the buffer holds 512 bytes, so m must stay
                // at or below 505; a larger m makes Array.Copy throw, and the method then returns
                // false.
                this.sendBuffer[5] = (byte)m;
                Array.Copy(j, 0, this.sendBuffer, 6, m);
                // The checksum covers the header and the payload, and it is stored inverted.
                this.sendBuffer[m + 6] = (byte)~CRC.CCRC8.Calc(0, this.sendBuffer, (uint)(m + 6));
                // The source offset k is ignored; the payload is always copied from index 0 of j.
                ab = base.WriteBytes(this.sendBuffer, 0, m + 7);
            }
            catch (Exception)
            {
                ab = false;
            }
            return ab;
        }

        /// <summary>
        /// Reply format: 8 ASCII digits (four for the year, two for the month, two for the day)
        /// plus one check byte. The method returns false only on a send, length or checksum
        /// failure.
        /// </summary>
        public bool ReadDate(ref DateTime j)
        {
            bool k = true;
            byte[] m = new byte[3] { 90, 170, 190 };
            byte[] aa = new byte[9];
            // Clears pending input before the request so that stale bytes are not read as the
            // reply.
            base.IsReady2();
            if (!base.WriteBytes(m, 0, 3))
            {
                k = false;
            }
            else if (base.ReadBytes(aa, 0, 9) != 9)
            {
                k = false;
            }
            else if (CRC.CCRC8.Calc(0, aa, 9) != 53)
            {
                k = false;
            }
            else
            {
                string ab = null;
                int ac = 0;
                int ad = 0;
                int ae = 0;
                ab = Encoding.Default.GetString(new byte[4] { aa[0], aa[1], aa[2], aa[3] });
                // A field that does not parse is left as 0, which makes the DateTime constructor
                // throw.
                int.TryParse(ab, out ac);
                ab = Encoding.Default.GetString(new byte[2] { aa[4], aa[5] });
                int.TryParse(ab, out ad);
                ab = Encoding.Default.GetString(new byte[2] { aa[6], aa[7] });
                int.TryParse(ab, out ae);
                try
                {
                    j = new DateTime(ac, ad, ae);
                }
                catch
                {
                    // An invalid date still returns true, with the value set to DateTime.MaxValue,
                    // so callers comparing against a cutoff date treat it as later than the
                    // cutoff.
                    j = DateTime.MaxValue;
                }
            }
            return k;
        }

        public bool TryConnect()
        {
            return this.SetMode(this.defaultMode, this.defaultTimeout);
        }

        public virtual bool ReadIdentity(ref DeviceSerial j, int k)
        {
            bool m;
            byte[] aa = new byte[3] { 90, 144, 126 };
            byte[] ab = new byte[9];
            int ac = 9;
            try
            {
                j.Clear();
                ((CommandPacket)this).Delay(k);
                if (base.WriteBytes(aa, 0, aa.Length) && base.ReadBytes(ab, 0, ac) == ac)
                {
                    // Two checks: all 9 bytes must checksum to 53, and the first 8 must checksum
                    // to 0. Only the first 8 bytes become the serial.
                    m = CRC.CCRC8.Calc(0, ab, (uint)ab.Length) == 53;
                    if (m)
                    {
                        m = CRC.CCRC8.Calc(0, ab, (uint)(ab.Length - 1)) == 0;
                    }
                    if (m)
                    {
                        System.Array.Resize(ref ab, 8);
                        j = (DeviceSerial)ab;
                    }
                }
                else
                {
                    // When the request or the reply fails, the same command is sent again with its
                    // last byte set to 2, and the method reports failure.
                    aa[2] = 2;
                    base.WriteBytes(aa, 0, aa.Length);
                    m = false;
                }
            }
            catch (Exception)
            {
                m = false;
            }
            return m;
        }

        public override bool HasKey()
        {
            try
            {
                if (!base.HasKey())
                {
                    throw new Exception(StringTable.If() + this.PortName());
                }
                // The cached header is reset before ReadStatus runs, so subclasses see it as
                // undefined and query the device.
                this.statusBuffer.Reset();
                if (!this.ReadStatus(ref this.statusBuffer, 1000))
                {
                    throw new Exception(StringTable.If() + this.PortName());
                }
                if (!this.notifier.Start())
                {
                    throw new Exception(StringTable.If() + this.PortName());
                }
                return true;
            }
            catch (Exception)
            {
                // Every failure path closes the port and resets the notifier state.
                this.Closed();
                return false;
            }
        }

        public override bool Closed()
        {
            bool j = true;
            try
            {
                if (this.notifier != null)
                {
                    j &= this.notifier.Stop();
                }
                j &= base.Closed();
                this.notifier.SetState(IRemoteDevice.StateOk);
            }
            catch
            {
                this.notifier.SetState(IRemoteDevice.StateFailed);
                j = false;
            }
            return j;
        }

        public override bool WriteByte(byte j)
        {
            return this.WriteBytes(new byte[1] { j }, 0, 1);
        }

        public bool SendRaw(byte[] j, int k, int m)
        {
            return base.WriteBytes(j, k, m);
        }
    }
}
