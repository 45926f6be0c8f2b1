using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using GarreDor.Common;

namespace Calleria.Tools.Common
{
    /// <summary>
    /// The backup side of the settings: the server and login of Config.ini (read on construction),
    /// the backup_setting rows of the systems, and the list of databases to back up
    /// (backup_setting_database_name_list).
    /// </summary>
    public class databaseConSetting
    {
        public string installationPath;
        public string databaseServer;
        public string userName;
        public string password;

        public databaseConSetting()
        {
            GlobalVariables.ReadINI();
            installationPath = GlobalVariables.installpath;
            databaseServer = GlobalVariables.SQLServerDataSource;
            userName = GlobalVariables.SqlUserId;
            password = GlobalVariables.SqlPassword;
        }

        /// <summary>All backup_setting rows; withNoLock reads without waiting on writers.</summary>
        public DataView getDatabaseBackupSetting(bool withNoLock)
        {
            return SQLDV.DataView("select * from backup_setting" + (withNoLock ? " with(nolock)" : ""), SQLConnection.getServerConnection(500), 500);
        }

        /// <summary>The databases to back up (bsdnl_dbname).</summary>
        public DataView getDatabaseList()
        {
            return SQLDV.DataView("select bsdnl_dbname from backup_setting_database_name_list", SQLConnection.getServerConnection(500), 500);
        }

        /// <summary>Adds the backup_setting row of this system under the given system id.</summary>
        public void insertDatabaseBackupSetting(string systemId)
        {
            using (SqlConnection con = SQLConnection.Open(SQLConnection.getServerConnection(500)))
            using (SqlCommand cmd = new SqlCommand("insert into backup_setting(bs_system, bs_system_id, bs_isserver, bs_system_wise_backup_interval) values(@system, @systemId, @isServer, 0)", con))
            {
                cmd.Parameters.AddWithValue("@system", new common().getCurrentSystemName());
                cmd.Parameters.AddWithValue("@systemId", systemId);
                cmd.Parameters.AddWithValue("@isServer", GlobalVariables.IsServer ? 1 : 0);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>Adds the backup_setting row of this system unless it has one.</summary>
        public void insertDatabaseSetting()
        {
            string systemId = Calleria.Activation.NewVersionSystemID.get();
            DataView setting = getDatabaseBackupSetting(false);
            setting.RowFilter = "bs_system_id='" + systemId.Replace("'", "''") + "'";
            if (setting.Count.Equals(0))
            {
                insertDatabaseBackupSetting(systemId);
            }
        }

        /// <summary>
        /// Where a downloaded backup of the system is saved: its backup location (else the install
        /// folder's backup folder), named after the database, SQL version and time. excludeDB is the
        /// system name when backup_exclude_system lists this system, else "".
        /// </summary>
        public string getDatabaseBackupZipFileName(string systemId, string sqlVersion, out string excludeDB)
        {
            string systemName = new common().getCurrentSystemName();
            excludeDB = "";
            using (SqlConnection con = SQLConnection.Open(SQLConnection.getServerConnection(500)))
            {
                SqlCommand cmd = new SqlCommand("select bes_system_name from backup_exclude_system where bes_system_name=@system", con);
                cmd.Parameters.AddWithValue("@system", systemName);
                if (cmd.ExecuteScalar() != null)
                {
                    excludeDB = systemName;
                }
                cmd = new SqlCommand("select bs_backup_location from backup_setting where bs_system_id=@systemId", con);
                cmd.Parameters.AddWithValue("@systemId", systemId);
                string location = ("" + cmd.ExecuteScalar()).Trim();
                if (location.Equals(""))
                {
                    location = Path.Combine(installationPath, "backup");
                }
                Directory.CreateDirectory(location);
                return Path.Combine(location, GlobalVariables.SqlDatabaseName + "_" + sqlVersion + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".bak");
            }
        }
    }
}
