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
    }
}
