using System;
using System.IO;
using System.Web;

/// <summary>
/// The site's log: errors and information lines appended to App_Data/Log/yyyyMMdd.txt under the
/// site folder. Logging never throws into the page.
/// </summary>
public static class Log
{
    private static readonly object sync = new object();

    public static void writeLog(Exception ex)
    {
        write("ERROR " + ex.GetType().FullName + ": " + ex.Message + Environment.NewLine + ex.StackTrace);
    }

    public static void writeInformation(string information)
    {
        write("INFO " + information);
    }

    private static void write(string text)
    {
        try
        {
            string folder = Path.Combine(HttpRuntime.AppDomainAppPath ?? AppDomain.CurrentDomain.BaseDirectory, "App_Data", "Log");
            lock (sync)
            {
                Directory.CreateDirectory(folder);
                File.AppendAllText(Path.Combine(folder, DateTime.Now.ToString("yyyyMMdd") + ".txt"),
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + text + Environment.NewLine);
            }
        }
        catch
        {
        }
    }
}
