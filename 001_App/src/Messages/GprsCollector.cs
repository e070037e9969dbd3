/*
 * Holds the data carried by the GPRS collector's commands: module identity, connection settings,
 * APN table entries and device records. Each type can reset itself to default values, format
 * itself with a StringTable pattern, and load or save its fields in an INI file through
 * IniDocument, with section and key names taken from StringTable. Saving first loads the existing
 * file and then writes only its own keys. ConnectionInfo and ApnEntry load or save the
 * ConnectionSettings part first, so one file holds both the base section and the subclass section.
 */
using System;
using System.Net;
using System.Collections.Specialized;
using App.Settings;
using App.Commands;
using App.Files;
using App.Resources2;

namespace App.Messages
{
    public partial class GprsCollector
    {
        /// <summary>
        /// A value type, so commands and handlers pass it by reference to fill it in place.
        /// </summary>
        public struct DeviceIdentity
        {
            /// <summary>
            /// Section and key names are read from StringTable once, when the type is first used,
            /// and are shared by all instances.
            /// </summary>
            private static string section = StringTable.IdentitySection();
            private static string rawFlagsKey = StringTable.RawFlagsKey();
            private static string sequenceKey = StringTable.SequenceKey();
            private static string manufacturerKey = StringTable.ManufacturerKey();
            private static string modelKey = StringTable.ModelKey();
            private static string revisionKey = StringTable.RevisionKey();
            private static string serialNumberKey = StringTable.SerialNumberKey();
            private static string imeiKey = StringTable.ImeiKey();
            private static string imsiKey = StringTable.ImsiKey();
            private static string iccidKey = StringTable.IccidKey();
            private static string signalLevelKey = StringTable.SignalLevelKey();
            private StorageFlags rawFlags;
            private ushort sequence;
            private string manufacturer;
            private string model;
            private string revision;
            private string serialNumber;
            private string imei;
            private string imsi;
            private string iccid;
            private string signalLevel;

            public StorageFlags RawFlags
            {
                get { return rawFlags; }
                set { rawFlags = value; }
            }

            /// <summary>
            /// Only one access mode is returned, chosen by the lowest set bit among 1, 2, 4 and 8.
            /// For example, raw flags 0x06 have bits 2 and 4 set, and bit 2 wins, so the result is
            /// GSM_SMS; with none of these bits set the result is Indefinido. The setter combines
            /// the new value with the current OtherFlags.
            /// </summary>
            public StorageFlags Access
            {
                get
                {
                    StorageFlags access;
                    if (((byte)rawFlags & 1) == 1)
                        access = StorageFlags.GSM_GPRS;
                    else if (((byte)rawFlags & 2) == 2)
                        access = StorageFlags.GSM_SMS;
                    else if (((byte)rawFlags & 4) == 4)
                        access = StorageFlags.GPRS;
                    else if (((byte)rawFlags & 8) == 8)
                        access = StorageFlags.SMS;
                    else
                        access = StorageFlags.Indefinido;
                    return access;
                }
                set { rawFlags = (StorageFlags)((byte)OtherFlags | (byte)value); }
            }

            /// <summary>
            /// The getter removes from the raw flags the bits of whatever value Access returns. The
            /// setter replaces everything except those access bits with the new value.
            /// </summary>
            public StorageFlags OtherFlags
            {
                get { return (StorageFlags)((byte)rawFlags & (byte)~(byte)Access); }
                set { rawFlags = (StorageFlags)((byte)Access | (byte)value); }
            }

            public ushort Sequence
            {
                get { return sequence; }
                set { sequence = value; }
            }

            public string Manufacturer
            {
                get { return manufacturer; }
                set { manufacturer = value; }
            }

            public string Model
            {
                get { return model; }
                set { model = value; }
            }

            public string Revision
            {
                get { return revision; }
                set { revision = value; }
            }

            public string SerialNumber
            {
                get { return serialNumber; }
                set { serialNumber = value; }
            }

