namespace App.Protocol
{
    /// <summary>
    /// Single-bit masks that are ORed into SystemInfoExporter.CollectedFlags, one bit for each
    /// hardware property found.
    /// </summary>
    public class StatusFlags
    {
        public const long Flag1 = 1;
        public const long Flag2 = 2;
        public const long Flag4 = 4;
        public const long Flag8 = 8;
        public const long Flag16 = 16;
        public const long Flag32 = 32;
        public const long Flag64 = 64;
        public const long Flag128 = 128;
        public const long Flag256 = 256;
        public const long Flag512 = 512;
    }
}
