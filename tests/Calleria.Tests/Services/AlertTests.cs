using System;
using System.Data;
using Calleria.Tests.Support;
using Calleria.Tools.Common;
using Xunit;

namespace Calleria.Tests.Services
{
    // sendSMS_Mail through the gateway and the SMTP server set in the database, logged to
    // alert_send_log.
    public class AlertTests
    {
        /// <summary>
        /// Takes the newest log row of a type by highest asl_id; Rows[0] throws when no row of that
        /// type exists, which fails the test.
        /// </summary>
        static DataRow LastLog(string type)
        {
            return SqlStandIn.Query("select top 1 * from alert_send_log where asl_log_type=@p0 order by asl_id desc", "calleria", type).Rows[0];
        }

        [Fact]
        public void smsMessageSend_reaches_the_gateway_and_logs_the_send()
        {
            // The gateway answers every request with "Message OK", the text later expected in
            // asl_status_log.
            using (SmsGatewayStandIn gateway = new SmsGatewayStandIn("Message OK"))
            {
                // scope_identity in the same batch returns the new api row's id, and the gateway's
                // URL becomes asa_URL.
                int apiId = Convert.ToInt32(SqlStandIn.Query("insert into alert_sms_api(asa_name, asa_URL, asa_webclient_method, asa_responce_sucess_status) values('local', @p0, 'DS', 'ok'); select scope_identity() as id", "calleria", gateway.Url).Rows[0]["id"]);
                // Both settings reuse @p0 as the api id; they map the query keys "to" and "text"
                // to the mobile number and message placeholders.
                SqlStandIn.Execute("insert into alert_sms_api_argument_setting(asaas_asa_id, asaas_api_key, asaas_api_key_value) values(@p0, 'to', '@mobilenumber'); insert into alert_sms_api_argument_setting(asaas_asa_id, asaas_api_key, asaas_api_key_value) values(@p0, 'text', '@smscontent')", "calleria", apiId);

                sendSMS_Mail sms = new sendSMS_Mail(SqlStandIn.ConnectionString(), ServicesInstall.TempFolder("sms"));
                Assert.True(sms.smsMessageSend(0, apiId, "9876543210", "stock low", "", false, false, 0, "tests", ""));

                // Keys appear in the order they were seeded, and the content is URL-encoded, so
                // "stock low" becomes stock%20low.
                Assert.Equal("?to=9876543210&text=stock%20low", gateway.Requests[0]);
                DataRow log = LastLog("SMS");
                Assert.Equal("Message OK", log["asl_status_log"]);
                Assert.Equal("9876543210", log["asl_valid_mobile_email"]);

                // A gateway taking Unicode as hexadecimal gets the text in hex, after "@U".
                SqlStandIn.Execute("update alert_sms_api set asa_unicode_support=1, asa_msg_uicode_to_hexa=1, asa_unicode_add_represent_text=1 where asa_id=@p0", "calleria", apiId);
                // The same sender object is reused after the update, so the new Unicode flags have
                // to be read from the row on this send.
                Assert.True(sms.smsMessageSend(0, apiId, "9876543210", "hi", "", false, false, 0, "tests", ""));
                // Each character of "hi" becomes four hex digits, 0068 and 0069, giving eight
                // digits after the "@U" marker.
                Assert.Equal("?to=9876543210&text=@U00680069", gateway.Requests[1]);
            }
        }

        [Fact]
        public void mailSend_reaches_the_SMTP_server_and_logs_the_send()
        {
            using (SmtpSink sink = new SmtpSink())
            {
                int mailId = Convert.ToInt32(SqlStandIn.Query("insert into mailconfig(mail_serverid, mail_smtp, mail_port, mail_Enablessl, mail_fromemail, mail_password, mail_default) values('local', '127.0.0.1', @p0, 0, 'alerts@calleria.test', 'secret', 0); select scope_identity() as id", "calleria", sink.Port).Rows[0]["id"]);

                // Two recipients are given comma-separated; the second one is checked in the
                // captured mail, so the whole list has to be used.
                Assert.True(new sendSMS_Mail(SqlStandIn.ConnectionString(), ServicesInstall.TempFolder("mail")).mailSend(0, mailId, "owner@calleria.test,stores@calleria.test", "", "", "Stock alert", "stock low", null, false, false, 0, "tests", ""));

                Assert.Contains("Subject: Stock alert", sink.Mails[0]);
                Assert.Contains("stores@calleria.test", sink.Mails[0]);
                DataRow log = LastLog("Mail");
                Assert.Equal("Mail Send", log["asl_status_log"]);
                // The logged sender is the mailconfig row's mail_fromemail.
                Assert.Equal("alerts@calleria.test", log["asl_sender"]);
            }
        }
    }
}
