// Comm.dll download interfaces: the serial reader on a pty pair (socat) with a simulated reader on
// the other end, the collector drive (a folder the drive scan is pointed at), the M8000 link on the
// Connector stand-in.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using Xunit;
using App.Commands;
using App.Devices;
using App.Files;
using App.Hardware;
using App.Messages;
using App.Monitoring;
using App.Remote;
using App.Resources2;
using App.Settings;

public class DownloadInterfacesTests
{
    static string NewDir(string name)
    {
        // Six characters of a new Guid keep repeated runs from sharing a folder.
        string dir = Path.Combine(Path.GetTempPath(), "w13-" + name + "-" + Guid.NewGuid().ToString("N").Substring(0, 6));
        Directory.CreateDirectory(dir);
        return dir;
    }

    // A reader of the serial protocol behind a half-duplex line: every byte sent comes back as echo,
    // then the reader answers the command.
    class PipeReader
    {
        public byte[] Serial = { 0x81, 1, 2, 3, 4, 5, 6, 0x77 };
        public byte[] Memory = { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12 };
        public uint Clock = 1000000;
        public bool Mute;
        Process socat;
        FileStream input, output;

        public string Port;

        public PipeReader()
        {
            string dir = NewDir("pty");
            Port = Path.Combine(dir, "COM7");
            // Two linked ptys: Port is opened by the code under test, "reader" by this class.
            // "rawer" passes bytes through unchanged with no pty echo.
            socat = Process.Start(new ProcessStartInfo("socat", "pty,rawer,link=" + Port + " pty,rawer,link=" + dir + "/reader") { UseShellExecute = false });
            // Waits up to 5 s (50 × 100 ms) for socat to create the link.
            for (int i = 0; i < 50 && !File.Exists(dir + "/reader"); i++) Thread.Sleep(100);
            // A 1-byte buffer makes each byte go through at once, as a serial line would.
            input = new FileStream(dir + "/reader", FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1);
            output = new FileStream(dir + "/reader", FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1);
            // A background thread does not keep the test process alive.
            new Thread(Run) { IsBackground = true }.Start();
        }

        public void Stop() { socat.Kill(); }

        void Send(params byte[] b) { output.Write(b, 0, b.Length); output.Flush(); }

        void Run()
        {
            var cmd = new List<byte>();
            // The bytes per command, counting the command byte; any other command takes 2. 'S'
            // carries the clock in bytes 1 to 4.
            var sizes = new Dictionary<byte, int> { { (byte)'Y', 10 }, { (byte)'S', 6 }, { (byte)'N', 5 }, { 0x41, 1 }, { 0xE0, 2 } };
            try
            {
                for (int b; (b = input.ReadByte()) >= 0; )
                {
                    // Echo comes first, like on a half-duplex line, before the command is known to
                    // be complete.
                    Send((byte)b);
                    cmd.Add((byte)b);
                    int size;
                    if (!sizes.TryGetValue(cmd[0], out size)) size = 2;
                    if (cmd.Count < size) continue;
                    byte c = cmd[0];
                    var reply = new List<byte>();
                    if (c == 'X' || c == 'Y' || c == 'C') reply.AddRange(new byte[] { c, 0x0d });
                    else if (c == 'I') { reply.Add(c); reply.AddRange(Serial); reply.Add(0x0d); }
                    else if (c == 'D') reply.AddRange(new byte[] { c, (byte)(Memory.Length >> 8), (byte)Memory.Length, 0x0d });
                    else if (c == 'T') { reply.Add(c); reply.AddRange(BitConverter.GetBytes(Clock)); reply.Add(0x0d); }
                    else if (c == 'S') Clock = BitConverter.ToUInt32(cmd.ToArray(), 1);
                    else if (c == 0xE0) { reply.Add(0x41); reply.AddRange(Memory); reply.AddRange(new byte[] { 0, 0, 0x0d }); }
                    cmd.Clear();
                    if (!Mute && reply.Count > 0) Send(reply.ToArray());
                }
            }
            catch (Exception) { }
        }
    }

