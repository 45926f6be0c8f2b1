-- Tables of the ObsaRen web service and the melteLor service beyond core.sql (database calleria).
USE calleria
GO

-- ObsaRen: the backups the server's web service takes, served under its backupdb URL.
create table server_backup_data (
    sbd_id int identity(1,1) primary key,
    sbd_system_name varchar(100) not null,
    sbd_database_name varchar(128) not null,
    sbd_file_name varchar(260) null,
    sbd_file_size bigint null,
    sbd_status varchar(20) not null,          -- Running, Completed
    sbd_backup_ts datetime not null
)
go

-- melteLor: the auto-backup slots AutoBackupProcess checks (time "HH:mm", once a day each).
create table autobackup_schedule (
    abs_id int identity(1,1) primary key,
    abs_time varchar(5) not null,
    abs_incremental bit not null default 0,
    abs_active bit not null default 1
)
go

-- sendSMS_Mail: the SMS gateways, their request arguments and the global do-not-disturb list.
create table alert_sms_api (
    asa_id int identity(1,1) primary key,
    asa_name varchar(100) not null,
    asa_URL varchar(500) not null,
    asa_unicode_support bit not null default 0,
    asa_msg_uicode_to_hexa bit not null default 0,
    asa_webclient_method varchar(10) not null default 'DS',
    asa_unicode_add_represent_text bit not null default 0,
    asa_convert_urlencode bit not null default 0,
    asa_responce_sucess_status varchar(200) not null default '',
    asa_signature varchar(200) not null default ''
)
go

create table alert_sms_api_argument_setting (
    asaas_id int identity(1,1) primary key,
    asaas_asa_id int not null,
    asaas_api_caption varchar(100) not null default '',
    asaas_api_key varchar(100) not null,
    asaas_api_key_value varchar(500) not null default '',
    asaas_api_ignore_unicode_message bit not null default 0,
    asaas_is_unicode_key bit not null default 0
)
go

create table alert_dnd_number_list (
    adnl_id int identity(1,1) primary key,
    adnl_number varchar(20) not null
)
go
