using System;
using System.Collections.Generic;
using System.Diagnostics;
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
using App.Protocol;
using App.Remote;
using App.Settings;
using App.Usb;

// Comm.exe as a user runs it, from the install of tests/run.sh: Config.XML saved through
// CApplicationConfig (free ports on 127.0.0.1, folders of its own, the USB interface on the DLiUSB
// stand-in, the collector-net and network listeners), Guardian.exe started on it, which starts
// Comm.exe; then the clients of each protocol type, a GPRS
// collector peer and a file sender drive it. Both run with a temp folder of their own (the mutex
// file), so a service base held by this process does not count. Tests in name order; the last
// one stops Comm.exe.
[TestCaseOrderer("ServiceBaseTests+ByName", "Tests")]
public class CommServiceTests : IClassFixture<CommServiceTests.Install>
{
    public class Install : IDisposable
    {
        public readonly string Root = Path.Combine(Path.GetTempPath(), "comm" + Guid.NewGuid().ToString("N"));
        public readonly int Port = FreePort(), CollectorPort = FreePort(), NetPort = FreePort();
        public readonly ApplicationConfig.CConfigCommCenter Config;
        public readonly Process Guardian;
        public readonly List<string> Lines = new List<string>();
        readonly ApplicationConfig.CApplicationConfig before = new ApplicationConfig.CApplicationConfig().Load();

        public Install()
        {
            var config = new ApplicationConfig.CApplicationConfig().Load();
            config.ProgramSchedule.Active = config.CreateReport.Active = config.FileServer.Active = config.ImportDownload.Active = config.Deployer.Active = config.RealTimePatrol.Active = config.ConvertDownloadUpload.Active = config.FileClient.Active = false;
            config.Guardian.StopAndStartProcessWhenConfigChanged = false;
            config.Guardian.TimeVerifyProcess = 3;
            Config = config.CommCenter;
            Config.Active = Config.AutoStart = Config.DownloadCollectorNetEnabled = Config.DownloadNetEnabled = Config.DownloadUSBEnabled = Config.EnableHandshakeGuardusG = true;
            Config.DownloadSerialEnabled = Config.DownloadUSBCableEnabled = Config.DownloadCollectorEnabled = Config.DownloadGPSEnabled = Config.DownloadActiveGuardEnabled = Config.DownloadM8000Enabled = Config.MakeDownloadCopy = false;
            Config.ServerProcessPort = Port;
            Config.DownloadCollectorNetPort = CollectorPort;
            Config.DownloadNetPort = NetPort;
            Config.PathDownload = Directory.CreateDirectory(Path.Combine(Root, "down")).FullName;
            Config.PathProgram = Directory.CreateDirectory(Path.Combine(Root, "program")).FullName;
            Config.Path = Path.Combine(CustomFunction.CCustomFunction.GetInstallationPath(), "Comm", "Comm.EXE");
            Directory.CreateDirectory(Path.Combine(Root, "tmp"));
            config.Save();
            Guardian = Start(Path.Combine(CustomFunction.CCustomFunction.GetInstallationPath(), "Guardian", "Guardian.exe"));
            Guardian.OutputDataReceived += (s, e) => { lock (Lines) Lines.Add(e.Data); };
            Guardian.BeginOutputReadLine();
            // Comm.exe's control server listens from its first tick (5 s).
            Assert.True(SpinWait.SpinUntil(() => Connects(Port), 30000));
        }

        // Standard input stays open until Dispose: its end is a stop request.
        public Process Start(string program)
        {
            var info = new ProcessStartInfo("mono", "\"" + program + "\"") { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
            info.EnvironmentVariables["TMPDIR"] = Path.Combine(Root, "tmp");
            info.EnvironmentVariables["DLIUSB_DEVICE"] = "20090302";
            info.EnvironmentVariables["DLIUSB_READER"] = "2C00000000C0DE";
            return Process.Start(info);
        }

        public bool Logged(string line) { lock (Lines) return Lines.Any(l => l != null && l.EndsWith(line)); }

        public void Dispose()
        {
            Guardian.StandardInput.Close();
            if (!Guardian.WaitForExit(15000)) Guardian.Kill();
            SpinWait.SpinUntil(() => !Connects(Port), 15000);
            try { Directory.Delete(Root, true); } catch (IOException) { }
            before.Save();
        }
    }

    static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    static bool Connects(int port)
    {
        try { new TcpClient("127.0.0.1", port).Close(); return true; } catch (SocketException) { return false; }
    }

