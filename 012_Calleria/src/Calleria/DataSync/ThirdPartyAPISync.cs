/*
 * Reads the settings of third-party API calls from a set of api_3Party tables and uses them to
 * move data in both directions. GetMethodSync gets a response from sample text, from an inbound
 * JSON file or from an HTTP GET, then hands it to ThirdPartyAPIResponceDataSave. PostMethodSync
 * runs a caller-supplied select and splits the rows into pages. It turns each page into JSON,
 * nested by group tags when getFieldCollectionWithGroupTag returns any, then writes it to an
 * outbound file or posts it and stores the page's highest timestamp. On the HTTP paths, reRegister
 * can run first, and named columns of its first response row replace stored query-argument values.
 * A caller's DataRow "Status" column is set true while a run is in progress and false when it
 * ends.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using System.IO;
using Calleria.Tools.Common;
using System.Linq;

namespace Calleria.DataSync
{
    /// <summary>
    /// Has no instance fields. The instance methods depend only on their arguments and the static
    /// log, so a new instance can be created for a single call, as reRegister does.
    /// </summary>
    internal class ThirdPartyAPISync
    {
        /// <summary>
        /// One Log shared by every method, for both error entries and per-page information entries.
        /// </summary>
        private static Log log = new Log();
        /// <summary>
        /// Each getSelectQuery_ method returns a select that stops at the table name, with no where
        /// clause. Callers append " where ..." and any ordering, so the text must keep ending at
        /// the table name.
        /// </summary>
        public static string getSelectQuery_interval_setting()
        {
            return "select a3is_id, a3is_request_interval from api_3Party_interval_setting";
        }
        public static string getSelectQuery_properties_head()
        {
            return "select a3sph_caption, a3sph_a3s_id, a3sph_id, a3sph_url, a3sph_process_type, a3sph_content_type, a3sph_description, a3sph_visible_in_ui_screen, a3sph_every_request_reregister, a3sph_success_response_data, a3sph_source_viewname, a3sph_source_where_condition, a3sph_source_timestamp_fieldname, a3sph_last_timestamp_value, a3sph_save_process, a3sph_save_responce_data_unique_keyname, a3sph_request_rowbyrow, a3sph_periodically_full_process, a3sph_periodically_url, a3sph_getdata_after_tag_name, a3sph_request_with_post_data, a3sph_active, a3sph_unique_fieldname, a3sph_bsp_unique_fieldvalue, a3sph_whole_data_tag_name, a3sph_save_process_name from api_3Party_setting_properties_head";
        }
        public static string getSelectQuery_Request_with_post_data_setting()
        {
            return "select a3rwpd_id, a3rwpd_a3s_id, a3rwpd_a3sph_id, a3rwpd_caption, a3rwpd_keyname, a3rwpd_keyvalue from api_3Party_request_with_post_data";
        }
        public static string getSelectQuery_url_argument_setting()
        {
            return "select a3uas_caption, a3uas_argument_name, a3uas_argument_value, a3uas_reregister_keyname, a3uas_readonly, a3uas_active, a3uas_id, a3uas_a3s_id, a3uas_a3sph_id from api_3Party_url_argument_setting";
        }
        public static string getSelectQuery_url_with_value_setting()
        {
            return "select a3uwvs_caption, a3uwvs_value, a3uwvs_order, a3uwvs_active, a3uwvs_id, a3uwvs_a3s_id, a3uwvs_a3sph_id from api_3Party_url_with_value_setting";
        }
        public static string getSelectQuery_request_data_with_field_mapping()
        {
            return "select a3rdwfm_caption, a3rdwfm_keyname, a3rdwfm_value, a3rdwfm_active, a3rdwfm_id, a3rdwfm_a3s_id, a3rdwfm_a3sph_id from api_3Party_request_data_with_field_mapping";
        }
        public static string getSelectQuery_properties_list()
        {
            return "select a3spl_a3s_id, a3spl_a3sph_id, a3spl_id, a3spl_caption, a3spl_keyname, a3spl_source_fieldname_inview, a3spl_value, a3spl_default_or_sqlcmd, a3spl_readonly, a3spl_group_tag, a3spl_group_order from api_3Party_setting_properties_list";
        }
        public static string getSelectQuery_save_process_field_list()
        {
            return "select a3spfl_id, a3spfl_a3s_id, a3spfl_a3sph_id, a3spfl_field_name, a3spfl_data_type, a3spfl_get_queryresult_value, a3spfl_responce_data_details_group_tag, a3spfl_responce_data_keyname, a3spfl_ifvalue_isempty_defaultvalue, a3spfl_group_tag_order, a3spfl_save_process_tag, a3spfl_createdate from api_3Party_save_process_field_list";
        }
        public static string getSelectQuery_Periodically_Setting()
        {
            return "select a3ps_id, a3ps_a3s_id, a3ps_process_type, a3ps_process_schedule, a3ps_active, a3ps_createdate from api_3Party_periodically_setting";
        }
        public static string getSelectQuery_Periodically_process_datetime()
        {
            return "select a3ppd_id, a3ppd_a3s_id, a3ppd_a3sph_id, a3ppd_last_process_date from api_3Party_periodically_process_datetime";
        }
        public static string getSelectQuery_url_request_header_setting()
        {
            return "select a3urhs_id, a3urhs_a3s_id, a3urhs_a3sph_id, a3urhs_key, a3urhs_join_value, a3urhs_value, a3urhs_readonly, a3urhs_active from api_3Party_url_request_header_setting";
        }

        /// <summary>
        /// Builds a comma-separated select-list fragment, without the select keyword or a from
        /// clause, from the API head's property rows, then adds the active custom values. For
        /// example, a row with view field CustName and key name, a row with default getdate() and
        /// key sentAt, and an active custom value a for key src give "CustName as name, getdate()
        /// as sentAt, 'a' as src".
        /// </summary>
        public static string getFieldCollection(int apiId, int apiPropertiesHeadId)
        {
            string requestVariableCollection = "";
            // Ordering by a3spl_id fixes the column order of the fragment, and that order carries
            // into the JSON built from it.
            DataTable dt1 = SQLDT.dataTable(getSelectQuery_properties_list() + " where a3spl_a3s_id=" + apiId + " and a3spl_a3sph_id=" + apiPropertiesHeadId + " order by a3spl_id", SQLConnection.getServerConnection(500), 50);
            foreach (DataRow dr2 in dt1.Rows)
            {
                string a3spl_source_fieldname_inview = dr2["a3spl_source_fieldname_inview"].ToString();
                string a3spl_keyname = dr2["a3spl_keyname"].ToString();
                string a3spl_default_or_sqlcmd = dr2["a3spl_default_or_sqlcmd"].ToString();
                string a3spl_value = dr2["a3spl_value"].ToString();

                // A separator goes before every item except the first, so the fragment never
                // starts with a comma.
                if (requestVariableCollection.Length > 0)
                {
                    requestVariableCollection += ", ";
                }
                // A non-empty default or SQL command takes priority over the view field name. It
                // is put in verbatim, so it must be a valid SQL expression on its own.
                if (a3spl_default_or_sqlcmd.Length > 0)
                {
                    requestVariableCollection += a3spl_default_or_sqlcmd + " as " + a3spl_keyname;
                }
                else
                {
                    requestVariableCollection += a3spl_source_fieldname_inview + " as " + a3spl_keyname;
                }
            }

            // Passing false asks for the SQL-literal form ('value' as key) rather than JSON pairs,
            // so the result can join the select list.
            string getRequestDataWithCustomValue_requestVariableCollection = getRequestDataWithCustomValue(apiId, apiPropertiesHeadId, false);
            // An empty result means there are no active custom rows. Skipping it keeps the
            // fragment from ending in a stray ", ".
            if (!getRequestDataWithCustomValue_requestVariableCollection.Equals(""))
            {
                if (requestVariableCollection.Length > 0)
                {
                    requestVariableCollection += ", ";
                }
                requestVariableCollection += getRequestDataWithCustomValue_requestVariableCollection;
            }

            return requestVariableCollection;
        }

        /// <summary>
        /// Joins the active custom key/value rows of one API head into a single string in one of
        /// two forms. With returnJsonString the pairs look like "src":"a", joined by ", " with no
        /// braces, so they can be spliced into an existing JSON object. Otherwise each pair is a
        /// SQL literal aliased to the key, such as 'O''Neil' as src for the value O'Neil. No active
        /// rows give an empty string.
        /// </summary>
        public static string getRequestDataWithCustomValue(int apiId, int apiPropertiesHeadId, bool returnJsonString)
        {
            string requestVariableCollection = "";
            // There is no order by, so pairs appear in the order the database returns the rows.
            DataTable dt1 = SQLDT.dataTable(getSelectQuery_request_data_with_field_mapping() + " where a3rdwfm_active=1 and a3rdwfm_a3s_id=" + apiId + " and a3rdwfm_a3sph_id=" + apiPropertiesHeadId, SQLConnection.getServerConnection(500), 50);
            foreach (DataRow dr2 in dt1.Rows)
            {
                string a3rdwfm_keyname = dr2["a3rdwfm_keyname"].ToString();
                string a3rdwfm_value = dr2["a3rdwfm_value"].ToString();
                if (returnJsonString)
                {
                    if (requestVariableCollection.Length > 0)
                    {
                        requestVariableCollection += ", ";
                    }
                    // Key and value go between double quotes exactly as stored, and every value is
                    // emitted as a JSON string.
                    requestVariableCollection += "\"" + a3rdwfm_keyname + "\":\"" + a3rdwfm_value + "\"";
                }
                else
                {
                    if (requestVariableCollection.Length > 0)
                    {
                        requestVariableCollection += ", ";
                    }
                    // Doubling single quotes keeps the value a single SQL string literal. The key
                    // name becomes the column alias unchanged.
                    requestVariableCollection += "'" + a3rdwfm_value.Replace("'", "''") + "' as " + a3rdwfm_keyname;
                }
            }
            return requestVariableCollection;
        }
        /// <summary>
        /// Returns one row per distinct group order and tag pair of the head's properties, sorted
        /// by group order, with an added "columns" column holding that group's key names joined by
        /// commas. A table of zero or one group comes back empty, which callers read as no nesting.
        /// More than one group with an empty tag raises an exception, because the empty tag marks a
        /// single main group.
        /// </summary>
        public static DataTable getFieldCollectionWithGroupTag(int apiId, int apiPropertiesHeadId)
        {
            DataTable dt = SQLDT.dataTable("select RTRIM(LTRIM(a3spl_group_tag)) as a3spl_group_tag, a3spl_group_order from api_3Party_setting_properties_list where a3spl_a3s_id=" + apiId + " and a3spl_a3sph_id=" + apiPropertiesHeadId + " group by a3spl_group_order, a3spl_group_tag order by a3spl_group_order", SQLConnection.getServerConnection(500), 50);
            // DefaultValue "" gives existing and new rows an empty column list until the loop
            // below fills it in.
            dt.Columns.Add("columns", typeof(string)).DefaultValue = "";

            // A single group offers nothing to nest, so its row is removed and PostMethodSync
            // takes the flat JSON path.
            if (dt.Rows.Count.Equals(1))
            {
                dt.Rows.Clear();
            }
            else if (dt.Rows.Count > 1)
            {
                string defaultColumns = "";
                // Counts rows whose trimmed tag is empty. Example: group orders 1 and 2 both with
                // tag '' give a count of 2 and the exception below. One empty-tag row passes.
                object groupTagCountObj = dt.Compute("count(a3spl_group_tag)", "a3spl_group_tag=''");
                if (Convert.ToInt32(groupTagCountObj) > 1)
                {
                    throw new Exception("In api3Party_setting_properties_list  table configure Group Order Number Different But Tag is same value");
                }

                foreach (DataRow row in dt.Rows)
                {
                    string columns = "";
                    // The property query is filtered by this row's trimmed tag, with quotes
                    // doubled. Ordering by a3spl_id keeps the group's key names in property order.
                    DataTable dtProperties = SQLDT.dataTable(getSelectQuery_properties_list() + " where a3spl_a3s_id=" + apiId + " and a3spl_a3sph_id=" + apiPropertiesHeadId + " and a3spl_group_tag='" + row["a3spl_group_tag"].ToString().Replace("'", "''") + "' order by a3spl_id", SQLConnection.getServerConnection(500), 50);
                    foreach (DataRow dr2 in dtProperties.Rows)
                    {
                        string keyName = dr2["a3spl_keyname"].ToString().Trim();
                        if (columns.Length > 0)
                        {
                            columns += ",";
                        }
                        columns += keyName;
                    }

                    // defaultColumns is not changed inside the loop, so this branch runs for each
                    // group and appends the active custom-value key names to every group's column
                    // list.
                    if (defaultColumns.Equals(""))
                    {
                        dtProperties = SQLDT.dataTable(getSelectQuery_request_data_with_field_mapping() + " where a3rdwfm_active=1 and a3rdwfm_a3s_id=" + apiId + " and a3rdwfm_a3sph_id=" + apiPropertiesHeadId, SQLConnection.getServerConnection(500), 50);
                        foreach (DataRow dr2 in dtProperties.Rows)
                        {
                            string keyName = dr2["a3rdwfm_keyname"].ToString().Trim();
                            if (columns.Length > 0)
                            {
                                columns += ",";
                            }
                            columns += keyName;
                        }
                    }
                    // Stored with commas and no spaces, for example "id,name,src". PostMethodSync
                    // passes this text to Convertion.getSelectedColumnFromDataTable to pick the
                    // group's columns.
                    row["columns"] = columns;
                }
            }
            return dt;
        }

        /// <summary>
        /// Runs the API's 'Register' request and returns its parsed response so that other requests
        /// can take values from it. It reads the head row, builds key=value query arguments from
        /// that head's properties, and gets a request body from getContentForRequestWithPostData.
        /// It then sends a GET as JSON or XML according to the head's content type. It returns null
        /// when the content type matches neither or the response is empty. Any failure is logged
        /// with the URL, the arguments and the response so far, then rethrown.
        /// </summary>
        private static DataTable reRegister(int apiId, string apiName, string removeSpecialChrectorInGeneraterData)
        {
            int a3sph_id = 0;
            string a3sph_url = "";
            string a3sph_caption = "";
            string a3sph_content_type = "";
            string argumentVariableCollection = "";
            string responceData = "";
            try
            {
                DataTable dt1 = SQLDT.dataTable(getSelectQuery_properties_head() + " where a3sph_process_type='Register' and a3sph_a3s_id=" + apiId, SQLConnection.getServerConnection(500), 50);
                // If several Register heads exist, the last row read wins. If none exist, a3sph_id
                // stays 0 and a3sph_url stays empty.
                foreach (DataRow dr2 in dt1.Rows)
                {
                    a3sph_id = Convert.ToInt32(dr2["a3sph_id"].ToString());
                    a3sph_url = dr2["a3sph_url"].ToString();
                    a3sph_caption = dr2["a3sph_caption"].ToString();
                    a3sph_content_type = dr2["a3sph_content_type"].ToString();
                }

                // When a3sph_id is 0 this asks for properties of head 0, and
                // getContentForRequestWithPostData returns an empty body for a zero head id.
                DataTable dt = SQLDT.dataTable(getSelectQuery_properties_list() + " where a3spl_a3s_id=" + apiId + " and a3spl_a3sph_id=" + a3sph_id, SQLConnection.getServerConnection(500), 50);
                foreach (DataRow dr2 in dt.Rows)
                {
                    string a3spl_keyname = dr2["a3spl_keyname"].ToString();
                    string a3spl_value = dr2["a3spl_value"].ToString();

                    if (argumentVariableCollection.Length > 0)
                    {
                        argumentVariableCollection += "&";
                    }
                    // Each property becomes key=value as stored, joined by '&'. For example, keys
                    // user and pass with values a and b give "user=a&pass=b".
                    argumentVariableCollection += a3spl_keyname + "=" + a3spl_value;
                }
                // getContentForRequestWithPostData is an instance method while reRegister is
                // static, so a temporary instance is created just for the call.
                string requestData = new ThirdPartyAPISync().getContentForRequestWithPostData(apiId, a3sph_id, removeSpecialChrectorInGeneraterData);

                // The content type is trimmed and compared without regard to case. Any other value
                // sends no request and leaves the response empty, which leads to a null return.
                if (a3sph_content_type.ToLower().Trim().Equals("json"))
                {
                    // The null last argument means the registration GET carries none of the
                    // configured request headers.
                    responceData = WebRequestProcess.RequestGet(WebRequestProcess.contentType.Json, a3sph_url, argumentVariableCollection, requestData, null);
                }
                else if (a3sph_content_type.ToLower().Trim().Equals("xml"))
                {
                    responceData = WebRequestProcess.RequestGet(WebRequestProcess.contentType.XML, a3sph_url, argumentVariableCollection, requestData, null);
                }
                if (responceData.Length > 0)
                {
                    // The parsed table is what callers read: they take named columns from its
                    // first row as argument values.
                    return Convertion.jsonToDataTable(responceData);
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                log.Write3rdPartyAPISyncLog(apiName, "Reregister Process(reRegister)", ex, "URL :: " + a3sph_url + Environment.NewLine + "Argument :: " + argumentVariableCollection + Environment.NewLine + "Return Data :: " + responceData);
                // Rethrown after logging, so the caller's own handler also runs and can log under
                // its request name.
                throw ex;
            }
        }

        /// <summary>
        /// Fetches one response for an API head and optionally saves it. The source is chosen in
        /// this order: sample text when isSampleData is set, the oldest matching inbound file when
        /// isFileSave is set, otherwise an HTTP GET. The return value is the response text, a
        /// message explaining an early stop, or "No Data" when the response is exactly "[]".
        /// Exceptions are logged and rethrown only for manual runs; otherwise the method returns
        /// whatever response text it had gathered.
        /// </summary>
        public string GetMethodSync(string contentType, DataRow drSE, int apiId, int apiPropertiesHeadId, string apiName, string removeSpecialLettersCollections, string requestName, bool isFileSave, string inboundPath, string url, bool executeRegisterProcess, bool saveProcess, string SaveResponceDataUniqueKeyName 
            , string getDataAfterTagName, string SaveProcessName, bool manulProcess, bool isSampleData, string sampleData)
        {
            string responceData = "";
            string argumentVariableCollection = "";
            // Status true marks the run as in progress. The early returns, the normal end and the
            // catch block each set it back to false.
            if (drSE != null)
            {
                drSE["Status"] = true;
            }
            try
            {
                // Checked before any query or request, because the save step needs the name. A
                // blank name returns a message without contacting the API.
                if (SaveProcessName.Trim().Equals(""))
                {
                    if (drSE != null)
                    {
                        drSE["Status"] = false;
                    }
                    responceData = "Empty name for \"save process name\" unable to continue. Please update save process name in api_3Party_setting_properties_head.";
                    return responceData;
                }
                List<Tuple<string, string>> headerValues = new List<Tuple<string, string>>();
                // Headers are read in a3urhs_order order and sent in that order.
                string headerValues_Str = getSelectQuery_url_request_header_setting() + " where a3urhs_a3s_id=" + apiId + " and a3urhs_a3sph_id=" + apiPropertiesHeadId + " order by a3urhs_order";
                DataTable headerValues_DT = SQLDT.dataTable(headerValues_Str, SQLConnection.getServerConnection(500), 50);
                string headerKey = "";
                string headerValue = "";
                foreach (DataRow dr1 in headerValues_DT.Rows)
                {
                    headerKey = dr1["a3urhs_key"].ToString();
                    string value1 = dr1["a3urhs_join_value"].ToString();
                    string value2 = dr1["a3urhs_value"].ToString();

                    // A join value is placed before the value with one space. For example, join
                    // value "Bearer" and value "abc" give "Bearer abc", while an empty join value
                    // leaves just "abc".
                    headerValue = value1.Trim().Length > 0 ? value1 + " " + value2 : value2;
                    headerValues.Add(new Tuple<string, string>(headerKey, headerValue));
                }


                string urlValue = "";
                // Sample text takes the place of the whole request. Text that is blank after
                // trimming stops the run with a message.
                if (isSampleData)
                {
                    responceData = sampleData;
                    if (responceData.Trim().Equals(""))
                    {
                        if (drSE != null)
                        {
                            drSE["Status"] = false;
                        }
                        responceData = requestName + " Empty data. Unable to continue.";
                        return responceData;
                    }
                }
                else if (isFileSave)
                {
                    // url is used as the file-name stem. The match below is Name.Contains, so a
                    // file named "x_orders.json" also matches the stem "orders".
                    string fileName = url + ".json";
                    string fullFileName = inboundPath + "\\" + fileName;
                    // The backup folder is created before any file is read, so the copy below has
                    // a destination.
                    string backupPath = inboundPath + "\\inbounddump";
                    if (!System.IO.Directory.Exists(backupPath))
                    {
                        System.IO.Directory.CreateDirectory(backupPath);
                    }

                    DirectoryInfo d = new DirectoryInfo(inboundPath);
                    // Sorting by creation time makes the oldest matching file the one consumed.
                    // Only one file is read per call because of the break.
                    FileInfo[] files = d.GetFiles().OrderBy(p => p.CreationTime).ToArray();
                    foreach (FileInfo file1 in files)
                    {
                        if (file1.Name.Contains(fileName))
                        {
                            responceData = System.IO.File.ReadAllText(file1.FullName);
                            // The backup name puts day, month, year, hour, minute, second and
                            // millisecond together without padding or separators, then "_" and the
                            // original name. Copy overwrites a backup with the same name.
                            string backupFileName = DateTime.Now.Day.ToString() + DateTime.Now.Month.ToString() + DateTime.Now.Year.ToString() + DateTime.Now.Hour.ToString() + DateTime.Now.Minute.ToString() + DateTime.Now.Second.ToString() + DateTime.Now.Millisecond.ToString() + "_" + file1.Name;
                            System.IO.File.Copy(file1.FullName, backupPath + "\\" + backupFileName, true);
                            // Deleting the source after copying means each inbound file is
                            // consumed once. The backup stays in inbounddump.
                            file1.Delete();
                            break;
                        }
                    }
                    // Both the case of no matching file and the case of an empty file end here
                    // with the same "not found" message.
                    if (responceData.Equals(""))
                    {
                        if (drSE != null)
                        {
                            drSE["Status"] = false;
                        }
                        responceData = requestName + " inbound data file not found. Unable to continue.";
                        return responceData;
                    }
                }
                else
                {
                    string addBlankString = "";
                    // Active URL segments are joined with "/" in a3uwvs_order order and added to
                    // url. For example, the base "api" with segments "v1" and "items" becomes
                    // "api/v1/items".
                    string urlValue_Str = "select a3uwvs_value from api_3Party_url_with_value_setting where a3uwvs_active=1 and a3uwvs_a3s_id=" + apiId + " and a3uwvs_a3sph_id=" + apiPropertiesHeadId + " order by a3uwvs_order";
                    DataTable urlValue_DT = SQLDT.dataTable(urlValue_Str, SQLConnection.getServerConnection(500), 50);
                    foreach (DataRow urlValue_DR in urlValue_DT.Rows)
                    {
                        if (addBlankString.Length > 0)
                        {
                            addBlankString += "/";
                        }
                        addBlankString += urlValue_DR["a3uwvs_value"].ToString().Trim();
                    }
                    if (addBlankString.Length > 0)
                    {
                        url = url + "/" + addBlankString;
                    }

                    DataTable dt = new DataTable();
                    // Registration runs again before every request, so values such as tokens are
                    // always fresh. A null result from reRegister is taken as an empty table.
                    if (executeRegisterProcess)
                    {
                        dt = reRegister(apiId, apiName, removeSpecialLettersCollections) ?? new DataTable();
                    }

                    // For each active argument with a reregister key name, the value comes from
                    // that column of the registration response's first row, provided registration
                    // returned rows. Otherwise the stored argument value is used. The query has no
                    // order by, so argument order follows the returned row order.
                    string argument_DT_Str = "select a3uas_argument_name, a3uas_argument_value, a3uas_reregister_keyname from api_3Party_url_argument_setting where a3uas_active=1 and a3uas_a3s_id=" + apiId + " and a3uas_a3sph_id=" + apiPropertiesHeadId;
                    DataTable argument_DT = SQLDT.dataTable(argument_DT_Str, SQLConnection.getServerConnection(500), 50);
                    foreach (DataRow argument_DR in argument_DT.Rows)
                    {
                        string a3uas_reregister_keyname = argument_DR["a3uas_reregister_keyname"].ToString().Trim();

                        if (argumentVariableCollection.Length > 0)
                        {
                            argumentVariableCollection += "&";
                        }
                        if (a3uas_reregister_keyname.Length > 0 && dt.Rows.Count > 0)
                        {
                            argumentVariableCollection += argument_DR["a3uas_argument_name"].ToString().Trim() + "=" + dt.Rows[0][a3uas_reregister_keyname].ToString();
                        }
                        else
                        {
                            argumentVariableCollection += argument_DR["a3uas_argument_name"].ToString().Trim() + "=" + argument_DR["a3uas_argument_value"].ToString().Trim();
                        }
                    }

                    // Builds the request body from the post-data settings. It stays empty unless
                    // the head has request_with_post_data set and content type json.
                    string requestData = getContentForRequestWithPostData(apiId, apiPropertiesHeadId, removeSpecialLettersCollections);

                    // A content type other than json or xml sends nothing and leaves the response
                    // empty. That empty text still goes to the save step below.
                    if (contentType.ToLower().Trim().Equals("json"))
                    {
                        responceData = WebRequestProcess.RequestGet(WebRequestProcess.contentType.Json, url, argumentVariableCollection, requestData, headerValues);
                    }
                    else if (contentType.ToLower().Trim().Equals("xml"))
                    {
                        responceData = WebRequestProcess.RequestGet(WebRequestProcess.contentType.XML, url, argumentVariableCollection, requestData, headerValues);
                    }
                }

                if (saveProcess)
                {
                    // The save object is created only for the work done in its constructor. The
                    // instance itself is not kept.
                    new ThirdPartyAPIResponceDataSave(apiId, apiName, apiPropertiesHeadId, requestName, responceData, saveProcess, SaveResponceDataUniqueKeyName, getDataAfterTagName
                        , SaveProcessName);
                }

                if (drSE != null)
                {
                    drSE["Status"] = false;
                }
            }
            catch (Exception ex)
            {
                try
                {
                    if (drSE != null)
                    {
                        drSE["Status"] = false;
                    }
                }
                catch
                {
                }
                string errMsg = "URL :: " + url + Environment.NewLine + "Argument :: " + argumentVariableCollection + "Responce Value ::" + Environment.NewLine + responceData;
                log.Write3rdPartyAPISyncLog(apiName, requestName, ExceptionTrace.Trace(ex), errMsg);
                // Manual runs get an exception carrying the original message and the URL details.
                // Other runs swallow the error after logging and return the response text gathered
                // so far.
                if (manulProcess)
                {
                    throw new Exception(ex.Message.ToString() + Environment.NewLine + errMsg);
                }
            }
            // Only the exact text "[]" is replaced. An empty array with spaces around it is
            // returned as is.
            if (responceData.Equals("[]"))
            {
                responceData = "No Data";
            }
            return responceData;
        }

        /// <summary>
        /// Builds a JSON request body from the head's post-data key/value rows. The inner join
        /// keeps rows only when the head has a3sph_request_with_post_data=1. The pairs become a
        /// select list of quoted literals, which is run to get a one-row table. That table is
        /// turned into JSON and stripped of every '[' and ']', so the one-element array becomes a
        /// single object. The result is empty when either id is not positive, no rows match, or the
        /// content type is not json.
        /// </summary>
        public string getContentForRequestWithPostData(int apiId, int apiPropertiesHeadId, string removeSpecialChrectorInGeneraterData)
        {
            string requestVariableCollection = "";
            string requestData = "";
            string a3sph_content_type = "";
            if (apiId > 0 && apiPropertiesHeadId > 0)
            {
                DataTable dt1 = SQLDT.dataTable("select a3rwpd_id, a3rwpd_a3s_id, a3rwpd_a3sph_id, a3rwpd_caption, a3rwpd_keyname, a3rwpd_keyvalue, a3sph_content_type from api_3Party_request_with_post_data as a3prwpd inner join api_3Party_setting_properties_head as a3psph on a3psph.a3sph_request_with_post_data=1 and a3psph.a3sph_a3s_id=a3prwpd.a3rwpd_a3s_id and a3psph.a3sph_id=a3prwpd.a3rwpd_a3sph_id  where a3rwpd_a3s_id=" + apiId + " and a3rwpd_a3sph_id=" + apiPropertiesHeadId, SQLConnection.getServerConnection(500), 50);
                foreach (DataRow dr2 in dt1.Rows)
                {
                    // Every row comes from the same head, so the content type read from the last
                    // row decides the format.
                    a3sph_content_type = dr2["a3sph_content_type"].ToString();

                    string a3spl_keyname = dr2["a3rwpd_keyname"].ToString();
                    string a3spl_value = dr2["a3rwpd_keyvalue"].ToString();

                    if (requestVariableCollection.Length > 0)
                    {
                        requestVariableCollection += ", ";
                    }
                    // Quotes are doubled so each value stays one SQL literal. For example, pairs
                    // id=5 and mode=full give "'5' as id, 'full' as mode".
                    requestVariableCollection += "'" + a3spl_value.Replace("'", "''") + "' as " + a3spl_keyname;
                }

                if (requestVariableCollection.Length > 0)
                {
                    // A select without a from clause returns exactly one row, with one column per
                    // key.
                    DataTable dt = SQLDT.dataTable("select " + requestVariableCollection, SQLConnection.getServerConnection(500), 50);
                    // This check lowercases the content type but does not trim it, unlike the
                    // other content-type checks, so "json " with a trailing space gives no body.
                    if (a3sph_content_type.ToLower().Equals("json"))
                    {
                        requestData = Convertion.DataTableToJsonWithJsonNet(dt, removeSpecialChrectorInGeneraterData);
                        requestData = requestData.Replace("[", "");
                        requestData = requestData.Replace("]", "");
                    }
                }
            }
            return requestData;
        }

        /// <summary>
        /// Sends source rows to an API head in pages. It builds headers, adds URL segments on the
        /// HTTP path and reads rows with "select " plus selectCommand. Each page becomes one or
        /// more JSON texts, which are written to an outbound file or posted. After each page
        /// (outside sample mode) it stores the page's highest timestamp and, for periodic runs, the
        /// process time. With isSampleData it returns the first JSON text without sending or
        /// storing anything. Progress goes to the optional ProgressBar and RichTextBox.
        /// </summary>
        public string PostMethodSync(DataRow drSE, int apiId, int apiPropertiesHeadId, string apiName, string requestName, bool isFileSave, string outboundPath, string url
            , string selectCommand, string RequestDataWithCustomValue, string removeSpecialLettersCollections, int maximum_RecordCount, bool isPeriodicallyProcess, bool executeRegisterProcess
            , string successValue, bool RequestRowbyRow, string wholeDdataTagName, ProgressBar progressBar, RichTextBox responceTextBox, bool isSampleData)
        {
            string responceData = "";
            string jsonData = "";
            string targetUrl = "";
            if (drSE != null)
            {
                // Status true marks the run as in progress. Both the normal end and the catch
                // block set it back to false.
                drSE["Status"] = true;
            }
            try
            {
                List<Tuple<string, string>> headerValues = new List<Tuple<string, string>>();
                string headerValues_Str = getSelectQuery_url_request_header_setting() + " where a3urhs_a3s_id=" + apiId + " and a3urhs_a3sph_id=" + apiPropertiesHeadId + " order by a3urhs_order";
                DataTable headerValues_DT = SQLDT.dataTable(headerValues_Str, SQLConnection.getServerConnection(500), 50);
                string headerKey = "";
                string headerValue = "";
                foreach (DataRow dr1 in headerValues_DT.Rows)
                {
                    headerKey = dr1["a3urhs_key"].ToString();
                    string value1 = dr1["a3urhs_join_value"].ToString();
                    string value2 = dr1["a3urhs_value"].ToString();

                    headerValue = value1.Trim().Length > 0 ? value1 + " " + value2 : value2;
                    headerValues.Add(new Tuple<string, string>(headerKey, headerValue));
                }


                string addBlankString = "";
                // A file save refuses to run while the outbound file still exists. The thrown
                // message stays in responceData, so a call without a text box returns it as its
                // result.
                if (isFileSave)
                {
                    if (File.Exists(outboundPath + "\\" + url + ".json"))
                    {
                        if (drSE != null)
                        {
                            drSE["Status"] = false;
                        }
                        responceData = "File found " + outboundPath + "\\" + url + ".json unable to continue.";
                        throw new Exception(responceData);
                    }

                }
                else
                {
                    // URL segments are added only on the HTTP path. On the file path url is kept
                    // unchanged as the file-name stem.
                    string urlValue_Str = "select a3uwvs_value from api_3Party_url_with_value_setting where a3uwvs_active=1 and a3uwvs_a3s_id=" + apiId + " and a3uwvs_a3sph_id=" + apiPropertiesHeadId + " order by a3uwvs_order";
                    DataTable urlValue_DT = SQLDT.dataTable(urlValue_Str, SQLConnection.getServerConnection(500), 50);
                    foreach (DataRow urlValue_DR in urlValue_DT.Rows)
                    {
                        if (addBlankString.Length > 0)
                        {
                            addBlankString += "/";
                        }
                        addBlankString += urlValue_DR["a3uwvs_value"].ToString().Trim();
                    }
                    if (addBlankString.Length > 0)
                    {
                        url = url + "/" + addBlankString;
                    }
                }

                DataTable dt1 = null;
                // For a file save with a nonzero maximum, only the top N rows are read, which
                // gives a single page. On the HTTP path all rows are read and the maximum is used
                // as the page size.
                if (isFileSave)
                {
                    if (maximum_RecordCount.Equals(0))
                    {
                        dt1 = SQLDT.dataTable("select " + selectCommand, SQLConnection.getServerConnection(0), 0);
                    }
                    else
                    {
                        dt1 = SQLDT.dataTable("select  top " + maximum_RecordCount + " " + selectCommand, SQLConnection.getServerConnection(0), 0);
                    }
                }
                else
                {
                    dt1 = SQLDT.dataTable("select  " + selectCommand, SQLConnection.getServerConnection(0), 0);
                }
                // Group tags are read once and reused for every page.
                DataTable dtColumnGroupTag = getFieldCollectionWithGroupTag(apiId, apiPropertiesHeadId);
                // With no source rows, nothing is sent, no timestamp is stored and an empty string
                // is returned.
                if (dt1.Rows.Count > 0)
                {
                    // A maximum of 0 means no paging: the page size becomes the row count, which
                    // gives one page.
                    if (maximum_RecordCount.Equals(0))
                    {
                        maximum_RecordCount = dt1.Rows.Count;
                    }

                    int jsonGeneraterPageCount = 0, rowCount = 0;
                    // The page count is rounded up. For example, 250 rows with a page size of 100
                    // give DivRem 2 with remainder 50, so 3 pages.
                    int pageCount = Math.DivRem(dt1.Rows.Count, maximum_RecordCount, out rowCount);
                    if (rowCount > 0)
                    {
                        pageCount = pageCount + 1;
                    }
                    log.Write3rdPartyAPISyncInformationLog(apiName, requestName, "Started " + requestName + " Total Page " + pageCount, false, false);
                    if (progressBar != null)
                    {
                        progressBar.Maximum = pageCount;
                        progressBar.Value = 0;
                    }
                    for (jsonGeneraterPageCount = 0; jsonGeneraterPageCount < pageCount; jsonGeneraterPageCount++)
                    {
                        if (jsonGeneraterPageCount.Equals(pageCount))
                        {
                            maximum_RecordCount = rowCount;
                        }
                        // Skip and Take cut out page n. For example, page index 2 with size 100
                        // takes rows 200 to 249, so the last page gets the remainder.
                        DataTable dt = dt1.Rows.OfType<DataRow>().Skip(jsonGeneraterPageCount * maximum_RecordCount).Take(maximum_RecordCount).CopyToDataTable<DataRow>();
                        // selectCommand must return a column named timestampvalue that converts to
                        // Int64. The page maximum is taken here, for example 42 from 10, 42 and
                        // 17. The column is then removed so it does not appear in the JSON.
                        Int64 timestampValue = Convert.ToInt64(dt.Compute("max(timestampvalue)", string.Empty));
                        dt.Columns.Remove("timestampvalue");
                        List<string> jsonRowList = new List<string>();
                        // A non-empty group table means nested JSON. Its first row, the lowest
                        // group order, is the main group, and each row with a non-empty tag
                        // becomes a child array.
                        if (dtColumnGroupTag.Rows.Count > 0)
                        {
                            // One JSON text is produced for each row of the main columns table, so
                            // the number of posts per page follows that table's row count.
                            DataRow drMain = dtColumnGroupTag.Rows[0];
                            string mainTag = drMain["a3spl_group_tag"].ToString();
                            DataTable dtColumns = Convertion.getSelectedColumnFromDataTable(dt, drMain["columns"].ToString(), "");
                            DataTable dtChildColumns = dtColumnGroupTag.Select("a3spl_group_tag<>''").CopyToDataTable<DataRow>();

                            string mainResult = "";
                            foreach (DataRow drMain1 in dtColumns.Rows)
                            {
                                string whereConditionString = "";
                                foreach (DataColumn dcMain1 in dtColumns.Columns)
                                {
                                    if (whereConditionString.Length > 0)
                                    {
                                        whereConditionString += " and ";
                                    }
                                    // Builds a filter that matches the child rows sharing every
                                    // main column value with this main row. Values are quoted as
                                    // text with single quotes doubled.
                                    whereConditionString += dcMain1.ColumnName + "='" + drMain1[dcMain1.ColumnName].ToString().Replace("'", "''") + "'";
                                }

                                // The main row is serialized on its own, and its child arrays are
                                // spliced in after it.
                                mainResult = Convertion.DataRowToJsonWithJsonNet(drMain1, removeSpecialLettersCollections);
                                string childResult = "";
                                foreach (DataRow drChild in dtChildColumns.Rows)
                                {
                                    string childKey = drChild["a3spl_group_tag"].ToString();
                                    // The filter built above limits each child table to rows
                                    // sharing the main row's values, so each main object gets only
                                    // its own children.
                                    DataTable dtChildTable = Convertion.getSelectedColumnFromDataTable(dt, drChild["columns"].ToString(), whereConditionString);
                                    if (childResult.Length > 0)
                                    {
                                        childResult += ",";
                                    }
                                    // Each child is added as "tag": followed by that table's JSON
                                    // array. Children are joined by commas in group-order order.
                                    childResult += "\"" + childKey + "\":" + Convertion.DataTableToJsonWithJsonNet(dtChildTable, removeSpecialLettersCollections);
                                }

                                string mergingJson = "";
                                // Replacing "}]" in the main row's JSON with "," plus the
                                // children, then adding "}]" back, puts the children inside the
                                // main object. For example, [{"id":"1"}] and "lines":[...] become
                                // [{"id":"1","lines":[...]}].
                                mergingJson = (mainResult.Replace("}]", "," + childResult)) + "}]";
                                // A main tag wraps the array as "tag":[...] and lets the
                                // custom-value pairs go in front of it. The text is then enclosed
                                // in braces as one object.
                                if (!mainTag.Trim().Equals(""))
                                {
                                    mergingJson = "\"" + mainTag + "\":" + mergingJson;
                                    if (!RequestDataWithCustomValue.Trim().Equals(""))
                                    {
                                        mergingJson = RequestDataWithCustomValue + "," + mergingJson;
                                    }
                                }
                                mergingJson = "{" + mergingJson + "}";
                                jsonRowList.Add(mergingJson);
                            }
                        }
                        else
                        {
                            // Without groups, row-by-row mode makes one JSON text and one request
                            // per row. Otherwise the whole page is one JSON array and one request.
                            if (RequestRowbyRow)
                            {
                                foreach (DataRow dr1 in dt.Rows)
                                {
                                    jsonRowList.Add(Convertion.DataRowToJsonWithJsonNet(dr1, removeSpecialLettersCollections));
                                }
                            }
                            else
                            {
                                jsonRowList.Add(Convertion.DataTableToJsonWithJsonNet(dt, removeSpecialLettersCollections));
                            }
                        }

                        for (int jsonRowCount = 0; jsonRowCount < jsonRowList.Count; jsonRowCount++)
                        {
                            // Sample mode returns the first JSON text, wrapped in the whole-data
                            // tag when one is set. The break here and the one after the loop stop
                            // the run before any send or timestamp update.
                            if (isSampleData)
                            {
                                responceData = jsonRowList[jsonRowCount].ToString();
                                if (!wholeDdataTagName.Trim().Equals(""))
                                {
                                    responceData = "{\"" + wholeDdataTagName + "\":" + responceData + "}";
                                }
                                break;
                            }
                            else
                            {
                                if (isFileSave)
                                {
                                    // Spaces are removed only to test for blank output. The text
                                    // written to the file keeps its spaces.
                                    string trimJsonString = jsonRowList[jsonRowCount].ToString().Trim().Replace(" ", "");
                                    if (trimJsonString.Trim().Length.Equals(0))
                                    {
                                        throw new Exception("Empty JSON String");
                                    }
                                    // The post data is logged twice, once before and once after
                                    // wrapping in the whole-data tag.
                                    log.Write3rdPartyPostData(apiName, requestName, jsonRowList[jsonRowCount].ToString());

                                    string dataJsonString = jsonRowList[jsonRowCount].ToString();
                                    if (!wholeDdataTagName.Trim().Equals(""))
                                    {
                                        dataJsonString = "{\"" + wholeDdataTagName + "\":" + dataJsonString + "}";
                                    }
                                    log.Write3rdPartyPostData(apiName, requestName, dataJsonString);

                                    File.WriteAllText(outboundPath + "\\" + url + ".json", dataJsonString);
                                    // On the file path the result is a confirmation message
                                    // instead of a server response.
                                    responceData = "Data saved in " + outboundPath + "\\" + url + ".json";
                                }
                                else
                                {
                                    DataTable dt2 = new DataTable();
                                    // Registration runs again before each post, so a registration
                                    // value used as an argument is read anew for each request.
                                    if (executeRegisterProcess)
                                    {
                                        dt2 = reRegister(apiId, apiName, removeSpecialLettersCollections) ?? new DataTable();
                                    }

                                    string argumentVariableCollection = "";
                                    string argument_DT_Str = "select a3uas_argument_name, a3uas_argument_value, a3uas_reregister_keyname from api_3Party_url_argument_setting where a3uas_active=1 and a3uas_a3s_id=" + apiId + " and a3uas_a3sph_id=" + apiPropertiesHeadId;
                                    DataTable argument_DT = SQLDT.dataTable(argument_DT_Str, SQLConnection.getServerConnection(500), 50);
                                    foreach (DataRow argument_DR in argument_DT.Rows)
                                    {
                                        string a3uas_reregister_keyname = argument_DR["a3uas_reregister_keyname"].ToString().Trim();

                                        if (argumentVariableCollection.Length > 0)
                                        {
                                            argumentVariableCollection += "&";
                                        }
                                        if (a3uas_reregister_keyname.Length > 0 && dt2.Rows.Count > 0)
                                        {
                                            argumentVariableCollection += argument_DR["a3uas_argument_name"].ToString().Trim() + "=" + dt2.Rows[0][a3uas_reregister_keyname].ToString();
                                        }
                                        else
                                        {
                                            argumentVariableCollection += argument_DR["a3uas_argument_name"].ToString().Trim() + "=" + argument_DR["a3uas_argument_value"].ToString().Trim();
                                        }
                                    }
                                    // targetUrl is url alone when no arguments are active,
                                    // otherwise url + "?" + the arguments. It is kept for the
                                    // error log.
                                    targetUrl = url;
                                    if (argumentVariableCollection.Length > 0)
                                    {
                                        targetUrl += "?" + argumentVariableCollection;
                                    }

                                    jsonData = jsonRowList[jsonRowCount].ToString();
                                    if (!wholeDdataTagName.Trim().Equals(""))
                                    {
                                        jsonData = "{\"" + wholeDdataTagName + "\":" + jsonData + "}";
                                    }
                                    log.Write3rdPartyPostData(apiName, requestName, jsonData);
                                    responceData = WebRequestProcess.RequestPost(WebRequestProcess.contentType.Json, targetUrl, jsonData, headerValues);

                                    int str_count = 0;
                                    // Success values are separated by '~', and every one must
                                    // appear in the trimmed response. For example, "ok~id" needs
                                    // both substrings. An empty successValue splits into one empty
                                    // string, which every response contains, so the prefix is
                                    // added.
                                    string[] successValues = successValue.Split('~');
                                    foreach (string sv in successValues)
                                    {
                                        if (responceData.Trim().Contains(sv))
                                        {
                                            str_count++;
                                        }
                                    }
                                    if (str_count.Equals(successValues.Length))
                                    {
                                        responceData = "Success value is " + responceData;
                                    }
                                }

                                // Logged once per JSON text, with a 1-based page number and that
                                // page's row count.
                                log.Write3rdPartyAPISyncInformationLog(apiName, requestName, " Page No " + (jsonGeneraterPageCount + 1) + ", Record Count " + dt.Rows.Count.ToString() + " Responce Data : " + responceData, true, false);
                                if (responceTextBox != null)
                                {
                                    responceTextBox.Text = "Page No " + (jsonGeneraterPageCount + 1) + "/" + pageCount + " Responce Data : " + responceData + Environment.NewLine;
                                }
                                if (progressBar != null)
                                {
                                    // The bar moves once per JSON text but stops at Maximum, which
                                    // is the page count. In row-by-row mode it can reach the end
                                    // before the last page.
                                    if (progressBar.Value + 1 <= progressBar.Maximum)
                                    {
                                        progressBar.Value = progressBar.Value + 1;
                                    }
                                }
                            }
                        }

                        // In sample mode a non-empty result ends paging. Sample mode with empty
                        // output goes on to the next page without storing anything.
                        if (isSampleData && responceData.Trim().Length > 0)
                        {
                            break;
                        }
                        else
                        {
                            if (!isSampleData)
                            {
                                // Stored after each page, so if a later page fails, the value from
                                // the pages already sent stays recorded. The stored value is that
                                // page's maximum, and each page replaces the last one's.
                                SQLCMD.executeNonQuery("update api_3Party_setting_properties_head set a3sph_last_timestamp_value=" + timestampValue + " where a3sph_a3s_id=" + apiId + " and a3sph_id=" + apiPropertiesHeadId, SQLConnection.getServerConnection(500), 50);
                                if (isPeriodicallyProcess)
                                {
                                    // Updates the head's last-process row with the server's
                                    // current time when it exists, or inserts it on the first run.
                                    DataTable dt11 = SQLDT.dataTable(getSelectQuery_Periodically_process_datetime() + " where a3ppd_a3s_id=" + apiId + " and a3ppd_a3sph_id=" + apiPropertiesHeadId, SQLConnection.getServerConnection(500), 50);
                                    if (dt11.Rows.Count > 0)
                                    {
                                        SQLCMD.executeNonQuery("update api_3Party_periodically_process_datetime set a3ppd_last_process_date=getdate() where a3ppd_a3s_id=" + apiId + " and a3ppd_a3sph_id=" + apiPropertiesHeadId, SQLConnection.getServerConnection(500), 50);
                                    }
                                    else
                                    {
                                        SQLCMD.executeNonQuery("insert into api_3Party_periodically_process_datetime (a3ppd_a3s_id, a3ppd_a3sph_id, a3ppd_last_process_date) values(" + apiId + "," + apiPropertiesHeadId + ", getdate())", SQLConnection.getServerConnection(500), 50);
                                    }
                                }
                            }
                        }
                    }
                    // Logged after every page, including when sample mode broke out early.
                    log.Write3rdPartyAPISyncInformationLog(apiName, requestName, "Completed " + requestName + " Total Page " + pageCount, false, true);
                }
                if (drSE != null)
                {
                    drSE["Status"] = false;
                }
            }
            catch (Exception ex)
            {
                try
                {
                    if (drSE != null)
                    {
                        drSE["Status"] = false;
                    }
                }
                catch
                {
                }
                // The JSON text is added to the log only once a post has built one. targetUrl is
                // still empty for file saves and for failures before the first post.
                if (jsonData.Equals(""))
                {
                    log.Write3rdPartyAPISyncLog(apiName, requestName, ex, "URL :: " + targetUrl);
                }
                else
                {
                    log.Write3rdPartyAPISyncLog(apiName, requestName, ex, "URL :: " + targetUrl + Environment.NewLine + "Json Data :: " + jsonData);
                }
                // A caller with a text box gets the exception. Other callers get the response text
                // gathered so far, such as the "File found" message.
                if (responceTextBox != null)
                {
                    throw ex;
                }
            }
            return responceData;
        }
    }
}
