using System;

using App.Hardware;
using App.Protocol;
using App.Remote;

namespace App.Commands
{
    /// <summary>
    /// A named service event with its signal and time, e.g. the service starting.
    /// </summary>
    public struct PayloadAx : IPacketComparable
    {
        private string name;
        private Signal state;
        private DateTime timestamp;

        public PayloadAx(string name, Signal state)
        {
            this.name = name;
            this.state = state;
            // This is local time from DateTime.Now, not UTC, set once when the event is built.
            this.timestamp = DateTime.Now;
        }

        public void WriteTo(IRemoteSink sink)
        {
            sink.Write(this.name);
            sink.Write((byte)this.state);
            sink.Write(this.timestamp);
        }

        public void ReadFrom(IRemoteSink sink)
        {
            this.name = sink.ReadString();
            this.state = (Signal)sink.ReadByte();
            this.timestamp = sink.ReadDateTime();
        }

        public int CompareTo(object obj)
        {
            // Only the time counts, so two events at the same time compare equal whatever their
            // names. Another type throws.
            return this.timestamp.CompareTo(((PayloadAx)obj).timestamp);
        }
    }
}
