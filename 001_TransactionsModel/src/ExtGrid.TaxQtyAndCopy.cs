/*
 * Per-row rules for the transaction grid: swapping a row's tax to the interstate tax, deriving
 * purchase selling rates from MRP and margins, and capping monthly quantities per customer and per
 * sales rep. It also resets the current row, copies a DataTable of sales lines into the grid, and
 * shows or hides popup messages. All of it shares the partial class's state: TransactionId,
 * HeaderData, the row collections TranData and TransDetailData, RowMode, AutoScreen and the grid
 * myGrid. SalesToSR fills each copied row through SetProductValue, then SetTaxHSNCode and
 * SetCstTax, then an expiry check, then SaveData. It then appends a blank row and resets the
 * grid's editing flags much as ResetCurrentRow does.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using GarreDor.Common;

namespace TransactionsModel
{
    public partial class ExtGrid : UserControl, INotifyPropertyChanged
    {
        #region Tax Setup

        /// <summary>
        /// Replaces the row's TaxCode, Tax and Taxtype with an interstate tax from tax_master.
        /// Returns false, after clearing those fields and showing an error, when no matching entry
        /// exists; callers such as SalesToSR then drop the row.
        /// </summary>
        public bool SetCstTax(TransactionData selectedRow)
        {
            bool retStatus = true;
            // Only these transaction ids get a tax swap; for any other id the row is left
            // untouched and the method returns true.
            if (TransactionId == 7 || TransactionId == 18 || TransactionId == 8 || TransactionId == 9 || TransactionId == 5 || TransactionId == 2 || TransactionId == 20
                || TransactionId == 23 || TransactionId == 11 || TransactionId == 12 || TransactionId == 6 || TransactionId == 13 || TransactionId == 29 
                || TransactionId == 28 || TransactionId == 30 || TransactionId == 31)
            {
                // Picks the tax_taxfor filter: "P" for the ids listed here and "S" for the rest of
                // the ids accepted above. For example, id 5 gives "P" and id 7 gives "S".
                string taxfor = (TransactionId == 5 || TransactionId == 2 || TransactionId == 23 || TransactionId == 12 || TransactionId == 6 || TransactionId == 29 || TransactionId == 31 ? "P" : "S");
                // Since && binds tighter than ||, each id is paired with its own PurImportNo test:
                // 0 forces "S" and 1 forces "P". Any other PurImportNo keeps the value chosen
                // above.
                if (TransactionId == 20 && HeaderData.PurImportNo == 0 || TransactionId == 22 && HeaderData.PurImportNo == 0)
                {
                    taxfor = "S";
                }
                else if (TransactionId == 20 && HeaderData.PurImportNo == 1 || TransactionId == 22 && HeaderData.PurImportNo == 1)
                {
                    taxfor = "P";
                }
                // A result of 0 leads to the CST lookup below, and any non-zero result leads to
                // the IGST lookup. A setting of 1 can still be lowered to 0 by the checks that
                // follow.
                int TaxHSN = CommonUtil.ConvertToInt(GlobalVariables.GetConfiguration("TaxTakenBasedOnHSNCode").ToString());
                if (TaxHSN == 1)
                {
                    // Parsed as (Count not 1 and not 0) or RowMode 2. With RowMode 2 the header's
                    // TaxType decides; otherwise, when the grid has two or more rows, the first
                    // row's Taxtype decides. Type 2 selects the CST lookup. With zero or one row
                    // and another RowMode, the IGST lookup stays selected.
                    if (TranData.Count != 1 && TranData.Count != 0 || RowMode == 2)
                    {
                        if (RowMode == 2)
                        {
                            TaxHSN = (HeaderData.TaxType == 2 ? 0 : 1);
                        }
                        else
                        {
                            TaxHSN = (TranData[0].Taxtype == 2 ? 0 : 1);
                        }
                    }
                }
                if (TaxHSN.Equals(0))
                {
                    // Looks for a type 2 tax whose tax_vat equals the header's CstTaxPercent for
                    // this taxfor. Only the first returned row is used.
                    DataTable dtTax = new DatabaseUtil().ExecuteQuery("select tax_code,tax_description,tax_type from tax_master where tax_vat=" + HeaderData.CstTaxPercent.ToString() + " and tax_taxfor='" + taxfor + "' and tax_type=2", false);
                    if (dtTax != null && dtTax.Rows.Count > 0)
                    {
                        selectedRow.TaxCode = int.Parse(dtTax.Rows[0]["tax_code"].ToString());
                        selectedRow.Tax = dtTax.Rows[0]["tax_description"].ToString();
                        selectedRow.Taxtype = int.Parse(dtTax.Rows[0]["tax_type"].ToString());
                    }
                    else
                    {
                        // With no match the row is left with no tax rather than its old one, so
                        // the caller must not save it as it stands.
                        selectedRow.TaxCode = 0;
                        selectedRow.Tax = "";
                        selectedRow.Taxtype = 0;
                        AppMessages.DisplayAlertMessage(null, "Cst Tax Not Available in Tax Master.", AppMessages.AlertMessageType.Error);
                        retStatus = false;
                    }
                }
                else
                {
                    // Maps the row's current type 3 tax, found by selectedRow.TaxCode, to the type
                    // 4 tax with the same cess whose tax_vat equals the type 3 tax_vat plus
                    // tax_CGST. For example, 9 plus 9 maps to a type 4 tax_vat of 18. The row's
                    // TaxCode must therefore already hold the type 3 code; SalesToSR runs
                    // SetTaxHSNCode first for that reason.
                    DataTable dtTax = new DatabaseUtil().ExecuteQuery("Select * from tax_master  where tax_vat in (Select tax_vat+tax_CGST from tax_master where tax_type=3   and  tax_code='" + selectedRow.TaxCode + "' and tax_taxfor='" + taxfor + "' ) and   tax_cess in (Select tax_cess from tax_master where tax_type=3   and  tax_code='" + selectedRow.TaxCode + "' and tax_taxfor='" + taxfor + "' ) and tax_type=4 and tax_taxfor='" + taxfor + "' ", false);
                    if (dtTax != null && dtTax.Rows.Count > 0)
                    {
                        selectedRow.TaxCode = int.Parse(dtTax.Rows[0]["tax_code"].ToString());
                        selectedRow.Tax = dtTax.Rows[0]["tax_description"].ToString();
                        selectedRow.Taxtype = int.Parse(dtTax.Rows[0]["tax_type"].ToString());
                    }
                    else
                    {
                        // As in the CST branch, a missing mapping clears the tax fields and
                        // reports failure.
                        selectedRow.TaxCode = 0;
                        selectedRow.Tax = "";
                        selectedRow.Taxtype = 0;
                        AppMessages.DisplayAlertMessage(null, "IGST Tax Not Available in Tax Master.", AppMessages.AlertMessageType.Error);
                        retStatus = false;
                    }
                }
            }
            // False only when one of the two lookups found nothing.
            return retStatus;
        }
        #endregion
        #region Auto Calc
        /// <summary>
        /// To Calculate Retail and Wholesal Rate based on Retail and Wholesale Margin 
        /// </summary>
        public void AutoRateCalc(TransactionData selectedRow, int TransactionId)
        {
            try
            {
                // Only the PUR and ADJQPUR transaction codes recalculate rates; all others return
                // without changes.
                if (TransactionId == (int)GarreDor.Common.TransactionData.TransactionCode.PUR || TransactionId == (int)GarreDor.Common.TransactionData.TransactionCode.ADJQPUR)
                {
                    // Runs only when PurAutoCalcRate is "1", both margins are positive, and
                    // RowMode is not 2, so a row in RowMode 2 keeps its rates.
                    if (GlobalVariables.GetConfiguration("PurAutoCalcRate").Equals("1") && selectedRow.RetailMargin > 0 && selectedRow.WholeSaleMargin > 0 && RowMode != 2)
                    {
                        // Strips tax from MRP, then takes off the retail margin. Example: MRP 118
                        // at 18 percent total tax gives 118 - 118*18/118 = 100, and a 20 percent
                        // retail margin gives an SRate of 80.00.
                        selectedRow.SRate = Math.Round((selectedRow.MRPRate - selectedRow.MRPRate * (selectedRow.TaxPercentage + selectedRow.CGSTPercentage) / (100 + (selectedRow.TaxPercentage + selectedRow.CGSTPercentage))) * (100 - selectedRow.RetailMargin) / 100, 2);
                        // Applies the wholesale margin on top of the retail-reduced price.
                        // Continuing the example, a 10 percent wholesale margin gives a Rate of 80
                        // * 90 / 100 = 72.00.
                        selectedRow.Rate = Math.Round((selectedRow.MRPRate - selectedRow.MRPRate * (selectedRow.TaxPercentage + selectedRow.CGSTPercentage) / (100 + (selectedRow.TaxPercentage + selectedRow.CGSTPercentage))) * (100 - selectedRow.RetailMargin) / 100 * (100 - selectedRow.WholeSaleMargin) / 100, 2);
                        // PTR and PTS mirror the two derived rates, so they change whenever this
                        // recalculation runs.
                        selectedRow.PTR = selectedRow.SRate;
                        selectedRow.PTS = selectedRow.Rate;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged, so the caller carries on with whatever values were
                // already assigned.
                CommonUtil.WriteErrorLog(ex);
            }
        }
        #endregion
        #region Max Qty Setup
        /// <summary>
        /// Returns false when this line plus the product's earlier sales to this customer this
        /// month exceed the product's MaxBillingQty.
        /// </summary>
        public bool CustomerMaxQtyValidate(TransactionData selectedRow)
        {
            bool retStatus = true;
            if (retStatus)
            {
                // Only the four sale transaction codes are limited; any other id passes.
                if (TransactionId == (int)TransactionData.TransactionCode.B2B || TransactionId == (int)TransactionData.TransactionCode.SALE || TransactionId == (int)TransactionData.TransactionCode.MSALE || TransactionId == (int)TransactionData.TransactionCode.CASHSALE)
                {
                    // A MaxBillingQty of zero or less means no limit, as does a ValidateMAXQty
                    // setting other than "1".
                    if (GlobalVariables.GetConfiguration("ValidateMAXQty").Equals("1") && CommonUtil.ConvertToDecimal(selectedRow.MaxBillingQty) > 0)
                    {
                        List<KeyValuePair> objKeyValuePairs = new List<KeyValuePair>();
                        objKeyValuePairs.Add(new KeyValuePair("@ProductCode", selectedRow.ProductCode));
                        objKeyValuePairs.Add(new KeyValuePair("@customerCode", HeaderData.Code));
                        objKeyValuePairs.Add(new KeyValuePair("@BillDate", CommonUtil.GetDate(HeaderData.BillDate)));
                        objKeyValuePairs.Add(new KeyValuePair("@Seqno", HeaderData.Seqno));
                        objKeyValuePairs.Add(new KeyValuePair("@TranYear", HeaderData.TranYear));
                        objKeyValuePairs.Add(new KeyValuePair("@companycode", HeaderData.CompanyCode));
                        objKeyValuePairs.Add(new KeyValuePair("@Tranid", TransactionId));
                        objKeyValuePairs.Add(new KeyValuePair("@RepCode", "0"));
                        // The stored procedure returns the month's already billed quantity through
                        // the @SalQty output parameter. The customer check passes the header's
                        // customer code with rep "0".
                        object objSalQty = new DatabaseUtil().ExecuteNonQueryProcedure("dbo.GetMonthSalesQty", objKeyValuePairs, null, "@SalQty");
                        // When nothing comes back, BilledQty keeps whatever value the row already
                        // had.
                        if (objSalQty != null && objSalQty != "")
                        {
                            selectedRow.BilledQty = CommonUtil.ConvertToDecimal(objSalQty.ToString());
                        }

                        decimal AdjQty = 0;
                        // to check muns adj  sales in current bill
                        try
                        {
                            // Adds Qty plus Free of the other lines in this bill with the same
                            // product; the current row is excluded by Sno so it is not counted
                            // twice. Any failure leaves AdjQty at 0.
                            AdjQty = TransDetailData.Where(x => x.ProductCode == selectedRow.ProductCode && x.Sno != selectedRow.Sno).Sum(y => CommonUtil.ConvertToDecimal(y.Qty) + CommonUtil.ConvertToDecimal(y.Free));
                        }
                        catch
                        {
                        }
                        // Example: a limit of 100, 60 billed earlier and 15 on other lines. Qty 20
                        // with Free 10 totals 105, which fails, and the message shows 75 before
                        // and 25 allowed.
                        if (CommonUtil.ConvertToDecimal(selectedRow.Qty) + CommonUtil.ConvertToDecimal(selectedRow.Free) + selectedRow.BilledQty + AdjQty > CommonUtil.ConvertToDecimal(selectedRow.MaxBillingQty))
                        {
                            retStatus = false;
                            // In AutoScreen mode the check still fails, but no message is shown.
                            if (!AutoScreen)
                            {
                                AppMessages.DisplayAlertMessage(null, "Maximum Billing Qty " + selectedRow.MaxBillingQty + "\nBefore Sales On this Month " + (selectedRow.BilledQty + AdjQty).ToString() + "\n Allowed Qty " + (CommonUtil.ConvertToDecimal(selectedRow.MaxBillingQty) - selectedRow.BilledQty - AdjQty).ToString(), AppMessages.AlertMessageType.Information);
                            }
                        }
                    }
                }
            }
            return retStatus;
        }
        /// <summary>
        /// Checks every detail line in turn and returns the first failure, stopping there so that
        /// only one message appears. It returns true when RepWiseMaxQtyValidate is not "1".
        /// </summary>
        public bool SalesManMaxQtyValidate()
        {
            bool retStatus = true;
            if (GlobalVariables.GetConfiguration("RepWiseMaxQtyValidate").Equals("1"))
            {
                foreach (TransactionData cell in TransDetailData)
                {
                    retStatus = SalesManMaxQtyValidate(cell);
                    if (!retStatus)
                        break;
                }
            }
            return retStatus;
        }
        /// <summary>
        /// Same calculation as the customer check, but the limit comes from HeaderData.DtRepMaxQty
        /// for the header's sales rep. The procedure gets customer "0" and the header's RepCode.
        /// </summary>
        private bool SalesManMaxQtyValidate(TransactionData selectedRow)
        {
            bool retStatus = true;
            if (retStatus)
            {
                if (TransactionId == (int)TransactionData.TransactionCode.B2B || TransactionId == (int)TransactionData.TransactionCode.SALE || TransactionId == (int)TransactionData.TransactionCode.MSALE || TransactionId == (int)TransactionData.TransactionCode.CASHSALE)
                {
                    if (GlobalVariables.GetConfiguration("RepWiseMaxQtyValidate").Equals("1") && HeaderData.DtRepMaxQty != null && HeaderData.DtRepMaxQty.Rows.Count > 0)
                    {
                        // Stays "0", meaning no limit, when no row matches this product and rep.
                        string RepMaxQty = "0";
                        // Builds a DataTable.Select filter from the product and rep codes and uses
                        // only the first matching row.
                        DataRow[] dr = HeaderData.DtRepMaxQty.Select("RMS_ProdCode='" + selectedRow.ProductCode + "' and RMS_RepCode='" + HeaderData.RepCode + "'");
                        if (dr != null && dr.Length > 0)
                        {
                            RepMaxQty = dr[0]["RMS_MaxQty"].ToString();
                        }
                        if (CommonUtil.ConvertToDecimal(RepMaxQty) > 0)
                        {
                            List<KeyValuePair> objKeyValuePairs = new List<KeyValuePair>();
                            objKeyValuePairs.Add(new KeyValuePair("@ProductCode", selectedRow.ProductCode));
                            objKeyValuePairs.Add(new KeyValuePair("@customerCode", "0"));
                            objKeyValuePairs.Add(new KeyValuePair("@BillDate", CommonUtil.GetDate(HeaderData.BillDate)));
                            objKeyValuePairs.Add(new KeyValuePair("@Seqno", HeaderData.Seqno));
                            objKeyValuePairs.Add(new KeyValuePair("@TranYear", HeaderData.TranYear));
                            objKeyValuePairs.Add(new KeyValuePair("@companycode", HeaderData.CompanyCode));
                            objKeyValuePairs.Add(new KeyValuePair("@Tranid", TransactionId));
                            objKeyValuePairs.Add(new KeyValuePair("@RepCode", HeaderData.RepCode));
                            object objSalQty = new DatabaseUtil().ExecuteNonQueryProcedure("dbo.GetMonthSalesQty", objKeyValuePairs, null, "@SalQty");
                            if (objSalQty != null && objSalQty != "")
                            {
                                selectedRow.BilledQty = CommonUtil.ConvertToDecimal(objSalQty.ToString());
                            }
                            // Same-product quantities on other lines of this bill count toward the
                            // rep limit too; errors leave the sum at 0.
                            decimal AdjQty = 0;
                            // to check muns adj  sales in current bill
                            try
                            {
                                AdjQty = TransDetailData.Where(x => x.ProductCode == selectedRow.ProductCode && x.Sno != selectedRow.Sno).Sum(y => CommonUtil.ConvertToDecimal(y.Qty) + CommonUtil.ConvertToDecimal(y.Free));
                            }
                            catch
                            {
                            }
                            if (CommonUtil.ConvertToDecimal(selectedRow.Qty) + CommonUtil.ConvertToDecimal(selectedRow.Free) + selectedRow.BilledQty + AdjQty > CommonUtil.ConvertToDecimal(RepMaxQty))
                            {
                                retStatus = false;
                                if (!AutoScreen)
                                {
                                    // Includes the product name because this check runs over all
                                    // lines, so the user must be told which product failed.
                                    AppMessages.DisplayAlertMessage(null, selectedRow.ProductName + "\nMaximum Billing Qty " + RepMaxQty + "\nBefore Sales On this Month " + (selectedRow.BilledQty + AdjQty).ToString() + "\n Allowed Qty " + (CommonUtil.ConvertToDecimal(RepMaxQty) - selectedRow.BilledQty - AdjQty).ToString(), AppMessages.AlertMessageType.Information);
                                }
                            }
                        }
                    }
                }
            }
            return retStatus;
        }
        #endregion
        #region Grid Operation
        /// <summary>
        /// Returns the grid to a fresh-row state: it clears the row's data, the navigation, batch
        /// and matrix flags, and the remembered old batch. It then sets RowMode to 0 and restyles
        /// the current cell before refocusing.
        /// </summary>
        private void ResetCurrentRow(TransactionData selectedRow)
        {
            HideToolTipMesssage();
            selectedRow.ResetCurrentData();
            RowNavaigationActivated = false;
            RowOperationFinished = true;
            ShowZeroStockBatch = false;
            BlnAutoBatch = false;
            BlnBatchChanged = false;
            IsMatrixopen = false;
            oldBatchCode = 0;
            oldBatchSerial = "";
            // LabRateFrom is only cleared when a screen is shown.
            if (!AutoScreen)
                LabRateFrom.Text = "";
            RowMode = 0;
            // GetCell can return null, so the style refresh is skipped when no cell is found.
            Microsoft.Windows.Controls.DataGridCell selectedCell = DataGridUtil.GetCell(myGrid.CurrentCell);
            if (selectedCell != null)
            {
                // Reapplies the column's style and template to the cell.
                selectedCell.Style = TryFindResource(GetStyleName(selectedCell.Column)) as Style;
                selectedCell.OnApplyTemplate();
            }
            SetIntialFocus();
        }
        #endregion
        #region Copy
        /// <summary>
        /// Copies each DataTable row into the grid. The first row fills the existing grid item at
        /// CurrentRowIndex, and each later row becomes a new TransactionData(9) appended to
        /// TranData. Rows that fail product setup, tax, expiry or saving are removed; the first row
        /// is instead reset or left in place.
        /// </summary>
        private void SalesToSR(System.Data.DataTable Dt)
        {
            int AddRowcount = 0;
            bool blnSaved = true;
            for (int rc = 0; rc < Dt.Rows.Count; rc++)
            {
                DataRow dr = Dt.Rows[rc];
                AddRowcount++;
                TransactionData NewRowItem;
                // AddRowcount counts rows taken so far; a value of 1 means the grid's current item
                // is reused instead of a new one being created.
                if (AddRowcount == 1)
                {
                    NewRowItem = myGrid.Items[CurrentRowIndex] as TransactionData;
                }
                else
                {
                    NewRowItem = new TransactionData(9);
                    // The new row joins TranData before validation, so each failure path below
                    // must remove it through TransDetailData.
                    TranData.Add(NewRowItem);
                }
                blnSaved = true;
                NewRowItem.ProductCode = int.Parse(dr["sd_product_code"].ToString());
                NewRowItem.ProductName = dr["Prod_name"].ToString();
                // If product setup fails, the reused first row keeps whatever SetProductValue left
                // in it, and an added row is removed.
                if (SetProductValue(NewRowItem, NewRowItem.ProductCode.ToString()))
                {
                    NewRowItem.OrderNo = dr["BillNo"].ToString();
                    NewRowItem.MFRDate = dr["Billdate"].ToString();
                    NewRowItem.Qty = dr["Qty"].ToString();
                    NewRowItem.Free = dr["Free"].ToString();
                    NewRowItem.Rate = CommonUtil.ConvertToDecimal(dr["sd_rate"].ToString());
                    NewRowItem.MRPRate = CommonUtil.ConvertToDecimal(dr["Bat_MRP"].ToString());
                    NewRowItem.Batch = dr["Batch"].ToString();
                    NewRowItem.BatchCode = int.Parse(dr["sd_batchid"].ToString());
                    NewRowItem.TaxCode = int.Parse(dr["sd_taxcode"].ToString());
                    NewRowItem.Tax = dr["tax_description"].ToString();
                    NewRowItem.Discount = decimal.Parse(dr["sd_discountperc"].ToString());
                    NewRowItem.SchDiscount = decimal.Parse(dr["SchDiscount"].ToString());
                    // Every copied line is marked with reason code 1, "Saleable Product".
                    NewRowItem.Reason = "Saleable Product";
                    NewRowItem.ReasonCode = 1;
                    NewRowItem.Expiry = dr["Bat_Expiry"].ToString();
                    // In HSN mode the tax is remapped from the HSN code, and for CST customers it
                    // is then swapped to IGST. A failure skips to the next data row without
                    // lowering AddRowcount, so the next row is added as a new item.
                    if (GlobalVariables.GetConfiguration("TaxTakenBasedOnHSNCode").Equals("1"))
                    {
                        if (!SetTaxHSNCode(NewRowItem))
                        {
                            if (AddRowcount != 1) TransDetailData.Remove(NewRowItem);
                            continue;
                        }

                        if (HeaderData.IsCstCustomer)
                        {
                            if (!SetCstTax(NewRowItem))
                            {
                                if (AddRowcount != 1) TransDetailData.Remove(NewRowItem);
                                continue;
                            }
                        }
                    }
                    #region Expiry Validate

                    // ChangeDateFormat returns an empty value for expiries it cannot convert, and
                    // those skip the expiry check.
                    string Expdate = new ValidateFuncions().ChangeDateFormat(NewRowItem.Expiry);
                    if (!string.IsNullOrEmpty(Expdate))
                    {
                        // A blank AllowExpiryDays becomes 0, so only items already expired are
                        // rejected.
                        string iExpDays = GlobalVariables.GetConfiguration("AllowExpiryDays").ToString();
                        if (string.IsNullOrEmpty(iExpDays) || iExpDays.Trim().Length == 0)
                            iExpDays = "0";
                        int expdays = int.Parse(iExpDays);
                        DateTime Today = Convert.ToDateTime(DateTime.Today);
                        long lnExpday = Convert.ToInt64(expdays);
                        Today = Today.AddDays(lnExpday);
                        // Rejects items that expire by now or within AllowExpiryDays of today.
                        // With 30 days, an expiry 20 days away is rejected and one 40 days away is
                        // kept.
                        if ((DateTime.Parse(Expdate) <= DateTime.Now) || (DateTime.Parse(Expdate) <= (Today)))
                        {
                            blnSaved = false;
                            if (AddRowcount != 1)
                            {
                                TransDetailData.Remove(NewRowItem);
                            }
                            else
                            {
                                NewRowItem.ResetCurrentData();
                            }
                            AppMessages.DisplayAlertMessage("Minimum Expiry Day Should be " + expdays.ToString() + " Days");
                            // Undoes the count, so a rejected first row leaves AddRowcount at 0
                            // and the next data row reuses the same grid item.
                            AddRowcount--;
                        }
                    }
                    #endregion
                    if (blnSaved)
                    {
                        // Added rows get a Sno and RowSerial one past the current maximum, while
                        // the reused first row keeps its own.
                        if (AddRowcount != 1)
                        {
                            NewRowItem.Sno = TransDetailData.Max(m => m.Sno) + 1;
                            NewRowItem.RowSerial = TransDetailData.Max(m => m.RowSerial) + 1;
                        }
                        // Each row is saved as soon as it is built, and a row that fails to save
                        // is removed, even the first. Totals are recalculated after every row, and
                        // CurrentRowIndex moves on whether or not the save succeeded.
                        SaveData objSave = new SaveData(1);
                        bool IsSaved = objSave.SaveCurrentRow(TransactionId, HeaderData, NewRowItem);
                        if (!IsSaved)
                        {
                            TransDetailData.Remove(NewRowItem);
                        }
                        objSave.CalculateTotal(TransactionId, HeaderData, TranData);
                        CurrentRowIndex++;
                    }
                }
                else if (AddRowcount != 1)
                {
                    TransDetailData.Remove(NewRowItem);
                }
            }
            // To Add New Blank Row
            if (AddRowcount != 0)
            {

                // After a copy in which any row was counted, a blank row is appended with a Sno
                // and RowSerial one past the maximum. RowSerialNo is advanced past it so that the
                // next entry gets a fresh serial.
                TransactionData _newRow;
                _newRow = new TransactionData(9);
                _newRow.Sno = TransDetailData.Max(m => m.Sno) + 1;
                _newRow.RowSerial = TransDetailData.Max(m => m.RowSerial) + 1;
                TranData.Add(_newRow);
                RowSerialNo = TransDetailData.Max(m => m.RowSerial) + 1;
                RowMode = 1;
                // Falls back to CurrentSelectedCell when the grid's current cell cannot be
                // resolved, then deselects and restyles it.
                Microsoft.Windows.Controls.DataGridCell selectedCell = DataGridUtil.GetCell(myGrid.CurrentCell);
                if (selectedCell == null && CurrentSelectedCell != null)
                {
                    selectedCell = CurrentSelectedCell;
                }
                if (selectedCell != null)
                {
                    selectedCell.IsSelected = false;
                    selectedCell.Style = TryFindResource(GetStyleName(selectedCell.Column)) as Style;
                    selectedCell.OnApplyTemplate();
                }
                // Restores the same idle-row flags that ResetCurrentRow sets, but leaves RowMode
                // at 1.
                RowNavaigationActivated = false;
                RowOperationFinished = true;
                RowMode = 1;
                SetIntialFocus();
            }
        }
        #endregion

        #region "Show/Hide Message"

        /// <summary>
        /// Shows a message in the toolMsg popup above LabCtrl111M; in AutoScreen mode it does
        /// nothing.
        /// </summary>
        private void ShowMessage(string message)
        {
            if (AutoScreen)
                return;
            // An empty or whitespace-only message leaves the popup as it was.
            if (!string.IsNullOrWhiteSpace(message) && message.Trim().Length > 0)
            {
                txtMessage.Content = message;
                // The popup opens above LabCtrl111M with a right margin of 10.
                toolMsg.Placement = System.Windows.Controls.Primitives.PlacementMode.Top;
                toolMsg.PlacementTarget = LabCtrl111M;
                toolMsg.Margin = new Thickness(0, 0, 10, 0);
                toolMsg.IsOpen = true;
                // Builds a 1.5-second auto-reversing animation whose Completed handler closes the
                // popup.
                DoubleAnimation animation = new DoubleAnimation();
                animation.From = 0;
                animation.To = 10000;
                animation.Duration = new Duration(TimeSpan.FromSeconds(1.5));
                animation.AutoReverse = true;
                animation.Completed += delegate
                {
                    toolMsg.IsOpen = false;
                };
            }

        }

        /// <summary>
        /// Clears the text before closing, so a popup reopened without a new message would show
        /// nothing.
        /// </summary>
        private void HideMessage()
        {
            txtMessage.Content = "";
            if (toolMsg.IsOpen)
            {
                toolMsg.IsOpen = false;
            }
        }

        /// <summary>
        /// Shows a message in the toolTipMsg popup anchored above the grid's current cell. Unlike
        /// ShowMessage, it is not suppressed in AutoScreen mode.
        /// </summary>
        private void ShowToolTipMessage(string message)
        {
            if (!string.IsNullOrWhiteSpace(message) && message.Trim().Length > 0)
            {
                txtMessageTips.Content = message;
                // The anchor cell is looked up on each call, so the tip follows whichever cell is
                // current at that moment.
                Microsoft.Windows.Controls.DataGridCell currentCell = DataGridUtil.GetCell(myGrid.CurrentCell);
                toolTipMsg.Placement = System.Windows.Controls.Primitives.PlacementMode.Top;
                toolTipMsg.PlacementTarget = currentCell;
                toolTipMsg.IsOpen = true;
                // Builds the same 1.5-second auto-reversing animation as ShowMessage, with a
                // Completed handler that closes toolTipMsg.
                DoubleAnimation animation = new DoubleAnimation();
                animation.From = 0;
                animation.To = 10000;
                animation.Duration = new Duration(TimeSpan.FromSeconds(1.5));
                animation.AutoReverse = true;
                animation.Completed += delegate
                {
                    toolTipMsg.IsOpen = false;
                };
            }

        }
        /// <summary>
        /// Closes only the cell tip and leaves its text in place; ResetCurrentRow calls it first
        /// when clearing a row.
        /// </summary>
        private void HideToolTipMesssage()
        {
            if (toolTipMsg.IsOpen)
            {
                toolTipMsg.IsOpen = false;
            }
        }

        #endregion
    }
}
