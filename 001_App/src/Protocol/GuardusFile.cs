using System;
using System.IO;
using App.Devices;
using App.Hardware;
using App.Settings;
using App.Usb;

namespace App.Protocol
{
    /// <summary>
    /// The reader's download file: the marker word, the log records (GuardusRecord), the entries
    /// they point at by index (GuardusEntry: identifier, event code and value, image, reader), the
    /// event table (EventRecord), the program settings (ProgramSettings), then the footer.
    /// </summary>
    public class GuardusFile : GuardusData
    {
        /// <summary>
        /// Differs from Device.FileMarker (0x4744), so neither class loads the other's file.
        /// </summary>
        public const ushort FileMarker = 0x4746;

        private RecordList<GuardusRecord> records = new RecordList<GuardusRecord>();
        private RecordList<GuardusEntry> entries = new RecordList<GuardusEntry>();
        private RecordList<EventRecord> eventTable = new RecordList<EventRecord>();
        private ProgramSettings programSettings = new ProgramSettings();

        public RecordList<GuardusRecord> GetRecords() { return this.records; }
        public RecordList<GuardusEntry> GetEntries() { return this.entries; }
        public RecordList<EventRecord> GetEventTable() { return this.eventTable; }
        public void SetEventTable(RecordList<EventRecord> value) { this.eventTable = value; }
        public ProgramSettings GetProgramSettings() { return this.programSettings; }
        public void SetProgramSettings(ProgramSettings value) { this.programSettings = value; }

        public DeviceSerial GetSerial(int index) { return this.entries[index].Serial; }
        /// <summary>
        /// Codes above int.MaxValue come back negative.
        /// </summary>
        public int GetEventCode(int index) { return (int)this.entries[index].EventCode; }

        /// <summary>
        /// Null when the entry holds no value, image or reader.
        /// </summary>
        public string GetValue(int index) { return this.entries[index].Value.Length > 0 ? this.entries[index].Value : null; }
        /// <summary>
        /// ImageData holds the entry's own array, so changes made through GetData show in the
        /// entry.
        /// </summary>
        public ImageData GetImage(int index) { return this.entries[index].Image.Length > 0 ? new ImageData(this.entries[index].Image) : null; }
        public ReaderInfo GetReaderInfo(int index)
        {
            // A reader model of 0 means no reader.
            return this.entries[index].ReaderModel != 0 ? new ReaderInfo((GuardusModel)this.entries[index].ReaderModel, this.entries[index].ReaderSerial) : null;
        }

        protected override bool Transfer(Stream stream, bool reading)
        {
            ushort marker = FileMarker;
            if (!reading)
            {
                this.records.Write();
                this.entries.Write();
                this.eventTable.Write();
            }
            // The order records, entries, event table, program settings is the file layout. The
            // program checksum is read but not checked here.
            return BinaryIo.Transfer(ref marker, stream, reading) && (marker == FileMarker)
                && this.records.Serialize(stream, reading) && this.entries.Serialize(stream, reading)
                && this.eventTable.Serialize(stream, reading) && this.programSettings.Transfer(stream, reading);
        }
    }

    /// <summary>
    /// One log record: its kind, subtype and time, and the index of its entry.
    /// </summary>
    public class GuardusRecord : GuardusItem
    {
        private byte status;
        private byte subType;
        private uint dateTime;
        private ushort index;

        public GuardusRecord() { }

        /// <summary>
        /// The entry index is cut to 16 bits: 70000 is stored as 4464.
        /// </summary>
        public GuardusRecord(Status status, byte subType, DateTime dateTime, int index)
        {
            this.status = (byte)status;
            this.subType = subType;
            this.dateTime = TimeConverter.ToUInt32(dateTime);
            this.index = (ushort)index;
        }

        public Status GetStatus() { return (Status)this.status; }
        public byte GetSubType() { return this.subType; }
        public DateTime GetDateTime() { return TimeConverter.ToDateTime(this.dateTime); }
        public int GetIndex() { return this.index; }

        public override bool Transfer(Stream stream, bool reading)
        {
            return BinaryIo.Transfer(ref this.status, stream, reading) && BinaryIo.Transfer(ref this.subType, stream, reading)
                && BinaryIo.Transfer(ref this.dateTime, stream, reading) && BinaryIo.Transfer(ref this.index, stream, reading);
        }
    }

