/*
 * Database connection constants with the same values LoadDefault in Config.cs assigns to the GDB
 * section; each member is a compile-time const.
 */
using System.Xml.Serialization;

namespace ApplicationConfig
{
    class CGDBConfig
    {
        public const string Host = "127.0.0.1";
        public const int Port = 3306;
        public const string Alias = "Gol";
        public const string User = "root";
        public const string Password = "<database-password>";
        public const string Driver = "{MySQL ODBC 3.51 Driver}";
        public const bool Active = true;
    }
}
