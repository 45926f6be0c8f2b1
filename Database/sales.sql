-- Database/sales.sql: the sales tables of the entry grid (ExtGrid, 001) and of the sales classes it shares
-- with DataSync (012) and the web order page (013) (owner: extgrid).

-- The grid columns of each transaction (getTranData; ExtGrid saves widths back into td_column_width).
CREATE TABLE tran_dtl (
    td_id int identity(1,1) primary key,
    td_tran_id int not null,
    td_column_name varchar(100) not null,
    td_column_caption varchar(100) not null default '',
    td_column_order int not null default 0,
    td_column_position int not null default 0,
    td_column_width varchar(10) not null default '100',
    td_column_visible varchar(1) not null default '1',
    td_column_type varchar(20) not null default 'text',   -- text, lov, label, int, decimal, monthyear ...
    td_column_format varchar(20) not null default '',      -- Numeric: bound through DecimalFormat
    td_column_align varchar(10) not null default 'left',
    td_skip_column int not null default 0,
    td_lov_name varchar(100) not null default '',
    td_validate_function varchar(100) not null default '',
    td_warning_msg varchar(200) not null default '',
    td_max_value varchar(20) not null default '',
    td_decimal_place int not null default 2
)
GO
CREATE PROCEDURE getTranData @tranid int
AS
SELECT td_column_name, td_column_caption AS langstring, td_column_order, td_column_position, td_column_width,
       td_column_visible, td_column_type, td_column_format, td_column_align, td_skip_column, td_lov_name,
       td_validate_function, td_warning_msg, td_max_value, td_decimal_place
FROM tran_dtl WHERE td_tran_id = @tranid ORDER BY td_column_order
GO

-- Tax codes: the rate of a line's TaxCode (SaveData), zero-rate and CST codes (ExtGrid).
CREATE TABLE tax_master (
    tax_code int not null primary key,
    tax_description varchar(100) not null default '',
    tax_type int not null default 3,            -- 2 CST, 3 GST
    tax_taxfor varchar(1) not null default 'S', -- S sales, P purchase
    tax_vat decimal(18,2) not null default 0,
    tax_CGST decimal(18,2) not null default 0,
    tax_cess decimal(18,2) not null default 0
)
GO

-- Offers of a product batch: two slabs of qty, free qty and discount % (SaveData.SaveOffer).
CREATE TABLE offer_master (
    off_id int identity(1,1) primary key,
    off_companyid int not null default 0,
    off_prodcode int not null,
    off_batchid int not null default 0,
    off_offer1qty decimal(18,2) not null default 0,
    off_offer1fqty decimal(18,2) not null default 0,
    off_offer1dis decimal(18,2) not null default 0,
    off_offer2qty decimal(18,2) not null default 0,
    off_offer2fqty decimal(18,2) not null default 0,
    off_offer2dis decimal(18,2) not null default 0
)
GO

-- Sales orders (transaction 13): SaveData.SaveTransaction writes them; soh_billmode 1 once billed.
CREATE TABLE salesorder_header (
    soh_seqno bigint identity(1,1) primary key,
    soh_billno int not null,
    soh_billdate varchar(10) not null default '',
    soh_customercode int not null default 0,
    soh_companyid int not null default 0,
    soh_tranyear varchar(20) not null default '',
    soh_billmode int not null default 0,
    soh_remarks varchar(500) not null default '',
    soh_drname varchar(100) not null default '',
    soh_weborderno varchar(50) not null default '',
    soh_webapiid int not null default 0,
    soh_weborderdate varchar(20) not null default '',
    soh_netamount decimal(18,2) not null default 0,
    soh_discountamount decimal(18,2) not null default 0
)
GO
CREATE TABLE salesorder_detail (
    sod_id int identity(1,1) primary key,
    sod_seqno bigint not null,
    sod_billno int not null,
    sod_sno int not null,
    sod_product_code int not null,
    sod_batchcode int not null default 0,
    sod_qty decimal(18,3) not null default 0,
    sod_free decimal(18,3) not null default 0,
    sod_dueqty decimal(18,3) not null default 0,
    sod_rate decimal(18,4) not null default 0,
    sod_mrp decimal(18,4) not null default 0,
    sod_baseunit int not null default 1,
    sod_taxcode int not null default 0,
    sod_taxamount decimal(18,2) not null default 0,
    sod_amount decimal(18,2) not null default 0,
    sod_companyid int not null default 0,
    sod_tranyear varchar(20) not null default ''
)
GO
