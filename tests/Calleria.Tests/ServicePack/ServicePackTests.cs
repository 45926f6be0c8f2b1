using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Calleria.Activation;
using Calleria.ServicePack;
using Calleria.Tests.Support;
using Calleria.Tools.Common;
using CalleriaSoft.Common;
using GarreDor.Common;
using Xunit;

namespace Calleria.Tests.ServicePack
{
    [Collection("GlobalVariables")]
    public class ServicePackTests
    {
        const string MessageBoxShown = "ENTER: System.Windows.Forms.MessageBox:Show";
        const string Exit = "(until it ends)";

        // A mode the program does not know.
        [Fact]
        public void UnknownModeShowsInvalidArgumentValue()
        {
            using (TryInstall i = new TryInstall())
                Assert.Contains("Invalid Argument Value", i.Run(MessageBoxShown, "restore"));
        }

        // mServer stops on a missing path; with a real one the form opens and starts its checks there.
        [Fact]
        public void MServerStopsOnAMissingPathAndOpensTheFormOnARealOne()
        {
            using (TryInstall i = new TryInstall())
            {
                Assert.Contains("mServer Path Is /no/such/folder.", i.Run(MessageBoxShown, "mServer", "/no/such/folder"));
                Assert.Contains("Registration checking process", i.Run(MessageBoxShown, "mServer", i.Folder));
            }
        }

        // silentsp reaches the licence check: the registration is another system's, so the licence must be
        // surrendered, and the CRM stand-in refuses the surrender.
        [Fact]
        public void SilentspStopsAtTheLicenceSurrenderTheCrmRefuses()
        {
            using (TryInstall i = new TryInstall())
            {
                SqlStandIn.Execute("update registration_master set rm_data = @p0", TryInstall.Database, CryptoEngineForLicense.Encrypt("{\"SecureId\":\"ANOTHER-SYSTEM\",\"CustomerId\":1,\"CRMCategoryID\":2}"));
                string run = i.Run(MessageBoxShown, "silentsp");
                Assert.Contains("Surrender request process started", run);
                Assert.Contains("Request refused by the CRM server: surrenderLicense", run);
            }
        }

        // The apply process from just behind the licence check, as ServicePack.apply() runs it.
        [Fact]
        public void ApplyRunsTheScriptsCopiesTheFilesAndWritesTheStatusFile()
        {
            using (TryInstall i = new TryInstall())
            {
                try
                {
                    bool validation;
                    if (Start(i, 0, long.MaxValue, out validation) && !validation)
                        ServicePackStatusFile.createServiceStatusFile(i.Folder);
                    Assert.True(File.Exists(i.In("ServicePackLog", "ServicePack.suc")));
                    Assert.Equal("3050", File.ReadAllText(i.In("Bin", "sp_test.txt")));
                    DataRow rm = SqlStandIn.Query("select rm_regstatus, rm_version from registration_master", TryInstall.Database).Rows[0];
                    Assert.Equal("Patched", rm[0]);
                    Assert.Equal(3050m, rm[1]);
                }
                finally { GlobalVariables.mServerArgumentInstallationPath = ""; }
            }
        }

        // A disk holding less than the database is a stop the user can mend: nothing is applied and Apply comes back.
        [Fact]
        public void ApplyStopsForApplyAgainWhenTheDiskHoldsLessThanTheDatabase()
        {
            using (TryInstall i = new TryInstall())
            {
                try
                {
                    bool validation;
                    Assert.True(Start(i, 2048, 1024, out validation));
                    Assert.True(validation);
                    Assert.Equal(3040m, SqlStandIn.Query("select rm_version from registration_master", TryInstall.Database).Rows[0][0]);
                }
                finally { GlobalVariables.mServerArgumentInstallationPath = ""; }
            }
        }

        // A file copy that fails leaves the old database version, so the next run copies the files again.
        [Fact]
        public void AFailedFileCopyLeavesTheOldVersion()
        {
            using (TryInstall i = new TryInstall())
            {
                try
                {
                    File.WriteAllText(i.In("Bin", "sp_test.txt"), "3040");
                    File.WriteAllText(i.In("ServicePackBackup"), "");
                    bool validation;
                    Assert.False(Start(i, 0, long.MaxValue, out validation));
                    Assert.Equal(3040m, SqlStandIn.Query("select rm_version from registration_master", TryInstall.Database).Rows[0][0]);
                }
                finally { GlobalVariables.mServerArgumentInstallationPath = ""; }
            }
        }

