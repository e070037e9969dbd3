using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Priteren.Data.Xml
{
    /// <summary>
    /// The "Data" document as the converters read and write it.
    /// </summary>
    [XmlRoot("Data", Namespace = "", IsNullable = false)]
    public class CGuardusXmlData : Data
    {
        /// <summary>
        /// Returns null when the stream holds no readable "Data" document; the converters refuse
        /// a null document with their own exception.
        /// </summary>
        public static CGuardusXmlData LoadFrom(Stream stream)
        {
            try
            {
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.DtdProcessing = DtdProcessing.Prohibit;
                settings.XmlResolver = null;
                return (CGuardusXmlData)new XmlSerializer(typeof(CGuardusXmlData)).Deserialize(XmlReader.Create(stream, settings));
            }
            catch (Exception)
            {
                return null;
            }
        }

        public bool SaveTo(Stream stream)
        {
            try
            {
                new XmlSerializer(typeof(CGuardusXmlData)).Serialize(stream, this);
                stream.Flush();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Raised by the converters of CConvertGuardusDataToXmlData.
    /// </summary>
    public class CConvertGuardusDataToXmlDataException : CGuardusXmlDataException
    {
        public CConvertGuardusDataToXmlDataException(String message)
            : base(message) { }

        public CConvertGuardusDataToXmlDataException(String message, Exception innerException)
            : base(message, innerException) { }
    }
}
