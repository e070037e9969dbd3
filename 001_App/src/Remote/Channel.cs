namespace App.Remote
{
    /// <summary>
    /// Physical path used for the link.
    /// </summary>
    public enum Channel : int
    {
        None = 0x00,
        Serial = 0x01,
        Usb = 0x02,
        Network = 0x03,
        /// <summary>
        /// The same two bits as a patrol circuit's check mode (PackedHeader.GetMode).
        /// </summary>
        Normal = 0x00, Sequential = 0x01, Unordered = 0x02, MinimalCount = 0x03,
    }
}
