using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Xunit;
using ProcessManager;
using Code = ProcessControl.CInterfaceApplicationCode;

// Guardian.exe's CProcessManager, set going as Guardian sets it, read off its status and log events.
// The database is the MariaDB of .ci/mariadb (root, password guardtour).
public class GuardianTests
{
    /// <summary>
    /// The manager adds events from its own thread; asserts read the list only after Verify has
    /// ended that thread.
    /// </summary>
    readonly List<string> Events = new List<string>();

    /// <summary>
    /// Event keys are plain strings, e.g. Status(3, 5) is "3 status 5" and Log(3, 5) is "3 log 5".
    /// </summary>
    static string Status(int Process, byte Code) { return Process + " status " + Code; }
    static string Log(int Process, byte Code) { return Process + " log " + Code; }

    // Saves Config.XML with every service off but those Edit turns on, and starts a manager on it.
    CProcessManager Start(Action<ApplicationConfig.CApplicationConfig> Edit)
    {
        Save(c =>
        {
            // Every service starts inactive, so only the services Edit turns on can produce
            // events.
            c.ProgramSchedule.Active = c.CreateReport.Active = c.FileServer.Active = c.ImportDownload.Active = c.Deployer.Active = c.RealTimePatrol.Active = c.CommCenter.Active = c.ConvertDownloadUpload.Active = c.FileClient.Active = false;
            // Off by default, so a later Save does not stop and start processes; only the test of
            // that behaviour turns it on.
            c.Guardian.StopAndStartProcessWhenConfigChanged = false;
            c.GDB.Alias = "mysql";
            c.GDB.Password = "guardtour";
            Edit(c);
        });
        // Loaded again after the save, so the data module sees this test's database settings.
        DataModule.CDataModuleControl.LoadConfig();
        var manager = new CProcessManager() { AsService = true };
        manager.OnSetStatus += (s, p, c) => { lock (Events) Events.Add(Status(p, c)); };
        manager.OnSetLog += (s, p, c) => { lock (Events) Events.Add(Log(p, c)); };
        manager.Start();
        return manager;
    }

    static void Save(Action<ApplicationConfig.CApplicationConfig> Edit)
    {
        // The current file is loaded first, so settings Edit leaves alone are saved unchanged.
        var config = new ApplicationConfig.CApplicationConfig().Load();
        Edit(config);
        config.Save();
    }

    // One verification pass, then the thread is let end.
    static void Verify(CProcessManager Manager)
    {
        // Setting the flag asks for one pass; the manager clears it when the pass is done.
        Manager.EnableVerifyConnections = true;
        Assert.True(SpinWait.SpinUntil(() => !Manager.EnableVerifyConnections, 30000));
        // DoTerminate ends the thread, so no further events arrive once the asserts start.
        Manager.DoTerminate = true;
        Assert.True(SpinWait.SpinUntil(() => !Manager.IsRunning, 5000));
    }

    [Fact]
    public void ActiveAutoStartServiceIsStarted_MissingPathIsAnError_InactiveIsLeftAlone()
    {
        string program = Path.Combine(Path.GetTempPath(), "GuardianTests", "Svc.exe");
        Directory.CreateDirectory(Path.GetDirectoryName(program));
        // /bin/true exits at once, which is all a started service needs here; the test needs a
        // system that has it.
        File.Copy("/bin/true", program, true);
        Verify(Start(c =>
        {
            c.ProgramSchedule.Active = c.ProgramSchedule.AutoStart = true;
            c.ProgramSchedule.Path = program;
            c.CreateReport.Active = c.CreateReport.AutoStart = true;
            // This folder is never created, so the start must fail.
            c.CreateReport.Path = Path.Combine(Path.GetTempPath(), "GuardianTests", "Missing", "ReportGen.EXE");
            // AutoStart without Active: FileServer must produce no event at all.
            c.FileServer.AutoStart = true;
        }));

        Assert.Contains(Log(Code.ProgramSchedule, CProcessLogCode.Inactive), Events);
        Assert.Contains(Log(Code.ProgramSchedule, CProcessLogCode.Started), Events);
        Assert.Contains(Status(Code.ProgramSchedule, GSProcessStatus.Started), Events);
        Assert.DoesNotContain(Log(Code.ProgramSchedule, CProcessLogCode.NotStarted), Events);
        Assert.Contains(Log(Code.CreateReport, CProcessLogCode.NotStarted), Events);
        Assert.Contains(Status(Code.CreateReport, GSProcessStatus.Error), Events);
        Assert.DoesNotContain(Log(Code.CreateReport, CProcessLogCode.Started), Events);
        Assert.DoesNotContain(Events, e => e.StartsWith(Code.FileServer + " "));
    }

    [Fact]
    public void DatabaseIsConnected_AndErrorConnectionWhenTheServerRefuses()
    {
        // Any connection left from an earlier test is closed, so the pass has to connect again and
        // report Check first.
        if (DataModule.CDataModuleControl.GetConnection() != null) DataModule.CDataModuleControl.GetConnection().Close();
        Verify(Start(c => { }));
        // With every service off, the two database statuses are the only events.
        Assert.Equal(new[] { Status(Code.DataBaseServer, GSProcessStatus.Check), Status(Code.DataBaseServer, GSProcessStatus.Connected) }, Events);

        Events.Clear();
        // The good connection is closed first; otherwise the wrong password would never be tried.
        DataModule.CDataModuleControl.GetConnection().Close();
        Verify(Start(c => c.GDB.Password = "wrong"));
        Assert.Equal(new[] { Status(Code.DataBaseServer, GSProcessStatus.Check), Status(Code.DataBaseServer, GSProcessStatus.ErrorConnection) }, Events);
    }

    [Fact]
    public void ConfigEditIsPickedUp_AndTheRestartSetIsStoppedBeforeTheNextPass()
    {
        var manager = Start(c => c.Guardian.StopAndStartProcessWhenConfigChanged = true);
        Save(c => c.FileServer.Active = true);
        // Reload shows that the watcher picked up the saved edit.
        Assert.True(SpinWait.SpinUntil(() => { lock (Events) return Events.Contains(Status(Code.Guardian, GSProcessStatus.Reload)); }, 10000));
        Verify(manager);

        Assert.Contains(Log(Code.ProgramSchedule, CProcessLogCode.Finalizing), Events);
        Assert.Contains(Log(Code.FileServer, CProcessLogCode.StartingCheck), Events);
        // The manager has no way to end its watcher, which would reload the shared config each
        // time a later test saves Config.XML.
        ((FileSystemWatcher)typeof(CProcessManager).GetField("WatcherProcessConfig", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(manager)).Dispose();
    }
}
