/*
 * Defines one serializable settings class per process or component and gathers them under
 * CApplicationConfig. LoadDefault gives every section a local host, a process port and folder or
 * executable paths built from the two install paths. Save writes the object as XML to
 * Config\Config.XML under the alternate install path, reads it back, stores an MD5 hash of that
 * copy in Register and writes the file again. Load reads the same file, falling back to defaults
 * when it is missing or unreadable, checks the stored hash, and makes sure the working folders
 * exist. Failures are passed to ErrorLog.Write and are not rethrown, so callers get a partly
 * filled object rather than an exception.
 */
using System;
using System.Xml.Serialization;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using System.Security.Cryptography;

using App.Devices;

namespace ApplicationConfig
{
    /// <summary>
    /// Settings for the section whose default executable is Comm\Comm.EXE. Like most sections it
    /// has Host, ServerProcessPort, LocationAutomatic, Path, AutoStart and Active. It also has
    /// enable flags and ports for each download listener, and its working folders.
    /// </summary>
    [Serializable()]
    public class CConfigCommCenter
    {
        //Variables
        public string Host;
        public int ServerProcessPort;
        public bool LocationAutomatic;
        public string Path;
        public bool AutoStart;
        public bool Active;

        public int DownloadNetPort;
        public bool DownloadNetEnabled;

        public bool DownloadCollectorNetEnabled;
        public bool DownloadGPSEnabled;
        public bool DownloadActiveGuardEnabled;

        public bool DownloadM8000Enabled;

        public int DownloadSerialPort;
        public int DownloadCollectorNetPort;
        public int DownloadGPSPort;
        public int DownloadActiveGuardPort;

        public bool DownloadSerialEnabled;

        public bool DownloadUSBEnabled;
        public int DownloadUSBCablePort;
        public bool DownloadUSBCableAutomaticPort;
        public bool DownloadUSBCableEnabled;

        public bool DownloadCollectorEnabled;

        public string PathBackup;
        public string PathDownload;
        public string PathInvalid;
        public string PathProgram;

        public bool ClearGuardusData;
        public bool SetGuardusClock;

        public string PathDownloadCopy;
        public bool MakeDownloadCopy;
        public string PathDump;

        public bool EnableHandshakeGuardusT;
        public bool EnableHandshakeGuardusG;
        public bool EnableHandshakeThePipe;

        /// <summary>
        /// The property has no setter, so XmlSerializer does not write it to Config.XML and it
        /// always follows PathDownload. For example, "C:\Data\Temp" gives
        /// "C:\Data\Temp\Unlicenced". Path.Combine throws if PathDownload is null, and ToString
        /// reads this property, so ToString throws in that case too.
        /// </summary>
        public string PathUnlicenced
        {
            get { return System.IO.Path.Combine(this.PathDownload, "Unlicenced"); }
        }

        //Override
        public override string ToString()
        {
            // The text covers only some fields. The M8000, GPS, ActiveGuard and collector-net
            // entries, the USB automatic-port flag, the download copy settings and the handshake
            // flags are not included.
            return "Host: " + Host
                + "\r\nServerProcessPort: " + ServerProcessPort
                + "\r\nLocationAutomatic: " + LocationAutomatic
                + "\r\nPath: " + Path
                + "\r\nAutoStart: " + AutoStart
                + "\r\nActive: " + Active
                + "\r\nDownloadNetPort: " + DownloadNetPort
                + "\r\nDownloadNetEnabled: " + DownloadNetEnabled
                + "\r\nDownloadSerialPort: " + DownloadSerialPort
                + "\r\nDownloadSerialEnabled: " + DownloadSerialEnabled
                + "\r\nDownloadUSBEnabled: " + DownloadUSBEnabled
                + "\r\nDownloadUSBCablePort: " + DownloadUSBCablePort
                + "\r\nDownloadUSBCableEnabled: " + DownloadUSBCableEnabled
                + "\r\nDownloadCollectorEnabled: " + DownloadCollectorEnabled
                + "\r\nPathBackup: " + PathBackup
                + "\r\nPathDownload: " + PathDownload
                + "\r\nPathInvalid: " + PathInvalid
                + "\r\nPathProgram: " + PathProgram
                + "\r\nPathDump: " + PathDump
                + "\r\nPathUnlicenced: " + PathUnlicenced
                + "\r\nClearGuardusData: " + ClearGuardusData
                + "\r\nSetGuardusClock: " + SetGuardusClock;
        }
    }

