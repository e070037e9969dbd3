/*
 * Reads a device's identity over USB. TryReadLicense reads the serial and then one state byte, and
 * fills a DataHeader with the serial, a fixed model, a firmware version and options. Every Legacy
 * override is a stub that returns a fixed result without touching the device. The constructor
 * registers the parent's HasKey as a UsbCallback before any read can happen.
 */
using System;
using App.Hardware;
using App.Protocol;
using App.Resources2;
using App.Settings;

namespace App.Usb
{
    public class CollectorHandler : IReader
    {
        public CollectorHandler(CommandPacket parent)
            : base(parent)
        {
            WritePendingValue(new UsbCallback(parent.HasKey));
        }

        ~CollectorHandler()
        {
        }

        /// <summary>
        /// Clears the packet first, then reads in a fixed order: serial, then state byte. A failed
        /// read or a rejected serial throws, and the catch turns that into a false return, so on
        /// failure the packet can be left partly filled.
        /// </summary>
        public override bool TryReadLicense(ref DataHeader packet, int timeout)
        {
            bool ret = true;
            try
            {
                packet.Reset();

                DeviceSerial serialNumber = default(DeviceSerial);
                if ( !base.ReadPageParams(ref serialNumber, timeout) )
                {
                    throw new Exception( StringTable.SerialReadError() );
                }
                packet.SetSerial( serialNumber );

                // Only serial family 0x81 is accepted. By the time any other family is rejected,
                // the serial has already been stored in the packet.
                if (serialNumber.GetFamily() != 0x81)
                {
                    throw new Exception(StringTable.UnsupportedSerialError());
                }

                packet.SetModel( GuardusModel.BumpValve );
                byte state = 0;
                if ( !base.ReadByte( ref state, timeout ) )
                {
                    throw new Exception( StringTable.StateReadError() );
                }
                // The high nibble of the state byte becomes the first version part and the low
                // nibble the second, so a state of 0x23 gives (2, 3).
                packet.SetFirmwareVersion( new FirmwareVersion( ( byte ) ( state >> 4 ), ( byte ) ( state & 0x0F ) ) );

                // Options are set to 1 only for serial numbers above 0x1FFF (8191). For 8191 or
                // less they keep whatever Reset left.
                if (serialNumber.GetSerialNumber() > 0x1FFF)
                    packet.SetOptions((byte)1);
            }
            catch (Exception)
            {
                ret = false;
            }

            packet.ToString();
            packet.ToString();
            packet.ToString();
            return ret;
        }//TryReadLicense()

        /// <summary>
        /// Reports success without sending anything, while every other Legacy method here reports
        /// failure.
        /// </summary>
        public override bool LegacyNotifyCode( Priority log, uint position, int timeout)
        {
            return true;

        }//LegacyNotifyCode()

        public override bool LegacyNotify(Priority log, Reserved record, int timeout)
        {
            return false;
        }//LegacyNotify()

        public override bool LegacyGetFlag(out bool ready, int timeout)
        {
            ready = false;
            return false;
        }//LegacyGetFlag()

        public override bool LegacyDispatch(string endpoint, int timeout)
        {
            return false;
        }//LegacyDispatch()

        /// <summary>
        /// Sets its out flag to true even though it returns false, unlike the other flag getters,
        /// which set false.
        /// </summary>
        public override bool LegacyGetFlagByName(string endpoint, out bool flag, int timeout)
        {
            flag = true;
            return false;
        }//LegacyGetFlagByName()

        public override bool LegacyGetFlagAlt( out bool idle, int timeout)
        {
            idle = false;
            return false;
        }//LegacyGetFlagAlt()

        public override bool LegacySetWord(ref ushort limit, int timeout)
        {
            return false;
        }//LegacySetWord()

        public override bool LegacySetWordAlt(ref ushort value, int timeout)
        {
            return false;
        }//LegacySetWordAlt()

        public override bool LegacyAcknowledge(int timeout)
        {
            return false;
        }//LegacyAcknowledge()
    }//CollectorHandler
}