    /// <summary>
    /// What a record points at. An empty value or image, and a reader model of 0, mean none.
    /// </summary>
    public class GuardusEntry : GuardusItem
    {
        public DeviceSerial Serial;
        public uint EventCode;
        /// <summary>
        /// Empty rather than null, so a new entry can be written and the Length checks in
        /// GuardusFile do not throw.
        /// </summary>
        public string Value = string.Empty;
        public byte[] Image = new byte[0];
        public ushort ReaderModel;
        public DeviceSerial ReaderSerial;

        public override bool Transfer(Stream stream, bool reading)
        {
            // The image length goes first as 16 bits, so a read knows how many bytes follow.
            ushort size = (ushort)this.Image.Length;
            if (!Transfer(ref this.Serial, stream, reading) || !BinaryIo.Transfer(ref this.EventCode, stream, reading)
                || !BinaryIo.Transfer(ref this.Value, stream, reading) || !BinaryIo.Transfer(ref size, stream, reading))
                return false;
            // The array is sized before the transfer, because its length sets how many bytes are
            // read. A size of 0 gives an empty image, meaning none.
            if (reading)
                this.Image = new byte[size];
            return BinaryIo.Transfer(ref this.Image, stream, reading) && BinaryIo.Transfer(ref this.ReaderModel, stream, reading)
                && Transfer(ref this.ReaderSerial, stream, reading);
        }
    }

    public class ImageData
    {
        private byte[] data;

        public ImageData(byte[] data) { this.data = data; }
        public byte[] GetData() { return this.data; }
    }

    public class ReaderInfo
    {
        private GuardusModel model;
        private DeviceSerial serial;

        public ReaderInfo(GuardusModel model, DeviceSerial serial)
        {
            this.model = model;
            this.serial = serial;
        }

        public GuardusModel GetModel() { return this.model; }
        public DeviceSerial GetSerial() { return this.serial; }
    }

    /// <summary>
    /// An event of the event table: code, description and unit (empty: none).
    /// </summary>
    public class EventRecord : GuardusItem
    {
        private uint code;
        /// <summary>
        /// Empty rather than null, so a new record writes. HasUnit treats both null and empty as no
        /// unit.
        /// </summary>
        private string description = string.Empty;
        private string unit = string.Empty;

        public int GetCode() { return (int)this.code; }
        /// <summary>
        /// Negative codes are stored as their uint bits and come back unchanged from GetCode.
        /// </summary>
        public void SetCode(int value) { this.code = (uint)value; }
        public string GetDescription() { return this.description; }
        public void SetDescription(string value) { this.description = value; }
        public bool HasUnit() { return !string.IsNullOrEmpty(this.unit); }
        public string GetUnit() { return this.unit; }
        public void SetUnit(string value) { this.unit = value; }

        public override bool Transfer(Stream stream, bool reading)
        {
            return BinaryIo.Transfer(ref this.code, stream, reading) && BinaryIo.Transfer(ref this.description, stream, reading)
                && BinaryIo.Transfer(ref this.unit, stream, reading);
        }
    }

    /// <summary>
    /// The reader's program: its serial and clock, the host it sends to, the send and check
    /// times, volume, time server, time zone, user, and the checksum of all these, stored last.
    /// </summary>
    public class ProgramSettings : GuardusItem
    {
        private DeviceSerial serial;
        private uint dateTime;
        private string host = string.Empty;
        private uint port;
        private uint receiveTimeout;
        private uint sendTimeout;
        private uint recordsToSend;
        private uint timeToCheck;
        private byte volume;
        private byte ntpServerEnabled;
        private string ntpServerAddress = string.Empty;
        private uint ntpServerPort;
        /// <summary>
        /// The int setters keep the bits: an offset of -60 is stored as 0xFFFFFFC4 and read back as
        /// -60.
        /// </summary>
        private uint timeZoneOffset;
        private string userName = string.Empty;
        private uint password;
        private byte playRemoteSignaling;
        private string language = string.Empty;
        private ushort checksum;

