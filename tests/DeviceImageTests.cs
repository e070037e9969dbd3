/*
 * Builds a device image from a sample program in XML with GuardusDataConverter, then checks how
 * the image stores it and how it converts back. The Xml helper supplies the program most tests
 * share; the first test loads the produced bytes into a DocumentFile, compares sorted records,
 * circuit entries, links and settings, then goes through memory back to XML. Other tests check
 * that bad XML is refused, the byte offsets of each image area, and three converter steps on
 * hand-made input: UpdatePatrolTimes, BuildFullReport and the modem record round trip.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Xunit;
using App.Hardware;
using App.Monitoring;
using App.Remote;
using App.Settings;
using Priteren.Data.Xml;

// The "Data" XML and the device image: GuardusDataConverter both ways, the image layout and
// the patrol times it marks.
public class DeviceImageTests
{
    // Kinds (hex): 21 checkpoint, 23 patrol officer, 25 event button. A daily circuit 22:00-06:00
    // with 4 patrols of 30 min over Gate and Roof; a weekly two-entry circuit 12:00-16:00 with 2.
    static string Xml()
    {
        // Turns a calendar day into device time written as eight hex digits, the form the Holiday
        // records carry.
        Func<int, int, int, string> day = (y, m, d) => TimeConverter.ToUInt32(new DateTime(y, m, d)).ToString("X8");
        // Numeric attributes are hex: BeginTime 528 is 1320 min (22:00), EndTime 168 is 360 min
        // (06:00), MaxDuration 1E is 30, PatrolTimeout 3C is 60, and the weekly circuit runs from
        // 2D0 (720) to 3C0 (960).
        return "<Data><Download><Rec SoftwareVersion='1' ModuleName='Comm' ModuleVersion='3' /></Download><Reader>"
            + "<Information><Rec Description='Warehouse' SerialNumber='00000000ABCD' FirmwareVersion='3.2' /></Information>"
            + "<IdentifierTable><Rec Type='21' Description='Gate' Identifier='01000000000A01' /><Rec Type='21' Description='Dock' Identifier='01000000000A02' />"
            + "<Rec Type='21' Description='Roof' Identifier='01000000000A03' /><Rec Type='23' Description='Ann' Identifier='01000000000B01' />"
            + "<Rec Type='25' Description='2' Identifier='01000000000C02' /><Rec Type='25' Description='1' Identifier='01000000000C01' /></IdentifierTable>"
            + "<Program><ParametersProgram><Rec SoundBeginPatrol='1' SoundEndPatrol='0' LightBeginPatrol='1' LightEndPatrol='0' RequirePatrolOfficer='1' PatrolTimeout='3C' /></ParametersProgram>"
            + "<Schedule><PatrolCircuit><ParametersCircuit><Rec Type='1' BeginTime='528' EndTime='168' PatrolNumbers='4' MaxDuration='1E' AnyPointsCount='0' SequenceExecution='0' MinimalDifferentPatrol='0' /></ParametersCircuit>"
            + "<CircuitCheckPointTable><Rec CheckPoint='01000000000A01' /><Rec CheckPoint='01000000000A03' /></CircuitCheckPointTable></PatrolCircuit>"
            + "<PatrolCircuit><ParametersCircuit><Rec Type='0' BeginTime='2D0' EndTime='3C0' PatrolNumbers='2' MaxDuration='0' AnyPointsCount='0' SequenceExecution='0' MinimalDifferentPatrol='0' /></ParametersCircuit></PatrolCircuit></Schedule>"
            + "<Holiday><Rec DateTime='" + day(2025, 12, 25) + "' /><Rec DateTime='" + day(2026, 1, 1) + "' /></Holiday>"
            + "<Profile><Rec Name='Night' ReportHeader='Rounds' Checkpoint='Point' /></Profile></Program></Reader></Data>";
    }

    static MemoryStream Stream(string text) { return new MemoryStream(Encoding.UTF8.GetBytes(text)); }

    [Fact]
    public void XmlProgramMakesAnImageThatReloadsAndConvertsBackToTheSameProgram()
    {
        var converter = new GuardusDataConverter();
        var file = new MemoryStream();
        converter.ConvertToGuardusData(Stream(Xml()), file);

        var image = new DocumentFile();
        // The converter leaves the stream at its end, so it is rewound before Load reads it.
        file.Position = 0;
        Assert.True(image.Load(file));
        // Sorted kinds (events, officer, checkpoints); the daily circuit split into its starts
        // 22:00, 00:00, 02:00, 04:00 (the last one closes it), the weekly one into begin and end.
        Assert.Equal(new[] { 0x0C01, 0x0C02, 0x0B01, 0x0A02, 0x0A01, 0x0A03 }, image.GetRecords().Select(r => r.Octet2 << 8 | r.Octet1).ToArray());
        // The daily window from 22:00 to 06:00 is 480 min, split by 4 patrols into 120-min steps
        // that wrap at 1440: 1320, 0, 120, 240; the weekly circuit gives 720 and 960.
        Assert.Equal(new[] { 1320, 0, 120, 240, 720, 960 }, image.GetEntries().Select(e => (int)e.GetIdentifier()).ToArray());
        // Only the last entry of each circuit reports IsActive: the fourth daily start and the
        // weekly end.
        Assert.Equal(new[] { false, false, false, true, false, true }, image.GetEntries().Select(e => e.IsActive()).ToArray());
        // The links of the first two entries each list 4 and 5, the places of Gate (0A01) and Roof
        // (0A03) in the sorted record table.
        Assert.Equal(new byte[] { 4, 5, 4, 5 }, image.GetLinks().Where(l => l.AnchorIndex < 2).Select(l => l.GetIdentifierIndex()).ToArray());
        Assert.Equal(2, image.GetItems().Count);
        Assert.True(image.GetLayout().GetSoundBeginPatrol() && !image.GetLayout().GetSoundEndPatrol());
        Assert.Equal("Night", image.GetTrailer().GetStructProfile().GetName());
        Assert.Equal(2, image.CountMarked());
        Assert.Equal(4, image.FindMarkedIndex(1));

        // Back to XML: the image in memory (the saved footer is found only by a hidden marker).
        var memory = new DocumentFile();
        // This overload takes the parsed XML and fills a DocumentFile directly, with no byte
        // stream in between.
        converter.ConvertToGuardusData(CGuardusXmlData.LoadFrom(Stream(Xml())), memory);
        CGuardusXmlData back = null;
        // back starts as null and is passed by ref, so FillXmlData creates the XML object it
        // fills.
        converter.FillXmlData(memory, ref back);
        var saved = new MemoryStream();
        // Saving and reloading checks that the rebuilt object serializes to XML that parses again.
        Assert.True(back.SaveTo(saved));
        saved.Position = 0;
        Reader reader = CGuardusXmlData.LoadFrom(saved).Reader;
        // Identifiers come back in the image's sorted order, not in the order the input listed
        // them.
        Assert.Equal(new[] { "1", "2", "Ann", "Dock", "Gate", "Roof" }, reader.IdentifierTable.Select(r => r.Description).ToArray());
        Assert.Equal("Warehouse", reader.Information[0].Description);
        Assert.Equal(2, reader.Program.Schedule.Length);
        Assert.Equal(2, reader.Program.Schedule[0].CircuitCheckPointTable.Length);
        // The weekly circuit had no checkpoint table, and it comes back as null rather than an
        // empty array.
        Assert.Null(reader.Program.Schedule[1].CircuitCheckPointTable);
        Assert.Equal(2, reader.Program.Holiday.Length);
    }

    [Fact]
    public void MalformedOrIncompleteXmlIsRefusedWithTheConvertersException()
    {
        var converter = new GuardusDataConverter();
        // An unclosed document and one with no Reader element both raise CConvertException, not a
        // parser error.
        Assert.Throws<CConvertException>(() => converter.ConvertToGuardusData(Stream("<Data><Reader>"), new MemoryStream()));
        Assert.Throws<CConvertException>(() => converter.ConvertToGuardusData(Stream("<Data />"), new MemoryStream()));
        // Load reports false for XML that is not an image instead of throwing.
        Assert.False(new DocumentFile().Load(Stream("<Data />")));
    }

    [Fact]
    public void ImageAreasFollowEachOtherAtTheOffsetsTheHeaderGives()
    {
        var file = new MemoryStream();
        new GuardusDataConverter().ConvertToGuardusData(Stream(Xml()), file);
        byte[] bytes = file.ToArray();
        var image = new DocumentFile();
        Assert.True(image.Load(new MemoryStream(bytes)));
        DeviceHeader layout = image.GetLayout();

        // The image opens with the word 0xAA55, read little-endian.
        Assert.Equal(0xAA55, BitConverter.ToUInt16(bytes, 0));
        // The anchor area starts after that 2-byte word, the DeviceHeader and the FileIndex, with
        // sizes taken from their marshalled layout.
        Assert.Equal(2 + Marshal.SizeOf(typeof(DeviceHeader)) + Marshal.SizeOf(typeof(FileIndex)), (int)layout.GetAnchorStart());
        // Six PackedHeader entries follow, one per circuit entry: four daily and two weekly.
        Assert.Equal(layout.GetAnchorStart() + 6 * Marshal.SizeOf(typeof(PackedHeader)), layout.GetAnchorEnd());
        // One byte per listed checkpoint (its place in the table), then holidays and identifiers.
        Assert.Equal(2, layout.GetLinkCount());
        Assert.Equal(new byte[] { 4, 5 }, bytes.Skip((int)layout.GetAnchorEnd()).Take(2).ToArray());
        // Holidays start right after the 2 link bytes, identifiers after 2 FileItem records, and
        // data after 6 MacAddress records.
        Assert.Equal(layout.GetAnchorEnd() + 2, layout.GetHolidayStart());
        Assert.Equal(layout.GetHolidayStart() + 2 * Marshal.SizeOf(typeof(FileItem)), layout.GetIdentifierStart());
        Assert.Equal(layout.GetIdentifierStart() + 6 * Marshal.SizeOf(typeof(MacAddress)), layout.GetDataStart());
        // The program area is placed so that it and the trailer end exactly at ImageSize.
        Assert.Equal(DocumentFile.ImageSize - image.GetTrailer().GetSize(), (int)layout.GetProgramStart());
        // Byte 1 of the first anchor entry holds its start minute, 1320 for 22:00.
        Assert.Equal(1320, BitConverter.ToUInt16(bytes, (int)layout.GetAnchorStart() + 1));
        Assert.Equal(0x0C, bytes[layout.GetIdentifierStart() + 3]);
    }

    /// <summary>
    /// Builds a circuit entry by hand: the list flag, last flag and checkpoint count go into the
    /// locked, linked and category fields.
    /// </summary>
    static PackedHeader Entry(byte level, ushort minute, bool list, bool last, byte count)
    {
        var entry = new PackedHeader();
        entry.SetLevel(level);
        entry.SetIdentifier(minute);
        entry.SetLocked(list);
        entry.SetLinked(last);
        entry.SetCategory(count);
        // Non-list entries start with 0xFFFF so a rewritten value shows up; list entries start at
        // 0.
        entry.SetChecksum(list ? (ushort)0 : (ushort)0xFFFF);
        return entry;
    }

    [Fact]
    public void PatrolTimesMarkStartedPatrolsAndListOffsetsRunFromTheAnchorEnd()
    {
        var image = new DocumentFile();
        DeviceHeader layout = new DeviceHeader();
        // List offsets count from the anchor end, so the first list sits at 100.
        layout.SetAnchorEnd(100);
        layout.SetAnchorCount(6);
        image.SetLayout(layout);
        // Daily two-entry circuit begun at 00:00, daily 23:59, then two list circuits (3 and 2
        // checkpoints) on weekdays and on the weekend at 00:00.
        image.GetEntries().AddRange(new[] { Entry(1, 0, false, false, 0), Entry(1, 1439, false, true, 0), Entry(2, 0, true, false, 3),
            Entry(2, 0, true, true, 3), Entry(3, 0, true, true, 2), Entry(1, 1439, true, true, 1) });
        // Which circuits count as started depends on the wall clock, so the expected values are
        // derived from it.
        DateTime now = DateTime.Now;
        // afterMidnight is false only during minute 00:00; weekday excludes Saturday and Sunday.
        bool afterMidnight = now.Hour * 60 + now.Minute > 0, weekday = now.DayOfWeek != DayOfWeek.Saturday && now.DayOfWeek != DayOfWeek.Sunday;

        new GuardusDataConverter().UpdatePatrolTimes(ref image);

        var entries = image.GetEntries();
        Assert.Equal(afterMidnight, entries[0].GetRelay());
        // A started two-entry circuit turns its end entry on too, unchecked, and that entry's
        // offset is still written; a list circuit's entries point at its list, and the next list
        // follows the last entry's count.
        Assert.Equal(afterMidnight, entries[1].GetRelay());
        Assert.Equal(0, entries[1].GetChecksum());
        Assert.Equal(0, entries[0].GetChecksum());
        Assert.Equal(afterMidnight && weekday, entries[2].GetRelay());
        Assert.Equal(afterMidnight && !weekday, entries[4].GetRelay());
        // A start at minute 1439 never lies before the current minute as afterMidnight measures
        // it, so this entry stays off.
        Assert.False(entries[5].GetRelay());
        // The first list (3 checkpoints) sits at 100 for both of its entries; the next starts at
        // 100 + 3 = 103, and the one after at 103 + 2 = 105.
        Assert.Equal(new[] { 100, 100, 103, 105 }, entries.Skip(2).Select(e => (int)e.GetChecksum()).ToArray());
    }

    // Event readings rewritten as digits: button 1, then the commit key (their places in the
    // identifier table give the digit).
    static FileExtra Reading(byte index)
    {
        // Pins a 7-byte array and copies it into a FileExtra; the second byte is the button's
        // place in the identifier table, freed in the finally block even if the copy fails.
        GCHandle handle = GCHandle.Alloc(new byte[] { 0x12, index, 0, 0, 0, 0, 0 }, GCHandleType.Pinned);
        try { return (FileExtra)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(FileExtra)); }
        finally { handle.Free(); }
    }

    [Fact]
    public void EventReadingsThatEndTheLogMakeOneReportWithTheirCode()
    {
        var image = new DocumentFile();
        // Eleven event records, so that places 1 and 10 both name event entries in the table.
        for (int k = 0; k < 11; k++)
        {
            var record = new MacAddress();
            record.SetKind(Setting.Event);
            image.GetRecords().Add(record);
        }
        image.GetExtras().Add(Reading(1));
        image.GetExtras().Add(Reading(10));
        FullReportRec[] reports = new GuardusDataConverter().BuildFullReport(image);
        // The two readings end the log and produce one report whose EventCode is set.
        Assert.NotNull(reports[0].EventCode);
    }

    // A modem record of the program reads back into the fields it was written from.
    [Fact]
    public void ModemRecordReadsBackIntoTheSettingsItWasWrittenFrom()
    {
        var converter = new GuardusDataConverter();
        var modem = new UserSettings();
        modem.SetKind(MonitorCommand.ProgramModem);
        modem.SetFlag(true);
        modem.SetMaxSize(0x55);
        modem.SetMinSize(1);
        modem.SetShowHeader(true);
        modem.SetAutoSave(true);
        UserSettings back = null;
        // The modem settings go out as attributes and are read back into a new UserSettings
        // created through the ref argument.
        converter.SetModemProgramming(converter.GetReaderProgramInterfaceModemAttributes(modem), ref back);
        // Max size, min size and the auto-save flag survive the round trip; the other two flags
        // are not checked.
        Assert.Equal(new object[] { 0x55u, 1u, true }, new object[] { back.GetMaxSize(), back.GetMinSize(), back.GetAutoSave() });
    }
}
