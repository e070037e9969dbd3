/*
 * Converts a packet of device messages into CGuardusXmlData objects and saves each one to an
 * output stream. ConvertToXml obtains an xml_csPacket from the input and passes it to
 * BuildXmlData, which sorts the messages in place. BuildXmlData then walks them with a shared
 * index: each BuildReader call consumes one run of consecutive messages with the same serial
 * number. Each run yields one information record and a list of report records. BuildReportRecords
 * maps each event code to formatted Type and SubType values; unlisted codes are looked up in a
 * static CodeTable and dropped when absent. Failures are rethrown wrapped in
 * CConvertGuardusDataToXmlDataException, and conversion back to device data throws
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;



using Priteren.Data.Xml;
using App.Usb;
using Priteren.GolComm.Properties;
using ActiveGuard.Data.Xml;
using App.Hardware;
using App.Settings;
using App.Protocol;
using App.Monitoring;
using App.Resources2;

namespace App.Files
{
    public class GuardusXmlConverter : CConvertGuardusDataToXmlData
    {
        /// <summary>
        /// One static table is shared by every instance; lookups use upper-cased keys.
        /// </summary>
        protected static CodeTable EventCodeTable = new CodeTable();


        /// <summary>
        /// Any exception, such as a null code or a key missing from the table, becomes null, which
        /// makes BuildReportRecords drop the message.
        /// </summary>
        protected int? LookupEventCode(string code)
        {
            try
            {
                return EventCodeTable[code.ToUpper()];
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Faz o parser da parte do texto referente a identificação do bastão.
        /// </summary>
        public DeviceSerial DecodeResponse(string value)
        {
            // bytes stays null if any step below throws, and the cast further down still runs on
            // it.
            byte[] bytes=null;
            try
            {
                value = value.Replace(StringTable.kI(), StringTable.GetString11());
                // Pads on the left until the text is at least 12 characters long and even in
                // length, so 3 characters become 12 and 13 become 14.
                while (value.Length < 12 || value.Length % 2 != 0)
                    value = value.Insert(0, StringTable.GetString148());
                
                value = StringTable.My() + value + StringTable.MZ();
                bytes = TextDecoder.HexToBytes(value);
                // Keeps the first and last byte in place and reverses the rest; with 8 bytes,
                // indexes 1 to 6 are reversed.
                Array.Reverse(bytes, 1, bytes.Length - 2);
            }
            catch { bytes = null; }

            DeviceSerial serial = (DeviceSerial)bytes;
            // The checksum is recomputed from the decoded content and stored, not taken from the
            // input text.
            serial.SetChecksum(serial.ComputeChecksum());
            return serial;

        }
        /// <summary>
        /// Faz o parser de um relatório com as informações de Evento.
        /// </summary>
        public FullReportRec[] BuildReportRecords(xml_csPacket packet, ref int index)
        {
            FullReportRec[] records = null;
            try
            {
                CultureFormatter tForDecimal = new CultureFormatter();
                // Finds the end of the run that shares the starting message's serial number. Only
                // consecutive messages count: serials 5,5,7 starting at index 0 give lastIndex 1.
                ulong serialNumber = packet.msg[index].sn;
                int lastIndex = 0;
                lastIndex = index;
                for (; lastIndex < packet.msg.Length - 1; lastIndex++)
                {
                    if (!packet.msg[lastIndex + 1].sn.Equals(serialNumber))
                        break;
                }
                List<FullReportRec> reportList = new List<FullReportRec>();
                // Consumes messages up to lastIndex through the ref index, so the caller resumes
                // at the first message of the next run.
                while (index <= lastIndex)
                {
                    xml_csPacketMsg message = packet.msg[index];
                    FullReportRec fullReportRec = new FullReportRec()
                    {
                        DateTime = string.Format((IFormatProvider)tForDecimal,StringTable.GetString89(), (object)message.GetDateTime())
                    };
                    // Each listed event code sets a fixed Type byte and SubType. Codes that fall
                    // to the default case are added only when the code table knows them.
                    switch(message.evt)
                    {
                        case "4600":
                            fullReportRec.Type = string.Format((IFormatProvider)tForDecimal, StringTable.GetString89(), (object)(byte)74);
                            fullReportRec.SubType = string.Format((IFormatProvider)tForDecimal, StringTable.GetString89(), (object)0);
                            // The identifier is set only when the decoded serial passes IsValid;
                            // otherwise the record is still added without it.
                            DeviceSerial serial = this.DecodeResponse(message.evtData);
                            if (serial.IsValid())
                                fullReportRec.Identifier = serial.ToString();
                            reportList.Add(fullReportRec);
                            break;
                        case "4601":
                            fullReportRec.Type = string.Format((IFormatProvider)tForDecimal, StringTable.GetString89(), (object)(byte)78);
                            fullReportRec.SubType = string.Format((IFormatProvider)tForDecimal, StringTable.GetString89(), (object)0);
                            int? battValue = message.GetBattValue();
                            if (battValue.HasValue)
                                fullReportRec.Battery = string.Format((IFormatProvider)tForDecimal, StringTable.GetString88(), (object)battValue.Value);
                            reportList.Add(fullReportRec);
                            break;
                        // This code adds two records: the event itself, and one with SubType 44
                        // carrying the date parsed from evtData. A failed parse leaves
                        // DateTime.MinValue.
                        case "4602":
                            fullReportRec.Type = string.Format((IFormatProvider)tForDecimal, StringTable.GetString89(), (object)(byte)20);
                            fullReportRec.SubType = string.Format((IFormatProvider)tForDecimal, StringTable.GetString89(), (object)0);
                            reportList.Add(fullReportRec);
                            DateTime parsedDate;
                            DateTime.TryParse(message.evtData, out parsedDate);
                            FullReportRec dateRecord = new FullReportRec();
                            dateRecord.Type = string.Format((IFormatProvider)tForDecimal, StringTable.GetString89(), (object)(byte)20);
                            dateRecord.SubType = string.Format((IFormatProvider)tForDecimal, StringTable.GetString89(), (object)44);
                            dateRecord.DateTime = string.Format((IFormatProvider)tForDecimal, StringTable.GetString89(), (object)parsedDate);
                            reportList.Add(dateRecord);
                            break;
                        // Codes 4603 and 4604 produce identical records.
                        case "4604":
                        case "4603":
                            fullReportRec.Type = string.Format((IFormatProvider)tForDecimal, StringTable.GetString89(), (object)(byte)72);
                            fullReportRec.SubType = string.Format((IFormatProvider)tForDecimal, StringTable.GetString89(), (object)0);
                            reportList.Add(fullReportRec);
                            break;
                        case "4605":
                            fullReportRec.Type = string.Format((IFormatProvider)tForDecimal, StringTable.GetString89(), (object)(byte)72);
                            fullReportRec.SubType = string.Format((IFormatProvider)tForDecimal, StringTable.GetString89(), (object)1);
                            reportList.Add(fullReportRec);
                            break;
                        case "4606":
                            fullReportRec.Type = string.Format((IFormatProvider)tForDecimal, StringTable.GetString89(), (object)(byte)19);
                            fullReportRec.SubType = string.Format((IFormatProvider)tForDecimal, StringTable.GetString89(), (object)0);
                            reportList.Add(fullReportRec);
                            break;
                        default:
                            int? eventCode = this.LookupEventCode(message.evt);
                            if (eventCode.HasValue)
                            {
                                fullReportRec.Type = string.Format((IFormatProvider)tForDecimal, StringTable.GetString89(), (object)(byte)142);
                                fullReportRec.SubType = string.Format((IFormatProvider)tForDecimal, StringTable.GetString89(), (object)0);
                                fullReportRec.EventCode = string.Format((IFormatProvider)tForDecimal, StringTable.GetString88(), (object)eventCode.Value);
                                // evtData is treated as hex and decoded as UTF-8 text; when
                                // HexToBytes returns null, Value is left unset.
                                byte[] bytes = TextDecoder.HexToBytes(message.evtData);
                                if (bytes != null)
                                    fullReportRec.Value = Encoding.UTF8.GetString(bytes);
                                reportList.Add(fullReportRec);
                            }
                            break;
                    }
                    index++;
                }
                List<FullReportRec> collected = reportList;
                // Copies the list into an array, in the order the messages were read.
                records = new FullReportRec[collected.Count];
                for (int position = 0; position < records.Length; ++position)
                    records[position] = collected[position];
            }
            catch (Exception ex)
            {
                throw new CConvertGuardusDataToXmlDataException(StringTable.GetString91(), ex);
            }
            return records;
        }



        /// <summary>
        /// Faz o parser da parte com as informações do Monitor.
        /// </summary>
        public virtual InformationAttributesRec BuildInformationRecord(xml_csPacket packet, int index)
        {
            // Only the serial number is filled in, formatted with a StringTable format string. The
            // method is virtual, so a subclass can override it.
            InformationAttributesRec informationAttributesRec1 = null;
            try
            {
                CultureFormatter tForDecimal = new CultureFormatter();
                informationAttributesRec1 = new InformationAttributesRec();
                informationAttributesRec1.SerialNumber = packet.msg[index].sn.ToString(StringTable.GetString90());

            }
            catch (Exception ex)
            {
                throw new CConvertGuardusDataToXmlDataException(StringTable.GetString92(), ex);
            }
            return informationAttributesRec1;
        }

        /// <summary>
        /// Faz o Parser de uma descarga de um Monitor
        /// </summary>
        public Reader BuildReader(xml_csPacket packet, ref int index)
        {
            try
            {
                Reader ret = new Reader();
                ret.Information = new InformationAttributesRec[1];
				// Must run before BuildReportRecords, which advances index; called afterwards, it
				// would take its serial number from the next run.
				ret.Information[0] = this.BuildInformationRecord(packet, index);
                ret.FullReport = this.BuildReportRecords(packet, ref index);

                return ret;
            }
            catch (Exception ex)
            {
                throw new CConvertGuardusDataToXmlDataException(StringTable.GetString95(), ex);               
            }
        }

        /// <summary>
        /// Faz o Parser de uma coleça de pacotes para CGuardusXmlData
        /// </summary>
        public void BuildXmlData(xml_csPacket packet, ref List<CGuardusXmlData> results)
        {
            try
            {
                // This exception is caught by the method's own catch and wrapped a second time.
                if (packet == null)
                    throw new CConvertGuardusDataToXmlDataException(StringTable.GetString96());

                // Sorts the caller's message array in place, which sets the order that run
                // grouping relies on.
                Array.Sort(packet.msg);
     
                // The loop ends because each BuildReader call advances i by at least one message;
                // an empty array adds no results.
                int i = 0;
                while (i < packet.msg.Length)
                {
                    CGuardusXmlData cguardusXmlData = new CGuardusXmlData();

                    cguardusXmlData.Download = new DownloadAttributesRec[1];


                    CultureFormatter tForDecimal = new CultureFormatter();
                    // Each group gets a download stamp taken from the current time when it is
                    // built, so groups in one call may get different stamps; Code is always 3.
                    DownloadFile data = new DownloadFile
                    {
                        Download = new DownloadInfoDownload() { 
                            Interface = new DownloadInfoDownloadInterface() { 
                                DateTime = string.Format((IFormatProvider)tForDecimal, StringTable.GetString88(), TimeConverter.ToUInt32(System.DateTime.Now)), 
                                Code = string.Format((IFormatProvider)tForDecimal, StringTable.GetString88(), 3U)
                            } 
                        }
                    };
                    cguardusXmlData.Download[0] = GetDownloadAttributes(data);

                    cguardusXmlData.Reader = BuildReader(packet, ref i);
                    
                    results.Add(cguardusXmlData);
                }    
            }
            catch (Exception ex)
            {
                throw new CConvertGuardusDataToXmlDataException(StringTable.GetString97(), ex);
            }
        }

        public override void ConvertToGuardusData(Stream origin, Stream destin)
        {
            throw new NotSupportedException();
        }

        public override void ConvertToGuardusData(CGuardusXmlData data, IDataSource destin)
        {
            throw new NotSupportedException();
        }

   
        public override void ConvertToXml(Stream input, Stream output)
        {
            // The conversion's result is checked for null before the packet is used.
            xml_csPacket packet = (xml_csPacket)input;
            if (packet == null)
                throw new CConvertGuardusDataToXmlDataException(StringTable.mT());

            List<CGuardusXmlData> results = new List<CGuardusXmlData>();

            this.BuildXmlData(packet, ref results);

            // All results are written to the same output stream one after another, in the order
            // the groups were built.
            foreach (CGuardusXmlData item in results)
            {
                item.SaveTo(output);
            }
        }   
    }
}
