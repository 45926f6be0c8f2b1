/*
 * Keeps process-wide static settings. ReadINI fills the database login fields from Config.ini and
 * builds the connection string. GetConfiguration, GetCompanyInfo and the entry-screen code all
 * connect through that string, so ReadINI has to run first. Until then the string is empty and
 * opening a connection fails. The session fields (companyCode, roleId, TranYear and the rest) are
 * plain static values. Anything can overwrite them, and GetConfiguration reads roleId at the time
 * of each call.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using Calleria.Tools.Common;

namespace GarreDor.Common
{
    /// <summary>
    /// Settings shared by every program: the database server and login read from
    /// &lt;installpath&gt;\Config.ini, the install folders, and the session values of the entry screens.
    /// </summary>
    public static class GlobalVariables
    {
        public static string ServerName = "";
        public static string SqlInstanceName = "";
        public static string SqlPort = "";
        public static string SqlUserId = "";
        public static string SqlPassword = "";
        public static string SqlDatabaseName = "";
        public static string SqlVersion = "";
        public static string SQLServerDataSource = "";
        public static string SqlConnectionString = "";
        public static string ConnectionString = "";
        /// <summary>
        /// IsServer and mServerApplication are set only by ReadINI, and are true only when the
        /// trimmed setting is exactly "1".
        /// </summary>
        public static bool IsServer;
        public static bool mServerApplication;

        /// <summary>The folder whose Config.ini is read: the mServer argument path when given, else PrimaryInstallationPath.</summary>
        public static string installpath = "";
        /// <summary>The folder of the running program's Bin folder (Bin\..).</summary>
        public static string PrimaryInstallationPath = "";
        /// <summary>
        /// Must be set before ReadINI runs. While it is empty, Config.ini is read from
        /// PrimaryInstallationPath.
        /// </summary>
        public static string mServerArgumentInstallationPath = "";

        /// <summary>
        /// companyCode and roleId start at 1, so before any login a query runs for company 1 and
        /// role 1.
        /// </summary>
        public static int companyCode = 1;
        public static string TranYear = "";
        public static int roleId = 1;
        public static int VerticalId;
        public static bool BlnmultiCompany;
        public static string MulticompanyCodes = "";
        /// <summary>
        /// A composite format string, such as "{0}" or "{0:0.00}", for string.Format.
        /// </summary>
        public static string DecimalFormat = "{0}";
        public static string GetDecimal = "0.00";
        public static string reOrderJsonData = "";

        public static void ReadINI()
        {
            PrimaryInstallationPath = new common().getInstallPath();
            installpath = String.IsNullOrEmpty(mServerArgumentInstallationPath) ? PrimaryInstallationPath : mServerArgumentInstallationPath;

            // Each setting that is missing comes back through ?? as "", so every field below is a
            // string and never null.
            IniFile ini = new IniFile(Path.Combine(installpath, "Config.ini"));
            ServerName = ini.Read("ServerName", "Database") ?? "";
            SqlInstanceName = ini.Read("SqlInstanceName", "Database") ?? "";
            SqlPort = ini.Read("SqlPort", "Database") ?? "";
            SqlUserId = ini.Read("SqlUserId", "Database") ?? "";
            SqlPassword = ini.Read("SqlPassword", "Database") ?? "";
            SqlDatabaseName = ini.Read("SqlDatabaseName", "Database") ?? "";
            SqlVersion = ini.Read("SqlVersion", "Database") ?? "";
            // "" + null gives "", so a missing setting leaves the flag false rather than throwing.
            IsServer = ("" + ini.Read("IsServer", "Application")).Trim().Equals("1");
            mServerApplication = ("" + ini.Read("mServerApplication", "Application")).Trim().Equals("1");

            // For example, ServerName "srv", SqlInstanceName "SQLEXPRESS" and SqlPort "1433" give
            // "srv\SQLEXPRESS,1433". With a blank instance and port the result is just "srv".
            SQLServerDataSource = ServerName + ((SqlInstanceName.Trim().Equals("")) ? ("") : ("\\" + SqlInstanceName));
            SQLServerDataSource += (SqlPort.Trim().Equals("")) ? ("") : ("," + SqlPort);

            // The builder quotes any value that holds separators such as ';', so a password
            // containing one still yields a valid string.
            SqlConnectionStringBuilder sqlcb = new SqlConnectionStringBuilder();
            sqlcb.DataSource = SQLServerDataSource;
            sqlcb.UserID = SqlUserId;
            sqlcb.Password = SqlPassword;
            sqlcb.InitialCatalog = SqlDatabaseName;
            SqlConnectionString = sqlcb.ConnectionString;
            ConnectionString = SqlConnectionString;
        }

        /// <summary>The conf_value of one setting of the configuration table for the current role; "" when it is not set.</summary>
        public static string GetConfiguration(string confName)
        {
            // Opens a new connection for each call, which is closed when the using block ends.
            using (SqlConnection con = new SqlConnection(SqlConnectionString))
            using (SqlCommand cmd = new SqlCommand("select conf_value from configuration where conf_role_id=@roleId and conf_name=@confName", con))
            {
                cmd.Parameters.AddWithValue("@roleId", roleId);
                cmd.Parameters.AddWithValue("@confName", confName);
                con.Open();
                object value = cmd.ExecuteScalar();
                // ExecuteScalar gives null when no row matches and DBNull when conf_value is NULL.
                // Both come back as "".
                return (value == null || value == DBNull.Value) ? "" : value.ToString();
            }
        }

        /// <summary>The company_master row of a company, or null.</summary>
        public static DataRow GetCompanyInfo(int companyCode)
        {
            using (SqlConnection con = new SqlConnection(SqlConnectionString))
            using (SqlCommand cmd = new SqlCommand("select * from company_master where cmp_id=@companyCode", con))
            {
                cmd.Parameters.AddWithValue("@companyCode", companyCode);
                DataTable dt = new DataTable();
                // SqlDataAdapter.Fill opens and closes the connection itself, so no Open call is
                // needed here.
                new SqlDataAdapter(cmd).Fill(dt);
                // With several matching rows, only the first is returned.
                return dt.Rows.Count > 0 ? dt.Rows[0] : null;
            }
        }
    }
}
