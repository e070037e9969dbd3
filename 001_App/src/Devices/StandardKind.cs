namespace App.Devices
{
    /// <summary>
    /// Byte codes matching the values of ConnectionStandard, which is int-based.
    /// </summary>
    public enum StandardKind : byte
    {
        NonStandard = 0x01, Standard = 0x02,
        // Default is not in the code; chosen here as Standard.
        Default = Standard,
    }
}
