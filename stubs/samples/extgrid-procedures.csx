// ExtGrid's stored procedures (Database/sales.sql) called as the grid calls them, through
// GarreDor.Common.DatabaseUtil with the grid's parameter names (README, ExtGrid), on sample rows
// this script puts in first: product 9101 with two batches and an offer, price level 3, kit 9100
// (two of 9101), the "batch" LOV, bulk item 9102 of 9101, and customer 9101's bills of 9101 this month
// and last month. The WPF grid itself cannot run under Mono.
// Run (SQL Server stand-in on the port of install/Config.ini):
//   csharp -r:System.Data -r:install/Bin/Calleria.Common.dll stubs/samples/extgrid-procedures.csx
using System.Data;
using GarreDor.Common;
using Kvp = GarreDor.Common.KeyValuePair;

GlobalVariables.ReadINI();
var db = new DatabaseUtil();
DateTime today = DateTime.Today;
int inserted = db.ExecuteStatement(@"delete from batch_master where bat_prodcode in (9100, 9101); delete from Product_Master where Prod_Code in (9100, 9101, 9102);
delete from Customer_Master where cus_code = 9101; delete from sales_detail where sd_custcode = 9101;
delete from offer_master where off_prodcode = 9101; delete from pricelevel where pld_prodcode = 9101; delete from product_kit where pk_prodcode = 9100;
delete from tax_master where tax_code = 9105; delete from lov_master where lov_id = 'batch';
insert into tax_master (tax_code, tax_description, tax_vat, tax_CGST) values (9105, 'GST 5%', 2.5, 2.5);
insert into Product_Master (Prod_Code, Prod_Name, Prod_Recent_SalTax, prod_recent_salrate, prod_boxpack, Prod_WeightPerUnit, Prod_BulkStkAff, Prod_BulkItemCode) values (9101, 'Amoxy 250', 9105, 10, '10x10', 0.25, 1, 9102);
insert into Product_Master (Prod_Code, Prod_Name, Prod_WeightPerUnit) values (9102, 'Amoxy bulk', 25);
insert into Customer_Master (cus_code, Cus_Name) values (9101, 'Care Pharmacy');
insert into sales_detail (sd_seqno, sd_billno, sd_billdate, sd_custcode, sd_product_code, sd_batchid, sd_qty, sd_free) values
(9101, 1, '" + today.AddMonths(-1).ToString("yyyy-MM-dd") + @"', 9101, 9101, 0, 7, 0), (9102, 2, '" + today.ToString("yyyy-MM-dd") + @"', 9101, 9101, 0, 4, 1);
insert into Product_Master (Prod_Code, Prod_Name, Prdd_Isassemble) values (9100, 'Amoxy kit', 1);
insert into batch_master (bat_prodcode, bat_batchno, bat_expiry, bat_qty, bat_fqty, bat_salerate, bat_mrp) values (9101, 'A1', '2028-01-31', 30, 2, 10, 12);
insert into batch_master (bat_prodcode, bat_batchno, bat_expiry, bat_qty, bat_salerate, bat_mrp) values (9101, 'A2', '2027-06-30', 5, 11, 13);
insert into offer_master (off_prodcode, off_batchid, off_offer1qty, off_offer1fqty) select 9101, bat_batchid, 10, 1 from batch_master where bat_batchno = 'A1' and bat_prodcode = 9101;
insert into pricelevel (pld_seqno, pld_prodcode, pld_fromdate, pld_salrate, pld_discpercent) values (3, 9101, '2026-01-01', 9.5, 2);
insert into product_kit (pk_prodcode, pk_kitcode, pk_qty) values (9100, 9101, 2);
insert into lov_master (lov_id, lov_query) values ('batch', 'bat_batchid, bat_batchno, bat_qty, bat_fqty, bat_expiry from batch_master where bat_prodcode=<<PRODUCTCODE>>')");

Func<string, object[], List<Kvp>> P = (names, values) => names.Split(',').Select((n, i) => new Kvp(n, values[i])).ToList();
Action<string, DataTable, string> show = (title, t, cols) => {
    foreach (DataRow r in t.Rows)
        print(title + ": " + string.Join(", ", cols.Split(',').Select(c => c + "=" + r[c])));
    if (t.Rows.Count == 0) print(title + ": no row");
};

show("getProductData", db.ExecuteDataSetProcedure("getProductData", P("@ProductCode,@companyCode", new object[] { "9101", 1 }), false).Tables[0], "prod_name,Currentstock,SalTax,prod_allowanydisc");
DataSet stock = db.ExecuteDataSetProcedure("GetStockInfo", P("@ProductCode,@Batchid,@Expirycheck,@companyid,@RoleID,@ConfigCmpID", new object[] { 9101, 0, 1, 1, 1, 1 }), false);
show("GetStockInfo", stock.Tables[0], "stock,freestock,prod_boxpack");
show("GetStockInfo offers", stock.Tables[1], "off_batchid,off_offer1qty,off_offer1fqty");
show("getProdBatchInfo", db.ExecuteProcedure("getProdBatchInfo", P("@ProdId,@MFRCODE,@companyid,@ConfigCmpId", new object[] { 9101, "0", 1, 1 })), "bat_batchno,bat_qty,bat_allowsales,tax_description,off_offer1qty");
show("GetProductRate", db.ExecuteDataSetProcedure("GetProductRate", P("@productcode,@mrp,@billdate,@seqno", new object[] { 9101, "0", new DateTime(2026, 12, 14), 3 })).Tables[0], "pld_salrate,pld_discpercent");
show("GetProductkitforSales", db.ExecuteDataSetProcedure("GetProductkitforSales", P("@Prodcode", new object[] { 9100 }), false).Tables[0], "ProductCode,Qty,ReasonCode,Iskit");
show("GetProductkitStock", db.ExecuteProcedure("GetProductkitStock", P("@ProductCode", new object[] { 9100 })), "Stock");
DataTable lov = db.ExecuteDataSetProcedure("getLovQuery", P("@lovid", new object[] { "batch" }), false).Tables[0];
string query = "Select " + lov.Rows[0]["Query"].ToString().Replace("<<PRODUCTCODE>>", "9101") + " and bat_allowsales=1 Order by bat_qty+bat_Fqty desc,bat_batchid desc ";
show("batch LOV", db.ExecuteQuery(query, false), "bat_batchno,bat_qty,bat_fqty");
object billed = db.ExecuteNonQueryProcedure("dbo.GetMonthSalesQty", P("@ProductCode,@customerCode,@BillDate,@Seqno,@TranYear,@companycode,@Tranid,@RepCode", new object[] { 9101, 9101, today, 0, "", 1, 7, "0" }), null, "@SalQty");
print("GetMonthSalesQty: SalQty=" + billed);
print("GetProductWeightUnit: bulk item=" + db.GetValue("Select dbo.GetProductWeightUnit('9102',0)", "0", false) + ", product=" + db.GetValue("Select dbo.GetProductWeightUnit('9101',0)", "0", false));
