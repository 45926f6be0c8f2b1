/*
 * Drives ServerIISRequest's backup and licence calls, plus one raw WCF call, against the ObsaRen
 * site that ServicesInstall starts. Each test first calls ServicesInstall.Use(true), which points
 * the static GlobalVariables at a fresh server install. That shared state is why the class sits in
 * the "GlobalVariables" collection. Results are checked in three places: the site's backupdb
 * folder, the server_backup_data table, and the exact exception messages the calls throw.
 */
using System;
using System.IO;
using System.Net;
using System.ServiceModel;
using Calleria.Activation;
using Calleria.Tests.Activation;
using Calleria.Tests.Support;
using ObsaRen;
using Xunit;

namespace Calleria.Tests.Services
{
    // OR1-OR3 and the server calls BackupNotify and melteLor make, through ServerIISRequest against
    // the ObsaRen site on the SQL Server stand-in.
    [Collection("GlobalVariables")]
    public class ObsaRenTests
    {
        /// <summary>
        /// Takes the highest sbd_id as the backup just made, so no other backup may be recorded
        /// between TakeBackup and this query.
        /// </summary>
        static int LastBackupId()
        {
            return Convert.ToInt32(SqlStandIn.Query("select max(sbd_id) as id from server_backup_data").Rows[0]["id"]);
        }

        [Fact]
        public void TakeBackup_leaves_a_backup_that_restores_RetrieveBackupDataById_returns_it_DeleteBackupById_removes_it()
        {
            ServicesInstall.Use(true);
            // A marker row is written before the backup, so finding it in the restored copy proves
            // the backup holds live data.
            SqlStandIn.Execute("insert into backup_exclude_system(bes_system_name) values(@p0)", "calleria", "restore-check");
            ServerIISRequest request = new ServerIISRequest();

            request.TakeBackup();
            int id = LastBackupId();
            // The Message of RetrieveBackupDataById carries the backup's file name, which is
            // joined to the site's backupdb folder.
            string fileName = request.RetrieveBackupDataById(id).Message;
            string file = Path.Combine(ServicesInstall.SiteFolder, "backupdb", fileName);
            Assert.True(File.Exists(file));
            // Downloading through the site's backupdb URL must return as many bytes as the file
            // holds on disk.
            Assert.Equal(new FileInfo(file).Length, new WebClient().DownloadData(request.getServerIISUrl(ServerIISURLType.backupdb) + fileName).Length);

            // The restore runs on master into a separate database; "with replace" lets a rerun
            // overwrite an earlier calleria_restored.
            SqlStandIn.Execute("restore database calleria_restored from disk=@p0 with replace", "master", file);
            Assert.Equal(1, SqlStandIn.Query("select bes_system_name from backup_exclude_system where bes_system_name='restore-check'", "calleria_restored").Rows.Count);

            request.DeleteBackupById(id);
            Assert.False(File.Exists(file));
            // Once the row and file are deleted, looking up the same id throws with the exact "not
            // found" message.
            Assert.Equal("Backup id " + id + " not found.", Assert.Throws<Exception>(() => request.RetrieveBackupDataById(id)).Message);
        }

        [Fact]
        public void A_wrong_pass_key_is_refused_with_the_service_message()
        {
            ServicesInstall.Use(true);
            // A raw channel to TakeBackup.svc bypasses ServerIISRequest, so the test can send keys
            // of its own choosing.
            ITakeBackup service = new ChannelFactory<ITakeBackup>(new BasicHttpBinding(), new EndpointAddress(new ServerIISRequest().getServerIISUrl(ServerIISURLType.service) + "TakeBackup.svc")).CreateChannel();

            // The entry key and the encrypted pass key are independent random GUIDs, so they
            // cannot validate against each other.
            objTakeBackup reply = service.TakeBackup(new objTakeBackup() { EntryKey = Guid.NewGuid().ToString(), PassKey = CryptoEngineForLicense.Encrypt(Guid.NewGuid().ToString()), SystemName = "wrong-key" });

            Assert.True(reply.Error);
            Assert.Equal("Failed Key Validation", reply.Message);
            // No row exists for "wrong-key", so the refusal happens before any backup is recorded.
            Assert.Equal(0, SqlStandIn.Query("select sbd_id from server_backup_data where sbd_system_name='wrong-key'").Rows.Count);
        }

        [Fact]
        public void RequestBackupFileAction_offers_the_newest_backup_and_its_confirmation_removes_it()
        {
            ServicesInstall.Use(true);
            ServerIISRequest request = new ServerIISRequest();
            request.TakeBackup();

            // An empty path asks for an offer; passing the offered path back confirms it.
            objBackupFileAction offer = request.RequestBackupFileAction("");
            Assert.False(offer.Error);
            Assert.Equal(new FileInfo(offer.BackupFileNameWithPath).Length, offer.FileSize);
            // The offered URL equals the file name that RetrieveBackupDataById gives for the
            // newest backup.
            Assert.Equal(request.RetrieveBackupDataById(LastBackupId()).Message, offer.BackupURL);

            Assert.False(request.RequestBackupFileAction(offer.BackupFileNameWithPath).Error);
            Assert.False(File.Exists(offer.BackupFileNameWithPath));
            // After confirmation the next offer names a different backup, because the confirmed
            // one was removed.
            Assert.NotEqual(offer.BackupURL, request.RequestBackupFileAction("").BackupURL);
        }

        // The server's licence update is refused (no licence data), so melteLor falls back to the
        // local update, refused the same way. With a licence (another system's) the site asks the CRM
        // server of its install's Config.ini, which refuses.
        [Fact]
        public void LicenseUpdate_throws_the_servers_refusal()
        {
            ServicesInstall.Use(true);

            // The expected message keeps its trailing space.
            Assert.Equal("License information not available. ", Assert.Throws<Exception>(() => new ServerIISRequest().LicenseUpdate()).Message);
            string ini = Path.Combine(ServicesInstall.SiteInstall, "Config.ini");
            using (CrmStandIn crm = new CrmStandIn())
            {
                File.WriteAllText(ini, File.ReadAllText(ini).Replace("http://127.0.0.1:8095/", crm.ServerURL));
                // An encrypted licence with CustomerId 7 and status Completed makes licence data
                // available, so the refusal now comes from the CRM side.
                SqlStandIn.Execute("insert into registration_master (rm_regstatus, rm_data, rm_customerid) values ('Completed', @p0, 7)", "calleria", CryptoEngineForLicense.Encrypt("{\"CustomerId\":7}"));
                try
                {
                    Assert.Equal("Request refused by the CRM server: getCustomerData", Assert.Throws<Exception>(() => new ServerIISRequest().LicenseUpdate()).Message);
                }
                finally
                {
                    // Deleting in finally restores the no-licence state for later tests, even when
                    // the assertion fails.
                    SqlStandIn.Execute("delete from registration_master");
                }
            }
        }
    }
}
