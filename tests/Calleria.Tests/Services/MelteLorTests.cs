/*
 * Tests the melteLor service run under Mono's mono-service host, its automatic backup pass and its
 * TCP listener on port 6272. The first two tests start the service as a separate host process on a
 * prepared install folder, then poll its log files, the port and the database until a deadline.
 * The last two call the service's classes in-process instead, seeding the backup tables through
 * SqlStandIn first. The Log, MonoService and Listening helpers read a log, launch the host and
 * probe the port for all of them.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Timers;
using Calleria.Tests.Support;
using Calleria.Tools.Common;
using GarreDor.Common;
using melteLor;
using Xunit;

namespace Calleria.Tests.Services
{
    // The melteLor service under mono-service, its auto backup and its listener.
    [Collection("GlobalVariables")]
    public class MelteLorTests
    {
        static string Log(string install, string name)
        {
            // Logs are matched as name_*.log in install\Log and only the first file GetFiles
            // returns is read; a missing folder or file gives "", so a polled condition stays
            // false until the service writes it.
            string[] files = Directory.Exists(Path.Combine(install, "Log")) ? Directory.GetFiles(Path.Combine(install, "Log"), name + "_*.log") : new string[0];
            return files.Length > 0 ? File.ReadAllText(files[0]) : "";
        }

        static Process MonoService(string install)
        {
            string bin = Path.Combine(install, "Bin");
            // -l: puts mono-service's lock file inside this install folder and -d: makes Bin the
            // working directory, then the service assembly is named.
            ProcessStartInfo psi = new ProcessStartInfo("mono", "/usr/lib/mono/4.5/mono-service.exe -l:" + Path.Combine(install, "melteLor.lock") + " -d:" + bin + " " + Path.Combine(bin, "melteLor.exe"))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            // Lets Mono resolve Windows-style paths with backslashes or differing case.
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            return Process.Start(psi);
        }

        static bool Listening()
        {
            // The connection is dropped at once; only a SocketException (such as refused) counts
            // as not listening, and any other exception fails the test.
            try { using (new TcpClient("127.0.0.1", 6272)) return true; } catch (SocketException) { return false; }
        }

        // A server install starts, asks the server's web service for its backup at once,
        // listens on 6272 and stops on SIGTERM.
        [Fact]
        public void Service_starts_on_a_server_install_requests_a_backup_and_stops_on_SIGTERM()
        {
            string install = ServicesInstall.Folder(true, bin: true);
            string system = Environment.MachineName;
            // Counts this machine's rows first, so the later check needs a new row rather than one
            // left by an earlier run.
            int before = SqlStandIn.Query("select sbd_id from server_backup_data where sbd_system_name=@p0", "calleria", system).Rows.Count;

            using (Process service = MonoService(install))
            {
                try
                {
                    // OnStart starts the backup request on its own thread, then the licence check (refused) and the listener.
                    Assert.True(ServicesInstall.WaitFor(() => Log(install, "InformationLog").Contains("melteLor started") && Listening(), 90));
                    Assert.True(ServicesInstall.WaitFor(() => SqlStandIn.Query("select sbd_id from server_backup_data where sbd_system_name=@p0", "calleria", system).Rows.Count > before, 60));

                    // SIGTERM goes through the kill command because Process.Kill would end the
                    // host without the service's stop path, and the last assertion needs "melteLor
                    // stopped" in the log.
                    Process.Start("kill", "-TERM " + service.Id).WaitForExit();
                    Assert.True(service.WaitForExit(30000));
                }
                finally
                {
                    // Ends a host left running after a failed assertion so it does not keep port
                    // 6272 for the next test.
                    if (!service.HasExited) service.Kill();
                }
            }
            Assert.Contains("melteLor stopped", Log(install, "InformationLog"));
        }

        // On a client install the service stops itself in OnStart; mono-service's host process stays
        // (it ends only on a signal), so the test ends it.
        [Fact]
        public void Service_stops_itself_on_a_client_install()
        {
            string install = ServicesInstall.Folder(false, bin: true);

            using (Process service = MonoService(install))
            {
                try
                {
                    // Waits for the stop message, not for process exit, since the host outlives
                    // the stopped service.
                    Assert.True(ServicesInstall.WaitFor(() => Log(install, "InformationLog").Contains("melteLor stopped"), 60));
                }
                finally
                {
                    // Killed unconditionally because this host never exits on its own.
                    service.Kill();
                }
            }
            Assert.Contains("client system not support", Log(install, "ErrorLog"));
            Assert.DoesNotContain("Backup Taken Request", Log(install, "BackupTakenInformationLog"));
        }

        // A due slot of autobackup_schedule backs up the listed databases into Autobackup\<day>
        // and zips them.
        [Fact]
        public void An_auto_backup_pass_leaves_the_zipped_backups_of_the_listed_databases()
        {
            ServicesInstall.Use(true);
            string location = ServicesInstall.TempFolder("autobackup");
            // Seeds one server setting for this machine with the backup location, one database and
            // one active full slot at 00:00, which the assertions below expect to be due whenever
            // the test runs.
            SqlStandIn.Execute("delete from backup_setting; delete from backup_setting_database_name_list; delete from autobackup_schedule;"
                + " insert into backup_setting(bs_system, bs_isserver, bs_autobackup_location) values(@p0, 1, @p1);"
                + " insert into backup_setting_database_name_list(bsdnl_dbname) values('calleria');"
                + " insert into autobackup_schedule(abs_time, abs_incremental, abs_active) values('00:00', 0, 1)", "calleria", Environment.MachineName, location);

            using (Timer timer = new Timer())
            {
                // Runs one pass synchronously on a fresh timer; the pass is expected to leave the
                // timer enabled, and disposing it stops it.
                new AutoBackupProcess().checkAutoBackupProcess(timer);
                Assert.True(timer.Enabled);
            }

            // The pass writes into a folder named for today's weekday, e.g. location\Monday on a
            // Monday.
            string day = Path.Combine(location, DateTime.Now.DayOfWeek.ToString());
            Assert.Equal(new[] { "Full_calleria_" + SQLDB.Version("127.0.0.1," + SqlStandIn.Port, "master", SqlStandIn.Password, SqlStandIn.User) + ".zip" },
                Directory.GetFiles(day).Select(Path.GetFileName).ToArray());
        }

        // telmeTo's backup request and a file sent with TCPRequest.fileTransfer reach the
        // listener and are carried out.
        [Fact]
        public void The_listener_carries_out_backupRequest_and_saves_a_transferred_file()
        {
            string install = ServicesInstall.Use(true);
            string location = ServicesInstall.TempFolder("requested");
            SqlStandIn.Execute("delete from backup_setting; delete from backup_setting_database_name_list; delete from backup_exclude_system;"
                + " insert into backup_setting(bs_system, bs_isserver, bs_backup_location) values(@p0, 0, @p1);"
                + " insert into backup_setting_database_name_list(bsdnl_dbname) values('calleria')", "calleria", Environment.MachineName, location);
            string sent = Path.Combine(location, "sent.txt");
            // A 3003-byte body spans several reads, and the "end" tail lets the waits below tell a
            // complete file from a partial one.
            File.WriteAllText(sent, new string('x', 3000) + "end");
            // Constructing TCPConnect is all that starts the listener here; nothing else is called
            // before sending to 6272.
            TCPConnect listener = new TCPConnect(new databaseConSetting(), new currentRequestBackupData(), new BackupDatabaseSetting());
            try
            {
                Assert.True(new telmeTo.ServerRequest().backupRequest());
                Assert.True(ServicesInstall.WaitFor(() => Directory.GetFiles(location, "calleria_*.bak").Length == 1, 60));

                // The description field becomes the saved file's name under
                // install\TransferFileRecived.
                new TCPRequest().fileTransfer(IPAddress.Loopback, 6272, "request:filetransfer,system:client1,description:note.txt", sent);
                string received = Path.Combine(install, "TransferFileRecived", "note.txt");
                Assert.True(ServicesInstall.WaitFor(() => File.Exists(received) && File.ReadAllText(received).EndsWith("end"), 30));
                Assert.Equal(File.ReadAllText(sent), File.ReadAllText(received));

                // A header that reaches the listener in two pieces is read whole before the file.
                using (var client = new TcpClient("127.0.0.1", 6272))
                {
                    // The header is padded with NULs to 1024 bytes, the same fixed length it has
                    // here.
                    byte[] header = System.Text.Encoding.ASCII.GetBytes("request:filetransfer,system:client1,description:split.txt".PadRight(1024, '\0'));
                    byte[] body = File.ReadAllBytes(sent);
                    NetworkStream stream = client.GetStream();
                    // Sends the first 100 bytes, pauses 2.5 s, then the other 924 header bytes and
                    // the body, so a listener that took a short read as the whole header would
                    // fail.
                    stream.Write(header, 0, 100);
                    System.Threading.Thread.Sleep(2500);
                    stream.Write(header, 100, header.Length - 100);
                    stream.Write(body, 0, body.Length);
                }
                string split = Path.Combine(install, "TransferFileRecived", "split.txt");
                Assert.True(ServicesInstall.WaitFor(() => File.Exists(split) && File.ReadAllText(split).EndsWith("end"), 30));
                Assert.Equal(File.ReadAllText(sent), File.ReadAllText(split));
            }
            finally
            {
                // Stops the listener even after a failure so port 6272 is free for the tests after
                // it.
                listener.tcpServerStop();
            }
        }
    }
}
