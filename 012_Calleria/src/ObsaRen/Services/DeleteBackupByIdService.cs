using System;

namespace ObsaRen
{
    public class DeleteBackupByIdService : IDeleteBackupById
    {
        public objDeleteBackupData DeleteBackupById(objDeleteBackupData request)
        {
            objDeleteBackupData reply = new objDeleteBackupData() { SystemName = request.SystemName, BackupId = request.BackupId, Error = false, Message = "" };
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
