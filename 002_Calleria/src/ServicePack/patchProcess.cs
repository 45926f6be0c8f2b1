using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using System.Windows.Forms;
using CalleriaSoft.Common;
using GarreDor.Common;
using Calleria.Tools.Common;

namespace Calleria.ServicePack
{
    /// <summary>
    /// Applies the service pack of the ServicePack (or autopatch) folder: on the server its
    /// Scripts\*.sql against the product's databases (Scripts\&lt;database&gt;\*.sql against that
    /// database, batches split on GO lines), then on server and client its Files folder into the
    /// install folder (the same relative paths), then on the server the database version. Replaced
    /// files are kept in ServicePackBackup\&lt;version&gt; and listed Old/New in dtFileCopy, so a
    /// failed run can put them back. The PATCHCONFIG.INI flags restart the SQL service, stop IIS
    /// during the file copy and shrink the database.
    /// </summary>
    public static class patchProcess
    {
        private static PatchLog _PatchLog;
        private static ProgressBar _ProgressBar;

        /// <summary>
        /// True when the service pack was applied, or when it stopped on a validation the user can
        /// mend and retry (isApplyButtonValidation). With failedRun the files replaced by the failed
        /// run are put back instead.
        /// </summary>
        public static bool start(PatchLog PatchLogObj, string ApplicationPath, string ServicePackPath, decimal currentVersion, decimal patchVersion,
            bool silentsp, bool autosp, bool downloadsp, RichTextBox logText, string patchConfigFile, long dbSize, long freeSpace,
            ProgressBar progressBar, bool failedRun, bool uploadAutoPatch, out bool isApplyButtonValidation, bool fileCopyUpdate, ref DataTable dtFileCopy)
        {
            isApplyButtonValidation = false;
            _PatchLog = PatchLogObj;
            _ProgressBar = progressBar;

            if (failedRun)
            {
                return restoreFiles(dtFileCopy);
            }

            try
            {
                IniParser configReadValue = new IniParser(patchConfigFile);
                string filesFolder = ServicePackPath + @"\Files";
                string scriptsFolder = ServicePackPath + @"\Scripts";
                bool runScripts = GlobalVariables.IsServer && !fileCopyUpdate;

                _PatchLog.write("Started Service Pack " + patchVersion + " Apply Process", false);

                // The database grows while the scripts run, so the disk must hold at least the
                // database's size again. The user can free space and press Apply again.
                if (runScripts && freeSpace <= dbSize)
                {
                    _PatchLog.write("Disk free space " + (freeSpace / 1024) + " MB is less than the database size " + (dbSize / 1024) + " MB. Free the disk space then apply again.", true);
                    isApplyButtonValidation = true;
                    return true;
                }

                progressStart((runScripts && Directory.Exists(scriptsFolder) ? Directory.GetFiles(scriptsFolder, "*.sql", SearchOption.AllDirectories).Length : 0)
                    + (Directory.Exists(filesFolder) ? Directory.GetFiles(filesFolder, "*", SearchOption.AllDirectories).Length : 0) + 1);

                if (settingYes(configReadValue, "RESTART_SQLSERVICE", GlobalVariables.IsServer ? "Status" : "NeedClientSystem"))
                {
                    _PatchLog.write("Started SQL Service Restart", false);
                    systemAPI.WindowsService("MSSQL$GARBEVAN", systemAPI.serviceAction.stop);
                    systemAPI.WindowsService("MSSQL$GARBEVAN", systemAPI.serviceAction.start);
                    _PatchLog.write("Completed SQL Service Restart", true);
                }

                if (runScripts)
                {
                    if (Directory.Exists(scriptsFolder))
                    {
                        runScriptFolder(scriptsFolder, "");
                        foreach (DirectoryInfo databaseFolder in new DirectoryInfo(scriptsFolder).GetDirectories())
                        {
                            runScriptFolder(scriptsFolder + @"\" + databaseFolder.Name, databaseFolder.Name);
                        }
                    }

                    if (settingYes(configReadValue, "DATABASE_SHRINK", "Status"))
                    {
                        _PatchLog.write("Started Database Shrink", false);
                        SQLCMD.executeNonQuery("DBCC SHRINKDATABASE ([" + GlobalVariables.SqlDatabaseName.Replace("]", "]]") + "])", ServerPatch.getDatabaseConnection(false, "VSTSP"), 0);
                        _PatchLog.write("Completed Database Shrink", true);
                    }
                }

                bool restartIIS = GlobalVariables.IsServer && settingYes(configReadValue, "IIS_SERVICE", "Status");
                if (restartIIS)
                {
                    _PatchLog.write("Started IIS Service Stop", false);
                    systemAPI.IISService(systemAPI.serviceAction.stop);
                    _PatchLog.write("Completed IIS Service Stop", true);
                }

                if (Directory.Exists(filesFolder))
                {
                    _PatchLog.write("Started Service Pack Files Copy", false);
                    copyFolder(filesFolder, ApplicationPath, ApplicationPath + @"\ServicePackBackup\" + patchVersion, dtFileCopy);
                    _PatchLog.write("Completed Service Pack Files Copy", true);
                }

                // Raised only once the files are copied: a failed copy leaves the old version.
                if (runScripts)
                {
                    _PatchLog.write("Started Database Version Update", false);
                    using (SqlConnection con = new SqlConnection(ServerPatch.getDatabaseConnection(false, "VSTSP")))
                    {
                        con.Open();
                        SqlCommand cmd = new SqlCommand("update registration_master set rm_version = @rm_version", con);
                        cmd.CommandTimeout = 0;
                        cmd.Parameters.Add("@rm_version", SqlDbType.Decimal).Value = patchVersion;
                        cmd.ExecuteNonQuery();
                    }
                    _PatchLog.write("Completed Database Version Update " + patchVersion, true);
                }

                // The installed files are now at the patch version (innosp compares AppVersion to
                // decide on a file replace).
                IniParser setupConfig = new IniParser(ApplicationPath + @"\SetupConfig.ini");
                setupConfig.AddSetting("InstallSettings", "AppVersion", patchVersion.ToString());
                setupConfig.SaveSettings();

                if (restartIIS)
                {
                    _PatchLog.write("Started IIS Service Start", false);
                    systemAPI.IISService(systemAPI.serviceAction.start);
                    _PatchLog.write("Completed IIS Service Start", true);
                }

                // The server keeps the applied pack in the database for its clients' auto patch.
                if (GlobalVariables.IsServer && uploadAutoPatch && !fileCopyUpdate)
                {
                    AutoServicePack.Upload(_PatchLog, ApplicationPath, currentVersion, patchVersion, logText, progressBar);
                }

                progressStep();
                _PatchLog.write("Completed Service Pack " + patchVersion + " Apply Process", true);
                return true;
            }
            catch (Exception ex)
            {
                _PatchLog.write("Service Pack Apply Failed. Error Message Is " + ExceptionTrace.Trace(ex), true);
                return false;
            }
        }

        private static bool settingYes(IniParser configReadValue, string sectionName, string keyName)
        {
            string value = configReadValue.GetSetting(sectionName, keyName);
            return value != null && value.Trim().ToLower().Equals("yes");
        }

        private static void progressStart(int steps)
        {
            if (_ProgressBar == null)
                return;
            _ProgressBar.Minimum = 0;
            _ProgressBar.Maximum = steps;
            _ProgressBar.Value = 0;
        }

        private static void progressStep()
        {
            if (_ProgressBar == null)
                return;
            if (_ProgressBar.Value < _ProgressBar.Maximum)
                _ProgressBar.Value += 1;
            Application.DoEvents();
        }

        /// <summary>
        /// Runs the folder's *.sql files in name order against the database (the INI's database
        /// when databaseName is empty), each batch between GO lines on its own.
        /// </summary>
        private static void runScriptFolder(string scriptFolder, string databaseName)
        {
            string[] scriptFiles = Directory.GetFiles(scriptFolder, "*.sql");
            Array.Sort(scriptFiles, StringComparer.OrdinalIgnoreCase);

            using (SqlConnection con = new SqlConnection(ServerPatch.getDatabaseConnection(false, databaseName, "VSTSP")))
            {
                con.Open();
                foreach (string scriptFile in scriptFiles)
                {
                    string scriptName = (databaseName.Equals("") ? "" : databaseName + @"\") + Path.GetFileName(scriptFile);
                    _PatchLog.write("Started Script " + scriptName, false);

                    StringBuilder batch = new StringBuilder();
                    foreach (string line in File.ReadAllLines(scriptFile))
                    {
                        if (line.Trim().ToUpper().Equals("GO"))
                        {
                            runBatch(con, batch.ToString());
                            batch.Length = 0;
                        }
                        else
                        {
                            batch.AppendLine(line);
                        }
                    }
                    runBatch(con, batch.ToString());

                    _PatchLog.write("Completed Script " + scriptName, true);
                    progressStep();
                }
            }
        }

        private static void runBatch(SqlConnection con, string sql)
        {
            if (sql.Trim().Length == 0)
                return;
            using (SqlCommand cmd = new SqlCommand(sql, con))
            {
                cmd.CommandTimeout = 0;
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Copies the folder's files to the same relative paths under the target folder. A file it
        /// replaces is first kept under the backup folder; each copy is listed Old (the kept file,
        /// "" for a new file) / New (the installed file).
        /// </summary>
        private static void copyFolder(string sourceFolder, string targetFolder, string backupFolder, DataTable dtFileCopy)
        {
            if (!Directory.Exists(targetFolder))
            {
                Directory.CreateDirectory(targetFolder);
            }

            foreach (FileInfo sourceFile in new DirectoryInfo(sourceFolder).GetFiles())
            {
                string newFile = targetFolder + @"\" + sourceFile.Name;
                string oldFile = "";
                if (File.Exists(newFile))
                {
                    if (!Directory.Exists(backupFolder))
                    {
                        Directory.CreateDirectory(backupFolder);
                    }
                    oldFile = backupFolder + @"\" + sourceFile.Name;
                    File.Copy(newFile, oldFile, true);
                }
                File.Copy(sourceFile.FullName, newFile, true);

                DataRow row = dtFileCopy.NewRow();
                row["Old"] = oldFile;
                row["New"] = newFile;
                dtFileCopy.Rows.Add(row);

                _PatchLog.write("Copied " + newFile, true);
                progressStep();
            }

            foreach (DirectoryInfo sourceSubFolder in new DirectoryInfo(sourceFolder).GetDirectories())
            {
                copyFolder(sourceFolder + @"\" + sourceSubFolder.Name, targetFolder + @"\" + sourceSubFolder.Name, backupFolder + @"\" + sourceSubFolder.Name, dtFileCopy);
            }
        }

        /// <summary>
        /// Puts back the files a failed run replaced and removes the ones it added.
        /// </summary>
        private static bool restoreFiles(DataTable dtFileCopy)
        {
            try
            {
                _PatchLog.write("Started Restore Of Replaced Files", false);
                foreach (DataRow row in dtFileCopy.Rows)
                {
                    string oldFile = row["Old"].ToString();
                    string newFile = row["New"].ToString();
                    if (oldFile.Length > 0)
                    {
                        File.Copy(oldFile, newFile, true);
                    }
                    else if (File.Exists(newFile))
                    {
                        File.Delete(newFile);
                    }
                }
                dtFileCopy.Rows.Clear();
                _PatchLog.write("Completed Restore Of Replaced Files", true);
                return true;
            }
            catch (Exception ex)
            {
                _PatchLog.write("Restore Of Replaced Files Failed. Error Message Is " + ExceptionTrace.Trace(ex), true);
                return false;
            }
        }
    }
}
