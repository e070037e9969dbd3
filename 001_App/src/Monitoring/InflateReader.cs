/*
 * Wraps a stream in a BinaryReader that reads raw bytes from the source in chunks and passes them
 * through a ZStream. The first constructor sets the ZStream up to inflate, and the second sets it
 * up to deflate at a given level. ReadInflated is the core loop. It refills the shared input
 * buffer when the codec has no input left, then calls the codec with bufferPosition as its
 * argument. Read and SkipBytes both go through it, and it returns either the number of output
 * bytes produced or -1 at the end.
 */
using App.Resources2;
using App.Usb;
using System.IO;

namespace App.Monitoring
{
    public class InflateReader : BinaryReader
    {
        protected int bufferPosition;

        protected byte[] inputBuffer;

        protected global::App.Messages.ZStream zStream = new global::App.Messages.ZStream();

        /// <summary>
        /// Length that ResetBuffer gives inputBuffer, and the largest amount each refill asks the
        /// source for.
        /// </summary>
        protected int bufferSize = 512;

        /// <summary>
        /// True makes ReadInflated call Deflate, and false makes it call Inflate.
        /// </summary>
        protected bool isZlibWrapped;

        internal Stream sourceStream;

        /// <summary>
        /// Set once the source reports -1, after which no further refills are attempted.
        /// </summary>
        internal bool endOfInput;

        protected byte[] singleByte = new byte[1];

        internal void ResetBuffer()
        {
            this.bufferPosition = 0;
            // A new array replaces the old one, so zStream.nextIn must be pointed at it again, as
            // both constructors do.
            this.inputBuffer = new byte[this.bufferSize];
        }

        public virtual int GetBufferPosition()
        {
            return this.bufferPosition;
        }

        /// <summary>
        /// This value is passed as the argument to every Deflate or Inflate call.
        /// </summary>
        public virtual void SetBufferPosition(int position)
        {
            this.bufferPosition = position;
        }

        public virtual long GetTotalIn()
        {
            return this.zStream.totalIn;
        }

        public virtual long GetTotalOut()
        {
            return this.zStream.totalOut;
        }

        public InflateReader(Stream input) : base(input)
        {
            this.ResetBuffer();
            this.sourceStream = input;
            this.zStream.InflateInit();
            this.isZlibWrapped = false;
            this.zStream.nextIn = this.inputBuffer;
            this.zStream.nextInIndex = 0;
            this.zStream.availIn = 0;
        }

        public InflateReader(Stream input, int level) : base(input)
        {
            this.ResetBuffer();
            this.sourceStream = input;
            this.zStream.DeflateInit(level);
            this.isZlibWrapped = true;
            this.zStream.nextIn = this.inputBuffer;
            this.zStream.nextInIndex = 0;
            this.zStream.availIn = 0;
        }

        public override int Read()
        {
            if (this.ReadInflated(this.singleByte, 0, 1) == -1)
            {
                return -1;
            }
            // Masking keeps the result in 0..255, so a byte can never be confused with the -1 end
            // marker.
            return (int)(this.singleByte[0] & 255);
        }

        public int ReadInflated(byte[] buffer, int offset, int count)
        {
            if (count == 0)
            {
                return 0;
            }
            this.zStream.nextOut = buffer;
            this.zStream.nextOutIndex = offset;
            this.zStream.availOut = count;
            int status;
            do
            {
                // Refill only after the codec has consumed all pending input.
                if (this.zStream.availIn == 0 && !this.endOfInput)
                {
                    this.zStream.nextInIndex = 0;
                    this.zStream.availIn = global::App.Files.ZlibSupport.ReadInput(this.sourceStream, this.inputBuffer, 0, this.bufferSize);
                    if (this.zStream.availIn == -1)
                    {
                        this.zStream.availIn = 0;
                        this.endOfInput = true;
                    }
                }
                if (this.isZlibWrapped)
                {
                    status = this.zStream.Deflate(this.bufferPosition);
                }
                else
                {
                    status = this.zStream.Inflate(this.bufferPosition);
                }
                // A -5 status after the source is exhausted ends the read with -1 instead of an
                // exception.
                if (this.endOfInput && status == -5)
                {
                    return -1;
                }
                if (status != 0 && status != 1)
                {
                    throw new InflateException((this.isZlibWrapped ? StringTable.HI() : StringTable.Hh()) + StringTable.Hi() + this.zStream.message);
                }
                // If the source is done and no bytes were written, report the end with -1.
                if (this.endOfInput && this.zStream.availOut == count)
                {
                    return -1;
                }
            }
            while (this.zStream.availOut == count && status == 0);
            return count - this.zStream.availOut;
        }

        /// <summary>
        /// Makes one read of at most 512 bytes, so it may skip fewer than count. For count 2000 it
        /// skips at most 512, and for count 0 it returns 0.
        /// </summary>
        public long SkipBytes(long count)
        {
            int chunk = 512;
            if (count < (long)chunk)
            {
                chunk = (int)count;
            }
            byte[] discard = new byte[chunk];
            return (long)this.ReadInflated(discard, 0, discard.Length);
        }

        public override void Close()
        {
            // Only the source stream is closed; the ZStream is left as it is.
            this.sourceStream.Close();
        }
    }
}
