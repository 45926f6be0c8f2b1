using System;
using System.Collections.Generic;

namespace Calleria.Activation
{
    /// <summary>
    /// The licence (activation) data: the CRM server's reply to a registration, kept encrypted in
    /// registration_master.rm_data. Error/Message carry a refusal.
    /// </summary>
    public class objActivationResponce
    {
        public bool Error;
        public string Message;
        public long CustomerId;
        public string SecureId;
        public string CompanyName;
        public string OwnerName;
        public string Mobile;
        public string GSTNumber;
        public int CRMCategoryID;
        public string License;
        public int Client;
        public bool DemoTool;
        public bool OfflineRegistered;
        public DateTime ASAExpiryDate;
        public bool DatabaseLock;
        public string DatabaseLockMessage;
        public string ActivateProductDetails;
        public List<objStandbyServerDetails> StandbyServerDetails;
    }

    /// <summary>A standby server allowed to run on this licence beside the primary.</summary>
    public class objStandbyServerDetails
    {
        public string SecureId;
        public bool DND;
    }

    /// <summary>The add-on products activated on the licence (objActivationResponce.ActivateProductDetails).</summary>
    public class lstActivateProductDetails
    {
        public List<objActivateProductDetails> ActivateProductDetails;
    }

    public class objActivateProductDetails
    {
        public string ProductName;
        public DateTime ExpiryDate;
    }

    /// <summary>A service pack result (or other post) for the CRM server's RFCR table, and its reply.</summary>
    public class objCRM_RFCRData
    {
        public long PostId;
        public long CustomerId;
        public string FromVersion;
        public string ToVersion;
        public string Category;
        public bool PostingCategoryStatus;
        public bool Server;
        public string Description;
        public object RefrenceData;
        public bool Error;
        public string Message;
    }
}
