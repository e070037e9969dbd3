namespace App.Usb
{
    /// <summary>
    /// Low is 0x0259 (601) and Full is 0x025A (602); these differ from PortSpeed.
    /// </summary>
    public enum UsbSpeed : ushort
    {
        Low = 0x0259, Full = 0x025A,
    }
}
