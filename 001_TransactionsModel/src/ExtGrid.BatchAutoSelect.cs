using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Windows.Controls;
using TextBoxWatermarked;
using GarreDor.Common;
using TransactionsModel;
using DataGridCell = Microsoft.Windows.Controls.DataGridCell;
using DataGridRow = Microsoft.Windows.Controls.DataGridRow;
using DataGridColumn = System.Windows.Controls.DataGridColumn;

namespace TransactionsModel
{
    public partial class ExtGrid : UserControl, INotifyPropertyChanged
    {

        #region Methods


        /// <summary>
        /// Applies the configuration flags to the grid for the given transaction id. Each setting
        /// looks up its column index by name through
        /// DataProperty.CurrentProperty(...).ColumnPosition and then sets IsReadOnly or Visibility.
        /// A setting is only reapplied when this method runs again. Any exception from a lookup is
        /// caught below, so the caller carries on, but the columns after the failing step in that
        /// case keep whatever state they had before.
        /// </summary>
        private void SetConfiguration(int tranid)
        {
            try
            {
                switch (tranid)
                {
                    case 1: //Sales invoice
                    case 7: //Purchase return
                    case 8: //Credit Note
                    case 18: //Grn
                        // A flag value of "0" locks packing. Any other value, including one that
                        // is missing or unexpected, leaves packing editable.
                        if (GlobalVariables.GetConfiguration("AllowMultiplePacking").Equals("0"))
                        {
                            myGrid.Columns[DataProperty.CurrentProperty("Packing").ColumnPosition].IsReadOnly = true;
                        }
                        else
                        {
                            myGrid.Columns[DataProperty.CurrentProperty("Packing").ColumnPosition].IsReadOnly = false;
                        }
                        // Id 8 always gets the editable branch here because of the tranid != 8
                        // test, and the next block then decides for it alone. For example, with id
                        // 8 and AllowAutoBatchDC "1", Batch is set editable here and then
                        // read-only on the following lines.
                        if (GlobalVariables.GetConfiguration("AllowAutoBatch").Equals("1") && tranid != 8) //Sales Invoice,Purchase return & GRN
                        {
                            myGrid.Columns[DataProperty.CurrentProperty("Batch").ColumnPosition].IsReadOnly = true;
                        }
                        else
                        {
                            myGrid.Columns[DataProperty.CurrentProperty("Batch").ColumnPosition].IsReadOnly = false;
                        }
                        // This uses a separate flag for id 8. For the other ids in this case the
                        // else-if does nothing, so the result of the previous block stands.
                        if (GlobalVariables.GetConfiguration("AllowAutoBatchDC").Equals("1") && tranid == 8)
                        {
                            myGrid.Columns[DataProperty.CurrentProperty("Batch").ColumnPosition].IsReadOnly = true;
                        }
                        else if (tranid == 8)
                        {
                            myGrid.Columns[DataProperty.CurrentProperty("Batch").ColumnPosition].IsReadOnly = false;
                        }
                        if (GlobalVariables.GetConfiguration("AllowTaxChange").Equals("0"))
                        {
                            myGrid.Columns[DataProperty.CurrentProperty("Tax").ColumnPosition].IsReadOnly = true; //Tax
                        }
                        else
                        {
                            myGrid.Columns[DataProperty.CurrentProperty("Tax").ColumnPosition].IsReadOnly = false;
                        }
                        if (GlobalVariables.GetConfiguration("AllowProductDiscount").Equals("0"))
                        {
                            myGrid.Columns[DataProperty.CurrentProperty("Discount").ColumnPosition].IsReadOnly = true;
                            // The amount-based discount column is only toggled for id 1. For the
                            // other ids it keeps its earlier state.
                            if (tranid == 1)
                            {
                                myGrid.Columns[DataProperty.CurrentProperty("DiscountAmount").ColumnPosition].IsReadOnly = true;
                            }
                        }
                        else
                        {
                            myGrid.Columns[DataProperty.CurrentProperty("Discount").ColumnPosition].IsReadOnly = false;
                            if (tranid == 1)
                            {
                                myGrid.Columns[DataProperty.CurrentProperty("DiscountAmount").ColumnPosition].IsReadOnly = false;
                            }
                        }
                        // Rate is locked only when both flags are "0". Either flag turning on rate
                        // changes is enough to keep the column editable.
                        if (GlobalVariables.GetConfiguration("AllowRateChange").Equals("0") && GlobalVariables.GetConfiguration("AllowRatechangeinnewline").Equals("0"))
                        {
                            myGrid.Columns[DataProperty.CurrentProperty("Rate").ColumnPosition].IsReadOnly = true; //rate
                        }
                        else
                        {
                            myGrid.Columns[DataProperty.CurrentProperty("Rate").ColumnPosition].IsReadOnly = false;
                        }
                        if (GlobalVariables.GetConfiguration("BatchwiseSerial").Equals("1"))
                        {
                            // Of the ids that reach this case, only 18 falls to the collapsed
                            // branch when batch-wise serials are on.
                            if (tranid == 1 || tranid == 7 || tranid == 8 || tranid == 9)
                            {
                                myGrid.Columns[DataProperty.CurrentProperty("BatchSerial").ColumnPosition].Visibility = Visibility.Visible;
                            }
                            else
                            {
                                myGrid.Columns[DataProperty.CurrentProperty("BatchSerial").ColumnPosition].Visibility = Visibility.Collapsed;
                            }
                        }
                        else
                        {
                            myGrid.Columns[DataProperty.CurrentProperty("BatchSerial").ColumnPosition].Visibility = Visibility.Collapsed;
                        }
                        if (GlobalVariables.GetConfiguration("AllowSchemeDiscount").Equals("0"))
                        {
                            myGrid.Columns[DataProperty.CurrentProperty("SchDiscount").ColumnPosition].IsReadOnly = true;
                        }
                        else
                        {
                            myGrid.Columns[DataProperty.CurrentProperty("SchDiscount").ColumnPosition].IsReadOnly = false;
                        }
                        break;
                    case 11:
                        // With AllowAutoBatchStockout at "1", batches are chosen automatically, so
                        // the Batch column is locked.
                        if (GlobalVariables.GetConfiguration("AllowAutoBatchStockout").Equals("1") && tranid == 11)
                        {
                            myGrid.Columns[DataProperty.CurrentProperty("Batch").ColumnPosition].IsReadOnly = true;
                        }
                        else
                        {
                            myGrid.Columns[DataProperty.CurrentProperty("Batch").ColumnPosition].IsReadOnly = false;
                        }
                        break;
                    case 9:
                        //SalesReturn

                        if (TransactionId == 9 || TransactionId == 29 || TransactionId == 30)
                        {
                            // These two columns are only ever locked here and never unlocked. When
                            // the flags do not match, they keep their previous setting. The test
                            // reads the TransactionId property, not the tranid argument.
                            if (GlobalVariables.GetConfiguration("BatchFrmSales").Equals("1") && GlobalVariables.GetConfiguration("SRDifferentInvoiceBatch").Equals("0"))
                            {
                                myGrid.Columns[DataProperty.CurrentProperty("OrderNo").ColumnPosition].IsReadOnly = true;
                                myGrid.Columns[DataProperty.CurrentProperty("MFRDate").ColumnPosition].IsReadOnly = true;
                                
                            }
                        }
                        if (GlobalVariables.GetConfiguration("BatchwiseSerial").Equals("1") && tranid == 9)
                        {
                            myGrid.Columns[DataProperty.CurrentProperty("BatchSerial").ColumnPosition].Visibility = Visibility.Visible;
                        }
                        else
                        {
                            myGrid.Columns[DataProperty.CurrentProperty("BatchSerial").ColumnPosition].Visibility = Visibility.Collapsed;
                        }
                        break;
                    case 2: //DC
                    case 12: //DC In
                    case 23:
                        // This changes the column definition in DataProperty rather than the grid
                        // column, so the MFR cell becomes a list-of-values cell wherever that
                        // definition is used afterwards.
                        if (GlobalVariables.GetConfiguration("PURMANUALMFR").Equals("0"))
                        {
                            DataProperty.CurrentProperty("MFR").ColumnType = "lov";  //change to lov
                        }
                        break;
                    // The remaining ids listed here make no change to the columns.
                    case 3: //QTN
                        break;
                    case 4: //SO
                        break;
                    case 5: //PO
                        break;
                    case 6: //OC
                        break;
                    case 10: //Stock Adj
                        break;

                }
            }
            catch (Exception ex)
            {

            }
        }


