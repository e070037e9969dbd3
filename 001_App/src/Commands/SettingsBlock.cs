using App.Protocol;
using App.Remote;

namespace App.Commands
{
    /// <summary>
    /// Session record of frame kind 10 (Ping). Its fields are not in the code: it travels with
    /// an empty body and all instances compare equal.
    /// </summary>
    public struct SettingsBlock : IPacketComparable
    {
        public void WriteTo(IRemoteSink sink)
        {
        }

        public void ReadFrom(IRemoteSink sink)
        {
        }

        public int CompareTo(object obj)
        {
            return obj is SettingsBlock ? 0 : -1;
        }
    }
}
