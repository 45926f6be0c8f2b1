/*
 * Starts or stops IIS or a Windows service, or switches a SQL Server database between single-user
 * and multi-user mode. Each method writes a batch file, plus a script file for SQL, into the
 * current working directory and runs it through a hidden cmd.exe that the caller waits on. Fixed
 * file names are overwritten on every call and left in place afterwards.
 */
using System;
using System.Diagnostics;
using System.ServiceProcess;
using System.IO;
using System.IO.Ports;

namespace Calleria.Tools.Common
{
    static class SYSBatFileExecute
    {
        /// <summary>
        /// Writes "iisreset /stop" for stop or "iisreset" for start; any other action leaves the
        /// batch empty, so cmd runs nothing.
        /// </summary>
        public static void IISService(systemAPI.serviceAction actionFor)
        {
            string fileName = Directory.GetCurrentDirectory() + @"\vstplIISStartStop.bat";
            StreamWriter file = File.CreateText(fileName);
            if (actionFor == systemAPI.serviceAction.stop)
            {
                file.WriteLine("iisreset /stop");
            }
            else if (actionFor == systemAPI.serviceAction.start)
            {
                file.WriteLine("iisreset");
            }
            // The writer is closed before cmd.exe opens the file so that the command is on disk
            // when it runs.
            file.Flush(); file.Close();

            ProcessStartInfo StartInfo = new ProcessStartInfo("cmd.exe", "/c \"" + fileName + "\"");
            StartInfo.CreateNoWindow = true;
            StartInfo.UseShellExecute = false;
            Process ExeProcess = Process.Start(StartInfo);
            // Blocks the caller until the batch finishes; the exit code is never read, so a failed
            // command is not reported.
            ExeProcess.WaitForExit();
            ExeProcess.Close();
        }

        public static void WindowsService(string ServiceName, systemAPI.serviceAction actionFor)
        {
            string fileName = Directory.GetCurrentDirectory() + @"\vstplWindowsService.bat";
            StreamWriter file = File.CreateText(fileName);
            if (actionFor == systemAPI.serviceAction.stop)
            {
                file.WriteLine("NET STOP " + QuoteArgument(ServiceName));
            }
            else if (actionFor == systemAPI.serviceAction.start)
            {
                file.WriteLine("NET START " + QuoteArgument(ServiceName));
            }
            file.Flush(); file.Close();

            ProcessStartInfo StartInfo = new ProcessStartInfo("cmd.exe", "/c \"" + fileName + "\"");
            StartInfo.CreateNoWindow = true;
            StartInfo.UseShellExecute = false;
            Process ExeProcess = Process.Start(StartInfo);
            ExeProcess.WaitForExit();
            ExeProcess.Close();
        }

        public static void SQLUserAccess(string SQLInstanceName, string SQLUser, string SQLPassword, string UserAccesDatabaseName, bool SwitchToSingleUser)
        {
            string filePath = Directory.GetCurrentDirectory() + @"\vstplSQLOutput.txt";
            string fileName = Directory.GetCurrentDirectory() + @"\vstplSQLUserAccess.bat";
            string sqlFileName = Directory.GetCurrentDirectory() + @"\vstplSQLUserAccess.sql"; 

            string mlString;
            // The batch holds one osql line: credentials, then server, then -i for the script
            // written below and -o for the file that receives osql's output.
            mlString = "osql -U " + QuoteArgument(SQLUser) + " -P " + QuoteArgument(SQLPassword) + " -S ";
            string sqlServerName = "localhost";
            // Uses the default local instance unless a name is given, so "SQLEXPRESS" gives
            // localhost\SQLEXPRESS; a null instance name throws here before any file is written.
            if (SQLInstanceName.Trim().Length > 0)
            {
                sqlServerName = sqlServerName + @"\" + SQLInstanceName;
            }
            string mlString1 = mlString + QuoteArgument(sqlServerName);
            mlString = mlString1 + " -i \"" + sqlFileName + "\" -o \"" + filePath + "\"";
            StreamWriter myFile = File.CreateText(fileName);
            myFile.WriteLine(mlString);
            myFile.Flush(); myFile.Close();

            myFile = File.CreateText(sqlFileName);
            myFile.WriteLine("USE MASTER");
            myFile.WriteLine("GO");
            if (SwitchToSingleUser)
            {
                // The name is upper-cased and each ] is doubled inside the brackets, so my]db
                // becomes [MY]]DB].
                myFile.WriteLine("ALTER DATABASE [" + UserAccesDatabaseName.ToUpper().Replace("]", "]]") + "] SET SINGLE_USER");
                myFile.WriteLine("GO");
            }
            else
            {
                myFile.WriteLine("ALTER DATABASE [" + UserAccesDatabaseName.ToUpper().Replace("]", "]]") + "] SET MULTI_USER");
                myFile.WriteLine("GO");
            }
            myFile.Flush(); myFile.Close();

            ProcessStartInfo StartInfo = new ProcessStartInfo("cmd.exe", "/c \"" + fileName + "\"");
            StartInfo.CreateNoWindow = true;
            StartInfo.UseShellExecute = false;
            Process ExeProcess = Process.Start(StartInfo);
            ExeProcess.WaitForExit();
            ExeProcess.Close();
        }

        /// <summary>
        /// Removes embedded double quotes, doubles each % so cmd does not expand it, then wraps the
        /// result in quotes: ab"c%d becomes "abc%%d" and null becomes "".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            return "\"" + (value ?? "").Replace("\"", "").Replace("%", "%%") + "\"";
        }
    }
}