    // The records a Session client is handed.
    class Events : Session.IRequestHandler
    {
        public readonly List<object> Items = new List<object>();
        ErrorCode Add(object item) { lock (Items) Items.Add(item); return ErrorCode.None; }
        public T[] Of<T>() { lock (Items) return Items.OfType<T>().ToArray(); }
        public ErrorCode Dispatch(object s, Message<ItemRecord> m) { return Add(m.Items[0]); }
        public ErrorCode Dispatch(object s, Message<ProgressTracker> m) { return Add(m.Items[0]); }
        public ErrorCode Dispatch(object s, Message<LogEntry> m) { return Add(m.Items[0]); }
        public ErrorCode Dispatch(object s, Message<PayloadAx> m) { return Add(m.Items[0]); }
        public ErrorCode Dispatch(object s, Message<StateRecord> m) { return Add(m.Items[0]); }
        public ErrorCode Dispatch(object s, Message<CollectorDevice> m) { return Add(m.Items[0]); }
        public ErrorCode Dispatch(object s, Message<CommandRecord> m) { return Add(m.Items[0]); }
        public ErrorCode Dispatch(object s, Message<SettingsRecord> m) { return Add(m.Items[0]); }
        public ErrorCode Dispatch(object s, Message<BatteryLevel> m) { return Add(m.Items[0]); }
        public ErrorCode Dispatch(object s, Message<DataHeader> m) { return Add(m.Items[0]); }
        public ErrorCode Dispatch(object s, Message<SettingsBlock> m) { return Add(m.Items[0]); }
        public void HandleSessionChanged(object terminal) { }
        public void HandleSessionClosed(object terminal) { }
    }

    // A peer of the upload: answers Send (201) with success and keeps the record's codes.
    class Receiver : Connection
    {
        public readonly List<ushort> Codes = new List<ushort>();
        public override bool ProcessCommand()
        {
            if (CommandCode != 201) return base.ProcessCommand();
            lock (Codes) Codes.AddRange(new[] { ReadUInt16(), ReadUInt16(), ReadUInt16() });
            SetResultCode(0);
            SendReply();
            return true;
        }
    }

    readonly Install comm;

    public CommServiceTests(Install comm) { this.comm = comm; }

    T Client<T>(T connection, int port) where T : Connection
    {
        var link = new RemoteEndpoint(IPAddress.Loopback, port);
        link.Delay(10000);
        Assert.True(link.HasKey());
        connection.SetConnection(link);
        Assert.True(connection.Login(1, 1, 0));
        return connection;
    }

    static string[] Files(string folder, string content)
    {
        return Directory.GetFiles(folder).Where(f => { try { return File.ReadAllBytes(f).Length > 0 && (content == null || File.ReadAllText(f).Contains(content)); } catch (IOException) { return false; } }).ToArray();
    }

    // Comm's mutex name is a hidden string: under the StringTable stand-in it is not the one
    // Guardian checks, so Guardian finds the comm center inactive and starts it on each pass.
    [Fact]
    public void A_GuardianStartsComm_ASecondCommIsRefused()
    {
        Assert.True(SpinWait.SpinUntil(() => comm.Logged("CommCenter(10) Log Started(2)"), 20000));
        Assert.True(comm.Logged("CommCenter(10) Log Inactive(9)"));
        var second = comm.Start(comm.Config.Path);
        Assert.True(second.WaitForExit(20000));
        Assert.Equal(1, second.ExitCode);
        Assert.True(Connects(comm.Port));
    }

    [Fact]
    public void B_SessionClientSeesTheInterfaces_AndTheProgressOfDownloadsSavedUnderPathDownload()
    {
        var events = new Events();
        var session = Client(new Session(events), comm.Port);
        Assert.True(session.Synchronize());
        Assert.True(((Connection)session).Start());
        Assert.True(SpinWait.SpinUntil(() => new[] { DeviceKind.CollectorGPRSv2, DeviceKind.Internet, DeviceKind.DownloadIUSB }.All(k => events.Of<ItemRecord>().Any(i => ProtocolUtilities.NormalizeConnectionType(i.Kind) == k)), 10000));

        // A GPRS collector sends its header and a block; the status query saves them.
        var header = new DataHeader();
        header.SetModel(GuardusModel.CollectorGPRS);
        header.SetSerial((DeviceSerial)new byte[] { 0x81, 0x15, 2, 3, 4, 5, 6, 0x5A });
        var peer = new GprsCollector(new RemoteEndpoint(IPAddress.Loopback, comm.CollectorPort));
        Assert.True(peer.GetConnection().HasKey());
        Assert.True(peer.WriteDataHeader(header));
        Assert.True(peer.WriteData(0x0100, System.Text.Encoding.ASCII.GetBytes("gprs data"), 0, 9));
        var status = GprsCollector.ResultCode.Running;
        Assert.True(peer.ReadStatus(5000, ref status));
        string gprs = Path.GetFileName(Files(comm.Config.PathDownload, "gprs data").Single());
        peer.GetConnection().Closed();

        // A reader on the network sends a file (FTP protocol type: create, write, close).
        var sender = Client(new Connection { JobType = Sequence.Header }, comm.NetPort);
        sender.ResetBuffer();
        sender.Write("net.dat");
        Assert.True(sender.SendCommand(101));
        sender.ResetBuffer();
        sender.Write(System.Text.Encoding.ASCII.GetBytes("net data"), 8);
        Assert.True(sender.SendCommand(102));
        sender.ResetBuffer();
        Assert.True(sender.SendCommand(103) && sender.GetResultCode() == 0);
        string net = Path.GetFileName(Files(comm.Config.PathDownload, "net data").Single());

        // The session is told of the progress and of each file saved.
        Assert.True(SpinWait.SpinUntil(() => events.Of<CollectorDevice>().Any(d => d.GetStatus() == ReaderStatus.Saved && d.GetMessage() == gprs), 10000));
        Assert.True(SpinWait.SpinUntil(() => events.Of<CollectorDevice>().Any(d => d.GetKind() == DeviceKind.Internet && d.GetStatus() == ReaderStatus.Finished && d.GetEndpointName() == net), 10000));
        Assert.Contains(events.Of<ProgressTracker>(), p => p.Kind == DeviceKind.CollectorGPRSv2 && p.Current > 0);
        session.GetConnection().Closed();
    }

