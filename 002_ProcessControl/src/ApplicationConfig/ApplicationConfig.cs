using System;
using System.IO;

namespace ApplicationConfig
{
    /// <summary>
    /// Settings record for the ConvertDownloadUpload module; its Active flag is driven by bit value
    /// 4 of the silent-mode mask.
    /// </summary>
    [Serializable]
    public class CConfigConvertDownloadUpload
    {
        public String Host;
        public Int32 ServerProcessPort;
        public Boolean LocationAutomatic;
        public String Path;
        public Boolean AutoStart;
        public Boolean Active;

        public String PathBackup;      //Backups of files before import
        public String PathDownload;    //Files for download
        public String PathInvalid;     //Invalid files imported
        public String PathProgram;     //Files for the collector
        public String PathXML;         //GPS Files for processing

        /// <summary>
        /// Produces one "Name: value" pair per line, separated by CRLF, with no trailing line
        /// break.
        /// </summary>
        public override String ToString()
        {
            return "Host: " + Host +  "\r\n" + 
                   "ServerProcessPort: " + ServerProcessPort.ToString() +  "\r\n" + 
                   "LocationAutomatic: " + LocationAutomatic.ToString() +  "\r\n" + 
                   "Path: " + Path + "\r\n" + 
                   "AutoStart: " + AutoStart.ToString() + "\r\n" + 
                   "Active: " + Active.ToString() + "\r\n" + 
                   "PathBackup: " + PathBackup + "\r\n" + 
                   "PathDownload: " + PathDownload + "\r\n" + 
                   "PathInvalid: " + PathInvalid + "\r\n" + 
                   "PathProgram: " + PathProgram + "\r\n" + 
                   "PathXML: " + PathXML;
        }
    }

    /// <summary>
    /// The UserCode and Password fields are excluded from binary serialization, so they come back
    /// as zero after a serialize/deserialize round trip and only LogText persists.
    /// </summary>
    [Serializable]
    public class CConfigProcess
    {
        [NonSerialized]
        public UInt32 UserCode;
        [NonSerialized]
        public UInt32 Password;

        public UInt32 LogText;
    }

    [Serializable]
    public class CConfigEnterprise
    {
        public UInt16 Code;
    }

    /// <summary>
    /// Settings record for the CommCenter module; its Active flag is driven by bit value 2 of the
    /// silent-mode mask.
    /// </summary>
    [Serializable]
    public class CConfigCommCenter
    {
        public String Host;
        public Int32 ServerProcessPort;
        public Boolean LocationAutomatic;
        public String Path;
        public Boolean AutoStart;
        public Boolean Active;

        public Int32 DownloadNetPort;
        public Boolean DownloadNetEnabled;

        // Adicionado para funcionamento do Collector pela Internet
        public Boolean DownloadCollectorNetEnabled;

        public Boolean DownloadGPSEnabled;
        public Boolean DownloadActiveGuardEnabled;
        public Boolean DownloadM8000Enabled;

        public Int32 DownloadSerialPort;
        public Int32 DownloadCollectorNetPort;
        public Int32 DownloadGPSPort;
        public Int32 DownloadActiveGuardPort;

        public Boolean DownloadSerialEnabled;
        public Boolean DownloadUSBEnabled;
        public Int32 DownloadUSBCablePort;
        public Boolean DownloadUSBCableAutomaticPort;
        public Boolean DownloadUSBCableEnabled;
        public Boolean DownloadCollectorEnabled;

        public String PathBackup;      //Backups of files before import
        public String PathDownload;    //Files for download
        public String PathInvalid;     //Invalid files imported
        public String PathProgram;     //Files for the collector

        public Boolean ClearGuardusData;
        public Boolean SetGuardusClock;

        public String PathDownloadCopy;
        public Boolean MakeDownloadCopy;
        public String PathDump;

        /// <summary>
        /// Derived and never stored: with PathDownload "C:\\Data\\Down" this gives
        /// "C:\\Data\\Down\\Unlicenced". Path.Combine throws when PathDownload is null.
        /// </summary>
        public String PathUnlicenced
        {
            get
            {
                return System.IO.Path.Combine(PathDownload, "Unlicenced");
            }
        }

