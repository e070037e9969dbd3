using System;

namespace App.Hardware
{
    /// <summary>
    /// Firmware at 0x90 is declared after Invalid, so member order does not follow value order.
    /// </summary>
    public enum Setting : byte
    {
        None = 0x00, Clock = 0x01, Alarm = 0x02, Sound = 0x03, Light = 0x04, Password = 0x0A, Network = 0x12, Memory = 0x4A,
        Factory = 0x80, Invalid = 0xFF,
        Firmware = 0x90
    }
}
