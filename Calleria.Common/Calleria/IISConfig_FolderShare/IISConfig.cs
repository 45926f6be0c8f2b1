using System;
using System.Diagnostics;
using Calleria.Tools.Common;

namespace Calleria.IISConfig_FolderShare
{
    /// <summary>
    /// Restarts of an IIS site and of its application pool through IIS's appcmd: run directly, or
    /// (the CMD variant) through an elevated CMD.exe. A restart that cannot run or that appcmd
    /// reports as failed throws, with appcmd's message.
    /// </summary>
    public static class IISConfig
    {
        private static string appcmd = Environment.ExpandEnvironmentVariables(@"%windir%\system32\inetsrv\appcmd.exe");

        public static void reStartIISSite(string siteName)
        {
            runAppCmd("stop site /site.name:\"" + siteName + "\"");
            runAppCmd("start site /site.name:\"" + siteName + "\"");
        }

        public static void reStartIISApplicationPool(string appPoolName)
        {
            runAppCmd("recycle apppool /apppool.name:\"" + appPoolName + "\"");
        }

        /// <summary>
        /// appPool false restarts the site, true recycles the application pool of that name.
        /// </summary>
        public static void reStartIISSiteCMD(string name, bool appPool)
        {
            string command = appPool ? "recycle apppool /apppool.name:\"" + name + "\""
                : "stop site /site.name:\"" + name + "\" & \"" + appcmd + "\" start site /site.name:\"" + name + "\"";
            systemAPI.excuteRunProcessAsAdministrator("CMD.exe", "/C \"\"" + appcmd + "\" " + command + "\"", false);
        }

        private static void runAppCmd(string arguments)
        {
            ProcessStartInfo psi = new ProcessStartInfo(appcmd, arguments);
            psi.UseShellExecute = false;
            psi.CreateNoWindow = true;
            psi.RedirectStandardOutput = true;
            using (Process p = Process.Start(psi))
            {
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                if (p.ExitCode != 0)
                {
                    throw new Exception(output.Trim());
                }
            }
        }
    }
}
