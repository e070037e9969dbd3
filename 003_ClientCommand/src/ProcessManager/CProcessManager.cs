/*
 * Keeps nine external programs and a database connection under watch, reporting every step to
 * listeners through the OnSetStatus and OnSetLog events. Start loads the configuration, optionally
 * watches Config.XML, and launches a loop thread that verifies on request or on a fixed period; a
 * failed check of an Active, AutoStart program launches it. A program counts as running when its
 * named mutex, or HoldMutexFile's locked temp file, is held, and as reachable when its
 * ClientCommand, kept in ClientCommandList, answers a ping. The batch operations share
 * LockToCheckProcess, so they run one at a time.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;


namespace ProcessManager
{
	/// <summary>
	/// Start must run before the other public methods: it creates LockToCheckProcess, the
	/// ClientCommand field and the loop thread, and that thread creates ClientCommandList, which
	/// the check and stop methods use.
	/// </summary>
	class CProcessManager
	{
        /// <summary>
        /// ProcessCode is a CInterfaceApplicationCode value cast to int, and Status is one of the
        /// GSProcessStatus byte values passed to SetStatus.
        /// </summary>
        public delegate void OnSetStatusHandler(object sender,int ProcessCode, byte Status);
        /// <summary>
        /// LogCode is one of the CProcessLogCode constants.
        /// </summary>
        public delegate void OnSetLogHandler(object sender,int ProcessCode, byte LogCode);
        /// <summary>
        /// Both events are raised directly on the thread doing the work, which can be the loop
        /// thread, the watcher's event thread or the caller of a public method, so a form listening
        /// to them has to marshal to its own thread.
        /// </summary>
        public event OnSetStatusHandler OnSetStatus;
        public event OnSetLogHandler OnSetLog;
        /// <summary>
        /// Configuration snapshot read for hosts, ports, paths and flags; Start, ReloadConfig, the
        /// loop (as a service) and ProcessConfigChanged (otherwise) replace it.
        /// </summary>
        private ApplicationConfig.CApplicationConfig ApplicationConfig;
        private System.Threading.Thread ThreadProcess;
        /// <summary>
        /// Connection chosen by the last SetClientCommand call; ProcessCheck and ProcessStop read
        /// it right after choosing it, so its value carries no meaning between calls.
        /// </summary>
        private ClientCommand.CClientCommand ClientCommand;
        /// <summary>
        /// One connection per ProcessCode, kept between checks so later pings reuse the same
        /// object; ProcessStop removes an entry after closing it.
        /// </summary>
        private List<ClientCommand.CClientCommand> ClientCommandList;
        private System.IO.FileSystemWatcher WatcherProcessConfig;
        /// <summary>
        /// One-shot request for a verification pass; the loop clears it after the pass.
        /// </summary>
        public bool EnableVerifyConnections;
        /// <summary>
        /// Milliseconds between passes; any value above zero makes every loop pass verify, e.g.
        /// 5000 verifies and then sleeps 5 s, while 0 verifies only on request and polls the flags
        /// every 100 ms.
        /// </summary>
        public int TimeToKeepVerityConnections;

        /// <summary>
        /// Read by the loop at the top of each pass, so a stop takes effect only after the current
        /// verification and sleep are over.
        /// </summary>
        public bool DoTerminate = false;
        /// <summary>
        /// True from Start until the loop has exited.
        /// </summary>
        public bool IsRunning;
        /// <summary>
        /// Raised by ProcessConfigChanged; the loop consumes it only when AsService is set and a
        /// pass runs.
        /// </summary>
        public bool ConfigUpdate;
        private object LockToCheckProcess;
        /// <summary>
        /// Time the last config change was handled; DateTime.MinValue until the first one.
        /// </summary>
        private DateTime ConfigLastChange;
        /// <summary>
        /// Chooses who applies a new configuration: the loop when true, ProcessConfigChanged when
        /// false.
        /// </summary>
        public bool AsService;

        /// <summary>
        /// Body of ThreadProcess; IsAlive is true for the running thread itself, so in practice
        /// only DoTerminate ends the loop.
        /// </summary>
        protected void StartThread()
        {
            // A fresh list on each run drops the connections of an earlier run.
            ClientCommandList = new List<ClientCommand.CClientCommand>();
            while (!DoTerminate && ThreadProcess.IsAlive)
            {
                // A pass runs when a request is pending or on every turn when a period is set.
                if (EnableVerifyConnections
                ||  TimeToKeepVerityConnections > 0)
                {
                    if (AsService)
                    {
                        // The old programs are stopped before the new configuration is loaded, so
                        // ProcessStop still reaches them on the hosts and ports they were started
                        // with.
                        if (ConfigUpdate)
                        {
                            ConfigUpdate = false;
                            // Only five programs are stopped here; VerifyConnections below then
                            // finds them inactive and, where AutoStart is set, launches them from
                            // the new configuration's paths.
                            ProcessStopAllToRestart();
                            DataModule.CDataModuleControl.LoadConfig();
                            ApplicationConfig = DataModule.CDataModuleControl.GetApplicationConfig();
                        }
                    }
                    VerifyConnections();
                    // Cleared after the pass, so a request raised while the pass runs is cleared
                    // along with it.
                    EnableVerifyConnections = false;
                }
                if (TimeToKeepVerityConnections == 0)
                {
                    System.Threading.Thread.Sleep(100);
                }
                else
                {
                    System.Threading.Thread.Sleep(TimeToKeepVerityConnections);
                }
            }
            IsRunning = false;
        }

        public void Stop()
        {
            // DoTerminate is set so the loop ends after its current pass and clears IsRunning.
            DoTerminate = true;
        }

        public void Start()
       {
            // All fields the loop reads are set before the thread is created at the end of Start.
            ConfigUpdate = false;
            EnableVerifyConnections = false;
            DoTerminate = false;
            IsRunning = true;
            ClientCommand = new ClientCommand.CClientCommand();
            LockToCheckProcess = new object();
            try
            {
		        // If reading the configuration throws, the error is shown and the thread still
		        // starts with whatever ApplicationConfig held.
		        ApplicationConfig = DataModule.CDataModuleControl.GetApplicationConfig();
                // The watcher exists only when the Guardian section asks for stop-and-start on
                // config change.
                if (DataModule.CDataModuleControl.GetApplicationConfig().Guardian.StopAndStartProcessWhenConfigChanged)
                {
                    try
                    {
                        WatcherProcessConfig = new System.IO.FileSystemWatcher();
                        // Watches only Config.XML inside the Config folder under the program data
                        // path.
                        WatcherProcessConfig.Filter = "Config.XML";
                        WatcherProcessConfig.Path = CustomFunction.CCustomFunction.PathCombine(true,CustomFunction.CCustomFunction.GetProgramDataPath(),"Config");
                        // FileSystemWatcher raises Changed on a pool thread and often several
                        // times for one save, which is why ProcessConfigChanged takes the lock and
                        // ignores repeats within five seconds.
                        WatcherProcessConfig.Changed += new System.IO.FileSystemEventHandler(ProcessConfigChanged);
                        WatcherProcessConfig.EnableRaisingEvents = true;
                    }
                    catch (Exception ex)
                    {
                        // A watcher that cannot be set up is reported and Start carries on without
                        // it.
                        MessageBox.Show(ex.Message);
                    }
                }
	        }
	        catch (Exception ex)
	        {
		        MessageBox.Show(ex.Message);
	        }
            
            ThreadProcess = new System.Threading.Thread(StartThread);
            ThreadProcess.Start();
        }

        /// <summary>
        /// Returns true when the program was launched or a process with the same file name is
        /// already running, and false for a null path or any exception; each outcome ends with a
        /// status and a log event.
        /// </summary>
        public bool ProcessStart(int ProcessCode, string PathAndApplication,bool WaitTerminate)
        {
            bool ReturnValue = false;
            string FilePath, FilenameWithoutExtension, Extension;
            try
            {
                if (PathAndApplication != null)
                {
                    DoOnSetLog(ProcessCode, CProcessLogCode.Starting);
                    FilenameWithoutExtension = System.IO.Path.GetFileNameWithoutExtension(PathAndApplication);
                    Extension = System.IO.Path.GetExtension(PathAndApplication);
                    FilePath = System.IO.Path.GetDirectoryName(PathAndApplication);
                    // The running test is by process name on this machine only, whatever Host is
                    // configured: "...\Scheduler.exe" gives the name "Scheduler", and any process
                    // of that name counts.
                    if (System.Diagnostics.Process.GetProcessesByName(FilenameWithoutExtension).Length <= 0)
                    {
                        System.Diagnostics.Process NewProcess = new System.Diagnostics.Process();
                        NewProcess.EnableRaisingEvents = false;
                        // The working directory is set to the program's folder, so the program
                        // starts from its own folder. The file is named with that folder too:
                        // Mono does not look for it in the working directory.
                        NewProcess.StartInfo.WorkingDirectory = FilePath;
                        NewProcess.StartInfo.FileName = System.IO.Path.Combine(FilePath, FilenameWithoutExtension + Extension);
                        NewProcess.Start();
                        // With WaitTerminate the call blocks until the program exits, polling
                        // every 100 ms and pumping Windows Forms messages so a caller on the UI
                        // thread stays responsive.
                        if (WaitTerminate)
                        {
                            while (!NewProcess.HasExited)
                            {
                                System.Windows.Forms.Application.DoEvents();
                                System.Threading.Thread.Sleep(100);
                            }
                        }
                        ReturnValue = true;
                    }
                    else
                    {
                        // An already running program counts as started; nothing new is launched.
                        ReturnValue = true;
                    }
                }
                else
                {
                    // A null path is logged as InvalidPath here and then as NotStarted below.
                    DoOnSetLog(ProcessCode, CProcessLogCode.InvalidPath);
                }
            }
            catch
            {
            }
            // Any exception from path parsing or launching is swallowed above and leaves
            // ReturnValue false, so it is reported here as NotStarted with status Error.
            if (ReturnValue)
            {
                SetStatus(ProcessCode, GSProcessStatus.Started);
                DoOnSetLog(ProcessCode, CProcessLogCode.Started);
            }
            else
            {
                DoOnSetLog(ProcessCode, CProcessLogCode.NotStarted);
                SetStatus(ProcessCode, GSProcessStatus.Error);
            }
            return ReturnValue;
        }

        /// <summary>
        /// Does nothing for an inactive program; otherwise makes up to two rounds of check and, on
        /// failure with AutoStart, launch.
        /// </summary>
        protected void CheckAndConnect(int ProcessCode, bool Active, string Host, int Port, bool AutoStart, string Path, string ProcessName, string ProcessID)
        {
            int i;        
            if (Active)
            {       
                // Trace: a stopped AutoStart program fails round 0 and is launched; if it has not
                // yet taken its mutex or answered a ping in round 1, ProcessStart runs again,
                // finds the process by name and launches no second copy. No check follows the last
                // launch.
                for (i = 0; i < 2; i++)
                {
                    if (Check(ProcessCode, Host, Port, ProcessName, ProcessID)) break;
                    else if (AutoStart)
                    {
                        if (Active)
                        {
                            ProcessStart(ProcessCode, Path, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks the nine programs in a fixed order, each with its configuration section, a
        /// process name and its CProcessID mutex name; results go out only through the events.
        /// </summary>
        private void VerifyConnectionApplicationToInterface()
        {
            CheckAndConnect((int)ProcessControl.CInterfaceApplicationCode.ProgramSchedule, ApplicationConfig.ProgramSchedule.Active, ApplicationConfig.ProgramSchedule.Host, ApplicationConfig.ProgramSchedule.ServerProcessPort, ApplicationConfig.ProgramSchedule.AutoStart, ApplicationConfig.ProgramSchedule.Path, "Scheduler", ProcessControl.CProcessID.ProgramSchedule);
            CheckAndConnect((int)ProcessControl.CInterfaceApplicationCode.CreateReport, ApplicationConfig.CreateReport.Active, ApplicationConfig.CreateReport.Host, ApplicationConfig.CreateReport.ServerProcessPort, ApplicationConfig.CreateReport.AutoStart, ApplicationConfig.CreateReport.Path, "ReportGen", ProcessControl.CProcessID.CreateReport);
            CheckAndConnect((int)ProcessControl.CInterfaceApplicationCode.FileServer, ApplicationConfig.FileServer.Active, ApplicationConfig.FileServer.Host, ApplicationConfig.FileServer.ServerProcessPort, ApplicationConfig.FileServer.AutoStart, ApplicationConfig.FileServer.Path, "FileCatcher", ProcessControl.CProcessID.FileServer);
            CheckAndConnect((int)ProcessControl.CInterfaceApplicationCode.ImportDownload, ApplicationConfig.ImportDownload.Active, ApplicationConfig.ImportDownload.Host, ApplicationConfig.ImportDownload.ServerProcessPort, ApplicationConfig.ImportDownload.AutoStart, ApplicationConfig.ImportDownload.Path, "FileImport", ProcessControl.CProcessID.ImportDownload);
            CheckAndConnect((int)ProcessControl.CInterfaceApplicationCode.Deployer, ApplicationConfig.Deployer.Active, ApplicationConfig.Deployer.Host, ApplicationConfig.Deployer.ServerProcessPort, ApplicationConfig.Deployer.AutoStart, ApplicationConfig.Deployer.Path, "Deployer", ProcessControl.CProcessID.Deployer);
            CheckAndConnect((int)ProcessControl.CInterfaceApplicationCode.RealTimePatrol, ApplicationConfig.RealTimePatrol.Active, ApplicationConfig.RealTimePatrol.Host, ApplicationConfig.RealTimePatrol.ServerProcessPort, ApplicationConfig.RealTimePatrol.AutoStart, ApplicationConfig.RealTimePatrol.Path, "TraxxerEngine", ProcessControl.CProcessID.RealTimePatrol);
            CheckAndConnect((int)ProcessControl.CInterfaceApplicationCode.CommCenter, ApplicationConfig.CommCenter.Active, ApplicationConfig.CommCenter.Host, ApplicationConfig.CommCenter.ServerProcessPort, ApplicationConfig.CommCenter.AutoStart, ApplicationConfig.CommCenter.Path, "Comm", ProcessControl.CProcessID.CommCenter);
            CheckAndConnect((int)ProcessControl.CInterfaceApplicationCode.ConvertDownloadUpload, ApplicationConfig.ConvertDownloadUpload.Active, ApplicationConfig.ConvertDownloadUpload.Host, ApplicationConfig.ConvertDownloadUpload.ServerProcessPort, ApplicationConfig.ConvertDownloadUpload.AutoStart, ApplicationConfig.ConvertDownloadUpload.Path, "XMLTranslator", ProcessControl.CProcessID.ConvertDownloadUpload);
            CheckAndConnect((int)ProcessControl.CInterfaceApplicationCode.FileClient, ApplicationConfig.FileClient.Active, ApplicationConfig.FileClient.Host, ApplicationConfig.FileClient.ServerProcessPort, ApplicationConfig.FileClient.AutoStart, ApplicationConfig.FileClient.Path, "FilePitcher", ProcessControl.CProcessID.FileClient);
        }

        /// <summary>
        /// Points ClientCommand at the list entry whose Id equals ProcessCode, adding a new one
        /// when none matches, so each code has at most one entry.
        /// </summary>
        protected void SetClientCommand(int ProcessCode)
        {
            int i;
            ClientCommand = null;
            for (i = 0; i < ClientCommandList.Count; i++)
            {
                ClientCommand = (ClientCommand.CClientCommand)ClientCommandList[i];
                if (ClientCommand.Id == ProcessCode)
                {
                    break;
                }
            }
            // After a loop with no match ClientCommand holds the last entry, hence the Id test:
            // with Ids [3, 5] and code 7 the loop ends on 5, 5 is not 7, and an entry with Id 7 is
            // added; an empty list leaves it null.
            if (ClientCommand == null || ClientCommand.Id!=ProcessCode)
            {
                ClientCommand = new ClientCommand.CClientCommand();
                ClientCommand.Id = ProcessCode;
                ClientCommandList.Add(ClientCommand);
            }
        }

        /// <summary>
        /// Once removed, the next SetClientCommand for that code builds a new connection object.
        /// </summary>
        protected void RemoveClientCommand(ClientCommand.CClientCommand ClientCommand)
        {
            ClientCommandList.Remove(ClientCommand);
        }

        /// <summary>
        /// Makes up to Tries attempts to open the connection if needed and ping; the status goes to
        /// Check first, then to Connected or ErrorConnection after each attempt. With Tries 0 no
        /// attempt is made, the status stays Check and the result is false.
        /// </summary>
        protected bool ProcessCheck(int ProcessCode,string Host, int Port,int Tries)
        {
            bool ReturnValue = false;
            SetStatus(ProcessCode, GSProcessStatus.Check);
            SetClientCommand(ProcessCode);
            if (ClientCommand != null)
            {
                while (!ReturnValue && Tries > 0)
                {
                    if (ClientCommand.OpenIfNotOpned(Host, Port))
                    {
                        if (ClientCommand.SendPing())
                        {
                            ReturnValue = true;
                        }
                    }
                    if (ReturnValue)
                    {
                        SetStatus(ProcessCode, GSProcessStatus.Connected);
                    }
                    else
                    {
                        // A 10 ms pause separates failed attempts.
                        System.Threading.Thread.Sleep(10);
                        SetStatus(ProcessCode, GSProcessStatus.ErrorConnection);
                    }
                    Tries--;
                }
            }
            return ReturnValue;
        }

        protected void SetStatus(int ProcessCode,byte ConnectionStatus)
        {
            DoOnSetStatus(ProcessCode, ConnectionStatus);
        }

        /// <summary>
        /// Runs one verification pass under LockToCheckProcess, the database first and then the
        /// nine programs.
        /// </summary>
        private void VerifyConnections()
        {
            bool MyLock = false;
            // Enter sets MyLock only once the lock is really taken, so the finally block exits the
            // monitor only when this call owns it; the other locked methods follow the same
            // pattern.
            try
            {
                //Para evitar que vários eventos aconteçam ao mesmo tempo
                System.Threading.Monitor.Enter(LockToCheckProcess, ref MyLock);
                VerifyConnectionApplicationToDataBase();
                VerifyConnectionApplicationToInterface();
            }
            finally
            {
                if (MyLock)
                {
                    System.Threading.Monitor.Exit(LockToCheckProcess);
                }
            }
        }

        /// <summary>
        /// Reports DataBaseServer as Connected when the connection is open; otherwise reports
        /// Check, calls OpenDatabase once and reports the resulting state, where any state other
        /// than Open counts as ErrorConnection.
        /// </summary>
        private void VerifyConnectionApplicationToDataBase()
        {
            if (DataModule.CDataModuleControl.GetConnection() != null && DataModule.CDataModuleControl.GetConnectionState() == System.Data.ConnectionState.Open)
            {
                DoOnSetStatus((int)ProcessControl.CInterfaceApplicationCode.DataBaseServer, GSProcessStatus.Connected);
            }
            else 
            { 
                DoOnSetStatus((int)ProcessControl.CInterfaceApplicationCode.DataBaseServer, GSProcessStatus.Check);
                DataModule.CDataModuleControl.OpenDatabase();
                switch (DataModule.CDataModuleControl.GetConnectionState())
                {
                    case System.Data.ConnectionState.Open:
                        DoOnSetStatus((int)ProcessControl.CInterfaceApplicationCode.DataBaseServer, GSProcessStatus.Connected);;
                        break;
                    default:
                        DoOnSetStatus((int)ProcessControl.CInterfaceApplicationCode.DataBaseServer, GSProcessStatus.ErrorConnection);
                        break;
                }
            }

        }

        /// <summary>
        /// With no subscribers the status is dropped; otherwise every handler runs before this
        /// returns.
        /// </summary>
        protected void DoOnSetStatus(int ProcessCode,byte Status)
        {
            if (OnSetStatus != null)
            {
                OnSetStatus(this,ProcessCode,Status);
            }
        }

        protected void DoOnSetLog(int ProcessCode,byte LogCode)
        {
            if (OnSetLog != null)
            {
                OnSetLog(this,ProcessCode,LogCode);
            }
        }

        /// <summary>
        /// True when the program named by ApplicationID appears to be running: its mutex opens, is
        /// owned by another account, or its lock file is held.
        /// </summary>
        private bool CheckMutexExist(string ApplicationID)
        {
            bool result = false;
            System.Threading.Mutex theMutex = null;
            try
            {
                theMutex = System.Threading.Mutex.OpenExisting(ApplicationID);
                if (theMutex != null)
                {
                    // The handle is closed at once so this process does not keep the mutex object
                    // alive.
                    theMutex.Close();
                    result = true;
                }
            }
            catch (System.Threading.WaitHandleCannotBeOpenedException)
            {
                // Mono keeps named mutexes inside one process: there the holder also locks its
                // file (HoldMutexFile), which is seen from other processes.
                System.IO.FileStream vFile = HoldMutexFile(ApplicationID);
                // A null stream means another process holds the lock, so the program counts as
                // running; if this call got the lock, closing the stream releases it again.
                result = vFile == null;
                if (vFile != null) vFile.Close();
            }
            catch (UnauthorizedAccessException)
            {
                // The mutex exists but belongs to another account, so it counts as held.
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Locks the file named after the mutex in the temp folder and returns it, or null when
        /// another process holds it (a file of another account counts as held). A program keeps
        /// it open for as long as it holds the mutex.
        /// </summary>
        public static System.IO.FileStream HoldMutexFile(string ApplicationID)
        {
            System.IO.FileStream vFile = null;
            try
            {
                // Only the part after the last backslash names the file: "Global\Name" becomes
                // "Name" in the temp folder, and an ID with no backslash is used whole.
                // FileShare.ReadWrite lets other processes open the file, so they fail at Lock
                // rather than when opening.
                vFile = new System.IO.FileStream(System.IO.Path.Combine(System.IO.Path.GetTempPath(), ApplicationID.Substring(ApplicationID.LastIndexOf('\\') + 1)), System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite, System.IO.FileShare.ReadWrite);
                // Locking byte 0 also works on a new, empty file; the lock lasts until the stream
                // is closed or the process ends.
                vFile.Lock(0, 1);
                return vFile;
            }
            catch (Exception ex) when (ex is System.IO.IOException || ex is UnauthorizedAccessException)
            {
                // The stream opened by this call is closed, so a failed attempt holds nothing.
                if (vFile != null) vFile.Close();
                return null;
            }
        }

        /// <summary>
        /// A program passes when its mutex is held and one ping answers; a missing mutex gives
        /// Inactive and Error with no connection attempt, and a held mutex with no answer gives
        /// NotFound and ErrorConnection.
        /// </summary>
        public bool Check(int ProcessCode, string Host, int Port, string ProcessName, string ProcessID)
        {
            bool ReturnValue = false;
            DoOnSetLog(ProcessCode, CProcessLogCode.StartingCheck);
            SetStatus(ProcessCode, GSProcessStatus.Check);
            if (CheckMutexExist(ProcessID))
            {
                DoOnSetLog(ProcessCode, CProcessLogCode.Active);
                if (ProcessCheck(ProcessCode, Host, Port,1))
                {
                    DoOnSetLog(ProcessCode, CProcessLogCode.Found);
                    ReturnValue = true;
                }
                else
                {
                    DoOnSetLog(ProcessCode, CProcessLogCode.NotFound);
                    SetStatus(ProcessCode, GSProcessStatus.ErrorConnection);
                }
            }
            else
            {
                DoOnSetLog(ProcessCode, CProcessLogCode.Inactive);
                SetStatus(ProcessCode,  GSProcessStatus.Error);
            }
            return ReturnValue;
        }

        /// <summary>
        /// Sends a stop request over the program's connection and does not wait for the program to
        /// exit; a program whose mutex is not held counts as already stopped and returns true.
        /// </summary>
        public bool ProcessStop(int ProcessCode,string Host, int Port, string ProcessID)
        {
            bool ReturnValue = false;
            DoOnSetLog(ProcessCode,CProcessLogCode.Finalizing);
            SetStatus(ProcessCode,GSProcessStatus.Check);
            try
            {
                SetClientCommand(ProcessCode);
                if (CheckMutexExist(ProcessID))
                {
                    if (ClientCommand.OpenIfNotOpned(Host, Port))
                    {
                        if (ClientCommand.SendStop())
                        {
                            ReturnValue = true;
                            DoOnSetLog(ProcessCode, CProcessLogCode.Terminated);
                            SetStatus(ProcessCode, GSProcessStatus.Disconnected);
                        }
                        else
                        {
                            SetStatus(ProcessCode, GSProcessStatus.ErrorConnection);
                            DoOnSetLog(ProcessCode, CProcessLogCode.ComunicationError);
                        }
                        // The connection is closed and dropped whether or not the stop was
                        // acknowledged, so a later check opens a new one; when opening fails the
                        // entry stays in the list.
                        ClientCommand.Close();
                        RemoveClientCommand(ClientCommand);
                    }
                    else
                    {
                        SetStatus(ProcessCode, GSProcessStatus.ErrorConnection);
                    }
                }
                else
                {
                    SetStatus(ProcessCode, GSProcessStatus.Disconnected);
                    ReturnValue = true;
                }
            }
            catch
            {
            }
            // An exception inside the try is swallowed and gives false, leaving the status at its
            // last reported value.
            return ReturnValue;
        }

        /// <summary>
        /// Stops all nine programs in order under the lock, using the hosts and ports of the
        /// current configuration.
        /// </summary>
        public void ProcessStopAll()
        {
            bool MyLock = false;
            try
            {
                System.Threading.Monitor.Enter(LockToCheckProcess, ref MyLock);
                ProcessStop((int)ProcessControl.CInterfaceApplicationCode.ProgramSchedule, ApplicationConfig.ProgramSchedule.Host, ApplicationConfig.ProgramSchedule.ServerProcessPort, ProcessControl.CProcessID.ProgramSchedule);
                ProcessStop((int)ProcessControl.CInterfaceApplicationCode.CreateReport, ApplicationConfig.CreateReport.Host, ApplicationConfig.CreateReport.ServerProcessPort, ProcessControl.CProcessID.CreateReport);
                ProcessStop((int)ProcessControl.CInterfaceApplicationCode.FileServer, ApplicationConfig.FileServer.Host, ApplicationConfig.FileServer.ServerProcessPort, ProcessControl.CProcessID.FileServer);
                ProcessStop((int)ProcessControl.CInterfaceApplicationCode.ImportDownload, ApplicationConfig.ImportDownload.Host, ApplicationConfig.ImportDownload.ServerProcessPort, ProcessControl.CProcessID.ImportDownload);
                ProcessStop((int)ProcessControl.CInterfaceApplicationCode.Deployer, ApplicationConfig.Deployer.Host, ApplicationConfig.Deployer.ServerProcessPort, ProcessControl.CProcessID.Deployer);
                ProcessStop((int)ProcessControl.CInterfaceApplicationCode.RealTimePatrol, ApplicationConfig.RealTimePatrol.Host, ApplicationConfig.RealTimePatrol.ServerProcessPort, ProcessControl.CProcessID.RealTimePatrol);
                ProcessStop((int)ProcessControl.CInterfaceApplicationCode.CommCenter, ApplicationConfig.CommCenter.Host, ApplicationConfig.CommCenter.ServerProcessPort, ProcessControl.CProcessID.CommCenter);
                ProcessStop((int)ProcessControl.CInterfaceApplicationCode.ConvertDownloadUpload, ApplicationConfig.ConvertDownloadUpload.Host, ApplicationConfig.ConvertDownloadUpload.ServerProcessPort, ProcessControl.CProcessID.ConvertDownloadUpload);
                ProcessStop((int)ProcessControl.CInterfaceApplicationCode.FileClient, ApplicationConfig.FileClient.Host, ApplicationConfig.FileClient.ServerProcessPort, ProcessControl.CProcessID.FileClient);
            }
            finally
            {
                if (MyLock)
                {
                    System.Threading.Monitor.Exit(LockToCheckProcess);
                }
            }
        }

        /// <summary>
        /// Stops only ProgramSchedule, CreateReport, ImportDownload, Deployer and RealTimePatrol,
        /// the same five whose mutexes CheckAllProcessIsStopedToRestart tests; the other four keep
        /// running.
        /// </summary>
        public void ProcessStopAllToRestart()
        {
            bool MyLock = false;
            try
            {
                //Para evitar que vários eventos aconteçam ao mesmo tempo
                System.Threading.Monitor.Enter(LockToCheckProcess, ref MyLock);
                ProcessStop((int)ProcessControl.CInterfaceApplicationCode.ProgramSchedule, ApplicationConfig.ProgramSchedule.Host, ApplicationConfig.ProgramSchedule.ServerProcessPort, ProcessControl.CProcessID.ProgramSchedule);
                ProcessStop((int)ProcessControl.CInterfaceApplicationCode.CreateReport, ApplicationConfig.CreateReport.Host, ApplicationConfig.CreateReport.ServerProcessPort, ProcessControl.CProcessID.CreateReport);
                ProcessStop((int)ProcessControl.CInterfaceApplicationCode.ImportDownload, ApplicationConfig.ImportDownload.Host, ApplicationConfig.ImportDownload.ServerProcessPort, ProcessControl.CProcessID.ImportDownload);
                ProcessStop((int)ProcessControl.CInterfaceApplicationCode.Deployer, ApplicationConfig.Deployer.Host, ApplicationConfig.Deployer.ServerProcessPort, ProcessControl.CProcessID.Deployer);
                ProcessStop((int)ProcessControl.CInterfaceApplicationCode.RealTimePatrol, ApplicationConfig.RealTimePatrol.Host, ApplicationConfig.RealTimePatrol.ServerProcessPort, ProcessControl.CProcessID.RealTimePatrol);
            }
            finally
            {
                if (MyLock)
                {
                    System.Threading.Monitor.Exit(LockToCheckProcess);
                }
            }
        }

        /// <summary>
        /// Checks all nine programs without launching any, then the database last.
        /// </summary>
        public void ProcessCheckAll()
        {
            bool MyLock = false;
            try
            {
                //Para evitar que vários eventos aconteçam ao mesmo tempo
                System.Threading.Monitor.Enter(LockToCheckProcess, ref MyLock);
                Check((int)ProcessControl.CInterfaceApplicationCode.ProgramSchedule, ApplicationConfig.ProgramSchedule.Host, ApplicationConfig.ProgramSchedule.ServerProcessPort, "Scheduler", ProcessControl.CProcessID.ProgramSchedule);
                Check((int)ProcessControl.CInterfaceApplicationCode.CreateReport, ApplicationConfig.CreateReport.Host, ApplicationConfig.CreateReport.ServerProcessPort, "ReportGen", ProcessControl.CProcessID.CreateReport);
                Check((int)ProcessControl.CInterfaceApplicationCode.FileServer, ApplicationConfig.FileServer.Host, ApplicationConfig.FileServer.ServerProcessPort, "FileCatcher", ProcessControl.CProcessID.FileServer);
                Check((int)ProcessControl.CInterfaceApplicationCode.ImportDownload, ApplicationConfig.ImportDownload.Host, ApplicationConfig.ImportDownload.ServerProcessPort, "FileImport", ProcessControl.CProcessID.ImportDownload);
                Check((int)ProcessControl.CInterfaceApplicationCode.Deployer, ApplicationConfig.Deployer.Host, ApplicationConfig.Deployer.ServerProcessPort, "Deployer", ProcessControl.CProcessID.Deployer);
                Check((int)ProcessControl.CInterfaceApplicationCode.RealTimePatrol, ApplicationConfig.RealTimePatrol.Host, ApplicationConfig.RealTimePatrol.ServerProcessPort, "TraxxerEngine", ProcessControl.CProcessID.RealTimePatrol);
                Check((int)ProcessControl.CInterfaceApplicationCode.CommCenter, ApplicationConfig.CommCenter.Host, ApplicationConfig.CommCenter.ServerProcessPort, "Comm", ProcessControl.CProcessID.CommCenter);
                Check((int)ProcessControl.CInterfaceApplicationCode.ConvertDownloadUpload, ApplicationConfig.ConvertDownloadUpload.Host, ApplicationConfig.ConvertDownloadUpload.ServerProcessPort, "XMLTranslator", ProcessControl.CProcessID.ConvertDownloadUpload);
                Check((int)ProcessControl.CInterfaceApplicationCode.FileClient, ApplicationConfig.FileClient.Host, ApplicationConfig.FileClient.ServerProcessPort, "FilePitcher", ProcessControl.CProcessID.FileClient);
                VerifyConnectionApplicationToDataBase();
            }
            finally
            {
                if (MyLock)
                {
                    System.Threading.Monitor.Exit(LockToCheckProcess);
                }
            }
        }

        /// <summary>
        /// Launches every Active program whatever its AutoStart flag, without waiting; the lock is
        /// released before ProcessCheckAll, which takes it again itself. Programs just launched may
        /// not be reachable yet, so that check can report errors.
        /// </summary>
        public void ProcessStartAll()
        {
            bool MyLock = false;
            try
            {
                //Para evitar que vários eventos aconteçam ao mesmo tempo
                System.Threading.Monitor.Enter(LockToCheckProcess, ref MyLock);
                if (ApplicationConfig.ProgramSchedule.Active)
                {
                    ProcessStart((int)ProcessControl.CInterfaceApplicationCode.ProgramSchedule, ApplicationConfig.ProgramSchedule.Path, false);
                }
                if (ApplicationConfig.CreateReport.Active)
                {
                    ProcessStart((int)ProcessControl.CInterfaceApplicationCode.CreateReport, ApplicationConfig.CreateReport.Path, false);
                }
                if (ApplicationConfig.FileServer.Active)
                {
                    ProcessStart((int)ProcessControl.CInterfaceApplicationCode.FileServer, ApplicationConfig.FileServer.Path, false);
                }
                if (ApplicationConfig.ImportDownload.Active)
                {
                    ProcessStart((int)ProcessControl.CInterfaceApplicationCode.ImportDownload, ApplicationConfig.ImportDownload.Path, false);
                }
                if (ApplicationConfig.Deployer.Active)
                {
                    ProcessStart((int)ProcessControl.CInterfaceApplicationCode.Deployer, ApplicationConfig.Deployer.Path, false);
               }
                if (ApplicationConfig.RealTimePatrol.Active)
                {
                    ProcessStart((int)ProcessControl.CInterfaceApplicationCode.RealTimePatrol, ApplicationConfig.RealTimePatrol.Path, false);
               }
                if (ApplicationConfig.CommCenter.Active)
                {
                    ProcessStart((int)ProcessControl.CInterfaceApplicationCode.CommCenter, ApplicationConfig.CommCenter.Path, false);
                }
                if (ApplicationConfig.ConvertDownloadUpload.Active)
                {
                    ProcessStart((int)ProcessControl.CInterfaceApplicationCode.ConvertDownloadUpload, ApplicationConfig.ConvertDownloadUpload.Path, false);
                }
                if (ApplicationConfig.FileClient.Active)
                {
                    ProcessStart((int)ProcessControl.CInterfaceApplicationCode.FileClient, ApplicationConfig.FileClient.Path, false);
               }
            }
            finally
            {
                if (MyLock)
                {
                    System.Threading.Monitor.Exit(LockToCheckProcess);
                }
            }
            ProcessCheckAll();
        }

        /// <summary>
        /// True only when none of the five mutexes is held; the chain stops at the first one found.
        /// </summary>
        protected bool CheckAllProcessIsStopedToRestart()
        {
            bool ReturnValue = false;
            if (!CheckMutexExist(ProcessControl.CProcessID.CreateReport)
            && !CheckMutexExist(ProcessControl.CProcessID.ImportDownload)
            && !CheckMutexExist(ProcessControl.CProcessID.ProgramSchedule)
            && !CheckMutexExist(ProcessControl.CProcessID.RealTimePatrol)
            && !CheckMutexExist(ProcessControl.CProcessID.Deployer))
            {
                ReturnValue = true;
            }
            return ReturnValue;
        }

        /// <summary>
        /// Replaces the snapshot without taking LockToCheckProcess.
        /// </summary>
        public void ReloadConfig()
        {
            ApplicationConfig = DataModule.CDataModuleControl.GetApplicationConfig();
        }


        /// <summary>
        /// Handler for the watcher's Changed event; it runs on the watcher's thread and waits for
        /// any pass or batch operation holding the lock.
        /// </summary>
        protected void ProcessConfigChanged(object sender, System.IO.FileSystemEventArgs e)
        {
            bool MyLock = false;
            try
            {
                //Para evitar que vários eventos aconteçam ao mesmo tempo
                System.Threading.Monitor.Enter(LockToCheckProcess, ref MyLock);
                // Set on every event, including those skipped by the five-second rule below.
                ConfigUpdate = true;
                // Trace: one save raising events at t and t+0.1 s: the first reloads and sets
                // ConfigLastChange near t+1 s; the second waits on the lock, then finds t+1+5 s
                // later than now and skips the reload.
                if (ConfigLastChange == DateTime.MinValue
                ||  ConfigLastChange.AddSeconds(5) < DateTime.Now
                )
                {
                    try
                    {
                        // The one-second pause before reading gives a file still being written
                        // time to be completed.
                        System.Threading.Thread.Sleep(1000);
                        DataModule.CDataModuleControl.LoadConfig();
                        // As a service, the loop stops the programs with the old configuration
                        // and then takes the new one itself.
                        if (!AsService)
                        {
                            ApplicationConfig = DataModule.CDataModuleControl.GetApplicationConfig();
                        }
                        // The reload is reported under the Guardian code.
                        SetStatus((int)ProcessControl.CInterfaceApplicationCode.Guardian, GSProcessStatus.Reload);
                    }
                    finally
                    {
                        // The timestamp is set even when LoadConfig throws, so a bad file is not
                        // read again for five seconds; the exception still leaves the handler.
                        ConfigLastChange = DateTime.Now;
                    }
                }
            }
            finally
            {
                if (MyLock)
                {
                    System.Threading.Monitor.Exit(LockToCheckProcess);
                }
            }
        }

	}

}
