using System.ComponentModel;

namespace App.Remote
{
    /// <summary>
    /// Zero is the default internal modem; Unknown marks unsupported hardware.
    /// </summary>
    public enum ModemType : int
    {
        /// <summary>
        /// Remote-i with SFV36K Internal Modem.
        /// </summary>
        [Description("Remote-i with SFV36K Internal Modem")]
        InternalModem = 0x00,						// Standard
        Default = InternalModem,
        /// <summary>
        /// Kinds of the network programming: a direct line, or dial-up through a modem.
        /// </summary>
        NONE = DirectConnection, TELEPHONIC = StandardModem,

        /// <summary>
        /// Remote-i direct connection.
        /// </summary>
        [Description("Remote-i direct connection")]
        DirectConnection = 0x01,

        /// <summary>
        /// Standard 56000 bps modem / MultiTech.
        /// </summary>
        [Description("Standard 56000 bps modem")]
        StandardModem = 0x02,

        /// <summary>
        /// Remote-i Net.
        /// </summary>
        [Description("Remote-i Net")]
        RemoteNet = 0x03,

        /// <summary>
        /// Remote-i ISP.
        /// </summary>
        [Description("Remote-i ISP")]
        RemoteIsp = 0x04,

        /// <summary>
        /// U.S. Robotics 56K FAX EXT.
        /// </summary>
        [Description("U.S. Robotics 56K FAX EXT PnP")]
        USRobotics = 0x05,

        /// <summary>
        /// Unknow/Not supported.
        /// </summary>
        [Description("Unknown / Not supported")]
        Unknown = 0xFF,
    }
}
