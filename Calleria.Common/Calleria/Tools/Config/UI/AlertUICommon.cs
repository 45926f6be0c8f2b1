/*
 * Builds the fixed select statements for the alert settings tables: the do-not-disturb number
 * list, the SMS gateway definitions and each gateway's argument settings. Each call returns a new
 * string with no filter.
 */
namespace Calleria.Tools.Config.UI
{
    /// <summary>The select statements of the alert settings tables; callers append their where clause.</summary>
    public static class AlertUICommon
    {
        public static string select_alert_dnd_number_list()
        {
            return "select adnl_number from alert_dnd_number_list";
        }

        public static string select_alert_sms_api()
        {
            // Changing this column list changes the shape of the result for every caller.
            return "select asa_id, asa_name, asa_URL, asa_unicode_support, asa_msg_uicode_to_hexa, asa_webclient_method, asa_unicode_add_represent_text, asa_convert_urlencode, asa_responce_sucess_status, asa_signature from alert_sms_api";
        }

        public static string select_alert_sms_api_argument_setting()
        {
            return "select asaas_id, asaas_asa_id, asaas_api_caption, asaas_api_key, asaas_api_key_value, asaas_api_ignore_unicode_message, asaas_is_unicode_key from alert_sms_api_argument_setting";
        }
    }
}