    [Fact]
    public void SerialInterface_OpensItsPort_AndItsThePipeStepFindsTheReader()
    {
        var reader = new PipeReader();
        try
        {
            var serial = new SerialInterface(reader.Port);
            Assert.True(serial.HasKey());
            Assert.True(serial.IsReady());
            Assert.Equal(DeviceKind.DownloadISerial, serial.Connection.Item.Kind);
            // The number comes from the port name COM7.
            Assert.Equal(7, serial.Connection.Item.NumericId);
            var found = new ManualResetEvent(false);
            serial.Connection.StateChanged += (s, e) => { if (((EventRelay)s).Item.Status == IRemoteDevice.StateConnected) found.Set(); };
            serial.Connection.Handshakes.Add(new HandshakeStep(Option.GuardusT, 650));
            // Longer than the 650 ms step, so the first step has had its chance to run.
            Thread.Sleep(800);
            Assert.False(found.WaitOne(0));
            serial.Connection.Handshakes.Add(new HandshakeStep(Option.ThePipe, 650));
            Assert.True(found.WaitOne(3000));
            Assert.Same(serial, serial.Connection.Source);
            Assert.True(serial.Closed());
            Assert.False(serial.IsReady());
            Assert.Equal(IRemoteDevice.StateOk, serial.Connection.Item.Status);
        }
        finally { reader.Stop(); }
    }

    [Fact]
    public void SerialReader_ParsesTheReplies_AndDownloadsTheMemory()
    {
        var pipe = new PipeReader();
        try
        {
            var port = new SerialInterface(pipe.Port);
            Assert.True(port.HasKey());
            var reader = (SerialReader)port.Info();
            Assert.True(reader.TrySelfTest(500));
            var serial = new DeviceSerial();
            Assert.True(reader.TryReadRecord(ref serial, 500));
            // Family byte first, then the six number bytes in reverse order, then the last byte:
            // 81 01..06 77 gives 81 06..01 77.
            Assert.Equal("8106050403020177", serial.ToString());
            // 'D' answers the count high byte first: 00 0C -> 12 bytes.
            Assert.Equal(12u, reader.Buffer());
            byte[] data = null;
            int length;
            Assert.True(reader.TryReadBlob(ref data, out length, 500));
            Assert.Equal(pipe.Memory, data);
            DateTime time = DateTime.MinValue;
            Assert.True(reader.TryReadDate(ref time, 500));
            Assert.Equal(TimeConverter.ToDateTime(1000000), time);
            var now = new DateTime(2024, 5, 6, 7, 8, 9);
            Assert.True(reader.TrySetTimestamp(now, Flag.None, 500));
            // 'S' gets no reply, so the thread needs time to store the clock before it is read.
            Thread.Sleep(300);
            Assert.Equal(TimeConverter.ToUInt32(now), pipe.Clock);
            pipe.Mute = true;
            Assert.False(reader.TrySelfTest(300));
            Assert.False(reader.TryReadRecord(ref serial, 300));
            port.Closed();
        }
        finally { pipe.Stop(); }
    }

    // The collector drive as DownloadManager starts it, with its handshake step and registrar.
    static UsbKeyDevice Collector(List<CollectorDevice> journals, ManualResetEvent done)
    {
        var device = new UsbKeyDevice();
        Assert.True(device.HasKey());
        device.Connection.Handshakes.Add(new HandshakeStep(Option.GuardusG, 650));
        device.Connection.StateChanged += (s, e) =>
        {
            var registrar = new CollectorRegistrar();
            // The registrar's first value is the collector's journal.
            registrar.Completed += (r, v) => { journals.Add((CollectorDevice)((ValueEventArgs)v).Values[0]); done.Set(); };
            registrar.Register((UsbKeyDevice)((EventRelay)s).Source);
        };
        return device;
    }