        /// <summary>
        /// Sets RowSerial to the 1-based visual index of each item. For example, the item in the
        /// third row (index 2) gets 3. Items whose row container has not been generated, as happens
        /// with virtualised rows, return null, keep i at -1 and keep their old RowSerial.
        /// </summary>
        private void RefreshRowNumber()
        {
            foreach (Object o in myGrid.Items)
            {
                int i = -1;
                var row = (DataGridRow)this.myGrid.ItemContainerGenerator.ContainerFromItem(o);
                if (row != null)
                {
                    i = row.GetIndex();
                }
                if (i != -1)
                {
                    ((TransactionData)o).RowSerial = i + 1;
                }
            }
        }

        /// <summary>
        /// One handler serves both row buttons and tells them apart by control name. It moves
        /// CurrentSelectedCell to the first editable cell of the current row (search from column 0)
        /// and then reuses the keyboard path: F5 edits and F8 deletes.
        /// </summary>
        void btnEditDeleteRow_Click(object sender, RoutedEventArgs e)
        {
            Button objbutton = sender as Button;
            if (objbutton != null && objbutton.Name.Equals("btnEditRow"))
            {
                DataGridCell objcell = DataGridHelper.GetNextEditCell(myGrid, CurrentRowIndex, 0, DataProperty);
                CurrentSelectedCell = objcell;
                DoEditDelete(Key.F5);
            }
            else if (objbutton != null && objbutton.Name.Equals("btnDeleteRow"))
            {
                DataGridCell objcell = DataGridHelper.GetNextEditCell(myGrid, CurrentRowIndex, 0, DataProperty);
                CurrentSelectedCell = objcell;
                DoEditDelete(Key.F8);
            }
        }


