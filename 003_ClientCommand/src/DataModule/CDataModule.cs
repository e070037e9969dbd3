using System;
using System.Data;
using System.Data.Odbc;
using ErrorControl;

namespace DataModule

{
    /// <summary>
    /// Classe de Modulo de dados
    /// Contem os métodos básicos utilizados por outras classes, que
    /// facilitam o acesso a banco de dados
    /// Metodos de Negocios dde tabelas, devem ser colocados em outras classes
    /// para facilitar o uso de várias classes sem duplicar código
    /// </summary>
    public class CDataModule 
    {
        protected Resource.CResource Resources;
        public int NavigationRecordPosition;
        public static int GlobalRecordsPerPage;
        public int RecordsPerPage;
        public OdbcConnection Connection;
        public COperationType OperationType;
        public event OnSetErrorHandler OnSetError;

        /// <summary>
        /// Construtor da Classe
        /// Cria o manipulador de resources e
        /// Seta os valores Globais e do Objeto
        /// </summary>
        public CDataModule()
        {
            Resources = new Resource.CResource( typeof(CDataModule) ) ;
            // The first instance fixes the shared page size at 10 if no positive value was set.
            // Each instance copies the current shared value when it is built, so changing it later
            // affects only new instances.
            if ( GlobalRecordsPerPage <= 0 )
            {
                GlobalRecordsPerPage = 10 ;
            }
            RecordsPerPage = GlobalRecordsPerPage;
        }

        /// <summary>
        /// Método Virtual de Insert na tabela
        /// </summary>
        public virtual int Insert ()
        {
            return  CError.NoError ;
        }

        /// <summary>
        /// Método Virtual de Update na tabela
        /// </summary>
        public  virtual int Update ()
        {
            return  CError.NoError ;
        }

        /// <summary>
        /// Método Virtual de Delete na tabela
        /// </summary>
        public  virtual int Delete ()
        {
            return  CError.NoError ;
        }

        /// <summary>
        /// Método Virtual de Delete de todos os relacionamentos
        /// </summary>
        public  virtual int DeleteAllRelations ()
        {
            return  CError.NoError ;

        }

        /// <summary>
        /// Executa o Insert/Update/Delete de acordo com o tipo de operaçã
        /// CDataModule.OperationType = Tipo de Operação
        /// </summary>
        public virtual int Save()
        {
            int  Ret;
    
            Ret = CError.NoError;
            
            // Any other OperationType does nothing and returns NoError.
            if ( OperationType == COperationType.New ) 
            {
                Ret = Insert();
            } 
            else if ( OperationType == COperationType.Edit ) 
            {
                Ret = Update();
            }  
            else if ( OperationType == COperationType.Delete ) 
            {
                Ret = Delete();
            } 
            return Ret;
        }

        /// <summary>
        /// Método Virtual para executar o SQL da Navegação em Grid
        /// </summary>
        public virtual DataSet QueryGridOpen(int RecordStatus,int RecordCount,int Page,string Find,string FieldOrder,byte DirectionOrder,byte FindType)
        {
            // Subclasses that list records in a grid override this method. The base returns null.
            return null;
        }

        /// <summary>
        /// Executa Query no Banco de Dados e retorna o DataSet com o resultado
        /// </summary>
        public DataSet QueryOpen(string Sql)
        {
            OdbcDataAdapter adp = null;
            DataSet ds = null;

            try
            {
                // Objeto da conexão OdbcDataAdapter
                if (Connection != null && Connection.State == ConnectionState.Open)
                {
                    adp = new OdbcDataAdapter(Sql, Connection);
                    ds = new DataSet("Query");
                    adp.Fill(ds, "Query");
                }
            }
            catch (OdbcException exc)
            {
                if ( exc.Errors.Count > 0)
                {
                    CErrorList.Add ( CError.CannotConnectToDataBase, 
                        GetErrorMessage(CError.CannotConnectToDataBase), exc.Errors[0].NativeError, exc.Message) ;
                } 
                else 
                {
                    CErrorList.Add (CError.CannotConnectToDataBase,
                        GetErrorMessage(CError.CannotConnectToDataBase), exc.ErrorCode, exc.Message) ;
                }

                // Fecha Conexão
                if ( exc.Errors.Count > 0)
                {
                    DoError ( CError.CannotConnectToDataBase, exc.Errors[0].NativeError, exc.Message) ;
                    // Reconecta e Re-executa Query
                    // Se Reconexão falhar, não executa
                    if ( CErrorList.Count() == 0)
                    {
                        // Each call that fails and then clears the list starts another recursive
                        // attempt. The number of attempts is bounded only by a listener eventually
                        // leaving an error in the list.
                        ds = QueryOpen(Sql);
                    }
                }
            }
            catch
            {
                // A failure that is not an OdbcException, such as a closed or null connection, is
                // reported with native code 2006 through CheckConnectionError. It then follows the
                // same rule: retry only if the list was emptied.
                CheckConnectionError();
                // Reconecta e Re-executa Query
                // Se Reconexão falhar, não executa
                if ( CErrorList.Count() == 0)
                {
                    ds = QueryOpen(Sql);
                }
            }
            return ds;
        }

