/*
 * Reports whether any running process has exactly the given name, matched case-sensitively against
 * the name without its extension; any error while listing processes yields false.
 */
using System.Linq;
using System.Diagnostics;

namespace Calleria.Tools.Common
{
    public class Task
    {
        public bool taskList(string processName)
        {
            try
            {
                bool taskFound = false;

                Process p = Process.GetProcesses().Where(pr => pr.ProcessName == processName).FirstOrDefault();

                if (p != null)
                {
                    taskFound = true;
                }
                return taskFound;
            }
            catch
            {
                return false;
            }
        }
    }
}
