using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;
using App.Devices;
using App.Files;
using App.Hardware;
using App.Protocol;
using App.Settings;
using App.Usb;
using Priteren.Data.Xml;

// The other converters: the download file (GuardusFile) and the reader (Device) to and from
// XML, and ActiveGuard packets to XML. With the StringTable stand-in the hidden formats write
// their accessor names into the number fields, and a saved footer is not found again.
public class ConvertersTests
{
    static MemoryStream Stream(string text) { return new MemoryStream(Encoding.UTF8.GetBytes(text)); }

    static DeviceSerial Serial(byte family, ulong number)
    {
        var serial = new DeviceSerial();
        serial.SetFamily(family);
        serial.SetSerialNumber(number);
        serial.SetChecksum(serial.ComputeChecksum());
        return serial;
    }

    /// <summary>
    /// Flattens what the round trip must keep into one array for an element-by-element compare.
    /// Each event becomes one concatenated value, so a changed code, description or unit all show.
    /// </summary>
    static object[] Fields(GuardusFile f)
    {
        ProgramSettings p = f.GetProgramSettings();
        return f.GetEventTable().Select(e => (object)(e.GetCode() + e.GetDescription() + e.GetUnit())).Concat(new object[] { p.GetSerial(), p.GetHost(),
            p.GetPort(), p.GetReceiveTimeout(), p.GetSendTimeout(), p.GetRecordsToSend(), p.GetTimeToCheck(), p.GetVolume(), p.GetNtpServerEnabled(),
            p.GetNtpServerAddress(), p.GetNtpServerPort(), p.GetTimeZoneOffset(), p.GetUserName(), p.GetPassword(), p.GetPlayRemoteSignaling(), p.GetLanguage() }).ToArray();
    }

    [Fact]
    public void DownloadFileConvertsToXmlAndBackToTheSameFile()
    {
        // The reader's header (footer), an event table, program settings (the numbers at the
        // defaults ParseReader falls back to), and one reading of event button 0x15.
        var file = new GuardusFile();
        foreach (var e in new[] { Tuple.Create(1, "Post abandoned", ""), Tuple.Create(0x15, "Entry of vehicle", "Km") })
        {
            var record = new EventRecord();
            record.SetCode(e.Item1);
            record.SetDescription(e.Item2);
            record.SetUnit(e.Item3);
            file.GetEventTable().Add(record);
        }
        ProgramSettings s = file.GetProgramSettings();
        s.SetSerial(Serial(99, 0xABCD)); s.SetHost("localhost"); s.SetPort(5120); s.SetReceiveTimeout(15000); s.SetSendTimeout(15000);
        s.SetRecordsToSend(1); s.SetTimeToCheck(5); s.SetVolume(50); s.SetNtpServerEnabled(true); s.SetNtpServerAddress("ntp.local");
        // The password is held as an int checksum of the text's bytes, not as the text.
        s.SetNtpServerPort(123); s.SetUserName("guard"); s.SetPassword((int)ValueHelper.ComputeCrc32(Encoding.Default.GetBytes("GUARD"))); s.SetPlayRemoteSignaling(true);
        s.SetLanguage("pt");
        DownloadFile footer = file.GetFooter();
        footer.InterfaceCode = 3;
        DataHeader header = footer.GuardusId;
        header.SetSerial(s.GetSerial());
        // Written back through the property, so the footer holds the new serial whether or not
        // GuardusId hands out a copy.
        footer.GuardusId = header;
        file.GetEntries().Add(new GuardusEntry { Serial = Serial(1, 0xC01), EventCode = 0x15, Value = "120", Image = new byte[] { 1, 2 } });
        file.GetRecords().Add(new GuardusRecord(Status.Event, 0, new DateTime(2024, 5, 1, 8, 0, 0), 0));

        var converter = new GuardusToXmlConverter();
        CGuardusXmlData data = null;
        // Passed as null by ref; the converter supplies the document read on the next line.
        converter.FillXmlData(file, ref data);
        Reader reader = data.Reader;
        Assert.Equal(new[] { "Post abandoned", "Entry of vehicle" }, reader.EventTable.Select(e => e.Description).ToArray());
        // An empty unit comes out as null, not as an empty string.
        Assert.Equal(new[] { null, "Km" }, reader.EventTable.Select(e => e.Unit).ToArray());
        Assert.Equal("localhost", reader.Program.Interface.Network[0].Host);
        Assert.Equal(new[] { "guard", "ntp.local", "True" }, new[] { reader.Program.ParametersProgram[0].UserName, reader.Program.ParametersProgram[0].NTPServerAddress, reader.Program.ParametersProgram[0].NTPServerEnabled });
        Assert.Equal(Serial(99, 0xABCD).ToString(), reader.Information[0].Description);
        Assert.Equal(Serial(1, 0xC01).ToString(), reader.FullReport[0].Identifier);
        Assert.Equal(new byte[] { 1, 2 }, reader.FullReport[0].Image);

        // The stand-in's accessor names in the number fields that ParseReader cannot do without:
        // the hex text the hidden formats write instead.
        Assert.Equal("GetString90", reader.Information[0].SerialNumber);
        // Hex text for the values set above: serial number 0xABCD, event codes 1 and 0x15, and
        // port 5120 = 0x1400. With these, the rebuilt file must match the first one field for
        // field.
        reader.Information[0].SerialNumber = "00000000ABCD";
        reader.EventTable[0].Code = "1";
        reader.EventTable[1].Code = "15";
        reader.Program.Interface.Network[0].Port = "1400";
        var xml = new MemoryStream();
        Assert.True(data.SaveTo(xml));
        xml.Position = 0;
        var bin = new MemoryStream();
        converter.ConvertToGuardusData(xml, bin);
        var back = new GuardusFile();
        bin.Position = 0;
        Assert.True(back.Load(bin));
        Assert.Equal(Fields(file), Fields(back));
        Assert.Empty(back.GetRecords());

        // A code that is not hex fails the whole parse.
        reader.EventTable[1].Code = "x";
        // The throw comes from the bad code alone. Everything else in the document is the one that
        // just converted.
        Assert.Throws<GuardusConversionException>(() => converter.ConvertToGuardusData(data, new GuardusFile()));
        // A stream that does not load as a download file is refused with the same exception.
        Assert.Throws<GuardusConversionException>(() => converter.ConvertToXml(Stream("<Data />"), new MemoryStream()));
    }

