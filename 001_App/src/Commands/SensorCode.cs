/*
 * Numbers the sensor operations from None (0) to Ping (0x14), with no member at 0x0D; Unknown
 * stands apart at 0xFF.
 */
using System;

namespace App.Commands
{
    public enum SensorCode : int
    {
        None = 0x00, Start = 0x01, Stop = 0x02, Read = 0x03,
        Write = 0x04, Erase = 0x05, Reset = 0x06, Status = 0x07,
        Version = 0x08, Time = 0x09, Date = 0x0A, Config = 0x0B,
        Memory = 0x0C,
		Clock = 0x0E,		// 14
		Battery = 0x0F, Signal = 0x10, Light = 0x11, Sound = 0x12, Identify = 0x13, Ping = 0x14,
        Unknown = 0xFF
    }
}
