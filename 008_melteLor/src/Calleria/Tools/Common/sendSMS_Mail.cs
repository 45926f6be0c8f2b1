/*
 * Sends alert messages by SMS through a database-configured HTTP gateway and by SMTP mail, and
 * records each outcome in the alert_send_log table through writeSendLog. smsMessageSend, mailSend
 * and mailSendEmbedded each read their provider settings from SQL Server with the connection
 * string given to the constructor, check their inputs in a fixed order, send, and then log. Each
 * attempt ends in one writeSendLog call; the exception is the mail senders' early return when
 * their settings cannot be loaded. mailSettingProperties loads the SMTP host, port, sender and
 * password for both mail senders. SetupConfigIni reads and writes single keys in a SetupConfig.ini
 * file. No state is kept between calls beyond the two strings stored at construction.
 */
using System;
using System.Management;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Net.Mime;
using System.Security.AccessControl;
using System.DirectoryServices;
using System.Security.Principal;
using System.Collections.Specialized;
using System.Linq;
using Newtonsoft.Json;
using Calleria.Activation;
using Calleria.Tools.Config.UI;


namespace Calleria.Tools.Common
{
    /// <summary>
    /// Holds the connection string and application path for one sender. The SMS method returns true
    /// only when the gateway response contains the configured success text. The mail methods return
    /// true when SmtpClient.Send completes without throwing.
    /// </summary>
    public class sendSMS_Mail
    {
        /// <summary>
        /// Shared helper instance used for the system name lookup, mobile and mail address
        /// splitting, and writing attachment bytes to disk.
        /// </summary>
        common pv_Common = new common();
        /// <summary>
        /// Connection string set once by the constructor and passed to every SQL helper call and to
        /// mailSettingProperties.
        /// </summary>
        string _sqlConnection = string.Empty;
        /// <summary>
        /// Base folder under which the mailFileAttach directory is created whenever attachments are
        /// supplied.
        /// </summary>
        string _appPath = string.Empty;

        /// <summary>
        /// Neither value is checked here, so a bad connection string shows up only when the first
        /// send method queries the database.
        /// </summary>
        public sendSMS_Mail(string sqlConnection, string appPath)
        {
            _sqlConnection = sqlConnection;
            _appPath = appPath;
        }
        /// <summary>
        /// Selects the caption written to asl_log_type: sms gives "SMS" and email gives "Mail". The
        /// numeric values are never stored.
        /// </summary>
        private enum SendLogType { sms = 1, email = 2 }

