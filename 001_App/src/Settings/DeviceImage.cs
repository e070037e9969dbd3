using System;
using System.Runtime.InteropServices;
using App.Files;
using App.Hardware;
using App.Remote;
using App.Usb;

namespace App.Settings
{
    /// <summary>
    /// The bytes of a record as its layout puts them in the image, and back.
    /// </summary>
    internal static class ImageBytes
    {
        public static byte[] ToBytes(object value)
        {
            // Marshal.SizeOf follows the layout attributes: DeviceHeader 96 bytes, FileIndex 68,
            // FileExtra 7, FileItem 4, CheckPointLink 2. Offsets no field covers stay 0 in the new
            // array.
            byte[] data = new byte[Marshal.SizeOf(value)];
            GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            // false because the new buffer has nothing to release.
            Marshal.StructureToPtr(value, handle.AddrOfPinnedObject(), false);
            handle.Free();
            return data;
        }

        public static T FromBytes<T>(byte[] data, long offset)
        {
            GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            // The caller must keep offset plus the record's size within data.
            T value = (T)Marshal.PtrToStructure(new IntPtr(handle.AddrOfPinnedObject().ToInt64() + offset), typeof(T));
            handle.Free();
            return value;
        }
    }

    /// <summary>
    /// Raised by GuardusDataConverter.
    /// </summary>
    public class CConvertException : Priteren.Data.Xml.CGuardusXmlDataException
    {
        public CConvertException(String message)
            : base(message) { }

        public CConvertException(String message, Exception innerException)
            : base(message, innerException) { }
    }

    /// <summary>
    /// Head of an image or batch: its size (the seconds of a batch, the capacity of an image) and
    /// the marker word (0xAA55) that opens an image.
    /// </summary>
    public struct BatchHeader
    {
        /// <summary>
        /// This one field is both the seconds of a batch and the Capacity of an image.
        /// </summary>
        private uint seconds;
        private ushort pos;

        public uint GetSeconds() { return this.seconds; }
        public void SetSeconds(uint value) { this.seconds = value; }
        public ushort GetPos() { return this.pos; }
        public void SetPos(ushort value) { this.pos = value; }
        public uint Capacity { get { return this.seconds; } }

        /// <summary>
        /// This reads 4 bytes and then 2, in field order.
        /// </summary>
        public void ReadFrom(IRemoteSink sink)
        {
            this.seconds = sink.ReadUInt32();
            this.pos = sink.ReadUInt16();
        }
    }

    /// <summary>
    /// The reader's program header, the first record of the image: settings, the flags, and where
    /// each area of the image begins. 96 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Pack = 1, CharSet = CharSet.Ansi)]
    public struct DeviceHeader
    {
        /// <summary>
        /// The offsets are the image format and must not move. Offsets 37 and 76 to 79 have no
        /// field and marshal as 0. The 16-character name at offset 80 brings the record to 96
        /// bytes.
        /// </summary>
        [FieldOffset(0)] private ushort type;
        /// <summary>
        /// The serial has to fit the 8 bytes before offset 10.
        /// </summary>
        [FieldOffset(2)] private DeviceSerial serial;
        [FieldOffset(10)] private byte firmwareVersion;
        [FieldOffset(11)] private byte coreType;
        [FieldOffset(12)] private uint dateTime;
        [FieldOffset(16)] private uint flags;
        [FieldOffset(20)] private ushort password;
        [FieldOffset(22)] private ushort patrolStartInterval;
        [FieldOffset(24)] private ushort guardusTimer;
        [FieldOffset(26)] private ushort flag;
        [FieldOffset(28)] private ushort linkCount;
        [FieldOffset(30)] private byte anchorCount;
        [FieldOffset(31)] private byte holidayCount;
        [FieldOffset(32)] private byte identifierCount;
        [FieldOffset(33)] private byte nonCheckPointCount;
        [FieldOffset(34)] private byte anchorSize;
        [FieldOffset(35)] private byte lowBatteryThreshold;
        [FieldOffset(36)] private byte acceptableBadStatusThreshold;
        [FieldOffset(38)] private ushort checksum;
        [FieldOffset(40)] private uint anchorStart;
        [FieldOffset(44)] private uint anchorEnd;
        [FieldOffset(48)] private uint holidayStart;
        [FieldOffset(52)] private uint identifierStart;
        [FieldOffset(56)] private uint checkPointStart;
        [FieldOffset(60)] private uint identifierEnd;
        [FieldOffset(64)] private uint freePos;
        [FieldOffset(68)] private uint dataLimit;
        [FieldOffset(72)] private uint programStart;
        /// <summary>
        /// Marshalled as a fixed 16-byte ANSI field, not as a reference.
        /// </summary>
        [FieldOffset(80)] [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)] private string softwareName;

