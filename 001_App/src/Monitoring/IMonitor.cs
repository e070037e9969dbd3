/*
 * Adds to the USB port contract a connection relay, a receive handler, device info, and status and
 * mode calls that take a timeout.
 */
using System;

using App.Files;
using App.Usb;

namespace App.Monitoring
{
    public interface IMonitor : IUsbPort
    {
        EventRelay Connection { get; }
        EventHandler Receive { get; set; }
        IUsbDevice Info();
        bool ReadStatus(ref MessageHeader header, int timeout);
        bool SetMode(Option mode, int timeout);
        bool IsSupported();
    }
}
