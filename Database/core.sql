-- Database/core.sql: the product's databases and the tables the shared core, Shortcut, BackupNotify and
-- melteLor read (owner: sql).
--
-- HOW Database/*.sql IS LOADED (stubs/SqlServer/server.py --schema Database; tests: Support/SqlStandIn.cs):
--  * core.sql runs first, then every other Database/*.sql in name order, at each start of the stand-in.
--  * Each file starts in database calleria (the product's database, Config.ini SqlDatabaseName); write
--    `USE calleriawo` + GO for objects of the remote web-order database DataSync syncs with.
--  * A line holding only GO ends a batch. CREATE PROCEDURE / FUNCTION / VIEW must be alone in its batch.
--  * Loading is repeatable: a table or database that exists is kept, procedures/functions/views are
--    replaced. Guard settings rows: IF NOT EXISTS (SELECT 1 FROM t WHERE ...) INSERT INTO t ...
--  * Supported: CREATE TABLE (int/bigint/smallint/tinyint/bit/decimal/numeric/money/float/datetime/date/
--    char/varchar/nvarchar(n|max)/text/varbinary/image/timestamp|rowversion, IDENTITY, NOT NULL, DEFAULT,
--    PRIMARY KEY, UNIQUE; no foreign keys/checks enforced), CREATE INDEX, CREATE VIEW (one database),
--    CREATE PROCEDURE with @params (defaults, OUTPUT), bodies of DECLARE/SET/SELECT @v=/IF/ELSE/WHILE/
--    BEGIN..END/INSERT/UPDATE/DELETE/SELECT/EXEC/RETURN/RAISERROR;
--    CREATE FUNCTION scalar (RETURNS type AS BEGIN ... RETURN expr END) and inline table functions
--    (RETURNS TABLE AS RETURN (SELECT ...)). No TRY/CATCH, table variables, temp tables, cursors or triggers.
--  * Expressions: TOP, getdate(), convert/cast, dateadd/datediff/datepart/datename, isnull, len, left/right,
--    charindex, string +, N'..', [names], with(nolock), ROW_NUMBER() OVER, scope_identity(), db.dbo.x.
--  * No sample data: only rows a job needs to start.

CREATE DATABASE calleria
GO
CREATE DATABASE calleriawo
GO
USE calleria
GO

-- licence state (Calleria.Activation; no rows: licence data stays out of seeds)
CREATE TABLE registration_master (
    rm_regstatus varchar(50),
    rm_data nvarchar(max),
    rm_customerid bigint,
    rm_version decimal(18,2),
    rm_vertical_id int
)

-- 002 ServicePack queues data for the CRM server; Activation posts it
CREATE TABLE post_to_crm_server (
    ptcs_id int identity(1,1) primary key,
    ptcs_satus varchar(5),
    ptcs_files varbinary(max),
    ptcs_data varchar(max)
)

-- one row per system; databaseConSetting, TakeManualBackup, melteLor
CREATE TABLE backup_setting (
    bs_id int identity(1,1) primary key,
    bs_system varchar(100),
    bs_system_id varchar(100),
    bs_isserver bit not null default 0,
    bs_system_wise_backup_interval decimal(18,2) not null default 0,
    bs_backup_location varchar(500),
    bs_autobackup_location varchar(500),
    bs_manual_backup_default_location varchar(500)
)

-- the databases the backups take (databaseConSetting.getDatabaseList)
CREATE TABLE backup_setting_database_name_list (
    bsdnl_id int identity(1,1) primary key,
    bsdnl_dbname varchar(100) not null
)

CREATE TABLE backup_exclude_system (
    bes_id int identity(1,1) primary key,
    bes_system_name varchar(100) not null
)

-- installed systems (server and clients)
CREATE TABLE node_master (
    nm_id int identity(1,1) primary key,
    nm_name varchar(100),
    nm_system_name varchar(100),
    nm_secureid varchar(100),
    nm_old_secureid varchar(100),
    nm_crm_register int not null default 0,
    nm_installedby_code varchar(50),
    nm_isserver int not null default 0
)

-- SMTP settings (sendSMS_Mail compares mail_Enablessl with "1": int, not bit)
CREATE TABLE mailconfig (
    mail_id int identity(1,1) primary key,
    mail_serverid varchar(100),
    mail_smtp varchar(100),
    mail_port int,
    mail_Enablessl int not null default 0,
    mail_fromemail varchar(100),
    mail_password varchar(100),
    mail_default int not null default 0
)

CREATE TABLE alert_send_log (
    asl_id int identity(1,1) primary key,
    asl_ash_id int,
    asl_log_type varchar(50),
    asl_sender varchar(max),
    asl_valid_mobile_email varchar(max),
    asl_invalid_mobile_email varchar(max),
    asl_dnd_mobile_email varchar(max),
    asl_email_subject varchar(max),
    asl_mobile_email_content varchar(max),
    asl_status varchar(50),
    asl_status_log varchar(max),
    asl_sms_mail_config_id int,
    asl_request_system varchar(100),
    asl_script_argument_value varchar(max),
    asl_created datetime default getdate()
)

-- GlobalVariables.GetConfiguration / GetCompanyInfo
CREATE TABLE configuration (
    conf_id int identity(1,1) primary key,
    conf_role_id int not null,
    conf_name varchar(100) not null,
    conf_value varchar(max)
)

CREATE TABLE company_master (
    cmp_id int not null primary key,
    cmp_name varchar(200),
    cmp_shortname varchar(50),
    cmp_type varchar(50)
)

-- WebOrder_Server_Setting (where DataSync and SQLConnection.getWOServerConnection find the web-order
-- database) is created in Database/datasync.sql.
