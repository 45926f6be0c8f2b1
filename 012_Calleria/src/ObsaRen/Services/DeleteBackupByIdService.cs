using System;
using System.Transactions;

namespace ObsaRen
{
    public class DeleteBackupByIdService : IDeleteBackupById
    {
        public objDeleteBackupData DeleteBackupById(objDeleteBackupData request)
        {
            objDeleteBackupData reply = new objDeleteBackupData() { SystemName = request.SystemName, BackupId = request.BackupId, Error = false, Message = "" };
            // The host hands the call an ambient transaction that never ends; the work runs outside
            // it so SqlClient does not enlist (and lock the database for every later writer).
            using (new TransactionScope(TransactionScopeOption.Suppress))
            try
            {
                ServerURLKeys.Validate(request.EntryKey, request.PassKey);
                BackupStore.Delete(request.BackupId);
                reply.Message = "Backup id " + request.BackupId + " deleted.";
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
