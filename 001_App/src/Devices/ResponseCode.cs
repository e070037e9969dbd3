namespace App.Devices
{
    /// <summary>
    /// Zero means success; any nonzero value is a failure or a busy state.
    /// </summary>
    public enum ResponseCode : byte
    {
        Ok = 0, Error = 0x01, Busy = 0x02,
        /// <summary>
        /// No authentication (network programming).
        /// </summary>
        None = 0x00,
    }
}
