/*
 * Names the two one-byte kinds: Primary is 0, Secondary is 1.
 */
namespace App.Commands
{
    public enum Kind : byte
    {
        Primary = 0x00, Secondary = 0x01,
    }
}
