using System.Data;
using Calleria.Tools.Common;

namespace melteLor
{
    /// <summary>
    /// Where a system's requested backups go: its backup_setting row's backup location, else
    /// the install folder's backup\&lt;system&gt; folder.
    /// </summary>
    public class BackupDatabaseSetting
    {
        public string getBackupLocation(databaseConSetting dcs, string systemName)
        {
            DataView setting = dcs.getDatabaseBackupSetting(false);
            setting.RowFilter = "Bs_system='" + systemName.Replace("'", "''") + "'";
            if (setting.Count > 0 && !setting[0]["Bs_backup_location"].ToString().Trim().Equals(""))
            {
                return setting[0]["Bs_backup_location"].ToString();
            }
            return dcs.installationPath + "\\backup\\" + systemName;
        }
    }
}