    [Fact]
    public void CollectorDrive_OnlyWithItsMarkerFile_AndItsDownloadGoesByLicence()
    {
        // Only E gets the marker file; F has data but no marker.
        string root = NewDir("drives"), drive = Path.Combine(root, "E") + "/", stick = Path.Combine(root, "F") + "/";
        Directory.CreateDirectory(drive);
        Directory.CreateDirectory(stick);
        File.WriteAllText(drive + StringTable.Jn(), "[Collector]\nId=1\n");
        File.WriteAllText(drive + "a.dat", "a");
        File.WriteAllText(stick + "b.dat", "b");
        var config = App.Monitoring.AppContext.Get().CommCenter;
        config.PathDownload = Path.Combine(root, "Down");
        var journals = new List<CollectorDevice>();
        var done = new ManualResetEvent(false);
        string section = StringTable.fF() + "\\W13";
        // Removed first, so the run starts with no licence.
        Registry.LocalMachine.DeleteSubKeyTree(StringTable.fF(), false);
        try
        {
            Environment.SetEnvironmentVariable("COMM_COLLECTOR_DRIVES", stick);
            var device = Collector(journals, done);
            // Only the unmarked drive is scanned, so nothing is downloaded and its file stays.
            Assert.False(done.WaitOne(1500));
            Assert.True(File.Exists(stick + "b.dat"));
            device.Closed();

            // No licence in the registry: the download goes to PathUnlicenced.
            Environment.SetEnvironmentVariable("COMM_COLLECTOR_DRIVES", stick + Path.PathSeparator + drive);
            device = Collector(journals, done);
            Assert.True(done.WaitOne(3000));
            Assert.True(File.Exists(Path.Combine(config.PathUnlicenced, "a.dat")));
            Assert.Equal(ReaderStatus.Finished, journals[0].GetStatus());
            Assert.Equal(DeviceKind.CollectorUSB, journals[0].GetKind());
            device.Closed();

            // 00BC614E is 12345678, the serial number asserted below.
            Registry.LocalMachine.CreateSubKey(section).SetValue(StringTable.mO(), "00BC614E");
            File.WriteAllText(drive + "c.dat", "c");
            // Still set from the previous download.
            done.Reset();
            device = Collector(journals, done);
            Assert.True(done.WaitOne(3000));
            Assert.True(File.Exists(Path.Combine(config.PathDownload, "c.dat")));
            Assert.True(File.Exists(drive + StringTable.Jn()));
            Assert.Equal(0x45, journals[1].GetSerial().GetFamily());
            Assert.Equal(12345678ul, journals[1].GetSerial().GetSerialNumber());
            device.Closed();
        }
        finally
        {
            Environment.SetEnvironmentVariable("COMM_COLLECTOR_DRIVES", null);
            Registry.LocalMachine.DeleteSubKeyTree(StringTable.fF(), false);
        }
    }

    [Fact]
    public void M8000Link_DownloadsTheReaderIntoAnArchive_AndSetsItsClock()
    {
        var config = App.Monitoring.AppContext.Get().CommCenter;
        config.PathDownload = NewDir("m8000");
        config.SetGuardusClock = true;
        Connector.Device = new Connector.Reader();
        // FrameWriter.Write(string) needs the hidden encoding name: with the StringTable stand-in an
        // archive holding records can't be written, so this reader holds none.
        Connector.Device.Records.Clear();
        CollectorDevice journal = default(CollectorDevice);
        var done = new ManualResetEvent(false);
        var link = new M8000Link();
        Assert.True(link.Start((s, e) =>
        {
            object o = ((ValueEventArgs)e).Values[0];
            // Idle notifications are skipped; the first other status ends the wait.
            if (o is CollectorDevice && ((CollectorDevice)o).GetStatus() != ReaderStatus.Idle) { journal = (CollectorDevice)o; done.Set(); }
        }));
        try
        {
            Assert.True(done.WaitOne(5000));
            Assert.Equal(ReaderStatus.Finished, journal.GetStatus());
            string file = Path.Combine(config.PathDownload, journal.GetEndpointName());
            // The archive is decrypted in place before it can be loaded.
            Assert.True(ProtocolUtilities.DecryptFileInPlace(file));
            var archive = new ArchiveEntry();
            Assert.True(archive.TryLoadFile(file));
            Assert.Equal("2400000012345678", archive.GetHeader().GetSerial().ToString());
            // The clock is set after the download is reported, so this polls for up to 2 s.
            for (int i = 0; i < 20 && Connector.Device.Offset != TimeSpan.Zero; i++) Thread.Sleep(100);
            Assert.Equal(TimeSpan.Zero, Connector.Device.Offset);
        }
        finally { link.Reconnect(); }
    }
}
