using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Calleria.Tests.Support
{
    /// <summary>
    /// Starts the SQL Server stand-in (stubs/SqlServer/server.py) once per test run on 127.0.0.1, with a fresh
    /// data folder and every Database/*.sql loaded, and gives connection strings to it.
    /// The port is CALLERIA_SQL_PORT if set, else 14330 (install/Config.ini's SqlPort) when free, else a free port.
    /// The stand-in also answers SQL Browser (UDP 1434) for "127.0.0.1\CALLERIA" when that port is free.
    /// </summary>
    public static class SqlStandIn
    {
        public const string User = "sa";
        public const string Password = "Calleria@123";
        static readonly object gate = new object();
        static Process server;
        static int port;
        static string dataFolder;
        static readonly System.Text.StringBuilder log = new System.Text.StringBuilder();

        /// <summary>What the stand-in wrote to stderr so far (schema load errors, its own faults).</summary>
        public static string Log { get { lock (log) return log.ToString(); } }

        /// <summary>The stand-in's TCP port (starts it if needed).</summary>
        public static int Port { get { Start(); return port; } }

        /// <summary>The checkout's root folder (the one holding stubs/ and Database/).</summary>
        public static string RepoRoot
        {
            get
            {
                var dir = new DirectoryInfo(Path.GetDirectoryName(typeof(SqlStandIn).Assembly.Location));
                while (dir != null && !File.Exists(Path.Combine(dir.FullName, "stubs", "SqlServer", "server.py")))
                    dir = dir.Parent;
                if (dir == null) throw new InvalidOperationException("stubs/SqlServer/server.py not found above the test assembly");
                return dir.FullName;
            }
        }

        /// <summary>"Data Source=127.0.0.1,port;…" for a database, with the given workstation id.</summary>
        public static string ConnectionString(string database = "calleria", string workstationId = "CalleriaTests")
        {
            var b = new SqlConnectionStringBuilder
            {
                DataSource = "127.0.0.1," + Port,
                InitialCatalog = database,
                UserID = User,
                Password = Password,
                WorkstationID = workstationId,
                ConnectTimeout = 10
            };
            return b.ConnectionString;
        }

        /// <summary>Runs a T-SQL batch (e.g. to seed rows); values go in as @p0, @p1, …</summary>
        public static int Execute(string sql, string database = "calleria", params object[] values)
        {
            using (var con = new SqlConnection(ConnectionString(database)))
            using (var cmd = Command(con, sql, values))
            {
                con.Open();
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>Runs a query and returns its first result set.</summary>
        public static DataTable Query(string sql, string database = "calleria", params object[] values)
        {
            using (var con = new SqlConnection(ConnectionString(database)))
            using (var cmd = Command(con, sql, values))
            {
                var dt = new DataTable();
                new SqlDataAdapter(cmd).Fill(dt);
                return dt;
            }
        }

        static SqlCommand Command(SqlConnection con, string sql, object[] values)
        {
            var cmd = new SqlCommand(sql, con);
            for (int i = 0; i < values.Length; i++)
                cmd.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
            return cmd;
        }

        /// <summary>Starts the stand-in unless it runs already; safe to call from every test.</summary>
        public static void Start()
        {
            lock (gate)
            {
                if (server != null && !server.HasExited) return;
                string root = RepoRoot;
                port = ChoosePort();
                dataFolder = Path.Combine(Path.GetTempPath(), "calleria-sql-" + Process.GetCurrentProcess().Id + "-" + Guid.NewGuid().ToString("N").Substring(0, 8));
                Directory.CreateDirectory(dataFolder);
                var psi = new ProcessStartInfo("python3",
                    string.Format("\"{0}\" --port {1} --data \"{2}\" --schema \"{3}\" --parent-pid {4}",
                        Path.Combine(root, "stubs", "SqlServer", "server.py"), port, dataFolder,
                        Path.Combine(root, "Database"), Process.GetCurrentProcess().Id))
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true
                };
                var p = Process.Start(psi);
                var ready = new ManualResetEvent(false);
                p.OutputDataReceived += (s, e) => { if (e.Data != null && e.Data.Contains("listening")) ready.Set(); };
                p.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (log) log.AppendLine(e.Data); };
                p.BeginOutputReadLine();
                p.BeginErrorReadLine();
                var deadline = DateTime.Now.AddSeconds(60);
                while (!ready.WaitOne(100))
                {
                    if (p.HasExited || DateTime.Now > deadline)
                    {
                        if (!p.HasExited) p.Kill();
                        throw new InvalidOperationException("SQL Server stand-in did not start: " + Log);
                    }
                }
                server = p;
                AppDomain.CurrentDomain.ProcessExit += (s, e) => Stop();
            }
        }

        static void Stop()
        {
            lock (gate)
            {
                try { if (server != null && !server.HasExited) server.Kill(); } catch (InvalidOperationException) { }
                server = null;
                try { if (dataFolder != null) Directory.Delete(dataFolder, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
            }
        }

        /// <summary>A TCP port on 127.0.0.1 that nothing listens on now.</summary>
        public static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        static int ChoosePort()
        {
            int wanted;
            if (int.TryParse(Environment.GetEnvironmentVariable("CALLERIA_SQL_PORT"), out wanted)) return wanted;
            foreach (int candidate in new[] { 14330, 0 })
            {
                try
                {
                    var l = new TcpListener(IPAddress.Loopback, candidate);
                    l.Start();
                    int chosen = ((IPEndPoint)l.LocalEndpoint).Port;
                    l.Stop();
                    return chosen;
                }
                catch (SocketException) { }
            }
            throw new InvalidOperationException("no free TCP port for the SQL Server stand-in");
        }
    }
}
