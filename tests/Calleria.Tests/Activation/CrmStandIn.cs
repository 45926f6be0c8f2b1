// Starts the licence/CRM server stand-in (stubs/CrmServer/crm.py, which refuses every request) on a
// free port and points [CRM] ServerURL of a temporary Config.ini, set as the install path, at it.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using GarreDor.Common;

namespace Calleria.Tests.Activation
{
    public sealed class CrmStandIn : IDisposable
    {
        private readonly Process server;
        private readonly string folder = Path.Combine(Path.GetTempPath(), "crm-" + Guid.NewGuid().ToString("N"));
        public readonly string ServerURL;

        public CrmStandIn()
        {
            int port = Calleria.Tests.Support.SqlStandIn.FreePort();
            string script = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "stubs", "CrmServer", "crm.py"));
            server = Process.Start(new ProcessStartInfo("python3", "\"" + script + "\" " + port) { UseShellExecute = false, RedirectStandardOutput = true });
            server.StandardOutput.ReadLine();
            Directory.CreateDirectory(folder);
            ServerURL = "http://127.0.0.1:" + port + "/";
            File.WriteAllText(Path.Combine(folder, "Config.ini"), "[CRM]\r\nServerURL=" + ServerURL + "\r\n");
            GlobalVariables.installpath = folder;
        }

        public void Dispose()
        {
            server.Kill();
            server.WaitForExit();
            Directory.Delete(folder, true);
        }
    }
}
