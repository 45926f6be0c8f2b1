using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace Calleria.Activation
{
    /// <summary>The licence fields of registration_master, as far as this database version has them.</summary>
    public static class LicenseRelatedTableFieldsCollection
    {
        private static readonly string[] registrationMasterFields = { "rm_regstatus", "rm_data", "rm_customerid", "rm_version" };

        /// <summary>"select &lt;the licence fields the table has&gt; from registration_master" on an open connection.</summary>
        public static string getSelectRegistrationMaster(SqlConnection sqlCon)
        {
            List<string> fields = new List<string>();
            using (SqlCommand cmd = new SqlCommand("select top 0 * from registration_master", sqlCon))
            using (SqlDataReader reader = cmd.ExecuteReader())
            {
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    if (Array.IndexOf(registrationMasterFields, reader.GetName(i).ToLower()) >= 0)
                    {
                        fields.Add(reader.GetName(i));
                    }
                }
            }
            return "select " + string.Join(", ", fields) + " from registration_master";
        }
    }
}
