using System;
using System.IO;
using App.Devices;
using App.Hardware;
using App.Settings;

namespace App.Protocol
{
    /// <summary>
    /// Base of the readers as data: the settings that the reader reports.
    /// </summary>
    public abstract class DeviceBase : GuardusData
    {
        /// <summary>
        /// First firmware (major in the high nibble, minor in the low one) with a modem or network
        /// interface. The value is not in the code and was chosen here: 2.0.
        /// </summary>
        public const int InterfaceFirmwareVersion = 0x20;

        private DeviceSettings settings = new DeviceSettings();

        public DeviceSettings GetSettings() { return this.settings; }
        public void SetSettings(DeviceSettings value) { this.settings = value; }
    }

    /// <summary>
    /// A reader's memory as downloaded, and its programming: the marker word, the settings, the
    /// memory size, the report (ReportMessage), the modem programming (when there is one) and the
    /// network programming, then the footer.
    /// </summary>
    public class Device : DeviceBase
    {
        public const ushort FileMarker = 0x4744;

        private MemoryInfo memoryInfo;
        private RecordList<ReportMessage> records = new RecordList<ReportMessage>();
        private UserSettings modemSettings = new UserSettings();
        private NetworkProgramming networkSettings = new NetworkProgramming();

        public MemoryInfo GetMemoryInfo() { return this.memoryInfo; }
        public RecordList<ReportMessage> GetRecords() { return this.records; }
        public UserSettings GetModemSettings() { return this.modemSettings; }
        public void SetModemSettings(UserSettings value) { this.modemSettings = value; }
        public NetworkProgramming GetNetworkSettings() { return this.networkSettings; }
        public void SetNetworkSettings(NetworkProgramming value) { this.networkSettings = value; }

        /// <summary>
        /// Empties the report and the modem and network programming; the settings stay.
        /// </summary>
        public void Clear()
        {
            this.records.Clear();
            this.modemSettings = new UserSettings();
            this.networkSettings = new NetworkProgramming();
        }

        protected override bool Transfer(Stream stream, bool reading)
        {
            ushort marker = FileMarker;
            byte modem = (byte)(this.modemSettings.HasKindGame() ? 1 : 0);
            if (reading)
                this.Clear();
            else
                this.records.Write();
            return BinaryIo.Transfer(ref marker, stream, reading) && (marker == FileMarker)
                && this.GetSettings().Transfer(stream, reading) && BinaryIo.Transfer(ref this.memoryInfo.TotalMemory, stream, reading)
                && this.records.Serialize(stream, reading) && BinaryIo.Transfer(ref modem, stream, reading)
                && ((modem == 0) || this.modemSettings.Serialize(stream, reading)) && this.networkSettings.Serialize(stream, reading);
        }
    }

    public struct MemoryInfo
    {
        public uint TotalMemory;
    }

    /// <summary>
    /// The reader's own settings: serial, firmware (major and minor nibbles), the memory kept for
    /// the program, and the options the programming sets.
    /// </summary>
    public class DeviceSettings : GuardusItem
    {
        /// <summary>
        /// The reader's sound numbers; 0 is no sound.
        /// </summary>
        public enum SoundType : byte
        {
            None = 0,
        }

        private DeviceSerial serial;
        private byte firmwareVersion;
        private uint programMemory;
        private byte useMaximumCompression;
        private byte notifyShortCircuit;
        private byte firstSound;
        private byte secondSound;

        public DeviceSerial GetSerial() { return this.serial; }
        public int GetFirmwareVersion() { return this.firmwareVersion; }
        public void SetFirmwareVersion(int value) { this.firmwareVersion = (byte)value; }
        public int GetProgramMemory() { return (int)this.programMemory; }
        public bool GetUseMaximumCompression() { return this.useMaximumCompression != 0; }
        public void SetUseMaximumCompression(bool value) { this.useMaximumCompression = (byte)(value ? 1 : 0); }
        public bool GetNotifyShortCircuit() { return this.notifyShortCircuit != 0; }
        public void SetNotifyShortCircuit(bool value) { this.notifyShortCircuit = (byte)(value ? 1 : 0); }
        public SoundType GetFirstSound() { return (SoundType)this.firstSound; }
        public void SetFirstSound(SoundType value) { this.firstSound = (byte)value; }
        public SoundType GetSecondSound() { return (SoundType)this.secondSound; }
        public void SetSecondSound(SoundType value) { this.secondSound = (byte)value; }

        public override bool Transfer(Stream stream, bool reading)
        {
            return Transfer(ref this.serial, stream, reading) && BinaryIo.Transfer(ref this.firmwareVersion, stream, reading)
                && BinaryIo.Transfer(ref this.programMemory, stream, reading) && BinaryIo.Transfer(ref this.useMaximumCompression, stream, reading)
                && BinaryIo.Transfer(ref this.notifyShortCircuit, stream, reading) && BinaryIo.Transfer(ref this.firstSound, stream, reading)
                && BinaryIo.Transfer(ref this.secondSound, stream, reading);
        }
    }

    /// <summary>
    /// One record of the report: kind, subtype, time, the identifier read, and a temperature
    /// when the reader measured one.
    /// </summary>
    public class ReportMessage : GuardusItem
    {
        private byte eventType;
        private byte subType;
        private uint dateTime;
        private DeviceSerial serial;
        private byte hasTemperature;
        private ushort temperature;

        public byte GetEventType() { return this.eventType; }
        public byte GetSubType() { return this.subType; }
        public DateTime GetDateTime() { return TimeConverter.ToDateTime(this.dateTime); }
        public DeviceSerial GetSerial() { return this.serial; }
        public bool HasTemperature() { return this.hasTemperature != 0; }
        public short GetTemperature() { return (short)this.temperature; }

        public override bool Transfer(Stream stream, bool reading)
        {
            return BinaryIo.Transfer(ref this.eventType, stream, reading) && BinaryIo.Transfer(ref this.subType, stream, reading)
                && BinaryIo.Transfer(ref this.dateTime, stream, reading) && Transfer(ref this.serial, stream, reading)
                && BinaryIo.Transfer(ref this.hasTemperature, stream, reading) && BinaryIo.Transfer(ref this.temperature, stream, reading);
        }
    }
}
