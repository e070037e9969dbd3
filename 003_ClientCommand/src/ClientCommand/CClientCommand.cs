/*
 * Runs a client session. CClientSocket makes the TCP connection, its socket is handed to the
 * shared CConnection, and CDataTransferProtocol frames each command and reads the reply. Open must
 * run before any Send method, because Open is what gives the connection its socket. Ping and Stop
 * each run a full authentication exchange first, and they send their own command only when that
 * reply passes the protocol checks.
 */
using ClientSocket;
using DataTransferProtocol;
using CConnection = App.Protocol.SocketChannel;

namespace ClientCommand
{
    class CClientCommand
    {
        CClientSocket Client;                                                
        CConnection Connection;
        CDataTransferProtocol DataTransferProtocol;
        protected string Host;
        protected int Port;
        public int Id;
        /// <summary>
        /// Points the protocol at this same CConnection instance, so the socket that Open assigns
        /// through DataTransferProtocol.Connection lands on the shared object.
        /// </summary>
        protected void Initialize()
        {
            Client = new CClientSocket();
            DataTransferProtocol = new CDataTransferProtocol();
            Connection = new CConnection();
            DataTransferProtocol.Connection = Connection;
        }
        public CClientCommand(string Host,int Port)
        {      
            this.Host = Host;
            this.Port = Port;
            Initialize();
        }
        /// <summary>
        /// Leaves Host null and Port zero, so Open(host, port) must supply them before Open() can
        /// connect.
        /// </summary>
        public CClientCommand()
        {      
            Initialize();
        }
        /// <summary>
        /// Reports true without reconnecting when the connection already says it is connected;
        /// otherwise the result is whatever Open returns.
        /// </summary>
        public bool OpenIfNotOpned(string Host, int Port)
        {
            bool Result = true;
            if (!Connection.Connected())
            {
                Result = Open(Host,Port);            
            }           
            return Result;
        }
        public bool Open(string Host,int Port)
        {          
            this.Host = Host;
            this.Port = Port;
            bool Result = Open();                       
            return Result;
        }        
        public void Close()
        {
            DataTransferProtocol.Close();
        }
        public bool Open()
        {
            // Only a return of 0 from the socket counts as success; any other code gives false.
            bool Result = Client.Open(Host, Port) == 0;     
            DataTransferProtocol.Connection.Socket = Client.Socket;
            return Result;
        }
        public bool SendAuthentic()
        {
            bool Result = false;
            DataTransferProtocol.MakeHeader();
            DataTransferProtocol.ProtocolTypeToSend = CProtocolType.InterfaceControl;
            // The payload is a word 1 and two dwords 1 and 0, ten bytes in all. Send therefore
            // writes a data length of 10 and transmits 22 bytes once the CRC is appended.
            DataTransferProtocol.MakeBuffer.AddWord(1);
            DataTransferProtocol.MakeBuffer.AddDWord(1);
            DataTransferProtocol.MakeBuffer.AddDWord(0);
            DataTransferProtocol.Send(CGenericCommand.Authentic, CDataTransferProtocol.REQUEST);
            Result = DataTransferProtocol.Receive();            
            return Result;
        }
        public bool SendPing()
        {
            bool Result = SendAuthentic();
            if ( Result)
            {
                DataTransferProtocol.MakeHeader();
                DataTransferProtocol.ProtocolTypeToSend = CProtocolType.InterfaceControl;
                DataTransferProtocol.Send(CInterfaceCommand.Ping, CDataTransferProtocol.REQUEST);
                Result = DataTransferProtocol.Receive();
            }
            return Result;
        }
        public bool SendStop()
        {
            bool Result = SendAuthentic();
            if (Result)
            {
                DataTransferProtocol.MakeHeader();
                DataTransferProtocol.ProtocolTypeToSend = CProtocolType.InterfaceControl;
                DataTransferProtocol.Send(CInterfaceCommand.Stop, CDataTransferProtocol.REQUEST);
                Result = DataTransferProtocol.Receive();
            }
            return Result;
        }        
    }
}
