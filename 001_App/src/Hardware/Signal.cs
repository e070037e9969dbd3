/*
 * One-byte signal codes: NotStarted is 0, while Off, Full and Unknown sit high at 0xF0, 0xFE and
 * 0xFF.
 */
using System;

namespace App.Hardware
{
    public enum Signal : byte
    {
        Short = 0x01, Long = 0x10, Double = 0x24, Triple = 0x45, Alarm = 0x63, Success = 0x72,
        Failure = 0x81, Warning = 0x90,
        Off = 0xF0, Unknown = 0xFF, NotStarted = 0x00, Full = 0xFE
    }
}