        private void EnableDisableEditRowButton()
        {
            // Both buttons start hidden, so they only show when every condition below holds.
            // Otherwise they stay hidden.
            btnEditRow.Visibility = Visibility.Hidden;
            btnDeleteRow.Visibility = Visibility.Hidden;
            if (RowOperationFinished || RowNavaigationActivated)
            {
                // The buttons are offered only when navigation is allowed, the operation mode is
                // not 4, 6 or 7, and the current row comes before the last item in the grid.
                if (AllowRowNavigation && OperationMode != 4 && OperationMode != 6 && OperationMode != 7 && CurrentRowIndex < myGrid.Items.Count - 1)
                {
                    this.txtSearch.Visibility = Visibility.Visible;
                    // Each button follows its own row flag: it shows only when Editable or
                    // Removable equals exactly 1.
                    btnEditRow.Visibility = (myGrid.Items[CurrentRowIndex] as TransactionData).Editable == 1 ? Visibility.Visible : Visibility.Hidden;
                    btnDeleteRow.Visibility = (myGrid.Items[CurrentRowIndex] as TransactionData).Removable == 1 ? Visibility.Visible : Visibility.Hidden;
                }
            }
        }


        #endregion

        #region UICommands

        /// <summary>
        /// Returns the name of the cell style to use for a column. The ProductName column gets the
        /// special style when the current row, not necessarily the row being styled, has
        /// DontAllowDiscount set. Right-aligned columns get the number style. Any failure, such as
        /// an index out of range or a column unknown to DataProperty, falls back to the default
        /// name.
        /// </summary>
        private string GetStyleName(DataGridColumn c)
        {
            string stylename = "NormalCellStyle";

            try
            {
                if (c.GetValue(ExDataGridTextColumn.NameProperty).ToString().Equals("ProductName"))
                {
                    TransactionData tData = myGrid.Items[CurrentRowIndex] as TransactionData;
                    if (tData.DontAllowDiscount == true)
                        stylename = "SplCellStyle";
                }
                else if (DataProperty.CurrentProperty(c.GetValue(ExDataGridTextColumn.NameProperty).ToString()).ColumnAlign.Equals("right"))
                {
                    stylename = "NormalNumberCellStyle";
                }
            }
            catch
            {

            }
            return stylename;
        }

        #endregion

        #region Read Values

        /// <summary>
        /// This overload decides auto-batching from CheckIsAutoBatch. It passes AutoUpdate as
        /// false, which is the only path on which the remarks window can open.
        /// </summary>
        private bool BatchAutoSelect(TransactionData data)
        {
            return BatchAutoSelect(data, CheckIsAutoBatch(), false, false);
        }

