/*
 * Fixed-layout record made of a kind byte, a creation time and an eight-byte device serial,
 * written to and read from an IRemoteSink in that field order. WriteTo and ReadFrom must stay in
 * step, or data written by one cannot be read by the other.
 */
using System;
using App.Protocol;
using App.Hardware;

namespace App.Remote
{
    public class Packet : IPacketComparable, IComparable
    {
        #region Datos
        private byte kind;
        private DateTime created;
        private DeviceSerial payload;

        #endregion

        #region Propiedades
        public byte Kind()
        {
            return kind;
        }

        public void SetKind(byte value)
        {
            kind = value;
        }

        public DateTime Created()
        {
            return created;
        }


        public void SetCreated(DateTime value)
        {
            created = value;
        }

        public DeviceSerial Payload()
        {
            return payload;
        }


        public void SetPayload(DeviceSerial value)
        {
            payload = value;
        }

        /// <summary>
        /// Orders by the two objects' GetHashCode values, not by kind or time. A null argument
        /// throws.
        /// </summary>
        public int CompareTo(object other)
        {
            return this.GetHashCode().CompareTo(other.GetHashCode());
        }


        #endregion


        #region IRegistro Members


        public void WriteTo(IRemoteSink sink)
        {
            sink.Write(kind);
            sink.Write(created);
            // The payload is converted to a byte array and exactly 8 bytes are written, matching
            // ReadBytes(8) in ReadFrom.
            sink.Write((Byte[])payload, 8);
        }

        public void ReadFrom(IRemoteSink sink)
        {
            kind = sink.ReadByte();
            created = sink.ReadDateTime();
            payload = (DeviceSerial)sink.ReadBytes(8);
        }

        #endregion
    }
}
