/*
 * Short process names for each program, plus List, a fixed ordering of fourteen of them.
 */
using System;
namespace ProcessControl
{
	class CProcessName
	{
		public const String ProcessConfig = "Config";
		public const String GuardTourManager = "Log";
		public const String Guardian = "Guardian";
		public const String FileServer = "FileCatcher";
		public const String FileClient = "FilePitcher";
		public const String ImportDownload = "FileImport";
		public const String CreateReport = "ReportGen";
		public const String ProgramSchedule = "Scheduler";
		public const String Deployer = "Deployer";
		public const String GuardTour = "ProGolWin";
		public const String CommCenter = "Comm";
		public const String ConvertDownloadUpload = "XMLTranslator";
		public const String RealTimePatrol = "TraxxerEngine";
		public const String Register = "Register";
		public const String MonitorRealTimePatrol = "TraxxerWin";
		public const String Tools = "Tools";
		/// <summary>
		/// SAF and SAFX have no matching CProcessID entry and are left out of List.
		/// </summary>
		public const String SAF = "GUpDate";
		public const String SAFX = "GxUpDate";
		
		public CProcessName()
		{
			
		}
		
		/// <summary>
		/// List holds fourteen names and leaves out Register, MonitorRealTimePatrol, SAF and SAFX;
		/// its order follows the constant declarations above, with those four skipped.
		/// </summary>
		public static String[] List = new String[] {
			ProcessConfig,
			GuardTourManager,
			Guardian,
			FileServer,
			FileClient,
			ImportDownload,
			CreateReport,
			ProgramSchedule,
			Deployer,
			GuardTour,
			CommCenter,
			ConvertDownloadUpload,
			RealTimePatrol,
			Tools
		};
	}
}
