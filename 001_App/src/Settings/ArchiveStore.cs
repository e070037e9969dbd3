/*
 * Holds an archive data block made of seven sections framed together under a checksum and byte
 * count, with header and options written after that frame. Serialize deals with a one-byte lead-in
 * before handing off to the base class. Transfer moves the sections in one fixed order through an
 * in-memory buffer, so that ReadChecked and WriteChecked can verify or stamp the frame. GetLabel
 * looks names up in the page table and, when none is found, creates a unique numbered name and
 * stores it, so a lookup can change the table.
 */
using System;
using App.Devices;
using App.Hardware;
using System.IO;
using App.Protocol;
using App.Monitoring;
using App.Resources2;

namespace App.Settings
{
    public class ArchiveStore : DataBlockBase
    {
        /// <summary>
        /// Reset stores this value as the header data type, so every freshly reset store carries
        /// it.
        /// </summary>
        public const ushort ChecksumSeed = 0x881;
        protected ProgramVersion headerData;
        protected UintSequence sectionHandler;
        protected RecordList<IdentityRecord> rowTable;
        protected RecordList<IdentityRecord> pageTable;
        protected RecordList<AddressRecord> entryTable;
        protected ChecksumSection checksum;
        protected RecordList<DeviceRecord> valueTable;
        protected UserSettings options;
        protected NetworkProgramming header;

        #region properties

        public ProgramVersion HeaderData() { return this.headerData; }
        public UintSequence Section() { return this.sectionHandler; }
        public RecordList<IdentityRecord> RowTable() { return this.rowTable; }
        public RecordList<IdentityRecord> PageTable() { return this.pageTable; }
        public RecordList<AddressRecord> EntryTable() { return this.entryTable; }
        public ChecksumSection Checksum() { return this.checksum; }
        public RecordList<DeviceRecord> ValueTable() { return this.valueTable; }
        public UserSettings Options() { return this.options; }
        public void SetOptions(UserSettings value) { this.options = value; }
        public NetworkProgramming Header() { return this.header; }
        public void SetHeader(NetworkProgramming value) { this.header = value; }

        #endregion

        #region local public functions

        public ArchiveStore() : base(MonitorCommand.Archive)
        {
            this.headerData = new ProgramVersion();
            this.sectionHandler = new UintSequence(MonitorCommand.Section);
            this.rowTable = new RecordList<IdentityRecord>(MonitorCommand.RowTable);
            this.pageTable = new RecordList<IdentityRecord>(MonitorCommand.PageTable);
            this.entryTable = new RecordList<AddressRecord>(MonitorCommand.EntryTable);
            this.checksum = new ChecksumSection(MonitorCommand.Checksum);
            this.valueTable = new RecordList<DeviceRecord>(MonitorCommand.ValueTable);
            this.header = new NetworkProgramming();
            this.options = new UserSettings();

            // Runs the same reset as a later Reset call, so a new store starts in the cleared
            // state.
            this.Reset();
        }

        ~ArchiveStore() { }

        public override void Reset()
        {
            base.Reset();

            this.headerData.Reset();
            this.sectionHandler.Reset();
            this.rowTable.Reset();
            this.pageTable.Reset();
            this.entryTable.Reset();
            this.checksum.Reset();
            this.valueTable.Reset();
            this.header.Reset();
            this.options.ResetDefaults();

            // Runs after every section reset, so this type is the value the header data is left
            // with.
            this.headerData.SetType((ushort)ArchiveStore.ChecksumSeed);
        }

        /// <summary>
        /// Allocates one buffer of count bytes, does a single Read into it, writes the whole buffer
        /// and flushes. Callers pass a length they already know: the source length on write, a
        /// validated frame length on read.
        /// </summary>
        public static void CopyBytes(Stream source, Stream target, int count)
        {
            byte[] buffer = new byte[count];
            source.Read(buffer, 0, count);
            target.Write(buffer, 0, count);
            target.Flush();
        }