        /// <summary>
        /// Executa Query no Banco de Dados e retorna se a consulta trouxe registros
        /// </summary>
        public bool QueryFind(string Sql)
        {
            DataSet ds = null;
            
            ds = QueryOpen(Sql) ;
             
            // The adapter always fills a table named "Query", so a non-null result with no rows
            // means "not found". Null from a failed or skipped query also counts as "not found".
            return (ds != null && ds.Tables.Count > 0 && ds.Tables["Query"].Rows.Count > 0 );      
        }
 
        /// <summary>
        /// Calcula a Posição em que se deve ser iniciada a navegação
        /// </summary>
        public virtual int RecordPage(int RecordStatus, int RecordCount, int Page, string Sql) 
        {
            int RecCount = 0 ; 

            // Verifica qual o status de registro pedido 
            if (RecordStatus == CNavigation.First)
            {
                NavigationRecordPosition = 0;
            } 
            else if (RecordStatus == CNavigation.Prior) 
            {
                // This is relative to the last stored position, so the object must keep its state
                // between calls. Going back from 0 gives a negative value, which is reset to 0
                // below.
                NavigationRecordPosition = NavigationRecordPosition - RecordCount;
            } 
            else if (RecordStatus == CNavigation.Next ) 
            {
                // Obtem número de Registros na Base de dados
                RecCount = GetRecordCountBySql(Sql);
                NavigationRecordPosition = NavigationRecordPosition + RecordCount;
                // The position is clamped so the last page is always full. Example: 25 rows, 10
                // per page, and a position stepping from 10 to 20 is moved back to 15. The same
                // row may then show on two consecutive pages.
                if (NavigationRecordPosition > (RecCount - RecordCount)) 
                {
                    NavigationRecordPosition = RecCount - RecordCount;
                }
            } 
            
            else if ( RecordStatus == CNavigation.Last ) 
            {
                // If there are fewer rows than RecordCount this goes negative, and the check at
                // the end of the method raises it to 0.
                NavigationRecordPosition = GetRecordCountBySql(Sql) - RecordCount;
            } 
            else if ( RecordStatus == CNavigation.Goto ) 
            {
                // Obtem número de Registros na Base de dados
                RecCount = GetRecordCountBySql(Sql) ;
                // Page is zero-based here. Page 0 starts at offset 0, and page 2 with 10 per page
                // starts at 20 before clamping.
                NavigationRecordPosition = Page * RecordCount;
                if (NavigationRecordPosition > (RecCount - RecordCount)) 
                {
                    NavigationRecordPosition = RecCount - RecordCount;
                }
            } else 
            {
            }

            // Valida o minimo em 0
            if (NavigationRecordPosition < 0 ) 
            {
                // Every path ends with a position of 0 or more. An unknown status, including
                // Refresh, leaves the position as it was.
                NavigationRecordPosition = 0;
            }

            return NavigationRecordPosition;
        }

