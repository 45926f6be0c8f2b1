using System;
using System.Collections.Generic;
using System.Data;
using Calleria.Tools.Common;

namespace melteLor
{
    /// <summary>
    /// Reads the header a client sends to the listener: comma-separated key:value pairs, the
    /// request type first. "request:backup,system:&lt;name&gt;" (telmeTo's backup request) backs up
    /// the listed databases for that system at once; "request:filetransfer,system:&lt;from&gt;,
    /// description:&lt;file name&gt;[,destination:&lt;sub folder&gt;][,customer:yes]" tells TCPConnect
    /// where to save the file that follows the header.
    /// </summary>
    public class requestProcess
    {
        Log pv_Log = new Log();

        public requestProcess(databaseConSetting arg_dcs, currentRequestBackupData arg_crbd, BackupDatabaseSetting arg_bds, string requestData,
                              out string requestType, out string requestOriginFrom, out string requestFileDestination, out string requestDescription, out string requestCustomerName)
        {
            Dictionary<string, string> header = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // The header arrives in a 1024-byte buffer, so it ends in NUL padding.
            foreach (string pair in (requestData ?? "").Trim('\0', ' ', '\r', '\n').Split(','))
            {
                int colon = pair.IndexOf(':');
                if (colon > 0)
                {
                    header[pair.Substring(0, colon).Trim()] = pair.Substring(colon + 1).Trim('\0', ' ');
                }
            }
            requestType = value(header, "request").ToLower();
            requestOriginFrom = value(header, "system");
            requestFileDestination = value(header, "destination");
            requestDescription = value(header, "description");
            requestCustomerName = value(header, "customer").ToLower();

            if (requestType.Equals("backup"))
            {
                backupRequest(arg_dcs, arg_crbd, arg_bds, requestOriginFrom);
            }
        }

        private static string value(Dictionary<string, string> header, string key)
        {
            string v;
            return header.TryGetValue(key, out v) ? v : "";
        }

        /// <summary>
        /// Backs up each listed database into the requesting system's backup location; a
        /// failed database is logged and the others still run.
        /// </summary>
        private void backupRequest(databaseConSetting dcs, currentRequestBackupData crbd, BackupDatabaseSetting bds, string systemName)
        {
            crbd.start(systemName);
            try
            {
                string location = bds.getBackupLocation(dcs, systemName);
                pv_Log.WriteBackupTakenInformationLog("Backup request from " + systemName + " into " + location);
                DataView databaseList = dcs.getDatabaseList();
                for (int i = 0; i < databaseList.Count; i++)
                {
                    string databaseName = databaseList[i]["bsdnl_dbname"].ToString();
                    try
                    {
                        crbd.BackupFiles.Add(SQLDB.Backup(dcs.databaseServer, "", "", dcs.userName, dcs.password, databaseName, location, databaseName, false));
                    }
                    catch (Exception err)
                    {
                        pv_Log.WriteBackupTakenErrorLog(systemName + " " + databaseName + ": " + err.Message);
                    }
                }
            }
            catch (Exception err)
            {
                pv_Log.WriteErrorLog(err);
            }
            crbd.stop();
        }
    }
}
