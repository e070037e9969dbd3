using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;
using App.Messages;
using App.Protocol;
using App.Usb;
using DataTransferProtocol;

// Comm.dll service base (W10): the control protocol's frames as Connection speaks them, against
// 003's CDataTransferProtocol (the client side of Guardian) and raw frames.
public class ServiceBaseTests
{
    // A frame as CDataTransferProtocol builds it: header, data, CRC16 of both (big-endian).
    static byte[] Frame(byte version, byte control, byte type, ushort command, int length, int crcError)
    {
        var frame = new List<byte> { version, control, type, (byte)(command >> 8), (byte)command, 1, 7, (byte)(length >> 8), (byte)length, 0 };
        frame.AddRange(new byte[length > 1024 ? 0 : length]);
        ushort crc = (ushort)(Crc(frame.ToArray(), frame.Count) + crcError);
        frame.Add((byte)(crc >> 8));
        frame.Add((byte)crc);
        return frame.ToArray();
    }

    static ushort Crc(byte[] data, int count)
    {
        var crc = new CRC.CCRC16();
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
        client.ReceiveTimeout = 5000;
        var link = new RemoteEndpoint();
        link.SetSocket(listener.AcceptSocket());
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
        if (server.Receive()) server.ProcessCommand();
        error = server.Error;
        var reply = new byte[10];
        for (int n = 0; n < 10; ) n += client.Receive(reply, n, 10 - n, SocketFlags.None);
        Array.Resize(ref reply, 12 + (reply[7] << 8 | reply[8]));
        for (int n = 10; n < reply.Length; ) n += client.Receive(reply, n, reply.Length - n, SocketFlags.None);
        Assert.Equal(Crc(reply, reply.Length - 2), reply[reply.Length - 2] << 8 | reply[reply.Length - 1]);
        client.Close();
        return reply;
    }

    [Fact]
    public void FramesOf003AndOfConnectionAgreeByteForByte()
    {
        Socket client;
        Connection server = Pair(out client);
        var protocol = new CDataTransferProtocol { Connection = new SocketChannel { Socket = client } };
        protocol.MakeHeader();
        protocol.ProtocolTypeToSend = CProtocolType.InterfaceControl;
        protocol.MakeBuffer.AddWord(0x0102);
        protocol.MakeBuffer.AddDWord(0x03040506);
        protocol.MakeBuffer.AddDWord(0x0708090A);
        protocol.Send(CGenericCommand.Authentic, CDataTransferProtocol.REQUEST);

        Assert.True(server.Receive());
        Assert.Equal(Sequence.ActionRequest, server.JobType);
        Assert.Equal(CGenericCommand.Authentic, server.CommandCode);
        Assert.Equal(new object[] { (ushort)0x0102, 0x03040506u, 0x0708090Au }, new object[] { server.ReadUInt16(), server.ReadUInt32(), server.ReadUInt32() });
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
        Assert.Equal(new byte[] { 1, 3, 3, 0, 3, 1, 7, 0, 0, (byte)ProtocolError.CrcError }, Exchange(Frame(1, 2, 3, 3, 10, 1), out error).Take(10));
        Assert.Equal(ProtocolError.CrcError, error);
        Assert.Equal(new byte[] { 1, 3, 3, 0, 3, 1, 7, 0, 1, 0, 0 }, Exchange(Frame(1, 0, 3, 3, 10, 99), out error).Take(11));
        Assert.Equal((byte)ProtocolError.InvalidDataSize, Exchange(Frame(1, 2, 3, 3, 1025, 0), out error)[9]);
        Assert.Equal((byte)ProtocolError.InvalidVersion, Exchange(Frame(2, 2, 3, 3, 10, 0), out error)[9]);
        Assert.Equal((byte)ProtocolError.InvalidCommand, Exchange(Frame(1, 2, 3, 77, 10, 0), out error)[9]);
    }
}
