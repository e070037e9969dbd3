using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using Xunit;
using App.Devices;
using App.Hardware;
using App.Monitoring;
using App.Protocol;
using App.Remote;
using App.Settings;
using App.Usb;

// Comm.dll binary records: the data blocks and their checks, the modem profile record, the
// M8000 archive entry, the ThePipe batch file and the download-file footer.
public class BinaryRecordsTests
{
    /// <summary>
    /// Shared by the file tests; the assembly runs tests one at a time, so they do not race on it.
    /// </summary>
    static readonly string Dir = Path.Combine(Path.GetTempPath(), "BinaryRecordsTests");

    /// <summary>
    /// The write must report success, so a failed Serialize fails the test here and not in a later
    /// comparison.
    /// </summary>
    static byte[] Bytes(Func<Stream, bool> write)
    {
        var stream = new MemoryStream();
        Assert.True(write(stream));
        return stream.ToArray();
    }

    static AddressRecord Address(byte channel, string label)
    {
        var record = new AddressRecord();
        record.SetChannel(channel);
        record.SetAddress(new byte[] { 1, 2, 3, 4, 5, channel });
        record.SetLabel(label);
        return record;
    }

    [Fact]
    public void AddressList_RoundTrips_ItsTextParsesBack_AndAnotherBlockOrADamagedCheckIsRefused()
    {
        var list = new RecordList<AddressRecord>(MonitorCommand.EntryTable) { Address(0x01, "gate"), Address(0x2D, "roof") };
        list.Write();
        byte[] data = Bytes(s => list.Serialize(s, false));

        var back = new RecordList<AddressRecord>(MonitorCommand.EntryTable);
        // The second argument picks the direction: true reads from the stream, false writes to it.
        Assert.True(back.Serialize(new MemoryStream(data), true));
        Assert.Equal(2, back.Count);
        Assert.Equal("roof", back[1].GetLabel());
        Assert.Equal(list[1].GetAddress(), back[1].GetAddress());
        Assert.Equal(list.GetChecksum(0), back.GetChecksum(0));

        // The text layout ParseAddress reads: channel, then the address from its last byte.
        var parsed = new AddressRecord();
        // For "roof": channel 2D, then 2D 05 04 03 02 01, which is the address {1,2,3,4,5,0x2D}
        // read backwards.
        parsed.ParseAddress("2D2D0504030201");
        Assert.Equal(back[1].GetAddress(), parsed.GetAddress());
        Assert.Equal(back[1].ComputeCheck(), parsed.ComputeCheck());

        // The same bytes read into a list with another block id must be refused.
        Assert.False(new RecordList<AddressRecord>(MonitorCommand.PageTable).Serialize(new MemoryStream(data), true));
        // A single flipped bit near the end must be caught by the list's check.
        data[data.Length - 2] ^= 0x20;
        Assert.False(new RecordList<AddressRecord>(MonitorCommand.EntryTable).Serialize(new MemoryStream(data), true));
    }

    static IdentityRecord Page(uint id, string name)
    {
        var record = new IdentityRecord();
        record.SetId(id);
        record.SetName(name);
        return record;
    }

    [Fact]
    public void ArchiveStoreWithPagesAndEntries_ReadsBackEqual_AndADamagedCheckIsRefused()
    {
        var store = new ArchiveStore();
        store.PageTable().Add(Page(0x0121, "Front gate"));
        store.PageTable().Add(Page(0x0221, "Roof"));
        store.PageTable().Add(Page(0x0122, "Guard 1"));
        store.EntryTable().Add(Address(0x01, "gate"));
        store.EntryTable().Add(Address(0x2D, "roof"));
        store.Header().setHost("localhost");
        store.Header().setPort(5120);
        store.Header().setActionCommand(MonitorCommand.ProgramNetwork);
        store.Header().setActionNetworkDefined(store.Header().getActionNetworkDefined(0));
        store.Write();
        byte[] data = Bytes(s => store.Serialize(s, false));
        // MeasureSize must match the bytes actually written.
        Assert.Equal(data.Length, store.MeasureSize());

        var back = new ArchiveStore();
        Assert.True(back.Serialize(new MemoryStream(data), true));
        // Writing the loaded store again must give the same bytes, so nothing is lost in the round
        // trip.
        Assert.Equal(data, Bytes(s => back.Serialize(s, false)));
        Assert.Equal(3, back.PageTable().Count);
        Assert.Equal("roof", back.EntryTable()[1].GetLabel());
        Assert.True(back.Header().networkDefined());
        Assert.Equal("localhost", back.Header().getHost());
        // Stored labels are found by kind and index; events are numbered.
        Assert.Equal("Roof", back.GetLabel(Setting.CheckPoint, 2));
        Assert.Equal("4", back.GetLabel(Setting.Event, 3));

        // Byte 0 is the pad, then the block header: marker, id, count, length, its check (11),
        // then the framed sections' check (13) and length.
        foreach (int at in new[] { 11, 13 })
        {
            byte[] damaged = (byte[])data.Clone();
            damaged[at] ^= 0x01;
            Assert.False(new ArchiveStore().Serialize(new MemoryStream(damaged), true));
        }
    }

