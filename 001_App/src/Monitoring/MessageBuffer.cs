using System;
using System.Collections.Generic;
using System.IO;
using App.Usb;

namespace App.Monitoring
{
    /// <summary>
    /// Frame buffer of a DeviceSession. BeginFrame empties it; the content (command, sequence,
    /// arguments) is written as to any FrameWriter, with its running CRC16; EndFrame appends the
    /// complemented CRC and turns the content into the wire frame: 0xC0, the content and CRC with
    /// every 0xC0, 0xC1 and 0xDB sent as 0xDB followed by the byte XOR 0x20, then 0xC1. Validate
    /// turns a received frame back into its content, without the CRC, read from the start.
    /// </summary>
    public class MessageBuffer : FrameWriter
    {
        public const byte Start = 0xC0;
        public const byte End = 0xC1;
        public const byte Escape = 0xDB;

        public void BeginFrame()
        {
            this.Reset();
        }

        public void EndFrame()
        {
            this.AppendChecksum();
            List<byte> frame = new List<byte>();
            frame.Add(Start);
            foreach (byte value in this.ReadAll())
            {
                if (value == Start || value == End || value == Escape)
                {
                    frame.Add(Escape);
                    frame.Add((byte)(value ^ 0x20));
                }
                else
                {
                    frame.Add(value);
                }
            }
            frame.Add(End);
            this.ReplaceContent(frame.ToArray());
        }

        /// <summary>
        /// The frame is the last 0xC0 before the closing 0xC1, so bytes left over ahead of it are
        /// dropped. False when there is no such frame, an escape is cut off, or the CRC fails.
        /// </summary>
        public override bool Validate()
        {
            try
            {
                byte[] received = this.ReadAll();
                int end = this.GetByteCount() - 1;
                int start = end > 0 && received[end] == End ? Array.LastIndexOf(received, Start, end - 1) : -1;
                if (start < 0)
                    return false;
                List<byte> content = new List<byte>();
                for (int i = start + 1; i < end; i++)
                {
                    if (received[i] == Escape)
                    {
                        if (++i == end)
                            return false;
                        content.Add((byte)(received[i] ^ 0x20));
                    }
                    else
                    {
                        content.Add(received[i]);
                    }
                }
                byte[] data = content.ToArray();
                if (data.Length < 3 || this.CheckBlock(ref data, data.Length) == 0)
                    return false;
                this.ReplaceContent(data);
                this.BaseStream.SetLength(data.Length - 2);
                this.SetByteCount(data.Length - 2);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The content from the read position to its end.
        /// </summary>
        public byte[] ReadRemaining()
        {
            return this.ReadBytes(this.GetByteCount() - (int)this.Position());
        }
    }
}
