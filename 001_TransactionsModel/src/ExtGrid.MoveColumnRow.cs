/*
 * Drives cell-to-cell movement and row completion in the transaction grid. MoveNextColumn asks
 * DataProperty for the neighbouring column, restyles the cell being left and selects the next
 * editable cell. When moving forward finds no such cell, it saves the row with SaveData and then
 * either appends a blank TransactionData row or steps into the following existing row.
 * FinalValidate runs rate, credit, tax, invoice-number and duplicate-product rules for one row and
 * returns a single pass/fail flag. CallLov shows a lookup list and applies the choice through
 * SetLovValue, CallFunction runs a column's configured validation method on the host window, and
 * SetrepackValue copies derived figures into HeaderData as text. All of them share
 * CurrentRowIndex, RowMode, HeaderData, TranData and the grid's current cell.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using GarreDor.Common;
using Microsoft.Windows.Controls;
using DataGridCell = Microsoft.Windows.Controls.DataGridCell;
using DataGridColumn = System.Windows.Controls.DataGridColumn;

namespace TransactionsModel
{
    public partial class ExtGrid : UserControl, INotifyPropertyChanged
    {
        #region MoveColumnRow

        private void MoveNextColumn(DataGridColumn col,bool MoveBack)
        {
            try
            {
                // A position of 0 means there is no target column. Moving back, it ends the call
                // at once; moving forward, it leads to saving the row, just as when
                // GetNextEditCell returns no cell.
                int ColIndex = 0;
                if (MoveBack)
                {
                    // Both lookups start from the column's DisplayIndex, so movement follows the
                    // order the columns are shown in, not their order in myGrid.Columns.
                    ColIndex=DataProperty.PreviousColumn(col.DisplayIndex,myGrid).ColumnPosition;
                } 
                else 
                {
                    ColIndex = DataProperty.NextColumn(col.DisplayIndex,myGrid).ColumnPosition; 
                }
                // Backward movement that reaches position 0 stops here, before any tooltip, style
                // or selection change, so the current cell stays exactly as it was.
                if ((MoveBack==true) && (ColIndex==0))
                {
                    MoveBack = false;
                    return;
                }
                HideToolTipMesssage();
                // The cell being left gets its column's normal style back from the resources and
                // re-applies its template, so its editing look is replaced before another cell is
                // selected.
                DataGridCell prvcell = DataGridUtil.GetCell(myGrid.CurrentCell);
                if (prvcell != null)
                {
                    prvcell.Style = (Style)(TryFindResource(GetStyleName(col)));
                    prvcell.OnApplyTemplate();
                }
                DataGridCell nextcell = null;
                if (ColIndex > 0)
                {
                    // GetNextEditCell searches the current row from ColIndex in the requested
                    // direction. A null result is handled below in the same way as ColIndex 0.
                    nextcell = DataGridHelper.GetNextEditCell(myGrid, CurrentRowIndex, ColIndex, DataProperty, MoveBack);
                    if (nextcell != null)
                    {
                        nextcell.IsSelected = true;
                    }
                }
                // Finding no cell while moving forward means the row is finished and must be
                // saved. Moving back with no cell found does nothing more.
                if ((ColIndex == 0) || (nextcell == null))
                {
                    if (MoveBack == false)
                    {
                        HideMessage();

                        TransactionData selectedrow = myGrid.Items[CurrentRowIndex] as TransactionData;

                        // Only a successful SaveData clears the row state and moves on. On
                        // failure, the else branch below puts focus back into an editor on the
                        // same row.
                        if (SaveData(selectedrow))
                        {
                            ChangeEditableColumnHeaderStyle(false);
                            RowOperationFinished = true;
                            // Resets the batch, zero-stock and backup state kept for the finished
                            // row, so the next row does not inherit it; LabRateFrom is cleared
                            // only outside AutoScreen.
                            ShowZeroStockBatch = false;
                            BlnAutoBatch = false;
                            BlnBatchChanged = false;
                            oldBatchCode = 0;
                            oldBatchSerial = "";
                            if (AutoScreen == false)
                            {
                                LabRateFrom.Text = "";
                            }
                            CurrentRowBackup = null;
                            HideToolTipMesssage();
                            // In RowMode 1 or 0, a blank row is appended with RowSerial and Sno
                            // one above the largest in TransDetailData: existing serials 1, 2 and
                            // 5 give 6. Max needs TransDetailData to hold at least one row.
                            if (RowMode == 1 || RowMode == 0)
                            {
                                int NewrowSerial = TransDetailData.Max(m => m.RowSerial) + 1;
                                int NewrowAddSerial = TransDetailData.Max(m => m.Sno) + 1;
                                // Credit-note rows copy the saved row's Rate. When Free is above
                                // 0, Qty is Free plus 1, so Free 3 gives Qty "4"; otherwise Qty is
                                // empty.
                                if (TransactionId == TransactionType.CreditNote)
                                {
                                    string strAddQty = ""; 
                                    if (CommonUtil.ConvertToDecimal(selectedrow.Free) > 0)
                                    {
                                        strAddQty = (CommonUtil.ConvertToDecimal(selectedrow.Free) + 1).ToString();
                                    }
                                    TranData.Add(new TransactionData(2) { Sno = NewrowAddSerial, RowSerial = NewrowSerial,Qty=strAddQty,Rate=selectedrow.Rate });
                                }
                                else
                                {
                                    TranData.Add(new TransactionData(2) { Sno = NewrowAddSerial, RowSerial = NewrowSerial });
                                }
                                // The new row becomes current: its serial is recorded, RowMode is
                                // set to 1 and the index is moved onto it before focus is set.
                                RowSerialNo = NewrowSerial;
                                RowMode = 1;
                                CurrentRowIndex++;
                                SetIntialFocus();
                            }
                            else if (CurrentRowIndex == myGrid.Items.Count - 2)
                            {
                                // When the saved row was the second-to-last item, the next item is
                                // treated as the blank entry row. Row navigation is switched off
                                // and editing continues there in RowMode 1.
                                RowNavaigationActivated = false;
                                //Add New item available
                                CurrentRowIndex++;
                                RowMode = 1;
                                SetIntialFocus();
                            }
                            else
                            {
                                // Otherwise an existing row follows. The control switches to
                                // RowMode 4 with row navigation on, shows the search box, moves
                                // down one row and focuses the column that this transaction type
                                // starts from.
                                EnableDisableEditRowButton();
                                RowOperationFinished = false;
                                RowNavaigationActivated = true;
                                txtSearch.Visibility = Visibility.Visible;
                                CurrentRowIndex++;
                                RowMode = 4;
                                if (TransactionId == TransactionType.PurReturn || TransactionId == TransactionType.PurReturnAuth || TransactionId == TransactionType.ExpensesPurchase || TransactionId == TransactionType.GoodsReceived)
                                {
                                    // Purchase returns, expense purchases and goods received start
                                    // on AccountName, credit notes start on Qty, and every other
                                    // type starts on ProductName; the scroll below uses the same
                                    // choice.
                                    SetFocusToCell(DataProperty.CurrentProperty("AccountName").ColumnPosition);
                                }
                                else if(TransactionId == TransactionType.CreditNote)
                                {
                                    SetFocusToCell(DataProperty.CurrentProperty("Qty").ColumnPosition);
                                }
                                else
                                {
                                    SetFocusToCell(DataProperty.CurrentProperty("ProductName").ColumnPosition);
                                }
                            }
                            // Scrolls the new current row and its starting column into view. Any
                            // failure here, such as an index outside Items or Columns, is ignored,
                            // so the completed save still stands.
                            try
                            {
                                if (TransactionId == TransactionType.PurReturn || TransactionId == TransactionType.PurReturnAuth || TransactionId == TransactionType.ExpensesPurchase || TransactionId == TransactionType.GoodsReceived)
                                {
                                    myGrid.ScrollIntoView(myGrid.Items[CurrentRowIndex], myGrid.Columns[DataProperty.CurrentProperty("AccountName").ColumnPosition]);
                                }
                                else if (TransactionId == TransactionType.CreditNote)
                                {
                                    myGrid.ScrollIntoView(myGrid.Items[CurrentRowIndex], myGrid.Columns[DataProperty.CurrentProperty("Qty").ColumnPosition]);
                                }
                                else
                                {
                                    myGrid.ScrollIntoView(myGrid.Items[CurrentRowIndex], myGrid.Columns[DataProperty.CurrentProperty("ProductName").ColumnPosition]);
                                }
                            }
                            catch
                            {

                            }
                        }
                        else
                        {
                            // The save failed, so focus returns to an editor. If the current
                            // column's property has a non-zero SkipColumn, focus first moves one
                            // cell to the left.
                            DataGridCell currentcell = DataGridUtil.GetCell(myGrid.CurrentCell);

                            if (currentcell != null)
                            {
                                int skipColumn = DataProperty.CurrentProperty(currentcell.Column.GetValue(ExDataGridTextColumn.NameProperty).ToString()).SkipColumn;
                                if (skipColumn == 0)
                                {
                                    SetFocusEdit();
                                }
                                else
                                {
                                    // At display index 0 with SkipColumn set, no focus change is
                                    // made at all.
                                    if (myGrid.CurrentColumn.DisplayIndex > 0)
                                    {

                                        DataGridCell prvCell = DataGridUtil.GetPreviousCell(myGrid, CurrentRowIndex, (CurrentColumnIndex - 1));
                                        SetFocusToCell(prvCell);
                                        SetFocusEdit();
                                    }
                                }
                            }
                            else
                            {
                                SetFocusEdit();
                            }
                        }
                    }
                }

            }
            catch (Exception w)
            {
                // Any exception during the move is shown as a warning and written to the error log
                // instead of reaching the caller.
                AppMessages.DisplayMessage("Warning", "Warning", w.Message);
                CommonUtil.WriteErrorLog(w);
            }
        }

        private void MoveToNextRow(bool IncreaseRowCount)
        {
        }
        #endregion

        private void EnableDisableControls(int mode)
        {
        }

        /// <summary>
        /// Checks one row, by default the grid's current row, and returns false if any rule fails.
        /// Most rules set blnOK and continue, so several alerts can appear for one row; the two
        /// tax-mismatch rules return at once. Alerts in the rate and sales-credit rules are
        /// suppressed in AutoScreen, while the others always show.
        /// </summary>
        private bool FinalValidate(TransactionData Tdata=null)
        {
            bool blnOK = true;
            decimal NetAmount = 0;
            TransactionData selectedRow;
            if (Tdata == null)
            {
                selectedRow = myGrid.Items[CurrentRowIndex] as TransactionData;
            }
            else
            {
                selectedRow = Tdata;
            }             
            Calculations Calc = new Calculations(selectedRow, TransactionId);
            // Rate, credit and tax rules run only in RowMode 1, 0 or 2. The invoice-number and
            // Counter duplicate checks further down are outside this block.
            if (RowMode == 1 || RowMode == 0 || RowMode == 2)
            {
                // NetAmount is the row amount per unit: Amount 250 over Qty 2 gives 125. It stays
                // 0 when Qty is 0 or less, which switches off the net-rate MRP checks.
                if (CommonUtil.ConvertToDecimal(selectedRow.Qty) > 0)
                {
                    NetAmount = selectedRow.Amount / CommonUtil.ConvertToDecimal(selectedRow.Qty);
                }
                // For sales, the else-if chain reports only the first rule that fails. Each config
                // flag set to "0" forbids a Rate below SRate, PRate or CostRate, or above a
                // positive MRPRate. A grid holding a single row with ProductCode 0 skips the
                // tax-type comparison.
                if ((TransactionId == TransactionType.SALES || TransactionId == TransactionType.SalesAuthenticate))
                {
                    if (GlobalVariables.GetConfiguration("AllowBelowSrate").Equals("0") && CommonUtil.ConvertToDecimal((selectedRow.Rate).ToString()) < selectedRow.SRate)
                    {
                        blnOK = false;
                        if (!AutoScreen) { AppMessages.DisplayAlertMessage("Rate Should be greater than Sales Rate"); }                            
                    }
                    else if (GlobalVariables.GetConfiguration("AllowBelowpurrate").Equals("0") && CommonUtil.ConvertToDecimal((selectedRow.Rate).ToString()) < selectedRow.PRate)
                    {
                        blnOK = false;
                        if (!AutoScreen) { AppMessages.DisplayAlertMessage("Rate Should be greater than Purchase Rate"); }
                    }
                    else if (GlobalVariables.GetConfiguration("AllowBelowCrate").Equals("0") && CommonUtil.ConvertToDecimal((selectedRow.Rate).ToString()) < selectedRow.CostRate)
                    {
                        blnOK = false;
                        if (!AutoScreen) { AppMessages.DisplayAlertMessage("Rate Should be greater than Cost Rate"); }
                    }
                    else if (GlobalVariables.GetConfiguration("Allowratemorethanmrp").Equals("0") && CommonUtil.ConvertToDecimal((selectedRow.Rate).ToString()) > selectedRow.MRPRate && selectedRow.MRPRate>0)
                    {
                        blnOK = false;
                        if (!AutoScreen) { AppMessages.DisplayAlertMessage("Rate Should be less than MRP"); }
                    }
                    else if (GlobalVariables.GetConfiguration("Allowratemorethanmrp").Equals("0") && NetAmount > 0 && NetAmount > selectedRow.MRPRate && selectedRow.MRPRate > 0)
                    {
                        blnOK = false;
                        if (!AutoScreen) { AppMessages.DisplayAlertMessage("Net Rate (" + NetAmount.ToString() + ")Should be less than MRP"); }
                    }
                    else if (TranData.Count == 1 && TranData[0].ProductCode == 0)
                    {
                    }
                    else if (selectedRow.Taxtype != TranData[0].Taxtype)
                    {
                        // Tax type is compared with TranData[0], so every row must share the first
                        // row's type.
                        blnOK = false;
                        if (!AutoScreen) { AppMessages.DisplayAlertMessage("Different Tax Type Not allowed for single transaction....!"); }
                    }
                    // For SALES, totals are first recalculated into HeaderData from all of
                    // TranData, so the credit test below sees a NetAmount that includes this row.
                    if (TransactionId == TransactionType.SALES)
                    {
                        SaveData sd = new SaveData(1);
                        Calc = new Calculations(selectedRow, TransactionId);
                        sd.CalculateTotal(TransactionId, HeaderData, TranData);
                        // In OperationMode 2, OldBillAmount is taken off Outstanding before the
                        // comparison. NetAmount 800, Outstanding 1500 and OldBillAmount 600 give
                        // 1700, which exceeds a limit of 1500. Other modes add Outstanding in
                        // full. The test applies only to a positive CreditLimit with
                        // PurBilltypeCode 1.
                        if (OperationMode == 2)
                        {
                            if (HeaderData.CreditLimit > 0 && HeaderData.PurBilltypeCode == 1 && HeaderData.NetAmount + (HeaderData.Outstanding-OldBillAmount) > HeaderData.CreditLimit)
                            {
                                // On screen, the limit is always announced, and the row is blocked
                                // only when SkipCreditSA is "0". In AutoScreen no alert is shown,
                                // and AutoCRValidation set to "1" decides whether the row is
                                // blocked.
                                if (!AutoScreen)
                                {
                                    AppMessages.DisplayAlertMessage(null, "Credit Limit Exceeds (Limit : " + HeaderData.CreditLimit.ToString() + ")", 1);
                                    if (GlobalVariables.GetConfiguration("SkipCreditSA").Equals("0"))
                                    {
                                        blnOK = false;
                                    }
                                }
                                else
                                {
                                    if (GlobalVariables.GetConfiguration("AutoCRValidation").Equals("1"))
                                    {
                                        blnOK = false;
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (HeaderData.CreditLimit > 0 && HeaderData.PurBilltypeCode == 1 && HeaderData.NetAmount + HeaderData.Outstanding > HeaderData.CreditLimit)
                            {
                                if (!AutoScreen)
                                {
                                    AppMessages.DisplayAlertMessage(null, "Credit Limit Exceeds (Limit : " + HeaderData.CreditLimit.ToString() + ")", 1);
                                    if (GlobalVariables.GetConfiguration("SkipCreditSA").Equals("0"))
                                    {
                                        blnOK = false;
                                    }
                                }
                                else
                                {
                                    if (GlobalVariables.GetConfiguration("AutoCRValidation").Equals("1"))
                                    {
                                        blnOK = false;
                                    }
                                }
                            }
                        }
                    }
                }
                // TransactionId 1 gets only the net-rate MRP rule, using the same NetAmount as
                // above.
                if (TransactionId == 1)
                {
                    if (GlobalVariables.GetConfiguration("Allowratemorethanmrp").Equals("0") && NetAmount > 0)
                    {
                        if (NetAmount > 0 && NetAmount > selectedRow.MRPRate && selectedRow.MRPRate > 0)
                        {
                            blnOK = false;
                            if (!AutoScreen) { AppMessages.DisplayAlertMessage("Net Rate (" + NetAmount.ToString() + ")Should be less than MRP"); }
                        }
                    }
                }
                // For TransactionId 18 with company-wise credit enabled, the customer's row for
                // this line's company is checked in order: credit limit, then credit days, then
                // due-bill count (the last not in RowMode 2). DisplayMsg "0" marks a company not
                // yet warned. When SkipCreditSA lets the line pass, DisplayMsg becomes "1" in
                // HeaderData's table, so that company is not checked again.
                if (TransactionId == 18 && GlobalVariables.GetConfiguration("CompanywiseCrDaysamount").Equals("1") && HeaderData.MultiCompanyCustomerdetail != null && HeaderData.MultiCompanyCustomerdetail.Rows.Count > 0)
                {
                    // The DataTable filter expression is built from CompanyCode, and only the
                    // first match, dr[0], is used.
                    DataRow[] dr = HeaderData.MultiCompanyCustomerdetail.Select("CusBt_Companyid=" + selectedRow.CompanyCode.ToString());
                    if (dr != null && dr.Length > 0 && dr[0]["DisplayMsg"].ToString() == "0")
                    {
                        // A CusBt_CrLimit of 10000 with Outstanding 12000 fails. A limit of 0
                        // switches the credit-limit rule off for that company, and likewise a
                        // CusBt_CrDays or CusBt_DueBillsAllowed of 0.
                        if (CommonUtil.ConvertToDecimal(dr[0]["CusBt_CrLimit"].ToString()) > 0 && CommonUtil.ConvertToDecimal(dr[0]["Outstanding"].ToString()) > CommonUtil.ConvertToDecimal(dr[0]["CusBt_CrLimit"].ToString()))
                        {
                            AppMessages.DisplayAlertMessage("Credit Limit Exceeded(Limit : " + dr[0]["CusBt_CrLimit"].ToString() + ").Sorry.. on " + dr[0]["cmp_name"].ToString());
                            if (GlobalVariables.GetConfiguration("SkipCreditSA").Equals("0"))
                            {
                                blnOK = false;
                            }
                            else
                            {
                                dr[0]["DisplayMsg"] = "1";
                            }
                        }
                        else if (CommonUtil.ConvertToDecimal(dr[0]["CusBt_CrDays"].ToString()) > 0 && CommonUtil.ConvertToDecimal(dr[0]["CrDays"].ToString()) > CommonUtil.ConvertToDecimal(dr[0]["CusBt_CrDays"].ToString()))
                        {
                            AppMessages.DisplayAlertMessage("Credit Days Exceeded(Limit : " + dr[0]["CusBt_CrDays"].ToString() + ").Sorry.. on " + dr[0]["cmp_name"].ToString());
                            if (GlobalVariables.GetConfiguration("SkipCreditSA").Equals("0"))
                            {
                                blnOK = false;
                            }
                            else
                            {
                                dr[0]["DisplayMsg"] = "1";
                            }
                        }
                        else if ((RowMode != 2) && CommonUtil.ConvertToDecimal(dr[0]["CusBt_DueBillsAllowed"].ToString()) > 0 && CommonUtil.ConvertToDecimal(dr[0]["PendingBills"].ToString()) > CommonUtil.ConvertToDecimal(dr[0]["CusBt_DueBillsAllowed"].ToString()))
                        {
                            AppMessages.DisplayAlertMessage("Due Bills Count Exceeded.Sorry.. on " + dr[0]["cmp_name"].ToString());
                            if (GlobalVariables.GetConfiguration("SkipCreditSA").Equals("0"))
                            {
                                blnOK = false;
                            }
                            else
                            {
                                dr[0]["DisplayMsg"] = "1";
                            }
                        }
                    }
                }
                //Tax Validation ...HSN and Purchase account......
                if ((TransactionId == TransactionType.Purchase || TransactionId == TransactionType.GST_PURCHASE))
                {
                    // Runs only when the first row's tax type is 3 or 4. The rate found for the
                    // HSN code (through the commodity's tax code, tax_type 3) must equal the rate
                    // of the line's own TaxCode. That TaxCode rate is read as tax_type 4 for CST
                    // customers and tax_type 3 otherwise. Each rate is tax_vat plus tax_CGST, and
                    // GetValue is given "0" as its default.
                    if ((TranData[0].Taxtype == 3 || TranData[0].Taxtype == 4))
                    {
                        decimal Hsn_Tax = CommonUtil.ConvertToDecimal(new DatabaseUtil().GetValue("Select (tax_vat+tax_CGST) from tax_master where tax_type=3   and  tax_code in (Select Vcm_taxCode From Vatcommodity_master   where VCM_ID='" + SqlText(selectedRow.HSNCode) + "')", "0", false).ToString());
                        decimal Pur_Tax = 0;                        
                        if (HeaderData.IsCstCustomer)
                        {
                            Pur_Tax = CommonUtil.ConvertToDecimal(new DatabaseUtil().GetValue("Select (tax_vat+tax_CGST) from tax_master where tax_type=4   and  tax_code ='" + SqlText(selectedRow.TaxCode) + "'", "0", false).ToString());
                        }
                        else
                        {
                            Pur_Tax = CommonUtil.ConvertToDecimal(new DatabaseUtil().GetValue("Select (tax_vat+tax_CGST) from tax_master where tax_type=3   and  tax_code ='" + SqlText(selectedRow.TaxCode) + "'", "0", false).ToString());
                        }

                        if (Pur_Tax != Hsn_Tax)
                        {
                            blnOK = false;
                            AppMessages.DisplayAlertMessage(null, "Purchase tax and HSN Code Tax are Differnt...." + "\n" + " Pur Tax : " + Pur_Tax.ToString() + "\n" + " HSN (" + selectedRow.StrHSN + ") Tax :" + Hsn_Tax.ToString(), 2);                            
                            // A mismatch returns false at once, so none of the later checks run.
                            return false;
                        }
                    }
                }
                // Returns, expense purchases and goods received compare rates in the same way, but
                // the commodity is looked up by BatchCode and limited to VCM_Type 2 or 3. The
                // TaxCode rate uses tax_type 4 for CST customers on returns, or for BaseUnit 3 on
                // expense and goods-received lines.
                if ((TransactionId == TransactionType.PurReturnAuth || TransactionId == TransactionType.PurReturn || TransactionId == TransactionType.ExpensesPurchase || TransactionId == TransactionType.GoodsReceived))
                {
                    decimal Hsn_Tax = CommonUtil.ConvertToDecimal(new DatabaseUtil().GetValue("Select (tax_vat+tax_CGST) from tax_master where tax_type=3   and  tax_code in (Select Vcm_taxCode From Vatcommodity_master Where VCM_Type in (2,3) and VCM_ID='" + SqlText(selectedRow.BatchCode) + @"')  ", "0", false).ToString());
                    decimal Pur_Tax = 0;
                    if (((TransactionId == TransactionType.PurReturn || TransactionId == TransactionType.PurReturnAuth) && HeaderData.IsCstCustomer) || ((TransactionId == TransactionType.ExpensesPurchase || TransactionId == TransactionType.GoodsReceived) && selectedRow.BaseUnit==3))
                    {
                        Pur_Tax = CommonUtil.ConvertToDecimal(new DatabaseUtil().GetValue("Select (tax_vat+tax_CGST) from tax_master where tax_type=4   and  tax_code ='" + SqlText(selectedRow.TaxCode) + "'", "0", false).ToString());
                    }
                    else
                    {
                        Pur_Tax = CommonUtil.ConvertToDecimal(new DatabaseUtil().GetValue("Select (tax_vat+tax_CGST) from tax_master where tax_type=3   and  tax_code ='" + SqlText(selectedRow.TaxCode) + "'", "0", false).ToString());
                    }
                    if (Pur_Tax != Hsn_Tax)
                    {
                        blnOK = false;
                        AppMessages.DisplayAlertMessage(null, "Expenses tax and SAC or HSN Code Tax are Differnt...." + "\n" + " Tax : " + Pur_Tax.ToString() + "\n" + " SAC (" + selectedRow.StrHSN + ") Tax :" + Hsn_Tax.ToString(), 2);
                        return false;
                    }
                }
            }
            // For TransactionId 9, with SRSplitSaveINV set to "1", in OperationMode 2 on a bill
            // with a number, every new line (RowMode 1 or 0) must carry the first row's OrderNo. A
            // different number is cleared along with MFRDate, so it has to be entered again.
            if (TransactionId == 9 && GlobalVariables.GetConfiguration("SRSplitSaveINV").Equals("1") && OperationMode == 2 && HeaderData.Billno != 0)
            {
                if (RowMode == 1 || RowMode == 0)
                {
                    if (string.IsNullOrEmpty(selectedRow.OrderNo))
                    {
                        blnOK = false;
                        AppMessages.DisplayAlertMessage("Empty Invoice number Not allowed....!");
                    }
                    else if (selectedRow.OrderNo != TranData[0].OrderNo)
                    {
                        blnOK = false;
                        selectedRow.OrderNo = "";
                        selectedRow.MFRDate = "";
                        AppMessages.DisplayAlertMessage("Different Invoice number Not allowed....!");
                    }
                }
            }
            // Counter entries reject a product that already sits in another row, meaning one with
            // a different Sno. With SkipMRPonRatefrompricelevel set to "1" any such row counts.
            // Otherwise only a row with the same MRPRate counts, so one product may appear at two
            // MRPs.
            if (TransactionId == TransactionType.Counter) 
            { 
            
                TransactionData TransactionfirstproductData = null;

                if (GlobalVariables.GetConfiguration("SkipMRPonRatefrompricelevel").Equals("1"))
                {
                    TransactionfirstproductData = TransDetailData.FirstOrDefault(x => x.ProductCode==selectedRow.ProductCode && (x.Sno != selectedRow.Sno));
                }
                else
                {
                TransactionfirstproductData = TransDetailData.FirstOrDefault(x => (x.ProductCode==selectedRow.ProductCode) && (x.Sno != selectedRow.Sno) && (x.MRPRate==selectedRow.MRPRate));

                }
                if(TransactionfirstproductData!=null)
                {

                    blnOK=false;
                   AppMessages.DisplayAlertMessage("This Product Already Entered in Row " + TransactionfirstproductData.RowSerial + "\n Rate " + TransactionfirstproductData.Rate);

                }
            }
            return blnOK;
        }

        /// <summary>
        /// Looks up the column's ValidateFunction by name among the host window's instance methods,
        /// public or not, and calls it with no arguments. An empty or unknown name does nothing,
        /// and any exception raised is shown in a message box.
        /// </summary>
        private void CallFunction(string ColName)
        {
            try
            {
                string Func = DataProperty.CurrentProperty(ColName).ValidateFunction;
                if (!string.IsNullOrEmpty(Func) && Func.Length > 0)
                {
                    MethodInfo mi = Window.GetWindow(this).GetType().GetMethod(Func, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    if (mi != null)
                    {
                        mi.Invoke(Window.GetWindow(this), null);
                    }
                }
            }
            catch (Exception w)
            {
                MessageBox.Show(w.Message);
            }

        }

        /// <summary>
        /// These overloads pass an empty search and null parameters and lov name, so the list is
        /// taken from the current column's ColumnLovName.
        /// </summary>
        private bool CallLov()
        {
            return CallLov("", null, null);
        }

        private bool CallLov(string defaultsearch)
        {
            return CallLov(defaultsearch, null, null);
        }

        private bool CallLov(string defaultsearch, Dictionary<string, string> param)
        {
            return CallLov(defaultsearch, param, null);
        }

        /// <summary>
        /// Shows a lookup list, passes the chosen row to SetLovValue and returns its verdict.
        /// LovOpened stays true while the list is open. With no lovname, the current column's
        /// ColumnLovName is used. A non-empty CurrentColumn overrides which column receives the
        /// value.
        /// </summary>
        private bool CallLov(string defaultsearch, Dictionary<string, string> param, string lovname,string CurrentColumn="")
        {
            LovOpened = true;
            if (string.IsNullOrEmpty(lovname))
            {
                lovname = DataProperty.CurrentProperty(myGrid.CurrentColumn.GetValue(ExDataGridTextColumn.NameProperty).ToString()).ColumnLovName;
            }
            TransactionData selectedRow = myGrid.Items[CurrentRowIndex] as TransactionData;
            // For Producttype 2 rows, a batch list is replaced by a matrix list, and the requested
            // name is passed on under the <<LOVName>> key. Dictionary.Add throws if the caller's
            // dictionary already holds that key. Transaction types outside both groups keep the
            // original list name but still receive the key.
            if (selectedRow.Producttype == 2)
            {
                 if (lovname.ToUpper().ToString() == "BATCH" || lovname.ToUpper() == "SALESBATCH" || lovname.ToUpper() == "SOLDBATCH" || lovname.ToUpper() == "STOCKONLYBATCH")
                 {
                    if (param == null)
                    {
                        param = new Dictionary<string, string>();
                    }
                    param.Add("<<LOVName>>", lovname);
                    if (TransactionId == TransactionType.SALES || TransactionId == 11 || TransactionId == 1 || TransactionId == 9 || TransactionId == 5)
                    {
                        lovname = "Matrixbatch";
                    }
                    else if (TransactionId == TransactionType.StockInward || TransactionId == TransactionType.StockOutward || TransactionId == TransactionType.Purchase)
                    {
                       lovname = "MatrixAllbatch";
                    }
                 }   
            }
            // The list is owned by the host window and sized 500 by 500. A null result means
            // nothing was chosen: the column's warningmsg, if set, is shown, and SetLovValue is
            // still called with null.
            DataRowView dv = LOV.ShowLOV(Window.GetWindow(this), 500, 500, lovname, defaultsearch, param);

            if (dv == null)
            {
                string warningmsg = DataProperty.CurrentProperty(myGrid.CurrentColumn.GetValue(ExDataGridTextColumn.NameProperty).ToString()).warningmsg;
                if (!string.IsNullOrEmpty(warningmsg))
                {
                    AppMessages.DisplayAlertMessage(warningmsg);
                }
            }
            string strcolumnname = myGrid.CurrentColumn.GetValue(ExDataGridTextColumn.NameProperty).ToString();
            if (!string.IsNullOrEmpty(CurrentColumn))
            {
                strcolumnname = CurrentColumn;
            }
            bool isValid = SetLovValue(dv, strcolumnname, null);
            // When the value is rejected while a new row is being entered (RowMode 1 or 0), the
            // text typed into the cell's txtItem box is cleared; any failure while doing this is
            // ignored.
            if (isValid == false)
            {
                if (RowMode == 1 || RowMode == 0)
                {
                    try
                    {
                        TextBox txtBox = CommonUtil.FindChild<TextBox>(DataGridUtil.GetCell(myGrid.CurrentCell), "txtItem");
                        if (txtBox != null)
                        {
                            txtBox.Text = "";
                        }
                    }
                    catch
                    {

                    }
                }
            }
            LovOpened = false;
            return isValid;
        }

        /// <summary>
        /// Fills the header figures from the current row. Any failure, such as CurrentRowIndex
        /// outside Items or a division by zero inside SetrepackValue, is silently ignored.
        /// </summary>
        private void Showrepackvalue()
        {
            try
            {
                TransactionData selectedRow = myGrid.Items[CurrentRowIndex] as TransactionData;
                SetrepackValue(selectedRow);
            }
            catch
            {

            }
            
        }

        /// <summary>
        /// Copies Reason, ReasonCode, PTS and ProfitValue into header fields and derives three
        /// amounts from ProfitPercent, Qty, PTR and PTS. Each amount is written as a gram string
        /// and, divided by 1000, as a kilogram string. HeaderData.decimalplace is set to 4 first,
        /// and the paths that reach the end set it back to 2.
        /// </summary>
        private void SetrepackValue(TransactionData selectedRow)
        {
            HeaderData.decimalplace = 4;
	         if (selectedRow!=null)	
        			
                    {
					// A row with both ProductCode and ReasonCode at 0 is treated as blank. The
					// header amounts are zeroed and the three gram fields read "0.00 Gms", while
					// the Kg fields keep their previous text.
					if (selectedRow.ProductCode==0 && selectedRow.ReasonCode==0)    
					{          
					 HeaderData.TransportName = "";              
						HeaderData.TransportCode = 0;
					 HeaderData.DiscountAmount = 0;
					 HeaderData.ProfitValue = 0;
						HeaderData.ReturnTenderAmt = 0;
						HeaderData.TotFQty=0;
						HeaderData.RemainingBalance=0;
						HeaderData.BankName="0.00 Gms";							
						HeaderData.ChequeNo="0.00 Gms";							
						HeaderData.DCNos="0.00 Gms";							
						return;
					}
					 else
					{
					 HeaderData.TransportName =  selectedRow.Reason;              
						HeaderData.TransportCode =  selectedRow.ReasonCode;
					 HeaderData.DiscountAmount = selectedRow.PTS;
					 HeaderData.ProfitValue = selectedRow.ProfitValue;
                        // In RowMode 4 or OperationMode 4, ProfitPercent is recomputed as the
                        // summed bat_qty for ReasonCode plus Qty times PTR expressed in PTS units.
                        // A sum of 10, PTS 50, Qty 2 and PTR 100 gives (10*50 + 200)/50 = 14. If
                        // PTS is 0 the division throws, and ProfitPercent is left at the summed
                        // stock.
                        if (RowMode == 4 || OperationMode == 4)
                        {
                            try
                            {
                                selectedRow.ProfitPercent = CommonUtil.ConvertToDecimal(new DatabaseUtil().GetValue("select sum(bat_qty) from batch_master where bat_prodcode='" + SqlText(selectedRow.ReasonCode) + "'", "0", false).ToString());
                                decimal conpercent = 0;
                                conpercent = selectedRow.ProfitPercent * selectedRow.PTS;
                                conpercent += CommonUtil.ConvertToDecimal(selectedRow.Qty) * selectedRow.PTR;

                                selectedRow.ProfitPercent = conpercent / selectedRow.PTS;
                            }
                            catch
                            { }
                        }
                        // ToS is ProfitPercent minus Qty*PTR, in PTS units, and is also stored as
                        // the row's lessQty. With ProfitPercent 14, PTS 50, Qty 2 and PTR 100 it
                        // is (700 - 200)/50 = 10. RemainingBalance is then 14 - 10 = 4, floored at
                        // 0. A PTS of 0 throws here.
                        decimal used = CommonUtil.ConvertToDecimal(selectedRow.Qty) * selectedRow.PTR;
						decimal returnT = (selectedRow.ProfitPercent * selectedRow.PTS);
						decimal ToS =  (returnT - used)/selectedRow.PTS;
						selectedRow.lessQty=ToS.ToString();
						HeaderData.TotFQty=ToS;
						HeaderData.ReturnTenderAmt = (selectedRow.ProfitPercent);
						HeaderData.RemainingBalance = HeaderData.ReturnTenderAmt - HeaderData.TotFQty;								
						if (HeaderData.RemainingBalance < 0)
						{
							HeaderData.RemainingBalance=0;
						}            
						// Each amount times PTS is formatted with GetDecimal, then divided by 1000
						// and rounded to three places for the Kg fields, so 14*50 = 700 gives
						// "00.700 Kg". The " gm" suffix is appended only after the Kg values have
						// been parsed from the plain numbers.
						HeaderData.BankName = CommonUtil.ConvertToDecimal((HeaderData.ReturnTenderAmt * selectedRow.PTS).ToString()).ToString(GlobalVariables.GetDecimal);
						HeaderData.ChequeNo = CommonUtil.ConvertToDecimal(((HeaderData.RemainingBalance) * selectedRow.PTS).ToString()).ToString(GlobalVariables.GetDecimal);
						HeaderData.DCNos = CommonUtil.ConvertToDecimal(((HeaderData.TotFQty) * selectedRow.PTS).ToString()).ToString(GlobalVariables.GetDecimal);
                        HeaderData.Deliveryboy = Math.Round((CommonUtil.ConvertToDecimal(HeaderData.BankName) / 1000), 3).ToString("00.000") + " Kg";
                        HeaderData.FssaiNo = Math.Round((CommonUtil.ConvertToDecimal(HeaderData.ChequeNo) / 1000), 3).ToString("00.000") + " Kg";
                        HeaderData.EwayRefNo = Math.Round((CommonUtil.ConvertToDecimal(HeaderData.DCNos) / 1000), 3).ToString("00.000") + " Kg";

                        HeaderData.BankName = HeaderData.BankName + " gm";
                        HeaderData.ChequeNo = HeaderData.ChequeNo + " gm";
                        HeaderData.DCNos = HeaderData.DCNos + " gm";												
					}
					}
					else
					{
							// A null row resets every figure to zero, including the Kg fields,
							// with lowercase "gm" labels.
							HeaderData.TransportName =  "";              
						HeaderData.TransportCode = 0 ;
						 HeaderData.DiscountAmount = 0;
						 HeaderData.ProfitValue = 0;
						HeaderData.ReturnTenderAmt = 0 ;
						HeaderData.TotFQty=0;
						HeaderData.RemainingBalance=0;
						HeaderData.BankName="0.00 gm";							
						HeaderData.ChequeNo="0.00 gm";							
						HeaderData.DCNos="0.00 gm";							
						HeaderData.Deliveryboy="0.00 Kg";							
						HeaderData.FssaiNo="0.00 Kg";							
						HeaderData.EwayRefNo="0.00 Kg";	
					}
            HeaderData.decimalplace = 2;
        }

        /// <summary>
        /// Prepares a value for a single-quoted SQL literal by doubling each apostrophe, so it's
        /// becomes it''s. Null gives an empty string, and any other object goes through ToString
        /// first.
        /// </summary>
        private static string SqlText(object value)
        {
            return value == null ? "" : value.ToString().Replace("'", "''");
        }
    }
}
