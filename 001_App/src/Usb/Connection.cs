using System;
using System.IO;
using System.Threading;

using App.Messages;
using App.Protocol;
using App.Remote;
using App.Settings;

namespace App.Usb
{
    /// <summary>
    /// One end of the control protocol over a CommandPacket, in the frames of ClientCommand's
    /// CDataTransferProtocol: a 10-byte header (version 1, control, protocol type, command,
    /// command version, sequence, data length, status), up to 1024 data bytes, then the CRC16
    /// (CCRC16, seed 0) of header and data. Words are big-endian, as CMakeBuffer writes them. The
    /// first data byte of a reply is its result code. One buffer holds the frame last received
    /// and the one being built; ProcessCommand answers a request, and Start runs that on a thread
    /// of its own until the link closes.
    /// </summary>
    public class Connection : IRemoteSink
    {
        /// <summary>
        /// Told when a started connection begins to serve and when its link is gone.
        /// </summary>
        public interface IConnectionHandler
        {
            void HandleSessionChanged(object terminal);
            void HandleSessionClosed(object terminal);
        }

        private const int HeaderSize = 10;
        private const int MaxDataSize = 1024;
        private const ushort Authentic = 3;
        private const ushort EndSession = 1;

        private byte[] buffer = new byte[HeaderSize + MaxDataSize + 2];
        private int length;
        private int position = HeaderSize;
        private CommandPacket link;
        protected IConnectionHandler handler;
        /// <summary>
        /// Ends the thread of Start after the current request, without closing the link.
        /// </summary>
        protected bool stopListening;
        private Sequence jobType;
        private ushort command;
        private byte version = 1;
        private byte sequence;
        private bool response;
        private ProtocolError error;

        public Connection()
        {
        }

        public Connection(IConnectionHandler handler)
        {
            this.handler = handler;
        }

        public IConnectionHandler Handler
        {
            get { return this.handler; }
            set { this.handler = value; }
        }

        /// <summary>
        /// The protocol type sent, and that of the frame last received.
        /// </summary>
        public Sequence JobType
        {
            get { return this.jobType; }
            set { this.jobType = value; }
        }

        public ushort CommandCode
        {
            get { return this.command; }
            set { this.command = value; }
        }

        /// <summary>
        /// The status of the last frame: this end's check of it, or the status the peer put in its
        /// reply. A reply carries it back.
        /// </summary>
        public ProtocolError Error
        {
            get { return this.error; }
            set { this.error = value; }
        }

        public void SetVersion(byte value)
        {
            this.version = value;
        }

        public CommandPacket GetConnection()
        {
            return this.link;
        }

        public void SetConnection(CommandPacket value)
        {
            this.link = value;
        }

        /// <summary>
        /// Starts a new data part; what is written next goes after the header.
        /// </summary>
        public void ResetBuffer()
        {
            this.length = 0;
            this.position = HeaderSize;
        }

        /// <summary>
        /// Starts a reply's data with its result code.
        /// </summary>
        public void SetResultCode(byte value)
        {
            this.ResetBuffer();
            this.Write(value);
        }

        public byte GetResultCode()
        {
            return this.length > 0 ? this.buffer[HeaderSize] : (byte)0xFF;
        }

        /// <summary>
        /// The number of data bytes received or written.
        /// </summary>
        public uint GetLength()
        {
            return (uint)this.length;
        }

        /// <summary>
        /// Overwrites a word already written, at its place in the frame (the header counts).
        /// </summary>
        public void WriteAt(ushort value, uint offset)
        {
            this.buffer[offset] = (byte)(value >> 8);
            this.buffer[offset + 1] = (byte)value;
        }

        /// <summary>
        /// Sends the data written as a request and waits for the reply; true when it came back with
        /// status Success.
        /// </summary>
        public bool SendCommand(ushort command)
        {
            this.command = command;
            if (!this.Send(false))
            {
                this.error = ProtocolError.TransmitError;
                return false;
            }
            return this.Receive() && this.response;
        }

        /// <summary>
        /// Answers the request last received with the data written and the status in Error.
        /// </summary>
        public void SendReply()
        {
            this.Send(true);
        }

