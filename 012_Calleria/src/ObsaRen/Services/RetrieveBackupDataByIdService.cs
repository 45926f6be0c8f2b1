using System;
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
