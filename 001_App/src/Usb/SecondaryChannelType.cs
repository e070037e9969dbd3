using System;
using App.Hardware;
using App.Protocol;
using App.Settings;

namespace App.Usb
{
    /// <summary>
    /// The reader kind tried after the collector. Its identity is the start of its memory image:
    /// the model word at 2, the serial at 4, the level at 12 and the ROM version at 13. The
    /// acknowledge clears its memory; the other overrides report no support.
    /// </summary>
    public class SecondaryChannelType : IReader
    {
        public SecondaryChannelType(CommandPacket parent)
            : base(parent)
        {
            WritePendingValue(new UsbCallback(parent.HasKey));
        }

        public override bool TryReadLicense(ref DataHeader header, int timeout)
        {
            header.Reset();
            byte[] image = new byte[12];
            if (!base.LegacyReceiveBlock(2u, ref image, 0, (ushort)image.Length, timeout))
            {
                return false;
            }
            header.SetModel((GuardusModel)BitConverter.ToUInt16(image, 0));
            header.SetSerial(new DeviceSerial(image, 2, 8));
            header.SetHardwareVersion(image[10]);
            // The ROM version byte holds the major version in its high nibble and the minor in
            // its low one, as CollectorHandler reads it.
            header.SetFirmwareVersion(new FirmwareVersion((byte)(image[11] >> 4), (byte)(image[11] & 0x0F)));
            return header.GetSerial().IsValid();
        }//TryReadLicense()

        public override bool LegacyAcknowledge(int timeout)
        {
            return base.ClearDevice(0, timeout);
        }//LegacyAcknowledge()

        public override bool LegacyNotifyCode(Priority log, uint position, int timeout)
        {
            return false;
        }

        public override bool LegacyNotify(Priority log, Reserved record, int timeout)
        {
            return false;
        }

        public override bool LegacyGetFlag(out bool flag, int timeout)
        {
            flag = false;
            return false;
        }

        public override bool LegacyDispatch(string name, int timeout)
        {
            return false;
        }

        public override bool LegacyGetFlagByName(string name, out bool flag, int timeout)
        {
            flag = false;
            return false;
        }

        public override bool LegacyGetFlagAlt(out bool flag, int timeout)
        {
            flag = false;
            return false;
        }

        public override bool LegacySetWord(ref ushort value, int timeout)
        {
            return false;
        }

        public override bool LegacySetWordAlt(ref ushort value, int timeout)
        {
            return false;
        }
    }//SecondaryChannelType
}
