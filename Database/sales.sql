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

-- ExtGrid's masters and the procedures its lines call (the ExtGrid partial files, Windows/Dialogs.cs). Product_Master and
-- Customer_Master are in web.sql. No rows: masters, LOV queries and rate rules are the user's data.
CREATE TABLE batch_master (
    bat_batchid int identity(1,1) primary key,
    bat_prodcode int not null,
    bat_batchno varchar(50) not null default '',
    bat_companyid int not null default 1,
    Bat_GodownId int not null default 0,
    bat_expiry datetime null,
    Bat_MfrDate varchar(10) not null default '',
    bat_qty decimal(18,3) not null default 0,
    bat_fqty decimal(18,3) not null default 0,
    bat_dueqty decimal(18,3) not null default 0,
    bat_allowsales bit not null default 1,
    bat_salerate decimal(18,4) not null default 0,
    bat_Purrate decimal(18,4) not null default 0,
    bat_mrp decimal(18,4) not null default 0,
    Bat_CostRate decimal(18,4) not null default 0,
    Bat_ActualCostRate decimal(18,4) not null default 0,
    Bat_PTR decimal(18,4) not null default 0,
    Bat_PTS decimal(18,4) not null default 0,
    Bat_Saldisc decimal(18,2) not null default 0,
    Bat_Retail_Margin decimal(18,2) not null default 0,
    Bat_WholeSale_Margin decimal(18,2) not null default 0,
    bat_mfrcode int not null default 0,
    Bat_MarketCode int not null default 0,
    Bat_baseunit int not null default 1,
    Bat_EANCODE varchar(50) not null default '',
    bat_offerinfo varchar(100) not null default ''
)
GO
-- Return/expiry reasons: optname PurRtnType, Expiry or SalRtnType; IsStockAffect Y when the line moves stock.
CREATE TABLE options (
    optid int not null,
    optname varchar(50) not null,
    optdesc varchar(100) not null default '',
    IsStockAffect varchar(1) not null default 'Y'
)
GO
CREATE TABLE godown_master (
    Godown_code int identity(1,1) primary key,
    Godown_Name varchar(100) not null,
    Godown_isdefault int not null default 0
)
GO
-- HSN/SAC codes and their tax (Prod_HSNCode = VCM_ID).
CREATE TABLE vatcommodity_master (
    VCM_ID int identity(1,1) primary key,
    Vcm_Code varchar(20) not null,
    Vcm_taxCode int not null default 0,
    VCM_Type int not null default 2
)
GO
CREATE TABLE prod_category (
    PCat_Code int not null primary key,
    pcat_allowrateincrease varchar(1) not null default '0',
    PCat_Discount decimal(18,2) not null default 0
)
GO
CREATE TABLE cust_bannedproduct (
    CBP_CustCode int not null,
    CBP_Companyid int not null,
    CBP_prodCode int not null,
    CBP_Flag int not null default 1
)
GO
-- The query giving a product's barcode (prod_bcs_id).
CREATE TABLE barcode_setting (
    bcs_id int identity(1,1) primary key,
    Bcs_Script varchar(max) not null
)
GO
-- The search-by-Enter lists (ExtGrid.MatrixAndSearch.cs searchByEnter): the query and its columns.
CREATE TABLE hierarchal_lov_setting_head (
    hlsh_lovid varchar(50) not null,
    hlsh_query varchar(max) not null,
    hlsh_status int not null default 1
)
GO
CREATE TABLE hierarchal_lov_setting_detail (
    hlsd_fieldname varchar(100) not null,
    hlsd_fielddatatype varchar(20) not null default 'varchar',
    hlsd_order int not null default 0,
    hlsd_status int not null default 1
)
GO
CREATE TABLE quotation_header (
    qh_seqno bigint identity(1,1) primary key,
    qh_Customercode int not null
)
GO
CREATE TABLE quotation_detail (
    qd_seqno bigint not null,
    qd_product_code int not null,
    qd_mrp decimal(18,4) not null default 0,
    qd_Rate decimal(18,4) not null default 0,
    qd_billdate datetime not null
)
GO
-- Sales bill lines: recent rate, the qty sold for a return (GetSalesQty) and the bills a sales return takes back.
CREATE TABLE sales_detail (
    sd_seqno bigint not null,
    sd_billno int not null,
    sd_billdate datetime not null,
    sd_custcode int not null,
    sd_companyid int not null default 1,
    sd_tranyear varchar(20) not null default '',
    sd_product_code int not null,
    sd_batchid int not null,
    sd_qty decimal(18,3) not null default 0,
    sd_free decimal(18,3) not null default 0,
    sd_rate decimal(18,4) not null default 0,
    sd_taxcode int not null default 0,
    sd_discountperc decimal(18,2) not null default 0,
    sd_SchDisPerc decimal(18,2) not null default 0
)
GO
-- Purchase lines kept aside (not yet adjusted) that a purchase warns of.
CREATE TABLE qrytemppurdetail (
    osd_product_code int not null,
    osd_qty decimal(18,3) not null default 0,
    osd_adjStatus varchar(10) null
)
GO
-- Price levels: a product's rate and discount from a date, for an MRP (0: any); level 0 is for every customer.
CREATE TABLE pricelevel (
    pld_seqno int not null,
    pld_prodcode int not null,
    pld_mrp decimal(18,4) not null default 0,
    pld_fromdate datetime not null,
    pld_salrate decimal(18,4) not null default 0,
    pld_discpercent decimal(18,2) not null default 0
)
GO
-- The order in which SetRate tries the rate sources (the ExtGrid methods named in SRS_Function).
CREATE TABLE sales_rate_setting (
    srs_order int not null default 0,
    SRS_Function varchar(50) not null
)
GO
-- LOV queries: the text after "Select", with <<PRODUCTCODE>>, <<COMPANYCODE>> ... filled in by the grid.
CREATE TABLE lov_master (
    lov_id varchar(50) not null primary key,
    lov_query varchar(max) not null
)
GO
-- Sale rate of a product per customer grade (GradeRateSetting saves it).
CREATE TABLE product_grade_rate (
    PGrd_ProdCode int not null,
    PGrd_GradeCode int not null,
    PGrd_CompanyID int not null,
    PGrd_SRate decimal(18,4) not null default 0
)
GO
-- Rate and discount by quantity range; customer 0 is every customer.
CREATE TABLE qty_range_rate (
    QRR_ProdCode int not null,
    QRR_CompanyID int not null,
    QRR_CustCode int not null default 0,
    QRR_FromQty decimal(18,3) not null,
    QRR_ToQty decimal(18,3) not null,
    QRR_Rate decimal(18,4) not null default 0,
    QRR_DisPre decimal(18,2) not null default 0
)
GO
-- The components of a kit (Prdd_Isassemble 1): pk_stkaffect 1 moves the component's stock, pk_iskit 1
-- takes the component's own batch.
CREATE TABLE product_kit (
    pk_prodcode int not null,
    pk_kitcode int not null,
    pk_qty decimal(18,3) not null default 1,
    pk_stkaffect int not null default 1,
    pk_iskit int not null default 1
)
GO
CREATE PROCEDURE getSalesRateSetting
AS
SELECT SRS_Function FROM sales_rate_setting ORDER BY srs_order
GO
CREATE PROCEDURE getLovQuery @lovid varchar(50)
AS
SELECT lov_query AS Query FROM lov_master WHERE lov_id = @lovid
GO
-- One product's master (single table read, so its bit columns come back as bit).
CREATE PROCEDURE getProductData @ProductCode int, @companyCode varchar(200)
AS
SELECT p.*, p.Prod_Scheduled AS IsSchduled, p.Prod_GodownId AS Godownid, 0 AS packingcode, p.prod_pack AS packing,
       (SELECT isnull(sum(bat_qty), 0) FROM batch_master WHERE bat_prodcode = p.Prod_Code) AS Currentstock,
       (SELECT Vcm_Code FROM vatcommodity_master WHERE VCM_ID = p.Prod_HSNCode) AS vcm_Code,
       (SELECT PCat_Discount FROM prod_category WHERE PCat_Code = p.prod_catcode) AS PCat_Discount,
       (SELECT tax_description FROM tax_master WHERE tax_code = p.Prod_recent_PurTax) AS tax_description,
       isnull((SELECT tax_type FROM tax_master WHERE tax_code = p.Prod_recent_PurTax), 0) AS Ptaxtype,
       (SELECT tax_description FROM tax_master WHERE tax_code = p.Prod_Recent_SalTax) AS SalTax,
       isnull((SELECT tax_type FROM tax_master WHERE tax_code = p.Prod_Recent_SalTax), 0) AS staxtype