    /// <summary>
    /// PathToCreateFile defaults to the same File\Comm\Temp folder that CommCenter.PathDownload
    /// uses.
    /// </summary>
    [Serializable()]
    public class CConfigProgramSchedule
    {
        //Variables
        public string Host;
        public int ServerProcessPort;
        public bool LocationAutomatic;
        public string Path;
        public bool Active;
        public bool AutoStart;

        public bool LocalTransferFile;
        public string PathToCreateFile;
    }

    /// <summary>
    /// Written to Config.XML like every other section, so Password is stored in the file as it
    /// stands.
    /// </summary>
    [Serializable()]
    public class CConfigGDB
    {
        //Variables
        public string Host;
        public int Port;
        public string Alias;
        public string User;
        public string Password;
        public string Driver;

        public bool Active;
    }

    /// <summary>
    /// Process that listens on the port FileClient.FileServerPort points to by default (5125).
    /// TargetPathXML defaults to the File\DownloadXML folder shared with FileClient, ImportDownload
    /// and ConvertDownloadUpload.
    /// </summary>
    [Serializable()]
    public class CConfigFileServer
    {
        //Variables
        public string TargetPath;
        public string TargetPathXML;
        public string TargetPathBackup;
        public string TargetPathExt;
        public string TargetPathInvalid;

        public int ServerProcessPort;
        public string Host;
        public bool LocationAutomatic;
        public string Path;
        public bool AutoStart;
        public bool Active;
    }

    /// <summary>
    /// FileServerHost and FileServerPort name the file server this client connects to. They are
    /// separate from Host and ServerProcessPort, which belong to the client process itself.
    /// </summary>
    [Serializable()]
    public class CConfigFileClient
    {
        //Variables
        public string SourcePath;
        public string TargetPathBackup;

        public int ServerProcessPort;
        public string Host;
        public int FileServerPort;
        public string FileServerHost;
        public bool LocationAutomatic;
        public string Path;
        public bool AutoStart;
        public bool Active;

        public bool Compact;
        public string Filter;
    }

    [Serializable()]
    public class CConfigImportDownload
    {
        //Variables
        public string Host;
        public int ServerProcessPort;
        public bool LocationAutomatic;
        public string Path;
        public bool AutoStart;
        public bool Active;

        public string SourcePath;
        public string TargetPathImported;
        public string TargetPathInvalid;
    }

    [Serializable()]
    public class CConfigCreateReport
    {
        //Variables
        public string Host;
        public int ServerProcessPort;
        public bool LocationAutomatic;
        public string Path;
        public bool AutoStart;
        public bool Active;

        public string PathReportTargetFile;
    }

    /// <summary>
    /// MaxTrySendEmail and MinTimeBetweenTrySendEmail default to 5 and 3 in LoadDefault. No units
    /// are given in this code.
    /// </summary>
    [Serializable()]
    public class CConfigReportSend
    {
        //Variables
        public string Host;
        public int ServerProcessPort;
        public bool LocationAutomatic;
        public string Path;
        public bool AutoStart;
        public bool Active;

        public string PathReportTargetFile;

        public string SmtpHost;
        public int SmtpPort;
        public string SmtpUser;
        public string SmtpPassword;
        public int MaxTrySendEmail;
        public int MinTimeBetweenTrySendEmail;
    }

    [Serializable()]
    public class CConfigRealTimePatrol
    {
        //Variables
        public string Host;
        public int ServerProcessPort;
        public bool LocationAutomatic;
        public string Path;
        public bool AutoStart;
        public bool Active;
        public int Tolerance;
        public int TimeToReloadPatrol;
        public int TimeToCheckNewEvent;
    }

