/*
 * Converts between a loaded GuardusFile and the CGuardusXmlData tree in both directions. Toward
 * XML, ConvertToXml loads the file from a stream. FillXmlData then sets the download and
 * enterprise sections from the footer, and BuildReaderAttributes assembles the reader from the
 * information, event table, full report and program builders before the tree is saved. Back toward
 * binary data, ConvertToGuardusData loads the XML, ApplyXmlData turns the reader's program section
 * into ProgramSettings and its event table into event records, and the file is saved. Numbers are
 * written through CultureFormatter with StringTable formats and read back as hexadecimal, and
 * builder and parser failures are mostly rethrown as GuardusConversionException.
 */
using App.Commands;
using App.Devices;
using App.Files;
using App.Hardware;
using App.Monitoring;
using App.Remote;
using App.Resources2;
using App.Settings;
using Priteren.Data.Xml;
using System;
using System.Globalization;
using System.IO;

namespace App.Protocol
{
    public class GuardusToXmlConverter : CConvertGuardusDataToXmlData
    {
        /// <summary>
        /// Returns one EventTableRec per event, in the same order. It returns null, not an empty
        /// array, when events is null or empty, and any exception while building also yields null
        /// instead of throwing, so callers never get a partial array.
        /// </summary>
        public EventTableRec[] BuildEventTableRecords(RecordList<EventRecord> events)
        {
            EventTableRec[] records = null;
            try
            {
                if (events != null && events.Count > 0)
                {
                    CultureFormatter formatter = new CultureFormatter();
                    records = new EventTableRec[events.Count];
                    for (int i = 0; i < events.Count; i++)
                    {
                        records[i] = new EventTableRec();
                        records[i].Description = events[i].GetDescription();
                        // Code is formatted with GetString88 through CultureFormatter, and
                        // ParseEventTable reads Code back as hexadecimal, so the two must agree
                        // for a round trip.
                        records[i].Code = string.Format((IFormatProvider) formatter, StringTable.GetString88(), new object[] { events[i].GetCode() });
                        // Unit is copied only when the event reports one; otherwise it stays at
                        // the record's default.
                        if (events[i].HasUnit())
                        {
                            records[i].Unit = events[i].GetUnit();
                        }
                    }
                }
            }
            catch (Exception)
            {
                records = null;
            }
            return records;
        }

