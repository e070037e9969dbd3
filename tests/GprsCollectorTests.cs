using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;
using App.Commands;
using App.Devices;
using App.Hardware;
using App.Messages;
using App.Monitoring;
using App.Protocol;
using App.Resources2;
using App.Settings;
using App.Usb;

// GPRS collector download over TCP: CollectorNetLink started on 127.0.0.1 with the config's
// paths, the project's own GprsCollector as the device-side peer, and the frame rules of
// MessageBuffer. Each test has its own folders: a third same-name file in one folder would hang
// BuildUniqueFilePath under the StringTable stand-in.
public class GprsCollectorTests : IDisposable
{
    readonly string root = Path.Combine(Path.GetTempPath(), "gprs" + Guid.NewGuid().ToString("N"));
    readonly ApplicationConfig.CConfigCommCenter config = App.Monitoring.AppContext.Get().CommCenter;
    readonly CollectorNetLink link = new CollectorNetLink();
    readonly int port;

    public GprsCollectorTests()
    {
        config.PathDownload = Dir("down");
        config.PathDownloadCopy = Dir("copy");
        config.PathProgram = Dir("program");
        config.PathInvalid = Dir("invalid");
        config.MakeDownloadCopy = true;
        config.ClearGuardusData = false;
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Assert.True(link.Start(port, null));
    }

    public void Dispose()
    {
        link.Ready();
        try { Directory.Delete(root, true); } catch (IOException) { }
    }

    string Dir(string name) { return Directory.CreateDirectory(Path.Combine(root, name)).FullName; }

    GprsCollector Peer()
    {
        var endpoint = new RemoteEndpoint(IPAddress.Loopback, port);
        Assert.True(endpoint.HasKey());
        return new GprsCollector(endpoint);
    }

    static DataHeader Header(GuardusModel model, byte id)
    {
        var header = new DataHeader();
        header.SetHeaderVersion(2);
        header.SetModel(model);
        header.SetFirmwareVersion((FirmwareVersion)(ushort)0x0304);
        header.SetBootloader((FirmwareVersion)(ushort)0x0102);
        header.SetRecordCount(7);
        header.SetSerial((DeviceSerial)new byte[] { 0x81, id, 2, 3, 4, 5, 6, 0x5A });
        return header;
    }

    // A block as it goes over the wire and into the file: address, length, data.
    static byte[] Block(ushort address, params byte[] data)
    {
        return BitConverter.GetBytes(address).Concat(BitConverter.GetBytes((ushort)data.Length)).Concat(data).ToArray();
    }

    static byte[] Bytes(Action<FrameWriter> write)
    {
        var writer = new FrameWriter();
        write(writer);
        return writer.ToArray();
    }

    static string[] Files(string folder) { return Directory.GetFiles(folder); }

    [Fact]
    public void CollectorDownloadIsSavedWithItsCopy_AndThePendingProgramGoesBackToIt()
    {
        var header = Header(GuardusModel.GuardusG3, 0x11);
        byte[] program = { 9, 8, 0xC0, 0xC1, 0xDB, 7 };
        var record = new FileRecord();
        record.SetSerialMemory(header.GetSerial().Format(StringTable.GetString90()));
        record.SetDateTimeExpire(TimeConverter.ToUInt32(DateTime.Now.AddDays(1)));
        string programFile = Path.Combine(config.PathProgram, StringTable.JF());
        File.WriteAllBytes(programFile, Bytes(w => { record.WriteTo(w); w.Write(program, program.Length); }));

        var events = new List<CollectorDevice>();
        link.StateChanged = (s, e) => { object item = ((ValueEventArgs)e).Values[0]; if (item is CollectorDevice) lock (events) events.Add((CollectorDevice)item); };
        var peer = Peer();
        Assert.True(peer.WriteDataHeader(header));
        Assert.True(peer.WriteData(0x0100, new byte[] { 1, 2, 3 }, 0, 3));
        Assert.True(peer.WriteData(0x0200, new byte[] { 0xC1, 5 }, 0, 2));
        var status = GprsCollector.ResultCode.Running;
        Assert.True(peer.ReadStatus(5000, ref status));
        Assert.Equal(GprsCollector.ResultCode.Done, status);

        // Models other than CollectorGPRS are saved encrypted; the copy is plain.
        byte[] expected = Bytes(header.WriteTo).Concat(Block(0x0100, 1, 2, 3)).Concat(Block(0x0200, 0xC1, 5)).ToArray();
        // The answer to the status query can come before the files are written.
        SpinWait.SpinUntil(() => Files(config.PathDownload).Any() && Files(config.PathDownloadCopy).Any(), 20000);
        string saved = Files(config.PathDownload).Single();
        Assert.True(ProtocolUtilities.DecryptFileInPlace(saved));
        Assert.Equal(expected, File.ReadAllBytes(saved));
        Assert.Equal(expected, File.ReadAllBytes(Files(config.PathDownloadCopy).Single()));
        // The first file's saved event carries the session's event code and the reader's serial.
        Assert.True(SpinWait.SpinUntil(() => { lock (events) return events.Any(d => d.GetStatus() == ReaderStatus.Saved); }, 5000));
        CollectorDevice done = events.First(d => d.GetStatus() == ReaderStatus.Saved);
        Assert.NotEqual(0, done.GetCode());
        Assert.Equal(header.GetSerial().ToString(), done.GetSerial().ToString());

        // After the end of transmission the server sends the program: header, data, status query.
        var received = new List<byte>();
        var ended = new ManualResetEvent(false);
        peer.OnDataBlock = data => IChannelControl.ResponseCode.Ok;
        peer.OnBlockRead = data => { received.AddRange(((DataBlock)data).Data); return IChannelControl.ResponseCode.Ok; };
        peer.OnStatusRequest = (out GprsCollector.ResultCode idle) => { idle = GprsCollector.ResultCode.Idle; return IChannelControl.ResponseCode.Ok; };
        peer.OnEndOfTransmission = () => { ended.Set(); return IChannelControl.ResponseCode.Ok; };
        Assert.True(peer.SendEndOfTransmission());
        peer.GetConnection().Delay(5000);
        peer.Start();
        Assert.True(ended.WaitOne(10000));
        Assert.Equal(program, received);
        Assert.False(File.Exists(programFile));
        peer.Stop();
    }

