/*
 * Runs DBCC CHECKDB or DBCC CHECKTABLE against one SQL Server database over a connection to
 * master, and returns what it finds as a DataTable. The four public methods differ only in three
 * ways: whether they first require the database to be online through SQLDatabaseStatus.check,
 * whether a table name is passed, and whether the suspect-recovery steps run. All of them hand off
 * to DBCCProcess. DBCCProcess confirms the database exists and is writable and not a snapshot, may
 * reset its status and set EMERGENCY, and switches it to SINGLE_USER for repair modes before
 * running the check. Its finally block puts back MULTI_USER, and ONLINE after success, only when
 * it changed the access mode itself.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.IO;

using System.Data;
using System.Data.SqlClient;

using System.Windows.Forms;

using Microsoft.Win32;

using System.Net.NetworkInformation;

namespace Calleria.Tools.Common
{
    /*! @class SQLDBCC
     *  @brief Class for SQLDBCC.
     * 
     *  This class is used to SQLDBCC to database server.
     */
    public static class SQLDBCC
    {
        /// <summary>
        /// Checks one table under the dbo schema. checkTableName must be a non-empty string,
        /// because an empty one makes DBCCProcess run a whole-database CHECKDB instead.
        /// </summary>
        public static DataTable CheckTable(
             string sqlServerName
            , string sqlInstance
            , string sqlPort
            , string sqlUser
            , string sqlPassword
            , string checkDatabaseName
            , string checkTableName
            , SQLDBCCArgument.Type DBCCArgument
            , bool dontRetrunEmptyRow
            , string WorkstationID = "VSTDBMaintain-"
            )
        {
            // SQLDatabaseStatus.check returns a row only when the named database exists and its
            // state is anything other than ONLINE, so any row here means the check is refused. The
            // workstation ID passed is the literal default, not the caller's WorkstationID.
            DataTable dtSYSDB_Status = SQLDatabaseStatus.check(sqlServerName, sqlInstance, sqlPort, sqlUser, sqlPassword, checkDatabaseName, "VSTDBMaintain-");

            if (dtSYSDB_Status.Rows.Count > 0)
            {
                // The message carries the state_desc value, for example "Database status is
                // SUSPECT. unable to continue check table process."
                throw new Exception("Database status is " + dtSYSDB_Status.Rows[0]["Status"].ToString() + ". unable to continue check table process.");
            }

            return DBCCProcess(sqlServerName, sqlInstance, sqlPort, sqlUser, sqlPassword, checkDatabaseName, checkTableName, DBCCArgument, false, dontRetrunEmptyRow, WorkstationID);
        }
        /// <summary>
        /// Same online precondition as CheckTable. It passes an empty table name, so DBCCProcess
        /// builds a CHECKDB command for the whole database.
        /// </summary>
        public static DataTable CheckDB(
             string sqlServerName
            , string sqlInstance
            , string sqlPort
            , string sqlUser
            , string sqlPassword
            , string checkDatabaseName
            , SQLDBCCArgument.Type DBCCArgument
            , bool dontRetrunEmptyRow
            , string WorkstationID = "VSTDBMaintain-"
            )
        {
            DataTable dtSYSDB_Status = SQLDatabaseStatus.check(sqlServerName, sqlInstance, sqlPort, sqlUser, sqlPassword, checkDatabaseName, "VSTDBMaintain-");

            if (dtSYSDB_Status.Rows.Count > 0)
            {
                throw new Exception("Database status is " + dtSYSDB_Status.Rows[0]["Status"].ToString() + ". unable to continue checkdb process.");
            }

            return DBCCProcess(sqlServerName, sqlInstance, sqlPort, sqlUser, sqlPassword, checkDatabaseName, "", DBCCArgument, false, dontRetrunEmptyRow, WorkstationID);
        }
        public static DataTable RecoveryEmergency(
             string sqlServerName
            , string sqlInstance
            , string sqlPort
            , string sqlUser
            , string sqlPassword
            , string emergencyDatabaseName
            , SQLDBCCArgument.Type CheckDBArgument
            , bool dontRetrunEmptyRow
            , string WorkstationID = "VSTDBMaintain-"
            )
        {
            // Skips the online precondition, so it can be pointed at a database that is not
            // ONLINE. Unlike SuspectRecovery, it passes false, so no sp_resetstatus or EMERGENCY
            // step runs.
            return DBCCProcess(sqlServerName, sqlInstance, sqlPort, sqlUser, sqlPassword, emergencyDatabaseName, "", CheckDBArgument, false, dontRetrunEmptyRow, WorkstationID);
        }
        public static DataTable SuspectRecovery(
             string sqlServerName
            , string sqlInstance
            , string sqlPort
            , string sqlUser
            , string sqlPassword
            , string recoveryDatabaseName
            , SQLDBCCArgument.Type CheckDBArgument
            , bool dontRetrunEmptyRow
            , string WorkstationID = "VSTDBMaintain-"
            )
        {
            // The only caller that passes suspectRecoveryProcess as true, which makes DBCCProcess
            // run sp_resetstatus and set EMERGENCY before checking. Like RecoveryEmergency, it has
            // no online precondition.
            return DBCCProcess(sqlServerName, sqlInstance, sqlPort, sqlUser, sqlPassword, recoveryDatabaseName, "", CheckDBArgument, true, dontRetrunEmptyRow, WorkstationID);
        }
        /// <summary>
        /// Wraps a name as a bracketed T-SQL identifier and doubles any closing bracket so it
        /// cannot end the identifier early: "Sales]Db" becomes "[Sales]]Db]". Every database name
        /// spliced into ALTER DATABASE and into the three-part sys.tables query goes through this.
        /// </summary>
        private static string QuoteName(string name)
        {
            return "[" + name.Replace("]", "]]") + "]";
        }
        /// <summary>
        /// Returns an empty DataTable with no columns when the database is missing, is a snapshot,
        /// or is read-only; otherwise it returns one of the three result shapes chosen after DBCC
        /// runs. A failure in the main block is rethrown as a plain Exception whose message holds
        /// the original message, the ExceptionTrace.Trace text and the SQL last assigned.
        /// </summary>
        private static DataTable DBCCProcess(
            string sqlServerName
            , string sqlInstance
            , string sqlPort
            , string sqlUser
            , string sqlPassword
            , string checkDatabaseName
            , string checkTableName
            , SQLDBCCArgument.Type DBCCArgument
            , bool suspectRecoveryProcess
            , bool dontRetrunEmptyRow
            , string WorkstationID)
        {
            String errorMessage = "";
            // Set only when this call switched the database to SINGLE_USER. The finally block
            // reads it to decide whether to restore MULTI_USER, so a database that was already
            // single-user stays that way.
            bool isMultiUser_SetAtProcess = false;
            SqlConnection sql_con = null;
            DataTable dtResult = new DataTable();
            SqlConnectionStringBuilder connStrBuilder = new SqlConnectionStringBuilder();
            // Holds the most recent SQL text so the catch and finally blocks can append it to
            // error messages. It is cleared right after DBCC runs.
            String sql = "";
            try
            {
                String sqlServerDataSource = SQLDB.SetSQLServerDataSource(sqlServerName, sqlInstance, sqlPort);

                connStrBuilder.DataSource = sqlServerDataSource;
                connStrBuilder.UserID = sqlUser;
                connStrBuilder.Password = sqlPassword;
                connStrBuilder.PersistSecurityInfo = true;
                connStrBuilder.InitialCatalog = "master";
                // The default ID gets the machine name appended, so on host PC01 "VSTDBMaintain-"
                // becomes "VSTDBMaintain-PC01". Any other value is used as given.
                connStrBuilder.WorkstationID = WorkstationID.Equals("VSTDBMaintain-") ? WorkstationID + Environment.MachineName : WorkstationID;
                // 0 means no connect time limit. Every command here also uses CommandTimeout 0, so
                // long DBCC runs are never cut off by the client.
                connStrBuilder.ConnectTimeout = 0;
                sql_con = SQLConnection.Open(connStrBuilder.ConnectionString);

                // Excludes snapshots (source_database_id not null) and read-only databases. At
                // most one row comes back because database names are unique on a server.
                sql = "select name as sysdbname, user_access_desc as sysdbdec, database_id as sysdbid, state_desc as dbstatus " +
                    " from sys.databases db where db.name=@databaseName and db.source_database_id is null and db.is_read_only = 0";

                SqlCommand sql_cmd = new SqlCommand();
                sql_cmd.CommandType = CommandType.Text;
                sql_cmd.CommandText = sql;
                sql_cmd.CommandTimeout = 0;
                sql_cmd.Connection = sql_con;
                sql_cmd.Parameters.AddWithValue("@databaseName", checkDatabaseName);

                DataTable dtSYSDB = new DataTable();
                dtSYSDB.Load(sql_cmd.ExecuteReader());
                sql_cmd.Dispose();

                // Nothing is changed unless that row exists. KillAllSPID and
                // killAllDBConnectionServices.kill are called before any ALTER DATABASE statement.
                if (dtSYSDB.Rows.Count > 0)
                {
                    SQLDB.KillAllSPID(sqlServerName, sqlInstance, sqlPort, sqlUser, sqlPassword, checkDatabaseName, 0);
                    killAllDBConnectionServices.kill();

                    if (suspectRecoveryProcess)
                    {
                        // sql_con is reassigned to a newly opened connection with the same
                        // connection string. Every later statement, including those in finally,
                        // runs on this connection.
                        sql_con = SQLConnection.Open(connStrBuilder.ConnectionString);

                        // The database name goes to sp_resetstatus as a parameter, so it needs no
                        // quoting, unlike the ALTER DATABASE that follows.
                        sql = "EXEC sp_resetstatus @DBName";

                        sql_cmd = new SqlCommand(sql, sql_con);
                        sql_cmd.CommandTimeout = 0;
                        sql_cmd.CommandType = CommandType.Text;
                        sql_cmd.Parameters.AddWithValue("@DBName", checkDatabaseName);
                        sql_cmd.ExecuteNonQuery();
                        sql_cmd.Dispose();

                        // EMERGENCY is set after the status reset, so the table listing and DBCC
                        // that follow run against the database in that state.
                        sql = "ALTER DATABASE " + QuoteName(checkDatabaseName) + " SET EMERGENCY";

                        sql_cmd = new SqlCommand(sql, sql_con);
                        sql_cmd.CommandTimeout = 0;
                        sql_cmd.CommandType = CommandType.Text;
                        sql_cmd.ExecuteNonQuery();
                        sql_cmd.Dispose();
                    }

                    // The three-part name reads sys.tables inside the target database while still
                    // connected to master. The list is joined later on object id to name the
                    // tables in the 8990 rows, and findings whose ObjectId has no match here drop
                    // out of that inner join.
                    sql = "select name as tableName, object_id as tableId from " + QuoteName(checkDatabaseName) + ".sys.tables";
                    sql_cmd = new SqlCommand(sql, sql_con);
                    sql_cmd.CommandTimeout = 0;
                    sql_cmd.CommandType = CommandType.Text;

                    DataTable dtSYSTABLE = new DataTable();
                    dtSYSTABLE.Load(sql_cmd.ExecuteReader());
                    sql_cmd.Dispose();

                    // The access mode read before any change decides this step. SINGLE_USER is
                    // entered only when the database is not already single-user and DBCCArgument
                    // is not NONE, so a NONE check runs without touching access.
                    if (!(dtSYSDB.Rows[0]["sysdbdec"].ToString()).Equals("SINGLE_USER"))
                    {
                        if (DBCCArgument != SQLDBCCArgument.Type.NONE)
                        {
                            // ROLLBACK IMMEDIATE rolls back and disconnects other sessions so the
                            // switch does not wait. DBCC repair options require the database in
                            // single-user mode.
                            sql = "ALTER DATABASE " + QuoteName(checkDatabaseName) + " SET SINGLE_USER WITH ROLLBACK IMMEDIATE";

                            sql_cmd = new SqlCommand(sql, sql_con);
                            sql_cmd.CommandTimeout = 0;
                            sql_cmd.CommandType = CommandType.Text;
                            sql_cmd.ExecuteNonQuery();
                            sql_cmd.Dispose();
                            isMultiUser_SetAtProcess = true;
                        }
                    }
                    {
                        // Any enum value other than the three repair types, NONE included, leaves
                        // this empty and gives a check without repair.
                        String paremater_Argument = "";
                        if (DBCCArgument == SQLDBCCArgument.Type.REPAIR_FAST)
                            paremater_Argument = ", REPAIR_FAST";
                        if (DBCCArgument == SQLDBCCArgument.Type.REPAIR_REBUILD)
                            paremater_Argument = ", REPAIR_REBUILD";
                        if (DBCCArgument == SQLDBCCArgument.Type.REPAIR_ALLOW_DATA_LOSS)
                            paremater_Argument = ", REPAIR_ALLOW_DATA_LOSS";

                        // An empty checkTableName selects CHECKDB; otherwise CHECKTABLE runs on
                        // db.dbo.table. Names sit inside a single-quoted literal, so apostrophes
                        // are doubled: database Shop's gives dbcc checkdb('Shop''s', REPAIR_FAST)
                        // with tableresults.
                        if (checkTableName.Equals(""))
                            sql = "dbcc checkdb('" + checkDatabaseName.Replace("'", "''") + "'" + paremater_Argument + ") with tableresults";
                        else
                            sql = "dbcc checktable('" + checkDatabaseName.Replace("'", "''") + ".dbo." + checkTableName.Replace("'", "''") + "'" + paremater_Argument + ") with tableresults";

                        sql_cmd = new SqlCommand(sql, sql_con);
                        sql_cmd.CommandTimeout = 0;
                        sql_cmd.CommandType = CommandType.Text;

                        DataTable dtCheckResult = new DataTable();
                        dtCheckResult.Load(sql_cmd.ExecuteReader());
                        sql_cmd.Dispose();

                        sql = "";
                        // Clone copies only the schema, so with no matches dtErrorAt_DBCC is an
                        // empty table with the DBCC result columns. CopyToDataTable is called only
                        // when there is a match because it throws on an empty sequence.
                        DataTable dtErrorAt_DBCC = dtCheckResult.Clone();
                        // Keeps only rows whose Error column equals 8990. The other messages in
                        // the DBCC output do not reach the joined result.
                        DataRow[] drError = dtCheckResult.Select("[Error]=8990");
                        if (drError.Length > 0)
                            dtErrorAt_DBCC = drError.CopyToDataTable();

                        if (dtErrorAt_DBCC.Rows.Count > 0)
                        {
                            // Two inner joins: each 8990 row is matched to the single database row
                            // on sysdbid = dbid, then to sys.tables on objectid = tableid. DataRow
                            // column lookups resolve names case-insensitively here, so "objectid"
                            // and "tableid" find ObjectId and tableId. Every output value is
                            // turned into a string.
                            var gResult = (from _dtSYSDB in dtSYSDB.AsEnumerable()
                                           join _dtDBCC in dtErrorAt_DBCC.AsEnumerable()
                                           on _dtSYSDB.Field<int>("sysdbid") equals _dtDBCC.Field<int>("dbid")
                                           select new
                                           {
                                               _dtSYSDB
                                               ,
                                               _dtDBCC
                                           } into columns
                                           join _dtTables in dtSYSTABLE.AsEnumerable()
                                           on columns._dtDBCC.Field<int>("objectid") equals _dtTables.Field<int>("tableid")
                                           select new
                                           {
                                               sysdbname = columns._dtSYSDB["sysdbname"].ToString()
                                               ,
                                               sysdbdec = columns._dtSYSDB["sysdbdec"].ToString()
                                               ,
                                               sysdbid = columns._dtSYSDB["sysdbid"].ToString()
                                               ,
                                               tableName = _dtTables["tableName"].ToString()
                                               ,
                                               tableId = _dtTables["tableId"].ToString()
                                               ,
                                               Error = columns._dtDBCC["Error"].ToString()
                                               ,
                                               Level = columns._dtDBCC["Level"].ToString()
                                               ,
                                               State = columns._dtDBCC["State"].ToString()
                                               ,
                                               MessageText = columns._dtDBCC["MessageText"].ToString()
                                               ,
                                               RepairLevel = columns._dtDBCC["RepairLevel"].ToString()
                                               ,
                                               Status = columns._dtDBCC["Status"].ToString()
                                               ,
                                               DbId = columns._dtDBCC["DbId"].ToString()
                                               ,
                                               ObjectId = columns._dtDBCC["ObjectId"].ToString()
                                               ,
                                               IndexId = columns._dtDBCC["IndexId"].ToString()
                                               ,
                                               PartitionId = columns._dtDBCC["PartitionId"].ToString()
                                               ,
                                               AllocUnitId = columns._dtDBCC["AllocUnitId"].ToString()
                                               ,
                                               File = columns._dtDBCC["File"].ToString()
                                               ,
                                               Page = columns._dtDBCC["Page"].ToString()
                                               ,
                                               Slot = columns._dtDBCC["Slot"].ToString()
                                               ,
                                               RefFile = columns._dtDBCC["RefFile"].ToString()
                                               ,
                                               RefPage = columns._dtDBCC["RefPage"].ToString()
                                               ,
                                               RefSlot = columns._dtDBCC["RefSlot"].ToString()
                                               ,
                                               Allocation = columns._dtDBCC["Allocation"].ToString()
                                           }).ToList();
                            dtResult = LINEQ.convertToDataTable(gResult);
                        }
                        else if (dontRetrunEmptyRow)
                        {
                            // With no 8990 rows and dontRetrunEmptyRow true, the full DBCC output
                            // is returned, so the caller still gets the informational rows.
                            dtResult = dtCheckResult;
                        }
                        else
                        {
                            // Otherwise the schema-only clone is returned, so a clean check yields
                            // zero rows with the DBCC columns.
                            dtResult = dtErrorAt_DBCC;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The original exception is not kept as InnerException; everything is flattened
                // into one string. Setting errorMessage here also tells the finally block that the
                // main block failed.
                errorMessage = ex.Message + Environment.NewLine + ExceptionTrace.Trace(ex);
                if (sql.Length > 0)
                    errorMessage += Environment.NewLine + sql;
                throw new Exception(errorMessage);
            }
            finally
            {
                if (sql_con != null)
                {
                    try
                    {
                        // Cleanup runs after both success and failure, but only on an open
                        // connection and only if this call set SINGLE_USER.
                        if (sql_con.State == ConnectionState.Open)
                        {
                            SqlCommand sql_cmd = null;
                            if (isMultiUser_SetAtProcess)
                            {
                                sql = "ALTER DATABASE " + QuoteName(checkDatabaseName) + " SET MULTI_USER";

                                sql_cmd = new SqlCommand(sql, sql_con);
                                sql_cmd.CommandTimeout = 0;
                                sql_cmd.CommandType = CommandType.Text;
                                sql_cmd.ExecuteNonQuery();
                                sql_cmd.Dispose();

                                // SET ONLINE runs only when the main block succeeded, because
                                // errorMessage is assigned only in the catch. After a failure the
                                // database gets MULTI_USER back but keeps its current state, for
                                // example EMERGENCY.
                                if (errorMessage.Length.Equals(0))
                                {
                                    sql = "ALTER DATABASE " + QuoteName(checkDatabaseName) + " SET ONLINE";

                                    sql_cmd = new SqlCommand(sql, sql_con);
                                    sql_cmd.CommandTimeout = 0;
                                    sql_cmd.CommandType = CommandType.Text;
                                    sql_cmd.ExecuteNonQuery();
                                    sql_cmd.Dispose();
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure while restoring access raises its own wrapped exception, which
                        // replaces any exception already leaving the catch block.
                        errorMessage = ex.Message + Environment.NewLine + ExceptionTrace.Trace(ex);
                        if (sql.Length > 0)
                            errorMessage += Environment.NewLine + sql;
                        throw new Exception(errorMessage);
                    }
                }
            }
            // Reached only when nothing was thrown. SQLConnection.Close then receives the
            // connection last assigned to sql_con.
            isMultiUser_SetAtProcess = false;

            SQLConnection.Close(sql_con);

            return dtResult;
        }
    }
}
