/*
 * Serializes typed values into a byte stream, keeps a running checksum over them, and reads the
 * same encodings back. Each typed Write call breaks its value into bytes and sends them through
 * Write(byte), which appends at the stream's current position, counts the byte and folds it into
 * Crc. AppendChecksum closes a frame with the complemented checksum, and Validate checks a whole
 * buffered frame against that trailer. The Read methods walk the stream from its current position,
 * so callers must seek (ReplaceContent rewinds to 0) before decoding.
 */
using System;
using System.Text;
using System.IO;
using System.Net;

namespace App.Usb
{
    using App.Remote;
    using App.Resources2;
    using App.Protocol;
    using App.Settings;

    public class FrameWriter : IRemoteSink
    {

        #region Fields, Constructors, Destructors

        public const int MaxChunkSize = 256;

        /// <summary>
        /// Writes land at this stream's current position, so reading or seeking between writes
        /// changes where later bytes go.
        /// </summary>
        protected Stream BaseStream; 
        /// <summary>
        /// Counts bytes written or loaded, not the stream's length; ReadAll sizes its buffer from
        /// this value, while ToArray uses the stream length.
        /// </summary>
        protected int ByteCount;

        /// <summary>
        /// Running checksum over every byte sent through Write(byte). It starts from Checksum.Seed
        /// and returns to it on Reset.
        /// </summary>
        protected ushort Crc;

        [System.Runtime.CompilerServices.SpecialName]
        public Stream Stream()
        {
            return (this.BaseStream);
        }

