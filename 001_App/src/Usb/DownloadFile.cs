/*
 * Maps a download record between three forms: an XML document, a byte array holding that document,
 * and a legacy binary layout read field by field from a remote sink. The XML members live in the
 * base class, and the XmlIgnore properties here turn their hex text into numbers and structures
 * and back. Each getter swallows parse failures and returns a fallback value, while each setter
 * first creates any missing parent object before writing. ReadFrom(IRemoteSink) tries the XML form
 * first and only decodes the binary layout when that fails.
 */
using System;
using System.IO;
using Priteren.Data.Xml;
using System.Xml;
using System.Xml.Serialization;
using System.Globalization;
using System.Text;
using App.Protocol;
using App.Remote;
using App.Settings;
using App.Monitoring;
using App.Files;
using App.Hardware;
using App.Resources2;

namespace App.Usb
{
    /// <summary>
    /// Representação de um arquivo de download.
    /// </summary>
    public class DownloadFile : DownloadInfo, IPacketComparable, IComparable
    {
        public static explicit operator byte[](DownloadFile arq)
        {
            // The root element is named after the runtime type's base class, so a plain
            // DownloadFile is written under the same root name that ReadFrom(Stream) expects.
            byte[] ret;
            try
            {
                XmlRootAttribute root = new XmlRootAttribute(arq.GetType().BaseType.Name);
                XmlSerializer ser = new XmlSerializer(arq.GetType(), root);
                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                System.IO.MemoryStream stream = new System.IO.MemoryStream();
                // Mapping the empty prefix to the empty namespace keeps the serializer from adding
                // its default xsi and xsd namespace declarations to the root.
                ns.Add(string.Empty, string.Empty);
                ser.Serialize(stream, arq, ns);
                stream.Flush();
                // After writing, Position equals the document length, while GetBuffer can return a
                // larger internal array, so only Position bytes are copied.
                ret = new byte[stream.Position];
                Array.Copy(stream.GetBuffer(), 0, ret, 0, ret.Length);
            }
            catch { ret = null; }
            return ret;
        }

        public static implicit operator DownloadFile(Stream stream)
        {
            DownloadFile ret;
            ret = new DownloadFile();
            try
            {
                // The conversion never throws: a failed parse or any exception gives null instead
                // of a half-filled object.
                if (!ret.ReadFrom(stream))
                    ret = null;
            }
            catch { ret = null; }
            return ret;
        }

        [XmlIgnore]
        public uint InterfaceDateTimeCode
        {
            get
            {
                try
                {
                    // Download.Interface.DateTime holds hex text; a missing Download or Interface,
                    // null text or bad hex all return 0.
                    return uint.Parse
                    (
                        this.Download.Interface.DateTime,
                        NumberStyles.HexNumber
                    );
                }
                catch
                {
                    return 0;
                }
            }
            set
            {
                if (this.Download == null)
                    this.Download = new DownloadInfoDownload();
                if (this.Download.Interface == null)
                    this.Download.Interface = new DownloadInfoDownloadInterface();
                // The getter parses this text as hex, so the format entry must produce hex digits
                // for the value to read back.
                this.Download.Interface.DateTime = string.Format
                (
                    new CultureFormatter(),
                    StringTable.GetString275(),
                    value
                );
            }
        }

        [XmlIgnore]
        public DateTime InterfaceDateTime
        {
            get
            {
                // A missing or unparsable code becomes 0 here, and that 0 is what gets converted.
                return TimeConverter.ToDateTime(this.InterfaceDateTimeCode);
            }
            set
            {
                this.InterfaceDateTimeCode = TimeConverter.ToUInt32(value);
            }
        }

        [XmlIgnore]
        public uint InterfaceCode
        {
            get
            {
                try
                {
                    return uint.Parse
                    (
                        this.Download.Interface.Code,
                        NumberStyles.HexNumber
                    );
                }
                catch
                {
                    // A failed parse returns all bits set, not 0 as the date and enterprise codes
                    // do.
                    return 0xffffffff;
                }
            }
            set
            {
                if (this.Download == null)
                    this.Download = new DownloadInfoDownload();
                if (this.Download.Interface == null)
                    this.Download.Interface = new DownloadInfoDownloadInterface();
                this.Download.Interface.Code = string.Format
                (
                    new CultureFormatter(),
                    StringTable.GetString89(),
                    value
                );
            }
        }

