/*
 * Runs a device whose write path depends on extendedMode. When it is false, writes are wrapped by
 * SendFrame; when it is true, SendRaw builds a frame whose bytes 3–4 carry a timeout taken from
 * the read timeout. IsSupported clears the flag and IsReady sets it when connected, so calling
 * either one changes how later writes are framed. SendLegacyCommand calls IsSupported first, so
 * every legacy command leaves the device in the non-extended mode. connected becomes true only
 * after a successful HasKey with a device date strictly later than ThresholdDate.
 */
namespace App.Monitoring
{
    using System;
    using System.Linq;
    using System.Threading;
    using App.Hardware;
    using App.Protocol;
    using App.Settings;
    using App.Resources2;
    using App.Files;
    using App.Commands;
    using App.Remote;
    using App.Usb;


    public class LegacyDevice : DeviceBase
    {
        private const int FrameSize = 240;
        private const int HeaderSize = 0x20;
        private const int ExtendedPayloadSize = 0x80;
        private const int LegacyPayloadSize = 0x20;
        private const int DefaultSize = 0x20;
        private bool extendedMode;
        /// <summary>
        /// HasKey sets connected only for device dates strictly later than this one.
        /// </summary>
        protected static DateTime ThresholdDate = new DateTime(0x7d7, 8, 0x13);

        public LegacyDevice(int commType)
            : base(commType)
        {
            this.extendedMode = false;
        }

        ~LegacyDevice()
        {
        }

        /// <summary>
        /// Returns the base HasKey result whatever the date. The date only decides whether
        /// connected is set, which IsReady and the ModeC path in SetMode depend on.
        /// </summary>
        public override bool HasKey()
        {
            DateTime date = DateTime.MinValue;
            bool result = base.HasKey();
            if (result && (this.ReadDate(ref date) && (date > ThresholdDate)))
            {
                this.connected = true;
            }
            return result;
        }

        /// <summary>
        /// Only waits 3000 ms and reports success; nothing is sent.
        /// </summary>
        public override bool SendCommand(DeviceSession.SessionStatus status, int timeout)
        {
            Thread.Sleep(0xbb8);
            return true;
        }

