/*
 * Builds, saves and reloads the application's settings as one tree of section objects, stored as
 * XML in a Config folder under the program-data path. The constructor creates every section.
 * LoadDefault fills the sections with fixed hosts, ports and folders built from the installation
 * and program-data paths. Save writes the tree and stamps it with an MD5 checksum in Register, and
 * Load reads it back, sets CheckRegister from a fresh checksum and creates the working
 * directories. Save and Load both hash through CalculateRegister, so they must hash objects of the
 * same shape.
 */
using System;
using System.Xml.Serialization; 
using CustomFunction;
using ApplicationLog;
 
namespace ApplicationConfig
{ 
    /// <summary>
    /// Map display settings. Every field is public, so XmlSerializer writes each one as an element,
    /// and the class is marked serializable so BinaryFormatter can include it when the checksum is
    /// computed.
    /// </summary>
    [Serializable()]
    public class CConfigMap
    {
        public String Key;
        public int Zoom;
        public int Type;
        public Boolean EnableZoom;
        public Boolean EnableFind;
        public Boolean EnableOverView;
        public Boolean EnableSelectType; 
    }
    
    /// <summary>
    /// The BinaryFormatter hash in CalculateRegister walks this object graph, so this class and
    /// each section type it holds must stay serializable or the checksum comes back empty.
    /// </summary>
    [Serializable()]
    public class CApplicationConfig
    {
        /// <summary>
        /// A const is not stored in the instance, so neither serializer writes it; only the Version
        /// field, copied from it in Save, reaches the file.
        /// </summary>
        [NonSerialized()]
        protected const int ConstVersion = 1;

        public CConfigCommCenter CommCenter;
        public CConfigConvertDownloadUpload ConvertDownloadUpload;
        public CConfigGDB GDB;
        public CConfigProgramSchedule ProgramSchedule;
        public CConfigFileServer FileServer;
        public CConfigFileClient FileClient;
        public CConfigImportDownload ImportDownload;
        public CConfigCreateReport CreateReport;
        public CConfigDeployer Deployer;
        public CConfigRealTimePatrol RealTimePatrol;
        public CConfigGuardTour GuardTour;
        public CConfigGuardTourManager GuardTourManager;
        public CConfigGuardian Guardian;
        public CConfigMap Map ;
        public CConfigProcess Process;
        public CConfigEnterprise Enterprise;
        /// <summary>
        /// Set to ConstVersion by Save just before writing, so a loaded file reports the version of
        /// the code that saved it.
        /// </summary>
        public int Version;
        /// <summary>
        /// Hex MD5 checksum of the rest of the settings, computed with this field blanked. An empty
        /// value is what Save writes on its first pass and what CalculateRegister returns on
        /// failure.
        /// </summary>
        public String Register;

        /// <summary>
        /// Result of the checksum comparison made in Load. NonSerialized only affects
        /// BinaryFormatter, so this public field still appears in the XML; it is recomputed on
        /// every Load.
        /// </summary>
        [NonSerialized()]
        public Boolean CheckRegister;

        /// <summary>
        /// True only when Load read and parsed the XML file; false when the file was missing.
        /// </summary>
        [NonSerialized()]
        public Boolean CheckLoad;

        /// <summary>
        /// Each section is created here because XmlSerializer calls this constructor before filling
        /// fields, so a section absent from an older file is still a non-null object, carrying its
        /// own constructor values rather than the LoadDefault ones.
        /// </summary>
        public CApplicationConfig()
        {
            try
            {
                CommCenter = new CConfigCommCenter();
                ConvertDownloadUpload = new CConfigConvertDownloadUpload();
                GDB = new CConfigGDB();
                ProgramSchedule = new CConfigProgramSchedule();
                FileServer = new CConfigFileServer();
                FileClient = new CConfigFileClient();
                ImportDownload = new CConfigImportDownload();
                CreateReport = new CConfigCreateReport();
                Deployer = new CConfigDeployer();
                RealTimePatrol = new CConfigRealTimePatrol();
                GuardTour = new CConfigGuardTour();
                GuardTourManager = new CConfigGuardTourManager();
                Guardian = new CConfigGuardian();
                Map = new CConfigMap();
                Process = new CConfigProcess();
                Enterprise = new CConfigEnterprise();
            }
            catch (Exception vError)
            {
                // Construction failures are logged rather than thrown, which can leave later
                // sections null.
                CApplicationLog.Write(vError, false);
            }
        }

