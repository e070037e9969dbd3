namespace App.Hardware
{
    /// <summary>
    /// Read equals Reading (0x12) and Synced equals Syncing (0x8E), so formatting shows the first
    /// name and these pairs cannot be told apart.
    /// </summary>
    public enum Status : byte
    {
        Ready = 0x10, Busy = 0x11, Reading = 0x12, Read = 0x12, Writing = 0x13, Written = 0x14,
        Erasing = 0x48, Erased = 0x49, Verifying = 0x4A, Verified = 0x4D, Locked = 0x4E, Unlocked = 0x4F,
        Charging = 0x50, Charged = 0x51,
        Connected = 0x88, Disconnected = 0x89, Sending = 0x8A, Sent = 0x8B,  Receiving = 0x8C, Received = 0x8D,
        Syncing = 0x8E, Synced = 0x8E,
        Alarm = 0x9B, Tamper = 0x9C, LowBattery = 0x9D, Fault = 0xFE,
        /// <summary>
        /// Kinds of record in a device image's log. EventDigit is 142: the converter rewrites event
        /// readings as (Status)142 to read them as digits. The other values were chosen here.
        /// </summary>
        Identifier = 0x20, MasterButton = 0x21, ModuleCode = 0x22, Peripheral = 0x23, Battery = 0x24, BatteryCheck = 0x25,
        ExtendedIdentifier = 0x26, ExtendedData = 0x27, EventDigit = 0x8E,
        Event = EventDigit,
    }
}
