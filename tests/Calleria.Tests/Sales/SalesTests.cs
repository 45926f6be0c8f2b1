/*
 * Checks the sales classes and stored procedures the transaction grid relies on. SaveData,
 * Calculations and DatabaseUtil are called directly against SqlStandIn's database, whose
 * connection string the constructor stores in GlobalVariables. Each test inserts its own rows,
 * mostly under product, company or transaction ids that no other test here uses. Each then
 * compares computed amounts, saved rows or procedure results. Proc turns a flat list of names and
 * values into procedure parameters and returns the first result table.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using Calleria.Tests.Support;
using GarreDor.Common;
using Newtonsoft.Json;
using Xunit;

namespace Calleria.Tests.Sales
{
    /// <summary>The sales classes under ExtGrid's jobs (the WPF grid itself cannot run here), DataSync and the web order page.</summary>
    [Collection("GlobalVariables")]
    public class SalesTests
    {
        public SalesTests()
        {
            GlobalVariables.ConnectionString = SqlStandIn.ConnectionString();
        }

        /// <summary>
        /// A header for customer 5 in the given company. The tests pass different companies, so
        /// their bill numbers stay apart.
        /// </summary>
        static TransactionHeaderData Header(int company)
        {
            return new TransactionHeaderData { Code = 5, CompanyCode = company, TranYear = "2026_2027", BillDate = "14/12/2026" };
        }

        [Fact]
        public void getTranData_gives_the_grid_columns_of_a_transaction_in_column_order()
        {
            SqlStandIn.Execute("insert into tran_dtl (td_tran_id, td_column_name, td_column_caption, td_column_order, td_column_type) values (901, 'Qty', 'Quantity', 3, 'decimal'), (901, 'ProductName', 'Product', 1, 'lov'), (901, 'Batch', 'Batch', 2, 'lov')");

            DataTable columns = new DatabaseUtil().ExecuteDataSetProcedure("getTranData", new List<KeyValuePair> { new KeyValuePair("@tranid", 901) }, false).Tables[0];

            // The rows were inserted in column order 3, 1, 2 and come back sorted by
            // td_column_order. langstring carries the caption.
            Assert.Equal(new[] { "ProductName", "Batch", "Qty" }, columns.Rows.Cast<DataRow>().Select(r => r["td_column_name"].ToString()));
            Assert.Equal("Quantity", columns.Rows[2]["langstring"]);
        }

        [Fact]
        public void SaveCurrentRow_takes_the_rate_of_the_line_tax_code_and_CalculateTotal_sums_the_bill()
        {
            SqlStandIn.Execute("insert into tax_master (tax_code, tax_vat, tax_CGST) values (9012, 6, 6)");
            var header = Header(71);
            var rows = new ObservableCollection<TransactionData>
            {
                new TransactionData { ProductCode = 1, Qty = "10", Rate = 10, Discount = 10, TaxCode = 9012 },
                new TransactionData { ProductCode = 2, Qty = "2", Rate = 5 }
            };
            var save = new SaveData(1);

            Assert.True(rows.All(r => save.SaveCurrentRow(13, header, r, false, false)));
            save.CalculateTotal(13, header, rows, false, false, false);

            // Row 1: 10 × 10 = 100, less discount 10 gives 90. Tax is 6 + 6 = 12% of 90 = 10.80,
            // so the amount is 100.80. Row 2 has no tax code: 2 × 5 = 10. Net is 100.80 + 10 =
            // 110.80, with a discount total of 10.
            Assert.Equal(10.80m, rows[0].TaxAmount);
            Assert.Equal(100.80m, rows[0].Amount);
            Assert.Equal(110.80m, header.NetAmount);
            Assert.Equal(10m, header.DiscountAmount);
            // A line with zero quantity is refused.
            Assert.False(save.SaveCurrentRow(13, header, new TransactionData { ProductCode = 3, Qty = "0" }));
        }

        [Fact]
        public void Calculations_takes_the_tax_out_of_a_tax_inclusive_rate_after_the_cash_discount()
        {
            var row = new TransactionData { Qty = "2", Rate = 62.5m, CashDiscPerc = 10.4m, TaxPercentage = 6, CGSTPercentage = 6, TaxInclusive = 1 };

            new Calculations(row, 1);

            // 2 × 62.5 = 125, and a 10.4% cash discount is 13, leaving 112, which includes tax.
            // The inclusive 12% tax is 112 × 12 / 112 = 12.
            Assert.Equal(13.00m, row.CashDiscAmt);
            Assert.Equal(112.00m, row.Amount);
            Assert.Equal(12.00m, row.TaxAmount);
        }

        [Fact]
        public void SaveTransaction_writes_a_sales_order_under_the_next_bill_number_of_its_company()
        {
            var first = Header(72);
            var rows = new ObservableCollection<TransactionData> { new TransactionData { ProductCode = 7, Qty = "3", Rate = 4, Sno = 1, RowSerial = 1 } };
            var save = new SaveData(1);
            save.SaveCurrentRow(13, first, rows[0], true, true);
            save.CalculateTotal(13, first, rows, true, true, false);
            // The first save takes bill 1 of company 72. Saving the same rows under a fresh header
            // takes bill 2.
            save.SaveTransaction(13, first, rows, true);
            var second = Header(72);
            save.SaveTransaction(13, second, rows);

            Assert.Equal(new[] { 1, 2 }, new[] { first.Billno, second.Billno });
            DataTable saved = SqlStandIn.Query("select soh_billno, soh_netamount, sod_qty, sod_amount from salesorder_header join salesorder_detail on sod_seqno = soh_seqno where soh_seqno = @p0", "calleria", first.Seqno);
            Assert.Equal(12m, saved.Rows[0]["soh_netamount"]);
            Assert.Equal(3m, saved.Rows[0]["sod_qty"]);
        }

        [Fact]
        public void A_billed_sales_order_line_can_no_longer_be_edited_or_deleted()
        {
            var header = Header(73);
            var rows = new ObservableCollection<TransactionData> { new TransactionData { ProductCode = 7, Qty = "1", Rate = 4, Sno = 1 } };
            var save = new SaveData(0);
            save.SaveTransaction(13, header, rows);
            // Ties the row to the saved header by its Seqno before validating.
            rows[0].Seqno = (int)header.Seqno;
            Assert.Equal("Success", JsonConvert.DeserializeObject<Dictionary<string, object>>(save.ValidateDeleteRow(13, rows[0]))["result"]);

            // Once soh_billmode is 1, ChkBillMode reports the order as billed and ValidateEditRow
            // fails.
            SqlStandIn.Execute("update salesorder_header set soh_billmode = 1 where soh_seqno = @p0", "calleria", header.Seqno);

            Assert.True(save.ChkBillMode(header.Seqno, 13));
            Assert.Equal("Failed", JsonConvert.DeserializeObject<Dictionary<string, object>>(save.ValidateEditRow(13, rows[0]))["result"]);
        }

        [Fact]
        public void SaveOffer_replaces_the_earlier_offer_of_the_batch()
        {
            var save = new SaveData(1);
            save.SaveOffer(new OfferData { CompanyCode = 1, ProductCode = 74, BatchCode = 3, Offer1Qty = 10, Offer1Free = 1 });
            // Same company, product and batch as before; only the free quantity differs.
            save.SaveOffer(new OfferData { CompanyCode = 1, ProductCode = 74, BatchCode = 3, Offer1Qty = 10, Offer1Free = 2 });

            DataTable offers = SqlStandIn.Query("select off_offer1qty, off_offer1fqty from offer_master where off_prodcode = 74 and off_batchid = 3");

            // A single row remains, holding the second offer's free quantity of 2.
            Assert.Equal(1, offers.Rows.Count);
            Assert.Equal(2m, offers.Rows[0]["off_offer1fqty"]);
        }

        /// <summary>
        /// nameValues alternates parameter names and values. Each name must be a string and the
        /// count must be even, or the cast or the index fails.
        /// </summary>
        static DataTable Proc(string name, params object[] nameValues)
        {
            var args = new List<KeyValuePair>();
            for (int i = 0; i < nameValues.Length; i += 2)
                args.Add(new KeyValuePair((string)nameValues[i], nameValues[i + 1]));
            return new DatabaseUtil().ExecuteDataSetProcedure(name, args, false).Tables[0];
        }

        [Fact]
        public void The_grid_rate_procedures_pick_the_price_level_grade_and_quantity_range_rate()
        {
            // Price levels of seqno 4: three mrp-0 rows with rising from-dates (rates 8, 9 and 7)
            // and one mrp-15 row (rate 12).
            SqlStandIn.Execute(@"insert into pricelevel (pld_seqno, pld_prodcode, pld_mrp, pld_fromdate, pld_salrate, pld_discpercent) values
                (4, 9201, 0, '2026-01-01', 8, 1), (4, 9201, 0, '2026-06-01', 9, 2), (4, 9201, 0, '2027-01-01', 7, 0), (4, 9201, 15, '2026-01-01', 12, 0);
                insert into product_grade_rate values (9201, 2, 1, 11.5);
                insert into qty_range_rate values (9201, 1, 0, 1, 10, 6, 0), (9201, 1, 0, 11, 99, 5, 3), (9201, 1, 77, 11, 99, 4.5, 0)");
            DateTime bill = new DateTime(2026, 12, 14);

            // At the bill date the rate-9 row is the latest mrp-0 row already in force, because
            // the rate-7 row starts later. mrp 15 picks its own row, and seqno 0 gives no rows.
            Assert.Equal(9m, Proc("GetProductRate", "@productcode", 9201, "@mrp", "0", "@billdate", bill, "@seqno", 4).Rows[0]["pld_salrate"]);
            Assert.Equal(12m, Proc("GetProductRate", "@productcode", 9201, "@mrp", 15m, "@billdate", bill, "@seqno", 4).Rows[0]["pld_salrate"]);
            Assert.Equal(0, Proc("GetProductRate", "@productcode", 9201, "@mrp", "0", "@billdate", bill, "@seqno", "0").Rows.Count);
            Assert.Equal(11.5m, Proc("GetGradeRate", "@productcode", 9201, "@GradeCode", 2, "@CompanyCode", 1).Rows[0]["PGrd_SRate"]);
            // At quantity 12, customer 5 has no row of its own and gets discount 3. Customer 77
            // gets its own rate of 4.5.
            Assert.Equal(3m, Proc("GetQtyRaneRate", "@productcode", 9201, "@Qty", "12", "@CompanyCode", 1, "@CustCode", 5).Rows[0]["QRR_DisPre"]);
            Assert.Equal(4.5m, Proc("GetQtyRaneRate", "@productcode", 9201, "@Qty", "12", "@CompanyCode", 1, "@CustCode", 77).Rows[0]["QRR_Rate"]);
        }

        [Fact]
        public void The_grid_stock_procedures_count_a_products_batches_kits_and_sales_as_the_grid_asks()
        {
            // Product 9202 has four batches. OLD has expired (4), B1 holds 20 plus 2 free, and B2
            // holds 6, all in company 1. C2 holds 10 in company 2. Kit 9203 uses 4 of 9202 with
            // stock affect, and 1 of 9299 without.
            SqlStandIn.Execute(@"insert into Product_Master (Prod_Code, Prod_Name, prod_boxpack, Prod_WeightPerUnit) values (9202, 'Stocked', '1x10', 0.5);
                insert into batch_master (bat_prodcode, bat_batchno, bat_expiry, bat_qty, bat_fqty, Bat_Retail_Margin, bat_companyid) values
                (9202, 'OLD', '2020-01-31', 4, 0, 10, 1), (9202, 'B1', '2030-01-31', 20, 2, 12, 1), (9202, 'B2', '2029-01-31', 6, 0, 15, 1), (9202, 'C2', '2031-01-31', 10, 0, 0, 2);
                insert into product_kit (pk_prodcode, pk_kitcode, pk_qty, pk_stkaffect) values (9203, 9202, 4, 1), (9203, 9299, 1, 0);
                insert into sales_detail (sd_seqno, sd_billno, sd_billdate, sd_custcode, sd_tranyear, sd_product_code, sd_batchid, sd_qty, sd_free) values
                (1, 1, '2026-05-01', 5, '2026_2027', 9202, 2, 3, 1), (2, 2, '2025-05-01', 5, '2025_2026', 9202, 2, 7, 0)");
            int b1 = Convert.ToInt32(SqlStandIn.Query("select bat_batchid from batch_master where bat_batchno = 'B1' and bat_prodcode = 9202").Rows[0][0]);
            Func<object, object, object, DataRow> stock = (batch, expirycheck, companies) => Proc("GetStockInfo", "@ProductCode", 9202, "@Batchid", batch, "@Expirycheck", expirycheck, "@companyid", companies, "@RoleID", 1, "@ConfigCmpID", 1).Rows[0];
            Func<object, DataTable> batches = companies => Proc("getProdBatchInfo", "@ProdId", 9202, "@MFRCODE", "0", "@companyid", companies, "@ConfigCmpId", 1);
            Func<string, int, DataRow> sold = (proc, batch) => new DatabaseUtil().ExecuteProcedure(proc, new List<KeyValuePair> { new KeyValuePair("@PCode", 9202), new KeyValuePair("@code", 5), new KeyValuePair("@CompanyCode", 1), new KeyValuePair("@TranYear", "2026_2027"), new KeyValuePair("@Batch", batch) }).Rows[0];

            DataRow unexpired = stock(0, 1, 1);
            // Stock counts quantity plus free. Unexpired stock in company 1 is B1's 22 + B2's 6 =
            // 28, of which 2 is free. Dropping the expiry check adds OLD's 4 for 32. B1 alone is
            // 22. Companies 1,2 add C2's 10 for 38.
            Assert.Equal(new[] { 28m, 2m, 32m, 22m, 38m }, new[] { unexpired["stock"], unexpired["freestock"], stock("0", "0", 1)["stock"], stock(b1, 1, 1)["stock"], stock(0, 1, "1,2")["stock"] }.Select(Convert.ToDecimal));
            Assert.Equal("1x10", unexpired["prod_boxpack"]);
            DataTable ownBatches = batches(1);
            // Company 1's list leaves out the expired OLD and runs B2 then B1. With companies 1,2,
            // C2 follows; for this data that is expiry order.
            Assert.Equal(new[] { "B2:True", "B1:True" }, ownBatches.Rows.Cast<DataRow>().Select(r => r["bat_batchno"] + ":" + (bool)r["bat_allowsales"]));
            Assert.Equal(new[] { "B2", "B1", "C2" }, batches("1,2").Rows.Cast<DataRow>().Select(r => r["bat_batchno"].ToString()));
            // no tax code: the tax types the grid int.Parses are 0
            DataRow product = Proc("getProductData", "@ProductCode", "9202", "@companyCode", 1).Rows[0];
            Assert.Equal("0 0 0 0", string.Join(" ", product["staxtype"], product["Ptaxtype"], ownBatches.Rows[0]["tax_type"], ownBatches.Rows[0]["pttaxtype"]));
            Assert.Equal(0.5m, Convert.ToDecimal(new DatabaseUtil().GetValue("Select dbo.GetProductWeightUnit('9202',0)", "0", false)));
            // For batch B1 with @equal 0 the result is 10, which is OLD's margin, not B1's 12.
            Assert.Equal(10m, new DatabaseUtil().ExecuteProcedure("GetProductMargin", new List<KeyValuePair> { new KeyValuePair("@ProductCode", 9202), new KeyValuePair("@BatchId", b1), new KeyValuePair("@equal", "0") }).Rows[0]["Bat_Retail_Margin"]);
            Assert.Equal(9m, Convert.ToDecimal(Proc("GetProductkitStock", "@ProductCode", 9203).Rows[0]["Stock"]));   // 38 unexpired / 4
            DataRow thisYear = sold("GetSalesQty", 2);
            // This tax year's sales of batch 2 come to 3 plus 1 free. GetExpSalesQty also counts
            // last year's 7, giving 10.
            Assert.Equal(new[] { 3m, 1m, 10m }, new[] { thisYear["Qty"], thisYear["Free"], sold("GetExpSalesQty", 2)["Qty"] }.Select(Convert.ToDecimal));
        }

        [Fact]
        public void GetMonthSalesQty_sums_this_months_bills_of_the_customer_or_the_reps_customers_but_not_the_bill_being_entered()
        {
            // Customers 9211 and 9212 belong to rep 31, and 9213 to rep 32. Bill 480 falls in the
            // previous month, and bill 503 is in company 2.
            SqlStandIn.Execute(@"insert into Customer_Master (cus_code, Cus_Name, Cus_repcode) values (9211, 'Rep 31 A', 31), (9212, 'Rep 31 B', 31), (9213, 'Rep 32', 32);
                insert into sales_detail (sd_seqno, sd_billno, sd_billdate, sd_custcode, sd_companyid, sd_tranyear, sd_product_code, sd_batchid, sd_qty, sd_free) values
                (501, 1, '2026-12-03', 9211, 1, '2026_2027', 9205, 1, 10, 2), (480, 2, '2026-11-30', 9211, 1, '2026_2027', 9205, 1, 7, 0),
                (502, 3, '2026-12-14', 9211, 1, '2026_2027', 9205, 1, 5, 0), (503, 4, '2026-12-10', 9211, 2, '2026_2027', 9205, 1, 9, 0),
                (504, 5, '2026-12-11', 9212, 1, '2026_2027', 9205, 1, 3, 0), (505, 6, '2026-12-12', 9213, 1, '2026_2027', 9205, 1, 4, 0)");
            // as CustomerMaxQtyValidate and SalesManMaxQtyValidate call it while bill 502 is being entered
            Func<object, object, decimal> billed = (customer, rep) => Convert.ToDecimal(new DatabaseUtil().ExecuteNonQueryProcedure("dbo.GetMonthSalesQty", new List<KeyValuePair> {
                new KeyValuePair("@ProductCode", 9205), new KeyValuePair("@customerCode", customer), new KeyValuePair("@BillDate", new DateTime(2026, 12, 14)),
                new KeyValuePair("@Seqno", 502L), new KeyValuePair("@TranYear", "2026_2027"), new KeyValuePair("@companycode", 1),
                new KeyValuePair("@Tranid", 7), new KeyValuePair("@RepCode", rep) }, null, "@SalQty"));

            // Customer 9211 alone: 10 plus 2 free = 12. Last month's 7, bill 502's 5 and company
            // 2's 9 are left out. For rep 31, 9212's 3 is added for 15; 9213 belongs to another
            // rep.
            Assert.Equal(12m, billed(9211, "0"));
            Assert.Equal(15m, billed("0", 31));
        }

        [Fact]
        public void getLovQuery_gives_the_LOV_query_the_grid_completes_whatever_the_case_of_its_name()
        {
            SqlStandIn.Execute("insert into lov_master (lov_id, lov_query) values ('StockonlyBatch9', 'bat_batchno from batch_master where bat_qty > 0 and bat_prodcode=<<PRODUCTCODE>>')");
            SqlStandIn.Execute("insert into batch_master (bat_prodcode, bat_batchno, bat_qty, bat_allowsales) values (9204, 'S1', 5, 1), (9204, 'S0', 0, 1), (9204, 'SX', 9, 0)");

            // Asked for in lower case, the id still finds StockonlyBatch9.
            string query = Proc("getLovQuery", "@lovid", "stockonlybatch9").Rows[0]["Query"].ToString();
            // Completes the query as the grid does: it prefixes Select, fills <<PRODUCTCODE>>, and
            // appends the allowsales filter and the ordering.
            DataTable batches = new DatabaseUtil().ExecuteQuery("Select " + query.Replace("<<PRODUCTCODE>>", "9204") + " and bat_allowsales=1 Order by bat_qty+bat_Fqty desc,bat_batchid desc ", false);

            // S0 has no stock and SX is not allowed for sales, so only S1 remains.
            Assert.Equal(new[] { "S1" }, batches.Rows.Cast<DataRow>().Select(r => r["bat_batchno"].ToString()));
            Assert.Equal(0, Proc("getLovQuery", "@lovid", "nosuchlov").Rows.Count);
        }
    }
}
