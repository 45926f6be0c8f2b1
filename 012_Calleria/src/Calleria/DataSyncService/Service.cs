/*
 * On a server install, this service waits for the SQL Server service, checks the stored activation
 * record, and then rechecks configuration every 30 seconds. That check starts or stops two kinds
 * of work timers: inbound and outbound table sync from DataSync_Table_List, and third-party API
 * requests from api_3Party_setting. Each tick handler stops its own timer first and restarts it at
 * the end, so it never overlaps itself, while the work for each table or API head runs on a new
 * thread. In-memory status rows are passed to those threads and read before another starts. OnStop
 * stops all timers and returns the lock id.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.ServiceProcess;
using Calleria.DataSync;
using Calleria.Tools.Common;
using GarreDor.Common;
using Calleria.Activation;
namespace Calleria.DataSyncService
{
    public partial class Service : ServiceBase
    {
        /// <summary>
        /// DataBaseLock built during startup for the server instance; start() gives the id kept in
        /// sqlConID, and OnStop passes that id back to stop().
        /// </summary>
        DataBaseLock dbl;
        /// <summary>
        /// Retry timer for startup, one second between attempts, re-armed only by the branches of
        /// timerServiceStart_Tick that want another try.
        /// </summary>
        private System.Timers.Timer timerServiceStart = null;
        private Log pvlog = new Log();
        /// <summary>
        /// Holds one single-row DataTable per sync table, named "T" plus the Dstl_Id, whose Status
        /// column decides whether a new sync thread may start for that table.
        /// </summary>
        private List<DataTable> ldtStatusEntry = new List<DataTable>();
        /// <summary>
        /// Same idea as ldtStatusEntry, but keyed by the pair of API setting id and properties head
        /// id, with tables named like "T2_7".
        /// </summary>
        private List<DataTable> ldt3rdPartyStatusEntry = new List<DataTable>();
        private System.Timers.Timer timerConfigCheck = null;
        private System.Timers.Timer timerDataSyncOutBound = null;
        private System.Timers.Timer timerDataSyncInBound = null;
        /// <summary>
        /// Last rows read from api_3Party_setting. The request timer walks this table on each tick,
        /// and the config check compares its row count with a fresh read to decide whether to
        /// rebuild that timer. Null means no active setting.
        /// </summary>
        private DataTable dt_API_3Party_setting = null;
        /// <summary>
        /// Connection string for the local server, fetched once at startup and used by every local
        /// query in this class.
        /// </summary>
        private string ls_SQLCon = "";
        /// <summary>
        /// Connection string for the remote order server, filled on the first active
        /// WebOrder_Server_Setting row; an empty string means it has not been fetched yet. Only the
        /// inbound tick uses it.
        /// </summary>
        private string rs_SQLCon = "";
        /// <summary>
        /// Static, so these flags are shared by any instance in the process. serviceStopProceed is
        /// set by OnStop and cleared by OnStart, and it makes a pending startup tick do nothing.
        /// </summary>
        private static bool serviceStopProceed = false;
        /// <summary>
        /// Set once startup reaches a final outcome, either success or a deliberate stop, so later
        /// startup ticks skip all work. OnStart does not reset it.
        /// </summary>
        private static bool startedSuccess = false;
        private System.Timers.Timer timer3rdPartyRequest = null;
        /// <summary>
        /// Batch size passed to every dataSync worker, inbound and outbound; taken from
        /// woss_ob_reccount, with "0" turned into 1000.
        /// </summary>
        private int everySyncOutBoundGetRecordCount = 0;
        /// <summary>
        /// Zero means no id has been obtained from dbl.start() yet; the config check calls start()
        /// only while it is zero.
        /// </summary>
        private short sqlConID = 0;
        /// <summary>
        /// Value of rm_vertical_id, placed unquoted into an IN list in thirdrdPartyConfigCheck;
        /// empty means not yet read.
        /// </summary>
        private string verticalId = "";

        public Service()
        {
            // Sets ServiceName from the designer part of this class.
            InitializeComponent();
        }
        protected override void OnStart(string[] args)
        {
            // Clears a stop request left by an earlier OnStop so the startup tick may proceed.
            serviceStopProceed = false;
            // Loads GlobalVariables such as IsServer and the SQL server name, instance, port and
            // credentials, all of which the startup tick reads.
            GlobalVariables.ReadINI();
           
            timerServiceStart = new System.Timers.Timer();
            // Removing before adding keeps the handler from being attached twice; on a freshly
            // created timer the removal has nothing to remove.
            timerServiceStart.Elapsed -= new System.Timers.ElapsedEventHandler(timerServiceStart_Tick);
            timerServiceStart.Elapsed += new System.Timers.ElapsedEventHandler(timerServiceStart_Tick);
            // Runs the first startup attempt synchronously inside OnStart, before the interval is
            // set. The tick leaves the timer disabled, but the two lines below enable it at one
            // second anyway, so one more tick follows. If that tick sees startedSuccess, it
            // returns at once.
            timerServiceStart_Tick(timerServiceStart, null);
            timerServiceStart.Interval = 1000;
            timerServiceStart.Enabled = true;
            base.OnStart(args);
        }

        /// <summary>
        /// Makes one startup attempt. It disables its timer on entry and turns it back on only when
        /// the SQL service is not running or when an exception occurs on a server, so those two
        /// cases retry every second. On success it builds the config check timer. On a database
        /// lock, a system id mismatch or a client install, it marks startedSuccess so no retry
        /// follows, then calls Stop().
        /// </summary>
        private void timerServiceStart_Tick(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Disabled first so the timer cannot fire again while this attempt is still running.
            timerServiceStart.Enabled = false;
            timerServiceStart.Stop();
            // Once startup has finished, later ticks fall through and leave the timer stopped.
            if (startedSuccess)
            {

            }
            else
            {
                // OnStop has been requested, so no new attempt is made and the timer stays off.
                if (serviceStopProceed)
                    return;
                try
                {
                    if (GlobalVariables.IsServer)
                    {
                        //Check SQL Service
                        System.ServiceProcess.ServiceController sc = new System.ServiceProcess.ServiceController("mssql$garbevan");
                        // Refresh clears any cached state so that Status reflects the service as
                        // it is now.
                        sc.Refresh();
                        // Any state other than Running, including a pending start, counts as not
                        // ready: the error is logged and the timer is re-armed for another attempt
                        // in one second.
                        if (sc.Status != System.ServiceProcess.ServiceControllerStatus.Running)
                        {
                            pvlog.WriteDataSyncLog("ServiceStartError", new Exception("SQL Service Not Running"));
                            timerServiceStart.Enabled = true;
                            timerServiceStart.Start();
                            return;
                        }


                        // Resets the lock id so the first config check asks dbl for a fresh one.
                        sqlConID = 0;
                        // The server part is ServerName, a backslash and SqlInstanceName; for
                        // example, ServerName A and instance B give A\B.
                        dbl = new DataBaseLock(GlobalVariables.ServerName + "\\" + GlobalVariables.SqlInstanceName, GlobalVariables.SqlUserId, GlobalVariables.SqlPassword, "DataSyncService");
                        // Kept in ls_SQLCon, which every later local query in this class reads.
                        ls_SQLCon = SQLConnection.getServerConnection(500);

                        //Check Activation
                        string s_data = SQLCMD.getFieldValue("select rm_data from registration_master", ls_SQLCon, 50);
                        // A null result becomes an empty string, which skips the whole activation
                        // block; startedSuccess then stays false and this tick does not re-arm the
                        // timer.
                        if (s_data == null) s_data = "";
                        if (s_data.ToString().Length > 0)
                        {
                            // The stored value is decrypted and parsed as JSON into the activation
                            // response; a failure in either step lands in the outer catch, which
                            // retries on a server.
                            string pv_data = CryptoEngineForLicense.Decrypt(s_data.ToString());
                            objActivationResponce objActivationResponce = CRMDataContract.json_To_objActivationResponce(pv_data);
                            // A locked database ends the service: startedSuccess is set first so
                            // the still pending startup tick does nothing. An empty or whitespace
                            // lock message is replaced by "Database locked" for the log.
                            if (objActivationResponce.DatabaseLock)
                            {
                                startedSuccess = true;
                                string s_message = objActivationResponce.DatabaseLockMessage;
                                if (s_message == null) s_message = "";
                                s_message = s_message.Trim();
                                if (s_message.Equals(""))
                                    s_message = "Database locked";
                                pvlog.WriteDataSyncInformationLog("DataSyncService", "Service Stoped due to " + s_message + ". log write from timerServiceStart_Tick", false);
                                // Log entries in this class are written as a pair: the message
                                // with false, then an empty text with true.
                                pvlog.WriteDataSyncInformationLog("DataSyncService", "", true);
                                this.Stop();
                                return;
                            }

                            // A system id mismatch is signalled only by an exception from
                            // CheckPrimaryServerSystemID. The exception itself is not logged, only
                            // a fixed message, and the service stops without retry.
                            try
                            {
                                LicenseVerification.CheckPrimaryServerSystemID(objActivationResponce.SecureId);
                            }
                            catch (Exception exMac)
                            {
                                startedSuccess = true;
                                pvlog.WriteDataSyncInformationLog("DataSyncService", "Service Stopped due to System ID mismatch. log write from timerServiceStart_Tick", false);
                                pvlog.WriteDataSyncInformationLog("DataSyncService", "", true);
                                this.Stop();
                                return;
                            }
                            // Read before the first config check, because thirdrdPartyConfigCheck
                            // needs verticalId for its IN list; it reads again there if this call
                            // leaves it empty.
                            setVerticalId();
                            // Clearing both sync timer fields makes the first dataSyncConfigCheck
                            // create new timers instead of keeping any from before.
                            timerDataSyncOutBound = null;
                            timerDataSyncInBound = null;
                            timerConfigCheck = new System.Timers.Timer();
                            timerConfigCheck.Elapsed -= new System.Timers.ElapsedEventHandler(timerConfigCheck_Tick);
                            timerConfigCheck.Elapsed += new System.Timers.ElapsedEventHandler(timerConfigCheck_Tick);
                            // The first configuration check runs right away on this thread; the
                            // timer then repeats it every 30 seconds.
                            timerConfigCheck_Tick(timerConfigCheck, null);
                            timerConfigCheck.Interval = 30000;//30 Seconds
                            timerConfigCheck.Enabled = true;
                            // Only reached on the success path; returning early on an empty
                            // activation record leaves the flag false.
                            startedSuccess = true;
                        }
                    }
                    else
                    {
                        // Non-server installs are not supported: startedSuccess blocks retries,
                        // both logs get a stop note and the service stops.
                        startedSuccess = true;
                        pvlog.WriteDataSyncInformationLog("DataSyncService", "Service Stopped. Due to client system not support. log write from timerServiceStart_Tick", false);
                        pvlog.WriteDataSyncInformationLog("DataSyncService", "", true);
                        pvlog.Write3rdPartyAPISyncInformationLog("3rdParty_DataSyncService", "Common", "Service Stopped. Due to client system not support. log write from timerServiceStart_Tick", false, false);
                        pvlog.Write3rdPartyAPISyncInformationLog("3rdParty_DataSyncService", "Common", "", false, true);
                        this.Stop();
                    }
                }
                catch (Exception e1)
                {
                    // Any exception during an attempt is logged. On a server the flag is cleared
                    // and the timer re-armed, so a failure such as an unreachable database is
                    // retried every second; on a client no retry follows.
                    pvlog.WriteDataSyncLog("ServiceStartError", e1);
                    if (GlobalVariables.IsServer)
                    {
                        startedSuccess = false;
                        timerServiceStart.Enabled = true;
                        timerServiceStart.Start();
                    }
                }
            }
        }
        /// <summary>
        /// Reads rm_vertical_id into verticalId. On failure the error goes to both the sync log and
        /// the third-party log, and verticalId keeps its earlier value.
        /// </summary>
        private void setVerticalId()
        {
            try
            {
                verticalId = SQLCMD.getFieldValue("select rm_vertical_id from registration_master ", SQLConnection.getServerConnection(500), 50);
            }
            catch (Exception ex)
            {
                pvlog.WriteDataSyncLog("DataSyncService", ex);
                pvlog.Write3rdPartyAPISyncLog("3rdParty_DataSyncService", "Common", ex);
            }
        }
        /// <summary>
        /// Stops everything in a fixed order. The flag comes first so a startup tick in flight
        /// returns early. Next come the startup and config timers, so no new config check can
        /// recreate the work timers. Then the sync and third-party timers stop, and finally the
        /// lock id is released.
        /// </summary>
        protected override void OnStop()
        {
            serviceStopProceed = true;
            // The stop note is logged through an Exception object so that it goes through
            // WriteDataSyncLog like the other errors.
            pvlog.WriteDataSyncLog("DataSyncService", new Exception("Service Stop. Log write from OnStop"));
            if (timerServiceStart != null)
            {
                timerServiceStart.Enabled = false;
                timerServiceStart.Stop();
                timerServiceStart = null;
            }
            if (timerConfigCheck != null)
            {
                timerConfigCheck.Enabled = false;
                timerConfigCheck.Stop();
                timerConfigCheck = null;
            }
            nullTimer();
            nullTimer3rdParty();
            // dbl is null when startup never got as far as creating it, and stop may fail on its
            // own; the empty catch absorbs either case so shutdown finishes.
            try
            {
                dbl.stop(sqlConID);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Stops both sync timers and drops their references, writing a log pair for each one that
        /// existed. The next dataSyncConfigCheck that sees an active server row builds new timers,
        /// which is how a changed interval or a paused sync takes effect.
        /// </summary>
        private void nullTimer()
        {
            if (timerDataSyncOutBound != null)
            {
                timerDataSyncOutBound.Stop();
                timerDataSyncOutBound = null;
                pvlog.WriteDataSyncInformationLog("DataSyncService", "timerDataSyncOutBound Timer Stoped", false);
                pvlog.WriteDataSyncInformationLog("DataSyncService", "", true);
            }
            if (timerDataSyncInBound != null)
            {
                timerDataSyncInBound.Stop();
                timerDataSyncInBound = null;
                pvlog.WriteDataSyncInformationLog("DataSyncService", "timerDataSyncInBound Timer Stoped", false);
                pvlog.WriteDataSyncInformationLog("DataSyncService", "", true);
            }
        }


        /// <summary>
        /// Runs on startup and every 30 seconds after that. It stops its own timer so a slow check
        /// cannot overlap the next one, and it restarts the timer at the end after logging any
        /// exception. When SQL is running and checkDBLock returns an empty string, it makes sure a
        /// lock id is held and then refreshes the table sync timers and the third-party timer. When
        /// SQL is not running, it stops them all.
        /// </summary>
        private void timerConfigCheck_Tick(object sender, System.Timers.ElapsedEventArgs e)
        {
            timerConfigCheck.Stop();
            try
            {
                System.ServiceProcess.ServiceController sc = new System.ServiceProcess.ServiceController("MSSQL$GARBEVAN");
                if (sc.Status == System.ServiceProcess.ServiceControllerStatus.Running)
                {
                    // Only an empty string from checkDBLock lets the checks run; any other text
                    // leaves all timers as they are until the next check.
                    string s_result = SQLDB.checkDBLock(GlobalVariables.ServerName, GlobalVariables.SqlInstanceName, GlobalVariables.SqlPort, GlobalVariables.SqlUserId, GlobalVariables.SqlPassword, "DBMaintainOpen");
                    if (s_result.Equals(""))
                    {
                        // A lock id is taken only once, and later checks reuse it. Before taking
                        // it, a true answer from WorkstationID for DataSyncManual stops all work
                        // timers and returns. That return also skips the Start() at the end, so
                        // the config check timer stays stopped after this branch.
                        if (sqlConID.Equals((short)0))
                        {
                            if (dbl.WorkstationID("DataSyncManual"))
                            {
                                pvlog.WriteDataSyncInformationLog("DataSyncService", "Due to Connection Locked in DataSync Manual Process. Please Close The Screen And Try Again", false);
                                pvlog.WriteDataSyncInformationLog("DataSyncService", "", true);
                                pvlog.Write3rdPartyAPISyncInformationLog("3rdParty_DataSyncService", "Common", "Due to Connection Locked in DataSync Manual Process. Please Close The Screen And Try Again", false, false);
                                pvlog.Write3rdPartyAPISyncInformationLog("3rdParty_DataSyncService", "Common", "", false, true);
                                nullTimer();
                                nullTimer3rdParty();
                                return;
                            }

                            // Stored for OnStop, which hands it back to dbl.stop.
                            sqlConID = dbl.start();
                        }
                        
                        // Table sync is refreshed before third-party requests; each method catches
                        // its own errors, so a failure in the first does not skip the second.
                        dataSyncConfigCheck();
                        thirdrdPartyConfigCheck();
                    }
                }
                else
                {
                    // With SQL down, every work timer is stopped; the next check that finds SQL
                    // running rebuilds them.
                    nullTimer();
                    nullTimer3rdParty();
                    pvlog.WriteDataSyncInformationLog("DataSyncService", "SQL GARBEVAN Service Status Is " + sc.Status.ToString(), false);
                    pvlog.WriteDataSyncInformationLog("DataSyncService", "", true);
                    pvlog.Write3rdPartyAPISyncInformationLog("3rdParty_DataSyncService", "Common", "SQL GARBEVAN Service Status Is " + sc.Status.ToString(), false, false);
                    pvlog.Write3rdPartyAPISyncInformationLog("3rdParty_DataSyncService", "Common", "", false, true);
                }
            }
            catch (Exception ex)
            {
                pvlog.WriteDataSyncLog("DataSyncService", ex);
            }
            timerConfigCheck.Start();
        }

        /// <summary>
        /// Reads WebOrder_Server_Setting and creates the inbound and outbound sync timers when a
        /// row is active. It stops them when the add-on check fails, the table is empty, a row is
        /// inactive or anything throws. Timers that already exist keep running with their old
        /// interval, so a changed interval only applies after nullTimer has cleared them.
        /// </summary>
        private void dataSyncConfigCheck()
        {
            try
            {
                // The add-on check reports failure by throwing; its message is logged and the sync
                // timers are stopped.
                woLicense.checkWOAddonActivated();
            }
            catch (Exception ex)
            {
                pvlog.WriteDataSyncInformationLog("dataSyncConfigCheck", ex.Message, false);
                pvlog.WriteDataSyncInformationLog("dataSyncConfigCheck", "", true);
                nullTimer();
                return;
            }

            SqlConnection cn = null;
            try
            {
                cn = SQLConnection.Open(ls_SQLCon);
                SqlCommand cmd = new SqlCommand("select woss_id, woss_local, woss_name, woss_server, woss_instance, woss_port, woss_user, woss_password, woss_databasename, woss_datasync_ob_interval, woss_datasync_ib_interval, woss_ob_reccount, woss_active from WebOrder_Server_Setting with(nolock)", cn);
                cmd.CommandType = CommandType.Text;
                DataTable dt = new DataTable();
                // The rows are loaded into memory and the connection is closed before the loop
                // starts.
                dt.Load(cmd.ExecuteReader());
                cmd.Dispose();
                SQLConnection.Close(cn);
                if (dt.Rows.Count > 0)
                {
                    // Every row is processed and writes the same fields, so with several rows the
                    // last one decides the record count, and an inactive row after an active one
                    // stops the timers the active row created.
                    foreach (DataRow dr in dt.Rows)
                    {
                        // Any conversion failure, such as an empty string from a DBNull value,
                        // throws into the catch that stops both sync timers.
                        int woss_id = Convert.ToInt32(dr["woss_id"].ToString());
                        bool woss_local = Convert.ToBoolean(dr["woss_local"].ToString());
                        string woss_name = dr["woss_name"].ToString();
                        string woss_server = dr["woss_server"].ToString();
                        string woss_instance = dr["woss_instance"].ToString();
                        int woss_port = Convert.ToInt32(dr["woss_port"].ToString());
                        string woss_user = dr["woss_user"].ToString();
                        string woss_password = dr["woss_password"].ToString();
                        string woss_databasename = dr["woss_databasename"].ToString();
                        // Looked up with upper-case OB and IB while the query returns lower-case
                        // names; DataTable column lookup falls back to a case-insensitive match,
                        // so these resolve to the selected columns.
                        string woss_datasync_OB_interval = dr["woss_datasync_OB_interval"].ToString();
                        string woss_datasync_IB_interval = dr["woss_datasync_IB_interval"].ToString();
                        string woss_ob_reccount = dr["woss_ob_reccount"].ToString();
                        // Only the exact text "0" becomes 1000; for example, "0" gives batches of
                        // 1000 and "250" gives 250. A DataRow value never yields null from
                        // ToString, and an empty value makes Convert.ToInt32 throw.
                        if (woss_ob_reccount == null) woss_ob_reccount = "0";
                        if (woss_ob_reccount.Equals("0"))
                            woss_ob_reccount = "1000";
                        everySyncOutBoundGetRecordCount = Convert.ToInt32(woss_ob_reccount);
                        bool woss_active = Convert.ToBoolean(dr["woss_active"].ToString());
                        if (woss_active)
                        {
                            // Fetched once; later checks keep the first string.
                            if (rs_SQLCon.Equals(""))
                            {
                                rs_SQLCon = SQLConnection.getWOServerConnection(500);
                            }
                          

                            //Upgrade Script Check
                            woVersion.Check();

                            // Intervals are stored as text such as "5 Minute" or "30 Seconds". The
                            // unit word is removed and the rest parsed, and Convert.ToInt32
                            // accepts the spaces left behind: "5 Minute" gives 5*60*1000 = 300000
                            // ms and "30 Seconds" gives 30000 ms. Text with neither word leaves 0,
                            // and System.Timers.Timer rejects an Interval of 0 with
                            // ArgumentException, which lands in the catch below.
                            double ob_interval, ib_interval;
                            ob_interval = 0;
                            ib_interval = 0;
                            // Minute is tested first and only the singular word is removed, so a
                            // value like "5 Minutes" would leave "5 s", which does not parse.
                            if (woss_datasync_OB_interval.Trim().Contains("Minute"))
                            {
                                woss_datasync_OB_interval = woss_datasync_OB_interval.Trim().Replace("Minute", "");
                                ob_interval = Convert.ToInt32(woss_datasync_OB_interval.ToString()) * 60 * 1000;
                            }
                            else if (woss_datasync_OB_interval.Trim().Contains("Seconds"))
                            {
                                woss_datasync_OB_interval = woss_datasync_OB_interval.Trim().Replace("Seconds", "");
                                ob_interval = Convert.ToInt32(woss_datasync_OB_interval.ToString()) * 1000;
                            }
                            if (woss_datasync_IB_interval.Trim().Contains("Minute"))
                            {
                                woss_datasync_IB_interval = woss_datasync_IB_interval.Trim().Replace("Minute", "");
                                ib_interval = Convert.ToInt32(woss_datasync_IB_interval.ToString()) * 60 * 1000;
                            }
                            else if (woss_datasync_IB_interval.Trim().Contains("Seconds"))
                            {
                                woss_datasync_IB_interval = woss_datasync_IB_interval.Trim().Replace("Seconds", "");
                                ib_interval = Convert.ToInt32(woss_datasync_IB_interval.ToString()) * 1000;
                            }
                            // A timer is built only when none exists; an existing one keeps
                            // running with its current interval.
                            if (timerDataSyncOutBound == null)
                            {
                                SQLConnection.Close(cn);

                                pvlog.WriteDataSyncInformationLog("DataSyncService", "Outbound Interval :: " + ob_interval, false);
                                pvlog.WriteDataSyncInformationLog("DataSyncService", "", false);

                                timerDataSyncOutBound = new System.Timers.Timer();
                                timerDataSyncOutBound.Elapsed -= new System.Timers.ElapsedEventHandler(timerDataSyncOutBound_Tick);
                                timerDataSyncOutBound.Elapsed += new System.Timers.ElapsedEventHandler(timerDataSyncOutBound_Tick);
                                // The first outbound pass runs now on this thread. It ends with
                                // Start() on a timer still at the 100 ms default Interval; the
                                // next line replaces that interval with ob_interval, which also
                                // restarts the count.
                                timerDataSyncOutBound_Tick(timerDataSyncOutBound, null);
                                timerDataSyncOutBound.Interval = ob_interval;
                                timerDataSyncOutBound.Enabled = true;

                            }
                            if (timerDataSyncInBound == null)
                            {
                                SQLConnection.Close(cn);

                                pvlog.WriteDataSyncInformationLog("DataSyncService", "Inbound Interval :: " + ib_interval, false);
                                pvlog.WriteDataSyncInformationLog("DataSyncService", "", true);

                                timerDataSyncInBound = new System.Timers.Timer();
                                timerDataSyncInBound.Elapsed -= new System.Timers.ElapsedEventHandler(timerDataSyncInBound_Tick);
                                timerDataSyncInBound.Elapsed += new System.Timers.ElapsedEventHandler(timerDataSyncInBound_Tick);
                                // Same pattern as the outbound timer: the first pass runs now,
                                // then the timer repeats at ib_interval.
                                timerDataSyncInBound_Tick(timerDataSyncInBound, null);
                                timerDataSyncInBound.Interval = ib_interval;
                                timerDataSyncInBound.Enabled = true;
                            }
                        }
                        else
                        {
                            // An inactive row stops both sync timers.
                            nullTimer();
                        }
                    }
                }
                else
                {
                    // With no server rows at all, both sync timers are stopped.
                    nullTimer();
                }
            }
            catch (Exception ex)
            {
                nullTimer();
                pvlog.WriteDataSyncLog("dataSyncConfigCheck", ex);
            }
            finally
            {
                SQLConnection.Close(cn);
            }
        }
        /// <summary>
        /// Runs one outbound pass. It reads the active outbound rows of DataSync_Table_List in
        /// Dstl_Order, and for each table whose status row shows false it starts a new thread that
        /// constructs dataSync for that table. The timer is stopped during the pass and restarted
        /// after it, so passes never overlap, but the worker threads keep running after the tick
        /// ends.
        /// </summary>
        private void timerDataSyncOutBound_Tick(object sender, System.Timers.ElapsedEventArgs e)
        {
            timerDataSyncOutBound.Stop();
            pvlog.WriteDataSyncInformationLog("DataSyncService", "Outbound Process DataCheck Started", false);
            SqlConnection cn = null;
            try
            {
                cn = SQLConnection.Open(ls_SQLCon);
                // Reads only rows for server type All or WO that are active and have SyncBound
                // out. isnull turns a missing Dstl_LastTSValue into 0 so the Int64 conversion
                // below succeeds.
                string cmdText = "select Dstl_Description, Dstl_SyncBound, Dstl_Last_DataSync_Date, Dstl_Id, Dstl_Destination_Tablename, Dstl_Both_Timestamp_Fieldname, Dstl_Both_UniqueValue_Fieldname, Dstl_Order, Dstl_Source_Query_ViewName, Dstl_Server_Type, isnull(Dstl_LastTSValue,0) as Dstl_LastTSValue, Dstl_AfterSync_RowDelete_RemoteServer, Dstl_Sync_NewRecords_Only, Dstl_Sync_DeleteAndInsert, Dstl_IB_Found_MaxValue_Setting, Dstl_IB_Found_Child_Table, dstl_source_query_view_where, dstl_duplicate_key_validation, dstl_source_sql_type from DataSync_Table_List where Dstl_Server_Type in('All','WO') and Dstl_Active=1 and Dstl_SyncBound='out' order by Dstl_Order";
                SqlCommand cmd = new SqlCommand(cmdText, cn);
                cmd.CommandTimeout = 500;
                cmd.CommandType = CommandType.Text;
                DataTable dt = new DataTable();
                dt.Load(cmd.ExecuteReader());
                cmd.Dispose();
                // DataTable.Load can mark some loaded columns read-only; this clears the flag on
                // all of them.
                foreach (DataColumn dc_Edit in dt.Columns)
                {
                    dc_Edit.ReadOnly = false;
                }
                // Most of the values converted below are not used in this method, but each
                // conversion still runs, so a row whose boolean or numeric columns cannot convert
                // throws and ends the loop for every later row in this pass.
                foreach (DataRow dr in dt.Rows)
                {
                    System.Threading.ThreadStart thSPost = null;
                    Int64 Dstl_Id = Convert.ToInt64(dr["Dstl_Id"].ToString());
                    string Dstl_Destination_Tablename = dr["Dstl_Destination_Tablename"].ToString();
                    string Dstl_Both_Timestamp_Fieldname = dr["Dstl_Both_Timestamp_Fieldname"].ToString();
                    string Dstl_Both_UniqueValue_Fieldname = dr["Dstl_Both_UniqueValue_Fieldname"].ToString();
                    int Dstl_Order = Convert.ToInt32(dr["Dstl_Order"].ToString());
                    string Dstl_Source_Query_ViewName = dr["Dstl_Source_Query_ViewName"].ToString();
                    string dstl_source_query_view_where = dr["dstl_source_query_view_where"].ToString();
                    string Dstl_SyncBound = dr["Dstl_SyncBound"].ToString();
                    string Dstl_Server_Type = dr["Dstl_Server_Type"].ToString();
                    Int64 Dstl_LastTSValue = Convert.ToInt64(dr["Dstl_LastTSValue"].ToString());
                    string Dstl_AfterSync_RowDelete_RemoteServer = dr["Dstl_AfterSync_RowDelete_RemoteServer"].ToString();
                    bool Dstl_Sync_NewRecords_Only = Convert.ToBoolean(dr["Dstl_Sync_NewRecords_Only"].ToString());
                    bool Dstl_Sync_DeleteAndInsert = Convert.ToBoolean(dr["Dstl_Sync_DeleteAndInsert"].ToString());
                    string Dstl_Description = dr["Dstl_Description"].ToString();
                    bool Dstl_IB_Found_MaxValue_Setting = Convert.ToBoolean(dr["Dstl_IB_Found_MaxValue_Setting"].ToString());
                    bool Dstl_IB_Found_Child_Table = Convert.ToBoolean(dr["Dstl_IB_Found_Child_Table"].ToString());
                    string pvdstl_source_sql_type = dr["dstl_source_sql_type"].ToString();
                    //Status Check
                    DataRow drStatus = getStatusInDTStatusEntry(Dstl_Id);
                    if (drStatus != null)
                    {
                        // Only a false Status lets a worker start. This class never sets Status to
                        // true; the row object itself is passed to dataSync, so whatever that
                        // worker writes into Status is what the next pass reads.
                        if (!Convert.ToBoolean(drStatus["Status"].ToString()))
                        {
                            // thSPost is declared null in each iteration, so this always builds a
                            // fresh delegate. drStatus and Dstl_Id are declared inside the loop,
                            // so each thread captures its own row's values.
                            // everySyncOutBoundGetRecordCount is a field and is read only when the
                            // thread runs.
                            if (thSPost == null)
                                thSPost = delegate
                            {
                                new dataSync(drStatus, Dstl_Id, dataSync.InOutBound.outBound, dataSync.DataSyncProcess.webOrder, null, null, everySyncOutBoundGetRecordCount);
                            };
                            // A foreground thread per table; nothing here waits for it or tracks
                            // it beyond the status row.
                            System.Threading.Thread thdSPost = new System.Threading.Thread(thSPost);
                            thdSPost.Start();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and the pass ends; the timer still restarts below.
                pvlog.WriteDataSyncLog("DataSyncService", ex);
            }
            finally
            {
                SQLConnection.Close(cn);
            }

            pvlog.WriteDataSyncInformationLog("DataSyncService", "Outbound Process DataCheck End", true);

            // Restarts with the interval set by dataSyncConfigCheck.
            timerDataSyncOutBound.Start();
        }

        /// <summary>
        /// Runs one inbound pass. For each active inbound table it first probes the remote source
        /// view for any row whose timestamp is above the stored Dstl_LastTSValue. It starts a
        /// dataSync worker only when such a row exists and the table's status row is false.
        /// </summary>
        private void timerDataSyncInBound_Tick(object sender, System.Timers.ElapsedEventArgs e)
        {
            timerDataSyncInBound.Stop();
            pvlog.WriteDataSyncInformationLog("DataSyncService", "Inbound Process DataCheck Started", false);
            SqlConnection cn = null;
            try
            {
                cn = SQLConnection.Open(ls_SQLCon);
                string sqlCommand = "select Dstl_Description, Dstl_SyncBound, Dstl_Last_DataSync_Date, Dstl_Id, Dstl_Destination_Tablename, Dstl_Both_Timestamp_Fieldname, Dstl_Both_UniqueValue_Fieldname, Dstl_Order, Dstl_Source_Query_ViewName, Dstl_Server_Type, isnull(Dstl_LastTSValue,0) as Dstl_LastTSValue, Dstl_AfterSync_RowDelete_RemoteServer, Dstl_Sync_NewRecords_Only, Dstl_Sync_DeleteAndInsert, Dstl_IB_Found_MaxValue_Setting, Dstl_IB_Found_Child_Table, dstl_source_query_view_where, dstl_duplicate_key_validation,  dstl_source_sql_type from DataSync_Table_List where Dstl_Server_Type in('All','WO') and Dstl_Active=1 and Dstl_SyncBound='in' order by Dstl_Order";
                SqlCommand cmd = new SqlCommand(sqlCommand, cn);
                cmd.CommandTimeout = 500;
                cmd.CommandType = CommandType.Text;
                DataTable dt = new DataTable();
                dt.Load(cmd.ExecuteReader());
                cmd.Dispose();
                foreach (DataColumn dc_Edit in dt.Columns)
                {
                    dc_Edit.ReadOnly = false;
                }
                foreach (DataRow dr in dt.Rows)
                {
                    Int64 Dstl_Id = Convert.ToInt64(dr["Dstl_Id"].ToString());
                    string Dstl_Destination_Tablename = dr["Dstl_Destination_Tablename"].ToString();
                    string Dstl_Both_Timestamp_Fieldname = dr["Dstl_Both_Timestamp_Fieldname"].ToString();
                    string Dstl_Both_UniqueValue_Fieldname = dr["Dstl_Both_UniqueValue_Fieldname"].ToString();
                    int Dstl_Order = Convert.ToInt32(dr["Dstl_Order"].ToString());
                    string Dstl_Source_Query_ViewName = dr["Dstl_Source_Query_ViewName"].ToString();
                    string dstl_source_query_view_where = dr["dstl_source_query_view_where"].ToString();
                    string Dstl_SyncBound = dr["Dstl_SyncBound"].ToString();
                    string Dstl_Server_Type = dr["Dstl_Server_Type"].ToString();
                    Int64 Dstl_LastTSValue = Convert.ToInt64(dr["Dstl_LastTSValue"].ToString());
                    string Dstl_AfterSync_RowDelete_RemoteServer = dr["Dstl_AfterSync_RowDelete_RemoteServer"].ToString();
                    bool Dstl_Sync_NewRecords_Only = Convert.ToBoolean(dr["Dstl_Sync_NewRecords_Only"].ToString());
                    bool Dstl_Sync_DeleteAndInsert = Convert.ToBoolean(dr["Dstl_Sync_DeleteAndInsert"].ToString());
                    string Dstl_Description = dr["Dstl_Description"].ToString();
                    bool Dstl_IB_Found_MaxValue_Setting = Convert.ToBoolean(dr["Dstl_IB_Found_MaxValue_Setting"].ToString());
                    bool Dstl_IB_Found_Child_Table = Convert.ToBoolean(dr["Dstl_IB_Found_Child_Table"].ToString());
                    // Builds the probe filter from the raw field name and stored value. With field
                    // ts, Dstl_LastTSValue 1500 and an extra condition a=1, it becomes " where
                    // (ts+0) >1500 and a=1".
                    string whereCond = " where (" + Dstl_Both_Timestamp_Fieldname + "+0) >" + Dstl_LastTSValue;
                    if (dstl_source_query_view_where.Trim().Length > 0)
                    {
                        whereCond += " and " + dstl_source_query_view_where;
                    }
                    // The complete probe for view V is "select top 1 ts+0 as timestampvalue from V
                    // where (ts+0) >1500 and a=1 order by (ts+0)". Only whether a row comes back
                    // matters; its value is not read.
                    sqlCommand = "select top 1 " + Dstl_Both_Timestamp_Fieldname + "+0 as timestampvalue from " + Dstl_Source_Query_ViewName + whereCond + " order by (" + Dstl_Both_Timestamp_Fieldname + "+0)";
                    // The probe runs on the remote connection. The first iteration closes the
                    // local connection used for the list, later iterations close the previous
                    // remote one, and the finally block closes whichever is open last.
                    SQLConnection.Close(cn);
                    cn = SQLConnection.Open(rs_SQLCon);
                    cmd = new SqlCommand(sqlCommand, cn); //so cmd overrided
                    cmd.CommandTimeout = 500;
                    cmd.CommandType = CommandType.Text;
                    DataTable dtTime = new DataTable();
                    dtTime.Load(cmd.ExecuteReader());
                    cmd.Dispose();
                    // No newer remote row means nothing to pull, so no worker starts and the
                    // status row is not even created for this table.
                    if (dtTime.Rows.Count > 0)
                    {
                        System.Threading.ThreadStart thSPost = null;
                        //Status Check
                        DataRow drStatus = getStatusInDTStatusEntry(Dstl_Id);
                        if (drStatus != null)
                        {
                            if (!Convert.ToBoolean(drStatus["Status"].ToString()))
                            {
                                if (thSPost == null)
                                    thSPost = delegate
                                {
                                    // Inbound workers receive the same batch size as outbound
                                    // ones.
                                    new dataSync(drStatus, Dstl_Id, dataSync.InOutBound.inBound, dataSync.DataSyncProcess.webOrder, null, null, everySyncOutBoundGetRecordCount);
                                };
                                System.Threading.Thread thdSPost = new System.Threading.Thread(thSPost);
                                thdSPost.Start();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                pvlog.WriteDataSyncLog("DataSyncService", ex);
            }
            finally
            {
                SQLConnection.Close(cn);
            }

            pvlog.WriteDataSyncInformationLog("DataSyncService", "Inbound Process DataCheck End", true);
            timerDataSyncInBound.Start();
        }

        /// <summary>
        /// Finds the status row for a sync table by scanning ldtStatusEntry for a table named "T"
        /// plus the id, so id 42 looks for "T42". A matching table with no rows gets a fresh row
        /// with Status false; when no table matches, a new single-row table is built and added.
        /// Either way, every later call for that id returns the same DataRow, which lets a worker
        /// and the timer see the same Status.
        /// </summary>
        private DataRow getStatusInDTStatusEntry(Int64 DataSyncTableId)
        {
            DataRow drSE = null;
            foreach (DataTable dt in ldtStatusEntry)
            {
                if (dt.TableName.Equals("T" + DataSyncTableId))
                {
                    if (dt.Rows.Count.Equals(0))
                    {
                        DataRow dr = dt.NewRow();
                        dr["SyncTableId"] = DataSyncTableId;
                        dr["Status"] = false;
                        dt.Rows.Add(dr);
                        drSE = dr;
                    }
                    else
                    {
                        drSE = dt.Rows[0];
                    }
                    break;
                }
            }
            if (drSE == null)
            {
                //No Found
                DataTable dt = new DataTable();
                dt.Columns.Add("SyncTableId", typeof(Int64));
                dt.Columns.Add("Status", typeof(bool));
                DataRow dr = dt.NewRow();
                dr["SyncTableId"] = DataSyncTableId;
                dr["Status"] = false;
                dt.Rows.Add(dr);
                dt.TableName = "T" + DataSyncTableId;
                ldtStatusEntry.Add(dt);
                drSE = dr;
            }
            return drSE;
        }

        /// <summary>
        /// Reads the third-party request interval and the active API settings for vertical 0 or
        /// this site's vertical, then keeps timer3rdPartyRequest in line with them. The timer is
        /// stopped when there is no interval row, no vertical id or no active setting. It is
        /// rebuilt when the interval changes or the setting count differs from the cached table.
        /// </summary>
        private void thirdrdPartyConfigCheck()
        {
            SqlConnection cn = null;
            try
            {
                cn = SQLConnection.Open(ls_SQLCon);
                SqlCommand cmd = new SqlCommand("select a3is_request_interval from api_3Party_interval_setting with(nolock)", cn);
                cmd.CommandType = CommandType.Text;
                DataTable dt = new DataTable();
                dt.Load(cmd.ExecuteReader());
                cmd.Dispose();
                if (dt.Rows.Count > 0)
                {
                    // Only the first interval row is used. The text is parsed like the sync
                    // intervals: "2 Minute" gives 120000 ms, "45 Seconds" gives 45000 ms, and
                    // anything else leaves 0.
                    string a3is_request_interval = dt.Rows[0]["a3is_request_interval"].ToString();
                    double ib_interval = 0;
                    if (a3is_request_interval.Trim().Contains("Minute"))
                    {
                        a3is_request_interval = a3is_request_interval.Trim().Replace("Minute", "");
                        ib_interval = Convert.ToInt32(a3is_request_interval.ToString()) * 60 * 1000;
                    }
                    else if (a3is_request_interval.Trim().Contains("Seconds"))
                    {
                        a3is_request_interval = a3is_request_interval.Trim().Replace("Seconds", "");
                        ib_interval = Convert.ToInt32(a3is_request_interval.ToString()) * 1000;
                    }
                    // If the read failed at startup, it is retried here on every config check
                    // until a value is found.
                    if (verticalId.Equals(""))
                    {
                        setVerticalId();
                    }
                    if (verticalId.Length > 0)
                    {
                        // verticalId is inserted unquoted, so a value of 3 gives "a3s_verticalid
                        // in(0,3)": settings for vertical 0 apply everywhere, plus those for this
                        // vertical.
                        dt = SQLDT.dataTable("select * from api_3Party_setting where a3s_active=1 and a3s_verticalid in(0," + verticalId + ")", ls_SQLCon, 50);
                        if (dt.Rows.Count.Equals(0))
                        {
                            dt_API_3Party_setting = null;
                            nullTimer3rdParty();
                        }
                        else
                        {
                            if (dt_API_3Party_setting != null)
                            {
                                // A changed number of active settings drops the timer so the block
                                // below recreates it. A change in content with the same count
                                // keeps the timer, but the tick still walks the new rows because
                                // dt_API_3Party_setting is replaced right after.
                                if (!(dt_API_3Party_setting.Rows.Count.Equals(dt.Rows.Count)))
                                {
                                    nullTimer3rdParty();
                                }
                            }
                            dt_API_3Party_setting = dt;
                            // A new timer is made when none exists or when the configured interval
                            // differs from the running one; an unchanged interval keeps the
                            // running timer.
                            if (timer3rdPartyRequest == null
                                || timer3rdPartyRequest.Interval != ib_interval)
                            {
                                SQLConnection.Close(cn);
                                pvlog.Write3rdPartyAPISyncInformationLog("3rdParty_DataSyncService", "Common", "Inbound Interval :: " + ib_interval, false, false);
                                pvlog.Write3rdPartyAPISyncInformationLog("3rdParty_DataSyncService", "Common", "", false, true);

                                // The old timer is only stopped, and its reference is then
                                // replaced.
                                if (timer3rdPartyRequest != null)
                                    timer3rdPartyRequest.Stop();
                                timer3rdPartyRequest = new System.Timers.Timer();
                                timer3rdPartyRequest.Elapsed -= new System.Timers.ElapsedEventHandler(timer3rdPartyRequest_Tick);
                                timer3rdPartyRequest.Elapsed += new System.Timers.ElapsedEventHandler(timer3rdPartyRequest_Tick);
                                // The first pass runs now and ends with Start() at the default 100
                                // ms, which the next line replaces with ib_interval. An
                                // ib_interval of 0 makes that assignment throw ArgumentException,
                                // which the catch below logs.
                                timer3rdPartyRequest_Tick(timer3rdPartyRequest, null);
                                timer3rdPartyRequest.Interval = ib_interval;
                                timer3rdPartyRequest.Enabled = true;
                            }
                            else if (!timer3rdPartyRequest.Interval.Equals(ib_interval))
                            {
                                timer3rdPartyRequest.Interval = ib_interval;
                            }
                        }
                    }
                    else
                    {
                        // Without a vertical id no setting can be selected, so the timer is
                        // stopped.
                        pvlog.Write3rdPartyAPISyncLog("3rdParty_DataSyncService", "Common", "Vertical Id Not Found", "");
                        nullTimer3rdParty();
                    }
                }
                else
                {
                    // An empty interval table stops the timer.
                    pvlog.Write3rdPartyAPISyncLog("3rdParty_DataSyncService", "Common", "Time Interval Not Set", "");
                    nullTimer3rdParty();
                }
            }
            catch (Exception ex)
            {
                pvlog.Write3rdPartyAPISyncLog("3rdParty_DataSyncService", "Common", ex);
            }
            finally
            {
                SQLConnection.Close(cn);
            }
        }
        /// <summary>
        /// Runs one third-party pass when checkDBLock returns an empty string. For each cached API
        /// setting it reads the active, non-UI properties heads. For each head it checks the
        /// third-party license, then starts a thread for a post or get sync if that head's status
        /// row is false. Errors are caught per head, per setting and for the whole pass, so one bad
        /// head or setting does not stop the others, and the timer is restarted at the end.
        /// </summary>
        private void timer3rdPartyRequest_Tick(object sender, System.Timers.ElapsedEventArgs e)
        {
            timer3rdPartyRequest.Stop();
            try
            {
                //Lock Data Check
                string s_LockStatus = SQLDB.checkDBLock(GlobalVariables.ServerName, GlobalVariables.SqlInstanceName, GlobalVariables.SqlPort, GlobalVariables.SqlUserId, GlobalVariables.SqlPassword, "DBMaintainOpen");
                // Any non-empty lock status skips the whole pass without logging.
                if (s_LockStatus.Equals(""))
                {
                    pvlog.Write3rdPartyAPISyncInformationLog("3rdParty_DataSyncService", "PostProcess", "Post Process DataCheck Started", false, false);
                    try
                    {
                        // Walks the table cached by thirdrdPartyConfigCheck; a null table throws
                        // here and is logged by the catch around the loop.
                        foreach (DataRow drSyncPostAPIList in dt_API_3Party_setting.Rows)
                        {
                            try
                            {
                                // a3s_id is concatenated into the query text; only heads with
                                // a3sph_active=1 and a3sph_visible_in_ui_screen=0 are read.
                                string s_Query = "select a3sph_caption, a3sph_a3s_id, a3sph_id, a3sph_url, a3sph_process_type, a3sph_content_type, a3sph_description, a3sph_visible_in_ui_screen, a3sph_every_request_reregister, a3sph_success_response_data, a3sph_source_viewname, a3sph_source_where_condition, a3sph_source_timestamp_fieldname, a3sph_last_timestamp_value, a3sph_save_process, a3sph_save_responce_data_unique_keyname, a3sph_request_rowbyrow, a3sph_periodically_full_process, a3s_max_record_count_to_post, a3s_name, a3s_isfile_save, a3s_inbound_path, a3s_outbound_path, a3s_outbound_periodically_path, a3sph_periodically_url, a3sph_request_with_post_data, a3sph_getdata_after_tag_name, a3sph_active, a3sph_unique_fieldname, a3sph_bsp_unique_fieldvalue, a3sph_whole_data_tag_name, a3sph_save_process_name, a3sph_source_sql_type, a3s_max_record_count_to_post, a3s_dorrezo_skew, a3s_remove_spl_char_in_data from api_3Party_setting_properties_head as a3sph with(nolock) inner join api_3Party_setting as a3s with(nolock) on a3s.a3s_id=a3sph.a3sph_a3s_id where a3sph_active=1 and a3sph_visible_in_ui_screen=0 and a3sph_a3s_id=" + drSyncPostAPIList["a3s_id"].ToString();
                                DataTable dt_Get_API_Setting = SQLDT.dataTable(s_Query, ls_SQLCon, 500);
                                foreach (DataRow drPropertiesHead in dt_Get_API_Setting.Rows)
                                {
                                    // Declared outside the try so the catch can add the built
                                    // query to the error log.
                                    string selectCommand = "";
                                    try
                                    {
                                        string DORREZOSkew = "";
                                        // A failed license check throws with the text returned in
                                        // DORREZOSkew. The per-head catch logs it, and later heads
                                        // are still processed.
                                        if (!LicenseVerification.LicenseCheck3rdParty(drPropertiesHead["a3s_dorrezo_skew"].ToString(), out DORREZOSkew))
                                        {
                                            throw new Exception("LicenseCheck3rdParty :: " + DORREZOSkew);
                                        }
                                        int a3sph_a3s_id = Convert.ToInt32(drPropertiesHead["a3sph_a3s_id"].ToString());
                                        int a3sph_id = Convert.ToInt32(drPropertiesHead["a3sph_id"].ToString());
                                        string a3s_remove_spl_char_in_data = drPropertiesHead["a3s_remove_spl_char_in_data"].ToString();
                                        bool a3s_isfile_save = Convert.ToBoolean(drPropertiesHead["a3s_isfile_save"].ToString());
                                        string a3s_inbound_path = drPropertiesHead["a3s_inbound_path"].ToString();
                                        string a3s_outbound_path = drPropertiesHead["a3s_outbound_path"].ToString();
                                        string a3s_outbound_periodically_path = drPropertiesHead["a3s_outbound_periodically_path"].ToString();
                                        string a3sph_caption = drPropertiesHead["a3sph_caption"].ToString();
                                        string a3sph_url = drPropertiesHead["a3sph_url"].ToString();
                                        string a3sph_periodically_url = drPropertiesHead["a3sph_periodically_url"].ToString();
                                        string a3sph_process_type = drPropertiesHead["a3sph_process_type"].ToString();
                                        string a3sph_content_type = drPropertiesHead["a3sph_content_type"].ToString();
                                        string a3sph_description = drPropertiesHead["a3sph_description"].ToString();
                                        bool a3sph_visible_in_ui_screen = Convert.ToBoolean(drPropertiesHead["a3sph_visible_in_ui_screen"].ToString());
                                        bool a3sph_every_request_reregister = Convert.ToBoolean(drPropertiesHead["a3sph_every_request_reregister"].ToString());
                                        string a3sph_success_response_data = drPropertiesHead["a3sph_success_response_data"].ToString();
                                        string a3sph_source_viewname = drPropertiesHead["a3sph_source_viewname"].ToString();
                                        string a3sph_source_where_condition = drPropertiesHead["a3sph_source_where_condition"].ToString().Trim();
                                        string a3sph_source_timestamp_fieldname = drPropertiesHead["a3sph_source_timestamp_fieldname"].ToString();
                                        bool a3sph_save_process = Convert.ToBoolean(drPropertiesHead["a3sph_save_process"].ToString());
                                        string a3sph_save_responce_data_unique_keyname = drPropertiesHead["a3sph_save_responce_data_unique_keyname"].ToString();
                                        bool a3sph_request_rowbyrow = Convert.ToBoolean(drPropertiesHead["a3sph_request_rowbyrow"].ToString());
                                        bool a3sph_periodically_full_process = Convert.ToBoolean(drPropertiesHead["a3sph_periodically_full_process"].ToString());
                                        Int64 a3sph_last_timestamp_value = Convert.ToInt64(drPropertiesHead["a3sph_last_timestamp_value"].ToString());
                                        int a3s_max_record_count_to_post = Convert.ToInt32(drPropertiesHead["a3s_max_record_count_to_post"].ToString());
                                        string a3s_name = drPropertiesHead["a3s_name"].ToString();
                                        string a3sph_getdata_after_tag_name = drPropertiesHead["a3sph_getdata_after_tag_name"].ToString();
                                        bool a3sph_request_with_post_data = Convert.ToBoolean(drPropertiesHead["a3sph_request_with_post_data"].ToString());
                                        string a3sph_whole_data_tag_name = drPropertiesHead["a3sph_whole_data_tag_name"].ToString();
                                        string a3sph_save_process_name = drPropertiesHead["a3sph_save_process_name"].ToString();
                                        string pv_a3sph_source_sql_type = drPropertiesHead["a3sph_source_sql_type"].ToString();
                                        // The process type is compared case-insensitively after
                                        // trimming; a type other than post or get does nothing.
                                        if (a3sph_process_type.ToLower().Trim().Equals("post"))
                                        {
                                            // selectCommand is built from this result, then a
                                            // comma, the timestamp expression and a from clause,
                                            // so this result forms the start of the query text.
                                            string s_CollectionData = ThirdPartyAPISync.getFieldCollection(a3sph_a3s_id, a3sph_id);
                                            string s_local_where = "";
                                            // A head marked for periodic full processing does a
                                            // full run only when checkPeriodicallySchedule says
                                            // today is due; otherwise the flag is turned off and
                                            // the head is handled as an incremental post.
                                            if (a3sph_periodically_full_process)
                                            {
                                                if (!checkPeriodicallySchedule(a3sph_a3s_id, a3sph_id, a3s_name, a3sph_caption))
                                                {
                                                    a3sph_periodically_full_process = false;
                                                }
                                            }
                                            string _getRequestDataWithCustomValue = ThirdPartyAPISync.getRequestDataWithCustomValue(a3sph_a3s_id, a3sph_id, true);
                                            // With a base condition and an incremental run, " and
                                            // " is appended so the timestamp filter can follow;
                                            // for a full run the condition stands alone.
                                            if (a3sph_source_where_condition.Length > 0)
                                            {
                                                s_local_where = a3sph_source_where_condition;
                                                if (!a3sph_periodically_full_process)
                                                    s_local_where = s_local_where + " and ";
                                            }
                                            // Source type F turns the name into a function call
                                            // that takes the last timestamp, or 0 for a full run.
                                            // For example, fnX with last value 900 gives
                                            // "dbo.fnX(900)" on an incremental run and
                                            // "dbo.fnX(0)" on a full run. Any other type uses the
                                            // name as it stands.
                                            a3sph_source_viewname = pv_a3sph_source_sql_type.Trim().ToUpper().Equals("F") ? "dbo." + a3sph_source_viewname + "(" + (a3sph_periodically_full_process ? 0 : a3sph_last_timestamp_value) + ")" : a3sph_source_viewname;
                                            selectCommand = s_CollectionData + "," + a3sph_source_timestamp_fieldname + "+0 as timestampvalue from " + a3sph_source_viewname;
                                            // Full run: no timestamp filter, rows ordered by
                                            // timestamp, and the data is posted to the periodic
                                            // path and URL.
                                            if (a3sph_periodically_full_process)
                                            {
                                                System.Threading.ThreadStart thSPost = null;
                                                if (!s_local_where.Equals(""))
                                                {
                                                    selectCommand = selectCommand + " where " + s_local_where;
                                                }
                                                selectCommand = selectCommand + " order by (" + a3sph_source_timestamp_fieldname + "+0)";
                                                //Status Check
                                                DataRow drStatus = getStatusIn3rdPartyStatusEntry(a3sph_a3s_id, a3sph_id);
                                                if (drStatus != null)
                                                {
                                                    if (!Convert.ToBoolean(drStatus["Status"].ToString()))
                                                    {
                                                        if (thSPost == null)
                                                            thSPost = delegate
                                                        {
                                                            new ThirdPartyAPISync().PostMethodSync(drStatus, a3sph_a3s_id, a3sph_id, a3s_name, a3sph_caption, a3s_isfile_save, a3s_outbound_periodically_path, a3sph_periodically_url, selectCommand, _getRequestDataWithCustomValue, a3s_remove_spl_char_in_data, a3s_max_record_count_to_post, a3sph_periodically_full_process, a3sph_every_request_reregister, a3sph_success_response_data, a3sph_request_rowbyrow, a3sph_whole_data_tag_name, null, null, false);
                                                        };
                                                        System.Threading.Thread thdSPost = new System.Threading.Thread(thSPost);
                                                        thdSPost.Start();
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                System.Threading.ThreadStart thSPost = null;
                                                // Incremental run: for a non-function source, only
                                                // rows with a timestamp above the stored value are
                                                // taken. With base condition a=1 and last value 900,
                                                // this appends " where a=1 and (ts+0) >900 order by
                                                // (ts+0)". For a function source the filter is left
                                                // out, because the function already received the
                                                // last value.
                                                selectCommand = selectCommand + " where " + s_local_where + (pv_a3sph_source_sql_type.Trim().ToUpper().Equals("F") ? "" : "(" + a3sph_source_timestamp_fieldname + "+0) >" + a3sph_last_timestamp_value) + " order by (" + a3sph_source_timestamp_fieldname + "+0)";
                                                //Status Check
                                                DataRow drStatus = getStatusIn3rdPartyStatusEntry(a3sph_a3s_id, a3sph_id);
                                                if (drStatus != null)
                                                {
                                                    if (!Convert.ToBoolean(drStatus["Status"].ToString()))
                                                    {
                                                        if (thSPost == null)
                                                            thSPost = delegate
                                                        {
                                                            // Uses the normal outbound path and URL rather than
                                                            // the periodic ones; a3sph_periodically_full_process
                                                            // is false on this branch.
                                                            new ThirdPartyAPISync().PostMethodSync(drStatus, a3sph_a3s_id, a3sph_id, a3s_name, a3sph_caption, a3s_isfile_save, a3s_outbound_path, a3sph_url, selectCommand, _getRequestDataWithCustomValue, a3s_remove_spl_char_in_data, a3s_max_record_count_to_post, a3sph_periodically_full_process, a3sph_every_request_reregister, a3sph_success_response_data, a3sph_request_rowbyrow, a3sph_whole_data_tag_name, null, null, false);
                                                        };
                                                        System.Threading.Thread thdSPost = new System.Threading.Thread(thSPost);
                                                        thdSPost.Start();
                                                    }
                                                }
                                            }
                                        }
                                        else if (a3sph_process_type.ToLower().Trim().Equals("get"))
                                        {
                                            // Get requests are not filtered by timestamp or
                                            // schedule; GetMethodSync receives the inbound path,
                                            // the URL and the save settings.
                                            System.Threading.ThreadStart thSPost = null;
                                            //Status Check
                                            DataRow drStatus = getStatusIn3rdPartyStatusEntry(a3sph_a3s_id, a3sph_id);
                                            if (drStatus != null)
                                            {
                                                if (!Convert.ToBoolean(drStatus["Status"].ToString()))
                                                {
                                                    if (thSPost == null)
                                                        thSPost = delegate
                                                    {
                                                        new ThirdPartyAPISync().GetMethodSync(a3sph_content_type, drStatus, a3sph_a3s_id, a3sph_id, a3s_name, a3s_remove_spl_char_in_data, a3sph_caption, a3s_isfile_save, a3s_inbound_path, a3sph_url, a3sph_every_request_reregister, a3sph_save_process, a3sph_save_responce_data_unique_keyname, a3sph_getdata_after_tag_name, a3sph_save_process_name, false, false, "");
                                                    };
                                                    System.Threading.Thread thdSPost = new System.Threading.Thread(thSPost);
                                                    thdSPost.Start();
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception exp)
                                    {
                                        // Errors for one head are logged with the trace and, when
                                        // it has already been built, the select query; the loop
                                        // then moves to the next head.
                                        string exError = ExceptionTrace.Trace(exp);
                                        if (!selectCommand.Equals(""))
                                        {
                                            exError += Environment.NewLine + "Select Query :: " + selectCommand;
                                        }
                                        pvlog.Write3rdPartyAPISyncLog("3rdParty_DataSyncService", "Common", exError, "For Loop drSyncPostAPIList");
                                    }
                                }
                            }
                            catch (Exception ex1)
                            {
                                // A failure to read the heads of one setting is logged and the
                                // next setting is tried.
                                pvlog.Write3rdPartyAPISyncLog("3rdParty_DataSyncService", "Common", ExceptionTrace.Trace(ex1), "For Loop dt_API_3Party_setting");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        pvlog.Write3rdPartyAPISyncLog("3rdParty_DataSyncService", "PostProcess", ex);
                    }
                    pvlog.Write3rdPartyAPISyncInformationLog("3rdParty_DataSyncService", "PostProcess", "Post Process DataCheck End", false, true);
                }
            }
            catch (Exception ex)
            {
                pvlog.Write3rdPartyAPISyncLog("3rdParty_DataSyncService", "PostProcess", ex);
            }
            timer3rdPartyRequest.Start();
        }

        /// <summary>
        /// Stops the third-party timer and drops it; thirdrdPartyConfigCheck creates a new one on a
        /// later check when the settings allow.
        /// </summary>
        private void nullTimer3rdParty()
        {
            if (timer3rdPartyRequest != null)
            {
                timer3rdPartyRequest.Stop();
                timer3rdPartyRequest = null;
                pvlog.Write3rdPartyAPISyncInformationLog("3rdParty_DataSyncService", "Common", "timer3rdPartyRequest Timer Stoped", false, false);
                pvlog.Write3rdPartyAPISyncInformationLog("3rdParty_DataSyncService", "Common", "", false, true);
            }
        }

        /// <summary>
        /// Decides whether a periodic full run is due today for one head. It reads each active
        /// schedule of the setting together with the head's last process date, using 1900-01-01
        /// when none is recorded. It returns true at the first schedule that matches, and any
        /// exception is logged and yields false.
        /// </summary>
        private bool checkPeriodicallySchedule(int a3s_id, int a3sph_id, string a3s_name, string a3sph_caption)
        {
            bool returnStatus = false;
            try
            {
                DataTable dt_checkPeriodicallySchedule =
                        SQLDT.dataTable
                        ("select a3ps_id, a3ps_a3s_id, a3ps_process_type, a3ps_process_schedule, a3ps_active, isnull(a3ppd_id,0) as a3ppd_id, isnull(a3ppd_a3s_id,0) as a3ppd_a3s_id, isnull(a3ppd_a3sph_id,0) as a3ppd_a3sph_id, convert(varchar(10), isnull(a3ppd_last_process_date,'1900-01-01'),103) as a3ppd_last_process_date,datename(dw,isnull(a3ppd_last_process_date,'1900-01-01')) as lastprocessdayofweekname,  datename(month,isnull(a3ppd_last_process_date,'1900-01-01')) as lastprocessmonthname, day(isnull(a3ppd_last_process_date,'1900-01-01')) as lastprocessday, month(isnull(a3ppd_last_process_date,'1900-01-01')) as lastprocessmonth, year(isnull(a3ppd_last_process_date,'1900-01-01')) as lastprocessyear from api_3Party_periodically_setting as a3ps left join api_3Party_periodically_process_datetime as a3ppd on a3ppd.a3ppd_a3s_id=a3ps.a3ps_a3s_id and a3ppd.a3ppd_a3sph_id=" + a3sph_id + " where a3ps_active = 1 and a3ps_a3s_id=" + a3s_id + "", ls_SQLCon, 50);
                foreach (DataRow drKPeriodicallySchedule in dt_checkPeriodicallySchedule.Rows)
                {
                    string a3ps_process_type = drKPeriodicallySchedule["a3ps_process_type"].ToString();
                    string a3ps_process_schedule = drKPeriodicallySchedule["a3ps_process_schedule"].ToString();
                    string a3ppd_last_process_date = drKPeriodicallySchedule["lastprocessdayofweekname"].ToString();
                    
                    string a3ppd_last_process_month = drKPeriodicallySchedule["lastprocessmonthname"].ToString();
                    int lastprocessday = int.Parse(drKPeriodicallySchedule["lastprocessday"].ToString());
                    int lastprocessmonth = int.Parse(drKPeriodicallySchedule["lastprocessmonth"].ToString());
                    int lastprocessyear = int.Parse(drKPeriodicallySchedule["lastprocessyear"].ToString());
                    
                    int DaysInMonth = System.DateTime.DaysInMonth(System.DateTime.Today.Year, System.DateTime.Today.Month);
                    
                    // Year 1900 comes from the isnull default, meaning the head was never
                    // processed, so any schedule row makes it due.
                    if (lastprocessyear.Equals(1900))
                    {
                        returnStatus = true;
                    }
                    else if (a3ps_process_type.Equals("W")
                        && a3ps_process_schedule.Equals(System.DateTime.Today.DayOfWeek.ToString())
                        && !a3ppd_last_process_date.Equals(System.DateTime.Today.DayOfWeek.ToString()))
                    {
                        returnStatus = true;
                    }
                    else
                    {
                        // A monthly schedule M holds a comma list of day numbers and "Last Day".
                        // With "1,15" on the 15th and a last run on the 3rd, it is due; with a
                        // last run also on a 15th, it is not. "Last Day" matches only when today
                        // is the month's final day, such as the 30th in a 30-day month.
                        if (a3ps_process_type.Equals("M"))
                        {
                            string[] a3ps_process_schedules = a3ps_process_schedule.Split(',');
                            int day = System.DateTime.Today.Day;
                            for (int k = 0; k < a3ps_process_schedules.Length; k++)
                            {
                                if (a3ps_process_schedules[k].Trim().Length > 0)
                                {
                                    // Matched without trimming, so the entry must be exactly "Last
                                    // Day". Numeric entries may carry spaces, which int.Parse
                                    // accepts; any other text makes it throw, which ends the check
                                    // with false.
                                    if (a3ps_process_schedules[k].Equals("Last Day"))
                                    {
                                        if (DaysInMonth.Equals(day)
                                            && !lastprocessday.Equals(day))
                                        {
                                            returnStatus = true;
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        int a3ps_process_schedule_status = int.Parse(a3ps_process_schedules[k]);
                                        if (a3ps_process_schedule_status.Equals(day)
                                        && !lastprocessday.Equals(day))
                                        {
                                            returnStatus = true;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    
                    if (returnStatus)
                    {
                        break;
                    }
                   
                }
            }
            catch (Exception ex)
            {
                pvlog.Write3rdPartyAPISyncLog(a3s_name, a3sph_caption, ex);
            }
            return returnStatus;
        }
        
        /// <summary>
        /// Same lookup as getStatusInDTStatusEntry, keyed by setting id and head id: a3s_id 2 and
        /// a3sph_id 7 give the table name "T2_7". Every later call for that pair returns the same
        /// row.
        /// </summary>
        private DataRow getStatusIn3rdPartyStatusEntry(int a3s_id, int a3sph_id)
        {
            DataRow drSE = null;
            foreach (DataTable dt in ldt3rdPartyStatusEntry)
            {
                if (dt.TableName.Equals("T" + a3s_id.ToString() + "_" + a3sph_id))
                {
                    if (dt.Rows.Count.Equals(0))
                    {
                        DataRow dr = dt.NewRow();
                        dr["a3s_id"] = a3s_id;
                        dr["a3sph_id"] = a3sph_id;
                        dr["Status"] = false;
                        dt.Rows.Add(dr);
                        drSE = dr;
                    }
                    else
                    {
                        drSE = dt.Rows[0];
                    }
                    break;
                }
            }
            if (drSE == null)
            {
                //No Found
                DataTable dt = new DataTable();
                dt.Columns.Add("a3s_id", typeof(Int64));
                dt.Columns.Add("a3sph_id", typeof(Int64));
                dt.Columns.Add("Status", typeof(bool));
                DataRow dr = dt.NewRow();
                dr["a3s_id"] = a3s_id;
                dr["a3sph_id"] = a3sph_id;
                dr["Status"] = false;
                dt.Rows.Add(dr);
                dt.TableName = "T" + a3s_id.ToString() + "_" + a3sph_id;
                ldt3rdPartyStatusEntry.Add(dt);
                drSE = dr;
            }
            return drSE;
        }

    }
}
