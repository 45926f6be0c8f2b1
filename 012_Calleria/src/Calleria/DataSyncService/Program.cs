using System.Runtime.CompilerServices;
using System.ServiceProcess;

[assembly: InternalsVisibleTo("Calleria.Tests")]

namespace Calleria.DataSyncService
{
    static class Program
    {
        /// <summary>
        /// The main entry point: runs the DataSync service (started by the service manager, or
        /// mono-service here).
        /// </summary>
        static void Main()
        {
            ServiceBase.Run(new ServiceBase[] { new Service() });
        }
    }
}
