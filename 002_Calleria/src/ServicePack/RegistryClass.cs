using System;
using Microsoft.Win32;

namespace CalleriaSoft.Common
{
    /// <summary>
    /// The values the setup writes under HKEY_LOCAL_MACHINE\SOFTWARE\CalleriaSoft (InstallPath,
    /// InstallProcess). Under Mono the registry is file-backed (MONO_REGISTRY_PATH).
    /// </summary>
    public class RegistryClass
    {
        private const string SubKey = @"SOFTWARE\CalleriaSoft";

        /// <summary>The value as text, or null when the key or value is missing.</summary>
        public string Read(string KeyName)
        {
            using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(SubKey))
            {
                if (rk == null)
                {
                    return null;
                }
                object value = rk.GetValue(KeyName);
                return (value == null) ? null : value.ToString();
            }
        }
    }
}
