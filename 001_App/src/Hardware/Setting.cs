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
        Firmware = 0x90,
        /// <summary>
        /// Kinds of identifier a program labels. KeyboardEntry is type 128 (the converter writes
        /// keyboard entries as 128); Unassigned marks "no kind yet". The other values are not in
        /// the code and were chosen here.
        /// </summary>
        CheckPoint = 0x21, Button = 0x22, PatrolOfficer = 0x23, Module = 0x24, Event = 0x25,
        KeyboardEntry = Factory, Unassigned = Invalid
    }
}
