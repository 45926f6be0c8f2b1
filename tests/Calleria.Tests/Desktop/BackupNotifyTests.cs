/*
 * Runs Calleria.BackupNotify.exe from a desktop install folder in two ways. Given key~pass~folder,
 * it backs up immediately. Given no argument, it acts as the notifier that downloads the server's
 * backup and records the download.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Calleria.Activation;
using Calleria.Tests.Services;
using Calleria.Tests.Support;
using GarreDor.Common;
using ObsaRen;
using Xunit;

namespace Calleria.Tests.Desktop
{
    [Collection("GlobalVariables")]
    public class BackupNotifyTests
    {
        // "key~pass~folder" backs the product's database up into the folder; a wrong key is refused.
        [Fact]
        public void TheArgumentBackupNeedsTheRightKeys()
        {
            string folder = DesktopInstall.Folder(true);
            string target = ServicesInstall.TempFolder("argbackup");
            string output;
            // A random GUID as the key, with the right pass, must give a non-zero exit and leave
            // the folder empty.
            Assert.NotEqual(0, DesktopInstall.Run(folder, "Calleria.BackupNotify.exe", Guid.NewGuid() + "~" + ServerURLKeys.Keys.Item2 + "~" + target, out output));
            Assert.Contains("Failed Key Validation", output);
            Assert.Empty(Directory.GetFiles(target));
            // The right key and pass produce exactly one calleria_*.bak file.
            Assert.Equal(0, DesktopInstall.Run(folder, "Calleria.BackupNotify.exe", ServerURLKeys.Keys.Item1 + "~" + ServerURLKeys.Keys.Item2 + "~" + target, out output));
            Assert.Single(Directory.GetFiles(target, "calleria_*.bak"));
        }

        // The notifier registers the system, downloads the backup the server's web service offers
        // and records the download in database_backup_system_registry.
        [Fact]
        public void TheNotifierDownloadsTheServersBackupAndRecordsIt()
        {
            string folder = DesktopInstall.Folder(false);
            // The static install path serves the in-process calls below. The outer finally resets
            // it for the other tests in the collection.
            GlobalVariables.mServerArgumentInstallationPath = folder;
            string log = "", location = "";
            try
            {
                // The server takes a backup first, so the notifier has one to download.
                new ServerIISRequest().TakeBackup();
                using (Process p = DesktopInstall.Start(folder, "Calleria.BackupNotify.exe", null))
                {
                    try
                    {
                        // Polls this machine's registry row every 500 ms, up to 120 times (about
                        // 60 seconds), until its log starts with Download completed. Concatenating
                        // with "" turns a DBNull cell into an empty string.
                        for (int i = 0; i < 120 && !log.StartsWith("Download completed"); i++)
                        {
                            Thread.Sleep(500);
                            DataTable dt = SqlStandIn.Query("select dbsr_backup_download_log, dbsr_backup_download_location from database_backup_system_registry where dbsr_system_id=@p0", "calleria", NewVersionSystemID.get());
                            if (dt.Rows.Count > 0) { log = "" + dt.Rows[0][0]; location = "" + dt.Rows[0][1]; }
                        }
                    }
                    finally { p.Kill(); }
                }
            }
            finally { GlobalVariables.mServerArgumentInstallationPath = ""; }
            Assert.StartsWith("Download completed and saved.", log);
            Assert.True(File.Exists(location));
        }
    }
}
