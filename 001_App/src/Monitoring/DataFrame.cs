namespace App.Monitoring
{
    /// <summary>
    /// Settings of a CommandPacket link: its read and write timeouts, in milliseconds.
    /// </summary>
    public class DataFrame
    {
        private int readTimeout;
        private int writeTimeout;

        public int GetReadTimeout() { return this.readTimeout; }
        public void SetReadTimeout(int value) { this.readTimeout = value; }
        public int GetWriteTimeout() { return this.writeTimeout; }
        public void SetWriteTimeout(int value) { this.writeTimeout = value; }
    }
}
