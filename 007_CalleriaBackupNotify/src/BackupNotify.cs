/*
 * Runs a borderless popup that slides in from the right edge of the primary screen to report
 * database backup state, driven by the timer1 polling loop. Each tick reloads settings, rechecks
 * licence data at most every two minutes, checks the IIS services on a server and restarts the
 * site when its check fails, then asks the server which backup action is pending. That action
 * leads to an asynchronous file download, a recorded exclusion, or a reminder. The Download fields
 * carry state from that tick to Completed, which checks the file, records the outcome and
 * re-enables timer1. Most messages pass through showToolTip, which either pins an opaque titled
 * window at (50,50) while a backup runs or starts the slide-in, delay and slide-out timer chain;
 * every slide tick does nothing while windowShowNow is set.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Net;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;

using GarreDor.Common;

using Calleria.Activation;
using Calleria.Tools.Common;
using Calleria.IISConfig_FolderShare;
using System.ServiceProcess;
using ObsaRen;
using System.IO;

namespace Calleria.BackupNotify
{
    public partial class BackupNotify : Form
    {
        /// <summary>
        /// True while the form is pinned as an opaque, titled window at (50,50) for a running
        /// backup; each slide tick returns at once while it is set, and each path that parks the
        /// form off screen clears it.
        /// </summary>
        private bool windowShowNow = false;

        /// <summary>
        /// Set by checkBackupTag when the database reports an application exit backup; while true,
        /// timer1_Tick only logs and rechecks, and showToolTip pins the window.
        /// </summary>
        private bool ApplicationExitDownloading = false;
        /// <summary>
        /// Set when the server reports a started backup on a server, or on any download progress;
        /// cleared when no backup URL comes back or the download completes, which also restores the
        /// borderless form.
        /// </summary>
        private bool BackupStartAndDownloading = false;


        bool _NodeRegisterFor = false;
        /// <summary>
        /// Stays false until RegisterBackupDatabaseSystem returns true, so the registration is
        /// tried again on each tick until it succeeds.
        /// </summary>
        bool _RegisterBackupDatabaseSystem = false;
        /// <summary>
        /// Same retry-until-true rule, for replaceNodeSystemId.
        /// </summary>
        bool _NodeReplaceNewSystemId = false;
        /// <summary>
        /// Set in BackupNotify_Load when this system's registry row has its notify DND flag at 1;
        /// it then forces isDNDNotify true on each tick and the licence check is skipped.
        /// </summary>
        bool isDNDNotifyEnabled = false;
        /// <summary>
        /// When true, timer_AutoSecondsScroll_Tick sets its marker but slides nothing in.
        /// </summary>
        bool isDNDNotify = false;
        /// <summary>
        /// Client count from the last decoded licence; the IIS and site failure tooltips in
        /// timer1_Tick appear only when it is above zero.
        /// </summary>
        int crmClientCount = 0;
        bool isStandbyServer = false;

        /// <summary>
        /// Rows of notify_message_setting, loaded in Load before the first tick and read by
        /// setColorSetting; null when that query failed, and setColorSetting then leaves the
        /// designer styling in place.
        /// </summary>
        DataTable dtNotifyColorSetting;
        /// <summary>
        /// Primary screen bounds taken when the form is created. The parked position is x = width +
        /// 10, y = height - (form height + 50); on a 1920 by 1080 screen with a form 151 pixels
        /// high that gives (1930, 879), just past the right edge.
        /// </summary>
        Rectangle resolution = Screen.PrimaryScreen.Bounds;
        /// <summary>
        /// These Download fields and obfaDownload carry the running download from timer1_Tick to
        /// Completed; a non-empty DownloadSaveLocation is what stops timer1_Tick's finally block
        /// from re-enabling timer1.
        /// </summary>
        string DownloadSaveLocation = "";
        string DownloadCurrentDate = "";
        string DownloadServerBackupURL = "";
        /// <summary>
        /// Reset here and again in Completed to a fresh object with Error false and an empty
        /// Message.
        /// </summary>
        objBackupFileAction obfaDownload = new objBackupFileAction() { Error = false, Message = "" };

        DateTime lastCheckinTime = DateTime.Now;
        /// <summary>
        /// -1 marks that no licence check has run yet, so the first tick checks at once.
        /// </summary>
        double totalMinutes = -1;

        public BackupNotify()
        {
            InitializeComponent();
            // The auto-scroll marker must start as a string: showToolTip calls Tag.ToString(),
            // which throws on a null Tag.
            timer_AutoSecondsScroll.Tag = "";
        }
        /// <summary>
        /// Styles lbl_Title and lbl_Message from the rows tagged APPEXIT (when isAppExit) or
        /// IISBACKUP, taken in nms_row_order. Row order 1 styles the title and any other row styles
        /// the message, so the last such row decides the message look. Any exception ends the loop
        /// with no message, keeping rows already applied.
        /// </summary>
        void setColorSetting(bool isAppExit)
        {
            try
            {
                if (dtNotifyColorSetting == null)
                    return;

                DataRow[] drwNs;
                if (isAppExit)
                    drwNs = dtNotifyColorSetting.Select("nms_tag='APPEXIT'", "nms_row_order");
                else
                    drwNs = dtNotifyColorSetting.Select("nms_tag='IISBACKUP'", "nms_row_order");
                foreach (DataRow drw in drwNs)
                {
                    Int32 RowOrder = System.Convert.ToInt32(drw["nms_row_order"].ToString());

                    string fontname = "";
                    float fontsize = 10;
                    bool isBold = false, isItalic = false, isUnderLine = false, isStrikeOut = false;
                    // nms_fontstyle holds the font name first, the size second, then style words:
                    // "Verdana,12,Bold,Italic" yields Verdana 12 pt bold italic. The colour
                    // columns hold "r,g,b", so "0,0,0" is black.
                    string[] fontstyle = drw["nms_fontstyle"].ToString().Split(',');
                    string[] fontcolor = drw["nms_fontcolor"].ToString().Split(',');
                    string[] backcolor = drw["nms_backcolor"].ToString().Split(',');

                    fontname = fontstyle[0];
                    fontsize = System.Convert.ToSingle(fontstyle[1].ToString());
                    // Every token, the name and size included, is compared after Trim, so " Bold"
                    // still matches; the comparison is case sensitive, so "bold" is ignored.
                    foreach (string t in fontstyle)
                    {
                        if (t.Trim().Equals("Bold"))
                            isBold = true;
                        if (t.Trim().Equals("Italic"))
                            isItalic = true;
                        if (t.Trim().Equals("Underline"))
                            isUnderLine = true;
                        if (t.Trim().Equals("Strikeout"))
                            isStrikeOut = true;
                    }
                    // Each flag rebuilds the font from the previous Style plus its own flag, so
                    // the flags add up.
                    Font f = new Font(fontname, fontsize, FontStyle.Regular);
                    if (isBold)
                        f = new Font(fontname, fontsize, f.Style | FontStyle.Bold);
                    if (isItalic)
                        f = new Font(fontname, fontsize, f.Style | FontStyle.Italic);
                    if (isUnderLine)
                        f = new Font(fontname, fontsize, f.Style | FontStyle.Underline);
                    if (isStrikeOut)
                        f = new Font(fontname, fontsize, f.Style | FontStyle.Strikeout);

                    // The three-argument FromArgb gives an opaque colour; a component outside
                    // 0-255 or a missing one throws and ends the loop in the catch.
                    Color fc = Color.FromArgb(System.Convert.ToInt32(fontcolor[0].ToString()), System.Convert.ToInt32(fontcolor[1].ToString()), System.Convert.ToInt32(fontcolor[2].ToString()));
                    Color bc = Color.FromArgb(System.Convert.ToInt32(backcolor[0].ToString()), System.Convert.ToInt32(backcolor[1].ToString()), System.Convert.ToInt32(backcolor[2].ToString()));

                    if (RowOrder.Equals(1))
                    {
                        lbl_Title.Font = f;
                        lbl_Title.ForeColor = fc;
                        lbl_Title.BackColor = bc;
                    }
                    else
                    {
                        lbl_Message.Font = f;
                        lbl_Message.ForeColor = fc;
                        lbl_Message.BackColor = bc;
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Detects an application exit backup and switches the form between its pinned and parked
        /// states. It acts only on a change: entering the backup shows the pinned window once, and
        /// leaving it restores the parked form once.
        /// </summary>
        void checkBackupTag()
        {
            try
            {
                GlobalVariables.ReadINI();
                bool isBackupUnderTaking = false;
                if (GlobalVariables.IsServer)
                {
                    DataBaseLock dbl;
                    // The data source is the server name plus "\instance" when the instance name
                    // is not blank: "SRV" with "SQLEXPRESS" gives "SRV\SQLEXPRESS", a blank
                    // instance gives "SRV". A client never queries and takes the else branch.
                    dbl = new DataBaseLock(GlobalVariables.ServerName + (GlobalVariables.SqlInstanceName.Trim().Equals("") ? "" : "\\" + GlobalVariables.SqlInstanceName), GlobalVariables.SqlUserId, GlobalVariables.SqlPassword, "");
                    isBackupUnderTaking = dbl.WorkstationID("DORREZOAppExitBackupTaken%");
                }
                if (isBackupUnderTaking)
                {
                    // This guard makes entry happen once; later ticks during the same backup redo
                    // nothing.
                    if (!ApplicationExitDownloading)
                    {
                        // Colours are applied before showToolTip so the pinned window opens with
                        // the APPEXIT styling.
                        setColorSetting(true);

                        // The flag is set before showToolTip, which pins the window at (50,50)
                        // only when this flag is true.
                        ApplicationExitDownloading = true;

                        AllowTransparency = false;
                        this.Text = "Manual/Application Exit Backup Process Going On.........";
                        FormBorderStyle = FormBorderStyle.FixedSingle;

                        string msg = "Database backup process going on. " + Environment.NewLine + "Don't turn off the system. If you force kill or system shut down? should you lose backup file.";
                        showToolTip("Backup Taken", msg, ni_Backup.Icon);
                    }
                }
                else
                {
                    if (ApplicationExitDownloading)
                    {
                        // The form is hidden while its border and transparency change, then moved
                        // off screen and made visible there, ready for the next slide-in.
                        this.Visible = false;
                        AllowTransparency = true;
                        this.Text = "";
                        FormBorderStyle = FormBorderStyle.None;

                        Location = new Point(resolution.Width + 10, resolution.Height - (this.Height + 50));
                        windowShowNow = false;
                        this.Visible = true;
                    }
                    ApplicationExitDownloading = false;
                }
            }
            catch (Exception ex)
            {
                // Clearing the flag lets the next tick poll normally; the window keeps whatever
                // state it had.
                if (ApplicationExitDownloading)
                    ApplicationExitDownloading = false;
            }
        }

        /// <summary>
        /// One polling step: checks the backup and the IIS services, then acts on the server's
        /// pending backup action. timer1 is off while it runs and is turned back on by the finally
        /// block, or by Completed when a download was started.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            string inLog = "";
            // The tray icon is hidden at the start of each tick; later steps show it again only
            // for failures or messages.
            trayIcon.Visible = false;
            // This return comes before timer1 is disabled, so ticks keep firing and each one
            // rechecks until the backup ends.
            if (ApplicationExitDownloading)
            {
                Log lt = new Log();
                lt.WriteBackupDownloadErrorLog("Application exit backup taken process going on....");
                checkBackupTag();
                return;
            }

            // Turned off so a slow step cannot overlap the next tick.
            this.timer1.Enabled = false;
            setColorSetting(false);

            try { Log lt = new Log(); lt.WriteBackupNotifyTimerLog(" Timer Interval : " + timer1.Interval); }
            catch { }
            try
            {
                GlobalVariables.ReadINI();
                string WebHostServer = SetupConfigIni.read("WebHostServer", "InstallSettings");
                // A value of "1" skips every check; only the finally block runs.
                if (!WebHostServer.Equals("1"))
                {
                    SqlConnectionStringBuilder sCsb = new SqlConnectionStringBuilder();
                    sCsb.DataSource = SQLDB.SetSQLServerDataSource(GlobalVariables.ServerName, GlobalVariables.SqlInstanceName, GlobalVariables.SqlPort);
                    sCsb.InitialCatalog = GlobalVariables.SqlDatabaseName;
                    sCsb.UserID = GlobalVariables.SqlUserId;
                    sCsb.Password = GlobalVariables.SqlPassword;
                    sCsb.ConnectTimeout = 50;

                    if (!isDNDNotifyEnabled)
                    {
                        TimeSpan ts = DateTime.Now - lastCheckinTime;
                        // The first call forces 3 minutes so the check runs; afterwards the real
                        // elapsed time is used. With the 10-second interval from Load, ticks at 10
                        // to 120 seconds after a check skip it and the one at about 130 seconds
                        // reads the licence again.
                        totalMinutes = totalMinutes.Equals(-1) ? 3 : ts.TotalMinutes;
                        if (totalMinutes > 2)
                        {
                            lastCheckinTime = DateTime.Now;
                            try
                            {
                                DataTable dt = SQLDT.dataTable("select rm_data from registration_master with(nolock)", sCsb.ConnectionString, 50);
                                string dtstrData = dt.Rows[0]["rm_data"].ToString();
                                // An empty rm_data leaves crmClientCount and isDNDNotify as they
                                // were; a missing row throws on Rows[0] and is logged by the catch
                                // below.
                                if (dtstrData.Trim().Length > 0)
                                {
                                    dtstrData = CryptoEngineForLicense.Decrypt(dtstrData);
                                    objActivationResponce objar = CRMDataContract.json_To_objActivationResponce(dtstrData);
                                    crmClientCount = objar.Client;
                                    // Trace: Client 0 gives true. Client 5 with CRMCategoryID 1
                                    // and License "Trial" turns it back to true on the next line;
                                    // Client 5 otherwise gives false.
                                    isDNDNotify = !(objar.Client > 0);
                                    isDNDNotify = !isDNDNotify && objar.CRMCategoryID.Equals(1) && objar.License.Equals("Trial") ? true : isDNDNotify;
                                    bool isStandbyDND = false;
                                    string apierror = "";
                                    try
                                    {
                                        // When the standby check returns without throwing, its
                                        // result replaces the value computed above; if it throws,
                                        // the computed value stands.
                                        isStandbyServer = LicenseVerification.CheckStandbyServerSystemID(objar.StandbyServerDetails, out isStandbyDND, out apierror);
                                        isDNDNotify = isStandbyServer;
                                    }
                                    catch { }
                                }
                            }
                            catch (Exception ex) { inLog = "Client Count Check Error Message  Is " + ex.Message; Log lt = new Log(); lt.WriteBackupDownloadErrorLog(inLog); }
                        }
                    }
                    else
                        isDNDNotify = isDNDNotifyEnabled;
                    if (!_RegisterBackupDatabaseSystem)
                    {
                        _RegisterBackupDatabaseSystem = SQLDB.RegisterBackupDatabaseSystem(NewVersionSystemID.get(), sCsb.ConnectionString);
                    }

                    if (GlobalVariables.IsServer)
                    {
                        try
                        {
                            // A failure is logged and rethrown, ending the tick in the outer
                            // catch; the finally block then re-enables timer1.
                            systemAPI.IISServiceIsInstalled();
                        }
                        catch (Exception exiisins)
                        {
                            if (!trayIcon.Visible)
                                trayIcon.Visible = true;
                            inLog = "Windows IIS service not installed in server system. Error message is " + exiisins.Message;
                            trayIcon.Icon = ni_Stop.Icon;
                            Log lt = new Log();
                            lt.WriteBackupDownloadErrorLog(inLog);

                            if (crmClientCount > 0)
                                showToolTip("Server IIS", inLog, ni_Stop.Icon);
                            throw exiisins;
                        }

                        try
                        {
                            systemAPI.IISServiceIsRunning();
                        }
                        catch (Exception exiisrun)
                        {
                            if (!trayIcon.Visible)
                                trayIcon.Visible = true;
                            inLog = "Windows IIS service not running in server system.";
                            Log lt = new Log();
                            lt.WriteBackupDownloadErrorLog(inLog);

                            if (crmClientCount > 0)
                            {
                                trayIcon.Icon = ni_Stop.Icon;
                                showToolTip("Server IIS", inLog, ni_Stop.Icon);
                            }
                            throw exiisrun;
                        }
                    }
                    if (!_NodeReplaceNewSystemId)
                    {
                        _NodeReplaceNewSystemId = SQLDB.replaceNodeSystemId(GlobalVariables.IsServer, sCsb.ConnectionString);
                    }


                    ServerIISRequest sr = new ServerIISRequest();
                    int serviceretry = 0;
                    bool exwsbinsite = false;
                    string iisService = "VServerIIS";
                    bool exiisrunsite = false;
                    string iservicemsg = "";
                    // Each pass checks the site, breaking on success or on a client. On a server
                    // it restarts the site and then its application pool through IISConfig, and
                    // while serviceretry is below 6 it counts up and checks again: with every
                    // restart succeeding but the check failing, seven checks run before the break.
                    // If a restart throws, exwsbinsite switches to the command-line restarts with
                    // serviceretry reset to 0.
                    while (true)
                    {
                        exiisrunsite = false;
                        iservicemsg = "";
                        try
                        {
                            exiisrunsite = sr.CheckServerIIS(0);
                        }
                        catch (Exception exiisrun)
                        {
                            iservicemsg = exiisrun.Message;
                        }
                        if (exiisrunsite)
                            break;
                        if (!GlobalVariables.IsServer)
                            break;

                        if (!exwsbinsite)
                        {
                            try
                            {
                                IISConfig.reStartIISSite(iisService);
                                Log lt = new Log();
                                lt.WriteBackupDownloadInformationLog("Service restarted for IIS site name " + iisService + ".");
                                try
                                {
                                    IISConfig.reStartIISApplicationPool(iisService);
                                    Log lt1 = new Log();
                                    lt1.WriteBackupDownloadInformationLog("Service restarted for IIS application pool site name " + iisService + ".");
                                    if (serviceretry < 6)
                                    {
                                        serviceretry++;
                                        continue;
                                    }
                                }
                                catch (Exception exiis)
                                {
                                    exwsbinsite = true;
                                    Log lte1 = new Log();
                                    lte1.WriteBackupDownloadErrorLog("Try service restart for IIS application pool site name " + iisService + " the error message is " + exiis.Message);
                                    serviceretry = 0;
                                }
                            }
                            catch (Exception exiis)
                            {
                                exwsbinsite = true;
                                Log lte1 = new Log();
                                lte1.WriteBackupDownloadErrorLog("Try service restart for IIS site name " + iisService + " the error message is " + exiis.Message);
                                serviceretry = 0;
                            }
                        }
                        // Runs in the same pass as a failed API restart; later passes come
                        // straight here because exwsbinsite stays true. The second argument is
                        // false for the site and true for the application pool. A throw here
                        // leaves the loop with the site still failing.
                        if (exwsbinsite)
                        {
                            try
                            {
                                IISConfig.reStartIISSiteCMD(iisService, false);
                                Log lt = new Log();
                                lt.WriteBackupDownloadInformationLog("Service restarted[CMD] for IIS site name " + iisService + ".");
                                try
                                {
                                    IISConfig.reStartIISSiteCMD(iisService, true);
                                    Log lt1 = new Log();
                                    lt1.WriteBackupDownloadInformationLog("Service restarted[CMD] for IIS application pool site name " + iisService + ".");
                                    if (serviceretry < 6)
                                    {
                                        serviceretry++;
                                        continue;
                                    }
                                }
                                catch (Exception exiis)
                                {
                                    exwsbinsite = true;
                                    Log lte1 = new Log();
                                    lte1.WriteBackupDownloadErrorLog("Try service restart[CMD] for IIS Application Pool site name " + iisService + " the error message is " + exiis.Message);
                                }

                            }
                            catch (Exception exiis)
                            {
                                exwsbinsite = true;
                                Log lte1 = new Log();
                                lte1.WriteBackupDownloadErrorLog("Try service restart[CMD] for IIS site name " + iisService + " the error message is " + exiis.Message);
                            }
                        }
                        // Reached when retries run out or a restart threw; the site check has
                        // failed.
                        break;
                    }
                    // A return inside the try still runs the finally block, which rechecks the
                    // backup tag and re-enables timer1.
                    if (!exiisrunsite)
                    {
                        if (!trayIcon.Visible)
                            trayIcon.Visible = true;
                        inLog = "ServerIIS service not running in server system. " + (iservicemsg.Trim().Length > 0 ? "Error message is " + iservicemsg : "");
                        Log lt1 = new Log();
                        lt1.WriteBackupDownloadErrorLog(inLog);
                        if (crmClientCount > 0)
                        {
                            trayIcon.Icon = ni_Stop.Icon;
                            showToolTip("Server IIS", inLog, ni_Stop.Icon);
                        }
                        return;
                    }

                    if (trayIcon.Visible)
                        trayIcon.Visible = false;

                    Log lt2 = new Log();
                    lt2.WriteBackupDownloadInformationLog("Request Backup File Action");


                    sr = new ServerIISRequest();
                    // An empty path asks for the pending action; Completed calls it again with the
                    // downloaded file's server-side path.
                    objBackupFileAction obfa = sr.RequestBackupFileAction("");
                    if (obfa.BackupProcessStarted)
                    {
                        // On a server the form becomes an opaque, titled window;
                        // BackupStartAndDownloading is set first so showToolTip can pin it at
                        // (50,50).
                        if (GlobalVariables.IsServer)
                        {
                            BackupStartAndDownloading = true;
                            AllowTransparency = false;
                            this.Text = "IISSERVER Backup Process Going On.........";
                            FormBorderStyle = FormBorderStyle.FixedSingle;
                            inLog = obfa.BackupProcessMessage + Environment.NewLine + " Don't turn off the system. If you force kill or system shut down? should you lose backup file.";
                            showToolTip("Backup Taken", inLog, ni_Backup.Icon);
                        }
                        else
                        {
                            Tag = "";
                            inLog = obfa.BackupProcessMessage;
                            Log lt = new Log();
                            lt.WriteBackupDownloadErrorLog(inLog);
                            showToolTip("Database Backup", inLog, ni_Backup.Icon);
                        }
                    }
                    else
                    {
                        Tag = "";
                        // A null URL is treated as no URL.
                        if (obfa.BackupURL == null)
                            obfa.BackupURL = "";
                        if (obfa.BackupURL.Trim().Length > 0)
                        {
                            string excludeDB = "";
                            // excludeDB comes back non-empty when this system is excluded from the
                            // download; fname is the local save path.
                            string fname = new databaseConSetting().getDatabaseBackupZipFileName(obfa.SystemUniqueID, GlobalVariables.SqlVersion, out excludeDB);
                            // Built as year-month-day hour:minute:second.millisecond, with month,
                            // day, hour, minute and second padded to two digits and milliseconds to
                            // three. updateDownloadLog passes it to SQL CAST as datetime.
                            string backupDate = DateTime.Now.Year.ToString("####") + "-" + DateTime.Now.Month.ToString("0#") + "-" + DateTime.Now.Day.ToString("0#") + " " + DateTime.Now.Hour.ToString("0#") + ":" + DateTime.Now.Minute.ToString("0#") + ":" + DateTime.Now.Second.ToString("0#") + "." + DateTime.Now.Millisecond.ToString("00#");
                            if (!excludeDB.Trim().Equals(""))
                            {
                                inLog = "Database backup excluded this system. ";
                                Log lt = new Log();
                                lt.WriteBackupDownloadErrorLog(inLog);
                                updateDownloadLog(obfa.SystemUniqueID, backupDate, "", inLog);
                                showToolTip("Database Backup", inLog, ni_Disable.Icon);
                            }
                            else
                            {
                                inLog = "Backup file downloading goin on. Don't turn off the system.";
                                showToolTip("Backup File Downloading....", inLog, ni_Backup.Icon);

                                ServerIISRequest sre = new ServerIISRequest();
                                string serverIISUrl = sre.getServerIISUrl(ServerIISURLType.backupdb);
                                string url = serverIISUrl + obfa.BackupURL.Trim();

                                try
                                {
                                    // Stored before starting because Completed reads these fields,
                                    // not locals, when the download ends.
                                    this.obfaDownload = obfa;
                                    DownloadCurrentDate = backupDate;
                                    DownloadServerBackupURL = url;
                                    WebClient wc = new WebClient();
                                    wc.DownloadFileCompleted += new AsyncCompletedEventHandler(Completed);
                                    wc.DownloadProgressChanged += new DownloadProgressChangedEventHandler(ProgressChanged);
                                    // From here DownloadSaveLocation is non-empty, so the finally
                                    // block leaves timer1 off and Completed turns it back on.
                                    DownloadSaveLocation = fname;
                                    wc.DownloadFileAsync(new Uri(url), DownloadSaveLocation);
                                    return;
                                }
                                catch (Exception ex)
                                {
                                    // A failure while starting the download is written to the
                                    // registry row and to the error log.
                                    string errMsg = Environment.NewLine + "**********************************************" + Environment.NewLine;
                                    errMsg += "Date : " + DateTime.Now + Environment.NewLine;
                                    errMsg += "Backup URL : " + url + Environment.NewLine;
                                    errMsg += "Backup Local Save Location : " + fname + Environment.NewLine;
                                    errMsg += "Error Message : " + ex.Message + Environment.NewLine;
                                    errMsg += "StackTrace Message : " + ExceptionTrace.Trace(ex) + Environment.NewLine;
                                    errMsg += "**********************************************" + Environment.NewLine + Environment.NewLine;
                                    updateDownloadLog(obfa.SystemUniqueID, backupDate, fname, errMsg);
                                    Log lt = new Log();
                                    lt.WriteBackupDownloadErrorLog(errMsg);
                                }
                            }
                        }
                        else
                        {
                            // With no URL, a pinned server backup window is released back to the
                            // parked, borderless form.
                            if (BackupStartAndDownloading)
                            {
                                Visible = false;
                                AllowTransparency = true;
                                this.Text = "";
                                FormBorderStyle = FormBorderStyle.None;
                                Location = new Point(resolution.Width + 10, resolution.Height - (this.Height + 50));
                                Visible = true;
                                windowShowNow = false;
                            }
                            BackupStartAndDownloading = false;
                            //manual backup remainder
                            sr = new ServerIISRequest();
                            // A non-empty reply is logged and shown with the reminder icon.
                            inLog = sr.RequestManualBackupRemainder();
                            if (!inLog.Trim().Equals(""))
                            {
                                Log lt = new Log();
                                lt.WriteBackupDownloadErrorLog(inLog);
                                showToolTip("Manual Backup", inLog, ni_Reminder.Icon);
                            }
                        }
                    }
                    Log lt3 = new Log();
                    lt3.WriteBackupDownloadInformationLog("Request Backup File Action Responce Completed");
                    // With nothing to report this tick, an empty message makes showToolTip hide
                    // the popup and tray icon. The download path returned earlier and does not
                    // reach here.
                    if (inLog.Trim().Equals(""))
                    {
                        showToolTip("", "", ni_Backup.Icon);
                    }
                }
            }
            catch (Exception ex)
            {
                try
                {
                    Log lt = new Log();
                    lt.WriteBackupDownloadErrorLog(ex.Message + Environment.NewLine + ExceptionTrace.Trace(ex));
                    this.Tag = "";
                }
                catch { }
            }
            finally
            {
                // Runs after each return inside the try as well; timer1 restarts only when no
                // download is pending.
                if (DownloadSaveLocation.Trim().Equals(""))
                {
                    checkBackupTag();
                    this.timer1.Enabled = true;
                }

            }
        }
        /// <summary>
        /// Switches to the pinned server backup window and writes a progress line; timer1 stays off
        /// for the whole download.
        /// </summary>
        void ProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            timer1.Enabled = false;

            GlobalVariables.ReadINI();
            BackupStartAndDownloading = true;
            AllowTransparency = false;
            this.Text = "IISSERVER Backup Process Going On.........";
            FormBorderStyle = FormBorderStyle.FixedSingle;

            // The byte counts are long, so this division is integer division before any rounding:
            // 3,500,000 bytes gives 3417 KB.
            Double TBs7zipLength = e.TotalBytesToReceive / 1024;
            TBs7zipLength = Math.Round(TBs7zipLength);

            Double TBs7zipLengthMB = Math.Round((Double)(TBs7zipLength / 1024));
            Double TBs7zipLengthGB = Math.Round((Double)(TBs7zipLengthMB / 1024));
            Double a7ZipSize = e.BytesReceived / 1024;
            a7ZipSize = Math.Round(a7ZipSize);
            Double ad7ZipSizeMB = Math.Round((Double)(a7ZipSize / 1024));
            Double ad7ZipSizeGB = Math.Round((Double)(ad7ZipSizeMB / 1024));
            // The largest non-zero unit wins. 600,000 of 3,500,000 bytes gives 585 KB, 0.57
            // rounded to 1 MB, against 3417 KB rounded to 3 MB, so "1 MB of 3 MB.". At the GB step
            // 500 MB rounds to 0 and stays in MB, while 600 MB rounds to 1 GB.
            string a7zsizetype = (ad7ZipSizeGB > 0 ? ad7ZipSizeGB.ToString() + " GB of " : (ad7ZipSizeMB > 0 ? ad7ZipSizeMB.ToString() + " MB of " : a7ZipSize.ToString() + " KB of "));
            string tbssizetype = (TBs7zipLengthGB > 0 ? TBs7zipLengthGB.ToString() + " GB. " : (TBs7zipLengthMB > 0 ? TBs7zipLengthMB.ToString() + " MB. " : TBs7zipLength.ToString() + " KB. "));
            string msg = "File downloaded " + a7zsizetype + tbssizetype + e.ProgressPercentage.ToString() + " % complete. Don't turn off the system.";
            // Commas on both sides stop "1" matching inside "10"; only percentages 10, 20 and so
            // on up to 100 update the text.
            string perSp = ",10,20,30,40,50,60,70,80,90,100,";
            if (perSp.Contains("," + e.ProgressPercentage.ToString() + ","))
            {
                if (!trayIcon.BalloonTipText.Equals(e.ProgressPercentage.ToString()))
                {
                    // The first qualifying update opens the popup; after that lbl_Title holds
                    // "Backup Downloading" and later ones only rewrite lbl_Message.
                    if (!lbl_Title.Text.Equals("Backup Downloading"))
                    {
                        showToolTip("Backup Downloading", msg, ni_Backup.Icon);
                    }
                    else
                        lbl_Message.Text = msg;
                }
            }
        }
        /// <summary>
        /// Runs when the download ends. It checks the saved file, records the outcome in the
        /// registry row, reports an accepted file back to the server, then resets all download
        /// state and re-enables timer1.
        /// </summary>
        void Completed(object sender, AsyncCompletedEventArgs e)
        {
            this.PopupWindowHide(true);

            string inLog = "";

            this.Tag = "";
            trayIcon.Visible = false;
            trayIcon.BalloonTipText = "";
            trayIcon.Tag = "";
            try
            {
                if (!File.Exists(DownloadSaveLocation))
                {
                    inLog = "Downloaded Backup File Not Found In " + DownloadSaveLocation + ".";
                    updateDownloadLog(obfaDownload.SystemUniqueID, DownloadCurrentDate, DownloadSaveLocation, inLog);
                    Log lt = new Log();
                    lt.WriteBackupDownloadErrorLog(inLog);
                }
                else
                {
                    FileInfo fi = new FileInfo(DownloadSaveLocation);
                    // A length that differs from the server's FileSize in any way is recorded and
                    // the file deleted; only an exact match is kept.
                    if (!fi.Length.Equals(obfaDownload.FileSize))
                    {
                        inLog = "Download file size is zero. File is deleted. ";
                        updateDownloadLog(obfaDownload.SystemUniqueID, DownloadCurrentDate, DownloadSaveLocation, inLog);
                        Log lt = new Log();
                        lt.WriteBackupDownloadErrorLog(DownloadSaveLocation + ". " + inLog);
                        File.Delete(DownloadSaveLocation);
                    }
                    else
                    {
                        inLog = "Download completed and saved. ";
                        updateDownloadLog(obfaDownload.SystemUniqueID, DownloadCurrentDate, DownloadSaveLocation, inLog);
                        Log lt1 = new Log();
                        lt1.WriteBackupDownloadInformationLog(inLog + " In " + DownloadSaveLocation);

                        // Cleared once the file is accepted; the server-side path is then sent
                        // through RequestBackupFileAction, and an Error reply is only logged.
                        DownloadSaveLocation = "";
                        ServerIISRequest sr = new ServerIISRequest();
                        obfaDownload = sr.RequestBackupFileAction(obfaDownload.BackupFileNameWithPath);
                        if (obfaDownload.Error)
                        {
                            Log lt = new Log();
                            lt.WriteBackupDownloadErrorLog(obfaDownload.Message);
                        }
                    }
                    Log lt2 = new Log();
                    lt2.WriteBackupDownloadInformationLog("Request Backup File Action Responce Completed");

                }
            }
            catch (Exception ex)
            {
                string errMsg = Environment.NewLine + "**********************************************" + Environment.NewLine;
                errMsg += "Date : " + DateTime.Now + Environment.NewLine;
                errMsg += "Backup URL : " + DownloadServerBackupURL + Environment.NewLine;
                errMsg += "Backup Local Save Location : " + DownloadSaveLocation + Environment.NewLine;
                errMsg += "Error Message : " + ex.Message + Environment.NewLine;
                errMsg += "StackTrace Message : " + ExceptionTrace.Trace(ex) + Environment.NewLine;
                errMsg += "**********************************************" + Environment.NewLine + Environment.NewLine;
                Log lt = new Log();
                lt.WriteBackupDownloadErrorLog(errMsg);
                // The registry update can itself throw; that failure is logged on its own so the
                // finally block still runs.
                try
                {
                    updateDownloadLog(obfaDownload.SystemUniqueID, DownloadCurrentDate, DownloadSaveLocation, errMsg);
                }
                catch (Exception ex1)
                {
                    Log lt1 = new Log();
                    lt1.WriteBackupDownloadErrorLog(ex1.Message);
                }
            }
            finally
            {
                // The empty message makes showToolTip hide the popup and tray icon, so this title
                // is not displayed.
                showToolTip("Backup File Download Completed.", "", ni_Backup.Icon);
                this.timer1.Enabled = true;

                // Clearing DownloadSaveLocation lets the next tick's finally block re-enable
                // timer1 again.
                DownloadSaveLocation = "";
                DownloadCurrentDate = "";
                DownloadServerBackupURL = "";
                this.obfaDownload = new objBackupFileAction() { Error = false, Message = "" };
                if (BackupStartAndDownloading)
                {
                    Visible = false;
                    AllowTransparency = true;
                    this.Text = "";
                    FormBorderStyle = FormBorderStyle.None;
                    Location = new Point(resolution.Width + 10, resolution.Height - (this.Height + 50));
                    Visible = true;
                    windowShowNow = false;
                }
                BackupStartAndDownloading = false;
            }
        }
        /// <summary>
        /// Writes the download time, location and log text to the registry row of systemuniqueid.
        /// Single quotes in location, log and id are doubled, "a'b" becoming "a''b", and a null id
        /// becomes ""; downloadtime goes in as given inside a datetime cast. A failure is rethrown
        /// with the SQL text appended.
        /// </summary>
        void updateDownloadLog(string systemuniqueid, string downloadtime, string downloadlocation, string downloadlog)
        {
            string sSql = "";
            try
            {
                GlobalVariables.ReadINI();
                sSql = "update database_backup_system_registry set dbsr_backup_download_ts= cast('" + downloadtime + "' as datetime), dbsr_backup_download_location ='" + downloadlocation.Replace("'", "''") + "', dbsr_backup_download_log='" + downloadlog.Replace("'", "''") + "' where dbsr_system_id='" + (systemuniqueid ?? "").Replace("'", "''") + "'";
                SQLCMD.executeNonQuery(sSql, GlobalVariables.SqlConnectionString, 500);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + Environment.NewLine + sSql);
            }
        }
        private void BackupNotify_Shown(object sender, EventArgs e)
        {
            Tag = "";
        }
        /// <summary>
        /// An empty or whitespace message hides: the popup slides out, the tray icon and
        /// auto-scroll stop, and a pinned window is parked. Any other message sets the labels and
        /// tray icon, then either pins the window or starts a slide-in.
        /// </summary>
        void showToolTip(string title, string toolTipMessage, Icon notifyIcon)
        {
            if (toolTipMessage.Trim().Equals(""))
            {
                PopupWindowHide(true);
                trayIcon.Visible = false;
                timer_AutoSecondsScroll.Enabled = false;
                if (windowShowNow)
                {
                    this.Visible = false;
                    AllowTransparency = true;
                    this.Text = "";
                    FormBorderStyle = FormBorderStyle.None;
                    Location = new Point(resolution.Width + 10, resolution.Height - (this.Height + 50));
                    Visible = true;
                    windowShowNow = false;
                }
            }
            else
            {
                lbl_Title.Text = title;
                lbl_Message.Text = toolTipMessage;
                trayIcon.Icon = notifyIcon;

                trayIcon.Visible = true;
                // DoEvents lets the label and tray changes paint before the checks below.
                Application.DoEvents();
                // A pinned server backup window is released only when taskList("CalleriaSoft")
                // reports true. If it reports false, the window stays pinned and nothing else
                // changes.
                if (windowShowNow && BackupStartAndDownloading && GlobalVariables.IsServer)
                {
                    Task ts = new Task();
                    if (ts.taskList("CalleriaSoft"))
                    {
                        this.Visible = false;
                        AllowTransparency = true;
                        this.Text = "";
                        FormBorderStyle = FormBorderStyle.None;
                        Location = new Point(resolution.Width + 10, resolution.Height - (this.Height + 50));
                        Visible = true;
                        windowShowNow = false;
                    }
                    else return;
                }
                // During an application exit backup the close button is hidden and the form is
                // pinned at (50,50); windowShowNow then stops each slide timer from moving it.
                if (ApplicationExitDownloading)
                {
                    but_HideWindow.Visible = false;
                    timer_AutoSecondsScroll.Enabled = false;
                    Location = new Point(50, 50);
                    Show();
                    windowShowNow = true;
                    return;
                }
                // A running server backup is pinned the same way unless the taskList check returns
                // true.
                if (BackupStartAndDownloading && GlobalVariables.IsServer)
                {
                    Task ts = new Task();
                    if (!ts.taskList("CalleriaSoft"))
                    {
                        but_HideWindow.Visible = false;
                        timer_AutoSecondsScroll.Enabled = false;
                        Location = new Point(50, 50);
                        Show();
                        windowShowNow = true;
                        return;
                    }
                }
                but_HideWindow.Visible = true;
                // The marker is "1" after an auto-scroll tick. When the timer has stopped the
                // marker is cleared, so the next message starts a fresh slide; while it runs, new
                // messages only change the labels and wait for its next tick.
                if (!timer_AutoSecondsScroll.Tag.ToString().Equals("") && !timer_AutoSecondsScroll.Enabled)
                    timer_AutoSecondsScroll.Tag = "";
                if (timer_AutoSecondsScroll.Tag.ToString().Equals(""))
                {
                    timer_AutoSecondsScroll.Enabled = true;
                    // Called directly so the slide starts now rather than after a full interval.
                    timer_AutoSecondsScroll_Tick(timer_AutoSecondsScroll, new System.EventArgs());
                }
            }
        }

        /// <summary>
        /// Loads the styling table and the auto-scroll interval, reads this system's DND flag,
        /// parks the form off screen and runs the first poll before timer1 starts its 10-second
        /// cycle.
        /// </summary>
        private void BackupNotify_Load(object sender, EventArgs e)
        {
            GlobalVariables.ReadINI();
            int interval = 0;
            try
            {
                dtNotifyColorSetting = SQLDT.dataTable("select * from notify_message_setting", GlobalVariables.SqlConnectionString, 500);
                // The first row's nms_interval is in milliseconds; a zero value, a failed query or
                // a bad number falls back to 30000 ms.
                interval = System.Convert.ToInt32(dtNotifyColorSetting.Rows[0]["nms_interval"].ToString());
            }
            catch (Exception ex)
            { }
            if (interval.Equals(0))
                interval = 30000;
            timer_AutoSecondsScroll.Interval = interval;

            try
            {
                // A row comes back only when this system's dbsc_backup_notify_dnd is 1; any error
                // leaves DND off.
                DataTable dt = SQLDT.dataTable("select dbsc_backup_notify_dnd from database_backup_system_registry where dbsc_backup_notify_dnd=1 and dbsr_system_id='" + ("" + NewVersionSystemID.get()).Replace("'", "''") + "'", GlobalVariables.SqlConnectionString, 500);
                if (dt.Rows.Count > 0)
                    isDNDNotifyEnabled = true;
            }
            catch (Exception ex)
            { }

            Location = new Point(resolution.Width + 10, resolution.Height - (this.Height + 50));
            trayIcon.Visible = false;
            trayIcon.Tag = "";
            this.Tag = "";
            // The first tick runs now instead of after an interval; its finally block may already
            // have enabled timer1, and the interval is then set to 10 seconds.
            timer1_Tick(timer1, new System.EventArgs());
            timer1.Interval = 10000;
            timer1.Enabled = true;

        }
        /// <summary>
        /// All three slide timers stop first so none competes with the next move. True starts a
        /// slide-out with an immediate first step; false ends a slide-out by parking the form and
        /// turning timer1 back on.
        /// </summary>
        void PopupWindowHide(bool ClickOnPopupWindowCloseButton)
        {
            timerOutWindowScroll.Enabled = false;
            timerInWindowScroll.Enabled = false;
            timerWindowDelayAndOut.Enabled = false;
            if (ClickOnPopupWindowCloseButton)
            {
                timerOutWindowScroll.Enabled = true;
                timerOutWindowScroll_Tick(timerOutWindowScroll, new System.EventArgs());
            }
            else
            {
                timer1.Enabled = true;
                Location = new Point(resolution.Width + 10, resolution.Height - (this.Height + 50));
            }
        }
        private void but_HideWindow_Click(object sender, EventArgs e)
        {
            PopupWindowHide(true);

        }

        /// <summary>
        /// Each tick moves the form 20 pixels left until its right edge is inside the screen, then
        /// starts the 5000 ms delay timer. For a 1920-pixel screen and a 421-pixel form starting at
        /// 1930, 22 steps reach 1490, where 1490 + 421 = 1911 is below 1920, so the next tick
        /// stops; at the Timer default of 100 ms that takes about 2.3 seconds.
        /// </summary>
        private void timerInWindowScroll_Tick(object sender, EventArgs e)
        {
            if (windowShowNow) return;
            timerWindowDelayAndOut.Enabled = false;
            if ((this.Left + this.Width) < (resolution.Width))
            {
                timerInWindowScroll.Enabled = false;
                timerWindowDelayAndOut.Enabled = true;
                return;
            }
            Location = new Point((this.Left - 20), (resolution.Height - (this.Height + 50)));
            this.Visible = true;
        }

        /// <summary>
        /// Each tick moves the form 20 pixels right until Left passes the screen width, then hides
        /// it and parks it through PopupWindowHide(false). From 1490 that takes 22 steps and ends
        /// at 1930.
        /// </summary>
        private void timerOutWindowScroll_Tick(object sender, EventArgs e)
        {
            if (windowShowNow) return;
            timerInWindowScroll.Enabled = false;
            if (resolution.Width < this.Left)
            {
                this.Visible = false;
                timerOutWindowScroll.Enabled = false;
                PopupWindowHide(false);
                return;
            }
            Location = new Point((this.Left + 20), (resolution.Height - (this.Height + 50)));
        }

        /// <summary>
        /// Runs once, 5000 ms after the slide-in ends, then hands over to the slide-out with an
        /// immediate first step.
        /// </summary>
        private void timerWindowDelayAndOut_Tick(object sender, EventArgs e)
        {
            if (windowShowNow) return;
            timerWindowDelayAndOut.Enabled = false;
            timerOutWindowScroll.Enabled = true;
            timerOutWindowScroll_Tick(timerOutWindowScroll, new System.EventArgs());
        }

        /// <summary>
        /// Fires each interval set in Load, 30000 ms by default, to slide the current message in
        /// again.
        /// </summary>
        private void timer_AutoSecondsScroll_Tick(object sender, EventArgs e)
        {
            if (windowShowNow) return;

            timer_AutoSecondsScroll.Tag = "1";
            // When notifications are silenced the marker is set but nothing slides. If
            // taskList("CalleriaSoft") is true, the popup is parked instead of shown.
            if (!isDNDNotify)
            {
                Task ts = new Task();
                if (!ts.taskList("CalleriaSoft"))
                {
                    // timer1 stays off while the popup is on screen; the end of the slide-out
                    // turns it back on through PopupWindowHide(false).
                    timer1.Enabled = false;
                    timerInWindowScroll.Enabled = true;
                    timerInWindowScroll_Tick(timerInWindowScroll, new System.EventArgs());
                    return;
                }
                PopupWindowHide(false);
            }
        }

        /// <summary>
        /// Cancels any slide-out or delay and slides the popup back in; if it is already fully in,
        /// the first step stops at once and restarts the 5-second delay.
        /// </summary>
        private void trayIcon_Click(object sender, EventArgs e)
        {
            timerOutWindowScroll.Enabled = false;
            timerWindowDelayAndOut.Enabled = false;
            timerInWindowScroll.Enabled = true;
            timerInWindowScroll_Tick(timerInWindowScroll, new System.EventArgs());
        }
    }
}
