/*
 * Holds fixed directory-name strings, one per member, and has no behavior beyond these constants.
 */
using System;

namespace ProcessControl
{
	class CDirectoryStruct
	{
		public const String File = "File";
		public const String TransferFile = "TransferFile";
		public const String DownloadXML = "DownloadXML";
		public const String ImportXML = "ImportXML";
		public const String Unlicenced = "Unlicenced";
		/// <summary>
		/// CommCenter, GuardTour, GuardTourManager, MonitorRealTimePatrol, ProcessConfig and
		/// RealTimePatrol hold the same strings as the same-named members of CProcessName.
		/// </summary>
		public const String CommCenter = "Comm";
		public const String Imported = "Imported";
		public const String Invalid = "Invalid";
		public const String Report = "Report";
		public const String Temp = "Temp";
		public const String Backup = "Backup";
		/// <summary>
		/// Translator holds the same string as CProcessName.ConvertDownloadUpload, so the two stay
		/// equal only while both are edited together.
		/// </summary>
		public const String Translator = "XMLTranslator";
		public const String Program = "Program";
		public const String Ext = "Ext";
		public const String Copy = "Copy";
		public const String Dump = "Dump";
		public const String Resources = "Resources";
		public const String Priteren = "Priteren";
		public const String TTX = "TTX";
		public const String GuardTour = "ProGolWin";
		public const String Guardian = "Guardian";
		public const String Deployer = "Deployer";
		public const String Tools = "Tools";
		public const String GuardTourManager = "Log";
		public const String MonitorRealTimePatrol = "TraxxerWin";
		public const String ProcessConfig = "Config";
		public const String RealTimePatrol = "TraxxerEngine";
		public const String Logs = "Logs";
	}
}
