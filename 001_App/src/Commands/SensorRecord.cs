/*
 * Groups the fields of one sensor record in a value struct: single bytes, a 64-bit Timestamp, a
 * 16-bit Checksum and a 32-bit Serial.
 */
using System;


namespace App.Commands
{
    public struct SensorRecord
    {
        public byte Type;
        public byte Version;
        public Int64 Timestamp;
        public byte Status;
        public byte Sensor;
        public byte Channel;
        public byte Flags;
        public byte Battery;
        public byte Signal;
        public ushort Checksum;
        public uint Serial;
    }

}