        /// <summary>
        /// Splits a line's quantity and free quantity across the product's batches in the order
        /// getProdBatchInfo returns them. Each portion is saved as its own transaction row, and new
        /// rows are added while quantity remains. When autobatch is false, nothing happens and true
        /// is returned. It returns false on a rejected zero quantity, no stock, a shortage it
        /// cannot fit into offer sets, a failed final validation, a bill-mode check that resets the
        /// screen, or a failed save.
        /// </summary>
        public bool BatchAutoSelect(TransactionData data, bool autobatch, bool onlyfree = false, bool AutoUpdate = true)
        {
            // flag is reassigned for every batch processed, so the value returned reflects only
            // the last batch handled. For example, if the first batch fails a max-quantity check
            // and the second saves, the result is true.
            bool flag = true;
            bool offerqtycheck = false;
            decimal offerqty = 0;
            string offerdetails = "";
            string offerqtycmp = "";
            string offerfqtycmp = "";



            // autocount counts the lines tagged "Auto". The final partial batch is tagged only if
            // an earlier line already was.
            int autocount = 0;

            if (autobatch)
            {
                // decimal.Parse throws on non-numeric text. Free is captured here, before any
                // offer logic rewrites data.Free, and is restored from this value further down.
                decimal Qty = decimal.Parse(data.Qty);
                decimal Free = decimal.Parse(data.Free);

                // The condition reduces to Qty == 0. Zero-quantity lines are rejected unless
                // onlyfree is set, in which case they go on to batch allocation.
                if ((Qty == 0 && Free != 0) || (Qty == 0 && Free == 0))
                {
                    if (!onlyfree)
                    {
                        // The interactive screen alerts the user and resets the row. The automatic
                        // screen only clears the row data, with no dialog.
                        if (!AutoScreen)
                        {
                            AppMessages.DisplayAlertMessage("Only Free  Qty Not allowed for autobatch.");
                            ResetCurrentRow(data);
                        }
                        else if (AutoScreen)
                        {
                            data.ResetCurrentData();
                        }
                        return false;
                    }
                }

                // Rate and product discount are kept before SetLovValue loads the batch values
                // into the row, so they can be put back per batch below.
                decimal currentrate = data.Rate;
                decimal currentproddisper = data.Discount;

                List<KeyValuePair> myKVP = new List<KeyValuePair>();
                myKVP.Add(new KeyValuePair("@ProdId", data.ProductCode));
                // A manufacturer filter is sent only for id 7 when SalesbasedOn is 2 and a
                // manufacturer is set. Otherwise "0" is sent.
                if (TransactionId == 7 && HeaderData.SalesbasedOn == 2 && HeaderData.MFRCode > 0)
                {
                    myKVP.Add(new KeyValuePair("@MFRCODE", HeaderData.MFRCode));
                }
                else
                {
                    myKVP.Add(new KeyValuePair("@MFRCODE", "0"));
                }
                // Id 18 queries batches across MulticompanyCodes. Every other id uses the single
                // company code. The configuration lookup always uses the single company.
                if (TransactionId == 18)
                {
                    myKVP.Add(new KeyValuePair("@companyid", GlobalVariables.MulticompanyCodes));
                }
                else
                {
                    myKVP.Add(new KeyValuePair("@companyid", GlobalVariables.companyCode));
                }
                myKVP.Add(new KeyValuePair("@ConfigCmpId", GlobalVariables.companyCode));
                SetOfferValue(null, data);


                // The row order of this table sets the order in which batches are consumed by the
                // loop below.
                DataTable dtBatch = new DatabaseUtil().ExecuteProcedure("getProdBatchInfo", myKVP);
                if (dtBatch != null && dtBatch.Rows.Count > 0)
                {

                    if (!onlyfree)
                    {
                        // Free quantity is worked out only for ids 7, 18, 8 and 11, and only when
                        // onlyfree is not set.
                        if (TransactionId == 7 || TransactionId == 18 || TransactionId == 8 || TransactionId == 11)
                        {
                            // With AutoFree on, the free quantity is computed from the offer on
                            // the first batch. OfferBasedOn "Prod" skips the ChkOffer test that
                            // all spanned batches carry the same offer terms.
                            if (GlobalVariables.GetConfiguration("AutoFree").Equals("1"))
                            {
                                if (dtBatch.Rows.Count > 0)
                                {
                                    if (GlobalVariables.GetConfiguration("OfferBasedOn").Equals("Prod"))
                                    {
                                        offerqtycheck = true;
                                    }
                                    else
                                    {
                                        offerqtycheck = ChkOffer(data.Qty, dtBatch);
                                    }
                                    if (offerqtycheck)
                                    {
                                        offerqty = GetOfferValue(data.Qty, int.Parse(dtBatch.Rows[0]["bat_batchid"].ToString()), ref offerdetails, data.ProductCode, ref offerqtycmp, ref offerfqtycmp);
                                        if (offerqty > 0)
                                        {
                                            data.Free = offerqty.ToString();
                                        }
                                        else
                                        {
                                            data.Free = "0";
                                        }
                                    }
                                    else
                                    {
                                        data.Free = "0";
                                    }
                                }
                                // offerqtycheck ends true only when a positive offer quantity was
                                // applied. It later decides whether shortages are fitted to whole
                                // offer sets and whether lines are tagged "Auto".
                                if (offerqty > 0)
                                {
                                    offerqtycheck = true;
                                }
                                else
                                {
                                    offerqtycheck = false;
                                }
                            }
                            else
                            {
                                // Without AutoFree, the free quantity the user typed is kept. When
                                // FreeValidation is "1" and it exceeds the eligible amount, it is
                                // zeroed, not capped. For example, eligible 2 and typed 5 shows
                                // "Eligible Free Qty =2" and sets Free to 0.
                                decimal totalQty = GetOfferValue(data.Qty, int.Parse(dtBatch.Rows[0]["bat_batchid"].ToString()), ref offerdetails, data.ProductCode, ref offerqtycmp, ref offerfqtycmp);
                                offerqty = decimal.Parse(data.Free);
                                if (GlobalVariables.GetConfiguration("FreeValidation").Equals("1"))
                                {
                                    if (totalQty < offerqty)
                                    {
                                        if (!AutoScreen)
                                        {
                                            AppMessages.DisplayAlertMessage(null, "Eligible Free Qty =" + totalQty.ToString(), 1);
                                        }

                                        data.Free = "0";
                                        offerqty = 0;
                                    }
                                }
                                if (offerqty > 0)
                                {
                                    offerqtycheck = true;
                                }
                                else
                                {
                                    offerqtycheck = false;
                                }
                            }
                        }
                    }

                    // With both AutoFree and FreeValidation at "0", a free value that has become
                    // zero is put back to the value the line had on entry.
                    if (GlobalVariables.GetConfiguration("FreeValidation").Equals("0") && GlobalVariables.GetConfiguration("AutoFree").Equals("0"))
                    {
                        if (CommonUtil.ConvertToDecimal(data.Free) == 0)
                        {
                            data.Free = Free.ToString();
                        }
                    }

                    decimal SchQty = 0;
                    decimal SchDisPerc = 0;
                    // This value is captured once and reassigned to every batch line in the loop,
                    // including rows created there.
                    SchDisPerc = data.IncreaseRatePerc;

                    // The scheme discount is looked up automatically only when no free offer
                    // applied and AutoSchemeDiscount is "1". Otherwise a manually entered
                    // SchDiscount is used if AllowSchemeDiscount is "1". In every other case it
                    // stays 0.
                    if (!offerqtycheck && GlobalVariables.GetConfiguration("AutoSchemeDiscount").Equals("1"))
                    {
                        offerqtycheck = ChkDiscountOffer(data.Qty, dtBatch);
                        if (offerqtycheck)
                        {
                            offerqty = GetOfferDiscount(data.Qty, int.Parse(dtBatch.Rows[0]["bat_batchid"].ToString()), ref offerdetails, 0);
                            if (offerqty > 0)
                            {
                                SchQty = offerqty;
                            }
                            else
                            {
                                SchQty = 0;
                            }
                        }
                        else
                        {
                            SchQty = 0;
                        }

                    }
                    else if (GlobalVariables.GetConfiguration("AllowSchemeDiscount").Equals("1"))
                    {
                        SchQty = data.SchDiscount;
                    }

                    string remarks = "";

                    if (TransactionId == 7 || TransactionId == 8 || TransactionId == 1)
                    {
                        // The remarks window opens once per call, before the split. The remarks it
                        // returns are copied onto every batch line.
                        if (GlobalVariables.GetConfiguration("SALShowRemarkswin").Equals("1") && RowMode != 3 && AutoUpdate == false && AutoScreen==false)
                        {
                            WinRemarks remarksentry = new WinRemarks(data);
                            remarksentry.ShowDialog();
                            if (string.IsNullOrEmpty(data.Remarks))
                                data.Remarks = "";
                            remarks = data.Remarks;
                        }
                    }

                    decimal TQty = CommonUtil.ConvertToDecimal(data.Qty);
                    decimal TFree = CommonUtil.ConvertToDecimal(data.Free);

                    // TotalQty is the amount still to be distributed, paid and free together. The
                    // loop stops as soon as it reaches zero.
                    decimal TotalQty = CommonUtil.ConvertToDecimal(data.Qty) + CommonUtil.ConvertToDecimal(data.Free);

                    // This shortage check runs only when there is free quantity. When the batches
                    // together hold less than Qty+Free and no offer applies, nothing is adjusted
                    // here and the loop simply hands out what stock exists.
                    if ((TFree > 0))
                    {
                        decimal batQty = CommonUtil.ConvertToDecimal(dtBatch.Compute("Sum([Bat_Qty])", "").ToString());
                        decimal batFQty = CommonUtil.ConvertToDecimal(dtBatch.Compute("Sum([Bat_Fqty])", "").ToString());

                        if (batQty + batFQty < TQty + TFree)
                        {
                            if (offerqtycheck)
                            {
                                // The request is fitted to whole offer sets. Example with an offer
                                // of 10 plus 2 free: total stock 30 gives 30/12 = 2.5, which is
                                // truncated to 2 sets. That makes 4 free and 26 paid, and 30 is
                                // then distributed.
                                decimal offerqtyNew = CommonUtil.ConvertToDecimal(offerqtycmp) + CommonUtil.ConvertToDecimal(offerfqtycmp);
                                decimal batqty = (batQty + batFQty) / (offerqtyNew);
                                string offerset = batqty.ToString();
                                if (offerset.Contains('.'))
                                {
                                    offerset = offerset.Substring(0, offerset.IndexOf('.', 0));
                                }
                                decimal qtynew = CommonUtil.ConvertToDecimal(offerset) * CommonUtil.ConvertToDecimal(offerfqtycmp);
                                decimal qtynew1 = batQty + batFQty - qtynew;
                                if (offerqtycheck && qtynew > 0)
                                {
                                    if (batQty + batFQty >= qtynew1 + qtynew)
                                    {
                                        TQty = qtynew1;
                                        TFree = qtynew;
                                        TotalQty = qtynew1 + qtynew;

                                    }
                                    else
                                    {
                                        if (!AutoScreen)
                                        {
                                            AppMessages.DisplayAlertMessage("Stock Not Available");
                                        }
                                        return false;
                                    }
                                }
                                else
                                {
                                    if (!AutoScreen)
                                    {
                                        AppMessages.DisplayAlertMessage("Stock Not Available");
                                    }
                                    return false;
                                }
                            }
                        }
                    }

                    // For each batch in turn, the row is loaded with that batch and receives part
                    // of the remaining quantity, then is validated and saved. If quantity remains,
                    // a new row is created for the next batch.
                    foreach (DataRow row in dtBatch.Rows)
                    {
                        // The view row at the same index is what SetLovValue takes to fill the
                        // batch fields into the transaction row.
                        DataRowView dataRow = dtBatch.DefaultView[dtBatch.Rows.IndexOf(row)];
                        if (TotalQty == 0)
                        {
                            break;
                        }
                        data.IncreaseRatePerc = SchDisPerc;

                        // When the batch cannot be loaded, nothing is saved for it and the loop
                        // tries the next batch with the same row.
                        if (!SetLovValue(dataRow, "Batch", data))
                        {
                            flag = false;
                        }
                        else
                        {
                            flag = true;
                            // The rate entered before batch loading is restored only for vertical
                            // ids 2, 8, 9, 10 and 11, and only when rate changes on new lines are
                            // allowed.
                            if (GlobalVariables.GetConfiguration("AllowRatechangeinnewline").Equals("1"))
                            {
                                if (GlobalVariables.VerticalId == 2 || GlobalVariables.VerticalId == 8 || GlobalVariables.VerticalId == 9 || GlobalVariables.VerticalId == 10 || GlobalVariables.VerticalId == 11)
                                {
                                    data.Rate = currentrate;
                                }
                            }
                            
                            if (GlobalVariables.GetConfiguration("AllowProductDiscount").Equals("1") && currentproddisper != 0)
                            {
                                data.Discount = currentproddisper;
                            }
                            
                            data.SchDiscount = SchQty;
                            data.Remarks = remarks.ToString();

                            // Batch stock counts both bat_qty and bat_fqty. A batch no larger than
                            // the remainder is used up entirely, and its free part is filled
                            // first. Example for 10 plus 2 free against a batch of 7: Free becomes
                            // 2, Qty 5, and 5 remains.
                            if (CommonUtil.ConvertToDecimal(row["bat_qty"].ToString()) + CommonUtil.ConvertToDecimal(row["bat_fqty"].ToString()) <= TotalQty)
                            {
                                if (CommonUtil.ConvertToDecimal(row["bat_qty"].ToString()) + CommonUtil.ConvertToDecimal(row["bat_fqty"].ToString()) <= TFree)
                                {
                                    data.Free = (CommonUtil.ConvertToDecimal(row["bat_qty"].ToString()) + CommonUtil.ConvertToDecimal(row["bat_fqty"].ToString())).ToString("0.####");
                                    data.Qty = "0";
                                    TotalQty = TotalQty - (CommonUtil.ConvertToDecimal(row["bat_qty"].ToString()) + CommonUtil.ConvertToDecimal(row["bat_fqty"].ToString()));
                                    TFree = TFree - (CommonUtil.ConvertToDecimal(row["bat_qty"].ToString()) + CommonUtil.ConvertToDecimal(row["bat_fqty"].ToString()));
                                    if (offerqtycheck)
                                    {
                                        data.Reason = "Auto";
                                        autocount++;
                                    }
                                }
                                else
                                {
                                    // The batch exceeds the remaining free amount, so all of that
                                    // free goes on this line and the rest of the batch is charged
                                    // as quantity.
                                    data.Free = (TFree).ToString("0.####");
                                    data.Qty = ((CommonUtil.ConvertToDecimal(row["bat_qty"].ToString()) + CommonUtil.ConvertToDecimal(row["bat_fqty"].ToString())) - TFree).ToString("0.####");
                                    TotalQty = TotalQty - (CommonUtil.ConvertToDecimal(row["bat_qty"].ToString()) + CommonUtil.ConvertToDecimal(row["bat_fqty"].ToString()));
                                    TFree = 0;
                                    if (offerqtycheck)
                                    {
                                        data.Reason = "Auto";
                                        autocount++;
                                    }
                                }
                            }
                            else if (CommonUtil.ConvertToDecimal(row["bat_qty"].ToString()) + CommonUtil.ConvertToDecimal(row["bat_fqty"].ToString()) > TotalQty)
                            {
                                data.Qty = (TotalQty - TFree).ToString("0.####");
                                data.Free = TFree.ToString("0.####");
                                TotalQty = 0;
                                TFree = 0;
                                TQty = 0;
                                if (offerqtycheck && autocount != 0)
                                {
                                    data.Reason = "Auto";
                                    autocount++;
                                }
                            }
                            // A failed final validation aborts the whole split. Lines already
                            // saved for earlier batches stay saved.
                            if (FinalValidate(data) == false)
                                return false;
                            // Lines that ended with zero quantity and zero free are not saved.
                            if (CommonUtil.ConvertToDecimal(data.Qty) != 0 || CommonUtil.ConvertToDecimal(data.Free) != 0)
                            {
                                // A max-quantity failure marks the result false but does not stop
                                // the loop. The next batch is loaded into this same row object.
                                if (!CustomerMaxQtyValidate(data))
                                {
                                    flag = false;
                                }
                                else if (!SalesManMaxQtyValidate(data))
                                {
                                    flag = false;
                                }
                                else
                                {
                                    // If the bill-mode check reports true, the screen is reset and
                                    // the split stops with false. Id 18 also passes its bill
                                    // information.
                                    SaveData Save = new SaveData(RowMode);
                                    if (TransactionId == 18)
                                    {
                                        if (Save.ChkBillMode(this.HeaderData.Seqno, TransactionId, this.BillInformation))
                                        {
                                            OnResetScreen();
                                            return false;
                                        }
                                    }
                                    else
                                    {
                                        if (Save.ChkBillMode(this.HeaderData.Seqno, TransactionId))
                                        {
                                            OnResetScreen();
                                            return false;

                                        }
                                    }
                                    bool retVal = false;
                                    if (TransactionId == 18)
                                    {
                                        retVal = Save.SaveCurrentRow(TransactionId, this.HeaderData, data, this.BillInformation, false, false);
                                    }
                                    else
                                    {
                                        retVal = Save.SaveCurrentRow(TransactionId, this.HeaderData, data, false, false);
                                    }
                                    // After each saved line the totals are recalculated: id 18
                                    // rebuilds the company-wise summary and all others rebuild the
                                    // bill total.
                                    if (retVal)
                                    {
                                        if (TransactionId == 18)
                                        {
                                            Save.CalculateCompanyWiseSummary(TransactionId, TranData, false, this.BillInformation);
                                        }
                                        else
                                        {
                                            Save.CalculateTotal(TransactionId, this.HeaderData, TranData, false, false, false);
                                        }
                                        if (TotalQty > 0)
                                        {
                                            // A follow-on row is created only when quantity
                                            // remains and this is not the last batch. If the last
                                            // batch is reached with quantity left, that remainder
                                            // is not placed on any row.
                                            if (!(dtBatch.Rows.IndexOf(row) == dtBatch.Rows.Count - 1))
                                            {
                                                TransactionData row1 = new TransactionData(2);
                                                // The new row's Sno and RowSerial are one more than
                                                // the current maxima in TransDetailData. RowMode 1
                                                // and the product are set on it, and data now points
                                                // to it for the next batch.
                                                row1.Sno = (TransDetailData.Max(m => m.Sno) + 1);
                                                row1.RowSerial = (TransDetailData.Max(m => m.RowSerial) + 1);
                                                this.TranData.Add(row1);
                                                CurrentRowIndex = CurrentRowIndex + 1;
                                                if (!AutoScreen)
                                                {
                                                    this.LabRateFrom.Text = "";
                                                }
                                                RowSerialNo = (TransDetailData.Max(m => m.RowSerial) + 1);
                                                RowMode = 1;
                                                this.SetProductValue(row1, data.ProductCode.ToString());
                                                data = row1;

                                            }
                                        }
                                    }
                                    else
                                    {
                                        // A failed save ends the loop and returns false.
                                        flag = retVal;
                                        break;
                                    }
                                }

                            }
                        }
                    }
                }
                else
                {
                    // No batch rows means no stock, so the line is not split and false is
                    // returned.
                    flag = false;
                    if (!AutoScreen)
                    {
                        AppMessages.DisplayAlertMessage("Stock Not Available");
                    }
                    return flag;
                }
            }

            return flag;
        }


