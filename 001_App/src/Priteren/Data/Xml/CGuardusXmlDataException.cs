/*
 * Defines an exception type for the XML data namespace that adds nothing of its own: each of its
 * five constructors forwards its message, inner exception and error kind unchanged to the matching
 * CodedException constructor.
 */
using System;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using App.Protocol;

namespace Priteren.Data.Xml
{
    public class CGuardusXmlDataException : CodedException
    {
        #region Public Methods

        public CGuardusXmlDataException()
            : base() { }

        public CGuardusXmlDataException(String message)
            : base(message) { }

        public CGuardusXmlDataException(String message, Exception innerException)
            : base(message, innerException) { }

        /// <summary>
        /// Takes an ErrorKind but no inner exception; the next constructor accepts both together.
        /// </summary>
        public CGuardusXmlDataException(String message, CodedException.ErrorKind exceptionCode)
            : base(message, exceptionCode) { }

        public CGuardusXmlDataException(String message, Exception innerException, CodedException.ErrorKind exceptionCode)
            : base(message, innerException, exceptionCode) { }

        #endregion
    }
}
