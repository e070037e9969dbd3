using System;
using Priteren.Data.Xml;

namespace App.Protocol
{
    /// <summary>
    /// Raised by GuardusToXmlConverter.
    /// </summary>
    public class GuardusConversionException : CGuardusXmlDataException
    {
        /// <summary>
        /// Both exceptions derive from CGuardusXmlDataException, so one catch of that type takes a
        /// failure from either converter.
        /// </summary>
        public GuardusConversionException(string message) : base(message) { }
        public GuardusConversionException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>
    /// Raised by XmlToGuardusConverter.
    /// </summary>
    public class XmlConversionException : CGuardusXmlDataException
    {
        public XmlConversionException(string message) : base(message) { }
        public XmlConversionException(string message, Exception inner) : base(message, inner) { }
    }
}
