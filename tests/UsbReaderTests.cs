using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using App.Commands;
using App.Files;
using App.Hardware;
using App.Monitoring;
using App.Protocol;
using App.Settings;
using App.Usb;

// The USB reader download on the DLiUSB.dll stand-in (stubs/DLiUSB: an interface whose date
// is DLIUSB_DEVICE, holding the reader DLIUSB_READER), and IReader's command protocol on a
// scripted link.
public class UsbReaderTests
{
    // As DownloadManager.CreateInterface makes the DownloadIUSB interface: the newer first.
    static IMonitor Create(string date, string reader)
    {
        Environment.SetEnvironmentVariable("DLIUSB_DEVICE", date);
        Environment.SetEnvironmentVariable("DLIUSB_READER", reader);
        IMonitor usb = new UsbInterface(0);
        // LegacyDevice is only tried when the newer interface finds no key.
        if (!usb.HasKey())
        {
            usb = new LegacyDevice(0);
            usb.HasKey();
        }
        // Either kind is returned only once ready, so null means no usable interface.
        return usb.IsReady() ? usb : null;
    }

    /// <summary>
    /// 2008-04-28 is the earliest date here that UsbInterface accepts; one day earlier falls back
    /// to LegacyDevice.
    /// </summary>
    [Theory]
    [InlineData("20090302", typeof(UsbInterface))]
    [InlineData("20080428", typeof(UsbInterface))]
    [InlineData("20080427", typeof(LegacyDevice))]
    public void ReaderIsIdentifiedTimedDownloadedAndCleared(string date, Type kind)
    {
        // The prefix plus the date gives 14 hex digits, the 7 serial bytes read back below, e.g.
        // "2C000020090302".
        string id = "2C0000" + date, folder = Path.Combine(Path.GetTempPath(), "usb-" + Guid.NewGuid().ToString("N"));
        IMonitor usb = Create(date, id);
        Assert.IsType(kind, usb);
        Assert.True(usb.SetMode(Option.ModeB, 1000));
        IUsbDevice reader = usb.Info();
        DataHeader header = new DataHeader();
        Assert.True(reader.TryReadLicense(ref header, 1000));
        Assert.Equal(id, BitConverter.ToString((byte[])header.GetSerial(), 0, 7).Replace("-", ""));
        Assert.Equal(GuardusModel.GuardusG3v9, header.GetModel());
        Assert.Equal("2.3", header.GetFirmwareVersion().GetMajor() + "." + header.GetFirmwareVersion().GetMinor());

        DateTime clock = new DateTime(2031, 7, 4, 10, 20, 30), read = DateTime.MinValue;
        Assert.True(reader.TrySetTimestamp(clock, Flag.Manual, 1000) && reader.TryReadDate(ref read, 1000));
        // Up to two seconds may pass between setting the clock and reading it back.
        Assert.InRange((read - clock).TotalSeconds, 0, 2);

        byte[] memory = new byte[reader.Buffer()];
        Assert.True(reader.LegacyReceiveBlock(0, ref memory, 0, (ushort)memory.Length, 1000));
        DownloadFile footer = new DownloadFile();
        footer.GuardusId = header;
        byte[] file = memory.Concat((byte[])footer).ToArray();
        string path;
        Assert.True(ProtocolUtilities.SaveFile(file, file.Length, folder, "", id, out path));
        Assert.Equal(file, File.ReadAllBytes(path));
        Assert.Contains(memory.Skip(14), b => b != 0xFF);

        Assert.True(reader.LegacyAcknowledge(1000));
        Assert.True(reader.LegacyReceiveBlock(0, ref memory, 0, (ushort)memory.Length, 1000));
        // Bytes past the first 14 held data before the acknowledge and are all 0xFF after it, so
        // acknowledging clears the reader.
        Assert.All(memory.Skip(14), b => Assert.Equal(0xFF, b));
        Assert.True(reader.TryReadLicense(ref header, 1000));
        usb.Closed();
    }

    [Fact]
    public void CollectorIsTheReaderKindWithSerialFamily81()
    {
        IMonitor usb = Create("20090302", "81000000001234");
        Assert.True(usb.SetMode(Option.ModeB, 1000));
        DataHeader header = new DataHeader();
        Assert.IsType<CollectorHandler>(usb.Info());
        Assert.True(usb.Info().TryReadLicense(ref header, 1000));
        Assert.Equal(GuardusModel.BumpValve, header.GetModel());
        // Major 2 and minor 3 pack as 2 << 4 | 3 = 0x23.
        Assert.Equal(0x23, header.GetFirmwareVersion().GetMajor() << 4 | header.GetFirmwareVersion().GetMinor());
        usb.Closed();
    }

    // No interface, one whose date fails both gates (LegacyDevice wants a date after 2007-08-19),
    // and an interface without a reader: nothing is found, so there is nothing to save.
    [Theory]
    [InlineData("none", "2C000000000001", false)]
    [InlineData("20070819", "2C000000000001", false)]
    [InlineData("20090302", "none", true)]
    public void WithoutReaderNothingIsFound(string date, string reader, bool interfaceFound)
    {
        IMonitor usb = Create(date, reader);
        Assert.Equal(interfaceFound, usb != null);
        if (usb != null)
        {
            Assert.False(usb.SetMode(Option.ModeB, 200));
            Assert.Null(usb.Info());
            usb.Closed();
        }
    }

