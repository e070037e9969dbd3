using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using DataModule;

// Config.exe's database check, run as CheckDataBase runs it, against the MariaDB server that
// .ci/mariadb starts on 127.0.0.1 (root, password "guardtour"), on a test-only database.
public class DataBaseTests
{
    const string Alias = "GuardTourTest", Password = "guardtour";

    static object Scalar(string Sql)
    {
        using (var connection = new OdbcConnection("DRIVER={MySQL ODBC 3.51 Driver};SERVER=127.0.0.1;UID=root;PASSWORD=" + Password + ";OPTION=3"))
        {
            connection.Open();
            return new OdbcCommand(Sql, connection).ExecuteScalar();
        }
    }

    // Saves the GDB settings as the GDB tab does, then runs CheckDataBase's steps on a missing
    // database: LoadConfig, OpenDatabase fails, the errors are cleared, CreateNewDataBase (the user
    // said yes). DataBase.SQL is read next to the running exe (the test runner), so it is put there.
    // Returns the messages that the error list showed.
    static List<string> CheckAndCreate(string GdbPassword)
    {
        var config = new ApplicationConfig.CApplicationConfig().Load();
        config.GDB.Host = "127.0.0.1";
        config.GDB.User = "root";
        config.GDB.Password = GdbPassword;
        config.GDB.Alias = Alias;
        config.Save();
        string script = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "DataBase.SQL");
        File.Copy(Path.Combine(Path.GetDirectoryName(new Uri(typeof(CDataModuleTools).Assembly.CodeBase).LocalPath), "DataBase.SQL"), script, true);
        var shown = new List<string>();
        var timer = new Timer() { Interval = 100 };
        timer.Tick += (s, e) => { foreach (Form form in Application.OpenForms.Cast<Form>().ToList()) { shown.Add(FrameWorkForm.FormMessage.Message); form.DialogResult = DialogResult.OK; } };
        try
        {
            timer.Start();
            CDataModuleTools.LoadConfig(null);
            Assert.False(CDataModuleTools.OpenDatabase(CDataModuleTools.ApplicationConfig.GDB.Alias));
            ErrorControl.CErrorList.DeleteAll();
            CDataModuleTools.CreateNewDataBase(Alias, 1);
        }
        finally
        {
            timer.Dispose();
            File.Delete(script);
        }
        return shown;
    }

    [Fact]
    public void MissingDataBaseIsCreatedWithItsDefaultRows_AndTheDataModulesOpenIt()
    {
        try
        {
            Assert.Empty(CheckAndCreate(Password));
            Assert.Equal("Administrator", Scalar("Select Name From " + Alias + ".User Where Code = 1 And Password = '7C231048'"));
            Assert.Equal("GolComm 127.0.0.1:5131", Scalar("Select Concat(Description, ' ', Host, ':', Port) From " + Alias + ".Server Where Code = 1"));
            Assert.Equal(255L, Convert.ToInt64(Scalar("Select Count(*) From " + Alias + ".DataRegister")));
            Assert.Equal(16842752, Convert.ToInt32(Scalar("Select Version From " + Alias + ".VersionControl")));

            Assert.True(CDataModuleTools.OpenDatabase(Alias));
            CDataModuleControl.LoadConfig();
            Assert.True(CDataModuleControl.OpenDatabase());
        }
        finally
        {
            Scalar("Drop Database If Exists " + Alias);
        }
    }

    [Fact]
    public void WrongPasswordShowsTheErrorAndCreatesNothing()
    {
        Assert.Equal(new[] { "Cannot create the database." }, CheckAndCreate("wrong"));
        Assert.Equal(0L, Convert.ToInt64(Scalar("Select Count(*) From information_schema.SCHEMATA Where SCHEMA_NAME = '" + Alias + "'")));
    }
}
