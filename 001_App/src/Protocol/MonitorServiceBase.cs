using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;

using App.Commands;
using App.Devices;
using App.Files;
using App.Hardware;
using App.Messages;
using App.Remote;
using App.Resources2;
using App.Settings;
using App.Usb;
using AppContext = App.Monitoring.AppContext;

namespace App.Protocol
{
    /// <summary>
    /// Base class for a single-instance monitoring service: it runs the TCP server, the task list,
    /// the record sender and config reloads on background threads.
    /// </summary>
    public abstract class MonitorServiceBase
    {
        private EventHandler statusChanged;
        protected ManualResetEvent StopSignal;
        private static Mutex instanceMutex;
        private static FileStream instanceFile;
        /// <summary>
        /// Records queued for the sender thread; it takes them from the front in FIFO order under a
        /// lock.
        /// </summary>
        protected List<object> PendingCommands = new List<object>();
        /// <summary>
        /// Accepted connections; every access is made under a lock on this list, because accept
        /// callbacks and the monitor thread both change it.
        /// </summary>
        protected List<Connection> ActiveTasks = new List<Connection>();
        private Thread monitorThread;
        private bool configChanged;
        private FileSystemWatcher configWatcher;
        protected DataSender Sender;
        private Thread senderThread;
        private ConnectionMode connectionMode;
        private int lastLogIndex;
        private TcpServer server = new TcpServer();

        public abstract int CurrentId { get; }

        public abstract bool TryRegisterTask(ref Connection task);

        protected abstract string LocalizeText(string text);

        protected List<Connection> GetActiveTasks()
        {
            return this.ActiveTasks;
        }

        public ApplicationConfig.CConfigGDB Database
        {
            get { return AppContext.Get().GDB; }
        }

        public bool IsRunning
        {
            get
            {
                if (this.monitorThread == null)
                {
                    return false;
                }
                return this.monitorThread.IsAlive;
            }
        }

        public ManualResetEvent StopEvent
        {
            get
            {
                if (this.StopSignal == null)
                {
                    this.StopSignal = new ManualResetEvent(false);
                }
                return this.StopSignal;
            }
        }

        /// <summary>
        /// The named mutex allows only one service with this name per machine; a second instance
        /// throws. Mono keeps named mutexes inside one process, so the holder also keeps the
        /// mutex's file locked, which other processes see.
        /// </summary>
        public MonitorServiceBase(string name, ConnectionMode mode)
        {
            bool createdNew;
            instanceMutex = new Mutex(true, StringTable.GetString50() + name, out createdNew, BuildMutexSecurity());
            if (createdNew)
            {
                instanceFile = ProcessManager.CProcessManager.HoldMutexFile(StringTable.GetString50() + name);
            }
            if (!createdNew || instanceFile == null)
            {
                throw new Exception(this.LocalizeText(StringTable.GetString51()));
            }
            this.monitorThread = new Thread(new ThreadStart(this.MonitorLoop));
            this.senderThread = new Thread(new ThreadStart(this.SenderLoop));
            this.connectionMode = mode;
        }

        /// <summary>
        /// Adds a handler with a lock-free compare-and-swap loop, retrying if another thread
        /// changed the delegate in the meantime.
        /// </summary>
        protected void AddStatusHandler(EventHandler handler)
        {
            EventHandler expected;
            EventHandler current = this.statusChanged;
            do
            {
                expected = current;
                EventHandler combined = (EventHandler)Delegate.Combine(expected, handler);
                current = Interlocked.CompareExchange(ref this.statusChanged, combined, expected);
            }
            while (current != expected);
        }

        protected void RemoveStatusHandler(EventHandler handler)
        {
            EventHandler expected;
            EventHandler current = this.statusChanged;
            do
            {
                expected = current;
                EventHandler remaining = (EventHandler)Delegate.Remove(expected, handler);
                current = Interlocked.CompareExchange(ref this.statusChanged, remaining, expected);
            }
            while (current != expected);
        }

