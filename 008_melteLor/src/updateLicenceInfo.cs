/*
 * Refreshes the stored license data from a remote customer service when internet is available.
 * After a system ID check and an INI read, it loads the first registration row and decrypts and
 * parses its stored activation data. For completed, non-offline registrations that have a customer
 * ID and product details, it fetches fresh customer data and saves it through licenseKeyFile.
 * Failures in the fetch-and-save step are dropped quietly. Failures anywhere else are logged
 * instead of thrown.
 */
using System;
using System.Data.SqlClient;
using System.Data;

using GarreDor.Common;
using Calleria.Activation;
using Calleria.Tools.Common;

namespace melteLor
{
    public static class updateLicenceInfo
    {
        static Log pv_Log = new Log();

        public static void updateLicence()
        {
            SqlConnection sqlCon = null;

            try
            {
                if (InternetCommon.IsInternetAvailable())
                {
                    LicenseVerification.CheckSystemIDWithMigrateNewSystemId();

                    // The INI is read before GlobalVariables.SqlConnectionString is used just
                    // below.
                    GlobalVariables.ReadINI();
                    sqlCon = new SqlConnection(GlobalVariables.SqlConnectionString);
                    SqlCommand sqlCmd = new SqlCommand();
                    DataTable dt = new DataTable();
                    sqlCon.Open();
                    sqlCmd.CommandType = CommandType.Text;
                    // The appended with(nolock) lets the read go on without waiting for other
                    // transactions' locks, so it may see uncommitted data. This depends on the
                    // generated SELECT ending where a table hint is valid.
                    sqlCmd.CommandText = LicenseRelatedTableFieldsCollection.getSelectRegistrationMaster(sqlCon) + " with(nolock)";
                    sqlCmd.Connection = sqlCon;
                    // DataTable.Load reads every row before the connection is closed below.
                    dt.Load(sqlCmd.ExecuteReader());
                    sqlCmd.Dispose();
                    sqlCon.Close();

                    if (dt.Rows.Count > 0)
                    {
                        // Only the first row is used, and any other rows are ignored.
                        string regStatus = dt.Rows[0]["rm_regstatus"].ToString();
                        string dataKeys = dt.Rows[0]["rm_data"].ToString();

                        // When rm_data is blank, this default object is what the offline and
                        // customer checks below test.
                        objActivationResponce responce = new objActivationResponce() { Error = false, Message = "" };
                        if (dataKeys.Trim().Length > 0)
                        {
                            // rm_data holds encrypted text, which is decrypted before it is parsed
                            // into the activation response.
                            dataKeys = CryptoEngineForLicense.Decrypt(dataKeys);
                            responce = CRMDataContract.json_To_objActivationResponce(dataKeys);
                        }

                        // Offline-registered installs return here and never contact the server.
                        if (responce.OfflineRegistered) return;

                        // The status must equal "Completed" exactly, case-sensitive, and the
                        // customer ID must be positive.
                        if (regStatus.Equals("Completed") && responce.CustomerId > 0)
                        {
                            string strProductDetails = responce.ActivateProductDetails;
                            lstActivateProductDetails lstProducts = CRMDataContract.json_To_objActivateProductDetails(strProductDetails);
                            if (lstProducts.ActivateProductDetails != null)
                            {
                                // Any failure while fetching, parsing or saving is dropped here.
                                // It is not logged and does not reach the outer catch.
                                try
                                {
                                    string strResponceUpdated = CRMServerRequest.getCustomerData(responce.CustomerId.ToString(), "2");

                                    if (!strResponceUpdated.Equals(""))
                                    {
                                        objActivationResponce responceUpdated = CRMDataContract.json_To_objActivationResponce(strResponceUpdated);
                                        if (!responceUpdated.Error)
                                        {
                                            // The raw server response string is saved, not the
                                            // parsed object. This happens only when the response
                                            // is non-empty and its Error flag is false.
                                            licenseKeyFile.saveLicenseKeyData(strResponceUpdated, true, true, false, "");
                                        }
                                    }
                                }
                                catch { }

                            }
                        }
                    }
                }
            }
            catch (Exception err)
            {
                // Database, decryption and parsing failures outside the inner block are logged
                // instead of passed to the caller.
                pv_Log.WriteErrorLog(err);
            }
        }
    }
}
