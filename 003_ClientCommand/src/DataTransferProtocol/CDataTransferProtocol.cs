/*
 * Frames and parses the packets exchanged over a CConnection. For an outgoing packet, MakeHeader
 * reserves a 10-byte prefix, the caller appends data, and Send fills the prefix, appends a CRC-16
 * over prefix and data and writes the buffer. Receive reads the prefix field by field in the order
 * Send writes it, then reads the data plus CRC and checks CRC and version. When a failed read has
 * taken in at least a full prefix, Receive answers the peer with an error status. Send and Receive
 * share the sequence counters, the status byte and MakeBuffer, so each received packet overwrites
 * the one last built.
 */
using System;
using System.Threading;
using CRC;
using MakeBuffer;
using ApplicationLog;
using CConnection = App.Protocol.SocketChannel;

namespace DataTransferProtocol
{    
    public class CDataTransferProtocol
    {
        /// <summary>
        /// The prefix layout written by Send and read by Receive is: version (1), control (1),
        /// protocol type (1), command (2), command version (1), sequence (1), data length (2),
        /// status (1).
        /// </summary>
        private const ushort PROTOCOL_PREFIX_LEN = 10;
        /// <summary>
        /// This is the largest data length ReadLength accepts. With the prefix and the 2-byte CRC,
        /// a packet then needs at most 1036 bytes of the 1048-byte buffer.
        /// </summary>
        private const ushort PROTOCOL_MAX_LEN_DATA = 1024;
        /// <summary>
        /// Direction values passed to Send; RESPONSE equals bit 0 of the control byte as
        /// ReadControl extracts it.
        /// </summary>
        public const byte REQUEST = 0;
        public const byte RESPONSE = 1;
        CCRC16 Crc;
        CConnection FConnection;
        /// <summary>
        /// Incremented for each request sent and wraps from 255 to 0; a response instead reuses the
        /// sequence of the last packet received.
        /// </summary>
        byte SequenceToSend;
        byte SequenceToReceive;
        byte FProtocolTypeToSend;
        byte FProtocolTypeToReceive;
        byte FVersionOfCMD;
        ushort FCommand;
        /// <summary>
        /// Send writes this into prefix byte 9, and Receive replaces it with the peer's status or
        /// with a local error code.
        /// </summary>
        byte FStatusProtocol;
        byte FStatusData;
        ushort FLenData;
        ushort BytesReceived;
        public ushort TotalBytesReceived;
        ushort Version;
        byte FDirection;
        /// <summary>
        /// Set from bit 1 of the received control byte; when it is clear, the CRC is neither
        /// computed nor checked.
        /// </summary>
        bool FCRC;
        public CMakeBuffer MakeBuffer;
        
