-- Tables of the ServicePack program (002) beyond core.sql (database calleria).

-- AutoServicePack.Upload: the service pack archive the server keeps for its clients (one row,
-- emptied before each insert); Installation mode downloads it into the client's autopatch folder.
create table auto_service_pack_files (
    aspf_version float not null,
    aspf_files varbinary(max) not null
);

-- ObsaRen.HQCommon / HQRequest: the server's place in an HQ-outlet chain ('HQ' head office server,
-- 'OS' outlet server; no row for a stand-alone server). An outlet keeps the connection string of
-- its HQ server's database, whose registration_master.rm_version is the HQ version.
create table hq_server_registry (
    hsr_registry_type varchar(5) not null,
    hsr_hq_connection varchar(500) null
);
