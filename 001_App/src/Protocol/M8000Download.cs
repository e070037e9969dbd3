using System;
using System.Collections.Generic;

namespace App.Protocol
{
    /// <summary>
    /// What an M8000 download gives to its archive record (ArchiveEntry converts from it): the
    /// reader serial as text, title, description, time and the downloaded entries.
    /// </summary>
    public abstract class M8000Download
    {
        public abstract string GetSerial();
        public abstract string GetTitle();
        public abstract string GetDescription();
        public abstract DateTime GetTimestamp();
        public abstract IEnumerable<string> GetEntries();
    }
}
