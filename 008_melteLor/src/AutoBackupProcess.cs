using System;
using System.Collections.Generic;
using System.Data;
using Calleria.Tools.Common;
using GarreDor.Common;

namespace melteLor
{
    /// <summary>
    /// One auto-backup check: the first active autobackup_schedule slot whose time ("HH:mm") has
    /// come today and has not yet run today starts AutoBackup.TakeBackup, full or incremental,
    /// which restarts the timer when done; otherwise the timer is restarted here.
    /// </summary>
    public class AutoBackupProcess
    {
        private static readonly Dictionary<int, DateTime> lastPass = new Dictionary<int, DateTime>();

        public void checkAutoBackupProcess(System.Timers.Timer arg_AutoBackupTimer)
        {
            try
            {
                GlobalVariables.ReadINI();
                DataTable schedule = SQLDT.dataTable("select abs_id, abs_time, abs_incremental from autobackup_schedule where abs_active=1 order by abs_time", GlobalVariables.SqlConnectionString, 500);
                string now = DateTime.Now.ToString("HH:mm");
                foreach (DataRow slot in schedule.Rows)
                {
                    int slotId = Convert.ToInt32(slot["abs_id"]);
                    DateTime last;
                    if (string.CompareOrdinal(now, slot["abs_time"].ToString().Trim()) >= 0 && !(lastPass.TryGetValue(slotId, out last) && last.Equals(DateTime.Today)))
                    {
                        lastPass[slotId] = DateTime.Today;
                        new AutoBackup().TakeBackup(arg_AutoBackupTimer, Convert.ToBoolean(slot["abs_incremental"]));
                        return;
                    }
                }
            }
            catch (Exception err)
            {
                new Log().WriteErrorLog(err);
            }
            arg_AutoBackupTimer.Start();
        }
    }
}