        private bool Send(bool reply)
        {
            this.buffer[0] = 1;
            this.buffer[1] = (byte)(reply ? 3 : 2);
            this.buffer[2] = (byte)this.jobType;
            this.WriteAt(this.command, 3);
            this.buffer[5] = this.version;
            this.buffer[6] = reply ? this.sequence : ++this.sequence;
            this.WriteAt((ushort)this.length, 7);
            this.buffer[9] = reply ? (byte)this.error : (byte)0;
            this.WriteAt(this.Crc(HeaderSize + this.length), (uint)(HeaderSize + this.length));
            return this.link.WriteBytes(this.buffer, 0, HeaderSize + this.length + 2);
        }

        /// <summary>
        /// Reads one frame. A frame that fails the checks (length, CRC, version) after a whole
        /// header is answered with the error as its status, as CDataTransferProtocol does; no data
        /// at all gives NoData, part of a header ReceiveError.
        /// </summary>
        public bool Receive()
        {
            this.ResetBuffer();
            int count = 0;
            int size = 0;
            bool whole = false;
            try
            {
                count = this.link.ReadBytes(this.buffer, 0, HeaderSize);
                size = this.buffer[7] << 8 | this.buffer[8];
                whole = count == HeaderSize && size <= MaxDataSize && this.link.ReadBytes(this.buffer, HeaderSize, size + 2) == size + 2;
            }
            catch (Exception)
            {
            }
            if (count < HeaderSize)
            {
                this.error = count <= 0 ? ProtocolError.NoData : ProtocolError.ReceiveError;
                return false;
            }
            this.response = (this.buffer[1] & 1) != 0;
            this.jobType = (Sequence)this.buffer[2];
            this.command = (ushort)(this.buffer[3] << 8 | this.buffer[4]);
            this.sequence = this.buffer[6];
            if (!whole)
            {
                this.error = ProtocolError.InvalidDataSize;
            }
            else if ((this.buffer[1] & 2) != 0 && this.Crc(HeaderSize + size) != (this.buffer[HeaderSize + size] << 8 | this.buffer[HeaderSize + size + 1]))
            {
                this.error = ProtocolError.CrcError;
            }
            else if (this.buffer[0] != 1)
            {
                this.error = ProtocolError.InvalidVersion;
            }
            else
            {
                this.length = size;
                this.position = HeaderSize + (this.response && size > 0 ? 1 : 0);
                this.error = (ProtocolError)this.buffer[9];
                return this.error == ProtocolError.Success;
            }
            this.SendReply();
            return false;
        }

        private ushort Crc(int count)
        {
            CRC.CCRC16 crc = new CRC.CCRC16();
            crc.Reset(0);
            crc.Process(this.buffer, (ulong)count);
            return crc.Result();
        }

        /// <summary>
        /// Answers the generic requests: Authentic (version, user code, password) is accepted,
        /// EndSession closes the link after the reply; any other command is refused with
        /// InvalidCommand.
        /// </summary>
        public virtual bool ProcessCommand()
        {
            switch (this.command)
            {
                case Authentic:
                case EndSession:
                    this.SetResultCode(0);
                    this.SendReply();
                    if (this.command == EndSession)
                    {
                        this.link.Closed();
                    }
                    return true;
                default:
                    this.ResetBuffer();
                    this.error = ProtocolError.InvalidCommand;
                    this.SendReply();
                    return false;
            }
        }

        /// <summary>
        /// Whether a started connection waits on when a read times out with no data; by default it
        /// ends and closes the link.
        /// </summary>
        public virtual bool KeepAlive()
        {
            return false;
        }

        /// <summary>
        /// Client side of the handshake: sends Authentic in this connection's protocol type.
        /// </summary>
        public bool Login(ushort version, uint user, uint password)
        {
            this.ResetBuffer();
            this.Write(version);
            this.Write(user);
            this.Write(password);
            return this.SendCommand(Authentic) && this.GetResultCode() == 0;
        }

        public bool Logout()
        {
            this.ResetBuffer();
            return this.SendCommand(EndSession);
        }

        public bool Start()
        {
            this.stopListening = false;
            Thread thread = new Thread(new ThreadStart(this.Listen));
            thread.IsBackground = true;
            thread.Start();
            return thread.IsAlive;
        }

        public void Stop()
        {
            this.stopListening = true;
        }