        /// <summary>
        /// Builds one FullReportRec per file record and returns null when there are none. A failure
        /// inside a single record is swallowed by the inner catch, so that record keeps whatever
        /// fields were set before the failure and the loop moves on. Only failures outside the
        /// per-record try, such as GetRecords throwing, become GuardusConversionException.
        /// </summary>
        public FullReportRec[] BuildFullReportRecords(GuardusFile file)
        {
            FullReportRec[] records;
            int count;
            CultureFormatter formatter;
            int i;
            DeviceSerial serial;
            int eventCode;
            string value;
            ImageData image;
            ReaderInfo readerInfo;
            FullReportRec[] result;
            try
            {
                records = null;
                // The count is read once, while the loop re-reads GetRecords() for every field, so
                // the record list has to stay unchanged during the conversion.
                count = file.GetRecords().Count;
                if (count > 0)
                {
                    records = new FullReportRec[count];
                    formatter = new CultureFormatter();
                    for (i = 0; i < count; i++)
                    {
                        try
                        {
                            records[i] = new FullReportRec();
                            // Type, SubType and DateTime all use the GetString89 format, and the
                            // status is narrowed to its byte value first.
                            records[i].Type = string.Format((IFormatProvider) formatter, StringTable.GetString89(), new object[] { (byte) file.GetRecords()[i].GetStatus() });
                            records[i].SubType = string.Format((IFormatProvider) formatter, StringTable.GetString89(), new object[] { file.GetRecords()[i].GetSubType() });
                            records[i].DateTime = string.Format((IFormatProvider) formatter, StringTable.GetString89(), new object[] { file.GetRecords()[i].GetDateTime() });
                            serial = file.GetSerial(file.GetRecords()[i].GetIndex());
                            // Records without a valid serial inherit the previous record's
                            // identifier. For example, serials valid, invalid, invalid give the
                            // first serial to all three records. A first record with an invalid
                            // serial gets no identifier.
                            if (!serial.IsValid() && i > 0)
                            {
                                records[i].Identifier = records[i - 1].Identifier;
                            }
                            // A valid serial always sets its own identifier, so the carry-over
                            // above applies only when this branch is skipped.
                            if (serial.IsValid())
                            {
                                records[i].Identifier = serial.ToString();
                            }
                            // Event code, value and image are looked up only for Status.Event
                            // records; other record types leave these fields unset.
                            if (file.GetRecords()[i].GetStatus() == Status.Event)
                            {
                                eventCode = file.GetEventCode(file.GetRecords()[i].GetIndex());
                                records[i].EventCode = string.Format((IFormatProvider) formatter, StringTable.GetString88(), new object[] { eventCode });
                                value = file.GetValue(file.GetRecords()[i].GetIndex());
                                // A null value leaves Value null instead of formatting it.
                                if (value != null)
                                {
                                    records[i].Value = string.Format((IFormatProvider) formatter, StringTable.GetString88(), new object[] { value });
                                }
                                else
                                {
                                    records[i].Value = null;
                                }
                                image = file.GetImage(file.GetRecords()[i].GetIndex());
                                if (image != null)
                                {
                                    records[i].Image = image.GetData();
                                }
                            }
                            // Reader model and serial are filled for every record type whenever
                            // reader info exists at the record's index.
                            readerInfo = file.GetReaderInfo(file.GetRecords()[i].GetIndex());
                            if (readerInfo != null)
                            {
                                records[i].ReaderModel = string.Format((IFormatProvider) formatter, StringTable.GetString88(), new object[] { readerInfo.GetModel() });
                                records[i].ReaderSerialNumber = readerInfo.GetSerial().Format(StringTable.GetString90());
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                result = records;
            }
            catch (Exception ex)
            {
                // Only exceptions raised outside the per-record try reach this wrapper.
                throw new GuardusConversionException(StringTable.GetString91(), ex);
            }
            return result;
        }
        /// <summary>
        /// Fills reader information from the footer's GuardusId and battery, and is virtual so a
        /// subclass can change the fields. Failures use CConvertGuardusDataToXmlDataException,
        /// which BuildReaderAttributes wraps again as GuardusConversionException.
        /// </summary>
        public virtual InformationAttributesRec BuildInformationAttributes(GuardusFile file)
        {
            InformationAttributesRec information = null;
            try
            {
                CultureFormatter formatter = new CultureFormatter();
                information = new InformationAttributesRec();
                // Description and SerialNumber come from the same serial: Description uses
                // ToString, and SerialNumber uses the GetString90 format that ParseReader reads
                // back as two-character hex pairs.
                information.Description = file.GetFooter().GuardusId.GetSerial().ToString();
                // The int cast drops any fractional part of the voltage before formatting.
                information.Battery = string.Format((IFormatProvider) formatter, StringTable.GetString88(), new object[] { (int) file.GetFooter().Battery.GetVolts() });
                information.FirmwareVersion = file.GetFooter().GuardusId.GetFirmwareVersion().ToString();
                information.SerialNumber = file.GetFooter().GuardusId.GetSerial().Format(StringTable.GetString90());
                information.Model = string.Format((IFormatProvider) formatter, StringTable.GetString88(), new object[] { (ushort) file.GetFooter().GuardusId.GetModel() });
            }
            catch (Exception ex)
            {
                throw new CConvertGuardusDataToXmlDataException(StringTable.GetString92(), ex);
            }
            return information;
        }

        /// <summary>
        /// Produces an Interface with exactly one network entry built from the settings' host and
        /// port. The interface code is the fixed byte 3, and the description is the enum
        /// description of ModemType.RemoteNet.
        /// </summary>
        public Interface BuildInterfaceAttributes(ProgramSettings settings)
        {
            CultureFormatter formatter;
            Interface iface;
            Interface result;
            try
            {
                formatter = new CultureFormatter();
                iface = new Interface();
                iface.Network = new NetworkRec[1];
                iface.Network[0] = new NetworkRec();
                iface.Network[0].InterfaceCode = string.Format((IFormatProvider) formatter, StringTable.GetString89(), new object[] { (byte) 3 });
                iface.Network[0].Description = ProtocolUtilities.GetEnumDescription(ModemType.RemoteNet);
                iface.Network[0].Host = settings.GetHost();
                // ParseReader reads Port back with int.Parse in hexadecimal, which throws rather
                // than falling back to a default when the text is not hex.
                iface.Network[0].Port = string.Format((IFormatProvider) formatter, StringTable.GetString88(), new object[] { settings.GetPort() });
                result = iface;
            }
            catch (Exception ex)
            {
                throw new GuardusConversionException(StringTable.GetString93(), ex);
            }
            return result;
        }

        /// <summary>
        /// Copies the settings into a single ParametersProgram entry and attaches the network
        /// interface. Program is created outside the try, but every failure is rethrown, so a
        /// partly filled Program is never returned.
        /// </summary>
        public Priteren.Data.Xml.Program BuildProgramAttributes(ProgramSettings settings)
        {
            Priteren.Data.Xml.Program program = new Priteren.Data.Xml.Program();
            try
            {
                CultureFormatter formatter = new CultureFormatter();
                program.ParametersProgram = new ParametersProgramAttributesRec[1];
                program.ParametersProgram[0] = new ParametersProgramAttributesRec();
                program.ParametersProgram[0].ReceiveTimeout = string.Format((IFormatProvider) formatter, StringTable.GetString88(), new object[] { settings.GetReceiveTimeout() });
                program.ParametersProgram[0].RecordsToSend = string.Format((IFormatProvider) formatter, StringTable.GetString88(), new object[] { settings.GetRecordsToSend() });
                program.ParametersProgram[0].SendTimeout = string.Format((IFormatProvider) formatter, StringTable.GetString88(), new object[] { settings.GetSendTimeout() });
                program.ParametersProgram[0].TimeToCheck = string.Format((IFormatProvider) formatter, StringTable.GetString88(), new object[] { settings.GetTimeToCheck() });
                program.ParametersProgram[0].Volume = string.Format((IFormatProvider) formatter, StringTable.GetString89(), new object[] { settings.GetVolume() });
                // The settings date is converted to an unsigned 32-bit value by TimeConverter
                // before formatting. ParseReader does not read this field back; it uses
                // DateTime.Now instead.
                program.ParametersProgram[0].DateTimeProgram = string.Format((IFormatProvider) formatter, StringTable.GetString89(), new object[] { TimeConverter.ToUInt32(settings.GetDateTime()) });
                program.ParametersProgram[0].NTPServerEnabled = settings.GetNtpServerEnabled().ToString();
                program.ParametersProgram[0].NTPServerAddress = settings.GetNtpServerAddress();
                program.ParametersProgram[0].NTPServerPort = string.Format((IFormatProvider) formatter, StringTable.GetString88(), new object[] { settings.GetNtpServerPort() });
                program.ParametersProgram[0].TimeZoneOffset = string.Format((IFormatProvider) formatter, StringTable.GetString88(), new object[] { settings.GetTimeZoneOffset() });
                program.ParametersProgram[0].UserName = settings.GetUserName();
                // The numeric password is written as text. When reading, a missing or non-hex
                // value is replaced by a CRC32 derived from the user name.
                program.ParametersProgram[0].Password = string.Format((IFormatProvider) formatter, StringTable.GetString88(), new object[] { settings.GetPassword() });
                program.ParametersProgram[0].PlayRemoteSignaling = settings.GetPlayRemoteSignaling().ToString();
                program.ParametersProgram[0].Language = settings.GetLanguage();
                // Errors from BuildInterfaceAttributes end up wrapped twice: first with
                // GetString93, then here with GetString94.
                program.Interface = this.BuildInterfaceAttributes(settings);
            }
            catch (Exception ex)
            {
                throw new GuardusConversionException(StringTable.GetString94(), ex);
            }
            return program;
        }
        /// <summary>
        /// Assembles the reader section in this order: information, event table, full report,
        /// program settings. EventTable may end up null when the file has no events or that builder
        /// fails, because BuildEventTableRecords returns null instead of throwing.
        /// </summary>
        public Reader BuildReaderAttributes(GuardusFile file)
        {
            try
            {
                Reader reader = new Reader();
                reader.Information = new InformationAttributesRec[1];
                reader.Information[0] = this.BuildInformationAttributes(file);
                reader.EventTable = null;
                reader.EventTable = this.BuildEventTableRecords(file.GetEventTable());
                reader.FullReport = this.BuildFullReportRecords(file);
                reader.Program = null;
                reader.Program = this.BuildProgramAttributes(file.GetProgramSettings());
                return reader;
            }
            catch (Exception ex)
            {
                throw new GuardusConversionException(StringTable.GetString95(), ex);
            }
        }
        /// <summary>
        /// Fills data in place and creates it first when null. Because that happens before the file
        /// check, a caller passing null gets a new object back through ref even when the call then
        /// throws. Download holds a single entry, and both Download and Enterprise are taken from
        /// the footer.
        /// </summary>
        public void FillXmlData(GuardusFile file, ref CGuardusXmlData data)
        {
            try
            {
                if (data == null)
                {
                    data = new CGuardusXmlData();
                }
                if (file == null)
                {
                    throw new GuardusConversionException(StringTable.GetString96());
                }
                data.Download = new DownloadAttributesRec[1];
                data.Download[0] = GetDownloadAttributes(file.GetFooter());
                data.Enterprise = GetEnterpriseAttributes(file.GetFooter());
                data.Reader = this.BuildReaderAttributes(file);
            }
            catch (Exception ex)
            {
                throw new GuardusConversionException(StringTable.GetString97(), ex);
            }
        }
        /// <summary>
        /// The outer catch rewraps every failure, including the GuardusConversionExceptions thrown
        /// just above. It formats the class name and the caught exception into the message instead
        /// of passing the exception as inner exception.
        /// </summary>
        public override void ConvertToXml(Stream source, Stream destination)
        {
            try
            {
                GuardusFile file = new GuardusFile();
                CGuardusXmlData data = new CGuardusXmlData();
                if (!file.Load(source))
                {
                    throw new GuardusConversionException(string.Format(StringTable.GetString98(), new object[0]));
                }
                this.FillXmlData(file, ref data);
                if (!data.SaveTo(destination))
                {
                    throw new GuardusConversionException(string.Format(StringTable.GetString99(), new object[0]));
                }
            }
            catch (Exception ex)
            {
                throw new GuardusConversionException(string.Format(StringTable.GetString100(), (object) GetType().Name, (object) ex));
            }
        }

        /// <summary>
        /// Turns XML event records back into EventRecords in order, and null input yields an empty
        /// list. Code must be hexadecimal, so "1F" becomes 31, and one bad code aborts the whole
        /// table with GuardusConversionException.
        /// </summary>
        public RecordList<EventRecord> ParseEventTable(EventTableRec[] records)
        {
            RecordList<EventRecord> events = new RecordList<EventRecord>();
            try
            {
                if (records != null)
                {
                    EventRecord record;
                    for (int i = 0; i < records.Length; i++)
                    {
                        record = new EventRecord();
                        record.SetDescription(records[i].Description);
                        record.SetCode(int.Parse(records[i].Code, NumberStyles.HexNumber));
                        // Unit is set only when present, which matches BuildEventTableRecords
                        // omitting it for events without a unit.
                        if (records[i].Unit != null)
                        {
                            record.SetUnit(records[i].Unit);
                        }
                        events.Add(record);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new GuardusConversionException(StringTable.GetString101(), ex);
            }
            return events;
        }

        /// <summary>
        /// Rebuilds ProgramSettings from the reader XML, and reader.Information[0] and
        /// reader.Program.ParametersProgram[0] must exist. Program is read before the try, so a
        /// null reader fails with NullReferenceException rather than GuardusConversionException.
        /// Most numeric fields are parsed as hexadecimal with a fallback value on failure.
        /// </summary>
        public ProgramSettings ParseReader(Reader reader)
        {
            ProgramSettings settings = new ProgramSettings();
            Priteren.Data.Xml.Program program = reader.Program;
            try
            {
                int value;
                bool flag;
                DeviceSerial serial;
                serial = default(DeviceSerial);
                // SerialNumber is split into two-character hex pairs, and the integer division
                // drops an odd trailing character. The family is fixed to 99.
                byte[] bytes = new byte[reader.Information[0].SerialNumber.Length / 2];
                serial.SetFamily((byte) 99);
                for (int index = 0; index < bytes.Length; index++)
                {
                    bytes[index] = byte.Parse(reader.Information[0].SerialNumber.Substring(index * 2, 2), NumberStyles.HexNumber);
                }
                // The pairs are reversed before storing, so "0A0B0C" becomes bytes 0C, 0B, 0A. The
                // checksum is computed only after family and bytes are set.
                Array.Reverse(bytes);
                serial.SetBytes(bytes);
                serial.SetChecksum(serial.ComputeChecksum());
                settings.SetSerial(serial);
                // The settings time is the current local time, not a value taken from the XML.
                settings.SetDateTime(DateTime.Now);
                // Host and port are read only when a first network entry exists. Port uses
                // int.Parse, so non-hex text aborts the whole parse.
                if (program.Interface != null && program.Interface.Network != null && program.Interface.Network[0] != null)
                {
                    settings.SetHost(program.Interface.Network[0].Host);
                    settings.SetPort(int.Parse(program.Interface.Network[0].Port, NumberStyles.HexNumber));
                }
                // Timeouts are hexadecimal, so "3A98" gives 15000. Null or unparsable text also
                // falls back to 15000.
                if (!int.TryParse(program.ParametersProgram[0].ReceiveTimeout, NumberStyles.HexNumber, null, out value))
                {
                    value = 15000;
                }
                settings.SetReceiveTimeout(value);
                if (!int.TryParse(program.ParametersProgram[0].SendTimeout, NumberStyles.HexNumber, null, out value))
                {
                    value = 15000;
                }
                settings.SetSendTimeout(value);
                // RecordsToSend, TimeToCheck and Volume fall back to 1, 5 and 50 on bad input, and
                // the volume is then narrowed to a byte.
                if (!int.TryParse(program.ParametersProgram[0].RecordsToSend, NumberStyles.HexNumber, null, out value))
                {
                    value = 1;
                }
                settings.SetRecordsToSend(value);
                if (!int.TryParse(program.ParametersProgram[0].TimeToCheck, NumberStyles.HexNumber, null, out value))
                {
                    value = 5;
                }
                settings.SetTimeToCheck(value);
                if (!int.TryParse(program.ParametersProgram[0].Volume, NumberStyles.HexNumber, null, out value))
                {
                    value = 50;
                }
                settings.SetVolume((byte) value);
                // bool.TryParse accepts text written by bool.ToString in BuildProgramAttributes,
                // such as "True"; anything else turns NTP off.
                if (!bool.TryParse(program.ParametersProgram[0].NTPServerEnabled, out flag))
                {
                    flag = false;
                }
                settings.SetNtpServerEnabled(flag);
                // A null address, user name or language falls back to a StringTable default, while
                // an empty string is kept as given.
                if (program.ParametersProgram[0].NTPServerAddress != null)
                {
                    settings.SetNtpServerAddress(program.ParametersProgram[0].NTPServerAddress);
                }
                else
                {
                    settings.SetNtpServerAddress(StringTable.GetString102());
                }
                // Bad input gives an NTP port of 123 and a time zone offset of 0.
                if (!int.TryParse(program.ParametersProgram[0].NTPServerPort, NumberStyles.HexNumber, null, out value))
                {
                    value = 123;
                }
                settings.SetNtpServerPort(value);
                if (!int.TryParse(program.ParametersProgram[0].TimeZoneOffset, NumberStyles.HexNumber, null, out value))
                {
                    value = 0;
                }
                settings.SetTimeZoneOffset(value);
                if (program.ParametersProgram[0].UserName != null)
                {
                    settings.SetUserName(program.ParametersProgram[0].UserName);
                }
                else
                {
                    settings.SetUserName(StringTable.GetString103());
                }
                if (!int.TryParse(program.ParametersProgram[0].Password, NumberStyles.HexNumber, null, out value))
                {
                    // The password defaults to a CRC32 of the user name, so this must run after
                    // SetUserName. The upper-cased name is encoded with Encoding.Default.
                    value = (int) ValueHelper.ComputeCrc32(System.Text.Encoding.Default.GetBytes(settings.GetUserName().ToUpper()));
                }
                settings.SetPassword(value);
                // Uses the same rule as NTP: unparsable text means false.
                if (bool.TryParse(program.ParametersProgram[0].PlayRemoteSignaling, out flag))
                {
                    settings.SetPlayRemoteSignaling(flag);
                }
                else
                {
                    settings.SetPlayRemoteSignaling(false);
                }
                if (program.ParametersProgram[0].Language != null)
                {
                    settings.SetLanguage(program.ParametersProgram[0].Language);
                }
                else
                {
                    settings.SetLanguage(StringTable.GetString104());
                }
                // This runs last so the checksum reflects every field set above; a setter added
                // after this line would not be covered.
                settings.SetChecksum(settings.ComputeChecksum());
            }
            catch (Exception ex)
            {
                settings = null;
                throw new GuardusConversionException(StringTable.GetString105(), ex);
            }
            return settings;
        }
        /// <summary>
        /// Settings are parsed before the event table. A ParseReader failure therefore leaves the
        /// file untouched, while a ParseEventTable failure comes after the settings were already
        /// stored.
        /// </summary>
        public void ApplyXmlData(CGuardusXmlData data, GuardusFile file)
        {
            file.SetProgramSettings(this.ParseReader(data.Reader));
            file.SetEventTable(this.ParseEventTable(data.Reader.EventTable));
        }
        /// <summary>
        /// Failures from LoadFrom and ApplyXmlData propagate as thrown; only a false result from
        /// Save is turned into GuardusConversionException here.
        /// </summary>
        public override void ConvertToGuardusData(Stream source, Stream destination)
        {
            CGuardusXmlData data = CGuardusXmlData.LoadFrom(source);
            GuardusFile file = new GuardusFile();
            this.ApplyXmlData(data, file);
            if (!file.Save(destination))
            {
                throw new GuardusConversionException(StringTable.GetString106());
            }
        }

        /// <summary>
        /// target must be a GuardusFile, or the cast throws InvalidCastException. Nothing is saved
        /// here.
        /// </summary>
        public override void ConvertToGuardusData(CGuardusXmlData data, IDataSource target)
        {
            this.ApplyXmlData(data, (GuardusFile) target);
        }
    }
}
