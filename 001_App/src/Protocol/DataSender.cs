using System;
using System.Data.Odbc;
using DataModule;

namespace App.Protocol
{
    /// <summary>
    /// Writes the service's records to the database that AppContext.OpenDatabase opened (MySQL
    /// through ODBC). The tables are not in the code nor in DataBase.SQL; these are the plainest
    /// that hold what the callers pass. Each call returns 0, or -1 with the error in message.
    /// </summary>
    public class DataSender
    {
        private int Execute(string sql, ref string message, params object[] values)
        {
            try
            {
                using (OdbcCommand command = new OdbcCommand(sql, CDataModuleControl.GetConnection()))
                {
                    foreach (object value in values)
                    {
                        command.Parameters.AddWithValue("?", value);
                    }
                    command.ExecuteNonQuery();
                }
                return 0;
            }
            catch (Exception ex)
            {
                message = ex.Message;
                return -1;
            }
        }

        /// <summary>
        /// Registers the running service: its mode, state, host address, port, start time and path.
        /// </summary>
        public int Send(int mode, int state, string host, int port, DateTime time, string path)
        {
            string message = null;
            return this.Execute("INSERT INTO CommCenterService (Mode, State, Host, Port, DateTimeStart, Path) VALUES (?, ?, ?, ?, ?, ?)", ref message, mode, state, host, port, time, path);
        }

        /// <summary>
        /// A download that starts: its code, interface kind, type, progress, host and endpoint.
        /// </summary>
        public int Send(ushort code, int kind, int type, byte progress, string host, string endpoint, ref string message, byte modem)
        {
            return this.Execute("INSERT INTO CommCenterDownload (Code, Kind, Type, Progress, Host, Endpoint, Modem) VALUES (?, ?, ?, ?, ?, ?, ?)", ref message, (int)code, kind, type, (int)progress, host, endpoint, (int)modem);
        }

        /// <summary>
        /// A download that moves on: the row of its code takes the new state.
        /// </summary>
        public int Send(ushort code, int number, int kind, byte status, string serial, double progress, DateTime time, ref string message, string text, byte modem)
        {
            return this.Execute("UPDATE CommCenterDownload SET Number = ?, Kind = ?, Status = ?, Serial = ?, Progress = ?, DateTimeUpdate = ?, Message = ?, Modem = ? WHERE Code = ?", ref message, number, kind, (int)status, serial, progress, time, text, (int)modem, (int)code);
        }

        /// <summary>
        /// The state of one download interface.
        /// </summary>
        public int Send(byte kind, int number, byte status)
        {
            string message = null;
            return this.Execute("REPLACE INTO CommCenterInterface (Kind, Number, Status) VALUES (?, ?, ?)", ref message, (int)kind, number, (int)status);
        }

        /// <summary>
        /// Downloads left without an end (the service stopped during them) are marked ended.
        /// </summary>
        public void CheckDownload()
        {
            string message = null;
            this.Execute("UPDATE CommCenterDownload SET Status = ? WHERE Status <> ?", ref message, 0xFF, 0x04);
        }
    }
}