        /// <summary>
        /// Sends a payload and tag to every active task that is a session; Values[0] is the payload
        /// and Values[1] is a boxed ushort tag.
        /// </summary>
        protected virtual void HandlePayload(object sender, EventArgs e)
        {
            try
            {
                object payload = ((ValueEventArgs)e).Values[0];
                ushort tag = (ushort)((ValueEventArgs)e).Values[1];
                lock (this.ActiveTasks)
                {
                    for (int index = 0; index < this.ActiveTasks.Count; index++)
                    {
                        if (this.ActiveTasks[index].JobType == Sequence.Client)
                        {
                            ((Session)this.ActiveTasks[index]).Enqueue((IPacketComparable)payload, tag);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        protected virtual void RaisePayloadEvent(object payload, ushort tag)
        {
            try
            {
                this.HandlePayload(this, new ValueEventArgs(new object[] { payload, tag }));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Restarts the listener when CurrentId no longer matches the bound port, for example after
        /// a config reload changes it.
        /// </summary>
        private bool EnsureServer()
        {
            if (this.server.Port != this.CurrentId && this.server.IsListening)
            {
                this.StopServer();
            }
            return this.StartServer();
        }

        /// <summary>
        /// Runs the handshake on a new socket, then swaps in the handler type for the sequence it
        /// reports and registers it only if TryRegisterTask accepts it.
        /// </summary>
        private void OnClientAccepted(ref Socket socket)
        {
            try
            {
                RemoteEndpoint endpoint = new RemoteEndpoint();
                endpoint.SetSocket(socket);
                // 10000 is passed to the endpoint before the handshake starts.
                endpoint.Delay(10000);
                Connection connection = new Connection();
                connection.SetConnection(endpoint);
                if (connection.Receive() && (byte)connection.Error == 0)
                {
                    connection.ProcessCommand();
                    if ((byte)connection.Error == 0)
                    {
                        switch (connection.JobType)
                        {
                            case Sequence.ActionRequest:
                                connection = new ActionDispatcher();
                                ((ActionDispatcher)connection).FirstProvider = new ActionDispatcher.FirstResultProvider(this.HandleFirstAction);
                                ((ActionDispatcher)connection).SecondProvider = new ActionDispatcher.SecondResultProvider(this.NotifyStatusChanged);
                                connection.SetConnection(endpoint);
                                connection.Start();
                                break;
                            case Sequence.Client:
                                connection = new Session();
                                ((Session)connection).Address = ConnectionMode.Direct;
                                connection.SetConnection(endpoint);
                                connection.Start();
                                break;
                        }
                        if (this.TryRegisterTask(ref connection))
                        {
                            lock (this.ActiveTasks)
                            {
                                this.ActiveTasks.Add(connection);
                            }
                        }
                    }
                }
                else
                {
                    // A failed handshake closes the endpoint so the socket is not left open.
                    connection.GetConnection().Closed();
                    connection = null;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reads the file to its end without keeping anything.
        /// </summary>
        private void DrainFile(string path)
        {
            StreamReader reader = File.OpenText(path);
            while (!reader.EndOfStream)
            {
                reader.ReadLine();
            }
            reader.Close();
        }

        /// <summary>
        /// Sender thread: takes one queued record at a time, sends it, and on failure writes the
        /// sender's message to the retry log.
        /// </summary>
        private void SenderLoop()
        {
            if (!this.Database.Active)
            {
                return;
            }
            CollectorDevice device;
            string message = StringTable.GetString11();
            int result = 0;
            object pending = null;
            string logPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, StringTable.GetString52());
            StreamWriter writer;
            if (File.Exists(logPath))
            {
                FileInfo info = new FileInfo(logPath);
                // At 1 MiB (1048576 bytes) the log is renamed with a time-stamped prefix and a new
                // log is started.
                if (info.Length >= 1048576)
                {
                    string archivePath = Path.Combine(Path.GetDirectoryName(logPath), DateTime.Now.ToString(StringTable.GetString53()) + Path.GetFileName(logPath));
                    File.Move(logPath, archivePath);
                    writer = File.CreateText(logPath);
                }
                else
                {
                    writer = File.AppendText(logPath);
                }
            }
            else
            {
                writer = File.CreateText(logPath);
            }
            writer.AutoFlush = true;
            try
            {
                if ((int)this.connectionMode != 0)
                {
                    this.Sender.Send((int)this.connectionMode, 0, Dns.GetHostAddresses(Dns.GetHostName())[0].ToString(), this.CurrentId, DateTime.Now, Application.ExecutablePath);
                }
            }
            catch
            {
            }
            // Waiting 1 ms on the stop event keeps the loop responsive to Stop.
            while (!this.StopEvent.WaitOne(1))
            {
                try
                {
                    if (pending != null)
                    {
                        if (pending is CollectorDevice)
                        {
                            device = (CollectorDevice)pending;
                            ReaderStatus status = device.GetStatus();
                            if (status == ReaderStatus.Idle)
                            {
                                result = this.Sender.Send(device.GetCode(), (int)device.GetKind(), 4, (byte)device.GetProgress(), device.GetHostName(), device.GetEndpointName(), ref message, (byte)device.GetModem());
                            }
                            else
                            {
                                result = this.Sender.Send(device.GetCode(), device.GetNumericId(), (int)device.GetKind(), (byte)device.GetStatus(), device.GetSerial().ToString(), (double)device.GetProgress(), device.GetTimestamp(), ref message, device.GetMessage(), (byte)device.GetModem());
                            }
                        }
                        else if (pending is ItemRecord)
                        {
                            ItemRecord record = (ItemRecord)pending;
                            result = this.Sender.Send((byte)record.Kind, record.NumericId, (byte)record.Status);
                        }
                        // A non-zero result is turned into an exception so the catch block writes
                        // the message to the log.
                        if (result != 0)
                        {
                            throw new Exception(StringTable.GetString54());
                        }
                        // A successful send empties a non-empty log, so the log keeps only
                        // failures that happened since the last success.
                        if (writer.BaseStream.Length > 0)
                        {
                            writer.Flush();
                            writer.Close();
                            this.DrainFile(logPath);
                            writer = File.CreateText(logPath);
                            writer.AutoFlush = true;
                        }
                        pending = null;
                    }
                    else
                    {
                        // The count is read without the lock; the item is removed under it.
                        if (this.PendingCommands.Count == 0)
                        {
                            Thread.Sleep(1000);
                            continue;
                        }
                        lock (this.PendingCommands)
                        {
                            pending = this.PendingCommands[0];
                            this.PendingCommands.RemoveAt(0);
                        }
                    }
                }
                catch (Exception)
                {
                    // The failed record is dropped rather than retried; only its message remains
                    // in the log.
                    pending = null;
                    if (message.Length > 0)
                    {
                        writer.WriteLine(message);
                        message = StringTable.GetString11();
                    }
                }
            }
            writer.Flush();
            writer.Close();
            // Clearing Sender lets EnsureSender see that no sender is running.
            this.Sender = null;
        }

        private UsbErrorCode HandleFirstAction()
        {
            return UsbErrorCode.NoError;
        }

        /// <summary>
        /// Called by an ActionDispatcher connection; it stops the whole service.
        /// </summary>
        protected UsbErrorCode NotifyStatusChanged()
        {
            EventHandler handler = new EventHandler(this.OnStopRequested);
            handler(this, null);
            return UsbErrorCode.NoError;
        }

        private void OnStopRequested(object sender, EventArgs e)
        {
            this.Stop();
        }

        protected virtual void OnTaskCreated(Session session)
        {
            session.Enqueue((IPacketComparable)new PayloadAx(), (ushort)0);
        }

        private bool StartServer()
        {
            bool started = true;
            if (!this.server.IsListening)
            {
                this.server.AddAccepted(new TcpServer.SocketHandler(this.OnClientAccepted));
                started = this.server.Start(this.CurrentId);
            }
            return started;
        }

        private bool StopServer()
        {
            bool stopped = false;
            try
            {
                this.server.RemoveAccepted(new TcpServer.SocketHandler(this.OnClientAccepted));
                stopped = this.server.Stop();
                stopped &= this.CloseAllTasks();
            }
            catch (Exception)
            {
            }
            return stopped;
        }

        /// <summary>
        /// Starts the sender thread the first time the database is active; if the database does
        /// not open, it copies the pending error list entries to the file log first.
        /// </summary>
        private bool EnsureSender()
        {
            bool ok = true;
            try
            {
                if (AppContext.Get().GDB.Active && this.Sender == null)
                {
                    if (!AppContext.OpenDatabase())
                    {
                        while (ErrorControl.CErrorList.Next() != null)
                        {
                            if (this.lastLogIndex != ErrorControl.CErrorList.Error.Code)
                            {
                                this.lastLogIndex = ErrorControl.CErrorList.Error.Code;
                                FileLogger.Write(null, ErrorControl.CErrorList.Error.Message);
                            }
                        }
                        throw new Exception();
                    }
                    FileLogger.Write(null, StringTable.GetString55());
                    this.Sender = new DataSender();
                    AppContext.SetSender(this.Sender);
                    // A Thread can be started only once, so a later call after Sender is cleared
                    // would throw and return false.
                    this.senderThread.Start();
                }
                if (!AppContext.Get().GDB.Active)
                {
                    // While the database is inactive, queued records are discarded instead of
                    // growing without limit.
                    this.PendingCommands.Clear();
                }
            }
            catch
            {
                ok = false;
            }
            return ok;
        }

        /// <summary>
        /// Runs on a watcher thread; it only sets a flag, and MonitorLoop does the reload.
        /// </summary>
        private void OnConfigChanged(object sender, FileSystemEventArgs e)
        {
            lock (this)
            {
                this.configChanged = true;
            }
        }

        private bool EnsureWatcher()
        {
            try
            {
                if (this.configWatcher == null)
                {
                    this.configWatcher = new FileSystemWatcher();
                    this.configWatcher.Path = Path.Combine(ValueHelper.ReadInstallPathAlternate(), StringTable.GetString56());
                    this.configWatcher.Filter = StringTable.GetString57();
                    this.configWatcher.Changed += new FileSystemEventHandler(this.OnConfigChanged);
                    this.configWatcher.EnableRaisingEvents = true;
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Reloads settings and leaves the database inactive, so EnsureSender and the sender thread
        /// see it as off after every reload.
        /// </summary>
        private bool ReloadConfig()
        {
            bool ok = true;
            try
            {
                AppContext.Reload();
                if (AppContext.Get() == null)
                {
                    throw new Exception(StringTable.GetString58());
                }
                AppContext.Get().GDB.Active = false;
            }
            catch (Exception ex)
            {
                FileLogger.Write(this, ex.Message);
                ok = false;
            }
            return ok;
        }

        /// <summary>
        /// Drops tasks whose endpoint reports closed; the index steps back so the next item is not
        /// skipped after RemoveAt.
        /// </summary>
        private void PruneClosedTasks()
        {
            try
            {
                lock (this.ActiveTasks)
                {
                    for (int index = 0; index < this.ActiveTasks.Count; index++)
                    {
                        if (!this.ActiveTasks[index].GetConnection().IsReady())
                        {
                            this.ActiveTasks.RemoveAt(index--);
                        }
                    }
                }
            }
            catch
            {
            }
        }

        private bool CloseAllTasks()
        {
            try
            {
                lock (this.ActiveTasks)
                {
                    for (int index = 0; index < this.ActiveTasks.Count; index++)
                    {
                        this.ActiveTasks[index].Stop();
                        this.ActiveTasks[index].GetConnection().Closed();
                    }
                }
                this.PruneClosedTasks();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Every 5 s: reload config if flagged, then ensure the sender, watcher and server, prune
        /// closed tasks and raise the status event.
        /// </summary>
        private void MonitorLoop()
        {
            while (!this.StopEvent.WaitOne(5000))
            {
                if (this.configChanged)
                {
                    lock (this)
                    {
                        // The flag stays set when the reload fails, so the next pass tries again.
                        this.configChanged = !this.ReloadConfig();
                    }
                    FileLogger.Write(this, StringTable.GetString59() + this.ToString() + StringTable.GetString60());
                }
                this.EnsureSender();
                this.EnsureWatcher();
                this.EnsureServer();
                this.PruneClosedTasks();
                if (this.statusChanged != null)
                {
                    this.statusChanged(this, null);
                }
            }
            Thread.Sleep(1000);
        }

        private bool StartMonitorThread()
        {
            this.monitorThread.Start();
            return this.monitorThread.IsAlive;
        }

        private bool JoinMonitorThread()
        {
            try
            {
                this.monitorThread.Join(1000);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Sets configChanged before the monitor thread starts, so its first pass reloads settings.
        /// </summary>
        public virtual bool Start2()
        {
            try
            {
                AppContext.Initialize();
                this.ReloadConfig();
                this.StopEvent.Reset();
                new PayloadAx(this.GetType().Assembly.GetName().Name, (Signal)0x90);
                this.configChanged = true;
                if (!this.StartMonitorThread())
                {
                    throw new Exception(this.LocalizeText(StringTable.GetString61()));
                }
                return true;
            }
            catch (Exception ex)
            {
                FileLogger.Write(this, ex.Message);
                this.Stop();
                return false;
            }
        }

        /// <summary>
        /// Signals stop, then waits up to 1 s each for the monitor and sender threads; a sender
        /// that does not finish is aborted.
        /// </summary>
        public virtual bool Stop()
        {
            bool ok = true;
            this.StopEvent.Set();
            try
            {
                ok &= this.JoinMonitorThread();
            }
            catch (Exception)
            {
                ok = false;
            }
            try
            {
                ok &= this.StopServer();
            }
            catch (Exception)
            {
                ok = false;
            }
            try
            {
                if (!this.senderThread.Join(1000))
                {
                    this.senderThread.Abort();
                }
            }
            catch (Exception)
            {
                ok = false;
            }
            if (!ok)
            {
                FileLogger.Write(this, this.LocalizeText(StringTable.GetString62()));
            }
            return ok;
        }

        /// <summary>
        /// Lets every user (the World SID) wait on and signal the mutex, so instances under other
        /// accounts still see it.
        /// </summary>
        public static MutexSecurity BuildMutexSecurity()
        {
            MutexSecurity security = new MutexSecurity();
            MutexAccessRule rule = new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), MutexRights.Synchronize | MutexRights.Modify, AccessControlType.Allow);
            security.AddAccessRule(rule);
            return security;
        }

        public override string ToString()
        {
            string text = StringTable.GetString11();
            try
            {
                text += String.Format(StringTable.GetString63(), this.Database.Host.ToString());
                text += String.Format(StringTable.GetString64(), this.Database.Port.ToString());
                text += String.Format(StringTable.GetString65(), this.Database.Alias.ToString());
                text += String.Format(StringTable.GetString66(), this.Database.User.ToString());
                text += String.Format(StringTable.GetString67(), this.Database.Driver.ToString());
                text += String.Format(StringTable.GetString68(), this.Database.Active.ToString());
            }
            catch (Exception ex)
            {
                text = text + StringTable.GetString69() + ex.Message + StringTable.GetString69();
            }
            return text;
        }
    }
}
