/*
 * Creates, opens and seeds the application's database over ODBC. LoadConfig fills the shared
 * ApplicationConfig, and its GDB host, driver, user and password build every connection string.
 * Each connect method replaces the static Connection, and every command method then runs on it.
 * CreateNewDataBase drives the full path: Connect opens a server connection without a database,
 * CreateDataBase issues CREATE DATABASE, OpenDatabase reconnects to the new database, and then the
 * SQL script and the two seeding methods insert rows through QueryInsert. Failures are queued in
 * CErrorList instead of thrown, and unexpected exceptions go to CApplicationLog, so LoadConfig
 * must run before any connection method.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.Odbc;
using System.Windows.Forms;
using ApplicationLog;
using IO = System.IO;
using CustomFunction;
using ErrorControl;

namespace DataModule
{
    /// <summary>
    /// Holds only static members, so ApplicationConfig and Connection are one copy per process,
    /// shared by every caller of these methods.
    /// </summary>
    class CDataModuleTools
    {
        /// <summary>
        /// Localized strings looked up by key, used both for the error texts in GetErrorMessage and
        /// for descriptions written into the seeded rows.
        /// </summary>
        private static Resource.CResource Resources = new Resource.CResource(typeof(CDataModuleTools));

        // ----------------------------------------------------------------------------------------
        //
        // DESCRIPTION: Propriedades e métodos para configuração do projeto
        //
        // ----------------------------------------------------------------------------------------

        public static ApplicationConfig.CApplicationConfig ApplicationConfig;

        /// <summary>
        /// On any exception the error is logged and swallowed, and ApplicationConfig keeps whatever
        /// it held at that moment, which can be the fresh instance from the first assignment if
        /// loading threw.
        /// </summary>
        public static void LoadConfig(string Path)
        {
            try
            {
                ApplicationConfig = new ApplicationConfig.CApplicationConfig();
                // The object returned here becomes the config that every later connection string
                // reads.
                ApplicationConfig = ApplicationConfig.Load();
            }
            catch (Exception exception)
            {
                // Logged with false as the second argument; callers get no return value or
                // exception telling them that loading failed.
                CApplicationLog.Write(exception, false);
            }
        }


        // ----------------------------------------------------------------------------------------
        //
        // DESCRIPTION: Propriedades e métodos para manipulação do banco de dados
        //
        // ----------------------------------------------------------------------------------------

        public static OdbcConnection Connection;

        /// <summary>
        /// Opens Connection against the named database and returns whether it reached the Open
        /// state. On the one ODBC error code tested below, a loopback host is swapped for the
        /// machine's first DNS address and the open is retried by a recursive call. Every other
        /// ODBC failure is queued in CErrorList as DataBaseConnection and returns false. A non-ODBC
        /// exception is only logged and leaves Result at its starting value of true.
        /// </summary>
        public static bool OpenDatabase(string DataBase)
        {
            // Starts true, so a path that never assigns it, such as the outer catch, reports
            // success.
            bool Result = true;
            string Host;
            System.Net.IPHostEntry IPHostEntry = null;

            try
            {
                // Host starts from config and is rewritten only in the loopback retry branch
                // below.
                Host = ApplicationConfig.GDB.Host;

                // With Host "db1" and DataBase "plant" this reads
                // DRIVER=...;SERVER=db1;DATABASE=plant;UID=...;PASSWORD=...;OPTION=3, where the
                // dots are the config values inserted as they are.
                String ConnectionString = "DRIVER=" + ApplicationConfig.GDB.Driver + ";" +
                    "SERVER=" + Host + ";" +
                    "DATABASE=" + DataBase + ";" +
                    "UID="   + ApplicationConfig.GDB.User + ";" +
                    "PASSWORD=" + ApplicationConfig.GDB.Password + ";" +
                    "OPTION=3";

                // Replaces the shared Connection that QueryInsert, InsertSqlInDataBase and the
                // database commands all use afterwards.
                Connection = new OdbcConnection(ConnectionString);

                try
                {
                    Connection.Open();
                    // The answer comes from the State after Open, not from the absence of an
                    // exception.
                    Result = Connection.State == System.Data.ConnectionState.Open;
                }
                catch (OdbcException OdbcException)
                {
                    //Troca o nome pela maquina pelo IP devido a um erro interno do MySql
                    if (OdbcException.ErrorCode == -2146232009)
                    {
                        if (ApplicationConfig.GDB.Host.CompareTo("127.0.0.1") == 0 || ApplicationConfig.GDB.Host.CompareTo("localhost") == 0)
                        {
                            Host = System.Net.Dns.GetHostName();
                            IPHostEntry = System.Net.Dns.GetHostEntry(Host);

                            Host = IPHostEntry.AddressList[0].ToString();
                            // The resolved IP is written back into the shared config before the
                            // retry. The retry runs only for a non-loopback address, so it
                            // cannot loop again.
                            ApplicationConfig.GDB.Host = Host;
                            if (Host.CompareTo("127.0.0.1") == 0)
                            {
                                CErrorList.Add(CError.DataBaseConnection, GetErrorMessage(CError.DataBaseConnection), OdbcException.ErrorCode, OdbcException.Message);
                                Result = false;
                            }
                            else
                            {
                                // The nested call builds its string from the updated config host,
                                // and its result becomes this call's result; a second failure
                                // there with the same code sees a non-loopback host and goes to
                                // the error branch.
                                Result = OpenDatabase(DataBase);
                            }
                        }
                        else
                        {
                            // A configured host that is not a loopback name has no alternative
                            // address to fall back to.
                            CErrorList.Add(CError.DataBaseConnection, GetErrorMessage(CError.DataBaseConnection), OdbcException.ErrorCode, OdbcException.Message);
                            Result = false;
                        }


                    }
                    else
                    {
                        // Queued with the ODBC ErrorCode as native code and the driver message as
                        // native text, for CErrorList.ShowError to display later.
                        CErrorList.Add(CError.DataBaseConnection, GetErrorMessage(CError.DataBaseConnection), OdbcException.ErrorCode, OdbcException.Message);
                        Result = false;
                    }
                }
            }
            catch (Exception exception)
            {
                // Reached for failures outside the ODBC catch, including a null ApplicationConfig
                // or a DNS lookup that throws inside the retry branch.
                CApplicationLog.Write(exception, false);
            }

            return Result;
        }

        /// <summary>
        /// Opens a server-level Connection with no DATABASE key, for use before the target database
        /// exists. Unlike OpenDatabase, it resolves a loopback host to the machine's first DNS
        /// address before trying, and it does not write that address back to the config. It returns
        /// true on every path; a failure shows only as entries queued in CErrorList under
        /// CannotCreateDataBase, and on the special ODBC code it also runs SetPermission.
        /// </summary>
        public static bool Connect()
        {
            string Host;
            System.Net.IPHostEntry IPHostEntry = null;

            try
            {
                Host = ApplicationConfig.GDB.Host;

                // Example: with Host "localhost" the string gets SERVER set to this machine's
                // first resolved address; with "db1" the name is used as it is.
                if (ApplicationConfig.GDB.Host.CompareTo("127.0.0.1") == 0 || ApplicationConfig.GDB.Host.CompareTo("localhost") == 0)
                {
                    Host = System.Net.Dns.GetHostName();
                    IPHostEntry = System.Net.Dns.GetHostEntry(Host);

                    Host = IPHostEntry.AddressList[0].ToString();
                }

                // No DATABASE key, so the session has no default schema; CREATE DATABASE and DROP
                // DATABASE do not need one.
                String ConnectionString = "DRIVER=" + ApplicationConfig.GDB.Driver + ";" +
                    "SERVER=" + Host + ";" +
                    "UID=" + ApplicationConfig.GDB.User + ";" +
                    "PASSWORD=" + ApplicationConfig.GDB.Password + ";" +
                    "OPTION=3";

                try
                {
                    Connection = new OdbcConnection(ConnectionString);
                    Connection.Open();

                    System.Data.ConnectionState ConnectionState = Connection.State;
                }
                catch (Exception Exception)
                {
                    // GetBaseException walks the InnerException chain, so an OdbcException wrapped
                    // inside another exception is still recognised.
                    if (Exception.GetBaseException() != null)
                    {
                        if (Exception.GetBaseException() is OdbcException)
                        {
                            OdbcException OdbcException = (OdbcException)Exception.GetBaseException();
                            // The native code is the ODBC ErrorCode and the native text is the
                            // outer exception's Message.
                            CErrorList.Add(CError.CannotCreateDataBase, GetErrorMessage(CError.CannotCreateDataBase), OdbcException.ErrorCode, Exception.Message);

                            if (OdbcException.ErrorCode == -2146232009)
                            {
                                // SetPermission runs the grant script but Connect does not retry,
                                // so a caller must call Connect again afterwards, as the second
                                // pass of CreateNewDataBase does.
                                SetPermission();
                            }
                        }
                    }
                    else
                    {
                        CErrorList.Add(CError.CannotCreateDataBase, GetErrorMessage(CError.CannotCreateDataBase), 0, Exception.Message);
                    }


                }
            }
            catch (Exception exception)
            {
                CApplicationLog.Write(exception, false);
            }

            return true;
        }

        /// <summary>
        /// Launches Grant.bat from the executable's folder through CCustomFunction.ProcessStart,
        /// passing the quoted MySQL bin path as the last argument. Connect and CreateDataBase call
        /// it on the special ODBC code so that a later attempt can succeed. Any failure, such as a
        /// missing script, is logged and swallowed.
        /// </summary>
        public static void SetPermission()
        {
            try
            {
                string StartupPath = IO.Path.GetDirectoryName(Application.ExecutablePath);
                string ProgramFiles = Environment.GetEnvironmentVariable("ProgramFiles");

                string BaseFile = "\"";

                // ProgramFiles, MySql, MySQL Server 5.2 and bin are combined, then wrapped in
                // double quotes so the spaces in the path keep it a single argument.
                ProgramFiles = BaseFile + CCustomFunction.PathCombine(true, ProgramFiles, "MySql", "MySQL Server 5.2", "bin") + "\"";

                //Starta o arquivo Grant para atualizar os dados dos usuários do MySql
                CCustomFunction.ProcessStart(IO.Path.Combine(StartupPath, "Grant.bat"), true, null, ProgramFiles);
            }
            catch (Exception exception)
            {
                CApplicationLog.Write(exception, false);
            }

        }

        /// <summary>
        /// Runs the DataBase.SQL file from the executable's folder on the shared Connection, one
        /// statement per ';'. Result reflects only the last statement run, so a success after a
        /// failure sets it back to true. Failed statements are queued with code 0 and do not stop
        /// the loop, while a missing or unreadable file is logged and returns false. With no ';' in
        /// the file nothing runs and the result is false.
        /// </summary>
        public static bool InsertSqlInDataBase()
        {
            bool Result = false;

            try
            {
                OdbcCommand Command;

                string StartupPath = IO.Path.GetDirectoryName(Application.ExecutablePath);
                StartupPath = IO.Path.Combine(StartupPath, "DataBase.SQL");

                IO.StreamReader StreamReader = new IO.StreamReader(new IO.FileStream(StartupPath, IO.FileMode.Open, IO.FileAccess.Read));

                string Data = StreamReader.ReadToEnd();
                // Splitting is purely textual, so the script must not hold ';' inside literals or
                // comments. Position must be above 0: a ';' at the very start of the remaining
                // text, as from ";;", ends the loop, and text after the last ';' is not run.
                int Position = Data.IndexOf(";");

                while (Position > 0)
                {
                    // The ';' itself is left out. For Data "CREATE TABLE A (x INT);\nCREATE TABLE
                    // B (y INT);" Position is 22, so the first Sql is the 22 characters before the
                    // ';'.
                    string Sql = Data.Substring(0, Position);

                    try
                    {
                        Command = new OdbcCommand(Sql, Connection);
                        Command.ExecuteNonQuery();
                        Result = true;


                    }
                    catch (OdbcException Exception)
                    {
                        CErrorList.AddOdbcException(0, Exception.Message, Exception);
                        Result = false;
                    }

                    // Removes the statement plus its ';' (Position + 1 characters); in the example
                    // the rest is "\nCREATE TABLE B (y INT);", so the next Position is 23 and the
                    // leading line break stays in that statement.
                    Data = Data.Remove(0, Position + 1);
                    Position = Data.IndexOf(";");
                }

                StreamReader.Close();
            }
            catch (Exception exception)
            {
                CApplicationLog.Write(exception, false);
            }

            return Result;
        }

        /// <summary>
        /// Wraps a name in MySQL backticks and doubles any backtick inside it, so the whole value
        /// stays one identifier: a`b becomes `a``b`. A null name is treated as empty.
        /// </summary>
        private static string QuoteIdentifier(string Name)
        {
            return "`" + (Name ?? "").Replace("`", "``") + "`";
        }

        /// <summary>
        /// Issues CREATE DATABASE on the shared Connection, which Connect must already have opened.
        /// Returns true only if the statement ran. An ODBC failure is queued as
        /// CannotCreateDataBase, and on the special code SetPermission runs. Other exceptions, such
        /// as one from a connection that is not open, return false without queuing anything.
        /// </summary>
        public static bool CreateDataBase(string DataBase)
        {
            OdbcCommand Command;
            bool Result = false;

            try
            {
                // DataBase "plant" produces CREATE DATABASE `plant`.
                Command = new OdbcCommand("CREATE DATABASE " + QuoteIdentifier(DataBase), Connection);
                Command.ExecuteNonQuery();
                Result = true;
            }
            catch (Exception Exception)
            {
                if (Exception.GetBaseException() != null)
                {
                    if (Exception.GetBaseException() is OdbcException)
                    {
                        OdbcException OdbcException = (OdbcException)Exception.GetBaseException();
                        CErrorList.Add(CError.CannotCreateDataBase, GetErrorMessage(CError.CannotCreateDataBase), OdbcException.ErrorCode, Exception.Message);

                        if (OdbcException.ErrorCode == -2146232009)
                        {
                            SetPermission();
                        }
                    }
                }
                else
                {
                    CErrorList.Add(CError.CannotCreateDataBase, GetErrorMessage(CError.CannotCreateDataBase), 0, Exception.Message);
                }

                Result = false;
            }

            return Result;

        }

        /// <summary>
        /// Issues DROP DATABASE with the quoted name on the shared Connection. It returns true if
        /// the statement ran; every ODBC error row is queued with code 0 and the method returns
        /// false. Exceptions that are not ODBC ones go to the caller.
        /// </summary>
        public static bool DropDataBase(string DataBase)
        {
            OdbcCommand Command;
            bool Result = false;

            try
            {
                Command = new OdbcCommand("DROP DATABASE " + QuoteIdentifier(DataBase), Connection);
                Command.ExecuteNonQuery();
                Result = true;
            }
            catch (OdbcException Exception)
            {
                CErrorList.AddOdbcException(0, Exception.Message, Exception);
                Result = false;
            }

            return Result;

        }

        /// <summary>
        /// Runs any statement, including UPDATE, and returns CError.NoError or CError.SqlInsert.
        /// ExecuteReader is used and the reader it returns is closed at once. Errors go into
        /// CErrorList, and every row of a multi-row ODBC error is recorded.
        /// </summary>
        public static int QueryInsert(string Sql)
        {
            OdbcCommand Comand;
            int Result = CError.NoError;

            // Only OdbcException is caught here; any other exception goes to the caller.
            try
            {
                Comand = new OdbcCommand(Sql, Connection);
                // No rows are read; closing the reader at once frees the connection for the next
                // command on it.
                Comand.ExecuteReader().Close();
            }
            catch (OdbcException Exception)
            {
                // Duplicate-key and dependent-record native codes get their own localized text
                // through GetNativeMessage; the others get the CannotInsertRecord text.
                CErrorList.AddOdbcException(CError.SqlInsert, GetErrorMessage(CError.SqlInsert), Exception);
                Result = CError.SqlInsert;
            }

            return Result;
        }


        // ----------------------------------------------------------------------------------------
        //
        // DESCRIPTION: Métodos para criar uma nova empresa 
        //
        // ----------------------------------------------------------------------------------------

        public static void CreateDefaultDataEnterprise(int EnterpriseCode)
        {
            // Seeds the lookup and starter rows for one enterprise, one multi-row INSERT per table
            // through QueryInsert. A failed insert is queued and the next one still runs. Parents
            // are inserted before the rows that point to them: Country 1, then states with
            // CountryCode 1, then City 1 with StateCode 25, which the customer row uses. Resource
            // strings go inside single quotes as they are, so a localized value must not contain a
            // quote.
            try
            {
                string Sql = " Insert into Enterprise ( Code, Name, LanguageCode, TimeZoneCode ) Values ( " + EnterpriseCode.ToString() + ", 'Security Manager', 1, 1 )";
                QueryInsert(Sql);

                // IdentifierMaker, IdentifierType, ReaderMaker and ReaderType are inserted with no
                // EnterpriseCode column.
                Sql = " Insert Into IdentifierMaker ( Code, Name )  Values ( 1, '" + Resources.GetString("Unknown") + "' )," +
                                                                          "( 2, 'Dallas' ),"  +
                                                                          "( 3, 'Samsung' )";
                QueryInsert(Sql);

                Sql = " Insert Into IdentifierType ( Code, Description )  Values ( 1, '" + Resources.GetString("Unknown") + "' )," +
                                                                                "( 2, 'Button' ),"  +
                                                                                "( 3, 'Tag-RF' )," +
                                                                                "( 4, 'Tag-RF 13.56' )," +
                                                                                "( 5, 'GPS' )," +
                                                                                " ( 6, 'Tag-2D' )";
                QueryInsert(Sql);

                Sql = " Insert Into ReaderMaker ( Code, Description )  Values ( 1, 'Desconhecido' )," +
                                                                           "( 2, 'Priteren' ),"  +
                                                                           "( 3, 'TimeKeeping' )," +
                                                                           "( 4, 'Nokia' )," +
                                                                           "( 5, 'Siemens' )," +
                                                                           "( 6, 'Motorola' )";
                QueryInsert(Sql);

                // MakerCode values 1 to 4 match the ReaderMaker codes inserted just before;
                // ProgramEnable is 1 or 0 for each type.
                Sql = " Insert Into ReaderType ( Code, Description, MakerCode, ProgramEnable )  Values ( 1, 'Guardus G3', 2, 1 ),"
                                                                                                          + "( 2, 'Guardus G5', 2, 1 ),"
                                                                                                          + "( 3, 'Guardus Gi', 2, 1 ),"
                                                                                                          + "( 4, 'Guardus G7', 2, 1 ),"
                                                                                                          + "( 5, 'Guardus G9', 2, 1 ),"
                                                                                                          + "( 6, 'Guardus T', 2, 0 ),"
                                                                                                          + "( 7, 'Nokia 6131 NFC', 4, 1 ),"
                                                                                                          + "( 8, 'The Pipe', 3, 0 ),"
                                                                                                          + "( 9, 'GPS', 1, 0 ),"
                                                                                                          + "( 10, 'Active Guard', 1, 0 )";
                QueryInsert(Sql);


                // Each group pairs a singular and a plural resource key and carries the
                // EnterpriseCode argument.
                Sql = " Insert Into IdentifierGroup ( Code, DescriptionSingular, DescriptionPlural, EnterpriseCode )  Values ( 1, '" + Resources.GetString("Unknown") + "', '" + Resources.GetString("Unknowns") + "', " + EnterpriseCode.ToString() + " ),"
                                                                                          + "( 2, '" + Resources.GetString("CheckPoint") + "', '" + Resources.GetString("CheckPoints") + "', " + EnterpriseCode.ToString() + " ),"
                                                                                          + "( 3, '" + Resources.GetString("Employee") + "',  '" + Resources.GetString("Employees") + "'," + EnterpriseCode.ToString() + " ),"
                                                                                          + "( 4, '" + Resources.GetString("NumericalEvent") + "',  '" + Resources.GetString("NumericalsEvents") + "'," + EnterpriseCode.ToString() + " ),"
                                                                                          + "( 5, '" + Resources.GetString("Additional") + "',  '" + Resources.GetString("Additionals") + "'," + EnterpriseCode.ToString() + " )";
                QueryInsert(Sql);

                Sql = " Insert into Country ( Code, Name, EnterpriseCode ) Values ( 1, '" + Resources.GetString("Brazil") + "', " + EnterpriseCode.ToString() + " )";
                QueryInsert(Sql);

                // Codes 1 to 27 all point to CountryCode 1, the single country inserted just
                // above.
                Sql = " Insert into State ( Code, Name, Abbreviation, CountryCode, EnterpriseCode ) Values ( 1, 'Acre', 'AC', 1, " + EnterpriseCode.ToString() + " )," +
                                                                                                 " ( 2, 'Alagoas', 'AL', 1, " + EnterpriseCode.ToString() + " )," +
                                                                                                 " ( 3, 'Amapá', 'AP', 1, " + EnterpriseCode.ToString() + " )," +
                                                                                                 " ( 4, 'Amazonas', 'AM', 1, " + EnterpriseCode.ToString() + " )," +
                                                                                                 " ( 5, 'Bahia', 'BA', 1, " + EnterpriseCode.ToString() + " )," +
                                                                                                 " ( 6, 'Ceará', 'CE', 1, " + EnterpriseCode.ToString() + " )," +
                                                                                                 " ( 7, 'Distrito Federal', 'DF', 1, " + EnterpriseCode.ToString() + " )," +
                                                                                                 " ( 8, 'Goiás', 'GO', 1, " + EnterpriseCode.ToString() + " )," +
                                                                                                 " ( 9, 'Espírito Santo', 'ES', 1, " + EnterpriseCode.ToString() + " )," +
                                                                                                 " ( 10, 'Maranhão', 'MA', 1, " + EnterpriseCode.ToString() + " )," +
                                                                                                 " ( 11, 'Mato Grosso', 'MT', 1, " + EnterpriseCode.ToString() + " )," +
                                                                                                 " ( 12, 'Mato Grosso do Sul', 'MS', 1, " + EnterpriseCode.ToString() + " )," +
                                                                                                 " ( 13, 'Minas Gerais', 'MG', 1, " + EnterpriseCode.ToString() + " )," +
                                                                                                 " ( 14, 'Pará', 'PA', 1, " + EnterpriseCode.ToString() + " )," +
                                                                                                 " ( 15, 'Paraiba', 'PB', 1, " + EnterpriseCode.ToString() + " )," +
                                                                                                 " ( 16, 'Paraná', 'PR ', 1, " + EnterpriseCode.ToString() + " )," +
                                                                                                 " ( 17, 'Pernambuco', 'PE', 1, " + EnterpriseCode.ToString() + " )," +
                                                                                                 " ( 18, 'Piauí', 'PI', 1, " + EnterpriseCode.ToString() + " )," +
                                                                                                 " ( 19, 'Rio de Janeiro', 'RJ', 1, " + EnterpriseCode.ToString() + " )," +
                                                                                                 " ( 20, 'Rio Grande do Norte', 'RN', 1, " + EnterpriseCode.ToString() + " )," +
                                                                                                 " ( 21, 'Rio Grande do Sul', 'RS', 1, " + EnterpriseCode.ToString() + " )," +
                                                                                                 " ( 22, 'Rondônia', 'RO', 1, " + EnterpriseCode.ToString() + " )," +
                                                                                                 " ( 23, 'Roraima', 'RR', 1, " + EnterpriseCode.ToString() + " )," +
                                                                                                 " ( 24, 'São Paulo', 'SP', 1, " + EnterpriseCode.ToString() + " )," +
                                                                                                 " ( 25, 'Santa Catarina', 'SC', 1, " + EnterpriseCode.ToString() + " )," +
                                                                                                 " ( 26, 'Sergipe', 'SE', 1, " + EnterpriseCode.ToString() + " )," +
                                                                                                 " ( 27, 'Tocantins', 'TO', 1, " + EnterpriseCode.ToString() + " )";
                QueryInsert(Sql);

                // StateCode 25 is the 'SC' row of the state list above.
                Sql = " Insert into City ( Code, Name, StateCode, EnterpriseCode ) Values ( 1, 'Florianópolis', 25, " + EnterpriseCode.ToString() + " )";
                QueryInsert(Sql);

                Sql = " Insert into EmployeeType ( Code, Description, EnterpriseCode ) Values ( 1, '" + Resources.GetString("Unknown") + "', " + EnterpriseCode.ToString() + " ),"
                                                                                             + "( 2, '" + Resources.GetString("PatrolOfficer") + "', " + EnterpriseCode.ToString() + " ),"
                                                                                             + "( 3, '" + Resources.GetString("Superviser") + "', " + EnterpriseCode.ToString() + " ),"
                                                                                             + "( 4, '" + Resources.GetString("Others") + "', " + EnterpriseCode.ToString() + " )";
                QueryInsert(Sql);


                Sql = " Insert into UserGroup ( Code, Description, EnterpriseCode ) Values ( 1, '" + Resources.GetString("Unknown") + "', " + EnterpriseCode.ToString() + " ),"
                                                                                          + "( 2, '" + Resources.GetString("Default") + "', " + EnterpriseCode.ToString() + " )";
                QueryInsert(Sql);

                Sql = " Insert into Action ( Code, Description ) Values ( 1, 'Insert' ),"
                                                                       + "( 2, 'Edit' ),"
                                                                       + " ( 3, 'Delete' )";
                QueryInsert(Sql);

                Sql = " Insert into Operation ( Code, ActionCode ) Values ( 1, 1 ),"
                                                                          + "( 2, 1 ),"
                                                                          + " ( 3, 1 ),"
                                                                          + "( 4, 1 ),"
                                                                          + "( 5, 1 )";
                QueryInsert(Sql);

                // GroupCode 2 is the second UserGroup row and RecordStatusCode 1 a row from
                // CreateDefaultData; the Password value is stored exactly as written.
                Sql = " Insert into User ( Code, Name, Login, Password, ExternalKey, GroupCode, RecordStatusCode, EnterpriseCode ) Values ( 1, '" + Resources.GetString("Administrator") + "', 1, '7C231048', 'N', 2, 1, " + EnterpriseCode.ToString() + " )";
                QueryInsert(Sql);

                // Inclue todos os direitos para o usuário 1, Administrador
                Sql = " Insert into UserPermission ( EnterpriseCode, UserCode, OperationCode  ) Values ( " + EnterpriseCode + ",1,1 ),"
                + "( " + EnterpriseCode + ",1,2 ),"
                + "( " + EnterpriseCode + ",1,3 ),"
                + "( " + EnterpriseCode + ",1,4 ),"
                + "( " + EnterpriseCode + ",1,5 )";

                // OperationCode 1 to 5 match the five Operation rows inserted above, giving user 1
                // one row for each; EnterpriseCode is joined through implicit string conversion.
                QueryInsert(Sql);

                Sql = " Insert Into Config ( EnterpriseCode, ImportIdentifierTable, ImportReaderNotRegister, ImportDescriptionIdentifierNotRegister, ImportProgram ) Values ( " + EnterpriseCode.ToString() + ", 1, 1, '" + Resources.GetString("Imported") + "', 2   )";
                QueryInsert(Sql);

                // Customer
                Sql = " Insert Into CustomerGroup ( Code, Description, EnterpriseCode  )  Values ( 1, '" + Resources.GetString("Imported") + "', " + EnterpriseCode.ToString() + " )";
                QueryInsert(Sql);

                // GroupCode 1, CityCode 1 and LanguageCode 1 point to the CustomerGroup and City
                // rows above and the Language row from CreateDefaultData.
                Sql = " Insert Into Customer( Code, Name, GroupCode, EnterpriseCode, CityCode, LanguageCode  )  Values ( 1, '" + Resources.GetString("Imported") + "', 1, " + EnterpriseCode.ToString() + ", 1, 1 )";
                QueryInsert(Sql);

                Sql = " Insert Into PhisicalRange( Code, Description, CustomerCode, EnterpriseCode  )  Values ( 1, '" + Resources.GetString("Imported") + "', 1, " + EnterpriseCode.ToString() + " )";
                // CustomerCode 1 is the customer inserted just above.
                QueryInsert(Sql);

                // Server
                Sql = " Insert into Server ( EnterpriseCode, Code, Description, Localization, Host, Port, User, Password ) Values ";
                Sql += "( 1, 1, 'GolComm', 'Local', '127.0.0.1', 5131, 'priteren', 'SERVER_PASSWORD'  )";
                QueryInsert(Sql);

                Sql = " Insert into Event ( EnterpriseCode, Code, Description, Unit, RequireReference ) Values ";
                Sql += "( 1, 1, '" + Resources.GetString("PostAbandoned") + "', '', '0'  ),";
                Sql += "( 1, 2, '" + Resources.GetString("BrokenGlass") + "', '', '0'  ),";
                Sql += "( 1, 3, '" + Resources.GetString("OpenDoor") + "', '', '0'  ),";
                Sql += "( 1, 4, '" + Resources.GetString("WaterDamage") + "', '', '0'  ),";
                Sql += "( 1, 5, '" + Resources.GetString("Lights") + "', '', '0'  ),";
                Sql += "( 1, 6, '" + Resources.GetString("Burglary") + "', '', '0'  ),";
                Sql += "( 1, 7, '" + Resources.GetString("SensorDamaged") + "', '', '0'  ),";
                Sql += "( 1, 8, '" + Resources.GetString("AttentionToAlarm") + "', '', '0'  ),";
                Sql += "( 1, 9, '" + Resources.GetString("LackOfEnergy") + "', '', '0'  ),";
                Sql += "( 1, 10, '" + Resources.GetString("ReturnOfPower") + "', '', '0'  ),";
                // Only the two vehicle events carry the unit 'Km' and RequireReference '1'; the
                // others leave the unit empty with '0'.
                Sql += "( 1, 21, '" + Resources.GetString("EntryOfVehicle") + "', 'Km', '1'  ),";
                Sql += "( 1, 22, '" + Resources.GetString("OutputOfVehicle") + "', 'Km', '1'  ),";
                Sql += "( 1, 9000, '" + Resources.GetString("Panic") + "', '', '0'  )";               
                QueryInsert(Sql);
            }
            catch (Exception Exception)
            {
                // QueryInsert catches only ODBC errors, so any other exception stops the remaining
                // inserts; it is logged with true as the second argument.
                CApplicationLog.Write(Exception, true);
            }
        }

        /// <summary>
        /// Seeds the tables that carry no enterprise code. CreateNewDataBase runs this before
        /// CreateDefaultDataEnterprise, whose rows use Language 1, TimeZone 1 and RecordStatus 1
        /// from here. There is no try/catch, so any exception other than an ODBC one goes to the
        /// caller.
        /// </summary>
        public static void CreateDefaultData()
        {
            string Sql = " Insert into Language ( Code, Description ) Values (1, 'Português' )";
            QueryInsert(Sql);

            Sql = " Insert into RecordStatus ( Code ) Values ( 1 ), ( 2 ), ( 3 )";
            QueryInsert(Sql);

            Sql = " Insert into IdentifierState ( Code ) Values ( 1 ), ( 2 ), ( 3 ), ( 4 )";
            QueryInsert(Sql);

            Sql = " Insert into DataRegister ( Code, MonitorOption ) Values ";
            // Codes 1 to 254 each get a trailing comma, then 255 closes the list without one: 255
            // rows, all with MonitorOption '0'.
            for (int i = 1; i < 255; i++)
            {
                Sql += "(" + i.ToString() + ", '0' )" + ",";
            }
            Sql += "( 255, '0' )";
            QueryInsert(Sql);

            // Ronda abandonada
            Sql = " Update DataRegister " +
                  " Set MonitorOption = '1', " +
                  " Description = '" + Resources.GetString("PatrolNotFianlized") + "' " +
                  " where Code = 140";
            // The UPDATE also goes through QueryInsert; it relies on row 140 existing from the
            // insert above.
            QueryInsert(Sql);

            Sql = " Update DataRegister " +
                      " Set MonitorOption = '1', " +
                      " Description = '" + Resources.GetString("PatrolNotStarted") + "' " +
                      " where Code = 143";
            QueryInsert(Sql);

            Sql = " Insert into PatrolDay ( Code ) Values ";
            // 1 to 9 with commas plus 10 gives 10 rows.
            for (int i = 1; i < 10; i++)
            {
                Sql += "(" + i.ToString() + ")" + ",";
            }
            Sql += "( 10 )";
            QueryInsert(Sql);

            Sql = " Insert into TimeZone ( Code, Time, DateTimeFormat, TimeFormat, DateFormat ) Values ( 1, 0, '%d/%m/%Y %H:%i:%s', '%H:%i:%s', '%d/%m/%Y' )";
            // The formats use MySQL DATE_FORMAT specifiers in day/month/year order, where %i is
            // minutes and %s seconds.
            QueryInsert(Sql);

            Sql = " Insert into Modem ( Code, Description ) Values ( 1, 'US Robotics' )";
            QueryInsert(Sql);

            Sql = " Insert into Report ( Code ) Values ";
            // 1 to 19 plus 20 gives 20 rows.
            for (int i = 1; i < 20; i++)
            {
                Sql += "(" + i.ToString() + ")" + ",";
            }
            Sql += "( 20 )";
            QueryInsert(Sql);

            Sql = " Insert into Interface ( Code ) Values ";
            // Starts at 0, unlike the DataRegister loop, so 0 to 254 plus 255 gives 256 rows.
            for (int i = 0; i < 255; i++)
            {
                Sql += "(" + i.ToString() + ")" + ",";
            }
            Sql += "( 255 )";
            QueryInsert(Sql);

            Sql = " Insert into MonitorEventStatus ( Code, Description ) Values ( 1, '" + Resources.GetString("Pending") + "' ),"
                + "( 2, '" + Resources.GetString("Visualized") + "' ),"
                + "( 3, '" + Resources.GetString("VerifyProcessStarted") + "' ),"
                + "( 4, '" + Resources.GetString("AlarmFalse") + "' ),"
                + "( 5, '" + Resources.GetString("Finalized") + "' )";
            QueryInsert(Sql);

            Sql = " Insert into MonitorEventType ( Code, Description ) Values ( 1, '" + Resources.GetString("CheckPoint") + "' ),"
                + "( 2, '" + Resources.GetString("Event") + "' ),"
                + "( 3, '" + Resources.GetString("PatrolNotFianlized") + "' ),"
                + "( 4, '" + Resources.GetString("PatrolNotStarted") + "' )";
            // Types 3 and 4 reuse the resource keys written into DataRegister rows 140 and 143.
            QueryInsert(Sql);

            // Versão de atualização do acesso ao SQL
            Sql = "Insert Into VersionControl ( Version, DateTimeUpdate ) Values ( 16842752, '" + CCustomFunction.DateTimeToSqlString(DateTime.Now) + "')";
            // DateTimeUpdate is the current local time, formatted by
            // CCustomFunction.DateTimeToSqlString.
            QueryInsert(Sql);
        }

        /// <summary>
        /// Makes at most two attempts. An attempt that creates the database ends the loop, reopens
        /// on it and runs the script and both seeding steps. If the first attempt fails, its queued
        /// errors are cleared, so only second-attempt errors are shown. For example, a first
        /// Connect that hits the special code runs SetPermission, CreateDataBase then fails on the
        /// unopened connection, and the second pass reconnects. The return value is always true;
        /// the outcome shows only through ShowError.
        /// </summary>
        public static bool CreateNewDataBase(string DataBase, int EnterpriseCode)
        {
            for (int i = 0; i < 2; i++)
            {
                // Tenta conectar
                if (Connect())
                {
                    // Tenta criar o database
                    if (CreateDataBase(DataBase))
                    {
                        // Set before OpenDatabase so a failed reopen is not retried; its queued
                        // errors reach ShowError.
                        i = 2;

                        // Tenta abrir novamente
                        if (OpenDatabase(DataBase))
                        {
                            // Script first, then shared rows, then enterprise rows, which point to
                            // codes that CreateDefaultData inserts.
                            InsertSqlInDataBase();
                            CreateDefaultData();
                            CreateDefaultDataEnterprise(EnterpriseCode);
                        }
                    }
                    else
                    {
                        // Clearing after the first failure means a second attempt that succeeds
                        // shows no errors; after a second failure the errors are kept.
                        if (i == 0)
                        {
                            CErrorList.DeleteAll();
                        }
                    }
                }
                else
                {
                    if (i == 0)
                    {
                        // Same rule as for a failed create: only errors from the second attempt
                        // survive.
                        CErrorList.DeleteAll();
                    }

                }
            }

            // Shows every queued error, including seeding failures, and leaves the queue empty.
            CErrorList.ShowError();
            return true;
        }

        /// <summary>
        /// Opens a server-level connection and drops the named database; both results are discarded
        /// and true is returned. Queued errors are not shown here and stay in CErrorList for the
        /// next ShowError.
        /// </summary>
        public static bool DropDataBase(string DataBase, int EnterpriseCode)
        {
            Connect();
            DropDataBase(DataBase);
            return true;
        }

        /// <summary>
        /// Maps the three CError codes used in this class to localized text; any other code gives
        /// an empty string.
        /// </summary>
        private static string GetErrorMessage(int ErrorCode)
        {
            string Message = "";
            if (ErrorCode == CError.DataBaseConnection)
            {
                Message = Resources.GetString("CannotConnectToDataBase");
            }
            else if (ErrorCode == CError.SqlInsert)
            {
                Message = Resources.GetString("CannotInsertRecord");
            }
            else if (ErrorCode == CError.CannotCreateDataBase)
            {
                Message = Resources.GetString("CannotCreateDataBase");
            }

            return Message;
        }





    }
}
