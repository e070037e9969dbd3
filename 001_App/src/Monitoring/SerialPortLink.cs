/*
 * Sends and receives bytes over a System.IO.Ports.SerialPort whose configuration is held in a
 * SerialSettings object. Setters change that object, and ApplyPortSettings copies it onto the
 * port, closing the port first if the name changed. Each write first empties both port buffers,
 * then goes out byte by byte or as one block depending on GetBlockWrite, and reads back the same
 * number of echoed bytes while openFlag is set. Reads take one byte at a time, and each byte keeps
 * retrying short port reads until the configured read timeout runs out.
 */
namespace App.Monitoring
{
    using System;
    using System.IO.Ports;
    using System.Linq;
    using App.Commands;
    using App.Hardware;
    using App.Files;
    using App.Resources2;
    using App.Usb;

    public class SerialPortLink : CommandPacket
	{
        /// <summary>
        /// The frame is cast to SerialSettings, replaces the whole configuration and is applied at
        /// once. A frame of any other type makes the cast throw, and the method returns false.
        /// </summary>
        public override bool SendFrame(DataFrame frame)
        {
            try
            {
                this.portSettings = (SerialSettings)((object)frame);
                return this.ApplyPortSettings();
            }
            catch (Exception)
            {
                return false;
            }
        }

