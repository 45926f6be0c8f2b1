// Stand-in for SMO's ServerConnection (Microsoft.SqlServer.ConnectionInfo): a SQL login to a server,
// opened on demand through System.Data.SqlClient. Only the members the project calls.
using System.Data.SqlClient;

namespace Microsoft.SqlServer.Management.Common
{
    public class ServerConnection
    {
        private readonly string serverInstance, login, password;
        private SqlConnection connection;

        public int ConnectTimeout = 15;
        public int StatementTimeout = 600;
        public string WorkstationId;

        public ServerConnection(string serverInstance, string userName, string password)
        {
            this.serverInstance = serverInstance;
            this.login = userName;
            this.password = password;
        }

        internal SqlConnection SqlConnectionObject
        {
            get
            {
                if (connection == null)
                {
                    // The connection always opens in master, whereas SMO's ServerConnection with
                    // no DatabaseName set uses the login's default database.
                    var cb = new SqlConnectionStringBuilder { DataSource = serverInstance, UserID = login, Password = password, InitialCatalog = "master", ConnectTimeout = ConnectTimeout };
                    if (!string.IsNullOrEmpty(WorkstationId)) cb.WorkstationID = WorkstationId;
                    connection = new SqlConnection(cb.ConnectionString);
                    connection.Open();
                }
                return connection;
            }
        }

        internal void ExecuteNonQuery(string sql)
        {
            using (var cmd = new SqlCommand(sql, SqlConnectionObject) { CommandTimeout = StatementTimeout })
            {
                cmd.ExecuteNonQuery();
            }
        }

        internal object ExecuteScalar(string sql)
        {
            using (var cmd = new SqlCommand(sql, SqlConnectionObject) { CommandTimeout = StatementTimeout })
            {
                return cmd.ExecuteScalar();
            }
        }

        public void Disconnect()
        {
            if (connection != null)
            {
                connection.Close();
                connection = null;
            }
        }
    }
}
