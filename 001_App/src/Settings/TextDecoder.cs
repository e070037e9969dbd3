using System;
using System.Runtime.Remoting.Metadata.W3cXsd2001;
using System.Text;

namespace App.Settings
{
    /// <summary>
    /// Turns hex text into bytes and bytes into text.
    /// </summary>
    internal class TextDecoder
    {
        /// <summary>
        /// Two hex digits per byte; text that is not hex, or of odd length, gives null.
        /// </summary>
        public static byte[] HexToBytes(string hex)
        {
            try
            {
                return SoapHexBinary.Parse(hex).Value;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Decodes count bytes from index with the system's default code page.
        /// </summary>
        public static string GetString(byte[] data, int index, int count)
        {
            return Encoding.Default.GetString(data, index, count);
        }
    }
}
