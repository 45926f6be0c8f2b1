/*
 * Converts between JSON text and the activation objects with Newtonsoft.Json's default settings,
 * so property names in the JSON must match the objects' members.
 */
using Newtonsoft.Json;

namespace Calleria.Activation
{
    /// <summary>JSON to and from the objects the CRM server and registration_master exchange.</summary>
    public static class CRMDataContract
    {
        public static objActivationResponce json_To_objActivationResponce(string json)
        {
            return JsonConvert.DeserializeObject<objActivationResponce>(json);
        }

        public static lstActivateProductDetails json_To_objActivateProductDetails(string json)
        {
            // A null or empty reply gives an empty list instead of null, so callers can enumerate
            // the result without checking.
            return JsonConvert.DeserializeObject<lstActivateProductDetails>(json ?? "") ?? new lstActivateProductDetails();
        }

        public static string objCRM_RFCRData_To_JSON(objCRM_RFCRData data)
        {
            return JsonConvert.SerializeObject(data);
        }

        public static objCRM_RFCRData json_To_objCRM_RFCRData(string json)
        {
            return JsonConvert.DeserializeObject<objCRM_RFCRData>(json);
        }
    }
}
