/*
 * Runs one MonitorServiceBase for the whole class on a free loopback port, and talks to it through
 * the library's own clients and through hand-built frames. The Service fixture starts the service
 * and waits until its port accepts connections; TryRegisterTask turns live clients into
 * DownloadSessions bound to the stub Host, and Push feeds records into the service's event stream.
 * Frame, Crc, Pair and Exchange let the frame tests send raw bytes to a bare Connection and read
 * its reply, while Client logs a client in to the running service. Session tests count sessions
 * from a baseline because earlier tests may leave their own behind.
 */
using System;
using System.Collections.Generic;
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
using Status = App.Remote.DownloadSession.DownloadStatus;
using DataTransferProtocol;

// Comm.dll service base: the control protocol's frames as Connection speaks them, against
// 003's CDataTransferProtocol (the client side of Guardian) and raw frames; a MonitorServiceBase
// driven as DownloadManager drives it, its control server on 127.0.0.1, and the clients of each
// protocol type: 003's CClientCommand (control), Session (event stream), DownloadSession
// (comm-center commands). The service exists once per process (its mutex), so the tests run in
// name order and the last one stops it.
[TestCaseOrderer("ServiceBaseTests+ByName", "Tests")]
public class ServiceBaseTests : IClassFixture<ServiceBaseTests.Service>
{
    /// <summary>
    /// Sorts test cases by method name with the default string order, so the stop test, whose name
    /// starts with The, runs after the two Session tests and comes last.
    /// </summary>
    public class ByName : Xunit.Sdk.ITestCaseOrderer
    {
        public IEnumerable<T> OrderTestCases<T>(IEnumerable<T> cases) where T : Xunit.Abstractions.ITestCase
        {
            return cases.OrderBy(c => c.TestMethod.Method.Name);
        }
    }

    // As DownloadManager: its port, a live (comm-center) client becomes a DownloadSession on Host.
    public class Service : MonitorServiceBase, IDisposable
    {
        public readonly int Port;
        public readonly Host Host = new Host();
        public readonly List<Connection> Registered = new List<Connection>();

        public Service() : base("Comm", ConnectionMode.Direct)
        {
            // Binding to port 0 lets the system pick a free port; it is released at once and the
            // number kept for the service and every client here.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // Start2 must succeed; a failing assertion here fails the fixture and with it every
            // test in the class.
            Assert.True(Start2());
            // The monitor thread's first tick (5 s) starts the server.
            Assert.True(SpinWait.SpinUntil(() => { try { new TcpClient("127.0.0.1", Port).Close(); return true; } catch { return false; } }, 15000));
        }

        public override int CurrentId { get { return Port; } }

        /// <summary>
        /// A live client's link is moved into a new DownloadSession on Host and that session is
        /// started; the ref parameter hands the replacement back to the caller. Every connection,
        /// replaced or not, is recorded and accepted.
        /// </summary>
        public override bool TryRegisterTask(ref Connection conn)
        {
            if (conn.JobType == Sequence.Live)
            {
                CommandPacket link = conn.GetConnection();
                conn = new DownloadSession(Host);
                conn.SetConnection(link);
                conn.Start();
            }
            // Locked because Dispose reads the same list.
            lock (Registered) Registered.Add(conn);
            return true;
        }

        protected override string LocalizeText(string text) { return text; }

        /// <summary>
        /// Pushed records reach connected Session clients through this event, as the session tests
        /// check.
        /// </summary>
        public void Push(IPacketComparable item, ushort tag) { RaisePayloadEvent(item, tag); }

        /// <summary>
        /// Counts Session tasks while holding the ActiveTasks lock; the session tests wait for this
        /// to rise above a baseline.
        /// </summary>
        public int Sessions() { lock (ActiveTasks) return ActiveTasks.Count(t => t is Session); }