        /// <summary>
        /// Executa o SQL na Base de Dados e retorna a qulidade de registros
        /// </summary>
        public int GetRecordCountBySql(string Sql)
        {
            int RecordCount = 0 ;

            OdbcCommand cmd = new OdbcCommand(Sql, Connection);
            try
            {
                using (OdbcDataReader rs = cmd.ExecuteReader())
                if (rs.Read())
                {
                    // The first column of the first row is taken as the count. With no row the
                    // count stays 0. A non-numeric value throws, which the general catch below
                    // then handles as a connection error.
                    RecordCount = Convert.ToInt32(rs.GetValue(0).ToString());
                }
            }
            catch (OdbcException exc)
            {
                // Which message is logged depends on whether earlier errors are still in the list.
                // A fresh failure is logged as SqlExecute, and a later one as
                // CannotConnectToDataBase.
                if ( CErrorList.Count() > 0)
                {
                    CErrorList.Add ( CError.CannotConnectToDataBase, 
                        GetErrorMessage(CError.CannotConnectToDataBase), exc.Errors[0].NativeError, exc.Message) ;
                } 
                else 
                {
                    CErrorList.AddOdbcException ( CError.SqlExecute,
                        GetErrorMessage(CError.SqlExecute), exc );
                }

                // Fecha Conexão
                if ( exc.Errors.Count > 0)
                {
                    DoError ( CError.CannotConnectToDataBase, exc.Errors[0].NativeError, exc.Message) ;
                    // Reconecta e Re-executa Query
                    // Se Reconexão falhar, não executa
                    if ( CErrorList.Count() == 0)
                    {
                        RecordCount = GetRecordCountBySql(Sql) ;
                    }
                }
            }
            catch
            {
                CheckConnectionError();
                // Reconecta e Re-executa Query
                // Se Reconexão falhar, não executa
                if ( CErrorList.Count() == 0)
                {
                    RecordCount = GetRecordCountBySql(Sql) ;
                }
            }

            return RecordCount ;
        }

        /// <summary>
        /// Obtem o Próximo Codigo da tabela através do SQL passado como parametro 
        /// </summary>
        /// <param name="Sql">SQL para obter o codigo</param>
        public int GetNextKey(string Sql)
        {
            // The key starts at 1, so a query that returns no row gives key 1.
            int NextKey = 1;
            try 
            {
                OdbcCommand cmd = new OdbcCommand(Sql, Connection);
                using (OdbcDataReader rs = cmd.ExecuteReader())
                if (rs.Read())
                {
                    // A "0" is put in front so that a null or empty maximum, as on an empty table,
                    // converts to 0 and gives key 1. Example: a maximum of 41 gives "041", then 41
                    // + 1 = 42.
                    NextKey = Convert.ToInt32("0" + rs.GetValue(0).ToString()) + 1;
                }
            }
            catch (OdbcException exc)
            {
                if ( CErrorList.Count() > 0)
                {
                    CErrorList.Add ( CError.CannotConnectToDataBase, 
                        GetErrorMessage(CError.CannotConnectToDataBase), exc.Errors[0].NativeError, exc.Message) ;
                } 
                else 
                {
                    CErrorList.AddOdbcException ( CError.SqlExecute,
                        GetErrorMessage(CError.SqlExecute), exc );
                }

                // Fecha Conexão
                if ( exc.Errors.Count > 0)
                {
                    DoError ( CError.CannotConnectToDataBase, exc.Errors[0].NativeError, exc.Message) ;
                    
                    // Reconecta e Re-executa Query
                    // Se Reconexão falhar, não executa
                    if ( CErrorList.Count() == 0)
                    {
                        NextKey = GetNextKey(Sql) ;
                    }
                }
            }
            catch 
            {
                CheckConnectionError();
                
                // Reconecta e Re-executa Query
                // Se Reconexão falhar, não executa
                if ( CErrorList.Count() == 0)
                {
                    NextKey = GetNextKey(Sql) ;
                }
            }
            return NextKey;
        }

