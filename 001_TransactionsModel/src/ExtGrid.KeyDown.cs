/*
 * Handles keyboard input for the transaction grid inside the ExtGrid user control, and builds the
 * grid's columns when a transaction id is assigned. Setting TransactionId calls loadData, which
 * fetches column metadata through the getTranData procedure and lets ColumnPositionChange reorder
 * the rate columns by configuration. loadData then stores the result in
 * DataProperty.ColumnProperties and adds one text column per metadata row. myGrid_PreviewKeyDown
 * and ValidateAndMoveNext later read those column names and types back from DataProperty. The key
 * handler dispatches on the key, the current column's Name property, RowMode, OperationMode and
 * TransactionId, and shares CurrentRowIndex, TranData, HeaderData and the row navigation flags
 * with the rest of the control.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Windows.Controls;
using TextBoxWatermarked;
using GarreDor.Common;
using DataGridCell = Microsoft.Windows.Controls.DataGridCell;
using DataGridColumn = System.Windows.Controls.DataGridColumn;
using DataGridLength = Microsoft.Windows.Controls.DataGridLength;
using DataGridTextColumn = Microsoft.Windows.Controls.DataGridTextColumn;

namespace TransactionsModel
{
    /// <summary>
    /// Interaction logic for ExtGrid.xaml
    /// </summary>
    public partial class ExtGrid : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Runs as a preview handler, before the grid's own key processing, so setting e.Handled
        /// here suppresses the grid's default reaction to the key. Branches are tested top to
        /// bottom and most end with return, so the first branch that matches decides the outcome.
        /// Most branches read the current column's Name through a cast to DataGridTextColumn, so
        /// they assume the current column is one of the ExDataGridTextColumn instances built in
        /// loadData.
        /// </summary>
        private void myGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+Q only counts when Control is the sole modifier, because Keyboard.Modifiers is
            // compared for equality; Ctrl+Shift+Q does not match. It only acts when the search box
            // is shown; otherwise the key falls through to the checks below.
            if (Keyboard.IsKeyDown(Key.Q) && Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (txtSearch.Visibility == Visibility.Visible)
                {
                    txtSearch.Text = "";
                    // txtSearch exposes SelectAll as a settable property here, unlike the
                    // SelectAll() method called on the cell text boxes further down.
                    txtSearch.SelectAll = true;
                    txtSearch.Focus();
                    e.Handled = true;
                    return;
                }
            }
            // Escape is only handled when it comes from a TextBox or a DataGridCell. From any
            // other source the rest of the method is skipped and the event is left unhandled.
            if (e.Key == Key.Escape)
            {
                if (e.OriginalSource is TextBox || e.OriginalSource is DataGridCell)
                {
                    // For columns other than ProductName and AccountName, when RowMode is neither
                    // 2 nor 4, Escape resets the current row's data through ResetCurrentRow and
                    // clears the cell's txtItem edit box. If txtItem cannot be found, e.Handled
                    // stays true and control continues to the checks below.
                    if (!(myGrid.CurrentColumn as DataGridTextColumn).GetValue(ExDataGridTextColumn.NameProperty).Equals("ProductName") && !(myGrid.CurrentColumn as DataGridTextColumn).GetValue(ExDataGridTextColumn.NameProperty).Equals("AccountName") && RowMode != 2 && RowMode != 4)
                    {
                        e.Handled = true;
                        var rowData = myGrid.Items[CurrentRowIndex] as TransactionData;
                        ResetCurrentRow(rowData);
                        var txtItem = CommonUtil.FindChild<TextBox>(DataGridUtil.GetCell(myGrid.CurrentCell), "txtItem");
                        if (txtItem != null)
                        {
                            txtItem.Text = "";
                            txtItem.SelectAll();
                            txtItem.Focus();
                            return;
                        }
                    }
                    // For ProductName and AccountName, a first Escape clears any typed text and
                    // keeps focus in the box. A second Escape on an empty box falls through to the
                    // rule below, which decides whether the event may pass on to the grid and its
                    // parents.
                    if ((myGrid.CurrentColumn as DataGridTextColumn).GetValue(ExDataGridTextColumn.NameProperty).Equals("ProductName") || (myGrid.CurrentColumn as DataGridTextColumn).GetValue(ExDataGridTextColumn.NameProperty).Equals("AccountName"))
                    {
                        if (RowMode != 2 && RowMode != 4)
                        {
                            var txtItem = CommonUtil.FindChild<TextBox>(DataGridUtil.GetCell(myGrid.CurrentCell), "txtItem");
                            if (txtItem != null)
                            {
                                if (txtItem.Text != "")
                                {
                                    txtItem.Text = "";
                                    txtItem.SelectAll();
                                    txtItem.Focus();
                                    e.Handled = true;
                                    return;
                                }
                                else
                                {
                                    // In OperationMode 4, 6 or 7 the empty-box case leaves
                                    // e.Handled untouched and returns at the outer return below.
                                    if (OperationMode == 4 || OperationMode == 6 || OperationMode == 7)
                                    {
                                    }
                                    else
                                    {
                                        // Escape passes through only when the grid holds exactly
                                        // one row whose ProductCode is 0. Example: TranData has
                                        // one row with ProductCode 0, so Handled is false; with
                                        // two rows, Handled is true. In RowMode 2 it is always
                                        // swallowed.
                                        if (RowMode != 2)
                                            e.Handled = (TranData.Count == 1 && TranData[0].ProductCode == 0) ? false : true;
                                        else
                                            e.Handled = true;
                                        return;
                                    }
                                }
                            }
                            // Reached when no txtItem box exists in the current cell, or in
                            // OperationMode 4, 6 or 7. It returns without changing e.Handled.
                            return;
                        }
                    }
                    // Same pass-through rule for Escape when the column branches above did not
                    // return, for example in RowMode 2 or 4, or when no txtItem was found.
                    if (OperationMode == 4 || OperationMode == 6 || OperationMode == 7)
                    {
                    }
                    else
                    {
                        if (RowMode != 2)
                            e.Handled = (TranData.Count == 1 && TranData[0].ProductCode == 0) ? false : true;
                        else
                            e.Handled = true;
                        return;
                    }
                }
            }
            else
            {
                if (e.Key == Key.F4)
                {
                    // F4 in the Qty column for transaction id 2 opens an input box for the row's
                    // due quantity.
                    if ((myGrid.CurrentColumn as DataGridTextColumn).GetValue(ExDataGridTextColumn.NameProperty).Equals("Qty") && TransactionId == 2)
                    {
                        var txttag = myGrid.Items[CurrentRowIndex] as TransactionData;
                        if (OperationMode == 4)
                        {
                            // In OperationMode 4, F4 does nothing when the row's DueQty converts
                            // to zero.
                            if (CommonUtil.ConvertToDecimal(txttag.DueQty) == 0)
                                return;
                        }
                        // Copies the text being typed into the row's Qty first, so the total shown
                        // in the dialog uses the value still in the edit box.
                        var txtItem = CommonUtil.FindChild<TextBox>(DataGridUtil.GetCell(myGrid.CurrentCell), "txtItem");
                        if (txtItem != null)
                            txttag.Qty = txtItem.Text;
                        // The dialog receives its caption, the current DueQty and the sum Qty +
                        // Free as text. Example: Qty "10" and Free "2" give "12".
                        InputBox obj = new InputBox("Due quantity", txttag.DueQty,
                            (CommonUtil.ConvertToDecimal(txttag.Qty) + CommonUtil.ConvertToDecimal(txttag.Free)) +
                            "");
                        // ShowDialog returns a nullable bool; Convert.ToBoolean turns null into
                        // false, so closing the dialog without confirming leaves DueQty unchanged.
                        bool conform = Convert.ToBoolean(obj.ShowDialog());
                        if (conform)
                            txttag.DueQty = obj.StrRtn;

                        // Only in OperationMode 4 is a confirmed due quantity saved at once
                        // through SaveData.SaveDueQty together with the header. In other modes
                        // only the row object changes.
                        if (OperationMode == 4)
                        {
                            if (conform)
                            {
                                SaveData s = new SaveData(OperationMode);
                                s.SaveDueQty(txttag, HeaderData);
                            }
                        }
                        obj = null;
                        return;
                    }
                    else
                    {
                        // Any other F4 press outside OperationMode 4, in the ProductName, Qty or
                        // Batch column, for transaction id 1 or 7, opens the WantedQty dialog with
                        // mode 1 for the current row.
                        if (OperationMode != 4 && ((myGrid.CurrentColumn as DataGridTextColumn).GetValue(ExDataGridTextColumn.NameProperty).Equals("ProductName") || (myGrid.CurrentColumn as DataGridTextColumn).GetValue(ExDataGridTextColumn.NameProperty).Equals("Qty") || (myGrid.CurrentColumn as DataGridTextColumn).GetValue(ExDataGridTextColumn.NameProperty).Equals("Batch")) && (TransactionId == 1 || TransactionId == 7))
                        {
                            var txttag = myGrid.Items[CurrentRowIndex] as TransactionData;
                            WantedQty FrmWQ = new WantedQty("Wanted Qty ", txttag, HeaderData, 1);
                            FrmWQ.ShowDialog();
                            FrmWQ = null;
                            return;
                        }
                    }
                }
                else
                {
                    if (e.Key == Key.F3)
                    {
                        // F3 in the same three columns opens WantedQty with mode 2 only for
                        // transaction id 7. For other ids the key continues to the F3 check
                        // further down.
                        if (OperationMode != 4 && ((myGrid.CurrentColumn as DataGridTextColumn).GetValue(ExDataGridTextColumn.NameProperty).Equals("ProductName") || (myGrid.CurrentColumn as DataGridTextColumn).GetValue(ExDataGridTextColumn.NameProperty).Equals("Qty") || (myGrid.CurrentColumn as DataGridTextColumn).GetValue(ExDataGridTextColumn.NameProperty).Equals("Batch")))
                        {
                            if (TransactionId == 7)
                            {
                                var txttag = myGrid.Items[CurrentRowIndex] as TransactionData;
                                WantedQty FrmWQ = new WantedQty("Customer Required Qty ", txttag, HeaderData, 2);
                                FrmWQ.ShowDialog();
                                FrmWQ = null;
                                return;
                            }
                        }
                    }
                    // F6 is only recognised when the AllowWeighingscales setting is "1". When this
                    // test fails for any reason, the else branch checks for F2 instead.
                    if (e.Key == Key.F6 && GlobalVariables.GetConfiguration("AllowWeighingscales").Equals("1"))
                    {
                        if (RowMode == 1 || RowMode == 0 || RowMode == 2)
                        {
                            if (TransactionId == 1 || TransactionId == 7 || TransactionId == 18)
                            {
                                var txttag = myGrid.Items[CurrentRowIndex] as TransactionData;
                                // Only rows flagged Weighingscales take a reading. A reading that
                                // converts to 0 leaves Qty as it was.
                                if (txttag.Weighingscales)
                                {
                                    string weighbarcodetext = Weighingscales(true);
                                    if (CommonUtil.ConvertToDecimal(weighbarcodetext) != 0)
                                    {
                                        txttag.Qty = weighbarcodetext;
                                        // Qty on the row object is updated whatever the current
                                        // column is. The edit box belongs to the current cell, so
                                        // it is rewritten and selected only when that cell is Qty.
                                        if ((myGrid.CurrentColumn as DataGridTextColumn).GetValue(ExDataGridTextColumn.NameProperty).Equals("Qty"))
                                        {
                                            var txtItem = CommonUtil.FindChild<TextBox>(DataGridUtil.GetCell(myGrid.CurrentCell), "txtItem");
                                            if (txtItem != null)
                                            {
                                                txtItem.Text = txttag.Qty;
                                                txtItem.SelectAll();
                                            }
                                        }
                                    }
                                }
                                return;
                            }
                        }
                    }
                    else
                    {
                        // F2 in the Qty column, for transaction ids 1, 7 and 18, opens the batch
                        // lookup. This requires the AllowChageBatchinAuto setting to be "1";
                        // otherwise a Permission Denied alert is shown.
                        if (e.Key == Key.F2)
                        {
                            if (RowMode == 1 || RowMode == 0 || RowMode == 2)
                            {
                                if ((myGrid.CurrentColumn as DataGridTextColumn).GetValue(ExDataGridTextColumn.NameProperty).Equals("Qty"))
                                {
                                    if (TransactionId == 1 || TransactionId == 7 || TransactionId == 18)
                                    {
                                        if (GlobalVariables.GetConfiguration("AllowChageBatchinAuto").Equals("1"))
                                        {
                                            // The current column is switched to Batch for the
                                            // duration of the lookup and restored afterwards, so
                                            // the cursor ends up back in Qty.
                                            var currCol = myGrid.CurrentColumn;
                                            myGrid.CurrentColumn = myGrid.Columns[DataProperty.CurrentProperty("Batch").ColumnPosition];
                                            // In this branch the id is 1, 7 or 18. For ids 1 and
                                            // 7, the filter is "stockonlybatch" when
                                            // DontShowZeroStockBatch is "1" and ShowZeroStockBatch
                                            // is false, and null otherwise. The next test gives id
                                            // 18 "Allstockonlybatch" under the same conditions.
                                            string filtername = (((TransactionId == 1 || TransactionId == 7) || TransactionId == 8) || TransactionId == 11) && (GlobalVariables.GetConfiguration("DontShowZeroStockBatch").Equals("1") && !ShowZeroStockBatch) ? "stockonlybatch" : null;
                                            if (TransactionId == 18 && GlobalVariables.GetConfiguration("DontShowZeroStockBatch").Equals("1") && !ShowZeroStockBatch)
                                                filtername = "Allstockonlybatch";
                                            var rowData = myGrid.Items[CurrentRowIndex] as TransactionData;
                                            Dictionary<string, string> dicFilter = new Dictionary<string, string>();
                                            // The dictionary maps placeholder tokens to text for
                                            // CallLov; <<PRODUCTCODE>> carries the current row's
                                            // product code.
                                            dicFilter.Add("<<PRODUCTCODE>>", rowData.ProductCode.ToString());
                                            // For id 7, when SalesbasedOn is 2 and MFRCode is
                                            // positive, a godown clause is supplied under
                                            // <<GODOWNID>>. The filter name is then replaced by a
                                            // godown variant chosen only by
                                            // DontShowZeroStockBatch, regardless of
                                            // ShowZeroStockBatch.
                                            if (TransactionId == 7 && HeaderData.SalesbasedOn != 0 && HeaderData.MFRCode > 0 && HeaderData.SalesbasedOn == 2)
                                            {
                                                dicFilter.Add("<<GODOWNID>>", " and  Bat_GodownId=" + HeaderData.MFRCode.ToString());
                                                if (GlobalVariables.GetConfiguration("DontShowZeroStockBatch").Equals("1"))
                                                    filtername = "GODOWNSTOCKONLYBATCH";
                                                else
                                                    filtername = "GODOWNBATCH";
                                            }
                                            bool BlnLov = CallLov("", dicFilter, filtername, "Batch");
                                            // Once BlnAutoBatch is true it stays true; only a
                                            // false value is replaced by the lookup result, so it
                                            // acts as an OR over every lookup made.
                                            if (!BlnAutoBatch)
                                            {
                                                BlnAutoBatch = BlnLov;
                                            }
                                            myGrid.CurrentColumn = currCol;
                                            ShowTipsForField();
                                            // After the lookup, the Qty edit box is reselected and
                                            // focused, and the key is marked handled so the grid
                                            // does not act on F2 as well.
                                            var txtItem = CommonUtil.FindChild<TextBox>(DataGridUtil.GetCell(myGrid.CurrentCell), "txtItem");
                                            if (txtItem != null)
                                            {
                                                txtItem.SelectAll();
                                                txtItem.Focus();
                                                e.Handled = true;
                                                return;
                                            }
                                            return;
                                        }
                                        else
                                        {
                                            AppMessages.DisplayAlertMessage("Permission Denied");
                                            return;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // F2 in the Qty column, for transaction ids 2, 23 and 12, opens the offer
                    // window for the row's company, product and batch instead of the batch lookup.
                    if (e.Key == Key.F2)
                    {
                        if (RowMode == 1 || RowMode == 0 || RowMode == 2)
                        {
                            if ((myGrid.CurrentColumn as DataGridTextColumn).GetValue(ExDataGridTextColumn.NameProperty).Equals("Qty"))
                            {
                                if (TransactionId == 2 || TransactionId == 23 || TransactionId == 12)
                                {
                                    var rowData = myGrid.Items[CurrentRowIndex] as TransactionData;
                                    ShowOfferWindow(rowData.CompanyCode, rowData.ProductCode, rowData.ProductName, rowData.BatchCode, rowData.Batch, rowData, false);
                                    return;
                                }
                            }
                        }
                    }
                    // F3 in the ProductName column, for transaction ids 9 and 29, opens
                    // SRAdjustBill for the header code. Any rows it returns are passed to
                    // SalesToSR.
                    if (e.Key == Key.F3)
                    {
                        if (TransactionId == 9 || TransactionId == 29)
                        {
                            if ((myGrid.CurrentColumn as DataGridTextColumn).GetValue(ExDataGridTextColumn.NameProperty).Equals("ProductName"))
                            {
                                var frm = new SRAdjustBill(HeaderData.Code);
                                frm.ShowDialog();
                                if (frm.Rtndata != null && frm.Rtndata.Rows.Count > 0)
                                    SalesToSR(frm.Rtndata);
                                frm = null;
                                e.Handled = true;
                                return;
                            }
                        }
                    }
                    // Enter, and Left, are handed to ValidateAndMoveNext unless RowMode is 4 or 6.
                    // Left makes it move back one column instead of forward.
                    if (e.Key == Key.Return || e.Key == Key.Return || e.Key == Key.Left)
                    {
                        if (RowMode != 4 && RowMode != 6)
                        {
                            e.Handled = true;
                            ValidateAndMoveNext(myGrid.CurrentColumn, e.Key);
                            return;
                        }
                    }
                    // Right in the Batch column, for ids 2 and 23 while the row is not finished
                    // and row navigation is off, only puts the caret at the end of the text.
                    // e.Handled stays false, so the grid still receives the key.
                    if (e.Key == Key.Right && (myGrid.CurrentColumn as DataGridTextColumn).GetValue(ExDataGridTextColumn.NameProperty).Equals("Batch"))
                    {
                        if (TransactionId == 2 || TransactionId == 23)
                        {
                            if (!RowOperationFinished && !RowNavaigationActivated)
                            {
                                var txtItem = CommonUtil.FindChild<TextBox>(DataGridUtil.GetCell(myGrid.CurrentCell), "txtItem");
                                if (txtItem != null)
                                {
                                    txtItem.Select(txtItem.Text.Length, 0);
                                    txtItem.Focus();
                                    return;
                                }
                                return;
                            }
                        }
                    }
                    // Because && binds tighter than ||, the RowMode 4 condition applies only to
                    // Left; Up, Down, End and Right reaching this point always go to
                    // MoveCursorPosition and are marked handled.
                    if (e.Key == Key.Up || e.Key == Key.Down || e.Key == Key.End || e.Key == Key.Right || e.Key == Key.Left && RowMode == 4)
                    {
                        e.Handled = true;
                        MoveCursorPosition(e.Key);
                        return;
                    }
                    // F5 and F8 go to DoEditDelete only while AllowRowNavigation is true;
                    // otherwise they fall through.
                    if (e.Key == Key.F5 || e.Key == Key.F8)
                    {
                        if (AllowRowNavigation)
                        {
                            DoEditDelete(e.Key);
                            return;
                        }
                    }
                    // Ctrl+N, Ctrl+M, Ctrl+O and Alt+B are left unhandled here so other handlers
                    // receive them.
                    if ((Keyboard.IsKeyDown(Key.N) || Keyboard.IsKeyDown(Key.M) || Keyboard.IsKeyDown(Key.O)) && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                    {
                    }
                    else
                    {
                        if (Keyboard.IsKeyDown(Key.B) && (Keyboard.Modifiers & ModifierKeys.Alt) == ModifierKeys.Alt)
                        {

                        }
                        else
                        {
                            // Backspace and Delete are swallowed on read-only rows when the column
                            // is listed in NonEditableColumn, and also while row navigation is
                            // active. Otherwise they set CurrentColumnKeypress to mark the cell as
                            // edited and reach the text box.
                            if (e.Key == Key.Back || e.Key == Key.Delete)
                            {
                                var rowData = myGrid.Items[CurrentRowIndex] as TransactionData;
                                if (rowData.IsReadOnly && NonEditableColumn.Contains((myGrid.CurrentColumn as DataGridTextColumn).GetValue(ExDataGridTextColumn.NameProperty).ToString()))
                                {
                                    e.Handled = true;
                                    return;
                                }
                                else
                                    CurrentColumnKeypress = true;
                                if (RowNavaigationActivated)
                                {
                                    e.Handled = true;
                                    return;
                                }
                            }
                            else
                            {
                                if (e.Key != Key.Back && e.Key != Key.Delete)
                                {
                                    // In OperationMode 4, 6 or 7 with row navigation active,
                                    // function keys F1 to F12 pass through unhandled. Any other
                                    // key is swallowed while navigation is active.
                                    if (OperationMode == 4 || OperationMode == 6 || OperationMode == 7)
                                    {
                                        if (RowNavaigationActivated)
                                        {
                                            // When Alt is held, WPF reports Key.System in e.Key
                                            // and the real key in SystemKey, so Alt+F-key
                                            // combinations are recognised too.
                                            Key actionKey = e.SystemKey == Key.None ? e.Key : e.SystemKey;
                                            if ((actionKey >= Key.F1 && actionKey <= Key.F12))
                                                return;
                                        }
                                    }
                                    if (RowNavaigationActivated)
                                    {
                                        e.Handled = true;
                                        return;
                                    }
                                    // Character filtering only applies while the current cell
                                    // contains a txtItem edit box; without one the key is left
                                    // alone.
                                    var txtItem = CommonUtil.FindChild<TextBox>(DataGridUtil.GetCell(myGrid.CurrentCell), "txtItem");
                                    if (txtItem != null)
                                    {
                                        var rowData = myGrid.Items[CurrentRowIndex] as TransactionData;
                                        if (rowData.IsReadOnly && NonEditableColumn.Contains((myGrid.CurrentColumn as DataGridTextColumn).GetValue(ExDataGridTextColumn.NameProperty).ToString()))
                                        {
                                            e.Handled = true;
                                            return;
                                        }
                                        else
                                            CurrentColumnKeypress = true;
                                        // The ColumnType stored in the metadata from loadData
                                        // selects the character filter, compared
                                        // case-insensitively through ToUpper. Example: "decimal"
                                        // uses CheckIsNumber(txtItem, e), and a false result sets
                                        // Handled, which drops the key. Types not listed accept
                                        // any key.
                                        string data = DataProperty.CurrentProperty((myGrid.CurrentColumn as DataGridTextColumn).GetValue(ExDataGridTextColumn.NameProperty).ToString()).ColumnType;
                                        if (data.ToUpper().Equals("INT"))
                                        {
                                            e.Handled = !CommonUtil.CheckIsInteger(e);
                                            return;
                                        }
                                        if (data.ToUpper().Equals("UNSIGINT"))
                                        {
                                            e.Handled = !CommonUtil.CheckIsInteger(txtItem, e, true);
                                            return;
                                        }
                                        if (data.ToUpper().Equals("DECIMAL"))
                                        {
                                            e.Handled = !CommonUtil.CheckIsNumber(txtItem, e);
                                            return;
                                        }
                                        if (data.ToUpper().Equals("UNSIGDECIMAL"))
                                        {
                                            e.Handled = !CommonUtil.CheckIsNumber(txtItem, e, true);
                                            return;
                                        }
                                        if (data.ToUpper().Equals("MONTHYEAR"))
                                        {
                                            e.Handled = !CommonUtil.CheckIsDate(e);
                                            return;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Stores the key in CurrentKey and validates the cell. If validation fails the cursor
        /// stays put. On success it moves one column, back for Left and forward otherwise. Moving
        /// forward onto a column that DataProperty.CanSkipColumn allows skipping recurses with
        /// Return, so one Enter crosses a run of skippable columns. Example: leaving Qty onto a
        /// skippable column validates that column and moves on again.
        /// </summary>
        private void ValidateAndMoveNext(DataGridColumn col, Key e)
        {
            CurrentKey = e;
            if (ValidateCell(col))
            {
                MoveNextColumn(col, e == Key.Left ? true : false);
                if (e != Key.Left && DataProperty.CanSkipColumn(myGrid.CurrentColumn.DisplayIndex, myGrid))
                {
                    ValidateAndMoveNext(myGrid.CurrentColumn, Key.Return);
                }
            }
        }

        /// <summary>
        /// The setter logic runs only when the property is assigned through this CLR wrapper; WPF
        /// bindings and styles call SetValue directly and skip it. A positive value triggers
        /// loadData, which adds columns to myGrid.
        /// </summary>
        public int TransactionId
        {
            get { return (int)GetValue(TranIdProperty); }
            set
            {
                SetValue(TranIdProperty, value);
                if (value > 0)
                {
                    loadData(value);
                }
                if (value == 1 || value == 7)
                {
                    // The shortcut labels are shown only for ids 1 and 7 and only when the control
                    // is not in AutoScreen mode.
                    if (!AutoScreen)
                    {
                        LabCtrlN.Visibility = Visibility.Visible;
                        LabCtrlM.Visibility = Visibility.Visible;

                        // Ctrl+N and Ctrl+M labels are always shown for these ids, but enabled
                        // only when AddTempStock and StockUpdation are "1".
                        LabCtrlN.IsEnabled = GlobalVariables.GetConfiguration("AddTempStock").Equals("1") ? true : false;
                        LabCtrlM.IsEnabled = GlobalVariables.GetConfiguration("StockUpdation").Equals("1") ? true : false;
                        if (GlobalVariables.GetConfiguration("AllowWeighingscales").Equals("1"))
                        {
                            if (TransactionId == 1 || TransactionId == 7 || TransactionId == 18)
                            {
                                lblWeighingscales.Visibility = Visibility.Visible;
                            }    
                        }
                        if (TransactionId == 7)
                            LabCustomerWanter.Visibility = Visibility.Visible;
                        LblF4.Visibility = Visibility.Visible;
                        LblF4.Text = "F4 = Wanted Qty";
                    }
                }
                else if (value == 2)
                {
                    // For id 2, LblF4 is made visible with whatever text it already has; only ids
                    // 1 and 7 set its text here.
                    LblF4.Visibility = Visibility.Visible;
                }
            }
        }


        /// <summary>
        /// Reorders rows of the column metadata table passed by ref; the sorted copy replaces the
        /// caller's table. New positions come from td_column_order values read from tran_dtl in the
        /// database, not from the in-memory table. Errors are shown as a warning and logged instead
        /// of thrown.
        /// </summary>
        private void ColumnPositionChange(ref DataTable Dtdata, int tranid)
        {
            try
            {

                if (tranid == 2 || tranid == 23)
                {

                    // For ids 2 and 23 with PurAutoCalcRate "1", the rate columns are packed in
                    // sequence from Rate's stored order. Example: Rate stored at 8 gives MRPRate
                    // 8, Rate 9, IncreaseRatePerc 10 (id 2 only) and SRate 11; for id 23 SRate
                    // becomes 10.
                    if (GlobalVariables.GetConfiguration("PurAutoCalcRate").Equals("1"))
                    {
                        // GetValue falls back to "0", so a missing Rate entry gives maxcol 0 and
                        // no reordering takes place.
                        int maxcol = CommonUtil.ConvertToInt(new DatabaseUtil().GetValue("Select  td_column_order  from tran_dtl where td_tran_id='" + (int)tranid + "' and td_column_name='Rate'", "0").ToString());
                        if (maxcol > 0)
                        {
                            //MRPRate 
                            DataRow[] arRows = Dtdata.Select("td_column_name= 'MRPRate'");
                            // Select returns an array; if no row named MRPRate exists, [0] throws
                            // IndexOutOfRangeException, which the catch below reports and logs.
                            arRows[0]["td_column_order"] = maxcol.ToString();
                            arRows[0]["td_column_position"] = maxcol.ToString();
                            //Rate 
                            maxcol = maxcol + 1;
                            arRows = Dtdata.Select("td_column_name= 'Rate'");
                            arRows[0]["td_column_order"] = maxcol.ToString();
                            arRows[0]["td_column_position"] = maxcol.ToString();
                            //IncreaseRatePerc 
                            if (tranid == 2)
                            {
                                maxcol = maxcol + 1;
                                arRows = Dtdata.Select("td_column_name= 'IncreaseRatePerc'");
                                arRows[0]["td_column_order"] = maxcol.ToString();
                                arRows[0]["td_column_position"] = maxcol.ToString();
                            }
                            //SRate
                            maxcol = maxcol + 1;
                            arRows = Dtdata.Select("td_column_name= 'SRate'");
                            arRows[0]["td_column_order"] = maxcol.ToString();
                            arRows[0]["td_column_position"] = maxcol.ToString();
                            // Sorting the default view and copying it with ToTable makes the
                            // table's row order follow the new td_column_order values. loadData
                            // adds columns in that row order.
                            Dtdata.DefaultView.Sort = "td_column_order asc";
                            Dtdata = Dtdata.DefaultView.ToTable();
                        }
                    }
                }
                else
                {

                    if (tranid == 3)
                    {
                        // For id 3 with OPENMrpAsSalesRate "1", MRPRate and SRate swap places.
                        // Both orders are read from the database, so the second query still sees
                        // the stored value. Example: SRate 5 and MRPRate 7 give MRPRate 5 and
                        // SRate 7.
                        if (GlobalVariables.GetConfiguration("OPENMrpAsSalesRate").Equals("1"))
                        {
                            int maxcol = CommonUtil.ConvertToInt(new DatabaseUtil().GetValue("Select  td_column_order  from tran_dtl where td_tran_id='" + (int)tranid + "' and td_column_name='SRate'", "0").ToString());
                            if (maxcol > 0)
                            {
                                //MRPRate 
                                DataRow[] arRows = Dtdata.Select("td_column_name= 'MRPRate'");
                                arRows[0]["td_column_order"] = maxcol.ToString();
                                arRows[0]["td_column_position"] = maxcol.ToString();
                            }
                            maxcol = CommonUtil.ConvertToInt(new DatabaseUtil().GetValue("Select  td_column_order  from tran_dtl where td_tran_id='" + (int)tranid + "' and td_column_name='MRPRate'", "0").ToString());
                            if (maxcol > 0)
                            {
                                //SRate 
                                DataRow[] arRows = Dtdata.Select("td_column_name= 'SRate'");
                                arRows[0]["td_column_order"] = maxcol.ToString();
                                arRows[0]["td_column_position"] = maxcol.ToString();
                            }
                            Dtdata.DefaultView.Sort = "td_column_order asc";
                            Dtdata = Dtdata.DefaultView.ToTable();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AppMessages.DisplayMessage("Warning", "Warning", ex.Message); CommonUtil.WriteErrorLog(ex);
            }
        }
        /// <summary>
        /// Loads column metadata for the transaction through the getTranData procedure and reorders
        /// it. It stores the metadata in DataProperty and resets OldBillAmount. In AutoScreen mode
        /// it stops before any grid column is created; otherwise each metadata row becomes an
        /// ExDataGridTextColumn added to myGrid.
        /// </summary>
        private void loadData(int tranid)
        {
            try
            {
                // Resetting to an empty table first means that ids other than 1, 7 and 18 see an
                // empty sales rate setting rather than a previous transaction's.
                DtSalesRateSetting = new DataTable();
                List<KeyValuePair> lstPa = new List<KeyValuePair>();
                lstPa.Add(new KeyValuePair("@tranid", tranid));
                colProp = new DatabaseUtil().ExecuteDataSetProcedure("getTranData", lstPa, false);
                DataTable Dtdata = colProp.Tables[0];
                ColumnPositionChange(ref Dtdata, tranid);
                DataProperty.ColumnProperties = Dtdata;
                OldBillAmount = 0;
                if (tranid == 1 || tranid == 7 || tranid == 18)
                    DtSalesRateSetting = new DatabaseUtil().ExecuteProcedure("getSalesRateSetting", null);
                if (AutoScreen)
                {
                    return;
                }
                foreach (DataRow datar in Dtdata.Rows)
                {
                    ExDataGridTextColumn columns = new ExDataGridTextColumn();
                    columns.SetValue(ExDataGridTextColumn.NameProperty, datar["td_column_name"].ToString());
                    columns.Header = datar["langstring"].ToString();
                    columns.Binding = new Binding(datar["td_column_name"].ToString());
                    // A zero width or a td_column_visible of "0" collapses the column, but it is
                    // still added. myGrid.Columns therefore keeps one entry per metadata row,
                    // which index lookups such as myGrid.Columns[...ColumnPosition] rely on.
                    double colWidth = double.Parse(datar["td_column_width"].ToString());
                    columns.Width = new DataGridLength(colWidth);
                    if (colWidth == 0 || datar["td_column_visible"].ToString().Equals("0"))
                    {
                        columns.Visibility = Visibility.Collapsed;
                    }
                    // FindResource throws when no style with the name from GetStyleName exists.
                    // The catch below then reports the error and stops adding further columns.
                    columns.CellStyle = (Style)this.FindResource(GetStyleName(columns)); ;
                    // The binding set above is replaced in every case. Month-year columns and the
                    // Expiry column get the MonthYearFormat converter. Numeric columns build their
                    // path by formatting GlobalVariables.DecimalFormat with the column name. All
                    // others use the plain column name.
                    if (datar["td_column_type"].ToString().Equals("monthyear"))
                    {
                        columns.Binding = new Binding(datar["td_column_name"].ToString()) { Converter = new MonthYearFormat() };
                    }
                    else
                    {
                        if (datar["td_column_name"].ToString().Equals("Expiry"))
                        {
                            columns.Binding = new Binding(datar["td_column_name"].ToString()) { Converter = new MonthYearFormat() };
                        }
                        else
                        {
                            if (datar["td_column_format"].ToString().Equals("Numeric"))
                            {
                                columns.Binding = new Binding(string.Format(GlobalVariables.DecimalFormat, datar["td_column_name"]));
                            }
                            else
                            {
                                columns.Binding = new Binding(datar["td_column_name"].ToString());
                            }
                        }
                    }
                    // Columns of type "label" are read-only.
                    if (datar["td_column_type"].ToString().Equals("label"))
                    {
                        columns.IsReadOnly = true;
                    }
                    myGrid.Columns.Add(columns);
                }
                // SetConfiguration runs only after all columns exist, and only when the loop above
                // completed without an exception.
                SetConfiguration(tranid);
                if (GlobalVariables.GetConfiguration("ShowresizeTransaction").ToString().Equals("1"))
                {
                    Btnresizesave.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                AppMessages.DisplayMessage("Warning", "Warning", ex.Message); CommonUtil.WriteErrorLog(ex);
            }
        }


        /// <summary>
        /// Shorthand for moving in the Enter direction; ValidateAndMoveNext passes true only for
        /// Left.
        /// </summary>
        private void MoveNextColumn(DataGridColumn col)
        {
            MoveNextColumn(col, false);
        }

        /// <summary>
        /// Appends a new row to TranData. Its Sno and RowSerial are one above the largest in
        /// TransDetailData. RowSerialNo ends one beyond the new row's RowSerial. Example: largest
        /// RowSerial 4 gives the new row RowSerial 5 and RowSerialNo 6. Max on an empty
        /// TransDetailData throws InvalidOperationException, which the catch reports.
        /// </summary>
        public void CreateNewrow()
        {
            try
            {
                RowSerialNo = TransDetailData.Max(m => m.RowSerial) + 1;
                TranData.Add(new TransactionData() { Sno = TransDetailData.Max(m => m.Sno) + 1, RowSerial = TransDetailData.Max(m => m.RowSerial) + 1 });
                RowSerialNo = RowSerialNo + 1;
                // Takes the last grid item as the new row, then focuses its first editable cell,
                // searching from column 0.
                CurrentRowIndex = myGrid.Items.Count - 1;
                DataGridCell cell = DataGridHelper.GetNextEditCell(myGrid, CurrentRowIndex, 0, DataProperty);
                SetFocusEdit(cell);

            }
            catch (Exception ex)
            {
                AppMessages.DisplayMessage("Warning", "CreateNewrow", ex.Message); CommonUtil.WriteErrorLog(ex);

            }
        }

    }
}
