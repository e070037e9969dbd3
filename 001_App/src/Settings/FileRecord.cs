using System;
using System.IO;
using System.Text;
using App.Hardware;
using App.Remote;
using App.Usb;

namespace App.Settings
{
    /// <summary>
    /// Header of a pending program file: its schedule (codes, program, schedule and expiry times,
    /// host and port, clock update, rest day, the reader serial it is meant for, delete flag),
    /// then upload time and archive name. The program data follows it in the file, from
    /// DataOffset. Times are device times (TimeConverter); texts are ASCII after a 16-bit length.
    /// </summary>
    public struct FileRecord
    {
        public enum UpdateClockMode : byte
        {
            None = 0,
        }

        private ushort enterpriseCode;
        private ushort readerCode;
        private ushort serverCode;
        private uint dateTimeProgram;
        private uint dateTimeToProgram;
        private uint dateTimeSchedule;
        private uint dateTimeExpire;
        private string host;
        private ushort port;
        private UpdateClockMode updateClock;
        private uint updateClockTime;
        private Flag restDay;
        private string serialMemory;
        private bool deleteProgram;
        private uint uploadTime;
        private string archiveName;
        private uint dataOffset;

        public void Clear()
        {
            this = new FileRecord();
        }

        public ushort GetEnterpriseCode() { return this.enterpriseCode; }
        public void SetEnterpriseCode(ushort value) { this.enterpriseCode = value; }
        public ushort GetReaderCode() { return this.readerCode; }
        public void SetReaderCode(ushort value) { this.readerCode = value; }
        public ushort GetServerCode() { return this.serverCode; }
        public void SetServerCode(ushort value) { this.serverCode = value; }
        public uint GetDateTimeProgram() { return this.dateTimeProgram; }
        public void SetDateTimeProgram(uint value) { this.dateTimeProgram = value; }
        /// <summary>
        /// The program is not sent before this time.
        /// </summary>
        public uint GetDateTimeToProgram() { return this.dateTimeToProgram; }
        public void SetDateTimeToProgram(uint value) { this.dateTimeToProgram = value; }
        public uint GetDateTimeSchedule() { return this.dateTimeSchedule; }
        public void SetDateTimeSchedule(uint value) { this.dateTimeSchedule = value; }
        /// <summary>
        /// After this time the program file is out of date.
        /// </summary>
        public uint GetDateTimeExpire() { return this.dateTimeExpire; }
        public void SetDateTimeExpire(uint value) { this.dateTimeExpire = value; }
        public string GetHost() { return this.host; }
        public void SetHost(string value) { this.host = value; }
        public ushort GetPort() { return this.port; }
        public void SetPort(ushort value) { this.port = value; }
        public UpdateClockMode GetUpdateClock() { return this.updateClock; }
        public void SetUpdateClock(UpdateClockMode value) { this.updateClock = value; }
        public uint GetUpdateClockTime() { return this.updateClockTime; }
        public void SetUpdateClockTime(uint value) { this.updateClockTime = value; }
        public Flag GetRestDay() { return this.restDay; }
        public void SetRestDay(Flag value) { this.restDay = value; }
        /// <summary>
        /// The serial number of the reader the program is for, as text.
        /// </summary>
        public string GetSerialMemory() { return this.serialMemory; }
        public void SetSerialMemory(string value) { this.serialMemory = value; }
        public bool GetDeleteProgram() { return this.deleteProgram; }
        public void SetDeleteProgram(bool value) { this.deleteProgram = value; }
        public uint GetUploadTime() { return this.uploadTime; }
        public void SetUploadTime(uint value) { this.uploadTime = value; }
        public string GetArchiveName() { return this.archiveName; }
        public void SetArchiveName(string value) { this.archiveName = value; }

        /// <summary>
        /// Where the program data starts in the file the record was loaded from.
        /// </summary>
        public uint DataOffset() { return this.dataOffset; }

        /// <summary>
        /// Reads the record at the start of the file; false when the file cannot be read or is
        /// shorter than a record.
        /// </summary>
        public bool Load(string path)
        {
            try
            {
                using (FileStream stream = File.OpenRead(path))
                {
                    FrameWriter reader = new FrameWriter(stream);
                    this.ReadFrom(reader);
                    this.dataOffset = reader.Position();
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void WriteTo(IRemoteSink sink)
        {
            sink.Write(this.enterpriseCode);
            sink.Write(this.readerCode);
            sink.Write(this.serverCode);
            sink.Write(this.dateTimeProgram);
            sink.Write(this.dateTimeToProgram);
            sink.Write(this.dateTimeSchedule);
            sink.Write(this.dateTimeExpire);
            WriteText(sink, this.host);
            sink.Write(this.port);
            sink.Write((byte)this.updateClock);
            sink.Write(this.updateClockTime);
            sink.Write((byte)this.restDay);
            WriteText(sink, this.serialMemory);
            sink.Write(this.deleteProgram);
            sink.Write(this.uploadTime);
            WriteText(sink, this.archiveName);
        }

        public void ReadFrom(IRemoteSink sink)
        {
            this.enterpriseCode = sink.ReadUInt16();
            this.readerCode = sink.ReadUInt16();
            this.serverCode = sink.ReadUInt16();
            this.dateTimeProgram = sink.ReadUInt32();
            this.dateTimeToProgram = sink.ReadUInt32();
            this.dateTimeSchedule = sink.ReadUInt32();
            this.dateTimeExpire = sink.ReadUInt32();
            this.host = Encoding.ASCII.GetString(sink.ReadByteArray());
            this.port = sink.ReadUInt16();
            this.updateClock = (UpdateClockMode)sink.ReadByte();
            this.updateClockTime = sink.ReadUInt32();
            this.restDay = (Flag)sink.ReadByte();
            this.serialMemory = Encoding.ASCII.GetString(sink.ReadByteArray());
            this.deleteProgram = sink.ReadBoolean();
            this.uploadTime = sink.ReadUInt32();
            this.archiveName = Encoding.ASCII.GetString(sink.ReadByteArray());
        }

        private static void WriteText(IRemoteSink sink, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text ?? String.Empty);
            sink.Write((ushort)bytes.Length);
            sink.Write(bytes, bytes.Length);
        }
    }
}
