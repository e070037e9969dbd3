using System.ComponentModel;

#region File Tags
namespace App.Devices
{
    #region ModFileSystemConfigTags
    /// <summary>
    /// Module names used as tags. Values are matched as plain strings, so renaming one breaks its
    /// lookups.
    /// </summary>
    internal class ModuleNames
    {

        //configuration file tags
        public const string ConfigName = "Config";
        public const string LogName = "Log";

        //guardian download file tags
        public const string GuardianName = "Guardian";

        //xml file tags
        public const string FileCatcherName = "FileCatcher";
        public const string FilePitcherName = "FilePitcher";
        public const string FileImportName = "FileImport";

        //report tags
        public const string ReportGenName = "ReportGen";

        //job order tags
        public const string SchedulerName = "Scheduler";

        public const string ReportDeployerName = "ReportDeployer";

        //translator tags
        public const string ProGolWinName = "ProGolWin";
        public const string CommName = "Comm";

        //transfer tags
        public const string TranslatorName = "Translator";
        public const string TraxxerEngineName = "TraxxerEngine";

        //license file tags
        public const string RegisterName = "Register";

        //Smplifier tags
        public const string TraxxerWinName = "TraxxerWin";
        public const string ToolsName = "Tools";

        //updates tags
        public const string GUpDateName = "GUpDate";
        public const string GxUpDateName = "GxUpDate";

    }
    #endregion

    #region ModFileIdentifierTags
    /// <summary>
    /// Static class containing all xml file identifier tags.
    /// </summary>
    internal class MutexNames
    {

        #region Configuration Tags
        /// <summary>
        /// Configuration tag for instance validation.
        /// </summary>
        public const string Mutex1 = "Global\\ff9d2a99-bf9a-4e23-9259-5ea54491387f";
        #endregion

        #region Report Generator Tags
        /// <summary>
        /// Main tag for instance validation.
        /// </summary>
        public const string Mutex2 = "Global\\95b32fe2-660e-49f3-9820-a00f1506590f";
        #endregion

        #region Job Order Generator Tags
        /// <summary>
        /// Main tag for instance validation.
        /// </summary>
        public const string Mutex3 = "Global\\7704151f-7343-4842-8857-4520a13b4e9a";
        #endregion

        #region Report Deployer Tags
        /// <summary>
        /// Main tag for instance validation.
        /// </summary>
        public const string Mutex4 = "Global\\852c8832-712b-45d7-b122-a63952fc06fe";
        #endregion

        #region Translator Tags
        /// <summary>
        /// Main tag for instance validation.
        /// </summary>
        public const string Mutex5 = "Global\\aec75fd8-d174-4883-b564-70d16d870828";

        #endregion

        #region PC Link Tags
        /// <summary>
        /// Main tag for instance validation.
        /// </summary>
        public const string Mutex6 = "Global\\bcb959f7-37ee-4116-8119-cfef69ef06b7";

        //file transfer content tags
        public const string Mutex7 = "Global\\fb72f80b-5406-4e44-a483-bde2d62126e3";
        public const string Mutex8 = "Global\\4ecee8dc-df22-47a2-aeb2-80fa989c323e";
        public const string Mutex9 = "Global\\e7fc6d8b-51f0-4b81-af9c-9dc8af028209";
        public const string Mutex10 = "Global\\760f1a0f-8f84-4d0d-ba07-42c8a78ffc0b";

        #endregion

        #region PCLink Verification Tags
        /// <summary>
        /// Main tag for instance validation.
        /// </summary>
        public const string Mutex11 = "Global\\711a8256-ab6e-4dcd-9ba2-6cfda79a26e7";

        #endregion

        #region License Registration Tags
        /// <summary>
        /// Main tag for instance validation.
        /// </summary>
        public const string Mutex12 = "Global\\67ac6206-080a-4427-b0f8-b7619e6abf5d";

        #endregion

        #region Simplifier Tags
        /// <summary>
        /// Main tag for instance validation.
        /// </summary>
        public const string Mutex13 = "Global\\46c6262a-570d-44d5-90ba-3b066fc25e3a";

        #endregion

        #region DB Update Tags
        /// <summary>
        /// Main tag for instance validation.
        /// </summary>
        public const string Mutex14 = "Global\\01488691-ab3b-4c4e-a981-c202ee97e630";

