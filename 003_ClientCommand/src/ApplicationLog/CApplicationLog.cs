using System;
using System.IO;
using System.Windows.Forms;

namespace ApplicationLog
{
    /// <summary>
    /// Appends errors to log.TXT in the program's folder under ProgramData\Logs, which
    /// CApplicationConfig.Load creates. A failure to write the log is ignored.
    /// </summary>
    public class CApplicationLog
    {
        private static object LockLog = new object();

        /// <summary>
        /// ShowMessage also shows the error's message to the user.
        /// </summary>
        public static void Write(Exception Error, bool ShowMessage)
        {
            if (Error == null)
                return;
            try
            {
                string vProcess = CustomFunction.CCustomFunction.StructApplication ?? AppDomain.CurrentDomain.FriendlyName;
                string vPath = CustomFunction.CCustomFunction.PathCombine(true, new string[] { CustomFunction.CCustomFunction.GetProgramDataPath(), ProcessControl.CDirectoryStruct.Logs, vProcess });
                Directory.CreateDirectory(vPath);
                lock (LockLog)
                {
                    File.AppendAllText(vPath + ProcessControl.CFileName.Log_TXT, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + Error.ToString() + Environment.NewLine);
                }
            }
            catch
            {
            }
            if (ShowMessage)
            {
                MessageBox.Show(Error.Message);
            }
        }
    }
}
