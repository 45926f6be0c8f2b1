using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;

namespace Calleria.Activation
{
    /// <summary>
    /// This machine's system ID, which the licence (SecureId), node_master and the backup settings
    /// are tied to. The new version hashes the machine name with the hardware addresses; the old
    /// version (oldVersion, kept for migration) hashed the machine name only.
    /// </summary>
    public static class NewVersionSystemID
    {
        public static string get()
        {
            string macs = string.Join(",", NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Select(n => n.GetPhysicalAddress().ToString())
                .Where(m => m.Length > 0 && !m.Trim('0').Equals(""))
                .OrderBy(m => m));
            return hash(SHA256.Create(), Environment.MachineName.ToUpper() + "|" + macs);
        }

        internal static string oldVersion()
        {
            return hash(MD5.Create(), Environment.MachineName.ToUpper());
        }

        private static string hash(HashAlgorithm algorithm, string value)
        {
            using (algorithm)
            {
                return BitConverter.ToString(algorithm.ComputeHash(Encoding.UTF8.GetBytes(value))).Replace("-", "");
            }
        }
    }
}
