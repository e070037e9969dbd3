namespace App.Hardware
{
    /// <summary>
    /// Models 1 to 12 are sequential; codes from 0x0101 form a separate group.
    /// </summary>
    public enum EvmevelModel : ushort
    {
		EvmevelG3 = 1,
		EvmevelG5 = 2,
		EvmevelGi = 3,
		EvmevelG7 = 4,
		EvmevelG3v9 = 5,
		EvmevelT = 6,
		Celular = 7,
		EvmevelG3v9L = 8,
		CollectorGPRS = 9,
		EvmevelG1 = 10,
		EvmevelG5Blue = 11,
		EvmevelG5v9 = 12,

		ThePipe = 0x0101,
		ActiveGuard = 0x0102,
		GPS = 0x0103,
        M8000 = 0x0104,
		/// <summary>
		/// Unknown is 0xFFFF, the maximum ushort value.
		/// </summary>
		Unknown = 0xFFFF
    }
}
