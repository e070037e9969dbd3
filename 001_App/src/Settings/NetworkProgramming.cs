using System;
using System.IO;
using App.Devices;
using App.Monitoring;
using App.Protocol;
using App.Remote;

namespace App.Settings
{
    /// <summary>
    /// Network programming of the reader: how it calls the host (dial-up fields, host and port).
    /// The record is the fields below, in this order, through BinaryIo; that layout is not in the
    /// code and was chosen here.
    /// </summary>
    public class NetworkProgramming
    {
        /// <summary>
        /// Holds a MonitorCommand as a ushort. Only MonitorCommand.ProgramNetwork counts toward
        /// networkDefined.
        /// </summary>
        private ushort action;
        /// <summary>
        /// Bit 0 set: "network not defined".
        /// </summary>
        private byte actionFlags;
        private byte networkType;
        private string description;
        private byte localeInSpace;
        private string areaCode;
        private uint countryCode;
        private uint countryId;
        private string prefixPhoneNumber;
        private string phoneNumber;
        private byte retryCount;
        private ushort retryInterval;
        private string user;
        private string password;
        private byte authentication;
        private byte tonePulse;
        private byte speakerVolume;
        private uint speed;
        private byte waitSignalBeforeDial;
        private ushort timeCancelCallIdle;
        private byte useErrorControl;
        private byte useErrorControlRequestToConnection;
        private byte useErrorControlCompactData;
        private byte modulationType;
        private string host;
        private ushort port;

        public NetworkProgramming()
        {
            // Strings start empty and the network not defined before anything is set or read.
            this.Reset();
        }

        #region properties

        public void setActionCommand(MonitorCommand value) { this.action = (ushort)value; }
        /// <summary>
        /// The action flags with the "network not defined" bit set to notDefined.
        /// </summary>
        public byte getActionNetworkDefined(int notDefined) { return (byte)((this.actionFlags & ~1) | (notDefined & 1)); }
        /// <summary>
        /// getActionNetworkDefined only computes a value; the field changes only here, where the
        /// whole byte is stored, bit 0 included. Getter example: flags 0x06 with notDefined 1 gives
        /// 0x07, and with notDefined 2 gives 0x06, since only bit 0 of notDefined is used.
        /// </summary>
        public void setActionNetworkDefined(byte value) { this.actionFlags = value; }
        /// <summary>
        /// Both conditions are needed. After Reset, bit 0 is set, so a reset record reads as not
        /// defined whatever action holds.
        /// </summary>
        public bool networkDefined() { return (this.action == (ushort)MonitorCommand.ProgramNetwork) && ((this.actionFlags & 1) == 0); }
        /// <summary>
        /// The enum getters cast the stored byte without a range check, so a record read from a
        /// stream can yield a value that is not a named member of the enum.
        /// </summary>
        public ModemType getNetworkType() { return (ModemType)this.networkType; }
        public string getDescription() { return this.description; }
        public bool useLocaleInSpace() { return this.localeInSpace != 0; }
        public void setUseLocaleInSpace(bool value) { this.localeInSpace = (byte)(value ? 1 : 0); }
        public string getAreaCode() { return this.areaCode; }
        public void setAreaCode(string value) { this.areaCode = value; }
        public uint getCountryCode() { return this.countryCode; }
        public void setCountryCode(uint value) { this.countryCode = value; }
        public uint getCountryId() { return this.countryId; }
        public void setCountryId(uint value) { this.countryId = value; }
        public string getPrefixPhoneNumber() { return this.prefixPhoneNumber; }
        public void setPrefixPhoneNumber(string value) { this.prefixPhoneNumber = value; }
        public string getPhoneNumber() { return this.phoneNumber; }
        public void setPhoneNumber(string value) { this.phoneNumber = value; }
        public byte getRetryCount() { return this.retryCount; }
        public void setRetryCount(byte value) { this.retryCount = value; }
        public ushort getRetryInterval() { return this.retryInterval; }
        public void setRetryInterval(ushort value) { this.retryInterval = value; }
        public string getUser() { return this.user; }
        public void setUser(string value) { this.user = value; }
        public string getPassword() { return this.password; }
        public void setPassword(string value) { this.password = value; }
        public ResponseCode getAuthentication() { return (ResponseCode)this.authentication; }
        public void setAuthentication(ResponseCode value) { this.authentication = (byte)value; }
        public StandardKind getTonePulse() { return (StandardKind)this.tonePulse; }
        public void setTonePulse(StandardKind value) { this.tonePulse = (byte)value; }
        public Direction getSpeakerVolume() { return (Direction)this.speakerVolume; }
        public void setSpeakerVolume(Direction value) { this.speakerVolume = (byte)value; }
        /// <summary>
        /// Unlike the other enums, BaudRate is kept in a uint field, so a value is not cut down to
        /// a byte on the way in.
        /// </summary>
        public BaudRate getSpeed() { return (BaudRate)this.speed; }
        public void setSpeed(BaudRate value) { this.speed = (uint)value; }
        public bool getWaitSignalBeforeDial() { return this.waitSignalBeforeDial != 0; }
        public void setWaitSignalBeforeDial(bool value) { this.waitSignalBeforeDial = (byte)(value ? 1 : 0); }
        public ushort getTimeCancelCallIdle() { return this.timeCancelCallIdle; }
        public void setTimeCancelCallIdle(ushort value) { this.timeCancelCallIdle = value; }
        public bool getUseErrorControl() { return this.useErrorControl != 0; }
        public void setUseErrorControl(bool value) { this.useErrorControl = (byte)(value ? 1 : 0); }
        public bool getUseErrorControlRequestToConnection() { return this.useErrorControlRequestToConnection != 0; }
        public void setUseErrorControlRequestToConnection(bool value) { this.useErrorControlRequestToConnection = (byte)(value ? 1 : 0); }
        public bool getUseErrorControlCompactData() { return this.useErrorControlCompactData != 0; }
        public void setUseErrorControlCompactData(bool value) { this.useErrorControlCompactData = (byte)(value ? 1 : 0); }
        public ConnectionStandard getModulationType() { return (ConnectionStandard)this.modulationType; }
        public void setModulationType(ConnectionStandard value) { this.modulationType = (byte)value; }
        public string getHost() { return this.host; }
        public void setHost(string value) { this.host = value; }
        public ushort getPort() { return this.port; }
        public void setPort(ushort value) { this.port = value; }

