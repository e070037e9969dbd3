using System;
using System.Data.Odbc;
using ErrorControl;
using System.Net;


namespace DataModule
{
	/// <summary>
	/// Holds the connection settings and the single OdbcConnection used for the database.
	/// </summary>
	public class CDataModuleCustomMain
	{
		public OdbcConnection Connection;
		public String Driver;
		public String Host;
		public String Alias;
		public String User;
		public String Password;
		public int EnterpriseCode;

		/// <summary>
		/// Builds the connection string from the public fields and replaces any previous
		/// connection. It returns false and records CError.CannotConnectToDataBase when the open
		/// fails. EnterpriseCode is always reset to 1 here.
		/// </summary>
		public Boolean OpenDatabase()
		{
			Boolean vReturn = true;
			IPHostEntry vHostIP = null;
			EnterpriseCode = 1 ;
 
			String vCon="DRIVER="+Driver+
				";SERVER="+Host+
				";DATABASE="+Alias+
				";UID="+User+
				";PASSWORD="+Password+
				";OPTION="+3 ;

			// The old connection is only closed, not disposed, before it is replaced.
			if (Connection != null)
			{
				Connection.Close();
			}
 
			Connection = new OdbcConnection(vCon);

			try
			{
				
				Connection.Open();
			}
			catch (OdbcException vError)
			{
				// Only this error code on a loopback host triggers a retry. Host is overwritten
				// with the first address the machine name resolves to, and the method calls itself
				// with that value unless it is the loopback address again. The change to Host
				// persists after the call returns.
				if ( vError.ErrorCode == -2146232009 )
				{
					if (Host.CompareTo("127.0.0.1") == 0 || Host.CompareTo("localhost") == 0 )
					{
						Host = Dns.GetHostName();
						vHostIP = Dns.GetHostEntry( Host );

						Host = vHostIP.AddressList[0].ToString();
						if (Host.CompareTo("127.0.0.1") == 0)
						{
							CErrorList.Add( CError.CannotConnectToDataBase , vError.Message , vError.ErrorCode , vError.Message);
							vReturn = false;
						}
						else
						{
							vReturn=OpenDatabase();
						}
					}					
					else
					{
						CErrorList.Add( CError.CannotConnectToDataBase , vError.Message , vError.ErrorCode , vError.Message);
						vReturn = false;
					}
				}
				else
				{
					CErrorList.Add( CError.CannotConnectToDataBase , vError.Message , vError.ErrorCode , vError.Message);
					vReturn = false;
				}
			}

			return vReturn ;
		}
	}
}
