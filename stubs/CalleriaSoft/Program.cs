// Stand-in for CalleriaSoft.exe, the product's main program, which is not one of these parts: the
// ServicePack starts <install>\Bin\CalleriaSoft.exe after a successful apply (runProductExe). It only
// records that it was started: one line in <install>\Log\CalleriaSoft_yyyyMMdd.log (<install> is
// the folder above its Bin), then ends.
using System;
using System.IO;
using System.Reflection;

namespace CalleriaSoft.StandIn
{
    static class Program
    {
        static void Main(string[] args)
        {
            // Mono keeps a started path's backslashes (runProductExe's "<install>\Bin\CalleriaSoft.exe").
            string bin = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location.Replace('\\', '/'));
            string log = Path.Combine(Path.GetDirectoryName(bin), "Log");
            Directory.CreateDirectory(log);
            File.AppendAllText(Path.Combine(log, "CalleriaSoft_" + DateTime.Now.ToString("yyyyMMdd") + ".log"),
                DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " CalleriaSoft.exe (stand-in) started in " + Environment.CurrentDirectory + " with arguments [" + string.Join(" ", args) + "]" + Environment.NewLine);
        }
    }
}