        public CDataTransferProtocol()
        {             
            try
            {
                MakeBuffer = new CMakeBuffer(1048);
                SequenceToSend = 0;
                SequenceToReceive = 0;
                VersionOfCMD = 1;
                Crc = new CCRC16();
            }
            catch (Exception e)
            {
                CApplicationLog.Write(e,false);
            }
        }        
        public byte VersionOfCMD
        {
            set
            {
                FVersionOfCMD = value;
            }
        }
        public byte ProtocolTypeToSend
        {
            get
            {
                return FProtocolTypeToSend;
            }
            set
            {
                FProtocolTypeToSend = value;
            }
        }
        public byte ProtocolTypeToReceive
        {
            get
            {
                return FProtocolTypeToReceive;
            }
            set
            {
                FProtocolTypeToReceive = value;
            }
        }
        public CConnection Connection
        {
            get
            {
                return FConnection;
            }
            set
            {
                FConnection = value;
            }
        }
        public ushort Command
        {
            get
            {
                return FCommand;                
            }       
        }
        public byte StatusProtocol
        {
            get
            {
                return FStatusProtocol;
            }
            set
            {
                FStatusProtocol = value;
            }
        }
        /// <summary>
        /// Moves the cursor to the first data byte, just past the prefix, without changing the
        /// buffer length.
        /// </summary>
        public void First()
        {
            MakeBuffer.Position = PROTOCOL_PREFIX_LEN;
        }
        public void SetStatusProtocol(byte Status)
        {
            FStatusProtocol = Status;            
        }
        /// <summary>
        /// Writes the status at the start of the data area through AddByte, which stores two bytes.
        /// On a buffer fresh from MakeHeader, the length goes from 10 to 12.
        /// </summary>
        public void SetStatusData(byte Status)
        {
            try
            { 
                First();                                                                           
                MakeBuffer.AddByte(Status);
                FStatusData = Status;
            }          
            catch (Exception e)
            {
                CApplicationLog.Write(e,false);
            }
        }
        /// <summary>
        /// Resets the buffer and reserves the prefix, leaving length and cursor at 10 so that data
        /// added next follows it. The prefix bytes themselves are filled only by Send.
        /// </summary>
        public void MakeHeader()
        {
            MakeBuffer.Clear();
            MakeBuffer.AddSizeAndMovePosition(PROTOCOL_PREFIX_LEN);            
        }
        private byte[] GetData()
        {
            return MakeBuffer.GetData();            
        }
        public ushort LenData
        {
            get
            {
                return FLenData;
            }
        }
        public void SetProtocolTypeToSend(byte ProtocolType)
        {
            ProtocolTypeToSend = ProtocolType;
        }                             
        /// <summary>
        /// Returns InvalidLength when the last received packet carried no data; otherwise returns
        /// the first data byte.
        /// </summary>
        public byte GetStatusData()
        {
            byte Result =  CDTPStatus.InvalidLength;
            try
            {
                First();
                if (LenData > 0)
                {
                    Result = MakeBuffer.GetNextByte();                    
                    FStatusData = Result;
                }                                               
            }
            catch (Exception e)
            {
                CApplicationLog.Write(e,false);
            }
            return Result;
        }        
        public void Send(ushort Command, byte Direction)
        {
            try
            {     
                // Send overwrites every prefix byte from 0 to 9, so a buffer prepared by
                // MakeHeader needs no other header setup. A control value of 2 sets the CRC bit
                // with direction REQUEST, and 3 sets it with direction RESPONSE.
                MakeBuffer.UpdateByte(0, 1, false);
                if (Direction == REQUEST)
                {
                    SequenceToSend++;
                    // Direcao do comando
                    MakeBuffer.UpdateByte(1, 2, false);
                }
                else
                {
                    SequenceToSend = SequenceToReceive;
                    // Direcao do comando
                    MakeBuffer.UpdateByte(1, 3, false);                    
                }
                MakeBuffer.UpdateByte(2, ProtocolTypeToSend, false);
                MakeBuffer.UpdateWord(3, Command, false);
                MakeBuffer.UpdateByte(5, 1, false);
                MakeBuffer.UpdateByte(6, SequenceToSend, false);
                // Comprimento dos Dados
                MakeBuffer.UpdateWord(7, (ushort)(MakeBuffer.GetLength() - PROTOCOL_PREFIX_LEN), false);
                MakeBuffer.UpdateByte(9, FStatusProtocol, false);
                // The CRC starts from 0 and covers prefix and data, and it is appended after them.
                // With ten data bytes, the packet sent is 10 + 10 + 2 = 22 bytes.
                Crc.Reset(0);
                Crc.Process(MakeBuffer.GetBuffer(),(ulong) MakeBuffer.GetLength());
                MakeBuffer.AddWord(Crc.Result());                                
                Connection.SendData(MakeBuffer.GetBuffer(), MakeBuffer.GetLength());                
            }
            catch (Exception e)
            {
                CApplicationLog.Write(e,false);
            }            
        }
        /// <summary>
        /// Reads one packet into MakeBuffer. The header readers run in wire order and stop at the
        /// first failure, and each one adds to TotalBytesReceived, which later decides whether an
        /// error reply is owed. Returns true only when length, CRC and version all check out.
        /// </summary>
        public bool Receive()
        {
            bool Result = false;
            try
            {               
                Crc.Reset(0);
                MakeBuffer.Clear();
                TotalBytesReceived = 0;
                Connection.TotalBytesReceived = 0;
                if (ReadVersion() && ReadControl() && ReadProtocolType() && ReadCMD() && ReadVersionOfCMD() && ReadSequence() &&
                    ReadLength() && ReadStatusProtocol())                                                               
                {
                    // Reads the data and the trailing CRC straight into the buffer after the
                    // prefix; for example, a LenData of 10 asks for 12 bytes.
                    Connection.ReadData(ref MakeBuffer.Buffer, MakeBuffer.Position, LenData + 2);
                    BytesReceived = Connection.TotalBytesReceived;
                    TotalBytesReceived += BytesReceived;
                    if ((LenData + 2) == BytesReceived )
                    {
                        MakeBuffer.AddSizeAndMovePosition((ushort)(LenData + 2));                       
                        // Runs the CRC over everything except the last two bytes, which hold the
                        // received CRC that CheckProtocol compares against.
                        if (FCRC)
                        {                      
                            Crc.Process(MakeBuffer.Buffer, (ulong)(MakeBuffer.GetLength() - 2));
                        }
                        if (CheckProtocol())
                        {
                            Result = true;
                        }                    
                    }
                    else
                    {
                        FStatusProtocol = CDTPStatus.InvalidLength;
                    }  
                }
                // Once a full prefix's worth of bytes has arrived, the peer gets a response with
                // no data. It carries the last read command and sequence, with the error status in
                // byte 9.
                if (!Result && TotalBytesReceived >= 10)
                {
                    MakeHeader();
                    SendResponse();
                }
                // This runs after the error reply, so a failure that triggered a reply also clears
                // the connection.
                if (!Result && TotalBytesReceived > 0)
                {
                    Connection.Clear();
                }
            }
            catch (Exception e)
            {
                CApplicationLog.Write(e,false);
            }
            return Result;
        }
        /// <summary>
        /// Each Read* helper reads its field at the cursor into the buffer, then moves length and
        /// cursor past it. False means fewer bytes arrived than asked; ReadLength also fails on an
        /// oversize length.
        /// </summary>
        private bool ReadVersion()
        {
            bool Result = false;
            try
            {
                Connection.ReadData(ref MakeBuffer.Buffer, MakeBuffer.Position, 1);
                BytesReceived = Connection.TotalBytesReceived;
                TotalBytesReceived += BytesReceived;
                if (BytesReceived == 1)
                {                    
                    Version = MakeBuffer.GetByte();               
                    MakeBuffer.AddSizeAndMovePosition(1);
                    Result = true;
                }
            }
            catch (Exception e)
            {
                CApplicationLog.Write(e, false);
            }
            return Result;
        }
        private bool ReadStatusProtocol()
        {
            bool Result = false;
            try
            {
                Connection.ReadData(ref MakeBuffer.Buffer, MakeBuffer.Position, 1);
                BytesReceived = Connection.TotalBytesReceived;
                TotalBytesReceived += BytesReceived;
                if (BytesReceived == 1)
                {
                    FStatusProtocol = MakeBuffer.GetByte();
                    MakeBuffer.AddSizeAndMovePosition(1);
                    Result = true;
                }
            }
            catch (Exception e)
            {
                CApplicationLog.Write(e, false);
            }
            return Result;
        }
        /// <summary>
        /// Bit 0 gives the direction and bit 1 the CRC flag; for example, a control byte of 3 means
        /// RESPONSE with CRC.
        /// </summary>
        private bool ReadControl()
        {
            bool Result = false;
            try
            {
                Connection.ReadData(ref MakeBuffer.Buffer, MakeBuffer.Position, 1);
                BytesReceived = Connection.TotalBytesReceived;
                TotalBytesReceived += BytesReceived;
                if (BytesReceived == 1)
                {
                    byte Temp = MakeBuffer.GetByte();
                    FDirection = (byte)(Temp & 0x01);                    
                    FCRC = (Temp & 2) > 0;                    
                    MakeBuffer.AddSizeAndMovePosition(1);
                    Result = true;
                }
            }
            catch (Exception e)
            {
                CApplicationLog.Write(e, false);
            }
            return Result;
        }
        public int GetCommand()
        {            
            return Command;
        }        
        private bool ReadProtocolType()
        {
            bool Result = false;
            try
            {
                Connection.ReadData(ref MakeBuffer.Buffer, MakeBuffer.Position, 1);
                BytesReceived = Connection.TotalBytesReceived;
                TotalBytesReceived += BytesReceived;
                if (BytesReceived == 1)
                {                    
                    ProtocolTypeToReceive = MakeBuffer.GetByte();
                    MakeBuffer.AddSizeAndMovePosition(1);
                    Result = true;
                }
            }
            catch (Exception e)
            {
                CApplicationLog.Write(e, false);
            }
            return Result;
        }        
        private bool ReadCMD()
        {
            bool Result = false;
            try
            {
                Connection.ReadData(ref MakeBuffer.Buffer, MakeBuffer.Position, 2);
                BytesReceived = Connection.TotalBytesReceived;
                TotalBytesReceived += BytesReceived;
                if (BytesReceived == 2)
                {
                    FCommand = MakeBuffer.GetWord();                    
                    MakeBuffer.AddSizeAndMovePosition(2);
                    Result = true;
                }
            }
            catch (Exception e)
            {
                CApplicationLog.Write(e, false);
            }
            return Result;
        }
        private bool ReadSequence()
        {
            bool Result = false;
            try
            {
                Connection.ReadData(ref MakeBuffer.Buffer, MakeBuffer.Position, 1);
                BytesReceived = Connection.TotalBytesReceived;
                TotalBytesReceived += BytesReceived;
                if (BytesReceived == 1)
                {
                    SequenceToReceive = MakeBuffer.GetByte();
                    MakeBuffer.AddSizeAndMovePosition(1);                    
                    Result = true;
                }
            }
            catch (Exception e)
            {
                CApplicationLog.Write(e, false);
            }
            return Result;
        }
        /// <summary>
        /// Rejects lengths over 1024 with MaxDataLength and a short read with Timeout. The header
        /// readers before this one set no status when they fail.
        /// </summary>
        private bool ReadLength()
        {
            bool Result = false;
            try
            {
                Connection.ReadData(ref MakeBuffer.Buffer, MakeBuffer.Position, 2);
                BytesReceived = Connection.TotalBytesReceived;
                TotalBytesReceived += BytesReceived;
                if (BytesReceived == 2)
                {
                    FLenData = MakeBuffer.GetWord();                    
                    MakeBuffer.AddSizeAndMovePosition(2);
                    if (FLenData <=  PROTOCOL_MAX_LEN_DATA)
                    {
                        Result = true;
                    }
                    else
                    {
                        FStatusProtocol = CDTPStatus.MaxDataLength;
                    }
                }
                else
                {
                    FStatusProtocol = CDTPStatus.Timeout;
                }
            }
            catch (Exception e)
            {
                CApplicationLog.Write(e, false);
            }
            return Result;
        }
        private bool ReadVersionOfCMD()
        {
            bool Result = false;
            try
            {
                Connection.ReadData(ref MakeBuffer.Buffer, MakeBuffer.Position, 1);
                BytesReceived = Connection.TotalBytesReceived;
                TotalBytesReceived += BytesReceived;
                if (BytesReceived == 1)
                {
                    VersionOfCMD = MakeBuffer.GetByte();
                    MakeBuffer.AddSizeAndMovePosition(1);
                    Result = true;
                }
            }
            catch (Exception e)
            {
                CApplicationLog.Write(e, false);
            }
            return Result;
        }
        /// <summary>
        /// Echoes the last received command with direction RESPONSE. Receive calls MakeHeader
        /// first, so its error reply carries no data.
        /// </summary>
        public void SendResponse()
        {
            Send(Command, RESPONSE);
        }
        /// <summary>
        /// Checks the CRC first and the version only if the CRC passed, so a packet with both wrong
        /// reports InvalidCRC.
        /// </summary>
        private bool CheckProtocol()
        {
            try
            {
                FStatusProtocol = CDTPStatus.OK;
                if (FCRC)
                {
                    // Reads the received CRC from the last two bytes with GetWord, which reverses
                    // them back from the order AddWord used in Send.
                    if (Crc.Result() != MakeBuffer.GetWord((ushort)(MakeBuffer.GetLength() - 2)))
                    {
                        FStatusProtocol = CDTPStatus.InvalidCRC;
                    }
                }                
                if ( FStatusProtocol == CDTPStatus.OK)
                {
                    if (Version != 1)
                    {
                        FStatusProtocol = CDTPStatus.InvalidVersionProtocol;
                    }      
                }
            }
            catch (Exception e)
            {
                CApplicationLog.Write(e, false);
            }
            return FStatusProtocol == CDTPStatus.OK;
        }
        /// <summary>
        /// Closes the socket that CClientCommand.Open placed on the connection.
        /// </summary>
        public void Close()
        {
            Connection.Socket.Close();
        }
    }
}
