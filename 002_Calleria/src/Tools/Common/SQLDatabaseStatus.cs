/*
 * Reads database state from sys.databases over a connection to master and returns it as
 * DataTables. Each method loads its database list, then opens and closes one connection to each
 * listed database, ignoring failures. Only after that probe does it read sys.databases again, so
 * the state returned is the state seen after the probe. check returns a named database only when
 * it is not ONLINE, and checkAllDB lists every database with its first two file paths and whether
 * those files exist where this code runs. The other two methods cover fixed database names.
 */
using System;
using System.Linq;

using System.Data;
using System.Data.SqlClient;

using System.Windows.Forms;

namespace Calleria.Tools.Common
{
    public static class SQLDatabaseStatus
    {
         
        /// <summary>
        /// SQLDBCC uses this as a precondition. An empty result means the database is either ONLINE
        /// or absent; otherwise the table holds its single row, with Status set to state_desc. The
        /// parameter is one name compared with =, and null is sent as an empty string, which
        /// matches no database.
        /// </summary>
        public static DataTable check(
            String sqlServerName
            , String sqlInstance
            , String sqlPort
            , String sqlUser
            , String sqlPassword
            , String healthCheckDatabaseNames
            , String WorkstationID = "VSTDBMaintain-")
        {
            SqlConnection sql_con = null;
            DataTable dt = new DataTable();
            SqlConnectionStringBuilder connStrBuilder = new SqlConnectionStringBuilder();
            try
            {
                // DATABASEPROPERTYEX supplies the user access mode, such as MULTI_USER or
                // SINGLE_USER, next to state_desc.
                String sql = "select name as [Database Name], state_desc as [Status], compatibility_level as [Compatibility Level], DATABASEPROPERTYEX(name, 'UserAccess') as [UserAccess]  " +
                             " from sys.databases where name =@databaseName";

                // Builds the data source through SQLDB.SetSQLServerDataSource, including the port.
                // The other methods here build server\instance themselves and take no port.
                String sqlServerDataSource = SQLDB.SetSQLServerDataSource(sqlServerName, sqlInstance, sqlPort);

                connStrBuilder.DataSource = sqlServerDataSource;
                connStrBuilder.UserID = sqlUser;
                connStrBuilder.Password = sqlPassword;
                connStrBuilder.PersistSecurityInfo = true;
                connStrBuilder.InitialCatalog = "master";
                // Short 5-second connect limit on the master connection and on each probe
                // connection built from the same builder.
                connStrBuilder.ConnectTimeout = 5;
                connStrBuilder.WorkstationID = WorkstationID.Equals("VSTDBMaintain-") ? WorkstationID + Environment.MachineName : WorkstationID;
                sql_con = SQLConnection.Open(connStrBuilder.ConnectionString);
                
                SqlCommand sql_cmd = new SqlCommand(sql, sql_con);
                sql_cmd.CommandType = CommandType.Text;
                sql_cmd.Parameters.AddWithValue("@databaseName", healthCheckDatabaseNames ?? "");
                dt.Load(sql_cmd.ExecuteReader());

                SqlConnection sql_con_temp;
                // Probe pass: one connection per listed database, with that database as Initial
                // Catalog, opened and closed at once. Errors are swallowed, so a database that
                // refuses connections does not stop the check.
                foreach (DataRow dr in dt.Rows)
                {
                    try
                    {
                        connStrBuilder.InitialCatalog = dr["Database Name"].ToString();
                        sql_con_temp = SQLConnection.Open(connStrBuilder.ConnectionString);
                        SQLConnection.Close(sql_con_temp);
                    }
                    catch { }
                }
                sql_cmd.Dispose();

                dt = new DataTable();
                // Same query plus state<>0. In sys.databases state 0 is ONLINE, so only databases
                // in other states come back. The leading space keeps the appended clause valid.
                sql_cmd = new SqlCommand(sql + " and state<>0", sql_con);
                sql_cmd.CommandType = CommandType.Text;
                sql_cmd.Parameters.AddWithValue("@databaseName", healthCheckDatabaseNames ?? "");
                dt.Load(sql_cmd.ExecuteReader());
                sql_cmd.Dispose();

            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Clear empties the builder, including the password it held. The master connection
                // is closed whether or not the queries succeeded.
                connStrBuilder.Clear();
                SQLConnection.Close(sql_con);
            }
            return dt;
        }

