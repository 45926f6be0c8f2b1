-- Desktop tools (004 Shortcut, 007 BackupNotify): tables beyond core.sql.
USE calleria
go

-- BackupNotify popup styles per tag (IISBACKUP, APPEXIT): row order 1 styles the title, the others
-- the message; nms_fontstyle "name,size[,Bold|Italic|Underline|Strikeout]", colours "r,g,b";
-- nms_interval is the popup interval in ms (first row).
create table notify_message_setting (
    nms_id int identity(1,1) primary key,
    nms_tag varchar(20),
    nms_row_order int,
    nms_fontstyle varchar(100),
    nms_fontcolor varchar(20),
    nms_backcolor varchar(20),
    nms_interval int not null default 0
)
go

-- Systems that receive the server's backup (SQLDB.RegisterBackupDatabaseSystem) and the result of
-- their last download (BackupNotify).
create table database_backup_system_registry (
    dbsr_system_id varchar(100) primary key,
    dbsr_system_name varchar(100),
    dbsr_backup_download_ts datetime,
    dbsr_backup_download_location varchar(max),
    dbsr_backup_download_log varchar(max),
    dbsc_backup_notify_dnd bit not null default 0
)
go

-- The product's database in the backup list, so a manual backup has something to back up.
IF NOT EXISTS (SELECT 1 FROM backup_setting_database_name_list WHERE bsdnl_dbname='calleria') INSERT INTO backup_setting_database_name_list (bsdnl_dbname) VALUES ('calleria')
go
