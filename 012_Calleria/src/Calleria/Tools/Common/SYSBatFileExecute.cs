/*
 * Carries out service and database actions by writing a small batch file into the current
 * directory and running it through a hidden cmd.exe, then waiting until it ends. Each method
 * overwrites its own fixed batch file name on every call, so calls to the same method share one
 * file. Only stop and start from systemAPI.serviceAction write a command; any other value runs an
 * empty batch file.
 */
using System;
using System.IO;

namespace Calleria.Tools.Common
{
    static class SYSBatFileExecute
    {
        public static void IISService(systemAPI.serviceAction actionFor)
        {

            // The batch file path depends on the process's current directory, which must be
            // writable.
            string _batFileName = System.IO.Directory.GetCurrentDirectory() + @"\vstplIISStartStop.bat";
            StreamWriter sw = File.CreateText(_batFileName);
            if (actionFor == systemAPI.serviceAction.stop)
            {
                sw.WriteLine(@"iisreset /stop");
            }
            else if (actionFor == systemAPI.serviceAction.start)
            {
                sw.WriteLine(@"iisreset");
            }
            sw.Flush();
            sw.Close();

            // The path is wrapped in quotes so that a current directory with spaces still runs.
            // With UseShellExecute off, CreateNoWindow keeps the console hidden.
            System.Diagnostics.ProcessStartInfo processInfo = new System.Diagnostics.ProcessStartInfo("cmd.exe", "/c \"" + _batFileName + "\"");
            processInfo.CreateNoWindow = true;
            processInfo.UseShellExecute = false;
            System.Diagnostics.Process process = System.Diagnostics.Process.Start(processInfo);
            process.WaitForExit();
            process.Close();
        }
        public static void WindowsService(string ServiceName, systemAPI.serviceAction actionFor)
        {
            string _batFileName = System.IO.Directory.GetCurrentDirectory() + @"\vstplWindowsService.bat";
            // Quotes are removed from the name and the result is wrapped in one pair, so a name
            // such as My "Svc" becomes "My Svc" as a single NET argument.
            string _serviceName = "\"" + ServiceName.Replace("\"", "") + "\"";
            StreamWriter sw = File.CreateText(_batFileName);
            if (actionFor == systemAPI.serviceAction.stop)
            {
                sw.WriteLine(@"NET STOP " + _serviceName);
            }
            else if (actionFor == systemAPI.serviceAction.start)
            {
                sw.WriteLine(@"NET START " + _serviceName);
            }
            sw.Flush();
            sw.Close();

            System.Diagnostics.ProcessStartInfo processInfo = new System.Diagnostics.ProcessStartInfo("cmd.exe", "/c \"" + _batFileName + "\"");
            processInfo.CreateNoWindow = true;
            processInfo.UseShellExecute = false;
            System.Diagnostics.Process process = System.Diagnostics.Process.Start(processInfo);
            process.WaitForExit();
            process.Close();
        }
        public static void SQLUserAccess(string SQLInstanceName, string SQLUser, string SQLPassword, string UserAccesDatabaseName, bool SwitchToSingleUser)
        {
            string excuteOutputFile = System.IO.Directory.GetCurrentDirectory() + @"\vstplSQLOutput.txt";
            string _batFileName = System.IO.Directory.GetCurrentDirectory() + @"\vstplSQLUserAccess.bat";
            string _sqlFileName = System.IO.Directory.GetCurrentDirectory() + @"\vstplSQLUserAccess.sql";

            // The user and password are passed to the batch through environment variables and
            // expanded late, so they are not stored in the file nor parsed as commands.
            string _ExcuteCommand = @"osql -U ""!VSTPL_SQLUSER!"" -P ""!VSTPL_SQLPWD!"" -S localhost";
            // A non-empty instance name is added after a backslash, so SQLEXPRESS gives -S
            // localhost\SQLEXPRESS; an empty or blank one targets the default instance.
            if (SQLInstanceName.Trim().Length > 0)
            {
                _ExcuteCommand += "\\" + SQLInstanceName;
            }
            // Results and errors from osql go to vstplSQLOutput.txt. This method does not read
            // that file or check an exit code.
            _ExcuteCommand = _ExcuteCommand + @" -i """ + _sqlFileName + @""" -o """ + excuteOutputFile + @"""";

            StreamWriter sw = File.CreateText(_batFileName);
            // Delayed expansion must be on for the !VAR! references in the osql line to be
            // replaced by the variable values.
            sw.WriteLine("setlocal EnableDelayedExpansion");
            sw.WriteLine(_ExcuteCommand);
            sw.Flush();
            sw.Close();

            // The name is upper-cased and bracket-quoted with any ] doubled, so my]db becomes
            // [MY]]DB].
            string _databaseName = "[" + UserAccesDatabaseName.ToUpper().Replace("]", "]]") + "]";

            sw = File.CreateText(_sqlFileName);
            sw.WriteLine("USE MASTER");
            sw.WriteLine("GO");
            // SINGLE_USER limits the database to one connection; MULTI_USER sets it back to
            // allowing many.
            if (SwitchToSingleUser)
            {
                sw.WriteLine("ALTER DATABASE " + _databaseName + " SET SINGLE_USER");
                sw.WriteLine("GO");
            }
            else
            {
                sw.WriteLine("ALTER DATABASE " + _databaseName + " SET MULTI_USER");
                sw.WriteLine("GO");
            }
            sw.Flush();
            sw.Close();


            System.Diagnostics.ProcessStartInfo processInfo = new System.Diagnostics.ProcessStartInfo("cmd.exe", "/c \"" + _batFileName + "\"");
            processInfo.CreateNoWindow = true;
            processInfo.UseShellExecute = false;
            // These variables are set only in the child process's environment, where the batch
            // file reads them.
            processInfo.EnvironmentVariables["VSTPL_SQLUSER"] = SQLUser;
            processInfo.EnvironmentVariables["VSTPL_SQLPWD"] = SQLPassword;
            System.Diagnostics.Process process = System.Diagnostics.Process.Start(processInfo);
            process.WaitForExit();
            process.Close();
        }
    }
}
