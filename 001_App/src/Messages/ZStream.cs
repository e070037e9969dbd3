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
        public byte[] bnu;
        public int i;
        public int J;
        public long bnv;
        // next_out, next_out_index, avail_out, total_out
        public byte[] bnw;
        public int j;
        public int K;
        public long bnx;
        // msg, istate, adler, the Adler-32 function
        public string bny;
        internal InflateState boa;
        public long bob;
        internal Adler32 boc = new Adler32();

        private MemoryStream deflated;
        private DeflateStream deflater;
        private int deflatedRead;

        /// <summary>
        /// inflateInit with a 32K window.
        /// </summary>
        public int A()
        {
            this.boa = new InflateState();
            return this.boa.InitializeWindow(this, 15);
        }

        /// <summary>
        /// inflate(flush).
        /// </summary>
        public int a(int flush)
        {
            return this.boa == null ? -2 : this.boa.Decode(this, flush);
        }

        /// <summary>
        /// deflateInit(level): 0 stores, 1 to 5 compress fast, the rest (-1 = default) compress best.
        /// </summary>
        public int B(int level)
        {
            this.deflated = new MemoryStream();
            this.deflated.WriteByte(0x78);
            this.deflated.WriteByte(0x9C);
            this.deflater = new DeflateStream(this.deflated, level == 0 ? CompressionLevel.NoCompression : (level > 0 && level < 6) ? CompressionLevel.Fastest : CompressionLevel.Optimal, true);
            this.bob = this.boc.A(0L, null, 0, 0);
            return 0;
        }

        /// <summary>
        /// deflate(flush): takes all of next_in; flush 4 (Z_FINISH) ends the stream. Gives 1 when the
        /// end has been handed out, -5 when nothing moved.
        /// </summary>
        public int b(int flush)
        {
            if (this.deflated == null || (this.deflater == null && this.J > 0))
            {
                return -2;
            }
            bool moved = this.J > 0;
            if (moved)
            {
                this.deflater.Write(this.bnu, this.i, this.J);
                this.bob = this.boc.A(this.bob, this.bnu, this.i, this.J);
                this.bnv += this.J;
                this.i += this.J;
                this.J = 0;
            }
            if (flush == 4 && this.deflater != null)
            {
                this.deflater.Close();
                this.deflater = null;
                if (this.bnv == 0L)
                {
                    // DeflateStream writes nothing for no input: an empty last block stands for it.
                    this.deflated.Write(new byte[] { 3, 0 }, 0, 2);
                }
                for (int shift = 24; shift >= 0; shift -= 8)
                {
                    this.deflated.WriteByte((byte)(this.bob >> shift));
                }
            }
            int n = (int)Math.Min(this.K, this.deflated.Length - this.deflatedRead);
            Array.Copy(this.deflated.GetBuffer(), this.deflatedRead, this.bnw, this.j, n);
            this.j += n;
            this.K -= n;
            this.bnx += n;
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
        internal long A(long adler, byte[] buf, int index, int len)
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
