using System;

namespace ObsaRen
{
    public class TakeBackupService : ITakeBackup
    {
        public objTakeBackup TakeBackup(objTakeBackup request)
        {
            objTakeBackup reply = new objTakeBackup() { SystemName = request.SystemName, IsServer = request.IsServer, Error = false, Message = "" };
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
