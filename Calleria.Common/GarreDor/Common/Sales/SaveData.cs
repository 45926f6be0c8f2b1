using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;

namespace GarreDor.Common
{
    /// <summary>
    /// Saves the lines of a transaction: works out each line's amounts and tax (SaveCurrentRow),
    /// the header totals (CalculateTotal), and writes the bill (SaveTransaction: transaction 13,
    /// the sales order, into salesorder_header and salesorder_detail).
    /// </summary>
    public class SaveData
    {
        public const int SalesOrder = 13;
        private readonly int RowMode;

        /// <summary>rowMode: the grid's row mode (1 new, 2 edit, 3 delete).</summary>
        public SaveData(int rowMode)
        {
            RowMode = rowMode;
        }

        private static decimal Dec(string value)
        {
            decimal d;
            return decimal.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out d) ? d : 0;
        }

        /// <summary>True when the saved bill is already billed (soh_billmode 1), so it can no longer change.</summary>
        public bool ChkBillMode(long seqno, int tranId, List<KeyValuePair> billInformation = null)
        {
            if (seqno == 0 || tranId != SalesOrder)
            {
                return false;
            }
            using (SqlConnection con = new SqlConnection(GlobalVariables.ConnectionString))
            using (SqlCommand cmd = new SqlCommand("select soh_billmode from salesorder_header where soh_seqno=@seqno", con))
            {
                cmd.Parameters.AddWithValue("@seqno", seqno);
                con.Open();
                object mode = cmd.ExecuteScalar();
                return mode != null && mode != DBNull.Value && Convert.ToInt32(mode) == 1;
            }
        }

        public bool SaveCurrentRow(int tranId, TransactionHeaderData header, TransactionData row)
        {
            return SaveCurrentRow(tranId, header, row, null, false, false);
        }

        public bool SaveCurrentRow(int tranId, TransactionHeaderData header, TransactionData row, bool auto, bool noMessage = false)
        {
            return SaveCurrentRow(tranId, header, row, null, auto, noMessage);
        }

        /// <summary>
        /// Checks the line and works out its amounts (Calculations), with its tax % read from
        /// tax_master by TaxCode when the line has none. A deleted line needs no check. False when
        /// the line has no product or no quantity.
        /// </summary>
        public bool SaveCurrentRow(int tranId, TransactionHeaderData header, TransactionData row, List<KeyValuePair> billInformation, bool auto, bool noMessage)
        {
            if (RowMode == 3)
            {
                return true;
            }
            if (row.ProductCode <= 0 || Dec(row.Qty) + Dec(row.Free) <= 0)
            {
                return false;
            }
            if (row.CompanyCode == 0)
            {
                row.CompanyCode = header.CompanyCode;
            }
            if (row.TaxPercentage == 0 && row.CGSTPercentage == 0 && row.TaxCode > 0)
            {
                using (SqlConnection con = new SqlConnection(GlobalVariables.ConnectionString))
                using (SqlCommand cmd = new SqlCommand("select tax_vat, tax_CGST from tax_master where tax_code=@taxcode", con))
                {
                    cmd.Parameters.AddWithValue("@taxcode", row.TaxCode);
                    DataTable tax = new DataTable();
                    new SqlDataAdapter(cmd).Fill(tax);
                    if (tax.Rows.Count > 0)
                    {
                        row.TaxPercentage = Convert.ToDecimal(tax.Rows[0]["tax_vat"]);
                        row.CGSTPercentage = Convert.ToDecimal(tax.Rows[0]["tax_CGST"]);
                    }
                }
            }
            new Calculations(row, tranId, !noMessage);
            return true;
        }

        public void CalculateTotal(int tranId, TransactionHeaderData header, ObservableCollection<TransactionData> rows)
        {
            CalculateTotal(tranId, header, rows, false, false, false);
        }

        /// <summary>The header's NetAmount (the lines' net amounts) and DiscountAmount (all their discounts).</summary>
        public void CalculateTotal(int tranId, TransactionHeaderData header, ObservableCollection<TransactionData> rows, bool auto, bool noMessage, bool keepDiscount)
        {
            IEnumerable<TransactionData> lines = rows.Where(r => r.ProductCode > 0);
            header.DiscountAmount = lines.Sum(r => r.DiscountAmount + r.SchDiscountAmount + r.CashDiscAmt);
            header.NetAmount = lines.Sum(r => r.Amount);
        }

