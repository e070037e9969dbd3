namespace App.Monitoring
{
    using System;
    using App.Files;
    using App.Hardware;
    using App.Remote;

    /// <summary>
    /// UsbInterface's commands to the download interface itself, not to the reader in it. Each
    /// command is the start byte, a code and the complemented CRC-8 of the two, as ReadDate and
    /// ReadIdentity send them.
    /// </summary>
    public class TransportLink
    {
        private UsbInterface owner;

        public TransportLink(UsbInterface owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// The status comes from the interface's identity: its family byte is the interface kind,
        /// and the name is the port, so the item's NumericId is the port number.
        /// </summary>
        public bool ReadStatus(ref MessageHeader header, int timeout)
        {
            DeviceSerial identity = new DeviceSerial();
            if (!this.owner.ReadIdentity(ref identity, timeout))
            {
                return false;
            }
            header.Reset();
            header.SetKind((DeviceKind)identity.GetFamily());
            header.SetName(this.owner.PortName());
            header.SetSize((ushort)this.owner.Baud());
            return true;
        }

        /// <summary>
        /// ModeA switches the interface with code 0x97 and the other modes with 0x99, as
        /// LegacyDevice does; the reply is a nonzero status byte and its complemented CRC-8.
        /// </summary>
        public bool SetMode(Option mode, int timeout)
        {
            byte[] command = new byte[3] { 90, (byte)((mode == Option.ModeA) ? 0x97 : 0x99), 0 };
            byte[] reply = new byte[2];
            command[2] = (byte)~CRC.CCRC8.Calc(0, command, 2);
            this.owner.Delay(timeout);
            return this.owner.SendRaw(command, 0, 3) && (this.owner.ReadBytes(reply, 0, 2) == 2) && (reply[0] != 0)
                && ((byte)~CRC.CCRC8.Calc(0, reply, 1) == reply[1]);
        }

        public bool SelectChannel(int timeout)
        {
            return this.owner.Delay(timeout);
        }
    }
}
