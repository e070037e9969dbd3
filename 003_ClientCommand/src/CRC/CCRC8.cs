namespace CRC
{
    /// <summary>
    /// The 1-Wire CRC-8 (polynomial x^8 + x^5 + x^4 + 1, reflected 0x8C) of the identifiers.
    /// </summary>
    public class CCRC8
    {
        public static byte Calc(byte Seed, byte[] Data, uint Length)
        {
            byte vCRC = Seed;
            for (uint i = 0; i < Length; i++)
            {
                vCRC ^= Data[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    vCRC = (vCRC & 1) != 0 ? (byte)((vCRC >> 1) ^ 0x8C) : (byte)(vCRC >> 1);
                }
            }
            return vCRC;
        }
    }
}