FROM Product_Master p WHERE p.Prod_Code = @ProductCode
GO
-- The product's price level rate in force on the bill date: the one for its MRP before the one for any MRP.
CREATE PROCEDURE GetProductRate @productcode int, @mrp decimal(18,4), @billdate datetime, @seqno int
AS
SELECT TOP 1 pld_salrate, pld_discpercent FROM pricelevel
WHERE pld_seqno = @seqno AND pld_prodcode = @productcode AND pld_fromdate <= @billdate AND (pld_mrp = 0 OR pld_mrp = @mrp)
ORDER BY pld_mrp DESC, pld_fromdate DESC
GO
CREATE PROCEDURE GetGradeRate @productcode int, @GradeCode int, @CompanyCode int
AS
SELECT PGrd_SRate FROM product_grade_rate WHERE PGrd_ProdCode = @productcode AND PGrd_GradeCode = @GradeCode AND PGrd_CompanyID = @CompanyCode
GO
CREATE PROCEDURE GetQtyRaneRate @productcode int, @Qty decimal(18,3), @CompanyCode int, @CustCode int
AS
SELECT TOP 1 QRR_Rate, QRR_DisPre FROM qty_range_rate
WHERE QRR_ProdCode = @productcode AND QRR_CompanyID = @CompanyCode AND QRR_CustCode IN (0, @CustCode)
  AND QRR_FromQty <= @Qty AND QRR_ToQty >= @Qty
