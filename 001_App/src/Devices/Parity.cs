/*
 * No member is 0, so default(Parity) matches no named value.
 */
namespace App.Devices
{
    public enum Parity : int
    {
        Odd = 0x01, Even = 0x02, Unknown = 0xFF
    }
}
