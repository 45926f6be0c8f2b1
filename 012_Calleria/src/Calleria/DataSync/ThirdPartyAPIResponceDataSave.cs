/*
 * Takes a third-party API's JSON response, keeps the part after a configured tag and, when a save
 * process is enabled, turns its arrays into DataTables that are reshaped and saved. The
 * constructor does all the work. Mapping rules are read from api_3Party_save_process_field_list
 * and api_3Party_clone_table_config. AdditionalColumnAddInDataTable adds computed columns, using
 * executeQueryString for query-based values, and renames response keys to field names. For the
 * "salesorder" process, saveOnlieSalesOrders sends the tables to saveCustomer, saveSalesOrder and
 * saveDeliveryAddress. The private methods read the fields the constructor sets, so they depend on
 * it having filled them first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Data.SqlClient;
using Calleria.Tools.Common;

namespace Calleria.DataSync
{
    /// <summary>
    /// The whole pipeline runs inside the constructor. There is no try/catch, so an exception from
    /// any step, such as the batch lookup in saveSalesOrder, reaches whoever creates the object,
    /// and later orders in the same response are not saved.
    /// </summary>
    public class ThirdPartyAPIResponceDataSave
    {
        /// <summary>
        /// Used only to record that an order number has already been saved.
        /// </summary>
        Log _log = new Log();
        /// <summary>
        /// One row per distinct group tag and save-process tag pair, sorted by group tag order. The
        /// order of these rows sets the order of the tables in jsonDTOrderList.
        /// </summary>
        DataTable dt_save_process_grouptag = new DataTable();
        /// <summary>
        /// Per-field mapping rules for this API and request head. AdditionalColumnAddInDataTable
        /// filters them by group tag.
        /// </summary>
        DataTable dt_save_process_field_list = new DataTable();
        int _apiId = 0;
        string _apiName = "";
        int _apiRequestHeadId = 0;
        string _requestName = "";
        string _getDataAfterTagName = "";
        string _responceData = "";
        bool _SaveProcess = false;
        /// <summary>
        /// The column that ties rows in every table to one order. It is used for grouping,
        /// deduplicating, row numbering and matching headers, details, customers and delivery
        /// addresses.
        /// </summary>
        string _SaveResponceDataUniqueKeyName = "";

        public ThirdPartyAPIResponceDataSave(int apiId, string apiName, int apiRequestHeadId, string requestName, string responceData, bool SaveProcess, string SaveResponceDataUniqueKeyName, string getDataAfterTagName, string SaveProcessName)
        {
            _apiId = apiId;
            _apiName = apiName;
            _apiRequestHeadId = apiRequestHeadId;
            _getDataAfterTagName = getDataAfterTagName;
            _requestName = requestName;
            _responceData = responceData;
            _SaveProcess = SaveProcess;
            _SaveResponceDataUniqueKeyName = SaveResponceDataUniqueKeyName;
            // Global company code and transaction year are set before anything is parsed. Code
            // that reads these globals therefore sees company 1 and the default financial year.
            GarreDor.Common.GlobalVariables.companyCode = 1;
            // Takes the first financial year flagged as default with no company filter.
            // saveSalesOrder looks up the year again for each company.
            GarreDor.Common.GlobalVariables.TranYear = SQLCMD.getFieldValue("Select top 1 fyd_tranyear from FinancialYear_details where fyd_isdefault=1", SQLConnection.getServerConnection(500), 50).ToString();
            // Overwrites the raw response stored just above with the part after
            // getDataAfterTagName. Every later step works on this trimmed text.
            _responceData = Convertion.getJsonDataAfterTagName(responceData, getDataAfterTagName);
            // When SaveProcess is false, the constructor stops here and nothing is parsed or
            // saved.
            if (_SaveProcess)
            {
                // The base select comes from ThirdPartyAPISync, and a where clause is appended for
                // this API id and request head id.
                dt_save_process_field_list = SQLDT.dataTable(ThirdPartyAPISync.getSelectQuery_save_process_field_list() + " where a3spfl_a3s_id=" + apiId + " and a3spfl_a3sph_id=" + apiRequestHeadId, SQLConnection.getServerConnection(500), 50);
                // Grouping also includes a3spfl_group_tag_order, so a group tag stored with two
                // different order values gives two rows and is matched twice below.
                dt_save_process_grouptag = SQLDT.dataTable("select a3spfl_responce_data_details_group_tag as GroupTag, a3spfl_save_process_tag as SaveProcessTag from api_3Party_save_process_field_list where a3spfl_a3s_id=" + apiId + " and a3spfl_a3sph_id=" + apiRequestHeadId + " group by a3spfl_responce_data_details_group_tag, a3spfl_group_tag_order, a3spfl_save_process_tag order by a3spfl_group_tag_order", SQLConnection.getServerConnection(500), 50);
                // Each list entry pairs a DataTable with the JSON array name it came from. The
                // unique key name is passed so rows can be tied to an order.
                List<listJsonDataTable> jsonResponceDataTableList = new CalleriaJson().JsonToDataTable(_responceData, _SaveResponceDataUniqueKeyName);
                DataTable dtAPIMultipleTableConfig = SQLDT.dataTable("select  * from api_3Party_clone_table_config where a3ctc_a3s_id=" + apiId + " and a3ctc_a3sph_id=" + apiRequestHeadId + "", SQLConnection.getServerConnection(500), 50);
                // Clone config: for each row, the first parsed array whose name matches the parent
                // tag (case-insensitive) is duplicated under the child array tag name. The table
                // is renamed to the child save-process tag.
                foreach (DataRow drNewJsonClon in dtAPIMultipleTableConfig.Rows)
                {
                    foreach (listJsonDataTable listJson in jsonResponceDataTableList)
                    {
                        if (listJson.jsonArrayName.ToLower().Equals(drNewJsonClon["a3ctc_parent_array_tag_name"].ToString().ToLower()))
                        {
                            listJsonDataTable itemNew = new listJsonDataTable();
                            // Copy makes an independent table, so the renaming and deduplication
                            // below do not change the parent's rows.
                            itemNew.jsonData = listJson.jsonData.Copy();
                            itemNew.jsonData.TableName = drNewJsonClon["a3ctc_child_save_process_tag"].ToString();
                            itemNew.jsonArrayName = drNewJsonClon["a3ctc_child_array_tag_name"].ToString();
                            // Adding to the list while foreach is enumerating it would make the
                            // next MoveNext throw. The break after the add is needed for that
                            // reason, and it also limits each clone row to one copy.
                            jsonResponceDataTableList.Add(itemNew);
                            break;
                        }
                    }
                }
                // Holds only the arrays named in dt_save_process_grouptag, in configured order.
                // Arrays with no group tag row are dropped and never saved.
                List<listJsonDataTable> jsonDTOrderList = new List<listJsonDataTable>();
                foreach (DataRow row in dt_save_process_grouptag.Rows)
                {
                    string groupTag = row["GroupTag"].ToString();
                    string saveProcess = row["SaveProcessTag"].ToString();
                    foreach (listJsonDataTable listJson in jsonResponceDataTableList)
                    {
                        if (listJson.jsonArrayName.ToLower().Equals(groupTag.ToLower()))
                        {
                            listJsonDataTable item = new listJsonDataTable();
                            // No copy is made here: the item shares the DataTable with the parsed
                            // list. The TableName set next is therefore visible through both
                            // lists, and if two group rows match one array, the last save-process
                            // tag wins.
                            item.jsonData = listJson.jsonData;
                            item.jsonData.TableName = saveProcess;
                            item.jsonArrayName = listJson.jsonArrayName;
                            jsonDTOrderList.Add(item);
                            break;
                        }
                    }
                }
                // Parent tables named in the clone config are reduced to one row per unique key
                // value. For example, rows keyed A, A, B become the first A row followed by B.
                foreach (DataRow drNewJsonClon in dtAPIMultipleTableConfig.Rows)
                {
                    foreach (listJsonDataTable listJson in jsonDTOrderList)
                    {
                        if (listJson.jsonArrayName.ToLower().Equals(drNewJsonClon["a3ctc_parent_array_tag_name"].ToString().ToLower()))
                        {
                            // Field<string> requires the key column to hold strings. A different
                            // column type makes the grouping throw.
                            var qry = from row in listJson.jsonData.AsEnumerable()
                                      group row by row.Field<string>(_SaveResponceDataUniqueKeyName) into grp
                                      select new
                                      {
                                          TeamID = grp.Key,
                                          DuplicateCount = grp.Count()
                                      };
                            // Clone copies the schema only, so dt starts empty with the same
                            // columns.
                            DataTable dt = listJson.jsonData.Clone();
                            foreach (var teamCode in qry)
                            {
                                // Select returns matching rows in table order, so Rows[0] is the
                                // first row for that key.
                                DataTable dt_temp = listJson.jsonData.Select(_SaveResponceDataUniqueKeyName + "='" + teamCode.TeamID + "'").CopyToDataTable();
                                DataRow dr = dt_temp.Rows[0];
                                dt.Rows.Add(dr.ItemArray);
                            }
                            // Only the entry in jsonDTOrderList gets the reduced table. The entry
                            // in jsonResponceDataTableList keeps the full rows.
                            listJson.jsonData = dt.Copy();
                        }
                    }
                }
                AdditionalColumnAddInDataTable(jsonDTOrderList, _SaveResponceDataUniqueKeyName);
                // Only a save process named "salesorder", compared case-insensitively, reaches
                // saving. Any other name prepares the tables and stops.
                if (SaveProcessName.ToLower().Equals("salesorder"))
                {
                    saveOnlieSalesOrders(jsonDTOrderList);
                }
            }
        }
        /// <summary>
        /// Works in four passes over every table. Pass one adds computed columns, pass two backs up
        /// the key column, pass three renames response-key columns to field names, and pass four
        /// restores or drops the key backup. Pass two must run before pass three, or a rename of
        /// the key column would lose its name.
        /// </summary>
        private void AdditionalColumnAddInDataTable(List<listJsonDataTable> jsonDTOrderList, string SaveResponceDataUniqueKeyName)
        {
            string _valueData = "";
            string _type = "";
            string _query = "";
            string _responceDataKeyName = "";
            string _fieldName = "";
            string _ifValueIsEmptyDefaultValue = "";
            foreach (listJsonDataTable listJson in jsonDTOrderList)
            {
                // Rules whose group tag equals this table's array name. The same filter is used
                // again in the rename pass.
                DataRow[] dRows = dt_save_process_field_list.Select("a3spfl_responce_data_details_group_tag='" + listJson.jsonArrayName + "'");
                // rowIndex numbers rows within a run of consecutive rows that share a key value.
                // Keys A, A, B give 1, 2, 1. Because only consecutive runs count, keys A, B, A
                // give 1, 1, 1.
                int rowIndex = 0;
                string teamCode = "";
                foreach (DataRow row in listJson.jsonData.Rows)
                {
                    if (!teamCode.Equals(row[SaveResponceDataUniqueKeyName].ToString()))
                    {
                        rowIndex = 0;
                    }
                    rowIndex++;
                    foreach (DataRow dRow in dRows)
                    {
                        _valueData = "";
                        _type = dRow["a3spfl_data_type"].ToString().ToLower();
                        _query = dRow["a3spfl_get_queryresult_value"].ToString();
                        _responceDataKeyName = dRow["a3spfl_responce_data_keyname"].ToString();
                        _fieldName = dRow["a3spfl_field_name"].ToString().ToLower();
                        _ifValueIsEmptyDefaultValue = dRow["a3spfl_ifvalue_isempty_defaultvalue"].ToString();
                        // A rule with no response key name is a computed column. Rules that do
                        // have one are handled by the rename pass instead.
                        if (_responceDataKeyName.Length.Equals(0))
                        {
                            // This runs once for every row and every computed rule, not once per
                            // table.
                            SQLDT.addDataColumn(listJson.jsonData, _fieldName, _fieldName);
                            if (_query.Trim().Length > 0)
                            {
                                // The query text "rowid" (any case) is not run as SQL; the column
                                // gets the row's position within its order.
                                if (_query.ToLower().Equals("rowid"))
                                {
                                    _valueData = rowIndex.ToString();
                                }
                                else
                                {
                                    // Any other query runs against the database with the current
                                    // row's columns available as @ parameters. An empty result
                                    // falls back to the rule's default value.
                                    _valueData = executeQueryString(_query, row, _ifValueIsEmptyDefaultValue);
                                }
                            }
                            else
                            {
                                // A rule with no query always writes its default value.
                                _valueData = _ifValueIsEmptyDefaultValue;
                            }
                            row[_fieldName] = _valueData;
                        }
                    }
                    // Stored after processing, so the next row compares its key with this one to
                    // decide whether to restart numbering at 1.
                    teamCode = row[SaveResponceDataUniqueKeyName].ToString();
                }
            }
            // Copies each key value into a Temp_ column as a string. The key then survives if pass
            // three renames the original key column to a field name.
            foreach (listJsonDataTable listJson in jsonDTOrderList)
            {
                if (listJson.jsonData.Columns.Contains(SaveResponceDataUniqueKeyName.ToLower()))
                {
                    foreach (DataColumn dColumn in listJson.jsonData.Columns)
                    {
                        if (dColumn.ColumnName.ToLower().Equals(SaveResponceDataUniqueKeyName.ToLower()))
                        {
                            listJson.jsonData.Columns.Add("Temp_" + SaveResponceDataUniqueKeyName, typeof(string));
                            foreach (DataRow row in listJson.jsonData.Rows)
                            {
                                row["Temp_" + SaveResponceDataUniqueKeyName] = row[SaveResponceDataUniqueKeyName].ToString();
                            }
                            // AcceptChanges marks the rows unchanged, so the copied values become
                            // the rows' original values.
                            listJson.jsonData.AcceptChanges();
                            break;
                        }
                    }
                }
            }
            // A column is renamed from the response key name to the rule's lower-cased field name
            // only if no column with that field name already exists.
            foreach (listJsonDataTable listJson in jsonDTOrderList)
            {
                DataRow[] dRows = dt_save_process_field_list.Select("a3spfl_responce_data_details_group_tag='" + listJson.jsonArrayName + "'");
                foreach (DataRow dRow in dRows)
                {
                    _type = dRow["a3spfl_data_type"].ToString().ToLower();
                    _responceDataKeyName = dRow["a3spfl_responce_data_keyname"].ToString();
                    _fieldName = dRow["a3spfl_field_name"].ToString().ToLower();
                    if (_responceDataKeyName.Length > 0)
                    {
                        foreach (DataColumn dColumn in listJson.jsonData.Columns)
                        {
                            if (!listJson.jsonData.Columns.Contains(_fieldName.ToLower()))
                            {
                                if (dColumn.ColumnName.ToLower().Equals(_responceDataKeyName.ToLower()))
                                {
                                    // Changing ColumnName does not add or remove columns, so the
                                    // foreach over Columns can keep going.
                                    dColumn.ColumnName = _fieldName;
                                }
                            }
                        }
                    }
                }
            }
            // If the key column still exists, the Temp_ backup is removed. If it was renamed away,
            // the backup takes the key's name. Example: with key "orderno" and a rule mapping
            // response key "orderno" to field "weborderno", pass three renames the column and this
            // pass turns Temp_orderno back into orderno, so both columns exist.
            foreach (listJsonDataTable listJson in jsonDTOrderList)
            {
                if (listJson.jsonData.Columns.Contains("temp_" + SaveResponceDataUniqueKeyName.ToLower()))
                {
                    foreach (DataColumn dColumn in listJson.jsonData.Columns)
                    {
                        if (dColumn.ColumnName.ToLower().Equals("temp_" + SaveResponceDataUniqueKeyName.ToLower()))
                        {
                            if (listJson.jsonData.Columns.Contains(SaveResponceDataUniqueKeyName.ToLower()))
                            {
                                // Removing a column changes the collection being enumerated. The
                                // break right after keeps the foreach from advancing past the
                                // change.
                                listJson.jsonData.Columns.Remove(dColumn);
                            }
                            else
                            {
                                dColumn.ColumnName = SaveResponceDataUniqueKeyName;
                            }
                            break;
                        }
                    }
                }
            }
        }

        private string executeQueryString(string script, DataRow datarow, string ifEmptyDefaultValue)
        {
            string valueData = "";
            SqlConnection conn = SQLConnection.Open(SQLConnection.getServerConnection(500));
            SqlCommand myCommand = new SqlCommand();
            try
            {
                myCommand.Connection = conn;
                myCommand.CommandTimeout = 50;
                foreach (DataColumn d in datarow.Table.Columns)
                {
                    string paramName = "@" + d.ColumnName;
                    if (script.Contains(paramName))
                    {
                        // A quoted placeholder is unquoted so it binds as a parameter instead of
                        // being read as literal text. Example: name='@city' becomes name=@city,
                        // with @city bound to the row's city value.
                        script = script.Replace("'" + paramName + "'", paramName);
                        myCommand.Parameters.AddWithValue(paramName, datarow[d.ColumnName].ToString());
                    }
                }
                myCommand.CommandText = script;
                object result = myCommand.ExecuteScalar();
                if (result != null && result != DBNull.Value)
                {
                    valueData = result.ToString();
                }
            }
            finally
            {
                myCommand.Dispose();
                SQLConnection.Close(conn);
            }
            // An empty-string result from the query is treated the same as no result and gets the
            // default.
            if (valueData.Equals(""))
            {
                valueData = ifEmptyDefaultValue;
            }
            return valueData;
        }
        private int saveCustomer(DataRow drCustomerData)
        {
            // Only is_Output and Parameter_name decide the binding below. The other selected
            // columns are read but do not affect the call.
            DataTable dt = SQLDT.dataTable(@"select is_Output, name as Parameter_name, type_name(user_type_id) as Type, 
                        max_length as Length, case when type_name(system_type_id) = 'uniqueidentifier' then precision else OdbcPrec(system_type_id, max_length, precision) end as Prec, 
                        OdbcScale(system_type_id, scale) as Scale, parameter_id as Param_order, convert(sysname, case when system_type_id in (35, 99, 167, 175, 231, 239) then ServerProperty('collation') end) as Collation from sys.parameters 
                        where object_id = object_id('usp_save_online_customer')", SQLConnection.getServerConnection(500), 50);
            SqlConnection conn = SQLConnection.Open(SQLConnection.getServerConnection(500));
            SqlCommand myCommand = new SqlCommand();
            myCommand.Connection = conn;
            myCommand.CommandText = "usp_save_online_customer";
            myCommand.CommandType = CommandType.StoredProcedure;
            string param = "";
            foreach (DataRow row in dt.Rows)
            {
                string name = row["Parameter_name"].ToString();
                string type = row["Type"].ToString();
                bool isOutput = Convert.ToBoolean(row["is_Output"].ToString());
                string fieldName = name.Replace("@", "");
                // Output parameters from the catalog are skipped here. @returncode is added by
                // hand after the loop.
                if (!isOutput)
                {
                    if (param.Trim().Length > 0)
                    {
                        param += ",";
                    }
                    if (drCustomerData.Table.Columns.Contains(fieldName))
                    {
                        myCommand.Parameters.AddWithValue(name, drCustomerData[fieldName]);
                        param = param + "'" + drCustomerData[fieldName].ToString() + "'";
                    }
                    else
                    {
                        // A parameter with no matching row column is sent as an empty string, not
                        // as DBNull.
                        myCommand.Parameters.AddWithValue(name, "");
                        param = param + "''";
                    }
                }
            }
            // The procedure must declare an int output named @returncode for this to bind and
            // return a value.
            SqlParameter returncode = myCommand.Parameters.Add("@returncode", SqlDbType.Int);
            returncode.Direction = ParameterDirection.Output;
            myCommand.ExecuteNonQuery();
            int resultCode = Convert.ToInt32(returncode.Value);
            myCommand.Dispose();
            SQLConnection.Close(conn);
            return resultCode;
        }

        /// <summary>
        /// Returns the order's sequence number. If an order with this web order number, API id and
        /// company already exists, its number is returned and nothing is saved. Otherwise the
        /// header and detail rows go through the shared save helper and the new number is returned.
        /// </summary>
        private long saveSalesOrder(int customerCode, DataRow drSalesOrderHeader, DataRow[] drSalesOrderDetail)
        {
            string dataValue = SQLCMD.getFieldValue("select conf_value from configuration where conf_role_id=1 and conf_name='WOQtyConverttoStrip'", SQLConnection.getServerConnection(500), 50);
            int woQtyConverttoStrip = 0;
            // TryParse leaves 0 when the value is missing or not numeric, so each flag is off
            // unless it is exactly 1.
            int.TryParse(dataValue, out woQtyConverttoStrip);

            dataValue = SQLCMD.getFieldValue("select conf_value from configuration where conf_role_id=1 and conf_name='SOConvertBatchWise'", SQLConnection.getServerConnection(500), 50);
            int soConvertBatchWise = 0;
            int.TryParse(dataValue, out soConvertBatchWise);
            long seqno = 0;
            string weborderno = "";
            string SOCompanyCode = "";
            string webOrderNumber = "";
            string paramValue = "";

            SOCompanyCode = drSalesOrderHeader["companyid"].ToString();
            // The lookup uses the unique key column, not a "weborderno" column in the header.
            webOrderNumber = drSalesOrderHeader[_SaveResponceDataUniqueKeyName].ToString();

            SqlConnection connHAS = SQLConnection.Open(SQLConnection.getServerConnection(500));
            SqlCommand cmdHAS = new SqlCommand("select isnull(soh_seqno,0) as soh_seqno, isnull(soh_weborderno,'') as soh_weborderno from salesorder_header with(nolock) where soh_weborderno=@weborderno and soh_webapiid=@webapiid and soh_companyid=@companyid", connHAS);
            cmdHAS.CommandTimeout = 50;
            cmdHAS.Parameters.AddWithValue("@weborderno", webOrderNumber);
            cmdHAS.Parameters.AddWithValue("@webapiid", _apiId);
            cmdHAS.Parameters.AddWithValue("@companyid", SOCompanyCode);
            DataTable dtHAS = new DataTable();
            using (SqlDataAdapter daHAS = new SqlDataAdapter(cmdHAS))
            {
                daHAS.Fill(dtHAS);
            }
            cmdHAS.Dispose();
            SQLConnection.Close(connHAS);

            // If the lookup returns several rows, the last one's values are kept.
            foreach (DataRow drHAS in dtHAS.Rows)
            {
                if (drHAS["soh_weborderno"] != null)
                {
                    seqno = Convert.ToInt64(drHAS["soh_seqno"].ToString());
                    weborderno = drHAS["soh_weborderno"].ToString();
                }
            }

            // A seqno of 0 means no saved order was found. An existing row whose soh_seqno is null
            // also reads as 0 and is saved again.
            if (seqno.Equals(0))
            {
                GarreDor.Common.TransactionHeaderData heardData = new GarreDor.Common.TransactionHeaderData();
                ObservableCollection<GarreDor.Common.TransactionData> rowsData = new ObservableCollection<GarreDor.Common.TransactionData>();
                GarreDor.Common.SaveData save = new GarreDor.Common.SaveData(1);
                // Header columns are matched by lower-cased name. Columns with other names are
                // ignored. Convert.ToInt32 throws on non-numeric code, weborderapiid or companyid
                // values.
                foreach (DataColumn dColumn in drSalesOrderHeader.Table.Columns)
                {
                    paramValue = drSalesOrderHeader[dColumn.ColumnName].ToString();
                    if (dColumn.ColumnName.ToLower().Equals("code"))
                    {
                        heardData.Code = Convert.ToInt32(paramValue);
                    }
                    else if (dColumn.ColumnName.ToLower().Equals("remarks"))
                    {
                        heardData.Remarks = paramValue;
                    }
                    else if (dColumn.ColumnName.ToLower().Equals("billdate"))
                    {
                        heardData.BillDate = paramValue;
                    }
                    else if (dColumn.ColumnName.ToLower().Equals("drname"))
                    {
                        heardData.DrName = paramValue;
                    }
                    else if (dColumn.ColumnName.ToLower().Equals("weborderno"))
                    {
                        heardData.Weborderno = paramValue;
                    }
                    else if (dColumn.ColumnName.ToLower().Equals("weborderapiid"))
                    {
                        heardData.WeborderAPIId = Convert.ToInt32(paramValue);
                    }
                    else if (dColumn.ColumnName.ToLower().Equals("weborderdate"))
                    {
                        heardData.webOrderDate = DateString.validate(paramValue);
                    }
                    else if (dColumn.ColumnName.ToLower().Equals("companyid"))
                    {
                        int companyCode = Convert.ToInt32(paramValue);
                        heardData.CompanyCode = companyCode;
                        // Per-company year: among default rows for the company, grouped by end
                        // date, it takes the largest year of the latest end date.
                        heardData.TranYear = SQLCMD.getFieldValue("select top 1 max(fyd_tranyear) from FinancialYear_details with(nolock) where fyd_IsDefault=1 and fyd_CompanyID=" + companyCode + "  group by fyd_enddate order by fyd_enddate desc", SQLConnection.getServerConnection(500), 500);
                    }
                }
                // A positive customer code from saveCustomer replaces any code column in the
                // header. With 0, the header's own code is kept.
                if (customerCode > 0)
                {
                    heardData.Code = customerCode;
                }
                int sno = 0;
                foreach (DataRow drRow in drSalesOrderDetail)
                {
                    int baseUnit = 1;
                    GarreDor.Common.TransactionData rowData = new GarreDor.Common.TransactionData();
                    // Batch-wise mode takes only the batch, product and quantity from the row.
                    // Rate, MRP, tax, company and base unit come from batch_master.
                    if (soConvertBatchWise.Equals(1))
                    {
                        rowData.BatchCode = 0;
                        rowData.ProductCode = 0;
                        rowData.Qty = "0";
                        foreach (DataColumn dColumn in drRow.Table.Columns)
                        {
                            paramValue = drRow[dColumn.ColumnName].ToString();

                            if (dColumn.ColumnName.ToLower().Equals("batchcode"))
                            {
                                rowData.BatchCode = Convert.ToInt32(paramValue);
                            }
                            if (dColumn.ColumnName.ToLower().Equals("productcode"))
                            {
                                rowData.ProductCode = Convert.ToInt32(paramValue);
                            }
                            if (dColumn.ColumnName.ToLower().Equals("qty"))
                            {
                                rowData.Qty = paramValue;
                            }
                        }
                        // Both ids start at 0 and stay 0 when their columns are missing, so that
                        // lookup runs with 0.
                        DataTable dtBatchMaster = SQLDT.dataTable("select * from batch_master with(nolock) where bat_batchid=" + rowData.BatchCode + " and bat_prodcode=" + rowData.ProductCode, SQLConnection.getServerConnection(500), 500);
                        if (dtBatchMaster.Rows.Count.Equals(0))
                        {
                            // A detail row with no batch_master match throws and stops this and
                            // every later order in the response.
                            throw new Exception("Batch ID " + rowData.BatchCode + " and product code " + rowData.ProductCode + " not found in batch master. Please refer order number " + weborderno + " and order batch qty " + rowData.Qty + ".");
                        }
                        sno = sno + 1;
                        DataRow dr = dtBatchMaster.Rows[0];
                        baseUnit = Convert.ToInt32(dr["bat_baseunit"].ToString());
                        rowData.Free = "0";
                        rowData.PRate = 0;
                        rowData.Rate = Convert.ToDecimal(dr["bat_salerate"].ToString());
                        rowData.SRate = 0;
                        rowData.MRPRate = Convert.ToDecimal(dr["bat_mrp"].ToString());
                        rowData.Sno = sno;
                        rowData.RowSerial = sno;
                        rowData.BaseUnit = baseUnit;
                        // The tax value is parsed as decimal first, so a stored value such as 5.00
                        // becomes 5. Parsing that text directly as an int would throw.
                        rowData.TaxCode = Convert.ToInt32(Convert.ToDecimal(dr["bat_saltax"].ToString()));
                        rowData.CompanyCode = Convert.ToInt32(dr["bat_companyid"].ToString());
                    }
                    else
                    {
                        // Non-batch mode copies each known column from the row. The base unit is
                        // read from product_master only when strip conversion is on.
                        foreach (DataColumn dColumn in drRow.Table.Columns)
                        {
                            paramValue = drRow[dColumn.ColumnName].ToString();
                            if (dColumn.ColumnName.ToLower().Equals("productcode"))
                            {
                                rowData.ProductCode = Convert.ToInt32(paramValue);
                                if (woQtyConverttoStrip.Equals(1))
                                {
                                    string prodUnit = SQLCMD.getFieldValue("select prod_baseunit from product_master where prod_code=" + rowData.ProductCode, SQLConnection.getServerConnection(500), 50);
                                    if (prodUnit.Trim().Length.Equals(0))
                                    {
                                        // An empty product base unit is treated as 1, so an
                                        // unknown product does not scale quantity or rate.
                                        prodUnit = "1";
                                    }
                                    baseUnit = Convert.ToInt32(prodUnit);
                                    rowData.BaseUnit = baseUnit;
                                }
                            }
                            else if (dColumn.ColumnName.ToLower().Equals("qty"))
                            {
                                rowData.Qty = paramValue;
                            }
                            else if (dColumn.ColumnName.ToLower().Equals("free"))
                            {
                                rowData.Free = paramValue;
                            }
                            else if (dColumn.ColumnName.ToLower().Equals("prate"))
                            {
                                rowData.PRate = Convert.ToDecimal(paramValue);
                            }
                            else if (dColumn.ColumnName.ToLower().Equals("rate"))
                            {
                                rowData.Rate = Convert.ToDecimal(paramValue);
                            }
                            else if (dColumn.ColumnName.ToLower().Equals("srate"))
                            {
                                rowData.SRate = Convert.ToDecimal(paramValue);
                            }
                            else if (dColumn.ColumnName.ToLower().Equals("mrprate"))
                            {
                                rowData.MRPRate = Convert.ToDecimal(paramValue);
                            }
                            else if (dColumn.ColumnName.ToLower().Equals("sno"))
                            {
                                rowData.Sno = Convert.ToInt32(paramValue);
                            }
                            else if (dColumn.ColumnName.ToLower().Equals("rowserial"))
                            {
                                rowData.RowSerial = Convert.ToInt32(paramValue);
                            }
                            else if (dColumn.ColumnName.ToLower().Equals("baseunit"))
                            {
                                rowData.BaseUnit = Convert.ToInt32(paramValue);
                            }
                            else if (dColumn.ColumnName.ToLower().Equals("taxcode"))
                            {
                                rowData.TaxCode = Convert.ToInt32(paramValue);
                            }
                            else if (dColumn.ColumnName.ToLower().Equals("companyid"))
                            {
                                rowData.CompanyCode = Convert.ToInt32(paramValue);
                            }
                        }
                    }
                    // Strip conversion multiplies quantity by the base unit and divides rate by
                    // it. Example: qty 2, base unit 10 and rate 50 give qty "20" and rate 5. With
                    // a base unit of 1 nothing changes.
                    if (woQtyConverttoStrip.Equals(1))
                    {
                        rowData.Qty = (Convert.ToDouble(rowData.Qty) * baseUnit).ToString();
                        rowData.Rate = rowData.Rate / baseUnit;
                    }
                    // Each row goes through SaveCurrentRow before it joins rowsData. Totals are
                    // then calculated over all rows before SaveTransaction, and the new number is
                    // read from the header afterwards.
                    save.SaveCurrentRow(GarreDor.Common.SaveData.SalesOrder, heardData, rowData, true, true);
                    rowsData.Add(rowData);
                }
                save.CalculateTotal(GarreDor.Common.SaveData.SalesOrder, heardData, rowsData, true, true, false);
                save.SaveTransaction(GarreDor.Common.SaveData.SalesOrder, heardData, rowsData, true);
                seqno = heardData.Seqno;
            }
            else
            {
                // An already-saved order is only logged, and its existing sequence number is
                // returned.
                _log.Write3rdPartyAPISyncInformationLog(_apiName,_requestName, "Order number " + weborderno + " already saved.", true, true);
            }
            return seqno;
        }

        /// <summary>
        /// Same dynamic binding as saveCustomer, for usp_save_online_delivery_customer_address, but
        /// with no output parameter and no return value.
        /// </summary>
        private void saveDeliveryAddress(DataRow drDeliveryData)
        {
            DataTable dt = SQLDT.dataTable(@"select is_Output, name as Parameter_name, type_name(user_type_id) as Type, 
                        max_length as Length, case when type_name(system_type_id) = 'uniqueidentifier' then precision else OdbcPrec(system_type_id, max_length, precision) end as Prec, 
                        OdbcScale(system_type_id, scale) as Scale, parameter_id as Param_order, convert(sysname, case when system_type_id in (35, 99, 167, 175, 231, 239) then ServerProperty('collation') end) as Collation from sys.parameters 
                        where object_id = object_id('usp_save_online_delivery_customer_address')", SQLConnection.getServerConnection(500), 50);
            SqlConnection conn = SQLConnection.Open(SQLConnection.getServerConnection(500));
            SqlCommand myCommand = new SqlCommand();
            myCommand.Connection = conn;
            myCommand.CommandText = "usp_save_online_delivery_customer_address";
            myCommand.CommandType = CommandType.StoredProcedure;
            string param = "";
            foreach (DataRow row in dt.Rows)
            {
                string name = row["Parameter_name"].ToString();
                string type = row["Type"].ToString();
                bool isOutput = Convert.ToBoolean(row["is_Output"].ToString());
                string fieldName = name.Replace("@", "");
                if (!isOutput)
                {
                    if (param.Trim().Length > 0)
                    {
                        param += ",";
                    }
                    if (drDeliveryData.Table.Columns.Contains(fieldName))
                    {
                        object value = drDeliveryData[fieldName];
                        myCommand.Parameters.AddWithValue(name, value);
                        param = param + "'" + value + "'";
                    }
                    else
                    {
                        myCommand.Parameters.AddWithValue(name, "");
                        param = param + "''";
                    }
                }
            }
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();
            SQLConnection.Close(conn);
        }
        /// <summary>
        /// Picks the customer, header, detail and delivery tables by the save-process tag set as
        /// their TableName. A tag with none of these names is ignored. Headers are then split per
        /// company, and each header is saved with its detail rows and delivery address.
        /// </summary>
        private void saveOnlieSalesOrders(List<listJsonDataTable> jsonDTOrderList)
        {
            string SOCompanyCode = "";
            string webOrderNumber = "";

            DataTable dtCustomer = null;
            DataTable dtSalesOrderHeader = null;
            DataTable dtSalesOrderDetail = null;
            DataTable dtCustomerDeliveryAddress = null;

            foreach (listJsonDataTable listJson in jsonDTOrderList)
            {
                if (listJson.jsonData.TableName.ToLower().Equals("CustomerMaster".ToString().ToLower()))
                {
                    dtCustomer = listJson.jsonData;
                }
                else if (listJson.jsonData.TableName.ToLower().Equals("SalesOrderHdr".ToString().ToLower()))
                {
                    dtSalesOrderHeader = listJson.jsonData;
                }
                else if (listJson.jsonData.TableName.ToLower().Equals("SalesOrderDtl".ToString().ToLower()))
                {
                    dtSalesOrderDetail = listJson.jsonData;
                }
                else if (listJson.jsonData.TableName.ToLower().Equals("DeliveryAdd".ToString().ToLower()))
                {
                    dtCustomerDeliveryAddress = listJson.jsonData;
                }
            }
            DataView dv = new DataView(dtSalesOrderDetail);
            // With no detail rows, nothing is saved, including customers.
            if (dv.Count.Equals(0))
            {
            }
            else
            {
                // Distinct company and order key pairs from the detail rows drive the per-company
                // split of headers.
                DataTable distinctCompanyCode = dv.ToTable(true, "companyid", _SaveResponceDataUniqueKeyName);
                foreach (DataRow drCompanyCode in distinctCompanyCode.Rows)
                {
                    SOCompanyCode = drCompanyCode["companyid"].ToString();
                    webOrderNumber = drCompanyCode[_SaveResponceDataUniqueKeyName].ToString();
                    // A header with companyid 0 for this order is claimed by the first company.
                    // Later companies get a copy. Example: order X has details for companies 3 and
                    // 7, and its header has companyid 0. The pair (3, X) sets the header to 3. The
                    // pair (7, X) finds no header at 0, copies the first X header, sets it to 7
                    // and adds it, giving two headers.
                    DataRow[] soh = dtSalesOrderHeader.Select("companyid=0  and " + _SaveResponceDataUniqueKeyName + "='" + webOrderNumber + "'");
                    if (soh.Length.Equals(0))
                    {
                        // Select returns rows in table order, so the copy is taken from the first
                        // header for this order.
                        DataTable clone = dtSalesOrderHeader.Select(_SaveResponceDataUniqueKeyName + "='" + webOrderNumber + "'").CopyToDataTable();
                        clone.Rows[0]["companyid"] = SOCompanyCode;
                        dtSalesOrderHeader.Rows.Add(clone.Rows[0].ItemArray);
                    }
                    else
                    {
                        soh[0]["companyid"] = SOCompanyCode;
                    }
                }
                long soSerialNo = 0;
                // With a customer table, each customer row is saved first. Its returned code is
                // then used for every header sharing that customer's order key.
                if (dtCustomer != null)
                {
                    foreach (DataRow drCustomer in dtCustomer.Rows)
                    {
                        int resultCustomerCode = saveCustomer(drCustomer);
                        webOrderNumber = drCustomer[_SaveResponceDataUniqueKeyName].ToString();
                        DataRow[] rowsHeader = dtSalesOrderHeader.Select(_SaveResponceDataUniqueKeyName + "='" + webOrderNumber + "'");
                        foreach (DataRow row in rowsHeader)
                        {
                            DataRow dr = row;

                            DataRow[] rowsDetails=null;
                            // Detail rows are narrowed to the header's company when both tables
                            // have a companyid column. Otherwise every detail row of the order
                            // goes to each header.
                            if (dtSalesOrderDetail.Columns.Contains("companyid") && dtSalesOrderHeader.Columns.Contains("companyid"))
                            {
                                rowsDetails = dtSalesOrderDetail.Select("companyid=" + dr["companyid"].ToString() + " and " + _SaveResponceDataUniqueKeyName + "='" + webOrderNumber + "'");
                            }
                            else
                            {
                                rowsDetails = dtSalesOrderDetail.Select(_SaveResponceDataUniqueKeyName + "='" + webOrderNumber + "'");
                            }
                            soSerialNo = saveSalesOrder(resultCustomerCode, dr, rowsDetails);
                            if (dtCustomerDeliveryAddress != null)
                            {
                                DataRow[] rowsDeliveryData = dtCustomerDeliveryAddress.Select(_SaveResponceDataUniqueKeyName + "='" + webOrderNumber + "'");
                                // When a delivery table exists, each order needs at least one
                                // matching row, because [0] throws on an empty result. The address
                                // is saved once per header, so an order split across companies
                                // saves it more than once.
                                saveDeliveryAddress(rowsDeliveryData[0]);
                            }
                        }
                    }
                }
                else if (dtCustomer == null)
                {
                    // Without a customer table, every header is saved with customer code 0, so the
                    // header's own code column is kept.
                    foreach (DataRow row in dtSalesOrderHeader.Rows)
                    {
                        DataRow dr = row;
                        webOrderNumber = dr[_SaveResponceDataUniqueKeyName].ToString();
                        DataRow[] rowsDetails = null;
                        if (dtSalesOrderDetail.Columns.Contains("companyid") && dtSalesOrderHeader.Columns.Contains("companyid"))
                        {
                            rowsDetails = dtSalesOrderDetail.Select("companyid=" + dr["companyid"].ToString() + " and " + _SaveResponceDataUniqueKeyName + "='" + webOrderNumber + "'");
                        }
                        else
                        {
                            rowsDetails = dtSalesOrderDetail.Select(_SaveResponceDataUniqueKeyName + "='" + webOrderNumber + "'");
                        }
                        soSerialNo = saveSalesOrder(0, dr, rowsDetails);
                        if (dtCustomerDeliveryAddress != null)
                        {
                            DataRow[] rowsDeliveryData = dtCustomerDeliveryAddress.Select(_SaveResponceDataUniqueKeyName + "='" + webOrderNumber + "'");
                            saveDeliveryAddress(rowsDeliveryData[0]);
                        }
                    }
                }
            }
        }
    }
}