        /// <summary>
        /// Overwrites the fields of this same instance and returns it, so callers receive the
        /// existing object, not a new one.
        /// </summary>
        public CApplicationConfig LoadDefault()
        {
            // Executable paths below hang off the installation folder; data folders hang off the
            // program-data folder.
            String vPath = CustomFunction.CCustomFunction.GetInstallationPath() ;
            String vPathProgramData = CustomFunction.CCustomFunction.GetProgramDataPath();

            try
            {
                // Cleared so a default tree carries no checksum until Save computes one.
                Register = "";

                GDB.Host = "127.0.0.1";
                GDB.Port = 3306;
                GDB.Alias = "Gol";
                GDB.User = "root";
                GDB.Password = "<db-password>";
                GDB.Driver = "{MySQL ODBC 3.51 Driver}";
                GDB.Active = true;

                FileServer.Host = "127.0.0.1";
                FileServer.ServerProcessPort = 5125;
                FileServer.LocationAutomatic = false;
                // File paths here pass false as the first PathCombine argument and folder paths
                // pass true.
                FileServer.Path = CustomFunction.CCustomFunction.PathCombine(false, new String[]{vPath , "FileCatcher" , "FileCatcher.EXE"});
                FileServer.AutoStart = true;
                FileServer.Active = true;
                FileServer.TargetPath = CustomFunction.CCustomFunction.PathCombine(true, new String[] { vPathProgramData, "File", "TransferFile", "Temp" });
                FileServer.TargetPathXML = CustomFunction.CCustomFunction.PathCombine(true, new String[] { vPathProgramData, "File", "DownloadXML"});
                FileServer.TargetPathBackup = CustomFunction.CCustomFunction.PathCombine(true, new String[] { vPathProgramData, "File", "TransferFile", "Backup" });
                FileServer.TargetPathExt = CustomFunction.CCustomFunction.PathCombine(true, new String[] { vPathProgramData, "File", "TransferFile", "Ext" });
                FileServer.TargetPathInvalid = CustomFunction.CCustomFunction.PathCombine(true, new String[] { vPathProgramData, "File", "TransferFile", "Invalid" });

                FileClient.Host = "127.0.0.1";
                FileClient.ServerProcessPort = 5133;
                FileClient.LocationAutomatic = false;
                FileClient.Path = CustomFunction.CCustomFunction.PathCombine(false, new String[] { vPath, "FilePitcher",  "FilePitcher.EXE" });
                FileClient.AutoStart = false;
                FileClient.Active = false;
                // The same DownloadXML folder is FileServer.TargetPathXML,
                // ImportDownload.SourcePath and ConvertDownloadUpload.PathXML, so renaming it in
                // one section must be matched in the others.
                FileClient.SourcePath = CustomFunction.CCustomFunction.PathCombine(true, new String[] { vPathProgramData, "File", "DownloadXML"});
                FileClient.TargetPathBackup = CustomFunction.CCustomFunction.PathCombine(true, new String[] { vPathProgramData, "File", "TransferFile", "Backup" });
                FileClient.Compact = false ;
                FileClient.Filter = "*.*";
                FileClient.FileServerHost = "127.0.0.1";
                // Matches FileServer.ServerProcessPort (5125), so changing one port requires
                // changing the other.
                FileClient.FileServerPort = 5125;
                
                ImportDownload.Host = "127.0.0.1";
                // Each process section gets its own ServerProcessPort from 5125 to 5133, and
                // CommCenter's download listeners use 5120 to 5123; new values must not collide
                // with these.
                ImportDownload.ServerProcessPort = 5127;
                ImportDownload.LocationAutomatic = false;
                ImportDownload.Path = CustomFunction.CCustomFunction.PathCombine(false, new String[] { vPath, "FileImport" , "FileImport.EXE" });
                ImportDownload.AutoStart = true;
                ImportDownload.Active = true;
                ImportDownload.SourcePath = CustomFunction.CCustomFunction.PathCombine(true, new String[] { vPathProgramData, "File", "DownloadXML"}); ;
                ImportDownload.TargetPathImported = CustomFunction.CCustomFunction.PathCombine(true, new String[] { vPathProgramData, "File", "ImportXML", "Imported" });
                ImportDownload.TargetPathInvalid = CustomFunction.CCustomFunction.PathCombine(true, new String[] { vPathProgramData, "File", "ImportXML", "Invalid" });

                CreateReport.Host = "127.0.0.1";
                CreateReport.ServerProcessPort = 5126;
                CreateReport.LocationAutomatic = false;
                CreateReport.Path = CustomFunction.CCustomFunction.PathCombine(false, new String[] { vPath, "ReportGen",  "ReportGen.EXE" });
                CreateReport.AutoStart = true;
                CreateReport.Active = true;
                CreateReport.PathReportTargetFile = CustomFunction.CCustomFunction.PathCombine(true, new String[] { vPathProgramData, "File", "Report"});

                ProgramSchedule.Host = "127.0.0.1";
                ProgramSchedule.ServerProcessPort = 5128;
                ProgramSchedule.LocationAutomatic = false;
                ProgramSchedule.Path = CustomFunction.CCustomFunction.PathCombine(false, new String[] { vPath, "Scheduler",  "Scheduler.EXE" });
                ProgramSchedule.AutoStart = true;
                ProgramSchedule.Active = true;
                // Same folder as CommCenter.PathDownload and ConvertDownloadUpload.PathDownload.
                ProgramSchedule.PathToCreateFile = CustomFunction.CCustomFunction.PathCombine(true, new String[] { vPathProgramData, "File", "Comm","Temp" });
                ProgramSchedule.LocalTransferFile = true;

                Deployer.Host = "127.0.0.1";
                Deployer.ServerProcessPort = 5129;
                Deployer.LocationAutomatic = false;
                Deployer.Path = CustomFunction.CCustomFunction.PathCombine(false, new String[] { vPath, "Deployer", "Deployer.EXE" });
                Deployer.AutoStart = true;
                Deployer.Active = true;
                Deployer.PathReportTargetFile = CustomFunction.CCustomFunction.PathCombine(true, new String[] { vPathProgramData, "File", "Report"});
                Deployer.SmtpHost = "mail.vendor.example";
                Deployer.SmtpPort = 25;
                Deployer.SmtpUser = "";
                Deployer.SmtpPassword = "";
                Deployer.MaxTrySendEmail = 5;
                Deployer.MinTimeBetweenTrySendEmail = 3;



                RealTimePatrol.Host = "127.0.0.1";
                RealTimePatrol.ServerProcessPort = 5130;
                RealTimePatrol.LocationAutomatic = false;
                RealTimePatrol.Path = CustomFunction.CCustomFunction.PathCombine(false, new String[] { vPath, "TraxxerEngine",  "TraxxerEngine.EXE" });
                RealTimePatrol.AutoStart = true;
                RealTimePatrol.Active = true;
                RealTimePatrol.Tolerance = 0;
                RealTimePatrol.TimeToReloadPatrol = 30;
                RealTimePatrol.TimeToCheckNewEvent = 1;

                CommCenter.Host = "127.0.0.1";
                CommCenter.ServerProcessPort = 5131;
                CommCenter.LocationAutomatic = false;
                CommCenter.Path = CustomFunction.CCustomFunction.PathCombine(false, new String[] { vPath, "Comm", "Comm.EXE" });
                CommCenter.AutoStart = true;
                CommCenter.Active = true;
                CommCenter.SetGuardusClock = true;
                CommCenter.ClearGuardusData = false;
                CommCenter.DownloadCollectorEnabled = false;
                CommCenter.DownloadNetEnabled = false;
                CommCenter.DownloadNetPort = 5120;
                CommCenter.DownloadSerialEnabled = false;
                CommCenter.DownloadSerialPort = 1;
                CommCenter.DownloadUSBCableEnabled = false;
                CommCenter.DownloadUSBCablePort = 2;
                CommCenter.DownloadUSBCableAutomaticPort = false;
                CommCenter.DownloadUSBEnabled = false;
                CommCenter.DownloadCollectorNetEnabled = false;
                CommCenter.DownloadCollectorNetPort = 5121;
                CommCenter.DownloadGPSEnabled = false;
                CommCenter.DownloadGPSPort = 5122;
                CommCenter.DownloadActiveGuardEnabled = false;
                CommCenter.DownloadActiveGuardPort = 5123;
                CommCenter.MakeDownloadCopy = false;
                CommCenter.PathDownloadCopy = CustomFunction.CCustomFunction.PathCombine(true, new String[] { vPathProgramData, "File", "Comm", "Copy"}); ;
                CommCenter.PathBackup = CustomFunction.CCustomFunction.PathCombine(true, new String[] { vPathProgramData, "File", "Comm", "Backup" }); ;
                CommCenter.PathDownload = CustomFunction.CCustomFunction.PathCombine(true, new String[] { vPathProgramData, "File", "Comm", "Temp" }); ;
                CommCenter.PathInvalid = CustomFunction.CCustomFunction.PathCombine(true, new String[] { vPathProgramData, "File", "Comm", "Invalid" }); ;
                CommCenter.PathProgram = CustomFunction.CCustomFunction.PathCombine(true, new String[] { vPathProgramData, "File", "Comm", "Program"}); ;
                CommCenter.PathDump = CustomFunction.CCustomFunction.PathCombine(true, new String[] { vPathProgramData, "File", "Comm", "Dump" }); ;
                CommCenter.EnableHandshakeGuardusT = true;
                CommCenter.EnableHandshakeGuardusG = true;
                CommCenter.EnableHandshakeThePipe = false;


                ConvertDownloadUpload.Host = "127.0.0.1";
                ConvertDownloadUpload.ServerProcessPort = 5132;
                ConvertDownloadUpload.LocationAutomatic = false;
                ConvertDownloadUpload.Path = CustomFunction.CCustomFunction.PathCombine(false, new String[] { vPath, "XMLTranslator", "XMLTranslator.EXE" });
                ConvertDownloadUpload.AutoStart = true;
                ConvertDownloadUpload.Active = true;
                ConvertDownloadUpload.PathBackup = CustomFunction.CCustomFunction.PathCombine(true, new String[] { vPathProgramData, "File", "XMLTranslator", "Backup"}); ;
                // Shares the Comm Temp folder with CommCenter.PathDownload, and the Comm Program
                // folder below with CommCenter.PathProgram.
                ConvertDownloadUpload.PathDownload = CustomFunction.CCustomFunction.PathCombine(true, new String[] { vPathProgramData, "File", "Comm", "Temp" }); ;
                ConvertDownloadUpload.PathInvalid = CustomFunction.CCustomFunction.PathCombine(true, new String[] { vPathProgramData, "File", "XMLTranslator", "Invalid" }); ;
                ConvertDownloadUpload.PathProgram = CustomFunction.CCustomFunction.PathCombine(true, new String[] { vPathProgramData, "File", "Comm", "Program" }); ;
                ConvertDownloadUpload.PathXML = CustomFunction.CCustomFunction.PathCombine(true, new String[] { vPathProgramData, "File", "DownloadXML" }); ;

                GuardTour.PathReportTargetFile = CustomFunction.CCustomFunction.PathCombine(true, new String[] { vPathProgramData, "File", "Report"});
                GuardTour.RecursiveInsert = false;
                GuardTour.ShowMessageConfirmationEdit = false;
                GuardTour.MaxRecordsToShowInGrid = 50;
                GuardTour.MaxRecordsToShowInMenu = 50;
                GuardTour.OpenReportViewAutomatic = true;
                GuardTour.CloseWaitReportWindowAfterView = true;
                GuardTour.ReportScheduleEmailFrom = "";
                this.GuardTour.MenuType = 1;

                GuardTourManager.TimeVerifyProcess = 30;
                GuardTourManager.HistoricRecordLimit = 10;

                Guardian.TimeVerifyProcess = 30;
                Guardian.AutoStart = true;
                Guardian.AutoStartOnSystemStart = true;
                Guardian.StopAndStartProcessWhenConfigChanged = true;

                Map.Key = "<maps-api-key>" ;
                Map.Zoom = 13 ; 
                Map.Type = 0; 
                Map.EnableZoom = true;
                Map.EnableFind = false;
                Map.EnableOverView = true;
                Map.EnableSelectType = true;

                Process.Password = 123456 ;
                Process.UserCode = 123456 ;
                Process.LogText = 0;
                
                Enterprise.Code = 1;

            }
            catch (System.Exception vError)
            {
                // A failure part way leaves the sections after the failing line at their
                // constructor values.
                CApplicationLog.Write(vError, false);
            }

            return this;
        }
        
