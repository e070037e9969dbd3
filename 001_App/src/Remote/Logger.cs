/*
 * Debug-trace helper whose logging entry points carry Conditional("LOG_ENABLED"). When the calling
 * build does not define that symbol, calls to them are removed entirely, including the evaluation
 * of their arguments. The class holds a minimum level, an enabled flag, a list of registered types
 * and a file suffix read from the string table in the static constructor. LogChecked and
 * LogPayload first consult IsSuppressed, which returns true for every input, so they return at
 * that point. OpenLogFile and StartConsoleLog route System.Diagnostics.Debug output to a
 * timestamped file in the application directory or to the console.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Windows.Forms;
using App.Resources2;
using App.Settings;

namespace App.Remote
{
    public static class Logger
    {
        #region private data
        /// <summary>
        /// Closed by StartConsoleLog when it is set.
        /// </summary>
        private static TcpClient client = null;
        private static LogLevel minLevel;
        /// <summary>
        /// File name ending placed after the timestamp in OpenLogFile and printed by
        /// StartConsoleLog. It is loaded once in the static constructor.
        /// </summary>
        private static string logFileSuffix;
        #endregion

        #region public

        #region properties

        /// <summary>
        /// Byte-sized levels with gaps. Warning is 8 rather than 3, and All is 255, the largest
        /// byte value, so it sits above every other level.
        /// </summary>
        public enum LogLevel : byte
        {
            Silent = 0,
            Trace = 1,
            Debug = 2,
            Warning = 8,
            All = 255
        }
        #endregion
        #endregion

        #region private

        #region private data
        /// <summary>
        /// RegisteredTypes returns this list instance itself, so callers add or remove entries in
        /// shared static state.
        /// </summary>
        private static System.Collections.Generic.List<Type> registeredTypes = new System.Collections.Generic.List<Type>();
        /// <summary>
        /// Changed by SetEnabled and read by IsEnabled. None of the logging methods in this class
        /// check it.
        /// </summary>
        private static Boolean enabled = false;
        #endregion

        #region properties

        public static System.Collections.Generic.List<Type> RegisteredTypes()
        {
            return registeredTypes;
        }

        #endregion
        #endregion

        #region public

        #region properties

        public static Boolean IsEnabled()
        {
            return enabled;
        }

        public static void SetEnabled(Boolean value)
        {
            enabled = value;
        }

        #endregion
        #endregion

        #region private

        #region private data
        private static System.Diagnostics.TextWriterTraceListener fileListener = null;
        #endregion

        #region ctor
        static Logger()
        {
            logFileSuffix = StringTable.GetString154();
        }
        #endregion

        #region methods

        /// <summary>
        /// When it runs, it prints the suffix through a string-table format, adds a Debug listener
        /// that writes to Console.Out, and closes any TCP client. Exceptions are caught and
        /// ignored.
        /// </summary>
        [System.Diagnostics.Conditional("LOG_ENABLED")]
        private static void StartConsoleLog()
        {
            try
            {
                Console.WriteLine(StringTable.GetString155(), logFileSuffix);

                string strTitle = Console.Title;


                // The listener is added, not swapped, so each run attaches one more console
                // listener.
                System.Diagnostics.Debug.Listeners.Add(new System.Diagnostics.TextWriterTraceListener(Console.Out));

                if (client != null)
                {
                    client.Close();
                }
            }
            catch (System.Exception)
            {
            }
        }

        #endregion
        #endregion

        #region public

        #region methods
        /// <summary>
        /// Returns true for every sender and level, so callers that test it stop at that check.
        /// </summary>
        private static bool IsSuppressed(object sender, Logger.LogLevel level)
        {
            return true;
        }

        /// <summary>
        /// Returns false for any host and port without contacting them.
        /// </summary>
        public static bool CheckHost(string host, Int32 port)
        {
            return false;
        }

        #endregion


        #region properties

        /// <summary>
        /// A caller built without LOG_ENABLED leaves minLevel unchanged and does not evaluate the
        /// argument.
        /// </summary>
        [System.Diagnostics.Conditional("LOG_ENABLED")]
        public static void SetMinLevel(LogLevel level)
        {
            minLevel = level;

        }
        #endregion

        #region metodos

        [System.Diagnostics.Conditional("LOG_ENABLED")]
        public static void LogMessage(object sender, string message)
        {
        }


        [System.Diagnostics.Conditional("LOG_ENABLED")]
        public static void LogFormat(object sender, string format, params object[] Args)
        {
        }


        [System.Diagnostics.Conditional("LOG_ENABLED")]
        public static void LogBytes(object sender, string message, byte[] data, int length)
        {
        }

        [System.Diagnostics.Conditional("LOG_ENABLED")]
        public static void LogEntry(object sender, Logger.LogLevel level, string message)
        {
        }

        [System.Diagnostics.Conditional("LOG_ENABLED")]
        public static void LogFlag(object sender, bool flag, Logger.LogLevel level, string message)
        {
        }

        [System.Diagnostics.Conditional("LOG_ENABLED")]
        public static void LogTrace(object sender, Logger.LogLevel level, string format, params object[] Args)
        {
        }


        /// <summary>
        /// When compiled in, it returns at the IsSuppressed test, because that test answers true
        /// for every input. Any exception is caught and ignored.
        /// </summary>
        [System.Diagnostics.Conditional("LOG_ENABLED")]
        public static void LogChecked(object sender, Logger.LogLevel level, bool check, string format, params object[] Args)
        {
            try
            {
                if (IsSuppressed(sender, level) == true)
                {
                    return;
                }
                if (check && sender != null)
                {
                    return;
                }
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// After the IsSuppressed test, non-null data would have its first length bytes decoded by
        /// TextDecoder and split on a string-table separator. A length larger than the array
        /// throws, and the exception is caught.
        /// </summary>
        [System.Diagnostics.Conditional("LOG_ENABLED")]
        public static void LogPayload(object sender, Logger.LogLevel level, string message, byte[] data, int length)
        {
            try
            {
                if (IsSuppressed(sender, level) == true)
                {
                    return;
                }
                if (data != null)
                {
                    string[] simMessage = TextDecoder.GetString(data, 0, length).Split(new string[] { StringTable.GetString69() }, StringSplitOptions.None);
                    foreach (string strMessage in simMessage)
                    {
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        [System.Diagnostics.Conditional("LOG_ENABLED")]
        public static void FlushLog()
        {
        }

        [System.Diagnostics.Conditional("LOG_ENABLED")]
        public static void CloseLog()
        {
        }


        /// <summary>
        /// Builds a path in the application base directory from the current time, in a table
        /// format, plus logFileSuffix, so each call creates a new file rather than appending to an
        /// old one. The previous listener is removed from Debug.Listeners before it is closed and
        /// disposed, so Debug output is not sent to a closed writer. The new listener is added
        /// last.
        /// </summary>
        [System.Diagnostics.Conditional("LOG_ENABLED")]
        private static void OpenLogFile()
        {
            try
            {
                string path = AppDomain.CurrentDomain.BaseDirectory + System.DateTime.Now.ToString(StringTable.GetString156()) + logFileSuffix;
                if (fileListener != null)
                {
                    System.Diagnostics.Debug.Listeners.Remove(fileListener);
                    fileListener.Close();
                    fileListener.Dispose();
                }
                fileListener = new System.Diagnostics.TextWriterTraceListener(System.IO.File.CreateText(path));
                System.Diagnostics.Debug.Listeners.Add(fileListener);
            }
            catch (System.Exception)
            {
            }
        }
        #endregion
        #endregion
    }
}