            public string Imei
            {
                get { return imei; }
                set { imei = value; }
            }

            public string Imsi
            {
                get { return imsi; }
                set { imsi = value; }
            }

            public string Iccid
            {
                get { return iccid; }
                set { iccid = value; }
            }

            public string SignalLevel
            {
                get { return signalLevel; }
                set { signalLevel = value; }
            }

            /// <summary>
            /// Returns false when the file does not load or a value cannot be read. Flags and
            /// sequence are read as integers and narrowed to byte and UInt16. Because the struct is
            /// usually passed by reference, fields set before a failure remain set.
            /// </summary>
            public bool LoadFromText(String path)
            {
                bool result;
                try
                {
                    IniDocument ini = new IniDocument();
                    if (ini.Load(path))
                    {
                        RawFlags = (StorageFlags)(byte)ini.GetValues().ReadInt(section, rawFlagsKey);
                        Sequence = (ushort)ini.GetValues().ReadInt(section, sequenceKey);
                        Manufacturer = ini.GetValues().ReadString(section, manufacturerKey);
                        Model = ini.GetValues().ReadString(section, modelKey);
                        Revision = ini.GetValues().ReadString(section, revisionKey);
                        SerialNumber = ini.GetValues().ReadString(section, serialNumberKey);
                        Imei = ini.GetValues().ReadString(section, imeiKey);
                        Imsi = ini.GetValues().ReadString(section, imsiKey);
                        Iccid = ini.GetValues().ReadString(section, iccidKey);
                        SignalLevel = ini.GetValues().ReadString(section, signalLevelKey);
                        return true;
                    }
                    return false;
                }
                catch (Exception)
                {
                    result = false;
                }
                return result;
            }

            /// <summary>
            /// Loads the existing file first, so keys outside this section are kept when it is
            /// saved again. Flags are written as their decimal byte value. The result is the
            /// outcome of IniDocument.Save, or false if anything throws.
            /// </summary>
            public bool SaveToText(String path)
            {
                bool saved;
                try
                {
                    IniDocument ini = new IniDocument();
                    ini.Load(path);
                    ini.GetValues().WriteString(section, rawFlagsKey, ((byte)RawFlags).ToString());
                    ini.GetValues().WriteString(section, sequenceKey, Sequence.ToString());
                    ini.GetValues().WriteString(section, manufacturerKey, Manufacturer);
                    ini.GetValues().WriteString(section, modelKey, Model);
                    ini.GetValues().WriteString(section, revisionKey, Revision);
                    ini.GetValues().WriteString(section, serialNumberKey, SerialNumber);
                    ini.GetValues().WriteString(section, imeiKey, Imei);
                    ini.GetValues().WriteString(section, imsiKey, Imsi);
                    ini.GetValues().WriteString(section, iccidKey, Iccid);
                    ini.GetValues().WriteString(section, signalLevelKey, SignalLevel);
                    saved = ini.Save(path);
                }
                catch (Exception)
                {
                    return (false);
                }
                return saved;
            }

            /// <summary>
            /// Zeroes the flags and sequence and sets every text field to the
            /// StringTable.GetString11() value.
            /// </summary>
            public void Reset()
            {
                RawFlags = default(StorageFlags);
                Sequence = (ushort)0;
                Manufacturer = StringTable.GetString11();
                Model = StringTable.GetString11();
                Revision = StringTable.GetString11();
                SerialNumber = StringTable.GetString11();
                Imei = StringTable.GetString11();
                Imsi = StringTable.GetString11();
                Iccid = StringTable.GetString11();
                SignalLevel = StringTable.GetString11();
            }