    [Serializable()]
    public class CConfigGuardTour
    {
        //Variables
        public bool RecursiveInsert;
        public bool ShowMessageConfirmationEdit;
        public bool OpenReportViewAutomatic;
        public bool CloseWaitReportWindowAfterView;
        public int MaxRecordsToShowInGrid;
        public int MaxRecordsToShowInMenu;
        public string PathReportTargetFile;
        public string ReportScheduleEmailFrom;
        public int MenuType;
    }

    [Serializable()]
    public class CConfigGuardTourManager
    {
        //Variables
        public int TimeVerifyProcess;
        public int HistoricRecordLimit;
    }

    [Serializable()]
    public class CConfigGuardian
    {
        //Variables
        public int TimeVerifyProcess;
        public bool AutoStart;
        public bool AutoStartOnSystemStart;
        public bool StopAndStartProcessWhenConfigChanged;
    }

    [Serializable()]
    public class CConfigMap
    {
        //Variables
        public string Key;
        public int Zoom;
        public int Type;
        public bool EnableZoom;
        public bool EnableFind;
        public bool EnableOverView;
        public bool EnableSelectType;
    }

    /// <summary>
    /// Root object that Save and Load serialize. Every section is a public field, so XmlSerializer
    /// writes each one as a child element of the root.
    /// </summary>
    [Serializable()]
    public class CApplicationConfig
    {
        [NonSerialized()]
        protected const int ConstVersion = 1; 
        //Variables
        public CConfigCommCenter CommCenter;
        public CConfigConvertDownloadUpload ConvertDownloadUpload;
        public CConfigGDB GDB;
        public CConfigProgramSchedule ProgramSchedule;
        public CConfigFileServer FileServer;
        public CConfigFileClient FileClient;
        public CConfigImportDownload ImportDownload;
        public CConfigCreateReport CreateReport;
        public CConfigReportSend ReportSend;
        public CConfigRealTimePatrol RealTimePatrol;
        public CConfigGuardTour GuardTour;
        public CConfigGuardTourManager GuardTourManager;
        public CConfigGuardian Guardian;
        public CConfigMap Map;
        public CConfigProcess Process;
        public CConfigEnterprise Enterprise;
        /// <summary>
        /// Set to ConstVersion by Save. Load reads it only to accept a mismatched Register from a
        /// lower version number.
        /// </summary>
        public int Version;
        /// <summary>
        /// Hex MD5 string produced by CalculateRegister. It is blanked before each hash so the hash
        /// never includes itself.
        /// </summary>
        public string Register;
        /// <summary>
        /// NonSerialized keeps this flag out of the BinaryFormatter stream that CalculateRegister
        /// hashes. Load sets it to true when the recomputed hash equals Register.
        /// </summary>
        [NonSerialized()]
        public bool CheckRegister;
        /// <summary>
        /// Set to true by Load only when Config.XML was deserialized successfully. When the file is
        /// missing, Load sets it to false.
        /// </summary>
        [NonSerialized()]
        public bool CheckLoad;

        //Class Handling
        public CApplicationConfig()
        {
            // XmlSerializer calls this parameterless constructor when it deserializes. Any section
            // missing from the XML therefore stays as an empty object instead of null.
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
                ReportSend = new CConfigReportSend();
                RealTimePatrol = new CConfigRealTimePatrol();
                GuardTour = new CConfigGuardTour();
                GuardTourManager = new CConfigGuardTourManager();
                Guardian = new CConfigGuardian();
                Map = new CConfigMap();
                Process = new CConfigProcess();
                Enterprise = new CConfigEnterprise();
            }
            catch (Exception err)
            {
                ErrorLog.Write(err, false);
            }
        }

