/*
 * Runs a database service pack from a Windows Forms window. When the form is shown,
 * ServicePatch_Shown finds the install and patch folders, checks the config files, the SQL service
 * and the registration record, reads the database and patch versions, and takes a maintenance lock
 * on server machines. It then calls apply either at once or when Apply is clicked, depending on
 * the run type. apply runs the pre-checks, hands the scripts to patchProcess.start, posts the
 * outcome, releases the lock and restarts the product. Three overlay panels share one area with
 * the script log and are switched with Visible, BringToFront and Panel2Collapsed.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Windows.Forms;
using CalleriaSoft;
using CalleriaSoft.Common;
using GarreDor.Common;
using Calleria.Tools.Common;
using Calleria.Activation;

using System.Diagnostics;
using System.IO;
using System.Threading;
using System.ServiceProcess;
using System.Collections.Generic;
using Calleria.IISConfig_FolderShare;

namespace Calleria.ServicePack
{   
    /// <summary>
    /// Every instance shares the static fields oar_Patch, lockSQLCon and dtFileCopy. The other
    /// fields belong to each instance and are filled mostly in ServicePatch_Shown, so apply and the
    /// settings grid depend on Shown having run first.
    /// </summary>
    public class ServicePack : Form
    {
        /// <summary>
        /// Activation data for this install. It starts with no error and an empty message.
        /// ServicePatch_Shown replaces it with the decrypted rm_data record, and apply may replace
        /// it again with an offline-registration reply that has no error. Its OfflineRegistered
        /// flag decides whether apply runs the offline registration and whether it skips the ASA
        /// license check.
        /// </summary>
        static objActivationResponce oar_Patch = new objActivationResponce { Error = false, Message = "" };
        /// <summary>
        /// Created in ServicePatch_Shown with the ServicePackLog path and the script log box. Every
        /// method that writes to it needs Shown to have run first.
        /// </summary>
        private PatchLog _PatchLog;
        /// <summary>
        /// "0" means no customer id. It stays "0" when the database version is 3001 or lower, or
        /// when rm_customerid is empty, and apply then skips the CRM post.
        /// </summary>
        private string CustomerId = "0";
        /// <summary>
        /// Read from registration_master.rm_version. It is compared with PatchVersion and
        /// MinimumVersion in ServicePatch_Shown and with PatchVersion in apply.
        /// </summary>
        private decimal CurrentVersion;
        /// <summary>
        /// AppSettings/Version in PATCHCONFIG.INI. It also names the renamed log file, for example
        /// ServicePackLog13.5.
        /// </summary>
        private decimal PatchVersion;
        /// <summary>
        /// AppSettings/MinimumVersion in PATCHCONFIG.INI. A value of 0 or less turns the
        /// minimum-version check off.
        /// </summary>
        private decimal MinimumVersion;
        /// <summary>
        /// True only when the registry value InstallProcess is "Completed" or "Activated" once
        /// decrypted. Without it, Shown stops with the setup message.
        /// </summary>
        private bool AppInstalled;
        /// <summary>
        /// Total size of the configured database in KB, from sys.master_files. CalculateSize
        /// divides it by 1024 for display.
        /// </summary>
        private long DBSize;
        /// <summary>
        /// Free space on the install drive in KB, set by CalculateSize and passed to
        /// patchProcess.start.
        /// </summary>
        private long FreeSpace;
        private DatabaseUtil dbUtil;
        private IniParser parser;
        /// <summary>
        /// Install folder. It comes from the registry, or from the constructor argument for mserver
        /// runs. The log, status file, setup INI and relaunch paths are all built from it.
        /// </summary>
        private string AppPath = "";
        private string BackupDBName = string.Empty;
        /// <summary>
        /// Full path of PATCHCONFIG.INI inside servicePackPath. Each database check and the
        /// settings grid open a fresh IniParser on it, so saved settings take effect on the next
        /// apply.
        /// </summary>
        private string patchConfigFileWithPath = "";
        /// <summary>
        /// AppPath\ServicePack, or AppPath\autopatch for autosp runs. The release note is opened
        /// from here.
        /// </summary>
        private string servicePackPath = "";

        /// <summary>
        /// At most one of these three flags is true. They are set from the run type in the
        /// constructor and passed to patchProcess.start.
        /// </summary>
        private bool _silentsp;
        private bool _downloadsp;
        private bool _autosp;
        /// <summary>
        /// For downloadsp runs, this decides whether the outcome is posted to the CRM table and
        /// whether the product is restarted after success.
        /// </summary>
        private bool _downloadSPUploadAutoPatch;
        /// <summary>
        /// Install folder given by the caller. It is used in place of the registry path only when
        /// the run type is mserver.
        /// </summary>
        private string _mServerInstallationPath;
        private runType _runType;

        /// <summary>
        /// Builds the layout and stores the run options. No database or file work happens until the
        /// Shown event.
        /// </summary>
        public ServicePack(runType RunType, Boolean downloadSPUploadAutoPatch, string mServerInstallationPath)
        {

            InitializeComponent();

            // The three overlays and the script log fill the same panel. Which one is seen depends
            // on Visible and the z-order set by BringToFront and SendToBack.
            dgv_ClientSystemRunning.Dock = DockStyle.Fill;

            spc_DatabaseStatus_Title_Message.Dock = DockStyle.Fill;
            spc_SPConfigSetting_Buttons.Dock = DockStyle.Fill;

            txt_ScriptLog.Dock = DockStyle.Fill;
            // Puts the log on top so it is the first layer seen.
            txt_ScriptLog.BringToFront();
            // Applies the fixed size and splitter positions once, before any Resize event has been
            // raised.
            ServicePatch_Resize(this, new EventArgs());

            lbl_SupportNumber.Text = "Our Support Number " + CalleriaSoft.aboutCalleria.companySupportNumber;

            _runType = RunType;
            _mServerInstallationPath = mServerInstallationPath;

            // innosp and mserver leave all three flags false, and they are told apart later
            // through _runType.
            if (RunType == runType.silentsp)
                _silentsp = true;
            else if (RunType == runType.autosp)
                _autosp = true;
            else if (RunType == runType.downloadsp)
                _downloadsp = true;

            // Kept for both the CRM post and the restart decision in apply.
            _downloadSPUploadAutoPatch = downloadSPUploadAutoPatch;
        }

        /// <summary>
        /// Set the design into form user interface
        /// </summary>
        private void ServicePatch_Resize(object sender, EventArgs e)
        {
            // Resets the size on every Resize, so the window keeps 467 by 433 pixels whatever the
            // user drags.
            this.Width = 467;
            this.Height = 433;
            // Leaves 36 pixels at the bottom of the settings overlay for the Save Setting button.
            spc_SPConfigSetting_Buttons.SplitterDistance = spc_SPConfigSetting_Buttons.Height - 36;
            spc_ScriptLog_Buttons.SplitterDistance = 273;
            spc_Buttons_SupportNumber.SplitterDistance = 36;
            // Stretches the progress bar up to the left edge of the Release Note button, which is
            // docked to its right.
            progressBar1.Width = but_ReleaseNote.Left;
        }

        /// <summary>
        /// The maintenance lock taken in ServicePatch_Shown, released by unLockDB.
        /// </summary>
        private static SqlConnection lockSQLCon = null;
        /// <summary>
        /// Releases the maintenance lock held in lockSQLCon and ends the application. apply also
        /// calls it after a successful run, so that path releases the lock before exit as well.
        /// </summary>
        private void butClose_Click(object sender, EventArgs e)
        {
            SQLDB.unLockDB( lockSQLCon, GlobalVariables.ServerName,  GlobalVariables.SqlInstanceName,  GlobalVariables.SqlPort,  GlobalVariables.SqlUserId,  GlobalVariables.SqlPassword);
            Application.Exit();
            Application.ExitThread();
        }

        /// <summary>
        /// checking the SQL service installed and running. otherwise start the service process.
        /// </summary>
        private void checkSQlServiceRunning()
        {
            // Polls the SQL service and starts it when needed. Trace: each pass increments
            // checkingCount, starts the service, waits 5 seconds and checks again. When the count
            // reaches 21 the loop breaks. That makes at most 21 start attempts and about 105
            // seconds of waiting before the exception below is thrown.
            try
            {
                _PatchLog.write("Check SQL Service Status", false);

                // The service name is a fixed named-instance name of the MSSQL$ form. It does not
                // come from GlobalVariables.SqlInstanceName.
                bool status = systemAPI.SQLServiceIsRunning("MSSQL$GARBEVAN");
                _PatchLog.write("Completed SQL Service Status", true);

                int checkingCount = 0;

                while (!status)
                {
                    checkingCount += 1;
                    _PatchLog.write("SQL Service not running waiting for running status. Checking count is " + checkingCount, false);

                    _PatchLog.write("Started SQL Service Start Process", false);
                    systemAPI.WindowsService("MSSQL$GARBEVAN", systemAPI.serviceAction.start);
                    _PatchLog.write("Completed SQL Service Start Process", true);

                    Thread.Sleep(5000);

                    _PatchLog.write("Checking SQL Service Status", false);
                    status = systemAPI.SQLServiceIsRunning("MSSQL$GARBEVAN");
                    if (!status)
                    {
                        _PatchLog.write("Checking SQL Service Status Not Running. Retry again.", true);
                        // With checkingCount at 20 the loop tries again; at 21 it stops.
                        if (checkingCount <= 20)
                            continue;
                        else
                            break;
                    }
                    else
                    {
                        _PatchLog.write("SQL Service Checking Status Running.", true);
                    }
                }

                // Leaving the loop with status false means every attempt failed. The exception
                // goes to the caller, which shows or logs the message.
                if (!status)
                {
                    throw new Exception("Exceeded the service checking count. Please SQL service start manually then retry apply the patch.");
                }
            }
            catch (Exception ex)
            {
                // Rethrows so the caller's handler decides whether the run stops. apply and Shown
                // stop; setCompatibilityLevel only logs.
                throw ex;
            }
        }

        /// <summary>
        /// Returns false when SQLDatabaseStatus.check returns any row for a listed database, after
        /// showing those rows in the database status overlay. If the section is disabled, DBLIST is
        /// blank, or anything throws, the error is only logged and the result stays true, so apply
        /// continues.
        /// </summary>
        private bool DatabaseHealthCheck()
        {
            bool _FlagDatabaseStatus = true;

            try
            {
                IniParser configReadValue = new IniParser(patchConfigFileWithPath);

                _PatchLog.write("Started Database Status Process", false);

                #region check database health

                bool _FlagCheckDatabaseHealth = false;
                string _SettingValue = configReadValue.GetSetting("DATABASE_HEALTH_CHECK", "Status");
                // The comparison ignores case, so "Yes", "YES" and "yes" all turn the check on.
                if (_SettingValue.ToLower().Equals("yes"))
                    _FlagCheckDatabaseHealth = true;
                if (_FlagCheckDatabaseHealth)
                {
                    _SettingValue = configReadValue.GetSetting("DATABASE_HEALTH_CHECK", "DBLIST");
                    if (_SettingValue.Trim().Length > 0)
                    {
                        // Entries are split on commas without trimming. "DB1, DB2" therefore
                        // passes " DB2" with its leading space, so the list must be written
                        // without spaces.
                        string[] _DatabaseArr = _SettingValue.Split(new char[] { ',' });
                        for (int i = 0; i < _DatabaseArr.Length; i++)
                        {
                            DataTable _DtSQLDetailsOnlineRecovery = SQLDatabaseStatus.check(GlobalVariables.ServerName, GlobalVariables.SqlInstanceName, GlobalVariables.SqlPort, GlobalVariables.SqlUserId, GlobalVariables.SqlPassword, _DatabaseArr[i], "VSTDBMaintain-");

                            // A returned row is taken to mean the database is not online. The
                            // message shown states this.
                            if (_DtSQLDetailsOnlineRecovery.Rows.Count > 0)
                            {
                                lbl_DatabaseStatusTitle.Text = "Database Status";
                                lbl_DatabaseStatusMessage.Text = "Unable to continue patch apply. Problem due to database status not available in online mode.";

                                _PatchLog.write(lbl_DatabaseStatusMessage.Text, true);
                                // Each failing database replaces the grid source. With two failing
                                // databases, only the last one's rows stay visible.
                                dgv_DatabaseStatusDetails.DataSource = _DtSQLDetailsOnlineRecovery;

                                // too see all thc result in details column
                                foreach (DataGridViewColumn dc in dgv_DatabaseStatusDetails.Columns)
                                {
                                    dc.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                                }

                                // Collapsing the button panel gives the overlay the full height.
                                // but_HideDatabaseStatus_Click restores the panel.
                                spc_ScriptLog_Buttons.Panel2Collapsed = true;
                                spc_DatabaseStatus_Title_Message.Visible = true;
                                spc_DatabaseStatus_Title_Message.BringToFront();
                                // The loop goes on to the other databases, so each of them is
                                // still checked and logged.
                                _FlagDatabaseStatus = false;
                            }
                        }
                        _PatchLog.write("Completed Database Status Process. Database is Healthy.", true);
                    }
                    else
                    {
                        throw new Exception("Database Name Not Mention. Database Status Process Skiped.");
                    }
                }
                else
                {
                    throw new Exception("Database Status Process Configuration is Disabled.");
                }


                #endregion
            }
            catch (Exception ex)
            {
                _PatchLog.write("Error In Database Status Process. Error Message Is " + ExceptionTrace.Trace(ex), true);
            }

            return _FlagDatabaseStatus;
        }

        /// <summary>
        /// Runs a consistency check on each database in DATABASE_DBCC/DBLIST. Returns false when
        /// any check returns rows, or when a check or the grid setup throws, and then the patch
        /// stops. A disabled section or blank list is only logged and returns true.
        /// </summary>
        private bool DatabaseConsistencyCheck()
        {
            bool _FlagDatabaseConsistency = true;

            try
            {
                IniParser configReadValue = new IniParser(patchConfigFileWithPath);

                _PatchLog.write("Started Database Consistency Process", false);

                #region check database health

                bool _FlagCheckDatabaseHealth = false;
                string _SettingValue = configReadValue.GetSetting("DATABASE_DBCC", "Status");
                if (_SettingValue.ToLower().Equals("yes"))
                    _FlagCheckDatabaseHealth = true;

                if (_FlagCheckDatabaseHealth)
                {
                    _SettingValue = configReadValue.GetSetting("DATABASE_DBCC", "DBLIST");
                    if (_SettingValue.Trim().Length > 0)
                    {
                        // Same comma split as the health check, with the same no-spaces rule.
                        string[] _DatabaseArr = _SettingValue.Split(new char[] { ',' });
                        for (int i = 0; i < _DatabaseArr.Length; i++)
                        {
                            try
                            {
                                DataTable _DtSQLDBCC =
                                    SQLDBCC.CheckDB(GlobalVariables.ServerName, GlobalVariables.SqlInstanceName, GlobalVariables.SqlPort, GlobalVariables.SqlUserId,
                                        GlobalVariables.SqlPassword, _DatabaseArr[i], SQLDBCCArgument.Type.NONE, false, "");
                               
                                // Any returned row is treated as a consistency error for that
                                // database.
                                if (_DtSQLDBCC.Rows.Count > 0)
                                {
                                    try
                                    {
                                        // Cleared first, so even a failure while filling the grid
                                        // leaves the result false.
                                        _FlagDatabaseConsistency = false;
                                        lbl_DatabaseStatusTitle.Text = "Database Consistency";
                                        lbl_DatabaseStatusMessage.Text = "Unable to continue patch apply. Problem due to database consistency error found.";

                                        _PatchLog.write(lbl_DatabaseStatusMessage.Text, true);
                                        dgv_DatabaseStatusDetails.DataSource = _DtSQLDBCC;

                                        // A tall row and wrapped cells let the long error text be
                                        // read in the narrow overlay.
                                        dgv_DatabaseStatusDetails.RowTemplate.Height = 80;

                                        // too see all thc result in details column
                                        foreach (DataGridViewColumn dc in dgv_DatabaseStatusDetails.Columns)
                                        {
                                            dc.DefaultCellStyle.WrapMode = DataGridViewTriState.True;
                                            dc.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                                        }

                                        // Looks up these two columns by the names the returned
                                        // table uses. Both must exist in that table.
                                        dgv_DatabaseStatusDetails.Columns["Table Id"].Visible = false;
                                        dgv_DatabaseStatusDetails.Columns["Error Number"].Visible = false;
                                        dgv_DatabaseStatusDetails.Refresh();

                                        spc_ScriptLog_Buttons.Panel2Collapsed = true;
                                        spc_DatabaseStatus_Title_Message.Visible = true;
                                        spc_DatabaseStatus_Title_Message.BringToFront();
                                    }
                                    catch (Exception ex)
                                    {
                                        _FlagDatabaseConsistency = false;
                                        throw ex;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Set again before rethrowing, so the outer catch logs the error
                                // and the method returns false. This stops apply.
                                _FlagDatabaseConsistency = false;
                                throw ex;
                            }
                        }

                        _PatchLog.write("Completed Database Consistency Process. No Consistency", true);
                    }
                    else
                    {
                        throw new Exception("Database Name Not Mention. Database Consistency Process Skiped.");
                    }
                }
                else
                {
                    throw new Exception("Database Consistency Process Configuration is Disabled.");
                }
                #endregion
            }
            catch (Exception ex)
            {
                _PatchLog.write("Error In Database Consistency Process. " + ExceptionTrace.Trace(ex), true);
            }

            return _FlagDatabaseConsistency;
        }

        /// <summary>
        /// Sets the compatibility level for the databases in DATABASE_COMPATIBILITY_LEVEL_CHECK and
        /// then checks the SQL service, starting it when needed. Errors are logged, and the method
        /// returns true on every path; apply does not read the result.
        /// </summary>
        private bool setCompatibilityLevel()
        {
            bool _FlagDatabaseStatus = true;

            try
            {
                IniParser configReadValue = new IniParser(patchConfigFileWithPath);

                _PatchLog.write("Started Set Database Compatibility Level Process", false);

                #region check database compatibility level

                bool _FlagSetDatabaseLevelStatus = false;
                string _SettingValue = configReadValue.GetSetting("DATABASE_COMPATIBILITY_LEVEL_CHECK", "Status");
                if (_SettingValue.ToLower().Equals("yes"))
                    _FlagSetDatabaseLevelStatus = true;
                if (_FlagSetDatabaseLevelStatus)
                {
                    _SettingValue = configReadValue.GetSetting("DATABASE_COMPATIBILITY_LEVEL_CHECK", "DBLIST");
                    if (_SettingValue.Trim().Length > 0)
                    {
                        // The whole DBLIST string goes to SQLDB.setCompatibilityLevel without
                        // being split here.
                        SQLDB.setCompatibilityLevel(GlobalVariables.ServerName, GlobalVariables.SqlInstanceName, GlobalVariables.SqlUserId, GlobalVariables.SqlPassword, _SettingValue);
                        checkSQlServiceRunning();
                        _PatchLog.write("Completed Set Database Compatibility Level Process", false);
                    }
                    else
                    {
                        throw new Exception("Database Name Not Mention. Set Database Compatibility Level Process Skiped.");
                    }
                }
                else
                {
                    throw new Exception("Configuration is Disabled.");
                }


                #endregion
            }
            catch (Exception ex)
            {
                _PatchLog.write("Set Database Compatibility Level Process. " + ExceptionTrace.Trace(ex), true);
            }

            return _FlagDatabaseStatus;
        }

        /// <summary>
        /// A click starts a normal run, not a file-replace run.
        /// </summary>
        private void but_Apply_Click(object sender, EventArgs e)
        {
            apply(false);
        }
        /// <summary>
        /// Two string columns, Old and New, created in ServicePatch_Shown. apply passes it by ref
        /// into patchProcess.start, which may fill or replace it between runs.
        /// </summary>
        private static DataTable dtFileCopy = null;
        /// <summary>
        /// Runs one patch attempt. Pre-checks come first in this order: version match, HQ version,
        /// SQL service, running clients, offline registration, ASA license, then database health,
        /// consistency and compatibility. The scripts run next, then the CRM post, unlock and
        /// restart. When replaceFile is true, or the user chooses to replace files,
        /// _FlagFileCopyUpdate skips every pre-check and patchProcess.start runs in file-copy mode.
        /// </summary>
        private void apply(bool replaceFile)
        {
            bool _FlagFileCopyUpdate = false;
            try
            {
                // Hides any earlier overlay so the script log is seen again. Only server machines
                // show these overlays.
                if (GlobalVariables.IsServer)
                {
                    txt_ScriptLog.Cursor = Cursors.WaitCursor;
                    dgv_ClientSystemRunning.Visible = false;
                    dgv_ClientSystemRunning.SendToBack();
                    spc_DatabaseStatus_Title_Message.Visible = false;
                    spc_DatabaseStatus_Title_Message.SendToBack();
                }

                // Stays "0" on clients and in replace runs, so those runs keep the SQL steps
                // below.
                string _NeedWebHostConfiguration = "0";

                if (GlobalVariables.IsServer && !replaceFile)
                {
                    _NeedWebHostConfiguration = SetupConfigIni.read(GlobalVariables.installpath, "WebHostServer", "InstallSettings");
                }

                //checking the current version and patch version.
                if (GlobalVariables.IsServer && CurrentVersion.Equals(PatchVersion))
                {
                    if (replaceFile)
                    {
                        _PatchLog.write("File Replace Process", true);
                        _FlagFileCopyUpdate = true;
                    }
                    else
                    {
                        _PatchLog.write("Service Pack Already Applied", true);
                        if (_runType == runType.innosp)
                        {
                            // The default button is No, so pressing Enter cancels the file
                            // replace.
                            DialogResult _Dialog = MessageBox.Show("Service Pack Already Applied." + Environment.NewLine + "Do you wish replace files", "Calleria Soft", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
                            if (_Dialog == DialogResult.Yes)
                            {
                                _FlagFileCopyUpdate = true;
                            }
                            else
                            {
                                throw new Exception("Service pack already applied. File replace process canceled.");
                            }
                        }
                        else
                        {
                            // An empty message ends the run quietly. The catch block does not log
                            // it or show a message box.
                            throw new Exception("");
                        }
                    }
                }

                // Every pre-check below is skipped in file-copy runs.
                if (!_FlagFileCopyUpdate)
                {
                    //check the Client system is running. but user can skip client and go to main patch script
                    if (GlobalVariables.IsServer)
                    {
                        // In Outlet with HQ environment, outlet server will check 
                        ObsaRen.HQCommon.setSQLConnection();
                        // A registry type of "OS" marks an outlet server. Its HQ server must
                        // already be on PatchVersion or higher.
                        if (ObsaRen.HQCommon.getServerRegistryType(ObsaRen.HQCommon.Outlet_SQL_CSB.ConnectionString).Equals("OS"))
                        {
                            ObsaRen.objHQVersion obj_HQVersion = new ObsaRen.objHQVersion();
                            ObsaRen.HQRequest requestVersion = new ObsaRen.HQRequest();
                            requestVersion.HQServerVersionRequest(ref obj_HQVersion, "");

                            // A missing HQ version becomes "0", which stops the run. Example: HQ
                            // "12.5" with PatchVersion 13 fails the next test, and the user is
                            // told to patch HQ first.
                            obj_HQVersion.HQVersion = (obj_HQVersion.HQVersion == null) ? "0" : obj_HQVersion.HQVersion;
                            if (Convert.ToDecimal(obj_HQVersion.HQVersion).Equals(0m))
                            {
                                throw new Exception("HQ server version is zero.");
                            }
                            if (Convert.ToDecimal(obj_HQVersion.HQVersion) < PatchVersion)
                            {
                                throw new Exception("HQ server current version is " + obj_HQVersion.HQVersion + ". Please apply " + PatchVersion + " in HQ server then apply the version " + PatchVersion + " from outlet server..");
                            }
                        }

                        // Web-host installs skip every SQL service check.
                        if (!_NeedWebHostConfiguration.Equals("1"))
                        {
                            checkSQlServiceRunning();
                        }

                        // check the client system running.
                        if (_runType != runType.silentsp && ServerPatch.clientSystemRunning(dgv_ClientSystemRunning))
                        {
                            dgv_ClientSystemRunning.Visible = true;
                            dgv_ClientSystemRunning.BringToFront();
                            throw new Exception("Client System Running. Please Check List Of System Name");
                        }

                        // The first row's rm_data JSON replaces oar_Patch only when it has no
                        // error. Any failure is ignored. A replacement can change
                        // OfflineRegistered before the ASA check below reads it.
                        if (oar_Patch.OfflineRegistered)
                        {
                            try
                            {
                                DataTable dtasaResult = offlineCRMRegister.RegisterForOfflineToCRM(oar_Patch);
                                if (dtasaResult != null)
                                {
                                    foreach (DataRow r in dtasaResult.Rows)
                                    {
                                        string jsonResult = r["rm_data"].ToString();
                                        jsonResult = (jsonResult == null) ? "" : jsonResult;

                                        if (jsonResult.Length > 0)
                                        {
                                            objActivationResponce oar = CRMDataContract.json_To_objActivationResponce(jsonResult);
                                            if (!oar.Error)
                                            {
                                                oar_Patch = oar;
                                            }
                                        }

                                        // Only the first row is read.
                                        break;
                                    }
                                }
                            }
                            catch
                            { }
                        }
                    }
                    else
                    {
                        // A client stops when the server reports its own service pack run in
                        // progress.
                        if (ServerPatch.ServicePackRunningInServer())
                        {
                            throw new Exception("Service Pack Running in Server.");
                        }
                    }
                }

                //Checking the ASA license is not Expired and Valid License.              
                if (!_FlagFileCopyUpdate && GlobalVariables.IsServer && !oar_Patch.OfflineRegistered)
                {
                    _PatchLog.write("ASA Checking Process", false);
                    var LicenseVerificationMsg = "";
                    var LicenseVerificationWarningMsg = "";
                    var SurrenderRequired = false;

                    LicenseVerification.ASALicenseValidate(true, false, ref LicenseVerificationMsg, ref LicenseVerificationWarningMsg, ref SurrenderRequired);

                    if (!LicenseVerificationMsg.Trim().Equals(""))
                    {
                        throw new Exception("ASA Checking Completed." + Environment.NewLine + LicenseVerificationMsg);
                    }
                    else if (!LicenseVerificationWarningMsg.Trim().Equals(""))
                    {
                        _PatchLog.write("ASA Checking Completed." + Environment.NewLine + LicenseVerificationWarningMsg, false);
                    }
                    else
                    {
                        _PatchLog.write("ASA Checking Completed", false);
                    }
                }

                //Checking the DB Status not available or check the DBCC
                if (!_FlagFileCopyUpdate && GlobalVariables.IsServer)
                {
                    if (!_NeedWebHostConfiguration.Equals("1"))
                    {
                        // Enabled so the user can dismiss the overlay the checks may show.
                        but_HideDatabaseStatus.Enabled = true;
                        if (DatabaseHealthCheck() == false)
                        {
                            // The overlay already explains the failure, so the empty message only
                            // ends the run.
                            throw new Exception("");
                        }


                        if (DatabaseConsistencyCheck() == false)
                        {
                            throw new Exception("");
                        }

                        // Its result is not used, and its errors are already logged inside it.
                        setCompatibilityLevel();

                        //*create security user in database
                        try
                        {
                            // A failure here is logged and the patch continues.
                            SQLDB.createUser(LicenceSQL.Server, LicenceSQL.Instance, LicenceSQL.UserID, LicenceSQL.Password, "vstcustomer", "vstcust", "CHANGE_ME", "CHANGE_ME");
                        }
                        catch (Exception ex)
                        {
                            _PatchLog.write(ex.Message, false);
                        }

                        //*block window authendication
                        try
                        {
                            // Same as above: a failure is logged and does not stop the patch.
                            SQLDB.blockWindowsAuthendication(LicenceSQL.Server, LicenceSQL.Instance, LicenceSQL.UserID, LicenceSQL.Password);
                        }
                        catch (Exception ex)
                        {
                            _PatchLog.write(ex.Message, false);
                        }
                       // This call has no try block of its own. An exception here ends apply
                       // through the outer catch.
                       SQLDB.removeSQLRememberedLoginPassword();

                    }


                    // Checks the service again after the database steps and before the scripts
                    // run.
                    if (!_NeedWebHostConfiguration.Equals("1"))
                    {
                        checkSQlServiceRunning();
                    }
                }

                // The buttons stay disabled while the scripts run. Close comes back after any failure, the
                // others only after a failed run, because on success the application exits.
                but_Apply.Enabled = false;
                but_ReleaseNote.Enabled = false;
                butClose.Enabled = false;
                but_Setting.Enabled = false;

                //run the patch main SQL file to patch database.
                bool _FlagUpdate = false;
                bool _IsApplyButtonValidation = false;
                // Main script run. A true result with _IsApplyButtonValidation false counts as
                // success: _FlagUpdate is set and the status file is written. A true result with
                // validation set counts as neither success nor failure; the buttons come back
                // below with Apply enabled.
                if (patchProcess.start(_PatchLog, AppPath, servicePackPath, CurrentVersion, PatchVersion, _silentsp, _autosp, _downloadsp, txt_ScriptLog, patchConfigFileWithPath, DBSize, FreeSpace, progressBar1, false, _downloadSPUploadAutoPatch, out _IsApplyButtonValidation, _FlagFileCopyUpdate, ref dtFileCopy))
                {
                    if (!_IsApplyButtonValidation)
                    {
                        _FlagUpdate = true;
                        ServicePackStatusFile.createServiceStatusFile(AppPath);
                    }
                }
                else
                {
                    // After a failed run, patchProcess.start is called again with its fourteenth
                    // argument true. Its result is ignored, but its out value now decides the CRM
                    // post and the Apply button state.
                    _IsApplyButtonValidation = false;
                    _FlagUpdate = false;
                    patchProcess.start(_PatchLog, AppPath, servicePackPath, CurrentVersion, PatchVersion, _silentsp, _autosp, _downloadsp, txt_ScriptLog, patchConfigFileWithPath, DBSize, FreeSpace, progressBar1, true, _downloadSPUploadAutoPatch, out _IsApplyButtonValidation, _FlagFileCopyUpdate, ref dtFileCopy);
                }


                // Posts only after a normal run, success or failure, and only when a customer id
                // is known. downloadsp runs post only with the upload flag set; every other run
                // type posts.
                if (!_IsApplyButtonValidation && !_FlagFileCopyUpdate)
                {
                    if (CustomerId.Equals("0"))
                    {
                        _PatchLog.write("Customer Id zero skipped for Post to CRM.", true);
                    }
                    else
                    {
                        if (_downloadsp && _downloadSPUploadAutoPatch)
                        {
                            postToCRMServerTable.recordInsert(AppPath, CurrentVersion, PatchVersion, CustomerId, _FlagUpdate);
                        }
                        else
                            if (!_downloadsp)
                            {
                                postToCRMServerTable.recordInsert(AppPath, CurrentVersion, PatchVersion, CustomerId, _FlagUpdate);
                            }
                    }
                }

                // On success: unlock, restart the product, then exit. File-copy runs always
                // restart. downloadsp runs restart only with the upload flag, and other run types
                // always restart.
                if (_FlagUpdate)
                {
                    SQLDB.unLockDB(lockSQLCon, GlobalVariables.ServerName, GlobalVariables.SqlInstanceName, GlobalVariables.SqlPort, GlobalVariables.SqlUserId, GlobalVariables.SqlPassword);

                    if (_FlagFileCopyUpdate)
                    {
                        runProductExe();
                    }
                    else
                        if (_downloadsp && _downloadSPUploadAutoPatch)
                        {
                            runProductExe();
                        }
                        else
                            if (!_downloadsp)
                            {
                                runProductExe();
                            }

                    // butClose_Click calls unLockDB again and then exits the application.
                    butClose_Click(butClose, new EventArgs());

                }
                else
                {
                    // Not a success: the controls come back, and Apply only when
                    // patchProcess.start reported validation.
                    but_ReleaseNote.Enabled = true;
                    butClose.Enabled = true;
                    but_Setting.Enabled = true;
                    but_Apply.Enabled = _IsApplyButtonValidation;
                }
            }
            catch (Exception ex)
            {
                // Removes any status file so a failed run leaves none behind. The cursor is reset
                // and Close is enabled even after a quiet abort.
                ServicePackStatusFile.DeleteServiceStatusFile(AppPath);
                txt_ScriptLog.Cursor = Cursors.Default;
                butClose.Enabled = true;
                if (ex.Message.Trim().Length > 0)
                {
                    _PatchLog.write(ExceptionTrace.Trace(ex), true);
                    if (_runType != runType.silentsp)
                        MessageBox.Show(ex.Message, "Calleria Soft", MessageBoxButtons.OK, MessageBoxIcon.Information);

                    // Example: PatchVersion 13.5 renames the log to ServicePackLog13.5. A version
                    // of 0 keeps the default name.
                    if (PatchVersion > 0)
                        _PatchLog.reNameServicePackLog("ServicePackLog" + PatchVersion.ToString());
                }
            }
        }

        /// <summary>
        /// Starts the main executable in AppPath\Bin. On systems other than XP it asks for
        /// elevation with the runas verb, which takes effect only because UseShellExecute is true.
        /// mserver runs also start the primary installation's executable and its shortcut helper.
        /// </summary>
        private void runProductExe()
        {
            System.Diagnostics.ProcessStartInfo p = new System.Diagnostics.ProcessStartInfo();
            p.UseShellExecute = true;
            p.WorkingDirectory = AppPath + @"\Bin";
            p.FileName = AppPath + @"\Bin\CalleriaSoft.exe";
            if (!osInfo.isXPSystem())
            {
                p.Verb = "runas";
            }

            p.Arguments = "";
            p.ErrorDialog = false;
            p.CreateNoWindow = false;
            // Requests a hidden window for the started process.
            p.WindowStyle = ProcessWindowStyle.Hidden;
            System.Diagnostics.Process.Start(p);

            // mserver runs patch a second installation, so the executables under
            // GlobalVariables.PrimaryInstallationPath are started too.
            if (_runType == runType.mserver)
            {
                p = new System.Diagnostics.ProcessStartInfo();
                p.UseShellExecute = true;
                p.WorkingDirectory = GlobalVariables.PrimaryInstallationPath + @"\Bin";
                p.FileName = GlobalVariables.PrimaryInstallationPath + @"\Bin\CalleriaSoft.exe";
                if (!osInfo.isXPSystem())
                {
                    p.Verb = "runas";
                }

                p.Arguments = "";
                p.ErrorDialog = false;
                p.CreateNoWindow = false;
                p.WindowStyle = ProcessWindowStyle.Hidden;
                System.Diagnostics.Process.Start(p);

                p = new System.Diagnostics.ProcessStartInfo();
                p.UseShellExecute = true;
                p.WorkingDirectory = GlobalVariables.PrimaryInstallationPath + @"\Bin";
                p.FileName = GlobalVariables.PrimaryInstallationPath + @"\Bin\Calleria.Shortcut.exe";
                if (!osInfo.isXPSystem())
                {
                    p.Verb = "runas";
                }

                p.Arguments = "";
                p.ErrorDialog = false;
                p.CreateNoWindow = false;
                p.WindowStyle = ProcessWindowStyle.Hidden;
                System.Diagnostics.Process.Start(p);
            }
           
        }

        /// <summary>
        /// Scratch values reused by ServicePatch_Shown for each scalar query and INI read.
        /// </summary>
        object objValue;
        string strValue;

        /// <summary>
        /// innosp waits for the Apply button, except for the file-replace case in Shown. Every
        /// other type calls apply as soon as the form is shown. silentsp hides message boxes and
        /// skips the client check. autosp reads from the autopatch folder. downloadsp gates posting
        /// and restart. mserver uses the caller's path and starts extra executables.
        /// </summary>
        public enum runType
        {
            innosp,
            autosp,
            silentsp,
            downloadsp,
            mserver
        }

        /// <summary>
        /// Check the patch version and status
        /// </summary>
        private void ServicePatch_Shown(object sender, EventArgs e)
        {
            // The form opens at the top-left corner; StartPosition is Manual, so these values are
            // used.
            this.Left = 0;
            this.Top = 0;

            try
            {
                // The registry install path is the default. An mserver run replaces it and also
                // stores it in GlobalVariables for other code to read.
                AppPath = new RegistryClass().Read("InstallPath");
                GlobalVariables.mServerArgumentInstallationPath = "";
                if (_runType == runType.mserver)
                {
                    AppPath = _mServerInstallationPath;
                    GlobalVariables.mServerArgumentInstallationPath = AppPath;
                }

                // The log is created before any check, so the inner catch can write to it. If this
                // line or the registry read fails, only the outer catch runs.
                _PatchLog = new PatchLog(AppPath + "\\ServicePackLog", txt_ScriptLog);
                // Clears a status file left by an earlier run before anything else happens.
                ServicePackStatusFile.DeleteServiceStatusFile(AppPath);

                // Must run before the file checks, which read GlobalVariables.installpath.
                GlobalVariables.ReadINI();               

                try
                {
                    // Config.ini and SetupConfig.ini must both exist in the install folder, or the
                    // run stops here.
                    if (!File.Exists(GlobalVariables.installpath + "\\Config.ini"))
                    {
                        throw new Exception("Config file Missing in " + GlobalVariables.installpath + Environment.NewLine + "Unable to ontinue service patch process. Please contact support team.");

                    }

                    if (!File.Exists(GlobalVariables.installpath + "\\SetupConfig.ini"))
                    {
                        throw new Exception("Setup Config file Missing in " + GlobalVariables.installpath + Environment.NewLine + "Unable to ontinue service patch process. Please contact support team.");

                    }
                    txt_ScriptLog.Clear();

                    servicePackPath = Path.Combine(AppPath, "ServicePack");
                    if (_autosp)
                        servicePackPath = Path.Combine(AppPath, "autopatch");


                    patchConfigFileWithPath = servicePackPath + @"\PATCHCONFIG.INI";
                    FileInfo fi = new FileInfo(patchConfigFileWithPath);
                    // The FileInfo is used only to name the missing file's folder in the message.
                    if (!File.Exists(patchConfigFileWithPath))
                    {
                        throw new Exception("Patch Config file Missing in " + fi.Directory + Environment.NewLine + "Unable to ontinue service patch process. Please contact support team.");

                    }

                    // "1" marks a web-host install. It disables the settings button and skips the
                    // SQL service check, the multi-user step and the lock test.
                    string _NeedWebHostConfiguration = SetupConfigIni.read(AppPath, "WebHostServer", "InstallSettings");

                    if (_NeedWebHostConfiguration.Equals("1"))
                    {
                        but_Setting.Enabled = false;
                    }
                    else
                    {
                        if (GlobalVariables.IsServer)
                        {
                            checkSQlServiceRunning();
                            try
                            {
                                // Any failure here is wrapped in a message that includes the full
                                // trace of the inner exception.
                                SQLUserAccess.setMultiUser(GlobalVariables.ServerName, GlobalVariables.SqlInstanceName, GlobalVariables.SqlUserId, GlobalVariables.SqlPassword);
                            }
                            catch (Exception ExUA)
                            {
                                throw new Exception("Error in set database User Access. Error Message :: " + ExceptionTrace.Trace(ExUA));
                            }
                        }

                        String DBMaintainOpen = Calleria.Tools.Common.SQLDB.checkDBLock(GlobalVariables.ServerName, GlobalVariables.SqlInstanceName, GlobalVariables.SqlPort, GlobalVariables.SqlUserId, GlobalVariables.SqlPassword, "DBMaintainOpen");
                        // A non-empty value means a maintenance lock named "DBMaintainOpen" is
                        // already held, so this run must not take the lock. The same prefix, with
                        // the machine name after it, is locked below.
                        if (!DBMaintainOpen.Equals(""))
                        {
                            // The message ends with the patch config folder.
                            throw new Exception("Database Maintenance Going on." + fi.Directory);
                        }
                    }

                    // "Started" is stored as plain text. Any other non-empty value is decrypted
                    // before it is compared.
                    string InstallProcess = new RegistryClass().Read("InstallProcess");
                    if (!string.IsNullOrEmpty(InstallProcess) && !InstallProcess.Equals("Started")) InstallProcess = CryptoGraphy.DecryptText(InstallProcess);

                    if (!string.IsNullOrEmpty(InstallProcess))
                    {
                        if (InstallProcess.Equals("Completed") || InstallProcess.Equals("Activated"))
                        {
                            AppInstalled = true;
                            GlobalVariables.ReadINI();
                            dbUtil = new DatabaseUtil();                            
                            // The database version becomes CurrentVersion and is shown on the "DB
                            // Ver" button.
                            objValue = SQLCMD.executeScalar("select rm_version from registration_master", GlobalVariables.SqlConnectionString, 500).ToString();
                            objValue = (objValue == null) ? "0" : objValue;
                            CurrentVersion = Converted.convertStringToDecimal(objValue.ToString());
                            but_FromVersion.Text = "DB Ver: " + CurrentVersion;

                            dbUtil = new DatabaseUtil();
                            // Customer id is read only above version 3001. At exactly 3001 it
                            // stays "0" and the CRM post is skipped later.
                            if (CurrentVersion > 3001)
                            {
                                objValue = SQLCMD.executeScalar("select rm_customerid from registration_master", GlobalVariables.SqlConnectionString, 500).ToString();
                                objValue = objValue == null ? "0" : objValue;
                                objValue = objValue.ToString().Equals("") ? "0" : objValue;
                                CustomerId = objValue.ToString();
                            }
                            but_CustomerCode.Text = "ID: " + CustomerId;


                            rtb_CustomerDetail.Clear();
                            // Set only for a surrender outcome. The catch below then passes that
                            // short message on, not the full trace.
                            string _Exceptionmessage = "";
                            try
                            {
                                _PatchLog.write("Registration checking process", true);
                                dbUtil = new DatabaseUtil();
                                objValue = SQLCMD.executeScalar("select rm_data from registration_master", GlobalVariables.SqlConnectionString, 500).ToString();
                                objValue = objValue == null ? "" : objValue;

                                string _jsonEncryptedString = objValue.ToString();
                                if (_jsonEncryptedString.ToString().Length > 0)
                                {
                                    // rm_data holds an encrypted JSON activation record. An empty
                                    // value stops the run with "License information not
                                    // available."
                                    string _Decrypteddata = CryptoEngineForLicense.Decrypt(_jsonEncryptedString.ToString());
                                    oar_Patch = CRMDataContract.json_To_objActivationResponce(_Decrypteddata);
                                    string _DevicId = oar_Patch.SecureId;

                                    rtb_CustomerDetail.AppendText("Company: " + oar_Patch.CompanyName);
                                    rtb_CustomerDetail.AppendText(System.Environment.NewLine);
                                    rtb_CustomerDetail.AppendText("Name   : " + oar_Patch.OwnerName);
                                    rtb_CustomerDetail.AppendText(System.Environment.NewLine);
                                    rtb_CustomerDetail.AppendText("Mobile : " + oar_Patch.Mobile);

                                    if (GlobalVariables.IsServer)
                                    {
                                        try
                                        {
                                            // A system id mismatch throws here and starts the
                                            // surrender flow.
                                            LicenseVerification.CheckSystemID(_DevicId, oar_Patch.StandbyServerDetails);
                                        }
                                        catch (Exception)
                                        {
                                            try
                                            {
                                                // Category 1 asks before opening the surrender
                                                // window. Other categories open it directly.
                                                if (oar_Patch.CRMCategoryID.Equals(1))
                                                {
                                                    DialogResult _Dialog = MessageBox.Show("System ID mismatch. Do you wish surrender license. If you yes? OTP send to registered mobile number.", "Calleria Soft", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
                                                    if (_Dialog == DialogResult.Yes)
                                                    {
                                                        _PatchLog.write("Surrender request process started", true);
                                                        SurrenderRequestWindow SRWindow = new SurrenderRequestWindow(true, oar_Patch.CustomerId.ToString(), false, oar_Patch.CRMCategoryID, 0);
                                                        SRWindow.ShowDialog();
                                                        // A surrender that does not finish stops the run
                                                        // with a short message.
                                                        if (!SRWindow.activationStatus)
                                                        {
                                                            _Exceptionmessage = "Surrender process not completed.";
                                                            throw new Exception(_Exceptionmessage);
                                                        }

                                                        _PatchLog.write("Surrender request process completed", true);
                                                    }
                                                    else
                                                    {
                                                        _Exceptionmessage = "Surrender process canceled.";
                                                        throw new Exception(_Exceptionmessage);
                                                    }
                                                }
                                                else
                                                {
                                                    _PatchLog.write("Surrender request process started", true);
                                                    SurrenderRequestWindow SRWindow = new SurrenderRequestWindow(true, oar_Patch.CustomerId.ToString(), false, oar_Patch.CRMCategoryID, 0);
                                                    SRWindow.ShowDialog();
                                                    if (!SRWindow.activationStatus)
                                                    {
                                                        _Exceptionmessage = "Surrender process not completed.";
                                                        throw new Exception(_Exceptionmessage);
                                                    }
                                                    _PatchLog.write("Surrender request process completed", true);
                                                }
                                            }
                                            catch (Exception ex2)
                                            {
                                                throw ex2;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    throw new Exception("License information not available. ");
                                }

                            }
                            catch (Exception ex)
                            {
                                // Surrender messages pass through unchanged; every other error is
                                // wrapped with its trace.
                                if (_Exceptionmessage.Length > 0)
                                    throw new Exception(ex.Message);
                                else
                                    throw new Exception("Registration checking process error " + Environment.NewLine + ExceptionTrace.Trace(ex));
                            }

                           // sys.master_files counts size in 8 KB pages, so size*8 is KB. Example:
                           // 12800 pages gives 102400 KB, shown as 100 MB. Single quotes in the
                           // name are doubled, and a null name becomes ''.
                           objValue = SQLCMD.executeScalar("SELECT  sum(size*8) Size FROM sys.master_files WHERE DB_NAME(database_id) = '" + (GlobalVariables.SqlDatabaseName ?? "").Replace("'", "''") + "'", GlobalVariables.SqlConnectionString, 500).ToString();
                            objValue = (objValue == null) ? "0" : objValue;
                            DBSize = Converted.convertStringToLong(objValue.ToString());
                        }
                    }

                    but_System.Text = "Is Server";
                    if (!GlobalVariables.IsServer)
                        but_System.Text = "Is Client";

                    // Patch version values are read only after the registration checks.
                    parser = new IniParser(patchConfigFileWithPath);
                     strValue = parser.GetSetting("AppSettings", "Version");
                    PatchVersion = Converted.convertStringToDecimal(strValue);
                    but_ToVersion.Text = "Patch Ver: " + PatchVersion;


                    strValue = parser.GetSetting("AppSettings", "MinimumVersion");
                    MinimumVersion = Converted.convertStringToDecimal(strValue);
                    // Needs DBSize, so it runs after the size query.
                    CalculateSize();

                    if (AppInstalled)
                    {
                        try
                        {
                            // Folder permissions for both groups are attempted, and failures are
                            // ignored.
                            folderShare.createFolderGroupSecurity(folderShare.shareAccountGroup.User, AppPath);
                        }
                        catch (Exception)
                        {
                        }

                        try
                        {
                            folderShare.createFolderGroupSecurity(folderShare.shareAccountGroup.localadmin, AppPath);
                        }
                        catch (Exception)
                        {
                        }

                        _PatchLog.write("Welcome to CalleriaSoft Service Pack " + PatchVersion, true);
                        // Example: a client on 12 facing patch 13 is told to patch the server
                        // first.
                        if (!GlobalVariables.IsServer && CurrentVersion < PatchVersion)
                        {
                            throw new Exception("Please apply the service pack in server.");
                        }

                        // Example: a server on 13 facing patch 12 stops, because it is already
                        // higher.
                        if (GlobalVariables.IsServer && PatchVersion < CurrentVersion)
                        {
                            throw new Exception("Service Patch Already Applied for Higher Version.");
                        }

                        // Example: MinimumVersion 12 with the database on 11.5 stops the run.
                        if (MinimumVersion > 0 && GlobalVariables.IsServer && CurrentVersion < MinimumVersion)
                        {
                            throw new Exception("Please Apply The Minimum Version " + MinimumVersion + " Then Try Again");
                        }

                        if (GlobalVariables.IsServer)
                        {
                            // Taken only after every version check passes. The connection is kept
                            // in the static field until butClose_Click or a successful apply
                            // releases it.
                            lockSQLCon = SQLDB.LockDB(GlobalVariables.ServerName, GlobalVariables.SqlInstanceName, GlobalVariables.SqlPort, GlobalVariables.SqlUserId, GlobalVariables.SqlPassword, "DBMaintainOpen" + Environment.MachineName);

                        }

                        // A new empty Old/New table for each shown form, passed into
                        // patchProcess.start.
                        dtFileCopy = new DataTable();
                        DataColumn _Col = new DataColumn();
                        _Col.ColumnName = "Old";
                        _Col.DataType = typeof(string);
                        dtFileCopy.Columns.Add(_Col);

                        _Col = new DataColumn();
                        _Col.ColumnName = "New";
                        _Col.DataType = typeof(string);
                        dtFileCopy.Columns.Add(_Col);

                        // Every run type except innosp patches at once without a click.
                        if (_runType != runType.innosp)
                        {
                            apply(false);
                            
                        }
                        else
                        {
                            string _SetupVersion = SetupConfigIni.read(AppPath, "Version", "InstallSettings");
                            decimal _tempVersion = 0;
                            decimal.TryParse(_SetupVersion, out _tempVersion);

                            string _AppVersion = SetupConfigIni.read(AppPath, "AppVersion", "InstallSettings");
                            decimal _tempAppVersion = 0;
                            decimal.TryParse(_AppVersion, out _tempAppVersion);

                            // File-replace case. Example: current and patch both 13, setup Version
                            // 13, AppVersion 12.5 gives apply(true).
                            if (CurrentVersion.Equals(PatchVersion) && (_tempVersion > 0 && !_tempAppVersion.Equals(PatchVersion)))
                            {
                                apply(true);
                            }
                        }
                    }
                    else
                    {
                        throw new Exception("Please Complete the Setup Process then proceed to Apply Service Pack");
                    }
                }
                catch (Exception ex)
                {
                    // After any failed pre-check, Apply is disabled and only Close or the settings
                    // are left.
                    but_Apply.Enabled = false;
                    _PatchLog.write(ExceptionTrace.Trace(ex), true);
                    if (!_silentsp)
                        MessageBox.Show(ex.Message, "Calleria Soft", MessageBoxButtons.OK, MessageBoxIcon.Information);

                    if (PatchVersion > 0)
                        _PatchLog.reNameServicePackLog("ServicePackLog" + PatchVersion.ToString());
                }
            }
            catch (Exception)
            {
                // Reached when the registry read, log creation or ReadINI fails. It shows the
                // fixed setup message.
                if (!_silentsp)
                    MessageBox.Show("Please Complete the Setup Process then proceed to Apply Service Pack", "Calleria Soft", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Fills FreeSpace and the size labels. Example: 5,368,709,120 free bytes becomes 5,242,880
        /// KB in FreeSpace and shows as 5120 MB.
        /// </summary>
        private void CalculateSize()
        {
            try
            {                
                string rootFolderPath = Path.GetPathRoot(AppPath);
                DriveInfo startDirectory = new DriveInfo(rootFolderPath);
                long space = startDirectory.TotalFreeSpace / 1024;
                FreeSpace = space;
                but_DiskSize.Text = "Disk Free: " + Convert.ToInt64(space / 1024) + " MB";                

                // DBSize is already in KB, so one division gives MB.
                but_DatabaseSize.Text = "DB Size: " + Convert.ToInt64(DBSize / 1024) + " MB";
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Moves the caret to the end so the latest log line stays in view.
        /// </summary>
        private void txt_ScriptLog_TextChanged(object sender, EventArgs e)
        {
            try
            {
                txt_ScriptLog.SelectionStart = txt_ScriptLog.Text.Length;
                txt_ScriptLog.ScrollToCaret();
            }
            catch
            {
            }
        }

        private void but_ReleaseNote_Click(object sender, EventArgs e)
        {
            try
            {
                // Opens the release note with its associated program. Errors, such as a missing
                // file, are ignored.
                System.Diagnostics.Process.Start(servicePackPath + @"\ReleaseNote.html");
            }
            catch
            {
            }
        }

        /// <summary>
        /// Builds the settings grid. Each row pairs a checkbox with hidden cells for the old INI
        /// value and the INI section and key it controls. Servers get six rows; clients get two.
        /// </summary>
        private void but_Setting_Click(object sender, EventArgs e)
        {
            spc_ScriptLog_Buttons.Panel2Collapsed = true;

            spc_SPConfigSetting_Buttons.Visible = true;
            spc_SPConfigSetting_Buttons.BringToFront();

            dgv_SPConfigSetting.DataSource = null;
            dgv_SPConfigSetting.Rows.Clear();
            dgv_SPConfigSetting.Columns.Clear();

            dgv_SPConfigSetting.RowHeadersVisible = true;
            dgv_SPConfigSetting.ColumnHeadersVisible = false;


            // Only the checkbox column is visible. The three hidden text columns carry what the
            // save handler needs.
            DataGridViewCheckBoxColumn DGVCheckColumn = new DataGridViewCheckBoxColumn();
            DGVCheckColumn.Name = "Value";
            DGVCheckColumn.Visible = true;
            dgv_SPConfigSetting.Columns.Add(DGVCheckColumn);

            DataGridViewTextBoxColumn DGVTextColumn = new DataGridViewTextBoxColumn();
            DGVTextColumn.Name = "OldValue";
            DGVTextColumn.Visible = false;
            dgv_SPConfigSetting.Columns.Add(DGVTextColumn);

            DGVTextColumn = new DataGridViewTextBoxColumn();
            DGVTextColumn.Name = "IniSectionName";
            DGVTextColumn.Visible = false;
            dgv_SPConfigSetting.Columns.Add(DGVTextColumn);

            DGVTextColumn = new DataGridViewTextBoxColumn();
            DGVTextColumn.Name = "IniKeyName";
            DGVTextColumn.Visible = false;
            dgv_SPConfigSetting.Columns.Add(DGVTextColumn);

            dgv_SPConfigSetting.RowHeadersWidth = 200;
            dgv_SPConfigSetting.RowTemplate.MinimumHeight = 40;
            dgv_SPConfigSetting.Columns[0].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            int rowIndex = 0;
            // Database rows apply only to servers, matching the checks in apply.
            if (GlobalVariables.IsServer)
            {
                rowIndex = dgv_SPConfigSetting.Rows.Add();
                dgv_SPConfigSetting.Rows[rowIndex].HeaderCell.Value = "Check Database Health";
                dgv_SPConfigSetting.Rows[rowIndex].Cells["Value"].Value = false;
                dgv_SPConfigSetting.Rows[rowIndex].Cells["OldValue"].Value = "";
                dgv_SPConfigSetting.Rows[rowIndex].Cells["IniSectionName"].Value = "DATABASE_HEALTH_CHECK";
                dgv_SPConfigSetting.Rows[rowIndex].Cells["IniKeyName"].Value = "Status";

                rowIndex = dgv_SPConfigSetting.Rows.Add();
                dgv_SPConfigSetting.Rows[rowIndex].HeaderCell.Value = "Check Database Consistency";
                dgv_SPConfigSetting.Rows[rowIndex].Cells["Value"].Value = false;
                dgv_SPConfigSetting.Rows[rowIndex].Cells["OldValue"].Value = "";
                dgv_SPConfigSetting.Rows[rowIndex].Cells["IniSectionName"].Value = "DATABASE_DBCC";
                dgv_SPConfigSetting.Rows[rowIndex].Cells["IniKeyName"].Value = "Status";

                rowIndex = dgv_SPConfigSetting.Rows.Add();
                dgv_SPConfigSetting.Rows[rowIndex].HeaderCell.Value = "Check Database Compatibility Level Check";
                dgv_SPConfigSetting.Rows[rowIndex].Cells["Value"].Value = false;
                dgv_SPConfigSetting.Rows[rowIndex].Cells["OldValue"].Value = "";
                dgv_SPConfigSetting.Rows[rowIndex].Cells["IniSectionName"].Value = "DATABASE_COMPATIBILITY_LEVEL_CHECK";
                dgv_SPConfigSetting.Rows[rowIndex].Cells["IniKeyName"].Value = "Status";
            }

            // Added on both machine types, so Rows[0] always exists for the CurrentCell set below.
            rowIndex = dgv_SPConfigSetting.Rows.Add();
            dgv_SPConfigSetting.Rows[rowIndex].HeaderCell.Value = "SQL Service Restart";
            dgv_SPConfigSetting.Rows[rowIndex].Cells["Value"].Value = false;
            dgv_SPConfigSetting.Rows[rowIndex].Cells["OldValue"].Value = "";
            dgv_SPConfigSetting.Rows[rowIndex].Cells["IniSectionName"].Value = "RESTART_SQLSERVICE";
            dgv_SPConfigSetting.Rows[rowIndex].Cells["IniKeyName"].Value = "Status";

            // Uses the same section as the row above but the NeedClientSystem key.
            if (!GlobalVariables.IsServer)
            {
                rowIndex = dgv_SPConfigSetting.Rows.Add();
                dgv_SPConfigSetting.Rows[rowIndex].HeaderCell.Value = "Client SQL Service Restart";
                dgv_SPConfigSetting.Rows[rowIndex].Cells["Value"].Value = false;
                dgv_SPConfigSetting.Rows[rowIndex].Cells["OldValue"].Value = "";
                dgv_SPConfigSetting.Rows[rowIndex].Cells["IniSectionName"].Value = "RESTART_SQLSERVICE";
                dgv_SPConfigSetting.Rows[rowIndex].Cells["IniKeyName"].Value = "NeedClientSystem";
            }

            if (GlobalVariables.IsServer)
            {
                rowIndex = dgv_SPConfigSetting.Rows.Add();
                dgv_SPConfigSetting.Rows[rowIndex].HeaderCell.Value = "Database Shrink";
                dgv_SPConfigSetting.Rows[rowIndex].Cells["Value"].Value = false;
                dgv_SPConfigSetting.Rows[rowIndex].Cells["OldValue"].Value = "";
                dgv_SPConfigSetting.Rows[rowIndex].Cells["IniSectionName"].Value = "DATABASE_SHRINK";
                dgv_SPConfigSetting.Rows[rowIndex].Cells["IniKeyName"].Value = "Status";

                rowIndex = dgv_SPConfigSetting.Rows.Add();
                dgv_SPConfigSetting.Rows[rowIndex].HeaderCell.Value = "IIS Service";
                dgv_SPConfigSetting.Rows[rowIndex].Cells["Value"].Value = false;
                dgv_SPConfigSetting.Rows[rowIndex].Cells["OldValue"].Value = "";
                dgv_SPConfigSetting.Rows[rowIndex].Cells["IniSectionName"].Value = "IIS_SERVICE";
                dgv_SPConfigSetting.Rows[rowIndex].Cells["IniKeyName"].Value = "Status";
            }

            IniParser configReadValue = new IniParser(patchConfigFileWithPath);
            // Only the exact text "Yes" checks a box. The raw value is kept in OldValue.
            foreach (DataGridViewRow row in dgv_SPConfigSetting.Rows)
            {
                string sectionname = row.Cells["IniSectionName"].Value.ToString();
                string keyname = row.Cells["IniKeyName"].Value.ToString();
                string SettingRowValue = configReadValue.GetSetting(sectionname, keyname);

                row.Cells["Value"].Value = SettingRowValue == "Yes" ? true : false;
                row.Cells["OldValue"].Value = SettingRowValue;
            }

            dgv_SPConfigSetting.CurrentCell = dgv_SPConfigSetting.Rows[0].Cells[0];
            dgv_SPConfigSetting.Focus();

        }

        /// <summary>
        /// Writes every row back as "Yes" or "No", changed or not, then saves the file and hides
        /// the overlay. The next apply reads the new values because each check opens the INI again.
        /// </summary>
        private void but_SaveSPConfigSetting_Click(object sender, EventArgs e)
        {
            IniParser configReadValue = new IniParser(patchConfigFileWithPath);
            foreach (DataGridViewRow row in dgv_SPConfigSetting.Rows)
            {
                string sectionname = row.Cells["IniSectionName"].Value.ToString();
                string keyname = row.Cells["IniKeyName"].Value.ToString();

                // After loading, each cell holds a bool whose text is "True" or "False", which
                // Convert.ToBoolean accepts.
                bool BoolSettingRowValue = Convert.ToBoolean(row.Cells["Value"].Value.ToString());
                configReadValue.AddSetting(sectionname, keyname, BoolSettingRowValue ? "Yes" : "No");
            }
            configReadValue.SaveSettings();

            spc_SPConfigSetting_Buttons.Visible = false;
            spc_SPConfigSetting_Buttons.SendToBack();

            spc_ScriptLog_Buttons.Panel2Collapsed = false;
        }

        /// <summary>
        /// Hides the database status overlay and brings back the button panel that the checks
        /// collapsed.
        /// </summary>
        private void but_HideDatabaseStatus_Click(object sender, EventArgs e)
        {
            spc_DatabaseStatus_Title_Message.Visible = false;
            spc_DatabaseStatus_Title_Message.SendToBack();
            spc_ScriptLog_Buttons.Panel2Collapsed = false;
        }

        /// <summary>
        /// Closes the settings overlay without saving.
        /// </summary>
        private void but_HideDatabasePatchConfigSetting_Click(object sender, EventArgs e)
        {
            spc_SPConfigSetting_Buttons.Visible = false;
            spc_SPConfigSetting_Buttons.SendToBack();
            spc_ScriptLog_Buttons.Panel2Collapsed = false;
        }

        #region Form Variable
        /// <summary>
        /// Container for the designer components; Dispose releases it.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private SplitContainer spc_Main;
        private SplitContainer spc_ScriptLog_Buttons;
        private SplitContainer spc_ScriptLog_Version;
        private PictureBox pb_Logo;
        private Button but_DatabaseSize;
        private Button but_DiskSize;
        private Button but_FromVersion;
        private Button but_ToVersion;
        private ProgressBar progressBar1;
        private Button but_Apply;
        private Button butClose;
        private Button but_ReleaseNote;
        /// <summary>
        /// The log box is shared with PatchLog and patchProcess.start, which both write their
        /// progress into it.
        /// </summary>
        private RichTextBox txt_ScriptLog;
        private DataGridView dgv_ClientSystemRunning;
        private TableLayoutPanel tableLayoutPanel1;
        private Button but_CustomerCode;
        private Button but_System;
        private SplitContainer spc_DatabaseStatus_Title_Message;
        private SplitContainer spc_DatabaseStatus_Title_DBDetails;
        private Label lbl_DatabaseStatusTitle;
        private Label lbl_DatabaseStatusMessage;
        private DataGridView dgv_DatabaseStatusDetails;
        private Button but_Setting;
        private ImageList imageList1;
        private SplitContainer spc_SPConfigSetting_Buttons;
        private SplitContainer spc_SPConfigSetting_Title;
        private Label label1;
        private DataGridView dgv_SPConfigSetting;
        private Button but_SaveSPConfigSetting;
        private Button but_HideDatabaseStatus;
        private Button but_HideDatabasePatchConfigSetting;
        private SplitContainer spc_Information;
        private RichTextBox rtb_CustomerDetail;
        private SplitContainer spc_Buttons_SupportNumber;
        private Label lbl_SupportNumber;
        #endregion

        /// <summary>
        /// Releases the designer components, then lets the base form dispose its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        
        /// <summary>
        /// Set the design in this methods into form.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ServicePack));
            this.spc_Main = new System.Windows.Forms.SplitContainer();
            this.pb_Logo = new System.Windows.Forms.PictureBox();
            this.spc_ScriptLog_Buttons = new System.Windows.Forms.SplitContainer();
            this.spc_ScriptLog_Version = new System.Windows.Forms.SplitContainer();
            this.spc_Information = new System.Windows.Forms.SplitContainer();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.but_System = new System.Windows.Forms.Button();
            this.but_CustomerCode = new System.Windows.Forms.Button();
            this.but_FromVersion = new System.Windows.Forms.Button();
            this.but_ToVersion = new System.Windows.Forms.Button();
            this.but_DiskSize = new System.Windows.Forms.Button();
            this.but_DatabaseSize = new System.Windows.Forms.Button();
            this.rtb_CustomerDetail = new System.Windows.Forms.RichTextBox();
            this.dgv_ClientSystemRunning = new System.Windows.Forms.DataGridView();
            this.spc_DatabaseStatus_Title_Message = new System.Windows.Forms.SplitContainer();
            this.spc_DatabaseStatus_Title_DBDetails = new System.Windows.Forms.SplitContainer();
            this.but_HideDatabaseStatus = new System.Windows.Forms.Button();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.lbl_DatabaseStatusTitle = new System.Windows.Forms.Label();
            this.dgv_DatabaseStatusDetails = new System.Windows.Forms.DataGridView();
            this.lbl_DatabaseStatusMessage = new System.Windows.Forms.Label();
            this.spc_SPConfigSetting_Buttons = new System.Windows.Forms.SplitContainer();
            this.spc_SPConfigSetting_Title = new System.Windows.Forms.SplitContainer();
            this.but_HideDatabasePatchConfigSetting = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.dgv_SPConfigSetting = new System.Windows.Forms.DataGridView();
            this.but_SaveSPConfigSetting = new System.Windows.Forms.Button();
            this.txt_ScriptLog = new System.Windows.Forms.RichTextBox();
            this.spc_Buttons_SupportNumber = new System.Windows.Forms.SplitContainer();
            this.but_Setting = new System.Windows.Forms.Button();
            this.butClose = new System.Windows.Forms.Button();
            this.but_Apply = new System.Windows.Forms.Button();
            this.but_ReleaseNote = new System.Windows.Forms.Button();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.lbl_SupportNumber = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.spc_Main)).BeginInit();
            this.spc_Main.Panel1.SuspendLayout();
            this.spc_Main.Panel2.SuspendLayout();
            this.spc_Main.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pb_Logo)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.spc_ScriptLog_Buttons)).BeginInit();
            this.spc_ScriptLog_Buttons.Panel1.SuspendLayout();
            this.spc_ScriptLog_Buttons.Panel2.SuspendLayout();
            this.spc_ScriptLog_Buttons.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.spc_ScriptLog_Version)).BeginInit();
            this.spc_ScriptLog_Version.Panel1.SuspendLayout();
            this.spc_ScriptLog_Version.Panel2.SuspendLayout();
            this.spc_ScriptLog_Version.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.spc_Information)).BeginInit();
            this.spc_Information.Panel1.SuspendLayout();
            this.spc_Information.Panel2.SuspendLayout();
            this.spc_Information.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgv_ClientSystemRunning)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.spc_DatabaseStatus_Title_Message)).BeginInit();
            this.spc_DatabaseStatus_Title_Message.Panel1.SuspendLayout();
            this.spc_DatabaseStatus_Title_Message.Panel2.SuspendLayout();
            this.spc_DatabaseStatus_Title_Message.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.spc_DatabaseStatus_Title_DBDetails)).BeginInit();
            this.spc_DatabaseStatus_Title_DBDetails.Panel1.SuspendLayout();
            this.spc_DatabaseStatus_Title_DBDetails.Panel2.SuspendLayout();
            this.spc_DatabaseStatus_Title_DBDetails.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgv_DatabaseStatusDetails)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.spc_SPConfigSetting_Buttons)).BeginInit();
            this.spc_SPConfigSetting_Buttons.Panel1.SuspendLayout();
            this.spc_SPConfigSetting_Buttons.Panel2.SuspendLayout();
            this.spc_SPConfigSetting_Buttons.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.spc_SPConfigSetting_Title)).BeginInit();
            this.spc_SPConfigSetting_Title.Panel1.SuspendLayout();
            this.spc_SPConfigSetting_Title.Panel2.SuspendLayout();
            this.spc_SPConfigSetting_Title.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgv_SPConfigSetting)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.spc_Buttons_SupportNumber)).BeginInit();
            this.spc_Buttons_SupportNumber.Panel1.SuspendLayout();
            this.spc_Buttons_SupportNumber.Panel2.SuspendLayout();
            this.spc_Buttons_SupportNumber.SuspendLayout();
            this.SuspendLayout();
            // 
            // spc_Main
            // 
            this.spc_Main.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.spc_Main.Dock = System.Windows.Forms.DockStyle.Fill;
            this.spc_Main.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.spc_Main.IsSplitterFixed = true;
            this.spc_Main.Location = new System.Drawing.Point(0, 0);
            this.spc_Main.Name = "spc_Main";
            this.spc_Main.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // spc_Main.Panel1
            // 
            this.spc_Main.Panel1.Controls.Add(this.pb_Logo);
            // 
            // spc_Main.Panel2
            // 
            this.spc_Main.Panel2.Controls.Add(this.spc_ScriptLog_Buttons);
            this.spc_Main.Size = new System.Drawing.Size(461, 405);
            this.spc_Main.SplitterDistance = 60;
            this.spc_Main.SplitterWidth = 1;
            this.spc_Main.TabIndex = 0;
            // 
            // pb_Logo
            // 
            this.pb_Logo.Dock = System.Windows.Forms.DockStyle.Top;
            this.pb_Logo.Image = global::Calleria.ServicePack.Properties.Resources.calleria;
            this.pb_Logo.Location = new System.Drawing.Point(0, 0);
            this.pb_Logo.Name = "pb_Logo";
            this.pb_Logo.Size = new System.Drawing.Size(459, 61);
            this.pb_Logo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pb_Logo.TabIndex = 0;
            this.pb_Logo.TabStop = false;
            // 
            // spc_ScriptLog_Buttons
            // 
            this.spc_ScriptLog_Buttons.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.spc_ScriptLog_Buttons.Dock = System.Windows.Forms.DockStyle.Fill;
            this.spc_ScriptLog_Buttons.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
            this.spc_ScriptLog_Buttons.IsSplitterFixed = true;
            this.spc_ScriptLog_Buttons.Location = new System.Drawing.Point(0, 0);
            this.spc_ScriptLog_Buttons.Name = "spc_ScriptLog_Buttons";
            this.spc_ScriptLog_Buttons.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // spc_ScriptLog_Buttons.Panel1
            // 
            this.spc_ScriptLog_Buttons.Panel1.Controls.Add(this.spc_ScriptLog_Version);
            // 
            // spc_ScriptLog_Buttons.Panel2
            // 
            this.spc_ScriptLog_Buttons.Panel2.Controls.Add(this.spc_Buttons_SupportNumber);
            this.spc_ScriptLog_Buttons.Panel2MinSize = 35;
            this.spc_ScriptLog_Buttons.Size = new System.Drawing.Size(461, 344);
            this.spc_ScriptLog_Buttons.SplitterDistance = 276;
            this.spc_ScriptLog_Buttons.SplitterWidth = 1;
            this.spc_ScriptLog_Buttons.TabIndex = 1;
            // 
            // spc_ScriptLog_Version
            // 
            this.spc_ScriptLog_Version.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.spc_ScriptLog_Version.Dock = System.Windows.Forms.DockStyle.Fill;
            this.spc_ScriptLog_Version.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.spc_ScriptLog_Version.IsSplitterFixed = true;
            this.spc_ScriptLog_Version.Location = new System.Drawing.Point(0, 0);
            this.spc_ScriptLog_Version.Margin = new System.Windows.Forms.Padding(0);
            this.spc_ScriptLog_Version.Name = "spc_ScriptLog_Version";
            this.spc_ScriptLog_Version.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // spc_ScriptLog_Version.Panel1
            // 
            this.spc_ScriptLog_Version.Panel1.Controls.Add(this.spc_Information);
            this.spc_ScriptLog_Version.Panel1MinSize = 0;
            // 
            // spc_ScriptLog_Version.Panel2
            // 
            this.spc_ScriptLog_Version.Panel2.Controls.Add(this.dgv_ClientSystemRunning);
            this.spc_ScriptLog_Version.Panel2.Controls.Add(this.spc_DatabaseStatus_Title_Message);
            this.spc_ScriptLog_Version.Panel2.Controls.Add(this.spc_SPConfigSetting_Buttons);
            this.spc_ScriptLog_Version.Panel2.Controls.Add(this.txt_ScriptLog);
            this.spc_ScriptLog_Version.Panel2MinSize = 0;
            this.spc_ScriptLog_Version.Size = new System.Drawing.Size(461, 276);
            this.spc_ScriptLog_Version.SplitterDistance = 100;
            this.spc_ScriptLog_Version.SplitterWidth = 1;
            this.spc_ScriptLog_Version.TabIndex = 2;
            // 
            // spc_Information
            // 
            this.spc_Information.Dock = System.Windows.Forms.DockStyle.Fill;
            this.spc_Information.IsSplitterFixed = true;
            this.spc_Information.Location = new System.Drawing.Point(0, 0);
            this.spc_Information.Name = "spc_Information";
            // 
            // spc_Information.Panel1
            // 
            this.spc_Information.Panel1.Controls.Add(this.tableLayoutPanel1);
            // 
            // spc_Information.Panel2
            // 
            this.spc_Information.Panel2.Controls.Add(this.rtb_CustomerDetail);
            this.spc_Information.Size = new System.Drawing.Size(459, 98);
            this.spc_Information.SplitterDistance = 254;
            this.spc_Information.SplitterWidth = 1;
            this.spc_Information.TabIndex = 5;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.Controls.Add(this.but_System, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.but_CustomerCode, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.but_FromVersion, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.but_ToVersion, 1, 2);
            this.tableLayoutPanel1.Controls.Add(this.but_DiskSize, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.but_DatabaseSize, 1, 1);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 3;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 33F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 33F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 34F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(254, 98);
            this.tableLayoutPanel1.TabIndex = 4;
            // 
            // but_System
            // 
            this.but_System.Dock = System.Windows.Forms.DockStyle.Fill;
            this.but_System.FlatAppearance.BorderColor = System.Drawing.Color.White;
            this.but_System.FlatAppearance.BorderSize = 0;
            this.but_System.FlatAppearance.CheckedBackColor = System.Drawing.Color.White;
            this.but_System.FlatAppearance.MouseDownBackColor = System.Drawing.Color.White;
            this.but_System.FlatAppearance.MouseOverBackColor = System.Drawing.Color.White;
            this.but_System.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.but_System.Font = new System.Drawing.Font("Verdana", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.but_System.Location = new System.Drawing.Point(127, 0);
            this.but_System.Margin = new System.Windows.Forms.Padding(0);
            this.but_System.Name = "but_System";
            this.but_System.Size = new System.Drawing.Size(127, 33);
            this.but_System.TabIndex = 5;
            this.but_System.Text = "Is Server";
            this.but_System.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.but_System.UseVisualStyleBackColor = true;
            // 
            // but_CustomerCode
            // 
            this.but_CustomerCode.Dock = System.Windows.Forms.DockStyle.Fill;
            this.but_CustomerCode.FlatAppearance.BorderColor = System.Drawing.Color.White;
            this.but_CustomerCode.FlatAppearance.BorderSize = 0;
            this.but_CustomerCode.FlatAppearance.CheckedBackColor = System.Drawing.Color.White;
            this.but_CustomerCode.FlatAppearance.MouseDownBackColor = System.Drawing.Color.White;
            this.but_CustomerCode.FlatAppearance.MouseOverBackColor = System.Drawing.Color.White;
            this.but_CustomerCode.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.but_CustomerCode.Font = new System.Drawing.Font("Verdana", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.but_CustomerCode.Location = new System.Drawing.Point(0, 0);
            this.but_CustomerCode.Margin = new System.Windows.Forms.Padding(0);
            this.but_CustomerCode.Name = "but_CustomerCode";
            this.but_CustomerCode.Size = new System.Drawing.Size(127, 33);
            this.but_CustomerCode.TabIndex = 4;
            this.but_CustomerCode.Text = "ID";
            this.but_CustomerCode.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.but_CustomerCode.UseVisualStyleBackColor = true;
            // 
            // but_FromVersion
            // 
            this.but_FromVersion.Dock = System.Windows.Forms.DockStyle.Fill;
            this.but_FromVersion.FlatAppearance.BorderColor = System.Drawing.Color.White;
            this.but_FromVersion.FlatAppearance.BorderSize = 0;
            this.but_FromVersion.FlatAppearance.CheckedBackColor = System.Drawing.Color.White;
            this.but_FromVersion.FlatAppearance.MouseDownBackColor = System.Drawing.Color.White;
            this.but_FromVersion.FlatAppearance.MouseOverBackColor = System.Drawing.Color.White;
            this.but_FromVersion.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.but_FromVersion.Font = new System.Drawing.Font("Verdana", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.but_FromVersion.Location = new System.Drawing.Point(0, 66);
            this.but_FromVersion.Margin = new System.Windows.Forms.Padding(0);
            this.but_FromVersion.Name = "but_FromVersion";
            this.but_FromVersion.Size = new System.Drawing.Size(127, 34);
            this.but_FromVersion.TabIndex = 0;
            this.but_FromVersion.Text = "DB Ver";
            this.but_FromVersion.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.but_FromVersion.UseVisualStyleBackColor = true;
            // 
            // but_ToVersion
            // 
            this.but_ToVersion.Dock = System.Windows.Forms.DockStyle.Fill;
            this.but_ToVersion.FlatAppearance.BorderColor = System.Drawing.Color.White;
            this.but_ToVersion.FlatAppearance.BorderSize = 0;
            this.but_ToVersion.FlatAppearance.CheckedBackColor = System.Drawing.Color.White;
            this.but_ToVersion.FlatAppearance.MouseDownBackColor = System.Drawing.Color.White;
            this.but_ToVersion.FlatAppearance.MouseOverBackColor = System.Drawing.Color.White;
            this.but_ToVersion.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.but_ToVersion.Font = new System.Drawing.Font("Verdana", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.but_ToVersion.Location = new System.Drawing.Point(127, 66);
            this.but_ToVersion.Margin = new System.Windows.Forms.Padding(0);
            this.but_ToVersion.Name = "but_ToVersion";
            this.but_ToVersion.Size = new System.Drawing.Size(127, 34);
            this.but_ToVersion.TabIndex = 1;
            this.but_ToVersion.Text = "Patch Ver";
            this.but_ToVersion.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.but_ToVersion.UseVisualStyleBackColor = true;
            // 
            // but_DiskSize
            // 
            this.but_DiskSize.Dock = System.Windows.Forms.DockStyle.Fill;
            this.but_DiskSize.FlatAppearance.BorderColor = System.Drawing.Color.White;
            this.but_DiskSize.FlatAppearance.BorderSize = 0;
            this.but_DiskSize.FlatAppearance.CheckedBackColor = System.Drawing.Color.White;
            this.but_DiskSize.FlatAppearance.MouseDownBackColor = System.Drawing.Color.White;
            this.but_DiskSize.FlatAppearance.MouseOverBackColor = System.Drawing.Color.White;
            this.but_DiskSize.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.but_DiskSize.Font = new System.Drawing.Font("Verdana", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.but_DiskSize.Location = new System.Drawing.Point(0, 33);
            this.but_DiskSize.Margin = new System.Windows.Forms.Padding(0);
            this.but_DiskSize.Name = "but_DiskSize";
            this.but_DiskSize.Size = new System.Drawing.Size(127, 33);
            this.but_DiskSize.TabIndex = 3;
            this.but_DiskSize.Text = "Disk Free";
            this.but_DiskSize.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.but_DiskSize.UseVisualStyleBackColor = true;
            // 
            // but_DatabaseSize
            // 
            this.but_DatabaseSize.Dock = System.Windows.Forms.DockStyle.Fill;
            this.but_DatabaseSize.FlatAppearance.BorderColor = System.Drawing.Color.White;
            this.but_DatabaseSize.FlatAppearance.BorderSize = 0;
            this.but_DatabaseSize.FlatAppearance.CheckedBackColor = System.Drawing.Color.White;
            this.but_DatabaseSize.FlatAppearance.MouseDownBackColor = System.Drawing.Color.White;
            this.but_DatabaseSize.FlatAppearance.MouseOverBackColor = System.Drawing.Color.White;
            this.but_DatabaseSize.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.but_DatabaseSize.Font = new System.Drawing.Font("Verdana", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.but_DatabaseSize.Location = new System.Drawing.Point(127, 33);
            this.but_DatabaseSize.Margin = new System.Windows.Forms.Padding(0);
            this.but_DatabaseSize.Name = "but_DatabaseSize";
            this.but_DatabaseSize.Size = new System.Drawing.Size(127, 33);
            this.but_DatabaseSize.TabIndex = 2;
            this.but_DatabaseSize.Text = "DB Size";
            this.but_DatabaseSize.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.but_DatabaseSize.UseVisualStyleBackColor = true;
            // 
            // rtb_CustomerDetail
            // 
            this.rtb_CustomerDetail.BackColor = System.Drawing.Color.White;
            this.rtb_CustomerDetail.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.rtb_CustomerDetail.Dock = System.Windows.Forms.DockStyle.Fill;
            this.rtb_CustomerDetail.Font = new System.Drawing.Font("Courier New", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rtb_CustomerDetail.Location = new System.Drawing.Point(0, 0);
            this.rtb_CustomerDetail.Name = "rtb_CustomerDetail";
            this.rtb_CustomerDetail.ReadOnly = true;
            this.rtb_CustomerDetail.Size = new System.Drawing.Size(204, 98);
            this.rtb_CustomerDetail.TabIndex = 0;
            this.rtb_CustomerDetail.Text = "";
            // 
            // dgv_ClientSystemRunning
            // 
            this.dgv_ClientSystemRunning.BackgroundColor = System.Drawing.Color.WhiteSmoke;
            this.dgv_ClientSystemRunning.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgv_ClientSystemRunning.Location = new System.Drawing.Point(0, 0);
            this.dgv_ClientSystemRunning.MultiSelect = false;
            this.dgv_ClientSystemRunning.Name = "dgv_ClientSystemRunning";
            this.dgv_ClientSystemRunning.ReadOnly = true;
            this.dgv_ClientSystemRunning.RowHeadersVisible = false;
            this.dgv_ClientSystemRunning.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this.dgv_ClientSystemRunning.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgv_ClientSystemRunning.ShowCellErrors = false;
            this.dgv_ClientSystemRunning.ShowCellToolTips = false;
            this.dgv_ClientSystemRunning.ShowEditingIcon = false;
            this.dgv_ClientSystemRunning.ShowRowErrors = false;
            this.dgv_ClientSystemRunning.Size = new System.Drawing.Size(70, 48);
            this.dgv_ClientSystemRunning.TabIndex = 2;
            this.dgv_ClientSystemRunning.Visible = false;
            // 
            // spc_DatabaseStatus_Title_Message
            // 
            this.spc_DatabaseStatus_Title_Message.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.spc_DatabaseStatus_Title_Message.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
            this.spc_DatabaseStatus_Title_Message.IsSplitterFixed = true;
            this.spc_DatabaseStatus_Title_Message.Location = new System.Drawing.Point(104, 16);
            this.spc_DatabaseStatus_Title_Message.Name = "spc_DatabaseStatus_Title_Message";
            this.spc_DatabaseStatus_Title_Message.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // spc_DatabaseStatus_Title_Message.Panel1
            // 
            this.spc_DatabaseStatus_Title_Message.Panel1.Controls.Add(this.spc_DatabaseStatus_Title_DBDetails);
            // 
            // spc_DatabaseStatus_Title_Message.Panel2
            // 
            this.spc_DatabaseStatus_Title_Message.Panel2.Controls.Add(this.lbl_DatabaseStatusMessage);
            this.spc_DatabaseStatus_Title_Message.Size = new System.Drawing.Size(94, 72);
            this.spc_DatabaseStatus_Title_Message.SplitterDistance = 46;
            this.spc_DatabaseStatus_Title_Message.SplitterWidth = 1;
            this.spc_DatabaseStatus_Title_Message.TabIndex = 3;
            this.spc_DatabaseStatus_Title_Message.Visible = false;
            // 
            // spc_DatabaseStatus_Title_DBDetails
            // 
            this.spc_DatabaseStatus_Title_DBDetails.Dock = System.Windows.Forms.DockStyle.Fill;
            this.spc_DatabaseStatus_Title_DBDetails.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.spc_DatabaseStatus_Title_DBDetails.IsSplitterFixed = true;
            this.spc_DatabaseStatus_Title_DBDetails.Location = new System.Drawing.Point(0, 0);
            this.spc_DatabaseStatus_Title_DBDetails.Name = "spc_DatabaseStatus_Title_DBDetails";
            this.spc_DatabaseStatus_Title_DBDetails.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // spc_DatabaseStatus_Title_DBDetails.Panel1
            // 
            this.spc_DatabaseStatus_Title_DBDetails.Panel1.Controls.Add(this.but_HideDatabaseStatus);
            this.spc_DatabaseStatus_Title_DBDetails.Panel1.Controls.Add(this.lbl_DatabaseStatusTitle);
            // 
            // spc_DatabaseStatus_Title_DBDetails.Panel2
            // 
            this.spc_DatabaseStatus_Title_DBDetails.Panel2.Controls.Add(this.dgv_DatabaseStatusDetails);
            this.spc_DatabaseStatus_Title_DBDetails.Size = new System.Drawing.Size(92, 44);
            this.spc_DatabaseStatus_Title_DBDetails.SplitterDistance = 25;
            this.spc_DatabaseStatus_Title_DBDetails.SplitterWidth = 1;
            this.spc_DatabaseStatus_Title_DBDetails.TabIndex = 4;
            // 
            // but_HideDatabaseStatus
            // 
            this.but_HideDatabaseStatus.BackColor = System.Drawing.Color.SkyBlue;
            this.but_HideDatabaseStatus.Cursor = System.Windows.Forms.Cursors.Hand;
            this.but_HideDatabaseStatus.Dock = System.Windows.Forms.DockStyle.Right;
            this.but_HideDatabaseStatus.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.but_HideDatabaseStatus.ImageIndex = 1;
            this.but_HideDatabaseStatus.ImageList = this.imageList1;
            this.but_HideDatabaseStatus.Location = new System.Drawing.Point(49, 0);
            this.but_HideDatabaseStatus.Name = "but_HideDatabaseStatus";
            this.but_HideDatabaseStatus.Size = new System.Drawing.Size(43, 25);
            this.but_HideDatabaseStatus.TabIndex = 4;
            this.but_HideDatabaseStatus.UseVisualStyleBackColor = false;
            this.but_HideDatabaseStatus.Click += new System.EventHandler(this.but_HideDatabaseStatus_Click);
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "filegear.png");
            this.imageList1.Images.SetKeyName(1, "invisible.png");
            // 
            // lbl_DatabaseStatusTitle
            // 
            this.lbl_DatabaseStatusTitle.BackColor = System.Drawing.Color.OrangeRed;
            this.lbl_DatabaseStatusTitle.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lbl_DatabaseStatusTitle.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.lbl_DatabaseStatusTitle.Font = new System.Drawing.Font("Verdana", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbl_DatabaseStatusTitle.ForeColor = System.Drawing.Color.White;
            this.lbl_DatabaseStatusTitle.Location = new System.Drawing.Point(0, 0);
            this.lbl_DatabaseStatusTitle.Name = "lbl_DatabaseStatusTitle";
            this.lbl_DatabaseStatusTitle.Size = new System.Drawing.Size(92, 25);
            this.lbl_DatabaseStatusTitle.TabIndex = 0;
            this.lbl_DatabaseStatusTitle.Text = "Database Status";
            this.lbl_DatabaseStatusTitle.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // dgv_DatabaseStatusDetails
            // 
            this.dgv_DatabaseStatusDetails.AllowUserToAddRows = false;
            this.dgv_DatabaseStatusDetails.AllowUserToDeleteRows = false;
            this.dgv_DatabaseStatusDetails.AllowUserToResizeColumns = false;
            this.dgv_DatabaseStatusDetails.AllowUserToResizeRows = false;
            this.dgv_DatabaseStatusDetails.BackgroundColor = System.Drawing.Color.WhiteSmoke;
            this.dgv_DatabaseStatusDetails.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.dgv_DatabaseStatusDetails.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgv_DatabaseStatusDetails.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgv_DatabaseStatusDetails.Location = new System.Drawing.Point(0, 0);
            this.dgv_DatabaseStatusDetails.MultiSelect = false;
            this.dgv_DatabaseStatusDetails.Name = "dgv_DatabaseStatusDetails";
            this.dgv_DatabaseStatusDetails.ReadOnly = true;
            this.dgv_DatabaseStatusDetails.RowHeadersVisible = false;
            this.dgv_DatabaseStatusDetails.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this.dgv_DatabaseStatusDetails.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgv_DatabaseStatusDetails.ShowCellErrors = false;
            this.dgv_DatabaseStatusDetails.ShowEditingIcon = false;
            this.dgv_DatabaseStatusDetails.ShowRowErrors = false;
            this.dgv_DatabaseStatusDetails.Size = new System.Drawing.Size(92, 28);
            this.dgv_DatabaseStatusDetails.TabIndex = 3;
            // 
            // lbl_DatabaseStatusMessage
            // 
            this.lbl_DatabaseStatusMessage.BackColor = System.Drawing.Color.OrangeRed;
            this.lbl_DatabaseStatusMessage.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lbl_DatabaseStatusMessage.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.lbl_DatabaseStatusMessage.Font = new System.Drawing.Font("Verdana", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbl_DatabaseStatusMessage.ForeColor = System.Drawing.Color.White;
            this.lbl_DatabaseStatusMessage.Location = new System.Drawing.Point(0, 0);
            this.lbl_DatabaseStatusMessage.Name = "lbl_DatabaseStatusMessage";
            this.lbl_DatabaseStatusMessage.Size = new System.Drawing.Size(92, 23);
            this.lbl_DatabaseStatusMessage.TabIndex = 1;
            this.lbl_DatabaseStatusMessage.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // spc_SPConfigSetting_Buttons
            // 
            this.spc_SPConfigSetting_Buttons.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.spc_SPConfigSetting_Buttons.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
            this.spc_SPConfigSetting_Buttons.IsSplitterFixed = true;
            this.spc_SPConfigSetting_Buttons.Location = new System.Drawing.Point(287, 38);
            this.spc_SPConfigSetting_Buttons.Name = "spc_SPConfigSetting_Buttons";
            this.spc_SPConfigSetting_Buttons.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // spc_SPConfigSetting_Buttons.Panel1
            // 
            this.spc_SPConfigSetting_Buttons.Panel1.Controls.Add(this.spc_SPConfigSetting_Title);
            // 
            // spc_SPConfigSetting_Buttons.Panel2
            // 
            this.spc_SPConfigSetting_Buttons.Panel2.Controls.Add(this.but_SaveSPConfigSetting);
            this.spc_SPConfigSetting_Buttons.Size = new System.Drawing.Size(83, 72);
            this.spc_SPConfigSetting_Buttons.SplitterDistance = 43;
            this.spc_SPConfigSetting_Buttons.SplitterWidth = 1;
            this.spc_SPConfigSetting_Buttons.TabIndex = 4;
            this.spc_SPConfigSetting_Buttons.Visible = false;
            // 
            // spc_SPConfigSetting_Title
            // 
            this.spc_SPConfigSetting_Title.Dock = System.Windows.Forms.DockStyle.Fill;
            this.spc_SPConfigSetting_Title.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.spc_SPConfigSetting_Title.IsSplitterFixed = true;
            this.spc_SPConfigSetting_Title.Location = new System.Drawing.Point(0, 0);
            this.spc_SPConfigSetting_Title.Name = "spc_SPConfigSetting_Title";
            this.spc_SPConfigSetting_Title.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // spc_SPConfigSetting_Title.Panel1
            // 
            this.spc_SPConfigSetting_Title.Panel1.Controls.Add(this.but_HideDatabasePatchConfigSetting);
            this.spc_SPConfigSetting_Title.Panel1.Controls.Add(this.label1);
            // 
            // spc_SPConfigSetting_Title.Panel2
            // 
            this.spc_SPConfigSetting_Title.Panel2.Controls.Add(this.dgv_SPConfigSetting);
            this.spc_SPConfigSetting_Title.Size = new System.Drawing.Size(81, 41);
            this.spc_SPConfigSetting_Title.SplitterDistance = 25;
            this.spc_SPConfigSetting_Title.SplitterWidth = 1;
            this.spc_SPConfigSetting_Title.TabIndex = 4;
            // 
            // but_HideDatabasePatchConfigSetting
            // 
            this.but_HideDatabasePatchConfigSetting.BackColor = System.Drawing.Color.SkyBlue;
            this.but_HideDatabasePatchConfigSetting.Cursor = System.Windows.Forms.Cursors.Hand;
            this.but_HideDatabasePatchConfigSetting.Dock = System.Windows.Forms.DockStyle.Right;
            this.but_HideDatabasePatchConfigSetting.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.but_HideDatabasePatchConfigSetting.ImageIndex = 1;
            this.but_HideDatabasePatchConfigSetting.ImageList = this.imageList1;
            this.but_HideDatabasePatchConfigSetting.Location = new System.Drawing.Point(38, 0);
            this.but_HideDatabasePatchConfigSetting.Name = "but_HideDatabasePatchConfigSetting";
            this.but_HideDatabasePatchConfigSetting.Size = new System.Drawing.Size(43, 25);
            this.but_HideDatabasePatchConfigSetting.TabIndex = 5;
            this.but_HideDatabasePatchConfigSetting.UseVisualStyleBackColor = false;
            this.but_HideDatabasePatchConfigSetting.Click += new System.EventHandler(this.but_HideDatabasePatchConfigSetting_Click);
            // 
            // label1
            // 
            this.label1.BackColor = System.Drawing.Color.DimGray;
            this.label1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.label1.Font = new System.Drawing.Font("Verdana", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.ForeColor = System.Drawing.Color.White;
            this.label1.Location = new System.Drawing.Point(0, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(81, 25);
            this.label1.TabIndex = 0;
            this.label1.Text = "Service Patch Config Setting";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // dgv_SPConfigSetting
            // 
            this.dgv_SPConfigSetting.AllowUserToAddRows = false;
            this.dgv_SPConfigSetting.AllowUserToDeleteRows = false;
            this.dgv_SPConfigSetting.AllowUserToResizeColumns = false;
            this.dgv_SPConfigSetting.AllowUserToResizeRows = false;
            this.dgv_SPConfigSetting.BackgroundColor = System.Drawing.Color.WhiteSmoke;
            this.dgv_SPConfigSetting.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.dgv_SPConfigSetting.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgv_SPConfigSetting.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgv_SPConfigSetting.Location = new System.Drawing.Point(0, 0);
            this.dgv_SPConfigSetting.MultiSelect = false;
            this.dgv_SPConfigSetting.Name = "dgv_SPConfigSetting";
            this.dgv_SPConfigSetting.RowHeadersVisible = false;
            this.dgv_SPConfigSetting.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this.dgv_SPConfigSetting.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgv_SPConfigSetting.ShowCellErrors = false;
            this.dgv_SPConfigSetting.ShowEditingIcon = false;
            this.dgv_SPConfigSetting.ShowRowErrors = false;
            this.dgv_SPConfigSetting.Size = new System.Drawing.Size(81, 28);
            this.dgv_SPConfigSetting.TabIndex = 3;
            // 
            // but_SaveSPConfigSetting
            // 
            this.but_SaveSPConfigSetting.BackColor = System.Drawing.Color.Gray;
            this.but_SaveSPConfigSetting.Cursor = System.Windows.Forms.Cursors.Hand;
            this.but_SaveSPConfigSetting.Dock = System.Windows.Forms.DockStyle.Fill;
            this.but_SaveSPConfigSetting.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.but_SaveSPConfigSetting.Location = new System.Drawing.Point(0, 0);
            this.but_SaveSPConfigSetting.Name = "but_SaveSPConfigSetting";
            this.but_SaveSPConfigSetting.Size = new System.Drawing.Size(81, 26);
            this.but_SaveSPConfigSetting.TabIndex = 2;
            this.but_SaveSPConfigSetting.Text = "Save Setting";
            this.but_SaveSPConfigSetting.UseVisualStyleBackColor = false;
            this.but_SaveSPConfigSetting.Click += new System.EventHandler(this.but_SaveSPConfigSetting_Click);
            // 
            // txt_ScriptLog
            // 
            this.txt_ScriptLog.BackColor = System.Drawing.Color.WhiteSmoke;
            this.txt_ScriptLog.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txt_ScriptLog.ForeColor = System.Drawing.Color.Black;
            this.txt_ScriptLog.Location = new System.Drawing.Point(21, 86);
            this.txt_ScriptLog.Name = "txt_ScriptLog";
            this.txt_ScriptLog.ReadOnly = true;
            this.txt_ScriptLog.Size = new System.Drawing.Size(78, 54);
            this.txt_ScriptLog.TabIndex = 1;
            this.txt_ScriptLog.Text = "";
            this.txt_ScriptLog.TextChanged += new System.EventHandler(this.txt_ScriptLog_TextChanged);
            // 
            // spc_Buttons_SupportNumber
            // 
            this.spc_Buttons_SupportNumber.Dock = System.Windows.Forms.DockStyle.Fill;
            this.spc_Buttons_SupportNumber.IsSplitterFixed = true;
            this.spc_Buttons_SupportNumber.Location = new System.Drawing.Point(0, 0);
            this.spc_Buttons_SupportNumber.Name = "spc_Buttons_SupportNumber";
            this.spc_Buttons_SupportNumber.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // spc_Buttons_SupportNumber.Panel1
            // 
            this.spc_Buttons_SupportNumber.Panel1.Controls.Add(this.but_Setting);
            this.spc_Buttons_SupportNumber.Panel1.Controls.Add(this.butClose);
            this.spc_Buttons_SupportNumber.Panel1.Controls.Add(this.but_Apply);
            this.spc_Buttons_SupportNumber.Panel1.Controls.Add(this.but_ReleaseNote);
            this.spc_Buttons_SupportNumber.Panel1.Controls.Add(this.progressBar1);
            // 
            // spc_Buttons_SupportNumber.Panel2
            // 
            this.spc_Buttons_SupportNumber.Panel2.Controls.Add(this.lbl_SupportNumber);
            this.spc_Buttons_SupportNumber.Size = new System.Drawing.Size(459, 65);
            this.spc_Buttons_SupportNumber.SplitterDistance = 34;
            this.spc_Buttons_SupportNumber.SplitterWidth = 1;
            this.spc_Buttons_SupportNumber.TabIndex = 4;
            // 
            // but_Setting
            // 
            this.but_Setting.BackColor = System.Drawing.Color.SkyBlue;
            this.but_Setting.Cursor = System.Windows.Forms.Cursors.Hand;
            this.but_Setting.Dock = System.Windows.Forms.DockStyle.Left;
            this.but_Setting.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.but_Setting.ImageIndex = 0;
            this.but_Setting.ImageList = this.imageList1;
            this.but_Setting.Location = new System.Drawing.Point(414, 0);
            this.but_Setting.Name = "but_Setting";
            this.but_Setting.Size = new System.Drawing.Size(43, 34);
            this.but_Setting.TabIndex = 3;
            this.but_Setting.UseVisualStyleBackColor = false;
            this.but_Setting.Click += new System.EventHandler(this.but_Setting_Click);
            // 
            // butClose
            // 
            this.butClose.BackColor = System.Drawing.Color.SkyBlue;
            this.butClose.Cursor = System.Windows.Forms.Cursors.Hand;
            this.butClose.Dock = System.Windows.Forms.DockStyle.Left;
            this.butClose.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.butClose.Location = new System.Drawing.Point(339, 0);
            this.butClose.Name = "butClose";
            this.butClose.Size = new System.Drawing.Size(75, 34);
            this.butClose.TabIndex = 0;
            this.butClose.Text = "Close";
            this.butClose.UseVisualStyleBackColor = false;
            this.butClose.Click += new System.EventHandler(this.butClose_Click);
            // 
            // but_Apply
            // 
            this.but_Apply.BackColor = System.Drawing.Color.SkyBlue;
            this.but_Apply.Cursor = System.Windows.Forms.Cursors.Hand;
            this.but_Apply.Dock = System.Windows.Forms.DockStyle.Left;
            this.but_Apply.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.but_Apply.Location = new System.Drawing.Point(259, 0);
            this.but_Apply.Name = "but_Apply";
            this.but_Apply.Size = new System.Drawing.Size(80, 34);
            this.but_Apply.TabIndex = 1;
            this.but_Apply.Text = "Apply";
            this.but_Apply.UseVisualStyleBackColor = false;
            this.but_Apply.Click += new System.EventHandler(this.but_Apply_Click);
            // 
            // but_ReleaseNote
            // 
            this.but_ReleaseNote.BackColor = System.Drawing.Color.SkyBlue;
            this.but_ReleaseNote.Cursor = System.Windows.Forms.Cursors.Hand;
            this.but_ReleaseNote.Dock = System.Windows.Forms.DockStyle.Left;
            this.but_ReleaseNote.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.but_ReleaseNote.Location = new System.Drawing.Point(155, 0);
            this.but_ReleaseNote.Name = "but_ReleaseNote";
            this.but_ReleaseNote.Size = new System.Drawing.Size(104, 34);
            this.but_ReleaseNote.TabIndex = 2;
            this.but_ReleaseNote.Text = "Release Note";
            this.but_ReleaseNote.UseVisualStyleBackColor = false;
            this.but_ReleaseNote.Click += new System.EventHandler(this.but_ReleaseNote_Click);
            // 
            // progressBar1
            // 
            this.progressBar1.BackColor = System.Drawing.Color.SkyBlue;
            this.progressBar1.Dock = System.Windows.Forms.DockStyle.Left;
            this.progressBar1.ForeColor = System.Drawing.Color.White;
            this.progressBar1.Location = new System.Drawing.Point(0, 0);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(155, 34);
            this.progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.progressBar1.TabIndex = 1;
            // 
            // lbl_SupportNumber
            // 
            this.lbl_SupportNumber.BackColor = System.Drawing.Color.WhiteSmoke;
            this.lbl_SupportNumber.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lbl_SupportNumber.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lbl_SupportNumber.ForeColor = System.Drawing.Color.Navy;
            this.lbl_SupportNumber.Location = new System.Drawing.Point(0, 0);
            this.lbl_SupportNumber.Name = "lbl_SupportNumber";
            this.lbl_SupportNumber.Size = new System.Drawing.Size(459, 30);
            this.lbl_SupportNumber.TabIndex = 0;
            this.lbl_SupportNumber.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // ServicePack
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(461, 405);
            this.Controls.Add(this.spc_Main);
            this.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MaximizeBox = false;
            this.Name = "ServicePack";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Sollelia Service Patch";
            this.TopMost = true;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ServicePack_FormClosing);
            this.Shown += new System.EventHandler(this.ServicePatch_Shown);
            this.Resize += new System.EventHandler(this.ServicePatch_Resize);
            this.spc_Main.Panel1.ResumeLayout(false);
            this.spc_Main.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.spc_Main)).EndInit();
            this.spc_Main.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pb_Logo)).EndInit();
            this.spc_ScriptLog_Buttons.Panel1.ResumeLayout(false);
            this.spc_ScriptLog_Buttons.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.spc_ScriptLog_Buttons)).EndInit();
            this.spc_ScriptLog_Buttons.ResumeLayout(false);
            this.spc_ScriptLog_Version.Panel1.ResumeLayout(false);
            this.spc_ScriptLog_Version.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.spc_ScriptLog_Version)).EndInit();
            this.spc_ScriptLog_Version.ResumeLayout(false);
            this.spc_Information.Panel1.ResumeLayout(false);
            this.spc_Information.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.spc_Information)).EndInit();
            this.spc_Information.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgv_ClientSystemRunning)).EndInit();
            this.spc_DatabaseStatus_Title_Message.Panel1.ResumeLayout(false);
            this.spc_DatabaseStatus_Title_Message.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.spc_DatabaseStatus_Title_Message)).EndInit();
            this.spc_DatabaseStatus_Title_Message.ResumeLayout(false);
            this.spc_DatabaseStatus_Title_DBDetails.Panel1.ResumeLayout(false);
            this.spc_DatabaseStatus_Title_DBDetails.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.spc_DatabaseStatus_Title_DBDetails)).EndInit();
            this.spc_DatabaseStatus_Title_DBDetails.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgv_DatabaseStatusDetails)).EndInit();
            this.spc_SPConfigSetting_Buttons.Panel1.ResumeLayout(false);
            this.spc_SPConfigSetting_Buttons.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.spc_SPConfigSetting_Buttons)).EndInit();
            this.spc_SPConfigSetting_Buttons.ResumeLayout(false);
            this.spc_SPConfigSetting_Title.Panel1.ResumeLayout(false);
            this.spc_SPConfigSetting_Title.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.spc_SPConfigSetting_Title)).EndInit();
            this.spc_SPConfigSetting_Title.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgv_SPConfigSetting)).EndInit();
            this.spc_Buttons_SupportNumber.Panel1.ResumeLayout(false);
            this.spc_Buttons_SupportNumber.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.spc_Buttons_SupportNumber)).EndInit();
            this.spc_Buttons_SupportNumber.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Cancels every close request raised through this event, so the window's close button does
        /// nothing. butClose_Click ends the program through Application.Exit and ExitThread.
        /// </summary>
        private void ServicePack_FormClosing(object sender, FormClosingEventArgs e)
        {
            e.Cancel = true;
        }

    }
}
