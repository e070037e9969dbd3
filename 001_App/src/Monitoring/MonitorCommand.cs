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
        Invalid = 65535,
        /// <summary>
        /// Block ids of the data blocks (DataBlockBase). Game and ProgramModem are the modem record
        /// marker 5885 that UserSettings.Serialize requires, the same value as Unlock. The other
        /// values are not in the code: they were chosen here, once.
        /// </summary>
        Game = Unlock, ProgramModem = Unlock,
        Default = 0x0100, ModuleList = 0x0101, Archive = 0x0102, Section = 0x0103,
        RowTable = 0x0104, PageTable = 0x0105, EntryTable = 0x0106, Checksum = 0x0107,
        ValueTable = 0x0108, Keyboard = 0x0109, ProgramNetwork = 0x010A
    }
}