        /// <summary>
        /// Fills this instance in place and returns this, not a copy. In the section defaults,
        /// CombinePaths gets true for every folder and false for every executable path. If an
        /// exception occurs partway through, the remaining fields keep their earlier values and
        /// this is still returned.
        /// </summary>
        public CApplicationConfig LoadDefault()
        {
            string ApplicationPath = ValueHelper.ReadInstallPath(); 
            string CommonPath = ValueHelper.ReadInstallPathAlternate();

            try
            {
                // An empty Register will not match a computed hash, so defaults that were never
                // saved give CheckRegister false in Load.
                this.Register = "";
            
                //NxGDB
                GDB.Host = "127.0.0.1";
                GDB.Port = 3306;
                GDB.Alias = "Gol";
                GDB.User = "root";
                GDB.Password = "<database-password>";
                GDB.Driver = "{MySQL ODBC 3.51 Driver}";
                GDB.Active = true;

                //FileServer
                FileServer.Host = "127.0.0.1";
                // The sections use process ports 5125 to 5133: FileServer 5125, CreateReport 5126,
                // ImportDownload 5127, ProgramSchedule 5128, ReportSend 5129, RealTimePatrol 5130,
                // CommCenter 5131, ConvertDownloadUpload 5132, FileClient 5133. A new section
                // needs an unused port.
                FileServer.ServerProcessPort = 5125;
                FileServer.LocationAutomatic = false;
                FileServer.Path = ValueHelper.CombinePaths(false, ApplicationPath, "FileCatcher", "FileCatcher.EXE");
                FileServer.AutoStart = true;
                FileServer.Active = true;
                FileServer.TargetPath = ValueHelper.CombinePaths(true, CommonPath, "File", "TransferFile", "Temp");
                FileServer.TargetPathXML = ValueHelper.CombinePaths(true, CommonPath, "File", "DownloadXML");
                FileServer.TargetPathBackup = ValueHelper.CombinePaths(true, CommonPath, "File", "TransferFile", "Backup");
                FileServer.TargetPathExt = ValueHelper.CombinePaths(true, CommonPath, "File", "TransferFile", "Ext");
                FileServer.TargetPathInvalid = ValueHelper.CombinePaths(true, CommonPath, "File", "TransferFile", "Invalid");

                //FileClient
                FileClient.Host = "127.0.0.1";
                FileClient.ServerProcessPort = 5133;
                FileClient.LocationAutomatic = false;
                FileClient.Path = ValueHelper.CombinePaths(false, ApplicationPath, "FilePitcher", "FilePitcher.EXE");
                FileClient.AutoStart = false;
                FileClient.Active = false;
                // Same File\DownloadXML folder as FileServer.TargetPathXML,
                // ImportDownload.SourcePath and ConvertDownloadUpload.PathXML.
                FileClient.SourcePath = ValueHelper.CombinePaths(true, CommonPath, "File", "DownloadXML");
                // Same backup folder as FileServer.TargetPathBackup.
                FileClient.TargetPathBackup = ValueHelper.CombinePaths(true, CommonPath, "File", "TransferFile", "Backup");
                FileClient.Compact = false;
                FileClient.Filter = "*.*";
                FileClient.FileServerHost = "127.0.0.1";
                // Matches FileServer.ServerProcessPort, so by default the client targets the local
                // file server on 127.0.0.1.
                FileClient.FileServerPort = 5125;

                //ImportDownload
                ImportDownload.Host = "127.0.0.1";
                ImportDownload.ServerProcessPort = 5127;
                ImportDownload.LocationAutomatic = false;
                ImportDownload.Path = ValueHelper.CombinePaths(false, ApplicationPath, "FileImport", "FileImport.EXE");
                ImportDownload.AutoStart = true;
                ImportDownload.Active = true;
                ImportDownload.SourcePath = ValueHelper.CombinePaths(true, CommonPath, "File", "DownloadXML");
                ImportDownload.TargetPathImported = ValueHelper.CombinePaths(true, CommonPath, "File", "ImportXML", "Imported");
                ImportDownload.TargetPathInvalid = ValueHelper.CombinePaths(true, CommonPath, "File", "ImportXML", "Invalid");

                //CreateReport
                CreateReport.Host = "127.0.0.1";
                CreateReport.ServerProcessPort = 5126;
                CreateReport.LocationAutomatic = false;
                CreateReport.Path = ValueHelper.CombinePaths(false, ApplicationPath, "ReportGen", "ReportGen.EXE");
                CreateReport.AutoStart = true;
                CreateReport.Active = true;
                // CreateReport, ReportSend and GuardTour all default to the same File\Report
                // folder.
                CreateReport.PathReportTargetFile = ValueHelper.CombinePaths(true, CommonPath, "File", "Report");

                //ProgramSchedule
                ProgramSchedule.Host = "127.0.0.1";
                ProgramSchedule.ServerProcessPort = 5128;
                ProgramSchedule.LocationAutomatic = false;
                ProgramSchedule.Path = ValueHelper.CombinePaths(false, ApplicationPath, "Scheduler", "Scheduler.EXE");
                ProgramSchedule.AutoStart = true;
                ProgramSchedule.Active = true;
                ProgramSchedule.PathToCreateFile = ValueHelper.CombinePaths(true, CommonPath, "File", "Comm", "Temp");
                ProgramSchedule.LocalTransferFile = true;

                //ReportSend
                ReportSend.Host = "127.0.0.1";
                ReportSend.ServerProcessPort = 5129;
                ReportSend.LocationAutomatic = false;
                ReportSend.Path = ValueHelper.CombinePaths(false, ApplicationPath, "ReportDeployer", "ReportDeployer.EXE");
                ReportSend.AutoStart = true;
                ReportSend.Active = true;
                ReportSend.PathReportTargetFile = ValueHelper.CombinePaths(true, CommonPath, "File", "Report");
                ReportSend.SmtpHost = "mail.vendor.example";
                ReportSend.SmtpPort = 25;
                ReportSend.SmtpUser = "";
                ReportSend.SmtpPassword = "";
                ReportSend.MaxTrySendEmail = 5;
                ReportSend.MinTimeBetweenTrySendEmail = 3;

                //SP_RealTimePatrol
                RealTimePatrol.Host = "127.0.0.1";
                RealTimePatrol.ServerProcessPort = 5130;
                RealTimePatrol.LocationAutomatic = false;
                RealTimePatrol.Path = ValueHelper.CombinePaths(false, ApplicationPath, "TraxxerEngine", "TraxxerEngine.EXE");
                RealTimePatrol.AutoStart = true;
                RealTimePatrol.Active = true;
                RealTimePatrol.Tolerance = 0;
                RealTimePatrol.TimeToReloadPatrol = 30;
                RealTimePatrol.TimeToCheckNewEvent = 1;

                //CommCenter
                CommCenter.Host = "127.0.0.1";
                CommCenter.ServerProcessPort = 5131;
                CommCenter.LocationAutomatic = false;
                CommCenter.Path = ValueHelper.CombinePaths(false, ApplicationPath, "Comm", "Comm.EXE");
                CommCenter.AutoStart = true;
                CommCenter.Active = true;
                CommCenter.SetGuardusClock = true;
                CommCenter.ClearGuardusData = false;
                CommCenter.DownloadCollectorEnabled = false;
                CommCenter.DownloadNetEnabled = false;
                // The download listener ports 5120 to 5123 sit just below the process ports that
                // start at 5125.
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
                // Built under ReadInstallPath, not under CommonPath like the other CommCenter
                // folders.
                CommCenter.PathDownloadCopy = ValueHelper.CombinePaths(true, ValueHelper.ReadInstallPath(), "File", "Comm", "Copy");
                CommCenter.PathBackup = ValueHelper.CombinePaths(true, CommonPath, "File", "Comm", "Backup");
                // ConvertDownloadUpload.PathDownload and ProgramSchedule.PathToCreateFile get this
                // same File\Comm\Temp folder, which also sets where PathUnlicenced points.
                CommCenter.PathDownload = ValueHelper.CombinePaths(true, CommonPath, "File", "Comm", "Temp");
                CommCenter.PathInvalid = ValueHelper.CombinePaths(true, CommonPath, "File", "Comm", "Invalid");
                CommCenter.PathProgram = ValueHelper.CombinePaths(true, CommonPath, "File", "Comm", "Program");
                CommCenter.PathDump = ValueHelper.CombinePaths(true, CommonPath, "File", "Comm", "Dump");
                CommCenter.EnableHandshakeGuardusT = true;
                CommCenter.EnableHandshakeGuardusG = true;
                CommCenter.EnableHandshakeThePipe = false;

                //CommXMLTranslator
                ConvertDownloadUpload.Host = "127.0.0.1";
                ConvertDownloadUpload.ServerProcessPort = 5132;
                ConvertDownloadUpload.LocationAutomatic = false;
                ConvertDownloadUpload.Path = ValueHelper.CombinePaths(false, ApplicationPath, "Translator", "Translator.EXE");
                ConvertDownloadUpload.AutoStart = true;
                ConvertDownloadUpload.Active = true;
                ConvertDownloadUpload.PathBackup = ValueHelper.CombinePaths(true, CommonPath, "File", "XMLTranslator", "Backup");
                ConvertDownloadUpload.PathDownload = ValueHelper.CombinePaths(true, CommonPath, "File", "Comm", "Temp");
                ConvertDownloadUpload.PathInvalid = ValueHelper.CombinePaths(true, CommonPath, "File", "XMLTranslator", "Invalid");
                // Same File\Comm\Program folder as CommCenter.PathProgram.
                ConvertDownloadUpload.PathProgram = ValueHelper.CombinePaths(true, CommonPath, "File", "Comm", "Program");
                ConvertDownloadUpload.PathXML = ValueHelper.CombinePaths(true, CommonPath, "File", "DownloadXML");

                //GuardTour
                GuardTour.PathReportTargetFile = ValueHelper.CombinePaths(true, CommonPath, "File", "Report");
                GuardTour.RecursiveInsert = false;
                GuardTour.ShowMessageConfirmationEdit = false;
                GuardTour.MaxRecordsToShowInGrid = 50;
                GuardTour.MaxRecordsToShowInMenu = 50;
                GuardTour.OpenReportViewAutomatic = true;
                GuardTour.CloseWaitReportWindowAfterView = true;
                GuardTour.ReportScheduleEmailFrom = "";
                GuardTour.MenuType = 1;

                //GuardTourManager
                GuardTourManager.TimeVerifyProcess = 30;
                GuardTourManager.HistoricRecordLimit = 10;

                //Guardian
                Guardian.TimeVerifyProcess = 30;
                Guardian.AutoStart = true;
                Guardian.AutoStartOnSystemStart = true;
                Guardian.StopAndStartProcessWhenConfigChanged = true;

                //Map
                Map.Key = "<maps-api-key>";
                Map.Zoom = 13;
                Map.Type = 0;

                Map.EnableZoom = true;
                Map.EnableFind = false;
                Map.EnableOverView = true;
                Map.EnableSelectType = true;
            
                //Process
                Process.Password = 123456;
                Process.UserCode = 123456;
                Process.LogText = 0;

                Enterprise.Code = 1;
            }
            catch (Exception err)
            {
                ErrorLog.Write(err, false);
            }
            // Load relies on this returning the same instance so it can keep using the result as
            // ApplicationConfig.
            return this;
        }