        /// <summary>
        /// 1u keeps the shift unsigned, so all 32 bits can be addressed. The flags use bits 0 to
        /// 23.
        /// </summary>
        private bool GetBit(int bit) { return (this.flags & (1u << bit)) != 0; }
        /// <summary>
        /// Only the one bit changes. Example: flags 0x5 with SetBit(2, false) gives 0x1.
        /// </summary>
        private void SetBit(int bit, bool value) { this.flags = value ? (this.flags | (1u << bit)) : (this.flags & ~(1u << bit)); }

        public void SetType(ushort value) { this.type = value; }
        public DeviceSerial GetSerial() { return this.serial; }
        public void SetSerial(DeviceSerial value) { this.serial = value; }
        public byte GetFirmwareVersion() { return this.firmwareVersion; }
        public void SetFirmwareVersion(byte value) { this.firmwareVersion = value; }
        public void SetCoreType(byte value) { this.coreType = value; }
        public void SetDateTime(uint value) { this.dateTime = value; }
        public void SetFlag(ushort value) { this.flag = value; }
        public void SetSoftwareName(string value) { this.softwareName = value; }
        public ushort GetPassword() { return this.password; }
        public void SetPassword(ushort value) { this.password = value; }
        public ushort GetPatrolStartInterval() { return this.patrolStartInterval; }
        public void SetPatrolStartInterval(ushort value) { this.patrolStartInterval = value; }
        public ushort GetGuardusTimer() { return this.guardusTimer; }
        public void SetGuardusTimer(ushort value) { this.guardusTimer = value; }
        public byte GetLowBatteryThreshold() { return this.lowBatteryThreshold; }
        public void SetLowBatteryThreshold(byte value) { this.lowBatteryThreshold = value; }
        public byte GetAcceptableBadStatusThreshold() { return this.acceptableBadStatusThreshold; }
        public void SetAcceptableBadStatusThreshold(byte value) { this.acceptableBadStatusThreshold = value; }

        // The flags. Where the converter reads a flag under another name than it sets it, both
        // names stand on the same bit.
        public void SetDownloadLocked(bool value) { SetBit(0, value); }
        public void SetUploadLocked(bool value) { SetBit(1, value); }
        public bool GetSoundBeginPatrol() { return GetBit(2); }
        public void SetBeepEnable(bool value) { SetBit(2, value); }
        public bool GetLightBeginPatrol() { return GetBit(3); }
        public void SetLightEnable(bool value) { SetBit(3, value); }
        public bool GetSoundEndPatrol() { return GetBit(4); }
        public void SetBeepAlerta(bool value) { SetBit(4, value); }
        public bool GetLightEndPatrol() { return GetBit(5); }
        public void SetLightAlerta(bool value) { SetBit(5, value); }
        public bool GetRequirePatrolOfficer() { return GetBit(6); }
        public void SetRequirePatrolOfficer(bool value) { SetBit(6, value); }
        public void SetHardwareWatchdog(bool value) { SetBit(7, value); }
        public void SetDebugMode(bool value) { SetBit(8, value); }
        public bool GetTMEXEnabled() { return GetBit(9); }
        public void SetTMEXEnabled(bool value) { SetBit(9, value); }
        public void SetInactiveLearning(bool value) { SetBit(10, value); }
        public void SetHasUG6045Firmware(bool value) { SetBit(11, value); }
        public void SetOld_Software(bool value) { SetBit(12, value); }
        public bool GetInformPatrolStatus() { return GetBit(13); }
        public void SetInformPatrolStatusAfterIdentification(bool value) { SetBit(13, value); }
        public bool GetPasswordProtected() { return GetBit(14); }
        public void SetUsePassword(bool value) { SetBit(14, value); }
        public bool GetReadPointOutSchedule() { return GetBit(15); }
        public void SetReadPointOutSchedule(bool value) { SetBit(15, value); }
        public bool GetRead2ndTimeAfter30min() { return GetBit(16); }
        public void SetRead2ndTimeAfter30min(bool value) { SetBit(16, value); }
        public void SetLOG_OST(bool value) { SetBit(17, value); }
        public bool GetCanReadCheckPointAgain() { return GetBit(18); }
        public void SetReadPoint2ndTime(bool value) { SetBit(18, value); }
        public bool GetSoundAfterRead() { return GetBit(19); }
        public void SetLeitura_Pos_Autorizado(bool value) { SetBit(19, value); }
        public bool GetAcceptAnyIdentifier() { return GetBit(20); }
        public void SetTE_OST(bool value) { SetBit(20, value); }
        public void SetSensorMagStatus(bool value) { SetBit(21, value); }
        public bool GetFastDownload() { return GetBit(22); }
        public void SetFastDownload(bool value) { SetBit(22, value); }
        public bool GetAutoSend() { return GetBit(23); }
        public void SetAutoSend(bool value) { SetBit(23, value); }

