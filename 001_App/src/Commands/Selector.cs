/*
 * Names two selector values: None is 0 and All is 3.
 */
namespace App.Commands
{
    public enum Selector : int
    {
        None = 0x00,
        All = 0x03,
    }
}
