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
        /// Accepts only a SerialSettings; any other frame makes the cast throw and returns false.
        /// </summary>
        public override bool SendFrame(DataFrame j)
        {
            try
            {
                this.portSettings = (SerialSettings)((object)j);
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
        /// Sets both the read and the write timeout to j, then reapplies them to the port.
        /// </summary>
        public override bool Delay(int j)
        {
            try
            {
                ((DataFrame)this.portSettings).SetReadTimeout(j);
                ((DataFrame)this.portSettings).SetWriteTimeout(j);
                return this.ApplyPortSettings();
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Opening an already open port succeeds without reconfiguring it.
        /// </summary>
        public override bool HasKey()
        {
            bool j = false;
            try
            {
                if (!this.port.IsOpen)
                {
                    this.port.Open();
                    // A short port timeout lets ReadSingleByte poll against its own deadline.
                    this.port.ReadTimeout = 100;
                    j = this.IsReady();
                }
                else
                {
                    j = true;
                }
            }
            catch (Exception)
            {
                j = false;
            }
            return j;
        }

        public override bool IsReady()
        {
            bool j = false;
            try
            {
                j = this.port.IsOpen;
            }
            catch (Exception)
            {
                j = false;
            }
            return j;
        }

        public override bool Closed()
        {
            bool j = false;
            try
            {
                this.port.Close();
                j = true;
            }
            catch (Exception)
            {
                j = false;
            }
            return j;
        }

        public override bool WriteByte(byte j)
        {
            bool k;
            try
            {
                this.port.Write(new byte[1] { j }, 0, 1);
                if (this.IsOpenFlag())
                {
                    // When openFlag is set, the line echoes what is sent, so the echoed bytes are
                    // read back and dropped.
                    this.DrainEcho(1);
                }
                k = true;
            }
            catch (Exception)
            {
                k = false;
            }
            return k;
        }

        public override bool WriteBytes(byte[] j, int k, int m)
        {
            int aa = 0;
            try
            {
                // Unread replies are discarded before every write, so a reply must be read before
                // the next write.
                this.port.DiscardInBuffer();
                this.port.DiscardOutBuffer();
                // A zero setting sends one byte at a time with echo draining per byte; otherwise
                // the whole block is written at once.
                if ((int)this.portSettings.GetBlockWrite() == 0)
                {
                    for (int ab = 0; ab < m; ab++)
                    {
                        if (!this.WriteByte(j[k + ab]))
                        {
                            throw new Exception(StringTable.Ig());
                        }
                    }
                    aa = m;
                }
                else
                {
                    this.port.Write(j, k, m);
                    if (this.IsOpenFlag())
                    {
                        this.DrainEcho(m);
                    }
                }
                aa = m;
            }
            catch (Exception)
            {
                aa = 0;
            }
            return aa == m;
        }

        public override int ReadBytes(byte[] j, int k, int m)
        {
            int aa;
            for (aa = 0; aa < m; aa++)
            {
                if (!this.TryReadByte(ref j[k + aa]))
                {
                    break;
                }
            }
            return aa;
        }

        public override bool TryReadByte(ref byte j)
        {
            bool k = false;
            try
            {
                int aa;
                // The total wait is the configured timeout; 100 ms port timeouts are retried until
                // that deadline passes.
                System.DateTime ab = DateTime.Now.AddMilliseconds(((DataFrame)this.portSettings).GetReadTimeout());
                while (!k)
                {
                    try
                    {
                        aa = this.port.ReadByte();
                        if (aa == -1)
                        {
                            throw new TimeoutException();
                        }
                        j = (byte)aa;
                        k = true;
                    }
                    catch (TimeoutException)
                    {
                        if (System.DateTime.Now > ab)
                        {
                            break;
                        }
                    }
                }
            }
            catch (Exception)
            {
                k = false;
            }
            return k;
        }

        private void DrainEcho(int j)
        {
            try
            {
                while (j > 0)
                {
                    // A read timeout ends draining and clears both buffers, which can drop reply
                    // bytes that arrived early.
                    j -= this.GetPort().Read(this.echoBuffer, 0, Math.Min(this.echoBuffer.Length, j));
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

        /// <summary>
        /// The value is applied as the baud rate, not as a timeout.
        /// </summary>
        public override void SetTimeout(int j)
        {
            this.SetBaudRate(j);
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

        public void SetOpenFlag(bool j)
        {
            this.openFlag = j;
        }

        public SerialPort GetPort()
        {
            return this.port;
        }

        public void SetPort(SerialPort j)
        {
            this.port = j;
        }

        public int GetBytesToRead()
        {
            return this.port.BytesToRead;
        }

        public Toggle GetSettingsZ()
        {
            return this.portSettings.GetBlockWrite();
        }

        public void SetSettingsZ(Toggle j)
        {
            this.portSettings.SetBlockWrite(j);
        }

        public Toggle GetSettingsE()
        {
            return this.portSettings.GetFlag();
        }

        public void ApplySettings(Toggle j)
        {
            this.portSettings.SetFlag(j);
        }

        public bool SetBaudRate(int j)
        {
            bool k = false;
            try
            {
                this.portSettings.SetBaudRate(j);
                this.port.BaudRate = j;
                k = true;
            }
            catch (Exception)
            {
                k = false;
            }
            return k;
        }

        public SerialPortLink(string j)
        {
            this.port = new SerialPort();
            this.portSettings = new SerialSettings();
            if (j != null)
            {
                this.portSettings.SetName(j);
                this.ApplyPortSettings();
            }
        }

        ~SerialPortLink()
        {
        }

        protected bool ApplyPortSettings()
        {
            bool j;
            try
            {
                // The port name cannot change while the port is open, so the port is closed first;
                // the caller must reopen it.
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
                // ReadTimeout is always 100 ms here, whatever the settings say, to keep the
                // polling loop responsive.
                this.port.ReadTimeout = 100;
                this.port.WriteTimeout = ((DataFrame)this.portSettings).GetWriteTimeout();
                this.port.RtsEnable = this.portSettings.GetRts();
                this.port.DtrEnable = this.portSettings.GetDtr();
                j = true;
            }
            catch (UnauthorizedAccessException)
            {
                j = false;
                this.port.Close();
            }
            catch (Exception)
            {
                j = false;
            }
            return j;
        }

		protected SerialPort		port;
        protected SerialSettings portSettings;
        private bool openFlag = true;
        /// <summary>
        /// 255 bytes is enough for one frame's echo, since the length byte caps the payload.
        /// </summary>
        private byte[] echoBuffer = new byte[255];
    }
}
