using System;

namespace App.Monitoring
{
    /// <summary>
    /// Handshake, Unlock and Lock use large values far from the small sequential command codes.
    /// </summary>
    public enum MonitorCommand : int
    {
        Handshake = 64989,
        Reset = 2, Erase = 3, Write = 4, Read = 5,
        Signal = 6, Identify = 7, Status = 8, Version = 9,
        Time = 10, Date = 11, Config = 12, Memory = 13,
        Unlock = 5885,
        Lock = 10237,
        /// <summary>
        /// 65535 is the maximum ushort value, used here for invalid.
        /// </summary>
        Invalid = 65535
    }
}
