namespace App.Hardware
{
    /// <summary>
    /// Models 1 to 12 are sequential; codes from 0x0101 form a separate group.
    /// </summary>
    public enum GuardusModel : ushort
    {
		GuardusG3 = 1,
		GuardusG5 = 2,
		GuardusGi = 3,
		GuardusG7 = 4,
		GuardusG3v9 = 5,
		GuardusT = 6,
		Celular = 7,
		GuardusG3v9L = 8,
		CollectorGPRS = 9,
		GuardusG1 = 10,
		GuardusG5Blue = 11,
		GuardusG5v9 = 12,
		/// <summary>
		/// BumpValve, Standard and GPS_Azimuth are named by their callers; their values are not in
		/// the code and were chosen here, after the last of each group.
		/// </summary>
		BumpValve = 13,
		Standard = 14,

		ThePipe = 0x0101,
		ActiveGuard = 0x0102,
		GPS = 0x0103,
        M8000 = 0x0104,
		GPS_Azimuth = 0x0105,
		/// <summary>
		/// Unknown is 0xFFFF, the maximum ushort value.
		/// </summary>
		Unknown = 0xFFFF
    }
}
