namespace App.Commands
{
    /// <summary>
    /// Control side of a framed channel: the answer a received command gets, the sequence it
    /// starts from and the progress it reports.
    /// </summary>
    public interface IChannelControl
    {
        /// <summary>
        /// Sent as the status byte of a reply; the asking side takes only Ok as success.
        /// </summary>
        enum ResponseCode : byte
        {
            Ok = 0,
            Error = 1,
            EndOfData = 2,
            NotSupported = 3
        }

        enum ChannelNumber
        {
            Primary = 0,
            Secondary = 1
        }

        ResponseCode Response { get; set; }

        void SetSequence(int value);

        void ReportProgress(ProgressTracker progress, ushort code);

        /// <summary>
        /// DeviceBase sets its fallback channel as the host side; LegacyDevice sets limits and
        /// selects a channel before it reads a collector over it.
        /// </summary>
        void SetHost(bool value);

        void SetLimits(int first, int second);

        bool SelectChannel(ChannelNumber number, int timeout);
    }
}
