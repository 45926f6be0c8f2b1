using System;
using System.Configuration;
using System.Transactions;
using System.Data;
using System.IO;
using Calleria.Activation;
using GarreDor.Common;

namespace ObsaRen
{
    public class ServerIISService : IServerIIS
    {
        /// <summary>
        /// With BackupFileNameWithPath empty: a running backup, else the newest backup to download
        /// (BackupURL empty when there is none). With it set: the client has the file, and the
        /// backup is removed.
        /// </summary>
        public objBackupFileAction BackupFileAction(objBackupFileAction request)
        {
            objBackupFileAction reply = new objBackupFileAction() { SystemName = request.SystemName, SystemUniqueID = request.SystemUniqueID, Error = false, Message = "", BackupURL = "" };
            // The host hands the call an ambient transaction that never ends; the work runs outside
            // it so SqlClient does not enlist (and lock the database for every later writer).
            using (new TransactionScope(TransactionScopeOption.Suppress))
            try
            {
                ServerURLKeys.Validate(request.EntryKey, request.PassKey);
                if (!string.IsNullOrEmpty(request.BackupFileNameWithPath))
                {
                    BackupStore.Delete(BackupStore.IdOfFile(Path.GetFileName(request.BackupFileNameWithPath)));
                    return reply;
                }
                DataRow running = BackupStore.Latest("Running");
                if (running != null)
                {
                    reply.BackupProcessStarted = true;
                    reply.BackupProcessMessage = "Server database backup is going on since " + running["sbd_backup_ts"] + ".";
                    return reply;
                }
                DataRow completed = BackupStore.Latest("Completed");
                if (completed != null)
                {
                    reply.BackupURL = completed["sbd_file_name"].ToString();
                    reply.FileSize = Convert.ToInt64(completed["sbd_file_size"]);
                    reply.BackupFileNameWithPath = Path.Combine(BackupStore.BackupFolder, reply.BackupURL);
                }
            }
            catch (Exception ex)
            {
                reply.Error = true;
                reply.Message = ex.Message;
            }
            return reply;
        }

        /// <summary>
        /// A reminder in Message when the server holds no backup taken within the last day.
        /// </summary>
        public objTakeBackup ManualBackupRemainder(objTakeBackup request)
        {
            objTakeBackup reply = new objTakeBackup() { SystemName = request.SystemName, IsServer = request.IsServer, Error = false, Message = "" };
            // The host hands the call an ambient transaction that never ends; the work runs outside
            // it so SqlClient does not enlist (and lock the database for every later writer).
            using (new TransactionScope(TransactionScopeOption.Suppress))
            try
            {
                ServerURLKeys.Validate(request.EntryKey, request.PassKey);
                DataRow completed = BackupStore.Latest("Completed");
                if (completed == null)
                {
                    reply.Message = "No database backup is kept on the server. Please take a manual backup.";
                }
                else if (Convert.ToDateTime(completed["sbd_backup_ts"]) < DateTime.Now.AddDays(-1))
                {
                    reply.Message = "The last database backup was taken on " + completed["sbd_backup_ts"] + ". Please take a manual backup.";
                }
            }
            catch (Exception ex)
            {
                reply.Error = true;
                reply.Message = ex.Message;
            }
            return reply;
        }

        /// <summary>
        /// Updates the licence from the server's side; Error carries the refusal.
        /// </summary>
        public objTakeBackup LicenseUpdate(objTakeBackup request)
        {
            objTakeBackup reply = new objTakeBackup() { SystemName = request.SystemName, IsServer = request.IsServer, Error = false, Message = "" };
            // The host hands the call an ambient transaction that never ends; the work runs outside
            // it so SqlClient does not enlist (and lock the database for every later writer).
            using (new TransactionScope(TransactionScopeOption.Suppress))
            try
            {
                ServerURLKeys.Validate(request.EntryKey, request.PassKey);
                // The install's settings (Config.ini: CRM server, SQL login), read as the other programs read them.
                GlobalVariables.mServerArgumentInstallationPath = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["InstallPath"]));
                GlobalVariables.ReadINI();
                License.Update(true, BackupStore.ConnectionString);
                woLicense.Update();
            }
            catch (Exception ex)
            {
                reply.Error = true;
                reply.Message = ex.Message;
            }
            return reply;
        }
    }
}