        private void Listen()
        {
            try
            {
                if (this.handler != null)
                {
                    this.handler.HandleSessionChanged(this);
                }
                while (!this.stopListening && this.link.IsReady())
                {
                    if (this.Receive())
                    {
                        if (!this.response)
                        {
                            this.ProcessCommand();
                        }
                    }
                    else if (this.error == ProtocolError.NoData && !this.KeepAlive())
                    {
                        break;
                    }
                }
                if (!this.stopListening)
                {
                    this.link.Closed();
                    if (this.handler != null)
                    {
                        this.handler.HandleSessionClosed(this);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        #region IRemoteSink

        public uint Position()
        {
            return (uint)(this.position - HeaderSize);
        }

        public void SetPosition(uint value)
        {
            this.position = HeaderSize + (int)value;
        }

        public void Write(bool value)
        {
            this.Write((byte)(value ? 1 : 0));
        }

        public void Write(byte value)
        {
            if (this.length >= MaxDataSize)
            {
                throw new InternalBufferOverflowException();
            }
            this.buffer[HeaderSize + this.length++] = value;
        }

        public void Write(ushort value)
        {
            this.Write((byte)(value >> 8));
            this.Write((byte)value);
        }

        public void Write(uint value)
        {
            this.Write((ushort)(value >> 16));
            this.Write((ushort)value);
        }

        public void Write(ulong value)
        {
            this.Write((uint)(value >> 32));
            this.Write((uint)value);
        }

        public void Write(byte[] value, int count)
        {
            this.Write(value, 0, count);
        }

        public void Write(byte[] value, int index, int count)
        {
            for (int i = 0; i < count; i++)
            {
                this.Write(value[index + i]);
            }
        }

        /// <summary>
        /// One byte per character, then a zero; CMakeBuffer.GetNextString reads it back.
        /// </summary>
        public void Write(string value)
        {
            if (value != null)
            {
                foreach (char c in value)
                {
                    this.Write((byte)c);
                }
            }
            this.Write((byte)0);
        }

        public void Write(DateTime value)
        {
            this.Write(TimeConverter.ToUInt32(value));
        }

        public void Write(TimeSpan value)
        {
            this.Write((ulong)value.TotalMilliseconds);
        }

        public void Write(FirmwareVersion value)
        {
            this.Write(value.GetMajor());
            this.Write(value.GetMinor());
            this.Write(value.GetBuild());
            this.Write(value.GetRevision());
        }

        public bool ReadBoolean()
        {
            return this.ReadByte() != 0;
        }

        public byte ReadByte()
        {
            if (this.position >= HeaderSize + this.length)
            {
                throw new EndOfStreamException();
            }
            return this.buffer[this.position++];
        }

        public ushort ReadUInt16()
        {
            return (ushort)(this.ReadByte() << 8 | this.ReadByte());
        }

        public uint ReadUInt32()
        {
            return (uint)this.ReadUInt16() << 16 | this.ReadUInt16();
        }

        public ulong ReadUInt64()
        {
            return (ulong)this.ReadUInt32() << 32 | this.ReadUInt32();
        }

        public byte[] ReadBytes(int count)
        {
            byte[] value = new byte[count];
            for (int i = 0; i < count; i++)
            {
                value[i] = this.ReadByte();
            }
            return value;
        }

        public byte[] ReadByteArray()
        {
            return this.ReadBytes(this.ReadUInt16());
        }

        /// <summary>
        /// Reads up to a zero byte or the end of the data.
        /// </summary>
        public string ReadString()
        {
            string value = "";
            while (this.position < HeaderSize + this.length)
            {
                byte b = this.buffer[this.position++];
                if (b == 0)
                {
                    break;
                }
                value += Convert.ToChar(b);
            }
            return value;
        }

        public DateTime ReadDateTime()
        {
            return TimeConverter.ToDateTime(this.ReadUInt32());
        }

        public TimeSpan ReadTimeSpan()
        {
            return TimeSpan.FromMilliseconds(this.ReadUInt64());
        }

        public FirmwareVersion ReadVersion()
        {
            return new FirmwareVersion(this.ReadByte(), this.ReadByte(), this.ReadByte(), this.ReadByte());
        }

        public Stream Stream()
        {
            return new MemoryStream(this.buffer, HeaderSize, this.length, false);
        }

        public byte[] ToArray()
        {
            byte[] value = new byte[this.length];
            Array.Copy(this.buffer, HeaderSize, value, 0, this.length);
            return value;
        }

        #endregion
    }
}
