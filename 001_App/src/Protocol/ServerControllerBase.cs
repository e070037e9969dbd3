using System;
using System.Net.Sockets;
using App.Commands;
using App.Monitoring;

namespace App.Protocol
{
    /// <summary>
    /// A download interface that listens on a TCP port: each accepted client goes to
    /// ClientAccepted. Options is the interface's status header, Context the item it is shown as;
    /// StateChanged gets the events of the sessions it runs.
    /// </summary>
    public abstract class ServerControllerBase
    {
        private TcpServer server = new TcpServer();
        private MessageHeader options;
        private ItemRecord context;
        public EventHandler StateChanged;

        protected ServerControllerBase()
        {
            this.server.AddAccepted(new TcpServer.SocketHandler(this.ClientAccepted));
        }

        public MessageHeader GetOptions() { return this.options; }
        public void SetOptions(MessageHeader value) { this.options = value; }
        public ItemRecord GetContext() { return this.context; }
        public void SetContext(ItemRecord value) { this.context = value; }
        protected TcpServer GetServer() { return this.server; }
        public int GetPort() { return this.server.Port; }
        public bool IsConnected() { return this.server.IsListening; }

        public bool Start(int port, EventHandler stateChanged)
        {
            this.StateChanged = stateChanged;
            this.context.Enabled = this.server.Start(port);
            return this.context.Enabled;
        }

        /// <summary>
        /// Stops listening; sessions already running go on.
        /// </summary>
        public virtual bool Ready()
        {
            this.context.Enabled = false;
            return this.server.Stop();
        }

        protected abstract void ClientAccepted(ref Socket socket);
    }
}
