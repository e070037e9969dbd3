/*
 * Tracks one M8000 device session and turns connector callbacks into state-change events for one
 * handler. Start installs the handler in place of any earlier one and asks the Connector to open.
 * The Connector then calls back through the IConnectorListener methods, which update
 * CurrentSession.Status through State(IRemoteDevice) and raise events whose payload is the
 * session, a ProgressTracker, the Journal record, a LogEntry or a PayloadAx. When the opening
 * practice succeeds, a worker thread runs MainThreadProc, which polls the connection every 100 ms.
 * Listener callbacks serialize on a lock on this instance, and m_bIsInPreocess is the flag they
 * share with Start and Reconnect.
 */
using System;
using System.Xml.Serialization;
using System.Threading;
using App.Protocol;
using App.Devices;
using App.Settings;
using App.Remote;
using App.Usb;
using App.Commands;
using App.Hardware;
using App.Resources2;

namespace App.Monitoring
{
    /// <summary>
    /// CommCenter
    /// </summary>
    public class M8000Link : Connector.IConnectorListener
    {
        #region private & protected

        /// <summary>
        /// Backing field for StateChanged; Start assigns it rather than combining, so only the
        /// delegate passed there receives later events.
        /// </summary>
        public System.EventHandler StateHandler;
        /// <summary>
        /// Session record whose Status is the link's current state; it is also the payload of plain
        /// state-change events, sent with code 0.
        /// </summary>
        protected ItemRecord CurrentSession;
        protected CollectorDevice Journal;
        private Connector m_objMimic;

        private Thread m_objPrativeOperThread;
        /// <summary>
        /// True from OnOpenDevice until OnFinishPractice; while set, Start refuses, Reconnect
        /// aborts the practice before closing, and OnPracticeProgress reports nothing.
        /// </summary>
        private bool m_bIsInPreocess;
        /// <summary>
        /// Progress record reused for every transfer; OnPracticeStarted resets it and gives it a
        /// fresh Code that tags every event of that transfer.
        /// </summary>
        private ProgressTracker m_stJobStat;

        protected ApplicationConfig.CConfigCommCenter GetCommCenterConfig()
        {
            return AppContext.Get().CommCenter;
        }

        /// <summary>
        /// Raises an event only when the status really changes, so repeated calls with the same
        /// value are silent; exceptions from the handler are swallowed and do not reach the caller.
        /// </summary>
        public void State(IRemoteDevice nDeviceState)
        {
            if (this.CurrentSession.Status != nDeviceState)
            {
                this.CurrentSession.Status = nDeviceState;
                try
                {
                    this.OnDeviceStateChanged(this.CurrentSession,0);
                }
                catch (System.Exception) { }
            }
        }
        #endregion
        #region properity
        public IRemoteDevice State()
        {
            return this.CurrentSession.Status;
        }
        public ItemRecord Session()
        {
            return this.CurrentSession;
        }
        public System.EventHandler StateChanged
        {
            get { return this.StateHandler; }
            set { this.StateHandler = value; }
        }
        #endregion

        #region protected
        public M8000Link()
		{
            this.m_objMimic = new Connector(this);

			this.CurrentSession = new ItemRecord();
            this.CurrentSession.ResetStatus();
            this.CurrentSession.Kind = DeviceKind.M8000;
            // The session name is the connector's connection state rendered as text.
            this.CurrentSession.Name = this.m_objMimic.GetConnectionState().ToString();
            this.CurrentSession.Status = IRemoteDevice.StateNone;
            this.CurrentSession.Enabled = false;
            this.CurrentSession.Description = StringTable.CachedString837();

            this.OnDeviceStateChanged((object)this.CurrentSession, 0);

            this.m_stJobStat = new ProgressTracker();
        }
        #endregion

        #region Private Method

        /// <summary>
        /// Packs the payload and the code into a ValueEventArgs array, payload first and code
        /// second, and invokes the handler with this link as sender; usSn is 0 for session events
        /// and m_stJobStat.Code for transfer events.
        /// </summary>
        private void OnDeviceStateChanged(object senderX, ushort usSn)
        {
            if (this.StateChanged != null)
            {
                System.EventHandler eventHandler = this.StateChanged;
                object[] paramsX = { senderX, usSn };
                eventHandler(this, new ValueEventArgs(paramsX));
            }
        }
        #endregion
        #region public
        /// <summary>
        /// Both refusals are thrown and caught locally, so the caller only ever sees a boolean;
        /// after a refusal it returns IsConnected(), which is true when the link was already
        /// connected. The handler is replaced only when both checks pass.
        /// </summary>
        public bool Start(System.EventHandler evtHandler)
        {
            try
            {
                if (this.m_bIsInPreocess)
                {
                    throw new System.Exception(StringTable.CachedString838());
                }
                if (IsConnected())
                {
                    throw new System.Exception(StringTable.CachedString839());
                }
                this.StateChanged = evtHandler;
                return this.m_objMimic.DoOpen();
            }
            catch (System.Exception)
            {
                return IsConnected();
            }
        }

