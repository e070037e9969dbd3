using System.IO;

namespace App.Files
{
    /// <summary>
    /// Stream and number helpers of the zlib port (Monitoring/InflateReader.cs, InflateState.cs).
    /// </summary>
    internal class ZlibSupport
    {
        /// <summary>
        /// Reads up to count bytes into target at start; gives -1 at the end of the stream.
        /// </summary>
        public static int ReadInput(Stream sourceStream, byte[] target, int start, int count)
        {
            int read = sourceStream.Read(target, start, count);
            return read == 0 ? -1 : read;
        }

        public static long Identity(long literal)
        {
            return literal;
        }
    }
}
