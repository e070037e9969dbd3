using System;
using App.Hardware;
using App.Protocol;
using App.Settings;
using App.Usb;

namespace App.Commands
{
    /// <summary>
    /// DeviceSession that answers the commands it receives: each received frame goes to
    /// DispatchCommand, and a command left with a Response other than Ok is answered with that
    /// Response as the status. The device operations of IUsbDevice that this channel does not
    /// have fail (false) here; subclasses override what their device offers.
    /// </summary>
    public class FallbackChannelType : DeviceSession, IUsbDevice, IChannelControl
    {
        private IChannelControl.ResponseCode response;
        private UsbCallback pendingValue;
        private EventHandler progressHandler;

        public FallbackChannelType(CommandPacket connection)
            : base(connection)
        {
        }

        public IChannelControl.ResponseCode Response
        {
            get { return this.response; }
            set { this.response = value; }
        }

        void IChannelControl.SetSequence(int value)
        {
            this.SetSequence((byte)value);
        }

        protected override void HandleCommand()
        {
            this.response = IChannelControl.ResponseCode.Ok;
            this.DispatchCommand();
            if (this.response != IChannelControl.ResponseCode.Ok)
                this.SendResponse(this.response, null);
        }

        /// <summary>
        /// Commands no subclass knows are not supported.
        /// </summary>
        protected virtual void DispatchCommand()
        {
            this.response = IChannelControl.ResponseCode.NotSupported;
        }

        /// <summary>
        /// Reply to the received command: its echo and sequence, the code as status, the arguments.
        /// </summary>
        protected void SendResponse(IChannelControl.ResponseCode code, object[] args)
        {
            this.SendPacketWithArgs((byte)code, args);
        }

        /// <summary>
        /// Hands the tracker and its code to the handler given to RegisterHandler.
        /// </summary>
        public void ReportProgress(ProgressTracker progress, ushort code)
        {
            EventHandler handler = this.progressHandler;
            if (handler != null)
                handler(this, new ValueEventArgs(new object[] { progress, code }));
        }

        public void RegisterHandler(EventHandler handler) { this.progressHandler = handler; }
        public UsbCallback ReadPendingValue() { return this.pendingValue; }
        public void WritePendingValue(UsbCallback value) { this.pendingValue = value; }

        /// <summary>
        /// Largest data chunk of one write and of one read: 4 below the link's limits.
        /// </summary>
        public int Timeout() { return this.GetConnection().Handle() - 4; }
        public int GetActiveCode() { return this.GetConnection().Baud() - 4; }
        public uint Buffer() { return 0; }
        public virtual uint LegacyByteCount() { return 0; }
        public uint Timeout2() { return this.LegacyByteCount(); }
        public void SendIdle() { }
        // This channel has no host mode, limits or channels of its own to set or select.
        void IChannelControl.SetHost(bool value) { }
        void IChannelControl.SetLimits(int first, int second) { }
        bool IChannelControl.SelectChannel(IChannelControl.ChannelNumber number, int timeout) { return false; }

        public virtual bool TryPing(int timeout) { return false; }
        public virtual bool TryInitializeDevice(ChannelFlags action, int timeout) { return false; }
        public virtual bool TrySetFlag(bool value, int timeout) { return false; }
        public virtual bool TrySetFlagList(bool value, ChannelLimits[] limits, int timeout) { return false; }
        public virtual bool TrySetTime(DateTime time, int timeout) { return false; }
        public virtual bool TrySetTimestamp(DateTime time, Flag flag, int timeout) { return false; }
        public virtual bool TryReadDate(ref DateTime time, int timeout) { return false; }
        public virtual bool TryReset(int timeout) { return false; }
        public virtual bool TryReadLicense(ref DataHeader header, int timeout) { return false; }
        public virtual bool PlaySequence(bool fullMemory, ChannelLimits[] limits, int addressMonitoring, int addressFactor) { return false; }
        public virtual bool LegacyReadStatus(ref BatteryLevel level, int timeout) { return false; }
        public virtual bool LegacyExchangeBytes(byte[] dataTX, int offsetTX, int countTX, ref byte[] dataRX, int offsetRX, int countRX, int timeout) { return false; }
        public virtual bool LegacySendBlock(uint address, byte[] data, int index, ushort count, int timeout) { return false; }
        public virtual bool LegacySendBlockWithState(uint address, byte[] data, int index, ushort count, int timeout, ref ProgressTracker progress) { return false; }
        public virtual bool LegacyReceiveBlock(uint address, ref byte[] data, int index, ushort count, int timeout) { return false; }
        public virtual bool LegacyReceiveBlockWithState(uint address, ref byte[] data, int index, ushort count, int timeout, ref ProgressTracker progress) { return false; }
        public virtual bool LegacySetWord(ref ushort value, int timeout) { return false; }
        public virtual bool LegacySetWordAlt(ref ushort value, int timeout) { return false; }
        public virtual bool LegacyAcknowledge(int timeout) { return false; }
        public virtual bool LegacyNotify(Priority priority, Reserved reserved, int timeout) { return false; }
        public virtual bool LegacyGetFlag(out bool value, int timeout) { value = false; return false; }
        public virtual bool LegacySendFrame(ushort address, byte[] data, byte count, int timeout, int external) { return false; }
        public virtual bool LegacySendFrameAlt(ushort address, byte[] data, byte count, int timeout, int external) { return false; }
        public virtual bool LegacyNotifyCode(Priority priority, uint code, int timeout) { return false; }
        public virtual bool LegacyDispatch(string password, int timeout) { return false; }
        public virtual bool LegacyGetFlagByName(string password, out bool value, int timeout) { value = false; return false; }
        public virtual bool LegacyGetFlagAlt(out bool value, int timeout) { value = false; return false; }
    }
}