    [Fact]
    public void XmlProgramsTheReaderAndItsNetworkGoesBackToXmlFromFirmware20On()
    {
        // The numbers are hex: Port 1401 gives 0x1401 = 5121. SecondSound 'x' is not hex and comes
        // out as 0 without failing the conversion.
        string xml = "<Data><Reader><Information><Rec SerialNumber='ABCD' /></Information><Program><ParametersProgram>"
            + "<Rec UseMaximumCompressionData='1' NotifyReaderShortCircuit='0' FirstSound='2' SecondSound='x' /></ParametersProgram>"
            + "<Interface><Network><Rec InterfaceCode='3' Host='localhost' Port='1401' /></Network></Interface></Program></Reader></Data>";
        var converter = new XmlToGuardusConverter();
        var bin = new MemoryStream();
        converter.ConvertToGuardusData(Stream(xml), bin);
        var device = new Device();
        bin.Position = 0;
        Assert.True(device.Load(bin));
        DeviceSettings settings = device.GetSettings();
        Assert.True(settings.GetUseMaximumCompression());
        Assert.False(settings.GetNotifyShortCircuit());
        Assert.Equal(new[] { 2, 0 }, new[] { (int)settings.GetFirstSound(), (int)settings.GetSecondSound() });
        Assert.Equal(0x1401, device.GetNetworkSettings().getPort());

        var programmed = new Device();
        // Programs an in-memory Device from the loaded document. SerialNumber 'ABCD' becomes
        // number 0xABCD under family 0x81.
        converter.ConvertToGuardusData(CGuardusXmlData.LoadFrom(Stream(xml)), programmed);
        DataHeader header = programmed.GetFooter().GuardusId;
        Assert.Equal(Serial(0x81, 0xABCD), header.GetSerial());
        CGuardusXmlData data = null;
        converter.FillXmlData(programmed, ref data);
        // Below the interface firmware version, no Interface element is written.
        Assert.Null(data.Reader.Program.Interface);
        settings = programmed.GetSettings();
        settings.SetFirmwareVersion(DeviceBase.InterfaceFirmwareVersion);
        // Reset, so the second fill also starts from no document.
        data = null;
        converter.FillXmlData(programmed, ref data);
        Assert.Equal(new[] { "localhost", "1401" }, new[] { data.Reader.Program.Interface.Network[0].Host, data.Reader.Program.Interface.Network[0].Port });

        // Programming from a null document is refused with the converter's exception.
        Assert.Throws<XmlConversionException>(() => converter.WriteProgramming(null, programmed));
        Assert.ThrowsAny<Exception>(() => converter.ConvertToXml(Stream("<Data />"), new MemoryStream()));
    }

    [Fact]
    public void ActiveGuardPacketGivesOneDataDocumentPerSerialNumberAndRefusesUnknownEvents()
    {
        string packet = "<packet><msg sn='2' dt='2024-05-01T08:05:00' evt='Panic' evtData='4142' />"
            + "<msg sn='1' dt='2024-05-01T08:00:00' evt='4601' evtData='37' /><msg sn='1' dt='2024-05-01T08:01:00' evt='brokenglass' evtData='3132' />"
            + "<msg sn='2' dt='2024-05-01T08:06:00' evt='Thunder' evtData='00' /><msg sn='2' dt='2024-05-01T08:07:00' evt='4606' /></packet>";
        var output = new MemoryStream();
        new GuardusXmlConverter().ConvertToXml(Stream(packet), output);

        // The documents follow one another in the output.
        string text = Encoding.UTF8.GetString(output.ToArray()).TrimStart('\uFEFF');
        CGuardusXmlData[] documents = text.Split(new[] { "<?xml" }, StringSplitOptions.RemoveEmptyEntries)
            .Select(d => CGuardusXmlData.LoadFrom(Stream("<?xml" + d.TrimEnd('\uFEFF')))).ToArray();
        // Sorted by serial number, not by first appearance: sn 1 comes first, though sn 2 opens
        // the packet. Sn 2's three messages give only two reports.
        Assert.Equal(2, documents.Length);
        Assert.Equal(new[] { null, "12" }, documents[0].Reader.FullReport.Select(r => r.Value).ToArray());
        Assert.Equal(new[] { "AB", null }, documents[1].Reader.FullReport.Select(r => r.Value).ToArray());

        // Input that is not a packet is refused.
        Assert.Throws<CConvertGuardusDataToXmlDataException>(() => new GuardusXmlConverter().ConvertToXml(Stream("<Data />"), new MemoryStream()));
    }
}