        /// <summary>
        /// Writes the file twice. The first pass saves with Register blanked, the file is read
        /// back, the checksum is computed on that read-back copy, and the second pass saves this
        /// object with the checksum filled in.
        /// </summary>
        public void Save()
        {
            System.IO.Stream vStream = null;

            try
            {
                // Stamped before the first write so the hashed copy and the final file carry the
                // same Version.
                Version = ConstVersion;
                String vPath = CustomFunction.CCustomFunction.PathCombine(false, new String[] { CustomFunction.CCustomFunction.GetProgramDataPath() , "Config", "Config.XML" });
                // CreateDirectory does nothing if the folder exists, so File.Create below never
                // fails for a missing Config folder.
                System.IO.Directory.CreateDirectory(CustomFunction.CCustomFunction.PathCombine(false, new String[] {CustomFunction.CCustomFunction.GetProgramDataPath(), "Config" }));
                vStream = System.IO.File.Create(vPath);
                // Blanked before serializing so the hashed copy matches what CalculateRegister
                // sees in Load, where the stored checksum is also blanked before hashing.
                Register = "";

                XmlSerializer vSerializer = new XmlSerializer(this.GetType());

                vSerializer.Serialize(vStream, this);

                vStream.Close();

                // Hashing the deserialized copy, not this instance, means the checksum covers the
                // object exactly as Load will rebuild it from the XML, including any value that
                // does not survive an XML round trip.
                vStream = System.IO.File.Open(vPath,System.IO.FileMode.Open,System.IO.FileAccess.Read);
                CApplicationConfig ApplicationConfig = (CApplicationConfig)vSerializer.Deserialize(vStream);
                vStream.Close();
                Register = CalculateRegister(ApplicationConfig);

                // File.Create truncates the first-pass file, so the final file is the same content
                // plus the checksum.
                vStream = System.IO.File.Create(vPath);
                vSerializer = new XmlSerializer(this.GetType());
                vSerializer.Serialize(vStream, this);
                vStream.Close();

            }
            catch (System.Exception vError)
            {
                CApplicationLog.Write(vError, false);
            }

        }