    [Fact]
    public void ThePipeBatchFileLoadsWithItsPackets_AndAnotherModelIsRefused()
    {
        var writer = new FrameWriter();
        var header = new DataHeader();
        header.SetModel(GuardusModel.ThePipe);
        header.WriteTo(writer);
        // The packet count, then a 16-bit word of 0; three packets follow, matching the count.
        writer.Write(3u);
        writer.Write((ushort)0);
        for (byte i = 1; i <= 3; i++)
        {
            var packet = new Packet();
            packet.SetKind(i);
            // The second is the packet number, so batch[2] has second 3.
            packet.SetCreated(new DateTime(2024, 5, 6, 7, 8, i));
            // Sixteen characters: for i = 3 this is "0100000000000300", the value checked below.
            packet.SetPayload((DeviceSerial)("0100000000000" + i + "00"));
            packet.WriteTo(writer);
        }
        // The footer in its binary layout: time, interface code, reader header, four status
        // words, enterprise code, description.
        writer.Write(0u);
        writer.Write(0u);
        var reader = new DataHeader();
        reader.SetSerial((DeviceSerial)"81000012345678F0");
        reader.WriteTo(writer);
        for (int i = 0; i < 4; i++) writer.Write((ushort)7);
        writer.Write(0u);
        // A null description is written; the load must accept it.
        writer.Write((string)null);
        Directory.CreateDirectory(Dir);
        string path = Path.Combine(Dir, "thepipe.dat");
        File.WriteAllBytes(path, writer.ToArray());

        var batch = new PacketBatch();
        Assert.True(batch.LoadFile(path));
        Assert.Equal(3, batch.Count);
        // Packets keep their file order: index 1 is the second packet, kind 2.
        Assert.Equal(2, batch[1].Kind());
        Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 3), batch[2].Created());
        Assert.Equal("01000000000003" + "00", batch[2].Payload().ToString());
        Assert.Equal("81000012345678F0", batch.GetFooter().GuardusId.GetSerial().ToString());

        byte[] other = File.ReadAllBytes(path);
        other[1] = 0x03; // the model's low byte: GPS (0x0103) instead of ThePipe (0x0101)
        // The same bytes are refused when read from a stream as well.
        Assert.False(new PacketBatch().Load(new MemoryStream(other)));
    }

    [Fact]
    public void ModemProfileRecord_RoundTripsItsCommandLines_AndARecordOfAnotherKindIsNotTaken()
    {
        var settings = new UserSettings();
        settings.SetKind(MonitorCommand.ProgramModem);
        settings.SetNote(DeviceConfigurator.GetModemName(ModemType.StandardModem));
        settings.SetFooter("5551234");
        settings.SetOverrideId(9);
        settings.SetMode(StandardKind.NonStandard);
        settings.SetCategory(Direction.Send);
        settings.SetEnabled(true);
        settings.SetMinWidth(45);
        settings.SetPriority(ConnectionStandard.NonStandard);
        settings.SetShowHeader(true);
        settings.ApplyGrade(BaudRate.Baud9600);
        settings.ResolveSettings();
        byte[] data = Bytes(s => settings.Serialize(s, false));

        var back = new UserSettings();
        Assert.True(back.Serialize(new MemoryStream(data), true));
        Assert.True(back.HasKindGame());
        Assert.Equal(ModemType.StandardModem, back.GetProfile());
        Assert.Equal(9, back.GetOverrideId());
        Assert.Equal(StandardKind.NonStandard, back.GetMode());
        Assert.Equal(Direction.Send, back.GetCategory());
        Assert.Equal(45, back.GetMinWidth());
        // MaxWidth was never set, so it reads back as 0.
        Assert.Equal(0, back.GetMaxWidth());
        Assert.Equal(ConnectionStandard.NonStandard, back.GetPriority());
        // ShowFooter was never set, so it reads back false.
        Assert.True(back.GetEnabled() && back.GetShowHeader() && !back.GetShowFooter());
        Assert.Equal(BaudRate.Baud9600, back.FindGrade());
        // Writing the loaded record again must give the same bytes.
        Assert.Equal(data, Bytes(s => back.Serialize(s, false)));

        // Only the 5885 marker is a modem record: another kind ends the record after its marker.
        data[0] = 1;
        var other = new UserSettings();
        Assert.True(other.Serialize(new MemoryStream(data), true));
        Assert.False(other.HasKindGame());
        Assert.NotEqual(settings.GetTitle(), other.GetTitle());
        // Two bytes: the marker alone, with nothing after it.
        Assert.Equal(2, Bytes(s => other.Serialize(s, false)).Length);
    }

    class Download : M8000Download
    {
        public override string GetSerial() { return "81000012345678F0"; }
        public override string GetTitle() { return null; }
        public override string GetDescription() { return null; }
        public override DateTime GetTimestamp() { return new DateTime(2024, 5, 6, 7, 8, 9); }
        /// <summary>
        /// No entries, so an archive with an empty record list must still save and load.
        /// </summary>
        public override IEnumerable<string> GetEntries() { return new string[0]; }
    }

    [Fact]
    public void M8000ArchiveEntry_SavesAndLoads_AndAnotherModelIsRefused()
    {
        Directory.CreateDirectory(Dir);
        string path = Path.Combine(Dir, "m8000.dat");
        // Deleting first means the load below cannot read a file left by an earlier run; a missing
        // file is not an error.
        File.Delete(path);
        ArchiveEntry entry = new Download();
        Assert.True(entry.TrySaveFile(path));

        var back = new ArchiveEntry();
        Assert.True(back.TryLoadFile(path));
        Assert.Equal(GuardusModel.M8000, back.GetHeader().GetModel());
        Assert.Equal("81000012345678F0", back.GetHeader().GetSerial().ToString());
        Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 9), back.GetTimestamp());

        byte[] data = File.ReadAllBytes(path);
        data[1] = 0x03; // the model's low byte: GPS (0x0103) instead of M8000 (0x0104)
        File.WriteAllBytes(path, data);
        Assert.False(new ArchiveEntry().TryLoadFile(path));
    }

    [Fact]
    public void DownloadFileTurnsIntoXmlBytesAndBack()
    {
        var file = new DownloadFile();
        file.InterfaceDescription = "USB reader";
        var id = new DataHeader();
        id.SetSerial((DeviceSerial)"81000012345678F0");
        id.SetFirmwareVersion(new FirmwareVersion(1, 2, 3, 4));
        file.GuardusId = id;
        // The explicit conversion to bytes writes the XML form, which is checked by its root
        // element below.
        byte[] data = (byte[])file;
        Assert.Contains("<DownloadInfo>", Encoding.UTF8.GetString(data));

        // ReadFrom(Stream) first seeks the root marker, a hidden string (the StringTable stand-in
        // gives its name, so it is not found there); from the marker on it reads like this.
        var back = (DownloadFile)new XmlSerializer(typeof(DownloadFile), new XmlRootAttribute("DownloadInfo")).Deserialize(new MemoryStream(data));
        Assert.Equal("USB reader", back.InterfaceDescription);
        Assert.Equal("81000012345678F0", back.GuardusId.GetSerial().ToString());
        Assert.Equal(new FirmwareVersion(1, 2, 3, 4), back.GuardusId.GetFirmwareVersion());
    }
}
