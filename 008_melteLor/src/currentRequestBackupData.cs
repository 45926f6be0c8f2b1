using System;
using System.Collections.Generic;

namespace melteLor
{
    /// <summary>
    /// The backup request the listener is carrying out: who asked, when, and the files written.
    /// </summary>
    public class currentRequestBackupData
    {
        public string SystemName = "";
        public DateTime RequestTime;
        public bool Running;
        public List<string> BackupFiles = new List<string>();

        public void start(string systemName)
        {
            SystemName = systemName;
            RequestTime = DateTime.Now;
            BackupFiles.Clear();
            Running = true;
        }

        public void stop()
        {
            Running = false;
        }
    }
}