        /// <summary>
        /// Fills the header from fixed values without talking to the device. The firmware comes
        /// from this class's TryConnect and the flags from GetLegacyFlags, both 0 here.
        /// </summary>
        public override bool ReadStatus(ref MessageHeader header, int timeout)
        {
            try
            {
                header.Reset();
                header.SetKind((DeviceKind)5);
                header.SetName(StringTable.IG());
                header.SetSize((ushort)240);
                header.SetFirmware((FirmwareVersion)this.TryConnect());
                header.SetFlags(this.GetLegacyFlags());
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// ModeC first needs this class's SelectPrimaryChannel, which requires connected and
        /// selects channel 1 on the fallback channel; then the base version picks activeChannel by
        /// license model. ModeB and ModeA each send a legacy command with their own signal and, if
        /// it is acknowledged, open a channel. Any other mode returns false.
        /// </summary>
        public override bool SetMode(Option mode, int timeout)
        {
            bool result = false;
            if (mode == Option.ModeC)
            {
                if (this.SelectPrimaryChannel(timeout))
                {
                    result = base.SelectPrimaryChannel(timeout);
                }
            }
            else if (mode == Option.ModeB)
            {
                if (this.SendLegacyCommand((Signal)0x72, timeout))
                {
                    result = this.OpenChannel(timeout);
                }
            }
            else if (mode == Option.ModeA)
            {
                if (this.SendLegacyCommand((Signal)0x81, timeout))
                {
                    result = this.OpenChannel(timeout);
                }
            }
            else
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Only reapplies the port timeouts through Delay; no channel is probed.
        /// </summary>
        public override bool SelectChannel(int timeout)
        {
            return ((CommandPacket)this).Delay(timeout);
        }

        /// <summary>
        /// The primary channel wins if its serial reads with family 0x81. Otherwise the secondary
        /// channel is taken if it returns a license, unless extendedMode is set and the model is
        /// GuardusG3 with hardware version 3 or higher. activeChannel is never reset here, so a
        /// channel chosen by an earlier call keeps the result true when both probes fail.
        /// </summary>
        public override bool OpenChannel(int timeout)
        {
            DataHeader header = new DataHeader();
            DeviceSerial serial = new DeviceSerial();
            if (((IReader)this.primaryChannel).ReadPageParams(ref serial, timeout) && (serial.GetFamily() == 0x81))
            {
                this.activeChannel = this.primaryChannel;
            }
            else if (((IReader)this.secondaryChannel).TryReadLicense(ref header, timeout))
            {
                if (!this.extendedMode || ((header.GetModel() != GuardusModel.GuardusG3) || (header.GetHardwareVersion() < 3)))
                {
                    this.activeChannel = this.secondaryChannel;
                }
            }
            return (this.activeChannel != null);
        }

        public override bool IsSupported()
        {
            this.extendedMode = false;
            return true;
        }

        public override bool IsReady()
        {
            if (this.connected)
            {
                this.extendedMode = true;
            }
            return this.connected;
        }

        public override int Handle()
        {
            if (this.extendedMode)
            {
                return 0x20;
            }
            return 0x20;
        }

        /// <summary>
        /// 128 in extended mode, 32 otherwise; Handle returns 32 in both modes.
        /// </summary>
        public override int Baud()
        {
            if (this.extendedMode)
            {
                return 0x80;
            }
            return 0x20;
        }

        /// <summary>
        /// Sends a 3-byte command through the inherited transport write, so the LegacyDevice
        /// framing is skipped and the write result is ignored. The 2-byte reply counts as success
        /// only if its first byte is non-zero and its second byte equals the inverted CRC8 of the
        /// first.
        /// </summary>
        protected bool SendLegacyCommand(Signal signal, int timeout)
        {
            this.IsSupported();
            bool result;
            byte[] reply = new byte[2];
            byte[] request = new byte[3];
            request[0] = 90;
            // Command byte: 0x97 for Signal.Failure, 0x99 for any other signal; the third byte is the
            // inverted checksum of the first two.
            request[1] = (byte)((signal == Signal.Failure) ? 0x97 : 0x99);
            request[2] = (byte)~CRC.CCRC8.Calc(0, request, 2);
            ((CommandPacket)this).Delay(timeout);
            base.WriteBytes(request, 0, 3);
            if ((base.ReadBytes(reply, 0, 2) >= 2) && (reply[0] != 0))
            {
                result = ((byte)~CRC.CCRC8.Calc(0, reply, 1) == reply[1]);
            }
            else
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Hides the base method of the same name; SetMode calls this one first, then the base one.
        /// IsReady must be true, which also turns on extendedMode. The fallback channel gets limits
        /// 850 and 0x80, and a 50 ms pause comes before channel 1 is selected.
        /// </summary>
        protected bool SelectPrimaryChannel(int timeout)
        {
            bool result;
            if (this.IsReady())
            {
                ((IChannelControl)this.fallbackChannel).SetLimits(850, 0x80);
                Thread.Sleep(50);
                result = ((IChannelControl)this.fallbackChannel).SelectChannel((IChannelControl.ChannelNumber)1, timeout);
            }
            else
            {
                result = false;
            }
            return result;
        }

        public uint GetLegacyFlags()
        {
            return 0;
        }

        /// <summary>
        /// Hides the base bool TryConnect; ReadStatus calls this one, while the channel callbacks
        /// bound in the DeviceBase constructor still call the base method.
        /// </summary>
        public ushort TryConnect()
        {
            return 0;
        }

        public override bool WriteBytes(byte[] data, int offset, int count)
        {
            bool result;
            if (this.extendedMode)
            {
                result = this.SendRaw(data, offset, count);
            }
            else
            {
                // In non-extended mode, bufferSize goes into the block byte at offset 2 of the
                // SendFrame header.
                result = this.SendFrame(data, offset, count, bufferSize);
            }
            return result;
        }

        /// <summary>
        /// Hides the base SendRaw. Byte 2 is fixed at 0xfa, and bytes 3–4 hold a little-endian
        /// timeout equal to one third of the read timeout, kept between 1 and 2000. For example, a
        /// read timeout of 900 gives 300, 9000 gives 2000, and 2 gives 1. As in SendFrame, count is
        /// stored in one byte, and the frame must fit the 512-byte buffer or the copy throws and
        /// false is returned.
        /// </summary>
        public bool SendRaw(byte[] data, int offset, int count)
        {
            bool result = false;
            try
            {
                ushort timeout = (ushort)Math.Min(0x7d0, Math.Max(1, ((DataFrame)this.ReceiveFrame()).GetReadTimeout() / 3));
                base.sendBuffer[0] = 90;
                base.sendBuffer[1] = 130;
                base.sendBuffer[2] = 0xfa;
                ProtocolUtilities.WriteUInt16LittleEndian(base.sendBuffer, timeout, 3);
                base.sendBuffer[5] = (byte)count;
                Array.Copy(data, 0, base.sendBuffer, 6, count);
                base.sendBuffer[count + 6] = (byte)~CRC.CCRC8.Calc(0, base.sendBuffer, (uint)(count + 6));
                result = base.WriteBytes(base.sendBuffer, 0, count + 7);
            }
            catch (Exception)
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Left empty, so timeout changes made through SetTimeout have no effect on this device.
        /// </summary>
        public override void SetTimeout(int timeout)
        {
        }
    }
}