        [XmlIgnore]
        public DataHeader GuardusId
        {
            get
            {
                DataHeader guardusId;
                // Starts from the default header; if Probe or GuardusId is null, the first access
                // throws and this default is returned unchanged.
                guardusId = default(DataHeader);
                try
                {
                    byte value;
                    // Model text is parsed as a one-byte hex value, and text that fails to parse
                    // becomes ushort.MaxValue.
                    if (
                        (this.Probe.GuardusId.Model != null) &&
                        byte.TryParse
                        (
                            this.Probe.GuardusId.Model,
                            NumberStyles.HexNumber,
                            null,
                            out value
                        )
                    ) guardusId.SetModel((GuardusModel)(ushort)value);
                    else guardusId.SetModel((GuardusModel)ushort.MaxValue);
                    if (
                        (this.Probe.GuardusId.HardwareVersion != null) &&
                        byte.TryParse
                        (
                            this.Probe.GuardusId.HardwareVersion,
                            NumberStyles.HexNumber,
                            null,
                            out value
                        )
                    ) guardusId.SetHardwareVersion(value);
                    else guardusId.SetHardwareVersion((byte)0);
                    // The version strings are turned back into version values by explicit casts,
                    // the reverse of the ToString calls in the setter.
                    guardusId.SetBootloader((FirmwareVersion)this.Probe.GuardusId.FirmwareMonitorVersion);
                    guardusId.SetFirmwareVersion((FirmwareVersion)this.Probe.GuardusId.FirmwareApplicationVersion);
                    ushort region;
                    if ((this.Probe.GuardusId.Region != null)
                        && ushort.TryParse(this.Probe.GuardusId.Region, NumberStyles.HexNumber, null, out region))
                    {
                        guardusId.SetRegion(region);
                    }
                    else
                    {
                        guardusId.SetRegion((ushort)0);
                    }
                    guardusId.SetSerial((DeviceSerial)this.Probe.GuardusId.SerialNumber);
                }
                catch { }
                // If a cast throws partway through, the fields already set are kept and the rest
                // stay at their defaults.
                return guardusId;
            }
            set
            {
                if (this.Probe == null)
                    this.Probe = new DownloadInfoProbe();
                if (this.Probe.GuardusId == null)
                    this.Probe.GuardusId = new DownloadInfoProbeGuardusId();
                CultureFormatter ci = new CultureFormatter();
                // Model and region are written through one format entry and hardware version
                // through another, matching the widths the getter parses.
                this.Probe.GuardusId.Model = string.Format(
                    ci,
                    StringTable.GetString88(),
                    (ushort)value.GetModel()
                );
                this.Probe.GuardusId.HardwareVersion = string.Format(
                    ci,
                    StringTable.GetString89(),
                    value.GetHardwareVersion()
                );
                this.Probe.GuardusId.FirmwareMonitorVersion = value.GetBootloader().ToString();
                this.Probe.GuardusId.FirmwareApplicationVersion = value.GetFirmwareVersion().ToString();
                this.Probe.GuardusId.Region = string.Format(
                    ci,
                    StringTable.GetString88(),
                    value.GetRegion()
                );
                this.Probe.GuardusId.SerialNumber = value.GetSerial().ToString();
            }
        }

        [XmlIgnore]
        public BatteryLevel Battery
        {
            get
            {
                BatteryLevel ret;
                ret = new BatteryLevel();
                try
                {
                    ushort value;
                    if (
                        (this.Probe.Battery.Value != null) &&
                        ushort.TryParse
                        (
                            this.Probe.Battery.Value,
                            NumberStyles.HexNumber,
                            null,
                            out value
                        )
                    ) ret.SetVolts(value);
                    else ret.SetVolts(0d);
                }
                catch
                {
                    ret = new BatteryLevel();
                }
                return ret;
            }
            set
            {
                // Null removes the battery element but never creates a Probe just to clear it.
                if (value == null)
                {
                    if (this.Probe != null)
                        this.Probe.Battery = null;
                }
                else
                {
                    if (this.Probe == null)
                        this.Probe = new DownloadInfoProbe();
                    if (this.Probe.Battery == null)
                        this.Probe.Battery = new DownloadInfoProbeBattery();
                    this.Probe.Battery.Value = string.Format
                    (
                        new CultureFormatter(),
                        StringTable.GetString89(),
                        (int)value.GetVolts()
                    );
                }
            }
        }

        [XmlIgnore]
        public uint EnterpriseCode
        {
            get
            {
                try
                {
                    return uint.Parse
                    (
                        this.Enterprise.Code,
                        NumberStyles.HexNumber
                    );
                }
                catch
                {
                    return 0;
                }
            }
            set
            {
                if (this.Enterprise == null)
                    this.Enterprise = new DownloadInfoEnterprise();
                this.Enterprise.Code = string.Format
                (
                    new CultureFormatter(),
                    StringTable.GetString88(),
                    value
                );
            }
        }