    // The first comm-center client borrows the USB interface, reads the header of the reader on
    // it and gives it back; the reader's download is already under PathDownload.
    [Fact]
    public void C_LiveClientBorrowsTheUsbInterface_ReadsItsReader_AndGivesItBack()
    {
        var live = Client(new DownloadSession(), comm.Port);
        Assert.False(live.RequestConnect(DeviceKind.CollectorUSB));
        Assert.True(SpinWait.SpinUntil(() => live.RequestConnect(DeviceKind.DownloadIUSB), 5000));
        var header = new DataHeader();
        Assert.True(live.RequestReadCard(ref header));
        Assert.Equal("2C00000000C0DE", BitConverter.ToString((byte[])header.GetSerial(), 0, 7).Replace("-", ""));
        Assert.True(live.RequestCurrentId());
        Assert.Contains(Directory.GetFiles(comm.Config.PathDownload), f => new FileInfo(f).Length > 32760);
        live.GetConnection().Closed();
    }

    // Its header names the host and port; it is removed once sent, and kept while that fails. The
    // update check (SendRaw) removes a matching update file and answers UpToDate for a matching
    // program file. The patterns are the StringTable stand-in's names.
    [Fact]
    public void D_ProgramFileIsUploadedToTheHostAndPortItNames_AndRemoved_TheUpdateCheckFindsItsMatch()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var receiver = new Receiver();
        new Thread(() => { var link = new RemoteEndpoint(listener.AcceptSocket()); link.Delay(10000); receiver.SetConnection(link); receiver.Start(); }) { IsBackground = true }.Start();
        Func<string, int, string> write = (name, port) =>
        {
            var record = new FileRecord();
            record.SetEnterpriseCode(7);
            record.SetReaderCode(8);
            record.SetServerCode(9);
            record.SetHost("127.0.0.1");
            record.SetPort((ushort)port);
            var writer = new FrameWriter();
            record.WriteTo(writer);
            writer.Write(new byte[] { 1, 2, 3 }, 3);
            File.WriteAllBytes(Path.Combine(comm.Config.PathProgram, name), writer.ToArray());
            return Path.Combine(comm.Config.PathProgram, name);
        };
        string file = write("UploadFilePattern", ((IPEndPoint)listener.LocalEndpoint).Port);
        Assert.True(SpinWait.SpinUntil(() => !File.Exists(file), 15000));
        Assert.True(SpinWait.SpinUntil(() => { lock (receiver.Codes) return receiver.Codes.SequenceEqual(new ushort[] { 7, 8, 9 }); }, 5000));
        listener.Stop();

        write("UploadFilePattern", FreePort());
        string update = write("UpdateFilePattern", 0);
        write("ProgramFilePattern", 0);
        var check = Client(new Connection { JobType = Sequence.Live }, comm.Port);
        check.ResetBuffer();
        foreach (ushort code in new ushort[] { 7, 8, 9 }) check.Write(code);
        check.Write(0u);
        check.Write(0u);
        Assert.True(check.SendCommand(202));
        Assert.Equal((byte)DownloadSession.DownloadStatus.UpToDate, check.GetResultCode());
        Assert.False(File.Exists(update));
        Thread.Sleep(6000);
        Assert.True(File.Exists(file));
        File.Delete(file);
    }

    // Last: Stop, as Guardian sends it, ends Comm.exe: its mutex file is free.
    [Fact]
    public void E_StopEndsComm()
    {
        string mutex = Path.Combine(comm.Root, "tmp", App.Resources2.StringTable.GetString50() + App.Resources2.StringTable.ServiceTitle());
        Func<bool> held = () => { try { using (var f = new FileStream(mutex, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite)) f.Lock(0, 1); return false; } catch (IOException) { return true; } };
        Assert.True(held());
        var client = new ClientCommand.CClientCommand("127.0.0.1", comm.Port);
        Assert.True(client.Open());
        Assert.True(client.SendPing());
        client.SendStop();
        client.Close();
        Assert.True(SpinWait.SpinUntil(() => !held(), 15000));
    }
}
