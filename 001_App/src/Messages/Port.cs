/*
 * Numbers the four message ports in sequence as ushort values, starting at 0x0100.
 */
namespace App.Messages
{
    public enum Port : ushort
    {
        Main = 0x0100, Backup = 0x0101, Data = 0x0102, Control = 0x0103
    }
}
