-- Database/datasync.sql: the settings tables of the DataSync service (012, owner: datasync) in the product's
-- database calleria: the table sync with the remote web-order database (DataSync_*, WebOrder_Server_Setting)
-- and the third-party API sync (api_3Party_*). The tables a sync copies are the ones configured in
-- DataSync_Table_List; the remote web-order database (calleriawo, created in core.sql) holds their copies.

-- the remote web-order database (SQLConnection.getWOServerConnection); intervals as text: '5 Minute', '30 Seconds'
CREATE TABLE WebOrder_Server_Setting (
    woss_id int identity(1,1) primary key,
    woss_local bit not null default 0,
    woss_name varchar(100),
    woss_server varchar(100),
    woss_instance varchar(100),
    woss_port int not null default 0,
    woss_user varchar(100),
    woss_password varchar(100),
    woss_databasename varchar(100),
    woss_datasync_ob_interval varchar(50) not null default '5 Minute',
    woss_datasync_ib_interval varchar(50) not null default '5 Minute',
    woss_ob_reccount int not null default 0,
    woss_active bit not null default 0
)

-- one row per synced table; Dstl_SyncBound 'in'/'out', Dstl_Server_Type 'All'/'WO', dstl_source_sql_type T/V/F
CREATE TABLE DataSync_Table_List (
    Dstl_Id int identity(1,1) primary key,
    Dstl_Description varchar(200) not null default '',
    Dstl_SyncBound varchar(10) not null,
    Dstl_Server_Type varchar(10) not null default 'WO',
    Dstl_Order int not null default 0,
    Dstl_Active bit not null default 1,
    Dstl_Destination_Tablename varchar(200) not null default '',
    Dstl_Source_Query_ViewName varchar(500) not null default '',
    dstl_source_sql_type varchar(1) not null default 'T',
    dstl_source_query_view_where varchar(max) not null default '',
    Dstl_Both_Timestamp_Fieldname varchar(100) not null default '',
    Dstl_Both_UniqueValue_Fieldname varchar(200) not null default '',
    Dstl_LastTSValue bigint,
    Dstl_Last_DataSync_Date datetime,
    Dstl_AfterSync_RowDelete_RemoteServer varchar(10) not null default '',
    Dstl_Sync_NewRecords_Only bit not null default 0,
    Dstl_Sync_DeleteAndInsert bit not null default 0,
    Dstl_Sync_RecordDelete_Only bit not null default 0,
    Dstl_IB_Found_MaxValue_Setting bit not null default 0,
    Dstl_IB_Found_Child_Table bit not null default 0,
    dstl_duplicate_key_validation varchar(max) not null default ''
)

-- the fields of a synced table (Dsfl_table_prefix 'dstl') or of a child table (prefix 'dsctl', Dsfl_dstl_id = dsctl_id)
CREATE TABLE DataSync_Field_List (
    Dsfl_id int identity(1,1) primary key,
    Dsfl_dstl_id int not null,
    Dsfl_table_prefix varchar(10) not null default 'dstl',
    Dsfl_source_fieldname varchar(500) not null,
    Dsfl_destination_fieldname varchar(200) not null,
    Dsfl_newrecord_reset bit not null default 0,
    Dsfl_newrecord_defaultvalue varchar(200) not null default '',
    dsfl_generate_xml bit not null default 0,
    Dsfl_generate_binary bit not null default 0,
    Dsfl_generate_binary_type varchar(20) not null default '',
    dsfl_execute_script varchar(max) not null default ''
)

-- in-bound: child rows fetched with each remote record (where condition with @field of the record)
CREATE TABLE DataSync_Chiled_Table_List (
    dsctl_id int identity(1,1) primary key,
    dsctl_dstl_id int not null,
    dsctl_table_name varchar(200) not null,
    dsctl_where_condition varchar(max) not null default '',
    dsctl_update_field_list varchar(max) not null default '',
    dsctl_Active bit not null default 1
)

