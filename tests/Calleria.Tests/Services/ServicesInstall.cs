using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Calleria.Tests.Support;
using GarreDor.Common;

namespace Calleria.Tests.Services
{
    /// <summary>
    /// What the services' tests run against: an install folder (install/Config.ini with the stand-in's
    /// port, the ObsaRen site's port and the install kind) and the ObsaRen site itself, started once
    /// from a copy of 012_Calleria/src/ObsaRen by its own start-obsaren.sh.
    /// </summary>
    internal static class ServicesInstall
    {
        /// <summary>
        /// Guards the one-time site start shared by the three site properties.
        /// </summary>
        static readonly object gate = new object();
        static string site, siteInstall;
        static int sitePort;

        internal static string Repo { get { return SqlStandIn.RepoRoot; } }


        internal static string TempFolder(string name)
        {
            // The first eight hex characters of a GUID keep parallel or repeated folders apart,
            // for example calleria-sms-1a2b3c4d.
            string folder = Path.Combine(Path.GetTempPath(), "calleria-" + name + "-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>A new install folder; with bin, install/Bin is copied into it.</summary>
        internal static string Folder(bool isServer, bool bin = false)
        {
            string folder = TempFolder("install");
            string ini = File.ReadAllText(Path.Combine(Repo, "install", "Config.ini"));
            // With (?m), ^ and $ match each line, so only the whole SqlPort line is replaced,
            // whatever value it held.
            ini = Regex.Replace(ini, @"(?m)^SqlPort=.*$", "SqlPort=" + SqlStandIn.Port);
            ini = Regex.Replace(ini, @"(?m)^IsServer=.*$", "IsServer=" + (isServer ? "1" : "0"));
            // Reading SitePort here starts the site if it is not running yet.
            ini = ini.Replace("127.0.0.1:8086/", "127.0.0.1:" + SitePort + "/");
            File.WriteAllText(Path.Combine(folder, "Config.ini"), ini);
            File.Copy(Path.Combine(Repo, "install", "SetupConfig.ini"), Path.Combine(folder, "SetupConfig.ini"));
            if (bin)
            {
                Directory.CreateDirectory(Path.Combine(folder, "Bin"));
                foreach (string f in Directory.GetFiles(Path.Combine(Repo, "install", "Bin")))
                    File.Copy(f, Path.Combine(folder, "Bin", Path.GetFileName(f)));
            }
            return folder;
        }

        /// <summary>Points this process's GlobalVariables at a new install folder.</summary>
        internal static string Use(bool isServer)
        {
            // The path must be set before ReadINI, which reads Config.ini from the new folder.
            GlobalVariables.mServerArgumentInstallationPath = Folder(isServer);
            GlobalVariables.ReadINI();
            return GlobalVariables.installpath;
        }

        internal static int SitePort { get { StartSite(); return sitePort; } }

        internal static string SiteFolder { get { StartSite(); return site; } }

        /// <summary>The server install whose Config.ini the site reads (web.config InstallPath).</summary>
        internal static string SiteInstall { get { StartSite(); return siteInstall; } }

        static void StartSite()
        {
            lock (gate)
            {
                // A nonzero sitePort marks the site as started. Because it is assigned before
                // Folder(true) runs, the nested StartSite call reached through SitePort returns at
                // this check instead of starting a second site.
                if (sitePort != 0) return;
                sitePort = SqlStandIn.FreePort();
                string source = Path.Combine(Repo, "012_Calleria", "src", "ObsaRen");
                string copy = TempFolder("obsaren");
                // Top-level .cs files are left out of the copy; bin is copied whole.
                foreach (string f in Directory.GetFiles(source))
                    if (!f.EndsWith(".cs")) File.Copy(f, Path.Combine(copy, Path.GetFileName(f)));
                Directory.CreateDirectory(Path.Combine(copy, "bin"));
                foreach (string f in Directory.GetFiles(Path.Combine(source, "bin")))
                    File.Copy(f, Path.Combine(copy, "bin", Path.GetFileName(f)));
                string config = Path.Combine(copy, "web.config");
                siteInstall = Folder(true);
                File.WriteAllText(config, File.ReadAllText(config).Replace("127.0.0.1,14330", "127.0.0.1," + SqlStandIn.Port).Replace("../../../install", siteInstall));
                Run(copy, "start", sitePort);
                // site is set only after the start script has exited successfully.
                site = copy;
            }
        }

        static void Run(string folder, string action, int port)
        {
            // The script path is quoted so folders with spaces work; UseShellExecute must be false
            // for EnvironmentVariables to be passed.
            ProcessStartInfo psi = new ProcessStartInfo("bash", "\"" + Path.Combine(folder, "start-obsaren.sh") + "\" " + action) { UseShellExecute = false };
            psi.EnvironmentVariables["OBSAREN_PORT"] = port.ToString();
            psi.EnvironmentVariables["OBSAREN_FCGI_PORT"] = SqlStandIn.FreePort().ToString();
            psi.EnvironmentVariables["OBSAREN_RUN"] = Path.Combine(folder, "run");
            psi.EnvironmentVariables["OBSAREN_PARENT_PID"] = Process.GetCurrentProcess().Id.ToString();
            using (Process p = Process.Start(psi))
            {
                // If the script has not exited within 60 seconds, reading ExitCode throws
                // InvalidOperationException; only "start" checks the exit code.
                p.WaitForExit(60000);
                if (action == "start" && p.ExitCode != 0) throw new InvalidOperationException("ObsaRen site did not start");
            }
        }

        /// <summary>Waits up to the given seconds for a condition.</summary>
        internal static bool WaitFor(Func<bool> condition, int seconds)
        {
            // Polls every 250 ms until the deadline. A final check runs after it, so a condition
            // that turns true at the last moment still counts, and 0 seconds means a single check.
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (DateTime.Now < end)
            {
                if (condition()) return true;
                Thread.Sleep(250);
            }
            return condition();
        }
    }
}