        /// <summary>
        /// Reads the scale through the weighing-scale helper and formats the reading with three
        /// decimals. On any exception it alerts, logs and returns "0". reOpen is passed straight
        /// through.
        /// </summary>
        private string Weighingscales(bool reOpen)
        {
            string Result = "0";
            try
            {
                Result = Calleria.Tools.CommonFunction.WeighingScaleGetValue(reOpen).ToString("0.000");
            }
            catch (Exception ex)
            {
                AppMessages.DisplayAlertMessage(null, "Problem in Weighing scales...",1);
                CommonUtil.WriteErrorLog(ex);
            }
            return Result;
        }

        /// <summary>
        /// Tells whether every batch the quantity would span carries the same discount-offer terms.
        /// Each batch gets a signature built from the offer numbers listed in offerdetail. For
        /// example, offers "1,2" with qty/discount 10/5 and 20/8 give "10-5/20-8". The method
        /// returns false when no discount offer applies to the first batch.
        /// </summary>
        private bool ChkDiscountOffer(String Qty, DataTable DtBatch)
        {
            bool Flag = false;
            string offerparticulars = "";


            string tstr = "";
            string offerdetail = "";
            decimal cqty = GetOfferDiscount(Qty, int.Parse(DtBatch.Rows[0]["bat_batchid"].ToString()), ref offerdetail, 0);
            if (cqty > 0)
            {
                string[] aoffer = offerdetail.Split(',');
                decimal TQty = decimal.Parse(Qty);
                // Batches are consumed by bat_qty only, in table order, until one covers what is
                // left. The first differing signature stops the walk with false.
                foreach (DataRow row in DtBatch.Rows)
                {
                    tstr = "";
                    foreach (string toffer in aoffer)
                    {
                        if (toffer != "")
                        {
                            if (tstr == "")
                            {
                                tstr = row["off_offer" + toffer + "qty"].ToString() + "-" + row["off_offer" + toffer + "Dis"].ToString();
                            }
                            else
                            {
                                tstr = tstr + "/" + row["off_offer" + toffer + "qty"].ToString() + "-" + row["off_offer" + toffer + "Dis"].ToString();
                            }
                        }
                    }
                    // A batch that covers the remainder ends the walk. If it is the first batch
                    // the result is true, and otherwise true only when its signature matches.
                    if (decimal.Parse(row["bat_qty"].ToString()) >= TQty)
                    {
                        if (offerparticulars == "")
                        {
                            offerparticulars = tstr;
                            Flag = true;
                        }
                        else
                        {
                            if (offerparticulars != tstr)
                            {
                                Flag = false;
                                break;
                            }
                            Flag = true;
                            break;
                        }
                        TQty = 0;
                        break;
                    }
                    // Unlike ChkOffer, the first batch alone leaves Flag false here. So a single
                    // batch smaller than the quantity, with nothing after it, returns false.
                    if (offerparticulars == "")
                    {
                        offerparticulars = tstr;
                    }
                    else
                    {
                        if (offerparticulars != tstr)
                        {
                            Flag = false;
                            break;
                        }
                        Flag = true;
                    }
                    TQty = TQty - decimal.Parse(row["bat_qty"].ToString());
                }
            }
            else
            {
                Flag = false;
            }

            return Flag;
        }

