using System;
using System.Data.SqlClient;
using GarreDor.Common;
using Calleria.Tools.Common;

namespace ObsaRen
{
    /// <summary>
    /// The outlet server's own database connection and its place in an HQ-outlet chain.
    /// </summary>
    public static class HQCommon
    {
        public static SqlConnectionStringBuilder Outlet_SQL_CSB;

        public static void setSQLConnection()
        {
            GlobalVariables.ReadINI();

            Outlet_SQL_CSB = new SqlConnectionStringBuilder(GlobalVariables.SqlConnectionString);
            Outlet_SQL_CSB.WorkstationID = "VSTSP";
        }

        /// <summary>
        /// "HQ" for a head office server, "OS" for an outlet server, "" for a stand-alone server
        /// (no row in hq_server_registry).
        /// </summary>
        public static string getServerRegistryType(string outletConnectionString)
        {
            object registryType = SQLCMD.executeScalar("select hsr_registry_type from hq_server_registry", outletConnectionString, 500);
            return (registryType == null || registryType == DBNull.Value) ? "" : registryType.ToString().Trim();
        }
    }
}
