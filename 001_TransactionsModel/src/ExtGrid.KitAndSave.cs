/*
 * Builds the component entries of an assembled product row and saves the current grid row.
 * GetProductKit and GetProdRtnKit read a product's components through a stored procedure and look
 * up stock batches through a query template that the database returns. They then fill
 * data.Productkit with one entry per component, or with one entry per batch when the stock is
 * split. SaveData runs the steps for one row in order: batch choice, bulk item batch, kit
 * building, optional modal dialogs, expiry defaults, FinalValidate, the bill mode check,
 * SaveCurrentRow and the totals. The steps share the control's state: RowMode, OperationMode,
 * TransactionId, HeaderData, CurrentRowBackup, and offData, which ShowOfferWindow sets and
 * SaveData saves after a successful row save.
 */
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.Windows.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using GarreDor.Common;

namespace TransactionsModel
{
    public partial class ExtGrid : UserControl, INotifyPropertyChanged
    {
        #region productkit

        /// <summary>
        /// Appends one Productkit entry per component to data.Productkit and does not clear the
        /// list first, unlike GetProductKit. It does nothing and returns true unless IsassembleProd
        /// is 1. It returns false when a stock-affecting component has no batch rows, or when an
        /// exception is caught.
        /// </summary>
        public bool GetProdRtnKit(TransactionData data)
        {
            bool result = true;
            string strQuery = "", kTrasaction = "";

            try
            {
                if (data.IsassembleProd == 1)
                {
                    var lstPara = new List<KeyValuePair>();
                    lstPara.Add(new KeyValuePair("@lovid", "batch"));
                    // The "batch" entry returns a SQL fragment with <<PRODUCTCODE>> and
                    // <<COMPANYCODE>> placeholders. If no row comes back, strQuery stays empty and
                    // the stock query below is built without it.
                    var dt = new DatabaseUtil().ExecuteDataSetProcedure("getLovQuery", lstPara, false).Tables[0];
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        strQuery = dt.Rows[0]["Query"].ToString();
                    }

                    var PPara = new List<KeyValuePair>();
                    PPara.Add(new KeyValuePair("@Prodcode", data.ProductCode));

                    // Each row is one component of the parent product, with its ProductCode, its
                    // Qty per unit of the parent, ReasonCode and Iskit.
                    DataTable dtKit = new DatabaseUtil().ExecuteDataSetProcedure("GetProductkitforSales", PPara, false).Tables[0];
                    if (dtKit != null && dtKit.Rows.Count > 0)
                    {
                        foreach (DataRow dtrow in dtKit.Rows)
                        {
                            // Only ReasonCode "1" components take stock and need a batch. Every
                            // other component is recorded with zero quantities, batch 0 and
                            // StkAffect 0.
                            if (dtrow["ReasonCode"].ToString() == "1")
                            {
                                // Batches are ordered by qty+free descending and then by the
                                // newest batch id, so row 0 is the batch with the most stock.
                                string ssql = "Select isnull(bat_qty,0) StkQty,isnull(bat_fqty,0) StkFree, " + strQuery.Replace("<<PRODUCTCODE>>", dtrow["ProductCode"].ToString()) + " and bat_allowsales=1 " + kTrasaction + " Order by bat_qty+bat_fqty desc,bat_batchid desc ";

                                ssql = ssql.Replace("<<COMPANYCODE>>", GlobalVariables.companyCode.ToString());
                                DataTable dtStk = new DatabaseUtil().ExecuteQuery(ssql, false);

                                if (dtStk != null && dtStk.Rows.Count > 0)
                                {
                                    Productkit dtProduct = new Productkit();

                                    dtProduct.CompanyCode = GlobalVariables.companyCode;
                                    dtProduct.TranYear = GlobalVariables.TranYear;
                                    dtProduct.ProductCode = data.ProductCode;
                                    dtProduct.Seqno = data.Seqno;
                                    dtProduct.Sno = data.Sno;
                                    dtProduct.StkAffect = 1;
                                    dtProduct.KitCode = CommonUtil.ConvertToInt(dtrow["ProductCode"].ToString());

                                    // Component quantities scale with the parent line. For
                                    // example, a component Qty of 2 with data.Qty 5 and data.Free
                                    // 1 gives kitQty "10" and kitFree "2".
                                    dtProduct.kitQty = ((CommonUtil.ConvertToDecimal(dtrow["Qty"].ToString())) * (CommonUtil.ConvertToDecimal(data.Qty))).ToString();
                                    dtProduct.kitFree = ((CommonUtil.ConvertToDecimal(dtrow["Qty"].ToString())) * (CommonUtil.ConvertToDecimal(data.Free))).ToString();

                                    // Iskit "1" components take the batch with the most stock.
                                    // Other components reuse the parent row's BatchCode.
                                    if (dtrow["Iskit"].ToString() == "1")
                                    {
                                        dtProduct.kitBatchid = CommonUtil.ConvertToInt(dtStk.Rows[0]["bat_batchid"].ToString());
                                    }
                                    else
                                    {
                                        dtProduct.kitBatchid = data.BatchCode;
                                    }

                                    data.Productkit.Add(dtProduct);
                                }
                                else
                                {
                                    // The method stops at the first component without batch rows.
                                    // Entries already appended for earlier components stay in
                                    // data.Productkit.
                                    AppMessages.DisplayAlertMessage("Stock Details Not Found (Batch Data Not Found).");
                                    return false;
                                }
                            }
                            else
                            {
                                Productkit dtProduct = new Productkit();

                                dtProduct.CompanyCode = GlobalVariables.companyCode;
                                dtProduct.TranYear = GlobalVariables.TranYear;
                                dtProduct.ProductCode = data.ProductCode;
                                dtProduct.Seqno = data.Seqno;
                                dtProduct.Sno = data.Sno;
                                dtProduct.StkAffect = 0;
                                dtProduct.KitCode = CommonUtil.ConvertToInt(dtrow["ProductCode"].ToString());
                                dtProduct.kitQty = "0";
                                dtProduct.kitFree = "0";
                                dtProduct.kitBatchid = 0;

                                data.Productkit.Add(dtProduct);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and shown as a warning, and the caller receives false.
                CommonUtil.WriteErrorLog(ex);
                AppMessages.DisplayMessage("Warning", "Warning", ex.Message);
                CommonUtil.WriteErrorLog(ex);

                return false;
            }

            return result;
        }

        /// <summary>
        /// Rebuilds data.Productkit from scratch for an assembled product, checking stock unless
        /// negative stock is allowed. The earlier list is kept as existkit and put back on the
        /// early failure returns (stock not available, no batch data). This lets the caller keep
        /// the row's previous allocation.
        /// </summary>
        public bool GetProductKit(TransactionData data)
        {
            bool result = true;
            string strQuery = "", kTrasaction = "";

            try
            {
                if (data.IsassembleProd == 1)
                {
                    var lstPara = new List<KeyValuePair>();

                    // The configuration chooses the query template: "batch" when negative stock is
                    // allowed, otherwise "StockonlyBatch".
                    if (GlobalVariables.GetConfiguration("AllowNegativeStock").Equals("1"))
                    {
                        lstPara.Add(new KeyValuePair("@lovid", "batch"));
                    }
                    else
                    {
                        lstPara.Add(new KeyValuePair("@lovid", "StockonlyBatch"));
                    }

                    var dt = new DatabaseUtil().ExecuteDataSetProcedure("getLovQuery", lstPara, false).Tables[0];
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        strQuery = dt.Rows[0]["Query"].ToString();
                    }

                    // existkit holds the row's earlier components. Their batch ids widen the stock
                    // query, and their quantities are added back to the stock figures below.
                    var existkit = new List<Productkit>();
                    existkit = data.Productkit;
                    data.Productkit = new List<Productkit>();
                    var lstPara1 = new List<KeyValuePair>();
                    lstPara1.Add(new KeyValuePair("@Prodcode", data.ProductCode));

                    DataTable dtKit = new DatabaseUtil().ExecuteDataSetProcedure("GetProductkitforSales", lstPara1, false).Tables[0];
                    if (dtKit != null && dtKit.Rows.Count > 0)
                    {
                        foreach (DataRow dtrow in dtKit.Rows)
                        {
                            if (dtrow["ReasonCode"].ToString() == "1")
                            {
                                // Reset for each component so that one component's batch clause
                                // never reaches the next component's query.
                                kTrasaction = "";

                                string batch = "";
                                // Collects the batch ids this component already used. For example,
                                // earlier entries on batches 12 and 15 build "15,12," which is
                                // trimmed to "15,12". This appends " or (Bat_BatchId in (15,12))"
                                // to the stock query.
                                if (existkit.Count > 0)
                                {
                                    foreach (Productkit prd in existkit)
                                    {
                                        if (prd.KitCode.ToString() == dtrow["ProductCode"].ToString())
                                        {
                                            batch = prd.kitBatchid + "," + batch;
                                        }
                                    }
                                    if (!string.IsNullOrEmpty(batch))
                                    {
                                        kTrasaction = " or  (Bat_BatchId  in (" + batch.TrimEnd(',') + "))";
                                    }
                                }

                                string ssql = "Select isnull(bat_qty,0) StkQty,isnull(bat_fqty,0) StkFree, " + strQuery.Replace("<<PRODUCTCODE>>", dtrow["ProductCode"].ToString()) + " and bat_allowsales=1 " + kTrasaction + " Order by bat_qty+bat_fqty desc,bat_batchid desc ";

                                ssql = ssql.Replace("<<COMPANYCODE>>", GlobalVariables.companyCode.ToString());
                                DataTable dtStk = new DatabaseUtil().ExecuteQuery(ssql, false);

                                // Adds back what the row's earlier entries already took from each
                                // batch, so an edited row counts its own earlier allocation as
                                // available. For example, a batch showing StkQty 3 with an earlier
                                // kitQty of 2 becomes 5.
                                if (existkit.Count > 0)
                                {
                                    foreach (Productkit prd in existkit)
                                    {
                                        if (prd.KitCode.ToString() == dtrow["ProductCode"].ToString())
                                        {
                                            // DataTable.Select filters the stock rows by batch id
                                            // and returns the matching rows as an array.
                                            DataRow[] dtrows = dtStk.Select("bat_batchid= '" + prd.kitBatchid.ToString() + "'");
                                            dtrows[0]["StkQty"] = CommonUtil.ConvertToDecimal(dtrows[0]["StkQty"].ToString()) + CommonUtil.ConvertToDecimal(prd.kitQty);
                                            dtrows[0]["StkFree"] = CommonUtil.ConvertToDecimal(dtrows[0]["StkFree"].ToString()) + CommonUtil.ConvertToDecimal(prd.kitFree);
                                        }
                                    }
                                }
                                if (dtStk != null && dtStk.Rows.Count > 0)
                                {
                                    // When negative stock is allowed, one entry is made per
                                    // component with no stock check, the same way as in
                                    // GetProdRtnKit.
                                    if (GlobalVariables.GetConfiguration("AllowNegativeStock").Equals("1"))
                                    {
                                        Productkit dtProduct = new Productkit();
                                        dtProduct.CompanyCode = GlobalVariables.companyCode;
                                        dtProduct.TranYear = GlobalVariables.TranYear;
                                        dtProduct.ProductCode = data.ProductCode;
                                        dtProduct.Seqno = data.Seqno;
                                        dtProduct.Sno = data.Sno;
                                        dtProduct.StkAffect = 1;
                                        dtProduct.KitCode = CommonUtil.ConvertToInt(dtrow["ProductCode"].ToString());

                                        dtProduct.kitQty = ((CommonUtil.ConvertToDecimal(dtrow["Qty"].ToString())) * (CommonUtil.ConvertToDecimal(data.Qty))).ToString();
                                        dtProduct.kitFree = ((CommonUtil.ConvertToDecimal(dtrow["Qty"].ToString())) * (CommonUtil.ConvertToDecimal(data.Free))).ToString();
                                        if (dtrow["Iskit"].ToString() == "1")
                                        {
                                            dtProduct.kitBatchid = CommonUtil.ConvertToInt(dtStk.Rows[0]["bat_batchid"].ToString());
                                        }
                                        else
                                        {
                                            dtProduct.kitBatchid = data.BatchCode;
                                        }

                                        data.Productkit.Add(dtProduct);
                                    }
                                    else
                                    {

                                        // Iskit "1" components are checked against the total stock
                                        // and split across batches. Other components take the
                                        // parent's batch as one entry.
                                        if (dtrow["Iskit"].ToString() == "1")
                                        {


                                            // Required paid and free quantities are the component
                                            // Qty times the line's Qty and Free. For example, 2 ×
                                            // 3 gives 6 paid and 2 × 1 gives 2 free, so reqtot is
                                            // 8.
                                            decimal qty = CommonUtil.ConvertToDecimal(dtrow["Qty"].ToString()) * CommonUtil.ConvertToDecimal(data.Qty);
                                            decimal fre = CommonUtil.ConvertToDecimal(dtrow["Qty"].ToString()) * CommonUtil.ConvertToDecimal(data.Free);
                                            decimal reqtot = qty + fre;
                                            // Compute sums every returned batch, including the
                                            // quantities added back above. If the sum is short,
                                            // the old list is restored and the save stops. The
                                            // alert is skipped when AutoScreen is set.
                                            decimal stkQty = CommonUtil.ConvertToDecimal(dtStk.Compute("Sum([StkQty])", "").ToString());
                                            decimal stkFree = CommonUtil.ConvertToDecimal(dtStk.Compute("Sum([StkFree])", "").ToString());

                                            if (stkQty + stkFree < qty + fre)
                                            {
                                                if (!AutoScreen)
                                                {
                                                    AppMessages.DisplayAlertMessage("Stock Not Available");
                                                }
                                                data.Productkit = existkit;
                                                return false;
                                            }
                                            // Allocates greedily in query order (largest batch
                                            // first) and fills the free quantity before the paid
                                            // one. Example with reqtot 8, fre 2 and batches of 5
                                            // and 4: batch one gives kitFree 2, kitQty 3 and
                                            // leaves reqtot 3. Batch two gives kitQty 3, kitFree 0
                                            // and leaves reqtot 0, so the next iteration breaks.
                                            foreach (DataRow drStk in dtStk.Rows)
                                            {
                                                if (reqtot == 0) break;
                                                Productkit dtProduct = new Productkit();
                                                dtProduct.CompanyCode = GlobalVariables.companyCode;
                                                dtProduct.TranYear = GlobalVariables.TranYear;
                                                dtProduct.ProductCode = data.ProductCode;
                                                dtProduct.Seqno = data.Seqno;
                                                dtProduct.Sno = data.Sno;
                                                dtProduct.StkAffect = 1;
                                                dtProduct.KitCode = CommonUtil.ConvertToInt(dtrow["ProductCode"].ToString());
                                                // The whole batch fits within what is still
                                                // required, so all of it is used.
                                                if (CommonUtil.ConvertToDecimal(drStk["StkQty"].ToString()) + CommonUtil.ConvertToDecimal(drStk["StkFree"].ToString()) <= reqtot)
                                                {
                                                    // The whole batch goes to free when it does not
                                                    // exceed the remaining free quantity. The free
                                                    // quantity and the total required both shrink by the
                                                    // batch size.
                                                    if (CommonUtil.ConvertToDecimal(drStk["StkQty"].ToString()) + CommonUtil.ConvertToDecimal(drStk["StkFree"].ToString()) <= fre)
                                                    {
                                                        dtProduct.kitFree = (CommonUtil.ConvertToDecimal(drStk["StkQty"].ToString()) + CommonUtil.ConvertToDecimal(drStk["StkFree"].ToString())).ToString("0.####");
                                                        dtProduct.kitQty = "0";
                                                        reqtot -= (CommonUtil.ConvertToDecimal(drStk["StkQty"].ToString()) + CommonUtil.ConvertToDecimal(drStk["StkFree"].ToString()));
                                                        fre -= (CommonUtil.ConvertToDecimal(drStk["StkQty"].ToString()) + CommonUtil.ConvertToDecimal(drStk["StkFree"].ToString()));
                                                    }
                                                    else
                                                    {
                                                        // The batch covers the remaining free quantity, and
                                                        // the rest of the batch is counted as paid.
                                                        dtProduct.kitFree = (fre).ToString("0.####");
                                                        dtProduct.kitQty = (CommonUtil.ConvertToDecimal(drStk["StkQty"].ToString()) + CommonUtil.ConvertToDecimal(drStk["StkFree"].ToString()) - fre).ToString("0.####");
                                                        reqtot -= (CommonUtil.ConvertToDecimal(drStk["StkQty"].ToString()) + CommonUtil.ConvertToDecimal(drStk["StkFree"].ToString()));
                                                        fre = 0;
                                                    }
                                                }
                                                else
                                                {
                                                    // The batch holds more than is left, so it takes
                                                    // only the remainder, split into paid (reqtot - fre)
                                                    // and free. All counters then go to zero.
                                                    if (CommonUtil.ConvertToDecimal(drStk["StkQty"].ToString()) + CommonUtil.ConvertToDecimal(drStk["StkFree"].ToString()) > reqtot)
                                                    {
                                                        dtProduct.kitQty = (reqtot - fre).ToString("0.####");
                                                        dtProduct.kitFree = (fre).ToString("0.####");
                                                        reqtot = 0;
                                                        fre = 0;
                                                        qty = 0;
                                                    }
                                                }
                                                // Each allocated entry records the batch it draws
                                                // from. One component can therefore produce several
                                                // Productkit entries.
                                                dtProduct.kitBatchid = CommonUtil.ConvertToInt(drStk["bat_batchid"].ToString());
                                                data.Productkit.Add(dtProduct);
                                            }
                                        }
                                        else
                                        {
                                            // Non-kit components with a stock check take the full
                                            // scaled quantities on the parent row's batch.
                                            Productkit dtProduct = new Productkit();
                                            dtProduct.CompanyCode = GlobalVariables.companyCode;
                                            dtProduct.TranYear = GlobalVariables.TranYear;
                                            dtProduct.ProductCode = data.ProductCode;
                                            dtProduct.Seqno = data.Seqno;
                                            dtProduct.Sno = data.Sno;
                                            dtProduct.StkAffect = 1;
                                            dtProduct.KitCode = CommonUtil.ConvertToInt(dtrow["ProductCode"].ToString());

                                            dtProduct.kitQty = ((CommonUtil.ConvertToDecimal(dtrow["Qty"].ToString())) * (CommonUtil.ConvertToDecimal(data.Qty))).ToString();
                                            dtProduct.kitFree = ((CommonUtil.ConvertToDecimal(dtrow["Qty"].ToString())) * (CommonUtil.ConvertToDecimal(data.Free))).ToString();

                                            dtProduct.kitBatchid = data.BatchCode;
                                            data.Productkit.Add(dtProduct);
                                        }
                                    }
                                }
                                else
                                {
                                    // No batch rows for a stock-affecting component restores the
                                    // previous list and stops.
                                    AppMessages.DisplayAlertMessage("Stock Details Not Found (Batch Data Not Found).");
                                    data.Productkit = existkit;
                                    return false;
                                }

                            }
                            else
                            {
                                // Components whose ReasonCode is not "1" are kept with zero
                                // quantities and StkAffect 0.
                                Productkit dtProduct = new Productkit();

                                dtProduct.CompanyCode = GlobalVariables.companyCode;
                                dtProduct.TranYear = GlobalVariables.TranYear;
                                dtProduct.ProductCode = data.ProductCode;
                                dtProduct.Seqno = data.Seqno;
                                dtProduct.Sno = data.Sno;
                                dtProduct.StkAffect = 0;
                                dtProduct.KitCode = CommonUtil.ConvertToInt(dtrow["ProductCode"].ToString());
                                dtProduct.kitQty = "0";
                                dtProduct.kitFree = "0";
                                dtProduct.kitBatchid = 0;

                                data.Productkit.Add(dtProduct);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged and shown as a warning. data.Productkit keeps whatever was built before
                // the exception.
                CommonUtil.WriteErrorLog(ex);
                AppMessages.DisplayMessage("Warning", "Warning", ex.Message);
                CommonUtil.WriteErrorLog(ex);

                return false;
            }

            return result;
        }
        #endregion
        #region Save Methods

        /// <summary>
        /// Saves the current row and returns whether the row was accepted. When OperationMode or
        /// RowMode is 4, nothing is saved and the method returns true. Otherwise the batch, kit,
        /// dialogs and defaults are settled before FinalValidate and SaveCurrentRow run. A failed
        /// save in RowMode 2 restores the row from CurrentRowBackup.
        /// </summary>
        private bool SaveData(TransactionData data)
        {
            bool result = false;

            try
            {
                if (!OperationMode.Equals(4))
                {
                    if (!RowMode.Equals(4))
                    {
                        // When auto batch selection applies, BatchAutoSelect handles the whole row
                        // and its result is returned at once.
                        if (CheckIsAutoBatch())
                        {
                            result = BatchAutoSelect(data);
                            return result;
                        }
                        else
                        {
                            // For TransactionId 1 or 7, a row without a batch outside RowMode 3
                            // goes one of two ways. If negative stock is allowed, NegativeStock
                            // runs and the save continues only if it returns true. Otherwise
                            // BatchAutoSelect takes over and its result is returned.
                            if (this.TransactionId == 1 || this.TransactionId == 7)
                            {
                                if (RowMode != 3 && data.BatchCode == 0)
                                {
                                    if (GlobalVariables.GetConfiguration("AllowNegativeStock").Equals("1"))
                                    {
                                        result = this.NegativeStock(data);
                                        if (!result)
                                            return result;
                                    }
                                    else
                                    {
                                        result = BatchAutoSelect(data, true, false, false);
                                        return result;
                                    }
                                }
                            }

                            // A bulk item that affects stock and has no batch yet gets one from
                            // BulkItemBatchGet.
                            if (data.BulkItemCode > 0 && data.StkAffBulkItem == 1 && data.Bulkbatchid == 0)
                            {
                                result = this.BulkItemBatchGet(data);
                            }

                            // Kit entries are built except in OperationMode 3. TransactionId 9
                            // uses GetProdRtnKit, which appends without a stock check, and every
                            // other id uses GetProductKit. A false result stops the save.
                            if (data.IsassembleProd == 1 && OperationMode != 3)
                            {
                                if (this.TransactionId == 9)
                                {
                                    result = this.GetProdRtnKit(data);
                                }
                                else
                                {
                                    result = this.GetProductKit(data);
                                }
                                if (!result)
                                {
                                    return result;
                                }
                            }

                            // For TransactionId 24, a row without a batch takes the batch with the
                            // most stock. It fails if none exists, or if SetLovValue leaves
                            // BatchCode at 0.
                            if (TransactionId == 24 && data.BatchCode == 0)
                            {
                                var lstPara = new List<KeyValuePair>();
                                lstPara.Add(new KeyValuePair("@lovid", "batch"));
                                var dt = new DatabaseUtil().ExecuteDataSetProcedure("getLovQuery", lstPara, false).Tables[0];
                                if (dt != null && dt.Rows.Count > 0)
                                {
                                    string strQuery = "Select " + dt.Rows[0]["Query"].ToString().Replace("<<PRODUCTCODE>>", data.ProductCode.ToString()) + " and bat_allowsales=1 Order by bat_qty+bat_Fqty desc,bat_batchid desc ";

                                    strQuery = strQuery.Replace("<<COMPANYCODE>>", GlobalVariables.companyCode.ToString());
                                    DataTable dtbat = new DatabaseUtil().ExecuteQuery(strQuery, false);
                                    if (dtbat != null && dtbat.Rows.Count > 0)
                                    {
                                        // Wraps the first stock row as a DataRowView, which is the
                                        // form SetLovValue takes.
                                        DataRowView drvSelectdItem = (dtbat.DefaultView)[dtbat.Rows.IndexOf(dtbat.Rows[0])];
                                        SetLovValue(drvSelectdItem, "Batch", data);
                                        if (data.BatchCode == 0)
                                        {
                                            AppMessages.DisplayAlertMessage("Stock Details Not Found (Batch id zero Data Not Found).");
                                            return false;
                                        }
                                    }
                                    else
                                    {
                                        AppMessages.DisplayAlertMessage("Stock Details Not Found (Batch Data Not Found).");
                                        return false;
                                    }
                                }
                            }

                            SaveData saveData = new SaveData(RowMode);

                            // Copies the header's cash discount percent to the row, or 0 when
                            // empty. Non-numeric text makes decimal.Parse throw, which the outer
                            // catch logs before the method returns false.
                            data.CashDiscPerc = !string.IsNullOrEmpty(HeaderData.CashDiscountPerc) ? decimal.Parse(HeaderData.CashDiscountPerc) : 0;

                            // For TransactionId 2, the grade rate and actual cost dialogs open
                            // modally when their configuration flags are "1". They are skipped in
                            // RowMode 3.
                            if (this.TransactionId == 2 && GlobalVariables.GetConfiguration("PurShowGradeWiseRate").Equals("1"))
                            {
                                if (RowMode != 3)
                                {
                                    GradeRateSetting GradeRateWin = new GradeRateSetting(data, HeaderData.Seqno, this.TransactionId, false);
                                    GradeRateWin.ShowDialog();
                                }
                            }

                            if (this.TransactionId == 2 && GlobalVariables.GetConfiguration("ShowActualCostRatewin").Equals("1"))
                            {
                                if (RowMode != 3)
                                {
                                    ActualCostRate ActualCostWin = new ActualCostRate(data);
                                    ActualCostWin.ShowDialog();
                                }
                            }
                            // For TransactionId 1, 7 and 8, the remarks dialog opens when
                            // SALShowRemarkswin is "1", except in RowMode 3.
                            if (this.TransactionId == 7 || this.TransactionId == 8 || this.TransactionId == 1)
                            {
                                if (GlobalVariables.GetConfiguration("SALShowRemarkswin").Equals("1"))
                                {
                                    if (RowMode != 3)
                                    {
                                        WinRemarks SalremarksWin = new WinRemarks(data);
                                        SalremarksWin.ShowDialog();
                                    }
                                }
                            }
                            // For TransactionId 7, the remarks dialog also opens for rows with
                            // RefNo "RPFS", but only when the general remarks dialog is off, so it
                            // never shows twice for one save.
                            if (this.TransactionId == 7)
                            {
                                if (GlobalVariables.GetConfiguration("SALRemarkForReplaceItem").Equals("1"))
                                {
                                    if (RowMode != 3 && data.RefNo == "RPFS" && GlobalVariables.GetConfiguration("SALShowRemarkswin").Equals("0"))
                                    {
                                        WinRemarks SalremarksWin = new WinRemarks(data);
                                        SalremarksWin.ShowDialog();
                                    }
                                }
                            }
                            // When the Expiry column is hidden (width 0), an empty expiry gets the
                            // default "01/9999".
                            if (this.TransactionId == 2 || this.TransactionId == 23)
                            {
                                if (DataProperty.CurrentProperty("Expiry").ColumnWidth == 0 && string.IsNullOrEmpty(data.Expiry))
                                {
                                    data.Expiry = "01/9999";
                                }
                            }

                            // For these transaction ids, an empty expiry also gets "01/9999" when
                            // the row does not require one.
                            if (this.TransactionId == 2 || this.TransactionId == 23 || this.TransactionId == 12 || this.TransactionId == 9 || this.TransactionId == 29 || this.TransactionId == 30 || this.TransactionId == 20)
                            {
                                if (string.IsNullOrEmpty(data.Expiry) && data.MustExpiry == false)
                                {
                                    data.Expiry = "01/9999";
                                }
                            }
                            if (this.TransactionId == 2 || this.TransactionId == 23)
                            {
                                // With the Expiry column hidden, no batch text, batch-wise stock
                                // on and no batch id, the batch with the largest bat_qty is taken.
                                // GetValue's default of "0" leaves BatchCode at 0 when the product
                                // has no batch.
                                if (DataProperty.CurrentProperty("Expiry").ColumnWidth == 0 && string.IsNullOrEmpty(data.Batch) && GlobalVariables.GetConfiguration("UpdateStockBatchwise").Equals("1") && data.BatchCode == 0)
                                {
                                    data.BatchCode = CommonUtil.ConvertToInt(new DatabaseUtil().GetValue("Select top 1 bat_batchid From batch_master Where bat_prodcode=" + data.ProductCode.ToString() + " Order by bat_qty  desc", "0", false).ToString());
                                }
                            }

                            // The serial code dialog opens for serial products that are not
                            // read-only and are outside RowMode 3. For TransactionId 3 it opens
                            // only when the integer sum of Qty and Free is above 0, and the
                            // collected codes are stored on the row.
                            if (TransactionId == 2 || TransactionId == 23 || TransactionId == 12 || (TransactionId == 3 && (CommonUtil.ConvertToInt(data.Qty) + CommonUtil.ConvertToInt(data.Free)) > 0))
                            {
                                if (GlobalVariables.GetConfiguration("BatchwiseSerial").Equals("1") && !data.IsReadOnly && RowMode != 3 && data.SerialProduct == true)
                                {
                                    PurserialCode PurSerial = new PurserialCode(data, HeaderData.Seqno, TransactionId);
                                    PurSerial.ShowDialog();
                                    data.DtSerialCode = PurSerial.DtSerialCode;
                                }
                            }
                            // A failed FinalValidate stops the save with false.
                            if (this.FinalValidate())
                            {
                                if (TransactionId == 18)
                                {
                                    // When ChkBillMode returns true, the screen is reset and the
                                    // row is not saved. TransactionId 18 passes BillInformation to
                                    // both calls.
                                    if (saveData.ChkBillMode(HeaderData.Seqno, TransactionId, BillInformation))
                                    {
                                        this.OnResetScreen();
                                        return false;
                                    }
                                    else
                                    {
                                        result = saveData.SaveCurrentRow(TransactionId, HeaderData, data, BillInformation, false, false);
                                    }
                                }
                                else
                                {
                                    if (saveData.ChkBillMode(HeaderData.Seqno, TransactionId))
                                    {
                                        this.OnResetScreen();
                                        return false;
                                    }
                                    else
                                    {
                                        result = saveData.SaveCurrentRow(TransactionId, HeaderData, data, false, false);
                                    }
                                }
                                // After a successful save, any pending offer is saved under the
                                // row's final batch and then cleared.
                                if (result)
                                {
                                    if (TransactionId == 2 || TransactionId == 12 || TransactionId == 23)
                                    {
                                        if ((object)offData != null)
                                        {
                                            offData.BatchCode = data.BatchCode;
                                            saveData.SaveOffer(offData);
                                            offData.ClearData();
                                        }
                                    }
                                    if (TransactionId == 19)
                                    {
                                        this.SetrepackValue(data);
                                    }
                                    // TransactionId 18 recalculates the company-wise summary.
                                    // Every other id recalculates the grid totals.
                                    if (TransactionId == 18)
                                    {
                                        saveData.CalculateCompanyWiseSummary(TransactionId, this.TranData, false, BillInformation);
                                    }
                                    else
                                    {
                                        saveData.CalculateTotal(TransactionId, HeaderData, TranData, false, false, false);
                                    }
                                }
                                else
                                {
                                    // A failed save of an edited row (RowMode 2) copies the backup
                                    // back into the row, drops the backup and returns true.
                                    if (RowMode == 2)
                                    {
                                        if ((object)CurrentRowBackup != null)
                                        {
                                            DataClass.CopyData(CurrentRowBackup, data);
                                        }
                                        CurrentRowBackup = null;
                                        result = true;
                                        return result;
                                    }
                                    return result;
                                }
                            }
                            else
                            {
                                return false;
                            }
                            return result;
                        }
                    }
                }
                // Reached only when OperationMode or RowMode is 4.
                result = true;
            }
            catch (Exception ex)
            {
                // The exception is only logged. The method returns result as last assigned, or
                // false if nothing had set it.
                CommonUtil.WriteErrorLog(ex);
            }

            return result;
        }

        /// <summary>
        /// Resets the control's transaction state through InitTrans.
        /// </summary>
        public void ClearData()
        {
            InitTrans();
        }
        #endregion

        public void FocusActivate()
        {
            SetIntialFocus();
        }

        #region Popup Window

        /// <summary>
        /// Opens the stock adjustment dialog modally for the given product and batch text.
        /// </summary>
        private void ShowStockAdjustmentWindow(int productCode, string strbatch)
        {
            var StkADJWin = new StockAdjWindow(productCode, strbatch);
            StkADJWin.ShowDialog();
            StkADJWin = null;
        }
        /// <summary>
        /// Opens the offer dialog modally. offData then holds the dialog's data, which SaveData
        /// saves with the row's batch after a successful row save.
        /// </summary>
        private void ShowOfferWindow(int CompanyCode, int ProductCode, string ProductName, int Batchid, string Batch, TransactionData dt, bool onlyprod)
        {
            var OfferWin = new OfferWindow(CompanyCode, ProductCode, ProductName, Batchid, Batch, dt, RowMode, onlyprod);
            OfferWin.ShowDialog();
            offData = new OfferData();
            offData = OfferWin.data;
            OfferWin = null;
        }
        /// <summary>
        /// Opens the batch dialog modally. When an existing batch id is passed, the current grid
        /// row is handed to ResetCurrentRow once the dialog closes.
        /// </summary>
        private void ShowNewBatchInputWindow(int productCode, string packing, int packingcode, int Batchid, string Batch)
        {
            BatchWindow BatchWin = new BatchWindow(productCode, packing, packingcode, Batchid, Batch);
            BatchWin.ShowDialog();
            BatchWin = null;
            if (Batchid > 0)
            {
                TransactionData transactionData = this.myGrid.Items[CurrentRowIndex] as TransactionData;
                this.ResetCurrentRow(transactionData);
            }
        }
        #endregion

        #region Events

        /// <summary>
        /// Unfreezes the grid columns and reacts to the new mode. Mode 1 hides the search box.
        /// Modes 4, 6 and 7 turn on row navigation and focus the first editable cell of the first
        /// row. Mode 2 appends a new row and starts editing it. Any other value only unfreezes the
        /// columns.
        /// </summary>
        private void ModeChangedEvent(int value)
        {
            myGrid.FrozenColumnCount = 0;

            switch (value)
            {
                case 1:
                    {
                        this.txtSearch.Visibility = Visibility.Collapsed;
                    }
                    break;
                case 4:
                case 6:
                case 7:
                    {
                        this.HideMessage();
                        this.HideToolTipMesssage();
                        RowNavaigationActivated = true;
                        this.txtSearch.Visibility = Visibility.Visible;

                        this.myGrid.Items.MoveCurrentToFirst();

                        // The first row becomes the current row, so the cell lookup below starts
                        // from index 0 of the view.
                        CurrentRowIndex = this.myGrid.Items.CurrentPosition;

                        var cell = DataGridHelper.GetNextEditCell(myGrid, CurrentRowIndex, 0, DataProperty);
                        this.SetFocusEdit(cell, false);
                        this.SetFocusToCell(cell);
                        this.SetFocusToCell();
                    }
                    break;
                case 2:
                    {
                        this.HideMessage();
                        this.HideToolTipMesssage();

                        this.myGrid.Items.MoveCurrentToLast();
                        // RowSerialNo is set to the highest RowSerial plus 1 and then increased
                        // again. For example, with a highest serial of 5, the new row gets
                        // RowSerial 6 and RowSerialNo ends at 7.
                        RowSerialNo = (TransDetailData).Max(m => m.RowSerial) + 1;
                        TranData.Add(new TransactionData() { Sno = TransDetailData.Max(m => m.Sno) + 1, RowSerial = TransDetailData.Max(m => m.RowSerial) + 1 });
                        RowSerialNo++;

                        RowNavaigationActivated = false;
                        // The appended row is the last grid item, and it is edited as a new row
                        // (RowMode 1) from its first editable cell.
                        CurrentRowIndex = this.myGrid.Items.Count - 1;
                        RowMode = 1;
                        var cell = DataGridHelper.GetNextEditCell(myGrid, CurrentRowIndex, 0, DataProperty);
                        CurrentSelectedCell = cell;
                        this.SetFocusEdit(cell);
                    }
                    break;
                default:
                    {
                    }
                    break;
            }
        }
        #endregion
    }
}
