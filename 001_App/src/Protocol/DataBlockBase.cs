using System;
using System.IO;
using System.Text;
using App.Monitoring;
using App.Usb;

namespace App.Protocol
{
    /// <summary>
    /// Base of the data blocks: a header (marker, block id, item count, content length and content
    /// checksum) followed by the content that the subclass transfers. Write stores length and
    /// checksum in the header; Serialize writes or reads header and content.
    /// </summary>
    public abstract class DataBlockBase
    {
        /// <summary>
        /// 0xFDDD opens every block (ArchiveStore looks for it to know whether a pad byte comes
        /// first). The header layout after it is not in the code and was chosen here: id and count
        /// as ushort, length as uint, checksum as ushort.
        /// </summary>
        public const ushort Marker = 0xFDDD;

        private MonitorCommand id;
        private ushort count;
        private uint length;
        private ushort checksum;

        public DataBlockBase(MonitorCommand id)
        {
            this.id = id;
        }

        public MonitorCommand GetId() { return this.id; }
        public ushort GetCount() { return this.count; }
        public void SetCount(ushort value) { this.count = value; }
        public uint GetStoredSize() { return this.length; }

        /// <summary>
        /// Copies the content from the stream (reading = true) or to it.
        /// </summary>
        protected virtual bool Transfer(Stream stream, bool reading)
        {
            return true;
        }

        /// <summary>
        /// Folds the content, as Transfer writes it, into the checksum seed.
        /// </summary>
        protected virtual ushort ComputeChecksum(ushort seed)
        {
            MemoryStream buffer = new MemoryStream();
            this.Transfer(buffer, false);
            return Checksum.Compute(seed, buffer.GetBuffer(), (int)buffer.Length);
        }

        public ushort GetChecksum(ushort seed)
        {
            return this.ComputeChecksum(seed);
        }

        /// <summary>
        /// Length of the content as it would be written now.
        /// </summary>
        protected uint ExpectedSize
        {
            get
            {
                MemoryStream buffer = new MemoryStream();
                this.Transfer(buffer, false);
                return (uint)buffer.Length;
            }
        }

        public virtual bool MatchesSize()
        {
            return (this.ExpectedSize == this.GetStoredSize());
        }

        /// <summary>
        /// Finishes the block: the count is set by the subclass before, length and checksum here.
        /// </summary>
        public virtual void Write()
        {
            this.length = this.ExpectedSize;
            this.checksum = this.ComputeChecksum(Checksum.Seed);
        }

        public virtual void Reset()
        {
            this.count = 0;
            this.length = 0;
            this.checksum = 0;
        }

        /// <summary>
        /// A read fails on another marker or block id, and when the content read does not give
        /// the stored checksum.
        /// </summary>
        public virtual bool Serialize(Stream stream, bool reading)
        {
            try
            {
                ushort marker = Marker;
                ushort kind = (ushort)this.id;
                if (!BinaryIo.Transfer(ref marker, stream, reading) || (marker != Marker))
                    return false;
                if (!BinaryIo.Transfer(ref kind, stream, reading) || (kind != (ushort)this.id))
                    return false;
                if (!BinaryIo.Transfer(ref this.count, stream, reading) ||
                    !BinaryIo.Transfer(ref this.length, stream, reading) ||
                    !BinaryIo.Transfer(ref this.checksum, stream, reading) ||
                    !this.Transfer(stream, reading))
                    return false;
                return (!reading) || (this.ComputeChecksum(Checksum.Seed) == this.checksum);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Folds a string as BinaryIo stores it: its length as ushort, then its bytes.
        /// </summary>
        public static ushort ChecksumString(string text, ushort seed)
        {
            byte[] data = Encoding.Default.GetBytes(text ?? string.Empty);
            seed = Checksum.Compute(seed, BitConverter.GetBytes((ushort)data.Length), 2);
            return Checksum.Compute(seed, data, data.Length);
        }
    }

    /// <summary>
    /// Reads (reading = true) or writes one value on a stream. Numbers in BitConverter order,
    /// strings as a ushort length and their Encoding.Default bytes, arrays with their own length.
    /// False when the stream ends first.
    /// </summary>
    public static class BinaryIo
    {
        public static bool Transfer(ref byte[] value, Stream stream, bool reading)
        {
            if (!reading)
            {
                stream.Write(value, 0, value.Length);
                return true;
            }
            int done = 0;
            int read = 1;
            while ((done < value.Length) && (read > 0))
            {
                read = stream.Read(value, done, value.Length - done);
                done += read;
            }
            return (done == value.Length);
        }

        public static bool Transfer(ref byte value, Stream stream, bool reading)
        {
            byte[] data = new byte[] { value };
            bool result = Transfer(ref data, stream, reading);
            value = data[0];
            return result;
        }

        public static bool Transfer(ref ushort value, Stream stream, bool reading)
        {
            byte[] data = BitConverter.GetBytes(value);
            bool result = Transfer(ref data, stream, reading);
            value = BitConverter.ToUInt16(data, 0);
            return result;
        }

        public static bool Transfer(ref uint value, Stream stream, bool reading)
        {
            byte[] data = BitConverter.GetBytes(value);
            bool result = Transfer(ref data, stream, reading);
            value = BitConverter.ToUInt32(data, 0);
            return result;
        }

        public static bool Transfer(ref string value, Stream stream, bool reading)
        {
            byte[] data = Encoding.Default.GetBytes(value ?? string.Empty);
            ushort size = (ushort)data.Length;
            if (!Transfer(ref size, stream, reading))
                return false;
            if (reading)
                data = new byte[size];
            bool result = Transfer(ref data, stream, reading);
            if (reading)
                value = Encoding.Default.GetString(data);
            return result;
        }
    }
}
