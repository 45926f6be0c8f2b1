-- Web portal (CalleriaWeb): the tables, procedures and functions its pages read and write.
-- Portal A: login users (rep_master + designation_master, usp_web_report_user), the report engine
-- (web_report_*: menus, users' menu rights, report headers with their query, columns, links,
-- column groups, grid styles) and screen captions. company_master and configuration are in core.sql.

use calleria
go

create table designation_master (
    dsm_id int not null primary key,
    dsm_name varchar(100) not null
)
go
create table rep_master (
    rep_code int not null primary key,
    rep_name varchar(100) not null,
    rep_designation int not null default 0,
    rep_username varchar(50) null,
    rep_password varchar(50) null,
    rep_web_active bit not null default 0,          -- web report login allowed
    rep_companys varchar(200) not null default ''   -- companies the user may see
)
go
create procedure usp_web_report_user
as
select rep.rep_code as code, rep.rep_name as name, rep.rep_username as username, rep.rep_password as password,
       rep.rep_web_active as active, rep.rep_companys as companys, rep.rep_designation as designationid,
       dsm.dsm_name as designation
from rep_master as rep
inner join designation_master as dsm on dsm.dsm_id = rep.rep_designation
where rep.rep_username is not null
go
create procedure usp_web_designation_master
as
select dsm_id as DSM_ID, dsm_name as DSM_Name from designation_master order by dsm_name
go
create table web_screen_caption (
    wsc_id int not null primary key,
    wsc_caption varchar(200) not null
)
go
if not exists (select 1 from web_screen_caption where wsc_id = 1)
    insert into web_screen_caption (wsc_id, wsc_caption) values (1, 'Calleria Web Reports')
