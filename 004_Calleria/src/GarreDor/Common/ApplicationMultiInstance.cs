using System.IO;
using System.Reflection;

namespace GarreDor.Common
{
    /// <summary>
    /// One running copy of the program at a time: the first copy holds a lock on a file named after
    /// the program in the temp folder while it runs, so isRunning is true in any later copy.
    /// </summary>
    public static class ApplicationMultiInstance
    {
        private static FileStream instanceLock;

        public static bool isRunning()
        {
            if (instanceLock != null)
                return false;
            string name = Assembly.GetEntryAssembly().GetName().Name;
            FileStream fs = new FileStream(Path.Combine(Path.GetTempPath(), name + ".instance.lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
            try
            {
                fs.Lock(0, 1);
            }
            catch (IOException)
            {
                fs.Dispose();
                return true;
            }
            instanceLock = fs;
            return false;
        }
    }
}
