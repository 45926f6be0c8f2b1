/*
 * Keeps the current grid row's stock figures and field hints in step with what the user is
 * editing. ClearTextBoxValue blanks a row's code and name pair when the cell's editor is left
 * empty. showtranspopup settles on a current column and hands its Name to CallFunction.
 * ShowTipsForField queries stock, sales and margin procedures, adjusts CurrentStock and
 * CurrentFreeStock by TransactionId and RowMode, and shows the result as tooltips. All three read
 * the same control state: myGrid's current cell and column, CurrentRowIndex, TransactionId,
 * RowMode and HeaderData.
 */
using System;
using System.Data;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Documents;

using GarreDor.Common;



namespace TransactionsModel
{
    public partial class ExtGrid : UserControl, INotifyPropertyChanged
    {
        #region Clear Fields on Classes
        /// <summary>
        /// Resets the code and text of the current row's lookup field when its editor holds only
        /// whitespace, so a cleared name does not leave an old code bound to the row.
        /// </summary>
        private void ClearTextBoxValue()
        {
            // Once RowOperationFinished is set, nothing on the row is touched.
            if (this.RowOperationFinished)
                return;
            // Looks for the editor named "txtItem" inside the current cell; if the cell has no
            // such TextBox, txt is null and nothing is reset.
            TextBox txt = CommonUtil.FindChild<TextBox>(DataGridUtil.GetCell(myGrid.CurrentCell), "txtItem");
            if (txt != null && txt.Text.Trim().Equals(""))
            {
                // CurrentRowIndex must point into myGrid.Items, and every item there is expected
                // to be TransactionData.
                TransactionData drcur = (TransactionData)myGrid.Items[this.CurrentRowIndex];
                // On read-only rows, columns listed in NonEditableColumn keep their values even
                // when the editor is blank.
                if (drcur.IsReadOnly && NonEditableColumn.Contains(myGrid.CurrentColumn.GetValue(ExDataGridTextColumn.NameProperty).ToString()))
                    return;
                // The column's Name attached property chooses what to reset. For example, an empty
                // ProductName cell sets ProductCode to 0 and ProductName to "". Unlisted columns
                // fall to default and stay as they are.
                switch (myGrid.CurrentColumn.GetValue(ExDataGridTextColumn.NameProperty).ToString())
                {
                    case "ProductName":
                        drcur.ProductCode = 0;
                        drcur.ProductName = "";
                        break;
                    case "AccountName":
                        drcur.ProductCode = 0;
                        drcur.AccountName = "";
                        break;
                    // Batch clears both the numeric BatchCode and the displayed Batch text, so the
                    // two stay paired.
                    case "Batch":
                        drcur.BatchCode = 0;
                        drcur.Batch = "";
                        break;
                    default:
                        break;
                }
            }
        }
        #endregion


        #region TransPopup