            public override String ToString()
            {
                return String.Format(StringTable.IdentityFormat(), RawFlags.ToString(), Sequence.ToString(), Manufacturer, Model, Revision, SerialNumber, Imei, Imsi, Iccid, SignalLevel);
            }
        }
        /// <summary>
        /// Adds the addresses, host name, port and enabled flag that ReadConnection and
        /// WriteConnection carry, stored in their own INI section next to the base settings.
        /// </summary>
        public class ConnectionInfo : ConnectionSettings
        {
            private static string section = StringTable.ConnectionInfoSection();
            private static string localAddressKey = StringTable.LocalAddressKey();
            private static string remoteAddressKey = StringTable.RemoteAddressKey();
            private static string hostNameKey = StringTable.HostNameKey();
            private static string portKey = StringTable.PortKey();
            private static string enabledKey = StringTable.EnabledKey();
            private IPAddress localAddress;
            private IPAddress remoteAddress;
            private string hostName;
            private ushort port;
            private bool enabled;

            public IPAddress LocalAddress
            {
                get { return localAddress; }
                set { localAddress = value; }
            }

            public IPAddress RemoteAddress
            {
                get { return remoteAddress; }
                set { remoteAddress = value; }
            }

            public string HostName
            {
                get { return hostName; }
                set { hostName = value; }
            }

            public ushort Port
            {
                get { return port; }
                set { port = value; }
            }

            public bool Enabled
            {
                get { return enabled; }
                set { enabled = value; }
            }

            /// <summary>
            /// The base section's load result is not checked, so only this class's section decides
            /// the return value. IPAddress.Parse throws on missing or invalid text, which makes the
            /// result false. The port is narrowed to UInt16, so 70000 becomes 4464.
            /// </summary>
            public override bool TryLoad(String path)
            {
                bool result;
                try
                {
                    base.TryLoad(path);
                    IniDocument ini = new IniDocument();
                    if (ini.Load(path))
                    {
                        LocalAddress = IPAddress.Parse(ini.GetValues().ReadString(section, localAddressKey));
                        RemoteAddress = IPAddress.Parse(ini.GetValues().ReadString(section, remoteAddressKey));
                        HostName = ini.GetValues().ReadString(section, hostNameKey);
                        Port = (ushort)ini.GetValues().ReadInt(section, portKey);
                        Enabled = ini.GetValues().ReadBool(section, enabledKey);
                        return true;
                    }
                    return false;
                }
                catch (Exception)
                {
                    result = false;
                }
                return result;
            }

            /// <summary>
            /// The base class saves its section, then the file is loaded again so this section is
            /// added without dropping the base keys. A null address throws and makes the result
            /// false.
            /// </summary>
            public override bool TrySave(String path)
            {
                bool saved;
                try
                {
                    base.TrySave(path);
                    IniDocument ini = new IniDocument();
                    ini.Load(path);
                    ini.GetValues().WriteString(section, localAddressKey, LocalAddress.ToString());
                    ini.GetValues().WriteString(section, remoteAddressKey, RemoteAddress.ToString());
                    ini.GetValues().WriteString(section, hostNameKey, HostName);
                    ini.GetValues().WriteString(section, portKey, Port.ToString());
                    ini.GetValues().WriteBool(section, enabledKey, Enabled);
                    saved = ini.Save(path);
                }
                catch (Exception)
                {
                    return (false);
                }
                return saved;
            }

            public override void Reset()
            {
                base.Reset();
                LocalAddress = IPAddress.Any;
                RemoteAddress = IPAddress.Any;
                HostName = StringTable.GetString11();
                Port = (ushort)0;
                Enabled = false;
            }

            public override String ToString()
            {
                return String.Format(StringTable.ConnectionInfoFormat(), base.ToString(), LocalAddress, RemoteAddress, HostName, Port, Enabled);
            }
        }
        /// <summary>
        /// Apn and UserName are hidden with new: through an ApnEntry reference they are the two key
        /// parts, and through a ConnectionSettings cast they are the connection's APN and user
        /// name. The device commands concatenate the key parts into one key string and send the
        /// connection values separately.
        /// </summary>
        public class ApnEntry : ConnectionSettings, IComparable
        {
            private static string section = StringTable.ApnEntrySection();
            private static string apnKey = StringTable.ApnEntryApnKey();
            private static string userNameKey = StringTable.ApnEntryUserNameKey();
            private string apn;
            private string userName;