    // A link that records each command and answers it with the next scripted reply (none: silence).
    class ScriptedLink : CommandPacket
    {
        public List<byte[]> Sent = new List<byte[]>();
        public Queue<byte[]> Replies = new Queue<byte[]>();
        byte[] reply = new byte[0];
        int at;
        public override bool WriteBytes(byte[] bs, int offset, int count)
        {
            Sent.Add(bs.Skip(offset).Take(count).ToArray());
            // Each write consumes one scripted reply and restarts reading at its start.
            reply = Replies.Count > 0 ? Replies.Dequeue() : new byte[0];
            at = 0;
            return true;
        }
        /// <summary>
        /// An exhausted reply reads as a failure, as a timeout would.
        /// </summary>
        public override bool TryReadByte(ref byte b) { if (at >= reply.Length) return false; b = reply[at++]; return true; }
        public override int ReadBytes(byte[] buffer, int offset, int count) { int n = 0; while (n < count && TryReadByte(ref buffer[offset + n])) n++; return n; }
        public override bool SendFrame(DataFrame frame) { return true; }
        public override DataFrame ReceiveFrame() { return new DataFrame(); }
        public override bool HasKey() { return true; }
        public override bool IsReady() { return true; }
        public override bool Closed() { return true; }
        public override bool WriteByte(byte b) { return WriteBytes(new[] { b }, 0, 1); }
        public override bool Delay(int i) { return true; }
        public override string PortName() { return "scripted"; }
        public override void SetTimeout(int timeout) { }
    }

    // Status 26, the data, then the complemented CRC-16 of all, low byte first.
    static byte[] Reply(params byte[] data)
    {
        // Commands are framed the same way, so this also builds the bytes a command is expected to
        // send.
        ushort crc = (ushort)~App.Usb.Checksum.Compute(0, data, data.Length);
        return data.Concat(new[] { (byte)crc, (byte)(crc >> 8) }).ToArray();
    }

    [Fact]
    public void CommandsAreFramedWithCrcAndTheClockIsBcdFromYear1900()
    {
        var link = new ScriptedLink();
        var reader = new SecondaryChannelType(link);
        link.Replies.Enqueue(new byte[] { 26 });
        Assert.True(reader.TrySetTimestamp(new DateTime(2031, 7, 4, 10, 20, 30), Flag.Manual, 100));
        // The clock goes seconds first with each field in BCD, so 30 seconds is 0x30 and 20
        // minutes is 0x20.
        Assert.Equal(Reply(7, 0x30, 0x20, 0x10, 0x04, 0x07, 0xD1), link.Sent[0]);

        uint value = 0;
        byte[] good = Reply(26, 1, 2, 3, 4), bad = (byte[])good.Clone();
        // Index 6 is the CRC's high byte, so only the check fails while the data stays intact.
        bad[6] ^= 1;
        link.Replies.Enqueue(bad);
        link.Replies.Enqueue(good);
        Assert.False(reader.ReadCounter(ref value, 100));
        Assert.True(reader.ReadCounter(ref value, 100));
        // Counter bytes arrive low byte first: 1, 2, 3, 4 give 0x04030201.
        Assert.Equal(0x04030201u, value);
        // Sent[1] drew the corrupted reply, so Sent[2] is the repeated counter command 8, framed
        // with no data.
        Assert.Equal(Reply(8), link.Sent[2]);
    }

    // A failed chunk re-addresses at the first byte not yet read; three failed addresses in a row
    // end the transfer.
    [Fact]
    public void BlockReadResumesAfterAFailedChunkAndGivesUpAfterThreeFailedAddresses()
    {
        var link = new ScriptedLink();
        var reader = new SecondaryChannelType(link);
        byte[] chunk = Enumerable.Range(0, 240).Select(i => (byte)i).ToArray();
        // Replies in order: the address acknowledge, a full 240-byte chunk, silence for the second
        // chunk, the acknowledge to the re-address, then the last 10 bytes.
        foreach (byte[] r in new[] { new byte[] { 26 }, Reply(new byte[] { 26, 240 }.Concat(chunk).ToArray()), new byte[0], new byte[] { 26 }, Reply(26, 10, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10) })
            link.Replies.Enqueue(r);
        byte[] data = new byte[250];
        Assert.True(reader.LegacyReceiveBlock(0x100, ref data, 0, 250, 100));
        // Sent[3] is the re-address: 0x100 + 240 = 0x1F0, sent low byte first as F0 01 00 00.
        Assert.Equal(Reply(3, 0xF0, 0x01, 0, 0), link.Sent[3]);
        Assert.Equal(chunk.Concat(Enumerable.Range(1, 10).Select(i => (byte)i)), data);

        link.Sent.Clear();
        Assert.False(reader.LegacyReceiveBlock(0, ref data, 0, 10, 100));
        // With no replies left every address command meets silence, and nothing more is sent after
        // the third.
        Assert.Equal(3, link.Sent.Count);
    }
}