        // The areas, in the order they follow each other in the image.
        public uint GetAnchorStart() { return this.anchorStart; }
        public void SetAnchorStart(uint value) { this.anchorStart = value; }
        public byte GetAnchorCount() { return this.anchorCount; }
        public void SetAnchorCount(byte value) { this.anchorCount = value; }
        public byte GetAnchorSize() { return this.anchorSize; }
        public void SetAnchorSize(byte value) { this.anchorSize = value; }
        public uint GetAnchorEnd() { return this.anchorEnd; }
        public void SetAnchorEnd(uint value) { this.anchorEnd = value; }
        public ushort GetLinkCount() { return this.linkCount; }
        public void SetLinkCount(ushort value) { this.linkCount = value; }
        /// <summary>
        /// One byte per link: the position of a checkpoint in the identifier table.
        /// </summary>
        public uint GetLinkAreaSize() { return this.linkCount; }
        public uint GetHolidayStart() { return this.holidayStart; }
        public void SetHolidayStart(uint value) { this.holidayStart = value; }
        public byte GetHolidayCount() { return this.holidayCount; }
        public void SetHolidayCount(byte value) { this.holidayCount = value; }
        public uint GetIdentifierStart() { return this.identifierStart; }
        public void SetIdentifierStart(uint value) { this.identifierStart = value; }
        public byte GetIdentifierCount() { return this.identifierCount; }
        public void SetIdentifierCount(byte value) { this.identifierCount = value; }
        public byte GetNonCheckPointCount() { return this.nonCheckPointCount; }
        public void SetNonCheckPointCount(byte value) { this.nonCheckPointCount = value; }
        public void SetCheckPointStart(uint value) { this.checkPointStart = value; }
        public void SetIdentifierEnd(uint value) { this.identifierEnd = value; }
        /// <summary>
        /// The log begins where the identifiers end.
        /// </summary>
        public uint GetDataStart() { return this.identifierEnd; }
        public void SetDataLimit(uint value) { this.dataLimit = value; }
        public uint GetDefaultLimit() { return this.dataLimit; }
        public uint GetProgramStart() { return this.programStart; }
        public void SetProgramStart(uint value) { this.programStart = value; }
        public void SetFreePos(uint value) { this.freePos = value; }

        public void SetChecksum(ushort value) { this.checksum = value; }

