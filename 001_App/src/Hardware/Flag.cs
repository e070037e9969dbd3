/*
 * Codes the one-byte source flag, from None (0) to Server (6).
 */
namespace App.Hardware
{
    public enum Flag : byte
    {
        None = 0x00, Manual = 0x01, System = 0x02, Network = 0x03,
        Gps = 0x04, Device = 0x05, Server = 0x06
    }
}
