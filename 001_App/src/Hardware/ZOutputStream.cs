using System;
using System.IO;
using App.Messages;
using App.Usb;

namespace App.Hardware
{
    /// <summary>
    /// Output stream of the zlib port: what is written goes out deflated (constructed with a level)
    /// or inflated (without one). Finish() ends the data; Close ends it too and closes the stream below.
    /// </summary>
    public class ZOutputStream : Stream
    {
        private readonly ZStream zStream = new ZStream();

        private readonly byte[] buffer = new byte[512];

        private readonly bool compress;

        private Stream output;

        public ZOutputStream(Stream output)
        {
            this.output = output;
            this.zStream.InflateInit();
        }

        public ZOutputStream(Stream output, int level)
        {
            this.output = output;
            this.zStream.DeflateInit(level);
            this.compress = true;
        }

        public override void Write(byte[] data, int offset, int count)
        {
            this.zStream.nextIn = data;
            this.zStream.nextInIndex = offset;
            this.zStream.availIn = count;
            while (this.Run(0) != -5 && (this.zStream.availIn > 0 || this.zStream.availOut == 0))
            {
            }
        }

        /// <summary>
        /// Finish: hands out the rest and the end of the data.
        /// </summary>
        public void Finish()
        {
            while (this.Run(4) != 1 && (this.zStream.availIn > 0 || this.zStream.availOut == 0))
            {
            }
            this.output.Flush();
        }

        /// <summary>
        /// One deflate or inflate step into the buffer, written out; -5 when nothing moved.
        /// flush 4 asks for the end, and data that stops short of its end is then an error.
        /// </summary>
        private int Run(int flush)
        {
            this.zStream.nextOut = this.buffer;
            this.zStream.nextOutIndex = 0;
            this.zStream.availOut = this.buffer.Length;
            int status = this.compress ? this.zStream.Deflate(flush) : this.zStream.Inflate(flush);
            if (status != 0 && status != 1 && (status != -5 || flush == 4))
            {
                throw new InflateException((this.compress ? "de" : "in") + "flating: " + this.zStream.message);
            }
            this.output.Write(this.buffer, 0, this.buffer.Length - this.zStream.availOut);
            return status;
        }

        public override void Close()
        {
            if (this.output == null)
            {
                return;
            }
            try
            {
                this.Finish();
            }
            catch (Exception)
            {
            }
            finally
            {
                this.output.Close();
                this.output = null;
            }
        }

        public override void Flush()
        {
            this.output.Flush();
        }

        public override bool CanRead { get { return false; } }

        public override bool CanSeek { get { return false; } }

        public override bool CanWrite { get { return true; } }

        public override long Length { get { throw new NotSupportedException(); } }

        public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }

        public override int Read(byte[] data, int offset, int count) { throw new NotSupportedException(); }

        public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }

        public override void SetLength(long value) { throw new NotSupportedException(); }
    }
}
