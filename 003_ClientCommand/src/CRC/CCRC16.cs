namespace CRC
{
    /// <summary>
    /// Streaming CRC-16 (polynomial 0xA001 reflected, the same as CCustomFunction.CRC16) over the
    /// frames of CDataTransferProtocol. Reset sets the seed, Process adds bytes, Result reads it.
    /// </summary>
    public class CCRC16
    {
        private ushort FValue;

        public void Reset(ushort Seed)
        {
            FValue = Seed;
        }

        public void Process(byte[] Data, ulong Length)
        {
            for (ulong i = 0; i < Length; i++)
            {
                FValue ^= Data[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    FValue = (FValue & 1) != 0 ? (ushort)((FValue >> 1) ^ 0xA001) : (ushort)(FValue >> 1);
                }
            }
        }

        public ushort Result()
        {
            return FValue;
        }
    }
}