        /// <summary>
        /// Serializes the given object with BinaryFormatter and returns the hex MD5 of the bytes.
        /// The caller's Register value is saved, blanked for hashing and put back, so the checksum
        /// never covers itself.
        /// </summary>
        protected String CalculateRegister(CApplicationConfig ApplicationConfig)
        {
            String vRegister;
            String vOldRegister;
            System.Security.Cryptography.MD5 vMD5 = System.Security.Cryptography.MD5.Create();

            try
            {
                vOldRegister = ApplicationConfig.Register;
                ApplicationConfig.Register = "";
                // CheckRegister is NonSerialized and is skipped by BinaryFormatter; Load
                // overwrites it with the comparison result straight afterwards.
                ApplicationConfig.CheckRegister = false;
                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter vBinaryFormatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                System.IO.MemoryStream vStream = new System.IO.MemoryStream();
                vBinaryFormatter.Serialize(vStream, ApplicationConfig);
                // GetBuffer returns the MemoryStream's whole internal array, so the hash is taken
                // over that array as returned rather than over a ToArray copy.
                vRegister = CustomFunction.CCustomFunction.ByteToStringHex(vMD5.ComputeHash(vStream.GetBuffer()));
                ApplicationConfig.Register = vOldRegister;
            }
            catch (System.Exception vError)
            {
                // On failure the result is an empty string, and Register on the passed object is
                // not restored because the restoring line is skipped.
                CApplicationLog.Write(vError, false);
                vRegister = "";
            }

            return vRegister;
        }
        
