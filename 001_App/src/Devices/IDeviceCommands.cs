/*
 * Declares the write operations on a device: Transfer of a stream, WriteTo, Reset, Finish, and
 * MatchesId with a uint offset.
 */
using System.IO;

namespace App.Devices
{
    public interface IDeviceCommands
    {
        #region Métodos para escrita

        bool Transfer(Stream stream, bool jumpMAData);
        ushort WriteTo(ushort length);
        void Reset();
        void Finish();

        bool MatchesId(uint offset);
        #endregion

    }
}