    [Fact]
    public void TwoCollectorsAtOnceGetSessionsOfTheirOwn_ABrokenFrameLosesOnlyItsOwn()
    {
        GprsCollector a = Peer(), b = Peer();
        var broken = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        broken.Connect(IPAddress.Loopback, port);
        Assert.True(a.WriteDataHeader(Header(GuardusModel.CollectorGPRS, 0xA1)));
        Assert.True(b.WriteDataHeader(Header(GuardusModel.CollectorGPRS, 0xB2)));
        byte[] header = Frame(0xBE, 0, Bytes(Header(GuardusModel.CollectorGPRS, 0xC3).WriteTo));
        header[3] ^= 0x01;
        broken.Send(header);
        broken.Close();
        Assert.True(a.WriteData(0x10, new byte[] { 0xAA, 1 }, 0, 2));
        Assert.True(b.WriteData(0x20, new byte[] { 0xBB }, 0, 1));
        Assert.True(a.WriteData(0x12, new byte[] { 0xAA, 2 }, 0, 2));
        var status = GprsCollector.ResultCode.Running;
        Assert.True(b.ReadStatus(5000, ref status));
        Assert.True(a.ReadStatus(5000, ref status));

        // CollectorGPRS downloads are plain files: header, then that collector's blocks only.
        var files = Files(config.PathDownload).Select(File.ReadAllBytes).OrderBy(f => f.Length).ToArray();
        Assert.Equal(2, files.Length);
        Assert.Equal(Block(0x20, 0xBB), files[0].Skip(files[0].Length - 5));
        Assert.Equal(Block(0x10, 0xAA, 1).Concat(Block(0x12, 0xAA, 2)), files[1].Skip(files[1].Length - 12));
        Assert.Equal(files[0].Length - 5, files[1].Length - 12);
    }

    // The content a GprsCollector request carries, framed as EndFrame frames it.
    static byte[] Frame(byte command, byte sequence, byte[] payload)
    {
        var buffer = new MessageBuffer();
        buffer.BeginFrame();
        buffer.Write(command);
        buffer.Write(sequence);
        buffer.Write(payload, payload.Length);
        buffer.EndFrame();
        return buffer.ReadAll();
    }

    static byte[] Unframe(IEnumerable<byte> received)
    {
        var buffer = new MessageBuffer();
        byte[] bytes = received.ToArray();
        buffer.ReplaceContent(bytes);
        buffer.SetByteCount(bytes.Length);
        return buffer.Validate() ? buffer.ReadRemaining() : null;
    }

    // Frame: 0xC0, content and complemented CRC16 (of FrameWriter, low byte first) with 0xC0, 0xC1
    // and 0xDB escaped as 0xDB, byte ^ 0x20, then 0xC1. A receiver takes the last 0xC0 before the
    // end and refuses a changed byte, a cut escape and a frame without start.
    [Fact]
    public void FrameRules_StartEscapesCrcEnd_BrokenFramesAreRefused()
    {
        byte[] content = { 0x90, 3, 0xC0, 0xC1, 0xDB, 7 };
        var crc = new CRC.CCRC16();
        crc.Reset(0);
        crc.Process(content, (ulong)content.Length);
        ushort check = (ushort)~crc.Result();
        var wire = new List<byte> { 0xC0 };
        foreach (byte b in content.Concat(new[] { (byte)check, (byte)(check >> 8) }))
            wire.AddRange(b == 0xC0 || b == 0xC1 || b == 0xDB ? new[] { (byte)0xDB, (byte)(b ^ 0x20) } : new[] { b });
        wire.Add(0xC1);
        byte[] frame = Frame(0x90, 3, content.Skip(2).ToArray());
        Assert.Equal(wire, frame);

        Assert.Equal(content, Unframe(new byte[] { 0xC0, 1, 0xC1, 2 }.Concat(frame)));
        for (int i = 1; i < frame.Length - 1; i++)
            Assert.Null(Unframe(frame.Select((b, n) => n == i ? (byte)(b ^ 0x04) : b)));
        Assert.Null(Unframe(new byte[] { 0xC0, 0x90, 3, 0xDB, 0xC1 }));
        Assert.Null(Unframe(frame.Skip(1)));
    }
}
