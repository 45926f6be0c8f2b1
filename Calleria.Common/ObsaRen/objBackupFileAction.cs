using System.Runtime.Serialization;

namespace ObsaRen
{
    /// <summary>
    /// Asks the server which backup file this system may download (BackupFileNameWithPath empty)
    /// or confirms the download of one (BackupFileNameWithPath set), and carries the answer back:
    /// a backup still running, or the file's URL under the backupdb address and its size.
    /// </summary>
    [DataContract]
    public class objBackupFileAction
    {
        [DataMember(Name = "PassKey")]
        public string PassKey { get; set; }

        [DataMember(Name = "EntryKey")]
        public string EntryKey { get; set; }

        [DataMember(Name = "SystemName")]
        public string SystemName { get; set; }

        [DataMember(Name = "Error")]
        public bool Error { get; set; }

        [DataMember(Name = "Message")]
        public string Message { get; set; }

        [DataMember(Name = "BackupProcessStarted")]
        public bool BackupProcessStarted { get; set; }

        [DataMember(Name = "BackupProcessMessage")]
        public string BackupProcessMessage { get; set; }

        [DataMember(Name = "BackupURL")]
        public string BackupURL { get; set; }

        [DataMember(Name = "SystemUniqueID")]
        public string SystemUniqueID { get; set; }

        [DataMember(Name = "FileSize")]
        public long FileSize { get; set; }

        [DataMember(Name = "BackupFileNameWithPath")]
        public string BackupFileNameWithPath { get; set; }
    }
}