-- in-bound: local counters giving the key of a new record
CREATE TABLE DataSync_MaxValue_Field_Setting (
    dsmfs_id int identity(1,1) primary key,
    dsmfs_Dstl_Id int not null,
    dsmfs_LServer_Field_Name varchar(100) not null,
    dsmfs_LServer_GetMax_TableName varchar(200) not null,
    dsmfs_LServer_GetMax_FieldName varchar(100) not null,
    dsmfs_LServer_where_condition varchar(max) not null default '',
    dsmfs_RServer_Field_Name varchar(100) not null default ''
)

-- third-party API sync: request interval ('2 Minute'), APIs, their request heads (post / get / Register)
CREATE TABLE api_3Party_interval_setting (
    a3is_id int identity(1,1) primary key,
    a3is_request_interval varchar(50) not null
)

CREATE TABLE api_3Party_setting (
    a3s_id int identity(1,1) primary key,
    a3s_name varchar(100) not null,
    a3s_active bit not null default 1,
    a3s_verticalid int not null default 0,
    a3s_isfile_save bit not null default 0,
    a3s_inbound_path varchar(500) not null default '',
    a3s_outbound_path varchar(500) not null default '',
    a3s_outbound_periodically_path varchar(500) not null default '',
    a3s_max_record_count_to_post int not null default 0,
    a3s_dorrezo_skew varchar(max) not null default '',
    a3s_remove_spl_char_in_data varchar(100) not null default ''
)

CREATE TABLE api_3Party_setting_properties_head (
    a3sph_id int identity(1,1) primary key,
    a3sph_a3s_id int not null,
    a3sph_caption varchar(100) not null default '',
    a3sph_description varchar(500) not null default '',
    a3sph_url varchar(500) not null default '',
    a3sph_periodically_url varchar(500) not null default '',
    a3sph_process_type varchar(20) not null,
    a3sph_content_type varchar(20) not null default 'json',
    a3sph_active bit not null default 1,
    a3sph_visible_in_ui_screen bit not null default 0,
    a3sph_every_request_reregister bit not null default 0,
    a3sph_success_response_data varchar(500) not null default '',
    a3sph_source_viewname varchar(200) not null default '',
    a3sph_source_sql_type varchar(1) not null default 'T',
    a3sph_source_where_condition varchar(max) not null default '',
    a3sph_source_timestamp_fieldname varchar(100) not null default '',
    a3sph_last_timestamp_value bigint not null default 0,
    a3sph_save_process bit not null default 0,
    a3sph_save_process_name varchar(100) not null default '',
    a3sph_save_responce_data_unique_keyname varchar(100) not null default '',
    a3sph_getdata_after_tag_name varchar(200) not null default '',
    a3sph_request_rowbyrow bit not null default 0,
    a3sph_periodically_full_process bit not null default 0,
    a3sph_request_with_post_data bit not null default 0,
    a3sph_unique_fieldname varchar(100) not null default '',
    a3sph_bsp_unique_fieldvalue varchar(100) not null default '',
    a3sph_whole_data_tag_name varchar(100) not null default ''
)

-- post: the JSON keys of the rows (a field of the source view or an SQL expression), grouped by tag
CREATE TABLE api_3Party_setting_properties_list (
    a3spl_id int identity(1,1) primary key,
    a3spl_a3s_id int not null,
    a3spl_a3sph_id int not null,
    a3spl_caption varchar(100) not null default '',
    a3spl_keyname varchar(100) not null,
    a3spl_source_fieldname_inview varchar(200) not null default '',
    a3spl_value varchar(500) not null default '',
    a3spl_default_or_sqlcmd varchar(max) not null default '',
    a3spl_readonly bit not null default 0,
    a3spl_group_tag varchar(100) not null default '',
    a3spl_group_order int not null default 0
)

CREATE TABLE api_3Party_request_data_with_field_mapping (
    a3rdwfm_id int identity(1,1) primary key,
    a3rdwfm_a3s_id int not null,
    a3rdwfm_a3sph_id int not null,
    a3rdwfm_caption varchar(100) not null default '',
    a3rdwfm_keyname varchar(100) not null,
    a3rdwfm_value varchar(500) not null default '',
    a3rdwfm_active bit not null default 1
)

