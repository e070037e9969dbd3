/*
 * Codes frame types as one byte from 0 to 0x0A, with Unknown at 0xFF.
 */
namespace App.Devices
{
    public enum FrameType : byte
    {
        Data = 0x00, Ack = 0x01, Nak = 0x02, Command = 0x03,
        Response = 0x04, Status = 0x05, Event = 0x06, Config = 0x07,
        Firmware = 0x08, Time = 0x09, Ping = 0x0A,
        Unknown = 0xFF
    }
}
