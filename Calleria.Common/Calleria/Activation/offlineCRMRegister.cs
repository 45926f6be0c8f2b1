using System;
using System.Data;
using Newtonsoft.Json;

namespace Calleria.Activation
{
    /// <summary>Registers with the CRM server a licence that was registered offline.</summary>
    public static class offlineCRMRegister
    {
        /// <summary>
        /// Sends the offline licence; when the server accepts it, saves the licence it returns and
        /// gives it back (plain JSON) in the rm_data column of a one-row table. Throws on a refusal.
        /// </summary>
        public static DataTable RegisterForOfflineToCRM(objActivationResponce offlineLicence)
        {
            string responce = CRMServerRequest.offlineRegister(JsonConvert.SerializeObject(offlineLicence));
            licenseKeyFile.saveLicenseKeyData(responce, true, true, false, "");
            DataTable dt = new DataTable();
            dt.Columns.Add("rm_data", typeof(string));
            dt.Rows.Add(responce);
            return dt;
        }
    }
}
