/*
 * Keeps a record of each backup in server_backup_data and its .bak file in the backupdb folder.
 * Take inserts a "Running" row first, runs the backup, then stores the file name and size and
 * marks the row "Completed"; on failure it deletes the row and rethrows. Get, Latest and IdOfFile
 * read those rows, and Delete removes the file and then the row. Each call opens its own
 * connection from the calleriaConnectionString setting and disposes it before returning.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Web;
using Calleria.Tools.Common;

namespace ObsaRen
{
    /// <summary>
    /// The backups this site takes: each a .bak of the site's database in the backupdb folder
    /// (served under the backupdb URL), recorded in server_backup_data with its state.
    /// </summary>
    internal static class BackupStore
    {
        /// <summary>
        /// Looked up on every access, so a changed config applies to the next call.
        /// </summary>
        internal static string ConnectionString
        {
            get { return ConfigurationManager.ConnectionStrings["calleriaConnectionString"].ConnectionString; }
        }

        internal static string BackupFolder
        {
            get { return Path.Combine(HttpRuntime.AppDomainAppPath, "backupdb"); }
        }

        private static DataTable select(string sql, int backupId)
        {
            using (SqlConnection con = SQLConnection.Open(ConnectionString))
            using (SqlCommand cmd = new SqlCommand(sql, con))
            {
                cmd.Parameters.AddWithValue("@id", backupId);
                DataTable dt = new DataTable();
                dt.Load(cmd.ExecuteReader());
                return dt;
            }
        }

        /// <summary>
        /// Returns the first column of the first row, or null when the statement yields no rows, as
        /// updates and deletes do.
        /// </summary>
        private static object execute(string sql, params SqlParameter[] parameters)
        {
            using (SqlConnection con = SQLConnection.Open(ConnectionString))
            using (SqlCommand cmd = new SqlCommand(sql, con))
            {
                cmd.Parameters.AddRange(parameters);
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// Backs the database up through SQLDB's backup and returns the new backup id. The row
        /// reads "Running" while the backup is written, so BackupFileAction can tell clients.
        /// </summary>
        internal static int Take(string systemName)
        {
            // Server, login and database all come from the site's own connection string;
            // InitialCatalog names both the database and the backup file.
            SqlConnectionStringBuilder cb = new SqlConnectionStringBuilder(ConnectionString);
            // The insert and scope_identity run in one batch, so the id is this row's; for
            // database "calleria" and id 42 the backup base name becomes "calleria_42".
            int id = Convert.ToInt32(execute("insert into server_backup_data(sbd_system_name, sbd_database_name, sbd_status, sbd_backup_ts) values(@system, @database, 'Running', getdate()); select scope_identity()",
                new SqlParameter("@system", systemName ?? ""), new SqlParameter("@database", cb.InitialCatalog)));
            try
            {
                // The returned value is treated as the full path of the written file.
                string backupFile = SQLDB.NormalTakeBackup(cb.DataSource, "", "", cb.UserID, cb.Password, cb.InitialCatalog, BackupFolder, cb.InitialCatalog + "_" + id, false);
                // Only the part after the last backslash is stored, e.g. "D:\b\calleria_42.bak"
                // gives "calleria_42.bak"; the size is read from the file on disk.
                execute("update server_backup_data set sbd_file_name=@file, sbd_file_size=@size, sbd_status='Completed' where sbd_id=@id",
                    new SqlParameter("@file", backupFile.Substring(backupFile.LastIndexOf('\\') + 1)), new SqlParameter("@size", new FileInfo(backupFile).Length), new SqlParameter("@id", id));
            }
            catch
            {
                // Without this delete the "Running" row would stay, and Latest("Running") would
                // keep reporting a backup in progress; throw keeps the original stack trace.
                execute("delete from server_backup_data where sbd_id=@id", new SqlParameter("@id", id));
                throw;
            }
            return id;
        }

        internal static DataRow Get(int backupId)
        {
            DataTable dt = select("select sbd_id, sbd_file_name, sbd_file_size, sbd_status, sbd_backup_ts from server_backup_data where sbd_id=@id", backupId);
            if (dt.Rows.Count.Equals(0))
            {
                throw new Exception("Backup id " + backupId + " not found.");
            }
            return dt.Rows[0];
        }

        internal static void Delete(int backupId)
        {
            // Get throws for an unknown id before anything is removed; a file already gone is
            // skipped so the row can still be deleted.
            string file = Path.Combine(BackupFolder, Get(backupId)["sbd_file_name"].ToString());
            if (File.Exists(file))
            {
                File.Delete(file);
            }
            execute("delete from server_backup_data where sbd_id=@id", new SqlParameter("@id", backupId));
        }

        /// <summary>The newest row in that state, or null.</summary>
        internal static DataRow Latest(string status)
        {
            // Newest means highest sbd_id, not latest sbd_backup_ts.
            using (SqlConnection con = SQLConnection.Open(ConnectionString))
            using (SqlCommand cmd = new SqlCommand("select top 1 sbd_id, sbd_file_name, sbd_file_size, sbd_backup_ts from server_backup_data where sbd_status=@status order by sbd_id desc", con))
            {
                cmd.Parameters.AddWithValue("@status", status);
                DataTable dt = new DataTable();
                dt.Load(cmd.ExecuteReader());
                return dt.Rows.Count > 0 ? dt.Rows[0] : null;
            }
        }

        internal static int IdOfFile(string fileName)
        {
            object id = execute("select sbd_id from server_backup_data where sbd_file_name=@file", new SqlParameter("@file", fileName));
            // Null means no row matched, DBNull a matching row with a null id; if several rows
            // share the name, the first row's id is used.
            if (id == null || id == DBNull.Value)
            {
                throw new Exception("Backup file " + fileName + " not found.");
            }
            return Convert.ToInt32(id);
        }
    }
}
