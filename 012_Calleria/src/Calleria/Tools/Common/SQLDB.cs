/*
 * Static helpers for SQL Server administration: catalog lookups, logins and users, grants, backup,
 * restore, attach, detach, drop, rename and compatibility level. Most methods build a
 * SqlConnectionStringBuilder for master from server, instance and credentials, tag the session
 * with a workstation ID that defaults to "VSTDBMaintain-" plus the machine name, and hand it to
 * the SQLConnection, SQLDT or SQLCMD helpers. Backup and the SMO RestoreDatabase overload switch
 * to plain T-SQL when CheckSQL2008SMOFiles finds no SMO assemblies. Restores copy the .bak into a
 * BackupTemp folder, drop the old database, restore, then reset the compatibility level. LockDB,
 * unLockDB and checkDBLock share a session hostname that is read back through sp_who2.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Windows.Forms;

namespace Calleria.Tools.Common
{
    /// <summary>
    /// The class has no fields. All state travels through arguments, apart from the GarreDor
    /// GlobalVariables that two methods read. LockDB returns an open connection that the caller
    /// owns. The SqlConnection overload of clearBackupHistory and unLockDB work on a connection the
    /// caller supplies.
    /// </summary>
    public static class SQLDB
    {
        #region SQL 2008 SMO Files Check

        /// <summary>
        /// Returns true only when all four SMO assemblies named below are found in the SQL Server
        /// 100 SDK Assemblies folder under Program Files. Backup and the SMO RestoreDatabase
        /// overload call this first and take their plain T-SQL path when it returns false.
        /// </summary>
        public static Boolean CheckSQL2008SMOFiles()
        {
            Boolean isAvailable = false;

            // C:\Program Files\Microsoft SQL Server\100\SDK\Assemblies

            int V = 0;
            String ProgramFilesDir = systemAPI.GetProgramFilesDirectory();

            DirectoryInfo calleriaSQLDllDir = new DirectoryInfo(ProgramFilesDir + @"\Microsoft SQL Server\100\SDK\Assemblies");

            // A missing folder returns false at once; calling GetFiles on a folder that does not
            // exist would throw DirectoryNotFoundException instead.
            if (!calleriaSQLDllDir.Exists)
            {
                return isAvailable;
            }

            // Each lookup uses an exact file name as its search pattern, so it adds 0 when that
            // assembly is absent and 1 when it is present; V reaches 4 only when all four are
            // there, and any lower count leaves the result false.
            V = calleriaSQLDllDir.GetFiles("Microsoft.SqlServer.ConnectionInfo.dll").Length;
            V += calleriaSQLDllDir.GetFiles("Microsoft.SqlServer.Management.Sdk.Sfc.dll").Length;
            V += calleriaSQLDllDir.GetFiles("Microsoft.SqlServer.Smo.dll").Length;
            V += calleriaSQLDllDir.GetFiles("Microsoft.SqlServer.SmoExtended.dll").Length;

            if (V.Equals(4))
            {
                isAvailable = true;
            }

            return isAvailable;
        }

        #endregion

        #region getSQLServer LogicalFileName
        /// <summary>
        /// Lists every file of databaseName as (logical name, physical path) pairs from
        /// sys.master_files, ordered by file_id, so the primary data file with file_id 1 comes
        /// first. A name that matches no database yields an empty list, not an error. Connection
        /// and query failures are rethrown to the caller.
        /// </summary>
        public static List<Tuple<String, String>> getLogical_PhysicalFileNames(String sqlServerName, String sqlInstance, String userId, String password,
                                                                                    String databaseName, String WorkstationID = "VSTDBMaintain-")
        {
            List<Tuple<String, String>> logicalPhysicalNames = new List<Tuple<string, string>>();

            try
            {
                string dataSource = sqlServerName;
                // A blank instance leaves just the server name; otherwise the data source becomes
                // server\instance, for example "PC1" and "SQLEXPRESS" give "PC1\SQLEXPRESS".
                // sqlInstance must not be null, because Trim is called on it. Most methods in this
                // class repeat this rule.
                if (sqlInstance.Trim().Length > 0)
                {
                    dataSource = sqlServerName + "\\" + sqlInstance;
                }

                SqlConnectionStringBuilder sqlcb = new SqlConnectionStringBuilder();
                sqlcb.UserID = userId;
                sqlcb.Password = password;
                sqlcb.DataSource = dataSource;
                sqlcb.InitialCatalog = "master";
                // SqlConnectionStringBuilder.ConnectTimeout is in seconds, so 50000 lets the login
                // wait about 13.9 hours before it fails.
                sqlcb.ConnectTimeout = 50000;
                // When the caller keeps the default "VSTDBMaintain-", the machine name is
                // appended, so host PC1 shows up as "VSTDBMaintain-PC1" in session lists. Any
                // other value is used exactly as given. This test against the default recurs
                // throughout the class.
                sqlcb.WorkstationID = ((WorkstationID.Equals("VSTDBMaintain-")) ? (WorkstationID + System.Environment.MachineName) : (WorkstationID));

                SqlConnection sqlcon = SQLConnection.Open(sqlcb.ConnectionString);

                SqlCommand sqlCmd = new SqlCommand();
                DataTable resultTable = new DataTable();

                // A CommandTimeout of 0 makes the query wait without limit.
                sqlCmd.CommandTimeout = 0;
                sqlCmd.CommandType = CommandType.Text;
                // The database name is embedded as a literal with single quotes doubled, so a name
                // such as sales'db becomes 'sales''db'. The subquery maps that name to its
                // database_id.
                sqlCmd.CommandText = "select name, physical_name from sys.master_files where database_id in" +
                    "(select database_id from sys.databases where name='" + databaseName.Replace("'", "''") + "') order by file_id";
                sqlCmd.Connection = sqlcon;
                // Load reads the whole result into the DataTable before the command is disposed
                // and the connection closed, so the rows stay usable afterwards.
                resultTable.Load(sqlCmd.ExecuteReader());
                sqlCmd.Dispose();
                sqlcon.Close();

                foreach (DataRow dr in resultTable.Rows)
                {
                    // Both columns are converted to strings; Item1 is the logical name and Item2
                    // the full physical path.
                    logicalPhysicalNames.Add(new Tuple<String, String>(dr["name"].ToString(), dr["physical_name"].ToString()));
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return logicalPhysicalNames;
        }

        /// <summary>
        /// Returns the folder that holds the primary data file (file_id 1) of databaseName, such as
        /// "D:\Data" for "D:\Data\calleria.mdf". It returns an empty string when the database does
        /// not exist. The RestoreDatabase overload without relocation uses this folder to stage its
        /// backup copy.
        /// </summary>
        public static String getPhysicalFolderName(String sqlServerName, String sqlInstance, String userId, String password,
                                                                                    String databaseName, String WorkstationID = "VSTDBMaintain-")
        {
            String physicalName = "";

            try
            {
                string dataSource = sqlServerName;
                if (sqlInstance.Trim().Length > 0)
                {
                    dataSource = sqlServerName + "\\" + sqlInstance;
                }

                SqlConnectionStringBuilder sqlcb = new SqlConnectionStringBuilder();
                sqlcb.UserID = userId;
                sqlcb.Password = password;
                sqlcb.DataSource = dataSource;
                sqlcb.InitialCatalog = "master";
                sqlcb.ConnectTimeout = 50000;
                sqlcb.WorkstationID = ((WorkstationID.Equals("VSTDBMaintain-")) ? (WorkstationID + System.Environment.MachineName) : (WorkstationID));

                SqlConnection sqlcon = SQLConnection.Open(sqlcb.ConnectionString);

                SqlCommand sqlCmd = new SqlCommand();
                DataTable resultTable = new DataTable();

                sqlCmd.CommandTimeout = 0;
                sqlCmd.CommandType = CommandType.Text;
                sqlCmd.CommandText = "select physical_name from sys.master_files where file_id = 1 and database_id in" +
                    "(select database_id from sys.databases where name='" + databaseName.Replace("'", "''") + "') order by file_id";
                sqlCmd.Connection = sqlcon;
                resultTable.Load(sqlCmd.ExecuteReader());
                sqlCmd.Dispose();
                sqlcon.Close();

                // At most one row can match, since database names are unique and file_id is fixed
                // to 1. FileInfo.DirectoryName strips the file name from the path.
                foreach (DataRow dr in resultTable.Rows)
                {
                    physicalName = dr["physical_name"].ToString();
                    FileInfo fi = new FileInfo(physicalName);
                    physicalName = fi.DirectoryName;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return physicalName;
        }
        #endregion

        #region Node Register, To get system id, bind with old version, when update the calleria

        /// <summary>
        /// Only builds the INSERT text for node_master; it does not run it. Text values have their
        /// quotes doubled. nm_old_secureid is written empty, nm_crm_register as 0, and isServer as
        /// 1 or 0. replaceNodeSystemId uses this to add a missing server row.
        /// </summary>
        public static string getInsertQueryNodeRegister(Boolean isServer, string nodeName, string systemName, string systemId, int InstallationByEmpId)
        {
            return ("insert into node_master(nm_name, nm_system_name, nm_secureid, nm_old_secureid, nm_crm_register, nm_installedby_code, nm_isserver)"
                + " values('" + nodeName.Replace("'", "''") + "','" + systemName.Replace("'", "''") + "','" + systemId.Replace("'", "''") + "','',0," + InstallationByEmpId + "," + (((isServer) ? (1) : (0))) + ")");
        }

        /// <summary>
        /// Moves this machine's node_master registration to the ID from NewVersionSystemID.get().
        /// It loads every node row, finds the first row whose nm_secureid matches an entry of
        /// getSystemIdVersionCollection, and rewrites that row's ID. On a server it also inserts a
        /// server row when none is flagged. When several rows are flagged, it clears the flag on
        /// every row except the one holding the new ID. Returns true when every step ran and false
        /// when an exception was swallowed.
        /// </summary>
        public static bool replaceNodeSystemId(Boolean isServer, String sqlconnection)
        {
            Boolean isSucc = false;

            try
            {
                int ServerRegisteredCount = 0;

                DataTable nodeMasterDT = SQLDT.dataTable("select nm_name, nm_system_name, nm_secureid, nm_old_secureid, nm_isserver from node_master", sqlconnection, 50);
                DataRow[] nodeDR;

                // The server-row count is read only on a server, and it is taken before any insert
                // or update below, so the later checks see the table as it was at entry.
                if (isServer)
                {
                    nodeDR = nodeMasterDT.Select("nm_isserver=1");
                    ServerRegisteredCount = nodeDR.Length;
                }

                DataRow drProcessNode = null;
                List<String> systemIds = Calleria.Activation.LicenseVerification.getSystemIdVersionCollection();

                // IDs are tried in the order the collection returns them, and the loop stops at
                // the first one found, so an earlier ID wins when several match rows. With no
                // match, drProcessNode stays null and no row is updated.
                foreach (String systemId in systemIds)
                {
                    drProcessNode = null;
                    nodeDR = nodeMasterDT.Select("nm_secureid='" + systemId + "'");
                    if (nodeDR.Length > 0)
                    {
                        drProcessNode = nodeDR[0];
                        break;
                    }
                }

                String sql;

                // When this is a server and no row was flagged at entry, a row named "server" is
                // registered with the new ID and installer code 0.
                if (ServerRegisteredCount.Equals(0) && isServer)
                {
                    sql = getInsertQueryNodeRegister(true, "server", "server", Calleria.Activation.NewVersionSystemID.get(), 0);
                    SQLCMD.executeNonQuery(sql, sqlconnection, 50);
                }

                if (drProcessNode != null)
                {
                    // The old-ID column is written back with its current value. The WHERE clause
                    // matches on the found row's ID, node name and system name together, so only
                    // rows identical in all three are changed.
                    SQLCMD.executeNonQuery("update node_master set nm_secureid='" + Calleria.Activation.NewVersionSystemID.get().Replace("'", "''")
                        + "', nm_old_secureid='" + drProcessNode["nm_old_secureid"].ToString().Replace("'", "''")
                        + "', nm_isserver=" + ((isServer) ? (1) : (0)) 
                        + " where nm_secureid='" + drProcessNode["nm_secureid"].ToString().Replace("'", "''")
                        + "' and nm_name='" + drProcessNode["nm_name"].ToString().Replace("'", "''")
                        + "' and nm_system_name='" + drProcessNode["nm_system_name"].ToString().Replace("'", "''") + "'", sqlconnection, 50);
                }

                // With two or more flagged rows at entry, every row that does not hold the new ID
                // loses its server flag. For example, with rows A and B flagged and A just moved
                // to the new ID, only A stays flagged. Rows that were not flagged are also set to
                // 0, which changes nothing for them.
                if (ServerRegisteredCount > 1 && isServer)
                {
                    SQLCMD.executeNonQuery("update node_master set nm_isserver=0 where nm_secureid<>'"  
                        + Calleria.Activation.NewVersionSystemID.get().Replace("'", "''") + "'", sqlconnection, 50);
                }

                // This line is reached only when every query above succeeded. Any exception skips
                // it and is swallowed by the empty catch, so callers see only false.
                isSucc = true;
            }
            catch
            {
            }

            return isSucc;
        }

        /// <summary>
        /// Adds this system to database_backup_system_registry with the machine name, unless a row
        /// with the same dbsr_system_id already exists, so repeated calls insert only once. Returns
        /// false when any query throws; the exception itself is not passed on.
        /// </summary>
        public static bool RegisterBackupDatabaseSystem(String systemId, String sqlconnection)
        {
            Boolean isSucc = false;

            try
            {
                DataTable systemRecord = SQLDT.dataTable("select dbsr_system_id from database_backup_system_registry where dbsr_system_id='" + systemId.Replace("'", "''") + "'",
                                                                sqlconnection, 500);

                if (systemRecord.Rows.Count.Equals(0))
                {
                    SQLCMD.executeNonQuery("insert into database_backup_system_registry (dbsr_system_id, dbsr_system_name) values('" + systemId.Replace("'", "''") + "','" +
                                                    System.Environment.MachineName.Replace("'", "''") + "')", sqlconnection, 500);
                }

                isSucc = true;
            }
            catch
            {
            }

            return isSucc;
        }

        /// <summary>
        /// Fills bs_system_id with systemId on backup_setting rows whose bs_system equals this
        /// machine's name. Only rows whose ID is null or blank are touched: isnull turns null into
        /// an empty string, and the Trim check below treats whitespace as empty. Rows that already
        /// carry an ID keep it, and all errors are ignored.
        /// </summary>
        public static void UpdateBackupDatabaseSystemID(String systemId, String sqlconnection)
        {
            try
            {
                // with(nolock) reads without waiting on locks held by other sessions, so a row
                // that is being changed elsewhere may be read in its uncommitted state.
                DataTable backupSetting = SQLDT.dataTable("select bs_id, isnull(bs_system_id,'') as bs_system_id from backup_setting as bs with(nolock) where bs_system='" +
                                                System.Environment.MachineName.Replace("'", "''") + "'", sqlconnection, 500);
                Int32 bs_id;
                String bs_system_id;

                foreach (DataRow dr in backupSetting.Rows)
                {
                    bs_id = Convert.ToInt32(dr["bs_id"].ToString());
                    bs_system_id = dr["bs_system_id"].ToString();

                    if (bs_system_id.Trim().Length.Equals(0))
                    {
                        // Each row is updated by its own bs_id, so one call can fill several rows
                        // for the same machine.
                        SQLCMD.executeNonQuery("update backup_setting set bs_system_id='" + systemId.Replace("'", "''") + "' where bs_id='" + bs_id + "'", sqlconnection, 500);
                    }
                }
            }
            catch
            {
            }
        }
        #endregion

        #region Client System Access Check
        /// <summary>
        /// Returns the sp_who2 sessions from hosts whose name starts with "VSTC-" and that are in
        /// the calleria database. The connection uses the data source, user and password held in
        /// GarreDor.Common.GlobalVariables; WorkstationID only sets this session's own host tag.
        /// Errors propagate to the caller.
        /// </summary>
        public static DataRow[] accessedInClientSystem(String sqlServerName, String sqlInstance, String userId, String password, String WorkstationID = "VSTDBMaintain-")
        {
            SqlConnectionStringBuilder sqlcb = new SqlConnectionStringBuilder();
            sqlcb.DataSource = GarreDor.Common.GlobalVariables.SQLServerDataSource;
            sqlcb.UserID = GarreDor.Common.GlobalVariables.SqlUserId;
            sqlcb.Password = GarreDor.Common.GlobalVariables.SqlPassword;
            sqlcb.InitialCatalog = "master";
            sqlcb.ConnectTimeout = 50000;
            sqlcb.WorkstationID = ((WorkstationID.Equals("VSTDBMaintain-")) ? (WorkstationID + System.Environment.MachineName) : (WorkstationID));

            SqlConnection sqlcon = new SqlConnection(sqlcb.ConnectionString);
            SqlCommand sqlCmd = new SqlCommand();
            DataTable resultTable = new DataTable();

            sqlcon.Open();
            sqlCmd.CommandTimeout = 0;
            // sp_who2 runs as a stored procedure and returns one row per server session, including
            // the hostname and dbname columns used below.
            sqlCmd.CommandType = CommandType.StoredProcedure;
            sqlCmd.CommandText = "sp_who2";
            sqlCmd.Connection = sqlcon;
            resultTable.Load(sqlCmd.ExecuteReader());
            sqlCmd.Dispose();
            sqlcon.Close();

            // Keeps only the first sp_who2 row for each hostname. The database filter runs
            // afterwards, so a host is reported only when its first listed session is in calleria.
            // A host whose first row is in another database is left out, even if a later session
            // of that host uses calleria.
            var groupedRows = from row in resultTable.AsEnumerable()
                              group row by row.Field<String>("hostname") into g
                              select g.First();

            // CopyToDataTable keeps the original columns. sp_who2 always lists at least this
            // session, so the grouped set it copies is not empty.
            DataTable distinctTable = groupedRows.CopyToDataTable<DataRow>();

            // Only sessions whose host starts with "VSTC-" and that are using the database named
            // "calleria" are returned.
            DataRow[] calleriaAccessDetails = distinctTable.Select("hostname like 'VSTC-%' and dbname='calleria'");

            return calleriaAccessDetails;
        }
        #endregion

        #region Remove SQL Remember Login Password
        /// <summary>
        /// Picks the Management Studio settings folder for the configured SqlVersion under the
        /// roaming AppData Microsoft folder, and deletes SqlStudio.bin there if the file exists.
        /// Only the four version strings below are recognised; any other string does nothing.
        /// </summary>
        public static void removeSQLRememberedLoginPassword()
        {
            GarreDor.Common.GlobalVariables.ReadINI();

            String sqlVersion = GarreDor.Common.GlobalVariables.SqlVersion;

            String appDataDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Microsoft\";

            String sqlStydioDir = "";

            // Versions map to folders: 2016 to "13.0", 2014 to "12.0", 2012 to "11.0", and 2008 to
            // the "Microsoft SQL Server\100\Tools\Shell" layout. The comparison is exact, so "2008
            // R2" or "2017" leave the folder empty.
            if (sqlVersion.Equals("2016"))
            {
                sqlStydioDir = appDataDir + @"\SQL Server Management Studio\13.0\";
            }
            else if (sqlVersion.Equals("2014"))
            {
                sqlStydioDir = appDataDir + @"\SQL Server Management Studio\12.0\";
            }
            else if (sqlVersion.Equals("2012"))
            {
                sqlStydioDir = appDataDir + @"\SQL Server Management Studio\11.0\";
            }
            else if (sqlVersion.Equals("2008"))
            {
                sqlStydioDir = appDataDir + @"\Microsoft SQL Server\100\Tools\Shell\";
            }

            // An empty folder string means the version was not recognised, so no file is touched.
            if (!sqlStydioDir.Equals(""))
            {
                try
                {
                    if (File.Exists(sqlStydioDir + "SqlStudio.bin"))
                    {
                        // If Delete throws, for example because the file is in use, the empty
                        // catch swallows the error and the method returns normally.
                        File.Delete(sqlStydioDir + "SqlStudio.bin");
                    }
                }
                catch
                {
                }
            }
        }
        #endregion

        #region Block Window Authendication
        public static Boolean blockWindowsAuthendication(String sqlServerName, String sqlInstance, String userId, String password)
        {
            Boolean returnStatus = false;

            try
            {
                common c = new common();

                // The allowed names are joined into one comma-separated string: localhost, ".",
                // local, this machine's name and the value of getCurrentSystemPraimaryIP.
                String validServerList = "localhost" + "," + "." + "," + "local" + "," + System.Environment.MachineName + "," + c.getCurrentSystemPraimaryIP().ToString();

                // The test is a case-insensitive substring check on that joined string.
                // "LOCALHOST" passes, while a name found nowhere in it, such as "SRV2" on a
                // machine named PC1, throws.
                if (!validServerList.ToLower().Contains(sqlServerName.ToLower()))
                {
                    throw new Exception("Allow current system only");
                }

                // The login name is built from the current process's environment, for example
                // "PC1\admin"; this is the form a local Windows login takes in
                // sys.server_principals.
                String loginUserId = System.Environment.MachineName + "\\" + System.Environment.UserName;

                string dataSource = sqlServerName;
                if (sqlInstance.Trim().Length > 0)
                {
                    dataSource = sqlServerName + "\\" + sqlInstance;
                }

                SqlConnectionStringBuilder sqlcb = new SqlConnectionStringBuilder();
                sqlcb.UserID = userId;
                sqlcb.Password = password;
                sqlcb.DataSource = dataSource;
                sqlcb.InitialCatalog = "master";
                sqlcb.ConnectTimeout = 50000;
                sqlcb.WorkstationID = "VSTDBMaintain-" + System.Environment.MachineName;

                DataTable resultTable = SQLDT.dataTable("select is_disabled from sys.server_principals where name='" + loginUserId.Replace("'", "''") + "'",
                                                             sqlcb.ConnectionString, 50);

                if (resultTable.Rows.Count > 0)
                {
                    // is_disabled is a bit column that reaches .NET as a Boolean, so ToString
                    // gives "False" for an enabled login.
                    if (resultTable.Rows[0]["is_disabled"].ToString().Equals("False"))
                    {
                        // Closing brackets in the login name are doubled, so the bracketed
                        // identifier stays intact.
                        SQLCMD.executeNonQuery("ALTER LOGIN [" + loginUserId.Replace("]", "]]") + "] disable", sqlcb.ConnectionString, 5000);
                        returnStatus = true;
                    }
                    else
                    {
                        throw new Exception("Already windows authendication disabled.");
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return returnStatus;
        }
        #endregion

        #region Create User For Access Calleria Database
        /// <summary>
        /// Gives accessUserName read access to userAccessDatabase, with every command run under the
        /// admin credentials. It creates the SQL login if it is absent and creates a database user
        /// for it if that is absent. It then sets the user's default schema to dbo and adds the
        /// user to db_datareader. Existing logins and users are reused, so repeated calls succeed.
        /// Afterwards it adjusts the login's language, policy and expiration settings. Returns true
        /// when it finishes; errors propagate.
        /// </summary>
        public static Boolean createUser(String sqlServerName, String sqlInstance, String userId, String password, String accessUserName, String accessUserPassword,
                                         String userAccessDefaultDatabase, String userAccessDatabase)
        {
            Boolean returnStatus = false;

            try
            {
                string dataSource = sqlServerName;
                if (sqlInstance.Trim().Length > 0)
                {
                    dataSource = sqlServerName + "\\" + sqlInstance;
                }

                SqlConnectionStringBuilder sqlcb = new SqlConnectionStringBuilder();
                sqlcb.UserID = userId;
                sqlcb.Password = password;
                sqlcb.DataSource = dataSource;
                sqlcb.InitialCatalog = "master";
                sqlcb.ConnectTimeout = 50000;
                sqlcb.WorkstationID = "VSTDBMaintain-" + System.Environment.MachineName;

                // TYPE = 'S' limits the lookup to SQL logins, so a Windows login with the same
                // name does not count as existing.
                DataTable resultTable = SQLDT.dataTable("SELECT name FROM sys.server_principals WHERE TYPE = 'S' and name='" + accessUserName.Replace("'", "''") + "'", sqlcb.ConnectionString, 50);

                if (resultTable.Rows.Count.Equals(0))
                {
                    // The new login gets the given password, the given default database,
                    // us_english, and both CHECK_EXPIRATION and CHECK_POLICY off. The password has
                    // its quotes doubled, and the identifiers have ] doubled.
                    SQLCMD.executeNonQuery("CREATE LOGIN [" + accessUserName.Replace("]", "]]") + "] WITH PASSWORD=N'" + accessUserPassword.Replace("'", "''") + "', DEFAULT_DATABASE=[" + userAccessDefaultDatabase.Replace("]", "]]")
                        + @"], DEFAULT_LANGUAGE=[us_english], CHECK_EXPIRATION=OFF, CHECK_POLICY=OFF", sqlcb.ConnectionString, 5000);
                }

                // Switching InitialCatalog makes the user checks and DDL below run inside
                // userAccessDatabase, because database users belong to a single database.
                sqlcb.InitialCatalog = userAccessDatabase;
                // sysusers is the current database's own user list, so this checks for the user in
                // userAccessDatabase rather than at server level.
                resultTable = SQLDT.dataTable("select * from sysusers where name=N'" + accessUserName.Replace("'", "''") + "'", sqlcb.ConnectionString, 50);

                if (resultTable.Rows.Count.Equals(0))
                {
                    SQLCMD.executeNonQuery("CREATE USER [" + accessUserName.Replace("]", "]]") + "] FOR LOGIN [" + accessUserName.Replace("]", "]]") + "]", sqlcb.ConnectionString, 5000);
                }

                SQLCMD.executeNonQuery("ALTER USER [" + accessUserName.Replace("]", "]]") + "] WITH DEFAULT_SCHEMA=[dbo]", sqlcb.ConnectionString, 5000);
                // Membership in db_datareader grants read access to every table and view in the
                // database.
                SQLCMD.executeNonQuery("EXEC sp_addrolemember N'db_datareader', N'" + accessUserName.Replace("'", "''") + "'", sqlcb.ConnectionString, 5000);
               
                // returnStatus is set before the option check, but an exception from that check
                // still propagates, so true is returned only when the whole method finishes.
                returnStatus = true;

                Boolean fixLoginOptions = false;
                sqlcb.InitialCatalog = userAccessDatabase;
                // sys.sql_logins is a server-level view, so it lists the login whatever the
                // current database is.
                DataTable resultUserInfo = SQLDT.dataTable("select * from sys.sql_logins where name=N'" + accessUserName.Replace("'", "''") + "'", sqlcb.ConnectionString, 50);
                foreach (DataRow resultUserRow in resultUserInfo.Rows)
                {
                    // The first mismatching setting ends the scan: a language other than
                    // us_english, policy checking off, or expiration checking on. A login just
                    // created above has CHECK_POLICY off, so is_policy_checked reads "False" and a
                    // freshly created login is always flagged here.
                    if (!resultUserRow["default_language_name"].ToString().ToLower().Equals("us_english"))
                    {
                        fixLoginOptions = true;
                    }
                    else if (resultUserRow["is_policy_checked"].ToString().ToLower().Equals("false"))
                    {
                        fixLoginOptions = true;
                    }
                    else if (resultUserRow["is_expiration_checked"].ToString().ToLower().Equals("true"))
                    {
                        fixLoginOptions = true;
                    }

                    if (fixLoginOptions)
                    {
                        break;
                    }
                }

                if (fixLoginOptions)
                {
                    // The ALTER sets the default database to userAccessDatabase, sets us_english,
                    // turns expiration off and turns policy on. A login created by this call
                    // therefore ends with CHECK_POLICY on and with userAccessDatabase as its
                    // default database.
                    SQLCMD.executeNonQuery("ALTER LOGIN [" + accessUserName.Replace("]", "]]") + "] WITH DEFAULT_DATABASE=[" + userAccessDatabase.Replace("]", "]]") + "]"
                        + @", DEFAULT_LANGUAGE=[us_english], CHECK_EXPIRATION=OFF, CHECK_POLICY=ON", sqlcb.ConnectionString, 5000);
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }

            return returnStatus;
        }
        #endregion

        #region User Password Change

        /// <summary>
        /// Changes chagePasswordUserId's password with ALTER LOGIN and OLD_PASSWORD, connecting as
        /// the admin userId. Returns true on success. The server message about being unable to
        /// alter the login because it does not exist or permission is missing is rethrown as
        /// "Existing password Invalid"; any other error is rethrown as it is.
        /// </summary>
        public static Boolean userPasswordChange(String sqlServerName, String sqlInstance, String userId, String password, String chagePasswordUserId, String oldPassword, String newPassword)
        {
            string dataSource = sqlServerName;
            if (sqlInstance.Trim().Length > 0)
            {
                dataSource = sqlServerName + "\\" + sqlInstance;
            }

            SqlConnectionStringBuilder sqlcb = new SqlConnectionStringBuilder();
            sqlcb.UserID = userId;
            sqlcb.Password = password;
            sqlcb.DataSource = dataSource;
            sqlcb.InitialCatalog = "master";
            sqlcb.ConnectTimeout = 50000;
            sqlcb.WorkstationID = "VSTDBMaintain-" + System.Environment.MachineName;

            try
            {
                // Both passwords are embedded as literals with their quotes doubled, and the login
                // name is bracketed with ] doubled.
                SQLCMD.executeNonQuery("ALTER LOGIN [" + chagePasswordUserId.Replace("]", "]]") + "] WITH PASSWORD = '" + newPassword.Replace("'", "''") + "' OLD_PASSWORD = '" + oldPassword.Replace("'", "''") + "'", sqlcb.ConnectionString, 50);
                return true;
            }
            catch (Exception ex)
            {
                // The match relies on the English text of the server message, so a server that
                // returns messages in another language falls through to the plain rethrow.
                if (ex.Message.Contains("Cannot alter the login ") && ex.Message.Contains("because it does not exist or you do not have permission."))
                {
                    throw new Exception(@"Existing password Invalid");
                }
                else
                {
                    throw ex;
                }
            }
        }

        #endregion

        #region Drop User
        /// <summary>
        /// Drops the SQL login dropUserId and its database user. The login's default database is
        /// read first, and the user of the same name is dropped there; users in other databases are
        /// not touched. The login is dropped from master only when it was found. Always returns
        /// true. A missing login does nothing, and SQL errors propagate because there is no catch.
        /// </summary>
        public static Boolean dropUser(String sqlServerName, String sqlInstance, String userId, String password, String dropUserId)
        {
            string dataSource = sqlServerName;
            if (sqlInstance.Trim().Length > 0)
            {
                dataSource = sqlServerName + "\\" + sqlInstance;
            }

            SqlConnectionStringBuilder sqlcb = new SqlConnectionStringBuilder();
            sqlcb.UserID = userId;
            sqlcb.Password = password;
            sqlcb.DataSource = dataSource;
            sqlcb.InitialCatalog = "master";
            sqlcb.ConnectTimeout = 50000;
            sqlcb.WorkstationID = "VSTDBMaintain-" + System.Environment.MachineName;


            Boolean isUserExists = false;

            DataTable resultTable = SQLDT.dataTable("SELECT name, default_database_name FROM sys.server_principals WHERE TYPE = 'S'and name='" + dropUserId.Replace("'", "''") + "'", 
                                                        sqlcb.ConnectionString, 50);

            foreach (DataRow dr in resultTable.Rows)
            {
                // The connection string is switched to the login's default database, so DROP USER
                // runs in that database.
                sqlcb.InitialCatalog = dr["default_database_name"].ToString();

                SQLCMD.executeNonQuery("drop user [" + dropUserId.Replace("]", "]]") + "]", sqlcb.ConnectionString, 50);
                isUserExists = true;
            }

            if (isUserExists)
            {
                sqlcb.InitialCatalog = "master";
                SQLCMD.executeNonQuery("DROP LOGIN [" + dropUserId.Replace("]", "]]") + "]", sqlcb.ConnectionString, 50);
            }
            return true;
        }
        #endregion

        #region Give Access Single Table From Calleria Database

        /// <summary>
        /// Write permissions that tableAccess can add to SELECT. The values take the default
        /// numbering from 0 (Insert) to 6 (InsertUpdateDelete), and each one maps to one fixed
        /// permission list.
        /// </summary>
        public enum userTableAccess : int
        {
            Insert,
            Update,
            Delete,
            InsertUpdate,
            InsertDelete,
            UpdateDelete,
            InsertUpdateDelete
        } 

        /// <summary>
        /// Grants SELECT plus the enum's write permissions to accessUserId, connecting to
        /// databaseName. The GRANT has no ON clause, so the permissions apply at database scope and
        /// cover every object in the database, not a single table. Returns true after the
        /// statement; errors propagate.
        /// </summary>
        public static Boolean tableAccess(String sqlServerName, String sqlInstance, String userId, String password, String accessUserId, String databaseName,
                                           userTableAccess uta)
        {
            String dataSource = sqlServerName;

            if (sqlInstance.Trim().Length > 0)
            {
                dataSource = sqlServerName + "\\" + sqlInstance;
            }

            SqlConnectionStringBuilder sqlcb = new SqlConnectionStringBuilder();
            sqlcb.UserID = userId;
            sqlcb.Password = password;
            sqlcb.DataSource = dataSource;
            sqlcb.InitialCatalog = databaseName;
            sqlcb.ConnectTimeout = 50000;
            sqlcb.WorkstationID = "VSTDBMaintain-" + System.Environment.MachineName;

            String allowUserTableCmd = "";

            // Each enum value maps to a comma list. For example, InsertDelete gives "INSERT,
            // DELETE", and the statement becomes "GRANT SELECT, INSERT, DELETE TO [user]".
            if (uta == userTableAccess.Insert)
            {
                allowUserTableCmd = "INSERT";
            }
            else if (uta == userTableAccess.Update)
            {
                allowUserTableCmd = "UPDATE";
            }
            else if (uta == userTableAccess.Delete)
            {
                allowUserTableCmd = "DELETE";
            }
            else if (uta == userTableAccess.InsertUpdate)
            {
                allowUserTableCmd = "INSERT, UPDATE";
            }
            else if (uta == userTableAccess.InsertDelete)
            {
                allowUserTableCmd = "INSERT, DELETE";
            }
            else if (uta == userTableAccess.UpdateDelete)
            {
                allowUserTableCmd = "UPDATE, DELETE";
            }
            else if (uta == userTableAccess.InsertUpdateDelete)
            {
                allowUserTableCmd = "INSERT, UPDATE, DELETE";
            }

            SQLCMD.executeNonQuery("GRANT SELECT, " + allowUserTableCmd + " TO [" + accessUserId.Replace("]", "]]") + "]", sqlcb.ConnectionString, 50);

            return true;
        }
        #endregion

        /// <summary>
        /// Builds the data source string server[\instance][,port], treating a null port as empty.
        /// For "PC1", "SQLEXPRESS" and "1433" the result is "PC1\SQLEXPRESS,1433"; with a blank
        /// instance it is "PC1,1433". sqlInstance must not be null, because Trim is called on it.
        /// </summary>
        public static String SetSQLServerDataSource(String sqlServerName, String sqlInstance, String sqlPort)
        {
            if (sqlPort == null)
            {
                sqlPort = "";
            }

            String dataSource = sqlServerName + ((sqlInstance.Trim().Equals("")) ? ("") : ("\\" + sqlInstance));
            // The port is added only when it is non-blank and not already found anywhere inside
            // the data source, so a server named "SRV1433" with port "1433" stays "SRV1433".
            dataSource += (sqlPort.Trim().Equals("")) ? ("") : ((dataSource.Trim().Contains(sqlPort)) ? ("") : ("," + sqlPort));

            return dataSource;
        }

        #region Lock and Unlock Calleria Database
        /// <summary>
        /// Opens and returns a connection to master whose session hostname is WorkstationID,
        /// "DBMaintainOpen" by default. The caller owns this connection: while it stays open,
        /// sp_who2 shows that hostname, which checkDBLock looks for, and unLockDB ends it. The
        /// 5-second connect timeout makes an unreachable server fail quickly.
        /// </summary>
        public static SqlConnection LockDB(String sqlServerName, String sqlInstance, String sqlPort, String userId, String password, String WorkstationID = "DBMaintainOpen")
        {
            String dataSource = SetSQLServerDataSource(sqlServerName, sqlInstance, sqlPort);

            SqlConnectionStringBuilder sqlcb = new SqlConnectionStringBuilder();
            sqlcb.UserID = userId;
            sqlcb.Password = password;
            sqlcb.DataSource = dataSource;
            sqlcb.InitialCatalog = "master";
            sqlcb.ConnectTimeout = 5;
            sqlcb.WorkstationID = WorkstationID;

            SqlConnection connectSQLCon = SQLConnection.Open(sqlcb.ConnectionString);

            return connectSQLCon;
        }

        public static void unLockDB(SqlConnection connectSQLCon, String sqlServerName, String sqlInstance, String sqlPort, String userId, String password)
        {
            if (connectSQLCon == null)
            {
                return;
            }

            if (connectSQLCon.State != ConnectionState.Open)
            {
                return;
            }

            String spid = "";
            SqlCommand selectSPID = new SqlCommand();            
            selectSPID.CommandText = "select @@spid";
            selectSPID.CommandType = CommandType.Text;
            selectSPID.Connection = connectSQLCon;
            DataTable spidTable = new DataTable();
            // @@spid returns the server session ID of the held connection, for example 57, which
            // becomes the text "kill 57" below.
            spidTable.Load(selectSPID.ExecuteReader());
            selectSPID.Dispose();
            if (spidTable.Rows.Count > 0)
            {
                spid = spidTable.Rows[0][0].ToString();
            }
            spidTable.Dispose();

            // No row means there is no ID to kill, so nothing else is done and the held connection
            // is left open.
            if (spid.Equals(""))
            {
                return;
            }

            String dataSource = SetSQLServerDataSource(sqlServerName, sqlInstance, sqlPort);

            SqlConnectionStringBuilder sqlcb = new SqlConnectionStringBuilder();
            sqlcb.UserID = userId;
            sqlcb.Password = password;
            sqlcb.DataSource = dataSource;
            sqlcb.InitialCatalog = "master";
            sqlcb.ConnectTimeout = 5;
            sqlcb.WorkstationID = "VSTDBKill";

            // A separate connection is needed because SQL Server refuses a KILL aimed at the
            // session that issues it.
            SqlConnection sqlcon = SQLConnection.Open(sqlcb.ConnectionString);

            selectSPID = new SqlCommand();
            // Killing the session, rather than only closing the connection, matters because
            // ADO.NET pools connections by default. A closed pooled connection can keep its server
            // session, and with it the hostname that checkDBLock searches for.
            selectSPID.CommandText = "kill " + spid.ToString();
            selectSPID.CommandType = CommandType.Text;
            selectSPID.Connection = sqlcon;
            selectSPID.ExecuteNonQuery();
            selectSPID.Dispose();

            SQLConnection.Close(sqlcon);
            // The held connection is closed last. Its server session is already gone, so sp_who2
            // no longer reports it.
            SQLConnection.Close(connectSQLCon);
        }

        /// <summary>
        /// Returns the text that follows WorkstationID in the hostname of the first sp_who2 session
        /// whose hostname starts with it, trimmed. For hostname "DBMaintainOpenPC7" and the default
        /// prefix, the result is "PC7". It returns an empty string when no session matches or when
        /// anything fails, because errors are swallowed. Its own session is tagged "CHKDBM", so it
        /// matches itself only if that tag starts with the prefix.
        /// </summary>
        public static String checkDBLock(String sqlServerName, String sqlInstance, String sqlPort, String userId, String password, String WorkstationID = "DBMaintainOpen") 
        {
            SqlConnection connectSQLCon = null;
            String IPAddress = "";
            try
            {
                String dataSource = SetSQLServerDataSource(sqlServerName, sqlInstance, sqlPort);
                SqlConnectionStringBuilder sqlcb = new SqlConnectionStringBuilder();
                sqlcb.UserID = userId;
                sqlcb.Password = password;
                sqlcb.DataSource = dataSource;
                sqlcb.InitialCatalog = "master";
                sqlcb.ConnectTimeout = 5;
                sqlcb.WorkstationID = "CHKDBM";                
                
                connectSQLCon = SQLConnection.Open(sqlcb.ConnectionString);
                SqlCommand spwho2Cmd = new SqlCommand();
                DataTable spwho2Table = new DataTable();
                spwho2Cmd.CommandTimeout = 0;
                spwho2Cmd.CommandType = CommandType.StoredProcedure;
                spwho2Cmd.CommandText = "sp_who2";
                spwho2Cmd.Connection = connectSQLCon;
                spwho2Table.Load(spwho2Cmd.ExecuteReader());
                spwho2Cmd.Dispose();
                // The prefix is placed in a DataTable.Select LIKE filter with a trailing %, so any
                // session whose hostname begins with WorkstationID matches.
                DataRow[] userRows = spwho2Table.Select("hostname like('" + WorkstationID + "%')");

                if (userRows.Length > 0)
                {
                    // Replace removes every occurrence of the prefix, not only the leading one.
                    IPAddress = userRows[0]["hostname"].ToString().Replace(WorkstationID, "");
                }
            }
            catch
            {
            }
            finally
            {                                
                // The check connection is closed whether or not the query succeeded.
                SQLConnection.Close(connectSQLCon);
            }

            return IPAddress.Trim();
        }
        #endregion

        #region Check Database Edition From Backup File Size
        /// <summary>
        /// Throws when an Express Edition server would exceed its size cap for this database; for
        /// other editions it returns without checking. The cap and edition come from
        /// getSQLVersionInfo. The size comes from the backup file when that file exists and is
        /// non-empty, and otherwise from the current data file size of DatabaseNameForSizeCheck.
        /// Sizes are rounded up to whole gigabytes before the comparison.
        /// </summary>
        public static void checkDatabaseFileSizeVsEdition(String sqlServerName, String sqlInstance,
                                                          String userid, String password, String DatabaseBackupFileLocation, String DatabaseNameForSizeCheck)
        {
            try
            {
                string dataSource = sqlServerName;
                if (sqlInstance.Trim().Length > 0)
                {
                    dataSource = sqlServerName + "\\" + sqlInstance;
                }

                SqlConnectionStringBuilder sqlcb = new SqlConnectionStringBuilder();
                sqlcb.UserID = userid;
                sqlcb.Password = password;
                sqlcb.DataSource = dataSource;
                sqlcb.InitialCatalog = "master";
                sqlcb.ConnectTimeout = 50000;
                sqlcb.WorkstationID = "VSTDBMaintain-" + System.Environment.MachineName;

                SqlConnection connectSQLCon = SQLConnection.Open(sqlcb.ConnectionString);

                // getSQLVersionInfo swallows its own errors, so a failure there yields an empty
                // table; Rows[0] then throws, and the outer catch rethrows it.
                DataTable sqlVersionInfoTable = getSQLVersionInfo(sqlServerName, sqlInstance, userid, password);

                DataRow sqlVersionRow = sqlVersionInfoTable.Rows[0];

                Int64 expressEditionSizeGBMax = Convert.ToInt64(sqlVersionRow["ExpressEditionGB"].ToString());
                String sqlEdition = sqlVersionRow["edition"].ToString();

                // The edition must equal "Express Edition" exactly after trimming; any other text
                // skips the whole size check.
                if (sqlEdition.Trim().Equals("Express Edition"))
                {
                    double databaseSize = 0;
                    // A missing backup file leaves databaseSize at 0, which selects the
                    // database-size branch below. An existing but empty file does the same.
                    FileInfo fiDataBaseBackupFile = (File.Exists(DatabaseBackupFileLocation)) ? (new FileInfo(DatabaseBackupFileLocation)) : (null);

                    if (fiDataBaseBackupFile != null)
                    {
                        databaseSize = fiDataBaseBackupFile.Length;
                    }

                    double datasValue = 0;
                    String errMsg = "";

                    // Without a usable backup file, the live database size is used, and that needs
                    // a database name.
                    if (databaseSize.Equals(0))
                    {
                        if (DatabaseNameForSizeCheck.Trim().Equals(""))
                        {
                            throw new Exception("Database name empty.");
                        }

                        DataTable databaseSizeInfoTable = getSQLDatabaseSizeInfo(sqlServerName, sqlInstance, userid, password);
                        // Picks the rows of getSQLDatabaseSizeInfo for that database's data files.
                        // Only the first row's SizeMB is used, and when no row matches, [0]
                        // throws.
                        DataRow[] varthaganSqlRows = databaseSizeInfoTable.Select("FileType='Data File' and DatabaseName='" + DatabaseNameForSizeCheck + "'", "");
                        
                        databaseSize = Convert.ToDouble(varthaganSqlRows[0]["SizeMB"].ToString());
                        // Megabytes are converted to gigabytes and rounded up. For example, 10,300
                        // MB / 1024 = 10.06, whose ceiling is 11; that exceeds a 10 GB cap and
                        // throws.
                        datasValue = Math.Ceiling(databaseSize / 1024);
                        errMsg = sqlEdition + " is maximum " + expressEditionSizeGBMax
                                                        + " GB allowed. Your database size is " + datasValue + " GB. "
                                                        + "Please upgrade sql edtion. Otherwise you have faced performance issue and unable to apply calleria service pack.";
                    }
                    else
                    {
                        // Bytes are converted to gigabytes and rounded up. An 11,811,160,064-byte
                        // file is exactly 11 GB and exceeds a 10 GB cap, while a 5 GB file passes.
                        datasValue = Math.Ceiling((double)databaseSize / 1024 / 1024 / 1024);
                        errMsg = sqlEdition + " is maximum " + expressEditionSizeGBMax
                                                        + " GB allowed. Your backup file size is " + datasValue + " GB. "
                                                        + "Please upgrade sql edtion. Otherwise unable to restore the database.";
                    }

                    // The cap comes from the ExpressEditionGB column. A server version that
                    // getSQLVersionInfo does not recognise gives a cap of 0, so any non-zero size
                    // then throws.
                    if (expressEditionSizeGBMax < datasValue)
                    {
                        throw new Exception(errMsg);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns one row per database file on the server, from sys.dm_io_virtual_file_stats
        /// joined to sys.master_files. Each row has the database name, logical name, file type,
        /// physical path and on-disk size in KB, MB and GB. ROWS files are labelled "Data File" and
        /// LOG files "Log File"; other types keep their type_desc. Errors are swallowed, which
        /// returns an empty or partly filled table.
        /// </summary>
        public static DataTable getSQLDatabaseSizeInfo(String sqlServerName, String sqlInstance, String userid, String password)
        {
            SqlConnection connectSQLCon = null;
            DataTable databaseSizeInfoTable = new DataTable();

            try
            {
                string dataSource = sqlServerName;
                if (sqlInstance.Trim().Length > 0)
                {
                    dataSource = sqlServerName + "\\" + sqlInstance;
                }

                SqlConnectionStringBuilder sqlcb = new SqlConnectionStringBuilder();
                sqlcb.UserID = userid;
                sqlcb.Password = password;
                sqlcb.DataSource = dataSource;
                sqlcb.InitialCatalog = "master";
                sqlcb.ConnectTimeout = 50000;
                sqlcb.WorkstationID = "VSTDBMaintain-" + System.Environment.MachineName;

                connectSQLCon = SQLConnection.Open(sqlcb.ConnectionString);
                SqlCommand spwho2Cmd = new SqlCommand();
                spwho2Cmd.CommandTimeout = 0;
                spwho2Cmd.CommandType = CommandType.Text;
                // Passing NULL, NULL to the function covers every database and file. The sizes use
                // integer division on size_on_disk_bytes, so they are truncated: 1,572,864 bytes
                // gives SizeKB 1536, SizeMB 1 and SizeGB 0.
                spwho2Cmd.CommandText = "select  DB_NAME(mf.database_id) AS DatabaseName, name AS LogicalName, "
                    + "CASE WHEN type_desc = 'LOG' THEN 'Log File' WHEN type_desc = 'ROWS' THEN 'Data File' ELSE type_desc END as FileType, "
                    + "mf.physical_name AS PhysicalName, (size_on_disk_bytes/ 1024) AS SizeKB, (size_on_disk_bytes/ 1024 / 1024) AS SizeMB, "
                    + "(size_on_disk_bytes/ 1024 / 1024 / 1024) AS SizeGB "
                    + "from sys.dm_io_virtual_file_stats(NULL, NULL) AS divfs JOIN sys.master_files AS mf ON mf.database_id = divfs.database_id AND mf.file_id = "
                    + "divfs.file_id ORDER BY DB_NAME(mf.database_id)";
                spwho2Cmd.Connection = connectSQLCon;
                databaseSizeInfoTable.Load(spwho2Cmd.ExecuteReader());
                spwho2Cmd.Dispose();
            }
            catch
            {
            }
            finally
            {
                SQLConnection.Close(connectSQLCon);
            }

            return databaseSizeInfoTable;
        }

        /// <summary>
        /// Returns the server build, level and edition from SERVERPROPERTY, plus the derived
        /// columns baseversion, version, compatibilitylevel, ExpressEditionGB and
        /// sqlconfigurationmanagerfile. checkDatabaseFileSizeVsEdition relies on the edition and
        /// ExpressEditionGB values. Errors are swallowed, so callers may receive an empty table or
        /// one whose derived values are not filled.
        /// </summary>
        public static DataTable getSQLVersionInfo(String sqlServerName, String sqlInstance, String userid, String password)
        {
            SqlConnection connectSQLCon = null;
            DataTable SQLVersionInfo = new DataTable();

            try
            {
                string dataSource = sqlServerName;
                if (sqlInstance.Trim().Length > 0)
                {
                    dataSource = sqlServerName + "\\" + sqlInstance;
                }

                SqlConnectionStringBuilder sqlcb = new SqlConnectionStringBuilder();
                sqlcb.UserID = userid;
                sqlcb.Password = password;
                sqlcb.DataSource = dataSource;
                sqlcb.InitialCatalog = "master";
                sqlcb.ConnectTimeout = 50000;
                sqlcb.WorkstationID = "VSTDBMaintain-" + System.Environment.MachineName;

                connectSQLCon = SQLConnection.Open(sqlcb.ConnectionString);
                SqlCommand spwho2Cmd = new SqlCommand();
                spwho2Cmd.CommandTimeout = 0;
                spwho2Cmd.CommandType = CommandType.Text;
                spwho2Cmd.CommandText = "select serverproperty('productversion') as buildversion, "
                    + "serverproperty('productlevel') as level, serverproperty('edition') as edition";
                spwho2Cmd.Connection = connectSQLCon;
                SQLVersionInfo.Load(spwho2Cmd.ExecuteReader());
                spwho2Cmd.Dispose();

                foreach (DataColumn dc in SQLVersionInfo.Columns)
                {
                    dc.ReadOnly = false;
                }

                // Five derived columns are appended. baseversion, version, compatibilitylevel and
                // ExpressEditionGB are Int32, and the configuration path is a string.
                DataColumn dc1 = new DataColumn();
                dc1.ColumnName = "baseversion";
                dc1.DataType = typeof(Int32);
                SQLVersionInfo.Columns.Add(dc1);
                dc1 = new DataColumn();
                dc1.ColumnName = "version";
                dc1.DataType = typeof(Int32);
                SQLVersionInfo.Columns.Add(dc1);
                dc1 = new DataColumn();
                dc1.ColumnName = "compatibilitylevel";
                dc1.DataType = typeof(Int32);
                SQLVersionInfo.Columns.Add(dc1);
                dc1 = new DataColumn();
                dc1.ColumnName = "ExpressEditionGB";
                dc1.DataType = typeof(Int32);
                SQLVersionInfo.Columns.Add(dc1);
                dc1 = new DataColumn();
                dc1.ColumnName = "sqlconfigurationmanagerfile";
                dc1.DataType = typeof(String);
                SQLVersionInfo.Columns.Add(dc1);

                foreach (DataRow dr in SQLVersionInfo.Rows)
                {
                    String mainVersion = dr["buildversion"].ToString();
                    // The major version is the text before the first dot of productversion, and
                    // the compatibility level is ten times that. For example, "12.0.2000.8" gives
                    // 12 and 120, which map below to version 2014, a 10 GB Express cap and
                    // "SQLServerManager12.msc".
                    int mainVersionInt = Convert.ToInt32(mainVersion.Substring(0, mainVersion.IndexOf(".", 0, mainVersion.Length)));
                    int compatibilityLevel = mainVersionInt * 10;
                    dr["baseversion"] = mainVersionInt;
                    dr["compatibilitylevel"] = compatibilityLevel;

                    int expressEdtionGBMax = 0;
                    int version = 0;

                    // The snap-in path starts as the system directory plus "SQLServerManager".
                    // Levels 100 to 140 append the matching "NN.msc", while levels 80 and 90
                    // append nothing.
                    String configurationFileName = systemAPI.GetSystemDirectory() + @"\SQLServerManager";

                    // Levels outside 80 to 140, such as 150, leave version and the Express cap at
                    // 0 and leave the path without a suffix.
                    if (compatibilityLevel.Equals(80))
                    {
                        version = 2000;
                        expressEdtionGBMax = 2;
                        configurationFileName = configurationFileName + "";
                    }
                    else if (compatibilityLevel.Equals(90))
                    {
                        version = 2005;
                        expressEdtionGBMax = 4;
                        configurationFileName = configurationFileName + "";
                    }
                    else if (compatibilityLevel.Equals(100))
                    {
                        version = 2008;
                        expressEdtionGBMax = 10;
                        configurationFileName = configurationFileName + @"10.msc";
                    }
                    else if (compatibilityLevel.Equals(110))
                    {
                        version = 2012;
                        expressEdtionGBMax = 10;
                        configurationFileName = configurationFileName + @"11.msc";
                    }
                    else if (compatibilityLevel.Equals(120))
                    {
                        version = 2014;
                        expressEdtionGBMax = 10;
                        configurationFileName = configurationFileName + @"12.msc";
                    }
                    else if (compatibilityLevel.Equals(130))
                    {
                        version = 2016;
                        expressEdtionGBMax = 10;
                        configurationFileName = configurationFileName + @"13.msc";
                    }
                    else if (compatibilityLevel.Equals(140))
                    {
                        version = 2017;
                        expressEdtionGBMax = 10;
                        configurationFileName = configurationFileName + @"14.msc";
                    }

                    dr["version"] = version;
                    dr["ExpressEditionGB"] = expressEdtionGBMax;
                    dr["sqlconfigurationmanagerfile"] = configurationFileName;
                }

                // AcceptChanges marks the filled rows as unchanged, so the table reports no
                // pending edits.
                SQLVersionInfo.AcceptChanges();
            }
            catch
            {
            }
            finally
            {
                SQLConnection.Close(connectSQLCon);                
            }

            return SQLVersionInfo;
        }
        #endregion

        /// <summary>
        /// Returns the SQL Server release year, taken from the major number of
        /// SqlConnection.ServerVersion. Note that the argument order puts password before userid.
        /// Majors 8 to 13 map to 2000 to 2016. Any other major is returned as it is, so 14 stays
        /// 14. Errors propagate, and the connection is closed in every case.
        /// </summary>
        public static Int32 Version(String serverName, String databaseName, String password, String userid)
        {
            Int32 version = 0;
            SqlConnection sqlcon = null;

            try
            {
                SqlConnectionStringBuilder sqlcb = new SqlConnectionStringBuilder();
                sqlcb.UserID = userid;
                sqlcb.Password = password;
                sqlcb.DataSource = serverName;
                sqlcb.InitialCatalog = databaseName;
                sqlcb.WorkstationID = "VSTDBMaintain-" + System.Environment.MachineName;

                sqlcon = SQLConnection.Open(sqlcb.ConnectionString);

                String versionString = sqlcon.ServerVersion;

                // ServerVersion has the form "13.00.4001", so the first dot-separated part parses
                // to 13, which the switch maps to 2016.
                String[] servierInfo = versionString.Split(new String[] { "." }, StringSplitOptions.None);

                Int32 versionMain = Int32.Parse(servierInfo[0]);

                switch (versionMain)
                {
                    case 8:
                        version = 2000;
                        break;
                    case 9:
                        version = 2005;
                        break;
                    case 10:
                        version = 2008;
                        break;
                    case 11:
                        version = 2012;
                        break;
                    case 12:
                        version = 2014;
                        break;
                    case 13:
                        version = 2016;
                        break;
                    // An unlisted major returns the raw number, which NormalTakeBackup and Backup
                    // then put into the file name, such as "daily_14.bak".
                    default:
                        version = versionMain;
                        break;
                }

                return version;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                SQLConnection.Close(sqlcon);
            }
        }

        #region Attache - Detache Database

        /// <summary>
        /// Copies an MDF/LDF pair into WithMoveLocation and attaches the copies as
        /// AttachDatabaseName. The Windows service named "MSSQL$" plus the instance is stopped for
        /// the copy and started again. CREATE DATABASE ... FOR ATTACH then runs on master. Existing
        /// files with the same names in the target folder are deleted first. Errors are rethrown,
        /// and the connection is closed in finally.
        /// </summary>
        public static void AttacheDatabaseWithMove(String sqlServerName, String sqlInstance, String userId, String password, String AttachDatabaseName,
                                                         String AttachMDFFileName, String AttachLDFFileName, String WithMoveLocation,
                                                         String WorkstationID = "VSTDBMaintain-")
        {
            SqlConnection sqlcon = null;

            try
            {
                String dataSource = sqlServerName;

                if (!Directory.Exists(WithMoveLocation))
                {
                    Directory.CreateDirectory(WithMoveLocation);
                }

                // Only the file names are kept from the sources, so "E:\in\db.mdf" with target
                // "D:\Data" becomes "D:\Data\db.mdf".
                String WithMoveMDFFileName = WithMoveLocation + @"\" + new FileInfo(AttachMDFFileName).Name;
                String WithMoveLDFFileName = WithMoveLocation + @"\" + new FileInfo(AttachLDFFileName).Name;

                // The copy happens while the service is stopped, so files that an attached
                // database holds open are released for copying.
                SYSBatFileExecute.WindowsService("MSSQL$" + sqlInstance, systemAPI.serviceAction.stop);

                if (File.Exists(WithMoveMDFFileName))
                {
                    File.Delete(WithMoveMDFFileName);
                }

                if (File.Exists(WithMoveLDFFileName))
                {
                    File.Delete(WithMoveLDFFileName);
                }

                File.Copy(AttachMDFFileName, WithMoveMDFFileName, true);
                File.Copy(AttachLDFFileName, WithMoveLDFFileName, true);

                // The service is started again before connecting. If a copy above throws, this
                // start call is not reached.
                SYSBatFileExecute.WindowsService("MSSQL$" + sqlInstance, systemAPI.serviceAction.start);

                if (sqlInstance.Trim().Length > 0)
                {
                    dataSource = sqlServerName + "\\" + sqlInstance;
                }

                SqlConnectionStringBuilder sqlcb = new SqlConnectionStringBuilder();
                sqlcb.UserID = userId;
                sqlcb.Password = password;
                sqlcb.DataSource = dataSource;
                sqlcb.InitialCatalog = "master";
                sqlcb.ConnectTimeout = 50000;
                sqlcb.WorkstationID = ((WorkstationID.Equals("VSTDBMaintain-")) ? (WorkstationID + System.Environment.MachineName) : (WorkstationID));

                sqlcon = SQLConnection.Open(sqlcb.ConnectionString);

                // The attach names both copies explicitly. The database name has ] doubled, and
                // the paths have their quotes doubled.
                SqlCommand AttacheWithMoveCommand = new SqlCommand("create database [" + AttachDatabaseName.Replace("]", "]]") + "] on ( filename = N'" + WithMoveMDFFileName.Replace("'", "''") + "'), ( filename = N'" 
                                                                      + WithMoveLDFFileName.Replace("'", "''") + "') for attach", sqlcon);
                AttacheWithMoveCommand.CommandTimeout = 0;
                AttacheWithMoveCommand.ExecuteNonQuery();
                AttacheWithMoveCommand.Dispose();

                SQLConnection.Close(sqlcon);
                sqlcb.Clear();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                SQLConnection.Close(sqlcon);
            }
        }

        /// <summary>
        /// Attaches an MDF/LDF pair as AttachDatabaseName in place, without copying. If a database
        /// with that name already exists, it is detached first with sp_detach_db, so its files stay
        /// on disk. Each step opens its own connection. Errors are rethrown.
        /// </summary>
        public static void AttacheDatabase(String sqlServerName, String sqlInstance, String userId, String password, String AttachDatabaseName,
                                                         String AttachMDFFileName, String AttachLDFFileName, String WorkstationID = "VSTDBMaintain-")
        {
            SqlConnection sqlcon = null;

            try
            {
                string dataSource = sqlServerName;

                if (sqlInstance.Trim().Length > 0)
                {
                    dataSource = sqlServerName + "\\" + sqlInstance;
                }

                SqlConnectionStringBuilder sqlcb = new SqlConnectionStringBuilder();
                sqlcb.UserID = userId;
                sqlcb.Password = password;
                sqlcb.DataSource = dataSource;
                sqlcb.InitialCatalog = "master";
                sqlcb.ConnectTimeout = 50000;
                sqlcb.WorkstationID = ((WorkstationID.Equals("VSTDBMaintain-")) ? (WorkstationID + System.Environment.MachineName) : (WorkstationID));

                sqlcon = SQLConnection.Open(sqlcb.ConnectionString);

                SqlCommand attachVerifyCommand = new SqlCommand("select name from sys.databases where name='" + AttachDatabaseName.Replace("'", "''") + "'", sqlcon);
                DataTable attachVerifyTable = new DataTable();
                attachVerifyTable.Load(attachVerifyCommand.ExecuteReader());
                attachVerifyCommand.Dispose();
                SQLConnection.Close(sqlcon);

                // The detach runs only when the name was found. sp_detach_db fails while other
                // sessions use that database, and that error is rethrown.
                if (attachVerifyTable.Rows.Count > 0)
                {
                    sqlcon = SQLConnection.Open(sqlcb.ConnectionString);
                    attachVerifyCommand = new SqlCommand();
                    attachVerifyCommand.Connection = sqlcon;
                    attachVerifyCommand.CommandType = CommandType.Text;
                    attachVerifyCommand.CommandText = "EXEC sp_detach_db @dbname = N'" + AttachDatabaseName.Replace("'", "''") + "'";
                    attachVerifyCommand.ExecuteNonQuery();
                    attachVerifyCommand.Dispose();
                    SQLConnection.Close(sqlcon);
                }

                attachVerifyTable.Dispose();

                sqlcon = SQLConnection.Open(sqlcb.ConnectionString);

                SqlCommand AttacheCommand = new SqlCommand("create database [" + AttachDatabaseName.Replace("]", "]]") + "] on ( filename = N'" + AttachMDFFileName.Replace("'", "''") + "'), ( filename = N'"
                                                                      + AttachLDFFileName.Replace("'", "''") + "') for attach", sqlcon);
                AttacheCommand.CommandTimeout = 0;
                AttacheCommand.ExecuteNonQuery();
                AttacheCommand.Dispose();

                SQLConnection.Close(sqlcon);
                sqlcb.Clear();

            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                SQLConnection.Close(sqlcon);
            }
        }

        #region Old Detach Database

        /// <summary>
        /// Removes DetachDatabaseName from the instance after restarting its Windows service. If
        /// the database exists, SQLDatabaseStatus.check chooses the command: a non-empty result
        /// drops the database, and an empty one detaches it and keeps its files. Nothing happens
        /// when the name is not found.
        /// </summary>
        public static void DetachDatabase(String sqlServerName, String sqlInstance, String userId, String password, String DetachDatabaseName,
                                                         String WorkstationID = "VSTDBMaintain-")
        {
            Boolean exceptionPermission = false;
            SqlConnection sqlcon = null;

            try
            {
                string dataSource = sqlServerName;

                if (sqlInstance.Trim().Length > 0)
                {
                    dataSource = sqlServerName + "\\" + sqlInstance;
                }

                // Restarting the service named "mssql$" plus the instance ends every open session
                // before the detach or drop.
                systemAPI.RestartWindowsService("mssql$" + sqlInstance);

                SqlConnectionStringBuilder sqlcb = new SqlConnectionStringBuilder();
                sqlcb.UserID = userId;
                sqlcb.Password = password;
                sqlcb.DataSource = dataSource;
                sqlcb.InitialCatalog = "master";
                sqlcb.ConnectTimeout = 50000;
                sqlcb.WorkstationID = ((WorkstationID.Equals("VSTDBMaintain-")) ? (WorkstationID + System.Environment.MachineName) : (WorkstationID));

                sqlcon = SQLConnection.Open(sqlcb.ConnectionString);
                // This flag is set once the connection opens. Failures before it, such as a failed
                // restart or login, are swallowed silently, while failures after it are rethrown.
                exceptionPermission = true;                

                SqlCommand attachVerifyCommand = new SqlCommand("select name from sys.databases where name='" + DetachDatabaseName.Replace("'", "''") + "'", sqlcon);
                DataTable attachVerifyTable = new DataTable();
                attachVerifyTable.Load(attachVerifyCommand.ExecuteReader());
                attachVerifyCommand.Dispose();
                SQLConnection.Close(sqlcon);

                if (attachVerifyTable.Rows.Count > 0)
                {
                    DataTable databaseStatusInfoTable = SQLDatabaseStatus.check(sqlServerName, sqlInstance, "", userId, password, DetachDatabaseName, WorkstationID);
                    sqlcon = SQLConnection.Open(sqlcb.ConnectionString);
                    attachVerifyCommand = new SqlCommand();
                    attachVerifyCommand.Connection = sqlcon;
                    attachVerifyCommand.CommandType = CommandType.Text;

                    if (databaseStatusInfoTable.Rows.Count > 0)
                    {
                        // DROP DATABASE removes the database and, when the database is online, its
                        // files too; sp_detach_db below keeps the files on disk.
                        attachVerifyCommand.CommandText = "drop database [" + DetachDatabaseName.Replace("]", "]]") + "]";
                    }
                    else
                    {
                        attachVerifyCommand.CommandText = "EXEC sp_detach_db @dbname = N'" + DetachDatabaseName.Replace("'", "''") + "'";
                    }

                    attachVerifyCommand.ExecuteNonQuery();
                    attachVerifyCommand.Dispose();
                    SQLConnection.Close(sqlcon);
                }

                attachVerifyTable.Dispose();
            }
            catch (Exception ex)
            {
                if (exceptionPermission)
                {
                    throw ex;
                }
            }
            finally
            {
                SQLConnection.Close(sqlcon);
            }
        }

        #endregion
        #endregion

        #region Restore Database From Physical Backup File (.bak)

        /// <summary>
        /// Restores databaseName from a .bak file without relocating its files. It finds the folder
        /// of the existing database's primary data file, copies the backup into that folder's
        /// BackupTemp subfolder, and restores from the copy with REPLACE. Without MOVE clauses,
        /// RESTORE writes the files to the paths stored in the backup. Errors are rethrown.
        /// </summary>
        public static void RestoreDatabase(String sqlServerName, String sqlInstance, String sqlPort, String userId, String password, String databaseName,
                                               String backupFileNameWithLocation, String WorkstationID = "VSTDBMaintain-")
        {
            SqlConnection sqlcon = null;

            try
            {
                // This lookup does not use sqlPort. When databaseName does not exist, the folder
                // is empty and the staging path becomes "\BackupTemp", at the root of the current
                // drive.
                String physicalFolderName = getPhysicalFolderName(sqlServerName, sqlInstance, userId, password, databaseName, WorkstationID);

                backupFileNameWithLocation = createSQLBackupTempFolder(backupFileNameWithLocation, physicalFolderName);

                String dataSource = SetSQLServerDataSource(sqlServerName, sqlInstance, sqlPort);

                SqlConnectionStringBuilder sqlcb = new SqlConnectionStringBuilder();
                sqlcb.UserID = userId;
                sqlcb.Password = password;
                sqlcb.DataSource = dataSource;
                sqlcb.InitialCatalog = "master";
                sqlcb.ConnectTimeout = 50000;
                sqlcb.WorkstationID = ((WorkstationID.Equals("VSTDBMaintain-")) ? (WorkstationID + System.Environment.MachineName) : (WorkstationID));

                sqlcon = SQLConnection.Open(sqlcb.ConnectionString);

                // FILE = 1 restores the first backup set in the file, REPLACE overwrites an
                // existing database with that name, and STATS = 10 reports progress every 10
                // percent.
                SqlCommand restoreComamnd = new SqlCommand("restore database [" + databaseName.Replace("]", "]]") + "] from disk=N'" + backupFileNameWithLocation.Replace("'", "''") + "' WITH  FILE = 1,  NOUNLOAD,  REPLACE,  STATS = 10", sqlcon);

                restoreComamnd.CommandTimeout = 0;
                restoreComamnd.ExecuteNonQuery();
                restoreComamnd.Dispose();

                sqlcon.Close();
                sqlcb.Clear();

            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                SQLConnection.Close(sqlcon);
            }
        }

        /// <summary>
        /// Swaps new MDF/LDF files in for an existing database at file level. It reads the current
        /// data and log paths and stops the Windows service sqlServiceName. It copies the current
        /// files into a PFRBackupDB folder next to the data file, overwrites them with the sources,
        /// and starts the service again. Both sources must exist, or it throws before touching
        /// anything.
        /// </summary>
        public static void DatabasePhysicalFileReplace(String sqlServerName, String sqlInstance, String userId, String password, String databaseName,
                                                        String sourceMDFNameWithPath, String sourceLDFNameWithPath, String sqlServiceName,
                                                        String WorkstationID = "VSTDBMaintain-")
        {
            try
            {
                if (!File.Exists(sourceMDFNameWithPath))
                {
                    throw new Exception("File not found " + sourceMDFNameWithPath);
                }

                if (!File.Exists(sourceLDFNameWithPath))
                {
                    throw new Exception("File not found " + sourceLDFNameWithPath);
                }

                string dataSource = sqlServerName;
                if (sqlInstance.Trim().Length > 0)
                {
                    dataSource = sqlServerName + "\\" + sqlInstance;
                }

                SqlConnectionStringBuilder sqlcb = new SqlConnectionStringBuilder();
                sqlcb.UserID = userId;
                sqlcb.Password = password;
                sqlcb.DataSource = dataSource;
                sqlcb.InitialCatalog = databaseName;
                sqlcb.ConnectTimeout = 50000;
                sqlcb.WorkstationID = ((WorkstationID.Equals("VSTDBMaintain-")) ? (WorkstationID + System.Environment.MachineName) : (WorkstationID));

                // The first row of sys.database_files is taken as the data file and the second as
                // the log. The query has no ORDER BY, so this expects exactly those two files to
                // come first.
                DataView selectFileNamesCmd = SQLDV.DataView("select name, physical_name from sys.database_files", sqlcb.ConnectionString, 5000);

                String datFile = selectFileNamesCmd[0]["physical_name"].ToString();
                String logFile = selectFileNamesCmd[1]["physical_name"].ToString();

                // The service is stopped before any copy because the server holds an attached
                // database's files open. If a copy below throws, the start call is not reached and
                // the service stays stopped.
                systemAPI.WindowsService(sqlServiceName, systemAPI.serviceAction.stop);

                String physicalDatabaseBackupDirectory = new FileInfo(datFile).DirectoryName + @"\PFRBackupDB";

                if (!Directory.Exists(physicalDatabaseBackupDirectory))
                {
                    Directory.CreateDirectory(physicalDatabaseBackupDirectory);
                }

                // The whole loop sits in one try, so the first file that cannot be deleted ends
                // the cleanup silently. The copies below overwrite files with the same names
                // regardless.
                try
                {
                    DirectoryInfo physicalDatabaseBackupDirectoryInfo = new DirectoryInfo(physicalDatabaseBackupDirectory);

                    foreach (FileInfo fi in physicalDatabaseBackupDirectoryInfo.GetFiles())
                    {
                        fi.Delete();
                    }
                }
                catch
                {
                }

                String datBackupFile = physicalDatabaseBackupDirectory + @"\" + new FileInfo(datFile).Name;
                File.Copy(datFile, datBackupFile, true);

                String logBackupFile = physicalDatabaseBackupDirectory + @"\" + new FileInfo(logFile).Name;
                File.Copy(logFile, logBackupFile, true);

                File.Copy(sourceMDFNameWithPath, datFile, true);
                File.Copy(sourceLDFNameWithPath, logFile, true);
                systemAPI.WindowsService(sqlServiceName, systemAPI.serviceAction.start);
                sqlcb.Clear();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Stages a backup file for a restore. It creates DatabaseFolderName\BackupTemp, empties
        /// it, copies the backup in under its own name and returns the new path. For "E:\in\db.bak"
        /// and "D:\Data" the result is "D:\Data\BackupTemp\db.bak". Any failure is rethrown as a
        /// new exception whose message adds the ExceptionTrace text.
        /// </summary>
        public static String createSQLBackupTempFolder(String backupFileNameWithLocation, String DatabaseFolderName)
        {
            FileInfo fiBackupFile = new FileInfo(backupFileNameWithLocation);
            String DatabaseFolderBackup = DatabaseFolderName + @"\BackupTemp";

            try
            {
                if (!Directory.Exists(DatabaseFolderBackup))
                {
                    Directory.CreateDirectory(DatabaseFolderBackup);
                }
                
                // Every file already in BackupTemp is deleted, so only one staged backup exists
                // there at a time.
                foreach (FileInfo fi in new DirectoryInfo(DatabaseFolderBackup).GetFiles())
                {
                    fi.Delete();
                }

                DatabaseFolderBackup = DatabaseFolderBackup + @"\" + fiBackupFile.Name;
                File.Copy(backupFileNameWithLocation, DatabaseFolderBackup, true);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + System.Environment.NewLine + ExceptionTrace.Trace(ex));
            }
            return DatabaseFolderBackup;
        }

        /// <summary>
        /// Restores databaseName through SMO, relocating its files to MDFLDFSaveLocation under the
        /// given MDF and LDF names. Without the SMO assemblies it falls back to the plain overload,
        /// which does not use the logical names or the target location. Otherwise it stages the
        /// backup and drops the current database and its files. It then restores with
        /// RelocateFiles, verifies the backup set, and resets the compatibility level to the
        /// server's own. Errors are rethrown.
        /// </summary>
        public static void RestoreDatabase(String sqlServerName, String sqlInstance, String sqlPort, String userId, String password, String databaseName,
                                                String backupFileNameWithLocation, String logicalMDFName, String logicalLDFName, String MDFLDFSaveLocation,
                                                String MDFFileName, String LDFFileName, String WorkstationID = "VSTDBMaintain-")
        {
            try
            {
                if (!CheckSQL2008SMOFiles())
                {
                    RestoreDatabase(sqlServerName, sqlInstance, sqlPort, userId, password, databaseName, backupFileNameWithLocation, WorkstationID);
                    return;
                }

                String dataSource = SetSQLServerDataSource(sqlServerName, sqlInstance, sqlPort);

                if (!Directory.Exists(MDFLDFSaveLocation))
                {
                    Directory.CreateDirectory(MDFLDFSaveLocation);
                }

                // The backup is staged in MDFLDFSaveLocation\BackupTemp, next to where the data
                // files will go.
                backupFileNameWithLocation = createSQLBackupTempFolder(backupFileNameWithLocation, MDFLDFSaveLocation);

                SqlConnectionStringBuilder sqlcb = new SqlConnectionStringBuilder();
                sqlcb.UserID = userId;
                sqlcb.Password = password;
                sqlcb.DataSource = dataSource;
                sqlcb.InitialCatalog = "master";
                sqlcb.ConnectTimeout = 500000;
                sqlcb.WorkstationID = ((WorkstationID.Equals("VSTDBMaintain-")) ? (WorkstationID + System.Environment.MachineName) : (WorkstationID));

                SqlConnection sqlcon = SQLConnection.Open(sqlcb.ConnectionString);

                // The drop runs before the restore and removes the database and any files with the
                // target names. This call does not pass WorkstationID, so it uses the default tag.
                dropDatabase(sqlServerName, sqlInstance, sqlPort, userId, password, databaseName, MDFLDFSaveLocation, MDFFileName, LDFFileName);

                Microsoft.SqlServer.Management.Common.ServerConnection serverConnection = new Microsoft.SqlServer.Management.Common.ServerConnection(dataSource, userId, password);
                serverConnection.ConnectTimeout = 500000;
                serverConnection.StatementTimeout = 240; //seconds
                Microsoft.SqlServer.Management.Smo.Server sqlServer = new Microsoft.SqlServer.Management.Smo.Server(serverConnection);

                // The compatibility level comes from SMO's Server.Version; for example, 13.0.x
                // gives "130".
                String compatibilityLevel = getCompatibilityLevel(sqlServer.Version.ToString());

                Microsoft.SqlServer.Management.Smo.Restore sqlRestore = new Microsoft.SqlServer.Management.Smo.Restore();
                sqlRestore.Database = databaseName;
                sqlRestore.Action = Microsoft.SqlServer.Management.Smo.RestoreActionType.Database;
                sqlRestore.Devices.AddDevice(backupFileNameWithLocation, Microsoft.SqlServer.Management.Smo.DeviceType.File);
                // Each RelocateFile maps a logical file name in the backup to a new physical path,
                // like RESTORE's MOVE clause, for example logical "calleria" to
                // "D:\Data\calleria.mdf".
                sqlRestore.RelocateFiles.Add(new Microsoft.SqlServer.Management.Smo.RelocateFile(logicalMDFName, MDFLDFSaveLocation + @"\" + MDFFileName));
                sqlRestore.RelocateFiles.Add(new Microsoft.SqlServer.Management.Smo.RelocateFile(logicalLDFName, MDFLDFSaveLocation + @"\" + LDFFileName));
                sqlRestore.SqlRestore(sqlServer);

                // SqlVerify checks the backup set in the staged file. Only a true result goes on
                // to the compatibility change; otherwise the method throws after the restore has
                // already run.
                Boolean sqlVerify = sqlRestore.SqlVerify(sqlServer);

                if (sqlVerify)
                {
                    // After a one-second pause, the database is switched to single user, its
                    // compatibility level is set, and it is switched back to multi user. Each step
                    // runs through SQLCMD on master.
                    System.Threading.Thread.Sleep(1000);
                    SQLCMD.executeNonQuery("ALTER DATABASE [" + databaseName.Replace("]", "]]") + "] SET SINGLE_USER", sqlcb.ConnectionString, 50000);
                    SQLCMD.executeNonQuery("ALTER DATABASE [" + databaseName.Replace("]", "]]") + "] SET COMPATIBILITY_LEVEL = " + compatibilityLevel, sqlcb.ConnectionString, 50000);
                    SQLCMD.executeNonQuery("ALTER DATABASE [" + databaseName.Replace("]", "]]") + "] SET MULTI_USER", sqlcb.ConnectionString, 50000);
                    sqlcb.Clear();
                }
                else
                {
                    sqlcb.Clear();
                    throw new Exception("Restore Database Failed. Return SqlVerify is False");
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// T-SQL counterpart of the SMO restore. It stages the backup in
        /// MDFLDFSaveLocation\BackupTemp and drops the existing database and its files. It then
        /// restores with MOVE clauses that place logical WithMoveMDFName and WithMoveLDFName at the
        /// given file names. Finally it sets single user, the server's compatibility level and
        /// multi user. Failures are rethrown with the ExceptionTrace text appended to the message.
        /// </summary>
        public static void RestoreDatabaseWithMove(String sqlServerName, String sqlInstance, String sqlPort, String userId, String password, String databaseName,
                                                        String backupFileNameWithLocation, String WithMoveMDFName, String MDFFileName, String WithMoveLDFName, String LDFFileName, String MDFLDFSaveLocation,
                                                        String WorkstationID = "VSTDBMaintain-")
        {
            try
            {
                String dataSource = SetSQLServerDataSource(sqlServerName, sqlInstance, sqlPort);

                if (!Directory.Exists(MDFLDFSaveLocation))
                {
                    Directory.CreateDirectory(MDFLDFSaveLocation);
                }

                backupFileNameWithLocation = createSQLBackupTempFolder(backupFileNameWithLocation, MDFLDFSaveLocation);

                SqlConnectionStringBuilder sqlcb = new SqlConnectionStringBuilder();
                sqlcb.UserID = userId;
                sqlcb.Password = password;
                sqlcb.DataSource = dataSource;
                sqlcb.InitialCatalog = "master";
                sqlcb.ConnectTimeout = 50000;
                sqlcb.WorkstationID = ((WorkstationID.Equals("VSTDBMaintain-")) ? (WorkstationID + System.Environment.MachineName) : (WorkstationID));

                SqlConnection sqlcon = SQLConnection.Open(sqlcb.ConnectionString);

                dropDatabase(sqlServerName, sqlInstance, sqlPort, userId, password, databaseName, MDFLDFSaveLocation, MDFFileName, LDFFileName, WorkstationID);

                // The level is read through SMO from the server and instance only, without
                // sqlPort, and comes back as the major version plus "0".
                String compatibilityLevel = getCompatibilityLevel(sqlServerName, sqlInstance, userId, password);

                // The restore uses FILE = 1, REPLACE and STATS = 5, which reports progress every 5
                // percent; all literals have their quotes doubled.
                string restoreCommand = "RESTORE DATABASE [" + databaseName.Replace("]", "]]") + "] FROM  DISK = N'" + backupFileNameWithLocation.Replace("'", "''")
                                         + "' WITH  FILE = 1,  MOVE N'" + WithMoveMDFName.Replace("'", "''") + "' TO N'" + (MDFLDFSaveLocation + @"\" + MDFFileName).Replace("'", "''")
                                         + "',  MOVE N'" + WithMoveLDFName.Replace("'", "''") + "' TO N'" + (MDFLDFSaveLocation + @"\" + LDFFileName).Replace("'", "''") + "',  NOUNLOAD, REPLACE, STATS = 5";

                SQLCMD.executeNonQuery(restoreCommand, sqlcb.ConnectionString, 50000);
                                
                System.Threading.Thread.Sleep(1000);
                SQLCMD.executeNonQuery("ALTER DATABASE [" + databaseName.Replace("]", "]]") + "] SET SINGLE_USER", sqlcb.ConnectionString, 50000);
                SQLCMD.executeNonQuery("ALTER DATABASE [" + databaseName.Replace("]", "]]") + "] SET COMPATIBILITY_LEVEL = " + compatibilityLevel, sqlcb.ConnectionString, 50000);
                SQLCMD.executeNonQuery("ALTER DATABASE [" + databaseName.Replace("]", "]]") + "] SET MULTI_USER", sqlcb.ConnectionString, 50000);

                sqlcb.Clear();

            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + System.Environment.NewLine + ExceptionTrace.Trace(ex));
            }
        }
        #endregion
              
        #region Take Backup Database With Normal Process
        /// <summary>
        /// Writes a full or differential backup of backupDatabaseName with plain T-SQL and returns
        /// the file path, which is backupSaveLocation\&lt;name&gt;_&lt;release year&gt;.bak. The
        /// name is trimmed, lowercased and stripped of ".bak". The database must exist and be
        /// ONLINE; it throws when it is not, or when the location or name is blank. Backup calls
        /// this when the SMO assemblies are missing.
        /// </summary>
        public static String NormalTakeBackup(String sqlServerName, String sqlInstance, String sqlPort, String userId, String password, String backupDatabaseName,
                                               String backupSaveLocation, String backpFileNameWithoutExtension, Boolean IncrementalBackup, String WorkstationID = "VSTDBMaintain-")
        {
            try
            {
                String dataSource = SetSQLServerDataSource(sqlServerName, sqlInstance, sqlPort);

                if (backupSaveLocation.Trim().Length.Equals(0))
                {
                    throw new Exception("Save Backup Location Is Empty.");
                }

                if (backpFileNameWithoutExtension.Trim().Length.Equals(0))
                {
                    throw new Exception("Backup File Name Is Empty.");
                }

                // Every ".bak" occurrence is removed after lowercasing, so " Daily.BAK " becomes
                // "daily".
                backpFileNameWithoutExtension = backpFileNameWithoutExtension.Trim().ToLower().Replace(".bak","");

                if (!Directory.Exists(backupSaveLocation))
                {
                    Directory.CreateDirectory(backupSaveLocation);
                }

                SqlConnectionStringBuilder sqlcb = new SqlConnectionStringBuilder();
                sqlcb.UserID = userId;
                sqlcb.Password = password;
                sqlcb.DataSource = dataSource;
                sqlcb.InitialCatalog = "master";
                sqlcb.ConnectTimeout = 50000;
                sqlcb.WorkstationID = ((WorkstationID.Equals("VSTDBMaintain-")) ? (WorkstationID + System.Environment.MachineName) : (WorkstationID));

                SqlConnection sqlcon = SQLConnection.Open(sqlcb.ConnectionString);

                SqlCommand sqlCmdCheckDatabase = new SqlCommand();
                sqlCmdCheckDatabase.CommandType = CommandType.Text;
                sqlCmdCheckDatabase.CommandText = "select name from sys.databases where name='" + backupDatabaseName.Replace("'", "''") + "'";
                sqlCmdCheckDatabase.Connection = sqlcon;
                DataTable chkDatabaseTable = new DataTable();
                chkDatabaseTable.Load(sqlCmdCheckDatabase.ExecuteReader());
                sqlCmdCheckDatabase.Dispose();

                // Version returns the release year, such as 2016, which is used in the file name.
                // password is passed before userId to match Version's argument order.
                Int32 sqlVersion = Version(dataSource, "master", password, userId);

                if (chkDatabaseTable.Rows.Count > 0)
                {
                    try
                    {
                        // A query against the database's sys.tables runs first, and any error from
                        // it is ignored, so this step never stops the backup.
                        SQLCMD.executeNonQuery("select * from [" + backupDatabaseName.Replace("]", "]]") + "].sys.tables", sqlcb.ConnectionString, 50);
                    }
                    catch
                    {
                    }

                    // DATABASEPROPERTYEX 'Status' returns text such as ONLINE, OFFLINE, RESTORING
                    // or SUSPECT; a null result is reported as "not found".
                    dynamic databaseState = SQLCMD.executeScalar("select databasepropertyex('" + backupDatabaseName.Replace("'", "''") + "', 'Status')databasestatus_databasepropertyex", 
                                                                    sqlcb.ConnectionString, 50);

                    if (databaseState == null)
                    {
                        throw new Exception("Database " + backupDatabaseName + " not found.");
                    }

                    // Only ONLINE continues; any other state throws, with the state included in
                    // the message.
                    if (!databaseState.Equals("ONLINE"))
                    {
                        throw new Exception("Database " + backupDatabaseName + " status is " + databaseState + ". Unable to continue backup process.");
                    }

                    // For name "daily" in "D:\Backup" on a 2016 server, the file is
                    // "D:\Backup\daily_2016.bak". An existing file with that name is deleted, so
                    // the new backup starts a fresh file.
                    String backupFileName = backupSaveLocation + @"\" + backpFileNameWithoutExtension + @"_" + sqlVersion.ToString() + ".bak";

                    if (File.Exists(backupFileName))
                    {
                        File.Delete(backupFileName);
                    }

                    String backupQuery = "BACKUP DATABASE [" + backupDatabaseName.Replace("]", "]]") + " ] TO  DISK = N'" + backupFileName.Replace("'", "''") + "' WITH  NOFORMAT, NOINIT,  NAME = N'" + backupDatabaseName.Replace("'", "''") + "-Full Database Backup', SKIP, NOREWIND, NOUNLOAD,  STATS = 10";

                    if (IncrementalBackup)
                    {
                        // With IncrementalBackup, the statement adds DIFFERENTIAL, which backs up
                        // only the changes since the last full backup. NOINIT and SKIP append
                        // without checking expiry, but the file was just deleted, so it holds only
                        // this backup.
                        backupQuery = "BACKUP DATABASE [" + backupDatabaseName.Replace("]", "]]") + " ] TO  DISK = N'" + backupFileName.Replace("'", "''") + "' WITH DIFFERENTIAL, NOFORMAT, NOINIT,  NAME = N'" + backupDatabaseName.Replace("'", "''") + "-Differential Database Backup', SKIP, NOREWIND, NOUNLOAD,  STATS = 10";
                    }

                    SQLCMD.executeNonQuery(backupQuery, sqlcb.ConnectionString, 5000);

                    return backupFileName;
                }
                else
                {
                    throw new Exception(("Database Name Not Found in Sys.Databases."));
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region Take Backup Database With SMO Process
        /// <summary>
        /// Backs up backupDatabaseName through SMO and returns the file path, falling back to
        /// NormalTakeBackup when the SMO assemblies are missing. The validation, name handling,
        /// existence and ONLINE checks, and the &lt;name&gt;_&lt;release year&gt;.bak file name all
        /// match NormalTakeBackup, so callers get the same path either way. Errors are rethrown.
        /// </summary>
        public static String Backup(String sqlServerName, String sqlInstance, String sqlPort, String userId, String password, String backupDatabaseName,
                                               String backupSaveLocation, String backpFileNameWithoutExtension, Boolean IncrementalBackup, String WorkstationID = "VSTDBMaintain-")
        {
            try
            {                
                if (!CheckSQL2008SMOFiles())
                {
                    return NormalTakeBackup(sqlServerName, sqlInstance, sqlPort, userId, password, backupDatabaseName, backupSaveLocation, backpFileNameWithoutExtension, IncrementalBackup, WorkstationID);
                }

                String dataSource = SetSQLServerDataSource(sqlServerName, sqlInstance, sqlPort);

                if (backupSaveLocation.Trim().Length.Equals(0))
                {
                    throw new Exception("Save Backup Location Is Empty.");
                }

                if (backpFileNameWithoutExtension.Trim().Length.Equals(0))
                {
                    throw new Exception("Backup File Name Is Empty.");
                }

                backpFileNameWithoutExtension = backpFileNameWithoutExtension.Trim().ToLower().Replace(".bak", "");

                if (!Directory.Exists(backupSaveLocation))
                {
                    Directory.CreateDirectory(backupSaveLocation);
                }

                SqlConnectionStringBuilder sqlcb = new SqlConnectionStringBuilder();
                sqlcb.UserID = userId;
                sqlcb.Password = password;
                sqlcb.DataSource = dataSource;
                sqlcb.InitialCatalog = "master";
                sqlcb.ConnectTimeout = 50000;
                sqlcb.WorkstationID = ((WorkstationID.Equals("VSTDBMaintain-")) ? (WorkstationID + System.Environment.MachineName) : (WorkstationID));

                SqlConnection sqlcon = SQLConnection.Open(sqlcb.ConnectionString);

                SqlCommand sqlCmdCheckDatabase = new SqlCommand();
                sqlCmdCheckDatabase.CommandType = CommandType.Text;
                sqlCmdCheckDatabase.CommandText = "select name from sys.databases where name='" + backupDatabaseName.Replace("'", "''") + "'";
                sqlCmdCheckDatabase.Connection = sqlcon;
                DataTable chkDatabaseTable = new DataTable();
                chkDatabaseTable.Load(sqlCmdCheckDatabase.ExecuteReader());
                sqlCmdCheckDatabase.Dispose();

                Int32 sqlVersion = Version(dataSource, "master", password, userId);

                if (chkDatabaseTable.Rows.Count > 0)
                {
                    try
                    {
                        SQLCMD.executeNonQuery("select * from [" + backupDatabaseName.Replace("]", "]]") + "].sys.tables", sqlcb.ConnectionString, 50);
                    }
                    catch
                    {
                    }

                    dynamic databaseState = SQLCMD.executeScalar("select databasepropertyex('" + backupDatabaseName.Replace("'", "''") + "', 'Status')databasestatus_databasepropertyex",
                                                                    sqlcb.ConnectionString, 50);

                    if (databaseState == null)
                    {
                        throw new Exception("Database " + backupDatabaseName + " not found.");
                    }

                    if (!databaseState.Equals("ONLINE"))
                    {
                        throw new Exception("Database " + backupDatabaseName + " status is " + databaseState + ". Unable to continue backup process.");
                    }

                    backpFileNameWithoutExtension = backpFileNameWithoutExtension + "_" + sqlVersion.ToString() + ".bak";

                    String backupFileName = backupSaveLocation + "\\" + backpFileNameWithoutExtension;

                    if (File.Exists(backupFileName))
                    {
                        File.Delete(backupFileName);
                    }

                    // This is a database-level SMO backup. With Incremental set from
                    // IncrementalBackup, it becomes a differential backup.
                    Microsoft.SqlServer.Management.Smo.Backup sqlBackup = new Microsoft.SqlServer.Management.Smo.Backup();
                    sqlBackup.Action = Microsoft.SqlServer.Management.Smo.BackupActionType.Database;
                    sqlBackup.BackupSetDescription = "BackUp of:" + backupDatabaseName + "on" + DateTime.Now.ToShortDateString();
                    sqlBackup.BackupSetName = "FullBackUp";
                    sqlBackup.Database = backupDatabaseName;
                    Microsoft.SqlServer.Management.Smo.BackupDeviceItem sqlBackupDevice = new Microsoft.SqlServer.Management.Smo.BackupDeviceItem(backupFileName, Microsoft.SqlServer.Management.Smo.DeviceType.File);

                    Microsoft.SqlServer.Management.Common.ServerConnection serverConnection = new Microsoft.SqlServer.Management.Common.ServerConnection(dataSource, userId, password);
                    // A ConnectTimeout of 0 lets the SMO login wait without limit, and the
                    // StatementTimeout below allows the backup up to 3600 seconds.
                    serverConnection.ConnectTimeout = 0;
                    serverConnection.WorkstationId = ((WorkstationID.Equals("VSTDBMaintain-")) ? (WorkstationID + System.Environment.MachineName) : (WorkstationID));

                    Microsoft.SqlServer.Management.Smo.Server sqlServer = new Microsoft.SqlServer.Management.Smo.Server(serverConnection);

                    sqlServer.ConnectionContext.StatementTimeout = 3600;

                    // Initialize overwrites any backup sets on the device, Checksum adds page
                    // checksums, and ContinueAfterError keeps the backup going past checksum
                    // errors.
                    sqlBackup.Initialize = true;
                    sqlBackup.Checksum = true;
                    sqlBackup.ContinueAfterError = true;
                    sqlBackup.Devices.Add(sqlBackupDevice);

                    sqlBackup.Incremental = IncrementalBackup;
                    // The backup set expires three days after now, and FormatMedia false keeps the
                    // existing media header.
                    sqlBackup.ExpirationDate = DateTime.Now.AddDays(3);
                    sqlBackup.LogTruncation = Microsoft.SqlServer.Management.Smo.BackupTruncateLogType.Truncate;
                    sqlBackup.FormatMedia = false;

                    sqlBackup.SqlBackup(sqlServer);

                    // The device is removed and the SMO connection is closed once the backup is
                    // done.
                    sqlBackup.Devices.Remove(sqlBackupDevice);
                    serverConnection.Disconnect();

                    sqlcb.Clear();

                    return backupFileName;
                }
                else
                {
                    throw new Exception(("Database Name Not Found in Sys.Databases."));
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion              

        #region Drop Database

        /// <summary>
        /// Deletes a data and log file pair. Both files are first copied into backupLocaltion when
        /// it is non-blank and both exist. With a blank location, as dropDatabase passes, it only
        /// deletes. Each file is deleted when present, even if the other one is missing.
        /// </summary>
        private static void PhysicalFileCopyAndDelete(String deleteMDFFileWithLocation, String deleteLDFFileWithLocation, String backupLocaltion)
        {
            Boolean dataFileExists = File.Exists(deleteMDFFileWithLocation);
            Boolean logFileExists = File.Exists(deleteLDFFileWithLocation);


            if (backupLocaltion.Trim().Length > 0)
            {
                if (!System.IO.Directory.Exists(backupLocaltion))
                {
                    System.IO.Directory.CreateDirectory(backupLocaltion);
                }
            }



            // The copies go into the folder under their original file names and overwrite earlier
            // copies.
            if ((dataFileExists && (logFileExists)) && (backupLocaltion.Trim().Length > 0))
            {
                File.Copy(deleteMDFFileWithLocation, backupLocaltion + @"\" + new FileInfo(deleteMDFFileWithLocation).Name, true);
                File.Copy(deleteLDFFileWithLocation, backupLocaltion + @"\" + new FileInfo(deleteLDFFileWithLocation).Name, true);
            }

            if (dataFileExists)
            {
                File.Delete(deleteMDFFileWithLocation);
            }

            if (logFileExists)
            {
                File.Delete(deleteLDFFileWithLocation);
            }
        }

        /// <summary>
        /// Backs up dropDatabaseName through Backup, then drops it and deletes its MDF/LDF files
        /// with the given names under deleteMDFLDFLoaction. Both steps use the default workstation
        /// tag.
        /// </summary>
        public static void dropDatabaseBeforeBackupSave(String sqlServerName, String sqlInstance, String sqlPort, String userid, String password, String dropDatabaseName,
                                                        String deleteMDFLDFLoaction, String deleteMDFFileName, String deleteLDFFileName,
                                                        String SaveBackupLocation, String BackpFileNameWithoutExtension, Boolean IncrementalBackup)
        {
            try
            {
                // A failed backup throws, and the database is not dropped.
                Backup(sqlServerName, sqlInstance, sqlPort, userid, password, dropDatabaseName, SaveBackupLocation, BackpFileNameWithoutExtension, IncrementalBackup);
            }
            catch
            {
                throw;
            }

            dropDatabase(sqlServerName, sqlInstance, sqlPort, userid, password, dropDatabaseName, deleteMDFLDFLoaction, deleteMDFFileName, deleteLDFFileName);
        }

        /// <summary>
        /// Clears the msdb backup history for a database. This overload builds a master connection
        /// string from the server, instance and credentials and passes it to the string overload.
        /// That overload opens the connection and calls the SqlConnection overload.
        /// </summary>
        public static void clearBackupHistory(String sqlServerName, String sqlInstance, String userid, String password, String HistoryClearDatabaseName
                                              , String WorkstationID = "VSTDBMaintain-")
        {
            string dataSource = sqlServerName;
            if (sqlInstance.Trim().Length > 0)
            {
                dataSource = sqlServerName + "\\" + sqlInstance;
            }

            SqlConnectionStringBuilder sqlcb = new SqlConnectionStringBuilder();
            sqlcb.UserID = userid;
            sqlcb.Password = password;
            sqlcb.DataSource = dataSource;
            sqlcb.InitialCatalog = "master";
            sqlcb.ConnectTimeout = 50000;
            sqlcb.WorkstationID = ((WorkstationID.Equals("VSTDBMaintain-")) ? (WorkstationID + System.Environment.MachineName) : (WorkstationID));

            clearBackupHistory(sqlcb.ConnectionString, HistoryClearDatabaseName);
            sqlcb.Clear();
        }

        /// <summary>
        /// Opens a connection from the string, clears the history through the SqlConnection
        /// overload, and closes the connection in finally; errors are rethrown.
        /// </summary>
        public static void clearBackupHistory(String SqlConnctionString, String HistoryClearDatabaseName)
        {
            SqlConnection sqlcon = null;

            try
            {
                sqlcon = SQLConnection.Open(SqlConnctionString);

                clearBackupHistory(sqlcon, HistoryClearDatabaseName);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                SQLConnection.Close(sqlcon);
            }
        }

        /// <summary>
        /// Runs msdb.dbo.sp_delete_database_backuphistory for the named database, which removes its
        /// backup and restore history rows from msdb. The caller owns sqlcon, which must already be
        /// open; this method neither opens nor closes it.
        /// </summary>
        public static void clearBackupHistory(SqlConnection sqlcon, String HistoryClearDatabaseName)
        {
            SqlCommand backupHistoryContent = new SqlCommand();
            backupHistoryContent.CommandType = CommandType.Text;
            backupHistoryContent.CommandText = "exec msdb.dbo.sp_delete_database_backuphistory @database_name = N'" + HistoryClearDatabaseName.Replace("'", "''") + "'";
            backupHistoryContent.Connection = sqlcon;
            backupHistoryContent.ExecuteNonQuery();
            backupHistoryContent.Dispose();
        }

        /// <summary>
        /// Drops dropDatabaseName if it exists. First it clears the database's msdb backup history
        /// and tries to switch it to single user. It then deletes the named MDF and LDF under
        /// deleteMDFLDFLoaction when that folder exists, even if the database was not found. Errors
        /// are rethrown with the ExceptionTrace text appended.
        /// </summary>
        public static void dropDatabase(String sqlServerName, String sqlInstance, String sqlPort, String userid, String password, String dropDatabaseName,
                                        String deleteMDFLDFLoaction, String deleteMDFFileName, String deleteLDFFileName, 
                                        String WorkstationID = "VSTDBMaintain-")
        {
            SqlConnection sqlcon = null;

            try
            {
                String dataSource = SetSQLServerDataSource(sqlServerName, sqlInstance, sqlPort);

                SqlConnectionStringBuilder sqlcb = new SqlConnectionStringBuilder();
                sqlcb.UserID = userid;
                sqlcb.Password = password;
                sqlcb.DataSource = dataSource;
                sqlcb.InitialCatalog = "master";
                sqlcb.ConnectTimeout = 50000;
                sqlcb.WorkstationID = ((WorkstationID.Equals("VSTDBMaintain-")) ? (WorkstationID + System.Environment.MachineName) : (WorkstationID));

                sqlcon = SQLConnection.Open(sqlcb.ConnectionString);

                SqlCommand sqlCmdCheckDatabase = new SqlCommand();
                sqlCmdCheckDatabase.CommandType = CommandType.Text;
                sqlCmdCheckDatabase.CommandText = "select name from sys.databases where name='" + dropDatabaseName.Replace("'", "''") + "'";
                sqlCmdCheckDatabase.Connection = sqlcon;
                DataTable chkDatabaseTable = new DataTable();
                chkDatabaseTable.Load(sqlCmdCheckDatabase.ExecuteReader());
                sqlCmdCheckDatabase.Dispose();

                if (chkDatabaseTable.Rows.Count > 0)
                {
                    // The history is cleared first, while the database still exists, so msdb keeps
                    // no rows for it after the drop.
                    clearBackupHistory(sqlcon, dropDatabaseName);

                    // Any failure of the single-user switch is ignored, and the drop is still
                    // attempted.
                    try
                    {
                        sqlCmdCheckDatabase = new SqlCommand();
                        sqlCmdCheckDatabase.CommandType = CommandType.Text;
                        sqlCmdCheckDatabase.CommandText = "alter database [" + dropDatabaseName.Replace("]", "]]") + "] set single_user";
                        sqlCmdCheckDatabase.Connection = sqlcon;
                        sqlCmdCheckDatabase.ExecuteNonQuery();
                        sqlCmdCheckDatabase.Dispose();
                    }
                    catch
                    {
                    }

                    sqlCmdCheckDatabase = new SqlCommand();
                    sqlCmdCheckDatabase.CommandType = CommandType.Text;
                    sqlCmdCheckDatabase.CommandText = "drop database [" + dropDatabaseName.Replace("]", "]]") + "]";
                    sqlCmdCheckDatabase.Connection = sqlcon;
                    sqlCmdCheckDatabase.ExecuteNonQuery();
                    sqlCmdCheckDatabase.Dispose();
                }

                SQLConnection.Close(sqlcon);
                sqlcb.Clear();

                // DROP DATABASE already deletes the files of an online database. This pass removes
                // any files still at the given names, such as those of a database that was offline
                // or detached. No copy is kept, because the backup location is empty.
                if (System.IO.Directory.Exists(deleteMDFLDFLoaction))
                {
                    PhysicalFileCopyAndDelete(deleteMDFLDFLoaction + @"\" + deleteMDFFileName, deleteMDFLDFLoaction + @"\" + deleteLDFFileName, "");
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + System.Environment.NewLine + ExceptionTrace.Trace(ex));
            }
            finally
            {
                SQLConnection.Close(sqlcon);
            }
        }
        #endregion

        #region SetCompatibilityLevel

        /// <summary>
        /// Returns the server's compatibility level as text. It connects through SMO to the server
        /// and instance, without any port, and passes Server.Version to the string overload. The
        /// SMO connection is disconnected before returning.
        /// </summary>
        public static String getCompatibilityLevel(String sqlServerName, String sqlInstance, String userid, String password)
        {
            String compatibilityLevel = "";
            string dataSource = sqlServerName;
            if (sqlInstance.Trim().Length > 0)
            {
                dataSource = sqlServerName + "\\" + sqlInstance;
            }

            Microsoft.SqlServer.Management.Common.ServerConnection serverConnection = new Microsoft.SqlServer.Management.Common.ServerConnection(dataSource, userid, password);
            Microsoft.SqlServer.Management.Smo.Server sqlServer = new Microsoft.SqlServer.Management.Smo.Server(serverConnection);

            compatibilityLevel = getCompatibilityLevel(sqlServer.Version.ToString());

            serverConnection.Disconnect();

            return compatibilityLevel;
        }

        /// <summary>
        /// Takes the part before the first dot and appends "0": "13.0.5026.0" gives "130" and "8.0"
        /// gives "80". No check is made that this part is a number, and an input without dots is
        /// used whole.
        /// </summary>
        public static String getCompatibilityLevel(String serverVersion)
        {
            String[] ServerName = serverVersion.Split(new String[] { "." }, StringSplitOptions.None);
            return ServerName[0].ToString() + "0";
        }

        /// <summary>
        /// Brings the listed databases to the server's native compatibility level, first finding
        /// those whose level differs. If there are any, it restarts the Windows service named
        /// "MSSQL$VSTPL" and switches each database to single user. It then sets the level and
        /// returns the database to multi user, and restarts the service again. The service name is
        /// fixed and does not follow sqlInstance. Errors are rethrown.
        /// </summary>
        public static void setCompatibilityLevel(String sqlServerName, String sqlInstance, String userid, String password, String levelCheckDatabaseNames)
        {
            
            SqlConnection sqlcon = null;


            try
            {
                string dataSource = sqlServerName;
                if (sqlInstance.Trim().Length > 0)
                {
                    dataSource = sqlServerName + "\\" + sqlInstance;
                }

                SqlConnectionStringBuilder sqlcb = new SqlConnectionStringBuilder();
                sqlcb.UserID = userid;
                sqlcb.Password = password;
                sqlcb.DataSource = dataSource;
                sqlcb.InitialCatalog = "master";
                // A ConnectTimeout of 0 lets the login wait without limit.
                sqlcb.ConnectTimeout = 0;

                sqlcon = SQLConnection.Open(sqlcb.ConnectionString);

                // A ServerVersion such as "13.00.4001" gives "130" here.
                String compatibilityLevel = getCompatibilityLevel(sqlcon.ServerVersion.ToString());

                // levelCheckDatabaseNames goes into IN (...) unchanged, so the caller must pass
                // quoted, comma-separated names, for example "'calleria','archive'".
                String compatibilityCheckCmd = "select name as [Name] from sys.databases where name in (" + levelCheckDatabaseNames + ") and compatibility_level<>" + compatibilityLevel;
                SqlCommand compatibilityCheckCommand = new SqlCommand(compatibilityCheckCmd, sqlcon);
                compatibilityCheckCommand.CommandType = CommandType.Text;
                DataTable needDatabasesTable = new DataTable();
                needDatabasesTable.Load(compatibilityCheckCommand.ExecuteReader());
                compatibilityCheckCommand.Dispose();
                String commandText = "";

                try
                {
                    if (needDatabasesTable.Rows.Count > 0)
                    {
                        sqlcon.Close();

                        // The connection is closed before the restart. The restart ends all
                        // sessions, including any that were using these databases.
                        SYSBatFileExecute.WindowsService("MSSQL$VSTPL", systemAPI.serviceAction.stop);
                        SYSBatFileExecute.WindowsService("MSSQL$VSTPL", systemAPI.serviceAction.start);

                        sqlcon = SQLConnection.Open(sqlcb.ConnectionString);

                        foreach (DataRow dr in needDatabasesTable.Rows)
                        {
                            // Each database goes to single user, gets the new level and returns to
                            // multi user, in that order, on one connection with no command
                            // timeout.
                            commandText = "ALTER DATABASE " + dr["Name"].ToString() + " SET SINGLE_USER";
                            compatibilityCheckCommand = new SqlCommand(commandText, sqlcon);
                            compatibilityCheckCommand.CommandTimeout = 0;
                            compatibilityCheckCommand.CommandType = CommandType.Text;
                            compatibilityCheckCommand.ExecuteNonQuery();
                            compatibilityCheckCommand.Dispose();

                            commandText = "ALTER DATABASE " + dr["Name"].ToString() + " SET COMPATIBILITY_LEVEL=" + compatibilityLevel;
                            compatibilityCheckCommand = new SqlCommand(commandText, sqlcon);
                            compatibilityCheckCommand.CommandTimeout = 0;
                            compatibilityCheckCommand.CommandType = CommandType.Text;
                            compatibilityCheckCommand.ExecuteNonQuery();
                            compatibilityCheckCommand.Dispose();

                            commandText = "ALTER DATABASE " + dr["Name"].ToString() + " SET MULTI_USER";
                            compatibilityCheckCommand = new SqlCommand(commandText, sqlcon);
                            compatibilityCheckCommand.CommandTimeout = 0;
                            compatibilityCheckCommand.CommandType = CommandType.Text;
                            compatibilityCheckCommand.ExecuteNonQuery();
                            compatibilityCheckCommand.Dispose();
                        }

                        // A second restart follows once every listed database has been changed.
                        SYSBatFileExecute.WindowsService("MSSQL$VSTPL", systemAPI.serviceAction.stop);
                        SYSBatFileExecute.WindowsService("MSSQL$VSTPL", systemAPI.serviceAction.start);
                    }
                }
                catch (Exception exd)
                {
                    // On any failure inside the restart and ALTER block, the command and
                    // connection are disposed, ignoring cleanup errors, and the original exception
                    // is rethrown.
                    try
                    {
                        compatibilityCheckCommand.Dispose();
                        sqlcon.Close();
                        sqlcon.Dispose();
                        sqlcb.Clear();
                    }
                    catch
                    {
                    }

                    throw exd;
                }

                compatibilityCheckCommand.Dispose();
                SQLConnection.Close(sqlcon);
                sqlcb.Clear();

            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                SQLConnection.Close(sqlcon);
            }
        }

        /// <summary>
        /// Returns the current compatibility_level of one database as text, such as "130", or an
        /// empty string when sys.databases has no such name. It connects through
        /// SetSQLServerDataSource, so any port is used. Errors are rethrown.
        /// </summary>
        public static String getCompatibilityLevelCurrently(String sqlServerName, String sqlInstance, String sqlPort, String userid, String password, String levelCheckDatabaseName)
        {
            SqlConnection sqlcon = null;

            try
            {
                String compatibilityLevel = "";

                String dataSource = SetSQLServerDataSource(sqlServerName, sqlInstance, sqlPort);

                SqlConnectionStringBuilder sqlcb = new SqlConnectionStringBuilder();
                sqlcb.UserID = userid;
                sqlcb.Password = password;
                sqlcb.DataSource = dataSource;
                sqlcb.InitialCatalog = "master";               

                sqlcon = SQLConnection.Open(sqlcb.ConnectionString);

                String compatibilityCheckCmd = "select compatibility_level from sys.databases where name='" + levelCheckDatabaseName.Replace("'", "''") + "'";
                SqlCommand compatibilityCheckCommand = new SqlCommand();
                compatibilityCheckCommand.CommandText = compatibilityCheckCmd;
                compatibilityCheckCommand.CommandType = CommandType.Text;
                compatibilityCheckCommand.Connection = sqlcon;

                Object compatibilityLevelScalar = compatibilityCheckCommand.ExecuteScalar();

                // ExecuteScalar returns null when no row matches, which leaves the empty string.
                if (compatibilityLevelScalar != null)
                {
                    compatibilityLevel = compatibilityLevelScalar.ToString();
                }

                SQLConnection.Close(sqlcon);
                sqlcb.Clear();

                return compatibilityLevel.ToString();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                SQLConnection.Close(sqlcon);
            }
        }

        #endregion

        #region getTableScript

        /// <summary>
        /// Generates a CREATE TABLE script for TableName by running one T-SQL batch. The batch
        /// writes the script line by line into a table variable and returns the lines in order;
        /// they are joined here with NewLine. The script covers column types, character lengths,
        /// IDENTITY seed and increment, nullability, defaults and the primary key, and the table is
        /// matched by name alone.
        /// </summary>
        public static String getTableScript(String TableName, String ConnectionString)
        {
            String returnScript = "";
            // Take columns id (int identity 1,1, not null, primary key) and name (varchar(50),
            // nullable). The lines are then "create table [t] (", "  [id] int IDENTITY(1,1) NOT
            // NULL ,", "  [name] varchar(50)  NULL ,", "  PRIMARY KEY (", "   [id]", "  )" and
            // ")". The update on @@identity strips the last character of the most recently
            // inserted line. That removes the trailing comma after the last key column or, without
            // a key, after the last column.
            String SQLCommand = "declare @table varchar(100)" + System.Environment.NewLine +
           @"set @table = '" + TableName.Replace("'", "''") + "' " + System.Environment.NewLine +
           "declare @sql table(s varchar(1000), id int identity)" + System.Environment.NewLine +
           " " + System.Environment.NewLine +
           "insert into  @sql(s) values ('create table [' + @table + '] (')" + System.Environment.NewLine +
           " " + System.Environment.NewLine +
           "insert into @sql(s)" + System.Environment.NewLine +
           "select " + System.Environment.NewLine +
           "    '  ['+column_name+'] ' + " + System.Environment.NewLine +
           "    data_type + coalesce('('+cast(character_maximum_length as varchar)+')','') + ' ' +" + System.Environment.NewLine +
           "    case when exists ( " + System.Environment.NewLine +
           "        select id from syscolumns" + System.Environment.NewLine +
           "        where object_name(id)=@table" + System.Environment.NewLine +
           "        and name=column_name" + System.Environment.NewLine +
           "        and columnproperty(id,name,'IsIdentity') = 1 " + System.Environment.NewLine +
           "    ) then" + System.Environment.NewLine +
           "        'IDENTITY(' + " + System.Environment.NewLine +
           "        cast(ident_seed(@table) as varchar) + ',' + " + System.Environment.NewLine +
           "        cast(ident_incr(@table) as varchar) + ')'" + System.Environment.NewLine +
           "    else ''" + System.Environment.NewLine +
           "   end + ' ' +" + System.Environment.NewLine +
           "    ( case when IS_NULLABLE = 'No' then 'NOT ' else '' end ) + 'NULL ' + " + System.Environment.NewLine +
           "    coalesce('DEFAULT '+COLUMN_DEFAULT,'') + ','" + System.Environment.NewLine +
           " " + System.Environment.NewLine +
           " from information_schema.columns where table_name = @table" + System.Environment.NewLine +
           " order by ordinal_position" + System.Environment.NewLine +
           " " + System.Environment.NewLine +
           "declare @pkname varchar(100)" + System.Environment.NewLine +
           "select @pkname = constraint_name from information_schema.table_constraints" + System.Environment.NewLine +
           "where table_name = @table and constraint_type='PRIMARY KEY'" + System.Environment.NewLine +
           " " + System.Environment.NewLine +
           "if ( @pkname is not null ) begin" + System.Environment.NewLine +
           "    insert into @sql(s) values('  PRIMARY KEY (')" + System.Environment.NewLine +
           "    insert into @sql(s)" + System.Environment.NewLine +
           "        select '   ['+COLUMN_NAME+'],' from information_schema.key_column_usage" + System.Environment.NewLine +
           "        where constraint_name = @pkname" + System.Environment.NewLine +
           "        order by ordinal_position" + System.Environment.NewLine +
           "    update @sql set s=left(s,len(s)-1) where id=@@identity" + System.Environment.NewLine +
           "    insert into @sql(s) values ('  )')" + System.Environment.NewLine +
           "end" + System.Environment.NewLine +
           "else begin" + System.Environment.NewLine +
           "    update @sql set s=left(s,len(s)-1) where id=@@identity" + System.Environment.NewLine +
           "end" + System.Environment.NewLine +
           " " + System.Environment.NewLine +
           "-- closing bracket" + System.Environment.NewLine +
           "insert into @sql(s) values( ')' )" + System.Environment.NewLine +
           " " + System.Environment.NewLine +
           "select s from @sql order by id";
            // Each result row carries one script line in its single column, in id order.
            DataTable SQLResult = SQLDT.dataTable(SQLCommand, ConnectionString, 50);
            foreach (DataRow dr in SQLResult.Rows)
            {
                returnScript += dr[0].ToString() + System.Environment.NewLine;
            }

            return returnScript;
        }

        /// <summary>
        /// Returns the name of TableName's identity column. It joins the INFORMATION_SCHEMA columns
        /// and tables views and tests COLUMNPROPERTY IsIdentity. Tables are matched by name only,
        /// across schemas.
        /// </summary>
        public static String getIdentityColumn(String TableName, String ConnectionString)
        {
            String returnScript = "";
            String sqlCommand = " SELECT " + System.Environment.NewLine +
           "c.COLUMN_NAME " + System.Environment.NewLine +
           "FROM " + System.Environment.NewLine +
           "INFORMATION_SCHEMA.COLUMNS AS c JOIN " + System.Environment.NewLine +
           "INFORMATION_SCHEMA.TABLES AS t " + System.Environment.NewLine +
           "ON t.TABLE_NAME = c.TABLE_NAME " + System.Environment.NewLine +
           "WHERE " + System.Environment.NewLine +
           "COLUMNPROPERTY(OBJECT_ID(c.TABLE_NAME),c.COLUMN_NAME,'IsIdentity') = 1 AND t.TABLE_NAME='" + TableName.Replace("'", "''") + "'";
            // ExecuteScalar returns null when the table has no identity column, which gives an
            // empty string.
            returnScript = Convert.ToString(SQLCMD.executeScalar(sqlCommand, ConnectionString, 50));
            return returnScript;
        }

        /// <summary>
        /// Returns a stored procedure's text from sp_helptext, which yields the definition as rows
        /// of text; each row is appended here followed by NewLine.
        /// </summary>
        public static String getSPScript(String SPName, String ConnectionString)
        {
            String returnScript = "";
            String SQLCommand = "sp_helptext '" + SPName.Replace("'", "''") + "'";
            DataTable SQLResult = SQLDT.dataTable(SQLCommand, ConnectionString, 50);
            foreach (DataRow dr in SQLResult.Rows)
            {
                returnScript += dr[0].ToString() + System.Environment.NewLine;
            }

            return returnScript;
        }
        #endregion

        #region Database Rename
        /// <summary>
        /// Renames oldDatabaseName to newDatabaseName, along with its logical file names and
        /// physical files. It reads the current files, kills other sessions on the database, and
        /// renames the database with sp_renamedb. It renames the logical files and detaches the
        /// database. It copies the files to new names, deletes the old ones, and attaches the new
        /// files. The msdb backup history is cleared under both names. Errors are rethrown.
        /// </summary>
        public static void renameDatabase(String sqlServerName, String sqlInstance, String sqlPort, String userid, String password, String oldDatabaseName, String newDatabaseName)
        {
            SqlConnection sqlcon = null;
            
            try
            {
                String dataSource = SetSQLServerDataSource(sqlServerName, sqlInstance, sqlPort);

                SqlConnectionStringBuilder sqlcb = new SqlConnectionStringBuilder();
                sqlcb.UserID = userid;
                sqlcb.Password = password;
                sqlcb.DataSource = dataSource;
                sqlcb.InitialCatalog = oldDatabaseName;
                sqlcb.ConnectTimeout = 5;
                
                // Connecting to the old database itself lists its files. The first row is taken as
                // the data file and the second as the log.
                DataTable fileInfo = SQLDT.dataTable("select name, physical_name from sys.database_files", sqlcb.ConnectionString, 50);

                String oldLogicalNameDat = fileInfo.Rows[0]["name"].ToString(), oldLogicalNameLog = fileInfo.Rows[1]["name"].ToString();
                String oldPhysicalNameDat = fileInfo.Rows[0]["physical_name"].ToString(), oldPhysicalNameLog = fileInfo.Rows[1]["physical_name"].ToString();
                String newLogicalNameMDF = newDatabaseName;
                String newLogicalNameLDF = newDatabaseName + "_log";
                // Both new files go into the data file's folder, even when the log was elsewhere.
                // Renaming "calleria" in "D:\Data" to "calleria_old" gives
                // "D:\Data\calleria_old.mdf" and "D:\Data\calleria_old_log.ldf". The logical names
                // become "calleria_old" and "calleria_old_log".
                String newPhysicalNameMDF = new FileInfo(oldPhysicalNameDat).DirectoryName + @"\" + newDatabaseName + ".mdf";
                String newPhysicalNameLDF = new FileInfo(oldPhysicalNameDat).DirectoryName + @"\" + newDatabaseName + "_log.ldf";

                // Passing 0 as the session to spare spares none, because only sessions above 50
                // are considered; the killer's own connection is excluded by its hostname.
                KillAllSPID(sqlServerName, sqlInstance, sqlPort, userid, password, oldDatabaseName,0);
                
                sqlcb.InitialCatalog = "master";
                sqlcon = SQLConnection.Open(sqlcb.ConnectionString);

                // The history is cleared under the old name before the rename, and again under the
                // new name after it.
                clearBackupHistory(sqlcb.ConnectionString, oldDatabaseName);

                SqlCommand sqlc = new SqlCommand();                
                sqlc.Connection = sqlcon;
                sqlc.CommandType = CommandType.Text;
                // Single-user mode is entered around the rename and again around the logical file
                // changes, and it is released after each.
                sqlc.CommandText = "ALTER DATABASE [" + oldDatabaseName.Replace("]", "]]") + "] SET SINGLE_USER";
                sqlc.ExecuteNonQuery();
                sqlc.Dispose();

                sqlc = new SqlCommand();
                sqlc.Connection = sqlcon;
                sqlc.CommandType = CommandType.Text;
                sqlc.CommandText = "exec sp_renamedb '" + oldDatabaseName.Replace("'", "''") + "','" + newDatabaseName.Replace("'", "''") + "'";
                sqlc.Connection = sqlcon;
                sqlc.ExecuteNonQuery();
                sqlc.Dispose();

                sqlc = new SqlCommand();
                sqlc.Connection = sqlcon;
                sqlc.CommandType = CommandType.Text;
                sqlc.CommandText = "ALTER DATABASE [" + newDatabaseName.Replace("]", "]]") + "] SET MULTI_USER";
                sqlc.ExecuteNonQuery();
                sqlc.Dispose();

                clearBackupHistory(sqlcb.ConnectionString, newDatabaseName);

                sqlc = new SqlCommand();
                sqlc.Connection = sqlcon;
                sqlc.CommandType = CommandType.Text;
                sqlc.CommandText = "ALTER DATABASE [" + newDatabaseName.Replace("]", "]]") + "] SET SINGLE_USER";
                sqlc.ExecuteNonQuery();
                sqlc.Dispose();

                sqlc = new SqlCommand();
                sqlc.Connection = sqlcon;
                sqlc.CommandType = CommandType.Text;
                sqlc.CommandText = "ALTER DATABASE [" + newDatabaseName.Replace("]", "]]") + "] MODIFY FILE (NAME=N'" + oldLogicalNameDat.Replace("'", "''") + "', NEWNAME=N'" + newLogicalNameMDF.Replace("'", "''") + "')";
                sqlc.ExecuteNonQuery();
                sqlc.Dispose();
                
                sqlc = new SqlCommand();
                sqlc.Connection = sqlcon;
                sqlc.CommandType = CommandType.Text;
                sqlc.CommandText = "ALTER DATABASE [" + newDatabaseName.Replace("]", "]]") + "] MODIFY FILE (NAME=N'" + oldLogicalNameLog.Replace("'", "''") + "', NEWNAME=N'" + newLogicalNameLDF.Replace("'", "''") + "')";
                sqlc.ExecuteNonQuery();
                sqlc.Dispose();

                sqlc = new SqlCommand();
                sqlc.Connection = sqlcon;
                sqlc.CommandType = CommandType.Text;
                sqlc.CommandText = "ALTER DATABASE [" + newDatabaseName.Replace("]", "]]") + "] SET MULTI_USER";
                sqlc.ExecuteNonQuery();
                sqlc.Dispose();

                sqlc = new SqlCommand();
                sqlc.Connection = sqlcon;
                sqlc.CommandType = CommandType.Text;
                // The database is detached so its files are closed and can be copied and deleted
                // below.
                sqlc.CommandText = "EXEC sp_detach_db @dbname = N'" + newDatabaseName.Replace("'", "''") + "'";
                sqlc.ExecuteNonQuery();
                sqlc.Dispose();

                // Copying and then deleting, instead of moving, leaves the originals in place
                // until both copies have succeeded.
                File.Copy(oldPhysicalNameDat, newPhysicalNameMDF, true);
                File.Copy(oldPhysicalNameLog, newPhysicalNameLDF, true);
                File.Delete(oldPhysicalNameDat);
                File.Delete(oldPhysicalNameLog);

                sqlc = new SqlCommand();
                sqlc.Connection = sqlcon;
                sqlc.CommandType = CommandType.Text;
                // Attaching the renamed files brings the database back under its new name, and the
                // logical names inside already match.
                sqlc.CommandText = "CREATE DATABASE [" + newDatabaseName.Replace("]", "]]") + "] ON ( FILENAME = N'" + newPhysicalNameMDF.Replace("'", "''")
                                                                            + "' ),( FILENAME = N'" + newPhysicalNameLDF.Replace("'", "''") + "' ) FOR ATTACH";
                sqlc.ExecuteNonQuery();
                sqlc.Dispose();

                SQLConnection.Close(sqlcon);
                sqlcb.Clear();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                SQLConnection.Close(sqlcon);
            }
        }
        #endregion

        /// <summary>
        /// Kills every session attached to killDatabaseName except sessions with spid 50 or below,
        /// its own connection (hostname "vstkillspid") and skipKillSPId. A failed kill of one
        /// session is ignored and the rest continue. Errors while reading the list are rethrown.
        /// </summary>
        public static void KillAllSPID(String sqlServerName, String sqlInstance, String sqlPort, String userid, String password, String killDatabaseName, Int32 skipKillSPId)
        {
            SqlConnection sqlcon = null;

            try
            {
                String dataSource = SetSQLServerDataSource(sqlServerName, sqlInstance, sqlPort);

                SqlConnectionStringBuilder sqlcb = new SqlConnectionStringBuilder();
                sqlcb.UserID = userid;
                sqlcb.Password = password;
                sqlcb.DataSource = dataSource;
                sqlcb.InitialCatalog = "master";
                sqlcb.WorkstationID = "vstkillspid";

                sqlcon = new SqlConnection(sqlcb.ConnectionString);

                SqlCommand sqlc = new SqlCommand();                
                DataTable SQLResult = new DataTable();
                sqlcon.Open();
                sqlc.CommandTimeout = 0;
                sqlc.CommandType = CommandType.Text;
                // sysprocesses is joined to sys.databases on dbid to match sessions by database
                // name. skipKillSPId is appended as a number.
                sqlc.CommandText = "select sysd.name, sysp.hostname, sysp.spid from sysprocesses as sysp inner join sys.databases as sysd on " +
                    "sysd.database_id=sysp.dbid where sysp.hostname<>'vstkillspid' and sysp.spid>50 and sysd.name='" + killDatabaseName.Replace("'", "''") + "' and sysp.spid<>" + skipKillSPId;
                sqlc.Connection = sqlcon;
                SQLResult.Load(sqlc.ExecuteReader());
                sqlc.Dispose();

                foreach (DataRow spidInfo in SQLResult.Rows)
                {
                    try
                    {
                        sqlc = new SqlCommand();
                        // Each kill runs on the same connection that listed the sessions, with one
                        // statement per session ID.
                        sqlc.CommandText = "kill " + spidInfo["spid"].ToString();
                        sqlc.CommandType = CommandType.Text;
                        sqlc.Connection = sqlcon;
                        sqlc.ExecuteNonQuery();
                        sqlc.Dispose();
                    }
                    catch
                    {
                    }
                }

                SQLConnection.Close(sqlcon);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                SQLConnection.Close(sqlcon);
            }
        }

        /// <summary>
        /// Kills sessions with spid above 50 in every database, provided their hostname is not
        /// "vstkillspid", not empty and not in excludeWorkstationID. A failed kill of one session
        /// is ignored. Errors while reading the list are rethrown.
        /// </summary>
        public static void KillAllSPID(String sqlServerName, String sqlInstance, String sqlPort, String userid, String password, String excludeWorkstationID)
        {
            SqlConnection sqlcon = null;

            try
            {
                String dataSource = SetSQLServerDataSource(sqlServerName, sqlInstance, sqlPort);

                SqlConnectionStringBuilder sqlcb = new SqlConnectionStringBuilder();
                sqlcb.UserID = userid;
                sqlcb.Password = password;
                sqlcb.DataSource = dataSource;
                sqlcb.InitialCatalog = "master";
                sqlcb.WorkstationID = "vstkillspid";

                sqlcon = new SqlConnection(sqlcb.ConnectionString);

                SqlCommand sqlc = new SqlCommand();
                DataTable SQLResult = new DataTable();
                sqlcon.Open();
                sqlc.CommandTimeout = 0;
                sqlc.CommandType = CommandType.Text;
                // excludeWorkstationID is pasted into NOT IN unchanged, so it must be a quoted
                // list such as "'DBMaintainOpen','PC1'". An empty string adds '' instead, giving
                // not in('vstkillspid','',''). No database filter applies here.
                sqlc.CommandText = "select sysd.name, sysp.hostname, sysp.spid from sysprocesses as sysp inner join sys.databases as sysd on " +
                    "sysd.database_id=sysp.dbid where sysp.spid>50 and sysp.hostname not in('vstkillspid','',"
                + ((excludeWorkstationID.Length > 0) ? (excludeWorkstationID) : ("''")) + ")";
                sqlc.Connection = sqlcon;
                SQLResult.Load(sqlc.ExecuteReader());
                sqlc.Dispose();

                foreach (DataRow spidInfo in SQLResult.Rows)
                {
                    try
                    {
                        sqlc = new SqlCommand();
                        sqlc.CommandText = "kill " + spidInfo["spid"].ToString();
                        sqlc.CommandType = CommandType.Text;
                        sqlc.Connection = sqlcon;
                        sqlc.ExecuteNonQuery();
                        sqlc.Dispose();
                    }
                    catch
                    {
                    }
                }

                SQLConnection.Close(sqlcon);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                SQLConnection.Close(sqlcon);
            }
        }
    }
}