        public void Dispose()
        {
            // Stops the service, then each registered Session; an error from one session is
            // swallowed so the rest still stop.
            Stop();
            lock (Registered) foreach (var session in Registered.OfType<Session>()) try { session.Stop(); } catch { }
        }
    }

    public class Host : DownloadSession.IDownloadSessionHost
    {
        public DeviceKind Kind;
        /// <summary>
        /// Records the requested kind but answers CM_NOT_FOUND, so RequestConnect fails while the
        /// test can still see the request arrived.
        /// </summary>
        public Status Connect(DeviceKind kind) { Kind = kind; return Status.CM_NOT_FOUND; }
        /// <summary>
        /// The only call here that succeeds, reporting the device as present; the rest answer
        /// CM_INVALID with zero or false outputs.
        /// </summary>
        public Status IsPresent(out bool value) { value = true; return Status.CM_SUCCESS; }
        public Status CurrentId() { return Status.CM_INVALID; }
        public Status Start2() { return Status.CM_INVALID; }
        public Status Standby(uint value) { return Status.CM_INVALID; }
        public Status Stop() { return Status.CM_INVALID; }
        public Status Authenticate(RequestHeader header) { return Status.CM_INVALID; }
        public Status GetActiveTasks() { return Status.CM_INVALID; }
        public Status Database() { return Status.CM_INVALID; }
        public Status IsRunning() { return Status.CM_INVALID; }
        public Status Transmit(Reserved value) { return Status.CM_INVALID; }
        public Status ListFiles(ref List<DownloadSession.SessionItem> items) { return Status.CM_INVALID; }
        public Status StopEvent() { return Status.CM_INVALID; }
        public Status BuildMutexSecurity() { return Status.CM_INVALID; }
        public Status Identify() { return Status.CM_INVALID; }
        public Status ReadCard(ref DataHeader header) { return Status.CM_INVALID; }
        public Status Send(FileRecord record) { return Status.CM_INVALID; }
        public Status SendRaw(FileRecord record) { return Status.CM_INVALID; }
        public Status IsReady(out bool value) { value = false; return Status.CM_INVALID; }
        public Status TryCheckPin(string pin, out bool value) { value = false; return Status.CM_INVALID; }
        public Status LocalizeText(string text) { return Status.CM_INVALID; }
        public Status Unlock() { return Status.CM_INVALID; }
        public Status ReadCounter(out ushort value) { value = 0; return Status.CM_INVALID; }
        public Status ReadStatusWord(out ushort value) { value = 0; return Status.CM_INVALID; }
        public Status ReadFlags() { return Status.CM_INVALID; }
        public void HandleSessionChanged(object terminal) { }
        public void HandleSessionClosed(object terminal) { }
    }

    // The records a Session client is handed, in arrival order; the first Refuse of them are
    // answered with an error instead.
    class Events : Session.IRequestHandler
    {
        public readonly List<object> Items = new List<object>();
        public int Refuse;
        /// <summary>
        /// While Refuse is positive, each item is refused and Refuse counts down with nothing kept;
        /// after that, items are stored. The Items lock also guards Refuse, and the tests read both
        /// under it.
        /// </summary>
        ErrorCode Add(object item) { lock (Items) { if (Refuse > 0) { Refuse--; return ErrorCode.Unknown; } Items.Add(item); } return ErrorCode.None; }
        /// <summary>
        /// Each Dispatch keeps only the first item of its message.
        /// </summary>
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

    readonly Service service;

    public ServiceBaseTests(Service service) { this.service = service; }

    /// <summary>
    /// Connects to the service on loopback with a 5 s delay setting, asserts the endpoint holds a
    /// key, then logs in with the fixed arguments 1, 1, 0.
    /// </summary>
    T Client<T>(T connection) where T : Connection
    {
        var link = new RemoteEndpoint(IPAddress.Loopback, service.Port);
        link.Delay(5000);
        Assert.True(link.HasKey());
        connection.SetConnection(link);
        Assert.True(connection.Login(1, 1, 0));
        return connection;
    }

