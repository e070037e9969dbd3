using System;
using IniParser;
using IniParser.Model;

namespace App.Files
{
    /// <summary>
    /// An INI file (sections of key=value lines), read and written with the ini-parser package.
    /// Load keeps the path it read and whether that failed.
    /// </summary>
    public class IniDocument
    {
        private IniData data = new IniData();
        private string path;
        private bool error;

        public bool Load(string path)
        {
            try
            {
                // A failed read keeps the data already held.
                this.data = new FileIniDataParser().ReadFile(path);
                this.error = false;
            }
            catch (Exception)
            {
                this.error = true;
            }
            // The path is recorded even when the load failed.
            this.path = path;
            return !this.error;
        }

        public bool Save(string path)
        {
            try
            {
                new FileIniDataParser().WriteFile(path, this.data);
                return true;
            }
            catch (Exception)
            {
                // Any write failure gives false, and the data in memory is kept.
                return false;
            }
        }

        /// <summary>
        /// This returns the document itself, not a copy.
        /// </summary>
        public IniDocument GetValues() { return this; }
        public string GetPath() { return this.path; }
        public bool HasError() { return this.error; }
        public string ReadString(string section, string key) { return this.data[section][key]; }
        /// <summary>
        /// This throws when the value is missing or is not an integer in the current culture.
        /// </summary>
        public int ReadInt(string section, string key) { return int.Parse(this.ReadString(section, key)); }
        public bool ReadBool(string section, string key) { return bool.Parse(this.ReadString(section, key)); }
        public void WriteString(string section, string key, string value) { this.data[section][key] = value; }
        /// <summary>
        /// bool.ToString writes True or False, which ReadBool reads back.
        /// </summary>
        public void WriteBool(string section, string key, bool value) { this.WriteString(section, key, value.ToString()); }

        public virtual void Reset()
        {
            this.data = new IniData();
            this.path = null;
            this.error = false;
        }
    }
}