        /// <summary>
        /// Executa um Insert na Base de Dados
        /// </summary>
        protected int QueryInsert(string Sql)
        {

            OdbcCommand cmd;
            
            int Ret = CError.NoError;
            try
            {
                cmd = new OdbcCommand(Sql, Connection);
                // The command is run through ExecuteReader even for an insert. The reader is not
                // kept, and success is judged only by the absence of an exception.
                cmd.ExecuteReader().Close();
            }
            catch (OdbcException exc)
            {
                if ( CErrorList.Count() > 0)
                {
                    CErrorList.Add ( CError.CannotConnectToDataBase, 
                        GetErrorMessage(CError.CannotConnectToDataBase), exc.Errors[0].NativeError, exc.Message) ;
                } 
                else 
                {
                    CErrorList.AddOdbcException ( CError.SqlInsert,
                        GetErrorMessage(CError.SqlInsert), exc );
                }
                // The failure code is returned unless a retry runs; if it does, the retry's result
                // replaces it.
                Ret = CError.SqlInsert;

                // Fecha Conexão
                if ( exc.Errors.Count > 0)
                {
                    DoError ( CError.CannotConnectToDataBase, exc.Errors[0].NativeError, exc.Message) ;
                    // Reconecta e Re-executa Query
                    // Se Reconexão falhar, não executa
                    if ( CErrorList.Count() == 0)
                    {
                        Ret = QueryInsert(Sql) ;
                    }
                }
            }
            catch
            {
                Ret = CError.SqlInsert;
                CheckConnectionError();
                // Reconecta e Re-executa Query
                // Se Reconexão falhar, não executa
                if ( CErrorList.Count() == 0)
                {
                    Ret = QueryInsert(Sql) ;
                }
            }
            return Ret ;
        }

        /// <summary>
        /// Executa um Delete no Banco de Dados
        /// </summary>
        protected int QueryDelete ( string Sql ) 
        {   
            OdbcCommand cmd;
            int Ret = CError.NoError ;

            try
            {
                cmd = new OdbcCommand(Sql, Connection);
                cmd.ExecuteReader().Close();
            }
            catch (OdbcException exc)
            {
                if ( CErrorList.Count() > 0)
                {
                    CErrorList.Add ( CError.CannotConnectToDataBase, 
                        GetErrorMessage(CError.CannotConnectToDataBase), exc.Errors[0].NativeError, exc.Message) ;
                } 
                else 
                {
                    CErrorList.AddOdbcException ( CError.SqlDelete, 
                        GetErrorMessage(CError.SqlDelete), exc );
                }
                Ret = CError.SqlDelete ;

                // Fecha Conexão
                if ( exc.Errors.Count > 0)
                {
                    DoError ( CError.CannotConnectToDataBase, exc.Errors[0].NativeError, exc.Message) ;
                    // Reconecta e Re-executa Query
                    // Se Reconexão falhar, não executa
                    if ( CErrorList.Count() == 0)
                    {
                        Ret = QueryDelete(Sql) ;
                    }
                }
            }
            catch
            {
                Ret = CError.SqlDelete ;
                CheckConnectionError();
                // Reconecta e Re-executa Query
                // Se Reconexão falhar, não executa
                if ( CErrorList.Count() == 0)
                {
                    Ret = QueryDelete(Sql) ;
                }
            }
            return Ret ;
        }

        protected void CheckConnectionError ()
        {
            // 2006 is passed as the native error code for failures that are not ODBC ones. The
            // message text is left empty.
            CErrorList.Add ( CError.CannotConnectToDataBase, 
                GetErrorMessage(CError.CannotConnectToDataBase), 2006, "") ;

            DoError ( CError.CannotConnectToDataBase, 2006, "") ;    
        }

        /// <summary>
        /// Executa um Update na Base de Dados
        /// </summary>
        protected int QueryUpdate(string Sql )
        {
            int RecordsAffected = 0;
            return QueryUpdate ( Sql, ref RecordsAffected);
        }