    // A frame as CDataTransferProtocol builds it: header, data, CRC16 of both (big-endian).
    static byte[] Frame(byte version, byte control, byte type, ushort command, int length, int crcError)
    {
        // Bytes: version, control, type, command high then low, two fixed bytes, length high then
        // low, and a zero at index 9, where a reply carries its status.
        var frame = new List<byte> { version, control, type, (byte)(command >> 8), (byte)command, 1, 7, (byte)(length >> 8), (byte)length, 0 };
        // Above 1024 no data is added, so the size check sees only the length field and no
        // oversized body is sent.
        frame.AddRange(new byte[length > 1024 ? 0 : length]);
        // crcError is added to the computed CRC: 0 keeps it right, and any other value makes it
        // wrong.
        ushort crc = (ushort)(Crc(frame.ToArray(), frame.Count) + crcError);
        frame.Add((byte)(crc >> 8));
        frame.Add((byte)crc);
        return frame.ToArray();
    }

    static ushort Crc(byte[] data, int count)
    {
        var crc = new CRC.CCRC16();
        // Starts from seed 0; Result returns the CRC over the first count bytes.
        crc.Reset(0);
        crc.Process(data, (ulong)count);
        return crc.Result();
    }

    // A client socket and the server's Connection on its accepted end, as the service sets it up.
    static Connection Pair(out Socket client)
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        client.Connect((IPEndPoint)listener.LocalEndpoint);
        // The receive timeout makes a missing reply fail the test instead of hanging it.
        client.ReceiveTimeout = 5000;
        var link = new RemoteEndpoint();
        link.SetSocket(listener.AcceptSocket());
        // Only one connection is needed, so the listener stops right after accepting it.
        listener.Stop();
        link.Delay(2000);
        var server = new Connection();
        server.SetConnection(link);
        return server;
    }

    // Sends a frame to the server, lets it read (and answer) it, and returns its reply frame.
    static byte[] Exchange(byte[] frame, out ProtocolError error)
    {
        Socket client;
        Connection server = Pair(out client);
        client.Send(frame);
        // Only a frame that Receive accepts is processed; the error is read either way.
        if (server.Receive()) server.ProcessCommand();
        error = server.Error;
        var reply = new byte[10];
        // A socket read can return fewer bytes than asked, so the 10-byte header is read in a
        // loop.
        for (int n = 0; n < 10; ) n += client.Receive(reply, n, 10 - n, SocketFlags.None);
        // The reply is 12 bytes plus the data length from bytes 7 and 8: the 10-byte header, the
        // data and a 2-byte CRC, so a length of 1 gives 13 bytes.
        Array.Resize(ref reply, 12 + (reply[7] << 8 | reply[8]));
        for (int n = 10; n < reply.Length; ) n += client.Receive(reply, n, reply.Length - n, SocketFlags.None);
        // Every reply must end with a correct big-endian CRC over everything before it.
        Assert.Equal(Crc(reply, reply.Length - 2), reply[reply.Length - 2] << 8 | reply[reply.Length - 1]);
        client.Close();
        return reply;
    }