        /// <summary>
        /// Works out which column is current and runs the popup or handler that CallFunction maps
        /// to that column's Name. Afterwards, in TransactionId 2, it can show the row's offer text.
        /// </summary>
        void showtranspopup()
        {
            // CurrentColumn can be null when the grid has no current cell; the last selected
            // cell's column is tried first.
            if (myGrid.CurrentColumn==null)
            {
                if (CurrentSelectedCell != null)
                    myGrid.CurrentColumn = CurrentSelectedCell.Column;
            }
            if (myGrid.CurrentColumn==null)
            {
                // As a final fallback, the column at ProductName's ColumnPosition becomes current,
                // so the Name reads below have a column to work on.
                myGrid.CurrentColumn = myGrid.Columns[DataProperty.CurrentProperty("ProductName").ColumnPosition];
            }

            // With RowMode 4 and TransactionId 7, the ProductName column opens nothing unless
            // OperationMode is 4, 6 or 7.
            if (RowMode == 4 && OperationMode != 6 && OperationMode != 4 && OperationMode != 7 && TransactionId==7 && myGrid.CurrentColumn.GetValue(ExDataGridTextColumn.NameProperty).Equals("ProductName"))
            {
                return;
            }
            // In the same RowMode 4 and TransactionId 7 state, the Rate column is sent to the
            // ProductName handler instead of its own.
            if (RowMode == 4 && TransactionId == 7 && myGrid.CurrentColumn.GetValue(ExDataGridTextColumn.NameProperty).Equals("Rate"))
            {
              CallFunction("ProductName");
              return;
            }
            string strcallpop = myGrid.CurrentColumn.GetValue(ExDataGridTextColumn.NameProperty).ToString();
            
            CallFunction(strcallpop);

            // Only for TransactionId 2, after the handler runs on Qty or Free, a non-empty Reason
            // on the row is shown prefixed with "Offer :".
            if (TransactionId == 2)
            {
                if (strcallpop == "Qty" || strcallpop == "Free")
                {
                    TransactionData dr = (TransactionData)myGrid.Items[this.CurrentRowIndex];
                    if (!string.IsNullOrEmpty(dr.Reason))
                    {
                        ShowToolTipMessage("Offer :" + dr.Reason.ToString());
                    }

                }
            }
        }
        #endregion
        #region Fields Tips
        /// <summary>
        /// Refreshes the current row's stock figures for the current column and shows them as a
        /// tooltip. The outer catch swallows every exception, so a failed parse or query stops the
        /// work silently partway through, with whatever row fields were already set left in place.
        /// </summary>
        private void ShowTipsForField()
        {
            try
            {

                // Holds the Free part of a sales-quantity lookup, so the tooltip can split a total
                // into sold and free parts.
                decimal freeval = 0;
                TransactionData drcur  = (TransactionData)myGrid.Items[CurrentRowIndex];
                switch (myGrid.CurrentColumn.GetValue(ExDataGridTextColumn.NameProperty).ToString())
                {
                    case "Qty":
                        // When CurrentKey is Key.Left, the Qty case does nothing: no query runs
                        // and no tooltip is shown.
                        if (CurrentKey == Key.Left)
                            return;
                        List<GarreDor.Common.KeyValuePair> opt = new List<GarreDor.Common.KeyValuePair>();
                        // For a stock-affecting bulk item, stock is read for the bulk product with
                        // batch id 0. Any other row uses its own product and batch.
                        if (drcur.StkAffBulkItem == 1 && drcur.BulkItemCode > 0)
                        {
                            opt.Add(new GarreDor.Common.KeyValuePair("@ProductCode", drcur.BulkItemCode));
                            opt.Add(new GarreDor.Common.KeyValuePair("@Batchid", 0));
                        }
                        else
                        {
                            opt.Add(new GarreDor.Common.KeyValuePair("@ProductCode",drcur.ProductCode));
                            opt.Add(new GarreDor.Common.KeyValuePair("@Batchid", drcur.BatchCode));
                        }
                        // @Expirycheck is 0 for TransactionId 5, 28, 31 and 20, and 1 for all
                        // others.
                        if (!(TransactionId == 5 || TransactionId == 28 || TransactionId == 31 || TransactionId == 20))
                            opt.Add(new GarreDor.Common.KeyValuePair("@Expirycheck",1));
                        else
                            opt.Add(new GarreDor.Common.KeyValuePair("@Expirycheck", 0));
                        // TransactionId 18 passes MulticompanyCodes as @companyid. @ConfigCmpID is
                        // always the single companyCode.
                        if (TransactionId == 18)
                            opt.Add(new GarreDor.Common.KeyValuePair("@companyid", GarreDor.Common.GlobalVariables.MulticompanyCodes));
                        else
                            opt.Add(new GarreDor.Common.KeyValuePair("@companyid", GarreDor.Common.GlobalVariables.companyCode));
                        opt.Add(new GarreDor.Common.KeyValuePair("@RoleID", GarreDor.Common.GlobalVariables.roleId));
                        opt.Add(new GarreDor.Common.KeyValuePair("@ConfigCmpID", GarreDor.Common.GlobalVariables.companyCode));
                        // GetStockInfo is read from the first row of its first table. The same
                        // DataSet is passed to SetOfferValue below.
                        System.Data.DataSet dtset = new GarreDor.Common.DatabaseUtil().ExecuteDataSetProcedure("GetStockInfo",opt,false);
                        System.Data.DataRow dr = dtset.Tables[0].Rows[0];
                        if (dr != null)
                        {
                            // stock and freestock go through decimal.Parse, so a non-numeric value
                            // throws and ends up in the outer catch.
                            drcur.CurrentStock = decimal.Parse(dr["stock"].ToString());
                            drcur.BoxPacking = dr["prod_boxpack"].ToString();
                            drcur.CurrentFreeStock = decimal.Parse(dr["freestock"].ToString());
                            // For the listed ids, stock is divided by BaseUnit and rounded to four
                            // places through the "00.0000" format. For example, stock 25 with
                            // BaseUnit 10 gives 2.5 via "02.5000". Free stock is divided for every
                            // TransactionId. A BaseUnit of 0 throws DivideByZeroException into the
                            // outer catch.
                            if ((TransactionId == 2 || TransactionId == 5 || TransactionId == 12 || TransactionId == 23 || TransactionId == 11 || TransactionId == 26 || TransactionId == 28 || TransactionId == 31))
                            {
                                drcur.CurrentStock = (CommonUtil.ConvertToDecimal((drcur.CurrentStock / drcur.BaseUnit).ToString("00.0000")));
                            }
                            drcur.CurrentFreeStock=(CommonUtil.ConvertToDecimal((drcur.CurrentFreeStock / drcur.BaseUnit).ToString("00.0000")));
                        }
                        // Runs on the stock as just fetched and scaled, before the RowMode
                        // adjustments below.
                        SetOfferValue(dtset,drcur);
                        // For these combinations, stock is replaced by the quantity already sold,
                        // taken from a sales lookup: ids 9 and 29 with BatchFrmSales, 20 with no
                        // PurImportNo and ExpBatchFrmSales, or 30 with EXCBatchFrmSales. The same
                        // test at the tooltip step picks the "Sales Qty" message.
                        if (((TransactionId == 9 || TransactionId == 29) && GlobalVariables.GetConfiguration("BatchFrmSales").Equals("1")) || (TransactionId == 20 && HeaderData.PurImportNo == 0 && GlobalVariables.GetConfiguration("ExpBatchFrmSales").Equals("1")) || (TransactionId == 30 && GlobalVariables.GetConfiguration("EXCBatchFrmSales").Equals("1")))
                        {
                            opt = new List<GarreDor.Common.KeyValuePair>();
                            opt.Add(new GarreDor.Common.KeyValuePair("@PCode", drcur.ProductCode));
                            opt.Add(new GarreDor.Common.KeyValuePair("@code", this.HeaderData.Code));
                            opt.Add(new GarreDor.Common.KeyValuePair("@CompanyCode", GarreDor.Common.GlobalVariables.companyCode));
                            opt.Add(new GarreDor.Common.KeyValuePair("@TranYear", GarreDor.Common.GlobalVariables.TranYear));
                            opt.Add(new GarreDor.Common.KeyValuePair("@Batch", drcur.BatchCode));
                            DataTable dtsalesstk = null;
                            // Ids 9, 29 and 30 use GetSalesQty. Only TransactionId 20 reaches
                            // GetExpSalesQty.
                            if ((TransactionId == 9 || TransactionId == 29 || TransactionId == 30))
                                dtsalesstk = new GarreDor.Common.DatabaseUtil().ExecuteProcedure("GetSalesQty", opt);
                            else
                                dtsalesstk = new GarreDor.Common.DatabaseUtil().ExecuteProcedure("GetExpSalesQty", opt);
                            if (dtsalesstk != null && dtsalesstk.Rows.Count > 0)
                            {
                                DataRow drsalesstk = dtsalesstk.Rows[0];
                                // CurrentStock becomes Qty plus Free from the lookup, and freeval
                                // keeps Free. For example, Qty 10 and Free 2 give 12 with freeval
                                // 2.
                                drcur.CurrentStock = decimal.Parse(drsalesstk["Qty"].ToString());
                                drcur.CurrentStock = drcur.CurrentStock + decimal.Parse(drsalesstk["Free"].ToString());
                                freeval = decimal.Parse(drsalesstk["Free"].ToString());
                                // In RowMode 2, the row's own Qty and Free are added on top.
                                // Continuing the example, row Qty 3 and Free 1 make 16.
                                if(RowMode == 2)
                                {
                                    drcur.CurrentStock = drcur.CurrentStock + CommonUtil.ConvertToDecimal(drcur.Qty);
                                    drcur.CurrentStock = drcur.CurrentStock + CommonUtil.ConvertToDecimal(drcur.Free);
                                }
                            }
                        }

                        // For TransactionId 19, ProfitPercent holds the summed bat_qty of the
                        // product in ReasonCode instead of a percentage.
                        if (TransactionId == 19)
                        {
                            try
                            {
                                decimal convalue = 0;
                                drcur.ProfitPercent = CommonUtil.ConvertToDecimal (new DatabaseUtil().GetValue("select sum(bat_qty) from batch_master where bat_prodcode='" + drcur.ReasonCode + "'", "0", false).ToString());
                                // In RowMode 2, the total is reweighted: (sum × PTS + row Qty ×
                                // PTR) / PTS. For example, 100 × 5 + 4 × 10 = 540, and 540 / 5 =
                                // 108. SetrepackValue then runs and the method returns before any
                                // tooltip. If anything here throws, such as PTS 0, the empty catch
                                // lets flow continue, and case 19 below then reloads ProfitPercent
                                // from GetStockInfo.
                                if (RowMode == 2)
                                {
                                     convalue = drcur.ProfitPercent * drcur.PTS;
                                     convalue = convalue + CommonUtil.ConvertToDecimal(drcur.Qty) * drcur.PTR;
                                     drcur.ProfitPercent = convalue / drcur.PTS;
                                     SetrepackValue(drcur);
                                     return;
                                }
                             }
                             catch
                             {

                             }
                        }
                        // In RowMode 2, the row's own Qty and Free are taken off or added back to
                        // the fetched figures. TransactionId decides the direction, and ids
                        // without a case are left as fetched.
                        if (RowMode == 2)
                        {
                            switch(TransactionId)
                            {
                                // Ids 2, 3, 12 and 23 subtract the row's quantities. For 3, free
                                // stock is then folded into CurrentStock.
                                case 2:
                                case 3:
                                case 12:
                                case 23:
                                    drcur.CurrentStock = drcur.CurrentStock - CommonUtil.ConvertToDecimal(drcur.Qty);
                                    drcur.CurrentFreeStock = drcur.CurrentFreeStock - CommonUtil.ConvertToDecimal(drcur.Free);
                                    if(TransactionId == 3)
                                        drcur.CurrentStock = drcur.CurrentStock + drcur.CurrentFreeStock;
                                    break;
                                case 1:
                                case 7:
                                case 18:
                                case 26:
                                    // After a batch change, ids 1, 7, 18 and 26 keep the fetched
                                    // figures unchanged.
                                    if (BlnBatchChanged)
                                        break;
                                    // Repacked rows convert their quantities into bulk units as
                                    // Qty × ProdWeight / BulkWeightunit. For example, Qty 4,
                                    // weight 0.5 and bulk unit 2 add 1. A BulkWeightunit of 0
                                    // throws into the outer catch.
                                    if (drcur.BulkItemCode > 0 && drcur.Bulkbatchid > 0)
                                    {
                                        decimal repackqty;
                                        repackqty = (CommonUtil.ConvertToDecimal(drcur.Qty) * CommonUtil.ConvertToDecimal(drcur.ProdWeight)) / drcur.BulkWeightunit;
                                        drcur.CurrentStock = drcur.CurrentStock + repackqty;
                                        repackqty = new decimal(0);
                                        repackqty = (CommonUtil.ConvertToDecimal(drcur.Free) * CommonUtil.ConvertToDecimal(drcur.ProdWeight)) / drcur.BulkWeightunit;
                                        drcur.CurrentFreeStock = drcur.CurrentFreeStock + repackqty;
                                    }
                                    else
                                    {
                                        drcur.CurrentStock = drcur.CurrentStock + CommonUtil.ConvertToDecimal(drcur.Qty);
                                        drcur.CurrentFreeStock = drcur.CurrentFreeStock + CommonUtil.ConvertToDecimal(drcur.Free);
                                        // TransactionId 26 also folds free stock into CurrentStock
                                        // after adding the row's quantities.
                                        if (TransactionId == 26)
                                            drcur.CurrentStock = drcur.CurrentStock + drcur.CurrentFreeStock;
                                    }
                                    break;
                                case 22:
                                    {
                                        // For TransactionId 22, rows without PurImportNo add the
                                        // row's quantities, unless the batch changed. Imported
                                        // rows subtract them.
                                        if (HeaderData.PurImportNo == 0)
                                        {
                                            if (BlnBatchChanged)
                                                break;
                                            drcur.CurrentStock = drcur.CurrentStock + CommonUtil.ConvertToDecimal(drcur.Qty);
                                            drcur.CurrentFreeStock = drcur.CurrentFreeStock + CommonUtil.ConvertToDecimal(drcur.Free);
                                        }
                                        else
                                        {
                                            drcur.CurrentStock = drcur.CurrentStock - CommonUtil.ConvertToDecimal(drcur.Qty);
                                            drcur.CurrentFreeStock = drcur.CurrentFreeStock - CommonUtil.ConvertToDecimal(drcur.Free);
                                        }
                                        break;
                                    }
                                case 8:
                                case 11:
                                    drcur.CurrentStock = drcur.CurrentStock + CommonUtil.ConvertToDecimal(drcur.Qty);
                                    drcur.CurrentFreeStock = drcur.CurrentFreeStock + CommonUtil.ConvertToDecimal(drcur.Free);
                                    break;
                                case 5:
                                case 28:
                                case 31:
                                    // Ids 5, 28 and 31 add the row's quantities back only when the
                                    // PurRtnType option for the row's ReasonCode has IsStockAffect
                                    // "Y".
                                    string retpurreturn = new DatabaseUtil().GetValue("Select IsStockAffect from options where optid=" + drcur.ReasonCode + " and optname='PurRtnType'", null, false).ToString();
                                    if (retpurreturn != null && retpurreturn.Equals("Y"))
                                    {
                                        drcur.CurrentStock = drcur.CurrentStock + CommonUtil.ConvertToDecimal(drcur.Qty);
                                        drcur.CurrentFreeStock = drcur.CurrentFreeStock + CommonUtil.ConvertToDecimal(drcur.Free);
                                    }
                                    break;
                                case 20:
                                    // TransactionId 20 adds them back only when the Expiry option
                                    // is "Y" and ExpBatchFrmSales is "0", so this does not stack
                                    // on the sales lookup above.
                                    string retexpiry = new DatabaseUtil().GetValue("Select IsStockAffect from options where optid=" + drcur.ReasonCode + " and optname='Expiry'", null, false).ToString();
                                    if (retexpiry != null && retexpiry.Equals("Y") && GlobalVariables.GetConfiguration("ExpBatchFrmSales").Equals("0"))
                                    {
                                        drcur.CurrentStock = drcur.CurrentStock + CommonUtil.ConvertToDecimal(drcur.Qty);
                                        drcur.CurrentFreeStock = drcur.CurrentFreeStock + CommonUtil.ConvertToDecimal(drcur.Free);
                                    }
                                    break;
                                case 9:
                                case 29:
                                case 30:
                                    // Ids 9, 29 and 30 subtract the row's quantities when the
                                    // SalRtnType option is "Y" and BatchFrmSales is "0".
                                    string retsaleret = new DatabaseUtil().GetValue("Select IsStockAffect from options where optid=" + drcur.ReasonCode + " and optname='SalRtnType'", null, false).ToString();
                                    if (retsaleret != null && retsaleret.Equals("Y") && GlobalVariables.GetConfiguration("BatchFrmSales").Equals("0"))
                                    {
                                        drcur.CurrentStock = drcur.CurrentStock - CommonUtil.ConvertToDecimal(drcur.Qty);
                                        drcur.CurrentFreeStock = drcur.CurrentFreeStock - CommonUtil.ConvertToDecimal(drcur.Free);
                                    }
                                    break;
                                case 19:
                                    // For TransactionId 19, ProfitPercent is set to GetStockInfo
                                    // stock for ReasonCode with batch 0. This is reached only when
                                    // the earlier RowMode 2 block did not return.
                                    opt = new List<GarreDor.Common.KeyValuePair>();
                                    opt.Add(new GarreDor.Common.KeyValuePair("@ProductCode", drcur.ReasonCode));
                                    opt.Add(new GarreDor.Common.KeyValuePair("@Batchid", "0"));
                                    opt.Add(new GarreDor.Common.KeyValuePair("@Expirycheck", "1"));
                                    opt.Add(new GarreDor.Common.KeyValuePair("@companyid", GarreDor.Common.GlobalVariables.companyCode));
                                    opt.Add(new GarreDor.Common.KeyValuePair("@RoleID", GarreDor.Common.GlobalVariables.roleId));
                                    opt.Add(new GarreDor.Common.KeyValuePair("@ConfigCmpID", GarreDor.Common.GlobalVariables.companyCode));
                                    System.Data.DataSet dtretset = new GarreDor.Common.DatabaseUtil().ExecuteDataSetProcedure("GetStockInfo", opt,false);
                                    System.Data.DataRow drin = dtretset.Tables[0].Rows[0];
                                    if (drin != null)
                                    {
                                        drcur.ProfitPercent = decimal.Parse(drin["stock"].ToString());
                                     }
                                    break;
                            }
                        }
                        // Default Quantity Settings
                        else if (GlobalVariables.GetConfiguration("AutoLoadMinimumQty").Equals("1") && CommonUtil.ConvertToDecimal(drcur.MinBillingQty) > 0)
                        {
                            if ((TransactionId == 1 || TransactionId == 7 || TransactionId == 18 || TransactionId == 8 || TransactionId == 11))
                            {
                                ValidateAndMoveNext(myGrid.CurrentColumn, Key.Return);
                            }
                        }
                        try
                        {
                            // When ShowMargininsales is on, ids 7, 18 and 1 show retail and
                            // wholesale margins for the row's product and batch. Any failure here
                            // is swallowed so the stock tooltip still follows.
                            if (GlobalVariables.GetConfiguration("ShowMargininsales").Equals("1"))
                            {
                                if ((TransactionId == 7) || (TransactionId == 18) || (TransactionId == 1))
                                {
                                    decimal retvalue = 0;
                                    decimal whsalevalue = 0;
                                    List<GarreDor.Common.KeyValuePair> mar = new List<GarreDor.Common.KeyValuePair>();
                                    mar.Add(new GarreDor.Common.KeyValuePair("@ProductCode", drcur.ProductCode));
                                    mar.Add(new GarreDor.Common.KeyValuePair("@BatchId", drcur.BatchCode));
                                    mar.Add(new GarreDor.Common.KeyValuePair("@equal", "1"));
                                    DataTable dtmargin = new GarreDor.Common.DatabaseUtil().ExecuteProcedure("GetProductMargin", mar);
                                    if (dtmargin != null && dtmargin.Rows.Count > 0)
                                    {
                                        retvalue = CommonUtil.ConvertToDecimal(dtmargin.Rows[0]["Bat_Retail_Margin"].ToString());
                                        whsalevalue = CommonUtil.ConvertToDecimal(dtmargin.Rows[0]["Bat_WholeSale_Margin"].ToString());
                                        ShowMessage("Retail Margin :" + retvalue.ToString(GlobalVariables.GetDecimal) + "\nWholeSale Margin   :" + whsalevalue.ToString(GlobalVariables.GetDecimal));
                                    }
                                }

                            }
                        }
                        catch
                        {

                        }

                        // TransactionId 4 gets no stock tooltip from this block; the bulk, kit and
                        // later checks still run.
                        if (TransactionId != 4)
                        {
                            if (((TransactionId == 9 || TransactionId == 29) && GlobalVariables.GetConfiguration("BatchFrmSales").Equals("1")) || (TransactionId == 20 && HeaderData.PurImportNo == 0 && GlobalVariables.GetConfiguration("ExpBatchFrmSales").Equals("1")) || (TransactionId == 30 && GlobalVariables.GetConfiguration("EXCBatchFrmSales").Equals("1")))
                            {
                                 ShowToolTipMessage("Sales Qty :" + drcur.CurrentStock );
                                
                                // Splits the sales total into sold and free parts. For example,
                                // CurrentStock 16 with freeval 2 shows "(14+2)".
                                if (freeval > 0)
                                    ShowToolTipMessage("Total Sales Qty :" +drcur.CurrentStock + "\nFree Given : (" + (drcur.CurrentStock - freeval) + "+" + freeval +")");
                                else
                                    ShowToolTipMessage("Sales Qty :" +drcur.CurrentStock );
                            }
                            else if (TransactionId == 3)
                            {
                                // TransactionId 3 shows stock and free separately, with stock
                                // reported as CurrentStock minus CurrentFreeStock.
                                ShowToolTipMessage("Stock :" + (drcur.CurrentStock - drcur.CurrentFreeStock) + "\nFree :" + drcur.CurrentFreeStock);
                            }
                            else
                            {
                                // With SalFreeShowSperate on, ids 1, 7, 18, 8 and 11 show stock
                                // net of free stock. In every branch, an Offer line is added only
                                // when Offer is non-empty.
                                if (GlobalVariables.GetConfiguration("SalFreeShowSperate").Equals("1"))
                                {
                                    if (TransactionId == 1 || TransactionId == 7 || TransactionId == 18 || TransactionId == 8 || TransactionId == 11)
                                    {
                                        ShowToolTipMessage("Stock :" + (drcur.CurrentStock - drcur.CurrentFreeStock) + "\nFree :" + drcur.CurrentFreeStock + "\nBox Pack :" + drcur.BoxPacking + ((drcur.Offer != null && drcur.Offer.Length > 0) ? "\nOffer :" + drcur.Offer : ""));
                                    }
                                    else
                                    {
                                        ShowToolTipMessage("Stock :" + drcur.CurrentStock + "\nBox Pack :" + drcur.BoxPacking + ((drcur.Offer != null && drcur.Offer.Length > 0) ? "\nOffer :" + drcur.Offer : ""));
                                    }
                                }
                                else
                                {
                                    ShowToolTipMessage("Stock :" + drcur.CurrentStock + "\nBox Pack :" + drcur.BoxPacking + ((drcur.Offer != null && drcur.Offer.Length > 0) ? "\nOffer :" + drcur.Offer : ""));
                                }
                            }
                    }
                    // Repack items turn bulk stock into pack units as stock × BulkWeightunit /
                    // ProdWeight. For example, 3 × 2 / 0.5 = 12. When either weight is 0, the
                    // method alerts, zeroes both stock fields and returns before any later check.
                    if(drcur.StkAffBulkItem == 1 && drcur.BulkItemCode >0)
                    {
                        if (CommonUtil.ConvertToDecimal(drcur.ProdWeight) == 0 || drcur.BulkWeightunit == 0)
	                   	{
			                AppMessages.DisplayAlertMessage("Weight unit not Found..");
                            drcur.CurrentStock =0 ;
                            drcur.CurrentFreeStock =0;
			                return;
	                   	}
                        decimal retvalue;
                        retvalue = (drcur.CurrentStock * drcur.BulkWeightunit) / CommonUtil.ConvertToDecimal(drcur.ProdWeight);
                        drcur.CurrentStock = retvalue;
                        ShowToolTipMessage("Repack Stock :" + drcur.CurrentStock + "\nBox Pack :" + drcur.BoxPacking + ((drcur.Offer != null && drcur.Offer.Length > 0) ? "\nOffer :" + drcur.Offer : ""));
                    }
                    // Assembled products replace CurrentStock with the kit stock from
                    // GetProductkitStock and show it as "Kit Stock".
                    if (drcur.IsassembleProd == 1)
                    {
                        opt = new List<GarreDor.Common.KeyValuePair>();
                        opt.Add(new GarreDor.Common.KeyValuePair("@ProductCode", drcur.ProductCode));
                        DataTable dtkitstock = new GarreDor.Common.DatabaseUtil().ExecuteProcedure("GetProductkitStock", opt);
                        if (dtkitstock != null && dtkitstock.Rows.Count > 0)
                        {
                            drcur.CurrentStock =CommonUtil.ConvertToDecimal (dtkitstock.Rows[0]["Stock"].ToString());
                            ShowToolTipMessage("Kit Stock :" + drcur.CurrentStock + "\nBox Pack :" + drcur.BoxPacking + ((drcur.Offer != null && drcur.Offer.Length > 0) ? "\nOffer :" + drcur.Offer : ""));
                        }
                    }
                    // Hides the tooltip when the auto-minimum-quantity step above has already
                    // validated the cell, for the same ids.
                    if (GlobalVariables.GetConfiguration("AutoLoadMinimumQty").Equals("1") && CommonUtil.ConvertToDecimal(drcur.MinBillingQty) > 0)
                    {
                        if ((TransactionId == 1 || TransactionId == 7 || TransactionId == 18 || TransactionId == 8 || TransactionId == 11))
                        {
                            HideToolTipMesssage();
                        }
                    }
                    // When weighing scales are allowed and the row uses one, ids 1, 7 and 18 in
                    // RowMode 0 or 1 read a weight. A non-zero reading replaces Qty and the editor
                    // text, and SelectAll lets the next keystroke overwrite it.
                    if (GlobalVariables.GetConfiguration("AllowWeighingscales").Equals("1") && drcur.Weighingscales)
                    {
                  
                        if (RowMode == 1 || RowMode == 0)
                        {
                             if ((TransactionId == 1 || TransactionId == 7 || TransactionId == 18 ))
                             {
                                 TextBox  txt = CommonUtil.FindChild<TextBox>(DataGridUtil.GetCell(myGrid.CurrentCell), "txtItem");
                                 if (txt != null)
                                 {
                                     string retvalue = Weighingscales(false);
                                     if (CommonUtil.ConvertToDecimal(retvalue) != 0)
                                     {
                                         drcur.Qty = retvalue;
                                         txt.Text = drcur.Qty;
                                         txt.SelectAll();
                                     }
                                 }
                             }
                        }
                    }
                     // When stock is 0 and AutoOpenCustomerWanted is on, the customer-wanted
                     // quantity dialog opens modally for new-row modes 0 or 1 in ids 1, 7 and 18.
                     // The row is reset after the dialog closes.
                     if (drcur.CurrentStock == 0 && GlobalVariables.GetConfiguration("AutoOpenCustomerWanted").Equals("1") && (RowMode == 1 || RowMode == 0) && (TransactionId == 1 || TransactionId == 7 || TransactionId == 18)) 
                    {
                        WantedQty wnt = new WantedQty("Customer Required Qty ", drcur, this.HeaderData, 2,"");
                        wnt.ShowDialog();
                        wnt = null;
                        ResetCurrentRow(drcur);
                    }
                break;
                case "Free":
                    if (TransactionId == 3)
                    {
                        ShowToolTipMessage("Free :" + drcur.CurrentFreeStock);
                    }
                    if (TransactionId == 26)
                    {
                        ShowToolTipMessage("Free :" + drcur.CurrentFreeStock);
                    }
                    else
                   {
                       ShowToolTipMessage("Stock :" + drcur.CurrentStock + "\nOffer :" + drcur.Offer);
                    }
                    // For TransactionId 24 with a discount, Qty is forced to "1" and Calculations
                    // is run on the row, so SRate becomes Rate minus DiscountAmount per unit. For
                    // example, 100 − 10 gives 90. Without a discount, SRate equals Rate.
                    if (TransactionId == 24)
                    {
                        if (drcur.Discount > 0)
                        {
                            drcur.Qty = "1";
                            new GarreDor.Common.Calculations(drcur, TransactionId, false);
                            drcur.SRate = drcur.Rate - drcur.DiscountAmount;
                        }
                        else
                        {
                            drcur.SRate = drcur.Rate;
                        }
                    }
                    break;
                case "Rate":
                    // Only when ShowCostRateBilling is on. Both rates are shown when
                    // ActualCostRate is positive and differs from CostRate; otherwise only
                    // CostRate is shown.
                    if (GlobalVariables.GetConfiguration("ShowCostRateBilling") == "1")
                    {
                        if (drcur.ActualCostRate > 0 && Decimal.Compare(CommonUtil.ConvertToDecimal(drcur.ActualCostRate.ToString()), CommonUtil.ConvertToDecimal(drcur.CostRate.ToString()))!=0)
                        {
                            ShowToolTipMessage("Actual/Cost Rate :" + drcur.ActualCostRate.ToString() + "  / " + drcur.CostRate.ToString());
                        }
                        else 
                        {
                            ShowToolTipMessage("Cost Rate :" + drcur.CostRate.ToString());
                        }
                    }
                    break;
                // For TransactionId 7, shows the per-unit base rate that an increase percentage
                // would apply to. PurBillarea takes the IncRatePercDefault setting when it is
                // empty.
                case"IncreaseRatePerc":
                   if (TransactionId == 7)
                    {
                        if (string.IsNullOrEmpty(HeaderData.PurBillarea))
	                    {
		                HeaderData.PurBillarea =GlobalVariables.GetConfiguration("IncRatePercDefault");
	                    }
                        decimal amt = 0;
                        string strvariable = "Sales";
                        // A BaseUnit of 0 or less is treated as 1, so the per-unit divisions below
                        // cannot divide by zero.
                        int baseunits = drcur.BaseUnit > 0 ? drcur.BaseUnit : 1;
                        strvariable = HeaderData.PurBillarea;
                        // COST, PUR and MRP pick CostRate, PRate and MRPRate, with MRP falling
                        // back to SRate when MRPRate is 0. Any other value uses SRate with the
                        // label "Sales". For example, PUR with PRate 120 and BaseUnit 10 shows
                        // "PUR Rate :12".
                        if (HeaderData.PurBillarea.Equals("COST"))
                          amt = drcur.CostRate/baseunits;
                        else if (HeaderData.PurBillarea.Equals("PUR"))
                          amt = drcur.PRate/baseunits;
                        else if (HeaderData.PurBillarea.Equals("MRP"))
                        {
                            if (drcur.MRPRate > 0)
                              amt = drcur.MRPRate/baseunits;
                            else
                                amt = drcur.SRate / baseunits;
                        }
                        else
                        {
                            amt = drcur.SRate/baseunits;
                           strvariable = "Sales";
                        }
                        // When the chosen rate is 0, the row's Rate is shown as is, without
                        // dividing by BaseUnit.
                        if (amt == 0)
                          amt = drcur.Rate;
                        ShowToolTipMessage(strvariable + " Rate :" + amt);
                     }
                        break;
                // Discount and SchDiscount share one handler: when ShowProfitinBilling is "1", the
                // row's profit is shown.
                case "Discount":
                        case "SchDiscount":
                   if (GlobalVariables.GetConfiguration("ShowProfitinBilling")== "1")
	               {
                      ShowProfit(drcur);
	               }
           
       break;
}
}
            catch
            {
             
            }
        }
        #endregion

    }
}