ORDER BY QRR_CustCode DESC
GO
-- Stock (qty + free) and free stock of a product's batches (one batch, or all for batch 0; unexpired ones
-- with @Expirycheck 1) of the companies in @companyid (a code, or a list "1,2" for transaction 18), then the
-- offers of the product (of that batch).
CREATE PROCEDURE GetStockInfo @ProductCode int, @Batchid int, @Expirycheck int, @companyid varchar(200), @RoleID int, @ConfigCmpID int
AS
SELECT isnull(sum(bat_qty + bat_fqty), 0) AS stock, isnull(sum(bat_fqty), 0) AS freestock,
       (SELECT prod_boxpack FROM Product_Master WHERE Prod_Code = @ProductCode) AS prod_boxpack
FROM batch_master WHERE bat_prodcode = @ProductCode AND (bat_batchid = @Batchid OR convert(int, @Batchid) = 0)
  AND (convert(int, @Expirycheck) = 0 OR bat_expiry IS NULL OR bat_expiry > getdate())
  AND charindex(',' + convert(varchar(10), bat_companyid) + ',', ',' + @companyid + ',') > 0
SELECT * FROM offer_master WHERE off_prodcode = @ProductCode AND (off_batchid = @Batchid OR convert(int, @Batchid) = 0)
GO
-- What the customer bought of a product batch (this year; GetExpSalesQty: any year), for a sales/expiry return.
CREATE PROCEDURE GetSalesQty @PCode int, @code int, @CompanyCode int, @TranYear varchar(20), @Batch int
AS
SELECT isnull(sum(sd_qty), 0) AS Qty, isnull(sum(sd_free), 0) AS Free FROM sales_detail
WHERE sd_product_code = @PCode AND sd_custcode = @code AND sd_companyid = @CompanyCode AND sd_tranyear = @TranYear AND sd_batchid = @Batch
GO
CREATE PROCEDURE GetExpSalesQty @PCode int, @code int, @CompanyCode int, @TranYear varchar(20), @Batch int
AS
SELECT isnull(sum(sd_qty), 0) AS Qty, isnull(sum(sd_free), 0) AS Free FROM sales_detail
WHERE sd_product_code = @PCode AND sd_custcode = @code AND sd_companyid = @CompanyCode AND sd_batchid = @Batch
GO
-- The margins of the batch (@equal 1) or of the batch before it (@equal 0).
CREATE PROCEDURE GetProductMargin @ProductCode int, @BatchId int, @equal int
AS
SELECT TOP 1 Bat_Retail_Margin, Bat_WholeSale_Margin FROM batch_master
WHERE bat_prodcode = @ProductCode AND (bat_batchid = @BatchId AND convert(int, @equal) = 1 OR bat_batchid < @BatchId AND convert(int, @equal) = 0)
ORDER BY bat_batchid DESC
GO
-- How many kits the unexpired stock of the stock-moving components makes.
CREATE PROCEDURE GetProductkitStock @ProductCode int
AS
SELECT isnull(min(floor((SELECT isnull(sum(bat_qty + bat_fqty), 0) FROM batch_master WHERE bat_prodcode = pk_kitcode
                          AND (bat_expiry IS NULL OR bat_expiry > getdate())) / pk_qty)), 0) AS Stock
