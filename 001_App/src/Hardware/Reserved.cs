/*
 * One-byte codes: None is 0, Receive is 1 and Transmit is 2.
 */
namespace App.Hardware
{
    public enum Reserved : byte
    {
        None = 0x00, Receive = 0x01, Transmit = 0x02

    }
}
