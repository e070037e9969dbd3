/*
 * Runs a monitored device over an inherited byte transport. The constructor builds four channel
 * objects (collector, secondary, fallback, GPRS), and subclasses choose one as activeChannel
 * through OpenChannel, SetMode and SelectPrimaryChannel. Startup runs through HasKey: the
 * transport opens, ReadStatus fills statusBuffer, then the EventRelay starts, and any failure
 * closes everything through Closed. The class also builds outgoing frames (SendFrame) and runs two
 * request/reply exchanges, ReadDate and ReadIdentity, each checked with an 8-bit CRC.
 */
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

    public abstract class DeviceBase : NativeChannel, IMonitor, IUsbPort
    {
        /// <summary>
        /// SendFrame and the subclass framed writes all build their frames in this one sendBuffer,
        /// so each frame must be written out before the next one is built.
        /// </summary>
        protected	const int			BufferCapacity				= 512;
		/// <summary>
		/// Only subclass HasKey overrides set this to true; subclass IsReady implementations return
		/// it.
		/// </summary>
		protected	bool				connected;
		protected const int DefaultPayloadSize = 32;
        protected const int MaxPayloadSize = 240;
        protected CollectorHandler primaryChannel;
        protected SecondaryChannelType secondaryChannel;
        protected FallbackChannelType fallbackChannel;
        protected GprsCollector gprsChannel;
        protected IUsbDevice activeChannel;
        protected byte[] sendBuffer = new byte[BufferCapacity];
        protected MessageHeader statusBuffer;
        protected EventRelay notifier;
        /// <summary>
        /// TryConnect passes this mode and defaultTimeout to SetMode; nothing in this class changes
        /// either value.
        /// </summary>
        private Option defaultMode = Option.ModeB;
        private int defaultTimeout = 1000;

        public abstract bool IsSupported();

        public abstract bool IsReady();

        public abstract bool OpenChannel(int timeout);

        public abstract bool ReadStatus(ref MessageHeader header, int timeout);

        public abstract bool SendCommand(DeviceSession.SessionStatus status, int timeout);

        public abstract bool SetMode(Option mode, int timeout);

        public abstract bool SelectChannel(int timeout);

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
        /// The fallback channel is marked as host, and the primary, secondary and fallback channels
        /// get TryConnect as their pending callback; the GPRS channel gets neither. The notifier is
        /// created last.
        /// </summary>
        public DeviceBase(int commType) : base(commType)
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

        /// <summary>
        /// Returns 32 here; subclasses override both Handle and Baud with their own sizes.
        /// </summary>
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
        /// The fallback channel must return a license header, or the method throws and the catch
        /// leaves activeChannel null and returns false. A CollectorGPRS model selects gprsChannel
        /// and any other model selects fallbackChannel.
        /// </summary>
        protected bool SelectPrimaryChannel(int timeout)
        {
            bool result = true;
            try
            {
                DataHeader header = new DataHeader();
                if (!this.fallbackChannel.TryReadLicense(ref header, timeout))
                {
                    throw new Exception(StringTable.IF());
                }
                GuardusModel model = header.GetModel();
                if (model == GuardusModel.CollectorGPRS)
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
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Frame layout: start byte, two fixed bytes, the blockSize byte, a fixed 16-bit little-endian
        /// field at offsets 3 and 4, the length at offset 5, the payload from offset 6, then the
        /// inverted checksum. Example: length = 10 gives a 17-byte frame with the checksum at index 16.
        /// </summary>
        public bool SendFrame(byte[] payload, int offset, int length, int blockSize)
        {
            bool result = false;
            try
            {
                this.sendBuffer[0] = 90;
                this.sendBuffer[1] = 2;
                this.sendBuffer[2] = (byte)blockSize;
                ProtocolUtilities.WriteUInt16LittleEndian(this.sendBuffer, 1666, 3);
                // The length is stored in one byte and the buffer holds 512 bytes, so length must stay
                // at or below 505; a larger length makes Array.Copy throw, and the method then returns
                // false.
                this.sendBuffer[5] = (byte)length;
                Array.Copy(payload, 0, this.sendBuffer, 6, length);
                // The checksum is CRC8 seeded with 0 over the first length + 6 bytes, inverted, so
                // the frame written is length + 7 bytes long.
                this.sendBuffer[length + 6] = (byte)~CRC.CCRC8.Calc(0, this.sendBuffer, (uint)(length + 6));
                // The offset is ignored; the payload is always copied from its index 0.
                result = base.WriteBytes(this.sendBuffer, 0, length + 7);
            }
            catch (Exception)
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Sends a 3-byte request and expects exactly 9 reply bytes. The CRC8 over the whole reply,
        /// checksum byte included, must equal 53. Bytes 0–3 are parsed as the year, 4–5 as the
        /// month and 6–7 as the day; for example, the characters '2','0','0','8','0','4','2','8'
        /// give year 2008, month 4, day 28.
        /// </summary>
        public bool ReadDate(ref DateTime date)
        {
            bool result = true;
            byte[] request = new byte[3] { 90, 170, 190 };
            byte[] reply = new byte[9];
            // Pending input is purged first, so the nine bytes read next come only from the reply
            // to this request.
            base.Purge();
            if (!base.WriteBytes(request, 0, 3))
            {
                result = false;
            }
            else if (base.ReadBytes(reply, 0, 9) != 9)
            {
                result = false;
            }
            else if (CRC.CCRC8.Calc(0, reply, 9) != 53)
            {
                result = false;
            }
            else
            {
                string text = null;
                int year = 0;
                int month = 0;
                int day = 0;
                text = Encoding.Default.GetString(new byte[4] { reply[0], reply[1], reply[2], reply[3] });
                // A failed TryParse leaves the value at 0, which makes the DateTime constructor
                // throw below.
                int.TryParse(text, out year);
                text = Encoding.Default.GetString(new byte[2] { reply[4], reply[5] });
                int.TryParse(text, out month);
                text = Encoding.Default.GetString(new byte[2] { reply[6], reply[7] });
                int.TryParse(text, out day);
                try
                {
                    date = new DateTime(year, month, day);
                }
                catch
                {
                    // An invalid date still returns true, with MaxValue. That passes the
                    // later-than and not-earlier-than date checks in both subclasses.
                    date = DateTime.MaxValue;
                }
            }
            return result;
        }

        /// <summary>
        /// Bound as the UsbCallback of three channels in the constructor. Subclass SetMode
        /// overrides decide what ModeB with a 1000 ms timeout does.
        /// </summary>
        public bool TryConnect()
        {
            return this.SetMode(this.defaultMode, this.defaultTimeout);
        }

        /// <summary>
        /// Clears serial, sets the port timeouts through Delay, then sends a 3-byte request and
        /// expects a 9-byte reply. The reply is accepted only if the CRC over all nine bytes is 53
        /// and the CRC over the first eight is 0. It is then cut to eight bytes and converted to a
        /// DeviceSerial, so on any failure serial stays cleared.
        /// </summary>
        public virtual bool ReadIdentity(ref DeviceSerial serial, int timeout)
        {
            bool result;
            byte[] request = new byte[3] { 90, 144, 126 };
            byte[] reply = new byte[9];
            int replyLength = 9;
            try
            {
                serial.Clear();
                ((CommandPacket)this).Delay(timeout);
                if (base.WriteBytes(request, 0, request.Length) && base.ReadBytes(reply, 0, replyLength) == replyLength)
                {
                    result = CRC.CCRC8.Calc(0, reply, (uint)reply.Length) == 53;
                    if (result)
                    {
                        result = CRC.CCRC8.Calc(0, reply, (uint)(reply.Length - 1)) == 0;
                    }
                    if (result)
                    {
                        System.Array.Resize(ref reply, 8);
                        serial = (DeviceSerial)reply;
                    }
                }
                else
                {
                    // On a failed write or a short reply, the request is sent again with its last
                    // byte set to 2. The result is false whatever that write returns.
                    request[2] = 2;
                    base.WriteBytes(request, 0, request.Length);
                    result = false;
                }
            }
            catch (Exception)
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Three steps in order: the base transport opens, ReadStatus fills statusBuffer within
        /// 1000 ms, and the relay starts. Each failure throws with the port name, and the catch
        /// calls Closed so a half-opened transport and relay are shut before false is returned.
        /// </summary>
        public override bool HasKey()
        {
            try
            {
                if (!base.HasKey())
                {
                    throw new Exception(StringTable.If() + this.PortName());
                }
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
                this.Closed();
                return false;
            }
        }

        /// <summary>
        /// Results are combined with &amp;=, so false from Stop or from the base close gives false.
        /// The state is still set to StateOk; only an exception sets StateFailed.
        /// </summary>
        public override bool Closed()
        {
            bool result = true;
            try
            {
                if (this.notifier != null)
                {
                    result &= this.notifier.Stop();
                }
                result &= base.Closed();
                this.notifier.SetState(IRemoteDevice.StateOk);
            }
            catch
            {
                this.notifier.SetState(IRemoteDevice.StateFailed);
                result = false;
            }
            return result;
        }

        public override bool WriteByte(byte value)
        {
            // Goes through the virtual WriteBytes, so a subclass's framing also applies to single
            // bytes.
            return this.WriteBytes(new byte[1] { value }, 0, 1);
        }

        public bool SendRaw(byte[] data, int offset, int count)
        {
            // Calls the inherited transport write directly, skipping any subclass WriteBytes
            // override.
            return base.WriteBytes(data, offset, count);
        }
    }
}
