/*
 * Keeps a fixed-size byte array with a cursor and a content length, used to build outgoing packets
 * and to hold incoming ones. Add methods copy at the cursor and move both cursor and length
 * forward, GetNext methods read at the cursor and advance it, and Update methods write at fixed
 * indexes without moving either. Multi-byte values are stored in the reverse of BitConverter's
 * host order and reversed again on reading, which on a little-endian host means most significant
 * byte first. OffsetData shifts only those Update calls that ask for it, plus the start of
 * GetData.
 */
using System;
using System.Text;
using System.Data.Common;

namespace MakeBuffer
{        
        public class CMakeBuffer
        {
            // Buffer onde eh montada a solicitacao
            public byte[] Buffer;
        
            // Posicao atual do buffer
            private ushort FPosition;
            // Tamanho do buffer
            private ushort FLength;
            // Deslocamento dos dados no buffer
            private ushort OffsetData;
         
            
            public CMakeBuffer(ushort Length)
            {                                                            
                FPosition = 0;
                FLength = 0;
                Buffer = new byte[Length];
                OffsetData = 0;                
            }
            ~CMakeBuffer()
            {
                
            }
            /// <summary>
            /// Only cursor and length are reset; old bytes stay in Buffer until overwritten.
            /// </summary>
            public void Clear()
            {                
                FPosition = 0;
                FLength = 0;
            }
            public void First()
            {
                FPosition = 0;
            }
            public ushort Position
            {
                get
                {
                    return FPosition;
                }
                set
                {
                    FPosition = value;
                }

            }
            private void SetPosition(ushort Position)
            {
                FPosition = Position;
            }
            public byte GetByte()
            {
                return Buffer[FPosition];
            }
            public ushort GetWord()
            {
                return GetWord(FPosition);
            }
            public ushort GetWord(ushort Pos)
            {                
                return BitConverter.ToUInt16(GetDataInPos(Pos,2), 0);
            }
            public byte[] GetNextCurrentData(ushort Length)
            {                                                
                byte[] Result = GetDataInPos(FPosition,Length);
                FPosition += Length;
                return Result;
            }
            /// <summary>
            /// Copies Length bytes starting at SourceIndex and reverses them, so BitConverter
            /// rebuilds the value written by Add or UpdateWord. On a little-endian host, the bytes
            /// 0x01 0x02 give 0x0102.
            /// </summary>
            public byte[] GetDataInPos(int SourceIndex,ushort Length)
            {
                byte[] Buff = new byte[Length];
                Array.Copy(Buffer, SourceIndex,Buff,0, Length);
                Array.Reverse(Buff);
                return Buff;
            }
            public long GetNextLong()
            {
                return BitConverter.ToInt64(GetNextCurrentData(8),0);                
            }
            public byte GetNextByte()
            {
                return Buffer[FPosition++];
            }
            public void UpdateByte(ushort Pos, byte Value,bool WithOffsetData)
            {
                if (WithOffsetData)
                {
                    Pos += OffsetData;
                }
                Buffer[Pos] = Value;
            }
            /// <summary>
            /// Stores Buff[1] before Buff[0], the same order Add(ushort) produces, and leaves
            /// cursor and length untouched.
            /// </summary>
            public void UpdateWord(ushort Pos, ushort Value, bool WithOffsetData)
            {
                byte[] Buff = BitConverter.GetBytes(Value);
                if (WithOffsetData)
                {
                    Pos += OffsetData;
                }
                Buffer[Pos] = Buff[1];
                Buffer[Pos + 1] = Buff[0];                
            }
            public void AddWord(ushort Value)
            {
                Add(Value);
            }
            public void Add(ushort Value)
            {
                byte[] Number = BitConverter.GetBytes(Value);
                Array.Reverse(Number);
                Add(Number);
            }
            /// <summary>
            /// Length grows by the bytes written even when the cursor sits inside existing content.
            /// Array.Copy throws when the write runs past the end of the array.
            /// </summary>
            protected void Add(byte[] Value)
            {
                Array.Copy(Value, 0, Buffer, FPosition, Value.Length);
                FPosition += (ushort)Value.Length;
                FLength += (ushort)Value.Length;
            }
            public void AddDWord(uint Value)
            {
                Add(Value);
            }
            public void Add(uint Value)
            {
                byte[] Number = BitConverter.GetBytes(Value);                
                Array.Reverse(Number);
                Add(Number);                
            }
            public void AddByte(byte Value)
            {
                Add(Value);
            }
            /// <summary>
            /// Widens the byte to a short, so two bytes are stored: 5 becomes 0x00 0x05 and the
            /// length grows by 2.
            /// </summary>
            public void Add(byte Value)
            {
                byte[] Number = BitConverter.GetBytes((short)Value);
                Array.Reverse(Number);
                Add(Number);
            }
            public ushort GetNextWord()
            {
                return BitConverter.ToUInt16(GetNextCurrentData(2), 0);                 
            }
            public uint GetNextDWord()
            {                                
                return BitConverter.ToUInt32(GetNextCurrentData(4), 0);                                                 
            }
            /// <summary>
            /// Reads one character per byte until it reaches a zero byte, which is consumed, or the
            /// content length; a string without a terminator ends at the length.
            /// </summary>
            public string GetNextString()
            {                                
                string Result = "";
                while (FPosition < FLength)
                {
                    if (Buffer[FPosition] == 0)
                    {
                        FPosition++;
                        break;
                    }
                    Result += Convert.ToChar(Buffer[FPosition++]);                    
                }
                return Result;
            }
            public int GetLength()
            {
                return FLength;
            }
            public byte[] GetBuffer()
            {
                return Buffer;
            }                        
            /// <summary>
            /// Returns the content from OffsetData up to the length; for example, an offset of 10
            /// and a length of 22 give 12 bytes.
            /// </summary>
            public byte[] GetData()
            {
                byte[] Result = new byte[FLength - OffsetData];                
                Array.Copy(Buffer, OffsetData, Result, 0, FLength - OffsetData);                
                return Result;
            }
            public byte[] GetDataInPosition()
            {
                byte[] Result = new byte[FLength - FPosition];
                Array.Copy(Buffer, FPosition, Result, 0, FLength - FPosition);
                return Result;
            }
            /// <summary>
            /// Truncates or extends the content length without moving the cursor or touching any
            /// bytes.
            /// </summary>
            public ushort Resize(ushort NewSize) 
            {
                FLength = NewSize;
                return(NewSize);
            }
            /// <summary>
            /// Counts NewSize more bytes as content and puts the cursor at the new end. Receive
            /// uses this after ReadData has placed bytes into Buffer directly; for example, a
            /// length of 10 plus 2 leaves both length and cursor at 12.
            /// </summary>
            public ushort AddSizeAndMovePosition(ushort NewSize)
            {
                FLength += NewSize;
                FPosition = FLength;
                return NewSize;
            }
            public void SetOffsetData(ushort Value)
            {
                OffsetData = Value;
            }
        }        
}
