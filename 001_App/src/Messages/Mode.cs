/*
 * Selects the message mode as one byte: Normal is 0 and Extended is 1.
 */
namespace App.Messages
{
    public enum Mode : byte
    {
        Normal = 0x00, Extended = 0x01
    }
}
