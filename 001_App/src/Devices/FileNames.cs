/*
 * Holds fixed file names and extensions as string constants whose letter case is kept exactly as
 * written.
 */
using System.Windows.Forms;

namespace App.Devices
{
    #region File System
    internal class FileNames
    {

        #region File extensions
        //file extensions
        public const string ConfigFileName = "Config.XML";
        /// <summary>
        /// Extensions keep their leading dot, unlike the full names.
        /// </summary>
        public const string ExeExtension = ".EXE";
        public const string DatabaseFileName = "DataBase.SQL";
        public const string LogFileName = "log.TXT";
        public const string ProfileFileName = "Profile.xml";
        public const string LogExtension = ".LOG";
        #endregion

    }
    #endregion
}
