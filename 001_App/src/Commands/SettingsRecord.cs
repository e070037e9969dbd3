using App.Protocol;
using App.Remote;

namespace App.Commands
{
    /// <summary>
    /// Session record of frame kind 7 (Config). Its fields are not in the code: it travels with
    /// an empty body and all instances compare equal.
    /// </summary>
    public struct SettingsRecord : IPacketComparable
    {
        public void WriteTo(IRemoteSink sink)
        {
        }

        public void ReadFrom(IRemoteSink sink)
        {
        }

        public int CompareTo(object obj)
        {
            return obj is SettingsRecord ? 0 : -1;
        }
    }
}
