/*
 * File name and extension strings; _EXE and _LOG start with a dot, and each value keeps its casing
 * exactly as written.
 */
using System;

namespace ProcessControl
{
	class CFileName
	{
		public const String Config_XML = "Config.XML";
		public const String _EXE = ".EXE";
		public const String DataBase_SQL = "DataBase.SQL";
		public const String Log_TXT = "log.TXT";
		public const String Profile_XML = "Profile.xml";
		public const String _LOG = ".LOG";
	}
}