        /// <summary>Transaction 18 bills each company apart: the totals of each bill in billInformation over its company's lines.</summary>
        public void CalculateCompanyWiseSummary(int tranId, ObservableCollection<TransactionData> rows, bool auto, List<KeyValuePair> billInformation)
        {
            foreach (KeyValuePair bill in billInformation)
            {
                TransactionHeaderData header = bill.Value as TransactionHeaderData;
                if (header != null)
                {
                    CalculateTotal(tranId, header, new ObservableCollection<TransactionData>(rows.Where(r => r.CompanyCode == header.CompanyCode)));
                }
            }
        }

        /// <summary>
        /// Before a sales line is edited its credit-note adjustment would be undone; lines here carry
        /// none (no credit-note tables in this build), so the edit goes on unless the bill is billed.
        /// </summary>
        public bool RevertCreditNoteRowDetail(int tranId, TransactionHeaderData header, TransactionData row)
        {
            return !ChkBillMode(header.Seqno, tranId);
        }

        private static string Reply(bool success, string message)
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(new Dictionary<string, object> { { "result", success ? "Success" : "Failed" }, { "Message", message } });
        }

        /// <summary>Whether a line may be edited, as {"result","Message"}: not once the bill is billed.</summary>
        public string ValidateEditRow(int tranId, TransactionData row)
        {
            return Reply(!ChkBillMode(row.Seqno, tranId), "Bill already billed, line can't be edited");
        }

        /// <summary>Whether a line may be deleted, as {"result","Message"}: not once the bill is billed.</summary>
        public string ValidateDeleteRow(int tranId, TransactionData row)
        {
            return Reply(!ChkBillMode(row.Seqno, tranId), "Bill already billed, line can't be deleted");
        }

        /// <summary>
        /// False when the product's type (Prdd_Type of getProductData) is listed in the setting
        /// TranNotAllowedProdType&lt;tranId&gt; (comma separated) of the configuration table.
        /// </summary>
        public bool ValidateProductAllowedToTransaction(int tranId, DataRow product)
        {
            string types = GlobalVariables.GetConfiguration("TranNotAllowedProdType" + tranId);
            string type = product.Table.Columns.Contains("Prdd_Type") ? product["Prdd_Type"].ToString().Trim() : "";
            return type.Length == 0 || !types.Split(',').Select(t => t.Trim()).Contains(type);
        }

        /// <summary>Writes a line's due quantity (DueQty) to its saved sales order line.</summary>
        public void SaveDueQty(TransactionData row, TransactionHeaderData header)
        {
            using (SqlConnection con = new SqlConnection(GlobalVariables.ConnectionString))
            using (SqlCommand cmd = new SqlCommand("update salesorder_detail set sod_dueqty=@due where sod_seqno=@seqno and sod_sno=@sno", con))
            {
                cmd.Parameters.AddWithValue("@due", Dec(row.DueQty));
                cmd.Parameters.AddWithValue("@seqno", header.Seqno);
                cmd.Parameters.AddWithValue("@sno", row.Sno);
                con.Open();
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>Stores the offer of a product batch in offer_master, replacing the batch's earlier offer.</summary>
        public void SaveOffer(OfferData offer)
        {
            using (SqlConnection con = new SqlConnection(GlobalVariables.ConnectionString))
            using (SqlCommand cmd = new SqlCommand("delete from offer_master where off_prodcode=@prod and off_batchid=@batch; insert into offer_master (off_companyid, off_prodcode, off_batchid, off_offer1qty, off_offer1fqty, off_offer1dis, off_offer2qty, off_offer2fqty, off_offer2dis) values (@cmp, @prod, @batch, @q1, @f1, @d1, @q2, @f2, @d2)", con))
            {
                cmd.Parameters.AddWithValue("@cmp", offer.CompanyCode);
                cmd.Parameters.AddWithValue("@prod", offer.ProductCode);
                cmd.Parameters.AddWithValue("@batch", offer.BatchCode);
                cmd.Parameters.AddWithValue("@q1", offer.Offer1Qty);
                cmd.Parameters.AddWithValue("@f1", offer.Offer1Free);
                cmd.Parameters.AddWithValue("@d1", offer.Offer1Disc);
                cmd.Parameters.AddWithValue("@q2", offer.Offer2Qty);
                cmd.Parameters.AddWithValue("@f2", offer.Offer2Free);
                cmd.Parameters.AddWithValue("@d2", offer.Offer2Disc);
                con.Open();
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Writes a sales order (transaction 13): its header with the next bill number of the company
        /// and year, then its lines, in one database transaction. Sets header.Seqno and Billno.
        /// </summary>
        public void SaveTransaction(int tranId, TransactionHeaderData header, ObservableCollection<TransactionData> rows, bool auto = false)
        {
            if (tranId != SalesOrder)
            {
                throw new NotSupportedException("Transaction " + tranId + " is saved by its own screen.");
            }
            using (SqlConnection con = new SqlConnection(GlobalVariables.ConnectionString))
            {
                con.Open();
                SqlTransaction tran = con.BeginTransaction();
                SqlCommand cmd = new SqlCommand("", con, tran);
                cmd.CommandText = "select isnull(max(soh_billno),0)+1 from salesorder_header where soh_companyid=@cmp and soh_tranyear=@year";
                cmd.Parameters.AddWithValue("@cmp", header.CompanyCode);
                cmd.Parameters.AddWithValue("@year", header.TranYear ?? "");
                header.Billno = Convert.ToInt32(cmd.ExecuteScalar());
                cmd.CommandText = "insert into salesorder_header (soh_billno, soh_billdate, soh_customercode, soh_companyid, soh_tranyear, soh_billmode, soh_remarks, soh_drname, soh_weborderno, soh_webapiid, soh_weborderdate, soh_netamount, soh_discountamount) values (@billno, @billdate, @code, @cmp, @year, 0, @remarks, @drname, @weborderno, @webapiid, @weborderdate, @net, @disc); select scope_identity()";
                cmd.Parameters.AddWithValue("@billno", header.Billno);
                cmd.Parameters.AddWithValue("@billdate", header.BillDate ?? "");
                cmd.Parameters.AddWithValue("@code", header.Code);
                cmd.Parameters.AddWithValue("@remarks", header.Remarks ?? "");
                cmd.Parameters.AddWithValue("@drname", header.DrName ?? "");
                cmd.Parameters.AddWithValue("@weborderno", header.Weborderno ?? "");
                cmd.Parameters.AddWithValue("@webapiid", header.WeborderAPIId);
                cmd.Parameters.AddWithValue("@weborderdate", header.webOrderDate ?? "");
                cmd.Parameters.AddWithValue("@net", header.NetAmount);
                cmd.Parameters.AddWithValue("@disc", header.DiscountAmount);
                header.Seqno = Convert.ToInt64(cmd.ExecuteScalar());
                foreach (TransactionData row in rows)
                {
                    SqlCommand line = new SqlCommand("insert into salesorder_detail (sod_seqno, sod_billno, sod_sno, sod_product_code, sod_batchcode, sod_qty, sod_free, sod_rate, sod_mrp, sod_baseunit, sod_taxcode, sod_taxamount, sod_amount, sod_companyid, sod_tranyear) values (@seqno, @billno, @sno, @prod, @batch, @qty, @free, @rate, @mrp, @baseunit, @taxcode, @tax, @amount, @cmp, @year)", con, tran);
                    line.Parameters.AddWithValue("@seqno", header.Seqno);
                    line.Parameters.AddWithValue("@billno", header.Billno);
                    line.Parameters.AddWithValue("@sno", row.Sno);
                    line.Parameters.AddWithValue("@prod", row.ProductCode);
                    line.Parameters.AddWithValue("@batch", row.BatchCode);
                    line.Parameters.AddWithValue("@qty", Dec(row.Qty));
                    line.Parameters.AddWithValue("@free", Dec(row.Free));
                    line.Parameters.AddWithValue("@rate", row.Rate);
                    line.Parameters.AddWithValue("@mrp", row.MRPRate);
                    line.Parameters.AddWithValue("@baseunit", row.BaseUnit);
                    line.Parameters.AddWithValue("@taxcode", row.TaxCode);
                    line.Parameters.AddWithValue("@tax", row.TaxAmount);
                    line.Parameters.AddWithValue("@amount", row.Amount);
                    line.Parameters.AddWithValue("@cmp", row.CompanyCode == 0 ? header.CompanyCode : row.CompanyCode);
                    line.Parameters.AddWithValue("@year", header.TranYear ?? "");
                    line.ExecuteNonQuery();
                }
                tran.Commit();
            }
        }
    }
}
