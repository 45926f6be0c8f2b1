-- Sample service pack script, run against the calleria database.
create table service_pack_sample (
    sps_id int identity(1,1) primary key,
    sps_version varchar(20) not null
)
GO
insert into service_pack_sample (sps_version) values ('3050')
GO
