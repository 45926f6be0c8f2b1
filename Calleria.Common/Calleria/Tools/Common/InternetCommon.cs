using System;
using System.IO;
using System.Net;

namespace Calleria.Tools.Common
{
    /// <summary>
    /// Internet reachability and this site's public address, through the addresses in the
    /// [Internet] section of &lt;installpath&gt;\Config.ini: CheckURL (any HTTP answer means the
    /// internet is reachable) and IPEchoURL (answers the caller's public IP as text).
    /// </summary>
    public static class InternetCommon
    {
        private static string setting(string key)
        {
            string installPath = GarreDor.Common.GlobalVariables.installpath;
            if (String.IsNullOrEmpty(installPath))
            {
                installPath = new common().getInstallPath();
            }
            return new IniFile(Path.Combine(installPath, "Config.ini")).Read(key, "Internet").Trim();
        }

        public static bool IsInternetAvailable()
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(setting("CheckURL"));
                request.Timeout = 10000;
                request.GetResponse().Close();
                return true;
            }
            catch (WebException ex)
            {
                // A server that answers, even with an error status, is reachable.
                return ex.Response != null;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>The public IP address, or "" when it cannot be had.</summary>
        public static string GetInternetIP()
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    return client.DownloadString(setting("IPEchoURL")).Trim();
                }
            }
            catch
            {
                return "";
            }
        }
    }
}