        [XmlIgnore]
        public string InterfaceDescription
        {
            get
            {
                // A missing Download or Interface turns into null instead of an exception.
                try { return this.Download.Interface.Descrition; }
                catch { return null; }
            }
            set
            {
                if (this.Download == null)
                    this.Download = new DownloadInfoDownload();
                if (this.Download.Interface == null)
                    this.Download.Interface = new DownloadInfoDownloadInterface();
                this.Download.Interface.Descrition = value;
            }
        }

        public void WriteTo(IRemoteSink sink)
        {
            // If serialization fails, the cast yields null and data.Length throws, so the failure
            // reaches the caller instead of writing nothing.
            byte[] data = (byte[])this;
            sink.Write(data, 0, data.Length);
        }

        int IComparable.CompareTo(object obj)
        {
            // Ordering follows hash codes only, so it says nothing about the content of the
            // records.
            return this.GetHashCode().CompareTo(obj.GetHashCode());
        }

        public void ReadFrom(IRemoteSink sink)
        {
            // The position is saved so the binary fallback can start again from where the XML
            // attempt began.
            uint position = sink.Position();
            try
            {
                // A false result is turned into an exception so that both a parse failure and an
                // error take the same fallback path.
                if (!this.ReadFrom(sink.Stream()))
                    throw new Exception(StringTable.GetReadErrorMessage());
            }
            catch
            {
                sink.SetPosition(position);
                // The binary fields are read in stream order: date code, interface code, header,
                // battery level, three skipped 16-bit words, enterprise code and description.
                // Exceptions raised here are not caught.
                this.InterfaceDateTimeCode = sink.ReadUInt32();
                this.InterfaceCode = sink.ReadUInt32();
                DataHeader guardusId;
                guardusId = default(DataHeader);
                guardusId.ReadFrom(sink);
                DeviceSerial serial = guardusId.GetSerial();
                serial.SetSerialNumber(serial.GetSerialNumber());
                guardusId.SetSerial(serial);
                this.GuardusId = guardusId;
                int level = sink.ReadUInt16();
                sink.ReadUInt16();
                sink.ReadUInt16();
                sink.ReadUInt16();
                BatteryLevel batteryLevel = new BatteryLevel();
                // The raw battery level is interpreted together with the header, so the header
                // must be read before the battery.
                batteryLevel.Load(level, guardusId);
                this.Battery = batteryLevel;
                this.EnterpriseCode = sink.ReadUInt32();
                this.InterfaceDescription = sink.ReadString();
            }
        }

        public bool ReadFrom(Stream stream)
        {
            bool ret;
            try
            {
                // Localiza o pivô no restante do stream
                long streamPosition = stream.Position;
                string rootName = typeof(DownloadFile).BaseType.Name;
                // Reads everything from the current position to the end into memory to search for
                // the root marker.
                byte[] bytes = new byte[stream.Length - stream.Position];
                stream.Read(bytes, 0, bytes.Length);
                string stringStream = Encoding.ASCII.GetString(bytes);
                // ASCII decoding maps each byte to one character, so the string index is also a
                // byte offset: a marker 12 bytes into data that starts at position 100 moves the
                // stream to 112, skipping any bytes before the document.
                int pivo = stringStream.IndexOf(StringTable.GetRootMarker());
                stream.Position = streamPosition + pivo;

                // Lê o stream e obtém os dados
                XmlRootAttribute root = new XmlRootAttribute(rootName);
                XmlSerializer ser = new XmlSerializer(typeof(DownloadFile), root);
                XmlReaderSettings settings = new XmlReaderSettings();
                // DTDs are refused and external resources are not resolved; a document that
                // contains a DTD throws and the method returns false.
                settings.DtdProcessing = DtdProcessing.Prohibit;
                settings.XmlResolver = null;
                DownloadFile xml = (DownloadFile)ser.Deserialize(XmlReader.Create(stream, settings));
                // Passa os dados do objeto serializado para este objeto.
                this.Battery = xml.Battery;
                this.InterfaceDateTime = xml.InterfaceDateTime;
                this.Download = xml.Download;
                this.Enterprise = xml.Enterprise;
                this.EnterpriseCode = xml.EnterpriseCode;
                this.File = xml.File;
                this.GuardusId = xml.GuardusId;
                this.InterfaceDescription = xml.InterfaceDescription;
                this.InterfaceCode = xml.InterfaceCode;
                this.Probe = xml.Probe;
                this.InterfaceDateTimeCode = xml.InterfaceDateTimeCode;
                ret = true;
            }
            catch { ret = false; }
            // On failure the stream is left wherever reading stopped; only the sink overload
            // rewinds.
            return ret;
        }
    }
}
