using System;
using System.Data;
using System.Data.SqlClient;

namespace Calleria.Tools.Common
{
    /// <summary>
    /// A database lock is an open session on the server's master database whose workstation id
    /// (host name) names the holder. start opens it and returns its session id, stop kills that
    /// session, and WorkstationID tells whether any session of a host name is open (sp_who2), which
    /// is how other programs see the lock.
    /// </summary>
    public class DataBaseLock
    {
        private readonly string dataSource;
        private readonly string userId;
        private readonly string password;
        private readonly string workstationId;
        private SqlConnection lockConnection;

        public DataBaseLock(string dataSource, string userId, string password, string workstationId)
        {
            this.dataSource = dataSource;
            this.userId = userId;
            this.password = password;
            this.workstationId = workstationId;
        }

        private string connectionString(string sessionWorkstationId)
        {
            SqlConnectionStringBuilder sqlcb = new SqlConnectionStringBuilder();
            sqlcb.DataSource = dataSource;
            sqlcb.UserID = userId;
            sqlcb.Password = password;
            sqlcb.InitialCatalog = "master";
            sqlcb.ConnectTimeout = 500;
            sqlcb.WorkstationID = sessionWorkstationId;
            return sqlcb.ConnectionString;
        }

        /// <summary>Opens the lock session and returns its server process id.</summary>
        public short start()
        {
            lockConnection = SQLConnection.Open(connectionString(workstationId));
            using (SqlCommand cmd = new SqlCommand("select @@spid", lockConnection))
            {
                return Convert.ToInt16(cmd.ExecuteScalar());
            }
        }

        /// <summary>Kills the lock session from a separate session and closes it; 0 means no lock was started.</summary>
        public void stop(short spid)
        {
            if (spid > 0)
            {
                SQLCMD.executeNonQuery("kill " + spid.ToString(), connectionString("VSTDBKill"), 50);
            }
            SQLConnection.Close(lockConnection);
            lockConnection = null;
        }

        /// <summary>True when sp_who2 lists a session whose host name matches the LIKE pattern.</summary>
        public bool WorkstationID(string hostNameLike)
        {
            SqlConnection connection = SQLConnection.Open(connectionString("CHKDBM"));
            try
            {
                DataTable sessions = new DataTable();
                using (SqlCommand cmd = new SqlCommand("sp_who2", connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    sessions.Load(cmd.ExecuteReader());
                }
                return sessions.Select("hostname like '" + hostNameLike.Replace("'", "''") + "'").Length > 0;
            }
            finally
            {
                SQLConnection.Close(connection);
            }
        }
    }
}