    [Fact]
    public void FramesOf003AndOfConnectionAgreeByteForByte()
    {
        Socket client;
        Connection server = Pair(out client);
        // The client side is 003's protocol object over the test socket, so its frames meet
        // Connection's parser.
        var protocol = new CDataTransferProtocol { Connection = new SocketChannel { Socket = client } };
        protocol.MakeHeader();
        protocol.ProtocolTypeToSend = CProtocolType.InterfaceControl;
        protocol.MakeBuffer.AddWord(0x0102);
        protocol.MakeBuffer.AddDWord(0x03040506);
        protocol.MakeBuffer.AddDWord(0x0708090A);
        // Sends an Authentic request carrying one word and two double words.
        protocol.Send(CGenericCommand.Authentic, CDataTransferProtocol.REQUEST);

        Assert.True(server.Receive());
        Assert.Equal(Sequence.ActionRequest, server.JobType);
        Assert.Equal(CGenericCommand.Authentic, server.CommandCode);
        // The server reads the three values back in the order they were written.
        Assert.Equal(new object[] { (ushort)0x0102, 0x03040506u, 0x0708090Au }, new object[] { server.ReadUInt16(), server.ReadUInt32(), server.ReadUInt32() });
        // ProcessCommand answers, and the protocol object reads that reply as OK for the same
        // command.
        Assert.True(server.ProcessCommand());
        Assert.True(protocol.Receive());
        Assert.Equal(CGenericCommand.Authentic, protocol.Command);
        Assert.Equal(CDTPStatus.OK, protocol.StatusProtocol);
        client.Close();
    }

    // The CRC is checked only when the control byte says it is there; length, protocol version
    // and command are checked; a refused frame is answered with its error as the status.
    [Fact]
    public void FrameRules_BadCrcIsRefused_NoCrcFlagIsAccepted_LengthVersionAndCommandAreChecked()
    {
        ProtocolError error;
        // Control 2 asks for a CRC check and the CRC is off by 1, so the reply has data length 0
        // and CrcError in byte 9.
        Assert.Equal(new byte[] { 1, 3, 3, 0, 3, 1, 7, 0, 0, (byte)ProtocolError.CrcError }, Exchange(Frame(1, 2, 3, 3, 10, 1), out error).Take(10));
        Assert.Equal(ProtocolError.CrcError, error);
        // Control 0 skips the check, so a CRC off by 99 passes; the reply carries length 1, status
        // 0 and one data byte 0.
        Assert.Equal(new byte[] { 1, 3, 3, 0, 3, 1, 7, 0, 1, 0, 0 }, Exchange(Frame(1, 0, 3, 3, 10, 99), out error).Take(11));
        // A length of 1025 exceeds 1024, and version 2 and command 77 are each refused with their
        // own status.
        Assert.Equal((byte)ProtocolError.InvalidDataSize, Exchange(Frame(1, 2, 3, 3, 1025, 0), out error)[9]);
        Assert.Equal((byte)ProtocolError.InvalidVersion, Exchange(Frame(2, 2, 3, 3, 10, 0), out error)[9]);
        Assert.Equal((byte)ProtocolError.InvalidCommand, Exchange(Frame(1, 2, 3, 77, 10, 0), out error)[9]);
    }

    [Fact]
    public void DownloadSessionRequestGetsItsHostsAnswer()
    {
        // Only the live path of TryRegisterTask reaches Host, so this client must arrive as a live
        // job and be wrapped into a DownloadSession.
        var client = Client(new DownloadSession());
        bool present;
        Assert.True(client.RequestIsPresent(out present));
        Assert.True(present);
        // Host answers Connect with CM_NOT_FOUND, so the request fails, yet Host has recorded the
        // kind it was sent.
        Assert.False(client.RequestConnect(DeviceKind.CollectorUSB));
        Assert.Equal(DeviceKind.CollectorUSB, service.Host.Kind);
        client.GetConnection().Closed();
    }

    [Fact]
    public void SecondServiceInTheProcessIsRefused()
    {
        // A second instance in the same process must throw; Assert.Throws requires the exact
        // Exception type, not a subclass.
        Assert.Throws<Exception>(() => new Service());
    }

