/*
 * Writes timestamped text lines to one log file in a configurable directory and moves it to an
 * archive subfolder once it reaches the size limit. The static constructor and SetLogDirectory
 * both go through OpenLog to RotateLog. RotateLog closes the current writer, moves any existing
 * log file aside and opens a fresh one. WriteFormatted opens the log on demand, drops a message
 * equal to the previous one and checks the file size after each write. Every exception is caught
 * inside, so logging does not throw to callers.
 */
using System;
using System.IO;
using System.Threading;
using App.Commands;
using App.Resources2;

namespace App.Remote
{
    public static class FileLogger
    {

        #region datos

        /// <summary>
        /// Rotation threshold in bytes. 0x800000 is 8,388,608 (8 MiB), and it is compared with the
        /// file's length after each write.
        /// </summary>
        private static Int32 maxLogSize = 0x800000;
        private static String logFileName = StringTable.GetString157();

        /// <summary>
        /// Shared writer for the current log file. RotateLog replaces it, and WriteFormatted locks
        /// on whichever instance it holds at the time.
        /// </summary>
        private static TextWriter writer = null;
        /// <summary>
        /// Text of the last message written, kept so that an identical message directly after it
        /// can be skipped.
        /// </summary>
        private static String lastMessage = null;
        /// <summary>
        /// Null until SetLogDirectory is called. The static constructor's OpenLog attempt therefore
        /// throws inside RotateLog, the exception is caught, and writer stays null.
        /// </summary>
        private static string logDirectory = null;

        #endregion


        #region propiedades

        public static string LogDirectory()
        {
            return logDirectory;
        }
        public static void SetLogDirectory(string path)
        {
            logDirectory = path;
            // Setting the directory reopens the log there at once, archiving any file with the
            // log's name that already exists in that directory.
            OpenLog();
        }
        #endregion

        #region ctor

        static FileLogger()
        {
            OpenLog();
        }

        #endregion

        #region Metodos

        private static void OpenLog()
        {
            RotateLog();
        }

        /// <summary>
        /// The old writer is closed before the file is moved, so this writer no longer holds the
        /// file open during the move. An existing log goes into a subfolder, under a name prefixed
        /// by the current time in a table format, via MoveFileUnique. Any failure, including a null
        /// directory, is caught and ignored.
        /// </summary>
        private static void RotateLog()
        {
            try
            {
                if (writer != null)
                {
                    writer.Close();
                }

                if (LogDirectory() == null)
                {
                    throw new Exception(StringTable.GetString158());
                }
                if (Directory.Exists(LogDirectory()) == false)
                {
                    Directory.CreateDirectory(LogDirectory());
                }

                if (File.Exists(Path.Combine(LogDirectory(), logFileName)) == true)
                {
                    string strPath;
                    strPath = Path.Combine(LogDirectory(), StringTable.GetString159());
                    if (Directory.Exists(strPath) == false)
                    {
                        Directory.CreateDirectory(strPath);
                    }
                    String archivePath = Path.Combine(strPath, DateTime.Now.ToString(StringTable.GetString156()) + logFileName);
                    ProtocolUtilities.MoveFileUnique(Path.Combine(LogDirectory(), logFileName), archivePath);
                }

                // File.CreateText creates or truncates the file, so after the move above this
                // starts an empty log.
                writer = File.CreateText(Path.Combine(LogDirectory(), logFileName));
            }
            catch (Exception)
            {
            }
        }







        public static void Write(object sender, String message)
        {
            WriteFormatted(sender, StringTable.GetString160(), message);
        }

        /// <summary>
        /// Ensures a writer exists and formats the message. A message equal to lastMessage is
        /// dropped: the exception thrown for it is caught below, so nothing is written. Otherwise,
        /// under a lock, it writes a date and time prefix and the text, flushes, and rotates once
        /// the file reaches maxLogSize. For example, two consecutive calls that format to the same
        /// text produce one line.
        /// </summary>
        public static void WriteFormatted(object sender, String format, params object[] Args)
        {
            String text;
            TextWriter lockTarget = default(TextWriter);
            try
            {
                if (writer == null)
                {
                    OpenLog();
                }

                if (writer == null)
                {
                    throw new NullReferenceException(StringTable.GetString161());
                }
                // A format string that does not match Args throws here, and the message is lost
                // without notice.
                text = string.Format(format, Args);
                if (text.Equals(lastMessage))
                {
                    throw new Exception(text);
                }
                Boolean lockTaken = false;
                try
                {
                    // The lock is taken on the instance stored in lockTarget, not on the field,
                    // because RotateLog inside this block replaces the field. Exit must release
                    // the same object that was entered.
                    System.Threading.Monitor.Enter(lockTarget = writer, ref lockTaken);

                    writer.Write(String.Format(StringTable.GetString162(), DateTime.Now.Date.ToString(StringTable.GetString163()), DateTime.Now.TimeOfDay));
                    writer.WriteLine(text);
                    // Flushing first lets FileInfo see the bytes just written when it measures the
                    // file.
                    writer.Flush();
                    lastMessage = text;
                    System.IO.FileInfo logFile = new FileInfo(Path.Combine(LogDirectory(), logFileName));
                    if (logFile.Length >= maxLogSize)
                    {
                        RotateLog();
                    }
                }

                finally
                {
                    if (lockTaken)
                    {
                        System.Threading.Monitor.Exit(lockTarget);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion
    }
}