            public new string Apn
            {
                get { return apn; }
                set { apn = value; }
            }

            public new string UserName
            {
                get { return userName; }
                set { userName = value; }
            }

            /// <summary>
            /// Converts six semicolon-separated parts in this order: key APN, key user name, APN,
            /// user name, password, domain; for example "abc;12;internet;user;pw;dom". Text with
            /// fewer than six parts throws IndexOutOfRangeException, and parts after the sixth are
            /// ignored.
            /// </summary>
            public static implicit operator ApnEntry(string text)
            {
                ApnEntry entry = new ApnEntry();
                string[] parts = text.Split(';');
                entry.Apn = parts[0];
                entry.UserName = parts[1];
                ((ConnectionSettings)entry).Apn = parts[2];
                ((ConnectionSettings)entry).UserName = parts[3];
                entry.Password = parts[4];
                entry.Domain = parts[5];
                return entry;
            }

            /// <summary>
            /// Writes the hidden key fields directly. As in ConnectionInfo, only this class's
            /// section decides the return value.
            /// </summary>
            public override bool TryLoad(String path)
            {
                bool result;
                try
                {
                    base.TryLoad(path);
                    IniDocument ini = new IniDocument();
                    if (ini.Load(path))
                    {
                        apn = ini.GetValues().ReadString(ApnEntry.section, ApnEntry.apnKey);
                        userName = ini.GetValues().ReadString(ApnEntry.section, ApnEntry.userNameKey);
                        return true;
                    }
                    return false;
                }
                catch (Exception)
                {
                    result = false;
                }
                return result;
            }

            /// <summary>
            /// The base section is saved first, then the file is reloaded and the key fields are
            /// added to it.
            /// </summary>
            public override bool TrySave(String path)
            {
                try
                {
                    base.TrySave(path);
                    IniDocument ini = new IniDocument();
                    ini.Load(path);
                    ini.GetValues().WriteString(ApnEntry.section, ApnEntry.apnKey, apn);
                    ini.GetValues().WriteString(ApnEntry.section, ApnEntry.userNameKey, userName);
                    return ini.Save(path);
                }
                catch (Exception)
                {
                    return (false);
                }
            }

            /// <summary>
            /// Resets the base connection values and then the two key parts.
            /// </summary>
            public override void Reset()
            {
                base.Reset();
                apn = StringTable.GetString11();
                userName = StringTable.GetString11();
            }

            public override String ToString()
            {
                return (String.Format(StringTable.ApnEntryFormat(), apn, userName, base.ToString()));
            }

            /// <summary>
            /// Compares the formatted text of both objects, so entries are ordered by their key
            /// parts first, then by the base values. A null argument throws.
            /// </summary>
            public int CompareTo(Object other)
            {
                return ((ToString().CompareTo(other.ToString())));
            }
        }
        /// <summary>
        /// The four connection strings shared by ConnectionInfo and ApnEntry, with virtual load,
        /// save and reset methods that the subclasses extend.
        /// </summary>
        public class ConnectionSettings
        {
            private static string section = StringTable.ConnectionSection();
            private static string apnKey = StringTable.ApnKey();
            private static string userNameKey = StringTable.UserNameKey();
            private static string passwordKey = StringTable.PasswordKey();
            private static string domainKey = StringTable.DomainKey();
            private string apn;
            private string userName;
            private string password;
            private string domain;

            /// <summary>
            /// Returns false when the file does not load or a value cannot be read. Values already
            /// assigned before a failure remain set.
            /// </summary>
            public virtual bool TryLoad(String path)
            {
                bool result;
                try
                {
                    IniDocument ini = new IniDocument();
                    if (ini.Load(path))
                    {
                        Apn = ini.GetValues().ReadString(ConnectionSettings.section, ConnectionSettings.apnKey);
                        UserName = ini.GetValues().ReadString(ConnectionSettings.section, ConnectionSettings.userNameKey);
                        Password = ini.GetValues().ReadString(ConnectionSettings.section, ConnectionSettings.passwordKey);
                        Domain = ini.GetValues().ReadString(ConnectionSettings.section, ConnectionSettings.domainKey);
                        return true;
                    }
                    return false;

                }
                catch (Exception)
                {
                    result = false;
                }
                return result;
            }