        public override DataFrame ReceiveFrame()
        {
            try
            {
                return this.portSettings;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Sets both the read and the write timeout to the given timeout, then reapplies them to the port.
        /// </summary>
        public override bool Delay(int timeout)
        {
            // The ReadTimeout written to the port stays 100 ms in ApplyPortSettings; the read
            // timeout set here takes effect only through the deadline in TryReadByte.
            try
            {
                ((DataFrame)this.portSettings).SetReadTimeout(timeout);
                ((DataFrame)this.portSettings).SetWriteTimeout(timeout);
                return this.ApplyPortSettings();
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// A port that is already open counts as success. A newly opened one gets the 100 ms
        /// ReadTimeout that TryReadByte's retry loop relies on.
        /// </summary>
        public override bool HasKey()
        {
            bool result = false;
            try
            {
                if (!this.port.IsOpen)
                {
                    this.port.Open();
                    this.port.ReadTimeout = 100;
                    result = this.IsReady();
                }
                else
                {
                    result = true;
                }
            }
            catch (Exception)
            {
                result = false;
            }
            return result;
        }

        public override bool IsReady()
        {
            bool result = false;
            try
            {
                result = this.port.IsOpen;
            }
            catch (Exception)
            {
                result = false;
            }
            return result;
        }

        public override bool Closed()
        {
            bool result = false;
            try
            {
                this.port.Close();
                result = true;
            }
            catch (Exception)
            {
                result = false;
            }
            return result;
        }

        public override bool WriteByte(byte value)
        {
            bool result;
            try
            {
                this.port.Write(new byte[1] { value }, 0, 1);
                // When openFlag is set, the byte echoed back by the line is read and thrown away,
                // so it is not taken as reply data.
                if (this.IsOpenFlag())
                {
                    this.DrainEcho(1);
                }
                result = true;
            }
            catch (Exception)
            {
                result = false;
            }
            return result;
        }

        public override bool WriteBytes(byte[] data, int offset, int count)
        {
            int written = 0;
            try
            {
                // Both buffers are emptied before sending, so later reads see only bytes that
                // arrive after this write.
                this.port.DiscardInBuffer();
                this.port.DiscardOutBuffer();
                // With block write off, each byte goes through WriteByte, which drains its own
                // echo. Otherwise one Write is followed by one drain of count bytes. Any failure
                // sets written to 0, so the result is true only when the whole count was sent; a
                // count of 0 returns true.
                if ((int)this.portSettings.GetBlockWrite() == 0)
                {
                    for (int i = 0; i < count; i++)
                    {
                        if (!this.WriteByte(data[offset + i]))
                        {
                            throw new Exception(StringTable.Ig());
                        }
                    }
                    written = count;
                }
                else
                {
                    this.port.Write(data, offset, count);
                    if (this.IsOpenFlag())
                    {
                        this.DrainEcho(count);
                    }
                }
                written = count;
            }
            catch (Exception)
            {
                written = 0;
            }
            return written == count;
        }

        /// <summary>
        /// Stops at the first byte that times out and returns the number read so far; callers
        /// compare it with count to spot a short reply.
        /// </summary>
        public override int ReadBytes(byte[] buffer, int offset, int count)
        {
            int bytesRead;
            for (bytesRead = 0; bytesRead < count; bytesRead++)
            {
                if (!this.TryReadByte(ref buffer[offset + bytesRead]))
                {
                    break;
                }
            }
            return bytesRead;
        }

        public override bool TryReadByte(ref byte value)
        {
            bool result = false;
            try
            {
                int received;
                // The port throws TimeoutException every 100 ms, so the loop retries until this
                // deadline passes. A read timeout of 1000 gives about ten attempts, and on failure
                // value is left unchanged.
                System.DateTime deadline = DateTime.Now.AddMilliseconds(((DataFrame)this.portSettings).GetReadTimeout());
                while (!result)
                {
                    try
                    {
                        received = this.port.ReadByte();
                        if (received == -1)
                        {
                            throw new TimeoutException();
                        }
                        value = (byte)received;
                        result = true;
                    }
                    catch (TimeoutException)
                    {
                        if (System.DateTime.Now > deadline)
                        {
                            break;
                        }
                    }
                }
            }
            catch (Exception)
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Reads and discards count bytes in chunks of at most 255. A timeout empties both port
        /// buffers and leaves the rest of the echo unread.
        /// </summary>
        private void DrainEcho(int count)
        {
            try
            {
                while (count > 0)
                {
                    count -= this.GetPort().Read(this.echoBuffer, 0, Math.Min(this.echoBuffer.Length, count));
                }
            }
            catch (TimeoutException)
            {
                this.ClearBuffers();
            }
        }

        public override string PortName()
        {
            return this.portSettings.GetName();
        }

        public override void SetTimeout(int timeout)
        {
            // The argument is passed to SetBaudRate, so it becomes the baud rate of both the
            // settings and the port.
            this.SetBaudRate(timeout);
        }

        public void ClearBuffers()
        {
            try
            {
                this.port.DiscardInBuffer();
                this.port.DiscardOutBuffer();
            }
            catch (Exception)
            {
            }
        }

        public bool IsOpenFlag()
        {
            return this.openFlag;
        }

        public void SetOpenFlag(bool value)
        {
            this.openFlag = value;
        }

        public SerialPort GetPort()
        {
            return this.port;
        }

        public void SetPort(SerialPort value)
        {
            this.port = value;
        }

        public int GetBytesToRead()
        {
            return this.port.BytesToRead;
        }

        public Toggle GetBlockWrite()
        {
            return this.portSettings.GetBlockWrite();
        }

        public void SetBlockWrite(Toggle value)
        {
            this.portSettings.SetBlockWrite(value);
        }

        public Toggle GetFlag()
        {
            return this.portSettings.GetFlag();
        }

        public void ApplySettings(Toggle value)
        {
            this.portSettings.SetFlag(value);
        }

        /// <summary>
        /// The settings are updated before the port. If the port rejects the rate, the method
        /// returns false, but the settings already hold the new value.
        /// </summary>
        public bool SetBaudRate(int baudRate)
        {
            bool result = false;
            try
            {
                this.portSettings.SetBaudRate(baudRate);
                this.port.BaudRate = baudRate;
                result = true;
            }
            catch (Exception)
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// With a null name, the port stays unconfigured until SendFrame or Delay applies settings.
        /// </summary>
        public SerialPortLink(string portName)
        {
            this.port = new SerialPort();
            this.portSettings = new SerialSettings();
            if (portName != null)
            {
                this.portSettings.SetName(portName);
                this.ApplyPortSettings();
            }
        }

        ~SerialPortLink()
        {
        }

        protected bool ApplyPortSettings()
        {
            bool result;
            try
            {
                // SerialPort rejects a PortName change while open, so an open port is closed first
                // and must be reopened through HasKey.
                if (this.port.PortName != this.portSettings.GetName())
                {
                    if (this.port.IsOpen)
                    {
                        this.port.Close();
                    }
                    this.port.PortName = this.portSettings.GetName();
                }
                this.port.BaudRate = this.portSettings.GetBaudRate();
                this.port.Parity = this.portSettings.GetParity();
                this.port.DataBits = this.portSettings.GetDataBits();
                this.port.StopBits = this.portSettings.GetStopBits();
                // Fixed at 100 ms whatever the settings say; TryReadByte enforces the configured
                // read timeout through its own deadline.
                this.port.ReadTimeout = 100;
                this.port.WriteTimeout = ((DataFrame)this.portSettings).GetWriteTimeout();
                this.port.RtsEnable = this.portSettings.GetRts();
                this.port.DtrEnable = this.portSettings.GetDtr();
                result = true;
            }
            catch (UnauthorizedAccessException)
            {
                result = false;
                // When access to the port is refused, the port is closed before false is returned.
                this.port.Close();
            }
            catch (Exception)
            {
                result = false;
            }
            return result;
        }

		protected SerialPort		port;
        protected SerialSettings portSettings;
        /// <summary>
        /// True by default, so every write drains the echoed bytes unless SetOpenFlag(false) is
        /// called.
        /// </summary>
        private bool openFlag = true;
        private byte[] echoBuffer = new byte[255];
    }
}
