/*
 * Copies changed rows from a local SQL Server source to a remote destination table in batches. The
 * work is driven by one configuration row in DataSync_Table_List and its field mappings in
 * DataSync_Field_List. sync reads the configuration and selects source rows whose timestamp
 * exceeds the stored watermark. It renames their columns to destination names through
 * FieldNameReplace and dataSyncFieldList, then splits their key values into where clauses. For
 * each clause it loads the matching remote rows, fills generated XML or Excel fields, merges the
 * source rows by insert, update or delete, and writes the changes through a SqlDataAdapter in a
 * transaction, then stores that clause's highest timestamp as the new watermark. Progress and
 * errors go to dataSyncExecuteLog.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using Calleria.Tools.Common;

namespace Calleria.DataSync
{
    /// <summary>
    /// Holds the outbound pass and the key-clause helpers it uses; no state is kept between calls
    /// except what is written to the two databases.
    /// </summary>
    static class outBound
    {
        /// <summary>
        /// Runs one outbound pass for a single configuration row. ls_scsb connects to the
        /// configuration tables, the source data and the generated-field scripts; rs_scsb connects
        /// to the destination table. rtb_Log and pbar may be null. everySyncOutBoundGetRecordCount
        /// caps the rows read per pass (0 means 100); isManualSync lifts that cap, and the rows are
        /// then grouped into key clauses of that size. Errors are caught and logged, not rethrown.
        /// </summary>
        public static void sync(string ls_scsb, string rs_scsb, RichTextBox rtb_Log, ProgressBar pbar, long DataSyncTableListId, string filter_Dstl_SyncBound
            , string filter_Dstl_Server_Type, int everySyncOutBoundGetRecordCount,bool isManualSync)
        {
            // Label for error logging; it is replaced by the row's description once settings are
            // read, so later failures are logged under that table's name.
            string sectionName = "outBoundsync";
            // Declared outside the try so the finally block can close whichever connection was
            // opened last.
            SqlConnection sqlconn = null;
            try
            {
                //OutboundSync
                #region outboundsync
                #region Out_Table_and_field_list
                string safe_SyncBound = (filter_Dstl_SyncBound ?? "").Replace("'", "''");
                // Both filters have their single quotes doubled so they can sit inside the SQL
                // string literals below; a null filter becomes an empty string.
                string safe_Server_Type = (filter_Dstl_Server_Type ?? "").Replace("'", "''");
                // Reads the configuration row for this id and direction whose server type is
                // either the given one or 'All'. Dstl_LastTSValue goes through isnull, so a table
                // never synced starts from watermark 0.
                DataTable dt_DataSync_Table_List_dstl = SQLDT.dataTable("select Dstl_Id, Dstl_Description, Dstl_Destination_Tablename, Dstl_Both_Timestamp_Fieldname, " +
                    "Dstl_Both_UniqueValue_Fieldname, Dstl_Order, Dstl_Source_Query_ViewName, Dstl_SyncBound, Dstl_Server_Type, isnull(Dstl_LastTSValue,0) as Dstl_LastTSValue, " +
                    "Dstl_AfterSync_RowDelete_RemoteServer, Dstl_Sync_NewRecords_Only, Dstl_Sync_DeleteAndInsert, Dstl_Sync_RecordDelete_Only, Dstl_Last_DataSync_Date, "
                    + "Dstl_IB_Found_MaxValue_Setting, Dstl_IB_Found_Child_Table, dstl_source_query_view_where, dstl_duplicate_key_validation, dstl_source_sql_type from DataSync_Table_List " +
                    "where Dstl_Id=" + DataSyncTableListId + " and Dstl_SyncBound='" + safe_SyncBound + "' and Dstl_Server_Type in('All','" + safe_Server_Type
                    + "') order by Dstl_Order", ls_scsb, 5000);
                // The row's watermark and sync date are written in memory later and then found
                // through GetChanges, so every column is made writable first.
                foreach (DataColumn dc in dt_DataSync_Table_List_dstl.Columns)
                {
                    dc.ReadOnly = false;
                }

                // Defaults for each setting; they stay in place only if the row below has no
                // columns.
                int dstl_Id = 0;
                string dstl_Destination_Tablename = "";
                string dstl_Both_Timestamp_Fieldname = "";
                string dstl_Both_UniqueValue_Fieldname = "";
                int dstl_Order = 0;
                string dstl_Source_Query_ViewName = "";
                string dstl_source_query_view_where = "";
                string dstl_SyncBound = "";
                string dstl_Server_Type = "";
                Int64 dstl_LastTSValue = 0;
                string dstl_AfterSync_RowDelete_RemoteServer = "";
                bool dstl_Sync_NewRecords_Only = false;
                bool dstl_Sync_DeleteAndInsert = false;
                bool dstl_Sync_RecordDelete_Only = false;
                string dstl_Description = "";
                bool dstl_IB_Found_MaxValue_Setting = false;
                bool dstl_IB_Found_IsChildTable = false;
                string dstl_source_sql_type = "";

                sectionName = "outBoundsync";
                // Only the first matching row, by Dstl_Order, is used. An empty result makes this
                // indexer throw, and the outer catch logs it.
                DataRow dr_dstl = dt_DataSync_Table_List_dstl.Rows[0];
                // This checks the row's column count, not the number of rows.
                if (dr_dstl.ItemArray.Length > 0)
                {
                    dstl_Id = Convert.ToInt32(dr_dstl["Dstl_Id"].ToString());
                    dstl_Destination_Tablename = dr_dstl["Dstl_Destination_Tablename"].ToString();
                    dstl_Both_Timestamp_Fieldname = dr_dstl["Dstl_Both_Timestamp_Fieldname"].ToString();
                    dstl_Both_UniqueValue_Fieldname = dr_dstl["Dstl_Both_UniqueValue_Fieldname"].ToString();
                    dstl_Order = Convert.ToInt32(dr_dstl["Dstl_Order"].ToString());
                    dstl_Source_Query_ViewName = dr_dstl["Dstl_Source_Query_ViewName"].ToString();
                    dstl_source_query_view_where = dr_dstl["dstl_source_query_view_where"].ToString();
                    dstl_source_sql_type = dr_dstl["dstl_source_sql_type"].ToString();
                    
                    dstl_SyncBound = dr_dstl["Dstl_SyncBound"].ToString();
                    dstl_Server_Type = dr_dstl["Dstl_Server_Type"].ToString();
                    // The isnull in the query means this is a number even for a never-synced row.
                    dstl_LastTSValue = Convert.ToInt64(dr_dstl["Dstl_LastTSValue"].ToString());
                    dstl_AfterSync_RowDelete_RemoteServer = dr_dstl["Dstl_AfterSync_RowDelete_RemoteServer"].ToString();
                    // Values pass through ToString first, so a null flag becomes "" and
                    // Convert.ToBoolean throws; the outer catch then logs it.
                    dstl_Sync_NewRecords_Only = Convert.ToBoolean(dr_dstl["Dstl_Sync_NewRecords_Only"].ToString());
                    dstl_Sync_DeleteAndInsert = Convert.ToBoolean(dr_dstl["Dstl_Sync_DeleteAndInsert"].ToString());
                    dstl_Sync_RecordDelete_Only = Convert.ToBoolean(dr_dstl["Dstl_Sync_RecordDelete_Only"].ToString());
                    dstl_Description = dr_dstl["Dstl_Description"].ToString();
                    // From here on, failures are logged under this table's description.
                    sectionName = dstl_Description;
                    dstl_IB_Found_MaxValue_Setting = Convert.ToBoolean(dr_dstl["Dstl_IB_Found_MaxValue_Setting"].ToString());
                    dstl_IB_Found_IsChildTable = Convert.ToBoolean(dr_dstl["Dstl_IB_Found_Child_Table"].ToString());
                }

                // The table and timestamp names are required because the source filter, the
                // ordering and the destination query are built from them. Both are tested first so
                // the message names both when both are missing.
                if (dstl_Destination_Tablename.Equals("") && dstl_Both_Timestamp_Fieldname.Equals(""))
                {
                    throw new Exception("Table Name and Timestamp Field Name is empty. Unable to continue all data sync process");
                }
                else if (dstl_Destination_Tablename.Equals(""))
                {
                    throw new Exception("Table Name is empty. Unable to continue all data sync process");
                }
                else if (dstl_Both_Timestamp_Fieldname.Equals(""))
                {
                    throw new Exception("Timestamp Field Name is empty. Unable to continue all data sync process");
                }

                // Field mappings for this table, ordered by source field name. Both select lists
                // built below follow this order, which keeps source and destination columns in
                // matching positions.
                DataTable dt_DataSync_Field_List_dstl = SQLDT.dataTable("select Dsfl_dstl_id, Dsfl_source_fieldname, Dsfl_destination_fieldname, Dsfl_newrecord_reset, Dsfl_newrecord_defaultvalue"
                       + ", dsfl_generate_xml, Dsfl_generate_binary, Dsfl_generate_binary_type, dsfl_execute_script from DataSync_Field_List where Dsfl_table_prefix='dstl' and Dsfl_dstl_id=" + dstl_Id + " order by Dsfl_source_fieldname", ls_scsb, 5000);

                // whereCond stays empty for type F, where the watermark is instead passed as the
                // function's argument, e.g. "dbo.Src(5000)" for source Src and watermark 5000.
                string whereCond = "";
                // Types T and V filter on the watermark. Adding 0 makes the comparison and
                // ordering numeric. Example: field RowVer and watermark 5000 give " where
                // (RowVer+0) >5000".
                if (dstl_source_sql_type.Trim().ToUpper().Equals("T") || dstl_source_sql_type.Trim().ToUpper().Equals("V"))
                {
                    whereCond = " where (" + dstl_Both_Timestamp_Fieldname + "+0) >" + dstl_LastTSValue;
                }
                // Custom where text is joined with and, or starts the clause when there is no
                // watermark filter. Example: "Status=1" gives " where (RowVer+0) >5000 and
                // Status=1".
                if (dstl_source_query_view_where.Trim().Length>0)//Custom 
                {
                    whereCond += whereCond.Trim().Length > 0 ? " and " : " where ";
                    whereCond += dstl_source_query_view_where;
                }

                //Sql Details
                dstl_Source_Query_ViewName = (!dstl_source_sql_type.Trim().ToUpper().Equals("F"))
                    ? dstl_Source_Query_ViewName
                    : "dbo." + dstl_Source_Query_ViewName + "(" + dstl_LastTSValue + ")";                

                // Comma-joined source column list: plain mapped fields first, then XML and binary
                // source fields.
                string source_fieldnames_outbound = dataSyncFieldList.get(dt_DataSync_Field_List_dstl, dataSyncFieldList.getFieldName.source);
                

                // Zero means no size was configured; 100 rows are read.
                if (everySyncOutBoundGetRecordCount.Equals(0))
                {
                    everySyncOutBoundGetRecordCount = 100;
                }


                // Scheduled passes read at most that many rows, in ascending timestamp order, with
                // the numeric timestamp added as timestampvalue for the later watermark. Example:
                // 100, fields "Id,Name", RowVer, source Src give "select top 100 Id,Name,RowVer+0
                // as timestampvalue from Src where ... order by (RowVer+0)".
                string sql = "select top " + everySyncOutBoundGetRecordCount + " " + source_fieldnames_outbound + "," + dstl_Both_Timestamp_Fieldname + "+0 as timestampvalue from "
                    + dstl_Source_Query_ViewName + whereCond + " order by (" + dstl_Both_Timestamp_Fieldname + "+0)";

                // Manual runs drop top and read every pending row; the key clauses below still
                // group them by the batch size.
                if (isManualSync)
                {
                    sql = "select " + source_fieldnames_outbound + "," + dstl_Both_Timestamp_Fieldname + "+0 as timestampvalue from "
                        + dstl_Source_Query_ViewName + whereCond + " order by (" + dstl_Both_Timestamp_Fieldname + "+0)";
                }


                DataTable dt_Source_Table = SQLDT.dataTable(sql, ls_scsb, 5000);
                // No rows means nothing is newer than the watermark; the else branch logs that and
                // the watermark stays as it is.
                if (dt_Source_Table.Rows.Count > 0)
                {
                    // Copy with columns renamed to destination names, plus empty columns for
                    // generated fields, so its rows can be compared with and copied into
                    // destination rows.
                    DataTable dt_Source_Table_Copy = FieldNameReplace.sourceFieldNameConvertToDestinationFieldName(dt_DataSync_Field_List_dstl, dt_Source_Table);

                    // Destination select list in the same order as the source list. It is used for
                    // each remote query and, through strQuery, as the adapter's select command.
                    string destination_fieldnames = dataSyncFieldList.get(dt_DataSync_Field_List_dstl, dataSyncFieldList.getFieldName.destination);


                    List<string> pkWhereList = new List<string>(); //for retrieve OLTP database data where in condition values
                    // Key values are read from the source table under the unique field name, and
                    // the per-row lookup later reads it from the destination table. That name must
                    // exist in both. One clause is returned per chunk of rows.
                    pkWhereList = getPrimaryKeyFieldValueCollection(dt_Source_Table, dstl_Both_UniqueValue_Fieldname, everySyncOutBoundGetRecordCount);//Primary key get from new changeDataSet
                    // The "0" entry is the marker recognised inside the loop for delete-and-insert
                    // with no key clause.
                    if (dstl_Sync_DeleteAndInsert && pkWhereList.Count.Equals(0))
                    {
                        pkWhereList.Add("0");
                    }


                    dataSyncExecuteLog.write(dstl_Description, rtb_Log, "Started "+dstl_Description + " Data outbound Process", false, null);

                    Int64 RecordsCounts = dt_Source_Table.Rows.Count;
                    Int64 executionTimes = pkWhereList.Count;

                    // One pass per clause: fetch remote rows, generate fields, merge, save, then
                    // move the watermark. Rows arrive in timestamp order and clauses follow that
                    // order, so each pass's watermark is at least the previous one.
                    for (int ds_row = 0; ds_row < pkWhereList.Count; ds_row++)
                    {
                        // nolock reads the destination without waiting on its locks. The same text
                        // later becomes the adapter's select command, so the builder derives its
                        // commands from this table and these columns.
                        string strQuery = "select " + destination_fieldnames + " from " + dstl_Destination_Tablename + " with(nolock)";
                        if (pkWhereList.Count > 0)
                        {
                            strQuery += " where " + pkWhereList[ds_row];
                        }


                        // Current destination rows for this clause, read over the remote
                        // connection; these are the rows that get updated or deleted.
                        DataTable dt_destinationFilter = SQLDT.dataTable(strQuery, rs_scsb, 5000);

                        DataTable dtdestination = null;
                        if (dstl_Sync_DeleteAndInsert && pkWhereList[ds_row].Equals("0"))
                        {
                            // In delete-and-insert mode the whole source batch is used only when
                            // no clause was built for it.
                            dtdestination = dt_Source_Table_Copy;
                        }
                        else
                        {
                            // The SQL clause doubles as a DataTable filter expression, since forms
                            // like "Id in (1,2)" and "Id=1 and Code='A'" are valid in both.
                            // CopyToDataTable throws when no source row matches, and the outer
                            // catch logs it.
                            dtdestination = dt_Source_Table_Copy.Select(pkWhereList[ds_row]).CopyToDataTable();
                        }


                        // Highest timestamp among this clause's rows, saved as the watermark after
                        // the write. The column is then removed so the rows hold only destination
                        // columns for comparison and copying.
                        Int64 dstl_max_LastTSValue = Convert.ToInt64(dtdestination.Compute("max(timestampvalue)", string.Empty));
                        dtdestination.Columns.Remove("timestampvalue");

                        //Xml_Generation
                        #region
                        DataRow[] dr_Xml_fieldList = dt_DataSync_Field_List_dstl.Select("dsfl_generate_xml=1");
                        // XML fields: for each flagged mapping and each row, "@Column"
                        // placeholders in its script get that row's value with quotes doubled. The
                        // script then runs on the local connection and its result table is stored
                        // as XML. Example: "select * from Items where OrderId=@OrderId" with
                        // OrderId 42 runs "... where OrderId=42".
                        if (dr_Xml_fieldList.Length > 0)
                        {
                            foreach (DataRow dr_xmlFieldRow in dr_Xml_fieldList)
                            {
                                string fieldName = dr_xmlFieldRow["dsfl_destination_fieldname"].ToString();
                                string script = dr_xmlFieldRow["dsfl_execute_script"].ToString();

                                foreach (DataRow dr in dtdestination.Rows)
                                {
                                    string executeScript = script;
                                    foreach (DataColumn dc in dtdestination.Columns)
                                    {
                                        executeScript = executeScript.Replace("@" + dc.ColumnName, dr[dc.ColumnName].ToString().Replace("'", "''"));
                                    }
                                    // A script whose text is unchanged, because it has no
                                    // placeholder matching a column, is not run, and the field
                                    // keeps its current value.
                                    if (!script.Equals(executeScript))
                                    {
                                        DataTable dtxmlGenerate = SQLDT.dataTable(executeScript, ls_scsb, 5000);
                                        dr[fieldName] = Convertion.DatatableToXML(dtxmlGenerate);
                                    }
                                }
                            }
                        }
                        #endregion

                        //Binary_Generation
                        #region
                        dr_Xml_fieldList = dt_DataSync_Field_List_dstl.Select("Dsfl_generate_binary=1");
                        // Binary fields use the same substitution. Only type "excel", in any
                        // letter case, produces data: an Excel file built from the script's
                        // result. Other types leave the field untouched.
                        if (dr_Xml_fieldList.Length > 0)
                        {
                            foreach (DataRow dr_xmlFieldRow in dr_Xml_fieldList)
                            {
                                string fieldName = dr_xmlFieldRow["dsfl_destination_fieldname"].ToString();
                                string script = dr_xmlFieldRow["dsfl_execute_script"].ToString();
                                string binaryType = dr_xmlFieldRow["Dsfl_generate_binary_type"].ToString();
                                foreach (DataRow dr in dtdestination.Rows)
                                {
                                    string executeScript = script;
                                    foreach (DataColumn dc in dtdestination.Columns)
                                    {
                                        executeScript = executeScript.Replace("@" + dc.ColumnName, dr[dc.ColumnName].ToString().Replace("'", "''"));
                                    }
                                    if (!script.Equals(executeScript))
                                    {
                                        DataTable dtbinaryGenerate = SQLDT.dataTable(executeScript, ls_scsb, 5000);
                                        if (binaryType.ToLower().Equals("excel"))
                                        {
                                            // Log entry with the script, the result's row and
                                            // column counts, and whether conversion returned
                                            // bytes; the result is stored either way.
                                            string excelDesc="Script : " + executeScript + System.Environment.NewLine + "Rows : " + dtbinaryGenerate.Rows.Count
                                                + System.Environment.NewLine + "Columns : " + dtbinaryGenerate.Columns.Count + System.Environment.NewLine;
                                            BinaryConvertion excelbc = new BinaryConvertion();
                                            byte[] excelbinary = excelbc.DataTableToExcel(dtbinaryGenerate);
                                            if (excelbinary == null)
                                            {
                                                excelDesc += "DataTable To Excel Return Binary Is Null" + System.Environment.NewLine;
                                            }
                                            else
                                            {
                                                excelDesc += "Binary Data Found" + System.Environment.NewLine;
                                            }
                                            dr[fieldName] = excelbinary;
                                            dataSyncExecuteLog.write("BinaryExcel_"+dstl_Description, rtb_Log,excelDesc, false, null);
                                        }
                                    }
                                }
                            }
                        }
                        #endregion

                        // The remote snapshot is the merge target; GetChanges on it later yields
                        // exactly the rows to write.
                        DataTable destinationFilter = dt_destinationFilter;
                        // Both delete modes first mark every remote row of this clause for
                        // deletion, so the adapter issues a DELETE for each. Delete only marks a
                        // row that was not added since the last AcceptChanges, which keeps the
                        // Rows iteration valid.
                        if (dstl_Sync_DeleteAndInsert)
                        {
                            //delete and insert where condition
                            foreach (DataRow dr in destinationFilter.Rows)
                            {
                                dr.Delete();
                            }
                        }
                        else if (dstl_Sync_RecordDelete_Only)
                        {
                            foreach (DataRow dr in destinationFilter.Rows)
                            {
                                dr.Delete();
                            }
                        }

                        dataSyncExecuteLog.write(dstl_Description, rtb_Log, "Geting Changed Records Process", false, null);

                        DataTable dtChangedRows;
                        try
                        {
                            // Except with DataRowComparer keeps the source rows whose values,
                            // compared column by column in order, differ from every remote row.
                            // Example: source (1,"A") and (2,"B") against remote (1,"A") leaves
                            // only (2,"B").
                            dtChangedRows = dtdestination.AsEnumerable().Except(destinationFilter.AsEnumerable(), DataRowComparer.Default).CopyToDataTable();
                        }
                        catch (Exception expt)
                        {
                            // DataRowComparer cannot handle rows marked for delete, which is
                            // always the case in the two delete modes. Here every source row is
                            // treated as changed. The match is made on the delete modes or on the
                            // exact framework message text.
                            if (dstl_Sync_DeleteAndInsert || dstl_Sync_RecordDelete_Only || expt.Message.Equals("The DataRowComparer does not work with DataRows that have been deleted since it only compares current values."))
                            {
                                dtChangedRows = dtdestination.Copy();
                            }
                            else
                            {
                                dataSyncExecuteLog.write(dstl_Description, rtb_Log, "No Records", true, null);
                                // Any other failure logs "No Records" and leaves an empty table
                                // with the remote columns, so no row is merged.
                                dtChangedRows = destinationFilter.Clone();
                            }
                        }


                        // The bar counts the changed rows of this clause and is reset for each
                        // clause.
                        if (pbar != null)
                        {
                            pbar.Maximum = dtChangedRows.Rows.Count;
                            pbar.Minimum = 1;
                            pbar.Value = 1;
                        }

                        if (dtChangedRows.Rows.Count > 0)
                        {
                            dataSyncExecuteLog.write(dstl_Description, rtb_Log, "Recourd Found. Started Update/Insert Records Process", false, null);
                        }

                        // Merges each changed row into the remote snapshot according to the mode.
                        foreach (DataRow dr in dtChangedRows.Rows)
                        {
                            // Delete-only: this marks the copy in dtChangedRows; the DELETE
                            // statements come from the remote rows marked above.
                            if (dstl_Sync_RecordDelete_Only)
                            {
                                dr.Delete();
                            }
                            else if (dstl_Sync_DeleteAndInsert)
                            {
                                // Delete-and-insert: each changed row is added as a new remote
                                // row, after the reset defaults when new-record mode is on. Values
                                // go by position through ItemArray, so both tables must share
                                // column order.
                                DataRow drnew2 = null;
                                if (dstl_Sync_NewRecords_Only)
                                {
                                    drnew2 = fieldResetDefaultValue(dt_DataSync_Field_List_dstl, destinationFilter, dr);
                                }
                                else
                                {
                                    drnew2 = dr;
                                }
                                destinationFilter.Rows.Add(drnew2.ItemArray);
                            }
                            else
                            {
                                // Upsert: the key condition is built from this row's values, with
                                // quoting chosen by the remote table's column types, so the key
                                // names must also be destination column names.
                                string primaryKeyWhereCondition = getPrimaryKeyWhereCondition(dt_destinationFilter, dstl_Both_UniqueValue_Fieldname, dr);

                                DataRow[] destinationFilterRow = destinationFilter.Select(primaryKeyWhereCondition);
                                // No match means the key is new remotely, so the row is inserted.
                                if (destinationFilterRow.Length.Equals(0))
                                {
                                    DataRow drnew2 = null;
                                    if (dstl_Sync_NewRecords_Only)
                                    {
                                        drnew2 = fieldResetDefaultValue(dt_DataSync_Field_List_dstl, destinationFilter, dr);
                                    }
                                    else
                                    {
                                        drnew2 = dr;
                                    }
                                    destinationFilter.Rows.Add(drnew2.ItemArray);
                                }
                                else
                                {
                                    // In new-record-only mode existing remote rows are left alone.
                                    // Otherwise each column is compared and overwritten only where
                                    // the value really differs.
                                    if (!dstl_Sync_NewRecords_Only)
                                    {
                                        DataRow drExist = destinationFilterRow[0];
                                        foreach (DataColumn dc in dtdestination.Columns)
                                        {
                                            string dataFilter = drExist[dc.ColumnName].ToString();
                                            string dataSource = dr[dc.ColumnName].ToString();
                                            // Binary columns are copied without comparing, since a
                                            // byte array's string form does not reflect its
                                            // content.
                                            if (dc.DataType == typeof(System.Byte[]))
                                            {
                                                drExist[dc.ColumnName] = dr[dc.ColumnName];
                                            }
                                            else if (!dataFilter.Equals(dataSource))
                                            {
                                                // Values first differ as text; bool text is mapped
                                                // to "1" or "0" so a true bit matches a numeric 1.
                                                // Example: remote "True" and source 1 give "1" and
                                                // "1", so nothing is written.
                                                bool b = false;
                                                if (bool.TryParse(dataFilter, out b))
                                                {
                                                    dataFilter = (dataFilter.ToLower().Trim().Equals("true") ? "1" : "0");
                                                }

                                                // Integers are compared as Int64, and text that
                                                // fails to parse counts as 0. A null source clears
                                                // the remote value.
                                                if (dc.DataType == typeof(System.Int16) || dc.DataType == typeof(System.Int32) || dc.DataType == typeof(System.Int64))
                                                {
                                                    Int64 intdataFilter, intdataSource;
                                                    Int64.TryParse(dataFilter, out intdataFilter);
                                                    Int64.TryParse(dataSource, out intdataSource);

                                                    if (dr.IsNull(dc.ColumnName))
                                                    {
                                                        drExist[dc.ColumnName] = DBNull.Value;
                                                    }
                                                    else if (!intdataFilter.Equals(intdataSource))
                                                    {
                                                        drExist[dc.ColumnName] = intdataSource;
                                                    }
                                                }
                                                else if (dc.DataType == typeof(System.Single) || dc.DataType == typeof(System.Double) || dc.DataType == typeof(System.Decimal))
                                                {
                                                    // Fractions compare as double, so "5" and "5.0"
                                                    // count as equal and are not rewritten; a differing
                                                    // value is written as the parsed double.
                                                    double decdataFilter, decdataSource;
                                                    double.TryParse(dataFilter, out decdataFilter);
                                                    double.TryParse(dataSource, out decdataSource);

                                                    if (dr.IsNull(dc.ColumnName))
                                                    {
                                                        drExist[dc.ColumnName] = DBNull.Value;
                                                    }
                                                    else if (!decdataFilter.Equals(decdataSource))
                                                    {
                                                        drExist[dc.ColumnName] = decdataSource;
                                                    }
                                                }
                                                else if (dc.DataType == typeof(DateTime))
                                                {
                                                    // A null source date (empty text) keeps the remote
                                                    // date instead of clearing it. Otherwise the text is
                                                    // assigned and the column converts it.
                                                    if(dataSource!=null && !dataSource.Equals(""))
                                                    {
                                                        drExist[dc.ColumnName] = dataSource;
                                                    }                                                    
                                                }
                                                else
                                                {
                                                    // Any other type is written as the source value's
                                                    // text.
                                                    drExist[dc.ColumnName] = dataSource;
                                                }
                                            }
                                        }
                                    }
                                }
                            }


                            // One dot per merged row in the log.
                            dataSyncExecuteLog.writeDot(rtb_Log, false);
                            if (pbar != null)
                            {
                                pbar.Refresh();
                                // The check keeps Value within Maximum, which the control
                                // requires.
                                if (pbar.Value < pbar.Maximum)
                                {
                                    pbar.Value += 1;
                                }
                            }
                        }




                        // Only the rows added, modified or deleted by the merge; null when nothing
                        // changed.
                        DataTable dtdiff = destinationFilter.GetChanges();
                        SqlTransaction transaction = null;

                        if (dtdiff != null)
                        {
                            #region

                            try
                            {
                                // The write opens its own remote connection and transaction so the
                                // whole clause commits or rolls back together.
                                sqlconn = SQLConnection.Open(rs_scsb);
                                transaction = sqlconn.BeginTransaction();
                                SqlDataAdapter da = new SqlDataAdapter();
                                da.SelectCommand = new SqlCommand(strQuery, sqlconn, transaction);
                                // The builder generates insert, update and delete commands from
                                // the select; Update picks one for each row by its state.
                                SqlCommandBuilder builder = new SqlCommandBuilder(da);
                                da.Fill(dtdiff);
                                da.UpdateCommand = builder.GetUpdateCommand();
                                // With the builder's default commands, an update or delete that
                                // matches no row raises a concurrency error, which rolls back the
                                // whole clause.
                                da.Update(dtdiff);
                                transaction.Commit();
                                SQLConnection.Close(sqlconn);
                            }
                            catch (Exception expt)
                            {
                                // Rollback errors are swallowed so the original exception is the
                                // one rethrown.
                                if (transaction != null)
                                {
                                    try { transaction.Rollback(); }
                                    catch { }
                                }
                                SQLConnection.Close(sqlconn);
                                // Writing "throw expt" resets the stack trace to this line. The
                                // outer catch then logs it and ends the whole sync, so the
                                // watermark is not moved for this pass.
                                throw expt;
                            }

                            // The first number multiplies the clause number by this clause's
                            // changed-row count. Example: second clause, 50 changed rows, 120 read
                            // gives "100/120 records transferred."
                            dataSyncExecuteLog.write(dstl_Description, rtb_Log, "\t" + (ds_row + 1) * (dtChangedRows.Rows.Count) + "/" + dt_Source_Table.Rows.Count.ToString() + " records transferred.", true, null);
                            #endregion
                        }
                        else
                        {
                            // No changes for this clause; the watermark still advances past its
                            // rows below.
                            dataSyncExecuteLog.write(dstl_Description, rtb_Log, "Data No Changes.", false, null);
                            dataSyncExecuteLog.write(dstl_Description, rtb_Log, dstl_Description + " Data outbound Process Completed.", true, null);
                        }
                        transaction = null;

                        // The new watermark and date go into the in-memory configuration row,
                        // which makes it show up in GetChanges below.
                        dr_dstl["Dstl_LastTSValue"] = dstl_max_LastTSValue;
                        dr_dstl["Dstl_Last_DataSync_Date"] = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");


                        //TimeStamp Update
                        DataTable dtdiffs = dt_DataSync_Table_List_dstl.GetChanges();
                        // Each changed configuration row's watermark and the current time are
                        // written to the local server in their own transaction. AcceptChanges then
                        // clears the modified state, so the next clause sees only its own edit.
                        if (dtdiffs != null)
                        {
                            foreach (DataRow dr in dtdiffs.Rows)
                            {
                                dstl_Id = Convert.ToInt32(dr["Dstl_Id"].ToString());
                                dstl_LastTSValue = Convert.ToInt64(dr["Dstl_LastTSValue"].ToString());

                                // Example: id 7 and watermark 5120 give "update
                                // DataSync_Table_List set
                                // Dstl_LastTSValue=5120,Dstl_Last_DataSync_Date ='...' where
                                // Dstl_Id=7".
                                string updateQuery = "update DataSync_Table_List set Dstl_LastTSValue=" + dstl_LastTSValue + ",Dstl_Last_DataSync_Date ='"
                                    + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "' where Dstl_Id=" + dstl_Id;

                                transaction = null;
                                try
                                {
                                    sqlconn = SQLConnection.Open(ls_scsb);
                                    transaction = sqlconn.BeginTransaction();
                                    SqlCommand sqlco = new SqlCommand(updateQuery, sqlconn, transaction);
                                    sqlco.ExecuteNonQuery();
                                    sqlco.Dispose();
                                    transaction.Commit();
                                    SQLConnection.Close(sqlconn);
                                }
                                catch (Exception expt)
                                {
                                    if (transaction != null)
                                    {
                                        transaction.Rollback();
                                    }

                                    SQLConnection.Close(sqlconn);
                                    throw expt;
                                }
                            }
                            dt_DataSync_Table_List_dstl.AcceptChanges();
                        }
                    }
                    #endregion
                }
                else
                {
                    // Nothing newer than the watermark was found.
                    dataSyncExecuteLog.write(dstl_Description, rtb_Log, dstl_Description + " Data Already Transfer Completed.", true, null);
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Every failure ends the pass here and is logged with its exception; sync does not
                // rethrow it.
                dataSyncExecuteLog.write(sectionName, rtb_Log, "", false, ex);
            }
            finally
            {
                // Closes the last connection opened, also after an error.
                SQLConnection.Close(sqlconn);
            }
        }


        /// <summary>
        /// Reset When Thers is a Flag
        /// </summary>
        /// <param name="dt_DataSync_Field_List_dstl"></param>
        /// <param name="dtdestinationFilter"></param>
        /// <param name="dr"></param>
        /// <returns></returns>
        static DataRow fieldResetDefaultValue(DataTable dt_DataSync_Field_List_dstl, DataTable dtdestinationFilter, DataRow dr)
        {
            // Each field flagged for reset is overwritten in dr itself with its default, converted
            // to suit the column type found in dtdestinationFilter; dr is returned for the caller
            // to copy.
            DataRow[] drResetTrueField = dt_DataSync_Field_List_dstl.Select("Dsfl_newrecord_reset=1");
            foreach (DataRow drReset in drResetTrueField)
            {
                string desFieldName = drReset["Dsfl_destination_fieldname"].ToString();
                string defaultValue = drReset["Dsfl_newrecord_defaultvalue"].ToString();
                DataColumn dc = dtdestinationFilter.Columns[desFieldName];

                if (dc.DataType == typeof(System.DateTime))
                {
                    DateTime dt;
                    // An empty or unparsable date default becomes the current time.
                    if (!DateTime.TryParse(defaultValue, out dt))
                    {
                        dt = DateTime.Now;
                    }
                    defaultValue = dt.ToString();
                }
                else if (dc.DataType == typeof(System.Single) || dc.DataType == typeof(System.Double) || dc.DataType == typeof(System.Decimal)
                    || dc.DataType == typeof(System.Byte) || dc.DataType == typeof(System.Int16) || dc.DataType == typeof(System.Int32) || dc.DataType == typeof(System.Int64))
                {
                    // Every numeric type, fractional ones included, parses the default as Int64:
                    // "12" stays "12", while "2.5" becomes "0".
                    Int64 intvalue;
                    if (!Int64.TryParse(defaultValue, out intvalue))
                    {
                        intvalue = 0;
                    }
                    defaultValue = intvalue.ToString();
                }

                dr[desFieldName] = defaultValue;
            }
            return dr;
        }

        /// <summary>
        /// Primary key create the where condition
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="primaryKeyFieldName"></param>
        /// <param name="pkFieldValue"></param>
        /// <returns></returns>
        static string getPrimaryKeyWhereCondition(DataTable dt, string primaryKeyFieldName, DataRow pkFieldValue)
        {
            // Builds "key=value" pairs joined by and, one per comma-separated key name. Numeric
            // types are unquoted; others are quoted with doubled quotes. Example: "OrderId,Code"
            // with 42 and O'B gives "OrderId=42 and Code='O''B'". Names are not trimmed, so the
            // list must have no spaces after its commas.
            string where = "";
            string[] primarykeyFields = primaryKeyFieldName.Split(',');
            for (int i = 0; i < primarykeyFields.Length; i++)
            {
                DataColumn dc = dt.Columns[primarykeyFields[i]];
                string singleCots = "'";
                if (dc.DataType == typeof(System.Single) || dc.DataType == typeof(System.Double) || dc.DataType == typeof(System.Decimal)
                    || dc.DataType == typeof(System.Byte) || dc.DataType == typeof(System.Int16) || dc.DataType == typeof(System.Int32) || dc.DataType == typeof(System.Int64))
                {
                    singleCots = "";
                }
                if (where.Length > 0) { where += " and "; }
                where += dc.ColumnName + "=" + singleCots + pkFieldValue[dc.ColumnName].ToString().Replace("'", "''") + singleCots;
            }

            return where;
        }



        /// <summary>
        /// Get primary key collections formated string
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="primaryKeyFieldName"></param>
        /// <param name="everySyncOutBoundGetRecordCount"></param>
        /// <returns></returns>
        static List<string> getPrimaryKeyFieldValueCollection(DataTable dt, string primaryKeyFieldName, int everySyncOutBoundGetRecordCount)
        {
            // One helper row per key field holds its quote character and the values collected for
            // the current chunk.
            DataTable dtfilterClause = new DataTable();
            dtfilterClause.Columns.Add("FieldName", typeof(string));
            dtfilterClause.Columns.Add("singleCots", typeof(string));
            dtfilterClause.Columns.Add("FieldValues", typeof(string));

            string[] primarykeyFields = primaryKeyFieldName.Split(',');
            for (int i = 0; i < primarykeyFields.Length; i++)
            {
                DataColumn dc = dt.Columns[primarykeyFields[i]];
                DataRow drfilter = dtfilterClause.NewRow();
                drfilter["FieldName"] = primarykeyFields[i].ToString();
                drfilter["singleCots"] = "'";
                drfilter["FieldValues"] = "";

                if (dc.DataType == typeof(System.Single) || dc.DataType == typeof(System.Double) || dc.DataType == typeof(System.Decimal)
                    || dc.DataType == typeof(System.Byte) || dc.DataType == typeof(System.Int16) || dc.DataType == typeof(System.Int32) || dc.DataType == typeof(System.Int64))
                {
                    drfilter["singleCots"] = "";
                }

                dtfilterClause.Rows.Add(drfilter);
            }

            List<string> returnWhere = new List<string>();

            // Negative sizes become 1000.
            if (everySyncOutBoundGetRecordCount < 0)
            {
                everySyncOutBoundGetRecordCount = 1000;
            }

            // Chunk size is the smaller of the row count and the batch size. Example: 250 rows and
            // batch 100 emit clauses after rows 100 and 200.
            int chunkRowCount = dt.Rows.Count;
            if (chunkRowCount > everySyncOutBoundGetRecordCount)
            {
                chunkRowCount = everySyncOutBoundGetRecordCount;
            }

            int pkGetingRowCount = 0;
            string compositeWhere = "";
            foreach (DataRow dr in dt.Rows)
            {
                string fieldName = "", fieldValues = "", singleCots = "", where = "";
                pkGetingRowCount++;
                // With several key fields each row adds its own "(a=.. and b=..)" group, joined by
                // or. Separate in-lists would also match cross combinations of the values.
                if (primarykeyFields.Length > 1)
                {
                    if (compositeWhere.Length > 0) { compositeWhere += " or "; }
                    compositeWhere += "(" + getPrimaryKeyWhereCondition(dt, primaryKeyFieldName, dr) + ")";
                }
                // Single-key form: each row's value is appended to its field's list, e.g. "1" then
                // "1,2".
                foreach (DataRow drfilter in dtfilterClause.Rows)
                {
                    fieldName = drfilter["FieldName"].ToString().Trim();
                    fieldValues = drfilter["FieldValues"].ToString().Trim();
                    singleCots = drfilter["singleCots"].ToString();
                    if (fieldValues.Length > 0) { fieldValues += ","; }
                    fieldValues += singleCots + dr[fieldName].ToString().Replace("'", "''") + singleCots;

                    drfilter["FieldValues"] = fieldValues;
                    drfilter.AcceptChanges();
                }


                // At a chunk boundary the lists become "Id in (1,2,3)", joined by and across
                // fields; composite keys use the or-joined groups instead. The lists and counter
                // then reset for the next chunk.
                if (pkGetingRowCount == chunkRowCount)
                {
                    foreach (DataRow drfilter in dtfilterClause.Rows)
                    {
                        fieldName = drfilter["FieldName"].ToString().Trim();
                        fieldValues = drfilter["FieldValues"].ToString().Trim();
                        if (where.Length > 0)
                        {
                            where += " and ";
                        }
                        where += fieldName + " in (" + fieldValues + ")";
                    }

                    if (primarykeyFields.Length > 1)
                    {
                        where = compositeWhere;
                        compositeWhere = "";
                    }
                    returnWhere.Add(where);
                    pkGetingRowCount = 0;

                    foreach (DataRow drfilter in dtfilterClause.Rows)
                    {
                        drfilter["FieldValues"] = "";
                        drfilter.AcceptChanges();
                    }
                }
            }

            return returnWhere;
        }
    }

    static class FieldNameReplace
    {
        /// <summary>
        /// Returns a copy of the source table with mapped columns renamed to destination names. One
        /// column is added per generated field: string for XML, byte array for binary. An "expr as
        /// Name" alias on either side is reduced to the part after " as ". Example: source "c.Name
        /// as CustName" and destination "CustomerName" rename CustName to CustomerName.
        /// </summary>
        public static DataTable sourceFieldNameConvertToDestinationFieldName(DataTable dt_DataSync_Field_List_dstl, DataTable sourceDT)
        {
            DataTable returnDataTable = sourceDT.Copy();
            DataRow[] dr_fieldList = dt_DataSync_Field_List_dstl.Select("dsfl_generate_xml=0 and dsfl_generate_binary=0");
            foreach (DataRow dr_fieldRow in dr_fieldList)
            {
                string sourceFieldname = dr_fieldRow["Dsfl_source_fieldname"].ToString();
                // The alias is taken only when the text splits into exactly two parts on
                // lower-case " as " with spaces; otherwise the whole text is the column name.
                string[] sourceFieldnameSplit = System.Text.RegularExpressions.Regex.Split(sourceFieldname, " as ");
                if (sourceFieldnameSplit.Length.Equals(2))
                {
                    sourceFieldname = sourceFieldnameSplit[1];
                }


                string destinationFieldname = dr_fieldRow["Dsfl_destination_fieldname"].ToString();
                string[] destinationFieldnameSplit = System.Text.RegularExpressions.Regex.Split(destinationFieldname, " as ");
                if (destinationFieldnameSplit.Length.Equals(2))
                {
                    destinationFieldname = destinationFieldnameSplit[1];
                }

                returnDataTable.Columns[sourceFieldname].ColumnName = destinationFieldname;
            }
            //for add a custom xml generate fields.
            dr_fieldList = dt_DataSync_Field_List_dstl.Select("dsfl_generate_xml=1");
            foreach (DataRow dr_fieldRow in dr_fieldList)
            {
                string destinationFieldname = dr_fieldRow["Dsfl_destination_fieldname"].ToString();
                DataColumn dc = new DataColumn();
                dc.ColumnName = destinationFieldname;
                dc.DataType = typeof(string);
                returnDataTable.Columns.Add(dc);
            }
            //For add a binary generate fields
            dr_fieldList = dt_DataSync_Field_List_dstl.Select("dsfl_generate_binary=1");
            foreach (DataRow dr_fieldRow in dr_fieldList)
            {
                string destinationFieldname = dr_fieldRow["Dsfl_destination_fieldname"].ToString();
                DataColumn dc = new DataColumn();
                dc.ColumnName = destinationFieldname;
                dc.DataType = typeof(byte[]);
                returnDataTable.Columns.Add(dc);
            }

            return returnDataTable;
        }
    }

    static class dataSyncFieldList
    {
        public enum getFieldName { source, destination };
        /// <summary>
        /// Joins the source or destination names of the mapping rows with commas: plain fields
        /// first, then XML, then binary fields, each group in table order. Both lists come from the
        /// same rows in the same order, which keeps column positions aligned between source and
        /// destination.
        /// </summary>
        public static string get(DataTable dt_DataSync_Field_List_dstl, getFieldName gfn)
        {
            string returnFields = "";
            DataRow[] dr_fieldList = dt_DataSync_Field_List_dstl.Select("dsfl_generate_xml=0 and dsfl_generate_binary=0 ");
            foreach (DataRow dr_fieldRow in dr_fieldList)
            {
                if (returnFields.Length > 0)
                {
                    returnFields += ",";
                }

                if (gfn == getFieldName.source && dr_fieldRow["Dsfl_source_fieldname"].ToString().Trim().Length > 0)
                {
                    returnFields += dr_fieldRow["Dsfl_source_fieldname"].ToString();
                }
                else if (gfn == getFieldName.destination && dr_fieldRow["Dsfl_destination_fieldname"].ToString().Trim().Length > 0)
                {
                    returnFields += dr_fieldRow["Dsfl_destination_fieldname"].ToString();
                }
            }

            dr_fieldList = dt_DataSync_Field_List_dstl.Select("dsfl_generate_xml=1");
            foreach (DataRow dr_fieldRow in dr_fieldList)
            {
                // Generated-field rows add a name only when the chosen name is non-empty.
                if (gfn == getFieldName.source && dr_fieldRow["Dsfl_source_fieldname"].ToString().Trim().Length > 0)
                {
                    if (returnFields.Length > 0)
                    {
                        returnFields += ",";
                    }
                    returnFields += dr_fieldRow["Dsfl_source_fieldname"].ToString();
                }
                else if (gfn == getFieldName.destination && dr_fieldRow["Dsfl_destination_fieldname"].ToString().Trim().Length > 0)
                {
                    if (returnFields.Length > 0)
                    {
                        returnFields += ",";
                    }
                    returnFields += dr_fieldRow["Dsfl_destination_fieldname"].ToString();
                }
            }

            dr_fieldList = dt_DataSync_Field_List_dstl.Select("dsfl_generate_binary=1");
            foreach (DataRow dr_fieldRow in dr_fieldList)
            {
                if (gfn == getFieldName.source && dr_fieldRow["Dsfl_source_fieldname"].ToString().Trim().Length > 0)
                {
                    if (returnFields.Length > 0)
                    {
                        returnFields += ",";
                    }
                    returnFields += dr_fieldRow["Dsfl_source_fieldname"].ToString();
                }
                else if (gfn == getFieldName.destination && dr_fieldRow["Dsfl_destination_fieldname"].ToString().Trim().Length > 0)
                {
                    if (returnFields.Length > 0)
                    {
                        returnFields += ",";
                    }
                    returnFields += dr_fieldRow["Dsfl_destination_fieldname"].ToString();
                }
            }

            return returnFields;
        }
    }

    /// <summary>
    /// Writes sync progress to a RichTextBox when one is given, otherwise to the file log.
    /// </summary>
    public static class dataSyncExecuteLog
    {
        /// <summary>
        /// One log instance shared by all callers for the life of the process.
        /// </summary>
        private static Calleria.Tools.Common.Log pvlog = new Calleria.Tools.Common.Log();

        /// <summary>
        /// With a box, a message is appended with one or two line breaks, and an exception appends
        /// its message and trace and turns the whole box's text red; nothing goes to the file log
        /// then. Without a box, exceptions and messages go to separate file log methods.
        /// </summary>
        public static void write(string TableDescription, RichTextBox logText, string message, bool doubleNewLine, Exception exp)
        {
            if (logText != null)
            {
                // Tag "" marks that the box no longer ends in a run of progress dots; writeDot
                // sets "1" after each dot.
                logText.Tag = "";
                if (exp == null)
                {
                    logText.AppendText(message);
                    logText.AppendText(Environment.NewLine);
                    if (doubleNewLine)
                    {
                        logText.AppendText(Environment.NewLine);
                    }
                }
                else if (exp != null)
                {
                    logText.AppendText(Environment.NewLine);
                    logText.AppendText("Message :: " + exp.Message);
                    logText.AppendText(Environment.NewLine);
                    logText.AppendText("StackTrace :: " + Calleria.Tools.Common.ExceptionTrace.Trace(exp));
                    logText.AppendText(Environment.NewLine);
                    logText.ForeColor = Color.Red;
                }
                // Refresh repaints at once, so text appears while a long synchronous pass is still
                // running.
                logText.Refresh();
            }
            else if (exp != null)
            {
                pvlog.WriteDataSyncLog(TableDescription, exp);
            }
            else if (exp == null)
            {
                pvlog.WriteDataSyncInformationLog(TableDescription, message, doubleNewLine);
            }
        }

        /// <summary>
        /// Appends a dot per processed row, or a line break to end a run of dots; it does nothing
        /// without a box.
        /// </summary>
        public static void writeDot(RichTextBox logText, bool NewLine)
        {
            if (logText != null)
            {
                if (NewLine)
                {
                    logText.Tag = "";
                    logText.AppendText(Environment.NewLine);
                }
                else
                {
                    logText.Tag = "1";
                    logText.AppendText(".");
                }
                logText.Refresh();
            }
        }
    }
}