go
create table web_report_header (
    wrh_id int not null primary key,
    wrh_name varchar(200) not null,
    wrh_query varchar(max) not null default '',     -- its @names take the screen variables
    wrh_group_field varchar(100) not null default '',
    wrh_show_total bit not null default 0,
    wrh_grid_width_precentage int not null default 100,
    wrh_page varchar(200) not null default ''       -- the page a menu opens it in
)
go
create table web_report_detail (
    wrd_id int not null primary key,
    wrd_wrh_id int not null,
    wrd_field_name varchar(100) not null,
    wrd_caption varchar(100) not null,
    wrd_field_datatype varchar(20) not null default 'string',  -- string, double, date
    wrd_display_order int not null,
    wrd_visible bit not null default 1,
    wrd_hide_empty_zero bit not null default 0,
    wrd_currency_symbol bit not null default 0,
    wrd_use_roundoff bit not null default 0,
    wrd_roundoff_decimal int not null default 2,
    unique (wrd_wrh_id, wrd_display_order)
)
go
create table web_link_report (
    wlr_id int not null primary key,
    wlr_wrh_id int not null,
    wlr_wrd_id int not null,                        -- the column that links
    wlr_link_wrh_id int not null                    -- the report it opens
)
go
create table web_column_group_header (
    wcgh_id int not null primary key,
    wcgh_wrh_id int not null,
    wcgh_caption varchar(100) not null,
    wcgh_order int not null,
    wcgh_column_span_count int not null
)
go
create table web_report_menus (
    wrm_id int not null primary key,
    wrm_name varchar(100) not null,
    wrm_isdivider bit not null default 0,
    wrm_parent_id int not null default 0,
    wrm_screen_id int not null default 0,           -- web_report_header.wrh_id
    wrm_order int not null default 0,
    wrm_visible bit not null default 1,
    wrm_isdashboard bit not null default 0,
    wrm_isdashboard_caption varchar(100) not null default '',
    wrm_dashboard_order int not null default 0
)
go
create table web_report_user_menu (
    wrum_id int identity(1,1) not null primary key,
    wrum_user_id int not null,
    wrum_menu_id int not null,
    wrum_user_designation_id int not null default 0,
    wrum_createddate datetime null
)
go
create table web_grid_properties_setting (
    wgps_id int identity(1,1) not null primary key,
    wgps_wrh_id int not null,
    wgps_child_id int not null,                     -- wrd_id, or wcgh_id for CGH
    wgps_type varchar(10) not null,                 -- CGH, CH, GRP, GRPT, RPT, RW
    wgps_font_name varchar(50) not null default 'Arial',
    wgps_font_bold bit not null default 0,
    wgps_font_italic bit not null default 0,
    wgps_font_size varchar(20) not null default 'small',
    wgps_fore_color varchar(20) not null default '',
    wgps_back_color varchar(20) not null default '',
    wgps_createddate datetime null
)
go
-- The style rows of one report for one style type: its column groups for CGH, else its columns.
create function ufn_web_report_grid_properties(@type varchar(10), @reportid int)
returns table
as
return (
    select wrd.wrd_id as id, wrd.wrd_wrh_id as reportid, wrd.wrd_caption as reportcaption,
           isnull(wgps.wgps_id, 0) as wgps_id, isnull(wgps.wgps_font_bold, 0) as bold, isnull(wgps.wgps_font_italic, 0) as italic,
           isnull(wgps.wgps_fore_color, '') as fontcolor, isnull(wgps.wgps_back_color, '') as backcolor
    from web_report_detail as wrd
    left join web_grid_properties_setting as wgps on wgps.wgps_wrh_id = wrd.wrd_wrh_id and wgps.wgps_child_id = wrd.wrd_id and wgps.wgps_type = @type
    where wrd.wrd_wrh_id = @reportid and @type <> 'CGH'
    union all
    select wcgh.wcgh_id, wcgh.wcgh_wrh_id, wcgh.wcgh_caption,
           isnull(wgps.wgps_id, 0), isnull(wgps.wgps_font_bold, 0), isnull(wgps.wgps_font_italic, 0),
           isnull(wgps.wgps_fore_color, ''), isnull(wgps.wgps_back_color, '')
    from web_column_group_header as wcgh
    left join web_grid_properties_setting as wgps on wgps.wgps_wrh_id = wcgh.wcgh_wrh_id and wgps.wgps_child_id = wcgh.wcgh_id and wgps.wgps_type = @type
    where wcgh.wcgh_wrh_id = @reportid and @type = 'CGH'
)
go
-- Portal B (web orders): customers, products and the views its pages list orders, invoices and
-- outstanding bills from; sales orders themselves are salesorder_header/_detail (sales.sql).
create table Customer_Master (
    cus_code int not null primary key,
    Cus_Name varchar(100) not null,
    Cus_Address varchar(300) not null default '',
    Cus_Place varchar(100) not null default '',
    Cus_Mobile varchar(30) not null default '',
    Cus_CrLimit decimal(18,2) not null default 0,
    Cus_CrDays int not null default 0,
    Cus_DueDays int not null default 0,
    Cus_outstand_amount decimal(18,2) not null default 0,
    Cus_outstand_bill_count int not null default 0,
    Cus_repcode int not null default 0,
    cus_activemode bit not null default 1,
    cus_web_password varchar(50) null,              -- web-order login
    Cus_Grade int not null default 0,               -- ExtGrid: rate from grade (GetGradeRate)
    cus_IncreaseRatePerc decimal(18,2) not null default 0
)
go
create table Product_Master (
    Prod_Code int not null primary key,
    Prod_Name varchar(200) not null,
    prod_mfrshortname varchar(50) not null default '',
    Prod_CompanyID int not null default 1,
    Prod_BaseUnit int not null default 1,
    Prod_Recent_SalTax int not null default 0,
    Prod_Tax_vat decimal(18,2) not null default 0,
    prod_recent_salrate decimal(18,4) not null default 0,
    prod_recent_mrp decimal(18,4) not null default 0,
    prod_offer varchar(100) not null default '',
    Prod_totalstock decimal(18,3) not null default 0,
    -- ExtGrid's product entry (getProductData) and rate rules; stock is the sum of its batch_master rows
    prod_mfrcode int not null default 0,
    prod_catcode int not null default 0,
    Prod_GodownId int not null default 0,
    Prod_HSNCode int not null default 0,            -- vatcommodity_master.VCM_ID
    prod_bcs_id int not null default 0,             -- barcode_setting
    Prod_recent_PurTax int not null default 0,
    PROD_Recent_purrate decimal(18,4) not null default 0,
    Prod_Recent_CostRate decimal(18,4) not null default 0,
    Prod_Recent_PTR decimal(18,4) not null default 0,
    Prod_recent_PTS decimal(18,4) not null default 0,
    Prod_SalesDisc decimal(18,2) not null default 0,
    prod_IncreaseRatePerc decimal(18,2) not null default 0,
    prod_pack varchar(50) not null default '',
    prod_boxpack varchar(50) not null default '',
    Prod_BoxUnit int not null default 1,
    Prod_Caseunit int not null default 0,
    Prod_UOM varchar(20) not null default '',
    Prod_WeightPerUnit decimal(18,3) not null default 0,
    Prod_EANCODE varchar(50) not null default '',
    prod_rackno varchar(50) not null default '',
    prod_drugname varchar(200) not null default '',
    Prod_MinBillQty decimal(18,3) not null default 0,
    Prod_MaxBillQty decimal(18,3) not null default 0,
    Prod_Scheduled int not null default 0,
    Prod_MustMRP int not null default 0,
    Prod_MustExpiry int not null default 0,
    Prod_AllowPurDisc int not null default 1,
    prod_allowanydisc bit not null default 0,
    Prod_IsFssai bit not null default 0,
    Prod_Dpco int not null default 0,
    Prod_Serial int not null default 0,
    Prod_Weighingscales int not null default 0,
    Prod_BulkStkAff int not null default 0,
    Prod_BulkItemCode int not null default 0,
    Prdd_Type int not null default 0,               -- 2: matrix product
    Prdd_MatrixCode int not null default 0,
    Prdd_Isassemble int not null default 0,         -- 1: a kit (product_kit)
    Prdd_NewItem int not null default 0,
    Prdd_AllowRateEdit bit not null default 1,
    Prdd_Retail_Margin decimal(18,2) not null default 0,
    Prdd_WholeSale_Margin decimal(18,2) not null default 0
)
go
create table FinancialYear_details (
    fyd_tranyear varchar(20) not null,
    fyd_companyid int not null default 1,
    fyd_enddate datetime null,
    fyd_isdefault bit not null default 0
)
go
create table sales_invoice_web (
    siw_seqno int identity(1,1) not null primary key,
    siw_companyid int not null,
    siw_cust_code int not null,
    siw_billno int not null,
    siw_ordertype varchar(20) not null default '',
    siw_billdate datetime not null,
    siw_billamount decimal(18,2) not null default 0,
    siw_xml varchar(max) not null default ''       -- the invoice lines as a DataSet XML
)
go
create table outstanding_detail (
    osd_seqno int identity(1,1) not null primary key,
    osd_cus_code int not null,
    osd_companyid int not null default 1,
    osd_billno int not null,
    osd_billdate datetime not null,
    osd_billamount decimal(18,2) not null default 0,
    osd_balance decimal(18,2) not null default 0
)
go
create view webOrderStatus as
select soh.soh_seqno, soh.soh_billno, soh.soh_billdate, convert(date, soh.soh_billdate, 103) as flt_soh_billdate,
       soh.soh_customercode, soh.soh_companyid, soh.soh_tranyear, soh.soh_billmode, soh.soh_netamount as amount,
       case when soh.soh_billmode = 1 then 'Unsaved' else 'Saved' end as orderstatus,
       isnull(cmp.cmp_name, '') as cmp_name, soh.soh_drname
