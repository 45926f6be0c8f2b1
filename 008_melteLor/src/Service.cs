/*
 * Runs as the melteLor Windows service. OnStart reads the INI settings, and baseSetting then
 * either stops the service on client or web-host installs or creates the timers and the TCP
 * listener. The license and normal-backup handlers turn their own timer off on entry and back on
 * when they finish. The auto-backup handler instead hands its timer to a worker thread. The
 * normal-backup handler asks ServerIISRequest for a backup and then recomputes its own interval
 * from the stored settings; the license handler updates remotely, with local updates as fallback.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Json;
using System.ServiceProcess;
using System.Threading;
using System.Timers;
using Calleria.Activation;
using Calleria.Tools.Common;
using ObsaRen;
using GarreDor.Common;

namespace melteLor
{
	public class Service : ServiceBase
	{
		private System.Timers.Timer pv_AutoBackupCheckTimer;

		private System.Timers.Timer pv_NormalBackupTakenCheckTimer;

		private System.Timers.Timer pv_AlertSchedulerCheckTimer;

		private System.Timers.Timer pv_LicenseUpdateCheckTimer;

		private TCPConnect pv_TCPConnect;

		private Log pv_Log;

		private common pv_Common;

		/// <summary>
		/// Created on first use by addSchedulerProcessed and kept in memory for the life of the
		/// service.
		/// </summary>
		private DataTable schedulerProcessed;

		private IContainer components;

		public Service()
		{
			this.pv_AutoBackupCheckTimer = null;
			this.pv_NormalBackupTakenCheckTimer = null;
			this.pv_AlertSchedulerCheckTimer = null;
			this.pv_LicenseUpdateCheckTimer = null;
			this.pv_Log = new Log();
			this.pv_Common = new common();
			this.schedulerProcessed = null;
			this.InitializeComponent();
		}

		/// <summary>
		/// Called from OnStart. A non-server system, or an install whose WebHostServer setting is
		/// "1", logs an error and stops the service. Otherwise each timer is created only when its
		/// field is null, each in its own try, so one failure does not block the others.
		/// </summary>
		private void baseSetting()
		{
			try
			{
				if (!GlobalVariables.IsServer)
				{
					this.pv_Log.WriteErrorLog(new Exception("MelteLor Service Stopped. Due to client system not support. log write from baseSetting"));
					base.Stop();
				}
				else if (SetupConfigIni.read("WebHostServer", "InstallSettings").Equals("1"))
				{
					this.pv_Log.WriteErrorLog(new Exception("MelteLor Service Stopped. Due to host server not support. log write from baseSetting"));
					base.Stop();
				}
				else
				{
					try
					{
						if (this.pv_AutoBackupCheckTimer == null)
						{
							this.pv_AutoBackupCheckTimer = new System.Timers.Timer();
							this.pv_AutoBackupCheckTimer.AutoReset = true;
							// Removing the handler before adding it leaves exactly one
							// subscription.
							this.pv_AutoBackupCheckTimer.Elapsed -= new ElapsedEventHandler(this.pv_AutoBackupCheckTimer_Tick);
							this.pv_AutoBackupCheckTimer.Elapsed += new ElapsedEventHandler(this.pv_AutoBackupCheckTimer_Tick);
							// Auto backup is checked every 30 seconds.
							this.pv_AutoBackupCheckTimer.Interval = 30000;
							this.pv_AutoBackupCheckTimer.Enabled = true;
						}
					}
					catch (Exception exception)
					{
						this.pv_Log.WriteErrorLog(exception);
					}
					try
					{
						if (this.pv_AlertSchedulerCheckTimer == null)
						{
							this.pv_AlertSchedulerCheckTimer = new System.Timers.Timer();
							this.pv_AlertSchedulerCheckTimer.AutoReset = true;
							this.pv_AlertSchedulerCheckTimer.Interval = 30000;
							this.pv_AlertSchedulerCheckTimer.Elapsed -= new ElapsedEventHandler(this.pv_AlertSchedulerCheckTimer_Tick);
							this.pv_AlertSchedulerCheckTimer.Elapsed += new ElapsedEventHandler(this.pv_AlertSchedulerCheckTimer_Tick);
							this.pv_AlertSchedulerCheckTimer.Enabled = true;
						}
					}
					catch (Exception exception2)
					{
						this.pv_Log.WriteErrorLog(exception2);
					}
					try
					{
						if (this.pv_NormalBackupTakenCheckTimer == null)
						{
							this.pv_NormalBackupTakenCheckTimer = new System.Timers.Timer();
							this.pv_NormalBackupTakenCheckTimer.AutoReset = true;
							this.pv_NormalBackupTakenCheckTimer.Elapsed -= new ElapsedEventHandler(this.pv_NormalBackupTakenCheckTimer_Tick);
							this.pv_NormalBackupTakenCheckTimer.Elapsed += new ElapsedEventHandler(this.pv_NormalBackupTakenCheckTimer_Tick);
							// 1800000 ms is 30 minutes; after each run the tick replaces this with
							// the interval taken from the backup settings.
							this.pv_NormalBackupTakenCheckTimer.Interval = 1800000;
							this.pv_NormalBackupTakenCheckTimer.Enabled = true;
							// Runs one request immediately on its own thread instead of waiting the 30-minute
							// interval; the tick disables and re-enables the timer itself.
							Thread firstRequest = new Thread(new ThreadStart(() => { try { this.pv_NormalBackupTakenCheckTimer_Tick(this.pv_NormalBackupTakenCheckTimer, null); } catch (Exception exception) { this.pv_Log.WriteErrorLog(exception); } }));
							firstRequest.IsBackground = true;
							firstRequest.Start();
						}
					}
					catch (Exception exception4)
					{
						this.pv_Log.WriteErrorLog(exception4);
					}
					try
					{
						if (this.pv_LicenseUpdateCheckTimer == null)
						{
							this.pv_LicenseUpdateCheckTimer = new System.Timers.Timer();
							this.pv_LicenseUpdateCheckTimer.AutoReset = true;
							this.pv_LicenseUpdateCheckTimer.Elapsed -= new ElapsedEventHandler(this.pv_LicenseUpdateCheckTimer_Tick);
							this.pv_LicenseUpdateCheckTimer.Elapsed += new ElapsedEventHandler(this.pv_LicenseUpdateCheckTimer_Tick);
							// Called directly once, so a license update runs during start-up
							// before the 30-second interval is set and the timer is enabled.
							this.pv_LicenseUpdateCheckTimer_Tick(this.pv_LicenseUpdateCheckTimer, null);
							this.pv_LicenseUpdateCheckTimer.Interval = 30000;
							this.pv_LicenseUpdateCheckTimer.Enabled = true;
						}
					}
					catch (Exception exception6)
					{
						Exception exception7 = exception6;
						this.pv_Log.WriteErrorLog(exception7);
					}
					try
					{
						// The listener for client requests on port 6272.
						if (this.pv_TCPConnect == null)
						{
							this.pv_TCPConnect = new TCPConnect(new databaseConSetting(), new currentRequestBackupData(), new BackupDatabaseSetting());
						}
					}
					catch (Exception exception10)
					{
						this.pv_Log.WriteErrorLog(exception10);
					}
				}
			}
			catch (Exception exception8)
			{
				this.pv_Log.WriteErrorLog(exception8);
			}
		}

		/// <summary>
		/// Returns true only the first time a given id and time are recorded for today's date,
		/// adding a row. A repeat or any exception returns false. Rows from earlier days stay in
		/// the table but no longer match the filter.
		/// </summary>
		private bool addSchedulerProcessed(string schedulerId, string schedulerProcessTime)
		{
			bool flag;
			try
			{
				if (this.schedulerProcessed == null)
				{
					this.schedulerProcessed = new DataTable();
					this.schedulerProcessed.Columns.Add("SchedulerId", typeof(string));
					this.schedulerProcessed.Columns.Add("SchedulerProcessTime", typeof(string));
					this.schedulerProcessed.Columns.Add("SchedulerProcessDate", typeof(DateTime));
				}
				DataRow[] dataRowArray = this.schedulerProcessed.Select(string.Concat(new object[] { "SchedulerId='", schedulerId, "' and SchedulerProcessTime='", schedulerProcessTime, "' and SchedulerProcessDate='", DateTime.Today, "'" }));
				if (dataRowArray.Length.Equals(0))
				{
					DataRow dataRow = this.schedulerProcessed.NewRow();
					dataRow["SchedulerId"] = schedulerId;
					dataRow["SchedulerProcessTime"] = schedulerProcessTime;
					dataRow["SchedulerProcessDate"] = DateTime.Today;
					this.schedulerProcessed.Rows.Add(dataRow);
					flag = true;
				}
				else
				{
					flag = false;
				}
			}
			catch (Exception)
			{
				flag = false;
			}
			return flag;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new Container();
			this.ServiceName = "melteLor";
		}

		/// <summary>
		/// The INI is read before baseSetting, which relies on GlobalVariables such as IsServer.
		/// Clearing the three timer fields makes baseSetting build new ones; the auto-backup field
		/// is not cleared, so an existing instance is kept.
		/// </summary>
		protected override void OnStart(string[] args)
		{
			try
			{
				GlobalVariables.ReadINI();
				this.pv_Log.WriteInformationLog("melteLor started");
				this.pv_AlertSchedulerCheckTimer = null;
				this.pv_LicenseUpdateCheckTimer = null;
				this.pv_NormalBackupTakenCheckTimer = null;
				this.baseSetting();
				base.OnStart(args);
			}
			catch (Exception exception)
			{
				this.pv_Log.WriteErrorLog(exception);
			}
		}

		/// <summary>
		/// Stops every timer and the TCP server. It clears the three timer fields that OnStart also
		/// clears, and leaves the auto-backup field set.
		/// </summary>
		protected override void OnStop()
		{
			try
			{
				if (this.pv_AlertSchedulerCheckTimer != null)
				{
					this.pv_AlertSchedulerCheckTimer.Stop();
					this.pv_AlertSchedulerCheckTimer.Enabled = false;
				}
				if (this.pv_AutoBackupCheckTimer != null)
				{
					this.pv_AutoBackupCheckTimer.Stop();
					this.pv_AutoBackupCheckTimer.Enabled = false;
				}
				if (this.pv_LicenseUpdateCheckTimer != null)
				{
					this.pv_LicenseUpdateCheckTimer.Stop();
					this.pv_LicenseUpdateCheckTimer.Enabled = false;
				}
				if (this.pv_NormalBackupTakenCheckTimer != null)
				{
					this.pv_NormalBackupTakenCheckTimer.Stop();
					this.pv_NormalBackupTakenCheckTimer.Enabled = false;
				}
				if (this.pv_TCPConnect != null)
				{
					this.pv_TCPConnect.tcpServerStop();
					this.pv_TCPConnect = null;
				}
				this.pv_AlertSchedulerCheckTimer = null;
				this.pv_LicenseUpdateCheckTimer = null;
				this.pv_NormalBackupTakenCheckTimer = null;
				this.pv_Log.WriteInformationLog("melteLor stopped");
				base.OnStop();
			}
			catch (Exception exception)
			{
				this.pv_Log.WriteErrorLog(exception);
			}
		}

		/// <summary>
		/// Handler for the alert scheduler timer; its body holds no statements, so these ticks do
		/// nothing.
		/// </summary>
		private void pv_AlertSchedulerCheckTimer_Tick(object sender, ElapsedEventArgs e)
		{
		}

		/// <summary>
		/// Disables the timer, then proceeds only when WebHostServer is not "1" and checkDBLock
		/// reports no DBMaintainOpen lock (empty string). In that case a thread runs
		/// checkAutoBackupProcess and the timer is handed over off. A reported lock or a thrown
		/// exception re-enables the timer here, while a WebHostServer value of "1" leaves it off.
		/// </summary>
		private void pv_AutoBackupCheckTimer_Tick(object sender, ElapsedEventArgs e)
		{
			ThreadStart threadStart = null;
			this.pv_AutoBackupCheckTimer.Enabled = false;
			try
			{
				if (!SetupConfigIni.read("WebHostServer", "InstallSettings").Equals("1"))
				{
					try
					{
						string dBLockInformation = SQLDB.checkDBLock(GlobalVariables.ServerName, GlobalVariables.SqlInstanceName, GlobalVariables.SqlPort, GlobalVariables.SqlUserId, GlobalVariables.SqlPassword, "DBMaintainOpen");
						if (dBLockInformation.Equals(""))
						{
							try
							{
								if (threadStart == null)
								{
									threadStart = new ThreadStart(() => (new AutoBackupProcess()).checkAutoBackupProcess(this.pv_AutoBackupCheckTimer));
								}
								ThreadStart threadStart1 = threadStart;
								(new Thread(threadStart1)).Start();
							}
							catch (Exception exception1)
							{
								this.pv_AutoBackupCheckTimer.Enabled = true;
								this.pv_Log.WriteErrorLog(exception1);
							}
						}
						else
						{
							this.pv_AutoBackupCheckTimer.Enabled = true;
						}
					}
					catch (Exception)
					{
						this.pv_AutoBackupCheckTimer.Enabled = true;
					}
				}
			}
			catch (Exception)
			{
				this.pv_AutoBackupCheckTimer.Enabled = true;
			}
		}

		/// <summary>
		/// Tries ServerIISRequest.LicenseUpdate first. Only if that throws are License.Update,
		/// woLicense.Update and GST validation run, each in its own try, so woLicense.Update can
		/// run twice on that path. PostToCRMServer.Post starts on a new thread on every server
		/// tick, and the timer is re-enabled last.
		/// </summary>
		private void pv_LicenseUpdateCheckTimer_Tick(object sender, ElapsedEventArgs e)
		{
			this.pv_LicenseUpdateCheckTimer.Enabled = false;
			if (GlobalVariables.IsServer)
			{
				bool flag = true;
				try
				{
					(new ServerIISRequest()).LicenseUpdate();
				}
				catch (Exception exception)
				{
					Exception exception1 = exception;
					flag = false;
					this.pv_Log.WriteErrorLog(exception1);
				}
				if (!flag)
				{
					try
					{
						Calleria.Activation.License.Update(GlobalVariables.IsServer, GlobalVariables.SqlConnectionString);
						woLicense.Update();
					}
					catch (Exception exception2)
					{
						Exception exception3 = exception2;
						this.pv_Log.WriteErrorLog(exception3);
					}
					try
					{
						woLicense.Update();
					}
					catch (Exception exception4)
					{
						Exception exception5 = exception4;
						this.pv_Log.WriteErrorLog(exception5);
					}
					try
					{
						LicenseVerification.ValidateGSTNumber();
					}
					catch (Exception exception6)
					{
						Exception exception7 = exception6;
						this.pv_Log.WriteErrorLog(exception7);
					}
				}
				try
				{
					Thread thread = new Thread(new ThreadStart(() => PostToCRMServer.Post()));
					thread.Start();
				}
				catch (Exception exception8)
				{
					Exception exception9 = exception8;
					this.pv_Log.WriteErrorLog(exception9);
				}
			}
			this.pv_LicenseUpdateCheckTimer.Enabled = true;
		}

		/// <summary>
		/// Requests a backup and logs the start and completion; a failure with the receive-closed
		/// connection message is not logged. It then reloads this system's server settings row,
		/// inserting a default row when none exists, and recomputes the interval.
		/// </summary>
		private void pv_NormalBackupTakenCheckTimer_Tick(object sender, ElapsedEventArgs e)
		{
			this.pv_NormalBackupTakenCheckTimer.Enabled = false;
			try
			{
				this.pv_Log.WriteBackupTakenInformationLog("Backup Taken Request Start :");
				(new ServerIISRequest()).TakeBackup();
				this.pv_Log.WriteBackupTakenInformationLog("Backup Taken Request Completed :");
			}
			catch (Exception exception1)
			{
				if (!exception1.Message.Equals("The underlying connection was closed: An unexpected error occurred on a receive."))
				{
					this.pv_Log.WriteBackupTakenInformationLog("Backup Taken Request Error Please Check In BackupTakenErrorLog File");
					this.pv_Log.WriteBackupTakenErrorLog(exception1.Message);
				}
			}
			try
			{
				DataView databaseBackupSetting = (new databaseConSetting()).getDatabaseBackupSetting(true);
				if (databaseBackupSetting != null)
				{
					DataView dataView = databaseBackupSetting;
					object obj = NewVersionSystemID.get();
					dataView.RowFilter = string.Concat(new object[] { "Bs_isServer=1 and bs_system_id='", obj, "'" });
					// With no row for this system id, one is inserted and the settings are
					// reloaded with the same filter.
					if (databaseBackupSetting.Count.Equals(0))
					{
						(new databaseConSetting()).insertDatabaseBackupSetting(NewVersionSystemID.get());
						databaseBackupSetting = (new databaseConSetting()).getDatabaseBackupSetting(true);
						DataView dataView1 = databaseBackupSetting;
						object obj1 = NewVersionSystemID.get();
						dataView1.RowFilter = string.Concat(new object[] { "Bs_isServer=1 and bs_system_id='", obj1, "'" });
					}
					if (databaseBackupSetting.Count > 0)
					{
						// 30 minutes is used when the setting is 0 or negative.
						double num = 1800000;
						double num1 = Convert.ToDouble(databaseBackupSetting[0]["bs_system_wise_backup_interval"]);
						// Values of 1 or more are hours: 2 gives 60000 × 120 = 7,200,000 ms, and
						// 1.5 gives 5,400,000 ms (90 minutes). Values between 0 and 1 use the two
						// digits after the point as minutes, so 0.5 gives 50 minutes, or 3,000,000
						// ms.
						if (num1 > 0)
						{
							if (num1 >= 1)
							{
								num = 60000 * (num1 * 60);
							}
							else
							{
								int num2 = 100;
								int num3 = (int)((num1 - (int)num1) * num2);
								num = 60000 * num3;
							}
						}
						if (!this.pv_NormalBackupTakenCheckTimer.Interval.Equals(num))
						{
							this.pv_NormalBackupTakenCheckTimer.Interval = num;
						}
					}
				}
				// Re-enabled here and in the catch below, so a failure while reading settings does
				// not stop later requests.
				this.pv_NormalBackupTakenCheckTimer.Enabled = true;
			}
			catch (Exception exception3)
			{
				this.pv_Log.WriteBackupTakenErrorLog(exception3.Message);
				this.pv_NormalBackupTakenCheckTimer.Enabled = true;
			}
		}
	}
}
