using System.Data;
using System.Data.Odbc;

namespace DALDARA.EnergyUsageManager
{
    /// <Class>
    /// Name:DBODBCConnection
    /// Description:
    /// ODBC implementation of AbsConnection; holds the one connection to the energy log database.
    /// </Class>
    public class DBODBCConnection : AbsConnection
    {
        private static DBODBCConnection dbConnectionSelfReff = null;
        /// <summary>
        /// One OdbcConnection serves the whole process through Instance; ConnectionObject hands out
        /// this same object.
        /// </summary>
        private OdbcConnection objConnection = new OdbcConnection();

        /// <Property>
        /// Name:Instance
        /// Description:
        /// Single ton implementation.
        /// </Property>
        public static DBODBCConnection Instance
        {
            get
            {
                if (dbConnectionSelfReff == null)
                {
                    dbConnectionSelfReff = new DBODBCConnection();
                }
                return dbConnectionSelfReff;
            }
        }

        public OdbcConnection ConnectionObject
        {
            get { return objConnection; }
        }

        /// <Method>
        /// Name:BuildAccessConnectionString
        /// Description:
        /// Builds the connection string of an Access database file.
        /// </Method>
        public void BuildAccessConnectionString(string strDriver, string strDBFile, bool blnExclusive, string strUser, string strPassword)
        {
            // Every value goes in unquoted, so none may hold a ';'. Exclusive=1 asks the Access
            // driver to open the file for this connection alone.
            ConnString = "Driver={" + strDriver + "};Dbq=" + strDBFile + ";Exclusive=" + (blnExclusive ? "1" : "0") +
                         ";Uid=" + strUser + ";Pwd=" + strPassword + ";";
        }

        /// <Method>
        /// Name:OpenDBConnection
        /// Description:
        /// Opens the connection unless it is open already.
        /// </Method>
        public void OpenDBConnection()
        {
            // Only the Closed state leads to an open; a connection in any other state is left as
            // it is.
            if (objConnection.State == ConnectionState.Closed)
            {
                OpenDBConnection(objConnection);
            }
        }

        public void CloseDBConnection()
        {
            CloseDBConnection(objConnection);
        }
    }
}
