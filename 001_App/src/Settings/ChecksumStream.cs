using System;
using System.IO;
using App.Usb;

namespace App.Settings
{
    /// <summary>
    /// Passes every byte written on to the target stream and keeps their 16-bit check and count.
    /// The limit is the most bytes it takes (-1: no limit); a write past it fails.
    /// </summary>
    public class ChecksumStream : Stream
    {
        private Stream target;
        private long limit;
        private long total;
        /// <summary>
        /// The check starts from the same seed as the record checksums and is chained across
        /// writes. It therefore equals one Compute over all the bytes written.
        /// </summary>
        private ushort result = Checksum.Seed;

        public ChecksumStream(Stream target) : this(target, -1)
        {
        }

        public ChecksumStream(Stream target, int limit)
        {
            this.target = target;
            // -1 means no limit. A limit of 0 refuses any non-empty write.
            this.limit = limit;
        }

        public int GetResult() { return this.result; }
        public long GetTotal() { return this.total; }

        public void Complete()
        {
            this.target.Flush();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            // The check comes before anything is sent. A refused write leaves the target, the
            // total and the check untouched. Example: limit 100, total 96, count 8 gives 104 >
            // 100, which throws.
            if ((this.limit >= 0) && (this.total + count > this.limit))
                throw new IOException();
            this.target.Write(buffer, offset, count);
            // Compute takes bytes from index 0, so the slice at offset is copied out first.
            byte[] data = new byte[count];
            Array.Copy(buffer, offset, data, 0, count);
            this.result = Checksum.Compute(this.result, data, count);
            this.total += count;
        }

        public override void Flush() { this.target.Flush(); }
        public override bool CanRead { get { return false; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return true; } }
        public override long Length { get { return this.total; } }
        /// <summary>
        /// The position always equals the number of bytes written so far.
        /// </summary>
        public override long Position { get { return this.total; } set { throw new NotSupportedException(); } }
        public override int Read(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
        public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
        public override void SetLength(long value) { throw new NotSupportedException(); }
    }
}