        /// <summary>
        /// The file is written twice. The first pass, with Register blank, produces the XML that is
        /// read back and hashed. The second pass stores that hash. Hashing the reread copy means
        /// the hash is taken over the same values Load will get when it deserializes the file.
        /// </summary>
        public void Save()
        {
            Stream xw = null;

            try
            {
                // Every save stamps the current version, whatever version was loaded.
                this.Version = CApplicationConfig.ConstVersion;

                string ConfigXML = ValueHelper.CombinePaths(false, ValueHelper.ReadInstallPathAlternate(), "Config", "Config.XML");

                // CreateDirectory does nothing if the Config folder already exists. File.Create
                // overwrites any existing Config.XML.
                Directory.CreateDirectory(ValueHelper.CombinePaths(false, ValueHelper.ReadInstallPathAlternate(), "Config"));
                xw = File.Create(ConfigXML);
                // Register must be empty in the first write, so the reread copy has an empty
                // Register. CalculateRegister blanks it as well.
                this.Register = "";
                System.Xml.Serialization.XmlSerializer s = new System.Xml.Serialization.XmlSerializer(this.GetType());

                s.Serialize(xw, this);
                xw.Close();

                // The round trip gives the hash the values exactly as XML restores them, not the
                // values held in memory.
                xw = File.Open(ConfigXML, FileMode.Open, FileAccess.Read); 
                CApplicationConfig LocalApplicationConfig = (CApplicationConfig)s.Deserialize(xw);
                xw.Close();

                // Only this instance's Register changes here. The reread copy is discarded.
                this.Register = this.CalculateRegister(LocalApplicationConfig);

                // Second write. The file now holds the same data plus the hash, which is what Load
                // compares against.
                xw = File.Create(ConfigXML);
                s = new System.Xml.Serialization.XmlSerializer(this.GetType());

                s.Serialize(xw, this);
                xw.Close();
            }
            catch (Exception err)
            {
                ErrorLog.Write(err, false);
            }
        }

