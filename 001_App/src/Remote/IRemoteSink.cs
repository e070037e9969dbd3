using System;
using System.IO;

using App.Protocol;
using App.Usb;

namespace App.Remote
{
    /// <summary>
    /// Two-way serializer with a settable position; whatever Write writes, the matching Read must
    /// read back in the same order.
    /// </summary>
    public interface IRemoteSink
    {
        uint Position { get; set; }

        void Write(bool value);
        void Write(byte value);
        void Write(ushort value);
        void Write(uint value);
        void Write(ulong value);
        /// <summary>
        /// Writes the array starting from index.
        /// </summary>
        void Write(byte[] value, int index);
        void Write(byte[] value, int index, int offset);
        void Write(string value);
        void Write(DateTime value);
        void Write(TimeSpan value);
        void Write(FirmwareVersion value);

        bool ReadBoolean();
        byte ReadByte();
        ushort Enabled();
        uint ReadUInt32();
        ulong Count();
        /// <summary>
        /// Reads exactly the requested number of bytes.
        /// </summary>
        byte[] ReadBytes(int count);
        byte[] ReadByteArray();
        string Name();
        System.DateTime ReadDateTime();
        TimeSpan ReadTimeSpan();
        FirmwareVersion ReadVersion();
        void WriteRaw(string value);
        /// <summary>
        /// Exposes the underlying stream, so position changes made through it affect this sink.
        /// </summary>
        Stream Stream { get; }
        byte[] ToArray();
    }
}
