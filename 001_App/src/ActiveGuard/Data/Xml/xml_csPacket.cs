using System;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace ActiveGuard.Data.Xml
{
    /// <summary>
    /// The packet an ActiveGuard collector sends: its messages (msg), each with the collector's
    /// serial number (sn), the time (dt), the event (evt) and the event's data (evtData).
    /// </summary>
    public partial class xml_csPacket
    {
        /// <summary>
        /// Null when the stream holds no readable packet.
        /// </summary>
        public static explicit operator xml_csPacket(Stream stream)
        {
            try
            {
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.DtdProcessing = DtdProcessing.Prohibit;
                settings.XmlResolver = null;
                return (xml_csPacket)new XmlSerializer(typeof(xml_csPacket)).Deserialize(XmlReader.Create(stream, settings));
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Messages sort by serial number, then by time.
    /// </summary>
    public partial class xml_csPacketMsg : IComparable
    {
        /// <summary>
        /// DateTime.MinValue when dt does not parse.
        /// </summary>
        public DateTime GetDateTime()
        {
            DateTime value;
            DateTime.TryParse(this.dt, CultureInfo.InvariantCulture, DateTimeStyles.None, out value);
            return value;
        }

        /// <summary>
        /// The battery value a battery event carries in its data; null when there is none.
        /// </summary>
        public int? GetBattValue()
        {
            int value;
            return int.TryParse(this.evtData, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : (int?)null;
        }

        public int CompareTo(object obj)
        {
            xml_csPacketMsg other = (xml_csPacketMsg)obj;
            int result = this.sn.CompareTo(other.sn);
            return result != 0 ? result : this.GetDateTime().CompareTo(other.GetDateTime());
        }
    }
}
