using System;
using System.Diagnostics;
using System.IO;

namespace Calleria.Tools.Common
{
    /// <summary>
    /// Makes a zip file with 7-Zip: the 7za.exe of the given tool folder (the install's Zip folder)
    /// when it is there, else the 7z command on the PATH (Debian's p7zip-full).
    /// </summary>
    public static class sevenZip
    {
        private static string localPath(string path)
        {
            return Path.DirectorySeparatorChar == '/' ? path.Replace('\\', '/') : path;
        }

        /// <summary>Adds the files of sourceFolder matching mask (and of its subfolders when recurse) to zipFile.</summary>
        public static void zip(string zipToolFolder, string zipFile, string sourceFolder, string mask, bool recurse)
        {
            string tool = Path.Combine(localPath(zipToolFolder), "7za.exe");
            if (!File.Exists(tool))
            {
                tool = "7z";
            }
            ProcessStartInfo psi = new ProcessStartInfo(tool, "a -tzip -y \"" + localPath(zipFile) + "\" \"" + Path.Combine(localPath(sourceFolder), mask) + "\"" + (recurse ? " -r" : ""));
            psi.UseShellExecute = false;
            psi.CreateNoWindow = true;
            psi.RedirectStandardOutput = true;
            psi.RedirectStandardError = true;
            using (Process p = Process.Start(psi))
            {
                string output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
                p.WaitForExit();
                if (p.ExitCode != 0)
                {
                    throw new Exception("7-Zip failed (" + p.ExitCode + "): " + output);
                }
            }
        }
    }
}
