/*
 * Converts between the XML data model and the binary DocumentFile image, in both directions.
 * Import runs from ConvertToGuardusData through PopulateDeviceDataFromXml into PopulateDeviceData.
 * There, private steps each fill one part of a shared DocumentFile and rely on parts written by
 * earlier steps, so their order is fixed. Export runs from ConvertToXml through FillXmlData into
 * BuildReader, whose Build methods each read one part of a loaded DocumentFile back into XML
 * records. Most steps rethrow any failure as CConvertException, carrying a StringTable message for
 * that stage and the original as inner exception.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using App.Devices;
using App.Files;
using App.Hardware;
using App.Monitoring;
using App.Protocol;
using App.Remote;
using App.Resources2;
using App.Usb;

namespace App.Settings
{

    /// <summary>
    /// Declares no fields of its own. All state lives in the DocumentFile and XML objects passed to
    /// each call, and the private import steps pass the DocumentFile along by ref.
    /// </summary>
    public class GuardusDataConverter : Priteren.Data.Xml.CConvertGuardusDataToXmlData
    {

        /// <summary>
        /// Stores a fresh BatchHeader with the fixed values 32760 and 43605 as the document header.
        /// SetReaderProgramConfigAttributes later reads Capacity from this header, so this step
        /// must come right after Reset. The same constant 32760 appears again in
        /// RefreshProgramDataStructHeader, as the base from which the trailer size is subtracted.
        /// </summary>
        private void ConvertBufferErrors(ref DocumentFile pxxstruGuardusData)
        {
            try
            {
                BatchHeader structBufferErrors = new BatchHeader();
                structBufferErrors.SetSeconds(32760u);
                structBufferErrors.SetPos((ushort)43605);
                pxxstruGuardusData.SetHeader(structBufferErrors);
            }
            catch(Exception ex)
            {
                // The caller sees this stage's StringTable message first and finds the cause in
                // InnerException. BuildHolidayTable and BuildGroupsTable do not wrap like this;
                // they return null on failure.
                throw new CConvertException(StringTable.GetString1185(), ex);
            }
        }

        /// <summary>
        /// Builds the DeviceHeader (layout) from Reader.Information[0],
        /// Reader.Program.ParametersProgram[0] and Download[0], read as hexadecimal text. Fields
        /// read with byte.Parse or ulong.Parse are required: a missing or non-hex value throws and
        /// aborts the whole import. Fields read with TryParse fall back to a default. The offsets
        /// and counts set here describe an empty image. With the true flag PopulateDeviceData
        /// passes, RefreshProgramDataStructHeader recomputes all the offsets.
        /// </summary>
        private void SetReaderProgramConfigAttributes(Priteren.Data.Xml.Data Xmldata, ref DocumentFile pxxstruGuardusData)
        {
            try
            {
                byte ucTMEX;
                // Offset just past the marshalled DeviceHeader and FileIndex. Every table start
                // and end below is set to this one value, so each table begins with zero length.
                // RefreshProgramDataStructHeader later places the anchor table at 2 plus this same
                // sum.
                ushort usCircLastPos = (ushort)(Marshal.SizeOf(typeof(DeviceHeader)) + Marshal.SizeOf(typeof(FileIndex)));
                DeviceHeader structHeader = new DeviceHeader();

                structHeader.SetType((ushort)0);

                DeviceSerial batteryCode = new DeviceSerial();
                // The family byte 114 is fixed; only the serial number comes from the XML, parsed
                // as a 64-bit hex value.
                batteryCode.SetFamily((byte)114);
                batteryCode.SetSerialNumber(ulong.Parse(Xmldata.Reader.Information[0].SerialNumber, NumberStyles.HexNumber));
                // The checksum is computed only after the family and serial are set. Computing it
                // earlier would store a value that does not match the final serial.
                batteryCode.SetChecksum(batteryCode.ComputeChecksum());
                structHeader.SetSerial(batteryCode);

                // Written as the constant 15 whatever the XML says. BuildPatrolCircuit compares
                // this firmware value with 6 on export, so images produced here take its branch
                // for version 6 and above.
                structHeader.SetFirmwareVersion((byte)15);

                FirmwareVersion romVersion = (FirmwareVersion)Xmldata.Reader.Information[0].FirmwareVersion;
                // Packs the major version into the high nibble and the minor into the low nibble:
                // major 2, minor 3 gives 0x23. A minor above 15 is ORed into the major's bits, and
                // the result is truncated to a byte.
                structHeader.SetCoreType((byte)((romVersion.GetMajor() << 4) | romVersion.GetMinor()));

                structHeader.SetAnchorStart((uint)usCircLastPos);
                structHeader.SetAnchorCount((byte)0);
                structHeader.SetHolidayStart((uint)usCircLastPos);
                structHeader.SetHolidayCount((byte)0);

                // Stamped with the local time of the conversion, not with a time taken from the
                // XML.
                structHeader.SetDateTime(TimeConverter.ToUInt32(System.DateTime.Now));
                structHeader.SetDownloadLocked(false);
                structHeader.SetUploadLocked(false);

                // Convert.ToBoolean on a byte is true for any nonzero value, so "01" and "FF" both
                // enable the flag and "00" clears it. These five flags use byte.Parse, so an
                // absent or non-hex value throws instead of defaulting.
                structHeader.SetBeepEnable(Convert.ToBoolean(byte.Parse(Xmldata.Reader.Program.ParametersProgram[0].SoundBeginPatrol, NumberStyles.HexNumber)));
                structHeader.SetLightEnable(Convert.ToBoolean(byte.Parse(Xmldata.Reader.Program.ParametersProgram[0].LightBeginPatrol, NumberStyles.HexNumber)));
                structHeader.SetRequirePatrolOfficer(Convert.ToBoolean(byte.Parse(Xmldata.Reader.Program.ParametersProgram[0].RequirePatrolOfficer, NumberStyles.HexNumber)));
                structHeader.SetBeepAlerta(Convert.ToBoolean(byte.Parse(Xmldata.Reader.Program.ParametersProgram[0].SoundEndPatrol, NumberStyles.HexNumber)));
                structHeader.SetLightAlerta(Convert.ToBoolean(byte.Parse(Xmldata.Reader.Program.ParametersProgram[0].LightEndPatrol, NumberStyles.HexNumber)));
                structHeader.SetHardwareWatchdog(true);
                structHeader.SetDebugMode(false);

                // The TryParse result is not checked; on failure the out value is 0, so the flag
                // is cleared. The same parameter is parsed again near the end of this method and
                // the flag set a second time before the software name is chosen.
                byte.TryParse(Xmldata.Reader.Program.ParametersProgram[0].ReadTMEX, NumberStyles.HexNumber, null, out ucTMEX);
                structHeader.SetTMEXEnabled(Convert.ToBoolean(ucTMEX));

                byte ucLearnMode;
                // LearnMode defaults to 0 when it does not parse. Zero means learning is inactive;
                // any nonzero mode sets InactiveLearning to false. SetMapUpDownAttributes parses
                // the same parameter to set the link state and learn-mode bits.
                if (!byte.TryParse(Xmldata.Reader.Program.ParametersProgram[0].LearnMode, NumberStyles.HexNumber, null, out ucLearnMode))
                    ucLearnMode = 0;
                structHeader.SetInactiveLearning(ucLearnMode == 0 ? true : false);
                structHeader.SetHasUG6045Firmware(true);
                structHeader.SetOld_Software(false);

                // ucLearnMode is reused below as a scratch byte for each optional flag. Each
                // TryParse overwrites it, so every block sets its own default on failure before
                // using it.
                if (!byte.TryParse(Xmldata.Reader.Program.ParametersProgram[0].InformPatrolStatusAfterIdentification, NumberStyles.HexNumber, null, out ucLearnMode))
                    ucLearnMode = 0;
                structHeader.SetInformPatrolStatusAfterIdentification(Convert.ToBoolean(ucLearnMode));

                // usPassword stays 0 unless PasswordProtected is nonzero and Password parses as
                // hex. A bad password string disables protection instead of enabling it with 0.
                // For example, "1" with "1A2B" stores 0x1A2B and enables it, while "1" with "xyz"
                // stores 0 and disables it.
                ushort usPassword = 0;
                if (!byte.TryParse(Xmldata.Reader.Program.ParametersProgram[0].PasswordProtected, NumberStyles.HexNumber, null, out ucLearnMode))
                    ucLearnMode = 0;
                if (ucLearnMode != 0 && !ushort.TryParse(Xmldata.Reader.Program.ParametersProgram[0].Password, NumberStyles.HexNumber, null, out usPassword))
                    ucLearnMode = 0;
                structHeader.SetPassword(usPassword);
                structHeader.SetUsePassword(Convert.ToBoolean(ucLearnMode));

                if (!byte.TryParse(Xmldata.Reader.Program.ParametersProgram[0].AcceptCheckPointOutOfSchedule, NumberStyles.HexNumber, null, out ucLearnMode))
                    ucLearnMode = 0;
                structHeader.SetReadPointOutSchedule(Convert.ToBoolean(ucLearnMode));

                // Defaults to 1 on failure, so the second-read-after-delay flag is set only by an
                // explicit 0. BuildProgramParameters writes this flag back as 0 when set and 1
                // when clear, matching this inverse mapping.
                if (!byte.TryParse(Xmldata.Reader.Program.ParametersProgram[0].DelayBetweenReadSameIdentifier, NumberStyles.HexNumber, null, out ucLearnMode))
                    ucLearnMode = 1;
                structHeader.SetRead2ndTimeAfter30min(ucLearnMode == 0);
                structHeader.SetLOG_OST(true);

                if (!byte.TryParse(Xmldata.Reader.Program.ParametersProgram[0].CanReadCheckPointAgain, NumberStyles.HexNumber, null, out ucLearnMode))
                    ucLearnMode = 0;
                structHeader.SetReadPoint2ndTime(Convert.ToBoolean(ucLearnMode));

                // SoundAfterReadIdentifier wins when it parses, and 0 sets the flag. Only when it
                // is absent or invalid is ModeSilence consulted, where 1 sets the flag. If neither
                // parses, the flag is cleared. Export writes only SoundAfterReadIdentifier, as 0
                // when the flag is set.
                if (byte.TryParse(Xmldata.Reader.Program.ParametersProgram[0].SoundAfterReadIdentifier, NumberStyles.HexNumber, null, out ucLearnMode))
                {
                    structHeader.SetLeitura_Pos_Autorizado(ucLearnMode == 0);
                }
                else if (byte.TryParse(Xmldata.Reader.Program.ParametersProgram[0].ModeSilence, NumberStyles.HexNumber, null, out ucLearnMode))
                {
                    structHeader.SetLeitura_Pos_Autorizado(ucLearnMode == 1);
                }
                else
                {
                    structHeader.SetLeitura_Pos_Autorizado(false);
                }

                if (!byte.TryParse(Xmldata.Reader.Program.ParametersProgram[0].AcceptAnyIdentifier, NumberStyles.HexNumber, null, out ucLearnMode))
                    ucLearnMode = 0;
                structHeader.SetTE_OST(Convert.ToBoolean(ucLearnMode));

                structHeader.SetSensorMagStatus(false);
                // CleanDataAfterDownload of 0 turns FastDownload on; any other value or a parse
                // failure turns it off. BuildProgramParameters writes 0 for on and 1 for off.
                if (byte.TryParse(Xmldata.Reader.Program.ParametersProgram[0].CleanDataAfterDownload, NumberStyles.HexNumber, null, out ucLearnMode))
                    structHeader.SetFastDownload(ucLearnMode == 0);
                else
                    structHeader.SetFastDownload(false);
                structHeader.SetAutoSend(false);
                ushort usPatrolStartInterval = 0;
                // Parsed as a 16-bit hex value; text above FFFF or non-hex text falls back to 0.
                if (!ushort.TryParse(Xmldata.Reader.Program.ParametersProgram[0].IntervalBetweenInformBeginPatrol, NumberStyles.HexNumber, null, out usPatrolStartInterval))
                    usPatrolStartInterval = 0;
                structHeader.SetPatrolStartInterval(usPatrolStartInterval);

                // These counts and offsets describe empty tables. SetMapGuardusTableAttributes,
                // ConvertReaderCircuitVector and ConvertReaderHolidayVector fill in the counts,
                // and RefreshProgramDataStructHeader recomputes the offsets from them.
                structHeader.SetIdentifierStart((uint)usCircLastPos);
                structHeader.SetIdentifierCount((byte)0);
                structHeader.SetNonCheckPointCount((byte)0);
                structHeader.SetCheckPointStart((uint)usCircLastPos);
                ushort usPatrolTimeout;
                // Stored as the header timer. BuildProgramParameters writes it back unchanged.
                // BuildPatrolCircuit divides it by 60 for its starting estimate of circuit
                // minutes.
                if (!ushort.TryParse(Xmldata.Reader.Program.ParametersProgram[0].PatrolTimeout, NumberStyles.HexNumber, null, out usPatrolTimeout))
                    usPatrolTimeout = 0;
                structHeader.SetGuardusTimer(usPatrolTimeout);
                structHeader.SetIdentifierEnd((uint)usCircLastPos);
                // FreePos, DataLimit and ProgramStart take the Capacity of the document header
                // that ConvertBufferErrors stored just before. With bComputeMemory true,
                // RefreshProgramDataStructHeader replaces all three.
                structHeader.SetFreePos(pxxstruGuardusData.GetHeader().Capacity);

                ushort usSoftVer;
                // Download[0] must exist. The parsed software version only lasts until
                // RefreshProgramDataStructHeader overwrites Flag with 512.
                if (!ushort.TryParse(Xmldata.Download[0].SoftwareVersion, NumberStyles.HexNumber, null, out usSoftVer))
                    usSoftVer = 0;
                structHeader.SetFlag(usSoftVer);
                structHeader.SetAnchorEnd((uint)usCircLastPos);

                structHeader.SetLinkCount((ushort)0);
                structHeader.SetDataLimit(pxxstruGuardusData.GetHeader().Capacity);
                structHeader.SetProgramStart(pxxstruGuardusData.GetHeader().Capacity);
                // Size of one anchor entry. RefreshProgramDataStructHeader multiplies it by
                // AnchorCount to find where the anchor table ends.
                structHeader.SetAnchorSize((byte)Marshal.SizeOf(typeof(PackedHeader)));

                if (!byte.TryParse(Xmldata.Reader.Program.ParametersProgram[0].ReadTMEX, NumberStyles.HexNumber, null, out ucLearnMode))
                    ucLearnMode = 0;
                structHeader.SetTMEXEnabled(Convert.ToBoolean(ucLearnMode));

                // Uses the parameter's file name only when the flag is set and the name is
                // present; otherwise it uses the StringTable default. With bComputeMemory true,
                // RefreshProgramDataStructHeader later sets that same default regardless.
                if (structHeader.GetTMEXEnabled() && Xmldata.Reader.Program.ParametersProgram[0].TMEXFileName != null)
                    structHeader.SetSoftwareName(Xmldata.Reader.Program.ParametersProgram[0].TMEXFileName);
                else
                    structHeader.SetSoftwareName(StringTable.GetString1186());

                // The defaults 0x60 for the low-battery threshold and 1 for the bad-status
                // tolerance apply only when the hex text does not parse.
                if (!byte.TryParse(Xmldata.Reader.Program.ParametersProgram[0].LowBattThreshold, NumberStyles.HexNumber, null, out ucLearnMode))
                    ucLearnMode = 0x60;
                structHeader.SetLowBatteryThreshold(ucLearnMode);

                if (!byte.TryParse(Xmldata.Reader.Program.ParametersProgram[0].BadStatusTolerance, NumberStyles.HexNumber, null, out ucLearnMode))
                    ucLearnMode = 1;
                structHeader.SetAcceptableBadStatusThreshold(ucLearnMode);

                // Update CheckSum
                structHeader.SetChecksum(structHeader.ComputeChecksum());

                // The checksum is taken after every field above is set. Later steps still change
                // counts and offsets, and RefreshProgramDataStructHeader computes the checksum
                // again on its memory-sizing path.
                pxxstruGuardusData.SetLayout(structHeader);

            }
            catch (Exception ex)
            {
                throw new CConvertException(StringTable.GetString1187(), ex);
            }
        }

        /// <summary>
        /// Builds the FileIndex with all counters and status bits cleared. It reads DataStart and
        /// ProgramStart from the layout stored by SetReaderProgramConfigAttributes, so it must run
        /// after that step.
        /// </summary>
        private void SetMapUpDownAttributes(Priteren.Data.Xml.Data Xmldata, ref DocumentFile pxxstruGuardusData)
        {
            try
            {
                FileIndex structGuardusTmp = new FileIndex();
                structGuardusTmp.SetBatLevelReturn((byte)0);
                structGuardusTmp.SetTotalCheckPAtrolsAbsent(0u);
                structGuardusTmp.Reserved = 0;
                // MaxDuration and LearnLimit start at the layout's data start, and ClockTime at
                // its program start. RefreshProgramDataStructHeader resets the index and sets data
                // start and clock time again from the final layout.
                structGuardusTmp.MaxDuration = pxxstruGuardusData.GetLayout().GetDataStart();
                structGuardusTmp.SetPatrolLastRunTime(0u);
                structGuardusTmp.SetNotUsed1((ushort)0);
                structGuardusTmp.SetClockTime(pxxstruGuardusData.GetLayout().GetProgramStart());
                structGuardusTmp.SetClockLost(false);
                structGuardusTmp.SetPowerLost(false);
                structGuardusTmp.SetOstSize((byte)0);

                byte ucLearnMode;
                if (!byte.TryParse(Xmldata.Reader.Program.ParametersProgram[0].LearnMode, NumberStyles.HexNumber, null, out ucLearnMode))
                    ucLearnMode = 0;
                // Any nonzero LearnMode means Learning. Mode 1 also sets LearnModeOne and mode 2
                // sets LearnModeTwo, so mode 3 or above is Learning with neither bit. Unparsable
                // text gives mode 0 and Idle. RefreshProgramDataStructHeader reads this link state
                // to decide how learning is laid out.
                structGuardusTmp.SetLinkState(ucLearnMode != 0 ? LinkState.Learning : LinkState.Idle);

                structGuardusTmp.SetStatusBit1(false);
                structGuardusTmp.SetStatusBit2(false);
                structGuardusTmp.SetStatusBit3(false);
                structGuardusTmp.SetStatusBit4(false);
                structGuardusTmp.SetStatusBit5(false);
                structGuardusTmp.SetStatusBit6(false);
                structGuardusTmp.SetStatusBit7(false);
                structGuardusTmp.SetStatusBit8(false);
                structGuardusTmp.SetCounter1((byte)0);
                structGuardusTmp.SetCounter2((byte)0);
                structGuardusTmp.SetLearnModeOne(ucLearnMode == 1);
                structGuardusTmp.SetLearnModeTwo(ucLearnMode == 2);
                structGuardusTmp.SetStatusBit9(false);
                structGuardusTmp.SetStatusBit10(false);
                structGuardusTmp.SetCounter3((byte)0);
                structGuardusTmp.SetCounter4((byte)0);
                structGuardusTmp.SetValue1(0u);
                structGuardusTmp.SetCounter5((byte)0);
                structGuardusTmp.SetValue2(0u);
                structGuardusTmp.SetCounter6((byte)0);

                byte ucFailTolerance;
                // FailTolerance is the one index value RefreshProgramDataStructHeader keeps across
                // its Reset of the index. A parse failure stores 0.
                if (!byte.TryParse(Xmldata.Reader.Program.ParametersProgram[0].FailTolerance, NumberStyles.HexNumber, null, out ucFailTolerance))
                    ucFailTolerance = 0;
                structGuardusTmp.SetFailTolerance(ucFailTolerance);
                structGuardusTmp.SetWord1((ushort)0);
                structGuardusTmp.SetValue3(0u);
                structGuardusTmp.SetCounter7((byte)0);
                structGuardusTmp.SetValue4(0u);
                structGuardusTmp.SetValue5(0u);
                structGuardusTmp.SetLearnLimit(pxxstruGuardusData.GetLayout().GetDataStart());
                structGuardusTmp.SetChecksum(0u);
                structGuardusTmp.SetValue6(0u);
                // The checksum field is zeroed first and computed last, after every other field is
                // set.
                structGuardusTmp.SetChecksum(structGuardusTmp.ComputeChecksum());

                pxxstruGuardusData.SetIndex(structGuardusTmp);
            }
            catch (Exception ex)
            {
                throw new CConvertException(StringTable.GetString1188(), ex);
            }
        }

        /// <summary>
        /// Orders two identifiers of the same type by description. SortIdentifierTableRec calls it
        /// only when both types match, so the type is read from x alone. Event descriptions sort by
        /// number: the three StringTable names rank as 10, 11 and 12, and any other text goes
        /// through int.Parse. So "9" sorts before the first named event, and "2" before "10". Other
        /// types compare descriptions as culture-sensitive strings.
        /// </summary>
        private int CompareIdentifierDescriptions(Priteren.Data.Xml.IdentifierTableRec x, Priteren.Data.Xml.IdentifierTableRec y)
        {
            int iResult;
            Setting romType = (Setting)byte.Parse(x.Type, NumberStyles.HexNumber);

            if (romType == Setting.Event)
            {
                int iOrderX;
                // ToUpper uses the current culture and Equals is exact, so a named event matches
                // only when the StringTable text is already upper case. Text that is neither a
                // named event nor an integer makes int.Parse throw, which Array.Sort reports as
                // InvalidOperationException.
                if (x.Description.ToUpper().Equals(StringTable.GetString1189()))
                    iOrderX = 10;
                else if (x.Description.ToUpper().Equals(StringTable.GetString148()))
                    iOrderX = 11;
                else if (x.Description.ToUpper().Equals(StringTable.GetString1190()))
                    iOrderX = 12;
                else
                    iOrderX = int.Parse(x.Description);

                int iOrderY;
                if (y.Description.ToUpper().Equals(StringTable.GetString1189()))
                    iOrderY = 10;
                else if (y.Description.ToUpper().Equals(StringTable.GetString148()))
                    iOrderY = 11;
                else if (y.Description.ToUpper().Equals(StringTable.GetString1190()))
                    iOrderY = 12;
                else
                    iOrderY = int.Parse(y.Description);

                iResult = iOrderX.CompareTo(iOrderY);
            }
            else
            {
                iResult = x.Description.CompareTo(y.Description);
            }

            return iResult;
        }

        /// <summary>
        /// Sort order for the identifier table: Event, PatrolOfficer, Button, Module, CheckPoint,
        /// KeyboardEntry, then any other type. Ties within one type go to
        /// CompareIdentifierDescriptions, and two types outside this list compare as equal. Later
        /// steps depend on this order. Checkpoints must follow all other record types for the
        /// region offsets in RefreshProgramDataStructHeader. Keyboard entries must come after the
        /// five record types so that table indexes match record indexes.
        /// </summary>
        private int SortIdentifierTableRec(Priteren.Data.Xml.IdentifierTableRec x, Priteren.Data.Xml.IdentifierTableRec y)
        {
            Setting romTypeX = (Setting)(byte.Parse(x.Type, NumberStyles.HexNumber));
            Setting romTypeY = (Setting)(byte.Parse(y.Type, NumberStyles.HexNumber));

            int iResult;

            // Short-circuits the case where Array.Sort compares an element with itself.
            if (x.Equals(y))
                iResult = 0;
            else if (romTypeX.Equals(romTypeY))
                iResult = CompareIdentifierDescriptions(x, y);
            else if (romTypeX == Setting.Event)
                iResult = -1;
            else if (romTypeY == Setting.Event)
                iResult = 1;
            else if (romTypeX == Setting.PatrolOfficer)
                iResult = -1;
            else if (romTypeY == Setting.PatrolOfficer)
                iResult = 1;
            else if (romTypeX == Setting.Button)
                iResult = -1;
            else if (romTypeY == Setting.Button)
                iResult = 1;
            else if (romTypeX == Setting.Module)
                iResult = -1;
            else if (romTypeY == Setting.Module)
                iResult = 1;
            else if (romTypeX == Setting.CheckPoint)
                iResult = -1;
            else if (romTypeY == Setting.CheckPoint)
                iResult = 1;
            else if (romTypeX == Setting.KeyboardEntry)
                iResult = -1;
            else if (romTypeY == Setting.KeyboardEntry)
                iResult = 1;
            else
                iResult = 0;

            return iResult;
        }

        /// <summary>
        /// Rebuilds the record list from Xmldata.Reader.IdentifierTable. The table is sorted in
        /// place, so the caller's XML object changes and every later import step sees the sorted
        /// order. Record positions, link indexes and group footer indexes all refer to positions in
        /// this sorted table. Only CheckPoint, Button, PatrolOfficer, Module and Event rows become
        /// records; keyboard rows are handled by ConvertReaderProfile.
        /// </summary>
        private void SetMapGuardusTableAttributes(Priteren.Data.Xml.Data Xmldata, ref DocumentFile pxxstruGuardusData)
        {
            try
            {
                pxxstruGuardusData.GetRecords().Clear();

                MacAddress structGuardusTable;
                Setting romType;
                int len;
                if (Xmldata.Reader.IdentifierTable != null)
                {
                    len = Xmldata.Reader.IdentifierTable.Length;
                    // Array.Sort is not stable, so rows that compare equal may end up in any
                    // relative order. A comparer exception surfaces here and is wrapped by the
                    // catch below.
                    Array.Sort(Xmldata.Reader.IdentifierTable, SortIdentifierTableRec);
                }
                else
                {
                    len = 0;
                }

                // The sort puts the five record types first, so the record index of each kept row
                // equals its index in the sorted table. ConvertReaderCheckPointGroupTable and the
                // group code in ConvertReaderProfile rely on this when they store a table index as
                // an identifier index.
                for (int i = 0; i < len; ++i)
                {
                    romType = (Setting)(byte.Parse(Xmldata.Reader.IdentifierTable[i].Type, NumberStyles.HexNumber));
                    if (romType == Setting.CheckPoint ||
                        romType == Setting.Button ||
                        romType == Setting.PatrolOfficer ||
                        romType == Setting.Module ||
                        romType == Setting.Event)
                    {
                        structGuardusTable = new MacAddress();
                        structGuardusTable.SetKind(romType);
                        // The CRC is computed only after both the kind and the parsed address are
                        // set.
                        structGuardusTable.ParseAddress(Xmldata.Reader.IdentifierTable[i].Identifier);
                        structGuardusTable.SetChecksum(structGuardusTable.ComputeCrc());
                        pxxstruGuardusData.GetRecords().Add(structGuardusTable);
                    }
                }

                DeviceHeader structHeader = pxxstruGuardusData.GetLayout();
                // The count is cast to byte, so more than 255 records wrap: 300 records store 44.
                structHeader.SetIdentifierCount((byte)pxxstruGuardusData.GetRecords().Count);
                pxxstruGuardusData.SetLayout(structHeader);
            }
            catch (Exception ex)
            {
                throw new CConvertException(StringTable.GetString1191(), ex);
            }
        }

        /// <summary>
        /// Expands one schedule circuit into anchor entries. Times are minutes: the period is 1440
        /// for any nonzero circuit type and 10080 for type 0, matching the comparisons in
        /// UpdatePatrolTimes. The interval is the window length divided by patrolNumbers; a window
        /// whose begin is not before its end wraps past the period. For example, type 1 from 1320
        /// to 360 with 4 patrols spans 360 + 1440 - 1320 = 480 minutes, an interval of 120. A
        /// patrolNumbers of 0 throws DivideByZeroException, wrapped below.
        /// </summary>
        private void ConvertReaderCheckPointGroupTable(Priteren.Data.Xml.Data Xmldata, byte circuitType, uint beginTime, uint endTime, byte patrolNumbers, uint maxDuration, byte anyPointsCount, byte sequenceType, byte minimalDifferentCheckPAtrols, byte connectType, Priteren.Data.Xml.CircuitCheckPointTableRec[] exactCircuitCheckPointTable, ref DocumentFile pxxstruGuardusData)
        {
            try
            {
                ushort tempo = (ushort)(circuitType != 0 ? 1440 : 10080);
                ushort iDiaSemanaHoraIntervalo;

                if (beginTime >= endTime)
                    iDiaSemanaHoraIntervalo = (ushort)((endTime + tempo - beginTime) / patrolNumbers);
                else
                    iDiaSemanaHoraIntervalo = (ushort)((endTime - beginTime) / patrolNumbers);

                // With no maximum duration, the circuit is stored as exactly two entries: an
                // unlinked start entry and a linked end entry. The end entry carries the patrol
                // count in Category, and BuildPatrolCircuit reads it back from there.
                if (maxDuration == 0)
                {
                    // Start entry: unlocked and unlinked, at the begin minute within the period.
                    // Its length is the interval times 60, which BuildPatrolCircuit divides by 60
                    // again. The ushort cast overflows for intervals above 1092 minutes.
                    PackedHeader structAncora = new PackedHeader();
                    structAncora.SetMode(Channel.Normal);
                    structAncora.SetLinked(false);
                    structAncora.SetLocked(false);
                    structAncora.SetLevel(circuitType);
                    structAncora.SetRelay(false);
                    structAncora.SetIdentifier((ushort)(beginTime % tempo));
                    structAncora.SetLength((ushort)(iDiaSemanaHoraIntervalo * 60));
                    structAncora.SetPriority(minimalDifferentCheckPAtrols);
                    structAncora.SetTag(connectType);
                    // 0xFFFF marks entries that get no position: UpdatePatrolTimes turns this
                    // value into 0 instead of assigning a running offset.
                    structAncora.SetChecksum((ushort)0xFFFF);
                    structAncora.SetCategory((byte)0);
                    structAncora.SetEnabled(false);

                    PackedHeader structAncora2 = new PackedHeader();
                    structAncora2.SetMode(Channel.Normal);
                    structAncora2.SetLinked(true);
                    structAncora2.SetLocked(false);
                    structAncora2.SetLevel(circuitType);
                    structAncora2.SetRelay(false);
                    structAncora2.SetIdentifier((ushort)(endTime % tempo));
                    structAncora2.SetLength((ushort)(iDiaSemanaHoraIntervalo * 60));
                    structAncora2.SetPriority(minimalDifferentCheckPAtrols);
                    structAncora2.SetTag(connectType);
                    structAncora2.SetChecksum((ushort)0xFFFF);
                    structAncora2.SetCategory(patrolNumbers);
                    // The end entry is enabled only for circuit types 2 and 3, and only when the
                    // window wraps, that is, when end is not after begin. A type 2 window from
                    // 1320 to 360 enables it; one from 480 to 1020 does not.
                    structAncora2.SetEnabled((circuitType == 2 || circuitType == 3) && !(endTime > beginTime));

                    pxxstruGuardusData.GetEntries().Add(structAncora);
                    pxxstruGuardusData.GetEntries().Add(structAncora2);
                }
                else
                {
                    // A wrapping window is unrolled by moving its end one period later, so the
                    // loop can walk forward in plain minutes: 1320 to 360 becomes 1320 to 1800.
                    if (beginTime >= endTime)
                        endTime += tempo;
                    uint iDateNext;
                    ushort iNumCircuitCheckPointTable = 0;
                    iDateNext = beginTime;

                    // Adds one locked entry per interval, from begin up to but not including end.
                    // With begin 1320, end 1800 and interval 120, entries fall at 1320, 1440, 1560
                    // and 1680. After the modulo they store 1320, 0, 120 and 240.
                    while (iDateNext < endTime)
                    {
                        if (iDateNext == beginTime)
                        {
                            // Records the entry index where this circuit starts. In the exact-list
                            // case, every entry of the circuit stores it in its checksum field.
                            iNumCircuitCheckPointTable = (ushort)pxxstruGuardusData.GetEntries().Count;
                        }
                        PackedHeader structAncora = new PackedHeader();

                        // Normal mode needs no exact checkpoint list, no any-points count and no
                        // sequence. It depends only on the parameters, so it is the same for every
                        // entry of the circuit.
                        bool normalSequence = (exactCircuitCheckPointTable == null || exactCircuitCheckPointTable.Length == 0) && anyPointsCount == 0 && sequenceType == 0;

                        // Mode precedence: a nonzero sequence type gives Sequential, otherwise
                        // Normal or Unordered. A positive anyPointsCount later overrides either
                        // one with MinimalCount, even for a sequential circuit.
                        if (sequenceType != 0)
                            structAncora.SetMode(Channel.Sequential);
                        else
                            structAncora.SetMode(normalSequence ? Channel.Normal : Channel.Unordered);

                        // For types 2 and 3, only entries at or past one full period, the ones
                        // after the wrap, are enabled. In the type 2 example from 1320 to 1800,
                        // the entries at 1440, 1560 and 1680 are enabled and the one at 1320 is
                        // not.
                        structAncora.SetEnabled((circuitType == 2 || circuitType == 3) && !(iDateNext < tempo));
                        // Only the last entry, whose next step would reach or pass the end, is
                        // linked: 1680 + 120 >= 1800 marks the fourth entry.
                        structAncora.SetLinked(iDateNext + iDiaSemanaHoraIntervalo >= endTime);
                        structAncora.SetLocked(true);
                        structAncora.SetLevel(circuitType);
                        structAncora.SetRelay(false);
                        structAncora.SetIdentifier((ushort)(iDateNext % tempo));
                        structAncora.SetLength((ushort)(maxDuration * 60));
                        // The first entry of the circuit carries priority 0; every later entry
                        // carries the minimal-different-patrols value.
                        structAncora.SetPriority(iDateNext != beginTime ? minimalDifferentCheckPAtrols : (byte)0);
                        structAncora.SetTag(connectType);
                        structAncora.SetChecksum((ushort)0xFFFF);

                        if (normalSequence)
                        {
                            structAncora.SetCategory((byte)0);
                        }
                        else if (anyPointsCount > 0)
                        {
                            structAncora.SetMode(Channel.MinimalCount);
                            structAncora.SetCategory(anyPointsCount);
                        }
                        else
                        {
                            // Exact-list case: the category holds the list length, and each listed
                            // checkpoint found in the sorted identifier table adds a link from
                            // this entry to that table index. A listed checkpoint with no matching
                            // identifier text adds no link but still counts in the category.
                            structAncora.SetCategory((byte)exactCircuitCheckPointTable.Length);
                            // The circuit's first entry index is stored here. UpdatePatrolTimes
                            // later replaces every checksum that is not 0xFFFF with a running
                            // position.
                            structAncora.SetChecksum(iNumCircuitCheckPointTable);
                            for (int i = 0; i < exactCircuitCheckPointTable.Length; ++i)
                            {
                                for (int j = 0; j < Xmldata.Reader.IdentifierTable.Length; ++j)
                                {
                                    if (exactCircuitCheckPointTable[i].CheckPoint == Xmldata.Reader.IdentifierTable[j].Identifier)
                                    {
                                        CheckPointLink structCircuitVsCheckPoint = new CheckPointLink();
                                        // The link's anchor index is the current entry count,
                                        // which is the index this entry gets when it is added
                                        // below. Both indexes are cast to byte.
                                        structCircuitVsCheckPoint.SetAnchorIndex((byte)(pxxstruGuardusData.GetEntries().Count));
                                        structCircuitVsCheckPoint.SetIdentifierIndex((byte)j);
                                        pxxstruGuardusData.GetLinks().Add(structCircuitVsCheckPoint);
                                        break;
                                    }
                                }
                            }
                        }
                        pxxstruGuardusData.GetEntries().Add(structAncora);
                        // The interval is fixed for the whole loop, so the last entry may start
                        // less than one interval before end.
                        iDateNext = iDateNext + iDiaSemanaHoraIntervalo;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new CConvertException(StringTable.GetString1192(), ex);
            }
        }

        /// <summary>
        /// Turns each schedule element into anchor entries, then stores the entry and link counts
        /// in the layout. It counts CheckPoint records first, so it must follow
        /// SetMapGuardusTableAttributes. Only ParametersCircuit[0] of a schedule is read, and
        /// schedules without one are skipped. Every field except ConnectiType is required hex text.
        /// </summary>
        private void ConvertReaderCircuitVector(Priteren.Data.Xml.Data Xmldata, ref DocumentFile pxxstruGuardusData)
        {
            // Declared outside the try so the catch can put the index of the failing schedule into
            // its message. A failure after the loop reports the schedule count instead.
            int j = 0;
            try
            {
                byte circuitType;
                uint dayOfWeekHourBegin;
                uint dayOfWeekHourEnd;
                byte patrolNumbers;
                uint maxAllowedDuration;
                byte checkPointAnyCount;
                byte sequenceType;
                byte minimalDifferentCheckPAtrols;
                byte connectType;
                int checkPointCount = 0;
                Priteren.Data.Xml.CircuitCheckPointTableRec[] exactCircuitCheckPointTable;

                foreach (MacAddress item in pxxstruGuardusData.GetRecords())
                {
                    if (item.GetKind() == Setting.CheckPoint)
                    {
                        ++checkPointCount;
                    }
                }

                if (Xmldata.Reader.Program.Schedule != null)
                {
                    for (j = 0; j < Xmldata.Reader.Program.Schedule.Length; ++j)
                    {
                        if (Xmldata.Reader.Program.Schedule[j].ParametersCircuit != null && Xmldata.Reader.Program.Schedule[j].ParametersCircuit.Length > 0)
                        {
                            circuitType = byte.Parse(Xmldata.Reader.Program.Schedule[j].ParametersCircuit[0].Type, NumberStyles.HexNumber);
                            dayOfWeekHourBegin = uint.Parse(Xmldata.Reader.Program.Schedule[j].ParametersCircuit[0].BeginTime, NumberStyles.HexNumber);
                            dayOfWeekHourEnd = uint.Parse(Xmldata.Reader.Program.Schedule[j].ParametersCircuit[0].EndTime, NumberStyles.HexNumber);
                            patrolNumbers = byte.Parse(Xmldata.Reader.Program.Schedule[j].ParametersCircuit[0].PatrolNumbers, NumberStyles.HexNumber);
                            maxAllowedDuration = uint.Parse(Xmldata.Reader.Program.Schedule[j].ParametersCircuit[0].MaxDuration, NumberStyles.HexNumber);
                            checkPointAnyCount = byte.Parse(Xmldata.Reader.Program.Schedule[j].ParametersCircuit[0].AnyPointsCount, NumberStyles.HexNumber);
                            sequenceType = byte.Parse(Xmldata.Reader.Program.Schedule[j].ParametersCircuit[0].SequenceExecution, NumberStyles.HexNumber);
                            minimalDifferentCheckPAtrols = byte.Parse(Xmldata.Reader.Program.Schedule[j].ParametersCircuit[0].MinimalDifferentPatrol, NumberStyles.HexNumber);

                            // A missing or invalid connection type becomes 0xFF instead of failing
                            // the import.
                            if (!byte.TryParse(Xmldata.Reader.Program.Schedule[j].ParametersCircuit[0].ConnectiType, NumberStyles.HexNumber, null, out connectType))
                                connectType = (byte)0xFF;
                            exactCircuitCheckPointTable = Xmldata.Reader.Program.Schedule[j].CircuitCheckPointTable;
                            // A non-sequential list naming as many points as there are checkpoint
                            // records is treated as all checkpoints and dropped, so the circuit
                            // can take Normal mode. Only the counts are compared: a list of 3
                            // entries with 3 checkpoint records is dropped even if it repeats one
                            // point.
                            if (sequenceType == 0 && exactCircuitCheckPointTable != null && exactCircuitCheckPointTable.Length == checkPointCount)
                                exactCircuitCheckPointTable = null;

                            ConvertReaderCheckPointGroupTable(Xmldata,
                                                                circuitType,
                                                                dayOfWeekHourBegin,
                                                                dayOfWeekHourEnd,
                                                                patrolNumbers,
                                                                maxAllowedDuration,
                                                                checkPointAnyCount,
                                                                sequenceType,
                                                                minimalDifferentCheckPAtrols,
                                                                connectType,
                                                                exactCircuitCheckPointTable,
                                                                ref pxxstruGuardusData);
                        }
                    }
                }

                DeviceHeader structHeader = pxxstruGuardusData.GetLayout();
                // Both counts pass through a byte cast, so 260 links store 4.
                // RefreshProgramDataStructHeader then replaces LinkCount with its own sum.
                structHeader.SetAnchorCount((byte)pxxstruGuardusData.GetEntries().Count);
                structHeader.SetLinkCount((ushort)((byte)pxxstruGuardusData.GetLinks().Count));
                pxxstruGuardusData.SetLayout(structHeader);
            }
            catch (Exception ex)
            {
                throw new CConvertException(String.Format(StringTable.GetString1193(), j), ex);
            }

        }

        /// <summary>
        /// Appends one FileItem per holiday and stores the total in the layout. Each date is hex
        /// text that TimeConverter turns into a DateTime; only its day, month and year are kept.
        /// </summary>
        private void ConvertReaderHolidayVector(Priteren.Data.Xml.Data Xmldata, ref DocumentFile pxxstruGuardusData)
        {
            try
            {
                DeviceHeader structHeader = pxxstruGuardusData.GetLayout();
                if (Xmldata.Reader.Program.Holiday != null)
                {
                    FileItem structHoliday;
                    DateTime datHoliday;
                    uint datDate;
                    for (int i = 0; i < Xmldata.Reader.Program.Holiday.Length; ++i)
                    {
                        structHoliday = new FileItem();
                        datDate = uint.Parse(Xmldata.Reader.Program.Holiday[i].DateTime, NumberStyles.HexNumber);
                        datHoliday = TimeConverter.ToDateTime(datDate);
                        // A date falling in 1970 stores 0xFF as its year instead of an offset.
                        // Other years store the year minus 1900, so 2024 stores 124; a year past
                        // 2155 no longer fits the byte.
                        if (datHoliday.Year == 1970)
                            structHoliday.SetYear((byte)0xFF);
                        else
                            structHoliday.SetYear((byte)(datHoliday.Year - 1900));
                        structHoliday.SetDay((byte)datHoliday.Day);
                        structHoliday.SetMonth((byte)datHoliday.Month);
                        structHoliday.SetChecksum(structHoliday.ComputeChecksum());
                        pxxstruGuardusData.GetItems().Add(structHoliday);
                    }
                }

                // The count covers every item in the list, not only those added here, and is
                // truncated to a byte.
                structHeader.SetHolidayCount((byte)(pxxstruGuardusData.GetItems().Count));

                pxxstruGuardusData.SetLayout(structHeader);
            }
            catch (Exception ex)
            {
                throw new CConvertException(StringTable.GetString1194(), ex);
            }
        }

        /// <summary>
        /// Rebuilds the trailer program in this order: header, event names, identifier names and
        /// keyboards, profile, groups, then network and modem settings. args names the section
        /// being built and is updated before each one, so the wrapped exception says which section
        /// failed. The group section looks up keyboards added by the identifier section, so that
        /// order matters.
        /// </summary>
        private void ConvertReaderProfile(Priteren.Data.Xml.Data Xmldata, ref DocumentFile pxxstruGuardusData)
        {
            string args = StringTable.GetString11();
            try
            {
                pxxstruGuardusData.GetTrailer().Clear();
                args = StringTable.GetString1195();
                // Fixed program type 0x0881 and major version 1; the description comes from
                // Information[0].
                pxxstruGuardusData.GetTrailer().GetProgramHeader().SetType((ushort)0x0881);
                pxxstruGuardusData.GetTrailer().GetProgramHeader().SetDescription(Xmldata.Reader.Information[0].Description);
                pxxstruGuardusData.GetTrailer().GetProgramHeader().SetVersionMajor((byte)1);
                ushort ModuleVersion;
                // ModuleVersion is parsed as decimal, unlike the hex fields elsewhere. The
                // TryParse result is ignored, so invalid text stores minor version 0.
                ushort.TryParse(Xmldata.Download[0].ModuleVersion, out ModuleVersion);
                pxxstruGuardusData.GetTrailer().GetProgramHeader().SetVersionMinor(ModuleVersion);
                pxxstruGuardusData.GetTrailer().GetProgramHeader().SetModuleName(Xmldata.Download[0].ModuleName);
                pxxstruGuardusData.GetTrailer().GetProgramHeader().SetDateTime(TimeConverter.ToUInt32(System.DateTime.Now));

                args = StringTable.GetString1196();
                pxxstruGuardusData.GetTrailer().GetSemanticEvents().Reset();
                IdentityRecord structProgramEvent;
                if (Xmldata.Reader.EventTable != null)
                {
                    for (int i = 0; i < Xmldata.Reader.EventTable.Length; ++i)
                    {
                        structProgramEvent = new IdentityRecord();
                        structProgramEvent.SetId(uint.Parse(Xmldata.Reader.EventTable[i].Code, NumberStyles.HexNumber));
                        // Description and unit are joined with a tab. BuildEventTable splits the
                        // name at the first tab on export, so a description that itself contains a
                        // tab comes back cut at that tab.
                        if (Xmldata.Reader.EventTable[i].Unit != null)
                            structProgramEvent.SetName(Xmldata.Reader.EventTable[i].Description + '\t' + Xmldata.Reader.EventTable[i].Unit);
                        else
                            structProgramEvent.SetName(Xmldata.Reader.EventTable[i].Description);
                        pxxstruGuardusData.GetTrailer().GetSemanticEvents().Add(structProgramEvent);
                    }
                }

                args = StringTable.GetString1197();
                pxxstruGuardusData.GetTrailer().GetSemanticStrings().Reset();
                if (Xmldata.Reader.IdentifierTable != null)
                {
                    byte ucNumEntries = 0;
                    Setting romType = Setting.None, romTypeAux;
                    MacAddress keyboardId;
                    AddressRecord structProgramStringTable;
                    IdentityRecord structProgramStringItem;
                    int indice;

                    // Walks the sorted identifier table and skips events. Keyboard entries become
                    // address records. Every other row with a description becomes a name whose id
                    // packs a per-type running number above the type byte.
                    for (indice = 0; indice < Xmldata.Reader.IdentifierTable.Length; ++indice)
                    {
                        romTypeAux = (Setting)(byte.Parse(Xmldata.Reader.IdentifierTable[indice].Type, NumberStyles.HexNumber));
                        // Omite os eventos
                        if (romTypeAux != Setting.Event)
                        {
                            // Entradas de Teclado
                            if (romTypeAux == Setting.KeyboardEntry)
                            {
                                // The keyboard's channel is the first octet of the parsed address,
                                // and its full octets become the address.
                                keyboardId = new MacAddress();
                                structProgramStringTable = new AddressRecord();
                                keyboardId.ParseAddress(Xmldata.Reader.IdentifierTable[indice].Identifier);
                                structProgramStringTable.SetLabel(Xmldata.Reader.IdentifierTable[indice].Description);
                                structProgramStringTable.SetChannel(keyboardId.GetOctet0());
                                structProgramStringTable.SetAddress(keyboardId.GetOctets());
                                pxxstruGuardusData.GetTrailer().GetSemanticKeyBoards().Add(structProgramStringTable);
                            }
                            // Demais identificadores
                            else if (Xmldata.Reader.IdentifierTable[indice].Description != null)
                            {
                                structProgramStringItem = new IdentityRecord();

                                // Conta quantas entradas existem
                                if (romType != romTypeAux)
                                {
                                    romType = romTypeAux;
                                    ucNumEntries = 0;
                                }
                                // Id is the running number shifted left by 8, plus the type byte.
                                // For a type byte of 5, the first three named rows get 5, 261 and
                                // 517. The counter is a byte, so the 257th named row of a type
                                // starts again at 0. Rows with no description are skipped without
                                // taking a number.
                                structProgramStringItem.SetId((uint)ucNumEntries++ << 8);
                                structProgramStringItem.SetId(structProgramStringItem.GetId() + (byte.Parse(Xmldata.Reader.IdentifierTable[indice].Type, NumberStyles.HexNumber)));
                                structProgramStringItem.SetName(Xmldata.Reader.IdentifierTable[indice].Description);
                                pxxstruGuardusData.GetTrailer().GetSemanticStrings().Add(structProgramStringItem);
                            }
                        }
                    }
                }

                args = StringTable.GetString1198();
                // The profile is copied only when the XML has one and the trailer's profile name
                // is not null after the earlier Clear. Only Profile[0] is read.
                if (Xmldata.Reader.Program.Profile != null && pxxstruGuardusData.GetTrailer().GetStructProfile().GetName() != null)
                {
                    pxxstruGuardusData.GetTrailer().GetStructProfile().Reset();
                    pxxstruGuardusData.GetTrailer().GetStructProfile().SetName(Xmldata.Reader.Program.Profile[0].Name);
                    pxxstruGuardusData.GetTrailer().GetStructProfile().SetAdditionalButton(Xmldata.Reader.Program.Profile[0].AdditionalButton);
                    pxxstruGuardusData.GetTrailer().GetStructProfile().SetAdditionalButtons(Xmldata.Reader.Program.Profile[0].AdditionalButtons);
                    pxxstruGuardusData.GetTrailer().GetStructProfile().SetCheckpoint(Xmldata.Reader.Program.Profile[0].Checkpoint);
                    pxxstruGuardusData.GetTrailer().GetStructProfile().SetCheckpoints(Xmldata.Reader.Program.Profile[0].Checkpoints);
                    pxxstruGuardusData.GetTrailer().GetStructProfile().SetEmployee(Xmldata.Reader.Program.Profile[0].Employee);
                    pxxstruGuardusData.GetTrailer().GetStructProfile().SetEmployees(Xmldata.Reader.Program.Profile[0].Employees);
                    pxxstruGuardusData.GetTrailer().GetStructProfile().SetEvent(Xmldata.Reader.Program.Profile[0].Event);
                    pxxstruGuardusData.GetTrailer().GetStructProfile().SetEvents(Xmldata.Reader.Program.Profile[0].Events);
                    pxxstruGuardusData.GetTrailer().GetStructProfile().SetIncompletePatrol(Xmldata.Reader.Program.Profile[0].IncompletePatrol);
                    pxxstruGuardusData.GetTrailer().GetStructProfile().SetMasterButton(Xmldata.Reader.Program.Profile[0].MasterButton);
                    pxxstruGuardusData.GetTrailer().GetStructProfile().SetMasterButtons(Xmldata.Reader.Program.Profile[0].MasterButtons);
                    pxxstruGuardusData.GetTrailer().GetStructProfile().SetPatrolFailure(Xmldata.Reader.Program.Profile[0].PatrolFailure);
                    pxxstruGuardusData.GetTrailer().GetStructProfile().SetPatrolNotPerformed(Xmldata.Reader.Program.Profile[0].PatrolNotPerformed);
                    pxxstruGuardusData.GetTrailer().GetStructProfile().SetPatrolOfficer(Xmldata.Reader.Program.Profile[0].PatrolOfficer);
                    pxxstruGuardusData.GetTrailer().GetStructProfile().SetPatrolOfficers(Xmldata.Reader.Program.Profile[0].PatrolOfficers);
                    pxxstruGuardusData.GetTrailer().GetStructProfile().SetPatrolSuccess(Xmldata.Reader.Program.Profile[0].PatrolSuccess);
                    pxxstruGuardusData.GetTrailer().GetStructProfile().SetReportHeader(Xmldata.Reader.Program.Profile[0].ReportHeader);
                }

                args = StringTable.GetString1199();
                // Groups are read as runs of consecutive GroupsTable rows with the same Name. A
                // row whose name differs from the current group's title starts a new DeviceRecord.
                // The group is stored when the next row has another name or the table ends, so two
                // runs of one name separated by another name give two groups.
                pxxstruGuardusData.GetTrailer().GetGroupMask().Clear();
                DeviceRecord structProgramGroupMask;
                if (Xmldata.Reader.Program.GroupsTable != null)
                {
                    structProgramGroupMask = new DeviceRecord();
                    int iIndice;

                    for (iIndice = 0; iIndice < Xmldata.Reader.Program.GroupsTable.Length; ++iIndice)
                    {
                        if (structProgramGroupMask.GetTitle() != Xmldata.Reader.Program.GroupsTable[iIndice].Name)
                        {
                            structProgramGroupMask = new DeviceRecord();
                            structProgramGroupMask.SetHeader(new UintSequence());
                            structProgramGroupMask.SetRecords(new RecordList<AddressRecord>(MonitorCommand.Keyboard));
                            structProgramGroupMask.SetFooter(new UintSequence());

                            structProgramGroupMask.SetTitle(Xmldata.Reader.Program.GroupsTable[iIndice].Name);
                        }

                        byte romType = byte.Parse(Xmldata.Reader.Program.GroupsTable[iIndice].Type, NumberStyles.HexNumber);
                        // Type 142 rows put a decimal-parsed number into the header list;
                        // BuildGroupsTable writes header values back with type 142.
                        if (romType == 142)
                        {
                            structProgramGroupMask.GetHeader().Append(uint.Parse(Xmldata.Reader.Program.GroupsTable[iIndice].Identifier));
                        }
                        else if (romType == 128)
                        {
                            // Type 128 rows become address records, labelled from the keyboard
                            // whose 'U' text equals the row identifier; with no match the label is
                            // left unset. BuildIdentifierTable and BuildGroupsTable also write 128
                            // for keyboard rows.
                            AddressRecord structEntry = new AddressRecord();
                            structEntry.ParseAddress(Xmldata.Reader.Program.GroupsTable[iIndice].Identifier);
                            int jj;
                            for (jj = 0; jj < pxxstruGuardusData.GetTrailer().GetSemanticKeyBoards().Count; ++jj)
                            {
                                if (pxxstruGuardusData.GetTrailer().GetSemanticKeyBoards()[jj].FormatAs('U') == Xmldata.Reader.Program.GroupsTable[iIndice].Identifier)
                                {
                                    structEntry.SetLabel(pxxstruGuardusData.GetTrailer().GetSemanticKeyBoards()[jj].GetLabel());
                                    break;
                                }
                            }
                            structProgramGroupMask.GetRecords().Add(structEntry);
                        }
                        else
                        {
                            // Any other type stores in the footer the sorted-table index of the
                            // first identifier with the same text. That index equals the record
                            // index, so BuildGroupsTable can look the record up directly. A row
                            // with no match adds nothing, and this branch needs a non-null
                            // IdentifierTable.
                            for (uint ii = 0; ii < Xmldata.Reader.IdentifierTable.Length; ++ii)
                            {
                                if (Xmldata.Reader.IdentifierTable[ii].Identifier == Xmldata.Reader.Program.GroupsTable[iIndice].Identifier)
                                {
                                    structProgramGroupMask.GetFooter().Append(ii);
                                    break;
                                }
                            }
                        }
                        // Stores the group at the last row of its run; comparing with the next
                        // row's name closes the run.
                        if (iIndice + 1 == Xmldata.Reader.Program.GroupsTable.Length
                            || structProgramGroupMask.GetTitle() != Xmldata.Reader.Program.GroupsTable[iIndice + 1].Name)
                            pxxstruGuardusData.GetTrailer().GetGroupMask().Add(structProgramGroupMask);
                    }
                }

                args = StringTable.GetString1200();
                // Network settings are reset and modem settings restored to defaults before the
                // optional Interface section, so XML without Interface leaves them at those
                // values.
                pxxstruGuardusData.GetTrailer().GetNetworkConfig().Reset();
                pxxstruGuardusData.GetTrailer().GetGSMConfig().ResetDefaults();

                // Interface - Network
                if (Xmldata.Reader.Program.Interface != null)
                {
                    args = StringTable.GetString1201();
                    if (Xmldata.Reader.Program.Interface.Network != null && Xmldata.Reader.Program.Interface.Network.Length > 0)
                    {
                        // Fetch, modify through ref, then store back: this keeps the change even
                        // if the getter returns a copy of a value type. Only Network[0] and
                        // Modem[0] are read.
                        NetworkProgramming cnp = pxxstruGuardusData.GetTrailer().GetNetworkConfig();
                        SetNetworkProgramming(Xmldata.Reader.Program.Interface.Network[0], ref cnp);
                        pxxstruGuardusData.GetTrailer().SetNetworkConfig(cnp);
                    }

                    args = StringTable.GetString1202();
                    // Interface - Modem
                    if (Xmldata.Reader.Program.Interface.Modem != null && Xmldata.Reader.Program.Interface.Modem.Length > 0)
                    {
                        UserSettings csn = pxxstruGuardusData.GetTrailer().GetGSMConfig();
                        SetModemProgramming(Xmldata.Reader.Program.Interface.Modem[0], ref csn);
                        pxxstruGuardusData.GetTrailer().SetGSMConfig(csn);
                    }
                }

                // Called last, once every trailer section is filled.
                pxxstruGuardusData.GetTrailer().AdjustCursors();
            }
            catch (Exception ex)
            {
                throw new CConvertException(string.Format(StringTable.GetString1203(), args), ex);
            }
        }

        /// <summary>
        /// Marks which anchor entries have already started at the current local time and assigns
        /// running positions. RefreshProgramDataStructHeader calls it after computing AnchorEnd,
        /// since positions start from there.
        /// </summary>
        public void UpdatePatrolTimes(ref DocumentFile PDAStructDados)
        {
            try
            {
                DateTime now = System.DateTime.Now;
                // Shifts Sunday-first DayOfWeek to a Monday-first 0 to 6: Sunday (0) becomes 6 and
                // Monday (1) becomes 0, so days 5 and 6 are Saturday and Sunday.
                byte ucDayOfWeek = (byte)(((byte)now.DayOfWeek + 6) % 7);
                int iHour = now.Hour;
                int iMinute = now.Minute;
                ushort usPosition = (ushort)PDAStructDados.GetLayout().GetAnchorEnd();
                int i = 0;
                bool bForceNext = false;
                PackedHeader structAncora;
                // The loop runs to the layout's AnchorCount, not the list length, so the two must
                // agree.
                while (i < PDAStructDados.GetLayout().GetAnchorCount())
                {
                    structAncora = PDAStructDados.GetEntries()[i];
                    switch (structAncora.GetLevel())
                    {
                        // Level 0 entries hold a minute of the week. On Wednesday at 10:30 the
                        // current value is 2 * 1440 + 630 = 3510, so an entry at 3000 counts as
                        // started.
                        case 0:
                            structAncora.SetRelay(structAncora.GetIdentifier() < (ushort)(ucDayOfWeek * 1440 + iHour * 60 + iMinute));
                            break;
                        // Level 1 compares minutes of the day only: at 10:30, entries below 630
                        // have started.
                        case 1:
                            structAncora.SetRelay(structAncora.GetIdentifier() < (ushort)(iHour * 60 + iMinute));
                            break;
                        // Level 2 can start only Monday to Friday and level 3 only on Saturday or
                        // Sunday; both compare minutes of the day. Any other level keeps the
                        // stored relay flag.
                        case 2:
                            structAncora.SetRelay(ucDayOfWeek < 5 && structAncora.GetIdentifier() < (ushort)(iHour * 60 + iMinute));
                            break;
                        case 3:
                            structAncora.SetRelay(ucDayOfWeek >= 5 && structAncora.GetIdentifier() < (ushort)(iHour * 60 + iMinute));
                            break;
                    }
                    if (bForceNext)
                        structAncora.SetRelay(true);
                    // Entries not marked 0xFFFF get the running position, starting at AnchorEnd,
                    // and each active entry then advances it by its category. With AnchorEnd 200
                    // and active entries of categories 3 and 4, they get 200 and 203, and the next
                    // gets 207. Marked entries get 0.
                    if (structAncora.GetChecksum() != 0xFFFF)
                    {
                        structAncora.SetChecksum(usPosition);
                        if (structAncora.IsActive())
                            usPosition += structAncora.GetCategory();
                    }
                    else
                    {
                        structAncora.SetChecksum((ushort)0);
                    }
                    // Once an unlocked entry has already started, the entry after it is forced on
                    // as well (above, whatever its own level gave). A forced entry forces no
                    // further one.
                    bForceNext = !bForceNext && structAncora.GetRelay() && !structAncora.GetLocked();
                    // Written back by index so the change is kept even if the list hands out
                    // copies.
                    PDAStructDados.GetEntries()[i] = structAncora;
                    i++;
                }
            }
            catch (Exception ex)
            {
                throw new CConvertException(StringTable.GetString1204(), ex);
            }
        }

        /// <summary>
        /// Finalises the layout and index once all tables are filled. It counts non-checkpoint
        /// records, normalises anchor entries, sets the learning state and recomputes every region
        /// offset. When bComputeMemory is true, it also sizes the data area, recomputes checksums
        /// and calls UpdatePatrolTimes. Each normal return stores the layout, index and trailer
        /// back in the document.
        /// </summary>
        private void RefreshProgramDataStructHeader(ref DocumentFile PDAStructDados, bool bComputeMemory)
        {
            try
            {
                DeviceHeader structHeader = PDAStructDados.GetLayout();
                FileIndex structGuardusTmp = PDAStructDados.GetIndex();
                CProgram structGuardusPgm = PDAStructDados.GetTrailer();

                // NonCheckPointCount starts at the zero set by SetReaderProgramConfigAttributes
                // and gains one for each record within IdentifierCount that is not a checkpoint.
                for (int i = 0; i < structHeader.GetIdentifierCount(); i++)
                {
                    if (PDAStructDados.GetRecords()[i].GetKind() != Setting.CheckPoint)
                        structHeader.SetNonCheckPointCount((byte)(structHeader.GetNonCheckPointCount() + 1));
                }

                // bDesativaRondasNaoRealizadas stays true until a locked entry uses Unordered,
                // Sequential or MinimalCount mode; its negation becomes AutoSend below.
                // bRondaAtivaAncora holds whether the previous entry was active and starts true,
                // so the first entry is counted.
                bool bDesativaRondasNaoRealizadas = true;
                bool bRondaAtivaAncora = true;
                ushort usTempMaxZero = 0;
                int i2 = 0;
                PackedHeader focusAncora;
                byte numRondas;
                while (i2 < PDAStructDados.GetLayout().GetAnchorCount())
                {
                    focusAncora = PDAStructDados.GetEntries()[i2];
                    if (PDAStructDados.GetEntries()[i2].GetLocked())
                    {
                        if (focusAncora.GetMode() == Channel.Unordered || focusAncora.GetMode() == Channel.Sequential)
                        {
                            // Caps a checkpoint count at the number of checkpoint records: with 5
                            // records of which 2 are other kinds, a category of 7 becomes 3.
                            numRondas = (byte)(structHeader.GetIdentifierCount() - structHeader.GetNonCheckPointCount());
                            if (focusAncora.GetCategory() > numRondas)
                                focusAncora.Category = numRondas;
                            // Only the first entry and entries that follow an active entry add
                            // their count to the sum that becomes LinkCount.
                            if (bRondaAtivaAncora)
                                usTempMaxZero += focusAncora.GetCategory();
                            bDesativaRondasNaoRealizadas = false;
                        }
                        else if (focusAncora.GetMode() == Channel.MinimalCount)
                        {
                            bDesativaRondasNaoRealizadas = false;
                        }
                        // A non-normal entry left with category 0, for instance after capping with
                        // no checkpoint records, falls back to Normal.
                        if (focusAncora.GetMode() != Channel.Normal && focusAncora.GetCategory() == 0)
                            focusAncora.SetMode(Channel.Normal);
                    }
                    bRondaAtivaAncora = focusAncora.IsActive();
                    PDAStructDados.GetEntries()[i2] = focusAncora;
                    i2++;
                }

                // Learning comes from the link state set by SetMapUpDownAttributes. While learning
                // with nothing learned yet, IdentifierCount drops to the non-checkpoint count.
                // That removes exactly the checkpoint records, because the sort placed them last
                // among records.
                bool bLearning = structGuardusTmp.GetLinkState() == LinkState.Learning;
                bool bAnyLearned = structGuardusTmp.GetLearnedTotal() != 0;
                if (bLearning)
                {
                    structHeader.SetInactiveLearning(false);
                    if (!bAnyLearned)
                        structHeader.SetIdentifierCount(structHeader.GetNonCheckPointCount());
                }
                else
                {
                    structHeader.SetInactiveLearning(true);
                }
                // From here the header is rebuilt for the final image, replacing the Flag and
                // LinkCount set by earlier steps.
                structHeader.SetFlag((ushort)512);
                structHeader.SetLinkCount(usTempMaxZero);
                structHeader.SetAnchorSize((byte)Marshal.SizeOf(typeof(PackedHeader)));
                // The program area ends at 32760 and grows downward by the trailer size: a trailer
                // of 2000 bytes starts at 30760. The ushort cast wraps if the trailer is larger
                // than 32760.
                ushort usProgramStart = (ushort)(32760 - structGuardusPgm.GetSize());
                structHeader.SetHasUG6045Firmware(true);
                structHeader.SetUploadLocked(false);
                structHeader.SetHardwareWatchdog(true);
                structHeader.SetAutoSend(!bDesativaRondasNaoRealizadas);
                // Regions follow one another: anchors start 2 bytes past header and index, then
                // come the link area, holidays, non-checkpoint records, and checkpoint records up
                // to IdentifierEnd. For example, with header and index totalling 100 bytes, 3
                // anchors of 12 bytes and a 10-byte link area, anchors span 102 to 138 and
                // holidays start at 148.
                structHeader.SetAnchorStart((uint)(2 + Marshal.SizeOf(typeof(DeviceHeader)) + Marshal.SizeOf(typeof(FileIndex))));
                structHeader.SetAnchorEnd((uint)(structHeader.GetAnchorStart() + structHeader.GetAnchorCount() * structHeader.GetAnchorSize()));
                structHeader.SetHolidayStart(structHeader.GetAnchorEnd() + structHeader.GetLinkAreaSize());
                structHeader.SetIdentifierStart((uint)(structHeader.GetHolidayStart() + structHeader.GetHolidayCount() * Marshal.SizeOf(typeof(FileItem))));
                structHeader.SetCheckPointStart((uint)(structHeader.GetIdentifierStart() + structHeader.GetNonCheckPointCount() * Marshal.SizeOf(typeof(MacAddress))));
                structHeader.SetIdentifierEnd((uint)(structHeader.GetIdentifierStart() + structHeader.GetIdentifierCount() * Marshal.SizeOf(typeof(MacAddress))));
                structHeader.SetFreePos((uint)usProgramStart);

                // Without memory sizing, the index is set Idle and everything is stored, skipping
                // the checksums and UpdatePatrolTimes. PopulateDeviceData passes true.
                if (!bComputeMemory)
                {
                    structGuardusTmp.SetLinkState(LinkState.Idle);
                    PDAStructDados.SetLayout(structHeader);
                    PDAStructDados.SetIndex(structGuardusTmp);
                    PDAStructDados.SetTrailer(structGuardusPgm);
                    return;
                }

                int iTotal = 0;
                int iCount = 0;
                int iReserved1 = 0;
                int iReserved2 = 0;
                // ComputeMetrics fills iTotal and iCount from the header and entries. iCount / 7
                // bounds the cycle count, and the sensor flag is cleared when it is 0.
                DocumentFile.ComputeMetrics(structHeader, PDAStructDados.GetEntries(), ref iTotal, ref iCount, ref iReserved1, ref iReserved2);
                if (iCount / 7 == 0)
                    structHeader.SetSensorMagStatus(false);
                if (structGuardusPgm.GetProgramHeader().GetCycleCount() > iCount / 7)
                    structGuardusPgm.GetProgramHeader().SetCycleCount((byte)(iCount / 7));
                // Forced to at least 1 so the division below cannot fail.
                if (iCount == 0)
                    iCount = 1;
                // Integer division happens first: iTotal 700, iCount 14 and 2 cycles give 700 / 14
                // = 50, times 2 * 7 * 7, which is 4900.
                uint uiExtraMemory = (uint)(iTotal / iCount * structGuardusPgm.GetProgramHeader().GetCycleCount() * 7 * 7);
                structHeader.SetSoftwareName(StringTable.GetString1186());
                // With AutoSend on, the data area ends that far past DataStart; otherwise it runs
                // up to the program start.
                structHeader.SetDataLimit(structHeader.GetAutoSend() ? structHeader.GetDataStart() + uiExtraMemory : usProgramStart);
                structHeader.SetProgramStart((uint)usProgramStart);
                structHeader.SetFreePos(structHeader.GetProgramStart());
                // Checksum taken after the last header change.
                structHeader.SetChecksum(structHeader.ComputeChecksum());

                // Reset clears the index, so fail tolerance is saved before it and restored after
                // it.
                byte ucFailTolerance = structGuardusTmp.GetFailTolerance();
                structGuardusTmp.Reset();
                structGuardusTmp.SetFailTolerance(ucFailTolerance);
                structGuardusTmp.SetDataStart(structHeader.GetDataStart());
                structGuardusTmp.SetClockTime(structHeader.GetProgramStart());
                structGuardusTmp.SetWord0((ushort)0);
                // Not learning stays Idle. Learning with nothing learned and AutoSend on returns
                // early as Idle, before the index checksum and UpdatePatrolTimes. Learning with
                // learned items uses LearnModeOne up to DataStart. Otherwise it uses LearnModeTwo
                // up to the header's default limit.
                if (!bLearning)
                {
                    structGuardusTmp.SetLinkState(LinkState.Idle);
                }
                else
                {
                    if (!bAnyLearned && !bDesativaRondasNaoRealizadas)
                    {
                        structGuardusTmp.SetLinkState(LinkState.Idle);
                        PDAStructDados.SetLayout(structHeader);
                        PDAStructDados.SetIndex(structGuardusTmp);
                        PDAStructDados.SetTrailer(structGuardusPgm);
                        return;
                    }
                    structGuardusTmp.SetLinkState(LinkState.Learning);
                    if (bAnyLearned)
                    {
                        structGuardusTmp.SetLearnModeOne(true);
                        structGuardusTmp.SetLearnLimit(structHeader.GetDataStart());
                    }
                    else
                    {
                        structGuardusTmp.SetLearnModeTwo(true);
                        structGuardusTmp.SetLearnLimit(structHeader.GetDefaultLimit());
                    }
                }
                structGuardusTmp.SetCounter1((byte)0);
                structGuardusTmp.SetChecksum(structGuardusTmp.ComputeChecksum());
                structGuardusTmp.SetLinkState(LinkState.Idle);

                PDAStructDados.SetLayout(structHeader);
                PDAStructDados.SetIndex(structGuardusTmp);
                PDAStructDados.SetTrailer(structGuardusPgm);
                // Runs last because positions start at the AnchorEnd just stored.
                UpdatePatrolTimes(ref PDAStructDados);
            }
            catch (Exception ex)
            {
                throw new CConvertException(StringTable.GetString1205(), ex);
            }
        }

        /// <summary>
        /// Stores a download footer with zero codes, fresh id and battery objects and the
        /// StringTable default description. None of the earlier import steps read the footer.
        /// </summary>
        private void SetDownloadDefaults(ref DocumentFile pxxstruGuardusData)
        {
            try
            {
                DownloadFile structDownload = new DownloadFile();
                structDownload.InterfaceDateTimeCode = 0u;
                structDownload.InterfaceCode = 0u;
                structDownload.GuardusId = new DataHeader();
                structDownload.Battery = new BatteryLevel();
                structDownload.EnterpriseCode = 0u;
                structDownload.InterfaceDescription = StringTable.GetString11();
                pxxstruGuardusData.SetFooter(structDownload);
            }
            catch (Exception ex)
            {
                throw new CConvertException(StringTable.GetString1206(), ex);
            }
        }

        /// <summary>
        /// Runs the import steps in a fixed order on one DocumentFile after Reset, each depending
        /// on earlier ones. The config step needs the header's Capacity, the index step needs the
        /// layout, and circuits need the sorted records. The group section needs the sorted table,
        /// and the final refresh needs every count. Any step's CConvertException propagates
        /// unchanged.
        /// </summary>
        public void PopulateDeviceData(Priteren.Data.Xml.Data Xmldata, DocumentFile pxxstruGuardusData)
        {
            pxxstruGuardusData.Reset();
            ConvertBufferErrors(ref pxxstruGuardusData);
            SetReaderProgramConfigAttributes(Xmldata, ref pxxstruGuardusData);
            SetMapUpDownAttributes(Xmldata, ref pxxstruGuardusData);
            SetMapGuardusTableAttributes(Xmldata, ref pxxstruGuardusData);
            ConvertReaderCircuitVector(Xmldata, ref pxxstruGuardusData);
            ConvertReaderHolidayVector(Xmldata, ref pxxstruGuardusData);
            ConvertReaderProfile(Xmldata, ref pxxstruGuardusData);
            RefreshProgramDataStructHeader(ref pxxstruGuardusData, true);
            SetDownloadDefaults(ref pxxstruGuardusData);
        }

        /// <summary>
        /// A null source throws inside the try and is wrapped again, so the caller sees the generic
        /// StringTable message, with the specific one as inner exception.
        /// </summary>
        public void PopulateDeviceDataFromXml(Priteren.Data.Xml.CGuardusXmlData Xmdata, DocumentFile structGuardusConverted)
        {
            try
            {
                if (Xmdata == null)
                    throw new CConvertException(StringTable.GetString113());
                if (structGuardusConverted == null)
                    structGuardusConverted = new DocumentFile();

                PopulateDeviceData((Priteren.Data.Xml.Data)Xmdata, structGuardusConverted);
            }
            catch (Exception ex)
            {
                throw new CConvertException(StringTable.GetString114(), ex);
            }
        }

        /// <summary>
        /// Load, convert and save. Read errors from LoadFrom reach the caller unwrapped, and a
        /// false result from Save becomes CConvertException.
        /// </summary>
        public override void ConvertToGuardusData(Stream xmlStream, Stream guardusStream)
        {
            Priteren.Data.Xml.CGuardusXmlData CxmXmlLido = Priteren.Data.Xml.CGuardusXmlData.LoadFrom(xmlStream);

            // New Data
            DocumentFile structNewData = new DocumentFile();
            PopulateDeviceDataFromXml(CxmXmlLido, structNewData);

            // Save to file
            if (!structNewData.Save(guardusStream))
                throw new CConvertException(StringTable.GetString106());
        }

        /// <summary>
        /// The cast to DocumentFile happens outside the try in PopulateDeviceDataFromXml, so a
        /// different IDataSource fails with an unwrapped InvalidCastException.
        /// </summary>
        public override void ConvertToGuardusData(Priteren.Data.Xml.CGuardusXmlData guardusXmlData, IDataSource GuardusData)
        {
            PopulateDeviceDataFromXml(guardusXmlData, (DocumentFile)GuardusData);
        }

        /// <summary>
        /// ComputeLayout fills the data and program memory totals. Version, model, hardware and
        /// battery come from the footer, the serial from the layout, and the impact counters only
        /// when present.
        /// </summary>
        public Priteren.Data.Xml.InformationAttributesRec BuildInformationAttributes(DocumentFile structSourceData)
        {
            int iExportedPosition, iExportedTotal;
            CultureFormatter formatter;

            try
            {
                iExportedPosition = 0;
                iExportedTotal = 0;
                formatter = new CultureFormatter();

                Priteren.Data.Xml.InformationAttributesRec structInformation = new Priteren.Data.Xml.InformationAttributesRec();

                DocumentFile.ComputeLayout(structSourceData.GetLayout(), structSourceData.GetEntries(), structSourceData.GetTrailer(), ref iExportedPosition, ref iExportedTotal);

                structInformation.Description = structSourceData.GetTrailer().GetProgramHeader().GetDescription();
                // Volts are truncated to an int before formatting.
                structInformation.Battery = String.Format(formatter, StringTable.GetString88(), (int)structSourceData.GetFooter().Battery.GetVolts());
                structInformation.FirmwareVersion = structSourceData.GetFooter().GuardusId.GetFirmwareVersion().ToString();
                structInformation.SerialNumber = structSourceData.GetLayout().GetSerial().Format(StringTable.GetString90());
                structInformation.TotalDataMemory = String.Format(formatter, StringTable.GetString88(), iExportedPosition);
                structInformation.TotalProgramMemory = String.Format(formatter, StringTable.GetString88(), iExportedTotal);
                structInformation.Model = String.Format(formatter, StringTable.GetString88(), (ushort)structSourceData.GetFooter().GuardusId.GetModel());
                structInformation.HardwareVersion = String.Format(formatter, StringTable.GetString88(), structSourceData.GetFooter().GuardusId.GetHardwareVersion());

                if( structSourceData.GetFooter().Probe.StrongImpactCount != null )
                {
                    structInformation.StrongImpactCountTotal = structSourceData.GetFooter().Probe.StrongImpactCount.Total;
                    structInformation.StrongImpactCountPartial = structSourceData.GetFooter().Probe.StrongImpactCount.Partial;
                }

                return structInformation;
            }
            catch (Exception ex)
            {
                throw new CConvertException(StringTable.GetString92(), ex);
            }
        }

        /// <summary>
        /// Lists records first, then keyboards with the type written as 128. Each record's
        /// description comes from the trailer by kind and a per-kind running number that restarts
        /// when the kind changes, like the one ConvertReaderProfile packs into name ids. Returns
        /// null when there is nothing to list.
        /// </summary>
        public Priteren.Data.Xml.IdentifierTableRec[] BuildIdentifierTable(DocumentFile structSourceData)
        {
            int iTableSizeCount;
            Priteren.Data.Xml.IdentifierTableRec[] arrGuardusIdentifierTables = null;
            CultureFormatter formatter;

            try
            {
                iTableSizeCount = structSourceData.GetRecords().Count + structSourceData.GetTrailer().GetSemanticKeyBoards().Count;
                if (iTableSizeCount > 0)
                {
                    formatter = new CultureFormatter();
                    Setting currentType = Setting.Unassigned;
                    byte currentTypeIndex = 0;
                    Priteren.Data.Xml.IdentifierTableRec identifier;

                    arrGuardusIdentifierTables = new Priteren.Data.Xml.IdentifierTableRec[iTableSizeCount];
                    byte typedIndex = 0;

                    for (int agenda = 0; agenda < structSourceData.GetRecords().Count; agenda++)
                    {
                        if (structSourceData.GetRecords()[agenda].GetKind() != currentType)
                            currentTypeIndex = 0;

                        currentType = structSourceData.GetRecords()[agenda].GetKind();

                        identifier = new Priteren.Data.Xml.IdentifierTableRec();

                        identifier.Description = structSourceData.GetTrailer().ConvertToStringAccordingToFamily(currentType, currentTypeIndex++);

                        identifier.Identifier = structSourceData.GetRecords()[agenda].ToString();
                        identifier.Type = String.Format(formatter, StringTable.GetString89(), (byte)structSourceData.GetRecords()[agenda].GetKind());
                        arrGuardusIdentifierTables.SetValue(identifier, typedIndex++);
                    }
                    // Protocolos
                    for (int x = 0; x < structSourceData.GetTrailer().GetSemanticKeyBoards().Count; ++x)
                    {
                        identifier = new Priteren.Data.Xml.IdentifierTableRec();

                        identifier.Description = structSourceData.GetTrailer().GetSemanticKeyBoards()[x].GetLabel();
                        identifier.Identifier = structSourceData.GetTrailer().GetSemanticKeyBoards()[x].ToString();
                        identifier.Type = String.Format(formatter, StringTable.GetString89(), (byte)128);
                        arrGuardusIdentifierTables.SetValue(identifier, typedIndex++);
                    }
                }
                return arrGuardusIdentifierTables;
            }
            catch (Exception ex)
            {
                throw new CConvertException(StringTable.GetString1207(), ex);
            }
        }

        /// <summary>
        /// Rebuilds event rows from trailer names: text before the first tab becomes the
        /// description and text after it the unit. A name without a tab leaves Unit as constructed.
        /// Returns null when there are no events.
        /// </summary>
        public Priteren.Data.Xml.EventTableRec[] BuildEventTable(DocumentFile structSourceData)
        {
            Priteren.Data.Xml.EventTableRec[] arrGuardusEventTables = null;
            CultureFormatter formatter;

            int iInternalFunction = 0;

            try
            {
                formatter = new CultureFormatter();
                if (structSourceData.GetTrailer().GetSemanticEvents().Count > 0)
                {
                    arrGuardusEventTables = new Priteren.Data.Xml.EventTableRec[structSourceData.GetTrailer().GetSemanticEvents().Count];
                    for (int count = 0; count < structSourceData.GetTrailer().GetSemanticEvents().Count; count++)
                    {
                        arrGuardusEventTables[count] = new Priteren.Data.Xml.EventTableRec();
                        arrGuardusEventTables[count].Code = String.Format(formatter, StringTable.GetString89(), structSourceData.GetTrailer().GetSemanticEvents()[count].GetId());
                        iInternalFunction = structSourceData.GetTrailer().GetSemanticEvents()[count].GetName().IndexOf('\t');
                        if (iInternalFunction != -1)
                        {
                            // Remove from the tab to the end leaves the part before it, so a name
                            // of Temp, tab, C gives Temp here and C from Substring.
                            arrGuardusEventTables[count].Description = structSourceData.GetTrailer().GetSemanticEvents()[count].GetName().Remove(iInternalFunction, structSourceData.GetTrailer().GetSemanticEvents()[count].GetName().Length - iInternalFunction);
                            arrGuardusEventTables[count].Unit = structSourceData.GetTrailer().GetSemanticEvents()[count].GetName().Substring(iInternalFunction + 1);
                        }
                        else
                        {
                            arrGuardusEventTables[count].Description = structSourceData.GetTrailer().GetSemanticEvents()[count].GetName();
                        }
                    }
                }
                return arrGuardusEventTables;
            }
            catch (Exception ex)
            {
                throw new CConvertException(StringTable.GetString1207(), ex);
            }
        }

        /// <summary>
        /// Updates the battery object from the report index and device id, then writes the index as
        /// subtype and the truncated volts into the row.
        /// </summary>
        private void SetBatteryReport(Priteren.Data.Xml.FullReportRec fullReport, FileExtra report, BatteryLevel battery, DocumentFile structSourceData, CultureFormatter formatter)
        {
            battery.Update(report.GetIndex(), structSourceData.GetFooter().GuardusId);
            fullReport.SubType = String.Format(formatter, StringTable.GetString89(), report.GetIndex());
            fullReport.Battery = String.Format(formatter, StringTable.GetString88(), (int)battery.GetVolts());
        }

        /// <summary>
        /// Turns the extra records into report rows: i walks the input and iIndiceTotal the output.
        /// Some cases consume more than one input record, so trailing output slots can stay null in
        /// an array sized to the input count. An exception inside one record resets that row to
        /// zero type, subtype and time and clears its other fields, instead of stopping the export.
        /// </summary>
        public Priteren.Data.Xml.FullReportRec[] BuildFullReport(DocumentFile structSourceData)
        {
            Priteren.Data.Xml.FullReportRec[] arrGuardusFullReports = null;
            CultureFormatter formatter = new CultureFormatter();
            // Remembers the last master button read. It starts cleared, and event rows take it as
            // identifier only when IsValid is true.
            DeviceSerial lastSerial = new DeviceSerial();
            lastSerial.Clear();
            BatteryLevel battery;
            int i, iIndiceTotal, iEventCode, iNext;
            bool bWaitingValue;
            FileExtra report;
            MacAddress extendedId;
            byte[] extendedBytes;

            try
            {
                if (structSourceData.GetExtras().Count > 0)
                {
                    arrGuardusFullReports = new Priteren.Data.Xml.FullReportRec[structSourceData.GetExtras().Count];
                    // The footer's battery object is passed to every SetBatteryReport call below.
                    battery = structSourceData.GetFooter().Battery;
                    i = 0;
                    iIndiceTotal = 0;

                    while (i < structSourceData.GetExtras().Count)
                    {
                        arrGuardusFullReports[iIndiceTotal] = new Priteren.Data.Xml.FullReportRec();
                        arrGuardusFullReports[iIndiceTotal].Type = String.Format(formatter, StringTable.GetString89(), (byte)structSourceData.GetExtras()[i].GetStatus());
                        arrGuardusFullReports[iIndiceTotal].SubType = String.Format(formatter, StringTable.GetString89(), structSourceData.GetExtras()[i].GetIndex());
                        arrGuardusFullReports[iIndiceTotal].DateTime = String.Format(formatter, StringTable.GetString275(), structSourceData.GetExtras()[i].GetDateTime());
                        try
                        {
                            switch (structSourceData.GetExtras()[i].GetStatus())
                            {
                                case Status.ModuleCode:
                                    {
                                        arrGuardusFullReports[iIndiceTotal].Identifier = String.Format(formatter, StringTable.GetString275(), structSourceData.GetExtras()[i].GetDateTime());
                                        arrGuardusFullReports[iIndiceTotal].ModuleCode = String.Format(formatter, StringTable.GetString89(), structSourceData.GetExtras()[i].GetIndex());
                                        // A ModuleCode directly followed by a Peripheral record
                                        // merges both into one row. The Peripheral's type, time
                                        // and battery replace the first record's, and the extra
                                        // input record is skipped.
                                        if (i + 1 < structSourceData.GetExtras().Count
                                            && structSourceData.GetExtras()[i + 1].GetStatus() == Status.Peripheral)
                                        {
                                            ++i;
                                            arrGuardusFullReports[iIndiceTotal].Type = String.Format(formatter, StringTable.GetString89(), (byte)structSourceData.GetExtras()[i].GetStatus());
                                            arrGuardusFullReports[iIndiceTotal].DateTime = String.Format(formatter, StringTable.GetString275(), structSourceData.GetExtras()[i].GetDateTime());
                                            SetBatteryReport(arrGuardusFullReports[iIndiceTotal], structSourceData.GetExtras()[i], battery, structSourceData, formatter);
                                        }
                                        break;
                                    }
                                case Status.Battery:
                                case Status.BatteryCheck:
                                case Status.Peripheral:
                                    {
                                        SetBatteryReport(arrGuardusFullReports[iIndiceTotal], structSourceData.GetExtras()[i], battery, structSourceData, formatter);
                                        break;
                                    }
                                case Status.ExtendedIdentifier:
                                    {
                                        try
                                        {
                                            // An ExtendedIdentifier followed by ExtendedData
                                            // builds a 7-octet address. Octet 0 comes from the
                                            // identifier's index, octet 1 from the data's index,
                                            // octets 2 to 5 from ExtendedCode in BitConverter byte
                                            // order, and octet 6 is zero. The row gets type 74 and
                                            // subtype 0. When the identifier is the last record,
                                            // reading past the end throws, and the empty catch
                                            // keeps the row as already filled.
                                            if (structSourceData.GetExtras()[i + 1].GetStatus() == Status.ExtendedData)
                                            {
                                                extendedId = new MacAddress();
                                                extendedId.SetOctet0(structSourceData.GetExtras()[i++].GetIndex());
                                                extendedBytes = BitConverter.GetBytes(structSourceData.GetExtras()[i].ExtendedCode);
                                                extendedId.Octet1 = structSourceData.GetExtras()[i].GetIndex();
                                                extendedId.Octet2 = extendedBytes[0];
                                                extendedId.Octet3 = extendedBytes[1];
                                                extendedId.Octet4 = extendedBytes[2];
                                                extendedId.Octet5 = extendedBytes[3];
                                                extendedId.Octet6 = 0;

                                                arrGuardusFullReports[iIndiceTotal].Type = String.Format(formatter, StringTable.GetString89(), 74);
                                                arrGuardusFullReports[iIndiceTotal].SubType = String.Format(formatter, StringTable.GetString89(), 0);
                                                arrGuardusFullReports[iIndiceTotal].Identifier = extendedId.ToString();
                                            }
                                        }
                                        catch (Exception)
                                        {
                                        }
                                        break;
                                    }
                                case Status.MasterButton:
                                    {
                                        // The record at the report's index is cast to DeviceSerial
                                        // and remembered for later event rows.
                                        lastSerial = (DeviceSerial)structSourceData.GetRecords()[(int)structSourceData.GetExtras()[i].GetIndex()];
                                        arrGuardusFullReports[iIndiceTotal].Identifier = lastSerial.ToString();
                                        break;
                                    }
                                case Status.EventDigit:
                                    {
                                        // Consumes a run of EventDigit records as decimal digits:
                                        // 1, 2, Commit gives event 12. If the trailer says that
                                        // code begins a value, the next Commit writes its number
                                        // as the row's Value. So 1, 2, Commit, 3, Commit gives
                                        // event 12 with value 3. Clear drops the digits typed so
                                        // far.
                                        iEventCode = 0;
                                        bWaitingValue = false;
                                        while (true)
                                        {
                                            switch ((Register2)structSourceData.GetExtras()[i].Code)
                                            {
                                                case Register2.Digit0:
                                                    iEventCode *= 10;
                                                    break;
                                                case Register2.Digit1:
                                                    iEventCode = iEventCode * 10 + 1;
                                                    break;
                                                case Register2.Digit2:
                                                    iEventCode = iEventCode * 10 + 2;
                                                    break;
                                                case Register2.Digit3:
                                                    iEventCode = iEventCode * 10 + 3;
                                                    break;
                                                case Register2.Digit4:
                                                    iEventCode = iEventCode * 10 + 4;
                                                    break;
                                                case Register2.Digit5:
                                                    iEventCode = iEventCode * 10 + 5;
                                                    break;
                                                case Register2.Digit6:
                                                    iEventCode = iEventCode * 10 + 6;
                                                    break;
                                                case Register2.Digit7:
                                                    iEventCode = iEventCode * 10 + 7;
                                                    break;
                                                case Register2.Digit8:
                                                    iEventCode = iEventCode * 10 + 8;
                                                    break;
                                                case Register2.Digit9:
                                                    iEventCode = iEventCode * 10 + 9;
                                                    break;
                                                case Register2.Commit:
                                                    if (!bWaitingValue)
                                                    {
                                                        // After an earlier Commit advanced iIndiceTotal,
                                                        // this slot is still null and is created here.
                                                        if (arrGuardusFullReports[iIndiceTotal] == null)
                                                        {
                                                            arrGuardusFullReports[iIndiceTotal] = new Priteren.Data.Xml.FullReportRec();
                                                            arrGuardusFullReports[iIndiceTotal].Type = String.Format(formatter, StringTable.GetString89(), (byte)structSourceData.GetExtras()[i].GetStatus());
                                                        }
                                                        arrGuardusFullReports[iIndiceTotal].SubType = String.Format(formatter, StringTable.GetString89(), structSourceData.GetExtras()[i].GetIndex());
                                                        arrGuardusFullReports[iIndiceTotal].DateTime = String.Format(formatter, StringTable.GetString275(), structSourceData.GetExtras()[i].GetDateTime());
                                                        arrGuardusFullReports[iIndiceTotal].EventCode = String.Format(formatter, StringTable.GetString89(), iEventCode);
                                                        if (lastSerial.IsValid())
                                                            arrGuardusFullReports[iIndiceTotal].Identifier = lastSerial.ToString();
                                                        if (structSourceData.GetTrailer().CheckPointBeginEvent(iEventCode))
                                                            bWaitingValue = true;
                                                        else
                                                            iIndiceTotal++;
                                                    }
                                                    else
                                                    {
                                                        arrGuardusFullReports[iIndiceTotal].Value = String.Format(formatter, StringTable.GetString89(), iEventCode);
                                                        bWaitingValue = false;
                                                        iIndiceTotal++;
                                                    }
                                                    iEventCode = 0;
                                                    break;
                                                case Register2.Clear:
                                                    iEventCode = 0;
                                                    break;
                                            }
                                            // The run ends when the next record is missing or not
                                            // an EventDigit; otherwise the loop advances i itself.
                                            if (structSourceData.GetExtras().Count <= i + 1
                                                || structSourceData.GetExtras()[i + 1].GetStatus() != Status.EventDigit)
                                                break;
                                            i++;
                                        }
                                        break;
                                    }
                                case Status.Identifier:
                                    {
                                        arrGuardusFullReports[iIndiceTotal].Identifier = structSourceData.GetRecords()[(int)structSourceData.GetExtras()[i].GetIndex()].ToString();
                                        break;
                                    }
                                case Status.Reading:
                                    {
                                        // A Reading of an event-kind record rewrites the whole run
                                        // of such readings in the source data: each gets status
                                        // 142, a code mapped through DefaultKinds, and a new
                                        // checksum. continue skips the i++, so the same position
                                        // is handled again under its new status, replacing the row
                                        // just started. The export therefore changes the
                                        // DocumentFile it reads.
                                        if (structSourceData.GetRecords()[(int)structSourceData.GetExtras()[i].GetIndex()].GetKind() == Setting.Event)
                                        {
                                            iNext = i;
                                            while (iNext < structSourceData.GetExtras().Count
                                                   && structSourceData.GetExtras()[iNext].GetStatus() == Status.Reading
                                                   && structSourceData.GetRecords()[(int)structSourceData.GetExtras()[iNext].GetIndex()].GetKind() == Setting.Event)
                                            {
                                                report = structSourceData.GetExtras()[iNext];
                                                report.SetStatus((Status)142);
                                                report.Code = (byte)DocumentFile.DefaultKinds[report.Code];
                                                report.SetChecksum(report.ComputeChecksum());
                                                structSourceData.GetExtras()[iNext] = report;
                                                iNext++;
                                            }
                                            continue;
                                        }
                                        arrGuardusFullReports[iIndiceTotal].Identifier = structSourceData.GetRecords()[(int)structSourceData.GetExtras()[i].GetIndex()].ToString();
                                        break;
                                    }
                            }
                        }
                        catch (Exception)
                        {
                            arrGuardusFullReports[iIndiceTotal].Type = String.Format(formatter, StringTable.GetString89(), (byte)0);
                            arrGuardusFullReports[iIndiceTotal].SubType = String.Format(formatter, StringTable.GetString89(), (byte)0);
                            arrGuardusFullReports[iIndiceTotal].DateTime = String.Format(formatter, StringTable.GetString275(), (byte)0);
                            arrGuardusFullReports[iIndiceTotal].Battery = null;
                            arrGuardusFullReports[iIndiceTotal].EventCode = null;
                            arrGuardusFullReports[iIndiceTotal].Identifier = null;
                            arrGuardusFullReports[iIndiceTotal].Image = null;
                            arrGuardusFullReports[iIndiceTotal].ModuleCode = null;
                            arrGuardusFullReports[iIndiceTotal].Temperature = null;
                            arrGuardusFullReports[iIndiceTotal].Value = null;
                        }
                        i++;
                        iIndiceTotal++;
                    }
                }
                return arrGuardusFullReports;
            }
            catch (Exception ex)
            {
                throw new CConvertException(StringTable.GetString1208(), ex);
            }
        }

        /// <summary>
        /// Maps layout and index flags back to ParametersProgram fields. Three flags are inverted
        /// to match the import: sound after read, delay between reads and clean after download are
        /// written as 0 when set. The password is written only when protection is on, and the
        /// program time only when the program header's major version is at least 2.
        /// </summary>
        public Priteren.Data.Xml.ParametersProgramAttributesRec BuildProgramParameters(DocumentFile structSourceData)
        {
            try
            {
                CultureFormatter formatter = new CultureFormatter();
                Priteren.Data.Xml.ParametersProgramAttributesRec xmllParametrosPGM = new Priteren.Data.Xml.ParametersProgramAttributesRec();
                xmllParametrosPGM.PatrolTimeout = String.Format(formatter, StringTable.GetString89(), structSourceData.GetLayout().GetGuardusTimer());

                if (((ProgramVersion)structSourceData.GetTrailer().GetProgramHeader()).GetMajor() >= 2)
                    xmllParametrosPGM.DateTimeProgram = String.Format(formatter, StringTable.GetString275(), structSourceData.GetTrailer().GetProgramHeader().GetDateTime());
                else
                    xmllParametrosPGM.DateTimeProgram = null;
                xmllParametrosPGM.SoundBeginPatrol = String.Format(formatter, StringTable.GetString89(), structSourceData.GetLayout().GetSoundBeginPatrol());
                xmllParametrosPGM.SoundEndPatrol = String.Format(formatter, StringTable.GetString89(), structSourceData.GetLayout().GetSoundEndPatrol());
                xmllParametrosPGM.LightBeginPatrol = String.Format(formatter, StringTable.GetString89(), structSourceData.GetLayout().GetLightBeginPatrol());
                xmllParametrosPGM.LightEndPatrol = String.Format(formatter, StringTable.GetString89(), structSourceData.GetLayout().GetLightEndPatrol());
                xmllParametrosPGM.ReadTMEX = String.Format(formatter, StringTable.GetString89(), structSourceData.GetLayout().GetTMEXEnabled());
                xmllParametrosPGM.RequirePatrolOfficer = String.Format(formatter, StringTable.GetString89(), structSourceData.GetLayout().GetRequirePatrolOfficer());
                xmllParametrosPGM.AcceptCheckPointOutOfSchedule = String.Format(formatter, StringTable.GetString89(), structSourceData.GetLayout().GetReadPointOutSchedule());
                xmllParametrosPGM.CanReadCheckPointAgain = String.Format(formatter, StringTable.GetString89(), structSourceData.GetLayout().GetCanReadCheckPointAgain());
                xmllParametrosPGM.AcceptAnyIdentifier = String.Format(formatter, StringTable.GetString89(), structSourceData.GetLayout().GetAcceptAnyIdentifier());
                xmllParametrosPGM.SoundAfterReadIdentifier = String.Format(formatter, StringTable.GetString89(), (byte)(structSourceData.GetLayout().GetSoundAfterRead() ? 0 : 1));
                xmllParametrosPGM.DelayBetweenReadSameIdentifier = String.Format(formatter, StringTable.GetString89(), (byte)(structSourceData.GetLayout().GetRead2ndTimeAfter30min() ? 0 : 1));
                xmllParametrosPGM.IntervalBetweenInformBeginPatrol = String.Format(formatter, StringTable.GetString88(), structSourceData.GetLayout().GetPatrolStartInterval());
                xmllParametrosPGM.InformPatrolStatusAfterIdentification = String.Format(formatter, StringTable.GetString89(), structSourceData.GetLayout().GetInformPatrolStatus());
                xmllParametrosPGM.PasswordProtected = String.Format(formatter, StringTable.GetString89(), structSourceData.GetLayout().GetPasswordProtected());
                if (structSourceData.GetLayout().GetPasswordProtected())
                    xmllParametrosPGM.Password = String.Format(formatter, StringTable.GetString88(), structSourceData.GetLayout().GetPassword());
                xmllParametrosPGM.LowBattThreshold = String.Format(formatter, StringTable.GetString88(), structSourceData.GetLayout().GetLowBatteryThreshold());
                xmllParametrosPGM.BadStatusTolerance = String.Format(formatter, StringTable.GetString88(), structSourceData.GetLayout().GetAcceptableBadStatusThreshold());
                xmllParametrosPGM.CleanDataAfterDownload = String.Format(formatter, StringTable.GetString89(), (byte)(structSourceData.GetLayout().GetFastDownload() ? 0 : 1));
                xmllParametrosPGM.FailTolerance = String.Format(formatter, StringTable.GetString88(), structSourceData.GetIndex().GetFailTolerance());
                xmllParametrosPGM.Added = String.Format(formatter, StringTable.GetString89(), structSourceData.GetIndex().GetAdded());
                xmllParametrosPGM.Learned = String.Format(formatter, StringTable.GetString89(), structSourceData.GetIndex().GetLearned());

                xmllParametrosPGM.ProgramSoftwareName = structSourceData.GetTrailer().GetProgramHeader().GetSoftwareName();
                xmllParametrosPGM.ProgramSoftwareVersion = String.Format(formatter, StringTable.GetString88(), structSourceData.GetTrailer().GetProgramHeader().GetSoftwareVersion());

                return xmllParametrosPGM;
            }
            catch (Exception ex)
            {
                throw new CConvertException(StringTable.GetString1209(), ex);
            }
        }

        /// <summary>
        /// Rebuilds one schedule circuit from the anchor entries starting at the index
        /// FindMarkedIndex returns, or returns null when it returns -1. It reads the first entry's
        /// type, begin minute, mode, counts, priority and tag, and collects the identifier indexes
        /// linked to it. It then walks the following entries to recover the end time, interval and
        /// patrol count that ConvertReaderCheckPointGroupTable spread over them.
        /// </summary>
        public Priteren.Data.Xml.PatrolCircuitItem BuildPatrolCircuit(DocumentFile sourceData, int circPosition)
        {
            int iIndicePosto = sourceData.FindMarkedIndex(circPosition);
            try
            {
                Priteren.Data.Xml.PatrolCircuitItem xmlItemCircuitPatrol = null;
                if (iIndicePosto != -1)
                {
                    xmlItemCircuitPatrol = new Priteren.Data.Xml.PatrolCircuitItem();
                    xmlItemCircuitPatrol.ParametersCircuit = new Priteren.Data.Xml.ParametersPatrolCircuitAttributesRec[1];
                    xmlItemCircuitPatrol.ParametersCircuit[0] = new Priteren.Data.Xml.ParametersPatrolCircuitAttributesRec();

                    int contBeaconLines = 0;
                    List<byte> indexesTableInOST = new List<byte>();

                    // Starting estimates: the timer divided by 60 is used for the circuit minutes
                    // and the end, and the walk below replaces them when it finds more entries.
                    ushort usMinutes = (ushort)(sourceData.GetLayout().GetGuardusTimer() / 60);
                    byte ucTdTipoAncora = sourceData.GetEntries()[iIndicePosto].GetLevel();
                    ushort iDiaSemanaHoraInicio = sourceData.GetEntries()[iIndicePosto].GetIdentifier();
                    ushort iDiaSemanaHoraFim = (ushort)(sourceData.GetEntries()[iIndicePosto].Identifier + usMinutes);
                    // An unlocked first entry is the two-entry form written when max duration was
                    // 0.
                    bool bSingleAnchor = !sourceData.GetEntries()[iIndicePosto].GetLocked();
                    ushort iMaxDurationAccomplish = usMinutes;
                    ushort usLength = (ushort)(sourceData.GetEntries()[iIndicePosto].GetLength() / 60);
                    bool bNormalMode = sourceData.GetEntries()[iIndicePosto].GetMode() == Channel.Normal;
                    byte ucTdAcaoRonda = (byte)(sourceData.GetEntries()[iIndicePosto].GetMode() == Channel.Sequential ? 1 : 0);
                    byte ucTDNumRondas = sourceData.GetEntries()[iIndicePosto].GetMode() == Channel.MinimalCount ? sourceData.GetEntries()[iIndicePosto].GetCategory() : (byte)0;
                    byte ucNumPontosUnicosNecessariosGprs = sourceData.GetEntries()[iIndicePosto].GetPriority();
                    byte ucTipoConexao = sourceData.GetEntries()[iIndicePosto].GetTag();
                    ushort iDiaSemanaHoraIntervalo = sourceData.GetEntries()[iIndicePosto].GetIdentifier();

                    for (int j = 0; j < sourceData.GetLinks().Count; ++j)
                    {
                        if (sourceData.GetLinks()[j].AnchorIndex == iIndicePosto)
                        {
                            indexesTableInOST.Add(sourceData.GetLinks()[j].GetIdentifierIndex());
                        }
                    }

                    int i = iIndicePosto;
                    // Tests entry i and then moves on, so the body handles the next entry. The
                    // walk stops after the first entry for which IsActive is true.
                    while (!sourceData.GetEntries()[i++].IsActive())
                    {
                        if (sourceData.GetEntries()[i].GetLocked())
                        {
                            ushort diasSemana = (ushort)(ucTdTipoAncora != 0 ? 1440 : 10080);
                            // Gap from the previous entry's minute, in ushort arithmetic,
                            // corrected for the wrap. From 1320 to 0 in a 1440 period, 0 - 1320
                            // wraps to 64216, and adding 1440 wraps again to 120. The first gap
                            // becomes the interval, and end is the latest minute plus one gap.
                            usMinutes = (ushort)(sourceData.GetEntries()[i].GetIdentifier() - iDiaSemanaHoraIntervalo);

                            if (sourceData.GetEntries()[i].GetIdentifier() < iDiaSemanaHoraIntervalo)
                                usMinutes += diasSemana;

                            if (contBeaconLines == 0)
                                iMaxDurationAccomplish = usMinutes;

                            iDiaSemanaHoraFim = (ushort)(sourceData.GetEntries()[i].GetIdentifier() + usMinutes);
                            iDiaSemanaHoraFim %= diasSemana;
                        }

                        iDiaSemanaHoraIntervalo = sourceData.GetEntries()[i].GetIdentifier();

                        contBeaconLines++;
                    }
                    // Steps back to the last entry examined. If it is unlocked, its minute is the
                    // end and its category the patrol count.
                    i--;
                    if (!sourceData.GetEntries()[i].GetLocked())
                    {
                        iDiaSemanaHoraFim = sourceData.GetEntries()[i].GetIdentifier();
                        iMaxDurationAccomplish = sourceData.GetEntries()[i].GetCategory();
                    }
                    bool containsBeaconLines = (contBeaconLines > 0);
                    ucNumPontosUnicosNecessariosGprs = sourceData.GetEntries()[i].GetPriority();

                    // With no following entries, length / 60 is the duration, and the end is begin
                    // plus that duration modulo 10080, whatever the circuit type.
                    if (containsBeaconLines == false)
                    {
                        iMaxDurationAccomplish = usLength;
                        iDiaSemanaHoraFim = (ushort)((iDiaSemanaHoraInicio + usLength) % 10080);
                    }

                    // Recovers the patrol count from the window. Entries at 1320, 0, 120 and 240
                    // in a 1440 period give end 360 and a window of 360 - 1320 + 1440 = 480
                    // minutes, so 480 / 120 = 4 patrols. For the two-entry form the count is the
                    // stored category and max duration becomes 0.
                    int iPeriod = ucTdTipoAncora != 0 ? 1440 : 10080;
                    int iTotalMinutes = iDiaSemanaHoraFim - iDiaSemanaHoraInicio;
                    if (iTotalMinutes <= 0)
                        iTotalMinutes += iPeriod;
                    int iPatrolNumbers = !bSingleAnchor ? iTotalMinutes / iMaxDurationAccomplish : iMaxDurationAccomplish;
                    if (bSingleAnchor)
                        iMaxDurationAccomplish = 0;

                    // A locked circuit with firmware 6 or above reports length / 60 as max
                    // duration, undoing the times 60 from import. That applies when the mode is
                    // normal, has an any-points count, or lists more than one point. Otherwise
                    // such a circuit keeps the gap. All other circuits report 0.
                    if (sourceData.GetLayout().GetFirmwareVersion() >= 6 && !bSingleAnchor)
                    {
                        if (bNormalMode || bSingleAnchor)
                            iMaxDurationAccomplish = usLength;
                        else if (ucTDNumRondas > 0)
                            iMaxDurationAccomplish = usLength;
                        else if (indexesTableInOST.Count > 1)
                            iMaxDurationAccomplish = usLength;
                    }
                    else
                    {
                        iMaxDurationAccomplish = 0;
                    }

                    CultureFormatter formatter = new CultureFormatter();
                    xmlItemCircuitPatrol.ParametersCircuit[0].Type = String.Format(formatter, StringTable.GetString89(), ucTdTipoAncora);
                    xmlItemCircuitPatrol.ParametersCircuit[0].BeginTime = String.Format(formatter, StringTable.GetString89(), iDiaSemanaHoraInicio);
                    xmlItemCircuitPatrol.ParametersCircuit[0].EndTime = String.Format(formatter, StringTable.GetString89(), iDiaSemanaHoraFim);
                    xmlItemCircuitPatrol.ParametersCircuit[0].PatrolNumbers = String.Format(formatter, StringTable.GetString89(), iPatrolNumbers);
                    xmlItemCircuitPatrol.ParametersCircuit[0].MaxDuration = String.Format(formatter, StringTable.GetString89(), iMaxDurationAccomplish);
                    xmlItemCircuitPatrol.ParametersCircuit[0].AnyPointsCount = String.Format(formatter, StringTable.GetString89(), ucTDNumRondas);
                    xmlItemCircuitPatrol.ParametersCircuit[0].SequenceExecution = String.Format(formatter, StringTable.GetString89(), ucTdAcaoRonda);
                    xmlItemCircuitPatrol.ParametersCircuit[0].MinimalDifferentPatrol = String.Format(formatter, StringTable.GetString89(), ucNumPontosUnicosNecessariosGprs);
                    xmlItemCircuitPatrol.ParametersCircuit[0].ConnectiType = String.Format(formatter, StringTable.GetString89(), ucTipoConexao);

                    // Linked identifier indexes are record indexes, which are turned back into
                    // identifier text.
                    if (indexesTableInOST.Count > 0)
                    {
                        xmlItemCircuitPatrol.CircuitCheckPointTable = new Priteren.Data.Xml.CircuitCheckPointTableRec[indexesTableInOST.Count];

                        for (i = 0; i < indexesTableInOST.Count; ++i)
                        {
                            xmlItemCircuitPatrol.CircuitCheckPointTable[i] = new Priteren.Data.Xml.CircuitCheckPointTableRec();
                            xmlItemCircuitPatrol.CircuitCheckPointTable[i].CheckPoint = sourceData.GetRecords()[indexesTableInOST[i]].ToString();
                        }
                    }
                }

                return xmlItemCircuitPatrol;
            }
            catch (Exception ex)
            {
                throw new CConvertException(StringTable.GetString1210(), ex);
            }
        }

        /// <summary>
        /// Builds one item per circuit counted by CountMarked; a circuit whose start cannot be
        /// found leaves a null item. Returns null when there are none.
        /// </summary>
        public Priteren.Data.Xml.PatrolCircuitItem[] BuildPatrolCircuits(DocumentFile structSourceData)
        {
            try
            {
                Priteren.Data.Xml.PatrolCircuitItem[] arrGuardusCircuits = null;
                int iCapacity = structSourceData.CountMarked();
                if (iCapacity > 0)
                {
                    arrGuardusCircuits = new Priteren.Data.Xml.PatrolCircuitItem[iCapacity];
                    for (int i = 0; i < iCapacity; ++i)
                        arrGuardusCircuits[i] = BuildPatrolCircuit(structSourceData, i);
                }
                return arrGuardusCircuits;
            }
            catch (Exception ex)
            {
                throw new CConvertException(StringTable.GetString1211(), ex);
            }
        }

        /// <summary>
        /// Formats each holiday with the StringTable pattern. Any failure returns null instead of
        /// throwing, so the export then has no holidays and reports no error.
        /// </summary>
        public Priteren.Data.Xml.HolidayRec[] BuildHolidayTable(DocumentFile structSourceData)
        {
            try
            {
                Priteren.Data.Xml.HolidayRec[] arrGuardusHoliday = null;
                if (structSourceData.GetItems().Count > 0)
                {
                    arrGuardusHoliday = new Priteren.Data.Xml.HolidayRec[structSourceData.GetItems().Count];

                    for (int i = 0; i < structSourceData.GetItems().Count; ++i)
                    {
                        arrGuardusHoliday[i] = new Priteren.Data.Xml.HolidayRec();
                        arrGuardusHoliday[i].DateTime = structSourceData.GetItems()[i].Format(StringTable.GetString378());
                    }
                }
                return arrGuardusHoliday;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Flattens each group into rows named by the group title. Footer indexes become rows typed
        /// by the referenced record's kind, keyboard records become rows of type 128, and header
        /// numbers become rows of type 142. A group's rows stay adjacent, which
        /// ConvertReaderProfile needs to rebuild it. Any failure returns null.
        /// </summary>
        public Priteren.Data.Xml.GroupsTableRec[] BuildGroupsTable(DocumentFile sourceData)
        {
            try
            {
                Priteren.Data.Xml.GroupsTableRec[] arrGuardusGroupsTable = null;
                if (sourceData.GetTrailer().GetGroupMask().Count > 0)
                {
                    List<Priteren.Data.Xml.GroupsTableRec> myList = new List<Priteren.Data.Xml.GroupsTableRec>();
                    Priteren.Data.Xml.GroupsTableRec vtro_PDA;
                    CultureFormatter formatter = new CultureFormatter();

                    uint ulLink;
                    for (int i = 0; i < sourceData.GetTrailer().GetGroupMask().Count; i++)
                    {
                        for (int ii = 0; ii < sourceData.GetTrailer().GetGroupMask()[i].GetFooter().GetCount(); ++ii)
                        {
                            vtro_PDA = new Priteren.Data.Xml.GroupsTableRec();
                            // Nome do Grupo
                            vtro_PDA.Name = sourceData.GetTrailer().GetGroupMask()[i].GetTitle();
                            // Chave referente ao id do grupo
                            ulLink = sourceData.GetTrailer().GetGroupMask()[i].GetFooter().ItemAt(ii);
                            vtro_PDA.Type = String.Format(formatter, StringTable.GetString89(), (byte)sourceData.GetRecords()[(int)ulLink].GetKind());
                            // Codigo do id que faz parte da mascara atual
                            vtro_PDA.Identifier = sourceData.GetRecords()[(int)ulLink].FormatAddress('S');
                            myList.Add(vtro_PDA);
                        }

                        for (int ii = 0; ii < sourceData.GetTrailer().GetGroupMask()[i].GetRecords().Count; ++ii)
                        {
                            vtro_PDA = new Priteren.Data.Xml.GroupsTableRec();
                            // Nome do Grupo
                            vtro_PDA.Name = sourceData.GetTrailer().GetGroupMask()[i].GetTitle();
                            // Codigo do id que faz parte da mascara atual
                            vtro_PDA.Identifier = sourceData.GetTrailer().GetGroupMask()[i].GetRecords()[ii].FormatAs('S');
                            vtro_PDA.Type = String.Format(formatter, StringTable.GetString89(), (byte)128);

                            myList.Add(vtro_PDA);
                        }

                        for (int ii = 0; ii < sourceData.GetTrailer().GetGroupMask()[i].GetHeader().GetCount(); ++ii)
                        {
                            vtro_PDA = new Priteren.Data.Xml.GroupsTableRec();
                            // Nome do Grupo
                            vtro_PDA.Name = sourceData.GetTrailer().GetGroupMask()[i].GetTitle();
                            vtro_PDA.Identifier = String.Format(formatter, StringTable.GetString88(), sourceData.GetTrailer().GetGroupMask()[i].GetHeader().ItemAt(ii));
                            vtro_PDA.Type = String.Format(formatter, StringTable.GetString89(), (byte)142);
                            myList.Add(vtro_PDA);
                        }
                    }
                    if (myList.Count > 0)
                    {
                        arrGuardusGroupsTable = new Priteren.Data.Xml.GroupsTableRec[myList.Count];
                        for (int i = 0; i < myList.Count; ++i)
                        {
                            arrGuardusGroupsTable[i] = myList[i];
                        }
                    }
                }
                return arrGuardusGroupsTable;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Assembles the program from parameters, circuits, holidays, optional interface and
        /// groups. Interface is created only when the modem or network is configured, and each part
        /// only when its builder returns a record.
        /// </summary>
        public Priteren.Data.Xml.Program BuildProgram(DocumentFile structSourceData)
        {
            try
            {
                Priteren.Data.Xml.Program xmlPrograma = new Priteren.Data.Xml.Program();
                xmlPrograma.ParametersProgram = new Priteren.Data.Xml.ParametersProgramAttributesRec[1];
                xmlPrograma.ParametersProgram[0] = BuildProgramParameters(structSourceData);
                xmlPrograma.Schedule = BuildPatrolCircuits(structSourceData);
                xmlPrograma.Holiday = BuildHolidayTable(structSourceData);
                if (structSourceData.GetTrailer().GetGSMConfig().HasKindGame()
                    || structSourceData.GetTrailer().GetNetworkConfig().networkDefined())
                {
                    xmlPrograma.Interface = new Priteren.Data.Xml.Interface();

                    if (structSourceData.GetTrailer().GetGSMConfig().HasKindGame())
                    {
                        Priteren.Data.Xml.ModemRec modemRecord = GetReaderProgramInterfaceModemAttributes(structSourceData.GetTrailer().GetGSMConfig());
                        if (modemRecord != null)
                        {
                            xmlPrograma.Interface.Modem = new Priteren.Data.Xml.ModemRec[1];
                            xmlPrograma.Interface.Modem[0] = modemRecord;
                        }
                    }
                    if (structSourceData.GetTrailer().GetNetworkConfig().networkDefined())
                    {
                        Priteren.Data.Xml.NetworkRec networkRecord = GetReaderProgramInterfaceNetworkAttributes(structSourceData.GetTrailer().GetNetworkConfig());
                        if (networkRecord != null)
                        {
                            xmlPrograma.Interface.Network = new Priteren.Data.Xml.NetworkRec[1];
                            xmlPrograma.Interface.Network[0] = networkRecord;
                        }
                    }
                }
                xmlPrograma.GroupsTable = BuildGroupsTable(structSourceData);
                return xmlPrograma;
            }
            catch (Exception ex)
            {
                throw new CConvertException(StringTable.GetString1212(), ex);
            }
        }

        /// <summary>
        /// BuildFullReport runs before BuildProgram and may rewrite the source's extra records;
        /// BuildProgram does not read them.
        /// </summary>
        public Priteren.Data.Xml.Reader BuildReader(DocumentFile structSourceData)
        {
            try
            {
                Priteren.Data.Xml.Reader xmlLeitor = new Priteren.Data.Xml.Reader();
                xmlLeitor.Information = new Priteren.Data.Xml.InformationAttributesRec[1];
                xmlLeitor.Information[0] = BuildInformationAttributes(structSourceData);
                xmlLeitor.IdentifierTable = BuildIdentifierTable(structSourceData);
                xmlLeitor.EventTable = BuildEventTable(structSourceData);
                xmlLeitor.FullReport = BuildFullReport(structSourceData);

                xmlLeitor.Program = BuildProgram(structSourceData);

                return xmlLeitor;
            }
            catch (Exception ex)
            {
                throw new CConvertException(StringTable.GetString1213(), ex);
            }
        }

        /// <summary>
        /// Fills the XML object from a loaded DocumentFile; a null target is created and handed
        /// back through ref. Download and enterprise data come from the footer, and everything else
        /// from BuildReader.
        /// </summary>
        public void FillXmlData(DocumentFile structSourceData, ref Priteren.Data.Xml.CGuardusXmlData xmlPbData)
        {
            try
            {
                if (xmlPbData == null)
                    xmlPbData = new Priteren.Data.Xml.CGuardusXmlData();
                if (structSourceData == null)
                    throw new CConvertException(StringTable.GetString96());

                xmlPbData.Download = new Priteren.Data.Xml.DownloadAttributesRec[1];
                xmlPbData.Download[0] = GetDownloadAttributes(structSourceData.GetFooter());

                xmlPbData.Enterprise = GetEnterpriseAttributes(structSourceData.GetFooter());

                xmlPbData.Reader = BuildReader(structSourceData);
            }
            catch (Exception ex)
            {
                throw new CConvertException(String.Format(StringTable.GetString109(), GetType().Name, xmlPbData.GetType().Name), ex);
            }
        }

        /// <summary>
        /// A load failure throws a plain Exception instead of CConvertException; a false result
        /// from SaveTo throws CConvertException.
        /// </summary>
        public override void ConvertToXml(Stream guardusStream, Stream xmlStream)
        {
            // Load File
            DocumentFile structGuardusLido = new DocumentFile();
            if (!structGuardusLido.Load(guardusStream))
                throw new System.Exception(String.Format(StringTable.GetString1214()));

            Priteren.Data.Xml.CGuardusXmlData CxXmlNovo = new Priteren.Data.Xml.CGuardusXmlData();
            FillXmlData(structGuardusLido, ref CxXmlNovo);

            // SaveFile
            if (!CxXmlNovo.SaveTo(xmlStream))
                throw new CConvertException(StringTable.GetString111());
        }

    }
}
