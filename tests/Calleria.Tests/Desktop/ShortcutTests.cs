/*
 * Exercises the Shortcut program in three ways. The executable is run with a bad key argument. The
 * WhoAccessMe and TakeManualBackup forms are built on DesktopInstall's UI thread, with their
 * private controls and handlers reached by reflection. Firewall behaviour is checked through
 * WindowsFirewall directly.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Calleria.Activation;
using Calleria.Shortcut;
using Calleria.Tests.Services;
using Calleria.Tests.Support;
using GarreDor.Common;
using ObsaRen;
using Xunit;

namespace Calleria.Tests.Desktop
{
    [Collection("GlobalVariables")]
    public class ShortcutTests
    {
        /// <summary>
        /// Reads a private instance field by name. GetField returns null for an unknown name, so a
        /// renamed control makes this throw a NullReferenceException.
        /// </summary>
        static T Field<T>(object form, string name)
        {
            return (T)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        // A key~pass argument that does not validate stops the program before any window.
        [Fact]
        public void AWrongKeyPassArgumentIsRefused()
        {
            string output;
            int rc = DesktopInstall.Run(DesktopInstall.Folder(true), "Calleria.Shortcut.exe", Guid.NewGuid() + "~" + ServerURLKeys.Keys.Item2, out output);
            Assert.NotEqual(0, rc);
            Assert.Contains("Failed Key Validation", output);
        }

        // PortListener's grid opens the product's ports in the firewall, and its link turns the firewall over.
        [Fact]
        public void PortListenerOpensTheProductPortsAndTurnsTheFirewallOver()
        {
            // Single requires exactly one row for port 6272 in the port list.
            DataRow listener = new WindowsFirewall().PortDetail().Select("[Assign Port]='6272'").Single();
            Assert.Equal("Open", listener["TCP"]);
            bool on = new WindowsFirewall().FirewallStatus();
            // Flips whatever the current state is and reads it back, so the test holds whether the
            // firewall starts on or off.
            new WindowsFirewall().FirewallTurnOnOff(!on);
            Assert.Equal(!on, new WindowsFirewall().FirewallStatus());
        }

        // WhoAccessMe lists the sessions open on the product's databases, by host.
        [Fact]
        public void WhoAccessMeListsTheLiveSessions()
        {
            GlobalVariables.mServerArgumentInstallationPath = DesktopInstall.Folder(true);
            string[] hosts = null;
            try
            {
                // Two connections, under the host names FRONTDESK-PC and WEBORDER-PC, stay open
                // while the form loads, so both sessions are live when it lists them. One of them
                // is on calleriawo, so a second database is covered too.
                using (var con = new SqlConnection(SqlStandIn.ConnectionString("calleria", "FRONTDESK-PC")))
                using (var webOrder = new SqlConnection(SqlStandIn.ConnectionString("calleriawo", "WEBORDER-PC")))
                {
                    con.Open();
                    webOrder.Open();
                    DesktopInstall.OnUiThread(() =>
                    {
                        using (var form = new WhoAccessMe())
                            hosts = Field<DataGridView>(form, "dgv_WhoAccessMe").Rows.Cast<DataGridViewRow>().Select(r => r.Cells["hostname"].Value.ToString()).ToArray();
                    });
                }
            }
            finally { GlobalVariables.mServerArgumentInstallationPath = ""; }
            Assert.Contains("FRONTDESK-PC", hosts);
            Assert.Contains("WEBORDER-PC", hosts);
        }

        // The stored default location is shown, a backup to it runs through BackupNotify's argument,
        // and the file restores on the server.
        [Fact]
        public void TakeManualBackupBacksUpToTheDefaultLocation()
        {
            string folder = DesktopInstall.Folder(true);
            string target = ServicesInstall.TempFolder("manualbackup");
            GlobalVariables.mServerArgumentInstallationPath = folder;
            string shown = null;
            try
            {
                // Replaces this system's backup_setting row with one whose manual default location
                // is the target folder.
                SqlStandIn.Execute("delete from backup_setting where bs_system_id=@p0; insert into backup_setting(bs_system, bs_system_id, bs_isserver, bs_manual_backup_default_location) values(@p1, @p0, 1, @p2)",
                    "calleria", NewVersionSystemID.get(), Environment.MachineName, target);
                DesktopInstall.OnUiThread(() =>
                {
                    using (var form = new TakeManualBackup())
                    {
                        shown = Field<Label>(form, "lbl_DefaultLocation").Text;
                        // Invokes the private click handler with a null sender while the form is
                        // still open.
                        form.GetType().GetMethod("but_BackupSaveToDefaultLocation_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, EventArgs.Empty });
                    }
                });
            }
            finally { GlobalVariables.mServerArgumentInstallationPath = ""; }
            Assert.Equal(target, shown);
            string backup = Directory.GetFiles(target, "calleria_*.bak").Single();
            string restored = "desk_" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // Restores the backup into a new database and reads the setting back from that copy.
            // The row written before the backup must be in it.
            SqlStandIn.Execute("RESTORE DATABASE " + restored + " FROM DISK = @p0", "master", backup);
            Assert.Equal(target, SqlStandIn.Query("select bs_manual_backup_default_location from backup_setting where bs_system_id=@p0", restored, NewVersionSystemID.get()).Rows[0][0]);
        }
    }
}
