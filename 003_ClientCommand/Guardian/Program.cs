using System;
using System.IO;
using System.Reflection;
using ProcessManager;

namespace GuardianService
{
    /// <summary>
    /// Start of the Guardian without the Windows service host: runs CProcessManager as the service
    /// does, writes each status and log event to the console and to Logs\Guardian\log.TXT, and
    /// stops on Ctrl+C or at the end of standard input.
    /// </summary>
    static class Program
    {
        private static CProcessManager ProcessManager;
        private static object LockWrite = new object();

        static void Main(string[] args)
        {
            CustomFunction.CCustomFunction.StructApplication = "Guardian";
            ProcessManager = new CProcessManager();
            ProcessManager.OnSetStatus += (sender, ProcessCode, Status) => Write(ProcessCode, "Status", Name(typeof(GSProcessStatus), Status));
            ProcessManager.OnSetLog += (sender, ProcessCode, LogCode) => Write(ProcessCode, "Log", Name(typeof(CProcessLogCode), LogCode));
            // Como serviço: verifica a cada TimeVerifyProcess segundos e reinicia os processos
            // quando o Config.XML muda. Start limpa EnableVerifyConnections; a primeira verificação
            // é pedida depois.
            ProcessManager.AsService = true;
            ProcessManager.TimeToKeepVerityConnections = DataModule.CDataModuleControl.GetApplicationConfig().Guardian.TimeVerifyProcess * 1000;
            ProcessManager.Start();
            ProcessManager.EnableVerifyConnections = true;

            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; Finish(); };
            while (Console.ReadLine() != null) { }
            Finish();
        }

        /// <summary>
        /// The watched services are stopped with the Stop command first. The thread ends only after
        /// its pass, so the process ends with Environment.Exit.
        /// </summary>
        static void Finish()
        {
            Write((int)ProcessControl.CInterfaceApplicationCode.Guardian, "Stop", "");
            ProcessManager.ProcessStopAll();
            ProcessManager.Stop();
            Environment.Exit(0);
        }

        /// <summary>
        /// The name of the constant of Type whose value is Value, followed by the value.
        /// </summary>
        static string Name(Type Type, long Value)
        {
            foreach (FieldInfo vField in Type.GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                if (Convert.ToInt64(vField.GetValue(null)) == Value)
                    return vField.Name + "(" + Value + ")";
            }
            return Value.ToString();
        }

        static void Write(int ProcessCode, string Kind, string Meaning)
        {
            string vLine = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + Name(typeof(ProcessControl.CInterfaceApplicationCode), ProcessCode) + " " + Kind + " " + Meaning;
            lock (LockWrite)
            {
                Console.WriteLine(vLine);
                try
                {
                    File.AppendAllText(CustomFunction.CCustomFunction.PathCombine(true, new string[] { CustomFunction.CCustomFunction.GetProgramDataPath(), ProcessControl.CDirectoryStruct.Logs, "Guardian" }) + ProcessControl.CFileName.Log_TXT, vLine + Environment.NewLine);
                }
                catch
                {
                }
            }
        }
    }
}
