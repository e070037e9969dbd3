namespace App.Usb
{
    /// <summary>
    /// The 16-bit check of the frames and records: the CRC-16 (polynomial 0xA001 reflected) of
    /// ValueHelper.ComputeCrc16 and of ClientCommand's CCRC16, with the start value as a parameter.
    /// A block followed by its complemented check, low byte first, comes out as 0xB001.
    /// </summary>
    internal static class Checksum
    {
        /// <summary>
        /// Start value of a new check, the same zero that ValueHelper.ComputeCrc16 starts from.
        /// </summary>
        internal const ushort Seed = 0;

        internal static ushort Update(ushort crc, byte value)
        {
            return Compute(crc, new byte[] { value }, 1);
        }

        /// <summary>
        /// Folds the first count bytes of data into crc.
        /// </summary>
        internal static ushort Compute(ushort crc, byte[] data, int count)
        {
            CRC.CCRC16 check = new CRC.CCRC16();
            check.Reset(crc);
            check.Process(data, (ulong)count);
            return check.Result();
        }
    }
}
