/*
 * Pairs each typed Write overload with a matching Read method and keeps a uint position that can
 * be read and set; Stream and ToArray expose the contents.
 */
using System;
using System.IO;

using App.Protocol;
using App.Usb;

namespace App.Remote
{
    public interface IRemoteSink
    {
        /// <summary>
        /// The position is a uint, so it can never be negative.
        /// </summary>
        uint Position();
        void SetPosition(uint position);

        void Write(bool value);
        void Write(byte value);
        void Write(ushort value);
        void Write(uint value);
        void Write(ulong value);
        /// <summary>
        /// Writes the first count bytes of the array.
        /// </summary>
        void Write(byte[] value, int count);
        /// <summary>
        /// The index overload writes a slice taken from the middle of an array.
        /// </summary>
        void Write(byte[] value, int index, int count);
        void Write(string value);
        void Write(DateTime value);
        void Write(TimeSpan value);
        void Write(FirmwareVersion value);

        bool ReadBoolean();
        byte ReadByte();
        ushort ReadUInt16();
        uint ReadUInt32();
        ulong ReadUInt64();
        byte[] ReadBytes(int count);
        byte[] ReadByteArray();
        string ReadString();
        System.DateTime ReadDateTime();
        TimeSpan ReadTimeSpan();
        FirmwareVersion ReadVersion();
        Stream Stream();
        byte[] ToArray();
    }
}
