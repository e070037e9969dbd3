/*
 * Names small integer constants, several of which share a value: Header and Shift8 are both 8, and
 * Short and Second are both 1.
 */
namespace App.Commands
{
    public enum Offset : int
    {
        First = 0x00, Second = 0x01, Third = 0x02, Fourth = 0x03, Shift8 = 0x08, Shift24 = 0x18, Shift40 = 0x28, Shift56 = 0x38,
        Header = 0x08,
        Short = 0x01, Long = 0x02, Grouped = 0x03, Repeated = 0x04, Sustained = 0x05, Alternating = 0x06, Continuous = 0x07
    }
}