CREATE TABLE api_3Party_request_with_post_data (
    a3rwpd_id int identity(1,1) primary key,
    a3rwpd_a3s_id int not null,
    a3rwpd_a3sph_id int not null,
    a3rwpd_caption varchar(100) not null default '',
    a3rwpd_keyname varchar(100) not null,
    a3rwpd_keyvalue varchar(500) not null default ''
)

CREATE TABLE api_3Party_url_argument_setting (
    a3uas_id int identity(1,1) primary key,
    a3uas_a3s_id int not null,
    a3uas_a3sph_id int not null,
    a3uas_caption varchar(100) not null default '',
    a3uas_argument_name varchar(100) not null,
    a3uas_argument_value varchar(500) not null default '',
    a3uas_reregister_keyname varchar(100) not null default '',
    a3uas_readonly bit not null default 0,
    a3uas_active bit not null default 1
)

CREATE TABLE api_3Party_url_with_value_setting (
    a3uwvs_id int identity(1,1) primary key,
    a3uwvs_a3s_id int not null,
    a3uwvs_a3sph_id int not null,
    a3uwvs_caption varchar(100) not null default '',
    a3uwvs_value varchar(500) not null,
    a3uwvs_order int not null default 0,
    a3uwvs_active bit not null default 1
)

CREATE TABLE api_3Party_url_request_header_setting (
    a3urhs_id int identity(1,1) primary key,
    a3urhs_a3s_id int not null,
    a3urhs_a3sph_id int not null,
    a3urhs_key varchar(100) not null,
    a3urhs_join_value varchar(100) not null default '',
    a3urhs_value varchar(max) not null default '',
    a3urhs_order int not null default 0,
    a3urhs_readonly bit not null default 0,
    a3urhs_active bit not null default 1
)

-- get: where the reply's values go (group tag = JSON array, save process tag = SalesOrderHdr/SalesOrderDtl/...)
CREATE TABLE api_3Party_save_process_field_list (
    a3spfl_id int identity(1,1) primary key,
    a3spfl_a3s_id int not null,
    a3spfl_a3sph_id int not null,
    a3spfl_field_name varchar(100) not null,
    a3spfl_data_type varchar(20) not null default 'string',
    a3spfl_get_queryresult_value varchar(max) not null default '',
    a3spfl_responce_data_details_group_tag varchar(100) not null default '',
    a3spfl_responce_data_keyname varchar(100) not null default '',
    a3spfl_ifvalue_isempty_defaultvalue varchar(200) not null default '',
    a3spfl_group_tag_order int not null default 0,
    a3spfl_save_process_tag varchar(100) not null default '',
    a3spfl_createdate datetime default getdate()
)

CREATE TABLE api_3Party_clone_table_config (
    a3ctc_id int identity(1,1) primary key,
    a3ctc_a3s_id int not null,
    a3ctc_a3sph_id int not null,
    a3ctc_parent_array_tag_name varchar(100) not null,
    a3ctc_child_save_process_tag varchar(100) not null,
    a3ctc_child_array_tag_name varchar(100) not null
)

-- periodic full posts: W (a weekday name) or M (day numbers / 'Last Day'), and when each head last ran
CREATE TABLE api_3Party_periodically_setting (
    a3ps_id int identity(1,1) primary key,
    a3ps_a3s_id int not null,
    a3ps_process_type varchar(1) not null,
    a3ps_process_schedule varchar(200) not null default '',
    a3ps_active bit not null default 1,
    a3ps_createdate datetime default getdate()
)

CREATE TABLE api_3Party_periodically_process_datetime (
    a3ppd_id int identity(1,1) primary key,
    a3ppd_a3s_id int not null,
    a3ppd_a3sph_id int not null,
    a3ppd_last_process_date datetime
)
GO
