using System;
using System.IO;
using System.IO.Compression;
using App.Monitoring;

namespace App.Messages
{
    /// <summary>
    /// The z_stream of the zlib port: input and output windows, totals, message and check value.
    /// Inflating runs through InflateState; deflating is done by DeflateStream, with the zlib
    /// header (78 9C) in front and the Adler-32 of the input after it.
    /// </summary>
    public class ZStream
    {
        // next_in, next_in_index, avail_in, total_in
        public byte[] nextIn;
        public int nextInIndex;
        public int availIn;
        public long totalIn;
        // next_out, next_out_index, avail_out, total_out
        public byte[] nextOut;
        public int nextOutIndex;
        public int availOut;
        public long totalOut;
        // msg, istate, adler, the Adler-32 function
        public string message;
        internal InflateState state;
        public long adler;
        internal Adler32 adler32 = new Adler32();

        private MemoryStream deflated;
        private DeflateStream deflater;
        private int deflatedRead;

        /// <summary>
        /// inflateInit with a 32K window.
        /// </summary>
        public int InflateInit()
        {
            this.state = new InflateState();
            return this.state.InitializeWindow(this, 15);
        }

        /// <summary>
        /// inflate(flush).
        /// </summary>
        public int Inflate(int flush)
        {
            return this.state == null ? -2 : this.state.Decode(this, flush);
        }

        /// <summary>
        /// deflateInit(level): 0 stores, 1 to 5 compress fast, the rest (-1 = default) compress best.
        /// </summary>
        public int DeflateInit(int level)
        {
            this.deflated = new MemoryStream();
            this.deflated.WriteByte(0x78);
            this.deflated.WriteByte(0x9C);
            this.deflater = new DeflateStream(this.deflated, level == 0 ? CompressionLevel.NoCompression : (level > 0 && level < 6) ? CompressionLevel.Fastest : CompressionLevel.Optimal, true);
            this.adler = this.adler32.Compute(0L, null, 0, 0);
            return 0;
        }

        /// <summary>
        /// deflate(flush): takes all of next_in; flush 4 (Z_FINISH) ends the stream. Gives 1 when the
        /// end has been handed out, -5 when nothing moved.
        /// </summary>
        public int Deflate(int flush)
        {
            if (this.deflated == null || (this.deflater == null && this.availIn > 0))
            {
                return -2;
            }
            bool moved = this.availIn > 0;
            if (moved)
            {
                this.deflater.Write(this.nextIn, this.nextInIndex, this.availIn);
                this.adler = this.adler32.Compute(this.adler, this.nextIn, this.nextInIndex, this.availIn);
                this.totalIn += this.availIn;
                this.nextInIndex += this.availIn;
                this.availIn = 0;
            }
            if (flush == 4 && this.deflater != null)
            {
                this.deflater.Close();
                this.deflater = null;
                if (this.totalIn == 0L)
                {
                    // DeflateStream writes nothing for no input: an empty last block stands for it.
                    this.deflated.Write(new byte[] { 3, 0 }, 0, 2);
                }
                for (int shift = 24; shift >= 0; shift -= 8)
                {
                    this.deflated.WriteByte((byte)(this.adler >> shift));
                }
            }
            int n = (int)Math.Min(this.availOut, this.deflated.Length - this.deflatedRead);
            Array.Copy(this.deflated.GetBuffer(), this.deflatedRead, this.nextOut, this.nextOutIndex, n);
            this.nextOutIndex += n;
            this.availOut -= n;
            this.totalOut += n;
            this.deflatedRead += n;
            if (this.deflatedRead == this.deflated.Length)
            {
                if (this.deflater == null)
                {
                    return 1;
                }
                this.deflated.SetLength(0);
                this.deflatedRead = 0;
            }
            return (moved || n > 0) ? 0 : -5;
        }
    }

    /// <summary>
    /// Adler-32 as zlib counts it: a null buffer gives the start value 1.
    /// </summary>
    internal sealed class Adler32
    {
        internal long Compute(long adler, byte[] buf, int index, int len)
        {
            if (buf == null)
            {
                return 1L;
            }
            long s1 = adler & 0xFFFF;
            long s2 = (adler >> 16) & 0xFFFF;
            while (len > 0)
            {
                int k = Math.Min(len, 5552);
                len -= k;
                while (k-- > 0)
                {
                    s1 += buf[index++];
                    s2 += s1;
                }
                s1 %= 65521;
                s2 %= 65521;
            }
            return (s2 << 16) | s1;
        }
    }
}