            /// <summary>
            /// Loads the file before writing, so other sections already in it survive the save.
            /// </summary>
            public virtual bool TrySave(String path)
            {
                try
                {
                    IniDocument ini = new IniDocument();
                    ini.Load(path);
                    ini.GetValues().WriteString(ConnectionSettings.section, ConnectionSettings.apnKey, Apn);
                    ini.GetValues().WriteString(ConnectionSettings.section, ConnectionSettings.userNameKey, UserName);
                    ini.GetValues().WriteString(ConnectionSettings.section, ConnectionSettings.passwordKey, Password);
                    ini.GetValues().WriteString(ConnectionSettings.section, ConnectionSettings.domainKey, Domain);
                    return ini.Save(path);
                }
                catch (Exception)
                {
                    return (false);
                }
            }

            /// <summary>
            /// Sets all four strings to the StringTable.GetString11() value.
            /// </summary>
            public virtual void Reset()
            {
                Apn = StringTable.GetString11();
                UserName = StringTable.GetString11();
                Password = StringTable.GetString11();
                Domain = StringTable.GetString11();
            }

            public override String ToString()
            {
                return (String.Format(StringTable.ConnectionFormat(), Apn, UserName, Password, Domain));
            }

            public String Apn
            {
                get { return apn; }
                set { apn = value; }
            }

            public String UserName
            {
                get { return userName; }
                set { userName = value; }
            }

            public String Password
            {
                get { return password; }
                set { password = value; }
            }

            public String Domain
            {
                get { return domain; }
                set { domain = value; }
            }
        }
        /// <summary>
        /// A value type holding nine fields in the order RaiseRecord decodes them. Field5 also
        /// exposes its lowest bit as IsFlagSet.
        /// </summary>
        public struct DeviceRecord
        {
            /// <summary>
            /// A section with a maximum value of 1 covers one bit, at bit 0, because it is the
            /// first section created.
            /// </summary>
            private static readonly BitVector32.Section flagSection = BitVector32.CreateSection(1);
            private static string section = StringTable.RecordSection();
            private static string field1Key = StringTable.Field1Key();
            private static string field2Key = StringTable.Field2Key();
            private static string field3Key = StringTable.Field3Key();
            private static string field4Key = StringTable.Field4Key();
            private static string flagKey = StringTable.FlagKey();
            private static string field6Key = StringTable.Field6Key();
            private static string field7Key = StringTable.Field7Key();
            private static string field8Key = StringTable.Field8Key();
            private static string field9Key = StringTable.Field9Key();
            private ushort field1;
            private ushort field2;
            private ushort field3;
            private ushort field4;
            private byte field5;
            private byte field6;
            private byte field7;
            private ushort field8;
            private byte field9;

            public ushort Field1
            {
                get { return field1; }
                set { field1 = value; }
            }

            public ushort Field2
            {
                get { return field2; }
                set { field2 = value; }
            }

            public ushort Field3
            {
                get { return field3; }
                set { field3 = value; }
            }

            public ushort Field4
            {
                get { return field4; }
                set { field4 = value; }
            }

            public byte Field5
            {
                get { return field5; }
                set { field5 = value; }
            }

            /// <summary>
            /// Reads or writes only bit 0 of field5 and keeps the other bits. For example, setting
            /// true on 0x06 gives 0x07, and 0x07 reads as true.
            /// </summary>
            public bool IsFlagSet
            {
                get
                {
                    BitVector32 bits = new BitVector32(field5);
                    return bits[flagSection] == 1;
                }
                set
                {
                    BitVector32 bits = new BitVector32(field5);
                    bits[flagSection] = (value ? 1 : 0);
                    field5 = (byte)bits.Data;
                }
            }

