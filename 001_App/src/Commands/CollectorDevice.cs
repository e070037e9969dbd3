using System;

using App.Devices;
using App.Hardware;
using App.Protocol;
using App.Remote;

namespace App.Commands
{
    /// <summary>
    /// State of one collector download as the service reports it: event code, interface kind and
    /// number, host, modem, reader status, serial, time, endpoint, progress and a message.
    /// </summary>
    public struct CollectorDevice : IPacketComparable
    {
        private ushort code;
        private DeviceKind kind;
        private int numericId;
        private string hostName;
        private ModemKind modem;
        private ReaderStatus status;
        private DeviceSerial serial;
        private DateTime timestamp;
        private string endpointName;
        private int progress;
        private string message;

        public ushort GetCode() { return this.code; }
        public void SetCode(ushort value) { this.code = value; }
        public DeviceKind GetKind() { return this.kind; }
        public void SetKind(DeviceKind value) { this.kind = value; }
        public int GetNumericId() { return this.numericId; }
        public void SetNumericId(int value) { this.numericId = value; }
        public string GetHostName() { return this.hostName; }
        public void SetHostName(string value) { this.hostName = value; }
        public ModemKind GetModem() { return this.modem; }
        public void SetModem(ModemKind value) { this.modem = value; }
        public ReaderStatus GetStatus() { return this.status; }
        public void SetStatus(ReaderStatus value) { this.status = value; }
        public DeviceSerial GetSerial() { return this.serial; }
        public void SetSerial(DeviceSerial value) { this.serial = value; }
        public DateTime GetTimestamp() { return this.timestamp; }
        public void SetTimestamp(DateTime value) { this.timestamp = value; }
        public string GetEndpointName() { return this.endpointName; }
        public void SetEndpointName(string value) { this.endpointName = value; }
        public int GetProgress() { return this.progress; }
        public void SetProgress(int value) { this.progress = value; }
        public string GetMessage() { return this.message; }
        public void SetMessage(string value) { this.message = value; }

        public void Reset()
        {
            // Every field goes back to its default: numbers and enums to 0, strings to null, the
            // serial to default(DeviceSerial) and the time to MinValue.
            this = default(CollectorDevice);
        }

        public void WriteTo(IRemoteSink sink)
        {
            // The order and widths here must match ReadFrom field by field, because the stream
            // carries no field names.
            sink.Write(this.code);
            sink.Write((ushort)this.kind);
            // numericId travels as uint, and a negative id comes back unchanged through the two
            // casts.
            sink.Write((uint)this.numericId);
            sink.Write(this.hostName);
            // modem and status each travel as one byte, so their enum values must stay below 256.
            sink.Write((byte)this.modem);
            sink.Write((byte)this.status);
            this.serial.WriteTo(sink);
            sink.Write(this.timestamp);
            sink.Write(this.endpointName);
            // progress is cut to one byte, so only 0 to 255 survive: 300 arrives as 44.
            sink.Write((byte)this.progress);
            sink.Write(this.message);
        }

        public void ReadFrom(IRemoteSink sink)
        {
            this.code = sink.ReadUInt16();
            // Enum values are taken as read, and a number the enum does not name is kept, not
            // rejected.
            this.kind = (DeviceKind)sink.ReadUInt16();
            this.numericId = (int)sink.ReadUInt32();
            this.hostName = sink.ReadString();
            this.modem = (ModemKind)sink.ReadByte();
            this.status = (ReaderStatus)sink.ReadByte();
            this.serial.ReadFrom(sink);
            this.timestamp = sink.ReadDateTime();
            this.endpointName = sink.ReadString();
            this.progress = sink.ReadByte();
            this.message = sink.ReadString();
        }

        /// <summary>
        /// Records of one download (same code) order by progress; others by code.
        /// </summary>
        public int CompareTo(object obj)
        {
            // An obj of another type, or null, throws.
            CollectorDevice other = (CollectorDevice)obj;
            return this.code == other.code ? this.progress.CompareTo(other.progress) : this.code.CompareTo(other.code);
        }
    }
}
