/*
 * Comparable packets that write themselves to an IRemoteSink and read themselves back from one.
 */
using System;

using App.Remote;

namespace App.Protocol
{
    public interface IPacketComparable : IComparable
    {
        void WriteTo(IRemoteSink stream);
        void ReadFrom(IRemoteSink stream);
    }
}