        /// <summary>
        /// Reserves 8 bytes at the current position and streams the source through a ChecksumStream
        /// after them. It then fills the reserved bytes with the checksum result and the total, and
        /// returns false on any exception.
        /// </summary>
        private bool WriteChecked(Stream source, Stream target)
        {
            bool result;
            long start = target.Position;
            target.Seek(8, SeekOrigin.Current);
            ChecksumStream stream = new ChecksumStream(target, -1);

            try
            {
                ArchiveStore.CopyBytes(source, stream, (int)source.Length);

                stream.Complete();

                uint first = (uint)stream.GetResult();
                uint second = (uint)stream.GetTotal();

                // The pair is written in the order ReadChecked reads it: the checksum first, then
                // the count it checks against the remaining source.
                target.Seek(start, SeekOrigin.Begin);
                BinaryIo.Transfer(ref first, target, false);
                BinaryIo.Transfer(ref second, target, false);
                // Moves back to the end so that header and options are appended after the frame,
                // not written over it.
                target.Seek(0, SeekOrigin.End);

                result = true;
            }
            catch (System.Exception)
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Reads what WriteChecked produced: a checksum and a byte count, then that many bytes
        /// copied into target. It returns true only when the recomputed checksum equals the stored
        /// one.
        /// </summary>
        private bool ReadChecked(Stream source, ref Stream target)
        {
            bool result;
            uint expected = 0;
            uint length = 0;

            BinaryIo.Transfer(ref expected, source, true);
            BinaryIo.Transfer(ref length, source, true);

            ChecksumStream stream = new ChecksumStream(target);

            try
            {
                // Rejects a count too large for the int that CopyBytes takes, or, on a seekable
                // source, larger than what is left; 100 bytes remaining and a stored count of 120
                // returns false without copying.
                if ((length > (uint)int.MaxValue) ||
                    (source.CanSeek && ((long)length > source.Length - source.Position)))
                {
                    result = false;
                }
                else
                {
                    ArchiveStore.CopyBytes(source, stream, (int)length);
                    // Rewinds so the section reads in Transfer start at the first framed
                    // byte.
                    target.Seek(0, SeekOrigin.Begin);
                    result = (stream.GetResult() == (long)expected);
                }
            }
            catch (System.Exception)
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// On read, a first ushort of 0xfddd rewinds to start, and any other value is treated as
        /// one leading byte to skip. On write, a zero byte is always emitted first. If the marker
        /// handling throws, the stream is put back at start.
        /// </summary>
        public override bool Serialize(Stream stream, bool reading)
        {
            long start = stream.Position;

            try
            {
                if (reading)
                {
                    ushort marker = 0;
                    if (!BinaryIo.Transfer(ref marker, stream, reading))
                    {
                        throw new System.Exception(StringTable.GetString1176());
                    }
                    if (marker == 0xfddd)
                    {
                        stream.Position = start;
                    }
                    else
                    {
                        stream.Position = start + 1;
                    }
                }
                else
                {
                    stream.WriteByte(0);
                }
            }
            catch (System.Exception)
            {
                stream.Position = start;
            }

            return base.Serialize(stream, reading);
        }

        /// <summary>
        /// Reading must follow exactly the order used for writing, because each section continues
        /// where the previous one stopped. On read, the buffer is filled and verified before the
        /// sections parse it; on write, it is framed after they fill it. The first failing step
        /// skips all later ones.
        /// </summary>
        protected override bool Transfer(Stream stream, bool reading)
        {
            bool result = true;

            try
            {
                Stream buffer = new MemoryStream();

                if (reading)
                {
                    result = this.ReadChecked(stream, ref buffer);
                }

                if (result)
                {
                    result = this.headerData.Serialize(buffer, reading);
                }
                if (result)
                {
                    result = this.sectionHandler.Serialize(buffer, reading);
                }
                if (result)
                {
                    result = this.rowTable.Serialize(buffer, reading);
                }
                if (result)
                {
                    result = this.pageTable.Serialize(buffer, reading);
                }
                if (result)
                {
                    result = this.entryTable.Serialize(buffer, reading);
                }
                if (result)
                {
                    result = this.checksum.Serialize(buffer, reading);
                }
                if (result)
                {
                    result = this.valueTable.Serialize(buffer, reading);
                }

                if ((result) && (!reading))
                {
                    buffer.Flush();
                    buffer.Seek(0, SeekOrigin.Begin);
                    result = this.WriteChecked(buffer, stream);
                }

                // Header and options go directly to the outer stream after the frame, so the frame
                // checksum does not cover them.
                if (result)
                {
                    result = this.header.Serialize(stream, reading);
                }
                if (result)
                {
                    result = this.options.Serialize(stream, reading);
                }
            }
            catch (System.Exception)
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Serializes the whole block, header and options included, into memory and runs the
        /// checksum over those bytes starting from seed.
        /// </summary>
        protected override ushort ComputeChecksum(ushort seed)
        {
            ushort result = (ushort)seed;
            MemoryStream buffer = new MemoryStream();

            this.Transfer(buffer, false);

            byte[] data = new byte[buffer.Length];

            buffer.Seek(0, SeekOrigin.Begin);
            buffer.Read(data, 0, data.Length);

            result = global::App.Usb.Checksum.Compute(seed, data, data.Length);

            return result;
        }

        /// <summary>
        /// Keys the page table by a uint built from the bytes [kind, index, 0, 0], so on a
        /// little-endian machine kind 2 and index 5 give id 0x0502. When no named record exists, a
        /// default name is generated and stored under that key.
        /// </summary>
        public string GetLabel(Setting kind, byte index)
        {
            string label = null;

            byte[] key = new byte[4];
            key[0] = (byte)kind;
            key[1] = index;
            key[2] = 0x00;
            key[3] = 0x00;

            int position = this.PageTable().FindIndexById(BitConverter.ToUInt32(key, 0));

            if (position != -1)
            {
                IdentityRecord record = this.PageTable()[position];

                label = record.GetName();
            }

            if ((position == -1) || (label == null))
            {
                switch (kind)
                {
                    case Setting.CheckPoint:
                        label = StringTable.GetString1177();
                        break;
                    case Setting.Button:
                        label = StringTable.GetString1178();
                        break;
                    case Setting.PatrolOfficer:
                        label = StringTable.GetString1179();
                        break;
                    case Setting.Module:
                        label = StringTable.GetString1180();
                        break;
                    case Setting.KeyboardEntry:
                        label = StringTable.GetString1181();
                        break;
                    case Setting.Event:
                        // Event kinds return ordinal text directly and add nothing to the table.
                        return this.GetOrdinalText((int)index);
                    case Setting.Unassigned:
                    default:
                        break;
                }

                string candidate = null;
                int scan = 0;
                int number = 1;

                // Starts at number 1 and rescans from the first record whenever the candidate is
                // already taken; if names numbered 1 and 2 exist, the loop ends with number 3.
                candidate = string.Format(StringTable.GetString1182(), label, number.ToString());
                while (scan < this.PageTable().Count)
                {
                    if (this.PageTable()[scan++].GetName() == candidate)
                    {
                        scan = 0;
                        ++number;
                        candidate = string.Format(StringTable.GetString1182(), label, number.ToString());
                    }
                }

                IdentityRecord entry = new IdentityRecord();

                entry.SetId(BitConverter.ToUInt32(key, 0));
                entry.SetName(candidate);

                this.PageTable().Add(entry);

                label = candidate;
            }

            return label;
        }

        /// <summary>
        /// Values below 9 become their one-based number, so 0 gives "1" and 8 gives "9". Values 9,
        /// 10 and 11 map to fixed table strings, and anything else returns null.
        /// </summary>
        public string GetOrdinalText(int value)
        {
            string text = null;

            if (value < 9)
            {
                ++value;
                text = value.ToString();
            }
            else
            {
                switch (value)
                {
                    case 9:
                        text = StringTable.GetString1183();
                        break;
                    case 10:
                        text = StringTable.GetString148();
                        break;
                    case 11:
                        text = StringTable.GetString1184();
                        break;
                    default:
                        break;
                }
            }

            return text;
        }

        /// <summary>
        /// True only when a row-table record with this id exists and its name contains a tab; a
        /// missing id gives false.
        /// </summary>
        public bool HasTabEntry(int id)
        {
            bool result = false;
            int position = this.RowTable().FindIndexById((uint)id);
            if (position != -1)
            {
                result = (this.RowTable()[position].GetName().IndexOf('\t') != -1);
            }
            return result;
        }

        /// <summary>
        /// Writes the framed sections in Transfer order, then the base block; header and options
        /// are not written here.
        /// </summary>
        public override void Write()
        {
            this.headerData.Write();
            this.sectionHandler.Write();
            this.rowTable.Write();
            this.pageTable.Write();
            this.entryTable.Write();
            this.checksum.Write();
            this.valueTable.Write();
            base.Write();
        }

        /// <summary>
        /// Serializes the whole block, lead-in byte included, and returns its length, or 0 on
        /// failure. The length is cast to ushort, so only sizes up to 65535 come back unchanged.
        /// </summary>
        public ushort MeasureSize()
        {
            ushort size;
            MemoryStream buffer = new MemoryStream();

            if (this.Serialize(buffer, false))
            {
                size = (ushort)buffer.Length;
            }
            else
            {
                size = 0;
            }
            buffer.Dispose();

            return size;
        }

        public override bool MatchesSize()
        {
            bool result = (ExpectedSize == base.GetStoredSize());
            return result;
        }

        #endregion
    }
}