        /// <summary>
        /// Lists every database in database_id order, then adds nine string columns and fills the
        /// file details row by row. Failures in the file step go into that row's LogicalError
        /// instead of being thrown. ProcessError and SolutionMessage are added but never assigned
        /// here.
        /// </summary>
        public static DataTable checkAllDB(
           String sqlServerName
           , String sqlInstance
           , String sqlUser
           , String sqlPassword
           , String WorkstationID = "VSTDBMaintain-")
        {
            SqlConnection sql_con = null;
            DataTable dt = new DataTable();
            SqlConnectionStringBuilder connStrBuilder = new SqlConnectionStringBuilder();
            try
            {

                // sqlInstance must not be null. A blank value connects to the default instance by
                // server name alone, and no port is applied.
                if (sqlInstance.Trim().Length > 0)
                    connStrBuilder.DataSource = sqlServerName + @"\" + sqlInstance;
                else
                    connStrBuilder.DataSource = sqlServerName;

                connStrBuilder.UserID = sqlUser;
                connStrBuilder.Password = sqlPassword;
                connStrBuilder.PersistSecurityInfo = true;
                connStrBuilder.InitialCatalog = "master";
                connStrBuilder.ConnectTimeout = 5;
                connStrBuilder.WorkstationID = WorkstationID.Equals("VSTDBMaintain-") ? WorkstationID + Environment.MachineName : WorkstationID;

                String sql = "select name as [Database Name], state_desc as [Status], compatibility_level as [Compatibility Level], DATABASEPROPERTYEX(name, 'UserAccess') as [UserAccess]  " +
                             " from sys.databases order by database_id";

                sql_con = SQLConnection.Open(connStrBuilder.ConnectionString);
                SqlCommand sql_cmd = new SqlCommand(sql, sql_con);
                sql_cmd.CommandType = CommandType.Text;
                dt.Load(sql_cmd.ExecuteReader());

                SqlConnection sql_con_temp;
                // Probe pass as in check: each database is opened once and closed, and any
                // connection failure is ignored.
                foreach (DataRow dr in dt.Rows)
                {
                    try
                    {
                        connStrBuilder.InitialCatalog = dr["Database Name"].ToString();
                        sql_con_temp = SQLConnection.Open(connStrBuilder.ConnectionString);
                        SQLConnection.Close(sql_con_temp);
                    }
                    catch { }
                }
                sql_cmd.Dispose();
                sql_cmd.Dispose();

                dt = new DataTable();
                // The list is re-read after the probe pass, so Status and UserAccess reflect the
                // state seen after it.
                sql_cmd = new SqlCommand(sql, sql_con);
                sql_cmd.CommandType = CommandType.Text;
                dt.Load(sql_cmd.ExecuteReader());

                DataColumn dcLogicalNameMDF = new DataColumn();
                dcLogicalNameMDF.ColumnName = "LogicalNameMDF";
                dcLogicalNameMDF.DataType = typeof(String);
                dt.Columns.Add(dcLogicalNameMDF);

                DataColumn dcPhysicalNameMDF = new DataColumn();
                dcPhysicalNameMDF.ColumnName = "PhysicalNameMDF";
                dcPhysicalNameMDF.DataType = typeof(String);
                dt.Columns.Add(dcPhysicalNameMDF);

                DataColumn dcFoundPhysicalNameMDF = new DataColumn();
                dcFoundPhysicalNameMDF.ColumnName = "FoundPhysicalNameMDF";
                dcFoundPhysicalNameMDF.DataType = typeof(String);
                dt.Columns.Add(dcFoundPhysicalNameMDF);

                DataColumn dcLogicalNameLDF = new DataColumn();
                dcLogicalNameLDF.ColumnName = "LogicalNameLDF";
                dcLogicalNameLDF.DataType = typeof(String);
                dt.Columns.Add(dcLogicalNameLDF);

                DataColumn dcPhysicalNameLDF = new DataColumn();
                dcPhysicalNameLDF.ColumnName = "PhysicalNameLDF";
                dcPhysicalNameLDF.DataType = typeof(String);
                dt.Columns.Add(dcPhysicalNameLDF);

                DataColumn dcFoundPhysicalNameLDF = new DataColumn();
                dcFoundPhysicalNameLDF.ColumnName = "FoundPhysicalNameLDF";
                dcFoundPhysicalNameLDF.DataType = typeof(String);
                dt.Columns.Add(dcFoundPhysicalNameLDF);


                DataColumn dcLogicalError = new DataColumn();
                dcLogicalError.ColumnName = "LogicalError";
                dcLogicalError.DataType = typeof(String);
                dt.Columns.Add(dcLogicalError);

                DataColumn dcProcessError = new DataColumn();
                dcProcessError.ColumnName = "ProcessError";
                dcProcessError.DataType = typeof(String);
                dt.Columns.Add(dcProcessError);
                
                DataColumn drSolutionMessage = new DataColumn();
                drSolutionMessage.ColumnName = "SolutionMessage";
                drSolutionMessage.DataType = typeof(String);
                dt.Columns.Add(drSolutionMessage);

                // The probe loop left Initial Catalog on the last database, so it is reset to
                // master before the per-row file queries use this connection string.
                connStrBuilder.InitialCatalog = "master";
                DataTable dtTempname;
                foreach (DataRow dr in dt.Rows)
                {
                    // Defaults come first, so a row whose file lookup fails still shows No for
                    // both files. LogicalError starts empty and gets the exception message on
                    // failure.
                    dr["FoundPhysicalNameMDF"] = "No";
                    dr["FoundPhysicalNameLDF"] = "No";
                    dr["LogicalError"] = "";

                    try
                    {
                        // sys.master_files is filtered by DB_ID of the name, with apostrophes
                        // doubled for the literal. Ordered by file_id, row 0 is taken as the data
                        // file and row 1 as the log file. A database with fewer than two file rows
                        // throws at Rows[1] and keeps only the values assigned before that point.
                        dtTempname = SQLDT.dataTable("select name, physical_name from sys.master_files where database_id=DB_ID('" + dr["Database Name"].ToString().Replace("'", "''") + "')  order by file_id", connStrBuilder.ConnectionString, 50);
                        dr["LogicalNameMDF"] = dtTempname.Rows[0]["name"].ToString();
                        dr["LogicalNameLDF"] = dtTempname.Rows[1]["name"].ToString();
                        dr["PhysicalNameMDF"] = dtTempname.Rows[0]["physical_name"].ToString();

                        // File.Exists checks the path on the machine running this code, so for a
                        // remote server the answer is Yes only if the same path also exists
                        // locally.
                        if (System.IO.File.Exists(dtTempname.Rows[0]["physical_name"].ToString()))
                        {
                            dr["FoundPhysicalNameMDF"] = "Yes";
                        }
                        dr["PhysicalNameLDF"] = dtTempname.Rows[1]["physical_name"].ToString();

                        if (System.IO.File.Exists(dtTempname.Rows[1]["physical_name"].ToString()))
                        {
                            dr["FoundPhysicalNameLDF"] = "Yes";
                        }
                    }
                    catch (Exception ex)
                    {
                        // Only this row is marked; the loop goes on with the next database.
                        dr["LogicalError"] = ex.Message;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                connStrBuilder.Clear();
                SQLConnection.Close(sql_con);
            }
            return dt;
        }

        /// <summary>
        /// Returns the databases named calleria and calleriawo that are online but not multi-user.
        /// An empty table means no service restart is needed.
        /// </summary>
        public static DataTable checkSingleUser(
            String sqlServerName
            , String sqlInstance
            , String sqlUser
            , String sqlPassword
            , String WorkstationID = "VSTDBMaintain-")
        {
            SqlConnection sql_con = null;
            DataTable dtSINGLEUSER = new DataTable();
            SqlConnectionStringBuilder connStrBuilder = new SqlConnectionStringBuilder();
            try
            {
                if (sqlInstance.Trim().Length > 0)
                    connStrBuilder.DataSource = sqlServerName + @"\" + sqlInstance;
                else
                    connStrBuilder.DataSource = sqlServerName;

                connStrBuilder.UserID = sqlUser;
                connStrBuilder.Password = sqlPassword;
                connStrBuilder.PersistSecurityInfo = true;
                connStrBuilder.InitialCatalog = "master";
                connStrBuilder.ConnectTimeout = 5;
                connStrBuilder.WorkstationID = WorkstationID.Equals("VSTDBMaintain-") ? WorkstationID + Environment.MachineName : WorkstationID;

                // Only the two fixed names are read; no other database is considered.
                String sql = "select name as [Database Name], state_desc as [Status], DATABASEPROPERTYEX(name, 'UserAccess') as [UserAccess] from sys.databases where name in ('calleria', 'calleriawo')";

                sql_con = SQLConnection.Open(connStrBuilder.ConnectionString);
                SqlCommand sql_cmd = new SqlCommand(sql, sql_con);
                sql_cmd.CommandType = CommandType.Text;
                dtSINGLEUSER.Load(sql_cmd.ExecuteReader());

                SqlConnection sql_con_temp;
                // Probe each returned database once before re-reading, ignoring connection
                // failures.
                foreach (DataRow dr in dtSINGLEUSER.Rows)
                {
                    try
                    {
                        connStrBuilder.InitialCatalog = dr["Database Name"].ToString();
                        sql_con_temp = SQLConnection.Open(connStrBuilder.ConnectionString);
                        SQLConnection.Close(sql_con_temp);
                    }
                    catch { }
                }
                sql_cmd.Dispose();

                // The clause is appended without a space. It still parses because the query ends
                // in a closing parenthesis, giving ...'calleriawo')and state=0. state=0 limits the
                // rows to ONLINE databases.
                sql_cmd = new SqlCommand(sql + "and state=0", sql_con);
                sql_cmd.CommandType = CommandType.Text;
                DataTable dt = new DataTable();
                dt.Load(sql_cmd.ExecuteReader());
                // Any value other than MULTI_USER passes, so both SINGLE_USER and RESTRICTED_USER
                // rows are returned.
                DataRow[] dtSingleUser = dt.Select("UserAccess<>'MULTI_USER'");
                // The clone keeps the columns, so callers get an empty table of the same shape
                // when nothing matches. CopyToDataTable is reached only with matches because it
                // throws on an empty array.
                dtSINGLEUSER = dt.Clone();
                if (dtSingleUser.Length > 0)
                {
                    dtSINGLEUSER = dtSingleUser.CopyToDataTable();
                }
                sql_cmd.Dispose();

            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                connStrBuilder.Clear();
                SQLConnection.Close(sql_con);
            }
            return dtSINGLEUSER;
        }
        /// <summary>
        /// Reports the status and user access of the system databases and the two calleria
        /// databases after probing each of them once.
        /// </summary>
        public static DataTable getStatusAllDB(
         String sqlServerName
         , String sqlInstance
         , String sqlUser
         , String sqlPassword
         , String WorkstationID = "VSTDBMaintain-")
        {
            SqlConnection sql_con = null;
            DataTable dt = new DataTable();
            SqlConnectionStringBuilder connStrBuilder = new SqlConnectionStringBuilder();
            try
            {
                if (sqlInstance.Trim().Length > 0)
                    connStrBuilder.DataSource = sqlServerName + @"\" + sqlInstance;
                else
                    connStrBuilder.DataSource = sqlServerName;

                connStrBuilder.UserID = sqlUser;
                connStrBuilder.Password = sqlPassword;
                connStrBuilder.PersistSecurityInfo = true;
                connStrBuilder.InitialCatalog = "master";
                connStrBuilder.ConnectTimeout = 5;
                connStrBuilder.WorkstationID = WorkstationID.Equals("VSTDBMaintain-") ? WorkstationID + Environment.MachineName : WorkstationID;

                // Fixed list of the four system databases plus calleria and calleriawo. A name
                // that does not exist on the server simply produces no row.
                String sql = "select name as [Database Name], state_desc as [Status], DATABASEPROPERTYEX(name, 'UserAccess') as [UserAccess] from sys.databases where name in('master', 'tempdb', 'model', 'msdb', 'calleria',  'calleriawo')";

                sql_con = SQLConnection.Open(connStrBuilder.ConnectionString);
                SqlCommand sql_cmd = new SqlCommand(sql, sql_con);
                sql_cmd.CommandType = CommandType.Text;
                dt.Load(sql_cmd.ExecuteReader());

                SqlConnection sql_con_temp;
                // Probe each listed database once; connection failures are ignored.
                foreach (DataRow dr in dt.Rows)
                {
                    try
                    {
                        connStrBuilder.InitialCatalog = dr["Database Name"].ToString();
                        sql_con_temp = SQLConnection.Open(connStrBuilder.ConnectionString);
                        SQLConnection.Close(sql_con_temp);
                    }
                    catch { }
                }
                sql_cmd.Dispose();

                dt = new DataTable();
                // Unlike checkSingleUser, no state filter is applied, so databases that are not
                // ONLINE come back with their state_desc.
                sql_cmd = new SqlCommand(sql, sql_con);
                sql_cmd.CommandType = CommandType.Text;
                dt.Load(sql_cmd.ExecuteReader());
                sql_cmd.Dispose();

            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                connStrBuilder.Clear();
                SQLConnection.Close(sql_con);
            }
            return dt;
        }
    }
}
