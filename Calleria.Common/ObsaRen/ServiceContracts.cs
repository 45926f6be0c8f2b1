using System.ServiceModel;

namespace ObsaRen
{
    // The server's web service contracts (one .svc each), shared by the ObsaRen site and its
    // client ServerIISRequest. basicHttpBinding.

    [ServiceContract]
    public interface ITakeBackup
    {
        [OperationContract]
        objTakeBackup TakeBackup(objTakeBackup request);
    }

    [ServiceContract]
    public interface IRetrieveBackupDataById
    {
        [OperationContract]
        objRetrieveBackupData RetrieveBackupDataById(objRetrieveBackupData request);
    }

    [ServiceContract]
    public interface IDeleteBackupById
    {
        [OperationContract]
        objDeleteBackupData DeleteBackupById(objDeleteBackupData request);
    }

    /// <summary>
    /// The other server calls: the backup file action BackupNotify polls, the manual backup
    /// reminder, and the licence update melteLor asks for (both answered in objTakeBackup's
    /// Error and Message).
    /// </summary>
    [ServiceContract]
    public interface IServerIIS
    {
        [OperationContract]
        objBackupFileAction BackupFileAction(objBackupFileAction request);

        [OperationContract]
        objTakeBackup ManualBackupRemainder(objTakeBackup request);

        [OperationContract]
        objTakeBackup LicenseUpdate(objTakeBackup request);
    }
}
