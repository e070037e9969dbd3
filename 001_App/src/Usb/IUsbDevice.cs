/*
 * Declares the USB device contract that IMonitor.Info returns. It has getters for timeout, code
 * and buffer values, a slot for a pending callback, and many calls that return a bool for byte
 * exchange, block transfer, date, status and notification, most of which take an int timeout. Any
 * results beyond that bool come back through ref or out parameters.
 */
using System;
using System.Threading;

using App.Protocol;
using App.Commands;
using App.Hardware;
using App.Monitoring;
using App.Settings;

namespace App.Usb
{
    public interface IUsbDevice
    {
        /// <summary>
        /// These two get and set a single UsbCallback; once stored, it can be invoked later to
        /// produce a bool.
        /// </summary>
        UsbCallback ReadPendingValue();
        void WritePendingValue(UsbCallback value);
        int Timeout();
        int GetActiveCode();

        void RegisterHandler(EventHandler e);

        uint Buffer();
        uint LegacyByteCount();
        uint Timeout2();

        void SendIdle();

        bool LegacyExchangeBytes(byte[] dataTX, int offsetTX, int countTX, ref byte[] dataRX, int offsetRX, int countRX, int timeout);
        bool TryPing(int timeout);
        bool TryInitializeDevice(ChannelFlags action, int timeout);
        bool LegacySendBlock(uint external, byte[] data, int index, ushort count, int timeout);
        /// <summary>
        /// The WithState variants also take a ProgressTracker by ref, so the implementation may
        /// replace the caller's tracker.
        /// </summary>
        bool LegacySendBlockWithState(uint external, byte[] data, int index, ushort count, int timeout, ref ProgressTracker canceler);
        bool LegacyReceiveBlock(uint external, ref byte[] data, int index, ushort count, int timeout);
        bool LegacyReceiveBlockWithState(uint external, ref byte[] data, int index, ushort count, int timeout, ref ProgressTracker canceler);
        bool PlaySequence(bool fullMemory, ChannelLimits[] factor, int addressMonitoring, int addressFactor);
        bool TrySetTimestamp(System.DateTime dateTime, Flag source, int timeout);
        bool TryReadDate(ref System.DateTime dateTime, int timeout);
        bool LegacyReadStatus(ref BatteryLevel version, int timeout);
        bool TryReadLicense(ref DataHeader info, int timeout);
        bool LegacySetWord(ref ushort code, int timeout);
        bool LegacyAcknowledge(int timeout);
        bool LegacySetWordAlt(ref ushort errorCode, int timeout);
        bool LegacyNotify(Priority command, Reserved dataRX, int timeout);
        /// <summary>
        /// Every implementation must assign out parameters such as master and eeprom before it
        /// returns, even when it returns false.
        /// </summary>
        bool LegacyGetFlag(out bool master, int timeout);
        bool LegacySendFrame(ushort address, byte[] data, byte count, int timeout, int external);
        bool LegacySendFrameAlt(ushort address, byte[] data, byte count, int timeout, int external);
        bool LegacyNotifyCode(Priority command, uint address, int timeout);
        bool LegacyDispatch(string password, int timeout);
        bool LegacyGetFlagByName(string password, out bool eeprom, int timeout);
        bool LegacyGetFlagAlt(out bool master, int timeout);
    }

    /// <summary>
    /// A callback that takes no arguments and returns a bool.
    /// </summary>
    public delegate bool UsbCallback();
}
