/*
 * Names two port speed codes held as ushort: Low is 501 and Full is 502.
 */
namespace App.Devices
{
    public enum PortSpeed : ushort
    {
        Full = 502, Low = 501
    }
}
