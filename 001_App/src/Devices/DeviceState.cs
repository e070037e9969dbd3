/*
 * Numbers the device states as one byte, from Idle (0) to Timeout (8).
 */
namespace App.Devices
{
    public enum DeviceState : byte
    {
        Idle = 0x00, Opening = 0x01, Open = 0x02, Reading = 0x03,
        Writing = 0x04, Closing = 0x05, Closed = 0x06, Error = 0x07,
        Timeout = 0x08
    }
}
