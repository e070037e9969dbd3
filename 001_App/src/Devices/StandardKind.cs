namespace App.Devices
{
    /// <summary>
    /// Byte codes matching the values of ConnectionStandard, which is int-based.
    /// </summary>
    public enum StandardKind : byte
    {
        NonStandard = 0x01, Standard = 0x02,
    }
}