        public DeviceSerial GetSerial() { return this.serial; }
        public void SetSerial(DeviceSerial value) { this.serial = value; }
        public DateTime GetDateTime() { return TimeConverter.ToDateTime(this.dateTime); }
        public void SetDateTime(DateTime value) { this.dateTime = TimeConverter.ToUInt32(value); }
        public string GetHost() { return this.host; }
        public void SetHost(string value) { this.host = value; }
        public int GetPort() { return (int)this.port; }
        public void SetPort(int value) { this.port = (uint)value; }
        public int GetReceiveTimeout() { return (int)this.receiveTimeout; }
        public void SetReceiveTimeout(int value) { this.receiveTimeout = (uint)value; }
        public int GetSendTimeout() { return (int)this.sendTimeout; }
        public void SetSendTimeout(int value) { this.sendTimeout = (uint)value; }
        public int GetRecordsToSend() { return (int)this.recordsToSend; }
        public void SetRecordsToSend(int value) { this.recordsToSend = (uint)value; }
        public int GetTimeToCheck() { return (int)this.timeToCheck; }
        public void SetTimeToCheck(int value) { this.timeToCheck = (uint)value; }
        public byte GetVolume() { return this.volume; }
        public void SetVolume(byte value) { this.volume = value; }
        public bool GetNtpServerEnabled() { return this.ntpServerEnabled != 0; }
        public void SetNtpServerEnabled(bool value) { this.ntpServerEnabled = (byte)(value ? 1 : 0); }
        public string GetNtpServerAddress() { return this.ntpServerAddress; }
        public void SetNtpServerAddress(string value) { this.ntpServerAddress = value; }
        public int GetNtpServerPort() { return (int)this.ntpServerPort; }
        public void SetNtpServerPort(int value) { this.ntpServerPort = (uint)value; }
        public int GetTimeZoneOffset() { return (int)this.timeZoneOffset; }
        public void SetTimeZoneOffset(int value) { this.timeZoneOffset = (uint)value; }
        public string GetUserName() { return this.userName; }
        public void SetUserName(string value) { this.userName = value; }
        public int GetPassword() { return (int)this.password; }
        public void SetPassword(int value) { this.password = (uint)value; }
        public bool GetPlayRemoteSignaling() { return this.playRemoteSignaling != 0; }
        public void SetPlayRemoteSignaling(bool value) { this.playRemoteSignaling = (byte)(value ? 1 : 0); }
        public string GetLanguage() { return this.language; }
        public void SetLanguage(string value) { this.language = value; }
        /// <summary>
        /// There is no getter: the stored checksum leaves only through Transfer.
        /// </summary>
        public void SetChecksum(ushort value) { this.checksum = value; }

        /// <summary>
        /// The check of every field before the checksum, as Transfer writes them.
        /// </summary>
        public ushort ComputeChecksum()
        {
            MemoryStream buffer = new MemoryStream();
            this.Transfer(buffer, false);
            // Everything is written, then the last 2 bytes are dropped. This holds only while the
            // checksum stays the last field and a ushort.
            return Checksum.Compute(Checksum.Seed, buffer.GetBuffer(), (int)buffer.Length - 2);
        }

        public override bool Transfer(Stream stream, bool reading)
        {
            // Field order is the file layout. The checksum must stay last for ComputeChecksum.
            return Transfer(ref this.serial, stream, reading) && BinaryIo.Transfer(ref this.dateTime, stream, reading)
                && BinaryIo.Transfer(ref this.host, stream, reading) && BinaryIo.Transfer(ref this.port, stream, reading)
                && BinaryIo.Transfer(ref this.receiveTimeout, stream, reading) && BinaryIo.Transfer(ref this.sendTimeout, stream, reading)
                && BinaryIo.Transfer(ref this.recordsToSend, stream, reading) && BinaryIo.Transfer(ref this.timeToCheck, stream, reading)
                && BinaryIo.Transfer(ref this.volume, stream, reading) && BinaryIo.Transfer(ref this.ntpServerEnabled, stream, reading)
                && BinaryIo.Transfer(ref this.ntpServerAddress, stream, reading) && BinaryIo.Transfer(ref this.ntpServerPort, stream, reading)
                && BinaryIo.Transfer(ref this.timeZoneOffset, stream, reading) && BinaryIo.Transfer(ref this.userName, stream, reading)
                && BinaryIo.Transfer(ref this.password, stream, reading) && BinaryIo.Transfer(ref this.playRemoteSignaling, stream, reading)
                && BinaryIo.Transfer(ref this.language, stream, reading) && BinaryIo.Transfer(ref this.checksum, stream, reading);
        }
    }
}
