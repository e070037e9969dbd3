using System.IO.Ports;
using App.Files;

namespace App.Monitoring
{
    /// <summary>
    /// Settings of a serial link (SerialPortLink): port name, baud rate, framing, the RTS and DTR
    /// lines, the block-write switch (Off writes one byte at a time) and one more switch, with the
    /// timeouts.
    /// </summary>
    public class SerialSettings : DataFrame
    {
        private string name;
        private int baudRate = 57600;
        private Parity parity = Parity.None;
        private int dataBits = 8;
        private StopBits stopBits = StopBits.One;
        private bool rts;
        private bool dtr;
        private Toggle blockWrite = Toggle.On;
        private Toggle flag;

        public SerialSettings()
        {
            this.SetReadTimeout(1000);
            this.SetWriteTimeout(1000);
        }

        public string GetName() { return this.name; }
        public void SetName(string value) { this.name = value; }
        public int GetBaudRate() { return this.baudRate; }
        public void SetBaudRate(int value) { this.baudRate = value; }
        public Parity GetParity() { return this.parity; }
        public int GetDataBits() { return this.dataBits; }
        public StopBits GetStopBits() { return this.stopBits; }
        public bool GetRts() { return this.rts; }
        public bool GetDtr() { return this.dtr; }
        public Toggle GetBlockWrite() { return this.blockWrite; }
        public void SetBlockWrite(Toggle value) { this.blockWrite = value; }
        public Toggle GetFlag() { return this.flag; }
        public void SetFlag(Toggle value) { this.flag = value; }
    }
}
