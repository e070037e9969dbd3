/*
 * Runs a device that hands status, mode and channel selection to a TransportLink. ReadStatus asks
 * the transport only while statusBuffer has kind Undefined and the device date is not before
 * LegacyCutoffDate; otherwise it returns the cached buffer. SetMode raises the timeout to at least
 * 2000 ms, then either picks the primary channel by license model for ModeC or tries the primary,
 * secondary and fallback channels in turn. WriteBytes sends data starting with 0xC0 as it is and
 * wraps everything else with SendFrame.
 */
namespace App.Monitoring
{
    using System;
    using System.Linq;
    using App.Files;
    using App.Remote;
    using App.Protocol;
    using App.Commands;
    using App.Settings;
    using App.Hardware;
    using App.Usb;

    public class UsbInterface : DeviceBase
    {
        /// <summary>
        /// Must agree with Baud, which returns 0x80.
        /// </summary>
        private const int PayloadSize = 128;
        private TransportLink transport;
        protected static DateTime LegacyCutoffDate = new DateTime(2008, 4, 28);

        public UsbInterface(int port)
            : base(port)
        {
            this.transport = new TransportLink(this);
        }

        /// <summary>
        /// connected is set only when the status read during the base HasKey reports DownloadiRFv2.
        /// SelectChannel with 3000 ms runs whatever the result, even after the base HasKey has
        /// closed the port on failure.
        /// </summary>
        public override bool HasKey()
        {
            bool result = base.HasKey();
            if (result && (this.statusBuffer.GetKind() == DeviceKind.DownloadiRFv2))
            {
                this.connected = true;
            }
            this.SelectChannel(0xbb8);
            return result;
        }

        public override int Handle()
        {
            return 0x20;
        }

        public override int Baud()
        {
            return 0x80;
        }

        public override bool IsSupported()
        {
            return true;
        }

        public TransportLink GetTransport()
        {
            return this.transport;
        }

        public void SetTransport(TransportLink link)
        {
            this.transport = link;
        }

        public override bool IsReady()
        {
            return this.connected;
        }

        public override bool ReadStatus(ref MessageHeader header, int timeout)
        {
            bool result;
            // During HasKey, header is statusBuffer itself, so a successful transport read fills
            // the cache that later calls return.
            if (this.statusBuffer.GetKind() == DeviceKind.Undefined)
            {
                System.DateTime deviceDate = System.DateTime.MinValue;
                if (this.ReadDate(ref deviceDate) && (deviceDate >= LegacyCutoffDate))
                {
                    result = this.transport.ReadStatus(ref header, timeout);
                }
                else
                {
                    result = false;
                }
            }
            else
            {
                header = this.statusBuffer;
                result = true;
            }
            return result;
        }

        public override bool SendCommand(DeviceSession.SessionStatus status, int timeout)
        {
            return true;
        }

        public override bool SetMode(Option mode, int timeout)
        {
            // The timeout is raised to at least 2000 ms: 500 becomes 2000, while 5000 stays 5000.
            timeout = Math.Max(0x7d0, timeout);
            bool result;
            if (this.transport.SetMode(mode, timeout))
            {
                result = true;
            }
            else
            {
                result = false;
            }
            if (result)
            {
                if (mode == Option.ModeC)
                {
                    result = this.SelectPrimaryChannel(timeout);
                }
                else
                {
                    result = this.OpenChannel(timeout);
                }
            }
            return result;
        }

        public override bool SelectChannel(int timeout)
        {
            return this.transport.SelectChannel(timeout);
        }

        /// <summary>
        /// Probes in order: the primary channel with serial family 0x81, then the secondary channel
        /// unless its license shows GuardusG3 with hardware version 3 or higher, then any fallback
        /// license. If all three fail, activeChannel is cleared and the result is false.
        /// </summary>
        public override bool OpenChannel(int timeout)
        {
            DataHeader header = new DataHeader();
            DeviceSerial serial = new DeviceSerial();
            if (((IReader)this.primaryChannel).ReadPageParams(ref serial, timeout) && (serial.GetFamily() == 0x81))
            {
                this.activeChannel = this.primaryChannel;
            }
            else if (((IReader)this.secondaryChannel).TryReadLicense(ref header, timeout)
                && ((header.GetModel() != GuardusModel.GuardusG3) || (header.GetHardwareVersion() < 3)))
            {
                this.activeChannel = this.secondaryChannel;
            }
            else if (this.fallbackChannel.TryReadLicense(ref header, timeout))
            {
                this.activeChannel = this.fallbackChannel;
            }
            else
            {
                this.activeChannel = null;
            }
            return (this.activeChannel != null);
        }

        public override bool WriteBytes(byte[] data, int offset, int count)
        {
            bool result;
            // data must hold at least one element, and the check reads data[0] rather than
            // data[offset]. A 0xC0 first byte goes straight to the inherited transport write with
            // no frame.
            if (data[0] == 0xc0)
            {
                result = base.WriteBytes(data, offset, count);
            }
            else
            {
                result = this.SendFrame(data, offset, count, bufferSize);
            }
            return result;
        }

        /// <summary>
        /// Left empty, so SetTimeout has no effect on this device.
        /// </summary>
        public override void SetTimeout(int timeout)
        {
        }
    }
}
