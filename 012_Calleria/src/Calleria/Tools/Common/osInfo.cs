/*
 * Tells whether the running Windows version is 5.1, the version number of Windows XP; systemAPI
 * uses this to skip the runas verb there.
 */
using System;

namespace Calleria.Tools.Common
{
    public static class osInfo
    {
        public static bool isXPSystem()
        {
            OperatingSystem os = Environment.OSVersion;
            if (os.Version.Major.Equals(5) && os.Version.Minor.Equals(1))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
     
    }
}