        /// <summary>
        /// No-op handlers. Load subscribes them to the serializer's events, so unrecognised XML
        /// content is passed over and the matching fields keep their constructor values.
        /// </summary>
        protected void UnknownAttribute(Object sender, XmlAttributeEventArgs e)
        {
        }

        protected void UnknownElement(Object sender, XmlElementEventArgs e)
        {
        }

        protected void UnknownNode(Object sender, XmlNodeEventArgs e)
        {
        }

        protected void UnreferencedObject(Object sender, UnreferencedObjectEventArgs e)
        {
        }

        /// <summary>
        /// Points at the installation folder, while Load and Save read and write Config.XML under
        /// the program-data folder.
        /// </summary>
        public System.String GetConfigPath()
        {
            return CustomFunction.CCustomFunction.PathCombine(true , new String[] { CustomFunction.CCustomFunction.GetInstallationPath(), "Config"}) ;
        }

        /// <summary>
        /// Returns a new deserialized object when the file parses; otherwise it returns this
        /// instance after LoadDefault has reset it. In every case it then checks the checksum,
        /// creates working folders and normalises LogText.
        /// </summary>
        public CApplicationConfig Load()
        {
            System.IO.Stream vStream = null;
            CApplicationConfig vApplicationConfig = null;

            String vPath = CustomFunction.CCustomFunction.PathCombine(false, new String[] {CustomFunction.CCustomFunction.GetProgramDataPath(), "Config", "Config.XML" });

            if (System.IO.File.Exists(vPath))
            {
                try
                {
                    // FileShare.Read lets other processes keep reading the file while it is parsed
                    // here.
                    vStream = System.IO.File.Open(vPath,System.IO.FileMode.Open,System.IO.FileAccess.Read,System.IO.FileShare.Read);

                    XmlSerializer vSerializer = new XmlSerializer(this.GetType());

                    vSerializer.UnknownAttribute += new XmlAttributeEventHandler(UnknownAttribute);
                    vSerializer.UnknownElement += new XmlElementEventHandler(UnknownElement);
                    vSerializer.UnknownNode += new XmlNodeEventHandler(UnknownNode);
                    vSerializer.UnreferencedObject += new UnreferencedObjectEventHandler(UnreferencedObject);

                    vApplicationConfig = (CApplicationConfig)vSerializer.Deserialize(vStream);
                    vStream.Close();
                    // Set only on a successful parse; a parse failure falls to LoadDefault, which
                    // leaves CheckLoad as it was.
                    vApplicationConfig.CheckLoad = true;
                }
                catch (System.Exception vError)
                {
                    if (vStream != null) vStream.Close();
                    CApplicationLog.Write(vError, false);
                    // The stream is closed first so the file is not left locked.
                    vApplicationConfig = LoadDefault();
                }
            }
            else
            {
                vApplicationConfig = LoadDefault();
                vApplicationConfig.CheckLoad=false;
            }
            
            // For a default tree Register is empty, so this is true only if CalculateRegister also
            // returned an empty string.
            vApplicationConfig.CheckRegister = (vApplicationConfig.CalculateRegister(vApplicationConfig) == vApplicationConfig.Register);
           
            if (!vApplicationConfig.CheckRegister)
            {
                if ((vApplicationConfig.Version>0) && (vApplicationConfig.Version<1))
                {
                    vApplicationConfig.CheckRegister=true;
                }
            }

            try
            {
                // Each listed folder field is passed by reference, so the object is updated in
                // place with the adjusted path, and the folder is created if missing.
                CustomFunction.CCustomFunction.SetDirectorySeparatorAndCreate(ref vApplicationConfig.FileServer.TargetPath);
                CustomFunction.CCustomFunction.SetDirectorySeparatorAndCreate(ref vApplicationConfig.FileServer.TargetPathBackup);
                CustomFunction.CCustomFunction.SetDirectorySeparatorAndCreate(ref vApplicationConfig.FileServer.TargetPathExt);
                CustomFunction.CCustomFunction.SetDirectorySeparatorAndCreate(ref vApplicationConfig.FileServer.TargetPathInvalid);
                CustomFunction.CCustomFunction.SetDirectorySeparatorAndCreate(ref vApplicationConfig.FileServer.TargetPathXML);

                CustomFunction.CCustomFunction.SetDirectorySeparatorAndCreate(ref vApplicationConfig.ImportDownload.SourcePath);
                CustomFunction.CCustomFunction.SetDirectorySeparatorAndCreate(ref vApplicationConfig.ImportDownload.TargetPathImported);
                CustomFunction.CCustomFunction.SetDirectorySeparatorAndCreate(ref vApplicationConfig.ImportDownload.TargetPathInvalid);

                CustomFunction.CCustomFunction.SetDirectorySeparatorAndCreate(ref vApplicationConfig.Deployer.PathReportTargetFile);

                CustomFunction.CCustomFunction.SetDirectorySeparatorAndCreate(ref vApplicationConfig.CommCenter.PathBackup);
                CustomFunction.CCustomFunction.SetDirectorySeparatorAndCreate(ref vApplicationConfig.CommCenter.PathDownload);
                CustomFunction.CCustomFunction.SetDirectorySeparatorAndCreate(ref vApplicationConfig.CommCenter.PathInvalid);
                CustomFunction.CCustomFunction.SetDirectorySeparatorAndCreate(ref vApplicationConfig.CommCenter.PathProgram);
                CustomFunction.CCustomFunction.SetDirectorySeparatorAndCreate(ref vApplicationConfig.CommCenter.PathDump);

                CustomFunction.CCustomFunction.SetDirectorySeparatorAndCreate(ref vApplicationConfig.CommCenter.PathDownloadCopy);

                CustomFunction.CCustomFunction.SetDirectorySeparatorAndCreate(ref vApplicationConfig.ConvertDownloadUpload.PathBackup);
                CustomFunction.CCustomFunction.SetDirectorySeparatorAndCreate(ref vApplicationConfig.ConvertDownloadUpload.PathDownload);
                CustomFunction.CCustomFunction.SetDirectorySeparatorAndCreate(ref vApplicationConfig.ConvertDownloadUpload.PathInvalid);
                CustomFunction.CCustomFunction.SetDirectorySeparatorAndCreate(ref vApplicationConfig.ConvertDownloadUpload.PathProgram);
                CustomFunction.CCustomFunction.SetDirectorySeparatorAndCreate(ref vApplicationConfig.ConvertDownloadUpload.PathXML);

                // Log folders are built by appending each name from CProcessName.List straight
                // onto this path, so it is made with the folder form of PathCombine.
                String vPathLogs = CustomFunction.CCustomFunction.PathCombine(true, new String[] { CustomFunction.CCustomFunction.GetProgramDataPath(), "Logs" });

                for (int i = 0; i < ProcessControl.CProcessName.List.Length; i++)
                {
                    CustomFunction.CCustomFunction.CreateDirectory(vPathLogs + ProcessControl.CProcessName.List[i]);
                }
            }
            catch (System.Exception vError)
            {
                CApplicationLog.Write(vError, false);
            }

            // A LogText holding the largest 32-bit unsigned value is reset to 0.
            if (vApplicationConfig.Process.LogText == UInt32.MaxValue)
            {
                vApplicationConfig.Process.LogText = 0;
            }

            return vApplicationConfig;
        }
    }

    /// <summary>
    /// Holds the same database defaults that LoadDefault assigns to the GDB section, as constants.
    /// </summary>
    class CGDBConfig
    {
        public const String Host = "127.0.0.1";
        public const Int32 Port = 3306;
        public const String Alias = "Gol";
        public const String User = "root";
        public const String Password = "<db-password>";
        public const String Driver = "{MySQL ODBC 3.51 Driver}";
        public const Boolean Active = true;
    }

}
