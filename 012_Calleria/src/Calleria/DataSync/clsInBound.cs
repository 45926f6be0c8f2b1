/*
 * Copies rows from a source view read through rs_scsb into destination tables written through
 * ls_scsb, one source row at a time, as set up in the DataSync_Table_List, DataSync_Field_List,
 * DataSync_Chiled_Table_List and DataSync_MaxValue_Field_Setting tables. sync loads one
 * configuration row and its field list, then reads every source row whose numeric timestamp is
 * above the stored watermark, in ascending order. Each row either only advances the watermark,
 * when the duplicate check finds it, or is inserted with its configured child rows, with generated
 * key values and the watermark update in one ls_scsb transaction. fieldValue.replace and
 * replacePlaceholder turn "@column" templates into WHERE text with quoted values, and
 * BuildInsertSQL writes the parameterised INSERT the row loop fills. Any error ends the run and is
 * written to rtb_Log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using Calleria.Tools.Common;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Xml.Serialization;

namespace Calleria.DataSync
{
    static class inBound
    {
        /// <summary>
        /// DataSyncTableListId, filter_Dstl_SyncBound and filter_Dstl_Server_Type together pick the
        /// active configuration row to run. ls_scsb serves the configuration reads, the duplicate
        /// check and all writes, while rs_scsb serves the source and child-table reads.
        /// </summary>
        public static void sync(string ls_scsb, string rs_scsb, System.Windows.Forms.RichTextBox rtb_Log
            , System.Windows.Forms.ProgressBar pbar
            , long DataSyncTableListId, string filter_Dstl_SyncBound, string filter_Dstl_Server_Type)
        {
            SqlConnection lsvr_cn = null;
            // This is the label under which errors are logged. It stays "inBoundSync" until the
            // configuration row is read, then becomes Dstl_Description, so failures before that
            // point carry the generic name.
            string executingTableName = "inBoundSync";
            try
            {
                // Quotes in the two filter strings are doubled so they stay inside their SQL
                // literals, and a null filter becomes an empty literal. isnull(Dstl_LastTSValue,0)
                // makes a never-synced row start from watermark 0.
                string sql = "select Dstl_Id, Dstl_Description, Dstl_Destination_Tablename, Dstl_Both_Timestamp_Fieldname, Dstl_Both_UniqueValue_Fieldname, Dstl_Order, Dstl_Source_Query_ViewName, Dstl_SyncBound, Dstl_Server_Type, isnull(Dstl_LastTSValue,0) as Dstl_LastTSValue, Dstl_AfterSync_RowDelete_RemoteServer, Dstl_Sync_NewRecords_Only, Dstl_Sync_DeleteAndInsert, Dstl_Sync_RecordDelete_Only, Dstl_Last_DataSync_Date, Dstl_IB_Found_MaxValue_Setting, Dstl_IB_Found_Child_Table, dstl_source_query_view_where, dstl_duplicate_key_validation, dstl_source_sql_type from DataSync_Table_List where Dstl_Active=1 and Dstl_Id="
                    + DataSyncTableListId + " and Dstl_SyncBound='" + (filter_Dstl_SyncBound ?? "").Replace("'", "''") + "' and Dstl_Server_Type ='" + (filter_Dstl_Server_Type ?? "").Replace("'", "''") + "' order by Dstl_Order";
                DataTable dt_Sync = SQLDT.dataTable(sql, ls_scsb, 5000);
                // The code later assigns Dstl_LastTSValue and Dstl_Last_DataSync_Date on Rows[0]
                // and finds the change with GetChanges. Clearing ReadOnly on every column lets
                // those assignments succeed whatever flags the loaded columns carry.
                foreach (DataColumn dc in dt_Sync.Columns)
                {
                    dc.ReadOnly = false;
                }
                int Dstl_Id = 0; string Dstl_Destination_Tablename = "", Dstl_Both_Timestamp_Fieldname = "", Dstl_Both_UniqueValue_Fieldname = "";
                int Dstl_Order = 0; string Dstl_Source_Query_ViewName = "", dstl_source_query_view_where = "", Dstl_SyncBound = "", Dstl_Server_Type = "";
                long Dstl_LastTSValue = 0; string Dstl_AfterSync_RowDelete_RemoteServer = "";
                bool Dstl_Sync_NewRecords_Only = false, Dstl_Sync_DeleteAndInsert = false, Dstl_Sync_RecordDelete_Only = false;
                string Dstl_Description = "";
                bool Dstl_IB_Found_MaxValue_Setting = false, Dstl_IB_Found_Child_Table = false; string dstl_duplicate_key_validation = "";
                executingTableName = "inBoundSync";

                // Only the first row is used; when several rows match, the order by Dstl_Order
                // decides which. With no matching row, Rows[0] throws and the outer catch logs the
                // error under "inBoundSync".
                DataRow dr_Table = dt_Sync.Rows[0];
                // ItemArray.Length is the column count, not a row check, so this holds whenever
                // the query returned its columns.
                if (dr_Table.ItemArray.Length > 0)
                {
                    Dstl_Id = Convert.ToInt32(dr_Table["Dstl_Id"].ToString());
                    Dstl_Destination_Tablename = dr_Table["Dstl_Destination_Tablename"].ToString();
                    Dstl_Both_Timestamp_Fieldname = dr_Table["Dstl_Both_Timestamp_Fieldname"].ToString();
                    Dstl_Both_UniqueValue_Fieldname = dr_Table["Dstl_Both_UniqueValue_Fieldname"].ToString();
                    Dstl_Order = Convert.ToInt32(dr_Table["Dstl_Order"].ToString());
                    Dstl_Source_Query_ViewName = dr_Table["Dstl_Source_Query_ViewName"].ToString();
                    dstl_source_query_view_where = dr_Table["dstl_source_query_view_where"].ToString();
                    Dstl_SyncBound = dr_Table["Dstl_SyncBound"].ToString();
                    Dstl_Server_Type = dr_Table["Dstl_Server_Type"].ToString();
                    // This is the watermark: only source rows with a numeric timestamp strictly
                    // greater than it are read below.
                    Dstl_LastTSValue = Convert.ToInt64(dr_Table["Dstl_LastTSValue"].ToString());
                    Dstl_AfterSync_RowDelete_RemoteServer = dr_Table["Dstl_AfterSync_RowDelete_RemoteServer"].ToString();
                    // Convert.ToBoolean parses the text "True"/"False" that a bit value prints as.
                    // An empty value, such as a DBNull, throws a FormatException that ends in the
                    // outer catch.
                    Dstl_Sync_NewRecords_Only = Convert.ToBoolean(dr_Table["Dstl_Sync_NewRecords_Only"].ToString());
                    Dstl_Sync_DeleteAndInsert = Convert.ToBoolean(dr_Table["Dstl_Sync_DeleteAndInsert"].ToString());
                    Dstl_Sync_RecordDelete_Only = Convert.ToBoolean(dr_Table["Dstl_Sync_RecordDelete_Only"].ToString());
                    Dstl_Description = dr_Table["Dstl_Description"].ToString();
                    executingTableName = Dstl_Description;
                    Dstl_IB_Found_MaxValue_Setting = Convert.ToBoolean(dr_Table["Dstl_IB_Found_MaxValue_Setting"].ToString());
                    Dstl_IB_Found_Child_Table = Convert.ToBoolean(dr_Table["Dstl_IB_Found_Child_Table"].ToString());
                    dstl_duplicate_key_validation = dr_Table["dstl_duplicate_key_validation"].ToString();
                }
                // When both names are empty the combined message is thrown first, so each
                // single-name message only appears when the other name is present.
                if (Dstl_Destination_Tablename.Equals("") && Dstl_Both_Timestamp_Fieldname.Equals(""))
                {
                    throw new Exception("Table Name and Timestamp Field Name is empty. Unable to continue all data sync process");
                }
                if (Dstl_Destination_Tablename.Equals(""))
                {
                    throw new Exception("Table Name is empty. Unable to continue all data sync process");
                }
                if (Dstl_Both_Timestamp_Fieldname.Equals(""))
                {
                    throw new Exception("Timestamp Field Name is empty. Unable to continue all data sync process");
                }
                #region Get all field details
                // Parent fields are keyed by prefix 'dstl' and Dstl_Id, while child tables use
                // prefix 'dsctl' with their own dsctl_id.
                sql = "select Dsfl_dstl_id, Dsfl_source_fieldname, Dsfl_destination_fieldname, Dsfl_newrecord_reset, Dsfl_newrecord_defaultvalue, dsfl_generate_xml, Dsfl_generate_binary, Dsfl_generate_binary_type, dsfl_execute_script from DataSync_Field_List where Dsfl_table_prefix='dstl' and Dsfl_dstl_id="
                    + Dstl_Id + " order by Dsfl_source_fieldname";
                DataTable dt_sFields = SQLDT.dataTable(sql, ls_scsb, 5000);
                // Each row pairs a destination table name with its destination field-name text.
                // The parent's row is added first, then one row per child table is added during
                // each new-record pass.
                DataTable dt_FieldNameCollection = new DataTable();
                dt_FieldNameCollection.Columns.Add("TableName", typeof(string));
                dt_FieldNameCollection.Columns.Add("FieldNameCollection", typeof(string));
                // The result is spliced verbatim into the SELECT below as its column list, so it
                // has to be valid SQL column text for the source view.
                string Dstl_Source_FieldName = dataSyncFieldList.get(dt_sFields, dataSyncFieldList.getFieldName.source);
                DataRow dr_sts = dt_FieldNameCollection.NewRow();
                dr_sts["TableName"] = Dstl_Destination_Tablename;
                dr_sts["FieldNameCollection"] = dataSyncFieldList.get(dt_sFields, dataSyncFieldList.getFieldName.destination);
                dt_FieldNameCollection.Rows.Add(dr_sts);
                #endregion
                // The timestamp column plus 0 is the numeric form used both in this filter and as
                // the timestampvalue column. For example, a watermark of 1500 gives " where
                // (col+0) >1500".
                string strWhere = " where (" + Dstl_Both_Timestamp_Fieldname + "+0) >" + Dstl_LastTSValue;
                // Any configured extra condition is appended as raw SQL after " and ".
                if (dstl_source_query_view_where.Trim().Length > 0)
                {
                    strWhere = strWhere + " and " + dstl_source_query_view_where;
                }
                // Rows come back in ascending timestamp order. Each row commits its own watermark,
                // so if a later row fails, the next run resumes after the last committed row.
                string rs_sql = "select " + Dstl_Source_FieldName + "," + Dstl_Both_Timestamp_Fieldname + "+0 as timestampvalue from " + Dstl_Source_Query_ViewName
                                        + strWhere + " order by (" + Dstl_Both_Timestamp_Fieldname + "+0)";
                DataTable dt_record = SQLDT.dataTable(rs_sql, rs_scsb, 5000);
                #region child table
                // Only active child-table settings for this configuration row are loaded; they are
                // reused for every source row below.
                sql = "select dsctl_dstl_id, dsctl_id, dsctl_table_name, dsctl_where_condition, dsctl_update_field_list from DataSync_Chiled_Table_List where dsctl_Active=1 and dsctl_dstl_id=" + Dstl_Id;
                DataTable dt_childtable = SQLDT.dataTable(sql, ls_scsb, 5000);
                #endregion
                foreach (DataRow dr in dt_record.Rows)
                {
                    bool lb_is_NewRecord = true;                    
                    #region duplicate key validation
                    // An empty or blank template skips the lookup, so every source row is treated
                    // as new.
                    if (!dstl_duplicate_key_validation.Trim().Equals(""))
                    {
                        string lstr_duplicate_key_validation = dstl_duplicate_key_validation;
                        // Each "@column" in the template, matched case-sensitively against the
                        // source row's columns including timestampvalue, is replaced with that
                        // row's value with its quotes doubled. For example, "code=@item_code" with
                        // item_code O'Neil becomes "code='O''Neil'".
                        foreach (DataColumn dc in dt_record.Columns)
                        {
                            if (lstr_duplicate_key_validation.Trim().Contains("@" + dc.ColumnName))
                            {
                                lstr_duplicate_key_validation = replacePlaceholder(lstr_duplicate_key_validation, "@" + dc.ColumnName, dr[dc.ColumnName].ToString().Replace("'", "''"));
                            }
                        }
                        // The filled template is used as the WHERE of a select on
                        // Dstl_Source_Query_ViewName through ls_scsb, and any row returned marks
                        // the source row as already present.
                        DataTable dt_pri = SQLDT.dataTable("select * from " + Dstl_Source_Query_ViewName + " with(nolock) where " + lstr_duplicate_key_validation, ls_scsb, 5000);
                        if (dt_pri.Rows.Count > 0)
                        {
                            #region Update only Time Stamp Value. 
                            // On the duplicate path nothing is inserted; the transaction only
                            // moves the watermark past this row so it is not read again.
                            long Timestamp = Convert.ToInt64(dr["timestampvalue"].ToString());
                            SqlConnection rms_cn = SQLConnection.Open(rs_scsb);
                            SqlTransaction rms_trans = rms_cn.BeginTransaction();
                            SqlConnection lsvr_cnn = SQLConnection.Open(ls_scsb);
                            SqlTransaction lsvr_trans = lsvr_cnn.BeginTransaction();
                            try
                            {
                                // Assigning into Rows[0] marks the row as changed, so GetChanges
                                // returns it. AcceptChanges afterwards clears that state so the
                                // next source row's assignment is detected again.
                                dt_Sync.Rows[0]["Dstl_LastTSValue"] = Timestamp;
                                dt_Sync.Rows[0]["Dstl_Last_DataSync_Date"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                                DataTable dt_sync_change = dt_Sync.GetChanges();
                                if (dt_sync_change != null)
                                {
                                    foreach (DataRow drChange in dt_sync_change.Rows)
                                    {
                                        Dstl_Id = Convert.ToInt32(drChange["Dstl_Id"].ToString());
                                        Dstl_LastTSValue = Convert.ToInt64(drChange["Dstl_LastTSValue"].ToString());
                                        // The watermark and the current local time in yyyy-MM-dd
                                        // HH:mm:ss form are written back for the configuration
                                        // row.
                                        sql = "update DataSync_Table_List set Dstl_LastTSValue=" + Dstl_LastTSValue + ",Dstl_Last_DataSync_Date ='"
                                            + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "' where Dstl_Id=" + Dstl_Id;
                                        SqlCommand lsvr_cm = new SqlCommand(sql, lsvr_cnn, lsvr_trans);
                                        lsvr_cm.ExecuteNonQuery();
                                        lsvr_cm.Dispose();
                                    }
                                    dt_Sync.AcceptChanges();
                                }
                                // The ls_scsb transaction, which holds the update, commits before
                                // the rs_scsb one.
                                lsvr_trans.Commit();
                                SQLConnection.Close(lsvr_cnn);
                                rms_trans.Commit();
                                SQLConnection.Close(rms_cn);
                            }
                            catch (Exception ex)
                            {
                                // Rollback errors are swallowed so the connections still close and
                                // the original exception is rethrown. The outer catch then logs it
                                // and stops the whole run, leaving the remaining source rows for a
                                // later call.
                                try { lsvr_trans.Rollback(); rms_trans.Rollback(); } catch { }
                                SQLConnection.Close(lsvr_cnn);
                                SQLConnection.Close(rms_cn);
                                throw ex;
                            }
                            #endregion
                            lb_is_NewRecord = false;
                        }
                    }

                    #endregion
                        #region child table Source Query & Destination Field Name
                        // A new row is inserted together with its child rows; the child data is
                        // gathered first, keyed on this source row's values.
                        if (lb_is_NewRecord)
                        {                            
                            List<DataTable> lst_sync_child_table = new List<DataTable>();
                            List<DataTable> lst_FieldList = new List<DataTable>();
                            int dstl_id = 0, dsctl_id = 0;
                            string tableName = "", whereCondition = "", fieldList = "", whereClause = "";
                            // dt_Find holds overrides as (table, destination column, value) taken
                            // from dsctl_update_field_list. A value of the form "@field" is
                            // replaced later by the generated max value, and every override is
                            // then written into each row of its child table.
                            DataTable dt_Find = new DataTable();
                            dt_Find.Columns.Add("TableName", typeof(string));
                            dt_Find.Columns.Add("FieldName", typeof(string));
                            dt_Find.Columns.Add("FieldValue", typeof(string));
                            foreach (DataRow drc in dt_childtable.Rows)
                            {
                                dstl_id = Convert.ToInt32(drc["dsctl_dstl_id"].ToString());
                                dsctl_id = Convert.ToInt32(drc["dsctl_id"].ToString());
                                tableName = drc["dsctl_table_name"].ToString();
                                whereCondition = drc["dsctl_where_condition"].ToString();
                                fieldList = drc["dsctl_update_field_list"].ToString();
                                // The child's WHERE template is filled from the source row's
                                // columns, giving " Where ..." or "" when the template is blank. A
                                // blank template means every row of the child table is read.
                                whereClause = fieldValue.replace(whereCondition, dr);
                                char[] charSeparators1 = new char[] { ',' };
                                // The list is "col=value" pairs separated by commas, with empty
                                // entries dropped. Only the first two parts of each pair are used,
                                // so "a=b=c" keeps b, while an entry with no '=' makes
                                // fieldValue[1] throw.
                                string[] fields = fieldList.Split(charSeparators1, StringSplitOptions.RemoveEmptyEntries);
                                for (int ii = 0; ii < fields.Length; ii++)
                                {
                                    char[] charSeparators2 = new char[] { '=' };
                                    string[] fieldValue = fields[ii].Split(charSeparators2);

                                    DataRow dr_c_fieldvalue = dt_Find.NewRow();
                                    dr_c_fieldvalue["TableName"] = tableName;
                                    dr_c_fieldvalue["FieldName"] = fieldValue[0].ToString();
                                    dr_c_fieldvalue["FieldValue"] = fieldValue[1].ToString();
                                    dt_Find.Rows.Add(dr_c_fieldvalue);
                                }

                                // Giving the field list the child's table name, and adding it in
                                // the same step as the child data below, keeps lst_FieldList[ii]
                                // and lst_sync_child_table[ii] paired by index for the rename step
                                // later.
                                DataTable lst_FieldList_Child = SQLDT.dataTable("select Dsfl_dstl_id, Dsfl_source_fieldname, Dsfl_destination_fieldname, Dsfl_newrecord_reset, Dsfl_newrecord_defaultvalue, dsfl_generate_xml, Dsfl_generate_binary, Dsfl_generate_binary_type, dsfl_execute_script from DataSync_Field_List where Dsfl_table_prefix='dsctl' and Dsfl_dstl_id="
                                    + dsctl_id + " order by Dsfl_source_fieldname", ls_scsb, 5000);
                                lst_FieldList_Child.TableName = tableName;
                                lst_FieldList.Add(lst_FieldList_Child);

                                string lstr_source_Fields = dataSyncFieldList.get(lst_FieldList_Child, dataSyncFieldList.getFieldName.source);
                                string sql_sync_child_table = "select " + lstr_source_Fields + " from " + tableName + whereClause;
                                DataRow dr_st = dt_FieldNameCollection.NewRow();
                                dr_st["TableName"] = tableName;
                                dr_st["FieldNameCollection"] = dataSyncFieldList.get(lst_FieldList_Child, dataSyncFieldList.getFieldName.destination);
                                dt_FieldNameCollection.Rows.Add(dr_st);

                                // The child rows are read through rs_scsb now, before any write
                                // transaction is opened.
                                DataTable dt_temp_child = SQLDT.dataTable(sql_sync_child_table, rs_scsb, 5000);
                                dt_temp_child.TableName = tableName;
                                lst_sync_child_table.Add(dt_temp_child);
                            }
                            #endregion
                            #region Execute
                            // This row's timestamp becomes the new watermark once its inserts
                            // succeed.
                            long Timestamp = Convert.ToInt64(dr["timestampvalue"].ToString());
                            // Clone copies only the schema and ImportRow adds just this row, so
                            // the rename and insert act on a one-row table. timestampvalue is
                            // removed so it is not inserted as a column.
                            DataTable dt_record_safeColumn = dt_record.Clone();
                            dt_record_safeColumn.ImportRow(dr);
                            dt_record_safeColumn = FieldNameReplace.sourceFieldNameConvertToDestinationFieldName(dt_sFields, dt_record_safeColumn);
                            dt_record_safeColumn.Columns.Remove("timestampvalue");

                            SqlConnection rms_cn = SQLConnection.Open(rs_scsb);
                            SqlTransaction rms_trans = rms_cn.BeginTransaction();

                            SqlConnection lsvr_cnn = SQLConnection.Open(ls_scsb);
                            SqlTransaction lsvr_trans = lsvr_cnn.BeginTransaction();
                            // This flag makes the locking self-update run once per source row, for
                            // the first max-value setting only. It also decides whether the catch
                            // block below rolls back.
                            bool Dstl_IB_Found_MaxValue_Setting_Executed = false;
                            try
                            {
                                // dt_record_safeColumn holds a single row, so this loop runs once.
                                foreach (DataRow drParent in dt_record_safeColumn.Rows)
                                {
                                    #region DataSync_MaxValue_Field_Setting
                                    sql = "select dsmfs_Dstl_Id, dsmfs_LServer_Field_Name, dsmfs_LServer_GetMax_TableName, dsmfs_LServer_GetMax_FieldName, dsmfs_LServer_where_condition, dsmfs_RServer_Field_Name from DataSync_MaxValue_Field_Setting where dsmfs_Dstl_Id="
                                        + Dstl_Id;
                                    DataTable dt_maxValue = SQLDT.dataTable(sql, ls_scsb, 5000);
                                    foreach (DataRow drm in dt_maxValue.Rows)
                                    {
                                        int dsmfs_Dstl_Id = Convert.ToInt32(drm["dsmfs_Dstl_Id"].ToString());
                                        string dsmfs_LServer_Field_Name = drm["dsmfs_LServer_Field_Name"].ToString();
                                        string dsmfs_LServer_GetMax_TableName = drm["dsmfs_LServer_GetMax_TableName"].ToString();
                                        string dsmfs_LServer_GetMax_FieldName = drm["dsmfs_LServer_GetMax_FieldName"].ToString();
                                        string dsmfs_LServer_where_condition = drm["dsmfs_LServer_where_condition"].ToString();
                                        string dsmfs_RServer_Field_Name = drm["dsmfs_RServer_Field_Name"].ToString();

                                        // The setting's WHERE template is filled from the parent
                                        // row, which now uses destination column names, so its
                                        // placeholders must name destination columns.
                                        string lstr_where_condition = fieldValue.replace(dsmfs_LServer_where_condition, drParent);

                                        if (!Dstl_IB_Found_MaxValue_Setting_Executed)
                                        {
                                            // Setting the field to itself changes no value but
                                            // locks the matching rows inside lsvr_trans until
                                            // commit or rollback. The read-increment-write below
                                            // therefore runs while those rows are held.
                                            string lstr_sql = "update " + dsmfs_LServer_GetMax_TableName + " set " + dsmfs_LServer_GetMax_FieldName + " = " + dsmfs_LServer_GetMax_FieldName + "  " + lstr_where_condition;
                                            SqlCommand lsvr_cm = new SqlCommand(lstr_sql, lsvr_cnn, lsvr_trans);
                                            lsvr_cm.ExecuteNonQuery();
                                            Dstl_IB_Found_MaxValue_Setting_Executed = true;
                                        }

                                        string lstr_sel_sql = "select " + dsmfs_LServer_GetMax_FieldName + " from " + dsmfs_LServer_GetMax_TableName + lstr_where_condition;
                                        SqlCommand lsvr_cmd = new SqlCommand(lstr_sel_sql, lsvr_cnn, lsvr_trans);
                                        // ExecuteScalar returns the first column of the first row,
                                        // or null when no row matches, in which case numbering
                                        // starts at 1. For example, a stored 41 gives 42 to the
                                        // parent and stores 42 back. A NULL column value yields
                                        // empty text, which Convert.ToInt64 rejects.
                                        object objMaxValue = lsvr_cmd.ExecuteScalar();
                                        long lng_maxValue = 0;
                                        if (objMaxValue != null)
                                        {
                                            lng_maxValue = Convert.ToInt64(objMaxValue.ToString());
                                        }
                                        lng_maxValue++;

                                        // The parent table must have a column named
                                        // dsmfs_LServer_Field_Name, or this assignment throws.
                                        drParent[dsmfs_LServer_Field_Name] = lng_maxValue;
                                        lsvr_cmd.Dispose();

                                        string lstr_up_sql = "update " + dsmfs_LServer_GetMax_TableName + " set " + dsmfs_LServer_GetMax_FieldName + "=" + lng_maxValue + lstr_where_condition;
                                        SqlCommand lsvr_upd_cmd = new SqlCommand(lstr_up_sql, lsvr_cnn, lsvr_trans);
                                        lsvr_upd_cmd.ExecuteNonQuery();
                                        lsvr_upd_cmd.Dispose();

                                        // Child overrides written as "@<field>" receive the same
                                        // generated number. For example, the pair
                                        // "order_no=@order_no" gives every child row order_no 42
                                        // when the parent got 42.
                                        DataRow[] FoundField = dt_Find.Select("FieldValue='@" + dsmfs_LServer_Field_Name + "'");
                                        foreach (DataRow drField in FoundField)
                                        {
                                            drField["FieldValue"] = lng_maxValue;
                                        }
                                    }
                                    #endregion
                                    // The parent table goes first, named after the destination
                                    // table, so the inserts below write the parent before its
                                    // children. The children follow in the order their settings
                                    // were read.
                                    List<DataTable> sync_child_table_Collection = new List<DataTable>();
                                    DataTable dt1 = dt_record_safeColumn.Clone();
                                    dt1.TableName = Dstl_Destination_Tablename;
                                    dt1.ImportRow(drParent);
                                    sync_child_table_Collection.Add(dt1);
                                    for (int ii = 0; ii < lst_sync_child_table.Count; ii++)
                                    {
                                        // Child columns are renamed to destination names with the
                                        // field list at the same index, then every override for
                                        // that table is written into each child row as text.
                                        DataTable child_table = FieldNameReplace.sourceFieldNameConvertToDestinationFieldName(lst_FieldList[ii], lst_sync_child_table[ii]);
                                        DataRow[] FoundField = dt_Find.Select("tablename='" + child_table.TableName + "'");
                                        foreach (DataRow drField in FoundField)
                                        {
                                            foreach (DataRow drRecord in child_table.Rows)
                                            {
                                                drRecord[drField["FieldName"].ToString()] = drField["FieldValue"].ToString();
                                            }
                                        }
                                        sync_child_table_Collection.Add(child_table);
                                    }

                                    // Copy gives BuildInsertSQL and the parameter loop their own
                                    // table. TableName decides the target table, and each row gets
                                    // one "@column" parameter per column to match the placeholders
                                    // BuildInsertSQL wrote.
                                    for (int i = 0; i < sync_child_table_Collection.Count; i++)
                                    {
                                        string lstr_table_name = sync_child_table_Collection[i].TableName;
                                        DataTable lDta = sync_child_table_Collection[i].Copy();
                                        string sql_insert = BuildInsertSQL(lDta);

                                        foreach (DataRow row in lDta.Rows)
                                        {
                                            // The inserts run on the ls_scsb connection in
                                            // lsvr_trans, so they commit or roll back together
                                            // with the max-value updates and the watermark write.
                                            SqlCommand rms_cmd = new SqlCommand(sql_insert, lsvr_cnn, lsvr_trans);
                                            foreach (DataColumn column in lDta.Columns)
                                            {
                                                string columnName = column.ColumnName;
                                                string sqlParam = "@" + columnName;
                                                SqlParameter param = new SqlParameter(sqlParam, row[columnName]);
                                                param.Direction = ParameterDirection.Input;
                                                param.ParameterName = sqlParam;
                                                param.SourceColumn = columnName;
                                                param.SourceVersion = DataRowVersion.Current;
                                                rms_cmd.Parameters.Add(param);
                                            }
                                            rms_cmd.CommandType = CommandType.Text;
                                            // When the table has an identity column the command
                                            // returns scope_identity(), but the value is not kept.
                                            rms_cmd.ExecuteScalar();
                                        }
                                    }

                                }
                                // The watermark is written in the same transaction as the inserts,
                                // so rows and watermark move together.
                                dt_Sync.Rows[0]["Dstl_LastTSValue"] = Timestamp;
                                dt_Sync.Rows[0]["Dstl_Last_DataSync_Date"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                                DataTable dt_sync_change = dt_Sync.GetChanges();
                                if (dt_sync_change != null)
                                {
                                    foreach (DataRow drChange in dt_sync_change.Rows)
                                    {
                                        Dstl_Id = Convert.ToInt32(drChange["Dstl_Id"].ToString());
                                        Dstl_LastTSValue = Convert.ToInt64(drChange["Dstl_LastTSValue"].ToString());
                                        sql = "update DataSync_Table_List set Dstl_LastTSValue=" + Dstl_LastTSValue + ",Dstl_Last_DataSync_Date ='"
                                            + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "' where Dstl_Id=" + Dstl_Id;
                                        SqlCommand lsvr_cm = new SqlCommand(sql, lsvr_cnn, lsvr_trans);
                                        lsvr_cm.ExecuteNonQuery();
                                        lsvr_cm.Dispose();
                                    }
                                    dt_Sync.AcceptChanges();
                                }
                                lsvr_trans.Commit();
                                SQLConnection.Close(lsvr_cnn);
                                rms_trans.Commit();
                                SQLConnection.Close(rms_cn);
                            }
                            catch (Exception ex)
                            {
                                // Rollback is called only when the locking self-update ran, and
                                // only on connections still open. The connections are then closed
                                // and the error reaches the outer catch, which ends the run.
                                if (Dstl_IB_Found_MaxValue_Setting_Executed)
                                {
                                    if (lsvr_cnn.State == ConnectionState.Open) { lsvr_trans.Rollback(); }
                                    if (rms_cn.State == ConnectionState.Open) { rms_trans.Rollback(); }
                                }
                                SQLConnection.Close(lsvr_cnn);
                                SQLConnection.Close(rms_cn);
                                throw ex;
                            }
                            #endregion
                        }
                }
            }
            catch (Exception ex)
            {
                // Every failure ends here: it is logged under executingTableName to rtb_Log and
                // not rethrown, so the caller sees a normal return.
                dataSyncExecuteLog.write(executingTableName, rtb_Log, "", false, ex);
            }
        }
        private static string replacePlaceholder(string text, string placeholder, string escapedValue)
        {
            StringBuilder sb = new StringBuilder();
            bool inLiteral = false;
            int i = 0;
            while (i < text.Length)
            {
                if (string.CompareOrdinal(text, i, placeholder, 0, placeholder.Length) == 0)
                {
                    sb.Append(inLiteral ? escapedValue : "'" + escapedValue + "'");
                    i += placeholder.Length;
                    continue;
                }
                if (text[i] == '\'') inLiteral = !inLiteral;
                sb.Append(text[i]);
                i++;
            }
            return sb.ToString();
        }
        public static string BuildInsertSQL(DataTable table)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("insert into " + table.TableName + " (");
            StringBuilder sbValues = new StringBuilder("values(");
            bool first = true;
            bool isIdentity = false;
            String identityType = null;
            foreach (DataColumn column in table.Columns)
            {
                if (column.AutoIncrement)
                {
                    isIdentity = true;
                    // Only these type names get their own SQL type and any other falls back to
                    // int. When several columns are AutoIncrement, the last one sets the cast
                    // type.
                    switch (column.DataType.Name)
                    {
                        case "Int16":
                            identityType = "smallint"; break;
                        case "SByte":
                            identityType = "tinyint"; break;
                        case "Int64":
                            identityType = "bigint"; break;
                        case "Decimal":
                            identityType = "decimal"; break;
                        default:
                            identityType = "int"; break;
                    }
                    continue;
                }
                if (first) first = false; else { sb.Append(", "); sbValues.Append(", "); }
                sb.Append(column.ColumnName);
                sbValues.Append("@");
                sbValues.Append(column.ColumnName);
            }
            sb.Append(") ");
            sb.Append(sbValues.ToString());
            sb.Append(")");
            if (isIdentity)
            {
                sb.Append("; SELECT CAST(scope_identity() AS ");
                sb.Append(identityType);
                sb.Append(")");
            }
            return sb.ToString();
        }
    }
    static class fieldValue
    {
        public static string replace(string variableString, DataRow dr)
        {
            if (variableString.Trim().Equals(""))
            {
                return "";
            }
            string lovstr = variableString.ToLower();
            
            foreach (DataColumn dc in dr.Table.Columns)
            {
                if (lovstr.Contains("@" + dc.ColumnName.ToLower()))
                {
                    lovstr = replacePlaceholder(lovstr, "@" + dc.ColumnName.ToLower(), dr[dc.ColumnName].ToString().Replace("'", "''"));
                }                
            }
            return " Where " + lovstr;
        }
        /// <summary>
        /// This works the same as inBound.replacePlaceholder: a placeholder outside quotes becomes
        /// a quoted value, and one inside an open literal becomes the bare value.
        /// </summary>
        private static string replacePlaceholder(string text, string placeholder, string escapedValue)
        {
            StringBuilder sb = new StringBuilder();
            bool inLiteral = false;
            int i = 0;
            while (i < text.Length)
            {
                if (string.CompareOrdinal(text, i, placeholder, 0, placeholder.Length) == 0)
                {
                    sb.Append(inLiteral ? escapedValue : "'" + escapedValue + "'");
                    i += placeholder.Length;
                    continue;
                }
                if (text[i] == '\'') inLiteral = !inLiteral;
                sb.Append(text[i]);
                i++;
            }
            return sb.ToString();
        }
    }
}
