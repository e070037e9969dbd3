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
        /// 0x7d7/8/0x13: a device must report a date after this one before it counts as connected.
        /// </summary>
        protected static DateTime ThresholdDate = new DateTime(0x7d7, 8, 0x13);

        public LegacyDevice(int j)
            : base(j)
        {
            this.extendedMode = false;
        }

        ~LegacyDevice()
        {
        }

        public override bool HasKey()
        {
            DateTime j = DateTime.MinValue;
            bool k = base.HasKey();
            // A failed Connect leaves connected false, so extendedMode, which IsReady sets, stays
            // off.
            if (k && (this.ReadDate(ref j) && (j > ThresholdDate)))
            {
                this.connected = true;
            }
            return k;
        }

        public override bool SendCommand(DeviceSession.SessionStatus j, int k)
        {
            Thread.Sleep(0xbb8);
            return true;
        }

        public override bool ReadStatus(ref MessageHeader j, int k)
        {
            try
            {
                j.Reset();
                j.SetKind((DeviceKind)5);
                j.SetName(StringTable.IG());
                j.SetSize((ushort)240);
                // TryConnect is overridden here and always returns 0, so the firmware version is
                // always built from 0.
                j.SetFirmware((FirmwareVersion)this.TryConnect());
                j.SetFlags(this.GetLegacyFlags());
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public override bool SetMode(Option j, int k)
        {
            bool m = false;
            if (j == Option.ModeC)
            {
                // Calls this class's SelectPrimaryChannel first, which needs IsReady, and then the
                // base routing through the fallback header.
                if (this.SelectPrimaryChannel(k))
                {
                    m = base.SelectPrimaryChannel(k);
                }
            }
            else if (j == Option.ModeB)
            {
                if (this.SendLegacyCommand((Signal)0x72, k))
                {
                    m = this.OpenChannel(k);
                }
            }
            else if (j == Option.ModeA)
            {
                if (this.SendLegacyCommand((Signal)0x81, k))
                {
                    m = this.OpenChannel(k);
                }
            }
            else
            {
                m = false;
            }
            return m;
        }

        public override bool SelectChannel(int j)
        {
            return ((CommandPacket)this).Delay(j);
        }

        /// <summary>
        /// Unlike UsbInterface there is no fallback step, and activeChannel is not cleared on
        /// failure, so a channel chosen by an earlier call can make this return true.
        /// </summary>
        public override bool OpenChannel(int j)
        {
            DataHeader k = new DataHeader();
            DeviceSerial m = new DeviceSerial();
            if (((IReader)this.primaryChannel).ReadPageParams(ref m, j) && (m.GetFamily() == 0x81))
            {
                this.activeChannel = this.primaryChannel;
            }
            else if (((IReader)this.secondaryChannel).TryReadLicense(ref k, j))
            {
                // The G3 level check applies only in extended mode; in legacy mode any secondary
                // header is accepted.
                if (!this.extendedMode || ((k.GetModel() != GuardusModel.GuardusG3) || (k.GetHardwareVersion() < 3)))
                {
                    this.activeChannel = this.secondaryChannel;
                }
            }
            return (this.activeChannel != null);
        }

        public override bool IsSupported()
        {
            // Clears extendedMode. SendLegacyCommand calls this first, so mode commands always go
            // out in legacy framing.
            this.extendedMode = false;
            return true;
        }

        public override bool IsReady()
        {
            if (this.connected)
            {
                // extendedMode is set only through IsReady, so it changes when IsReady is called.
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

        public override int Baud()
        {
            if (this.extendedMode)
            {
                return 0x80;
            }
            return 0x20;
        }

        protected bool SendLegacyCommand(Signal j, int k)
        {
            this.IsSupported();
            bool m;
            byte[] aa = new byte[2];
            byte[] ab = new byte[3];
            ab[0] = 90;
            // Command byte: 0x97 for Signal.Failure, 0x99 for any other signal; the third byte is the
            // inverted checksum of the first two.
            ab[1] = (byte)((j == Signal.Failure) ? 0x97 : 0x99);
            ab[2] = (byte)~CRC.CCRC8.Calc(0, ab, 2);
            ((CommandPacket)this).Delay(k);
            base.WriteBytes(ab, 0, 3);
            // The device must reply with a nonzero status byte followed by that byte's inverted
            // checksum.
            if ((base.ReadBytes(aa, 0, 2) >= 2) && (aa[0] != 0))
            {
                m = ((byte)~CRC.CCRC8.Calc(0, aa, 1) == aa[1]);
            }
            else
            {
                m = false;
            }
            return m;
        }

        protected bool SelectPrimaryChannel(int j)
        {
            bool k;
            if (this.IsReady())
            {
                ((IChannelControl)this.fallbackChannel).SetLimits(850, 0x80);
                Thread.Sleep(50);
                k = ((IChannelControl)this.fallbackChannel).SelectChannel((IChannelControl.ChannelNumber)1, j);
            }
            else
            {
                k = false;
            }
            return k;
        }

        public uint GetLegacyFlags()
        {
            return 0;
        }

        public ushort TryConnect()
        {
            return 0;
        }

        public override bool WriteBytes(byte[] j, int k, int m)
        {
            bool aa;
            if (this.extendedMode)
            {
                aa = this.SendRaw(j, k, m);
            }
            else
            {
                aa = this.SendFrame(j, k, m, bufferSize);
            }
            return aa;
        }

        public bool SendRaw(byte[] j, int k, int m)
        {
            bool aa = false;
            try
            {
                // The 16-bit field is the frame's timeout value divided by 3 and held between 1
                // and 2000. Example: 900 gives 300.
                ushort ab = (ushort)Math.Min(0x7d0, Math.Max(1, ((DataFrame)this.ReceiveFrame()).GetReadTimeout() / 3));
                base.sendBuffer[0] = 90;
                base.sendBuffer[1] = 130;
                base.sendBuffer[2] = 0xfa;
                ProtocolUtilities.WriteUInt16LittleEndian(base.sendBuffer, ab, 3);
                base.sendBuffer[5] = (byte)m;
                Array.Copy(j, 0, base.sendBuffer, 6, m);
                base.sendBuffer[m + 6] = (byte)~CRC.CCRC8.Calc(0, base.sendBuffer, (uint)(m + 6));
                aa = base.WriteBytes(base.sendBuffer, 0, m + 7);
            }
            catch (Exception)
            {
                aa = false;
            }
            return aa;
        }

        public override void SetTimeout(int j)
        {
        }
    }
}