        #endregion

        /// <summary>
        /// Empties every field; the network counts as not defined.
        /// </summary>
        public void Reset()
        {
            this.action = 0;
            // Bit 0 starts set so that networkDefined is false after Reset.
            this.actionFlags = 1;
            this.networkType = this.localeInSpace = this.retryCount = this.authentication = 0;
            this.tonePulse = this.speakerVolume = this.waitSignalBeforeDial = this.modulationType = 0;
            this.useErrorControl = this.useErrorControlRequestToConnection = this.useErrorControlCompactData = 0;
            this.countryCode = this.countryId = this.speed = 0;
            this.retryInterval = this.timeCancelCallIdle = this.port = 0;
            // Strings are reset to string.Empty rather than null, so getters return empty text
            // after Reset.
            this.description = this.areaCode = this.prefixPhoneNumber = this.phoneNumber = string.Empty;
            this.user = this.password = this.host = string.Empty;
        }

        /// <summary>
        /// Like UserSettings, a plain record on the stream (no block header): the ArchiveStore
        /// writes it after its checked block.
        /// </summary>
        public bool Serialize(Stream stream, bool reading)
        {
            // The order of these calls is the record layout. Reordering, adding or removing a
            // field makes records written earlier read into the wrong fields. && stops at the
            // first failed transfer: on a failed read, false is returned and the fields after it
            // keep their former values.
            return BinaryIo.Transfer(ref this.action, stream, reading)
                && BinaryIo.Transfer(ref this.actionFlags, stream, reading)
                && BinaryIo.Transfer(ref this.networkType, stream, reading)
                && BinaryIo.Transfer(ref this.description, stream, reading)
                && BinaryIo.Transfer(ref this.localeInSpace, stream, reading)
                && BinaryIo.Transfer(ref this.areaCode, stream, reading)
                && BinaryIo.Transfer(ref this.countryCode, stream, reading)
                && BinaryIo.Transfer(ref this.countryId, stream, reading)
                && BinaryIo.Transfer(ref this.prefixPhoneNumber, stream, reading)
                && BinaryIo.Transfer(ref this.phoneNumber, stream, reading)
                && BinaryIo.Transfer(ref this.retryCount, stream, reading)
                && BinaryIo.Transfer(ref this.retryInterval, stream, reading)
                && BinaryIo.Transfer(ref this.user, stream, reading)
                && BinaryIo.Transfer(ref this.password, stream, reading)
                && BinaryIo.Transfer(ref this.authentication, stream, reading)
                && BinaryIo.Transfer(ref this.tonePulse, stream, reading)
                && BinaryIo.Transfer(ref this.speakerVolume, stream, reading)
                && BinaryIo.Transfer(ref this.speed, stream, reading)
                && BinaryIo.Transfer(ref this.waitSignalBeforeDial, stream, reading)
                && BinaryIo.Transfer(ref this.timeCancelCallIdle, stream, reading)
                && BinaryIo.Transfer(ref this.useErrorControl, stream, reading)
                && BinaryIo.Transfer(ref this.useErrorControlRequestToConnection, stream, reading)
                && BinaryIo.Transfer(ref this.useErrorControlCompactData, stream, reading)
                && BinaryIo.Transfer(ref this.modulationType, stream, reading)
                && BinaryIo.Transfer(ref this.host, stream, reading)
                && BinaryIo.Transfer(ref this.port, stream, reading);
        }
    }
}