    [Fact]
    public void SessionClientReceivesThePushedRecordsEqual()
    {
        // Sessions of earlier tests may still be counted, so the wait is for one more than this
        // baseline.
        int sessions = service.Sessions();
        var events = new Events();
        var client = Client(new Session(events));
        Assert.True(SpinWait.SpinUntil(() => service.Sessions() > sessions, 5000));
        // The session is registered before Synchronize and Start begin its event stream.
        Assert.True(client.Synchronize());
        Assert.True(((Connection)client).Start());

        var item = new ItemRecord { Kind = DeviceKind.CollectorUSB, Name = "USB3", Status = IRemoteDevice.StateConnected, Enabled = true, Description = "collector" };
        var tracker = new ProgressTracker(DeviceKind.DownloadIUSB) { Name = "COM4", Status = IRemoteDevice.StateReceiving, Code = 9 };
        tracker.Percent = 40;
        var serial = (DeviceSerial)new byte[] { 0x02, 0x1C, 0xB8, 0x01, 0x00, 0x00, 0x00, 0xA2 };
        var entry = new LogEntry { Kind = DeviceKind.RemoteI, Name = "COM1", Timestamp = new DateTime(2024, 5, 6, 7, 8, 9), Category = Signal.Success, Payload = serial, Duration = TimeSpan.FromMilliseconds(1500), Note = "done" };
        // Three record types are pushed with tags 1 to 3, and their arrival is awaited for up to
        // 15 s.
        service.Push(item, 1);
        service.Push(tracker, 2);
        service.Push(entry, 3);

        Assert.True(SpinWait.SpinUntil(() => { lock (events.Items) return events.Items.Count == 3; }, 15000));
        Assert.Equal(item, events.Items.OfType<ItemRecord>().Single());
        var trackerBack = events.Items.OfType<ProgressTracker>().Single();
        // Only these tracker fields are compared.
        Assert.Equal(new object[] { tracker.Kind, tracker.Name, tracker.Status, tracker.Percent }, new object[] { trackerBack.Kind, trackerBack.Name, trackerBack.Status, trackerBack.Percent });
        Assert.Equal(entry, events.Items.OfType<LogEntry>().Single());
        client.GetConnection().Closed();
    }

    // The service drops a record after five refused sends, and tries the next one again after
    // its first refusal.
    [Fact]
    public void SessionRecordRefusedFiveTimesIsDropped_TheNextIsSentAgain()
    {
        int sessions = service.Sessions();
        // Refuse = 6 traces the retry rule: the first record is refused five times and dropped,
        // leaving Refuse at 1; the next record is refused once, sent again and kept, so Items ends
        // up holding only that record.
        var events = new Events { Refuse = 6 };
        var client = Client(new Session(events));
        Assert.True(SpinWait.SpinUntil(() => service.Sessions() > sessions, 5000));
        Assert.True(client.Synchronize());
        Assert.True(((Connection)client).Start());

        service.Push(new ItemRecord { Kind = DeviceKind.CollectorUSB, Name = "USB1", Description = "dropped" }, 1);
        // Waiting for Refuse to reach 1 ensures the first record was dropped before the next one
        // is pushed.
        Assert.True(SpinWait.SpinUntil(() => { lock (events.Items) return events.Refuse == 1; }, 15000));
        var next = new ItemRecord { Kind = DeviceKind.CollectorUSB, Name = "USB2", Description = "sent again" };
        service.Push(next, 2);
        Assert.True(SpinWait.SpinUntil(() => { lock (events.Items) return events.Items.Count == 1; }, 15000));
        Assert.Equal(next, events.Items.Single());
        client.GetConnection().Closed();
    }

    // Last: it stops the service.
    [Fact]
    public void TheControlClientOf003AuthenticatesPings_AndItsStopSetsTheStopEvent()
    {
        // 003's control client connects to the same port the service listens on.
        var client = new ClientCommand.CClientCommand("127.0.0.1", service.Port);
        Assert.True(client.Open());
        Assert.True(client.SendPing());
        // StopEvent is not yet set; the stop request must set it within 5 s, which also ends the
        // service for the class.
        Assert.False(service.StopEvent.WaitOne(0));
        client.SendStop();
        Assert.True(service.StopEvent.WaitOne(5000));
        client.Close();
    }
}
