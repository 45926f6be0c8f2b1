using System;
using Calleria.Activation;
using Calleria.Tests.Support;
using GarreDor.Common;
using Xunit;

namespace Calleria.Tests.Activation
{
    [Collection("GlobalVariables")]
    public class ActivationTests
    {
        // ServerURLKeys hands out a Guid and its encryption (TakeManualBackup -> BackupNotify, the ObsaRen calls); Validate decrypts the pass key.
        [Fact]
        public void ServerURLKeysValidateTakesItsOwnPairAndRefusesAnotherKey()
        {
            ObsaRen.ServerURLKeys.Validate(ObsaRen.ServerURLKeys.Keys.Item1, ObsaRen.ServerURLKeys.Keys.Item2);
            Exception ex = Assert.Throws<Exception>(() => ObsaRen.ServerURLKeys.Validate(ObsaRen.ServerURLKeys.Keys.Item1, CryptoEngineForLicense.Encrypt(Guid.NewGuid().ToString())));
            Assert.Equal("Failed Key Validation", ex.Message);
        }

        // PortListener's port forwarding test goes to the CRM server, which refuses: the row shows "Close" with its message.
        [Fact]
        public void PortForwardingTestFailsOnTheCrmRefusal()
        {
            using (new CrmStandIn())
            {
                Exception ex = Assert.ThrowsAny<Exception>(() => CRMServerRequest.PortForwardingTester("127.0.0.1", "6272"));
                Assert.Equal("Request refused by the CRM server: PortForwardingTester", ex.Message);
            }
        }

        // ServicePack's ASA check asks the CRM server for the customer's current licence; the stand-in's refusal stops the apply.
        [Fact]
        public void ASALicenseValidateStopsOnTheCrmRefusal()
        {
            SqlStandIn.Execute("create database activation_test", "master");
            SqlStandIn.Execute("create table registration_master (rm_regstatus varchar(50), rm_data nvarchar(max), rm_customerid bigint, rm_version decimal(18,2))", "activation_test");
            SqlStandIn.Execute("insert into registration_master (rm_regstatus, rm_data, rm_customerid) values ('Completed', @p0, 7)", "activation_test", CryptoEngineForLicense.Encrypt("{\"CustomerId\":7}"));
            GlobalVariables.SqlConnectionString = SqlStandIn.ConnectionString("activation_test");
            using (new CrmStandIn())
            {
                string message = "", warning = "";
                bool surrenderRequired = false;
                LicenseVerification.ASALicenseValidate(true, false, ref message, ref warning, ref surrenderRequired);
                Assert.Equal("License verification refused :: Request refused by the CRM server: getCustomerData", message);
            }
        }
    }
}
