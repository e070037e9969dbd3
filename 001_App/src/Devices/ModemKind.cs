/*
 * Gprs (3) is declared after Unknown (255); the order of declaration doesn't change any value.
 */
namespace App.Devices
{
    public enum ModemKind : byte
    {
        Internal = 1, External = 2, Unknown = 255, Gprs = 3
    }
}