        /// <summary>
        /// Blanks Register, hashes a binary serialization of the object, then restores Register.
        /// CheckRegister is left false after the call, and callers overwrite it. On any failure it
        /// logs the error and returns an empty string.
        /// </summary>
        protected string CalculateRegister(CApplicationConfig ApplicationConfig)
        {
            try
            {
                String OldRegister = ApplicationConfig.Register;
                // Register must not feed its own hash. Otherwise the stored and recomputed values
                // could never match.
                ApplicationConfig.Register = "";
                ApplicationConfig.CheckRegister = false;

                Stream tw = new MemoryStream();
                BinaryFormatter m = new BinaryFormatter();

                // BinaryFormatter needs every object reachable from the root to be marked
                // Serializable. Fields marked NonSerialized are skipped.
                m.Serialize(tw, ApplicationConfig);

                // MD5 of the MemoryStream's backing buffer, turned into a string by
                // ValueHelper.BytesToHexString. Two objects whose serialized bytes are equal give
                // equal strings.
                String LocalRegister = ValueHelper.BytesToHexString(MD5.Create().ComputeHash(((MemoryStream)tw).GetBuffer()));

                // Restored so the caller's object keeps its stored hash. Load then compares the
                // returned value against it.
                ApplicationConfig.Register = OldRegister;

                return LocalRegister;
            }
            catch (Exception err)
            {
                ErrorLog.Write(err, false);
                return "";
            }
        }

