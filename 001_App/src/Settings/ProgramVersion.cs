using System.IO;
using App.Monitoring;
using App.Protocol;

namespace App.Settings
{
    /// <summary>
    /// Header of a reader program (the first section of ArchiveStore): type (0x881), description,
    /// module name and version, date, the software that wrote it and the cycle count.
    /// </summary>
    public class ProgramVersion : DataBlockBase
    {
        /// <summary>
        /// type has a setter but no getter here, so it is only ever read back through Transfer.
        /// </summary>
        private ushort type;
        private string description;
        private byte versionMajor;
        private ushort versionMinor;
        private string moduleName;
        private uint dateTime;
        private string softwareName;
        private ushort softwareVersion;
        private byte cycleCount;

        public ProgramVersion() : base(MonitorCommand.Default) { }

        public void SetType(ushort value) { this.type = value; }
        public string GetDescription() { return this.description; }
        public void SetDescription(string value) { this.description = value; }
        public byte GetMajor() { return this.versionMajor; }
        public void SetVersionMajor(byte value) { this.versionMajor = value; }
        public void SetVersionMinor(ushort value) { this.versionMinor = value; }
        public void SetModuleName(string value) { this.moduleName = value; }
        public uint GetDateTime() { return this.dateTime; }
        public void SetDateTime(uint value) { this.dateTime = value; }
        public string GetSoftwareName() { return this.softwareName; }
        public ushort GetSoftwareVersion() { return this.softwareVersion; }
        public byte GetCycleCount() { return this.cycleCount; }
        public void SetCycleCount(byte value) { this.cycleCount = value; }

        public override void Reset()
        {
            this.type = 0; this.versionMajor = 0; this.versionMinor = 0; this.dateTime = 0;
            this.softwareVersion = 0; this.cycleCount = 0;
            this.description = this.moduleName = this.softwareName = string.Empty;
            // Own fields are cleared first, and the base state is reset last.
            base.Reset();
        }

        protected override bool Transfer(Stream stream, bool reading)
        {
            // The field order is this section's layout on the stream and must be the same for
            // writing and reading. A failed transfer stops the chain, returns false and leaves the
            // later fields unchanged.
            return BinaryIo.Transfer(ref this.type, stream, reading)
                && BinaryIo.Transfer(ref this.description, stream, reading)
                && BinaryIo.Transfer(ref this.versionMajor, stream, reading)
                && BinaryIo.Transfer(ref this.versionMinor, stream, reading)
                && BinaryIo.Transfer(ref this.moduleName, stream, reading)
                && BinaryIo.Transfer(ref this.dateTime, stream, reading)
                && BinaryIo.Transfer(ref this.softwareName, stream, reading)
                && BinaryIo.Transfer(ref this.softwareVersion, stream, reading)
                && BinaryIo.Transfer(ref this.cycleCount, stream, reading);
        }
    }
}
