/*
 * The basic port contract: readiness checks, reading bytes into part of a buffer, delays, and the
 * port's name, handle and baud.
 */
namespace App.Usb
{
    public interface IUsbPort
    {
        bool HasKey();
        bool IsReady();
        bool Closed();
        int ReadBytes(byte[] data, int index, int count);
        bool Delay(int timeout);
        string PortName();
        int Handle();
        int Baud();
    }
}
