using System;

namespace App.Hardware
{
	/// <summary>
	/// Register addresses in arbitrary order; each member must match its exact value.
	/// </summary>
	public enum Register2 : int
    {
        Control = 0x66, Status = 0xE5, Config = 0x75, Timer = 0x1D, Counter = 0x65, Address = 0x67,
        Data = 0x03, Mode = 0x6B,
        Interrupt = 0xA3, Clock = 0x96,
        Power = 0x4C, Memory = 0x17,
        /// <summary>
        /// Codes of an event-digit log record: the digits, then the commit and clear keys.
        /// </summary>
        Digit0 = 0, Digit1 = 1, Digit2 = 2, Digit3 = 3, Digit4 = 4, Digit5 = 5, Digit6 = 6, Digit7 = 7, Digit8 = 8, Digit9 = 9,
        Commit = 0x0A, Clear = 0x0B,
    }
}
