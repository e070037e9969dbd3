using System;
using System.Globalization;
using System.Runtime.InteropServices;
using App.Protocol;
using App.Remote;

namespace App.Hardware
{
    /// <summary>
    /// The 8-byte identity of a reader or button, laid out as a 1-Wire ROM: family code, six
    /// serial bytes with the lowest first, then the CRC-8 of those seven bytes. Over all eight
    /// bytes of a valid serial the CRC-8 comes out as 0.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DeviceSerial : IPacketComparable
    {
        private byte family;
        private byte number0, number1, number2, number3, number4, number5;
        private byte checksum;

        /// <summary>
        /// Takes up to 8 bytes of data from index; bytes past count stay 0. Null data throws.
        /// </summary>
        public DeviceSerial(byte[] data, int index, int count) : this()
        {
            byte[] bytes = new byte[8];
            Array.Copy(data, index, bytes, 0, Math.Min(count, 8));
            this.family = bytes[0];
            this.SetBytes(new byte[] { bytes[1], bytes[2], bytes[3], bytes[4], bytes[5], bytes[6] });
            this.checksum = bytes[7];
        }

        public static explicit operator DeviceSerial(byte[] data)
        {
            return new DeviceSerial(data, 0, data.Length);
        }

        public static explicit operator byte[](DeviceSerial serial)
        {
            return new byte[8] { serial.family, serial.number0, serial.number1, serial.number2, serial.number3, serial.number4, serial.number5, serial.checksum };
        }

        /// <summary>
        /// Reads the text that ToString writes (16 hex digits: family, serial number, check byte);
        /// shorter text is taken as the serial number alone.
        /// </summary>
        public static explicit operator DeviceSerial(string text)
        {
            DeviceSerial serial = new DeviceSerial();
            if (text.Length == 16)
            {
                serial.SetFamily(byte.Parse(text.Substring(0, 2), NumberStyles.HexNumber));
                serial.SetSerialNumber(ulong.Parse(text.Substring(2, 12), NumberStyles.HexNumber));
                serial.SetChecksum(byte.Parse(text.Substring(14, 2), NumberStyles.HexNumber));
            }
            else
            {
                serial.SetSerialNumber(ulong.Parse(text, NumberStyles.HexNumber));
            }
            return serial;
        }

        public void Clear()
        {
            this = new DeviceSerial();
        }

        public byte GetFamily() { return this.family; }
        public void SetFamily(byte value) { this.family = value; }
        public byte GetChecksum() { return this.checksum; }
        public void SetChecksum(byte value) { this.checksum = value; }

        /// <summary>
        /// The six serial bytes as one number; only the low 48 bits of a value are kept.
        /// </summary>
        public ulong GetSerialNumber()
        {
            byte[] bytes = (byte[])this;
            bytes[0] = 0;
            bytes[7] = 0;
            return BitConverter.ToUInt64(bytes, 0) >> 8;
        }

        public void SetSerialNumber(ulong value)
        {
            byte[] bytes = BitConverter.GetBytes(value);
            this.SetBytes(new byte[] { bytes[0], bytes[1], bytes[2], bytes[3], bytes[4], bytes[5] });
        }

        /// <summary>
        /// Sets the serial bytes from the lowest; a shorter array leaves the rest 0.
        /// </summary>
        public void SetBytes(byte[] value)
        {
            byte[] bytes = new byte[6];
            Array.Copy(value, bytes, Math.Min(value.Length, 6));
            this.number0 = bytes[0]; this.number1 = bytes[1]; this.number2 = bytes[2];
            this.number3 = bytes[3]; this.number4 = bytes[4]; this.number5 = bytes[5];
        }

        public byte ComputeChecksum()
        {
            return CRC.CCRC8.Calc(0, (byte[])this, 7);
        }

        /// <summary>
        /// A cleared serial has family 0 and is not valid.
        /// </summary>
        public bool IsValid()
        {
            return this.family != 0 && this.checksum == this.ComputeChecksum();
        }

        /// <summary>
        /// 'F' gives all 16 hex digits (family, serial number, check byte); any other style gives
        /// the 12 digits of the serial number.
        /// </summary>
        public string Format(char style)
        {
            if (Char.ToUpper(style) == 'F')
                return String.Format("{0:X2}{1:X12}{2:X2}", this.family, this.GetSerialNumber(), this.checksum);
            return this.GetSerialNumber().ToString("X12");
        }

        /// <summary>
        /// Applies a composite format to the parts: {0} the serial number, {1} the family code,
        /// {2} the check byte.
        /// </summary>
        public string Format(string format)
        {
            return String.Format(format, this.GetSerialNumber(), this.family, this.checksum);
        }

        public override string ToString()
        {
            return this.Format('F');
        }

        public void WriteTo(IRemoteSink sink)
        {
            sink.Write((byte[])this, 8);
        }

        public void ReadFrom(IRemoteSink sink)
        {
            this = (DeviceSerial)sink.ReadBytes(8);
        }

        public int CompareTo(object obj)
        {
            return this.GetSerialNumber().CompareTo(((DeviceSerial)obj).GetSerialNumber());
        }
    }
}