        /// <summary>
        /// CRC-16 of the record with the checksum field at 0.
        /// </summary>
        public ushort ComputeChecksum()
        {
            // The copy keeps this record's stored checksum intact. Because that field counts as 0,
            // the result is the same before and after SetChecksum.
            DeviceHeader copy = this;
            copy.checksum = 0;
            byte[] data = ImageBytes.ToBytes(copy);
            // This covers all 96 bytes, unmapped ones included.
            return Checksum.Compute(Checksum.Seed, data, data.Length);
        }
    }

    /// <summary>
    /// The reader's state after the header: log pointer, learn state, counters. 68 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Pack = 1)]
    public struct FileIndex
    {
        [FieldOffset(0)] private byte batLevelReturn;
        [FieldOffset(1)] internal byte Reserved;
        [FieldOffset(2)] private ushort notUsed1;
        [FieldOffset(4)] private uint totalCheckPAtrolsAbsent;
        /// <summary>
        /// Where the next log record goes: the log runs from the header's DataStart up to here.
        /// </summary>
        [FieldOffset(8)] internal uint MaxDuration;
        [FieldOffset(12)] private uint patrolLastRunTime;
        [FieldOffset(16)] private uint clockTime;
        [FieldOffset(20)] private ushort bits;
        [FieldOffset(22)] private byte ostSize;
        [FieldOffset(23)] private byte linkState;
        [FieldOffset(24)] private byte counter1;
        [FieldOffset(25)] private byte counter2;
        [FieldOffset(26)] private byte counter3;
        [FieldOffset(27)] private byte counter4;
        [FieldOffset(28)] private byte counter5;
        [FieldOffset(29)] private byte counter6;
        [FieldOffset(30)] private byte counter7;
        [FieldOffset(31)] private byte failTolerance;
        [FieldOffset(32)] private uint value1;
        [FieldOffset(36)] private uint value2;
        [FieldOffset(40)] private uint value3;
        [FieldOffset(44)] private uint value4;
        [FieldOffset(48)] private uint value5;
        [FieldOffset(52)] private uint value6;
        [FieldOffset(56)] private ushort word0;
        [FieldOffset(58)] private ushort word1;
        [FieldOffset(60)] private uint learnLimit;
        /// <summary>
        /// The checksum must stay the last four bytes, because ComputeChecksum drops exactly those.
        /// </summary>
        [FieldOffset(64)] private uint checksum;

        /// <summary>
        /// The bits field holds 16 bits; 0 to 13 are used. A shift past 15 would be lost in the
        /// cast back to ushort.
        /// </summary>
        private void SetBit(int bit, bool value) { this.bits = (ushort)(value ? (this.bits | (1 << bit)) : (this.bits & ~(1 << bit))); }

        public void Reset() { this = new FileIndex(); }
        public void SetBatLevelReturn(byte value) { this.batLevelReturn = value; }
        public void SetTotalCheckPAtrolsAbsent(uint value) { this.totalCheckPAtrolsAbsent = value; }
        public void SetPatrolLastRunTime(uint value) { this.patrolLastRunTime = value; }
        public void SetNotUsed1(ushort value) { this.notUsed1 = value; }
        public void SetClockTime(uint value) { this.clockTime = value; }
        /// <summary>
        /// DataStart and MaxDuration are the same four bytes at offset 8.
        /// </summary>
        public uint GetDataStart() { return this.MaxDuration; }
        public void SetDataStart(uint value) { this.MaxDuration = value; }
        public void SetClockLost(bool value) { SetBit(0, value); }
        public void SetPowerLost(bool value) { SetBit(1, value); }
        public void SetStatusBit1(bool value) { SetBit(2, value); }
        public void SetStatusBit2(bool value) { SetBit(3, value); }
        public void SetStatusBit3(bool value) { SetBit(4, value); }
        public void SetStatusBit4(bool value) { SetBit(5, value); }
        public void SetStatusBit5(bool value) { SetBit(6, value); }
        public void SetStatusBit6(bool value) { SetBit(7, value); }
        public void SetStatusBit7(bool value) { SetBit(8, value); }
        public void SetStatusBit8(bool value) { SetBit(9, value); }
        public void SetStatusBit9(bool value) { SetBit(10, value); }
        public void SetStatusBit10(bool value) { SetBit(11, value); }
        public void SetLearnModeOne(bool value) { SetBit(12, value); }
        public void SetLearnModeTwo(bool value) { SetBit(13, value); }
        public void SetOstSize(byte value) { this.ostSize = value; }
        public LinkState GetLinkState() { return (LinkState)this.linkState; }
        public void SetLinkState(LinkState value) { this.linkState = (byte)value; }
        public void SetCounter1(byte value) { this.counter1 = value; }
        public void SetCounter2(byte value) { this.counter2 = value; }
        public void SetCounter3(byte value) { this.counter3 = value; }
        public void SetCounter4(byte value) { this.counter4 = value; }
        public void SetCounter5(byte value) { this.counter5 = value; }
        public void SetCounter6(byte value) { this.counter6 = value; }
        public void SetCounter7(byte value) { this.counter7 = value; }
        /// <summary>
        /// Identifiers the reader added and learned, and everything it learned: its counters 2, 3
        /// and its first value.
        /// </summary>
        public byte GetAdded() { return this.counter2; }
        public byte GetLearned() { return this.counter3; }
        public uint GetLearnedTotal() { return this.value1; }
        public byte GetFailTolerance() { return this.failTolerance; }
        public void SetFailTolerance(byte value) { this.failTolerance = value; }
        public void SetValue1(uint value) { this.value1 = value; }
        public void SetValue2(uint value) { this.value2 = value; }
        public void SetValue3(uint value) { this.value3 = value; }
        public void SetValue4(uint value) { this.value4 = value; }
        public void SetValue5(uint value) { this.value5 = value; }
        public void SetValue6(uint value) { this.value6 = value; }
        public void SetWord0(ushort value) { this.word0 = value; }
        public void SetWord1(ushort value) { this.word1 = value; }
        public void SetLearnLimit(uint value) { this.learnLimit = value; }
        public void SetChecksum(uint value) { this.checksum = value; }

        /// <summary>
        /// CRC-16 of the record without its checksum field (the last four bytes).
        /// </summary>
        public uint ComputeChecksum()
        {
            // 68 bytes marshalled, so the CRC covers offsets 0 to 63. Unlike DeviceHeader, the
            // checksum is left out rather than zeroed.
            byte[] data = ImageBytes.ToBytes(this);
            return Checksum.Compute(Checksum.Seed, data, data.Length - 4);
        }
    }

    /// <summary>
    /// A holiday: day, month and year (years after 1900, 0xFF for 1970) and a check byte.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Pack = 1)]
    public struct FileItem
    {
        /// <summary>
        /// The stored order is year, month, day.
        /// </summary>
        [FieldOffset(0)] private byte year;
        [FieldOffset(1)] private byte month;
        [FieldOffset(2)] private byte day;
        [FieldOffset(3)] private byte checksum;

        public void SetYear(byte value) { this.year = value; }
        public void SetMonth(byte value) { this.month = value; }
        public void SetDay(byte value) { this.day = value; }
        public void SetChecksum(byte value) { this.checksum = value; }
        /// <summary>
        /// A CRC-8 seeded with 0 over the three date bytes in stored order; the check byte itself
        /// is excluded.
        /// </summary>
        public byte ComputeChecksum() { return CRC.CCRC8.Calc(0, new byte[] { this.year, this.month, this.day }, 3); }

        /// <summary>
        /// The date as device time, written with the given format.
        /// </summary>
        public string Format(string format)
        {
            // 0xFF means 1970; any other year adds 1900, so 125 gives 2025. A month of 0, as in a
            // zeroed record, or a day the month lacks makes DateTime throw
            // ArgumentOutOfRangeException.
            DateTime date = new DateTime(this.year == 0xFF ? 1970 : 1900 + this.year, this.month, this.day);
            return String.Format(new CultureFormatter(), format, TimeConverter.ToUInt32(date));
        }
    }

    /// <summary>
    /// A log record: its kind, an index (identifier, battery level, digit code) and the time; the
    /// extended-data record holds four id bytes where the others hold the time.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Pack = 1)]
    public struct FileExtra
    {
        [FieldOffset(0)] private byte status;
        [FieldOffset(1)] internal byte Code;
        /// <summary>
        /// dateTime and ExtendedCode share offsets 2 to 5, so setting one overwrites the other. The
        /// status decides which one applies.
        /// </summary>
        [FieldOffset(2)] private uint dateTime;
        [FieldOffset(2)] internal uint ExtendedCode;
        [FieldOffset(6)] private byte checksum;

        public Status GetStatus() { return (Status)this.status; }
        public void SetStatus(Status value) { this.status = (byte)value; }
        public byte GetIndex() { return this.Code; }
        public uint GetDateTime() { return this.dateTime; }
        public void SetChecksum(byte value) { this.checksum = value; }
        /// <summary>
        /// This covers offsets 0 to 5, leaving out the check byte at offset 6.
        /// </summary>
        public byte ComputeChecksum() { return CRC.CCRC8.Calc(0, ImageBytes.ToBytes(this), 6); }
    }

    /// <summary>
    /// A checkpoint of a circuit's list: the circuit entry and the checkpoint's position in the
    /// identifier table.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Pack = 1)]
    public struct CheckPointLink
    {
        [FieldOffset(0)] internal byte AnchorIndex;
        /// <summary>
        /// A single byte, so a link can name only identifier positions 0 to 255.
        /// </summary>
        [FieldOffset(1)] private byte identifierIndex;

        public void SetAnchorIndex(byte value) { this.AnchorIndex = value; }
        public byte GetIdentifierIndex() { return this.identifierIndex; }
        public void SetIdentifierIndex(byte value) { this.identifierIndex = value; }
    }
}
