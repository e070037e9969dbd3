/*
 * Opens a TCP connection to a numeric IP address and port, exposes the resulting socket through
 * Socket and closes it on request. Errors are logged and turned into the CError.CreateSocket code
 * rather than thrown.
 */
using System;
using System.Net;
using System.Net.Sockets;
using ApplicationLog;
using ErrorControl;

namespace ClientSocket
{
    class CClientSocket
    {
        private Socket FSocket;   
     
        public Socket Socket
        {
            get
            {
                return FSocket;
            }
        }
        public int Open(string Address,int Port)
        {
            // Stays CreateSocket unless the connect completes. A null or unparsable address,
            // including a host name (names are never resolved), also yields CreateSocket.
            int Result = CError.CreateSocket;
            try
            {  
                IPEndPoint Server;
                IPAddress IP;
                IPAddress.TryParse(Address, out IP);                
                if (IPAddress.TryParse(Address, out IP))
                {
                    Server = new IPEndPoint(IP, Port);
                    try
                    {
                        FSocket = new Socket(Server.AddressFamily, SocketType.Stream, ProtocolType.Tcp);            
                        FSocket.Connect(Server);              
                        if ( FSocket.Connected)
                        {
                            Result = CError.NoError;
                        }
                    }
                    catch (Exception e)
                    {
                        CApplicationLog.Write(e, false);
                        // Erro na criacao do socket
                        Result = CError.CreateSocket;
                    }               
                }                                             
            }
            catch (Exception e)
            {              
                CApplicationLog.Write(e, false);
                // Erro na conversao do endereco
                Result = CError.CreateSocket;
            }            
            return Result;
        }
        /// <summary>
        /// Any exception from Close is logged and swallowed, including the one raised when no
        /// socket was ever opened.
        /// </summary>
        public void Close()
        {
            try
            {
                FSocket.Close();       
            }
            catch (Exception e)
            {
                CApplicationLog.Write(e, false);
            }
        }
    }
}
