/*
 * Ranks five one-byte levels, from None (0) up to Critical (4).
 */
namespace App.Commands
{
    public enum Level : byte
    {
        None = 0x00, Low = 0x01, Medium = 0x02, High = 0x03,
        Critical = 0x04
    }
}