        public Boolean EnableHandshakeGuardusT;
        public Boolean EnableHandshakeGuardusG;
        public Boolean EnableHandshakeThePipe;

        /// <summary>
        /// Only part of the fields are listed here; the collector-net, GPS, active-guard, USB
        /// automatic-port, download-copy and handshake settings do not appear in the output.
        /// </summary>
        public override String ToString()
        {
            return "Host: " + this.Host + "\r\n" +
                   "ServerProcessPort: " + this.ServerProcessPort.ToString() + "\r\n" +
                   "LocationAutomatic: " + this.LocationAutomatic.ToString() + "\r\n" +
                   "Path: " + this.Path + "\r\n" +
                   "AutoStart: " + this.AutoStart.ToString() + "\r\n" +
                   "Active: " + this.Active.ToString() + "\r\n" +
                   "DownloadNetPort: " + this.DownloadNetPort.ToString() + "\r\n" +
                   "DownloadNetEnabled: " + this.DownloadNetEnabled.ToString() + "\r\n" + 
                   "DownloadSerialPort: " + this.DownloadSerialPort.ToString() + "\r\n" +
                   "DownloadSerialEnabled: " + this.DownloadSerialEnabled.ToString() + "\r\n" +
                   "DownloadUSBEnabled: " + this.DownloadUSBEnabled.ToString() + "\r\n" +
                   "DownloadUSBCablePort: " + this.DownloadUSBCablePort.ToString() + "\r\n" +
                   "DownloadUSBCableEnabled: " + this.DownloadUSBCableEnabled.ToString() + "\r\n" +
                   "DownloadCollectorEnabled: " + this.DownloadCollectorEnabled.ToString() + "\r\n" +
                   "PathBackup: " + this.PathBackup + "\r\n" +
                   "PathDownload: " + this.PathDownload + "\r\n" +
                   "PathInvalid: " + this.PathInvalid + "\r\n" +
                   "PathProgram: " + this.PathProgram + "\r\n" +
                   "PathDump: " + this.PathDump + "\r\n" +
                   "PathUnlicenced: " + this.PathUnlicenced + "\r\n" +
                   "ClearGuardusData: " + this.ClearGuardusData + "\r\n" +
                   "SetGuardusClock: " + this.SetGuardusClock;
        }
    }

    /// <summary>
    /// Settings record for the ProgramSchedule module; its Active flag is driven by bit value 256
    /// of the silent-mode mask.
    /// </summary>
    [Serializable]
    public class CConfigProgramSchedule
    {
        public String Host;
        public Int32 ServerProcessPort;
        public Boolean LocationAutomatic;
        public String Path;
        public Boolean Active;
        public Boolean AutoStart;
        public Boolean LocalTransferFile;
        public String PathToCreateFile;
       
    }

    /// <summary>
    /// Settings record for the GDB module; its Active flag is driven by bit value 4096 of the
    /// silent-mode mask. The password is a plain serialized field.
    /// </summary>
    [Serializable]
    public class CConfigGDB
    {
        public String Host;
        public Int32 Port;
        public String Alias;
        public String User;
        public String Password;
        public String Driver;
        public Boolean Active;
    }

    /// <summary>
    /// Settings record for the FileServer module; its Active flag is driven by bit value 8 of the
    /// silent-mode mask.
    /// </summary>
    [Serializable]
    public class CConfigFileServer
    {
        public String TargetPath;
        public String TargetPathXML;
        public String TargetPathBackup;
        public String TargetPathExt;
        public String TargetPathInvalid;
        public Int32 ServerProcessPort;
        public String Host;
        public Boolean LocationAutomatic;
        public String Path;
        public Boolean AutoStart;
        public Boolean Active;
    }

