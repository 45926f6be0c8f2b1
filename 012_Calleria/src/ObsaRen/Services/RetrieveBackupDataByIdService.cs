using System;
using System.Transactions;
using System.Data;

namespace ObsaRen
{
    /// <summary>
    /// Answers with the backup's file name in Message: the file is downloaded from the backupdb
    /// URL followed by that name.
    /// </summary>
    public class RetrieveBackupDataByIdService : IRetrieveBackupDataById
    {
        public objRetrieveBackupData RetrieveBackupDataById(objRetrieveBackupData request)
        {
            objRetrieveBackupData reply = new objRetrieveBackupData() { SystemName = request.SystemName, BackupId = request.BackupId, Error = false, Message = "" };
            // The host hands the call an ambient transaction that never ends; the work runs outside
            // it so SqlClient does not enlist (and lock the database for every later writer).
            using (new TransactionScope(TransactionScopeOption.Suppress))
            try
            {
                ServerURLKeys.Validate(request.EntryKey, request.PassKey);
                DataRow backup = BackupStore.Get(request.BackupId);
                if (!backup["sbd_status"].ToString().Equals("Completed"))
                {
                    throw new Exception("Backup id " + request.BackupId + " is " + backup["sbd_status"] + ".");
                }
                reply.Message = backup["sbd_file_name"].ToString();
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
