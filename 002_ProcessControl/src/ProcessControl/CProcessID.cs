/*
 * Fixed object names, one per process, each being Global followed by a single backslash and a
 * GUID. On Windows the Global\ prefix puts a named kernel object, such as a mutex, in the
 * namespace shared by all sessions, so one name refers to the same object from every session. The
 * members match CProcessName's, except that SAF and SAFX have no entry here.
 */
using System;

namespace ProcessControl
{
	class CProcessID
	{
		public const String ProcessConfig = "Global\\ff9d2a99-bf9a-4e23-9259-5ea54491387f";
		public const String GuardTourManager = "Global\\95b32fe2-660e-49f3-9820-a00f1506590f";
		public const String Guardian = "Global\\7704151f-7343-4842-8857-4520a13b4e9a";
		public const String FileServer = "Global\\852c8832-712b-45d7-b122-a63952fc06fe";
		public const String FileClient = "Global\\aec75fd8-d174-4883-b564-70d16d870828";
		public const String ImportDownload = "Global\\bcb959f7-37ee-4116-8119-cfef69ef06b7";
		public const String CreateReport = "Global\\fb72f80b-5406-4e44-a483-bde2d62126e3";
		public const String ProgramSchedule = "Global\\4ecee8dc-df22-47a2-aeb2-80fa989c323e";
		public const String Deployer = "Global\\e7fc6d8b-51f0-4b81-af9c-9dc8af028209";
		public const String GuardTour = "Global\\760f1a0f-8f84-4d0d-ba07-42c8a78ffc0b";
		public const String CommCenter = "Global\\711a8256-ab6e-4dcd-9ba2-6cfda79a26e7";
		public const String ConvertDownloadUpload = "Global\\67ac6206-080a-4427-b0f8-b7619e6abf5d";
		public const String RealTimePatrol = "Global\\46c6262a-570d-44d5-90ba-3b066fc25e3a";
		public const String Register = "Global\\01488691-ab3b-4c4e-a981-c202ee97e630";
		public const String MonitorRealTimePatrol = "Global\\ce18b611-5eca-4e5a-9e1c-a58fc968f6fd";
		public const String Tools = "Global\\da18bc04-6ecd-3d8b-1de1-58add208fdfd";
	}
}
