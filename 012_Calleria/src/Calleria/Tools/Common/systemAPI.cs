/*
 * Gathers Windows helpers: checks for addresses and URIs, short paths, ping, process killing,
 * folder rights and creation, system folder lookup, service queries and control, service
 * installation, and listing computers on the network. Actions that need elevation go through
 * excuteRunProcessAsAdministrator, which starts the program through the shell with the runas verb
 * except on Windows XP and, by default, waits for it to end. Service checks read
 * ServiceController.Status and either return a flag or rethrow failures with the message only. The
 * three network lists walk the same WinNT: directory tree and share one common instance for name
 * resolution.
 */
using Microsoft.Build.Utilities;
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.IO;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Net;
using System.Net.NetworkInformation;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;

namespace Calleria.Tools.Common
{
    static class systemAPI
    {
        /// <summary>
        /// MAX_PATH constant
        /// </summary>
        const int MAX_PATH = 255;
        /// <summary>
        /// Win32 call that writes the short 8.3 form of an existing path into the buffer and
        /// returns the number of characters written, or 0 on failure.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern uint GetShortPathName(
               string lpszLongPath,
               [Out] char[] lpszShortPath,
               int cchBuffer);
        public static bool IPAddressValidate(string inputIPAddress)
        {
            IPAddress _IPAddress = null;
            // Accepts both IPv4 and IPv6 text; the parsed address is discarded.
            return IPAddress.TryParse(inputIPAddress, out _IPAddress);
        }
        public static bool IsValidUri(string url)
        {
            Uri uriResult;
            // Because relative URIs are allowed, many strings without a scheme, such as a plain
            // file name, also count as valid.
            return Uri.TryCreate(url, UriKind.RelativeOrAbsolute, out uriResult);
        }
        public static string GetShortPath(string path)
        {
            var shortPath = new char[1024];
            uint length = GetShortPathName(path, shortPath, shortPath.Length);
            var str = new string(shortPath);
            // The returned length trims the 1024-character buffer down to the path itself; a
            // failed call returns 0 and so gives an empty string.
            return str.Substring(0, (int)length);
        }
        public static string PingStatus(string systemName)
        {

            Ping ping = new Ping();
            // Waits at most 1000 ms and returns the IPStatus name, such as Success or TimedOut.
            PingReply reply = ping.Send(systemName, 1000);
            if (reply != null)
            {
                return reply.Status.ToString();
            }
            return "No reply";
        }

        public static bool KillTaskFileProcessByID(int id, bool waitForExit = false)
        {
            try
            {
                // Id 0 is treated as nothing to kill and reported as success.
                if (id.Equals(0))
                    return true;
                using (Process p = Process.GetProcessById(id))
                {
                    // The method returns false only for a process that has already exited.
                    if (p == null || p.HasExited)
                        return false;
                    p.Kill();
                    if (waitForExit)
                    {
                        p.WaitForExit();
                    }
                    return true;
                }
            }
            catch
            {
                // Any exception, such as no process having this id or Kill being refused, is
                // reported as true.
                return true;
            }
        }

