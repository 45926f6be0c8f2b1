/*
 * Takes a SQL Server backup of each database in the configured list through SMO. Each database
 * gets one .bak file in a folder named after the weekday. The folder's .bak files are then packed
 * into one archive, and the .bak files are removed once the archive exists. TakeBackup drives the
 * run and holds a DataBaseLock while it works. The two deleteBackupFile overloads and
 * getBackupFileTotalSize rebuild the same file names from the database list and the SQL version.
 * TakeBackup starts the timer it is given again on every way out, so the caller can keep that
 * timer stopped while a backup runs.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Timers;
using Calleria.Tools.Common;

namespace melteLor
{
	public class AutoBackup
	{
		/// <summary>
		/// Records caught exceptions for the methods below; deleteBackupFile(string) catches
		/// without logging.
		/// </summary>
		private Log log;

		public AutoBackup()
		{
			this.log = new Log();
		}

		/// <summary>
		/// Clears one target path before a new backup is written. Returns true when the file is
		/// absent or was deleted, and false on any exception, which TakeBackup treats as the end of
		/// the run.
		/// </summary>
		private bool deleteBackupFile(string deleteFileName)
		{
			bool flag;
			try
			{
				if (File.Exists(deleteFileName))
				{
					File.Delete(deleteFileName);
				}
				flag = true;
			}
			catch
			{
				flag = false;
			}
			return flag;
		}

		/// <summary>
		/// Removes the .bak file of every listed database after zipping. Each name is rebuilt the
		/// way TakeBackup builds it, as Full_&lt;name&gt;_&lt;version&gt; or
		/// Incremental_&lt;n&gt;_&lt;name&gt;_&lt;version&gt;, e.g.
		/// Incremental_3_&lt;name&gt;_&lt;version&gt;. It logs and returns false if reading the
		/// list or a delete throws.
		/// </summary>
		private bool deleteBackupFile(bool backupFileNameWithDate, int incrementalCount, int SQLVersion, string backupPath, bool autoBackupIncremental)
		{
			bool deleted;
			try
			{
				DataView databaseList = (new databaseConSetting()).getDatabaseList();
				string backupFileName = "";
				for (int i = 0; i < databaseList.Count; i++)
				{
					backupFileName = string.Concat(databaseList[i]["bsdnl_dbname"].ToString(), "_", SQLVersion);
					backupFileName = (!autoBackupIncremental ? string.Concat("Full_", backupFileName) : string.Concat(new object[] { "Incremental_", incrementalCount, "_", backupFileName }));
					// Day, month and year are joined with no separator. This suffix must be built
					// the same way here, in TakeBackup and in getBackupFileTotalSize, or the file
					// is not found.
					if (backupFileNameWithDate)
					{
						object day = DateTime.Now.Day;
						object month = DateTime.Now.Month;
						DateTime now = DateTime.Now;
						backupFileName = string.Concat(new object[] { backupFileName, "_", day, month, now.Year });
					}
					if (File.Exists(string.Concat(backupPath, "\\", backupFileName, ".bak")))
					{
						File.Delete(string.Concat(backupPath, "\\", backupFileName, ".bak"));
					}
				}
				deleted = true;
			}
			catch (Exception exception)
			{
				this.log.WriteErrorLog(exception);
				deleted = false;
			}
			return deleted;
		}

		/// <summary>
		/// Sums the sizes of the .bak files for all listed databases and returns the total in KB,
		/// or 0 after logging if anything throws. The pattern Incremental_*_ matches every
		/// incremental number, so all incremental files of a database are counted, not only the
		/// newest.
		/// </summary>
		private double getBackupFileTotalSize(bool backupFileNameWithDate, int SQLVersion, string backupPath)
		{
			double length;
			try
			{
				DataView databaseList = (new databaseConSetting()).getDatabaseList();
				string backupFileName = "";
				double totalSize = 0;
				for (int i = 0; i < databaseList.Count; i++)
				{
					// The "Full_" or "Incremental_" prefix is matched below, as TakeBackup writes it.
					backupFileName = string.Concat(databaseList[i]["bsdnl_dbname"].ToString(), "_", SQLVersion);
					if (backupFileNameWithDate)
					{
						object day = DateTime.Now.Day;
						object month = DateTime.Now.Month;
						DateTime now = DateTime.Now;
						backupFileName = string.Concat(new object[] { backupFileName, "_", day, month, now.Year });
					}
					foreach (string prefix in new string[] { "Full_", "Incremental_*_" })
					{
						foreach (string file in Directory.GetFiles(backupPath, string.Concat(prefix, backupFileName, ".bak")))
						{
							FileInfo fileInfo = new FileInfo(file);
							totalSize = totalSize + fileInfo.Length;
						}
					}
				}
				// totalSize is a double, so the division keeps fractions: 1,536 bytes gives 1.5.
				length = totalSize / 1024;
			}
			catch (Exception exception)
			{
				this.log.WriteErrorLog(exception);
				length = 0;
			}
			return length;
		}

		/// <summary>
		/// Backs up each listed database, then archives and cleans up if the drive looks large
		/// enough. Exceptions are logged rather than thrown. The lock is released and the timer
		/// started again on both the normal and the early-return path.
		/// </summary>
		public void TakeBackup(System.Timers.Timer arg_AutoBackupTimer, bool autoBackupIncremental)
		{
			short status = 0;
			DataBaseLock dataBaseLock = null;
			try
			{
				databaseConSetting _databaseConSetting = new databaseConSetting();
				string currentSystemName = (new common()).getCurrentSystemName();
				// Fixed to false here, so the date-suffix branch below never runs in this method
				// and file names carry no date.
				bool backupFileNameWithDate = false;
				DataView databaseBackupSetting = _databaseConSetting.getDatabaseBackupSetting(false);
				databaseBackupSetting.RowFilter = "Bs_isServer=1";
				string backupFolder = string.Concat(_databaseConSetting.installationPath, "\\Autobackup\\");
				// The default folder is installationPath\Autobackup\<weekday>, e.g.
				// …\Autobackup\Monday, so runs on the same weekday share one folder.
				backupFolder = string.Concat(backupFolder, DateTime.Now.DayOfWeek);
				int version = SQLDB.Version(_databaseConSetting.databaseServer, "master", _databaseConSetting.password, _databaseConSetting.userName);
				// A non-blank bs_autobackup_location in the first server row replaces the default
				// root; the weekday subfolder is still appended.
				if (databaseBackupSetting.Count > 0 && !databaseBackupSetting[0]["bs_autobackup_location"].ToString().Trim().Equals(""))
				{
					backupFolder = databaseBackupSetting[0]["bs_autobackup_location"].ToString();
					backupFolder = string.Concat(backupFolder, "\\", DateTime.Now.DayOfWeek);
				}
				if (!Directory.Exists(backupFolder))
				{
					Directory.CreateDirectory(backupFolder);
				}
				DataView databaseList = _databaseConSetting.getDatabaseList();
				string backupFileName = "";
				int incrementalCount = 0;
				Random random = new Random();
				// The lock name gets a random suffix from 5 to 99, because Random.Next excludes
				// its upper bound. The status returned by start must be handed back to stop.
				dataBaseLock = new DataBaseLock(_databaseConSetting.databaseServer, _databaseConSetting.userName, _databaseConSetting.password, string.Concat("VSTBAKUP", random.Next(5, 100)));
				status = dataBaseLock.start();
				for (int i = 0; i < databaseList.Count; i++)
				{
					string databaseName = databaseList[i]["bsdnl_dbname"].ToString();
					backupFileName = string.Concat(databaseName, "_", version.ToString());
					if (autoBackupIncremental)
					{
						DirectoryInfo directoryInfo = new DirectoryInfo(backupFolder);
						// Sorting leaves the count unchanged; only the number of existing
						// incremental archives matters. With two Incremental_*.zip files present,
						// incrementalCount is 3.
						FileInfo[] array = directoryInfo.GetFiles("Incremental_*.zip").OrderByDescending<FileInfo, DateTime>((FileInfo p) => p.LastWriteTime).ToArray<FileInfo>();
						incrementalCount = array.Length + 1;
						backupFileName = string.Concat(new object[] { "Incremental_", incrementalCount, "_", backupFileName });
					}
					else
					{
						backupFileName = string.Concat("Full_", backupFileName);
					}
					if (backupFileNameWithDate)
					{
						object day = DateTime.Now.Day;
						object month = DateTime.Now.Month;
						DateTime now = DateTime.Now;
						backupFileName = string.Concat(new object[] { backupFileName, "_", day, month, now.Year });
					}
					Microsoft.SqlServer.Management.Smo.Backup backup = new Microsoft.SqlServer.Management.Smo.Backup()
					{
						Action = Microsoft.SqlServer.Management.Smo.BackupActionType.Database,
						BackupSetDescription = string.Concat("BackUp of:", databaseName, "on", DateTime.Now.ToShortDateString())
					};
					if (autoBackupIncremental)
					{
						backup.BackupSetName = "IncrementalBackUp";
					}
					else
					{
						backup.BackupSetName = "FullBackUp";
					}
					backup.Database = databaseName;
					// If the old .bak cannot be removed, the run ends here. The lock is released
					// and the timer restarted before returning, because this return skips the code
					// after the try.
					if (!this.deleteBackupFile(string.Concat(backupFolder, "\\", backupFileName, ".bak")))
					{
						dataBaseLock.stop(status);
						arg_AutoBackupTimer.Start();
						return;
					}
					Microsoft.SqlServer.Management.Smo.BackupDeviceItem backupDeviceItem = new Microsoft.SqlServer.Management.Smo.BackupDeviceItem(string.Concat(backupFolder, "\\", backupFileName, ".bak"), Microsoft.SqlServer.Management.Smo.DeviceType.File);
					Microsoft.SqlServer.Management.Common.ServerConnection serverConnection = new Microsoft.SqlServer.Management.Common.ServerConnection(_databaseConSetting.databaseServer, _databaseConSetting.userName, _databaseConSetting.password);
					Microsoft.SqlServer.Management.Smo.Server server = new Microsoft.SqlServer.Management.Smo.Server(serverConnection);
					// Lets each SMO statement run for up to 3600 seconds (one hour).
					server.ConnectionContext.StatementTimeout = 3600;
					Microsoft.SqlServer.Management.Smo.Database item = server.Databases[databaseName];
					// Initialize overwrites backup sets already on the device instead of
					// appending. Checksum has pages verified as they are read, and
					// ContinueAfterError keeps the backup going after checksum errors.
					backup.Initialize = true;
					backup.Checksum = true;
					backup.ContinueAfterError = true;
					backup.Devices.Add(backupDeviceItem);
					// SMO's Incremental flag requests a differential backup, holding the changes
					// since the database's last full backup.
					if (autoBackupIncremental)
					{
						backup.Incremental = true;
					}
					else
					{
						backup.Incremental = false;
					}
					backup.ExpirationDate = DateTime.Now.AddDays(3);
					backup.LogTruncation = Microsoft.SqlServer.Management.Smo.BackupTruncateLogType.TruncateOnly;
					backup.FormatMedia = false;
					backup.SqlBackup(server);
					backup.Devices.Remove(backupDeviceItem);
				}
				databaseList.Dispose();
				// backupFileName holds the last database's name, so this block is skipped only when the list
				// was empty.
				if (!backupFileName.Trim().Equals(""))
				{
					double backupSize = this.getBackupFileTotalSize(backupFileNameWithDate, version, backupFolder);
					double totalDriveSize = (new common()).getTotalDriveSize(sizeRetrunType.isKB, Path.GetPathRoot(backupFolder).ToString());
					// Example: 400 KB of .bak files gives 100 KB of headroom and 500 KB needed.
					// The archive is made only if that is below the KB figure getTotalDriveSize
					// returns for the folder's drive root.
					double headroom = backupSize / 4;
					double neededSize = backupSize + headroom;
					if (neededSize < totalDriveSize)
					{
						// Hands sevenZip.zip the installationPath\Zip path, the archive path, the
						// folder and the *.bak pattern. The archive is named after the last
						// database processed, and the .bak files are deleted only if that archive
						// exists afterwards.
						sevenZip.zip(string.Concat(_databaseConSetting.installationPath, "\\Zip"), string.Concat(backupFolder, "\\", backupFileName, ".zip"), backupFolder, "*.bak", false);
						if (File.Exists(string.Concat(backupFolder, "\\", backupFileName, ".zip")))
						{
							this.deleteBackupFile(backupFileNameWithDate, incrementalCount, version, backupFolder, autoBackupIncremental);
						}
					}
					else
					{
						this.log.WriteInformationLog("No disk space unable to file zip. Next time unable to take backup database. Please update to System Administrator");
					}
				}
			}
			catch (Exception exception)
			{
				this.log.WriteErrorLog(exception);
			}
			// Reached after success or a caught exception; dataBaseLock is null only if the
			// failure came before it was created.
			if (dataBaseLock != null)
			{
				dataBaseLock.stop(status);
			}
			arg_AutoBackupTimer.Start();
		}
	}
}
