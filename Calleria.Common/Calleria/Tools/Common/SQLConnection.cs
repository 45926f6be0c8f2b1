using System;
using System.Data;
using System.Data.SqlClient;
using GarreDor.Common;

namespace Calleria.Tools.Common
{
    /// <summary>
    /// Opens and closes SQL Server connections and builds the connection strings of the product's
    /// database (from Config.ini through GlobalVariables.ReadINI) and of the web-order database
    /// (from the active row of WebOrder_Server_Setting).
    /// </summary>
    public static class SQLConnection
    {
        public static SqlConnection Open(string connectionString)
        {
            SqlConnection connection = new SqlConnection(connectionString);
            connection.Open();
            return connection;
        }

        public static void Close(SqlConnection connection)
        {
            if (connection == null)
            {
                return;
            }
            if (connection.State != ConnectionState.Closed)
            {
                connection.Close();
            }
            connection.Dispose();
        }

        public static SqlConnection open(string connectionString)
        {
            return Open(connectionString);
        }

        public static void close(SqlConnection connection)
        {
            Close(connection);
        }

        /// <summary>The connection string of the database named in Config.ini (ReadINI must have run).</summary>
        public static string getServerConnection(int connectTimeout)
        {
            SqlConnectionStringBuilder sqlcb = new SqlConnectionStringBuilder();
            sqlcb.DataSource = GlobalVariables.SQLServerDataSource;
            sqlcb.UserID = GlobalVariables.SqlUserId;
            sqlcb.Password = GlobalVariables.SqlPassword;
            sqlcb.InitialCatalog = GlobalVariables.SqlDatabaseName;
            sqlcb.ConnectTimeout = connectTimeout;
            return sqlcb.ConnectionString;
        }

        /// <summary>
        /// The connection string of the remote web-order database set in the active row of
        /// WebOrder_Server_Setting; "" when no row is active.
        /// </summary>
        public static string getWOServerConnection(int connectTimeout)
        {
            DataTable dt = SQLDT.dataTable("select woss_server, woss_instance, woss_port, woss_user, woss_password, woss_databasename from WebOrder_Server_Setting where woss_active=1", getServerConnection(connectTimeout), connectTimeout);
            if (dt.Rows.Count.Equals(0))
            {
                return "";
            }
            DataRow dr = dt.Rows[0];
            string dataSource = dr["woss_server"].ToString() + ((dr["woss_instance"].ToString().Trim().Equals("")) ? ("") : ("\\" + dr["woss_instance"].ToString()));
            string port = dr["woss_port"].ToString().Trim();
            dataSource += (port.Equals("") || port.Equals("0")) ? ("") : ("," + port);

            SqlConnectionStringBuilder sqlcb = new SqlConnectionStringBuilder();
            sqlcb.DataSource = dataSource;
            sqlcb.UserID = dr["woss_user"].ToString();
            sqlcb.Password = dr["woss_password"].ToString();
            sqlcb.InitialCatalog = dr["woss_databasename"].ToString();
            sqlcb.ConnectTimeout = connectTimeout;
            return sqlcb.ConnectionString;
        }
    }
}
