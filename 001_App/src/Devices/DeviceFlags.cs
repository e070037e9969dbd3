/*
 * Each member is a separate single bit, so the flags combine with OR; for example Clock|Battery is
 * 5.
 */
using System;

namespace App.Devices
{
    [Flags]
    public enum DeviceFlags : int
    {
        None = 0, Clock = 0x0001, Memory = 0x0002, Battery = 0x0004,
        Sensor = 0x0008, Display = 0x0010, Sound = 0x0020, Light = 0x0040,
        Radio = 0x0080, Usb = 0x0100, Serial = 0x0200,
    }
}
