/*
 * XML status codes held as ushort, starting at 0x0100; no member is 0.
 */
namespace App.Files
{
    public enum XmlStatus : ushort
    {
        Valid = 0x0100, Invalid = 0x0101, Missing = 0x0102
    }
}
