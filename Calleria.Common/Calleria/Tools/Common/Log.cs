/*
 * Appends text entries to daily log files, one file per log name, under the Log folder of the
 * install path. Every public method only builds a file name and a text and then passes both to
 * write. That method stamps the entry, makes the folder and appends the entry under a lock that
 * all instances share. Error entries take their text from ExceptionTrace.Trace. Any failure while
 * logging is swallowed.
 */
using System;
using System.IO;

namespace Calleria.Tools.Common
{
    /// <summary>
    /// Text logs of the programs: each Write...Log appends a time-stamped entry to its own file,
    /// &lt;installpath&gt;\Log\&lt;name&gt;_yyyyMMdd.log (install path from GlobalVariables, else Bin\..).
    /// A log that cannot be written is skipped, so logging never stops the caller.
    /// </summary>
    public class Log
    {
        /// <summary>
        /// Static, so appends from every Log instance in the process are serialized and entries
        /// from different threads do not interleave within a file.
        /// </summary>
        private static readonly object fileLock = new object();
        private const string endLine = "------------------------------------------------------------";

        /// <summary>
        /// endOfBlock appends the separator line after the entry, closing a run of entries of one
        /// process.
        /// </summary>
        private void write(string logName, string text, bool endOfBlock = false)
        {
            try
            {
                // The install path is resolved on every write, so a GlobalVariables value set
                // later takes effect at once.
                string installPath = GarreDor.Common.GlobalVariables.installpath;
                if (String.IsNullOrEmpty(installPath))
                {
                    installPath = new common().getInstallPath();
                }
                string folder = Path.Combine(installPath, "Log");
                // The log name can include an API name from the caller; each character that is not
                // allowed in a file name becomes '_', so "a/b" gives "a_b".
                foreach (char c in Path.GetInvalidFileNameChars())
                {
                    logName = logName.Replace(c, '_');
                }
                // Entry shape: "dd-MM-yyyy HH:mm:ss :: text", then a new line, plus the separator
                // line and a new line when endOfBlock is set.
                string entry = DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss") + " :: " + text + Environment.NewLine
                    + (endOfBlock ? endLine + Environment.NewLine : "");
                lock (fileLock)
                {
                    // Creating the folder is a no-op when it exists; it is done inside the lock,
                    // just before the append.
                    Directory.CreateDirectory(folder);
                    // The file name carries the date, so each log starts a new file every day.
                    File.AppendAllText(Path.Combine(folder, logName + "_" + DateTime.Now.ToString("yyyyMMdd") + ".log"), entry);
                }
            }
            catch
            {
            }
        }

        public void WriteErrorLog(Exception ex)
        {
            write("ErrorLog", ExceptionTrace.Trace(ex));
        }

        public void WriteInformationLog(string message)
        {
            write("InformationLog", message);
        }

        public void WriteLoglocal(string message)
        {
            write("LocalLog", message);
        }

        public void WriteServerRequestLog(Exception ex)
        {
            write("ServerRequestLog", ExceptionTrace.Trace(ex));
        }

        public void WriteBackupTakenInformationLog(string message)
        {
            write("BackupTakenInformationLog", message);
        }

        public void WriteBackupTakenErrorLog(string message)
        {
            write("BackupTakenErrorLog", message);
        }

        public void WriteBackupDownloadInformationLog(string message)
        {
            write("BackupDownloadInformationLog", message);
        }

        public void WriteBackupDownloadErrorLog(string message)
        {
            write("BackupDownloadErrorLog", message);
        }

        public void WriteBackupNotifyTimerLog(string message)
        {
            write("BackupNotifyTimerLog", message);
        }

        public void WriteDataSyncLog(string processName, Exception ex)
        {
            write("DataSyncErrorLog", processName + " :: " + ExceptionTrace.Trace(ex));
        }

        /// <summary>endOfProcess closes the entry with a separator line.</summary>
        public void WriteDataSyncInformationLog(string processName, string message, bool endOfProcess)
        {
            write("DataSyncInformationLog", processName + " :: " + message, endOfProcess);
        }

        /// <summary>
        /// isDataLog puts the entry into the API's own data log (&lt;api&gt;_DataLog) rather than the
        /// common information log; endOfProcess closes it with a separator line.
        /// </summary>
        public void Write3rdPartyAPISyncInformationLog(string apiName, string requestName, string message, bool isDataLog, bool endOfProcess)
        {
            // With isDataLog each API gets its own file,
            // "3rdPartyAPI_<apiName>_DataLog_yyyyMMdd.log"; otherwise all APIs share one
            // information log.
            write(isDataLog ? "3rdPartyAPI_" + apiName + "_DataLog" : "3rdPartyAPISyncInformationLog", apiName + " :: " + requestName + " :: " + message, endOfProcess);
        }

        public void Write3rdPartyAPISyncLog(string apiName, string requestName, Exception ex)
        {
            write("3rdPartyAPISyncErrorLog", apiName + " :: " + requestName + " :: " + ExceptionTrace.Trace(ex));
        }

        public void Write3rdPartyAPISyncLog(string apiName, string requestName, Exception ex, string detail)
        {
            // The extra detail goes on the line after the exception trace, inside the same entry.
            write("3rdPartyAPISyncErrorLog", apiName + " :: " + requestName + " :: " + ExceptionTrace.Trace(ex) + Environment.NewLine + detail);
        }

        public void Write3rdPartyAPISyncLog(string apiName, string requestName, string error, string detail)
        {
            write("3rdPartyAPISyncErrorLog", apiName + " :: " + requestName + " :: " + error + Environment.NewLine + detail);
        }

        public void Write3rdPartyPostData(string apiName, string requestName, string postData)
        {
            // Post bodies go to a per-API file, kept apart from the error and information logs.
            write("3rdPartyAPI_" + apiName + "_PostData", requestName + " :: " + postData);
        }
    }
}