        /// <summary>
        /// Aborts a running practice first, then closes the connector and maps the result to
        /// StateOk or StateFailed; any exception counts as failure.
        /// </summary>
        public bool Reconnect()
        {
            bool ret = false;
            try
            {
                if (this.m_bIsInPreocess)
                {
                    this.m_objMimic.AbortPractice();
                }
                ret = this.m_objMimic.DoClose();
            }
            catch (System.Exception)
            {
                ret = false;
            }
            if (ret)
            {
                this.State(IRemoteDevice.StateOk);
            }
            else
            {
                this.State(IRemoteDevice.StateFailed);
            }
            return ret;
        }

        /// <summary>
        /// Connected means the connector's state value is nonzero; an exception while reading it
        /// counts as disconnected.
        /// </summary>
        public bool IsConnected()
        {
            try
            {
                return (this.m_objMimic.GetConnectionState() != 0);
            }
            catch (System.Exception)
            {
                return false;
            }
        }
        private void InitDetectGPS()
        {
        }

        /// <summary>
        /// Takes the absolute difference between GetPCTimeNow and the local clock and starts
        /// synchronization only above 10 seconds: a 15 s gap in either direction triggers it, an 8
        /// s gap does not. Both the config flag and the connector must allow it, while the clock
        /// tick call runs in every case.
        /// </summary>
        private void DetectSyncTime()
        {
            if (this.GetCommCenterConfig().SetGuardusClock && this.m_objMimic.AllowSetPCTime())
            {
                System.DateTime now = DateTime.Now;
                System.TimeSpan ts = TimeSpan.MinValue;
                if (this.m_objMimic.GetPCTimeNow() > now)
                {
                    ts = this.m_objMimic.GetPCTimeNow() - now;
                }
                else
                {
                    ts = now - this.m_objMimic.GetPCTimeNow();
                }
                if (ts.TotalSeconds > 10)
                {
                    this.m_objMimic.StartSynchronizationTime();
                }
            }
            this.m_objMimic.OnEvmevelClockTick();
        }

        /// <summary>
        /// Worker loop started after a successful open; it polls every 100 ms while IsConnected
        /// holds. Checks run in order, so a finished practice skips the in-practice and
        /// end-of-download handling on that poll.
        /// </summary>
        private void MainThreadProc()
        {
            Nullable<DateTime> hasDetectFullTime = null;
            try
            {
                this.State(IRemoteDevice.StateConnected);
                while (IsConnected())
                {
                    System.Threading.Thread.Sleep(100);

                    if (!this.m_objMimic.EvmevelClockIsValid())
                    {
                        // The first invalid poll sets a deadline 5 s ahead; e.g. invalid at t=0
                        // gives deadline t=5, and the first invalid poll after t=5 throws. Any
                        // valid poll clears the deadline below.
                        if (!hasDetectFullTime.HasValue) { hasDetectFullTime = System.DateTime.Now.AddSeconds(5); }
                        else if (hasDetectFullTime.Value.CompareTo(DateTime.Now) < 0) { throw new System.Exception(StringTable.CachedString840()); }
                        continue;

                    }
                    hasDetectFullTime = null;

                    if (this.m_objMimic.IsPracticeFinished()) { continue ; }

                    if (this.m_objMimic.IsInPractice()) { this.InitDetectGPS(); continue; }
                    if (this.m_objMimic.IsEndDownData()) { this.DetectSyncTime(); continue; }

                }
            }
            catch (System.Exception)
            {
                // Any failure in the loop, including the clock timeout, closes the connector and
                // reports StateFailed, after which the thread ends.
                this.m_objMimic.DoClose();
                this.State(IRemoteDevice.StateFailed);
            }
        }

