/*
 * Numeric codes 1 to 15, one per application, each unique and none equal to zero.
 */
namespace ProcessControl
{
	class CInterfaceApplicationCode
	{
		public const byte FileServer = 1;
		public const byte CreateReport = 2;
		public const byte ImportDownload = 3;
		public const byte ProgramSchedule = 4;
		public const byte Deployer = 5;
		public const byte RealTimePatrol = 6;
		/// <summary>
		/// From Guardian onward the constants are int, not byte; as constants in byte range they
		/// still convert to byte without a cast.
		/// </summary>
		public const int Guardian = 7;
		public const int GuardTourManager = 8;
		public const int GuardTour = 9;
		public const int CommCenter = 10;
		public const int DataBaseServer = 11;
		public const int ProcessConfig = 12;
		public const int ConvertDownloadUpload = 13;
		public const int FileClient = 14;
		public const int Tools = 15;
		
		public CInterfaceApplicationCode ()
		{
		}
	}
}