        /// <summary>
        /// Same walk as ChkDiscountOffer, but the signature uses offer quantity and free quantity.
        /// Example: quantity 15 with batches of 10 and 8, both "10-2". The first stores its
        /// signature with Flag true and leaves 5. The second covers 5 and matches, so the result is
        /// true.
        /// </summary>
        private bool ChkOffer(String Qty, DataTable DtBatch)
        {
            bool Flag = false;
            string offerparticulars = "";

            string tstr = "";
            string offerdetail = "";
            string offerqtycmp = "";
            string offerfqtycmp = "";
            decimal cqty = GetOfferValue(Qty, int.Parse(DtBatch.Rows[0]["bat_batchid"].ToString()), ref offerdetail, 0, ref offerqtycmp, ref offerfqtycmp);

            if (cqty > 0)
            {
                string[] aoffer = offerdetail.Split(',');
                decimal TQty = decimal.Parse(Qty);
                foreach (DataRow row in DtBatch.Rows)
                {
                    tstr = "";
                    foreach (string toffer in aoffer)
                    {
                        if (toffer != "")
                        {
                            if (tstr == "")
                            {
                                tstr = row["off_offer" + toffer + "qty"].ToString() + "-" + row["off_offer" + toffer + "fqty"].ToString();
                            }
                            else
                            {
                                tstr = tstr + "/" + row["off_offer" + toffer + "qty"].ToString() + "-" + row["off_offer" + toffer + "fqty"].ToString();
                            }
                        }
                    }
                    if (decimal.Parse(row["bat_qty"].ToString()) >= TQty)
                    {
                        if (offerparticulars == "")
                        {
                            offerparticulars = tstr;
                            Flag = true;
                        }
                        else
                        {
                            if (offerparticulars != tstr)
                            {
                                Flag = false;
                                break;
                            }
                            Flag = true;
                            break;
                        }
                        TQty = 0;
                        break;
                    }
                    // A first batch that does not cover the quantity already sets Flag true. If it
                    // is the only batch, the result is true.
                    if (offerparticulars == "")
                    {
                        offerparticulars = tstr;
                        Flag = true;
                    }
                    else
                    {
                        if (offerparticulars != tstr)
                        {
                            Flag = false;
                            break;
                        }
                        Flag = true;
                    }
                    TQty = TQty - decimal.Parse(row["bat_qty"].ToString());
                }
            }
            else
            {
                Flag = false;
            }

            return Flag;
        }

