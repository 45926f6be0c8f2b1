/*
 * All the work runs in the constructor, so creating the object takes the backup. Databases are
 * backed up one after another over a single connection. A failure on any of them stops the rest,
 * while the files already written stay on disk.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using GarreDor.Common;
using Calleria.Tools.Common;

namespace Calleria.Shortcut
{
    /// <summary>
    /// A manual backup: each database of the backup list (backup_setting_database_name_list) is
    /// written by BACKUP DATABASE into the given folder as &lt;prefix&gt;&lt;database&gt;[_&lt;day&gt;&lt;month&gt;&lt;year&gt;].bak,
    /// replacing a file of the same name. The session runs under the workstation id
    /// DORREZOAppExitBackupTaken&lt;machine&gt;, which BackupNotify watches to show that a backup is
    /// going on. Errors are logged and thrown to the caller.
    /// </summary>
    public class manualBackup
    {
        public manualBackup(string backupSaveLocation, bool backupFileNameWithDate, string backupFileNamePrefix)
        {
            Log log = new Log();
            try
            {
                // This must run first, because the server, user and password set below come from
                // GlobalVariables.
                GlobalVariables.ReadINI();
                if (!Directory.Exists(backupSaveLocation))
                {
                    Directory.CreateDirectory(backupSaveLocation);
                }

                SqlConnectionStringBuilder sqlcb = new SqlConnectionStringBuilder();
                sqlcb.DataSource = GlobalVariables.SQLServerDataSource;
                // Connecting to master lets BACKUP name any database in the list. The one session
                // stays open for the whole loop, so its workstation id is visible until the last
                // backup ends.
                sqlcb.InitialCatalog = "master";
                sqlcb.UserID = GlobalVariables.SqlUserId;
                sqlcb.Password = GlobalVariables.SqlPassword;
                sqlcb.WorkstationID = "DORREZOAppExitBackupTaken" + Environment.MachineName;

                DataView databaseList = new databaseConSetting().getDatabaseList();
                using (SqlConnection sqlcon = new SqlConnection(sqlcb.ConnectionString))
                {
                    sqlcon.Open();
                    for (int i = 0; i < databaseList.Count; i++)
                    {
                        string databaseName = databaseList[i]["bsdnl_dbname"].ToString();
                        string backupFileName = backupFileNamePrefix + databaseName;
                        if (backupFileNameWithDate)
                        {
                            // The parts are not zero-padded: day 5 of month 3 gives "_53" followed
                            // by the year.
                            backupFileName += "_" + DateTime.Now.Day + DateTime.Now.Month + DateTime.Now.Year;
                        }
                        backupFileName = Path.Combine(backupSaveLocation, backupFileName + ".bak");
                        if (File.Exists(backupFileName))
                        {
                            // Any earlier file of the same name is removed before the backup
                            // writes it again.
                            File.Delete(backupFileName);
                        }

                        using (SqlCommand sqlcmd = new SqlCommand("BACKUP DATABASE @databaseName TO DISK = @backupFileName WITH INIT, NAME = @backupName", sqlcon))
                        {
                            // Zero removes the time limit, since backing up a large database can
                            // take far longer than the default command timeout.
                            sqlcmd.CommandTimeout = 0;
                            sqlcmd.Parameters.AddWithValue("@databaseName", databaseName);
                            sqlcmd.Parameters.AddWithValue("@backupFileName", backupFileName);
                            sqlcmd.Parameters.AddWithValue("@backupName", databaseName + "-Manual Database Backup");
                            sqlcmd.ExecuteNonQuery();
                        }
                        log.WriteBackupTakenInformationLog("Manual backup of " + databaseName + " taken in " + backupFileName);
                    }
                }
            }
            catch (Exception ex)
            {
                log.WriteBackupTakenErrorLog("Manual backup into " + backupSaveLocation + " failed. " + ex.Message);
                // The bare throw keeps the original exception and stack trace after the failure
                // and folder have been logged.
                throw;
            }
        }
    }
}
