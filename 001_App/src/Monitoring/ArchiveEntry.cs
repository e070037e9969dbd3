/*
 * Holds one archived download (header, title, description, timestamp and a list of string entries)
 * and moves it to and from a framed binary stream. WriteTo and ReadFrom use the same field order:
 * header, version tag, title, description, timestamp, entry count, then each entry. TryReadFrom
 * and TryWriteTo wrap those methods around a FrameWriter over a Stream, and TryLoadFile and
 * TrySaveFile open files for them. An implicit conversion builds an entry from an M8000Download.
 * Each Try method reports failure as false instead of throwing.
 */
using App.Hardware;
using App.Protocol;
using App.Remote;
using App.Resources2;
using App.Settings;
using App.Usb;
using System;
using System.Collections.Generic;
using System.IO;

namespace App.Monitoring
{
    public class ArchiveEntry : IPacketComparable, IComparable
    {
        private DataHeader header = default(DataHeader);

        private string title;

        private DateTime timestamp;

        private string description;

        /// <summary>
        /// Written after its count as a uint. ReadFrom clears and refills this same list object
        /// rather than replacing it.
        /// </summary>
        private List<string> entries = new List<string>();

        /// <summary>
        /// The field order here must match ReadFrom exactly. The count goes before the strings so a
        /// reader knows how many follow; for example, three entries write 3 and then three strings.
        /// </summary>
        public void WriteTo(IRemoteSink sink)
        {
            this.header.WriteTo(sink);
            sink.Write(this.GetVersionTag());
            sink.Write(this.GetTitle());
            sink.Write(this.GetDescription());
            sink.Write(this.GetTimestamp());
            sink.Write((uint)this.GetEntryCount());
            foreach (string entry in this.entries)
            {
                sink.Write(entry);
            }
        }

        public void ReadFrom(IRemoteSink source)
        {
            this.header.ReadFrom(source);
            // Only this one model is accepted. Any other model aborts with an exception after the
            // header field has already been overwritten.
            if (this.GetHeader().GetModel() != GuardusModel.M8000)
            {
                throw new Exception(StringTable.Hl());
            }
            // The stored tag must equal the fixed tag this class writes, so data written with any
            // other tag is rejected.
            if (source.ReadVersion() != this.GetVersionTag())
            {
                throw new Exception(StringTable.HM());
            }
            this.title = source.ReadString();
            this.description = source.ReadString();
            this.timestamp = source.ReadDateTime();
            // The count travels as a uint. The cast turns values above int.MaxValue negative, and
            // the loop then reads no entries.
            int count = (int)source.ReadUInt32();
            this.entries.Clear();
            for (int i = 0; i < count; i++)
            {
                this.entries.Add(source.ReadString());
            }
        }

        /// <summary>
        /// Any exception from parsing, including a wrong model or version tag, becomes false, and
        /// fields read before the failure stay updated.
        /// </summary>
        public virtual bool TryReadFrom(Stream stream)
        {
            bool result = true;
            try
            {
                FrameWriter writer = new FrameWriter(stream);
                this.ReadFrom(writer);
            }
            catch
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Opens the file read-only and closes it whether or not parsing succeeded. A missing file
        /// or an access error returns false.
        /// </summary>
        public virtual bool TryLoadFile(string path)
        {
            bool result = true;
            FileStream fileStream = null;
            try
            {
                fileStream = new FileStream(path, FileMode.Open, FileAccess.Read);
                result = this.TryReadFrom(fileStream);
            }
            catch
            {
                result = false;
            }
            if (fileStream != null)
            {
                fileStream.Close();
            }
            return result;
        }

        /// <summary>
        /// Returns null instead of throwing if creating the entry or calling any getter on the
        /// source fails. The model is set from a fixed numeric value, and the serial is cast from
        /// the source's serial.
        /// </summary>
        public static implicit operator ArchiveEntry(global::App.Protocol.M8000Download source)
        {
            ArchiveEntry result = null;
            try
            {
                result = new ArchiveEntry();
                // The header is edited through a local and then stored back, so the edits reach
                // the field even if DataHeader is a value type.
                DataHeader header = result.header;
                header.SetModel((GuardusModel)260);
                header.SetSerial((DeviceSerial)source.GetSerial());
                result.header = header;
                result.title = source.GetTitle();
                result.description = source.GetDescription();
                result.timestamp = source.GetTimestamp();
                result.entries.AddRange(source.GetEntries());
            }
            catch (Exception)
            {
                result = null;
            }
            return result;
        }

        public virtual bool TryWriteTo(Stream stream)
        {
            bool result = true;
            try
            {
                FrameWriter writer = new FrameWriter(stream);
                this.WriteTo(writer);
            }
            catch
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Opens or creates the file and seeks to its end, so each save appends another record
        /// after the existing content instead of replacing it.
        /// </summary>
        public virtual bool TrySaveFile(string path)
        {
            bool result = true;
            try
            {
                FileStream fileStream = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite);
                fileStream.Seek(0L, SeekOrigin.End);
                result = this.TryWriteTo(fileStream);
                fileStream.Close();
            }
            catch
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Orders objects only by comparing their GetHashCode values. A null argument throws
        /// NullReferenceException.
        /// </summary>
        int IComparable.CompareTo(object other)
        {
            return this.GetHashCode().CompareTo(other.GetHashCode());
        }

        public string GetTitle()
        {
            return this.title;
        }

        public DateTime GetTimestamp()
        {
            return this.timestamp;
        }

        public DataHeader GetHeader()
        {
            return this.header;
        }

        public string GetDescription()
        {
            return this.description;
        }

        public int GetEntryCount()
        {
            return this.entries.Count;
        }

        /// <summary>
        /// Returns the live list, not a copy, so changes a caller makes show up in the next WriteTo
        /// and in GetEntryCount.
        /// </summary>
        public List<string> GetEntries()
        {
            return this.entries;
        }

        public FirmwareVersion GetVersionTag()
        {
            return ArchiveEntry.versionTag;
        }

        /// <summary>
        /// Shared by every instance. WriteTo emits this tag, and ReadFrom's check compares against
        /// it.
        /// </summary>
        private static readonly FirmwareVersion versionTag = new FirmwareVersion(1, 0, 0, 0);
    }
}
