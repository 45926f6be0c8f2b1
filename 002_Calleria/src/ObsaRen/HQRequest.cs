using System;
using Calleria.Tools.Common;

namespace ObsaRen
{
    /// <summary>
    /// Asks the HQ server of an outlet for its database version.
    /// </summary>
    public class HQRequest
    {
        /// <summary>
        /// Reads registration_master.rm_version from the HQ server's database: through
        /// hqConnectionString when given, else through the connection the outlet keeps in
        /// hq_server_registry. Any failure leaves HQVersion unset.
        /// </summary>
        public void HQServerVersionRequest(ref objHQVersion HQVersionObj, string hqConnectionString)
        {
            try
            {
                if (hqConnectionString.Trim().Equals(""))
                {
                    object hqConnection = SQLCMD.executeScalar("select hsr_hq_connection from hq_server_registry", HQCommon.Outlet_SQL_CSB.ConnectionString, 500);
                    hqConnectionString = (hqConnection == null) ? "" : hqConnection.ToString();
                }

                object hqVersion = SQLCMD.executeScalar("select rm_version from registration_master", hqConnectionString, 500);
                if (hqVersion != null && hqVersion != DBNull.Value)
                {
                    HQVersionObj.HQVersion = hqVersion.ToString();
                }
            }
            catch
            {
            }
        }
    }
}
