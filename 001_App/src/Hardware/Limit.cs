/*
 * Maximum is 0x99 and Minimum is 0x97; 0x98 between them has no name.
 */
namespace App.Hardware
{
    public enum Limit : int
    {
        Maximum = 0x99, Minimum = 0x97,
    }
}
