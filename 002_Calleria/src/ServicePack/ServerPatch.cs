/*
 * Builds SQL Server connection strings from the INI-backed GlobalVariables and uses sessions
 * tagged with a workstation ID to signal and detect activity. lockDatabase holds an open master
 * connection tagged VSTSSP until unlockDatabase closes it. ServicePackRunningInServer and
 * clientSystemRunning query sp_who2, where that tag appears as the host name, to find such a
 * session or client machines connected to the application database.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Data;
using System.Data.SqlClient;
using System.Data.Common;
using CalleriaSoft.Common;
using GarreDor.Common;
using Calleria.Tools.Common;
using System.ServiceProcess;

namespace Calleria.ServicePack
{
    public static class ServerPatch
    {
        /// <summary>
        /// Held open between lockDatabase and unlockDatabase; its presence in sp_who2 is what
        /// ServicePackRunningInServer detects.
        /// </summary>
        private static SqlConnection sqlServerSPCon = null;
        /// <summary>
        /// Re-reads the INI on every call, so a changed setting applies to the next connection.
        /// Uses SQL login credentials; useMasterDB picks master, otherwise the configured database.
        /// ConnectTimeout 0 makes the open wait without limit.
        /// </summary>
        public static string getDatabaseConnection(bool useMasterDB, string WorkstationID)
        {
            GlobalVariables.ReadINI();

            SqlConnectionStringBuilder objCons = new SqlConnectionStringBuilder();

            objCons.DataSource = SQLDB.SetSQLServerDataSource(GlobalVariables.ServerName, GlobalVariables.SqlInstanceName, GlobalVariables.SqlPort);
            objCons.UserID = GlobalVariables.SqlUserId;
            objCons.Password = GlobalVariables.SqlPassword;
            objCons.PersistSecurityInfo = true;
            if (useMasterDB)
            {
                objCons.InitialCatalog = "master";
            }
            else
            {
                objCons.InitialCatalog = GlobalVariables.SqlDatabaseName;
            }
            objCons.WorkstationID = WorkstationID;
            objCons.ConnectTimeout = 0;
            objCons.PersistSecurityInfo = true;

            return objCons.ConnectionString;
        }

        public static string getDatabaseConnection(bool useMasterDB, string SqlDatabaseName, string WorkstationID)
        {
            GlobalVariables.ReadINI();

            SqlConnectionStringBuilder objCons = new SqlConnectionStringBuilder();

            objCons.DataSource = SQLDB.SetSQLServerDataSource(GlobalVariables.ServerName, GlobalVariables.SqlInstanceName, GlobalVariables.SqlPort);
            objCons.UserID = GlobalVariables.SqlUserId;
            objCons.Password = GlobalVariables.SqlPassword;
            objCons.PersistSecurityInfo = true;
            if (useMasterDB)
            {
                objCons.InitialCatalog = "master";
            }
            else
            {
                // A blank or whitespace name falls back to the configured database, and " sales "
                // becomes "sales"; SqlDatabaseName must not be null.
                objCons.InitialCatalog = SqlDatabaseName.Trim().Equals("") ? GlobalVariables.SqlDatabaseName : SqlDatabaseName.Trim();
            }
            objCons.WorkstationID = WorkstationID;
            objCons.ConnectTimeout = 0;
            objCons.PersistSecurityInfo = true;

            return objCons.ConnectionString;
        }

        public static void lockDatabase()
        {
            sqlServerSPCon = new SqlConnection(getDatabaseConnection(true, "VSTSSP"));
            sqlServerSPCon.Open();
        }

        public static void unlockDatabase()
        {
            try
            {
                // Errors are swallowed, including the NullReferenceException raised when
                // lockDatabase was never called.
                sqlServerSPCon.Close();
                sqlServerSPCon.Dispose();
            }
            catch
            {

            }
        }

        public static Boolean ServicePackRunningInServer()
        {
            // This session is tagged VSTSP, not VSTSSP, so the check below never counts the query
            // itself.
            SqlConnection con = new SqlConnection(getDatabaseConnection(true, "VSTSP"));
            SqlCommand Cmd = new SqlCommand();
            System.Data.DataTable rsDatabase = new System.Data.DataTable();

            con.Open();

            Cmd.CommandTimeout = 0;
            Cmd.CommandType = CommandType.StoredProcedure;
            Cmd.CommandText = "sp_who2";
            Cmd.Connection = con;

            rsDatabase.Load(Cmd.ExecuteReader());

            Cmd.Dispose();
            con.Close();

            // True when any session carries the lockDatabase tag and is in master.
            System.Data.DataRow[] dr = rsDatabase.Select("hostname = 'VSTSSP' and dbname='master'");
            if (dr.Length > 0)
            {
                return true;
            }
            return false;
        }

        public static Boolean clientSystemRunning(DataGridView dgv)
        {
            // Hidden first so it stays hidden when no client is found.
            dgv.Visible = false;
            SqlConnection con = new SqlConnection(getDatabaseConnection(true, "VSTSP"));
            SqlCommand Cmd = new SqlCommand();
            System.Data.DataTable rsDatabase = new System.Data.DataTable();

            con.Open();

            Cmd.CommandTimeout = 0;
            Cmd.CommandType = CommandType.StoredProcedure;
            Cmd.CommandText = "sp_who2";
            Cmd.Connection = con;

            rsDatabase.Load(Cmd.ExecuteReader());

            Cmd.Dispose();
            con.Close();

            // Keeps only the first sp_who2 row per host name, so each machine is listed once and
            // only that row's dbname is tested below.
            System.Data.DataTable distinctTable = rsDatabase.AsEnumerable().GroupBy(row => row.Field<String>("hostname")).Select(group => group.First()).CopyToDataTable();

            System.Data.DataRow[] dr = distinctTable.Select("hostname like 'VSTC-%' and dbname='calleria'");
            if (dr.Length > 0)
            {
                dgv.DataSource = null;
                dgv.Rows.Clear();
                dgv.Columns.Clear();

                dgv.Columns.Add("System", "Client System Name");
                dgv.Columns["System"].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                dgv.Visible = true;
                for (int xR = 0; xR < dr.Length; xR++)
                {
                    int rIndex = dgv.Rows.Add();
                    // Example: host VSTC-PC07 is shown as PC07.
                    dgv.Rows[rIndex].Cells["System"].Value = dr[xR]["hostname"].ToString().Replace("VSTC-", "").ToString();
                }
                return true;
            }
            return false;
        }
    }
}
