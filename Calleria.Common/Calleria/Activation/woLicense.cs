/*
 * Reads the licence stored in the database and works on its ActivateProductDetails text, which
 * CRMDataContract turns into a product list. checkWOAddonActivated only reads it, while Update
 * replaces just that field with the CRM server's current value and stores the licence again.
 */
using System;
using System.Linq;
using GarreDor.Common;

namespace Calleria.Activation
{
    /// <summary>The web-order add-on on the licence (objActivationResponce.ActivateProductDetails).</summary>
    public static class woLicense
    {
        public const string WebOrderProductName = "WebOrder";

        /// <summary>Throws unless the licence holds an unexpired web-order add-on.</summary>
        public static void checkWOAddonActivated()
        {
            objActivationResponce licence = licenseKeyFile.read(GlobalVariables.SqlConnectionString);
            lstActivateProductDetails products = CRMDataContract.json_To_objActivateProductDetails(licence.ActivateProductDetails);
            // Only the date parts are compared, so an add-on expiring today at any hour still
            // passes, and one that expired yesterday fails.
            if (products.ActivateProductDetails == null
                || !products.ActivateProductDetails.Any(p => WebOrderProductName.Equals(p.ProductName) && p.ExpiryDate.Date >= DateTime.Today))
            {
                throw new Exception("Web order add-on not activated.");
            }
        }

        /// <summary>Refreshes the licence's add-on products from the CRM server.</summary>
        public static void Update()
        {
            GlobalVariables.ReadINI();
            objActivationResponce licence = licenseKeyFile.read(GlobalVariables.SqlConnectionString);
            objActivationResponce responce = CRMDataContract.json_To_objActivationResponce(CRMServerRequest.getCustomerData(licence.CustomerId.ToString(), "3"));
            if (responce.Error)
            {
                throw new Exception(responce.Message);
            }
            // Every other licence field keeps its stored value. The result is saved to the
            // database only, without marking registration completed and without writing a key
            // file.
            licence.ActivateProductDetails = responce.ActivateProductDetails;
            licenseKeyFile.saveLicenseKeyData(Newtonsoft.Json.JsonConvert.SerializeObject(licence), true, false, false, "");
        }
    }
}
