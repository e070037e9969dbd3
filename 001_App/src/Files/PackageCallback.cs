/*
 * A delegate called with a DeviceSerial that returns nothing.
 */
using App.Hardware;

namespace App.Files
{
    public delegate void PackageCallback(DeviceSerial serial);
}
