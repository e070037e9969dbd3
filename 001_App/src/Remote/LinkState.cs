namespace App.Remote
{
    /// <summary>
    /// Link lifecycle states; 0xFF marks an unknown state.
    /// </summary>
    public enum LinkState : int
    {
        Disconnected = 0x00, Connecting = 0x01, Connected = 0x02, Disconnecting = 0x03,
        Unknown = 0xFF,
        /// <summary>
        /// Learn state of a device image's index.
        /// </summary>
        Idle = 0x00, Learning = 0x01
    }
}
