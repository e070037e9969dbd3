/*
 * Downloading and Saved are aliases of Reading (3) and Finished (4).
 */
namespace App.Devices
{
    public enum ReaderStatus : byte
    {
        Idle = 0x00, Connecting = 0x01, Connected = 0x02, Reading = 0x03,
        Finished = 0x04, Failed = 0x05, Unknown = 0xFF,
        Downloading = Reading, Saved = Finished
    }
}