        /// <summary>
        /// These four handlers are attached in Load and do nothing, so XML content that does not
        /// map to a field is skipped and deserialization continues.
        /// </summary>
        protected void UnknownAttribute(object sender, XmlAttributeEventArgs e)
        {
        }

        protected void UnknownElement(object sender, XmlElementEventArgs e)
        {
        }

        protected void UnknownNode(object sender, XmlNodeEventArgs e)
        {
        }

        protected void UnreferencedObject(object sender, UnreferencedObjectEventArgs e)
        {
        }

        /// <summary>
        /// Returns the Config folder under ReadInstallPath. Save and Load build their Config folder
        /// under ReadInstallPathAlternate.
        /// </summary>
        public string GetConfigPath()
        {
            return ValueHelper.CombinePaths(true, ValueHelper.ReadInstallPath(), "Config");
        }

        /// <summary>
        /// On success this returns a new deserialized object. When the file is missing or fails to
        /// load, it returns this instance filled by LoadDefault. Callers should use the return
        /// value, not assume this was updated.
        /// </summary>
        public CApplicationConfig Load()
        {
            Stream xw = null;
            CApplicationConfig ApplicationConfig = null;
            string ConfigXML = ValueHelper.CombinePaths(false, ValueHelper.ReadInstallPathAlternate(), "Config", "Config.XML");

            if (File.Exists(ConfigXML))
            {
                try
                {
                    // FileShare.Read lets other processes read the file while it is open here, but
                    // not write to it.
                    xw = File.Open(ConfigXML, FileMode.Open, FileAccess.Read, FileShare.Read); 
                    System.Xml.Serialization.XmlSerializer s = new System.Xml.Serialization.XmlSerializer(this.GetType());

                    s.UnknownAttribute += new XmlAttributeEventHandler(UnknownAttribute);
                    s.UnknownElement += new XmlElementEventHandler(UnknownElement);
                    s.UnknownNode += new XmlNodeEventHandler(UnknownNode);
                    s.UnreferencedObject += new UnreferencedObjectEventHandler(UnreferencedObject);

                    ApplicationConfig = (CApplicationConfig)s.Deserialize(xw);
                    xw.Close();

                    // Fields marked NonSerialized are still public fields, so the deserialized
                    // values of CheckLoad and CheckRegister are overwritten here and below.
                    ApplicationConfig.CheckLoad = true;
                }
                catch (Exception err)
                {
                    // Closed before LoadDefault runs. CheckLoad is not set on this path, so it
                    // keeps this instance's current value.
                    if (xw != null) xw.Close();
                    ErrorLog.Write(err, false);
                    ApplicationConfig = LoadDefault();
                }
            }
            else
            {
                // A missing file gives defaults with CheckLoad false. Since LoadDefault blanks
                // Register, the hash check below fails.
                ApplicationConfig = LoadDefault();
                ApplicationConfig.CheckLoad = false;
            }

            // Recomputes the hash over the loaded values and compares it with the stored Register.
            // Any field edited in Config.XML after Save changes the hash and sets this to false.
            ApplicationConfig.CheckRegister = (ApplicationConfig.CalculateRegister(ApplicationConfig) == ApplicationConfig.Register);

            if (!ApplicationConfig.CheckRegister)
            {
                // A mismatch is still accepted when Version lies strictly between 0 and
                // ConstVersion. A file with no Version element deserializes as 0 and stays
                // rejected.
                if (ApplicationConfig.Version > 0 && ApplicationConfig.Version < CApplicationConfig.ConstVersion)
                    ApplicationConfig.CheckRegister = true;
            }

            try
            {
                // Each path is passed by ref, so the helper can write a value back into the field.
                // One exception stops the remaining folders from being handled, but Load still
                // returns.
                ValueHelper.EnsureDirectoryExists(ref ApplicationConfig.FileServer.TargetPath);
                ValueHelper.EnsureDirectoryExists(ref ApplicationConfig.FileServer.TargetPathBackup);
                ValueHelper.EnsureDirectoryExists(ref ApplicationConfig.FileServer.TargetPathExt);
                ValueHelper.EnsureDirectoryExists(ref ApplicationConfig.FileServer.TargetPathInvalid);
                ValueHelper.EnsureDirectoryExists(ref ApplicationConfig.FileServer.TargetPathXML);

                ValueHelper.EnsureDirectoryExists(ref ApplicationConfig.ImportDownload.SourcePath);
                ValueHelper.EnsureDirectoryExists(ref ApplicationConfig.ImportDownload.TargetPathImported);
                ValueHelper.EnsureDirectoryExists(ref ApplicationConfig.ImportDownload.TargetPathInvalid);

                ValueHelper.EnsureDirectoryExists(ref ApplicationConfig.ReportSend.PathReportTargetFile);

                ValueHelper.EnsureDirectoryExists(ref ApplicationConfig.CommCenter.PathBackup);
                ValueHelper.EnsureDirectoryExists(ref ApplicationConfig.CommCenter.PathDownload);
                ValueHelper.EnsureDirectoryExists(ref ApplicationConfig.CommCenter.PathInvalid);
                ValueHelper.EnsureDirectoryExists(ref ApplicationConfig.CommCenter.PathProgram);
                ValueHelper.EnsureDirectoryExists(ref ApplicationConfig.CommCenter.PathDump);
                ValueHelper.EnsureDirectoryExists(ref ApplicationConfig.CommCenter.PathDownloadCopy);

                ValueHelper.EnsureDirectoryExists(ref ApplicationConfig.ConvertDownloadUpload.PathBackup);
                ValueHelper.EnsureDirectoryExists(ref ApplicationConfig.ConvertDownloadUpload.PathDownload);
                ValueHelper.EnsureDirectoryExists(ref ApplicationConfig.ConvertDownloadUpload.PathInvalid);
                ValueHelper.EnsureDirectoryExists(ref ApplicationConfig.ConvertDownloadUpload.PathProgram);
                ValueHelper.EnsureDirectoryExists(ref ApplicationConfig.ConvertDownloadUpload.PathXML);
            }
            catch (Exception err)
            {
                ErrorLog.Write(err, false);
            }

            // A LogText equal to uint.MaxValue is reset to 0 before the object is returned.
            if (ApplicationConfig.Process.LogText == uint.MaxValue)
                ApplicationConfig.Process.LogText = 0;

            // CheckRegister tells the caller whether the file matched its stored hash. Load itself
            // does not reject a mismatching file.
            return ApplicationConfig;
        }
    }
}
