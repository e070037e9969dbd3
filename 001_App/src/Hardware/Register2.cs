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
    }
}