FROM product_kit WHERE pk_prodcode = @ProductCode AND pk_stkaffect = 1
GO
CREATE PROCEDURE GetProductkitforSales @Prodcode int
AS
SELECT pk_kitcode AS ProductCode, pk_qty AS Qty, pk_stkaffect AS ReasonCode, pk_iskit AS Iskit FROM product_kit WHERE pk_prodcode = @Prodcode
GO
-- The saleable unexpired batches with stock of a product (of the godown @MFRCODE when not 0) of the companies in
-- @companyid (as GetStockInfo), earliest expiry first,
-- with the columns the grid's Batch lookup fills a line from and the batch's offer slabs (one table read, so
-- bat_allowsales comes back as bit).
CREATE PROCEDURE getProdBatchInfo @ProdId int, @MFRCODE int, @companyid varchar(200), @ConfigCmpId int
AS
SELECT b.*,
       (SELECT Prod_Recent_SalTax FROM Product_Master WHERE Prod_Code = @ProdId) AS tax_code,
       (SELECT tax_description FROM tax_master WHERE tax_code = (SELECT Prod_Recent_SalTax FROM Product_Master WHERE Prod_Code = @ProdId)) AS tax_description,
       isnull((SELECT tax_type FROM tax_master WHERE tax_code = (SELECT Prod_Recent_SalTax FROM Product_Master WHERE Prod_Code = @ProdId)), 0) AS tax_type,
       (SELECT Prod_recent_PurTax FROM Product_Master WHERE Prod_Code = @ProdId) AS ptax,
       (SELECT tax_description FROM tax_master WHERE tax_code = (SELECT Prod_recent_PurTax FROM Product_Master WHERE Prod_Code = @ProdId)) AS ptaxdesc,
       isnull((SELECT tax_type FROM tax_master WHERE tax_code = (SELECT Prod_recent_PurTax FROM Product_Master WHERE Prod_Code = @ProdId)), 0) AS pttaxtype,
       (SELECT prod_mfrshortname FROM Product_Master WHERE Prod_Code = @ProdId) AS MFR,
       (SELECT prod_mfrshortname FROM Product_Master WHERE Prod_Code = @ProdId) AS market,
       (SELECT Godown_Name FROM godown_master WHERE Godown_code = b.Bat_GodownId) AS Godown_Name,
       (SELECT TOP 1 off_offer1qty FROM offer_master WHERE off_batchid = b.bat_batchid) AS off_offer1qty,
       (SELECT TOP 1 off_offer1fqty FROM offer_master WHERE off_batchid = b.bat_batchid) AS off_offer1fqty,
       (SELECT TOP 1 off_offer1dis FROM offer_master WHERE off_batchid = b.bat_batchid) AS off_offer1Dis,
       (SELECT TOP 1 off_offer2qty FROM offer_master WHERE off_batchid = b.bat_batchid) AS off_offer2qty,
       (SELECT TOP 1 off_offer2fqty FROM offer_master WHERE off_batchid = b.bat_batchid) AS off_offer2fqty,
       (SELECT TOP 1 off_offer2dis FROM offer_master WHERE off_batchid = b.bat_batchid) AS off_offer2Dis
FROM batch_master b
WHERE b.bat_prodcode = @ProdId AND b.bat_allowsales = 1 AND b.bat_qty + b.bat_fqty > 0 AND (b.bat_expiry IS NULL OR b.bat_expiry > getdate())
  AND (b.Bat_GodownId = @MFRCODE OR convert(int, @MFRCODE) = 0)
  AND charindex(',' + convert(varchar(10), b.bat_companyid) + ',', ',' + @companyid + ',') > 0
ORDER BY b.bat_expiry, b.bat_batchid
GO
-- What a product was billed (qty + free) in the month of @BillDate in the company, leaving out the bill being
-- entered: to the customer, or with @customerCode 0 to the customers of the rep @RepCode (the max-qty checks).
CREATE PROCEDURE GetMonthSalesQty @ProductCode int, @customerCode int, @BillDate datetime, @Seqno bigint, @TranYear varchar(20),
    @companycode int, @Tranid int, @RepCode int, @SalQty decimal(18,4) OUTPUT
AS
SELECT @SalQty = isnull(sum(sd_qty + sd_free), 0) FROM sales_detail
WHERE sd_product_code = @ProductCode AND sd_companyid = @companycode
  AND datepart(year, sd_billdate) = datepart(year, @BillDate) AND datepart(month, sd_billdate) = datepart(month, @BillDate)
  AND NOT (sd_seqno = @Seqno AND sd_tranyear = @TranYear)
  AND (sd_custcode = @customerCode OR convert(int, @customerCode) = 0 AND sd_custcode IN (SELECT cus_code FROM Customer_Master WHERE Cus_repcode = @RepCode))
GO
-- A product's weight per unit (ExtGrid.SetProductValue.cs asks it of a bulk item and of the product repacked from it, @Unit 0).
CREATE FUNCTION GetProductWeightUnit(@ProductCode int, @Unit int)
RETURNS decimal(18,3)
AS
BEGIN
    RETURN isnull((SELECT Prod_WeightPerUnit FROM Product_Master WHERE Prod_Code = @ProductCode), 0)
END
GO
