using App.Protocol;
using App.Remote;

namespace App.Monitoring
{
    /// <summary>
    /// Status of a download interface as it reports it: kind, name (its trailing digits are the
    /// port number), packet size, firmware and flags. Reset leaves the kind Undefined.
    /// </summary>
    public struct MessageHeader
    {
        private DeviceKind kind;
        private string name;
        private ushort size;
        private FirmwareVersion firmware;
        private uint flags;

        public void Reset()
        {
            this = new MessageHeader();
            this.kind = DeviceKind.Undefined;
        }

        public DeviceKind GetKind() { return this.kind; }
        public void SetKind(DeviceKind value) { this.kind = value; }
        public string GetName() { return this.name; }
        public void SetName(string value) { this.name = value; }
        public ushort GetSize() { return this.size; }
        public void SetSize(ushort value) { this.size = value; }
        public FirmwareVersion GetFirmware() { return this.firmware; }
        public void SetFirmware(FirmwareVersion value) { this.firmware = value; }
        public uint GetFlags() { return this.flags; }
        public void SetFlags(uint value) { this.flags = value; }
    }
}
