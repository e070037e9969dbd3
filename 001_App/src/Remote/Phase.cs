/*
 * Numbers the phases 0 to 3: Default, Download, Upload and Configure.
 */
namespace App.Remote
{
    public enum Phase : int
    {
        Default = 0x00, Download = 0x01, Upload = 0x02, Configure = 0x03
    }
}
