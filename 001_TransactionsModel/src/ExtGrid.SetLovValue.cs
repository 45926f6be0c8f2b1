/*
 * Maps a row chosen in a lookup list onto one TransactionData line of the grid. Which lookup
 * columns it copies depends on the edited column name, then on TransactionId and on configuration
 * flags read through GetConfiguration. The target line is the grid item at CurrentRowIndex unless
 * one is passed in; the product pick for TransactionId 2 and 23 uses this to call back into the
 * method with the product's newest batch, so the batch rules run on the same line. The Batch case
 * does most of the work: it checks the batch's active state, godown, bill age and expiry, copies
 * rates, and then passes the line to SetRate, SetTaxHSNCode, SetCstTax and SetGSTExempted before
 * the fixed zero-tax overrides. Several branches run their own database queries, and the method
 * writes the shared RowOperationFinished and BlnBatchChanged flags and reads oldBatchCode,
 * RowMode, HeaderData and TranData.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace TransactionsModel
{
    public partial class ExtGrid : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Copies the fields of the picked lookup row into the grid row for the column that was
        /// edited, and applies the stock, expiry, batch and tax rules for the current
        /// TransactionId. Returns false when the pick is rejected; rejected picks clear the code
        /// and name that were just set. Any exception is shown as a warning and logged, and the
        /// method then returns false.
        /// </summary>
        public bool SetLovValue(DataRowView dr, string ColumnName, GarreDor.Common.TransactionData TData = null)
        {
            // Starts as success, and only rejection branches, helper calls whose result is
            // assigned to it, and the catch turn it false. So a non-null row for a column name
            // with no matching case returns true.
            bool retval = true;

            try
            {



                // A null row goes to the else branch at the end, where OrderNo is the only column
                // that can return true.
                if (dr != null)
                {


                    GarreDor.Common.TransactionData selectedRow;

                    // With no explicit line, the grid item at CurrentRowIndex is used. The as-cast
                    // yields null for an item of any other type, and the first member access then
                    // throws into the outer catch, which returns false.
                    if (TData == null)
                        selectedRow = myGrid.Items[CurrentRowIndex] as GarreDor.Common.TransactionData;
                    else
                        selectedRow = TData;

                    // Each case reads its own fixed set of columns from dr. A column missing from
                    // the lookup table makes the indexer throw, and so does text that int.Parse,
                    // decimal.Parse or bool.Parse cannot read. Both end in the outer catch with a
                    // warning and false, unless an inner empty catch swallows the failure first.
                    switch (ColumnName)
                    {
                        case "ProductName":
                            if (TransactionId == 19)//repack
                            {
                                // PTR is loaded with the product's weight per unit before
                                // SetProductValue runs. The Batch case skips its own PTR
                                // assignment for TransactionId 19, so this value stays on the line
                                // after a batch is picked.
                                selectedRow.PTR = decimal.Parse(dr["Prod_weightperunit"].ToString());
                            }
                            // The product case returns what SetProductValue returns. The result of
                            // the automatic batch load further down is not assigned, so a batch
                            // rejected there does not change this value.
                            retval = SetProductValue(selectedRow, dr["prod_code"].ToString());


                            if (TransactionId == 2 || TransactionId == 23)
                            {

                                // The flag must equal "1" exactly. The newest batch of the
                                // product, by highest bat_batchid, becomes the line's BatchCode
                                // before its details are fetched.
                                if (GarreDor.Common.GlobalVariables.GetConfiguration("AutoLoadLastBatch").Equals("1"))
                                {
                                    selectedRow.BatchCode = GarreDor.Common.CommonUtil.ConvertToInt((new GarreDor.Common.DatabaseUtil().GetValue("Select  Top 1 bat_batchid from batch_master where bat_prodCode=" + selectedRow.ProductCode + " Order by Bat_batchid desc ", "", false)).ToString());





                                    // The stored procedure getLovQuery, called with lovid "batch",
                                    // returns the text of the batch lookup query in its Query
                                    // column. Reusing that query means the recursive call receives
                                    // a row with the same columns as a row picked from the batch
                                    // list.
                                    List<GarreDor.Common.KeyValuePair> Inputparameters = new List<GarreDor.Common.KeyValuePair>();
                                    Inputparameters.Add(new GarreDor.Common.KeyValuePair("@lovid", "batch"));
                                    DataTable dtBatch = new GarreDor.Common.DatabaseUtil().ExecuteDataSetProcedure("getLovQuery", Inputparameters, false).Tables[0];

                                    if (dtBatch != null && dtBatch.Rows.Count > 0)
                                    {
                                        // The template is completed by text substitution and then
                                        // narrowed to the chosen batch and to batches that allow
                                        // sales. Because the appended text starts with " and", the
                                        // template must end inside a WHERE clause. Example:
                                        // template "x from t where p=<<PRODUCTCODE>>", product 57
                                        // and batch 9 give "Select x from t where p=57 and
                                        // bat_allowsales=1 and bat_batchid=9".
                                        string Query = "Select " + dtBatch.Rows[0]["Query"].ToString().Replace("<<PRODUCTCODE>>", selectedRow.ProductCode.ToString()) + " and bat_allowsales=1 and bat_batchid=" + selectedRow.BatchCode.ToString();

                                        // <<COMPANYCODE>> is filled in after the product and batch
                                        // parts, from the global companyCode.
                                        Query = Query.Replace("<<COMPANYCODE>>", GarreDor.Common.GlobalVariables.companyCode.ToString());


                                        DataTable dt = new GarreDor.Common.DatabaseUtil().ExecuteQuery(Query, false);
                                        // If the newest batch does not allow sales, the query
                                        // returns no row. The line then keeps the BatchCode set
                                        // above but gets none of the batch details.
                                        if (dt != null && dt.Rows.Count > 0)
                                        {
                                            // IndexOf on the first row is 0, so this takes
                                            // position 0 of the table's default view as the row
                                            // the Batch case will read.
                                            DataRowView dr1 = dt.DefaultView[dt.Rows.IndexOf(dt.Rows[0])];

                                            // The recursive call passes selectedRow as TData, so it
                                            // fills the same row as the product. All
                                            // the Batch-case checks, such as inactive batch and
                                            // expiry, apply to the loaded batch.
                                            SetLovValue(dr1, "Batch", selectedRow);



                                        }

                                    }
                                }
                            }

                            // For VerticalId 13 the line is read again from the grid at
                            // CurrentRowIndex, even when a line was passed in, so the product-code
                            // check below looks at the grid's current item.
                            if (GarreDor.Common.GlobalVariables.VerticalId == 13)
                                selectedRow = myGrid.Items[CurrentRowIndex] as GarreDor.Common.TransactionData;

                            // RowOperationFinished is cleared only when the product code ended up
                            // positive. A product code of 0 leaves the flag as it was.
                            if (selectedRow.ProductCode > 0)
                            {
                                RowOperationFinished = false;

                            }
                            break;
                        case "Packing":
                            // int.Parse throws on an empty or non-numeric packingcode, which ends
                            // in the outer catch with false.
                            selectedRow.PackingCode = int.Parse(dr["packingcode"].ToString());
                            selectedRow.Packing = dr["packingname"].ToString();
                            break;
                        case "OrderNo":

                            // The order number and its date come from different columns for the
                            // two groups of TransactionId, and MFRDate holds the bill or invoice
                            // date text. Any other TransactionId sets nothing and still returns
                            // true.
                            if (TransactionId == 9 || TransactionId == 29 || TransactionId == 30)
                            {
                                selectedRow.MFRDate = dr["billdate"].ToString();
                                selectedRow.OrderNo = dr["Billno"].ToString();
                            }
                            else if ((TransactionId == 5) || (TransactionId == 28) || (TransactionId == 31))
                            {


                                selectedRow.MFRDate = dr["invdate"].ToString();
                                selectedRow.OrderNo = dr["ph_invno"].ToString();
                            }

                            break;

                        case "Batch":

                            // In RowMode 2, BlnBatchChanged records whether the picked batch
                            // differs from oldBatchCode. For example, oldBatchCode 12 with a pick
                            // of 12 gives false, and a pick of 15 gives true. Other modes leave
                            // the flag untouched.
                            if (RowMode == 2)
                            {
                                if (oldBatchCode == int.Parse(dr["bat_batchid"].ToString()))
                                {
                                    BlnBatchChanged = false;
                                }
                                else
                                {
                                    BlnBatchChanged = true;
                                }

                            }

                            // For TransactionId 2 and 3, a lookup row without bat_batchno is
                            // handled as a matrix row. Only rates, matrix code, caption, batch id
                            // and stock are copied, and the break skips every later check and
                            // SetRate. Any other TransactionId falls through to the bat_batchno
                            // read below.
                            if (!dr.Row.Table.Columns.Contains("bat_batchno"))
                            {
                                if (TransactionId == 2 || TransactionId == 3)
                                {


                                    // Rates are copied only for a positive batch id. A row with id
                                    // 0 or less keeps the line's existing rates but still gets its
                                    // caption, id and stock.
                                    if (int.Parse(dr["bat_batchid"].ToString()) > 0)
                                    {

                                        selectedRow.SRate = GarreDor.Common.CommonUtil.ConvertToDecimal(dr["bat_salerate"].ToString());
                                        selectedRow.PRate = GarreDor.Common.CommonUtil.ConvertToDecimal(dr["bat_Purrate"].ToString());
                                        // Rate is set from the purchase rate here, the same value
                                        // as PRate.
                                        selectedRow.Rate = GarreDor.Common.CommonUtil.ConvertToDecimal(dr["bat_Purrate"].ToString());
                                        selectedRow.MRPRate = GarreDor.Common.CommonUtil.ConvertToDecimal(dr["bat_mrp"].ToString());
                                    }
                                    selectedRow.Matrixcode = dr["bat_Matrix"].ToString();
                                    // The caption text marks line breaks with the two characters
                                    // backslash and n. They are replaced by Environment.NewLine
                                    // before the caption is stored.
                                    selectedRow.Batch = dr["MatrixCaption"].ToString().Replace("\\n", Environment.NewLine);
                                    selectedRow.BatchCode = GarreDor.Common.CommonUtil.ConvertToInt(dr["bat_batchid"].ToString());
                                    selectedRow.CurrentStock = GarreDor.Common.CommonUtil.ConvertToDecimal(dr["Stock"].ToString());
                                    break;
                                }


                            }
                            selectedRow.Batch = dr["bat_batchno"].ToString();
                            selectedRow.BatchCode = int.Parse(dr["bat_batchid"].ToString());


                            // A company code already on the line wins. The batch's company is
                            // taken only when the line has 0.
                            if (selectedRow.CompanyCode == 0)
                                selectedRow.CompanyCode = GarreDor.Common.CommonUtil.ConvertToInt(dr["bat_companyid"].ToString());


                            // The listed TransactionIds read tax from the tax_code,
                            // tax_description and tax_type columns, and all others read ptax,
                            // ptaxdesc and pttaxtype. TransactionId 20 and 22 join the first group
                            // only when HeaderData.PurImportNo is 0. The HSN, CST, exemption and
                            // zero-tax steps further down can still replace this tax.
                            if (TransactionId == 1 || TransactionId == 28 || TransactionId == 30 || TransactionId == 7 || TransactionId == 18 || TransactionId == 8 || TransactionId == 11 || TransactionId == 14 || TransactionId == 9 || (TransactionId == 20 && HeaderData.PurImportNo == 0) || (TransactionId == 22 && HeaderData.PurImportNo == 0))
                            {
                                selectedRow.TaxCode = int.Parse(dr["tax_code"].ToString());
                                selectedRow.Tax = dr["tax_description"].ToString();
                                selectedRow.Taxtype = int.Parse(dr["tax_type"].ToString());
                            }
                            else
                            {
                                selectedRow.TaxCode = int.Parse(dr["ptax"].ToString());
                                selectedRow.Tax = dr["ptaxdesc"].ToString();
                                selectedRow.Taxtype = int.Parse(dr["pttaxtype"].ToString());
                            }
                            selectedRow.CurrentStock = decimal.Parse(dr["bat_qty"].ToString());

                            // bool.Parse accepts only True or False text in any letter case, which
                            // is the text a boolean column gives. An inactive batch is rejected
                            // only for the TransactionIds listed next; others carry on with it.
                            if (!bool.Parse(dr["bat_allowsales"].ToString()))
                            {
                                if (TransactionId == 1 || TransactionId == 7 || TransactionId == 18 || TransactionId == 8 || TransactionId == 11 || TransactionId == 14)
                                {
                                    // AutoScreen suppresses the alert but not the rejection. The
                                    // break leaves the switch with stock, tax and company already
                                    // written to the line; only BatchCode and Batch are cleared.
                                    if (!AutoScreen)
                                        GarreDor.Common.AppMessages.DisplayAlertMessage(null, "Batch is Inactive , please select another one");
                                    retval = false;
                                    selectedRow.BatchCode = 0;
                                    selectedRow.Batch = "";
                                    break;
                                }
                            }


                            if (TransactionId == 1 || TransactionId == 7 || TransactionId == 18 || TransactionId == 8 || TransactionId == 11 || TransactionId == 14)
                            {
                                // The godown check runs only when the lookup row has a
                                // Godown_allowbilling column. Any value other than the exact text
                                // "1" rejects the batch, as an inactive batch is rejected.
                                if (dr.Row.Table.Columns.Contains("Godown_allowbilling"))
                                {
                                    if (dr["Godown_allowbilling"].ToString() != "1")
                                    {
                                        if (!AutoScreen)
                                            GarreDor.Common.AppMessages.DisplayAlertMessage(null, "Godown is Inactive, please select another one");
                                        retval = false;
                                        selectedRow.BatchCode = 0;
                                        selectedRow.Batch = "";
                                        break;
                                    }
                                }
                            }



                            if (dr.Row.Table.Columns.Contains("Bat_EANCODE"))
                            {

                                // The EAN code is copied whenever the column text is non-empty. An
                                // empty value leaves the line's previous EANCODE in place.
                                if (!string.IsNullOrEmpty(dr["Bat_EANCODE"].ToString()) || dr["Bat_EANCODE"].ToString() == "0")
                                {
                                    selectedRow.EANCODE = dr["Bat_EANCODE"].ToString();
                                }
                            }
                            if (dr.Row.Table.Columns.Contains("bat_Matrix"))
                            {
                                selectedRow.Matrixcode = dr["bat_Matrix"].ToString();
                            }
                            // For Producttype 2 the matrix caption replaces the batch number shown
                            // in Batch, with the same line-break conversion as above.
                            if (dr.Row.Table.Columns.Contains("MatrixCaption") && selectedRow.Producttype == 2)
                            {
                                selectedRow.Batch = dr["MatrixCaption"].ToString().Replace("\\n", Environment.NewLine);
                            }



                            // STax always comes from the batch's tax_code columns, whichever
                            // source TaxCode used above. So a lookup row without tax_code fails
                            // here for every TransactionId.
                            selectedRow.STaxCode = int.Parse(dr["tax_code"].ToString());
                            selectedRow.STax = dr["tax_description"].ToString();

                            // These reads use int.Parse, so bat_mfrcode, Bat_MarketCode and
                            // Bat_baseunit must be present and numeric for the pick to succeed.
                            // BaseUnit is used below as the divisor for sale rates.
                            selectedRow.MFR = dr["MFR"].ToString();
                            selectedRow.MfrCode = int.Parse(dr["bat_mfrcode"].ToString());
                            selectedRow.Marketby = dr["market"].ToString();
                            selectedRow.MarketCode = int.Parse(dr["Bat_MarketCode"].ToString());
                            selectedRow.BaseUnit = int.Parse(dr["Bat_baseunit"].ToString());




                            selectedRow.Offer = dr["bat_offerinfo"].ToString();

                            // For TransactionId 9 and 29, with BatchFrmSales on and a positive
                            // SRonlyAllowDays, a batch whose bill is older than that many days is
                            // rejected. Example: a limit of 30 and a bill 40 days before today
                            // give span.Days 40, which is over 30, so the line is cleared. A bill
                            // exactly 30 days old passes.
                            if (TransactionId == 9 || TransactionId == 29)
                            {
                                if (GarreDor.Common.GlobalVariables.GetConfiguration("BatchFrmSales").Equals("1") && GarreDor.Common.CommonUtil.ConvertToInt(GarreDor.Common.GlobalVariables.GetConfiguration("SRonlyAllowDays")) > 0)
                                {
                                    // Any failure inside, such as a missing or unreadable
                                    // Billdate, is swallowed by the empty catch, and the age check
                                    // is skipped without rejecting.
                                    try
                                    {
                                        DateTime _billdate = DateTime.Parse(dr["Billdate"].ToString());
                                        // _today is today's date at midnight, so the difference
                                        // counts whole days back to the bill date.
                                        DateTime _today = new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day);




                                        TimeSpan span = _today.Subtract(_billdate);
                                        int days = span.Days;

                                        if (days > GarreDor.Common.CommonUtil.ConvertToInt(GarreDor.Common.GlobalVariables.GetConfiguration("SRonlyAllowDays")))
                                        {
                                            GarreDor.Common.AppMessages.DisplayAlertMessage(null, "Sales Date is above " + GarreDor.Common.GlobalVariables.GetConfiguration("SRonlyAllowDays").ToString() + " , Can't Return This Batch");
                                            retval = false;
                                            selectedRow.BatchCode = 0;
                                            selectedRow.Batch = "";
                                            break;
                                        }




                                    }
                                    catch { }
                                }

                            }



                            // bat_expiry is kept as raw text until it is parsed. If parsing fails
                            // below, that raw text is what the line stores.
                            string Expiry = dr["bat_expiry"].ToString();

                            // The expiry rules run only when the grid's Expiry column property has
                            // a non-zero width. Otherwise the else branch below only reformats the
                            // value.
                            if (DataProperty.CurrentProperty("Expiry").ColumnWidth != 0)
                            {
                                if (!string.IsNullOrEmpty(Expiry))
                                {

                                    try
                                    {


                                        DateTime Expdt = (DateTime.Parse(Expiry));
                                        // Expiry is reformatted as two-digit month, slash,
                                        // four-digit year. That text is both stored on the line
                                        // and fed to ChangeDateFormat below.
                                        Expiry = Expdt.ToString("MM/yyyy");


                                        // Expdt1 is the first day of the current month, and an
                                        // expiry on or before it counts as expired. So a batch
                                        // expiring on the first of this month is rejected, while
                                        // one expiring on the second passes this test.
                                        DateTime Expdt1 = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);


                                        // Expiry rejection and warnings apply only to
                                        // TransactionId 1, 7, 18, 8 and 11, and to 22 when
                                        // PurImportNo is 0. Other TransactionIds keep the
                                        // reformatted expiry with no checks.
                                        if (TransactionId == 1 || TransactionId == 7 || TransactionId == 18 || TransactionId == 8 || TransactionId == 11 || (TransactionId == 22 && HeaderData.PurImportNo == 0))
                                        {
                                            if (DateTime.Compare(Expdt, Expdt1) <= 0)
                                            {
                                                if (!AutoScreen)
                                                    GarreDor.Common.AppMessages.DisplayAlertMessage(null, "Batch is Expired , Can't Bill This Batch");
                                                retval = false;
                                                selectedRow.BatchCode = 0;
                                                selectedRow.Batch = "";
                                                break;
                                            }



                                            // strExpiry is the month-year text after
                                            // ValidateFuncions.ChangeDateFormat. It is what the
                                            // two day-window checks below parse.
                                            string strExpiry = new GarreDor.Common.ValidateFuncions().ChangeDateFormat(Expiry);


                                            // AllowExpiryDaysSA gives the minimum number of days
                                            // left before expiry, and an empty or blank value
                                            // counts as 0. Non-numeric text makes int.Parse throw
                                            // into the empty catch, which skips the remaining
                                            // expiry checks.
                                            string Ondate = GarreDor.Common.GlobalVariables.GetConfiguration("AllowExpiryDaysSA").ToString();
                                            if (string.IsNullOrEmpty(Ondate) || Ondate.Trim().Length == 0)
                                                Ondate = "0";
                                            int Expday = int.Parse(Ondate);

                                            // d is today plus that many days. With 0 the window
                                            // reduces to expiry at or before the current moment,
                                            // because DateTime.Now is never earlier than today.
                                            DateTime d = System.Convert.ToDateTime(DateTime.Today);
                                            Int64 days = System.Convert.ToInt64(Expday);
                                            d = d.AddDays(days);

                                            // Example: AllowExpiryDaysSA 90 with an expiry 60 days
                                            // ahead falls inside the window. spand is measured
                                            // from the current time, so at midday the alert
                                            // reports 59 days, because TimeSpan.Days drops the
                                            // partial day.
                                            if (DateTime.Parse(strExpiry) <= DateTime.Now || DateTime.Parse(strExpiry) <= d)
                                            {
                                                TimeSpan spand = DateTime.Parse(strExpiry).Subtract(DateTime.Now);
                                                if (!AutoScreen)
                                                    GarreDor.Common.AppMessages.DisplayAlertMessage(null, "This batch Going to Expired within " + spand.Days + " Days" + Environment.NewLine + "Minimum Expiry Day Should be " + Expday.ToString() + " Days");
                                                // Only SkipExpiryDaysSA equal to "0" turns the
                                                // warning into a rejection. Either way the case ends
                                                // at one of these breaks. A batch inside the window
                                                // therefore never reaches the alert check, the
                                                // Expiry assignment, the rate copying, SetRate or
                                                // the tax overrides below.
                                                if (GarreDor.Common.GlobalVariables.GetConfiguration("SkipExpiryDaysSA").Equals("0"))
                                                {
                                                    retval = false;
                                                    selectedRow.BatchCode = 0;
                                                    selectedRow.Batch = "";
                                                    break;
                                                }
                                                break;

                                            }




                                            // AlertExpiryDaysSA sets a second window, computed the
                                            // same way, that only warns. Hitting it shows an alert
                                            // and a tooltip unless AutoScreen is set, and it never
                                            // rejects the batch.
                                            string Ondates = GarreDor.Common.GlobalVariables.GetConfiguration("AlertExpiryDaysSA").ToString();
                                            if (string.IsNullOrEmpty(Ondates) || Ondates.Trim().Length == 0)
                                                Ondates = "0";
                                            int Expdays = int.Parse(Ondates);

                                            DateTime da = System.Convert.ToDateTime(DateTime.Today);
                                            Int64 daysd = System.Convert.ToInt64(Expdays);
                                            da = da.AddDays(daysd);

                                            if (DateTime.Parse(strExpiry) <= DateTime.Now || DateTime.Parse(strExpiry) <= da)
                                            {
                                                if (!AutoScreen)
                                                {
                                                    GarreDor.Common.AppMessages.DisplayAlertMessage(null, "Minimum Expiry Day Should be " + Expdays.ToString() + " Days");

                                                    ShowToolTipMessage("Minimum Expiry Day Should be " + Expdays.ToString() + " Days");
                                                }

                                            }

                                        }
                                    }

                                    catch { }
                                }
                            }
                            else
                                if (!string.IsNullOrEmpty(Expiry))
                                {

                                    // With the Expiry column hidden the value is only reformatted.
                                    // Unreadable text stays raw, and no check runs.
                                    try
                                    {


                                        DateTime Expdt = (DateTime.Parse(Expiry));
                                        Expiry = Expdt.ToString("MM/yyyy");

                                    }
                                    catch { }
                                }

                            // This line is reached only when no break above ended the case.
                            // Rejected batches and batches inside the minimum-expiry window keep
                            // the line's previous Expiry.
                            selectedRow.Expiry = Expiry;

                            // These TransactionIds price per base unit: the sale rate is divided
                            // by BaseUnit, and a BaseUnit of 0 or less counts as 1. Example: sale
                            // rate 120 and BaseUnit 12 give Rate 10. TransactionId 20 switches to
                            // the MRP, divided the same way, when ExpiryRateBasedMRP is "1" and
                            // the MRP is positive.
                            if (TransactionId == 1 || TransactionId == 7 || TransactionId == 18 || TransactionId == 8 || TransactionId == 11 || TransactionId == 14 || TransactionId == 9 || TransactionId == 29 || TransactionId == 20 || TransactionId == 24 || TransactionId == 30)
                            {


                                int UnitPer = selectedRow.BaseUnit > 0 ? selectedRow.BaseUnit : 1;
                                selectedRow.Rate = decimal.Parse(dr["bat_salerate"].ToString()) / UnitPer;

                                if (GarreDor.Common.GlobalVariables.GetConfiguration("ExpiryRateBasedMRP").ToString().Equals("1") && TransactionId == 20 && GarreDor.Common.CommonUtil.ConvertToDecimal(dr["bat_mrp"].ToString()) > 0)
                                    selectedRow.Rate = decimal.Parse(dr["bat_mrp"].ToString()) / UnitPer;
                            }
                            else
                            {
                                // All other TransactionIds use the purchase rate as it stands, not
                                // divided by BaseUnit.
                                selectedRow.Rate = decimal.Parse(dr["bat_Purrate"].ToString());
                            }

                            // Fut condition Replandsales screen Rate based on MRP
                            if (TransactionId == 22 && HeaderData.PurImportNo == 0 && GarreDor.Common.GlobalVariables.GetConfiguration("ReplCustBasedOnMRP").ToString().Equals("1") && GarreDor.Common.CommonUtil.ConvertToDecimal(dr["bat_mrp"].ToString()) > 0)
                            {
                                // This runs after the rate chosen above and replaces it with the
                                // MRP per base unit. For example, MRP 60 and BaseUnit 6 give Rate
                                // 10.
                                int UnitPer = selectedRow.BaseUnit > 0 ? selectedRow.BaseUnit : 1;

                                selectedRow.Rate = decimal.Parse(dr["bat_mrp"].ToString()) / UnitPer;
                            }


                            // SalDisPerc is taken from the batch whenever the column exists. It
                            // becomes the line's Discount only when BatchDiscountApply is "1", the
                            // value is positive, and the TransactionId is one of those listed.
                            if (dr.Row.Table.Columns.Contains("Bat_Saldisc"))
                            {
                                selectedRow.SalDisPerc = decimal.Parse(dr["Bat_Saldisc"].ToString());

                                if (GarreDor.Common.GlobalVariables.GetConfiguration("BatchDiscountApply").Equals("1") && selectedRow.SalDisPerc > 0)
                                {
                                    if (TransactionId == 1 || TransactionId == 7 || TransactionId == 18 || TransactionId == 8 || TransactionId == 11 || TransactionId == 24)
                                        selectedRow.Discount = selectedRow.SalDisPerc;
                                }
                            }
                            // SRate, PRate and MRPRate keep the batch's undivided values. So on
                            // lines priced per base unit, Rate differs from SRate by the BaseUnit
                            // factor.
                            selectedRow.SRate = decimal.Parse(dr["bat_salerate"].ToString());
                            selectedRow.PRate = decimal.Parse(dr["bat_Purrate"].ToString());
                            selectedRow.MRPRate = decimal.Parse(dr["bat_mrp"].ToString());

                            // CostRate uses decimal.Parse and must be readable. ActualCostRate
                            // goes through ConvertToDecimal instead.
                            selectedRow.CostRate = decimal.Parse(dr["Bat_CostRate"].ToString());
                            selectedRow.ActualCostRate = GarreDor.Common.CommonUtil.ConvertToDecimal(dr["Bat_ActualCostRate"].ToString());
                            // For TransactionId 19, PTR and PTS are left alone. PTR holds the
                            // weight per unit from the product pick, and PTS is set by the Reason
                            // pick.
                            if (TransactionId != 19)
                            {
                                selectedRow.PTR = decimal.Parse(dr["Bat_PTR"].ToString());
                                selectedRow.PTS = decimal.Parse(dr["Bat_PTS"].ToString());
                                // The empty catch lets lookup rows without Bat_MfrDate pass. For
                                // some TransactionIds, MFRDate is overwritten again further down.
                                try
                                {
                                    selectedRow.MFRDate = dr["Bat_MfrDate"].ToString();
                                }
                                catch { }
                            }
                            // For these TransactionIds, ActRate is the MRP when positive and
                            // otherwise the sale rate, RetailMargin copies Rate, and DedutPerc
                            // comes from configuration. TransactionId 5, 28 and 31 then override
                            // these: DedutPerc becomes 0, RetailMargin takes PRate, and the
                            // purchase rate is the fallback for ActRate.
                            if (TransactionId == 20 || TransactionId == 9 || TransactionId == 5 || TransactionId == 29 || TransactionId == 28 || TransactionId == 30 || TransactionId == 31)
                            {
                                selectedRow.DedutPerc = GarreDor.Common.CommonUtil.ConvertToDecimal(GarreDor.Common.GlobalVariables.GetConfiguration("Ratededutperpercentage").ToString());
                                if (selectedRow.MRPRate > 0)
                                {

                                    selectedRow.ActRate = selectedRow.MRPRate;
                                }
                                else
                                {
                                    selectedRow.ActRate = selectedRow.SRate;
                                }

                                selectedRow.RetailMargin = selectedRow.Rate;

                                if (TransactionId == 5 || TransactionId == 28 || TransactionId == 31)
                                {
                                    selectedRow.DedutPerc = 0;
                                    selectedRow.RetailMargin = selectedRow.PRate;

                                    if (selectedRow.MRPRate > 0)
                                    {

                                        selectedRow.ActRate = selectedRow.MRPRate;
                                    }
                                    else
                                    {
                                        selectedRow.ActRate = selectedRow.PRate;
                                    }

                                }
                            }
                            if (TransactionId == 9 || TransactionId == 29)
                            {
                                // With BatchFrmSales on, TransactionId 9 and 29 take the invoice
                                // number and bill date from the lookup row, replacing the MFRDate
                                // set just above.
                                if (GarreDor.Common.GlobalVariables.GetConfiguration("BatchFrmSales").Equals("1"))
                                {
                                    try
                                    {
                                        selectedRow.OrderNo = dr["InvNo"].ToString();
                                        selectedRow.MFRDate = dr["Billdate"].ToString();


                                        // When SRDifferentInvoiceBatch is "0", each pick must
                                        // carry the same invoice number as the first line in
                                        // TranData. A mismatch clears the batch, invoice and date
                                        // and ends the case. An empty TranData or a missing column
                                        // throws into the empty catch, which skips this check and
                                        // the discount load.
                                        if (GarreDor.Common.GlobalVariables.GetConfiguration("SRDifferentInvoiceBatch").Equals("0"))
                                        {
                                            if (selectedRow.OrderNo != TranData[0].OrderNo)
                                            {
                                                retval = false;
                                                selectedRow.BatchCode = 0;
                                                selectedRow.OrderNo = "";
                                                selectedRow.Batch = "";
                                                selectedRow.MFRDate = "";
                                                GarreDor.Common.AppMessages.DisplayAlertMessage("Different Invoice Batch Not allowed....!");
                                                break;
                                            }
                                        }


                                        if (GarreDor.Common.GlobalVariables.GetConfiguration("SRSalFrmBatDisload").Equals("1"))
                                        {
                                            // Discount is the sum of the line discount and the
                                            // cash discount, each converted with ConvertToInt.
                                            // SchDiscount comes from the scheme discount column.
                                            selectedRow.Discount = GarreDor.Common.CommonUtil.ConvertToInt(dr["sd_discountperc"].ToString()) + GarreDor.Common.CommonUtil.ConvertToInt(dr["CashDisc"].ToString());
                                            selectedRow.SchDiscount = GarreDor.Common.CommonUtil.ConvertToInt(dr["sd_SchDisPerc"].ToString());
                                        }

                                    }
                                    catch { }
                                }
                            }

                            // For TransactionId 5, 28 and 31, the supplier invoice number and date
                            // replace OrderNo and MFRDate. Rows without those columns are passed
                            // over by the empty catch.
                            if ((TransactionId == 5) || (TransactionId == 28) || (TransactionId == 31))
                            {
                                try
                                {
                                    selectedRow.OrderNo = dr["Bat_SupInvNo"].ToString();
                                    selectedRow.MFRDate = dr["Bat_SupInvDate"].ToString();
                                }
                                catch { }

                            }
                            if (TransactionId == 26)
                            {
                                // TransactionId 26 takes the godown code and name straight from
                                // the batch row.
                                selectedRow.GodownCode = GarreDor.Common.CommonUtil.ConvertToInt(dr["Bat_GodownId"].ToString());
                                selectedRow.Godown = dr["Godown_Name"].ToString();

                            }
                            if (TransactionId == 9 || TransactionId == 29 || TransactionId == 2 || TransactionId == 23 || TransactionId == 30)
                            {
                                // These TransactionIds fall back to the godown flagged
                                // Godown_isdefault when the batch has none. If that is 0 too, an
                                // alert is shown but the batch is not rejected. The name is then
                                // looked up by code in a separate query.
                                if (GarreDor.Common.CommonUtil.ConvertToInt(dr["Bat_GodownId"].ToString()) == 0)//Check If Default Godown Empty Then We Need To Assign it
                                {
                                    selectedRow.GodownCode = GarreDor.Common.CommonUtil.ConvertToInt((new GarreDor.Common.DatabaseUtil().GetValue(" Select Godown_code from Godown_Master where Godown_isdefault=1", "", false)).ToString());
                                    if (selectedRow.GodownCode == 0)
                                        GarreDor.Common.AppMessages.DisplayAlertMessage("Please Set Default Godown in Godown Master...!");

                                }
                                else
                                    selectedRow.GodownCode = GarreDor.Common.CommonUtil.ConvertToInt(dr["Bat_GodownId"].ToString());

                                selectedRow.Godown = (new GarreDor.Common.DatabaseUtil().GetValue("Select Godown_Name from godown_master where godown_code=" + selectedRow.GodownCode, "", false)).ToString();
                            }
                            if (TransactionId == 24)
                            {
                                // For TransactionId 24 with no HeaderData.DrCode, the product's
                                // barcode setting supplies a query template in which <<BATCHID>>
                                // is replaced by the batch id. The first result row puts
                                // barcodevalue into Reason and barcodevaluewithbcmd into Remarks.
                                // An empty result table makes Rows[0] throw into the outer catch.
                                // With a DrCode set, both fields are cleared instead.
                                if (HeaderData.DrCode == 0)
                                {
                                    string SqlText = (new GarreDor.Common.DatabaseUtil().GetValue("select Bcs_Script from barcode_setting  where  bcs_id in (Select prod_bcs_id from product_master  where prod_code=" + selectedRow.ProductCode + ")", "", false)).ToString();
                                    if (SqlText != "")
                                    {
                                        SqlText = SqlText.Replace("<<BATCHID>>", selectedRow.BatchCode.ToString());

                                        DataTable dtCode = new GarreDor.Common.DatabaseUtil().ExecuteQuery(SqlText, false);
                                        selectedRow.Reason = dtCode.Rows[0]["barcodevalue"].ToString();
                                        selectedRow.Remarks = dtCode.Rows[0]["barcodevaluewithbcmd"].ToString();
                                        if (selectedRow.Reason == "")
                                            ShowToolTipMessage("unable to generate barCode");
                                    }
                                    else
                                        ShowToolTipMessage("unable to generate barCode (Query is empty)");
                                }
                                else
                                {
                                    selectedRow.Reason = "";
                                    selectedRow.Remarks = "";
                                }
                            }
                            // retval now follows SetRate, but each later helper that runs
                            // overwrites it. So the last of SetRate, SetTaxHSNCode, SetCstTax and
                            // SetGSTExempted to run decides the result; for example, a false from
                            // SetRate followed by a true from SetCstTax returns true.
                            retval = SetRate(selectedRow);


                            // When tax follows the HSN code, a failure there clears the batch and
                            // leaves the case, so the later steps do not run on the row.
                            if (GarreDor.Common.GlobalVariables.GetConfiguration("TaxTakenBasedOnHSNCode").Equals("1"))
                            {
                                retval = SetTaxHSNCode(selectedRow);
                                if (!retval)
                                {
                                    selectedRow.BatchCode = 0;
                                    selectedRow.Batch = "";
                                    break;
                                }
                            }

                            // CST customers get their tax adjusted by SetCstTax, and GST-exempt
                            // headers then by SetGSTExempted. A false from either does not clear
                            // the batch.
                            if (HeaderData.IsCstCustomer)
                            {
                                retval = SetCstTax(selectedRow);

                            }

                            if (HeaderData.IsGSTExempted)
                            {
                                retval = SetGSTExempted(selectedRow);
                            }


                            // These zero-tax overrides run last, so they replace whatever tax the
                            // HSN, CST or exemption steps set. GetZeroTax is called with "P" for
                            // TransactionId 26 and for 22 when PurImportNo is 1, and with "S" for
                            // 22 when PurImportNo is 0. Nothing changes when it returns no row.
                            if (TransactionId == 26 && GarreDor.Common.GlobalVariables.GetConfiguration("GodownDefaultTaxZero").Equals("1"))
                            {
                                DataTable dt = GarreDor.Common.CommonUtil.GetZeroTax("P", HeaderData.IsCstCustomer);
                                if (dt != null && dt.Rows.Count > 0)
                                {
                                    selectedRow.TaxCode = int.Parse(dt.Rows[0]["tax_code"].ToString());
                                    selectedRow.Tax = dt.Rows[0]["tax_description"].ToString();
                                    selectedRow.Taxtype = int.Parse(dt.Rows[0]["tax_type"].ToString());
                                }
                            }
                            if (TransactionId == 22)
                            {
                                if (GarreDor.Common.GlobalVariables.GetConfiguration("ReplCusTaxZero").Equals("1") && HeaderData.PurImportNo == 0)
                                {
                                    DataTable dt = GarreDor.Common.CommonUtil.GetZeroTax("S", HeaderData.IsCstCustomer);
                                    if (dt != null && dt.Rows.Count > 0)
                                    {
                                        selectedRow.TaxCode = int.Parse(dt.Rows[0]["tax_code"].ToString());
                                        selectedRow.Tax = dt.Rows[0]["tax_description"].ToString();
                                        selectedRow.Taxtype = int.Parse(dt.Rows[0]["tax_type"].ToString());
                                    }
                                }
                                else if (GarreDor.Common.GlobalVariables.GetConfiguration("ReplSupTaxZero").Equals("1") && HeaderData.PurImportNo == 1)
                                {
                                    DataTable dt = GarreDor.Common.CommonUtil.GetZeroTax("P", HeaderData.IsCstCustomer);
                                    if (dt != null && dt.Rows.Count > 0)
                                    {
                                        selectedRow.TaxCode = int.Parse(dt.Rows[0]["tax_code"].ToString());
                                        selectedRow.Tax = dt.Rows[0]["tax_description"].ToString();
                                        selectedRow.Taxtype = int.Parse(dt.Rows[0]["tax_type"].ToString());
                                    }
                                }

                            }
                            break;

                        case "SACCode":
                            // BatchCode carries the VCM_ID of the picked code, and Packing carries
                            // the tax_taxfor letter (S, E or P) used to pick the tax. The
                            // follow-up query below reads both back.
                            selectedRow.BatchCode = int.Parse(dr["VCM_ID"].ToString());
                            selectedRow.SACCode = dr["VCM_Code"].ToString();
                            selectedRow.Packing = "S";
                            DataTable dtTax = null;
                            // Commodity type 3 looks for an exact E tax mapped to the code.
                            // Otherwise, TransactionId 25 and 27 look for an E tax with the same
                            // combined VAT, CGST and cess total. TransactionId 15 and 16 look for
                            // an exact S tax when PurBilltypeCode is 0, or a P tax with the same
                            // total otherwise. Any other TransactionId leaves dtTax null and falls
                            // into the rejection below; one fixed tax code is excluded in every
                            // query.
                            if (GarreDor.Common.CommonUtil.ConvertToInt(dr["vcm_type"].ToString()) == 3)
                            {
                                dtTax = new GarreDor.Common.DatabaseUtil().ExecuteQuery("Select * from tax_master where tax_type=3 and tax_Code in (Select Vcm_taxCode From                                             Vatcommodity_master where VCM_ID='" + selectedRow.BatchCode + "') and tax_taxfor='E' and tax_code<>102", false);
                                selectedRow.Packing = "E";
                            }
                            else if (TransactionId == 25 || TransactionId == 27)
                            {
                                dtTax = new GarreDor.Common.DatabaseUtil().ExecuteQuery("Select * from tax_master where tax_type=3 and (tax_vat+tax_CGST+tax_cess) in (Select (tax_vat+tax_CGST+tax_cess) from tax_master where tax_type=3   and  tax_code in (Select Vcm_taxCode From Vatcommodity_master   where VCM_ID='" + selectedRow.BatchCode + "')) and tax_taxfor='E' and tax_code<>102", false);
                                selectedRow.Packing = "E";
                            }

                            else if (TransactionId == 15 || TransactionId == 16)
                            {

                                if (HeaderData.PurBilltypeCode == 0)
                                {
                                    dtTax = new GarreDor.Common.DatabaseUtil().ExecuteQuery(@"Select * from tax_master where tax_type=3 and tax_Code in (Select Vcm_taxCode From
                                                                  Vatcommodity_master where VCM_ID='" + selectedRow.BatchCode + @"') and tax_taxfor='S' and tax_code<>102", false);
                                    selectedRow.Packing = "S";

                                }
                                else
                                {
                                    dtTax = new GarreDor.Common.DatabaseUtil().ExecuteQuery("Select * from tax_master where tax_type=3 and (tax_vat+tax_CGST+tax_cess) in (Select (tax_vat+tax_CGST+tax_cess) from tax_master where tax_type=3   and  tax_code in (Select Vcm_taxCode From Vatcommodity_master   where VCM_ID='" + selectedRow.BatchCode + "')) and tax_taxfor='P' and tax_code<>102", false);
                                    selectedRow.Packing = "P";
                                }

                            }
                            // The first returned row is used, and the queries specify no ordering.
                            if (dtTax != null && dtTax.Rows.Count > 0)
                            {
                                selectedRow.TaxCode = int.Parse(dtTax.Rows[0]["tax_code"].ToString());
                                selectedRow.Tax = dtTax.Rows[0]["tax_description"].ToString();
                                selectedRow.Taxtype = int.Parse(dtTax.Rows[0]["tax_type"].ToString());
                                // CST customers on 25 and 27, and lines with BaseUnit 3 on 15 and
                                // 16, switch to a type 4 tax with the same tax_taxfor letter. Its
                                // VAT must equal the found tax's VAT plus CGST, and its cess must
                                // match. For example, a type 3 tax with VAT 9, CGST 9 and cess 0
                                // looks for a type 4 tax with VAT 18 and cess 0. If none exists,
                                // the type 3 tax stays.
                                if (((TransactionId == 25 || TransactionId == 27) && HeaderData.IsCstCustomer) || ((TransactionId == 15 || TransactionId == 16) && selectedRow.BaseUnit == 3))
                                {
                                    dtTax = new GarreDor.Common.DatabaseUtil().ExecuteQuery("Select * from tax_master  where tax_vat in (Select tax_vat+tax_CGST from tax_master where tax_type=3 " +
                                        "  and  tax_code='" + selectedRow.TaxCode + "' and tax_taxfor='" + selectedRow.Packing + "' ) and " +
                                        "  tax_cess in (Select tax_cess from tax_master where tax_type=3 " +
                                        "  and  tax_code='" + selectedRow.TaxCode + "' and tax_taxfor='" + selectedRow.Packing + "' ) and tax_type=4 and tax_taxfor='" + selectedRow.Packing + "' ", false);
                                    if (dtTax != null && dtTax.Rows.Count > 0)
                                    {

                                        selectedRow.TaxCode = int.Parse(dtTax.Rows[0]["tax_code"].ToString());
                                        selectedRow.Tax = dtTax.Rows[0]["tax_description"].ToString();
                                        selectedRow.Taxtype = int.Parse(dtTax.Rows[0]["tax_type"].ToString());

                                    }

                                }

                            }
                            else
                            {

                                // With no mapped tax the pick is rejected. The message shows the
                                // code, and BatchCode and SACCode are cleared while Packing keeps
                                // its letter.
                                GarreDor.Common.AppMessages.DisplayAlertMessage(null, selectedRow.SACCode.ToString() + " SAC/HAN Code Tax Not  Mapped", 2);
                                selectedRow.BatchCode = 0;
                                selectedRow.SACCode = "";
                                retval = false;
                            }

                            break;
                        case "AccountName":
                            // AccountName puts the ledger code in ProductCode and the ledger's GST
                            // area value in BaseUnit, and resets Qty to the text "0".
                            // RowOperationFinished is cleared here whatever the ledger code is.
                            selectedRow.ProductCode = int.Parse(dr["lm_ledgercode"].ToString());
                            selectedRow.Qty = "0";
                            selectedRow.AccountName = dr["lm_ledgername"].ToString();
                            selectedRow.BaseUnit = GarreDor.Common.CommonUtil.ConvertToInt(dr["lm_GSTArea"].ToString());
                            RowOperationFinished = false;

                            break;
                        case "Tax":
                            selectedRow.TaxCode = int.Parse(dr["tax_code"].ToString());
                            selectedRow.Tax = dr["tax_description"].ToString();
                            selectedRow.Taxtype = int.Parse(dr["tax_type"].ToString());


                            break;

                        case "BatchSerial":
                            selectedRow.BatchSerial = dr["Bts_Serial"].ToString();
                            selectedRow.BatchSerialID = GarreDor.Common.CommonUtil.ConvertToInt(dr["Bts_serialID"].ToString());

                            break;
                        case "Reason":

                            if (TransactionId == 19)
                            {
                                // For TransactionId 19, the Reason column picks the bulk product:
                                // PTS takes its bulk weight, ProfitValue its bulk sale rate and
                                // ProfitPercent its bulk quantity. A quantity of 0 or less rejects
                                // the pick and also clears the PTR set by the product pick.
                                selectedRow.Reason = dr["Prod_name"].ToString();
                                selectedRow.ReasonCode = int.Parse(dr["Prod_Code"].ToString());
                                selectedRow.PTS = GarreDor.Common.CommonUtil.ConvertToDecimal(dr["Bulkweight"].ToString());
                                selectedRow.ProfitValue = GarreDor.Common.CommonUtil.ConvertToDecimal(dr["BulksalRate"].ToString());
                                selectedRow.ProfitPercent = GarreDor.Common.CommonUtil.ConvertToDecimal(dr["bulkQty"].ToString());//Qty
                                if (selectedRow.ProfitPercent <= 0)
                                {

                                    GarreDor.Common.AppMessages.DisplayAlertMessage(null, "Stock Not Available  for Bulk Product, Can't repack This Item", 2);
                                    selectedRow.PTR = 0;
                                    selectedRow.Reason = "";
                                    selectedRow.ReasonCode = 0;
                                    selectedRow.PTS = 0;
                                    selectedRow.ProfitValue = 0;
                                    selectedRow.ProfitPercent = 0;
                                    retval = false;
                                    break;
                                }
                                // SetrepackValue runs first. SetProductValue is then called again
                                // with the line's own product code, and its result becomes the
                                // return value.
                                SetrepackValue(selectedRow);
                                retval = SetProductValue(selectedRow, selectedRow.ProductCode.ToString());
                            }
                            else if (TransactionId == 32) //Sales To Executive
                            {
                                if (TransDetailData != null && TransDetailData.Count > 0)
                                {
                                    // A duplicate is another line with the same rep_Code and a
                                    // different Sno. The line itself is excluded, so picking the
                                    // same executive again on it is allowed. The alert names the
                                    // other line's RowSerial and quantity.
                                    GarreDor.Common.TransactionData dd = TransDetailData.FirstOrDefault(x => x.ReasonCode == int.Parse(dr["rep_Code"].ToString()) && x.Sno != selectedRow.Sno);
                                    if (dd != null)
                                    {
                                        GarreDor.Common.AppMessages.DisplayAlertMessage("This Executive Already Entered in Row " + dd.RowSerial.ToString() + "\n Billed Quantity " + dd.Qty);
                                        selectedRow.ReasonCode = 0;
                                        selectedRow.Reason = "";
                                        retval = false;
                                        break;

                                    }
                                }

                                selectedRow.ReasonCode = int.Parse(dr["rep_Code"].ToString());
                                selectedRow.Reason = dr["Rep_Name"].ToString();




                            }
                            else
                            {
                                // Every other TransactionId reads the option columns optid and
                                // optdesc.
                                selectedRow.ReasonCode = int.Parse(dr["optid"].ToString());
                                selectedRow.Reason = dr["optdesc"].ToString();
                            }
                            break;
                        case "MFR":
                            selectedRow.MfrCode = int.Parse(dr["Mfr_code"].ToString());
                            selectedRow.MFR = dr["Mfr_Shortname"].ToString();

                            // When GodownBasedon is the text "MFR", TransactionId 2 and 23 take
                            // the godown linked to the manufacturer and look up its name by code.
                            if ((TransactionId == 2 || TransactionId == 23) && GarreDor.Common.GlobalVariables.GetConfiguration("GodownBasedon").Equals("MFR"))
                            {
                                selectedRow.GodownCode = GarreDor.Common.CommonUtil.ConvertToInt(dr["Mfr_GodownID"].ToString());
                                selectedRow.Godown = (new GarreDor.Common.DatabaseUtil().GetValue("Select Godown_Name from godown_master where godown_code=" + selectedRow.GodownCode, "", false)).ToString();
                            }

                            break;



                        case "STax":

                            selectedRow.STaxCode = int.Parse(dr["tax_code"].ToString());
                            selectedRow.STax = dr["tax_description"].ToString();
                            break;

                        case "Marketby":
                            // The Marketby lookup returns manufacturer columns, so MarketCode and
                            // Marketby come from Mfr_code and Mfr_Shortname.
                            selectedRow.MarketCode = int.Parse(dr["Mfr_code"].ToString());
                            selectedRow.Marketby = dr["Mfr_Shortname"].ToString();


                            break;

                        case "Godown":
                            selectedRow.GodownCode = int.Parse(dr["Godown_code"].ToString());
                            selectedRow.Godown = dr["Godown_name"].ToString();


                            break;

                        case "StrHSN":
                            // HSNid and HSNCode both hold VCM_ID, one as a number and one as text.
                            // After a failed tax step they reset to 0 and "0", and StrHSN becomes
                            // empty.
                            selectedRow.HSNid = int.Parse(dr["VCM_ID"].ToString());
                            selectedRow.StrHSN = dr["VCM_Code"].ToString();
                            selectedRow.HSNCode = dr["VCM_ID"].ToString();
                            // Tax is refreshed only when TaxTakenBasedOnHSNCode is "1". The CST
                            // step runs even if SetTaxHSNCode failed, and a failure in either
                            // clears the HSN fields and returns false.
                            if (GarreDor.Common.GlobalVariables.GetConfiguration("TaxTakenBasedOnHSNCode").Equals("1"))
                            {
                                retval = SetTaxHSNCode(selectedRow);
                                if (!retval)
                                {
                                    selectedRow.HSNid = 0;
                                    selectedRow.StrHSN = "";
                                    selectedRow.HSNCode = "0";
                                    retval = false;
                                }
                                if (HeaderData.IsCstCustomer)
                                {
                                    if (!SetCstTax(selectedRow))
                                    {
                                        selectedRow.HSNid = 0;
                                        selectedRow.StrHSN = "";
                                        selectedRow.HSNCode = "0";
                                        retval = false;
                                    }
                                }
                            }
                            break;

                        // Any other column name leaves the line untouched and returns true.
                        default:
                            break;
                    }
                }
                else
                {
                    switch (ColumnName)
                    {
                        case "OrderNo":
                            // Only TransactionId 9 with SRSplitSaveINV "1" rejects an empty order
                            // number; every other TransactionId accepts it.
                            if (TransactionId == 9)
                            {
                                if (GarreDor.Common.GlobalVariables.GetConfiguration("SRSplitSaveINV").Equals("1"))
                                {
                                    GarreDor.Common.AppMessages.DisplayAlertMessage("Empty Invoice number Not allowed....!");
                                    retval = false;
                                }
                                else
                                    retval = true;
                            }
                            else
                                retval = true;
                            break;


                        // A null pick for any other column changes nothing and returns false.
                        default:
                            retval = false;
                            break;

                    }
                }

            }


            catch (Exception ExceptionDescription)
            {
                // The exception message is shown as a warning and the exception is logged. Fields
                // written to the line before the failure stay as they are.
                GarreDor.Common.AppMessages.DisplayMessage("Warning", "Warning", ExceptionDescription.Message);
                GarreDor.Common.CommonUtil.WriteErrorLog(ExceptionDescription);
                retval = false;
            }
            return retval;
        }
    }
}
