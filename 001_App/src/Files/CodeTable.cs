using System;
using System.Collections.Generic;
using System.IO;

namespace App.Files
{
    /// <summary>
    /// Event codes by event name (upper case), from CodeTable.txt (embedded): one "Name=Code" a
    /// line, the events that Config.exe puts in a new database. An unknown name throws
    /// KeyNotFoundException.
    /// </summary>
    public class CodeTable
    {
        private Dictionary<string, int> codes = new Dictionary<string, int>();

        public CodeTable()
        {
            using (StreamReader reader = new StreamReader(typeof(CodeTable).Assembly.GetManifestResourceStream("App.Files.CodeTable.txt")))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string[] parts = line.Split('=');
                    if (parts.Length == 2)
                        this.codes[parts[0].Trim().ToUpper()] = int.Parse(parts[1]);
                }
            }
        }

        public int this[string name]
        {
            get { return this.codes[name]; }
        }
    }
}