        /// <summary>
        /// Inserts one row into alert_send_log, or updates an existing row when resendLogId is
        /// positive, and can then show the result in a message box. Every exception raised inside,
        /// including connection failures, is caught by the outer handler and discarded. A logging
        /// failure therefore never reaches the callers, and the send result they return stays the
        /// same.
        /// </summary>
        private void writeSendLog(SendLogType logType
            , int alertSettingId
            , string senderId
            , int SmsMailConfigId
            , string validMobile_eMail
            , string inValidMobile_eMail
            , string dndMobileEmail
            , string eMailSubject
            , string mobile_eMail_Content
            , string statusLog
            , bool isSuccess
            , bool showMessageBox
            , Exception exception
            , bool skipLogTableInsert
            , int resendLogId
            , string requestSystem, string ScriptAargumentValue
            )
        {
            try
            {
                // A null or empty requestSystem is replaced by the current system name from the
                // shared helper, so callers may pass either one to mean "this machine".
                if(requestSystem == null)
                {
                    requestSystem = "";
                }
                if(requestSystem.Equals(""))
                {
                    requestSystem = pv_Common.getCurrentSystemName();
                }
                // asl_status is stored as 1 for a successful send and 0 for any failure.
                int status = 0;
                if (isSuccess == true)
                {
                    status = 1;
                }
                string logType_caption = "SMS";
                if (logType.Equals(SendLogType.email))
                {
                    logType_caption = "Mail";
                }
                if (isSuccess == true)
                {
                    skipLogTableInsert = false; // When successful send SMS or mail it should be saved in the log table
                }
                // A failure is logged only when the caller did not ask to skip logging. A success
                // always reaches this block because of the override just above.
                if (skipLogTableInsert == false)
                {
                    // The full exception ToString text, stack trace included, is appended after a
                    // banner line. Any status text the caller supplied therefore stays at the top
                    // of the stored log.
                    if (exception != null)
                    {
                        if (statusLog.Length > 0)
                        {
                            statusLog = statusLog + System.Environment.NewLine + "***************Exception*********************" + System.Environment.NewLine + exception.ToString();
                        }
                        else
                        {
                            statusLog = "***************Exception*********************" + System.Environment.NewLine + exception.ToString();
                        }
                    }
                    string strSql = "";

                    // A positive resendLogId means an earlier log row is being retried. Only the
                    // recipient columns, status, status log and request system are overwritten.
                    // Sender, subject, content, config id and script argument value keep their
                    // first-attempt values.
                    if (resendLogId > 0)
                    {
                        strSql = "update alert_send_log set asl_valid_mobile_email=@validMobileEmail"
                                                            + ", asl_invalid_mobile_email=@inValidMobileEmail"
                                                            + ", asl_dnd_mobile_email=@dndMobileEmail"
                                                            + ", asl_status=@status"
                                                            + ", asl_status_log=@statusLog"
                                                            + ", asl_request_system=@requestSystem"
                                                            + " where asl_id=@resendLogId";
                    }
                    else
                    {
                        // A new row takes all thirteen values. The config id column receives the
                        // SMS gateway id or the mail config id, depending on the caller.
                        strSql = "insert into alert_send_log("
                                                            + "asl_ash_id,"
                                                            + "asl_log_type,"
                                                            + "asl_sender,"
                                                            + "asl_valid_mobile_email,"
                                                            + "asl_invalid_mobile_email,"
                                                            + "asl_dnd_mobile_email,"
                                                            + "asl_email_subject,"
                                                            + "asl_mobile_email_content,"
                                                            + "asl_status,"
                                                            + "asl_status_log,"
                                                            + "asl_sms_mail_config_id,"
                                                            + "asl_request_system"
                                                            + ",asl_script_argument_value"
                                                            + ") values("
                                                            + "@alertSettingId"
                                                            + ",@logType"
                                                            + ",@sender"
                                                            + ",@validMobileEmail"
                                                            + ",@inValidMobileEmail"
                                                            + ",@dndMobileEmail"
                                                            + ",@eMailSubject"
                                                            + ",@mobileEmailContent"
                                                            + ",@status"
                                                            + ",@statusLog"
                                                            + ",@smsMailConfigId"
                                                            + ",@requestSystem"
                                                            + ",@scriptArgumentValue"
                                                            + ")";
                    }
                    // The single statement runs in its own transaction on a connection opened
                    // through the SQLConnection helper. The finally block hands the connection
                    // back to the helper whether the command succeeded or failed.
                    SqlConnection connection = SQLConnection.Open(_sqlConnection);
                    SqlTransaction objtran = connection.BeginTransaction();
                    try
                    {
                        // The parameters bound in each branch must match the SQL text chosen
                        // above. The update branch binds only seven names, so adding a column to
                        // one statement means adding its parameter in the matching branch.
                        SqlCommand cmd = new SqlCommand(strSql, connection, objtran);
                        if (resendLogId > 0)
                        {
                            cmd.Parameters.AddWithValue("@validMobileEmail", validMobile_eMail);
                            cmd.Parameters.AddWithValue("@inValidMobileEmail", inValidMobile_eMail);
                            cmd.Parameters.AddWithValue("@dndMobileEmail", dndMobileEmail);
                            cmd.Parameters.AddWithValue("@status", status);
                            cmd.Parameters.AddWithValue("@statusLog", statusLog);
                            cmd.Parameters.AddWithValue("@requestSystem", requestSystem);
                            cmd.Parameters.AddWithValue("@resendLogId", resendLogId);
                        }
                        else
                        {
                            cmd.Parameters.AddWithValue("@alertSettingId", alertSettingId);
                            cmd.Parameters.AddWithValue("@logType", logType_caption);
                            cmd.Parameters.AddWithValue("@sender", senderId);
                            cmd.Parameters.AddWithValue("@validMobileEmail", validMobile_eMail);
                            cmd.Parameters.AddWithValue("@inValidMobileEmail", inValidMobile_eMail);
                            cmd.Parameters.AddWithValue("@dndMobileEmail", dndMobileEmail);
                            cmd.Parameters.AddWithValue("@eMailSubject", eMailSubject);
                            cmd.Parameters.AddWithValue("@mobileEmailContent", mobile_eMail_Content);
                            cmd.Parameters.AddWithValue("@status", status);
                            cmd.Parameters.AddWithValue("@statusLog", statusLog);
                            cmd.Parameters.AddWithValue("@smsMailConfigId", SmsMailConfigId);
                            cmd.Parameters.AddWithValue("@requestSystem", requestSystem);
                            cmd.Parameters.AddWithValue("@scriptArgumentValue", ScriptAargumentValue);
                        }
                        // Commit runs only after ExecuteNonQuery returns. An exception from either
                        // call lands in the catch below, which rolls back.
                        cmd.ExecuteNonQuery();
                        objtran.Commit();
                        cmd.Dispose();
                    }
                    catch (Exception ex)
                    {
                        // After the rollback the exception is dropped, and the message-box step
                        // below still runs.
                        objtran.Rollback();
                    }
                    finally
                    {
                        SQLConnection.Close(connection);
                    }
                }
                // The message box does not depend on whether the log row was written. A skipped or
                // failed database write still gives the user feedback when showMessageBox is true.
                if(showMessageBox == true)
                {
                    if (isSuccess == true)
                    {
                        MessageBox.Show(logType_caption + " send successfully.", "Calleria Soft", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                    else
                    {
                        // When an exception was passed, its Message is shown in place of the
                        // status text.
                        if (exception != null)
                        {
                            MessageBox.Show("Sending Failed. Check below the content." + System.Environment.NewLine + exception.Message.ToString(), "Calleria Soft", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        else
                        {
                            // Long status text, such as a full gateway response, is shortened for
                            // display only. A 300-character log becomes its first 140 characters
                            // plus six dots, 146 in all. Text of 141 to 150 characters is shown
                            // whole. The database write has already used the full text.
                            if (statusLog.Length > 150)
                            {
                                statusLog = statusLog.Substring(0, 140) + "......";
                            }
                            MessageBox.Show("Sending Failed. Check below the content." + System.Environment.NewLine + statusLog, "Calleria Soft", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Sends one SMS through the gateway row chosen by smsAPIId. Recipients are first filtered
        /// against the caller's DND numbers and the global DND table. The text then gets the
        /// gateway signature, optional hex encoding and optional URL encoding, and the request
        /// arguments come from per-gateway rows. Each early return logs its reason through
        /// writeSendLog. Exceptions are logged with skipLogTableInsert forced to false, so they are
        /// always stored.
        /// </summary>
        public bool smsMessageSend(int AlertSettingID, int smsAPIId, string mobileNumber, string smsContent, string dndNumber, bool showMessageBox, bool skipLogTableInsert, int resendLogId, string requestSystem, string ScriptAargumentValue)
        {
            // The gateway settings start empty so the catch blocks can still log if the failure
            // happens before the settings row is read. In that case the sender column is logged as
            // an empty string.
            string asaname = "";
            string asaURL = "";
            bool asaUnicodeSupport = false;
            bool asaMsgUnicodeToHexa = false;
            string WebClientMethod = "";
            bool asaUnicodeAddRepresentText = false;
            bool asaConvertUrlEncode = false;
            string asaResponceSuccessStatus = "";
            int asaid = 0;
            string signature = "";
            bool retVal = false;


            #region SMSSending

            try
            {
                // The text is kept before the signature and encoding steps change smsContent. The
                // final log entry therefore records the message as the caller wrote it.
                string controlMessage = smsContent;


                bool smscontent_is_unicode = ContainsUnicodeCharacter(smsContent);
                string globalDnd = "";
                // Every number in the global DND table is joined into one comma-separated string,
                // so rows A and B become "A,B". A null table leaves the global list empty.
                DataTable dndTable = SQLDT.dataTable(AlertUICommon.select_alert_dnd_number_list(), _sqlConnection, 5000);
                if (dndTable != null)
                {
                    string[] dndNumberList = (from row in dndTable.Rows.Cast<DataRow>()
                                              select row["adnl_number"].ToString()).ToArray();
                    globalDnd = string.Join(",", dndNumberList);
                }
                // The gateway id is an int and is appended to the SQL text directly. If no gateway
                // row matches, the attempt is logged as not configured and false is returned
                // before any recipient work.
                DataTable dtConfigSMS = SQLDT.dataTable(AlertUICommon.select_alert_sms_api() + " where asa_id =" + smsAPIId + "", _sqlConnection, 5000);
                if (dtConfigSMS.Rows.Count.Equals(0))
                {
                    writeSendLog(SendLogType.sms
                           , AlertSettingID
                           , ""
                           , smsAPIId
                           , mobileNumber
                           , "" // inValidMobile_eMail
                           , ""  //dndMobileEmail
                           , "" // eMailSubject
                           , smsContent
                           , "Mobile API Not configured"
                           , false
                           , showMessageBox
                           , null
                           , skipLogTableInsert, resendLogId
                           , requestSystem, ScriptAargumentValue
                           );
                    return false;
                }

                // The query filters on asa_id, so one row is expected; if several came back, the
                // last row's values would win. The boolean columns must hold text that
                // Convert.ToBoolean accepts, such as True or False. Any other text raises a
                // FormatException, which the general catch logs.
                foreach (DataRow dr in dtConfigSMS.Rows)
                {
                    asaname = dr["asa_name"].ToString();
                    asaURL = dr["asa_URL"].ToString();
                    asaUnicodeSupport = Convert.ToBoolean(dr["asa_unicode_support"].ToString());
                    asaMsgUnicodeToHexa = Convert.ToBoolean(dr["asa_msg_uicode_to_hexa"].ToString());
                    WebClientMethod = dr["asa_webclient_method"].ToString();
                    asaUnicodeAddRepresentText = Convert.ToBoolean(dr["asa_unicode_add_represent_text"].ToString());
                    asaConvertUrlEncode = Convert.ToBoolean(dr["asa_convert_urlencode"].ToString());
                    asaResponceSuccessStatus = dr["asa_responce_sucess_status"].ToString();
                    asaid = Convert.ToInt32(dr["asa_id"].ToString());
                    signature = dr["asa_signature"].ToString();
                }
                dtConfigSMS.Dispose();

                string mobileNumberToSend = "";
                string mobileNumberToCheck = "";

                // The shared helper is called with 10 as its length argument. The second out value
                // is the recipient list that sending continues with, and the first is logged in
                // the invalid column.
                pv_Common.isValidMobileNumber(mobileNumber, 10, out mobileNumberToCheck, out mobileNumberToSend);

                string mobileNumberToSendDndCheck = "";
                string mobileNumberToDndCheck = "";

                // The caller's DND string goes through the same helper, so it has the same form as
                // the recipient list before the two are compared.
                pv_Common.isValidMobileNumber(dndNumber, 10, out mobileNumberToDndCheck, out mobileNumberToSendDndCheck);

                // Removal runs only for a non-empty DND list. DNDMobile.remove takes the current
                // send list and the DND list, and its output replaces the send list.
                if (!mobileNumberToSendDndCheck.Trim().Equals(""))
                {
                    DNDMobile.remove(mobileNumberToSend, mobileNumberToSendDndCheck, out mobileNumberToSend);
                }
                // Should check the Number from global dnd number list
                string mobileNumberToSendGlobalDndCheck = "";
                string mobileNumberToGlobalDndCheck = "";

                pv_Common.isValidMobileNumber(globalDnd, 10, out mobileNumberToGlobalDndCheck, out mobileNumberToSendGlobalDndCheck);

                // The global list goes through the same removal after the caller's list, so the
                // second call works on the output of the first.
                if (!mobileNumberToSendGlobalDndCheck.Trim().Equals(""))
                {
                    DNDMobile.remove(mobileNumberToSend, mobileNumberToSendGlobalDndCheck, out mobileNumberToSend);
                }

                // The logged DND column joins both raw lists: caller "A,B" and global "C" give
                // "A,B,C". An empty caller list leaves a leading comma, as in ",C".
                string dnd_list = dndNumber + "," + globalDnd;

                // If nothing is left to send, because filtering removed every number or none was
                // valid, the attempt fails here before any gateway call. The invalid list and the
                // DND list are still logged.
                if (mobileNumberToSend.Length.Equals(0))
                {
                    writeSendLog(SendLogType.sms
                            , AlertSettingID
                            , asaname
                            , smsAPIId
                            , mobileNumberToSend
                            , mobileNumberToCheck // inValidMobile_eMail
                            , dnd_list  //dndMobileEmail
                            , "" // eMailSubject
                            , smsContent
                            , "Mobile Number is empty"
                            , false
                            , showMessageBox
                            , null
                            , skipLogTableInsert
                            , resendLogId
                            , requestSystem, ScriptAargumentValue
                            );
                    return false;
                }
                // These checks run in order, and only the first failing one is logged, each with
                // its own message. The content check trims, so whitespace-only text counts as
                // empty.
                if (asaname.Equals(""))
                {
                    writeSendLog(SendLogType.sms
                            , AlertSettingID
                            , asaname
                            , smsAPIId
                            , mobileNumber
                            , "" // inValidMobile_eMail
                            , dnd_list  //dndMobileEmail
                            , "" // eMailSubject
                            , smsContent
                            , "SMS API Name is empty"
                            , false
                            , showMessageBox
                            , null
                            , skipLogTableInsert
                            , resendLogId
                            , requestSystem, ScriptAargumentValue
                            );
                    return false;
                }
                if (asaURL.Equals(""))
                {
                    writeSendLog(SendLogType.sms
                            , AlertSettingID
                            , asaname
                            , smsAPIId
                            , mobileNumber
                            , "" // inValidMobile_eMail
                            , dnd_list  //dndMobileEmail
                            , "" // eMailSubject
                            , smsContent
                            , "SMS API URL is empty"
                            , false
                            , showMessageBox
                            , null
                            , skipLogTableInsert
                            , resendLogId
                            , requestSystem, ScriptAargumentValue
                           );
                    return false;
                }
                if (smsContent.Trim().Length.Equals(0))
                {
                    writeSendLog(SendLogType.sms
                            , AlertSettingID
                            , asaname
                            , smsAPIId
                            , mobileNumber
                            , "" // inValidMobile_eMail
                            , dnd_list  //dndMobileEmail
                            , "" // eMailSubject
                            , smsContent
                            , "SMS Message is empty"
                            , false
                            , showMessageBox
                            , null
                            , skipLogTableInsert
                            , resendLogId
                            , requestSystem, ScriptAargumentValue
                        );
                    return false;

                }
                // The signature from the gateway row is appended on a new line before encoding, so
                // it becomes part of any hex or URL-encoded text.
                if (signature.Trim().Length > 0)
                {
                    smsContent = smsContent + System.Environment.NewLine + signature;
                }
                // Hex conversion needs both gateway flags and applies to every message sent
                // through such a gateway, plain ASCII included. Each character becomes four hex
                // digits of its big-endian UTF-16 code: "Hi" gives 00480069. With the
                // represent-text flag the result becomes @U00480069.
                if (asaUnicodeSupport == true && asaMsgUnicodeToHexa == true)  // Unicode 
                {
                    byte[] smsBytes = System.Text.Encoding.BigEndianUnicode.GetBytes(smsContent);
                    string hexValue = BitConverter.ToString(smsBytes).Replace("-", "");
                    if (asaUnicodeAddRepresentText == true)
                    {
                        hexValue = "@U" + hexValue;
                    }
                    smsContent = hexValue;
                }
                // URL encoding runs last, so with both options set the hex text is encoded again
                // and @U becomes %40U. In plain text a space becomes + and the signature's line
                // break becomes %0d%0a.
                if (asaConvertUrlEncode == true)
                {
                    smsContent = System.Web.HttpUtility.UrlEncode(smsContent);
                }

                #region PostData
                NameValueCollection postData = new NameValueCollection();

                // The argument rows are selected by the id read from the gateway row. A gateway
                // with no argument rows cannot be called, so the attempt is logged and false is
                // returned. This log entry records the already signed and encoded text, not the
                // original.
                DataTable dtConfigArgument = SQLDT.dataTable(AlertUICommon.select_alert_sms_api_argument_setting() + " where asaas_asa_id=" + asaid, _sqlConnection, 5000);
                if (dtConfigArgument.Rows.Count.Equals(0))
                {
                    writeSendLog(SendLogType.sms
                                , AlertSettingID
                                , asaname
                                , smsAPIId
                                , mobileNumber
                                , "" // inValidMobile_eMail
                                , dnd_list  //dndMobileEmail
                                , "" // eMailSubject
                                , smsContent
                                , "Mobile API Argument Key not configured"
                                , false
                                , showMessageBox
                                , null
                                 , skipLogTableInsert
                                , resendLogId
                                , requestSystem, ScriptAargumentValue
                               );
                    return false;
                }
                string apicaption = "";
                string key = "";
                string keyvalue = "";
                bool ignoreunicodemessage = false;
                bool isunicodekey = false;
                int apiargid = 0;
                int asa_id = 0;
                string urlCombined = "";

                // Each argument row adds at most one form value and always one query-string pair.
                foreach (DataRow dr in dtConfigArgument.Rows)
                {
                    apicaption = dr["asaas_api_caption"].ToString();
                    key = dr["asaas_api_key"].ToString();
                    keyvalue = dr["asaas_api_key_value"].ToString();
                    ignoreunicodemessage = Convert.ToBoolean(dr["asaas_api_ignore_unicode_message"].ToString());
                    isunicodekey = Convert.ToBoolean(dr["asaas_is_unicode_key"].ToString());
                    apiargid = Convert.ToInt32(dr["asaas_id"].ToString());
                    asa_id = Convert.ToInt32(dr["asaas_asa_id"].ToString());

                    // A value containing @mobilenumber is replaced as a whole by the filtered
                    // recipient list, not just in the placeholder's place. @smscontent is likewise
                    // replaced by the encoded text. The second check sees the result of the first.
                    if (keyvalue.Contains("@mobilenumber"))
                    {
                        keyvalue = mobileNumberToSend;
                    }

                    if (keyvalue.Contains("@smscontent"))
                    {
                        keyvalue = smsContent;
                    }

                    // A row is left out of the posted values only when its ignore-unicode flag is
                    // true and it is not a unicode key on a unicode-capable gateway. For example,
                    // ignore true with unicode key true on a gateway without unicode support is
                    // skipped. A row with ignore false is always posted.
                    if (isunicodekey == true && asaUnicodeSupport == true)
                    {
                        postData.Add(key, keyvalue);
                    }
                    else
                    {
                        if (ignoreunicodemessage == false && asaUnicodeSupport == true)  // Unicode
                        {
                            postData.Add(key, keyvalue);
                        }
                        else if (ignoreunicodemessage == false && asaUnicodeSupport == false) // non-unicode
                        {
                            postData.Add(key, keyvalue);
                        }

                    }
                    // The query-string copy takes every row, whatever its unicode flags, joined
                    // with &. Keys user and msg with values u1 and hi give "user=u1&msg=hi".
                    // Values are not escaped here beyond the optional URL encoding of the message
                    // text.
                    urlCombined = urlCombined +  (urlCombined.Trim().Length > 0 ? "&" : "");
                    urlCombined = urlCombined  + key + "=" + keyvalue;
                }
                dtConfigArgument.Dispose();
                // The gateway URL is prefixed with no separator added. For the DS method the
                // stored URL must already end with whatever the gateway expects before the first
                // pair, such as "?".
                urlCombined = asaURL + urlCombined;
                #endregion
                WebClient client = new WebClient();
                string outPut = "";

                // The DS method sends a GET for the combined URL. Any other value posts the
                // filtered form values to the bare gateway URL and decodes the response bytes as
                // UTF-8.
                if (WebClientMethod.ToUpper().Equals("DS"))
                {
                    outPut = client.DownloadString(urlCombined);
                }
                else
                {
                    byte[] responsebytes = client.UploadValues(asaURL, postData);
                    outPut = Encoding.UTF8.GetString(responsebytes);
                }
                client.Dispose();
                bool responseOK = false;
                // Success is a case-insensitive substring match of the configured status text
                // inside the response, so an empty configured status matches every response. The
                // whole response text is stored as the status log.
                if(outPut.ToLower().Contains(asaResponceSuccessStatus.ToLower()))
                {
                    responseOK = true;
                }
                writeSendLog(SendLogType.sms
                    , AlertSettingID
                    , asaname
                    , smsAPIId
                    , mobileNumberToSend
                    , mobileNumberToCheck // inValidMobile_eMail
                    , dnd_list  //dndMobileEmail
                    , "" // eMailSubject
                    , controlMessage
                    , outPut
                    , responseOK
                    , showMessageBox
                    , null
                    , skipLogTableInsert
                    , resendLogId
                    , requestSystem, ScriptAargumentValue
                    );
                retVal = responseOK;

            }
            catch (WebException exWeb)
            {
                writeSendLog(SendLogType.sms
                    , AlertSettingID
                    , asaname
                    , smsAPIId
                    , mobileNumber
                    , "" // inValidMobile_eMail
                    , "" //dndMobileEmail
                    , "" // eMailSubject
                    , smsContent
                    , ""
                    , false
                    , showMessageBox
                    , exWeb
                    , false
                    , resendLogId
                    , requestSystem, ScriptAargumentValue
                    );

                retVal = false;
            }
            catch (Exception ex)
            {
                writeSendLog(SendLogType.sms
                    , AlertSettingID
                    , asaname
                    , smsAPIId
                    , mobileNumber
                    , "" // inValidMobile_eMail
                    , "" //dndMobileEmail
                    , "" // eMailSubject
                    , smsContent
                    , ""
                    , false
                    , showMessageBox
                    , ex
                    , false
                    , resendLogId
                    , requestSystem, ScriptAargumentValue
                    );

                retVal = false;
            }
            #endregion
            return retVal;
        }

        /// <summary>
        /// Treats any character above code 255 as Unicode. Latin-1 text such as é (233) gives
        /// false, and € (8364) gives true. A null input throws ArgumentNullException from Any.
        /// </summary>
        public bool ContainsUnicodeCharacter(string input)
        {
            const int MaxAnsiCode = 255;

            return input.Any(c => c > MaxAnsiCode);
        }


        /// <summary>
        /// Sends a plain-text mail using the SMTP settings chosen by configMailId, where 0 selects
        /// the default row. Settings and inputs are checked first. Recipients are then split with
        /// the shared helper, and optional attachments are written from their bytes to disk and
        /// attached. Every outcome after the settings load is logged through writeSendLog.
        /// </summary>
        public bool mailSend(int alertSettingId
            , int configMailId
            , string toAddress
            , string ccAddress
            , string bccAddress
            , string mailSubject
            , string mailContent
            , List<FileBinayArray> attachedFiles
            , bool showMessageBox
            , bool skipLogTableInsert
            , int resendLogId
            , string requestSystem, string ScriptAargumentValue
            )
        {
            string inValid = "";
            string validMobile_Email = "";
            bool isError = false;
            // If loading the settings throws, the method returns false at once, with no log entry
            // and no message box. When no row matches, the settings stay empty and the host-name
            // check below reports the failure instead.
            mailSettingProperties mailSetting = new mailSettingProperties(_sqlConnection, configMailId, out isError);
            if (isError == true)
            {
                return false;
            }

            try
            {
                #region Valid Or InValid

                // The checks run in a fixed order and only the first failure is recorded: with
                // both an empty host and an empty subject, only the host message is logged. All
                // text checks trim, so whitespace-only values count as empty.
                string blankError = "";
                if (mailSetting.hostName.Trim().Equals(""))
                {
                    blankError = "Mail SMPT host name is empty";
                }
                else if (mailSetting.port.Equals(0))
                {
                    blankError = "Mail port is zero";
                }
                else if (mailSetting.fromMail.Trim().Equals(""))
                {
                    blankError = "Mail From address is empty";
                }
                else if (mailSetting.passWord.Trim().Equals(""))
                {
                    blankError = "Mail passowrd is empty";
                }
                else if (toAddress.Trim().Equals(""))
                {
                    blankError = "Mail To Address is empty";
                }
                else if (mailSubject.Trim().Equals(""))
                {
                    blankError = "Mail subject is empty";
                }
                else if (mailContent.Trim().Equals(""))
                {
                    blankError = "Mail content is empty";
                }


                // On a validation failure every raw address string is logged, each wrapped in « »,
                // giving "«a@x»,«c@x»" when To and Cc are set. Replacing ",," collapses doubled
                // commas anywhere in the result, including inside a raw address list.
                if (blankError.Length > 0)
                {
                    inValid = "«" + toAddress + "»";
                    if (ccAddress.Trim().Length > 0)
                    {
                        inValid = inValid + ",«" + ccAddress + "»";
                    }
                    if (bccAddress.Trim().Length > 0)
                    {
                        inValid = inValid + ",«" + bccAddress + "»";
                    }
                    inValid = inValid.Replace(",,", ",");

                    writeSendLog(SendLogType.email
                        , alertSettingId
                        , mailSetting.fromMail
                        , configMailId
                        , inValid
                        , validMobile_Email
                        , ""
                        , mailSubject
                        , mailContent
                        , blankError
                        , false
                        , showMessageBox
                        , null
                        , skipLogTableInsert
                        , resendLogId
                        , requestSystem
                        , ScriptAargumentValue
                        );

                    return false;
                }
                MailMessage mail = new MailMessage();
                string validmail = "";
                string invalidmail = "";

                // The shared check splits the raw list into two parts; the To list below is
                // taken from one of them, and both are kept for the log.
                pv_Common.IsValidEmail(toAddress, out invalidmail, out validmail);

                // MailAddressCollection.Add throws on an empty string, so a To list with nothing
                // left after the split ends in the general catch and is logged as a failure. The
                // same holds for the Cc and Bcc lists whenever their raw strings are non-empty.
                mail.To.Add(validmail);
                validMobile_Email = "«" + invalidmail + "»";
                inValid = "«" + validmail + "»";
                // Cc and Bcc go through the same split. Each part is appended to its log string,
                // comma-separated, only when it is non-empty.
                if (!ccAddress.Trim().Equals(""))
                {
                    string validmailForCC = "";
                    string invalidmailForCC = "";

                    pv_Common.IsValidEmail(ccAddress, out invalidmailForCC, out validmailForCC);

                    mail.CC.Add(validmailForCC);

                    if (invalidmailForCC.Length > 0)
                    {
                        validMobile_Email = validMobile_Email + ",«" + invalidmailForCC + "»";
                    }
                    if (validmailForCC.Length > 0)
                    {
                        inValid = inValid + ",«" + validmailForCC + "»";
                    }

                }
                if (!bccAddress.Trim().Equals(""))
                {
                    string validmailForBCC = "";
                    string invalidmailForBCC = "";

                    pv_Common.IsValidEmail(bccAddress, out invalidmailForBCC, out validmailForBCC);

                    mail.Bcc.Add(validmailForBCC);

                    if (invalidmailForBCC.Length > 0)
                    {
                        validMobile_Email = validMobile_Email + ",«" + invalidmailForBCC + "»";
                    }
                    if (validmailForBCC.Length > 0)
                    {
                        inValid = inValid + ",«" + validmailForBCC + "»";
                    }
                }
                // The sender address comes from the settings row and is also the SMTP user name
                // below. A malformed address throws FormatException, which the general catch logs.
                mail.From = new MailAddress(mailSetting.fromMail);
                mail.Subject = mailSubject;
                mail.Body = mailContent;

                #region attachmail
                // For each entry, its bytes, when present, are first written to FileNameWithPath,
                // and the file is attached only if it exists afterwards. An entry with no bytes
                // can still point at a file already on disk. An entry whose path is null or
                // missing is left out without an error.
                if (attachedFiles != null)
                {
                    // The mailFileAttach folder under the application path is created on demand.
                    string mailfilepath = _appPath + "\\mailFileAttach";
                    if (!System.IO.Directory.Exists(mailfilepath))
                    {
                        System.IO.Directory.CreateDirectory(mailfilepath);
                    }
                    for (int i = 0; i < attachedFiles.Count; i++)
                    {
                        string filepath = attachedFiles[i].FileNameWithPath == null ? "" : attachedFiles[i].FileNameWithPath;
                        byte[] fileimage = attachedFiles[i].FileBinary;
                        if (fileimage != null)
                        {
                            pv_Common.ByteArrayToFile(fileimage, filepath);
                        }
                        if (System.IO.File.Exists(filepath))
                        {
                            Attachment data = new Attachment(filepath);
                            mail.Attachments.Add(data);
                        }
                    }
                }
                #endregion
                // The client uses the configured host and port, SSL only when the settings row
                // enables it, and explicit credentials made of the from address and stored
                // password rather than the current Windows account.
                SmtpClient smtp = new SmtpClient(mailSetting.hostName, mailSetting.port);
                smtp.DeliveryMethod = SmtpDeliveryMethod.Network;
                smtp.EnableSsl = mailSetting.ssl;
                smtp.UseDefaultCredentials = false;
                NetworkCredential NetworkCred = new NetworkCredential(mailSetting.fromMail, mailSetting.passWord);
                smtp.Credentials = NetworkCred;
                // Send blocks until the server accepts or rejects the message. A rejection raises
                // SmtpException, which is handled separately below.
                smtp.Send(mail);
                mail.Dispose();
                smtp.Dispose();

                // The success entry records "Mail Send". Because isSuccess is true, writeSendLog
                // stores it even when the caller asked to skip logging.
                writeSendLog(SendLogType.email
                        , alertSettingId
                        , mailSetting.fromMail
                        , configMailId
                        , inValid
                        , validMobile_Email
                        , ""
                        , mailSubject
                        , mailContent
                        , "Mail Send"
                        , true
                        , showMessageBox
                        , null
                        , skipLogTableInsert
                        , resendLogId
                        , requestSystem
                        , ScriptAargumentValue
                        );
                return true;
                #endregion
            }
            catch (SmtpException ex)
            {
                inValid = "«" + toAddress + "»";
                if (ccAddress.Trim().Length > 0)
                {
                    inValid = inValid + ",«" + ccAddress + "»";
                }
                if (bccAddress.Trim().Length > 0)
                {
                    inValid = inValid + ",«" + bccAddress + "»";
                }
                inValid = inValid.Replace(",,", ",");

                writeSendLog(SendLogType.email
                        , alertSettingId
                        , mailSetting.fromMail
                        , configMailId
                        , inValid
                        , validMobile_Email
                        , ""
                        , mailSubject
                        , mailContent
                        , ""
                        , false
                        , showMessageBox
                        , ex
                        , false
                        , resendLogId
                        , requestSystem
                        , ScriptAargumentValue
                        );

                return false;
            }
            catch (Exception ex)
            {
                inValid = "«" + toAddress + "»";
                if (ccAddress.Trim().Length > 0)
                {
                    inValid = inValid + ",«" + ccAddress + "»";
                }
                if (bccAddress.Trim().Length > 0)
                {
                    inValid = inValid + ",«" + bccAddress + "»";
                }
                inValid = inValid.Replace(",,", ",");

                writeSendLog(SendLogType.email
                        , alertSettingId
                        , mailSetting.fromMail
                        , configMailId
                        , inValid
                        , validMobile_Email
                        , ""
                        , mailSubject
                        , mailContent
                        , ""
                        , false
                        , showMessageBox
                        , ex
                        , false
                        , resendLogId
                        , requestSystem
                        , ScriptAargumentValue
                        );

                return false;
            }
        }

        /// <summary>
        /// Sends an HTML mail in which each supplied file appears inline as an image and an
        /// optional signature block follows. It uses the same settings load, validation, recipient
        /// splitting and logging as mailSend. Files are referenced by FileNameWithPath as linked
        /// resources; their bytes are not written to disk, and they are not added as ordinary
        /// attachments.
        /// </summary>
        public bool mailSendEmbedded(int alertSettingId
            , int configMailId
            , string toAddress
            , string ccAddress
            , string bccAddress
            , string mailSubject
            , string mailContent
            , List<FileBinayArray> attachedFiles
            , bool showMessageBox
            , bool skipLogTableInsert
            , int resendLogId
            , string requestSystem, string ScriptAargumentValue
            , bool messageIsBliend, List<Tuple<string, string>> Signature
            )
        {
            string inValid = "";
            string validMobile_Email = "";
            bool isError = false;
            mailSettingProperties mailSetting = new mailSettingProperties(_sqlConnection, configMailId, out isError);
            if (isError == true)
            {
                return false;
            }

            try
            {
                string blankError = "";
                if (mailSetting.hostName.Trim().Equals(""))
                {
                    blankError = "Mail SMPT host name is empty";
                }
                else if (mailSetting.port.Equals(0))
                {
                    blankError = "Mail port is zero";
                }
                else if (mailSetting.fromMail.Trim().Equals(""))
                {
                    blankError = "Mail From address is empty";
                }
                else if (mailSetting.passWord.Trim().Equals(""))
                {
                    blankError = "Mail passowrd is empty";
                }
                else if (toAddress.Trim().Equals(""))
                {
                    blankError = "Mail To Address is empty";
                }
                else if (mailSubject.Trim().Equals(""))
                {
                    blankError = "Mail subject is empty";
                }
                else if (mailContent.Trim().Equals("") && messageIsBliend == false)
                {
                    blankError = "Mail content is empty";
                }
                if (blankError.Length > 0)
                {
                    inValid = "«" + toAddress + "»";
                    if (ccAddress.Trim().Length > 0)
                    {
                        inValid = inValid + ",«" + ccAddress + "»";
                    }
                    if (bccAddress.Trim().Length > 0)
                    {
                        inValid = inValid + ",«" + bccAddress + "»";
                    }
                    inValid = inValid.Replace(",,", ",");

                    writeSendLog(SendLogType.email
                        , alertSettingId
                        , mailSetting.fromMail
                        , configMailId
                        , inValid
                        , validMobile_Email
                        , ""
                        , mailSubject
                        , mailContent
                        , blankError
                        , false
                        , showMessageBox
                        , null
                        , skipLogTableInsert
                        , resendLogId
                        , requestSystem
                        , ScriptAargumentValue
                        );

                    return false;
                }

                #region Valid Or InValid


                MailMessage mail = new MailMessage();

                string validmail_To = "";
                string invalidmail_To = "";

                pv_Common.IsValidEmail(toAddress, out invalidmail_To, out validmail_To);

                mail.To.Add(validmail_To);

                validMobile_Email = "«" + invalidmail_To + "»";
                inValid = "«" + validmail_To + "»";
                if (!ccAddress.Trim().Equals(""))
                {
                    string validmail_CC = "";
                    string invalidmail_CC = "";

                    pv_Common.IsValidEmail(ccAddress, out invalidmail_CC, out validmail_CC);

                    mail.CC.Add(validmail_CC);
                    if (invalidmail_CC.Length > 0)
                    {
                        validMobile_Email = validMobile_Email + ",«" + invalidmail_CC + "»";
                    }
                    if (validmail_CC.Length > 0)
                    {
                        inValid = inValid + ",«" + validmail_CC + "»";
                    }
                }
                if (!bccAddress.Trim().Equals(""))
                {
                    string validmail_BCC = "";
                    string invalidmail_BCC = "";

                    pv_Common.IsValidEmail(bccAddress, out invalidmail_BCC, out validmail_BCC);

                    mail.Bcc.Add(validmail_BCC);
                    if (invalidmail_BCC.Length > 0)
                    {
                        validMobile_Email = validMobile_Email + ",«" + invalidmail_BCC + "»";
                    }
                    if (validmail_BCC.Length > 0)
                    {
                        inValid = inValid + ",«" + validmail_BCC + "»";
                    }
                }
                mail.From = new MailAddress(mailSetting.fromMail);
                mail.Subject = mailSubject;
                // The visible body travels only through the HTML alternate view built below, since
                // Body itself is never set.
                mail.IsBodyHtml = true;


                // mailContent goes into the HTML as given, so any markup in it is rendered, and
                // plain-text line breaks collapse because they are not turned into <br>.
                string htmlContent = "<html>" + System.Environment.NewLine;
                htmlContent = htmlContent + "<body>" + System.Environment.NewLine;
                htmlContent = htmlContent + "<table width=\"100%\">" + System.Environment.NewLine;
                htmlContent = htmlContent + "<tr>" + System.Environment.NewLine;
                htmlContent = htmlContent + "<td style=\"font-style:arial; color:maroon; font-weight:bold\">" + System.Environment.NewLine;
                htmlContent = htmlContent + mailContent + "<br>" + System.Environment.NewLine;

                #region attachmail
                // One img tag per file refers to content id ImageID plus the list index. With two
                // files the tags point at cid:ImageID0 and cid:ImageID1, matching the ContentId
                // values given to the linked resources further down. Both loops must keep the same
                // order and count.
                if (attachedFiles != null)
                {
                    string mailfilepath = _appPath + "\\mailFileAttach";
                    if (!System.IO.Directory.Exists(mailfilepath))
                    {
                        System.IO.Directory.CreateDirectory(mailfilepath);
                    }
                    for (int i = 0; i < attachedFiles.Count; i++)
                    {
                        htmlContent = htmlContent + "<img src=cid:ImageID" + i + ">" + System.Environment.NewLine;
                    }
                }
                #endregion
                htmlContent = htmlContent + "</td>" + System.Environment.NewLine;
                htmlContent = htmlContent + "</tr>" + System.Environment.NewLine;
                htmlContent = htmlContent + "</table>" + System.Environment.NewLine;
                htmlContent = htmlContent + "<br>" + System.Environment.NewLine;

                // Each tuple holds a text and an optional link. A non-blank second item renders
                // the text followed by an anchor whose target and visible text are both that item;
                // a blank one renders only the text. A null Signature list throws on Count, and
                // the general catch logs the failure.
                if (Signature.Count > 0)
                {
                    foreach (Tuple<string, string> sig in Signature)
                    {
                        if (!sig.Item2.Trim().Equals(""))
                        {
                            htmlContent = htmlContent + sig.Item1 + " <a href=\"" + sig.Item2 + "\">" + sig.Item2 + "</a> <br>" + System.Environment.NewLine;
                        }
                        else
                        {
                            htmlContent = htmlContent + sig.Item1 + "<br>" + System.Environment.NewLine;
                        }
                    }
                }
                htmlContent = htmlContent + "</body>" + System.Environment.NewLine;
                htmlContent = htmlContent + "</html>" + System.Environment.NewLine;


                // A null encoding is passed, so the view uses the library default. This view
                // carries the whole visible body together with its images.
                AlternateView alterView = AlternateView.CreateAlternateViewFromString(htmlContent, null, "text/html");


                // LinkedResource opens each file from FileNameWithPath. A null path becomes an
                // empty string, and an empty or missing path throws, which the general catch logs
                // as a failed send.
                if (attachedFiles != null)
                {
                    for (int i = 0; i < attachedFiles.Count; i++)
                    {
                        string fileId = attachedFiles[i].FileNameWithPath == null ? "" : attachedFiles[i].FileNameWithPath;
                        LinkedResource img = new LinkedResource(fileId);
                        img.ContentId = "ImageID" + i;
                        alterView.LinkedResources.Add(img);
                    }
                }
                mail.AlternateViews.Add(alterView);
                SmtpClient smtp = new SmtpClient(mailSetting.hostName, mailSetting.port);
                smtp.DeliveryMethod = SmtpDeliveryMethod.Network;
                smtp.EnableSsl = mailSetting.ssl;
                smtp.UseDefaultCredentials = false;
                NetworkCredential NetworkCred = new NetworkCredential(mailSetting.fromMail, mailSetting.passWord);
                smtp.Credentials = NetworkCred;
                smtp.Send(mail);
                mail.Dispose();
                smtp.Dispose();

                // The log stores the caller's mailContent, not the generated HTML.
                writeSendLog(SendLogType.email
                        , alertSettingId
                        , mailSetting.fromMail
                        , configMailId
                        , inValid
                        , validMobile_Email
                        , ""
                        , mailSubject
                        , mailContent
                        , "Mail Send"
                        , true
                        , showMessageBox
                        , null
                        , skipLogTableInsert
                        , resendLogId
                        , requestSystem
                        , ScriptAargumentValue
                        );

                return true;
                #endregion
            }
            catch (SmtpException ex)
            {
                inValid = "«" + toAddress + "»";
                if (ccAddress.Trim().Length > 0)
                {
                    inValid = inValid + ",«" + ccAddress + "»";
                }
                if (bccAddress.Trim().Length > 0)
                {
                    inValid = inValid + ",«" + bccAddress + "»";
                }
                inValid = inValid.Replace(",,", ",");

                writeSendLog(SendLogType.email
                        , alertSettingId
                        , mailSetting.fromMail
                        , configMailId
                        , inValid
                        , validMobile_Email
                        , ""
                        , mailSubject
                        , mailContent
                        , ""
                        , false
                        , showMessageBox
                        , ex
                        , false
                        , resendLogId
                        , requestSystem
                        , ScriptAargumentValue
                        );

                return false;
            }
            catch (Exception ex)
            {
                inValid = "«" + toAddress + "»";
                if (ccAddress.Trim().Length > 0)
                {
                    inValid = inValid + ",«" + ccAddress + "»";
                }
                if (bccAddress.Trim().Length > 0)
                {
                    inValid = inValid + ",«" + bccAddress + "»";
                }
                inValid = inValid.Replace(",,", ",");

                writeSendLog(SendLogType.email
                        , alertSettingId
                        , mailSetting.fromMail
                        , configMailId
                        , inValid
                        , validMobile_Email
                        , ""
                        , mailSubject
                        , mailContent
                        , ""
                        , false
                        , showMessageBox
                        , ex
                        , false
                        , resendLogId
                        , requestSystem
                        , ScriptAargumentValue
                        );

                return false;
            }
        }

        /// <summary>
        /// Builds an HTML view showing one image from filePath. A fresh GUID serves as content id,
        /// so the cid in the img tag always matches its linked resource and cannot clash with
        /// another image in the same message.
        /// </summary>
        private AlternateView getEmbeddedImage(string filePath)
        {
            LinkedResource res = new LinkedResource(filePath);
            res.ContentId = Guid.NewGuid().ToString();
            string htmlBody = @"<img src='cid:" + res.ContentId + @"'/>";
            AlternateView alternateView = AlternateView.CreateAlternateViewFromString(htmlBody, null, MediaTypeNames.Text.Html);
            alternateView.LinkedResources.Add(res);
            return alternateView;
        }
    }

    /// <summary>
    /// Loads one SMTP configuration from the mailconfig table into public fields during
    /// construction. Callers must check isError before using the values.
    /// </summary>
    public class mailSettingProperties
    {
        /// <summary>
        /// These defaults stay in place when no row matches, and the senders then report an empty
        /// host name.
        /// </summary>
        public string hostName = "";
        public int port = 0;
        public string fromMail = "";
        public string passWord = "";
        public bool ssl = false;
        string _sqlConnection = string.Empty;
        common pv_Common = new common();
        /// <summary>
        /// configMailId 0 selects the row flagged mail_default=1, and any other value selects by
        /// mail_id. The whole table is read and filtered in memory through DataView.RowFilter. When
        /// several rows match, only the first in view order is used.
        /// </summary>
        public mailSettingProperties(string sqlConnection, int configMailId, out bool isError)
        {
            try
            {
                _sqlConnection = sqlConnection;
                DataView dv = SQLDV.DataView("select mail_serverid,mail_smtp,mail_port,mail_Enablessl,mail_fromemail,mail_password,mail_default,mail_id from mailconfig", _sqlConnection, 5000);
                if (configMailId.Equals(0))
                {
                    dv.RowFilter = "mail_default=1";
                }
                else
                {
                    dv.RowFilter = "mail_id=" + configMailId;
                }

                if (dv.Count > 0)
                {
                    hostName = dv[0]["mail_smtp"].ToString();
                    // Convert.ToInt32 throws on empty or non-numeric port text, which sets isError
                    // and leaves any remaining fields at their defaults.
                    port = Convert.ToInt32(dv[0]["mail_port"].ToString());
                    fromMail = dv[0]["mail_fromemail"].ToString();
                    passWord = dv[0]["mail_password"].ToString();
                    ssl = false;
                    // SSL is enabled only when the column's text is exactly "1".
                    if (dv[0]["mail_Enablessl"].ToString().Equals("1"))
                    {
                        ssl = true;
                    }
                }
                dv.Dispose();

                isError = false;
            }
            catch (Exception)
            {
                // Any failure, a query error included, reports isError as true. Fields assigned
                // before the failure keep their values.
                isError = true;
            }


        }




    }


    /// <summary>
    /// Reads and writes single keys in SetupConfig.ini. The overloads without a folder find the
    /// file under the install path from the shared helper, and the others use the folder the caller
    /// passes. Reads return an empty string in place of null.
    /// </summary>
    public static class SetupConfigIni
    {
        /// <summary>
        /// One static helper instance serves every call, used only to find the install path.
        /// </summary>
        static common pv_Common = new common();
        /// <summary>
        /// The first argument is the key and the second the section. A key the INI reader returns
        /// as null comes back as an empty string.
        /// </summary>
        public static string read(string keyName, string sectionName)
        {
            string filepath = pv_Common.getInstallPath() + "\\SetupConfig.ini";
            IniFile IniFileData = new IniFile(filepath);
            string iniTime = IniFileData.Read(keyName, sectionName);
            if (iniTime == null)
            {
                iniTime = "";
            }
            return iniTime;
        }

        /// <summary>
        /// Writes keyValue under keyName in the given section of the file under the install path
        /// from the shared helper.
        /// </summary>
        public static void write(string keyName, string keyValue, string sectionName)
        {
            string filepath = pv_Common.getInstallPath() + "\\SetupConfig.ini";
            IniFile IniFileData = new IniFile(filepath);
            IniFileData.Write(keyName, keyValue, sectionName);
        }

        /// <summary>
        /// Same as the two-argument read, except that SetupConfig.ini is taken from installpath
        /// joined with a single backslash.
        /// </summary>
        public static string read(string installpath, string keyName, string sectionName)
        {
            string filepath = installpath + "\\SetupConfig.ini";
            IniFile IniFileData = new IniFile(filepath);
            string iniTime = IniFileData.Read(keyName, sectionName);
            if (iniTime == null)
            {
                iniTime = "";
            }
            return iniTime;
        }

        /// <summary>
        /// Same as the three-argument write, except that the file is located under installpath.
        /// </summary>
        public static void write(string installpath, string keyName, string keyValue, string sectionName)
        {
            string filepath = installpath + "\\SetupConfig.ini";
            IniFile IniFileData = new IniFile(filepath);
            IniFileData.Write(keyName, keyValue, sectionName);
        }
    }
}
