using System.Globalization;
using App.Resources2;
using Microsoft.Win32;

namespace App.Files
{
    /// <summary>
    /// Values kept in the registry (HKLM) under the program's key, one subkey per section; numbers
    /// are kept as text, hexadecimal for unsigned ones. A missing value throws when read as a
    /// number.
    /// </summary>
    public static class RegistryStore
    {
        public static string[] Sections()
        {
            RegistryKey key = Registry.LocalMachine.OpenSubKey(StringTable.fF());
            return key == null ? new string[0] : key.GetSubKeyNames();
        }

        public static string ReadString(string section, string name)
        {
            RegistryKey key = Registry.LocalMachine.OpenSubKey(StringTable.fF() + "\\" + section);
            return key == null ? null : (string)key.GetValue(name);
        }

        public static int ReadInt(string section, string name)
        {
            return int.Parse(ReadString(section, name));
        }

        public static uint ReadUInt(string section, string name)
        {
            return uint.Parse(ReadString(section, name), NumberStyles.HexNumber);
        }

        public static void Write(string section, string name, string value)
        {
            Registry.LocalMachine.CreateSubKey(StringTable.fF() + "\\" + section).SetValue(name, value);
        }
    }
}
