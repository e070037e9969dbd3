using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;
using DataTransferProtocol;
using CConnection = App.Protocol.SocketChannel;

// ClientCommand.dll: the config model's Save/Load with its Register check, and the frames of
// CDataTransferProtocol with their CRC16, on a loopback socket.
public class ClientCommandTests
{
    static string ConfigFile()
    {
        return Path.Combine(CustomFunction.CCustomFunction.GetProgramDataPath(), "Config", "Config.XML");
    }

    [Fact]
    public void ConfigSavedLoadsBackWithItsRegister_AndAnEditOutsideSaveFailsTheCheck()
    {
        var config = new ApplicationConfig.CApplicationConfig().Load();
        config.CommCenter.ServerProcessPort = 5199;
        config.Save();

        var loaded = new ApplicationConfig.CApplicationConfig().Load();
        Assert.True(loaded.CheckLoad);
        Assert.True(loaded.CheckRegister);
        Assert.Equal(5199, loaded.CommCenter.ServerProcessPort);

        // The port is changed in the file text without going through Save. Load still reads the
        // new value, but the stored Register no longer matches it, so CheckRegister must be false.
        File.WriteAllText(ConfigFile(), File.ReadAllText(ConfigFile()).Replace(">5199<", ">5198<"));
        var edited = new ApplicationConfig.CApplicationConfig().Load();
        Assert.Equal(5198, edited.CommCenter.ServerProcessPort);
        Assert.False(edited.CheckRegister);
    }

    /// <summary>
    /// This builds a connected loopback pair. Port 0 lets the system pick a free port. Stopping the
    /// listener after the accept leaves the accepted socket open.
    /// </summary>
    static void Pair(out Socket client, out Socket server)
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        client.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
        server = listener.AcceptSocket();
        listener.Stop();
    }

    static CDataTransferProtocol Protocol(Socket socket)
    {
        var protocol = new CDataTransferProtocol();
        protocol.Connection = new CConnection() { Socket = socket, TimeoutMilliseconds = 2000 };
        return protocol;
    }

    /// <summary>
    /// Receive may return fewer bytes than asked for, so this loops until length bytes have
    /// arrived. The 2 s ReceiveTimeout turns a missing frame into a SocketException instead of a
    /// hang.
    /// </summary>
    static byte[] ReadAll(Socket socket, int length)
    {
        var data = new byte[length];
        int read = 0;
        socket.ReceiveTimeout = 2000;
        while (read < length)
            read += socket.Receive(data, read, length - read, SocketFlags.None);
        return data;
    }

    [Fact]
    public void RequestFrameHasItsHeaderAndCrc16_AndIsReceivedByThePeer()
    {
        Socket client, server;
        Pair(out client, out server);
        var sender = Protocol(client);
        sender.MakeHeader();
        sender.ProtocolTypeToSend = CProtocolType.InterfaceControl;
        sender.MakeBuffer.AddWord(0x0102);
        sender.Send(CInterfaceCommand.Ping, CDataTransferProtocol.REQUEST);

        // The frame is 12 bytes of header and data, then the CRC16. The word 0x0102 appears as
        // bytes 1, 2, high byte first, at positions 10 and 11.
        byte[] frame = ReadAll(server, 14);
        Assert.Equal(new byte[] { 1, 2, 3, 0x02, 0x59, 1, 1, 0, 2, 0, 1, 2 }, frame.Take(12).ToArray());
        // The CRC16 covers the 12 bytes before it and is sent high byte first.
        ushort crc = CustomFunction.CCustomFunction.CRC16(frame.Take(12).ToArray());
        Assert.Equal(new byte[] { (byte)(crc >> 8), (byte)crc }, new[] { frame[12], frame[13] });

        // The captured frame is sent back to the server side, so the same bytes are checked by the
        // parser.
        client.Send(frame);
        var receiver = Protocol(server);
        Assert.True(receiver.Receive());
        Assert.Equal(CInterfaceCommand.Ping, receiver.Command);
        Assert.Equal(CProtocolType.InterfaceControl, receiver.ProtocolTypeToReceive);
        Assert.Equal(2, receiver.LenData);
    }

    [Fact]
    public void FrameWithBadCrcIsRefusedAndAnsweredWithInvalidCrc()
    {
        Socket client, server;
        Pair(out client, out server);
        // This is a frame with no data whose last two bytes are not the CRC16 of the ten before
        // them.
        client.Send(new byte[] { 1, 2, 3, 0x02, 0x59, 1, 1, 0, 0, 0, 0x12, 0x34 });
        var receiver = Protocol(server);
        Assert.False(receiver.Receive());
        Assert.Equal(CDTPStatus.InvalidCRC, receiver.StatusProtocol);

        // The refused frame is answered, and the status byte at index 9 carries InvalidCRC.
        byte[] answer = ReadAll(client, 12);
        Assert.Equal(3, answer[1]);
        Assert.Equal(CDTPStatus.InvalidCRC, answer[9]);
    }
}
