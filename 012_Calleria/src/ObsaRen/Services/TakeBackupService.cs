using System;
using System.Transactions;

namespace ObsaRen
{
    public class TakeBackupService : ITakeBackup
    {
        public objTakeBackup TakeBackup(objTakeBackup request)
        {
            objTakeBackup reply = new objTakeBackup() { SystemName = request.SystemName, IsServer = request.IsServer, Error = false, Message = "" };
            // The host hands the call an ambient transaction that never ends; the work runs outside
            // it so SqlClient does not enlist (and lock the database for every later writer).
            using (new TransactionScope(TransactionScopeOption.Suppress))
            try
            {
                ServerURLKeys.Validate(request.EntryKey, request.PassKey);
                int backupId = BackupStore.Take(request.SystemName);
                reply.Message = "Backup taken. Backup id " + backupId + ".";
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