from salesorder_header as soh
left join company_master as cmp on cmp.cmp_id = soh.soh_companyid
go
create view QryGetWebProduct as
select Prod_Code as prod_code, Prod_Name as prod_name, prod_recent_salrate as Prod_Recent_SalRate, prod_recent_mrp,
       Prod_totalstock as qty, prod_mfrshortname, prod_offer as Offer, Prod_Tax_vat as tax, Prod_CompanyID
from Product_Master
go
create view uvw_Sales_Invoice_Detail as
select siw.siw_seqno as sid_seqno, isnull(cmp.cmp_name, '') as cmp_name, siw.siw_billno as sid_billno, siw.siw_ordertype as sid_ordertype,
       convert(varchar(10), siw.siw_billdate, 103) as sid_billdate, convert(date, siw.siw_billdate) as flt_sid_billdate,
       siw.siw_billamount as sid_billamount, siw.siw_xml as sid_xml, siw.siw_cust_code as sid_cust_code
from sales_invoice_web as siw
left join company_master as cmp on cmp.cmp_id = siw.siw_companyid
go
create view uvw_outstanding_detail as
select osd.osd_seqno as rowno, osd.osd_seqno, osd.osd_cus_code, isnull(cmp.cmp_name, '') as cmp_name, osd.osd_billno,
       convert(varchar(10), osd.osd_billdate, 103) as osd_billdate, osd.osd_billamount, osd.osd_balance
from outstanding_detail as osd
left join company_master as cmp on cmp.cmp_id = osd.osd_companyid
go
