/*
 * Re-fetches the customer's licence from the CRM server and saves the answer, for server installs
 * only.
 */
using System;

namespace Calleria.Activation
{
    /// <summary>Refreshes the stored licence from the CRM server (server installs only).</summary>
    public static class License
    {
        public static void Update(bool isServer, string connectionString)
        {
            if (!isServer)
            {
                return;
            }
            objActivationResponce licence = licenseKeyFile.read(connectionString);
            // The customer id comes from the licence already stored.
            string responce = CRMServerRequest.getCustomerData(licence.CustomerId.ToString(), "1");
            licenseKeyFile.saveLicenseKeyData(responce, true, true, false, "");
        }
    }
}
