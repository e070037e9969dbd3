namespace App.Usb
{
    /// <summary>
    /// 0x0259 (601) and 0x025A (602) are the control protocol's Ping and Stop; these differ from
    /// PortSpeed.
    /// </summary>
    public enum UsbSpeed : ushort
    {
        PasswordRequest = 0x0259, DateRequest = 0x025A,
    }
}
