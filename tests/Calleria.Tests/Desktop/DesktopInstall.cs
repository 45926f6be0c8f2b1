using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using Calleria.Tests.Services;
using Calleria.Tests.Support;

namespace Calleria.Tests.Desktop
{
    /// <summary>
    /// What the desktop tests run against: an install folder (a copy of install/Bin, Config.ini naming the
    /// SQL stand-in as "127.0.0.1,port" so no SQL Browser is needed), a virtual screen (Xvfb) for the
    /// forms, and a runner for the programs.
    /// </summary>
    internal static class DesktopInstall
    {
        static readonly object gate = new object();
        static Process xvfb;
        static string display;

        internal static string Folder(bool isServer)
        {
            string folder = ServicesInstall.Folder(isServer, true);
            string config = Path.Combine(folder, "Config.ini");
            string ini = File.ReadAllText(config);
            ini = Regex.Replace(ini, @"(?m)^ServerName=.*$", "ServerName=127.0.0.1," + SqlStandIn.Port);
            ini = Regex.Replace(ini, @"(?m)^SqlInstanceName=.*$", "SqlInstanceName=");
            ini = Regex.Replace(ini, @"(?m)^SqlPort=.*$", "SqlPort=");
            File.WriteAllText(config, ini);
            return folder;
        }

        /// <summary>The X display of a virtual screen started once for the run.</summary>
        internal static string Display
        {
            get
            {
                lock (gate)
                {
                    if (xvfb != null) return display;
                    // A display number of this process's own, so parallel test runs do not meet.
                    int n = 100 + Process.GetCurrentProcess().Id % 800;
                    while (File.Exists("/tmp/.X" + n + "-lock")) n++;
                    // Xvfb ends with this test process: bash watches the process id and stops it.
                    xvfb = Process.Start(new ProcessStartInfo("bash", "-c \"Xvfb :" + n + " -screen 0 1280x1024x24 -nolisten tcp >/dev/null 2>&1 & x=$!; while kill -0 "
                        + Process.GetCurrentProcess().Id + " 2>/dev/null; do sleep 1; done; kill $x\"")
                    { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
                    for (int i = 0; i < 50 && !File.Exists("/tmp/.X11-unix/X" + n); i++) Thread.Sleep(100);
                    display = ":" + n;
                    return display;
                }
            }
        }

        /// <summary>Starts a program of the install folder's Bin on the virtual screen.</summary>
        internal static Process Start(string folder, string exe, string argument)
        {
            ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + Path.Combine(folder, "Bin", exe) + "\"" + (argument == null ? "" : " \"" + argument + "\""))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            psi.EnvironmentVariables["DISPLAY"] = Display;
            return Process.Start(psi);
        }

        /// <summary>Runs a program to its end; returns its exit code and what it wrote.</summary>
        internal static int Run(string folder, string exe, string argument, out string output)
        {
            using (Process p = Start(folder, exe, argument))
            {
                var err = p.StandardError.ReadToEndAsync();
                output = p.StandardOutput.ReadToEnd();
                if (!p.WaitForExit(120000)) p.Kill();
                output += err.Result;
                return p.ExitCode;
            }
        }

        /// <summary>Runs an action on a thread of its own, so a modal box left open fails the test instead of hanging it.</summary>
        internal static void OnUiThread(Action action)
        {
            Environment.SetEnvironmentVariable("DISPLAY", Display);
            Exception error = null;
            Thread t = new Thread(() => { try { action(); } catch (Exception ex) { error = ex; } }) { IsBackground = true };
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            if (!t.Join(120000)) throw new TimeoutException("the form did not finish (a message box left open?)");
            if (error != null) throw new Exception(error.Message, error);
        }
    }
}
