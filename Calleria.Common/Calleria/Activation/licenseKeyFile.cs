using System;
using System.Data.SqlClient;
using System.IO;
using GarreDor.Common;

namespace Calleria.Activation
{
    /// <summary>
    /// The stored licence: registration_master.rm_data (encrypted JSON of objActivationResponce)
    /// and, when asked, the same text in a key file under the install path.
    /// </summary>
    public static class licenseKeyFile
    {
        /// <summary>The licence of the database; throws when it holds none.</summary>
        internal static objActivationResponce read(string connectionString)
        {
            object data;
            using (SqlConnection con = new SqlConnection(connectionString))
            using (SqlCommand cmd = new SqlCommand("select rm_data from registration_master", con))
            {
                con.Open();
                data = cmd.ExecuteScalar();
            }
            if (data == null || data == DBNull.Value || data.ToString().Trim().Length.Equals(0))
            {
                throw new Exception("License information not available. ");
            }
            return CRMDataContract.json_To_objActivationResponce(CryptoEngineForLicense.Decrypt(data.ToString()));
        }

        /// <summary>
        /// Saves a licence the CRM server returned: encrypted into registration_master (with its
        /// customer id, and status "Completed" when registrationCompleted) and/or into the key file
        /// (keyFilePath, or License.key under the install path when empty).
        /// </summary>
        public static void saveLicenseKeyData(string licenseData, bool saveToDatabase, bool registrationCompleted, bool saveToFile, string keyFilePath)
        {
            objActivationResponce responce = CRMDataContract.json_To_objActivationResponce(licenseData);
            if (responce.Error)
            {
                throw new Exception(responce.Message);
            }
            string encrypted = CryptoEngineForLicense.Encrypt(licenseData);
            if (saveToDatabase)
            {
                using (SqlConnection con = new SqlConnection(GlobalVariables.SqlConnectionString))
                using (SqlCommand cmd = new SqlCommand("update registration_master set rm_data=@data, rm_customerid=@customerId"
                    + (registrationCompleted ? ", rm_regstatus='Completed'" : ""), con))
                {
                    cmd.Parameters.AddWithValue("@data", encrypted);
                    cmd.Parameters.AddWithValue("@customerId", responce.CustomerId);
                    con.Open();
                    cmd.ExecuteNonQuery();
                }
            }
            if (saveToFile)
            {
                File.WriteAllText(keyFilePath.Trim().Equals("") ? Path.Combine(GlobalVariables.installpath, "License.key") : keyFilePath, encrypted);
            }
        }
    }
}