        /// <summary>
        /// Serializes the connector's archive data into a FrameWriter, appends a checksum and saves
        /// the bytes encrypted under the configured download folder, passing the header serial
        /// along. Returns the saved path, or null on any failure, which OnPracticeFinished treats
        /// as nothing saved.
        /// </summary>
        private string Deal_Adj_Good_Data()
        {
            string fileDonePath = null;
            try
            {
                ArchiveEntry m_gps = (ArchiveEntry)this.m_objMimic;

                FrameWriter m_data_content = new FrameWriter();
                m_data_content.Reset();
                m_gps.WriteTo((IRemoteSink)m_data_content);
                m_data_content.AppendChecksum();
                if (!ProtocolUtilities.SaveFileWithEncryption(m_data_content.ReadAll(), m_data_content.GetByteCount(),
                        this.GetCommCenterConfig().PathDownload, StringTable.CachedString841(),
                        m_gps.GetHeader().GetSerial().ToString(), true, out fileDonePath))
                {
                    throw new System.Exception(StringTable.GetString220());
                }
            }
            catch (System.Exception)
            {
                fileDonePath = null;
            }
            return fileDonePath;
        }

        #endregion
        #region Implemented IMimic

        void Connector.IConnectorListener.OnBeginPractice(System.Object sender, Connector.DataArgs cProgress)
        {
        }
        /// <summary>
        /// Marks the link busy and connecting. Every listener callback locks this instance, so
        /// state and m_bIsInPreocess change one callback at a time; Monitor.Enter with ref hasEnter
        /// lets the finally release only a lock actually taken.
        /// </summary>
        void Connector.IConnectorListener.OnOpenDevice(System.Object sender, System.EventArgs e)
        {
            bool hasEnter = false;

            try
            {
                System.Threading.Monitor.Enter(this, ref hasEnter);
                this.State(IRemoteDevice.StateConnecting);
                this.m_bIsInPreocess = true;
            }
            finally
            {
                if (hasEnter)
                {
                    System.Threading.Monitor.Exit(this);
                }
            }
        }
        /// <summary>
        /// Ends the opening phase: clears the busy flag and, on success, starts the MainThreadProc
        /// worker and reports StateConnected, which the worker also sets; State ignores whichever
        /// call comes second.
        /// </summary>
        void Connector.IConnectorListener.OnFinishPractice(System.Object sender, Connector.StatusArgs cPracticeResult)
        {
            bool hasEnter = false;

            try
            {
                System.Threading.Monitor.Enter(this, ref hasEnter);
                this.m_bIsInPreocess = false;
                if (cPracticeResult.IsSuccess())
                {
                    this.m_objPrativeOperThread = new System.Threading.Thread(new ThreadStart(this.MainThreadProc));
                    m_objPrativeOperThread.Start();
                    this.State(IRemoteDevice.StateConnected);
                }
                else
                {
                    this.State(IRemoteDevice.StateFailed);
                }
            }
            finally
            {
                if (hasEnter)
                {
                    System.Threading.Monitor.Exit(this);
                }
            }
        }
        /// <summary>
        /// Reports progress only outside the opening phase: sets Receiving, copies the value into
        /// the tracker and raises an event tagged with the transfer code.
        /// </summary>
        void Connector.IConnectorListener.OnPracticeProgress(System.Object sender, Connector.DataArgs cProgress)
        {
            bool hasEnter = false;

            try
            {
                System.Threading.Monitor.Enter(this, ref hasEnter);
                if (false == this.m_bIsInPreocess)
                {
                    this.State(IRemoteDevice.StateReceiving);
                    this.m_stJobStat.Status = this.State();
                    this.m_stJobStat.SetCurrent(cProgress.GetValue());
                    this.OnDeviceStateChanged((object)this.m_stJobStat, this.m_stJobStat.Code);
                }
            }
            finally
            {
                if (hasEnter)
                {
                    System.Threading.Monitor.Exit(this);
                }
            }
        }
        /// <summary>
        /// Begins a transfer by resetting the tracker with maximum 100 and a new sequence code,
        /// then raises three events in order: the tracker, the reset Journal record describing the
        /// device, and a PayloadAx with Signal.Short, all tagged with that code so a handler can
        /// group them.
        /// </summary>
        void Connector.IConnectorListener.OnPracticeStarted(System.Object sender, System.EventArgs e)
        {
            bool hasEnter = false;

            try
            {
                System.Threading.Monitor.Enter(this, ref hasEnter);
                this.State(IRemoteDevice.StateStarting);
                this.m_stJobStat.Reset();
                this.m_stJobStat.Kind = this.CurrentSession.Kind;
                this.m_stJobStat.Name = this.CurrentSession.Name;
                this.m_stJobStat.Status = this.State();
                this.m_stJobStat.Maximum = 100;
                this.m_stJobStat.Code = EventRelay.NextSequence();
                this.OnDeviceStateChanged((object)this.m_stJobStat, this.m_stJobStat.Code);

                this.Journal.Reset();
                this.Journal.SetCode(this.m_stJobStat.Code);
                this.Journal.SetKind(this.m_stJobStat.Kind);
                this.Journal.SetNumericId(this.m_stJobStat.NumericId);
                this.Journal.SetHostName(this.m_stJobStat.GetHostName);
                this.Journal.SetModem(ModemKind.Internal);
                this.Journal.SetStatus(ReaderStatus.Idle);
                this.Journal.SetSerial((DeviceSerial)this.m_objMimic.GetDeviceSerial());
                this.OnDeviceStateChanged(this.Journal, this.m_stJobStat.Code);

                PayloadAx m_beginPractice = new PayloadAx(this.CurrentSession.Name, Signal.Short);
                this.OnDeviceStateChanged(m_beginPractice, this.m_stJobStat.Code);
            }
            finally
            {
                if (hasEnter)
                {
                    System.Threading.Monitor.Exit(this);
                }
            }
        }
        /// <summary>
        /// Reports Received first. On success it saves the data, and if the file was saved and
        /// ClearGuardusData is set, it tells the device the practice is finished, retrying up to 10
        /// times 50 ms apart until the send queue is empty, about 500 ms at most. The Journal,
        /// LogEntry and PayloadAx events follow whether the transfer succeeded or not.
        /// </summary>
        void Connector.IConnectorListener.OnPracticeFinished(System.Object sender, Connector.StatusArgs cPracticeResult)
        {
            string fileDonePath = null;
            bool hasEnter = false;

            try
            {
                System.Threading.Monitor.Enter(this, ref hasEnter);
                this.State(IRemoteDevice.StateReceived);
                this.m_stJobStat.Status = this.State();
                this.OnDeviceStateChanged(this.m_stJobStat, this.m_stJobStat.Code);
                if (cPracticeResult.IsSuccess())
                {
                    fileDonePath = this.Deal_Adj_Good_Data();
                    if ((fileDonePath != null) && this.GetCommCenterConfig().ClearGuardusData)
                    {
                        for (int i = 0; i < 10; i++)
                        {
                            this.m_objMimic.TellEvmevelPracticeFinished();
                            if (m_objMimic.GetPacketSendQueueCount() == 0) { break; }
                            System.Threading.Thread.Sleep(50);
                        }
                    }
                }
                this.Journal.SetTimestamp(System.DateTime.Now);
                this.Journal.SetSerial((DeviceSerial)this.m_objMimic.GetDeviceSerial());
                this.Journal.SetMessage(this.CurrentSession.Description);
                this.Journal.SetStatus(cPracticeResult.IsSuccess() ? ReaderStatus.Finished : ReaderStatus.Failed);
                this.Journal.SetProgress((int)this.m_stJobStat.Percent);
                // Path.GetFileName returns null for a null path, so a failed or skipped save
                // leaves the endpoint name null.
                this.Journal.SetEndpointName(System.IO.Path.GetFileName(fileDonePath));
                this.OnDeviceStateChanged(this.Journal, this.m_stJobStat.Code);

                LogEntry m_stResultStat = new LogEntry();
                m_stResultStat.Kind = this.CurrentSession.Kind;
                m_stResultStat.Name = this.m_stJobStat.Name;
                m_stResultStat.Timestamp = System.DateTime.Now;
                m_stResultStat.Category = Signal.Full;
                m_stResultStat.Payload = (DeviceSerial)this.m_objMimic.GetDeviceSerial();
                m_stResultStat.Duration = this.m_stJobStat.Elapsed;
                m_stResultStat.Note = this.CurrentSession.Description;
                this.OnDeviceStateChanged(m_stResultStat, this.m_stJobStat.Code);

                PayloadAx m_finishPractice = new PayloadAx(this.CurrentSession.Name, cPracticeResult.IsSuccess() ? Signal.Success : Signal.Failure);
                this.OnDeviceStateChanged(m_finishPractice, this.m_stJobStat.Code);

                // The lock is held during this 5 second pause, so other listener callbacks wait
                // before the state returns to StateConnected.
                System.Threading.Thread.Sleep(5000);
                this.State(IRemoteDevice.StateConnected);
            }
            finally
            {
                if (hasEnter)
                {
                    System.Threading.Monitor.Exit(this);
                }
            }
        }
        #endregion
    }
}
