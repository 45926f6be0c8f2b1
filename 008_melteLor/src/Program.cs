/*
 * Starts the process as a Windows service that hosts the Service class.
 */
using System.ServiceProcess;

namespace melteLor
{
    internal static class Program
    {
        private static void Main()
        {
            ServiceBase.Run(new Service());
        }
    }
}
