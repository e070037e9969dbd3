/*
 * Codes device events as one byte numbered 0 to 0x0B, with Unknown at 255.
 */
namespace App.Devices
{
    public enum DeviceEvent : byte
    {
        None = 0x00, PowerOn = 0x01, PowerOff = 0x02, Reading = 0x03,
        Alarm = 0x04, LowBattery = 0x05, Tamper = 0x06, Reset = 0x07,
        Download = 0x08, Configuration = 0x09, TimeChange = 0x0A, Error = 0x0B,
        Unknown = 255
    }
}
