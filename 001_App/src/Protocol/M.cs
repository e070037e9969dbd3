using System;
using System.Collections.Generic;

namespace App.Protocol
{
    /// <summary>
    /// What an M8000 download gives to its archive record (ArchiveEntry converts from it): the
    /// reader serial as text, title, description, time and the downloaded entries.
    /// </summary>
    public abstract class M
    {
        public abstract string A();
        public abstract string c();
        public abstract string C();
        public abstract DateTime B();
        public abstract IEnumerable<string> e();
    }
}
