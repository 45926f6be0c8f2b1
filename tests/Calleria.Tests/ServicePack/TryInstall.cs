// A temporary install folder for Calleria.ServicePack.exe, laid out as a finished setup leaves it:
// Bin (the program and its libraries, copied from beside the tests), Config.ini pointed at the SQL
// Server stand-in and the CRM stand-in (stubs/CrmServer/crm.py, started here), SetupConfig.ini, a
// service pack in ServicePack\ (PATCHCONFIG.INI, a script, a file) and a Mono file-backed registry
// (MONO_REGISTRY_PATH) with InstallPath and InstallProcess "Completed". Run starts the program on
// its own Xvfb display, traced so that each MessageBox.Show prints its text.
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Calleria.Tests.Support;

namespace Calleria.Tests.ServicePack
{
    public sealed class TryInstall : IDisposable
    {
        public const string Database = "servicepack_test";
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "sp-" + Guid.NewGuid().ToString("N"));
        private readonly Process crm;

        public TryInstall()
        {
            int crmPort = SqlStandIn.FreePort();
            crm = Process.Start(new ProcessStartInfo("python3", "\"" + Path.Combine(SqlStandIn.RepoRoot, "stubs", "CrmServer", "crm.py") + "\" " + crmPort) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            crm.StandardOutput.ReadLine();

            string bin = AppDomain.CurrentDomain.BaseDirectory;
            Directory.CreateDirectory(Path.Combine(Folder, "Bin"));
            foreach (string f in Directory.GetFiles(bin))
                if (f.EndsWith(".dll") || Path.GetFileName(f).StartsWith("Calleria.ServicePack.exe"))
                    File.Copy(f, Path.Combine(Folder, "Bin", Path.GetFileName(f)));
            File.WriteAllText(Path.Combine(Folder, "Config.ini"), "[Database]\nServerName=127.0.0.1\nSqlInstanceName=CALLERIA\nSqlPort=" + SqlStandIn.Port
                + "\nSqlUserId=" + SqlStandIn.User + "\nSqlPassword=" + SqlStandIn.Password + "\nSqlDatabaseName=" + Database + "\nSqlVersion=2016\n[Application]\nIsServer=1\n[CRM]\nServerURL=http://127.0.0.1:" + crmPort + "/\n");
            // WebHostServer=1: the web-host install, whose start-up skips the local SQL service checks
            // (ServiceController is not implemented under Mono).
            File.WriteAllText(Path.Combine(Folder, "SetupConfig.ini"), "[InstallSettings]\nWebHostServer=1\nVersion=1.0\nAppVersion=3040\n");

            Directory.CreateDirectory(Path.Combine(Folder, "ServicePack", "Scripts"));
            Directory.CreateDirectory(Path.Combine(Folder, "ServicePack", "Files", "Bin"));
            File.WriteAllText(Path.Combine(Folder, "ServicePack", "PATCHCONFIG.INI"), "[AppSettings]\nVersion=3050\n[DATABASE_SHRINK]\nStatus=No\n");
            File.WriteAllText(Path.Combine(Folder, "ServicePack", "Scripts", "001.sql"), "update registration_master\nset rm_regstatus = 'Patched'\nGO\n");
            File.WriteAllText(Path.Combine(Folder, "ServicePack", "Files", "Bin", "sp_test.txt"), "3050");

            string registry = Path.Combine(Folder, "registry", "LocalMachine", "software", "calleriasoft");
            Directory.CreateDirectory(registry);
            File.WriteAllText(Path.Combine(registry, "values.xml"), "<values>\n<value name=\"InstallPath\" type=\"string\">" + Folder
                + "</value>\n<value name=\"InstallProcess\" type=\"string\">TFXui4nv/KWoan+JKZ3tHA==</value>\n</values>\n");

            // Its own database (the schema's tables that ServicePack uses), kept apart from other tests' sessions.
            SqlConnection.ClearAllPools();
            if (SqlStandIn.Query("select name from sys.databases where name = 'servicepack_test'", "master").Rows.Count == 0)
            {
                SqlStandIn.Execute("create database servicepack_test", "master");
                SqlStandIn.Execute("create table registration_master (rm_regstatus varchar(50), rm_data nvarchar(max), rm_customerid bigint, rm_version decimal(18,2))", Database);
                SqlStandIn.Execute("create table post_to_crm_server (ptcs_id int identity primary key, ptcs_satus varchar(5), ptcs_files varbinary(max), ptcs_data varchar(max))", Database);
                SqlStandIn.Execute(File.ReadAllText(Path.Combine(SqlStandIn.RepoRoot, "Database", "servicepack.sql")), Database);
            }
            SqlStandIn.Execute("delete from registration_master; delete from auto_service_pack_files; delete from post_to_crm_server; insert into registration_master (rm_regstatus, rm_version) values ('Completed', 3040)", Database);
        }

        public string In(params string[] parts)
        {
            return Path.Combine(Folder, Path.Combine(parts));
        }

        public string Log
        {
            get { string f = In("ServicePackLog", "ServicePackLog.log"); return File.Exists(f) ? File.ReadAllText(f) : ""; }
        }

        /// <summary>
        /// Starts Bin\Calleria.ServicePack.exe with the arguments and returns its output and log once
        /// `until` shows in either, or it has ended (at most 90 s); then ends it and its display.
        /// </summary>
        public string Run(string until, params string[] args)
        {
            int display = 300 + new Random().Next(600);
            while (File.Exists("/tmp/.X" + display + "-lock")) display++;
            Process xvfb = Process.Start(new ProcessStartInfo("Xvfb", ":" + display + " -screen 0 1024x768x24 -nolisten tcp") { UseShellExecute = false, RedirectStandardError = true });
            for (int i = 0; i < 50 && !File.Exists("/tmp/.X11-unix/X" + display); i++) Thread.Sleep(100);

            ProcessStartInfo psi = new ProcessStartInfo("mono", "--trace=M:System.Windows.Forms.MessageBox:Show \"" + In("Bin", "Calleria.ServicePack.exe") + "\" \"" + string.Join("\" \"", args) + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            psi.EnvironmentVariables["DISPLAY"] = ":" + display;
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = In("registry");
            StringBuilder output = new StringBuilder();
            Process p = Process.Start(psi);
            p.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            p.ErrorDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            p.BeginOutputReadLine();
            p.BeginErrorReadLine();
            DateTime deadline = DateTime.Now.AddSeconds(90);
            string seen = "";
            while (DateTime.Now < deadline)
            {
                lock (output) seen = output + Log;
                if (seen.Contains(until) || p.WaitForExit(300)) break;
            }
            if (!p.HasExited) p.Kill();
            p.WaitForExit();
            xvfb.Kill();
            xvfb.WaitForExit();
            lock (output) return output + Log;
        }

        public void Dispose()
        {
            crm.Kill();
            crm.WaitForExit();
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }
}
