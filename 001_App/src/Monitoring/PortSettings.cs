namespace App.Monitoring
{
    /// <summary>
    /// Settings of a NativeChannel: the device index FT_Open takes (the comm type) and the transmit
    /// size; the receive size is the read timeout of the DataFrame.
    /// </summary>
    public class PortSettings : DataFrame
    {
        private int commType;
        private int txBufSize;

        public int GetCommType() { return this.commType; }
        public void SetCommType(int value) { this.commType = value; }
        public int GetTxBufSize() { return this.txBufSize; }
        public void SetTxBufSize(int value) { this.txBufSize = value; }
    }
}