        /// <summary>
        /// Executa a Atualização de registro na tabela do Banco de Dados
        /// </summary>
        protected int QueryUpdate(string Sql, ref int RecordsAffected)
        {
            OdbcCommand cmd;
            OdbcDataReader rs;
            int Ret = CError.NoError ;

            // Tenta Executar o SQL
            // Se não conseguir executar, linka o codigo na lista de erros
            // e sai da fución retornando Diferente de 0 

            try
            {
                cmd = new OdbcCommand(Sql, Connection);
                rs = cmd.ExecuteReader();
                rs.Close();
                // RecordsAffected comes from the reader. The short overload throws this value
                // away.
                RecordsAffected = rs.RecordsAffected ;
            }
            catch (OdbcException exc)
            {
                // This branch differs from the other methods: here the message depends on whether
                // the exception carries errors, not on whether the list already holds entries.
                if ( exc.Errors.Count > 0)
                {
                    CErrorList.Add ( CError.CannotConnectToDataBase, 
                        GetErrorMessage(CError.CannotConnectToDataBase), exc.Errors[0].NativeError, exc.Message) ;
                } 
                else 
                {
                    CErrorList.AddOdbcException ( CError.SqlUpdate,
                        GetErrorMessage(CError.SqlUpdate), exc );
                }

                Ret = CError.SqlUpdate  ;
                
                // Fecha Conexão
                if ( exc.Errors.Count > 0)
                {
                    DoError ( CError.CannotConnectToDataBase, exc.Errors[0].NativeError, exc.Message) ;
                    // Reconecta e Re-executa Query
                    // Se Reconexão falhar, não executa
                    if ( CErrorList.Count() == 0)
                    {
                        // The retry calls the short overload, so the caller's RecordsAffected is
                        // left at its earlier value after a retry.
                        Ret = QueryUpdate(Sql) ;
                    }
                }
            }
            catch
            {
                Ret = CError.SqlUpdate  ;
                CheckConnectionError();
                // Reconecta e Re-executa Query
                // Se Reconexão falhar, não executa
                if ( CErrorList.Count() == 0)
                {
                    Ret = QueryUpdate(Sql) ;
                }
            }

            return Ret ;

        }

        protected void DoError(int ErrorCode, int NativeErrorCode, string NativeMessage)
        {
            // Nothing is raised when no listener is attached. In that case the retry rule in the
            // query methods never finds an empty list.
            if (this.OnSetError != null)
            {
                this.OnSetError(this, ErrorCode, NativeErrorCode,NativeMessage);
            } 
        }

        public  bool OnSetErrorIsSet()
        {
            return (!(OnSetError == null) ) ;
            
        }

        /// <summary>
        /// Monta o SQL de Find para Navegação em Grid
        /// </summary>
        protected string MakeSqlToFind(string Find, int FindType, string TableName, string FieldOrder)
        {
            // Monta a Sql e retorna

            // Verifica se o Campo existe
            if (FieldOrder.Length > 0) 
            {
                // Verifica se existe filtro no campo, caso exista, monta o SQL  
                if (Find.Length > 0) 
                {
                    // Backslashes are doubled before quotes, so the filter text fits a string
                    // literal where backslash is an escape character. If the order were swapped, a
                    // backslash typed just before a quote would combine with the added quote.
                    // Example: a\' becomes a\\'' and the literal still ends where intended.
                    Find = Find.Replace("\\", "\\\\").Replace("'", "''");
                    // Tipo de pesquisa = LIKE
                    if (FindType == 1) 
                    {
                        // The field is wrapped in Upper but the filter text is not. A match
                        // therefore works only when the caller passes the filter already in upper
                        // case, or uses a search whose case does not matter.
                        Find = " and Upper( " + TableName + "." + QuoteIdentifier(FieldOrder) + ") Like '%" + Find + "%' ";
                    } 
                    else 
                    {
                        Find = " and Upper( " + TableName + "." + QuoteIdentifier(FieldOrder) + ") = '" + Find + "' ";
                    }
                }
            }
            else 
            {
                Find = "" ;
            }
            return Find ;
        }

        /// <summary>
        /// Delimita o nome de um campo para uso no SQL
        /// </summary>
        private static string QuoteIdentifier(string Name)
        {
            // Backticks inside the field name are doubled, so the name cannot end the quoted
            // identifier early. Example: ab`c becomes `ab``c`.
            return "`" + Name.Replace("`", "``") + "`";
        }

