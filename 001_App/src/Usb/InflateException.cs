/*
 * An IOException subtype that adds only its own type, constructed with or without a message.
 */
using System.IO;

namespace App.Usb
{
    public class InflateException : IOException
    {
        public InflateException()
        {
        }

        public InflateException(string message) : base(message)
        {
        }
    }
}
