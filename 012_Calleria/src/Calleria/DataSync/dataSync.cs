using System;
using System.Data;
using System.Windows.Forms;
using Calleria.Tools.Common;

namespace Calleria.DataSync
{
    /// <summary>
    /// Runs one configured table's sync on the calling thread: outBound.sync (local to the remote
    /// web-order database) or inBound.sync (remote to local). The table's busy mark drSE["Status"]
    /// is set while it runs and cleared when it ends, so the service's next tick can start it again.
    /// </summary>
    public class dataSync
    {
        public enum InOutBound { inBound, outBound }
        public enum DataSyncProcess { webOrder }

        public dataSync(DataRow drSE, long DataSyncTableListId, InOutBound inOutBound, DataSyncProcess process, RichTextBox rtb_Log, ProgressBar pbar, int everySyncOutBoundGetRecordCount)
        {
            if (drSE != null)
            {
                drSE["Status"] = true;
            }
            try
            {
                // The web-order process syncs the rows of server type "WO" (and, out-bound, "All").
                string serverType = process == DataSyncProcess.webOrder ? "WO" : "";
                string ls_scsb = SQLConnection.getServerConnection(500);
                string rs_scsb = SQLConnection.getWOServerConnection(500);
                if (inOutBound == InOutBound.outBound)
                {
                    outBound.sync(ls_scsb, rs_scsb, rtb_Log, pbar, DataSyncTableListId, "out", serverType, everySyncOutBoundGetRecordCount, false);
                }
                else
                {
                    inBound.sync(ls_scsb, rs_scsb, rtb_Log, pbar, DataSyncTableListId, "in", serverType);
                }
            }
            catch (Exception ex)
            {
                dataSyncExecuteLog.write("dataSync", rtb_Log, "", false, ex);
            }
            finally
            {
                if (drSE != null)
                {
                    drSE["Status"] = false;
                }
            }
        }
    }
}