        // While the server's ServicePack holds its maintenance lock (DBMaintainOpen + its machine name), a
        // client's start stops on it; unLockDB (Close, or after the apply) releases it.
        [Fact]
        public void AStartStopsWhileAServicePackHoldsTheMaintenanceLock()
        {
            using (TryInstall i = new TryInstall())
            {
                File.WriteAllText(i.In("Config.ini"), File.ReadAllText(i.In("Config.ini")).Replace("IsServer=1", "IsServer=0"));
                File.WriteAllText(i.In("SetupConfig.ini"), "[InstallSettings]\nWebHostServer=0\n");
                string port = SqlStandIn.Port.ToString();
                SqlConnection held = SQLDB.LockDB("127.0.0.1", "CALLERIA", port, SqlStandIn.User, SqlStandIn.Password, "DBMaintainOpen" + Environment.MachineName);
                Assert.Contains("Database Maintenance Going on.", i.Run("Database Maintenance Going on.", "silentsp"));
                SQLDB.unLockDB(held, "127.0.0.1", "CALLERIA", port, SqlStandIn.User, SqlStandIn.Password);
                Assert.Equal("", SQLDB.checkDBLock("127.0.0.1", "CALLERIA", port, SqlStandIn.User, SqlStandIn.Password));
            }
        }

        // Installation takes the auto service pack the server keeps into the client's autopatch folder.
        [Fact]
        public void InstallationTakesTheServersAutoServicePackIntoAutopatch()
        {
            using (TryInstall i = new TryInstall())
            {
                ZipFile.CreateFromDirectory(i.In("ServicePack"), i.In("pack.zip"));
                SqlStandIn.Execute("insert into auto_service_pack_files (aspf_version, aspf_files) values (3050, @p0)", TryInstall.Database, File.ReadAllBytes(i.In("pack.zip")));
                i.Run(Exit, "Installation");
                Assert.True(File.Exists(i.In("autopatch", "Files", "Bin", "sp_test.txt")));
            }
        }

        // buildsp stores the service pack for the clients, without the server's scripts.
        [Fact]
        public void BuildspStoresTheServicePackWithoutItsScripts()
        {
            using (TryInstall i = new TryInstall())
            {
                i.Run(Exit, "buildsp");
                DataTable t = SqlStandIn.Query("select aspf_version, aspf_files from auto_service_pack_files", TryInstall.Database);
                Assert.Equal(3050.0, Convert.ToDouble(t.Rows[0][0]));
                using (ZipArchive zip = new ZipArchive(new MemoryStream((byte[])t.Rows[0][1])))
                {
                    string[] names = zip.Entries.Select(e => e.FullName.Replace('\\', '/')).ToArray();
                    Assert.Contains("Files/Bin/sp_test.txt", names);
                    Assert.DoesNotContain(names, n => n.StartsWith("Scripts"));
                }
            }
        }

        // The result goes to post_to_crm_server; the CRM stand-in refuses it, so it stays pending ("P").
        [Fact]
        public void RecordInsertKeepsTheResultPendingWhenTheCrmRefuses()
        {
            using (TryInstall i = new TryInstall())
            {
                try
                {
                    GlobalVariables.mServerArgumentInstallationPath = i.Folder;
                    // With no log written yet there is no zip: the result row is still kept, without files.
                    postToCRMServerTable.recordInsert(i.Folder, 3040, 3050, "1", true);
                    Assert.Equal(DBNull.Value, SqlStandIn.Query("select ptcs_files from post_to_crm_server", TryInstall.Database).Rows[0][0]);
                    new PatchLog(i.In("ServicePackLog"), null).write("Completed Service Pack 3050 Apply Process", true);
                    postToCRMServerTable.recordInsert(i.Folder, 3040, 3050, "1", true);
                    Assert.Equal(new object[] { "P", "P" }, SqlStandIn.Query("select ptcs_satus from post_to_crm_server", TryInstall.Database).Rows.Cast<DataRow>().Select(r => r[0]));
                }
                finally { GlobalVariables.mServerArgumentInstallationPath = ""; }
            }
        }

        // A client stops while the server's service pack holds its "VSTSSP" session on master (seen through sp_who2).
        [Fact]
        public void ServicePackRunningInServerSeesTheServersSession()
        {
            using (TryInstall i = new TryInstall())
            {
                try
                {
                    GlobalVariables.mServerArgumentInstallationPath = i.Folder;
                    Assert.False(ServerPatch.ServicePackRunningInServer());
                    ServerPatch.lockDatabase();
                    Assert.True(ServerPatch.ServicePackRunningInServer());
                    ServerPatch.unlockDatabase();
                }
                finally { GlobalVariables.mServerArgumentInstallationPath = ""; }
            }
        }

        static bool Start(TryInstall i, long dbSize, long freeSpace, out bool validation)
        {
            GlobalVariables.mServerArgumentInstallationPath = i.Folder;
            GlobalVariables.ReadINI();
            DataTable dtFileCopy = new DataTable();
            dtFileCopy.Columns.Add("Old", typeof(string));
            dtFileCopy.Columns.Add("New", typeof(string));
            return patchProcess.start(new PatchLog(i.In("ServicePackLog"), null), i.Folder, i.In("ServicePack"), 3040, 3050, true, false, false, null,
                i.In("ServicePack", "PATCHCONFIG.INI"), dbSize, freeSpace, null, false, false, out validation, false, ref dtFileCopy);
        }
    }
}
