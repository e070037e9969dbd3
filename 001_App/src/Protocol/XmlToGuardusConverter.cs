/*
 * Converts between a Device and the CGuardusXmlData tree. ConvertToXml loads a Device from a
 * stream, FillXmlData fills the download and enterprise sections from its footer, and
 * BuildReaderAttributes gathers information, report records and program parameters before the tree
 * is saved. In the other direction, ConvertToGuardusData loads XML and WriteProgramming clears the
 * device. It then applies program parameters, modem and network interfaces and a rebuilt footer
 * header, and the device is saved. Program fields are written with StringTable formats and read
 * back as hexadecimal bytes that default to zero.
 */
using App.Files;
using App.Hardware;
using App.Messages;
using App.Remote;
using App.Resources2;
using App.Settings;
using App.Usb;
using Priteren.Data.Xml;
using System;
using System.IO;

namespace App.Protocol
{
    public class XmlToGuardusConverter : CConvertGuardusDataToXmlData
    {
        /// <summary>
        /// Data memory is total memory minus the part reserved for the program; for example, 65536
        /// total and 8192 program memory give 57344.
        /// </summary>
        public int GetTotalDataMemory(Device device)
        {
            return ((int) device.GetMemoryInfo().TotalMemory) - ((DeviceBase) device).GetSettings().GetProgramMemory();
        }
        public int GetTotalProgramMemory(Device device)
        {
            return ((DeviceBase) device).GetSettings().GetProgramMemory();
        }
        public string GetDescription(Device device)
        {
            return ((DeviceBase) device).GetSettings().GetSerial().ToString();
        }
        public int GetFirmwareVersion(Device device)
        {
            return ((DeviceBase) device).GetSettings().GetFirmwareVersion();
        }
        /// <summary>
        /// Builds the information, full report and program sections; unlike GuardusToXmlConverter,
        /// no event table is set.
        /// </summary>
        public Reader BuildReaderAttributes(Device device)
        {
            try
            {
                Reader reader = new Reader();
                reader.Information = new InformationAttributesRec[1];
                reader.Information[0] = this.BuildInformationAttributes(device);
                reader.FullReport = this.BuildFullReportRecords(device);
                reader.Program = this.BuildProgramAttributes(device);
                return reader;
            }
            catch (Exception ex)
            {
                throw new XmlConversionException(StringTable.GetString95(), ex);
            }
        }
        /// <summary>
        /// Each record is cast to ReportMessage for type and subtype, so any other record type
        /// throws. There is no per-record catch, so one failing record aborts the whole report with
        /// XmlConversionException. Zero records returns null.
        /// </summary>
        public FullReportRec[] BuildFullReportRecords(Device device)
        {
            FullReportRec[] records;
            CultureFormatter formatter;
            int i;
            FullReportRec[] result;
            try
            {
                records = null;
                if (device.GetRecords().Count > 0)
                {
                    records = new FullReportRec[device.GetRecords().Count];
                    formatter = new CultureFormatter();
                    for (i = 0; i < device.GetRecords().Count; i++)
                    {
                        records[i] = new FullReportRec();
                        records[i].Type = string.Format((IFormatProvider) formatter, StringTable.GetString89(), new object[] { ((ReportMessage) device.GetRecords()[i]).GetEventType() });
                        records[i].SubType = string.Format((IFormatProvider) formatter, StringTable.GetString89(), new object[] { ((ReportMessage) device.GetRecords()[i]).GetSubType() });
                        records[i].DateTime = string.Format((IFormatProvider) formatter, StringTable.GetString89(), new object[] { device.GetRecords()[i].GetDateTime() });
                        // An invalid serial leaves Identifier unset, with no carry-over from the
                        // previous record.
                        if (device.GetRecords()[i].GetSerial().IsValid())
                        {
                            records[i].Identifier = device.GetRecords()[i].GetSerial().ToString();
                        }
                        // Temperature is written only for records that carry one.
                        if (device.GetRecords()[i].HasTemperature())
                        {
                            records[i].Temperature = string.Format((IFormatProvider) formatter, StringTable.GetString88(), new object[] { device.GetRecords()[i].GetTemperature() });
                        }
                    }
                }
                result = records;
            }
            catch (Exception ex)
            {
                throw new XmlConversionException(StringTable.GetString91(), ex);
            }
            return result;
        }
        /// <summary>
        /// Writes four device settings into a new parameters record, all with the GetString89
        /// format; ApplyProgramParameters reads them back as hexadecimal bytes.
        /// </summary>
        public ParametersProgramAttributesRec BuildProgramParameters(Device device)
        {
            CultureFormatter formatter;
            ParametersProgramAttributesRec parameters;
            ParametersProgramAttributesRec result;
            try
            {
                formatter = new CultureFormatter();
                parameters = new ParametersProgramAttributesRec();
                parameters.UseMaximumCompressionData = string.Format((IFormatProvider) formatter, StringTable.GetString89(), new object[]
                {
                    ((DeviceBase) device).GetSettings().GetUseMaximumCompression()
                });
                // The short-circuit flag becomes 1 or 0 here, and ApplyProgramParameters treats
                // any nonzero byte as true.
                parameters.NotifyReaderShortCircuit = string.Format((IFormatProvider) formatter, StringTable.GetString89(), new object[]
                {
                    ((DeviceBase) device).GetSettings().GetNotifyShortCircuit() ? 1 : 0
                });
                // Sound types are written as their byte values and cast back to
                // DeviceSettings.SoundType when reading.
                parameters.FirstSound = string.Format((IFormatProvider) formatter, StringTable.GetString89(), new object[]
                {
                    (byte) ((DeviceBase) device).GetSettings().GetFirstSound()
                });
                parameters.SecondSound = string.Format((IFormatProvider) formatter, StringTable.GetString89(), new object[]
                {
                    (byte) ((DeviceBase) device).GetSettings().GetSecondSound()
                });
                result = parameters;
            }
            catch (Exception ex)
            {
                throw new XmlConversionException(StringTable.GetString107(), ex);
            }
            return result;
        }
        /// <summary>
        /// Interface is added only when the firmware is at least
        /// DeviceBase.InterfaceFirmwareVersion and a modem kind or a network is defined. When only
        /// the modem condition holds, Interface exists without a Network entry. The single network
        /// entry is added only for a defined network.
        /// </summary>
        public Priteren.Data.Xml.Program BuildProgramAttributes(Device device)
        {
            try
            {
                Priteren.Data.Xml.Program program = new Priteren.Data.Xml.Program();
                program.ParametersProgram = new ParametersProgramAttributesRec[1];
                program.ParametersProgram[0] = this.BuildProgramParameters(device);
                if (this.GetFirmwareVersion(device) >= DeviceBase.InterfaceFirmwareVersion)
                {
                    if (device.GetModemSettings().HasKindGame() || device.GetNetworkSettings().networkDefined())
                    {
                        program.Interface = new Interface();
                        device.GetModemSettings().HasKindGame();
                        if (device.GetNetworkSettings().networkDefined())
                        {
                            program.Interface.Network = new NetworkRec[1];
                            program.Interface.Network[0] = GetReaderProgramInterfaceNetworkAttributes(device.GetNetworkSettings());
                        }
                    }
                }
                return program;
            }
            catch (Exception ex)
            {
                throw new XmlConversionException(StringTable.GetString108(), ex);
            }
        }
        /// <summary>
        /// Virtual, like its file-based counterpart. It adds total data and program memory to the
        /// description, battery, firmware, serial and model fields.
        /// </summary>
        public virtual InformationAttributesRec BuildInformationAttributes(Device device)
        {
            InformationAttributesRec information = null;
            try
            {
                CultureFormatter formatter = new CultureFormatter();
                information = new InformationAttributesRec();
                information.Description = this.GetDescription(device);
                information.Battery = string.Format((IFormatProvider) formatter, StringTable.GetString88(), new object[] { (int) device.GetFooter().Battery.GetVolts() });
                // The firmware version is the raw integer from the settings; ApplyProgramming
                // splits such a value into high and low nibbles.
                information.FirmwareVersion = string.Format((IFormatProvider) formatter, StringTable.GetString89(), new object[] { this.GetFirmwareVersion(device) });
                information.SerialNumber = ((DeviceBase) device).GetSettings().GetSerial().Format(StringTable.GetString90());
                information.TotalDataMemory = string.Format((IFormatProvider) formatter, StringTable.GetString88(), new object[] { this.GetTotalDataMemory(device) });
                information.TotalProgramMemory = string.Format((IFormatProvider) formatter, StringTable.GetString88(), new object[] { this.GetTotalProgramMemory(device) });
                information.Model = string.Format((IFormatProvider) formatter, StringTable.GetString88(), new object[] { (ushort) device.GetFooter().GuardusId.GetModel() });
            }
            catch (Exception ex)
            {
                throw new CConvertGuardusDataToXmlDataException(StringTable.GetString92(), ex);
            }
            return information;
        }
        /// <summary>
        /// data is created when null before the device check, so a caller passing null receives a
        /// new object through ref even if the call throws.
        /// </summary>
        public void FillXmlData(Device device, ref CGuardusXmlData data)
        {
            try
            {
                if (data == null)
                {
                    data = new CGuardusXmlData();
                }
                if (device == null)
                {
                    throw new XmlConversionException(StringTable.GetString96());
                }
                data.Download = new DownloadAttributesRec[1];
                data.Download[0] = GetDownloadAttributes(device.GetFooter());
                data.Enterprise = GetEnterpriseAttributes(device.GetFooter());
                data.Reader = this.BuildReaderAttributes(device);
            }
            catch (Exception ex)
            {
                throw new XmlConversionException(string.Format(StringTable.GetString109(), (object) GetType().Name, (object) data.GetType().Name), ex);
            }
        }
        /// <summary>
        /// Load and save failures here throw plain Exception, and FillXmlData errors propagate as
        /// XmlConversionException without further wrapping.
        /// </summary>
        public override void ConvertToXml(Stream source, Stream destination)
        {
            Device device = new Device();
            CGuardusXmlData data = new CGuardusXmlData();
            if (!device.Load(source))
            {
                throw new Exception(string.Format(StringTable.GetString110(), new object[0]));
            }
            this.FillXmlData(device, ref data);
            if (!data.SaveTo(destination))
            {
                throw new Exception(string.Format(StringTable.GetString111(), new object[0]));
            }
        }
        /// <summary>
        /// Each field is parsed as a hexadecimal byte, and null or bad text gives 0, which means
        /// false for the flags and SoundType 0 for the sounds. For example, "01" enables maximum
        /// compression and "1F" sets sound type 31.
        /// </summary>
        private void ApplyProgramParameters(CGuardusXmlData data, ref Device device)
        {
            try
            {
                byte value;
                // The settings are changed in this local and written back with SetSettings after
                // all four fields are set.
                DeviceSettings settings = ((DeviceBase) device).GetSettings();
                if (!byte.TryParse(data.Reader.Program.ParametersProgram[0].UseMaximumCompressionData, System.Globalization.NumberStyles.HexNumber, null, out value))
                {
                    value = 0;
                }
                settings.SetUseMaximumCompression(!(value == 0));
                if (!byte.TryParse(data.Reader.Program.ParametersProgram[0].NotifyReaderShortCircuit, System.Globalization.NumberStyles.HexNumber, null, out value))
                {
                    value = 0;
                }
                settings.SetNotifyShortCircuit(!(value == 0));
                if (!byte.TryParse(data.Reader.Program.ParametersProgram[0].FirstSound, System.Globalization.NumberStyles.HexNumber, null, out value))
                {
                    value = 0;
                }
                settings.SetFirstSound((DeviceSettings.SoundType) value);
                if (!byte.TryParse(data.Reader.Program.ParametersProgram[0].SecondSound, System.Globalization.NumberStyles.HexNumber, null, out value))
                {
                    value = 0;
                }
                settings.SetSecondSound((DeviceSettings.SoundType) value);
                ((DeviceBase) device).SetSettings(settings);
            }
            catch (Exception ex)
            {
                throw new XmlConversionException(StringTable.GetString112(), ex);
            }
        }
        /// <summary>
        /// Clears the device first, then applies program parameters, then the first modem entry and
        /// the first network entry if present, and finally rebuilds the footer header. It requires
        /// data.Reader.Program and Information[0], and it has no try of its own, so
        /// WriteProgramming wraps its failures.
        /// </summary>
        public void ApplyProgramming(CGuardusXmlData data, ref Device device)
        {
            device.Clear();
            this.ApplyProgramParameters(data, ref device);
            if (data.Reader.Program.Interface != null)
            {
                if (data.Reader.Program.Interface.Modem != null && data.Reader.Program.Interface.Modem.Length > 0)
                {
                    UserSettings modem = device.GetModemSettings();
                    SetModemProgramming(data.Reader.Program.Interface.Modem[0], ref modem);
                    device.SetModemSettings(modem);
                }
                if (data.Reader.Program.Interface.Network != null && data.Reader.Program.Interface.Network.Length > 0)
                {
                    NetworkProgramming network = device.GetNetworkSettings();
                    SetNetworkProgramming(data.Reader.Program.Interface.Network[0], ref network);
                    device.SetNetworkSettings(network);
                }
            }
            DownloadFile footer = device.GetFooter();
            DataHeader header = footer.GuardusId;
            footer.InterfaceDateTime = DateTime.Now;
            // The firmware version from the settings is split into nibbles, so 0x23 (35) gives
            // major 2 and minor 3.
            header.SetFirmwareVersion(new FirmwareVersion((byte) (((DeviceBase) device).GetSettings().GetFirmwareVersion() >> 4), (byte) (((DeviceBase) device).GetSettings().GetFirmwareVersion() & 15)));
            header.SetModel(GuardusModel.Standard);
            header.SetHardwareVersion((byte) 0);
            // A new serial with family 129 is built from the XML SerialNumber, parsed as one
            // hexadecimal ulong. The checksum is computed after family and number are set.
            DeviceSerial serial = new DeviceSerial();
            serial.SetFamily((byte) 129);
            serial.SetSerialNumber(ulong.Parse(data.Reader.Information[0].SerialNumber, System.Globalization.NumberStyles.HexNumber));
            serial.SetChecksum(serial.ComputeChecksum());
            header.SetSerial(serial);
            // The changed header and footer are stored back through this assignment and SetFooter.
            footer.GuardusId = header;
            footer.InterfaceDescription = StringTable.GetString11();
            device.SetFooter(footer);
        }
        /// <summary>
        /// Null data is rejected and, like every other failure, rewrapped with GetString114. A null
        /// device is replaced by a new Device before programming.
        /// </summary>
        public void WriteProgramming(CGuardusXmlData data, Device device)
        {
            try
            {
                if (data == null)
                {
                    throw new XmlConversionException(StringTable.GetString113());
                }
                if (device == null)
                {
                    device = new Device();
                }
                this.ApplyProgramming(data, ref device);
            }
            catch (Exception ex)
            {
                throw new XmlConversionException(StringTable.GetString114(), ex);
            }
        }
        /// <summary>
        /// Loads the XML, programs a new Device and saves it; only a false Save result is turned
        /// into XmlConversionException here.
        /// </summary>
        public override void ConvertToGuardusData(Stream source, Stream destination)
        {
            CGuardusXmlData data = CGuardusXmlData.LoadFrom(source);
            Device device = new Device();
            this.WriteProgramming(data, device);
            if (!device.Save(destination))
            {
                throw new XmlConversionException(StringTable.GetString115());
            }
        }

        /// <summary>
        /// target must be a Device, or the cast throws. The device is programmed in place and not
        /// saved.
        /// </summary>
        public override void ConvertToGuardusData(CGuardusXmlData data, IDataSource target)
        {
            this.WriteProgramming(data, (Device) target);
        }
    }
}
