using System;
using System.Data.SqlClient;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Calleria.Tests.Support;
using Calleria.Tools.Common;
using GarreDor.Common;
using Xunit;

namespace Calleria.Tests.Common
{
    [Collection("GlobalVariables")]
    public class CoreTests
    {
        /// <summary>An install folder holding the shipped install/Config.ini, its SqlPort set to the port the stand-in took.</summary>
        static string InstallFolder()
        {
            // Eight hex digits of a new Guid give each call its own folder, for example
            // calleria-core-3f2a9c1b.
            string folder = Path.Combine(Path.GetTempPath(), "calleria-core-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(folder);
            string ini = File.ReadAllText(Path.Combine(SqlStandIn.RepoRoot, "install", "Config.ini"));
            // (?m) makes ^ and $ match at every line, so only the whole SqlPort= line is replaced,
            // whatever value it had; if the shipped file has no such line, it is copied unchanged.
            File.WriteAllText(Path.Combine(folder, "Config.ini"), Regex.Replace(ini, @"(?m)^SqlPort=.*$", "SqlPort=" + SqlStandIn.Port));
            return folder;
        }

        static void ReadInstallFolder()
        {
            // The path must be set before ReadINI runs, because the first test expects installpath
            // to come out equal to it.
            GlobalVariables.mServerArgumentInstallationPath = InstallFolder();
            GlobalVariables.ReadINI();
        }

        [Fact]
        public void ReadINI_and_getServerConnection_reach_the_database_named_in_Config_ini()
        {
            ReadInstallFolder();

            Assert.Equal("calleria", GlobalVariables.SqlDatabaseName);
            Assert.Equal(GlobalVariables.mServerArgumentInstallationPath, GlobalVariables.installpath);
            // db_name() returns the database the new connection opened in, so this shows that the
            // initial catalog comes from Config.ini.
            Assert.Equal("calleria", SQLCMD.getFieldValue("select db_name()", SQLConnection.getServerConnection(30), 30));
        }

        [Fact]
        public void DataBaseLock_start_makes_a_session_that_checkDBLock_and_WorkstationID_find_and_stop_ends_it()
        {
            ReadInstallFolder();
            DataBaseLock dbLock = new DataBaseLock(GlobalVariables.SQLServerDataSource, GlobalVariables.SqlUserId, GlobalVariables.SqlPassword, "DBMaintainOpen10.0.0.7");

            short spid = dbLock.start();
            Assert.True(spid > 0);
            Assert.Equal("10.0.0.7", SQLDB.checkDBLock(GlobalVariables.ServerName, GlobalVariables.SqlInstanceName, GlobalVariables.SqlPort, GlobalVariables.SqlUserId, GlobalVariables.SqlPassword));
            Assert.True(dbLock.WorkstationID("DBMaintainOpen%"));

            // After stop, both checks must report no session: an empty string and false.
            dbLock.stop(spid);
            Assert.Equal("", SQLDB.checkDBLock(GlobalVariables.ServerName, GlobalVariables.SqlInstanceName, GlobalVariables.SqlPort, GlobalVariables.SqlUserId, GlobalVariables.SqlPassword));
            Assert.False(dbLock.WorkstationID("DBMaintainOpen%"));
        }

        [Fact]
        public void Status_checks_give_up_within_seconds_on_a_server_that_never_answers()
        {
            // Port 0 lets the OS pick a free port. The listener never accepts or answers, so a
            // client's TCP connect completes in the backlog while its SQL login waits with no
            // reply.
            TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            try
            {
                string port = ((IPEndPoint)silent.LocalEndpoint).Port.ToString();
                // Wait returns false after 30 s, which fails the assert. check must throw
                // SqlException inside that time; checkDBLock on the next line must return without
                // throwing, because a faulted task makes Wait throw.
                Assert.True(System.Threading.Tasks.Task.Run(() => Assert.Throws<SqlException>(() => SQLDatabaseStatus.check("127.0.0.1", "", port, SqlStandIn.User, SqlStandIn.Password, "calleria"))).Wait(30000));
                Assert.True(System.Threading.Tasks.Task.Run(() => SQLDB.checkDBLock("127.0.0.1", "", port, SqlStandIn.User, SqlStandIn.Password)).Wait(30000));
            }
            finally
            {
                silent.Stop();
            }
        }
        /// <summary>Runs telmeTo's backup request against a listener on the melteLor port; what arrived, or null.</summary>
        static string BackupRequestReceived(out bool result)
        {
            ReadInstallFolder();
            // The listener is started before backupRequest runs, so a connection made by the call
            // is already queued when Pending is checked; Start throws if port 6272 is taken.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 6272);
            listener.Start();
            try
            {
                result = new telmeTo.ServerRequest().backupRequest();
                // No queued connection means nothing was sent, and that is what the
                // excluded-system test expects.
                if (!listener.Pending())
                {
                    return null;
                }
                using (TcpClient client = listener.AcceptTcpClient())
                using (StreamReader reader = new StreamReader(client.GetStream(), Encoding.ASCII))
                {
                    // ReadToEnd returns only once the sender closes its side, so the whole request
                    // is captured.
                    return reader.ReadToEnd();
                }
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void backupRequest_sends_the_request_to_the_server_listener()
        {
            bool result;
            string received = BackupRequestReceived(out result);

            Assert.True(result);
            Assert.Equal("request:backup,system:" + Environment.MachineName, received);
        }

        [Fact]
        public void backupRequest_of_an_excluded_system_sends_nothing()
        {
            // The insert is undone in finally so that the other backup test still sees the request
            // sent; an excluded system still gives result true.
            SqlStandIn.Execute("insert into backup_exclude_system(bes_system_name) values(@p0)", "calleria", Environment.MachineName);
            try
            {
                bool result;
                Assert.Null(BackupRequestReceived(out result));
                Assert.True(result);
            }
            finally
            {
                SqlStandIn.Execute("delete from backup_exclude_system where bes_system_name=@p0", "calleria", Environment.MachineName);
            }
        }
    }
}
