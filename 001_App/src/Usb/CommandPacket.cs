namespace App.Usb {
    /// <summary>
    /// Subclasses supply the transport; this base only adds text sending and default handle and
    /// baud values.
    /// </summary>
    public abstract class CommandPacket: IUsbPort {
        protected int bufferSize;
        public abstract bool SendFrame(App.Monitoring.DataFrame frame);
        public abstract App.Monitoring.DataFrame ReceiveFrame();
        public abstract bool HasKey();
        public abstract bool IsReady();

        public abstract bool Closed();
        /// <summary>
        /// 发送数据接口
        /// </summary>
        /// <param name="bs">数据块</param>
        /// <param name="offset">偏移</param>
        /// <param name="count">长度</param>
        /// <returns>成功则返回true, 失败返回false</returns>
        public abstract bool WriteBytes(byte[] bs, int offset, int count);
        /// <summary>
        /// 发送byte
        /// </summary>
        /// <param name="b"></param>
        /// <returns></returns>
        public abstract bool WriteByte(byte b);
        public abstract int ReadBytes(byte[] buffer, int offset, int count);
        /// <summary>
        /// 接受byte
        /// </summary>
        /// <param name="b"></param>
        /// <returns></returns>
        public abstract bool TryReadByte(ref byte b);
        public abstract bool Delay(int i);
        /// <summary>
        /// 获得这个类的特征
        /// </summary>
        /// <returns></returns>
        public abstract string PortName();
        public abstract void SetTimeout(int timeout);

        public CommandPacket() {
            
        }

        ~CommandPacket() {
            
        }
        public void SetBufferSize(int f) {
            // Stored unchecked, so zero or negative values reach subclasses as given.
            this.bufferSize = f;
        }
        /// <summary>
        /// 快速发送字符串
        /// </summary>
        /// <param name="f">字符串</param>
        /// <returns>成功则返回true, 失败返回false</returns>
        public bool WriteText(string f) {
            try {
                // ASCII gives one byte per char, with non-ASCII chars sent as '?', so f.Length
                // equals the byte count. A null string or any exception from WriteBytes returns
                // false instead of throwing.
                return this.WriteBytes(System.Text.Encoding.ASCII.GetBytes(f), 0, f.Length);
            } catch (System.Exception) {
                return false;
            }
        }
        /// <summary>
        /// default 1024
        /// </summary>
        /// <returns></returns>
        public virtual int Handle() {
            // Returns 1024 unless a subclass overrides it.
            return 1024;

        }
        /// <summary>
        /// Default 1024
        /// </summary>
        /// <returns></returns>
        public virtual int Baud() {
            return 1024;
        }
    }
}
