using Xunit;

// Config.exe -i -t<mask> sets each service's Active flag in Config.XML by the mask bits.
public class ConfigProgramTests
{
    static ApplicationConfig.CApplicationConfig Run(string mask)
    {
        typeof(ProcessConfig.FormMain).Assembly.EntryPoint.Invoke(null, new object[] { new[] { "-i", mask } });
        return new ApplicationConfig.CApplicationConfig().Load();
    }

    static bool[] Active(ApplicationConfig.CApplicationConfig c)
    {
        return new[] { c.CommCenter.Active, c.ConvertDownloadUpload.Active, c.FileServer.Active, c.FileClient.Active, c.ImportDownload.Active,
            c.CreateReport.Active, c.Deployer.Active, c.ProgramSchedule.Active, c.RealTimePatrol.Active, c.GDB.Active };
    }

    [Fact]
    public void SilentModeSetsActiveByTheMaskBits()
    {
        var config = Run("-t6");
        Assert.Equal(new[] { true, true, false, false, false, false, false, false, false, false }, Active(config));
        Assert.True(config.CheckRegister);
        Assert.All(Active(Run("-t0")), Assert.False);
        // A mask that does not parse means every module.
        Assert.All(Active(Run("-tx")), Assert.True);
    }
}
