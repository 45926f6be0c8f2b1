using System;
using System.Data.SqlClient;
using GarreDor.Common;
using Calleria.Tools.Common;

namespace Calleria.Activation
{
    /// <summary>
    /// The upgrade script check of the web-order database: it must be at least at this database's
    /// version (registration_master.rm_version). A web-order database without registration_master
    /// is not versioned and passes.
    /// </summary>
    public static class woVersion
    {
        public static void Check()
        {
            decimal localVersion = version(GlobalVariables.SqlConnectionString);
            decimal webOrderVersion;
            try
            {
                webOrderVersion = version(SQLConnection.getWOServerConnection(500));
            }
            catch (SqlException)
            {
                return;
            }
            if (webOrderVersion < localVersion)
            {
                throw new Exception("Web order database version " + webOrderVersion + " is older than " + localVersion + ". Apply the upgrade script to the web order database.");
            }
        }

        private static decimal version(string connectionString)
        {
            using (SqlConnection con = new SqlConnection(connectionString))
            using (SqlCommand cmd = new SqlCommand("select max(rm_version) from registration_master", con))
            {
                con.Open();
                object value = cmd.ExecuteScalar();
                return (value == null || value == DBNull.Value) ? 0 : Convert.ToDecimal(value);
            }
        }
    }
}