        public static void AddDirectorySecurity(string DirectoryName)
        {
            try
            {
                DirectoryInfo dInfo = new DirectoryInfo(DirectoryName);
                DirectorySecurity dSecurity = dInfo.GetAccessControl();
                // Grants the Everyone group full control. ObjectInherit and ContainerInherit apply
                // the rule to files and subfolders, and NoPropagateInherit stops it at the direct
                // children. Errors are ignored.
                dSecurity.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), FileSystemRights.FullControl, InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit, PropagationFlags.NoPropagateInherit, AccessControlType.Allow));
                dInfo.SetAccessControl(dSecurity);
            }
            catch
            {
            }
        }
        public static void RemoveDirectorySecurity(string DirectoryName)
        {
            try
            {
                DirectoryInfo dInfo = new DirectoryInfo(DirectoryName);
                DirectorySecurity dSecurity = dInfo.GetAccessControl();
                // Removes a rule built the same way as the one AddDirectorySecurity adds; as
                // there, errors are ignored.
                dSecurity.RemoveAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), FileSystemRights.FullControl, InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit, PropagationFlags.NoPropagateInherit, AccessControlType.Allow));
                dInfo.SetAccessControl(dSecurity);
            }
            catch
            {
            }
        }
        public static string GetSystemDirectory()
        {
            string directory = System.Environment.GetEnvironmentVariable("windir");

            // On a 64-bit system this returns SysWOW64, the folder for 32-bit system files, and
            // otherwise System32. The windir value read first is replaced in both branches.
            if (Environment.Is64BitOperatingSystem)
            {
                directory = System.Environment.ExpandEnvironmentVariables(@"%windir%\SysWOW64");
            }
            else
            {
                directory = System.Environment.ExpandEnvironmentVariables(@"%windir%\System32");
            }

            return directory;
        }
        public static string GetProgramFilesDirectory()
        {

            string directory = System.Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            // An empty special-folder path is returned unchanged.
            if (directory.Equals("")) return directory;

            DirectoryInfo dInfo = new DirectoryInfo(directory);
            // Removes the folder's own name from its full path to get its parent, then appends
            // Program Files (x86) on 64-bit systems and Program Files otherwise.
            directory = dInfo.FullName.Replace(dInfo.Name, "") + @"\";
            if (Environment.Is64BitOperatingSystem)
            {
                directory += @"\Program Files (x86)";
            }
            else
            {
                directory += @"\Program Files";
            }

            return directory;
        }
        public static string folderCreate(string folder)
        {
            // The segment after the final backslash is taken as a file name and never created, so
            // a folder path needs a trailing backslash for its last folder to be made.
            string[] folderList = folder.Split('\\');

            string _folder = "";
            // Example: D:\data\logs\app.txt splits into D:, data, logs and app.txt. The loop
            // covers the first three: it starts from D:, creates D:\data and D:\data\logs, and
            // returns D:\data\logs.
            for (int i = 0; i <= folderList.Length - 2; i++)
            {
                if (folderList[i].ToString().Trim().Length > 0)
                {
                    // A segment containing a colon is a drive and restarts the path; empty
                    // segments from doubled backslashes are skipped.
                    if (folderList[i].IndexOf(":") > -1)
                    {
                        _folder = folderList[i];
                    }
                    else
                    {
                        _folder = _folder + @"\" + folderList[i];
                        if (!Directory.Exists(_folder))
                        {
                            Directory.CreateDirectory(_folder);
                        }
                    }
                }
            }
            return _folder;
        }

        public static bool RestartWindowsService(string serviceName)
        {
            // Waits up to 100 polls of 100 ms, about ten seconds, for the stop to finish before
            // giving up and returning false.
            const int maxWaitLimit = 100;
            const int sleepTime = 100;
            try
            {
                ServiceController sc = new ServiceController(serviceName);
                sc.Refresh();
                if (sc.Status != ServiceControllerStatus.Stopped)
                {
                    sc.Stop();
                    int i = 0;
                    while (sc.Status != ServiceControllerStatus.Stopped)
                    {
                        sc.Refresh();
                        Thread.Sleep(sleepTime);
                        i++;
                        if (i >= maxWaitLimit)
                        {
                            return false;
                        }
                    }
                    // Start is requested without waiting for the service to reach Running, so true
                    // means only that the start was asked for.
                    sc.Start();
                    return true;
                }
                else
                {
                    sc.Start();
                    return true;
                }
            }
            catch (Exception)
            {
                // Any exception, such as an unknown service name or missing rights, gives false.
                return false;
            }

        }
        /// <summary>
        /// One shared common instance resolves computer names to addresses for the network listing
        /// methods.
        /// </summary>
        static common pv_common = new common();
        public static void RegisterASPNetVersion()
        {
            // Runs aspnet_regiis -i from the .NET Framework 4 folder with elevation and waits for
            // it to finish.
            string pathToDotNet = ToolLocationHelper.GetPathToDotNetFramework(TargetDotNetFrameworkVersion.Version40);
            excuteRunProcessAsAdministrator(pathToDotNet + @"\" + @"aspnet_regiis.exe", "-i", false);
        }
        public static void installService(string serviceExeFullPath)
        {
            // A missing executable makes the call return quietly without running InstallUtil.
            if (!File.Exists(serviceExeFullPath))
            {
                return;
            }

            string _serviceExeFullPath = "\"" + serviceExeFullPath + "\"";
            string pathToDotNet = ToolLocationHelper.GetPathToDotNetFramework(TargetDotNetFrameworkVersion.Version40);
            excuteRunProcessAsAdministrator(pathToDotNet + @"\" + @"InstallUtil.exe", @" " + _serviceExeFullPath, false);
        }
        public static void unInstallService(string serviceExeFullPath)
        {
            if (!File.Exists(serviceExeFullPath))
            {
                return;
            }
            string _serviceExeFullPath = "\"" + serviceExeFullPath + "\"";
            string pathToDotNet = ToolLocationHelper.GetPathToDotNetFramework(TargetDotNetFrameworkVersion.Version40);
            // The /u switch makes InstallUtil uninstall the service in the quoted executable.
            excuteRunProcessAsAdministrator(pathToDotNet + @"\" + @"InstallUtil.exe", @" /u " + _serviceExeFullPath, false);
        }

        public static void WindowsService(string serviceName, serviceAction actionFor)
        {
            // Quotes are stripped and the name is wrapped in one pair so it reaches NET as a
            // single argument; values other than stop and start do nothing.
            string _serviceName = serviceName.Replace("\"", "");
            if (actionFor == serviceAction.stop)
            {
                excuteRunProcessAsAdministrator("CMD.exe", @"/C NET STOP " + "\"" + _serviceName + "\"", false);
            }
            else if (actionFor == serviceAction.start)
            {
                excuteRunProcessAsAdministrator("CMD.exe", @"/C NET START " + "\"" + _serviceName + "\"", false);
            }
        }
        /// <summary>
        /// W3SVC is the service name of the IIS web publishing service.
        /// </summary>
        public static readonly string IISServiceName = "W3SVC";
        /// <summary>
        /// Reports only by throwing: reading Status of a service that does not exist throws, and
        /// the rethrown message has each Service replaced by IIS Service.
        /// </summary>
        public static void IISServiceIsInstalled()
        {
            try
            {
                ServiceController sc = new ServiceController(IISServiceName);
                string serviceStatus = sc.Status.ToString();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message.Replace("Service", "IIS Service"));
            }
        }
        public static void IISServiceIsRunning()
        {
            try
            {
                ServiceController sc = new ServiceController(IISServiceName);
                // Any state other than Running, including start or stop pending, raises an
                // exception.
                if (!sc.Status.Equals(ServiceControllerStatus.Running))
                {
                    throw new Exception("IIS Service Not Running");
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message.Replace("Service", "IIS Service"));
            }
        }
        public static bool SQLServiceIsRunning(string serviceName)
        {
            try
            {
                ServiceController sc = new ServiceController(serviceName);
                // Returns false for any state other than Running, so a pending state counts
                // neither as running here nor as stopped in SQLServiceIsStoped.
                if (!sc.Status.Equals(ServiceControllerStatus.Running))
                {
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                // Only the message is kept when rethrowing; the original exception type and stack
                // trace are not passed on.
                throw new Exception(ex.Message);
            }

        }
        public static bool SQLServiceIsStoped(string serviceName)
        {
            try
            {
                ServiceController sc = new ServiceController(serviceName);
                if (!sc.Status.Equals(ServiceControllerStatus.Stopped))
                {
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        public static bool ServiceIsRunning(string serviceName, string systemName)
        {
            try
            {
                // The second argument names the machine whose service is queried, so the caller
                // needs rights to query services on that machine.
                ServiceController sc = new ServiceController(serviceName, systemName);
                if (!sc.Status.Equals(ServiceControllerStatus.Running))
                {
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        public static bool ServiceIsStoped(string serviceName, string systemName)
        {
            try
            {
                ServiceController sc = new ServiceController(serviceName, systemName);
                if (!sc.Status.Equals(ServiceControllerStatus.Stopped))
                {
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Plain iisreset stops and restarts IIS, which serves as the start action; other values do
        /// nothing.
        /// </summary>
        public static void IISService(serviceAction actionFor)
        {
            if (actionFor == serviceAction.stop)
            {
                excuteRunProcessAsAdministrator("CMD.exe", @"/C iisreset /stop", false);
            }
            else if (actionFor == serviceAction.start)
            {
                excuteRunProcessAsAdministrator("CMD.exe", @"/C iisreset", false);
            }
        }
        public static void excuteRunProcessAsAdministrator(string serviceExeFullPath, string parameters, bool noWait)
        {
            ProcessStartInfo proc = new ProcessStartInfo();
            // The shell must be used for the runas verb to raise the UAC prompt. No verb is set on
            // XP, where isXPSystem returns true.
            proc.UseShellExecute = true;
            // The working directory is the folder of the program path with quotes removed; for a
            // bare name such as CMD.exe it is empty.
            proc.WorkingDirectory = Path.GetDirectoryName(serviceExeFullPath.Replace("\"", ""));
            proc.FileName = serviceExeFullPath;

            if (!osInfo.isXPSystem())
            {
                proc.Verb = "runas";
            }
            proc.Arguments = parameters;
            proc.ErrorDialog = false;
            proc.CreateNoWindow = false;
            proc.WindowStyle = ProcessWindowStyle.Hidden;

            Process p = Process.Start(proc);
            // With noWait false the call blocks until the program exits; its exit code is not
            // checked.
            if (!noWait)
            {
                p.WaitForExit();
            }
        }
        public static void OpenFolder(string folderName)
        {
            // Quoting lets explorer open a folder whose path contains spaces.
            string _folderName = "\"" + folderName + "\"";

            Process.Start("explorer.exe", _folderName);
        }
        /// <summary>
        /// Looks up processes on this machine by name without the .exe extension and returns true
        /// if at least one is found.
        /// </summary>
        public static bool IsProcessOpen(string name)
        {

            //here we're going to get a list of all running processes on
            //the computer
            if (Process.GetProcessesByName(name).Length > 0)
                return true;

            return false;
        }
        /// <summary>
        /// Get List Of Network Computer Name And Computer IP List
        /// return item1 = computername , item2 = computer IP, If not resolved, the error message
        /// </summary>
        /// <param name="includeCurrentSystem"></param>
        /// <returns></returns>
        public static List<Tuple<string, string>> ListNetworkComputersNameIP(bool includeCurrentSystem)
        {
            List<Tuple<string, string>> networkComputers = new List<Tuple<string, string>>();
            string classSchemaName = "Computer";
            DirectoryEntry root = new DirectoryEntry("WinNT:");
            // The WinNT: root lists domains and workgroups, and their children are the members.
            // Only entries whose schema class contains computer, ignoring case, are kept.
            foreach (DirectoryEntry computers in root.Children)
            {
                foreach (DirectoryEntry computer in computers.Children)
                {
                    if (computer.SchemaClassName.ToLower().Contains(classSchemaName.ToLower()))
                    {
                        bool isInclude = true;
                        if (!includeCurrentSystem)
                        {
                            // With includeCurrentSystem false, this machine is left out by
                            // comparing names while ignoring case.
                            if (Environment.MachineName.ToLower().Equals(computer.Name.ToLower()))
                                isInclude = false;
                        }
                        if (isInclude)
                        {
                            string ip = "";
                            try
                            {
                                IPAddress _iPAddress = pv_common.getNetwrokSystemIP(computer.Name);
                                ip = _iPAddress.ToString();
                            }
                            catch (Exception ex)
                            {
                                ip = ex.Message;
                            }

                            networkComputers.Add(new Tuple<string, string>(computer.Name, ip));
                        }
                    }
                }
            }
            return networkComputers;
        }
        /// <summary>
        /// Get List Of Network Computer Name, 
        /// </summary>
        /// <param name="includeCurrentSystem"></param>
        /// <returns></returns>
        public static List<string> ListNetworkComputersName(bool includeCurrentSystem)
        {
            // Walks the same tree with the same filter as ListNetworkComputersNameIP but returns
            // only names, without resolving any address.
            List<string> networkComputers = new List<string>();
            string classSchemaName = "Computer";
            DirectoryEntry root = new DirectoryEntry("WinNT:");
            foreach (DirectoryEntry computers in root.Children)
            {
                foreach (DirectoryEntry computer in computers.Children)
                {
                    if (computer.SchemaClassName.ToLower().Contains(classSchemaName.ToLower()))
                    {
                        bool isInclude = true;
                        if (!includeCurrentSystem)
                        {
                            if (Environment.MachineName.ToLower().Equals(computer.Name.ToLower()))
                                isInclude = false;
                        }
                        if (isInclude)
                        {
                            networkComputers.Add(computer.Name);
                        }
                    }
                }
            }
            return networkComputers;
        }
        /// <summary>
        /// Get List Of Network Computer IP
        /// </summary>
        /// <param name="includeCurrentSystem"></param>
        /// <returns></returns>
        public static List<string> ListNetworkComputersIP(bool includeCurrentSystem)
        {
            // Uses the same traversal and filter as the other two lists but returns addresses
            // only.
            List<string> networkComputers = new List<string>();
            string classSchemaName = "Computer";
            DirectoryEntry root = new DirectoryEntry("WinNT:");
            foreach (DirectoryEntry computers in root.Children)
            {
                foreach (DirectoryEntry computer in computers.Children)
                {
                    if (computer.SchemaClassName.ToLower().Contains(classSchemaName.ToLower()))
                    {
                        bool isInclude = true;
                        if (!includeCurrentSystem)
                        {
                            if (Environment.MachineName.ToLower().Equals(computer.Name.ToLower()))
                                isInclude = false;
                        }
                        if (isInclude)
                        {
                            // A computer whose name cannot be resolved is skipped, so the list
                            // holds only resolved addresses.
                            try
                            {
                                IPAddress _iPAddress = pv_common.getNetwrokSystemIP(computer.Name);
                                networkComputers.Add(_iPAddress.ToString());
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
            }
            return networkComputers;
        }
        /// <summary>
        /// stop is 0 and start is 1; the methods that take this enum act only on these two values.
        /// </summary>
        public enum serviceAction
        {
            stop = 0,
            start
        }
    }
}
