/*
 * A two-state switch with Off at 0, so default(Toggle) is Off.
 */
namespace App.Files
{
    public enum Toggle : int
    {
        Off = 0, On = 1
    }
}
