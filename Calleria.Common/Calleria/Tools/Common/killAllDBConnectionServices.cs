using System;

namespace Calleria.Tools.Common
{
    /// <summary>
    /// Stops the product's Windows services that hold database connections (melteLor and the
    /// DataSync service IxreVia) before a database is taken for exclusive use. A service that is
    /// not installed or cannot be asked is left alone.
    /// </summary>
    public static class killAllDBConnectionServices
    {
        public static void kill()
        {
            foreach (string serviceName in new string[] { "melteLor", "IxreVia" })
            {
                try
                {
                    if (systemAPI.ServiceIsRunning(serviceName, Environment.MachineName))
                    {
                        systemAPI.WindowsService(serviceName, systemAPI.serviceAction.stop);
                    }
                }
                catch
                {
                }
            }
        }
    }
}
