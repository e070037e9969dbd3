/*
 * An exception that carries a ushort-backed error kind alongside the usual message and inner
 * exception, and appends that kind and its runtime type name to its ToString output using a format
 * string from the string table.
 */
using System;
using App.Resources2;

namespace App.Protocol
{
    public class CodedException : System.Exception
    {
        public enum ErrorKind : ushort
        {
            None = 0,
        }
        #region Properties 

        /// <summary>
        /// Starts as None, so the three standard constructors leave no code set; only the two coded
        /// constructors or SetErrorCode change it.
        /// </summary>
        ErrorKind m_eCode = ErrorKind.None;
        public ErrorKind GetErrorCode()
        {
            return m_eCode;
        }
        /// <summary>
        /// The value isn't checked, so any ushort cast to ErrorKind is stored, and ToString then
        /// prints it as a number.
        /// </summary>
        public void SetErrorCode(ErrorKind value)
        {
            m_eCode = value;
        }

        #endregion

        #region Default Constructor
        public CodedException()
        {
        }
        public CodedException(string message)
            : base(message)
        {
        }
        public CodedException(string message, System.Exception innerException)
            : base(message, innerException)
        {
        }
        #endregion

        #region Add Constructor 
        public CodedException(string message, ErrorKind eCode)
            : base(message)
        {
            m_eCode = eCode;
        }
        public CodedException(string message, System.Exception innerException, ErrorKind eCode)
            : base(message, innerException)
        {
            m_eCode = eCode;
        }
        #endregion

        #region Methods 
        public override string ToString()
        {
            // GetType() reports the runtime subclass when one is thrown, and the null provider
            // formats with the current culture.
            return base.ToString() + String.Format(null, StringTable.GetString49(), this.GetType().ToString(), this.GetErrorCode().ToString());
        }

        #endregion
    }
}