        [System.Runtime.CompilerServices.SpecialName]
        public uint Position()
        {
            return (uint)BaseStream.Position;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetPosition(uint position)
        {
            this.BaseStream.Position = (long)position;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public Stream GetUnderlyingStream()
        {
            return this.BaseStream;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetStream(Stream stream)
        {
            this.BaseStream = stream;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public byte[] ReadAll()
        {
            // The buffer has ByteCount bytes. Afterwards the stream position is left after the
            // bytes read, not rewound.
            byte[] buffer = new byte[this.GetByteCount()];
            this.BaseStream.Seek(0L, SeekOrigin.Begin);
            this.BaseStream.Read(buffer, 0, buffer.Length);
            return buffer;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public  void ReplaceContent(byte[] content)
        {
            // Overwrites from offset 0 without truncating, so bytes past content.Length remain in
            // the stream; only ByteCount reflects the new size.
            this.BaseStream.Seek(0L, SeekOrigin.Begin);
            this.BaseStream.Write(content, 0, content.Length);
            this.BaseStream.Seek(0L, SeekOrigin.Begin);
            this.ByteCount = content.Length;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public int GetByteCount()
        {
            return this.ByteCount;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetByteCount(int count)
        {
            this.ByteCount = count;
        }

        public FrameWriter(Stream stream)
        {
            this.BaseStream = stream;
            // An existing stream is treated as already holding ByteCount bytes, but its checksum
            // starts fresh and its position is not moved.
            this.ByteCount = (int)stream.Length;
            this.Crc = Checksum.Seed;
        }

        public FrameWriter()
        {
            this.BaseStream = new MemoryStream();
            // Reset truncates the new stream and seeds the checksum, giving the same start state
            // as the stream constructor.
            this.Reset();
        }

        ~FrameWriter()
        {

        }

        #endregion

        #region Add methods

        /// <summary>
        /// Stream failures are swallowed and reported as false, so a failed byte is neither counted
        /// nor added to the checksum.
        /// </summary>
        protected virtual bool TryWriteByte(byte db)
        {
            try
            {
                this.BaseStream.WriteByte(db);
                this.ByteCount++;
                return true;
            }
            catch (Exception)
            {
                return false;
            }        
        }

        public bool WriteObjects(object[] o)
        {
            bool flag = true;
            if (o != null)
            {
                // Each element is dispatched on its runtime type. Any type not listed throws, and
                // bytes already written for earlier elements remain.
                for (int i = 0; (i < o.Length) && (flag != false); i++)
                {

                    if (o[i] is byte)
                    {
                        this.Write((byte)o[i]);
                    }
                    else if (o[i] is byte[])
                    {
                        // Raw arrays are written without a length prefix, unlike what
                        // ReadByteArray expects.
                        this.WriteArray((byte[])o[i]);
                    }
                    else if (o[i] is ushort)
                    {
                        this.Write((ushort)o[i]);
                    }
                    else if (o[i] is uint)
                    {
                        this.Write((uint)o[i]);
                    }
                    else if (o[i] is DateTime)
                    {
                        this.Write((DateTime)o[i]);
                    }
                    else if (o[i] is string)
                    {
                        this.Write((string)o[i]);
                    }
                    else if (o[i] is IPAddress)
                    {
                        this.WriteIPAddress((System.Net.IPAddress)o[i]);
                    }
                    else
                    {
                        throw new Exception(StringTable.CachedString723());
                    }
                }
            }
            return flag;
        }

        public void Write(bool o)
        {
            this.Write((byte)(o ? 1 : 0));
        }

        public virtual void Write(byte db)
        {
            if (this.TryWriteByte(db))
            {
                // Only bytes that reached the stream change the checksum, which keeps Crc in step
                // with the stored data.
                this.Crc = Checksum.Update(this.Crc, db);
            }
        }

        public void Write(ushort us)
        {
            // BitConverter uses the machine's byte order. On a little-endian machine 0x1234 is
            // written as 0x34 then 0x12.
            byte[] tb = BitConverter.GetBytes(us);
            this.Write(tb, 0, tb.Length);
        }

        public void Write(uint ui)
        {
            byte[] tb = BitConverter.GetBytes(ui);

            this.Write(tb, 0, tb.Length);
        }

        public void Write(ulong ui)
        {

            byte[] tb = BitConverter.GetBytes(ui);


            this.Write(tb, 0, tb.Length);
        }

        public void Write(byte[] tb, int len)
        {
            this.WriteRange(tb, 0, len);
        }

        public void WriteRange(byte[] tb, int si, int len)
        {
            // Writes tb[si] through tb[si+len-1] one byte at a time, so each byte is checksummed.
            // This behaves the same as the three-argument Write overload below.
            for (int i = 0; i < len; i++)
            {
                this.Write(tb[si + i]);
            }
        }

        public void Write(byte[] tb, int si, int len)
        {
            for (int i = 0; i < len; i++)
            {
                this.Write(tb[si + i]);
            }
        }

        public void Write(string stre)
        {
            if (stre != null)
            {
                // Encodes with the named encoding but writes stre.Length bytes of the result, then
                // a single 0 byte terminator. A null string becomes just the terminator.
                this.Write(Encoding.GetEncoding(StringTable.CachedString724()).GetBytes(stre), 0, stre.Length);
            }
            this.Write((byte)0);
        }

        public void Write(DateTime dt)
        {
            // Dates are stored as the 4-byte value TimeConverter produces, and ReadDateTime
            // reverses this.
            this.Write(TimeConverter.ToUInt32(dt));
        }

        public void Write(TimeSpan ts)
        {
            // Whole milliseconds as an 8-byte value; fractional milliseconds are dropped.
            this.Write((ulong)ts.TotalMilliseconds);
        }

        public void Write(FirmwareVersion version)
        {
            this.Write(version.GetMajor());
            this.Write(version.GetMinor());
            this.Write(version.GetBuild());
            this.Write(version.GetRevision());
        }       

        public void WriteIPAddress(System.Net.IPAddress ip)
        {
            // Stored as its text form with a 0 terminator, and ReadIPAddress parses it back.
            this.Write(ip.ToString());
        }

        public virtual void WriteArray(byte[] tb)
        {
            this.Write(tb, 0, tb.Length);
        }
            
        #endregion

        #region Get methods

        public bool ReadBoolean()
        {
            return (this.ReadByte() != 0);
        }

        public byte ReadByte() 
        {
            // Reading at or past the end throws EndOfStreamException, rather than returning the
            // stream's -1 sentinel cast to a byte.
            if (this.BaseStream.Position >= this.BaseStream.Length)
                throw new EndOfStreamException();
            return (byte)this.BaseStream.ReadByte();
        }

        public ushort ReadUInt16()
        {
            return BitConverter.ToUInt16(this.ReadBytes(2),0);
        }

        public uint ReadUInt32()
        {
            return BitConverter.ToUInt32(this.ReadBytes(4), 0);
        }

        public ulong ReadUInt64()
        {
            return BitConverter.ToUInt64(this.ReadBytes(8),0);
        }

        public byte[] ReadBytes(int len)
        {
            try
            {
                // If the stream ends partway through, the whole result is null, and the bytes
                // already consumed stay consumed.
                byte[] tb = new byte[len];
                for (int i = 0; i < len; i++)
                {
                    tb[i] = this.ReadByte();
                }
                return tb;
            }
            catch
            {
                return null;
            }            
        }

        public byte[] ReadByteArray()
        {
            // Expects a 2-byte length prefix followed by that many bytes.
            ushort rf = this.ReadUInt16();
            return ReadBytes(rf);
        }

        public string ReadString()
        {
            string result = StringTable.GetString11();
            //special one: want traversing to the end 
            //(special in handling the case of 'just added string' != end of stream)
            try
            {        
                byte b;
                do
                {
                    b = this.ReadByte();
                    if (b == 0)
                        break;
                    // Each byte becomes one char directly, so only single-byte characters
                    // round-trip as written.
                    result = result + Convert.ToChar(b);
                }
                while (b != 0);
            }
            catch (EndOfStreamException)
            {
            }
            catch (Exception)
            {
                // A stream that runs out before the terminator still returns the characters
                // gathered so far. Any other failure discards them.
                result = StringTable.GetString11();
            }
            return result;
        }

        public DateTime ReadDateTime()
        {
            return TimeConverter.ToDateTime(ReadUInt32());
        }

        public TimeSpan ReadTimeSpan()
        {
            return TimeSpan.FromMilliseconds(ReadUInt64());
        }

        public FirmwareVersion ReadVersion()
        {
            // C# evaluates arguments left to right, so the four bytes reach the constructor in
            // stream order.
            return new FirmwareVersion(this.ReadByte(), this.ReadByte(), this.ReadByte(), this.ReadByte());
        }

        public System.Net.IPAddress ReadIPAddress()
        {
            return System.Net.IPAddress.Parse(ReadString());
        }
           
        #endregion

        #region Checksum methods

        public virtual int AppendChecksum()
        {
            // The complemented checksum is written low byte first via TryWriteByte, so the trailer
            // itself is not folded into Crc. For example, Crc 0x1234 gives 0xEDCB, written as 0xCB
            // then 0xED.
            ushort crc = (ushort)~Crc;
            TryWriteByte((byte)crc);
            TryWriteByte((byte)(crc >> 8));
            BaseStream.Flush();            
            return GetByteCount();
        }

        public virtual bool Validate()
        {            
            bool flag;
            int len = 0;
            try
            {              
                // The buffer is read before the empty check, so an empty writer still seeks and
                // reads zero bytes before failing.
                byte[] buffer = ReadAll();
                if (GetByteCount() <= 0)
                    throw new System.Exception(StringTable.CachedString725());
                // CheckBlock returns either the full length or 0, so a nonzero len always equals
                // GetByteCount here.
                len = CheckBlock(ref buffer, GetByteCount());
                if (len <= 0)
                    throw new System.Exception(StringTable.CachedString726());
                // Writing the buffer back rewinds the stream to 0, leaving it ready for the Read
                // methods to decode from the start.
                ReplaceContent(buffer);
                ByteCount = len;
                flag = true;
            }
            catch (Exception)
            {
                flag = false;
            }
            return flag;
        }

        public virtual void Reset()
        {
            // Truncates the stream so the next frame starts empty. The position stays where it was
            // if the stream keeps it past the new length.
            BaseStream.SetLength(0);
            ByteCount = 0;  
            Crc = Checksum.Seed;
        }

        public virtual int CheckBlock(ref byte[] block, int i)
        {
            bool flag;
            // Blocks shorter than 3 bytes are not checked and always pass. Longer ones pass only
            // when the checksum over all i bytes, trailer included, equals 45057.
            if (i >= 3)
            {
                flag = Checksum.Compute(Checksum.Seed, block, i) == 45057;
            }
            else
            {
                flag = true;
            }

            if (flag == false)
                return 0;
            return i;
        }

        public void SaveToFile(string path)
        {
            File.WriteAllBytes(path, ReadAll());
        }

        public byte[] ToArray()
        {
            // Copies the whole stream length regardless of ByteCount, and leaves the position at
            // the end.
            byte[] b = new byte[BaseStream.Length];
            BaseStream.Seek(0, SeekOrigin.Begin);
            BaseStream.Read(b, 0, (int)BaseStream.Length);
            return b;
        }        

        #endregion
                
    }
}
