/*
 * File options with gaps in their values: 11 to 16 have no member, while Compress and Encrypt are
 * 17 and 18.
 */
namespace App.Files
{
    public enum Option : int
    {
        Default = 0, Overwrite = 1, Append = 2, Rename = 3,
        Compress = 17, Encrypt = 18,
        ModeA = 4, ModeB = 5, ModeC = 6, GuardusG = 7, GuardusG9600 = 8, GuardusT = 9, ThePipe = 10,
        Unknown = 255
    }
}
