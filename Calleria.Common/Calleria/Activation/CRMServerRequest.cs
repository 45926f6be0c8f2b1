using System;
using System.IO;
using System.Net;
using System.Text;
using GarreDor.Common;
using Calleria.Tools.Common;

namespace Calleria.Activation
{
    /// <summary>
    /// Requests to the vendor's CRM (licence) server, whose address is [CRM] ServerURL in
    /// &lt;installpath&gt;\Config.ini. Each request is sent to ServerURL + its name; the reply is the
    /// server's JSON, also when the server answers with an HTTP error (its refusal).
    /// </summary>
    public static class CRMServerRequest
    {
        private static string request(string name, string query, string postData)
        {
            string serverURL = ("" + new IniFile(Path.Combine(GlobalVariables.installpath, "Config.ini")).Read("ServerURL", "CRM")).Trim();
            if (serverURL.Equals(""))
            {
                throw new Exception("CRM server URL not set in Config.ini.");
            }
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(serverURL.TrimEnd('/') + "/" + name + "?" + query);
            webRequest.Timeout = 60000;
            webRequest.Method = (postData == null) ? "GET" : "POST";
            if (postData != null)
            {
                byte[] data = Encoding.UTF8.GetBytes(postData);
                webRequest.ContentType = "application/json";
                webRequest.ContentLength = data.Length;
                using (Stream stream = webRequest.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }
            }
            WebResponse webResponse;
            try
            {
                webResponse = webRequest.GetResponse();
            }
            catch (WebException ex)
            {
                if (ex.Response == null) throw;
                webResponse = ex.Response;
            }
            using (webResponse)
            using (StreamReader reader = new StreamReader(webResponse.GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }

        private static void checkResponce(string responce)
        {
            objActivationResponce result = CRMDataContract.json_To_objActivationResponce(responce);
            if (result == null || result.Error)
            {
                throw new Exception((result == null) ? "No reply from the CRM server." : result.Message);
            }
        }

        /// <summary>Asks the CRM server whether the internet IP is static; throws when it is not.</summary>
        public static void InternetStaticIPTester(string internetIP)
        {
            checkResponce(request("InternetStaticIPTester", "ip=" + Uri.EscapeDataString(internetIP), null));
        }

        /// <summary>Asks the CRM server to connect back to internetIP:port; throws when it cannot.</summary>
        public static void PortForwardingTester(string internetIP, string port)
        {
            checkResponce(request("PortForwardingTester", "ip=" + Uri.EscapeDataString(internetIP) + "&port=" + Uri.EscapeDataString(port), null));
        }

        /// <summary>Posts an objCRM_RFCRData JSON (a new post when isNewPost) and returns the server's objCRM_RFCRData JSON.</summary>
        public static string crmRFCRData(string rfcrData, bool isNewPost)
        {
            return request("crmRFCRData", "new=" + isNewPost.ToString().ToLower(), rfcrData);
        }

        /// <summary>The customer's current licence (objActivationResponce JSON) for the request type.</summary>
        public static string getCustomerData(string customerId, string requestType)
        {
            return request("getCustomerData", "customerid=" + Uri.EscapeDataString(customerId) + "&type=" + Uri.EscapeDataString(requestType), null);
        }

        /// <summary>
        /// Surrenders the customer's licence from its registered system: with an empty otp the
        /// server sends an OTP to the registered mobile; with the OTP it confirms. Returns the
        /// server's objActivationResponce JSON.
        /// </summary>
        public static string surrenderLicense(string customerId, string otp)
        {
            return request("surrenderLicense", "customerid=" + Uri.EscapeDataString(customerId) + "&otp=" + Uri.EscapeDataString(otp), null);
        }

        /// <summary>Registers an offline-registered licence with the CRM server; returns the licence JSON it answers.</summary>
        internal static string offlineRegister(string activationData)
        {
            return request("offlineRegister", "", activationData);
        }
    }
}
