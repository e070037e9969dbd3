using System;
using System.Runtime.InteropServices;
using App.Hardware;
using App.Protocol;
using App.Remote;

namespace App.Settings
{
    /// <summary>
    /// Identification of a reader as it heads its download: model, versions, region, options,
    /// record count and serial. WriteTo and ReadFrom use the field order below.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DataHeader : IPacketComparable
    {
        /// <summary>
        /// WriteTo and ReadFrom move the fields in this exact order. Sequential layout with Pack =
        /// 1 also keeps them gap-free in memory. Adding, moving or resizing a field changes both
        /// the wire format and the layout.
        /// </summary>
        private byte headerVersion;
        private GuardusModel model;
        private byte hardwareVersion;
        /// <summary>
        /// The application firmware; the boot monitor's version is the bootloader.
        /// </summary>
        private FirmwareVersion firmwareVersion;
        private FirmwareVersion bootloader;
        private ushort region;
        private byte options;
        private ushort recordCount;
        private DeviceSerial serial;

        public void Reset()
        {
            // This zeroes every field, the serial included.
            this = new DataHeader();
        }

        public byte GetHeaderVersion() { return this.headerVersion; }
        public void SetHeaderVersion(byte value) { this.headerVersion = value; }
        public GuardusModel GetModel() { return this.model; }
        public void SetModel(GuardusModel value) { this.model = value; }
        public byte GetHardwareVersion() { return this.hardwareVersion; }
        public void SetHardwareVersion(byte value) { this.hardwareVersion = value; }
        public FirmwareVersion GetFirmwareVersion() { return this.firmwareVersion; }
        public void SetFirmwareVersion(FirmwareVersion value) { this.firmwareVersion = value; }
        public FirmwareVersion GetBootloader() { return this.bootloader; }
        public void SetBootloader(FirmwareVersion value) { this.bootloader = value; }
        public ushort GetRegion() { return this.region; }
        public void SetRegion(ushort value) { this.region = value; }
        public byte GetOptions() { return this.options; }
        public void SetOptions(byte value) { this.options = value; }
        public ushort GetRecordCount() { return this.recordCount; }
        public void SetRecordCount(ushort value) { this.recordCount = value; }
        public DeviceSerial GetSerial() { return this.serial; }
        public void SetSerial(DeviceSerial value) { this.serial = value; }

        public void WriteTo(IRemoteSink sink)
        {
            sink.Write(this.headerVersion);
            // The model travels as 16 bits, matching ReadUInt16 in ReadFrom.
            sink.Write((ushort)this.model);
            sink.Write(this.hardwareVersion);
            // The versions rely on the sink's version overload. ReadVersion must consume the same
            // number of bytes.
            sink.Write(this.firmwareVersion);
            sink.Write(this.bootloader);
            sink.Write(this.region);
            sink.Write(this.options);
            sink.Write(this.recordCount);
            this.serial.WriteTo(sink);
        }

        public void ReadFrom(IRemoteSink sink)
        {
            this.headerVersion = sink.ReadByte();
            this.model = (GuardusModel)sink.ReadUInt16();
            this.hardwareVersion = sink.ReadByte();
            this.firmwareVersion = sink.ReadVersion();
            this.bootloader = sink.ReadVersion();
            this.region = sink.ReadUInt16();
            this.options = sink.ReadByte();
            this.recordCount = sink.ReadUInt16();
            // The serial is read in place into the field. Reading into the copy that GetSerial
            // returns would leave the header unchanged.
            this.serial.ReadFrom(sink);
        }

        /// <summary>
        /// Orders headers by serial number.
        /// </summary>
        public int CompareTo(object obj)
        {
            // Only serials count, so headers with equal serials compare as equal. A non-DataHeader
            // argument throws InvalidCastException, and null throws NullReferenceException.
            return this.serial.CompareTo(((DataHeader)obj).serial);
        }
    }
}
