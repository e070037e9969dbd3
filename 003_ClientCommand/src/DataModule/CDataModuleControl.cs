using System;
using System.Data;
using System.Data.Odbc;

namespace DataModule
{
    /// <summary>
    /// Holds the configuration and the database connection of the Guardian process. LoadConfig reads
    /// Config.XML again; OpenDatabase opens the GDB section's database through CDataModuleCustomMain.
    /// </summary>
    public class CDataModuleControl
    {
        private static ApplicationConfig.CApplicationConfig ApplicationConfig;
        private static CDataModuleCustomMain DataModuleCustomMain = new CDataModuleCustomMain();

        public static void LoadConfig()
        {
            ApplicationConfig = new ApplicationConfig.CApplicationConfig().Load();
        }

        public static ApplicationConfig.CApplicationConfig GetApplicationConfig()
        {
            // The first call loads Config.XML; later calls return that copy until LoadConfig reads
            // the file again.
            if (ApplicationConfig == null)
                LoadConfig();
            return ApplicationConfig;
        }

        public static bool OpenDatabase()
        {
            // Config.XML is not read again here: after it changes, LoadConfig must run first for
            // new GDB values to be used.
            DataModuleCustomMain.Driver = GetApplicationConfig().GDB.Driver;
            DataModuleCustomMain.Host = GetApplicationConfig().GDB.Host;
            DataModuleCustomMain.Alias = GetApplicationConfig().GDB.Alias;
            DataModuleCustomMain.User = GetApplicationConfig().GDB.User;
            DataModuleCustomMain.Password = GetApplicationConfig().GDB.Password;
            return DataModuleCustomMain.OpenDatabase();
        }

        public static OdbcConnection GetConnection()
        {
            return DataModuleCustomMain.Connection;
        }

        public static ConnectionState GetConnectionState()
        {
            // Closed also stands for no connection yet, so callers need not test for null.
            return DataModuleCustomMain.Connection == null ? ConnectionState.Closed : DataModuleCustomMain.Connection.State;
        }
    }
}
