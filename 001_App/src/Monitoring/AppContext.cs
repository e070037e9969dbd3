using App.Protocol;
using ApplicationConfig;
using DataModule;

namespace App.Monitoring
{
    /// <summary>
    /// The comm center's config and database, kept by ClientCommand's data module: Reload reads
    /// Config.XML again, OpenDatabase opens the GDB section's database and leaves its errors in
    /// ErrorControl.CErrorList.
    /// </summary>
    public static class AppContext
    {
        private static DataSender sender;

        /// <summary>
        /// Forgets the sender of an earlier start.
        /// </summary>
        public static void Initialize()
        {
            sender = null;
        }

        public static CApplicationConfig Get()
        {
            return CDataModuleControl.GetApplicationConfig();
        }

        public static void Reload()
        {
            CDataModuleControl.LoadConfig();
        }

        public static bool OpenDatabase()
        {
            return CDataModuleControl.OpenDatabase();
        }

        public static void SetSender(DataSender value)
        {
            sender = value;
        }
    }
}
