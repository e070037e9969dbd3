using System;
using System.Runtime.InteropServices;

namespace App.Protocol
{
    /// <summary>
    /// A four-part version, major first. Packed into 32 bits the major byte is the highest, so the
    /// top 16 bits hold major and minor; packed into 16 bits only major and minor are kept.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct FirmwareVersion
    {
        private byte major;
        private byte minor;
        private byte build;
        private byte revision;

        /// <summary>
        /// Every part at 0xFF, as GuardusModel.Unknown is the highest model code.
        /// </summary>
        public static readonly FirmwareVersion Unknown = new FirmwareVersion(0xFF, 0xFF, 0xFF, 0xFF);

        public FirmwareVersion(byte major, byte minor) : this(major, minor, 0, 0)
        {
        }

        public FirmwareVersion(byte major, byte minor, byte build, byte revision)
        {
            this.major = major;
            this.minor = minor;
            this.build = build;
            this.revision = revision;
        }

        public byte GetMajor() { return this.major; }
        public byte GetMinor() { return this.minor; }
        public byte GetBuild() { return this.build; }
        public byte GetRevision() { return this.revision; }

        public uint ToUInt32()
        {
            return (uint)(this.major << 24 | this.minor << 16 | this.build << 8 | this.revision);
        }

        public static explicit operator FirmwareVersion(uint value)
        {
            return new FirmwareVersion((byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value);
        }

        public static explicit operator FirmwareVersion(ushort value)
        {
            return new FirmwareVersion((byte)(value >> 8), (byte)value);
        }

        public static explicit operator ushort(FirmwareVersion value)
        {
            return (ushort)(value.major << 8 | value.minor);
        }

        /// <summary>
        /// Reads the text ToString writes: one to four decimal parts separated by '.'; missing
        /// parts are 0. Text that does not parse throws.
        /// </summary>
        public static explicit operator FirmwareVersion(string text)
        {
            string[] parts = text.Split('.');
            byte[] values = new byte[4];
            for (int i = 0; i < parts.Length && i < 4; i++)
            {
                values[i] = byte.Parse(parts[i]);
            }
            return new FirmwareVersion(values[0], values[1], values[2], values[3]);
        }

        public static bool operator ==(FirmwareVersion x, FirmwareVersion y)
        {
            return x.ToUInt32() == y.ToUInt32();
        }

        public static bool operator !=(FirmwareVersion x, FirmwareVersion y)
        {
            return !(x == y);
        }

        public override bool Equals(object obj)
        {
            return obj is FirmwareVersion && this == (FirmwareVersion)obj;
        }

        public override int GetHashCode()
        {
            return (int)this.ToUInt32();
        }

        public override string ToString()
        {
            return String.Format("{0}.{1}.{2}.{3}", this.major, this.minor, this.build, this.revision);
        }
    }
}