        /// <summary>
        /// Computes the current margin of the selling rate over the net purchase rate and shows it
        /// beside the margin stored for the batch. The database query always runs. The message
        /// appears only when ShowMargininPurchase is "1".
        /// </summary>
        private void ShowMargin(TransactionData CurrentRowData, bool View = false)
        {
            decimal margin = 0;
            decimal prevmargin = 0;
            decimal disrate = 0;

            string configmar = "MarginSalRate";

            // This is the per-unit discount from product, scheme and cash discount amounts. It
            // stays 0 when the quantity is zero or negative.
            if (CommonUtil.ConvertToDecimal(CurrentRowData.Qty) > 0)
            {
                disrate = ((CurrentRowData.DiscountAmount + CurrentRowData.SchDiscountAmount + CurrentRowData.CashDiscAmt) / decimal.Parse(CurrentRowData.Qty));
            }

            // The margin stays 0 unless a selling rate is set. "PRate" divides by the purchase
            // rate and any other setting divides by the selling rate. Example without tax and
            // discount, SRate 120 and Rate 100: the PRate basis gives 20, the SRate basis gives
            // 16.67.
            if (CurrentRowData.SRate > 0)
            {
                if (GlobalVariables.GetConfiguration(configmar).Equals("PRate"))
                {
                    // For tax-inclusive rows, tax is taken out of SRate by multiplying by
                    // 100/(Tax+CGST+100) before the net rate is subtracted. For example, with 6
                    // plus 6 percent an SRate of 112 becomes 100.
                    if (CurrentRowData.TaxInclusive == 1)
                    {
                        margin = ((CurrentRowData.SRate / (CurrentRowData.TaxPercentage + CurrentRowData.CGSTPercentage + 100) * 100 - (CurrentRowData.Rate - disrate)) / (CurrentRowData.Rate / (CurrentRowData.TaxPercentage + CurrentRowData.CGSTPercentage + 100) * 100)) * 100;
                    }
                    else
                    {
                        margin = ((CurrentRowData.SRate - (CurrentRowData.Rate - disrate)) / CurrentRowData.Rate) * 100;
                    }
                }
                else
                {
                    if (CurrentRowData.TaxInclusive == 1)
                    {
                        margin = ((CurrentRowData.SRate / (CurrentRowData.TaxPercentage + CurrentRowData.CGSTPercentage + 100) * 100 - (CurrentRowData.Rate - disrate)) / (CurrentRowData.SRate / (CurrentRowData.TaxPercentage + CurrentRowData.CGSTPercentage + 100) * 100)) * 100;
                    }
                    else
                    {
                        margin = ((CurrentRowData.SRate - (CurrentRowData.Rate - disrate)) / CurrentRowData.SRate) * 100;
                    }
                }
            }

            List<KeyValuePair> myKVP = new List<KeyValuePair>();
            myKVP.Add(new KeyValuePair("@ProductCode", CurrentRowData.ProductCode));
            myKVP.Add(new KeyValuePair("@BatchId", CurrentRowData.BatchCode));
            // When View is false, @equal is sent as "1", and when it is true, as "0".
            if (View == false)
            {
                myKVP.Add(new KeyValuePair("@equal", "1"));
            }
            else
            {
                myKVP.Add(new KeyValuePair("@equal", "0"));
            }



            DataTable dt = new DatabaseUtil().ExecuteProcedure("GetProductMargin", myKVP);
            if (dt != null && dt.Rows.Count > 0)
            {
                // The previous margin comes from the first returned row: the retail margin for id
                // 1 and the wholesale margin for every other id. It stays 0 when nothing is
                // returned.
                if (TransactionId == 1)
                {
                    prevmargin = CommonUtil.ConvertToDecimal(dt.Rows[0]["Bat_Retail_Margin"].ToString());

                }
                else
                {
                    prevmargin = CommonUtil.ConvertToDecimal(dt.Rows[0]["Bat_WholeSale_Margin"].ToString());
                }
            }

            if (GlobalVariables.GetConfiguration("ShowMargininPurchase").Equals("1"))
            {
                ShowMessage("Previous Margin :" + prevmargin.ToString(GlobalVariables.GetDecimal) + "\nCurrent Margin   :" + margin.ToString(GlobalVariables.GetDecimal));
            }
        }

        #endregion
    }
}