        /// <summary>
        /// Monta o Sql Principal para Navegação em Grid
        /// </summary>
        protected string MakeSqlToGrid (
            int RecordStatus, 
            int RecordCount,
            int Page,
            string TableName,
            string Where,
            string Find,
            string FieldOrder,
            int FindType,
            int DirectionOrder,
            string SqlRecordPage)
        {
            string Buffer = "" ;

            // Monta o Find
            Find = MakeSqlToFind ( Find, FindType, TableName, FieldOrder);

            // Monta a Ordenação
            if (FieldOrder.Length  > 0  ) 
            {
                FieldOrder = " Order By " + QuoteIdentifier(FieldOrder);
                if (DirectionOrder == 2 ) 
                {
                    FieldOrder += " DESC";
                }
            }

            // Obtem o primeiro registro da página para navegação
            RecordPage (RecordStatus, RecordCount, Page,SqlRecordPage + Find);
            
            // Monta o restante do Sql
            Buffer = "Select * From " + TableName + Where + Find + FieldOrder +
                " Limit " + NavigationRecordPosition + "," + RecordCount;

            return Buffer;
        }
        /*
------------------------------------------------------------------------
Method Name : GetErrorMessage
Description : Obtém a Mensagem de Erro no resource
Arguments   :
              ErrorCode     Inteiro: Código do erro, por exemplo CError.SqlDelete
                          Retorna a mensagem de acordo com o código informado
------------------------------------------------------------------------
*/
        public string GetErrorMessage(int ErrorCode)
        {
            string Message = "";
            if (ErrorCode == CError.CannotConnectToDataBase)
            {
                // Codes not listed here give an empty message. RecordProtected uses fixed text
                // instead of a resource.
                Message = Resources.GetString("CannotConnectToDataBase");
            } 
            else if (ErrorCode == CError.SqlExecute)
            {
                Message = Resources.GetString("ErrorOnExecuteSql");
            }
            else if (ErrorCode == CError.SqlInsert)
            {
                Message = Resources.GetString("CannotInsertRecord");
            }
            else if (ErrorCode == CError.SqlDelete)
            {
                Message = Resources.GetString("CannotDeleteRecord");
            }
            else if (ErrorCode == CError.SqlUpdate)
            {
                Message = Resources.GetString("CannotUpdateRecord");
            }
            else if (ErrorCode == CError.RecordProtected)
            {
                Message = "\n\nRegistro protegido, não pode ser excluído!";
            }
            else
            {
                // Caso não exista o codigo
            }
            return Message;
        } // End GetErrorMessage
    }

    /// <summary>
    /// Classe de Tipos de Navegação em Grid
    /// </summary>
    class CNavigation
    {

        /// <summary>
        /// Constante de Navegação em Grid para Ir para o primeiro registro na Pagina
        /// </summary>
        public  const byte First = 1 ;
        
        /// <summary>
        /// Constante de Navegação em Grid para Ir para a pagina Anterior
        /// </summary>
        public  const byte Prior = 2 ;

        /// <summary>
        /// Constante de Navegação em Grid para Ir para a pagina Próxima
        /// </summary>
        public  const byte Next = 3 ;

        /// <summary>
        /// Constante de Navegação em Grid para Ir para a última Página / registro 
        /// </summary>
        public  const byte Last = 4 ;

        /// <summary>
        /// Constante de Navegação em Grid para ir para o registro Solicitado
        /// </summary>
        public  const byte Goto = 5 ;

        /// <summary>
        /// Constante de Navegação em Grid para Obter novamente os registros, estão em cache 
        /// </summary>
        public  const byte Refresh = 6 ;
    }

    /// <summary>
    /// Classe de Navegação em Grids
    /// </summary>
    
    public class CDataNavigation 
    {
 
        /// <summary>
        /// Direção da navegação
        /// </summary>
        public int  Direction;
        /// <summary>
        /// Quantidade de registros trazidos para navegação
        /// </summary>
        public int RecordCount;
        /// <summary>
        /// Posição Atual do registro na navegação
        /// </summary>
        public int RecordPosition;
        /// <summary>
        /// Página Atual
        /// </summary>
        public int PagePosition;
        /// <summary>
        /// Número do Item de Menu
        /// </summary>
        public int MenuItem;
        /// <summary>
        /// Máxima pagina para ser exibida na Viasão de Grid
        /// </summary>
        public int MaxRecordToShow;
        /// <summary>
        /// Página a ser exibida
        /// </summary>
        public int SetPage;
        /// <summary>
        /// Sql que traz os resgitros para navegação em Grid
        /// </summary>
        public string Sql;
        /// <summary>
        /// DataSet com os registros
        /// </summary>
        public DataSet DataSet;
    }
}
