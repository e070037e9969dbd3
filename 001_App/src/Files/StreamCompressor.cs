namespace App.Files
{
    /// <summary>
    /// CopyStream, the part of StreamCompressor (Files/UsbKeyDevice.cs) that builds without the zlib port.
    /// </summary>
    public partial class StreamCompressor
    {
        /// <summary>
        /// Copies in 2000-byte chunks until Read returns 0, then flushes. Neither stream is closed
        /// here. Any exception gives false, and part of the data may already be written.
        /// </summary>
        public static bool CopyStream(System.IO.Stream a, System.IO.Stream b)
        {
            bool ret;
            try
            {
                byte[] buff = new byte[2000];
                int nReadCount;
                while ((nReadCount = a.Read(buff, 0, 2000)) > 0)
                {
                    b.Write(buff, 0, nReadCount);
                }

                b.Flush();
                ret = true;
            }
            catch (System.Exception)
            {
                ret = false;
            }
            return ret;
        }
    }
}
