/*
 * Abstract base for converters that move device data between an XML form and the application's
 * settings and download records. Derived classes implement the stream conversions, while the
 * shared methods here build or read the individual records. The getters turn modem, network and
 * download settings into string-valued records, formatting numbers through CultureFormatter with
 * width specifiers. The matching Set methods read those strings back with hexadecimal parsing and
 * fall back to fixed values when parsing fails. The Set methods take the settings object by ref,
 * create it when null and reset it before applying a record. Most failures are wrapped in
 * CConvertGuardusDataToXmlDataException; the modem getter instead returns null, and the file-path
 * ConvertToXml returns false.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Reflection;

namespace Priteren.Data.Xml
{
    /// <summary>
    /// Classe abstrata para converter dados do guardus para XML.
    /// </summary>
    public abstract class CConvertGuardusDataToXmlData
    {
        #region Métodos abstratos

        /// <summary>
        /// Converts a source stream into the application's data format, written to the destination
        /// stream; this is the reverse of the stream ConvertToXml below.
        /// </summary>
        abstract public void ConvertToGuardusData(Stream srcStream, Stream dstStream);

        /// <summary>
        /// Copies an already deserialized CGuardusXmlData into the given IDataSource instead of
        /// working on raw streams.
        /// </summary>
        abstract public void ConvertToGuardusData(CGuardusXmlData guardusXmlData, App.Protocol.IDataSource guardusData);

        /// <summary>
        /// Stream-level conversion to XML that every derived converter must supply; the path-based
        /// ConvertToXml overload opens both files and delegates here.
        /// </summary>
        abstract public void ConvertToXml(Stream srcStream, Stream dstStream);

        #endregion Métodos abstratos

        #region Métodos virtuais

        /// <summary>
        /// Builds the download record from the interface block of the footer plus details of this
        /// program, so dataFooter and its Download.Interface must be non-null. Any failure,
        /// including a null reference, surfaces as CConvertGuardusDataToXmlDataException with the
        /// cause as inner exception.
        /// </summary>
        virtual public DownloadAttributesRec GetDownloadAttributes(App.Usb.DownloadFile dataFooter)
        {
            App.Files.CultureFormatter ci = new App.Files.CultureFormatter();
            DownloadAttributesRec downloadAttributesRec = null;
            try
            {
                downloadAttributesRec = new DownloadAttributesRec();
                downloadAttributesRec.InterfaceCode = dataFooter.Download.Interface.Code;
                downloadAttributesRec.InterfaceDateTime = dataFooter.Download.Interface.DateTime;
                // The generation time is the current local clock, not a time from the footer,
                // packed by TimeConverter.ToUInt32 and then formatted with the 4 width specifier.
                downloadAttributesRec.SoftwareDateTime = String.Format(ci, "{0:4}", App.Settings.TimeConverter.ToUInt32(DateTime.Now));
                downloadAttributesRec.RemoteID = dataFooter.Download.Interface.Descrition;
                // The assembly of the runtime type is used, so a derived converter in another
                // assembly reports that assembly's name and version.
                downloadAttributesRec.SoftwareName = this.GetType().Assembly.GetName().Name;
                downloadAttributesRec.SoftwareVersion = this.GetType().Assembly.GetName().Version.ToString();
                downloadAttributesRec.MonFwVersion = dataFooter.Download.Interface.MonFwVersion;
                downloadAttributesRec.AppFwVersion = dataFooter.Download.Interface.AppFwVersion;
                downloadAttributesRec.SerialNumber = dataFooter.Download.Interface.SerialNumber;
            }
            catch (Exception ex)
            {
                // The partly filled record is discarded; callers only ever get a complete record
                // or this exception.
                throw new CConvertGuardusDataToXmlDataException("Erro criando DownloadAttributesRec", ex);
            }
            return downloadAttributesRec;
        }

        /// <summary>
        /// Virtual hook for enterprise records taken from the download footer; this base version
        /// builds nothing.
        /// </summary>
        virtual public EnterpriseAttributesRec[] GetEnterpriseAttributes(App.Usb.DownloadFile dataFooter)
        {
            App.Files.CultureFormatter ci = new App.Files.CultureFormatter();
            EnterpriseAttributesRec[] enterpriseAttributesRec = null;
            // Null is returned as is, so callers of the base behaviour must accept a null array.
            return enterpriseAttributesRec;
        }

        #endregion Métodos virtuais

        #region Métodos públicos

        /// <summary>
        /// Turns the modem part of the user settings into a ModemRec of strings. Numbers go through
        /// CultureFormatter with 2, 4 or 8 width specifiers, and SetModemProgramming parses those
        /// fields back as hexadecimal, so the two methods need to stay matched field by field.
        /// </summary>
        public ModemRec GetReaderProgramInterfaceModemAttributes(App.Settings.UserSettings modemProgramming)
        {
            App.Files.CultureFormatter ci = new App.Files.CultureFormatter();
            ModemRec modemRec = new ModemRec();
            try
            {
                // Without a modem programming there is nothing to export; this throw is caught
                // below, so the caller sees null rather than an exception.
                if (!modemProgramming.HasKindGame())
                    throw (new Exception("Não existe uma programação para modem."));

                modemRec.InterfaceCode = String.Format(ci, "{0:2}", (byte)modemProgramming.GetProfile());
                modemRec.Description = modemProgramming.GetNote();
                {
                    // Area and country fields are filled only when IsFlagSet is true and otherwise
                    // stay unset. The phone prefix just below becomes null when GetOverrideId
                    // returns -1, and SetModemProgramming turns that null back into -1 because
                    // int.TryParse fails on it.
                    if (modemProgramming.IsFlagSet())
                    {
	                    modemRec.AreaCode = String.Format(ci, "{0:2}",  modemProgramming.GetSummary());
	                    modemRec.CountryCode = String.Format(ci, "{0:4}", modemProgramming.GetMaxSize());
	                    modemRec.CountryId = String.Format(ci, "{0:4}", modemProgramming.GetMinSize());
                    }
                    // prefix phone number
                    if (modemProgramming.GetOverrideId() != -1)
                        modemRec.PrefixPhoneNumber = String.Format(ci, "{0:2}", (int)modemProgramming.GetOverrideId());
                    else
                        modemRec.PrefixPhoneNumber = null;
	                // phone number
                    modemRec.PhoneNumber = modemProgramming.GetFooter();
	                // outros
	                modemRec.RetryCount = String.Format(ci, "{0:2}", modemProgramming.GetRank());
	                modemRec.RetryInterval = String.Format(ci, "{0:4}", modemProgramming.GetPageSize());
	                modemRec.TonePulse = String.Format(ci, "{0:2}", (byte)modemProgramming.GetMode());
	                modemRec.SpeakerVolume = String.Format(ci, "{0:2}", (byte)modemProgramming.GetCategory());
	                modemRec.Speed = String.Format(ci, "{0:8}", (int)modemProgramming.FindGrade());
	                modemRec.WaitSignalBeforeDial = String.Format(ci, "{0:2}", modemProgramming.GetEnabled());
                    modemRec.TimeCancelCallNotConnected = String.Format(ci, "{0:4}", modemProgramming.GetMinWidth());
	                modemRec.TimeCancelCallIdle = String.Format(ci, "{0:4}", modemProgramming.GetMaxWidth());
                    // The four error-control fields are written only when GetShowHeader is true,
                    // so UseErrorControl always carries true here. When they are absent,
                    // SetModemProgramming parses null, falls back to 0 and sets all four flags to
                    // false.
                    if (modemProgramming.GetShowHeader())
                    {
	                    modemRec.UseErrorControl = String.Format(ci, "{0:2}", 
		                    modemProgramming.GetShowHeader());
	                    modemRec.UseErrorControlRequestToConnection = String.Format(ci, "{0:2}", 
		                    modemProgramming.GetShowFooter());
	                    modemRec.UseErrorControlCompactData = String.Format(ci, "{0:2}", 
		                    modemProgramming.GetAllowEdit());
	                    modemRec.UseErrorControlCellularProtocol = String.Format(ci, "{0:2}", 
		                    modemProgramming.GetAutoSave());
                    }
	                // The priority enum is narrowed to a byte before formatting;
	                // SetModemProgramming uses 2 when this field cannot be parsed back.
	                modemRec.ModulationType = String.Format(ci, "{0:4}", (byte)modemProgramming.GetPriority());
                }
	            // An empty label is stored as null, like a missing one, so the record never
	            // carries an empty ExtraConfiguration.
	            if (modemProgramming.GetLabel() != null && modemProgramming.GetLabel().Length > 0)
                    modemRec.ExtraConfiguration = modemProgramming.GetLabel();
	            else
                    modemRec.ExtraConfiguration = null;
            }
            catch (Exception)
            {
                // Every failure, including a null modemProgramming or a missing programming, ends
                // here, so callers must test the result for null.
                modemRec = null;
            }
            return modemRec;
        }

        /// <summary>
        /// Loads a ModemRec into the user settings, the reverse of
        /// GetReaderProgramInterfaceModemAttributes. The settings object is passed by ref because
        /// it may be replaced with a new instance.
        /// </summary>
        public void SetModemProgramming(ModemRec modemRec, ref App.Settings.UserSettings modemProgramming)
        {
            try
            {
                // A null argument is replaced, so after a successful call the caller's variable
                // always refers to an instance.
                if (modemProgramming == null)
                    modemProgramming = new App.Settings.UserSettings();

                // Reset happens before the record is applied, so any field the record does not set
                // keeps its default. A null modemRec leaves only these defaults.
                modemProgramming.ResetDefaults();
                if (modemRec != null)
                {
                    modemProgramming.SetNote(modemRec.Description);
                    modemProgramming.SetKind(App.Monitoring.MonitorCommand.ProgramModem);
                    modemProgramming.SetLevel(App.Settings.UserSettings.FormatVersion());
                    Byte interfaceCode;
                    // Each numeric field is parsed as hexadecimal and falls back to 0 when it is
                    // missing or malformed. For example "0A" gives 10, while "zz" or null gives 0.
                    if (!Byte.TryParse(modemRec.InterfaceCode, System.Globalization.NumberStyles.HexNumber, null, out interfaceCode))
                        interfaceCode = 0;
                    modemProgramming.SetProfile((App.Remote.ModemType)interfaceCode);
                    modemProgramming.SetSummary(modemRec.AreaCode);
                    UInt16 value;
                    if (!UInt16.TryParse(modemRec.CountryCode, System.Globalization.NumberStyles.HexNumber, null, out value))
                        value = 0;
                    modemProgramming.SetMaxSize((uint)value);
                    if (!UInt16.TryParse(modemRec.CountryId, System.Globalization.NumberStyles.HexNumber, null, out value))
                        value = 0;
                    modemProgramming.SetMinSize((uint)value);
                    UInt32 value32;
                    int valueInt;
                    // The prefix is parsed as a plain decimal int, not hexadecimal. A null or
                    // non-numeric prefix becomes -1, the same value the getter treats as having no
                    // prefix.
                    if (int.TryParse(modemRec.PrefixPhoneNumber, out valueInt))
                        modemProgramming.SetOverrideId(valueInt);
                    else
                        modemProgramming.SetOverrideId(-1);
                    modemProgramming.SetFooter(modemRec.PhoneNumber);
                    // interfaceCode is reused here as a scratch byte for every single-byte field,
                    // not only for the interface code.
                    if (!Byte.TryParse(modemRec.RetryCount, System.Globalization.NumberStyles.HexNumber, null, out interfaceCode))
                        interfaceCode = 0;
                    modemProgramming.SetRank(interfaceCode);
                    if (!UInt16.TryParse(modemRec.RetryInterval, System.Globalization.NumberStyles.HexNumber, null, out value))
                        value = 0;
                    modemProgramming.SetPageSize(value);
                    if (!Byte.TryParse(modemRec.TonePulse, System.Globalization.NumberStyles.HexNumber, null, out interfaceCode))
                        interfaceCode = 0;
                    modemProgramming.SetMode((App.Devices.StandardKind)interfaceCode);
                    if (!Byte.TryParse(modemRec.SpeakerVolume, System.Globalization.NumberStyles.HexNumber, null, out interfaceCode))
                        interfaceCode = 0;
                    modemProgramming.SetCategory((App.Devices.Direction)interfaceCode);
                    if (!UInt32.TryParse(modemRec.Speed, System.Globalization.NumberStyles.HexNumber, null, out value32))
                        value32 = 0;
                    modemProgramming.ApplyGrade((App.Devices.BaudRate)value32);
                    if (!Byte.TryParse(modemRec.WaitSignalBeforeDial, System.Globalization.NumberStyles.HexNumber, null, out interfaceCode))
                        interfaceCode = 0;
                    // Only a parsed value of exactly 1 enables this flag, so "01" is true and "02"
                    // is false. The error-control flags below treat any nonzero value as true.
                    modemProgramming.SetEnabled(interfaceCode == 1);
                    if (UInt16.TryParse(modemRec.TimeCancelCallNotConnected, System.Globalization.NumberStyles.HexNumber, null, out value))
                        modemProgramming.SetMinWidth((ushort)value);
                    else
                        modemProgramming.SetMinWidth((ushort)0);
                    if (!UInt16.TryParse(modemRec.TimeCancelCallIdle, System.Globalization.NumberStyles.HexNumber, null, out value))
                        value = 0;
                    modemProgramming.SetMaxWidth((ushort)value);
                    if (!Byte.TryParse(modemRec.UseErrorControl, System.Globalization.NumberStyles.HexNumber, null, out interfaceCode))
                        interfaceCode = 0;
                    modemProgramming.SetShowHeader(interfaceCode != 0);
                    if (!Byte.TryParse(modemRec.UseErrorControlRequestToConnection, System.Globalization.NumberStyles.HexNumber, null, out interfaceCode))
                        interfaceCode = 0;
                    modemProgramming.SetShowFooter(interfaceCode != 0);
                    if (!Byte.TryParse(modemRec.UseErrorControlCompactData, System.Globalization.NumberStyles.HexNumber, null, out interfaceCode))
                        interfaceCode = 0;
                    modemProgramming.SetAllowEdit(interfaceCode != 0);
                    if (!Byte.TryParse(modemRec.UseErrorControlCellularProtocol, System.Globalization.NumberStyles.HexNumber, null, out interfaceCode))
                        interfaceCode = 0;
                    modemProgramming.SetAutoSave(interfaceCode != 0);
                    // Modulation is the one field whose fallback is 2 instead of 0, so a missing
                    // ModulationType yields ConnectionStandard value 2.
                    if (!Byte.TryParse(modemRec.ModulationType, System.Globalization.NumberStyles.HexNumber, null, out interfaceCode))
                        interfaceCode = 2;
                    modemProgramming.SetPriority((App.Devices.ConnectionStandard)interfaceCode);
                }
            }
            catch (Exception ex)
            {
                // Failures inside the block, such as a throwing setter, are wrapped. By then the
                // settings object may already be partly filled, since it was reset and updated in
                // place.
                throw new CConvertGuardusDataToXmlDataException("Erro criando programação do modem.", ex);
            }
        }

        /// <summary>
        /// Builds a NetworkRec from the network programming, or returns null when no network is
        /// defined. Unlike the modem getter, errors are rethrown wrapped rather than turned into
        /// null.
        /// </summary>
        public NetworkRec GetReaderProgramInterfaceNetworkAttributes(App.Settings.NetworkProgramming networkProgramming)
        {
            App.Files.CultureFormatter ci = new App.Files.CultureFormatter();
            NetworkRec networkRec = null;
            try
            {
                // An undefined network gives a null result without an exception, so callers must
                // handle both outcomes.
                if (networkProgramming.networkDefined())
                {
                    networkRec = new NetworkRec();
                    networkRec.InterfaceCode = String.Format(ci, "{0:2}", (byte)networkProgramming.getNetworkType());
                    networkRec.Description = networkProgramming.getDescription();
                    // Dial-up fields are exported only for the TELEPHONIC type; any other type
                    // carries only the interface code, the description, the host and the port.
                    if (networkProgramming.getNetworkType() == App.Remote.ModemType.TELEPHONIC)
                    {
                        // The area and country fields are written only when the locale flag is
                        // set. SetNetworkProgramming relies on AreaCode being non-null to switch
                        // that flag back on.
                        if (networkProgramming.useLocaleInSpace())
                        {
                            networkRec.AreaCode = String.Format(ci, "{0:2}", networkProgramming.getAreaCode());
                            networkRec.CountryCode = String.Format(ci, "{0:4}", networkProgramming.getCountryCode());
                            networkRec.CountryId = String.Format(ci, "{0:4}", networkProgramming.getCountryId());
                        }
                        networkRec.PrefixPhoneNumber = String.Format(ci, "{0:2}", networkProgramming.getPrefixPhoneNumber());
                        networkRec.PhoneNumber = networkProgramming.getPhoneNumber();
                        networkRec.RetryCount = String.Format(ci, "{0:2}", networkProgramming.getRetryCount());
                        networkRec.RetryInterval = String.Format(ci, "{0:2}", networkProgramming.getRetryInterval());
                        networkRec.User = networkProgramming.getUser();
                        networkRec.Password = networkProgramming.getPassword();
                        networkRec.Authentic = String.Format(ci, "{0:2}", (byte)networkProgramming.getAuthentication());
                        networkRec.TonePulse = String.Format(ci, "{0:2}", (byte)networkProgramming.getTonePulse());
                        networkRec.SpeakerVolume = String.Format(ci, "{0:2}", (byte)networkProgramming.getSpeakerVolume());
                        networkRec.Speed = String.Format(ci, "{0:8}", (int)networkProgramming.getSpeed());
                        // Boolean settings are written as 1 or 0 before formatting, so each reads
                        // back as a byte that the setter compares with zero.
                        networkRec.WaitSignalBeforeDial = String.Format(ci, "{0:2}", networkProgramming.getWaitSignalBeforeDial() ? 1 : 0);
                        networkRec.TimeCancelCallIdle = String.Format(ci, "{0:2}", networkProgramming.getTimeCancelCallIdle());
                        networkRec.UseErrorControl = String.Format(ci, "{0:2}", networkProgramming.getUseErrorControl() ? 1 : 0);
                        networkRec.UseErrorControlRequestToConnection = String.Format(ci, "{0:2}", networkProgramming.getUseErrorControlRequestToConnection() ? 1 : 0);
                        networkRec.UseErrorControlCompactData = String.Format(ci, "{0:2}", networkProgramming.getUseErrorControlCompactData() ? 1 : 0);
                        networkRec.ModulationType = String.Format(ci, "{0:2}", (byte)networkProgramming.getModulationType());
                    }
                    // Host and port are exported for every network type, after the type-specific
                    // fields.
                    networkRec.Host = networkProgramming.getHost();
                    networkRec.Port = String.Format(ci, "{0:4}", networkProgramming.getPort());
                }
            }
            catch (Exception ex)
            {
                networkRec = null;
                // Clearing networkRec has no effect on the caller, because the exception is thrown
                // before anything is returned.
                throw new CConvertGuardusDataToXmlDataException("Erro criando NetworkRec", ex);
            }
            return networkRec;
        }

        /// <summary>
        /// Loads a NetworkRec into the network programming, the reverse of
        /// GetReaderProgramInterfaceNetworkAttributes. It creates the object when null and resets
        /// it first, so unset fields keep their reset values.
        /// </summary>
        public void SetNetworkProgramming(NetworkRec networkRec, ref App.Settings.NetworkProgramming networkProgramming)
        {
            try
            {
                if (networkProgramming == null)
                    networkProgramming = new App.Settings.NetworkProgramming();

                networkProgramming.Reset();
                if (networkRec != null)
                {
                    Byte interfaceCode;
                    UInt16 valuePort;
                    // The interface code uses Byte.Parse, not TryParse, so a null or non-hex code
                    // throws and is reported as the wrapped exception. Types other than TELEPHONIC
                    // and NONE skip the switch and get only the common settings after it.
                    switch ((App.Remote.ModemType)Byte.Parse(networkRec.InterfaceCode, System.Globalization.NumberStyles.HexNumber))
                    {
                        case App.Remote.ModemType.TELEPHONIC:
                            UInt32 value;
                            // A non-null AreaCode is the marker that the locale fields were
                            // exported; in that case the country values are parsed as hex, with 0
                            // as the fallback.
                            if (networkRec.AreaCode != null)
                            {
                                networkProgramming.setUseLocaleInSpace(true);
                                networkProgramming.setAreaCode(networkRec.AreaCode);
                                if (!UInt32.TryParse(networkRec.CountryId, System.Globalization.NumberStyles.HexNumber, null, out value))
                                    value = 0;
                                networkProgramming.setCountryId(value);
                                if (!UInt32.TryParse(networkRec.CountryCode, System.Globalization.NumberStyles.HexNumber, null, out value))
                                    value = 0;
                                networkProgramming.setCountryCode(value);
                            }
                            networkProgramming.setPrefixPhoneNumber(networkRec.PrefixPhoneNumber);
                            networkProgramming.setPhoneNumber(networkRec.PhoneNumber);
                            if (!Byte.TryParse(networkRec.RetryCount, System.Globalization.NumberStyles.HexNumber, null, out interfaceCode))
                                interfaceCode = 0;
                            networkProgramming.setRetryCount(interfaceCode);
                            if (!UInt16.TryParse(networkRec.RetryInterval, System.Globalization.NumberStyles.HexNumber, null, out valuePort))
                                valuePort = 0;
                            networkProgramming.setRetryInterval(valuePort);
                            networkProgramming.setUser(networkRec.User);
                            networkProgramming.setPassword(networkRec.Password);
                            if (!Byte.TryParse(networkRec.Authentic, System.Globalization.NumberStyles.HexNumber, null, out interfaceCode))
                                interfaceCode = 0;
                            networkProgramming.setAuthentication((App.Devices.ResponseCode)interfaceCode);
                            if (!Byte.TryParse(networkRec.TonePulse, System.Globalization.NumberStyles.HexNumber, null, out interfaceCode))
                                interfaceCode = 0;
                            networkProgramming.setTonePulse((App.Devices.StandardKind)interfaceCode);
                            if (!Byte.TryParse(networkRec.SpeakerVolume, System.Globalization.NumberStyles.HexNumber, null, out interfaceCode))
                                interfaceCode = 0;
                            networkProgramming.setSpeakerVolume((App.Devices.Direction)interfaceCode);
                            if (!UInt32.TryParse(networkRec.Speed, System.Globalization.NumberStyles.HexNumber, null, out value))
                                value = 0;
                            networkProgramming.setSpeed((App.Devices.BaudRate)value);
                            if (!Byte.TryParse(networkRec.WaitSignalBeforeDial, System.Globalization.NumberStyles.HexNumber, null, out interfaceCode))
                                interfaceCode = 0;
                            networkProgramming.setWaitSignalBeforeDial(interfaceCode != 0);
                            if (!UInt16.TryParse(networkRec.TimeCancelCallIdle, System.Globalization.NumberStyles.HexNumber, null, out valuePort))
                                valuePort = 0;
                            networkProgramming.setTimeCancelCallIdle(valuePort);
                            if (!Byte.TryParse(networkRec.UseErrorControl, System.Globalization.NumberStyles.HexNumber, null, out interfaceCode))
                                interfaceCode = 0;
                            networkProgramming.setUseErrorControl(interfaceCode != 0);
                            if (!Byte.TryParse(networkRec.UseErrorControlRequestToConnection, System.Globalization.NumberStyles.HexNumber, null, out interfaceCode))
                                interfaceCode = 0;
                            networkProgramming.setUseErrorControlRequestToConnection(interfaceCode != 0);
                            if (!Byte.TryParse(networkRec.UseErrorControlCompactData, System.Globalization.NumberStyles.HexNumber, null, out interfaceCode))
                                interfaceCode = 0;
                            networkProgramming.setUseErrorControlCompactData(interfaceCode != 0);
                            if (!Byte.TryParse(networkRec.ModulationType, System.Globalization.NumberStyles.HexNumber, null, out interfaceCode))
                                interfaceCode = 2;
                            networkProgramming.setModulationType((App.Devices.ConnectionStandard)interfaceCode);
                            break;
                        // For NONE, the dial-up strings are set to empty values and authentication
                        // to None, so no phone data remains from an earlier setup.
                        case App.Remote.ModemType.NONE:
                            networkProgramming.setAreaCode("");
                            networkProgramming.setCountryCode(0);
                            networkProgramming.setAuthentication(App.Devices.ResponseCode.None);
                            networkProgramming.setPhoneNumber("");
                            networkProgramming.setUser("");
                            networkProgramming.setPassword("");
                            networkProgramming.setPrefixPhoneNumber("");
                            break;
                    }
                    // These common steps run for every interface type once the switch is done.
                    networkProgramming.setActionCommand(App.Monitoring.MonitorCommand.ProgramNetwork);
                    networkProgramming.setHost(networkRec.Host);
                    // Se não conseguiu converter, indica 3 tentativas.
                    if (!Byte.TryParse(networkRec.RetryCount, System.Globalization.NumberStyles.HexNumber, null, out interfaceCode))
                        interfaceCode = 3;
                    // RetryCount is parsed again for every type, here with a fallback of 3. For
                    // TELEPHONIC this overrides the 0 set inside the switch whenever the field is
                    // missing or malformed.
                    networkProgramming.setRetryCount(interfaceCode);
                    // The port is parsed as hexadecimal; when it is missing or malformed, the
                    // value 5120 is stored instead.
                    if (!UInt16.TryParse(networkRec.Port, System.Globalization.NumberStyles.HexNumber, null, out valuePort))
                        valuePort = 5120;
                    networkProgramming.setPort(valuePort);
                    // Desabilita bit para informar "rede não definida" para PONH.
                    networkProgramming.setActionNetworkDefined(networkProgramming.getActionNetworkDefined(0));
                }
            }
            catch (Exception ex)
            {
                throw new CConvertGuardusDataToXmlDataException("Erro criando programação remota.", ex);
            }
        }

        /// <summary>
        /// Reads the scheduling data from the first ProgramSchedule entry and the first
        /// Reader.Information entry. Both lists must be non-empty, or indexing throws and is
        /// reported as the wrapped exception.
        /// </summary>
        public App.Settings.FileRecord GetProgramSchedule(Data xmlData)
        {
            try
            {
                App.Settings.FileRecord programSchedule = new App.Settings.FileRecord();
                // Clear runs on the fresh record before any setter, so fields not set below keep
                // their cleared values.
                programSchedule.Clear();
                // The codes, the four date-time values and the port use Parse, not TryParse, so
                // any missing or non-hex one fails the whole call. For example, an EnterpriseCode
                // of "1F" gives 31.
                programSchedule.SetEnterpriseCode(UInt16.Parse(xmlData.ProgramSchedule[0].EnterpriseCode, System.Globalization.NumberStyles.HexNumber));
                programSchedule.SetReaderCode(UInt16.Parse(xmlData.ProgramSchedule[0].ReaderCode, System.Globalization.NumberStyles.HexNumber));
                programSchedule.SetServerCode(UInt16.Parse(xmlData.ProgramSchedule[0].ServerCode, System.Globalization.NumberStyles.HexNumber));
                programSchedule.SetDateTimeProgram(UInt32.Parse(xmlData.ProgramSchedule[0].DateTimeProgram, System.Globalization.NumberStyles.HexNumber));
                programSchedule.SetDateTimeToProgram(UInt32.Parse(xmlData.ProgramSchedule[0].DateTimeToProgram, System.Globalization.NumberStyles.HexNumber));
                programSchedule.SetDateTimeSchedule(UInt32.Parse(xmlData.ProgramSchedule[0].DateTimeSchedule, System.Globalization.NumberStyles.HexNumber));
                programSchedule.SetDateTimeExpire(UInt32.Parse(xmlData.ProgramSchedule[0].DateTimeExpire, System.Globalization.NumberStyles.HexNumber));
                programSchedule.SetHost(xmlData.ProgramSchedule[0].Host);
                programSchedule.SetPort(UInt16.Parse(xmlData.ProgramSchedule[0].Port, System.Globalization.NumberStyles.HexNumber));
                Byte byteValue;
                // The clock mode, the clock time and the rest day are optional and fall back to 0
                // when they cannot be parsed as hex.
                if (!Byte.TryParse(xmlData.ProgramSchedule[0].UpdateClock, System.Globalization.NumberStyles.HexNumber, null, out byteValue))
                    byteValue = 0;
                programSchedule.SetUpdateClock((App.Settings.FileRecord.UpdateClockMode)byteValue);
                UInt32 uint32Value;
                if (!UInt32.TryParse(xmlData.ProgramSchedule[0].UpdateClockTime, System.Globalization.NumberStyles.HexNumber, null, out uint32Value))
                    uint32Value = 0;
                programSchedule.SetUpdateClockTime(uint32Value);
                if (!Byte.TryParse(xmlData.ProgramSchedule[0].RestDay, System.Globalization.NumberStyles.HexNumber, null, out byteValue))
                    byteValue = 0;
                programSchedule.SetRestDay((App.Hardware.Flag)byteValue);
                // The serial number comes from the reader information, not from the schedule
                // entry, and is passed through as text.
                programSchedule.SetSerialMemory(xmlData.Reader.Information[0].SerialNumber);
                // FreeProgram is parsed as decimal, and a failed TryParse leaves byteValue at 0.
                // So "1" means delete, while "0", null or "A" mean keep.
                Byte.TryParse(xmlData.ProgramSchedule[0].FreeProgram, out byteValue);
                programSchedule.SetDeleteProgram(byteValue == 0 ? false : true);
                return programSchedule;
            }
            catch (Exception ex)
            {
                // All parse and indexing failures are reported as this one exception, with the
                // original error kept as the inner exception.
                throw new CConvertGuardusDataToXmlDataException("Erro lendo informações de agendamento da programação.", ex);
            }
        }

        /// <summary>
        /// Converts between file paths by opening both files and calling the abstract stream
        /// ConvertToXml. It reports success as true and any failure as false, never as an
        /// exception.
        /// </summary>
        public Boolean ConvertToXml(String srcPathFileName, String dstPathFileName)
        {
            Boolean result = true;
            try
            {
                // The source is opened read-only and must exist. The destination is created or
                // truncated before the conversion starts, so a conversion that fails partway
                // leaves that file behind, possibly empty or incomplete.
                using (FileStream srcFileStream = new FileStream(srcPathFileName, FileMode.Open, FileAccess.Read))
                using (FileStream dstFileStream = new FileStream(dstPathFileName, FileMode.Create, FileAccess.ReadWrite))
                    ConvertToXml(srcFileStream, dstFileStream);
            }
            catch (Exception)
            {
                // The exception is dropped, so the reason for the failure cannot be seen from the
                // returned value.
                result = false;
            }
            return result;
        }
        #endregion Métodos públicos
    }
}