    /// <summary>
    /// Settings record for the FileClient module; its Active flag is driven by bit value 16 of the
    /// silent-mode mask. FileServerHost and FileServerPort are kept separate from this module's own
    /// Host and ServerProcessPort.
    /// </summary>
    [Serializable]
    public class CConfigFileClient
    {
        public String SourcePath;
        public String TargetPathBackup;
        public Int32 ServerProcessPort;
        public String Host;
        public Int32 FileServerPort;
        public String FileServerHost;
        public Boolean LocationAutomatic;
        public String Path;
        public Boolean AutoStart;
        public Boolean Active;
        public Boolean Compact;
        public String Filter;
    }

    /// <summary>
    /// Settings record for the ImportDownload module; its Active flag is driven by bit value 32 of
    /// the silent-mode mask.
    /// </summary>
    [Serializable]
    public class CConfigImportDownload
    {
        public String Host;
        public Int32 ServerProcessPort;
        public Boolean LocationAutomatic;
        public String Path;
        public Boolean AutoStart;
        public Boolean Active;

        public String SourcePath;
        public String TargetPathImported;
        public String TargetPathInvalid;
    }

    /// <summary>
    /// Settings record for the CreateReport module; its Active flag is driven by bit value 64 of
    /// the silent-mode mask.
    /// </summary>
    [Serializable]
    public class CConfigCreateReport
    {
        public String Host;
        public Int32 ServerProcessPort;
        public Boolean LocationAutomatic;
        public String Path;
        public Boolean AutoStart;
        public Boolean Active;

        public String PathReportTargetFile;
    }

    /// <summary>
    /// Settings record for the Deployer module; its Active flag is driven by bit value 128 of the
    /// silent-mode mask. Unlike CConfigProcess, the SMTP password is not marked NonSerialized, so
    /// it is serialized with the other fields.
    /// </summary>
    [Serializable]
    public class CConfigDeployer
    {
        public String Host;
        public Int32 ServerProcessPort;
        public Boolean LocationAutomatic;
        public String Path;
        public Boolean AutoStart;
        public Boolean Active;

        public String PathReportTargetFile;
        public String SmtpHost;
        public Int32 SmtpPort;
        public String SmtpUser;
        public String SmtpPassword;

        public Int32 MaxTrySendEmail;
        public Int32 MinTimeBetweenTrySendEmail;
    }

    /// <summary>
    /// Settings record for the RealTimePatrol module; its Active flag is driven by bit value 512 of
    /// the silent-mode mask.
    /// </summary>
    [Serializable]
    public class CConfigRealTimePatrol
    {
        public String Host;
        public Int32 ServerProcessPort;
        public Boolean LocationAutomatic;
        public String Path;
        public Boolean AutoStart;
        public Boolean Active;
        public Int32 Tolerance;
        public Int32 TimeToReloadPatrol;
        public Int32 TimeToCheckNewEvent;
    }

    /// <summary>
    /// These records have no Active flag and are never touched by the silent-mode bitmask.
    /// </summary>
    [Serializable]
    public class CConfigGuardTour
    {
        public Boolean RecursiveInsert;
        public Boolean ShowMessageConfirmationEdit;
        public Boolean OpenReportViewAutomatic;
        public Boolean CloseWaitReportWindowAfterView;
        public Int32 MaxRecordsToShowInGrid;
        public Int32 MaxRecordsToShowInMenu;
        public String PathReportTargetFile;
        public String ReportScheduleEmailFrom;
        public Int32 MenuType;
    }

    [Serializable]
    public class CConfigGuardTourManager
    {
        public Int32 TimeVerifyProcess;
        public Int32 HistoricRecordLimit;
    }

    [Serializable]
    public class CConfigGuardian
    {
        public Int32 TimeVerifyProcess;
        public Boolean AutoStart;
        public Boolean AutoStartOnSystemStart;
        public Boolean StopAndStartProcessWhenConfigChanged;
    }

#if DUPLICATE_OF_CAPPLICATIONCONFIG // CConfigMap is built from 003's CApplicationConfig.cs
    [Serializable]
    public class CConfigMap
    {
        public String Key;
        public Int32 Zoom;
        public Int32 Type;
        public Boolean EnableZoom;
        public Boolean EnableFind;
        public Boolean EnableOverView;
        public Boolean EnableSelectType;
    }
#endif
}
