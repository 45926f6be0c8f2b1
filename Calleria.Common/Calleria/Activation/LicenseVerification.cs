using System;
using System.Collections.Generic;
using System.Linq;
using GarreDor.Common;
using Calleria.Tools.Common;

namespace Calleria.Activation
{
    /// <summary>
    /// The licence checks: the licence's system ID against this machine, the ASA (support
    /// agreement) period, the GST number, and the third-party API licence keys. A failed check
    /// throws, or reports through its out/ref message.
    /// </summary>
    public static class LicenseVerification
    {
        /// <summary>This machine's system IDs, newest version first.</summary>
        public static List<string> getSystemIdVersionCollection()
        {
            return new List<string> { NewVersionSystemID.get(), NewVersionSystemID.oldVersion() };
        }

        /// <summary>Throws unless the licence is this machine's or this machine is one of its standby servers.</summary>
        public static void CheckSystemID(string secureId, List<objStandbyServerDetails> standbyServerDetails)
        {
            bool isStandbyDND;
            string apiError;
            if (!getSystemIdVersionCollection().Contains("" + secureId) && !CheckStandbyServerSystemID(standbyServerDetails, out isStandbyDND, out apiError))
            {
                throw new Exception("System ID mismatch.");
            }
        }

        /// <summary>Throws unless the licence is this machine's (standby servers do not count).</summary>
        public static void CheckPrimaryServerSystemID(string secureId)
        {
            if (!getSystemIdVersionCollection().Contains("" + secureId))
            {
                throw new Exception("System ID mismatch.");
            }
        }

        /// <summary>True when this machine is one of the licence's standby servers; isStandbyDND is its do-not-disturb flag.</summary>
        public static bool CheckStandbyServerSystemID(List<objStandbyServerDetails> standbyServerDetails, out bool isStandbyDND, out string apiError)
        {
            isStandbyDND = false;
            apiError = "";
            if (standbyServerDetails == null)
            {
                apiError = "Standby server details not available.";
                return false;
            }
            List<string> systemIds = getSystemIdVersionCollection();
            objStandbyServerDetails standby = standbyServerDetails.FirstOrDefault(s => systemIds.Contains("" + s.SecureId));
            if (standby == null)
            {
                return false;
            }
            isStandbyDND = standby.DND;
            return true;
        }

        /// <summary>
        /// Checks the stored licence and its ASA period, after refreshing it from the CRM server
        /// when checkCRM. A failure goes to LicenseVerificationMsg (to the warning instead when
        /// warnOnly); a system ID mismatch also sets SurrenderRequired; an ASA ending within 30 days
        /// is a warning.
        /// </summary>
        public static void ASALicenseValidate(bool checkCRM, bool warnOnly, ref string LicenseVerificationMsg, ref string LicenseVerificationWarningMsg, ref bool SurrenderRequired)
        {
            string message = "";
            try
            {
                objActivationResponce licence = licenseKeyFile.read(GlobalVariables.SqlConnectionString);
                if (checkCRM)
                {
                    string responce = CRMServerRequest.getCustomerData(licence.CustomerId.ToString(), "1");
                    licence = CRMDataContract.json_To_objActivationResponce(responce);
                    if (licence.Error)
                    {
                        throw new Exception("License verification refused :: " + licence.Message);
                    }
                    licenseKeyFile.saveLicenseKeyData(responce, true, true, false, "");
                }
                try
                {
                    CheckSystemID(licence.SecureId, licence.StandbyServerDetails);
                }
                catch
                {
                    SurrenderRequired = true;
                    throw;
                }
                if (licence.ASAExpiryDate.Date < DateTime.Today)
                {
                    message = "ASA expired on " + licence.ASAExpiryDate.ToString("dd/MM/yyyy") + ".";
                }
                else if (licence.ASAExpiryDate.Date <= DateTime.Today.AddDays(30))
                {
                    LicenseVerificationWarningMsg = "ASA expires on " + licence.ASAExpiryDate.ToString("dd/MM/yyyy") + ".";
                }
            }
            catch (Exception ex)
            {
                message = ex.Message;
            }
            if (warnOnly)
            {
                LicenseVerificationWarningMsg = (LicenseVerificationWarningMsg + " " + message).Trim();
            }
            else
            {
                LicenseVerificationMsg = message;
            }
        }

        /// <summary>Throws when the GST number registered on the licence is not a valid GSTIN (format and check digit).</summary>
        public static void ValidateGSTNumber()
        {
            GlobalVariables.ReadINI();
            string gstin = ("" + licenseKeyFile.read(GlobalVariables.SqlConnectionString).GSTNumber).Trim().ToUpper();
            if (gstin.Equals(""))
            {
                return;
            }
            const string chars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";
            bool valid = System.Text.RegularExpressions.Regex.IsMatch(gstin, "^[0-9]{2}[A-Z]{5}[0-9]{4}[A-Z][1-9A-Z]Z[0-9A-Z]$");
            if (valid)
            {
                int sum = 0;
                for (int i = 0; i < 14; i++)
                {
                    int product = chars.IndexOf(gstin[i]) * ((i % 2) + 1);
                    sum += product / 36 + product % 36;
                }
                valid = chars[(36 - sum % 36) % 36].Equals(gstin[14]);
            }
            if (!valid)
            {
                throw new Exception("Invalid GST number " + gstin + " in the license.");
            }
        }

        /// <summary>
        /// Checks the stored licence against this machine's system IDs (old and new versions), then
        /// moves this machine's node_master row to the new-version system ID.
        /// </summary>
        public static void CheckSystemIDWithMigrateNewSystemId()
        {
            GlobalVariables.ReadINI();
            objActivationResponce licence = licenseKeyFile.read(GlobalVariables.SqlConnectionString);
            CheckSystemID(licence.SecureId, licence.StandbyServerDetails);
            SQLDB.replaceNodeSystemId(GlobalVariables.IsServer, GlobalVariables.SqlConnectionString);
        }

        /// <summary>
        /// A third-party API licence key (a3s_dorrezo_skew): an encrypted licence that must be this
        /// machine's and not expired. False, with the reason in message, otherwise.
        /// </summary>
        public static bool LicenseCheck3rdParty(string licenseKey, out string message)
        {
            message = "";
            objActivationResponce licence;
            if (("" + licenseKey).Trim().Equals(""))
            {
                message = "License key not available.";
                return false;
            }
            try
            {
                licence = CRMDataContract.json_To_objActivationResponce(CryptoEngineForLicense.Decrypt(licenseKey));
            }
            catch
            {
                message = "Invalid license key.";
                return false;
            }
            if (licence.Error)
            {
                message = licence.Message;
            }
            else if (!getSystemIdVersionCollection().Contains("" + licence.SecureId))
            {
                message = "System ID mismatch.";
            }
            else if (licence.ASAExpiryDate.Date < DateTime.Today)
            {
                message = "License expired on " + licence.ASAExpiryDate.ToString("dd/MM/yyyy") + ".";
            }
            return message.Equals("");
        }
    }
}
