using System;
using System.Collections.Concurrent;
using System.Threading;
using App.Commands;
using App.Files;
using App.Remote;

namespace App.Monitoring
{
    /// <summary>
    /// Watches one download interface: keeps its item (kind, name, state), holds its receive
    /// handler and, from Start to Stop, tries the handshake steps in turn every half second. The
    /// first step that finds a reader makes the state Connected; every change of state is raised
    /// through StateChanged.
    /// </summary>
    public class EventRelay
    {
        private static int sequence;
        private IMonitor source;
        private ItemRecord item;
        private EventHandler receive;
        private Thread thread;
        private bool running;
        private bool suspended;
        private readonly object pass = new object();
        public EventHandler StateChanged;
        public PackageCallback PackageReceived;
        // Added to on the service's thread while the watch already copies it: kept in order of adding.
        public BlockingCollection<HandshakeStep> Handshakes = new BlockingCollection<HandshakeStep>();

        public EventRelay(IMonitor source)
        {
            this.source = source;
            this.item.Clear();
        }

        public IMonitor Source { get { return this.source; } }
        public ItemRecord Item { get { return this.item; } }
        public EventHandler GetReceive() { return this.receive; }
        public void SetReceive(EventHandler handler) { this.receive = handler; }
        public bool IsRunning() { return this.running; }
        public void Suspend() { lock (this.pass) { this.suspended = true; } }
        public void Resume() { this.suspended = false; }

        /// <summary>
        /// One counter tags the events of one download, whichever link raises them.
        /// </summary>
        public static ushort NextSequence()
        {
            return (ushort)Interlocked.Increment(ref sequence);
        }

        public static ushort NextCode()
        {
            return NextSequence();
        }

        /// <summary>
        /// Takes the interface's kind and name from its status; false when the status can't be
        /// read. Starting a running relay changes nothing.
        /// </summary>
        public bool Start()
        {
            MessageHeader header = new MessageHeader();
            header.Reset();
            if (!this.running && this.source.ReadStatus(ref header, 1000))
            {
                this.item.Kind = header.GetKind();
                this.item.Name = header.GetName();
                this.item.Status = IRemoteDevice.StateStarting;
                this.running = true;
                this.thread = new Thread(new ThreadStart(this.Watch));
                this.thread.IsBackground = true;
                this.thread.Start();
            }
            return this.running;
        }

        public bool Stop()
        {
            this.running = false;
            if (this.thread != null && this.thread != Thread.CurrentThread)
            {
                this.thread.Join(2000);
            }
            return true;
        }

        public void SetState(IRemoteDevice state)
        {
            if (this.item.Status != state)
            {
                this.item.Status = state;
                EventHandler handler = this.StateChanged;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Tries the handshake steps in order and stops at the first that finds a reader.
        /// </summary>
        public bool TryHandshakes()
        {
            bool found = false;
            foreach (HandshakeStep step in this.Handshakes.ToArray())
            {
                found = found || this.source.SetMode(step.Mode, step.Timeout);
            }
            return found;
        }

        /// <summary>
        /// StateChanged runs on this thread, so the steps are not tried again while a handler
        /// downloads; a reader that stays found raises nothing more. Suspend waits for the steps
        /// under way, so whoever suspends the watch does not share the interface with it.
        /// </summary>
        private void Watch()
        {
            while (this.running)
            {
                bool found;
                bool suspended;
                lock (this.pass)
                {
                    suspended = this.suspended;
                    found = !suspended && this.TryHandshakes();
                }
                if (!suspended)
                {
                    this.SetState(found ? IRemoteDevice.StateConnected : IRemoteDevice.StateStarting);
                }
                Thread.Sleep(500);
            }
        }
    }
}