            public byte Field6
            {
                get { return field6; }
                set { field6 = value; }
            }

            public byte Field7
            {
                get { return field7; }
                set { field7 = value; }
            }

            public ushort Field8
            {
                get { return field8; }
                set { field8 = value; }
            }

            public byte Field9
            {
                get { return field9; }
                set { field9 = value; }
            }

            /// <summary>
            /// Field5 is loaded only through the flag key, so just bit 0 changes and its other bits
            /// keep the values they had. The other fields are read as integers and narrowed to
            /// their own sizes.
            /// </summary>
            public bool TryLoad(String path)
            {
                bool result;
                try
                {
                    IniDocument ini = new IniDocument();
                    if (ini.Load(path))
                    {
                        Field1 = (ushort)ini.GetValues().ReadInt(section, field1Key);
                        Field2 = (ushort)ini.GetValues().ReadInt(section, field2Key);
                        Field3 = (ushort)ini.GetValues().ReadInt(section, field3Key);
                        Field4 = (ushort)ini.GetValues().ReadInt(section, field4Key);
                        IsFlagSet = ini.GetValues().ReadBool(section, flagKey);
                        Field6 = (byte)ini.GetValues().ReadInt(section, field6Key);
                        Field7 = (byte)ini.GetValues().ReadInt(section, field7Key);
                        Field8 = (ushort)ini.GetValues().ReadInt(section, field8Key);
                        Field9 = (byte)ini.GetValues().ReadInt(section, field9Key);
                        return true;
                    }
                    return false;
                }
                catch (Exception)
                {
                    result = false;
                }
                return result;
            }

            /// <summary>
            /// Field5 is saved only as its bit-0 flag; the other bits are not written to the file.
            /// </summary>
            public bool TrySave(String path)
            {
                bool saved;
                try
                {
                    IniDocument ini = new IniDocument();
                    ini.Load(path);
                    ini.GetValues().WriteString(section, field1Key, Field1.ToString());
                    ini.GetValues().WriteString(section, field2Key, Field2.ToString());
                    ini.GetValues().WriteString(section, field3Key, Field3.ToString());
                    ini.GetValues().WriteString(section, field4Key, Field4.ToString());
                    ini.GetValues().WriteBool(section, flagKey, IsFlagSet);
                    ini.GetValues().WriteString(section, field6Key, Field6.ToString());
                    ini.GetValues().WriteString(section, field7Key, Field7.ToString());
                    ini.GetValues().WriteString(section, field8Key, Field8.ToString());
                    ini.GetValues().WriteString(section, field9Key, Field9.ToString());
                    saved = ini.Save(path);
                }
                catch (Exception)
                {
                    return (false);
                }
                return saved;
            }

            public void Reset()
            {
                Field1 = (ushort)0;
                Field2 = (ushort)0;
                Field3 = (ushort)0;
                Field4 = (ushort)0;
                Field5 = (byte)0;
                Field6 = (byte)0;
                Field7 = (byte)0;
                Field8 = (ushort)0;
                Field9 = (byte)0;
            }

            /// <summary>
            /// Each value is preceded by a label from StringTable, and the flag is shown as a
            /// boolean in place of Field5's raw byte.
            /// </summary>
            public override String ToString()
            {
                return String.Format(StringTable.RecordFormat(), StringTable.Field1Key(), Field1.ToString(), StringTable.Field2Key(), Field2.ToString(), StringTable.Field3Key(), Field3.ToString(), StringTable.Field4Key(), Field4.ToString(), StringTable.FlagLabel(), IsFlagSet.ToString(), StringTable.Field6Key(), Field6.ToString(), StringTable.Field7Key(), Field7.ToString(), StringTable.Field8Key(), Field8.ToString(), StringTable.Field9Key(), Field9.ToString());
            }
        }
    }
}
