/*
 * Opens the configuration window or, without a window, rewrites the Active flag of each module's
 * settings from a bitmask. An argument starting with "-i" selects the windowless mode, and "-t"
 * followed by a number gives the mask. With no arguments, the mask comes from the first line of
 * parameters.cnf. Window mode allows one running copy, checked by a named mutex plus a held lock
 * file. Windowless mode loads the settings, sets the flags and saves them.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Resource;
using System.Threading;
using System.Globalization;

namespace ProcessConfig
{
    static class Program
    {
        /// <summary>
        /// O principal ponto de entrada para o aplicativo.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Mutex mutex = null;
            Boolean mutexCreated = true;
            Boolean windows = true;
            // All bits set is the default, so every module counts as selected when no usable mask
            // is given.
            UInt32 option = 0xFFFFFFFF;
            CustomFunction.CCustomFunction.StructApplication = "Config";
            ApplicationConfig.CApplicationConfig appConfig;
            CResource oRes = new CResource();

            if (args.Length > 0)
            {
                foreach (String arg in args)
                {
                    if (arg.StartsWith("-i"))
                    {
                        windows = false;
                    }
                    else if (arg.StartsWith("-t"))
                    {
                        try
                        {
                            // With "-t6" the mask is 6, which sets bits 2 and 4 and so selects
                            // CommCenter and ConvertDownloadUpload.
                            option = Convert.ToUInt32(arg.Substring(2));
                        }
                        catch
                        {
                            // Text that is empty, not numeric or too large for a UInt32 falls back
                            // to every bit.
                            option = 0xFFFFFFFF;
                        }
                    }
                }
            }
            else
                option = GetOptionsByFile();

            if (windows)
            {
                // A folder named "en" beside the program switches both cultures to en-US before
                // any form is built.
                if (Directory.Exists(CustomFunction.CCustomFunction.PathCombine(true, CustomFunction.CCustomFunction.GetCurrentPath(), "en")))
                {
                    CultureInfo ci = new CultureInfo("en-US");
                    Thread.CurrentThread.CurrentCulture = ci;
                    Thread.CurrentThread.CurrentUICulture = ci;
                }
                if (CustomFunction.CCustomFunction.CheckPath())
                {
                    try
                    {
                        mutex = new Mutex(true, "Global\\ff9d2a99-bf9a-4e23-9259-5ea54491387f", out mutexCreated);
                        // Mono keeps named mutexes inside one process: the lock on the mutex's file is
                        // what a second copy sees.
                        System.IO.FileStream mutexFile = ProcessManager.CProcessManager.HoldMutexFile("Global\\ff9d2a99-bf9a-4e23-9259-5ea54491387f");
                        // The copy counts as first only if the mutex is new and the lock file was
                        // obtained.
                        mutexCreated = mutexCreated && mutexFile != null;
                        if (mutexCreated)
                        {
                            // A zero mask, such as from a parameters.cnf line without a usable
                            // "-t" value, is treated as all modules.
                            if (option == 0)
                                option = 0xFFFFFFFF;
                            Application.EnableVisualStyles();
                            Application.SetCompatibleTextRenderingDefault(false);
                            Application.Run(new FormMain(option));
                            // This runs only after Application.Run returns, when the main form has
                            // closed.
                            mutex.ReleaseMutex();
                            mutexFile.Close();
                        }
                        else
                        {
                            MessageBox.Show(oRes.GetString("ApplicationIsRunning"), oRes.GetString("Attention"));
                        }
                    }
                    catch (WaitHandleCannotBeOpenedException)
                    {
                    }
                }
                else
                    MessageBox.Show(oRes.GetString("InvalidApplicationPath"), oRes.GetString("Attention"));
            }
            else
            {
                appConfig = new ApplicationConfig.CApplicationConfig();
                appConfig = appConfig.Load();
                // Only bit values 2 to 512 and 4096 are read here, and each flag is overwritten
                // either way. With mask 4096, only GDB stays active.
                appConfig.CommCenter.Active = (option & 2) != 0 ? true : false;
                appConfig.ConvertDownloadUpload.Active = (option & 4) != 0 ? true : false;
                appConfig.FileServer.Active = (option & 8) != 0 ? true : false;
                appConfig.FileClient.Active = (option & 16) != 0 ? true : false;
                appConfig.ImportDownload.Active = (option & 32) != 0 ? true : false;
                appConfig.CreateReport.Active = (option & 64) != 0 ? true : false;
                appConfig.Deployer.Active = (option & 128) != 0 ? true : false;
                appConfig.ProgramSchedule.Active = (option & 256) != 0 ? true : false;
                appConfig.RealTimePatrol.Active = (option & 512) != 0 ? true : false;
                appConfig.GDB.Active = (option & 4096) != 0 ? true : false;
                appConfig.Save();
            }
        }

        /// <summary>
        /// Returns the number after "-t" on the first line, 0 if the file exists without such a
        /// line, and all bits if the file is missing.
        /// </summary>
        private static UInt32 GetOptionsByFile()
        {
            TextReader reader;
            UInt32 option = 0;
            String file = CustomFunction.CCustomFunction.PathCombine(false, CustomFunction.CCustomFunction.GetCurrentPath(), "parameters.cnf");
            String line;
            if (System.IO.File.Exists(file))
            {
                reader = new System.IO.StreamReader(file);
                if (reader != null)
                {
                    line = reader.ReadLine() ?? String.Empty;
                    line = line.Trim();
                    // A line of just "-t" fails the length test, so the result stays 0.
                    if ((line.Length > 2) && (line.StartsWith("-t")))
                    {
                        option = Convert.ToUInt32(line.Substring(2));
                    }
                    reader.Close();
                }
            }
            else
                option = 0xFFFFFFFF;
            return option;
        }
    }
}
