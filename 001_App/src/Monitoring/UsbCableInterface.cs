using System.IO.Ports;
using App.Remote;

namespace App.Monitoring
{
    /// <summary>
    /// The USB cable download interface: the cable is a serial port, watched as SerialInterface
    /// watches one, but shown as a cable. Without a port it takes the first serial port there is.
    /// </summary>
    public class UsbCableInterface : SerialInterface, IMonitor
    {
        public UsbCableInterface() : this(SerialPort.GetPortNames().Length > 0 ? SerialPort.GetPortNames()[0] : string.Empty)
        {
        }

        public UsbCableInterface(string name) : base(name)
        {
        }

        bool IMonitor.ReadStatus(ref MessageHeader header, int timeout)
        {
            this.ReadStatus(ref header, timeout);
            header.SetKind(DeviceKind.USBCable1Wire);
            return true;
        }
    }
}