        #endregion

        #region Next Generation DB Update Tags
        public const string Mutex15 = "Global\\ce18b611-5eca-4e5a-9e1c-a58fc968f6fd";
        #endregion

        #region DB Conversion Tags
        /// <summary>
        /// Main tag for instance validation.
        /// </summary>
        public const string Mutex16 = "Global\\da18bc04-6ecd-3d8b-1de1-58add208fdfd";

        #endregion

    }
    #endregion

    #region ModFileIdentifierExtensions
    /// <summary>
    /// Static class containing all file extensions.
    /// </summary>
    internal class FolderNames
    {

        #region System Radar Extensions
        /// <summary>
        /// Directory for separate file.
        /// </summary>
        public const string FileFolder = "File";
        /// <summary>
        /// Directory for transfer files.
        /// </summary>
        public const string TransferFileFolder = "TransferFile";
        /// <summary>
        /// Directory for downloaded files.
        /// </summary>
        public const string DownloadXmlFolder = "DownloadXML";
        /// <summary>
        /// Directory for imported files.
        /// </summary>
        public const string ImportXmlFolder = "ImportXML";
        /// <summary>
        /// Directory for unlicenced files.
        /// </summary>
        public const string UnlicencedFolder = "Unlicenced";
        /// <summary>
        /// Directory for preprocessed files.
        /// </summary>
        public const string CommFolder = "Comm";
        /// <summary>
        /// Directory for preprocessed files.
        /// </summary>
        public const string ImportedFolder = "Imported";
        /// <summary>
        /// Directory for invalid files.
        /// </summary>
        public const string InvalidFolder = "Invalid";
        /// <summary>
        /// Directory for generated reports.
        /// </summary>
        public const string ReportFolder = "Report";
        /// <summary>
        /// Directory for temporal files.
        /// </summary>
        public const string TempFolder = "Temp";
        /// <summary>
        /// Directory for backup files.
        /// </summary>
        public const string BackupFolder = "Backup";
        /// <summary>
        /// Directory for Translator files.
        /// </summary>
        public const string XmlTranslatorFolder = "XMLTranslator";
        #endregion

        #region Common Extensions
        /// <summary>
        /// Directory for Program Files.
        /// </summary>
        public const string ProgramFolder = "Program";
        /// <summary>
        /// Directory for Program extensions.
        /// </summary>
        public const string ExtFolder = "Ext";
        /// <summary>
        /// Directory for Program updates.
        /// </summary>
        public const string CopyFolder = "Copy";
        /// <summary>
        /// Directory for Program debugging.
        /// </summary>
        public const string DumpFolder = "Dump";
        /// <summary>
        /// Directory for program resources.
        /// </summary>
        public const string ResourcesFolder = "Resources";
        #endregion

        #region Folder Extenstions
        /// <summary>
        /// Directory for programs and files shared by all users.
        /// </summary>
        public const string ProductFolder = "Priteren";
        /// <summary>
        /// Directory for Traxxer program files.
        /// </summary>
        public const string TtxFolder = "TTX";
        /// <summary>
        /// Directory for program linkager files.
        /// </summary>
        public const string ProGolWinFolder = "ProGolWin";
        /// <summary>
        /// Directory for guardian download files.
        /// </summary>
        public const string GuardianFolder = "Guardian";
        /// <summary>
        /// Directory for report deployer files..
        /// </summary>
        public const string ReportDeployerFolder = "ReportDeployer";
        /// <summary>
        /// Directory for simplifier files..
        /// </summary>
        public const string ToolsFolder = "Tools";
        /// <summary>
        /// Directory for log files.
        /// </summary>
        public const string LogFolder = "Log";
        /// <summary>
        /// Directory for Simplifier program files.
        /// </summary>
        public const string TraxxerWinFolder = "TraxxerWin";
        /// <summary>
        /// Directory for configuration files.
        /// </summary>
        public const string ConfigFolder = "Config";
        /// <summary>
        /// Directory for fleet manager program files.
        /// </summary>
        public const string TraxxerEngineFolder = "TraxxerEngine";
        #endregion

    }
    #endregion
}
#endregion
