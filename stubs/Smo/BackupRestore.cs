// Stand-in for SMO's Backup and Restore (Microsoft.SqlServer.SmoExtended): each builds the T-SQL
// BACKUP / RESTORE statement its properties describe and sends it to the server. Only the members
// the project calls.
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace Microsoft.SqlServer.Management.Smo
{
    public enum BackupActionType { Database = 0, Files = 1, Log = 2 }
    public enum RestoreActionType { Database = 0, Files = 1, OnlinePage = 2, OnlineFiles = 3, Log = 4 }
    public enum DeviceType { LogicalDevice = 0, Tape = 1, File = 2, Pipe = 3, VirtualDevice = 4, Url = 5 }
    public enum BackupTruncateLogType { TruncateOnly = 0, NoTruncate = 1, Truncate = 2 }

    public class BackupDeviceItem
    {
        public BackupDeviceItem(string name, DeviceType deviceType)
        {
            Name = name;
            DeviceType = deviceType;
        }

        public string Name { get; set; }
        public DeviceType DeviceType { get; set; }

        internal string ToSql()
        {
            return (DeviceType == DeviceType.File ? "DISK" : DeviceType == DeviceType.Tape ? "TAPE" : DeviceType == DeviceType.Url ? "URL" : "") + " = N'" + Name.Replace("'", "''") + "'";
        }
    }

    public class BackupDeviceList : List<BackupDeviceItem>
    {
        public void AddDevice(string name, DeviceType deviceType)
        {
            Add(new BackupDeviceItem(name, deviceType));
        }

        internal string ToSql()
        {
            return string.Join(", ", ConvertAll(d => d.ToSql()).ToArray());
        }
    }

    public class RelocateFile
    {
        public RelocateFile(string logicalFileName, string physicalFileName)
        {
            LogicalFileName = logicalFileName;
            PhysicalFileName = physicalFileName;
        }

        public string LogicalFileName { get; set; }
        public string PhysicalFileName { get; set; }
    }

    public abstract class BackupRestoreBase
    {
        public string Database;
        public BackupDeviceList Devices = new BackupDeviceList();
    }

    public class Backup : BackupRestoreBase
    {
        public BackupActionType Action = BackupActionType.Database;
        public string BackupSetDescription, BackupSetName;
        public bool Initialize, Checksum, ContinueAfterError, Incremental, FormatMedia;
        public DateTime ExpirationDate = DateTime.MinValue;
        public BackupTruncateLogType LogTruncation = BackupTruncateLogType.Truncate;

        public void SqlBackup(Server srv)
        {
            // BackupActionType.Files is written as a plain BACKUP DATABASE with no file list,
            // whereas SMO backs up only the files named in DatabaseFiles and DatabaseFileGroups.
            string sql = "BACKUP " + (Action == BackupActionType.Log ? "LOG" : "DATABASE") + " [" + Database.Replace("]", "]]") + "] TO " + Devices.ToSql() + " WITH ";
            var with = new List<string>();
            if (Incremental) with.Add("DIFFERENTIAL");
            with.Add(Initialize ? "INIT" : "NOINIT");
            if (FormatMedia) with.Add("FORMAT");
            if (BackupSetName != null) with.Add("NAME = N'" + BackupSetName.Replace("'", "''") + "'");
            if (BackupSetDescription != null) with.Add("DESCRIPTION = N'" + BackupSetDescription.Replace("'", "''") + "'");
            if (ExpirationDate != DateTime.MinValue) with.Add("EXPIREDATE = N'" + ExpirationDate.ToString("yyyy-MM-dd HH:mm:ss") + "'");
            if (Checksum) with.Add("CHECKSUM");
            if (ContinueAfterError) with.Add("CONTINUE_AFTER_ERROR");
            if (Action == BackupActionType.Log && LogTruncation == BackupTruncateLogType.NoTruncate) with.Add("NO_TRUNCATE");
            srv.ConnectionContext.ExecuteNonQuery(sql + string.Join(", ", with.ToArray()));
        }
    }

    public class Restore : BackupRestoreBase
    {
        public RestoreActionType Action = RestoreActionType.Database;
        public List<RelocateFile> RelocateFiles = new List<RelocateFile>();

        public void SqlRestore(Server srv)
        {
            // RestoreActionType.Files, OnlinePage and OnlineFiles all become a plain RESTORE
            // DATABASE here with no file or page list, unlike SMO, which restores only the named
            // files or pages.
            string sql = "RESTORE " + (Action == RestoreActionType.Log ? "LOG" : "DATABASE") + " [" + Database.Replace("]", "]]") + "] FROM " + Devices.ToSql();
            var with = RelocateFiles.ConvertAll(r => "MOVE N'" + r.LogicalFileName.Replace("'", "''") + "' TO N'" + r.PhysicalFileName.Replace("'", "''") + "'");
            if (with.Count > 0) sql += " WITH " + string.Join(", ", with.ToArray());
            srv.ConnectionContext.ExecuteNonQuery(sql);
        }

        /// <summary>False when the server finds the backup set unreadable, as in SMO.</summary>
        public bool SqlVerify(Server srv)
        {
            try
            {
                srv.ConnectionContext.ExecuteNonQuery("RESTORE VERIFYONLY FROM " + Devices.ToSql());
                return true;
            }
            catch (SqlException)
            {
                return false;
            }
        }
    }
}
