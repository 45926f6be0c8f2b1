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

        static TransactionHeaderData Header(int company)
        {
            return new TransactionHeaderData { Code = 5, CompanyCode = company, TranYear = "2026_2027", BillDate = "14/12/2026" };
        }

        [Fact]
        public void getTranData_gives_the_grid_columns_of_a_transaction_in_column_order()
        {
            SqlStandIn.Execute("insert into tran_dtl (td_tran_id, td_column_name, td_column_caption, td_column_order, td_column_type) values (901, 'Qty', 'Quantity', 3, 'decimal'), (901, 'ProductName', 'Product', 1, 'lov'), (901, 'Batch', 'Batch', 2, 'lov')");

            DataTable columns = new DatabaseUtil().ExecuteDataSetProcedure("getTranData", new List<KeyValuePair> { new KeyValuePair("@tranid", 901) }, false).Tables[0];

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

            Assert.Equal(10.80m, rows[0].TaxAmount);
            Assert.Equal(100.80m, rows[0].Amount);
            Assert.Equal(110.80m, header.NetAmount);
            Assert.Equal(10m, header.DiscountAmount);
            Assert.False(save.SaveCurrentRow(13, header, new TransactionData { ProductCode = 3, Qty = "0" }));
        }

        [Fact]
        public void Calculations_takes_the_tax_out_of_a_tax_inclusive_rate_after_the_cash_discount()
        {
            var row = new TransactionData { Qty = "2", Rate = 62.5m, CashDiscPerc = 10.4m, TaxPercentage = 6, CGSTPercentage = 6, TaxInclusive = 1 };

            new Calculations(row, 1);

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
            rows[0].Seqno = (int)header.Seqno;
            Assert.Equal("Success", JsonConvert.DeserializeObject<Dictionary<string, object>>(save.ValidateDeleteRow(13, rows[0]))["result"]);

            SqlStandIn.Execute("update salesorder_header set soh_billmode = 1 where soh_seqno = @p0", "calleria", header.Seqno);

            Assert.True(save.ChkBillMode(header.Seqno, 13));
            Assert.Equal("Failed", JsonConvert.DeserializeObject<Dictionary<string, object>>(save.ValidateEditRow(13, rows[0]))["result"]);
        }

        [Fact]
        public void SaveOffer_replaces_the_earlier_offer_of_the_batch()
        {
            var save = new SaveData(1);
            save.SaveOffer(new OfferData { CompanyCode = 1, ProductCode = 74, BatchCode = 3, Offer1Qty = 10, Offer1Free = 1 });
            save.SaveOffer(new OfferData { CompanyCode = 1, ProductCode = 74, BatchCode = 3, Offer1Qty = 10, Offer1Free = 2 });

            DataTable offers = SqlStandIn.Query("select off_offer1qty, off_offer1fqty from offer_master where off_prodcode = 74 and off_batchid = 3");

            Assert.Equal(1, offers.Rows.Count);
            Assert.Equal(2m, offers.Rows[0]["off_offer1fqty"]);
        }
    }
}
