/*
 * Handles keyboard, mouse, selection and row-loading events for the transaction entry grid, and
 * resets or exposes its transaction data. Typed text first goes to PreviewTextInput. It runs the
 * Ctrl+N, Ctrl+M, Alt+B and Ctrl+W shortcuts according to RowMode, the current column's name and
 * TransactionId. Otherwise it checks the character against the column's declared type.
 * CurrentRowIndex, CurrentSelectedCell and RowMode are shared by these handlers and kept in sync
 * by the selection and currency events. InitTrans and AutoInitTrans replace TranData with a single
 * blank row before entry starts. LoadingRow colours each row from its data and the transaction
 * type.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows;
using GarreDor.Common;
using Microsoft.Windows.Controls;
using DataGridCell = Microsoft.Windows.Controls.DataGridCell;
using DataGridRow = Microsoft.Windows.Controls.DataGridRow;
using DataGridRowEventArgs = Microsoft.Windows.Controls.DataGridRowEventArgs;
using SelectedCellsChangedEventArgs = Microsoft.Windows.Controls.SelectedCellsChangedEventArgs;

namespace TransactionsModel
{
    /// <summary>
    /// Interaction logic for ExtGrid.xaml
    /// </summary>
    public partial class ExtGrid : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Each shortcut branch returns early, which skips the type check at the end. When no
        /// shortcut matches, the type check sets e.Handled to true to block a character the column
        /// does not accept.
        /// </summary>
        private void myGrid_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // The Ctrl+N shortcut only applies when RowMode is 0, 1 or 2.
            if (RowMode == 1 || RowMode == 0 || RowMode == 2)
            {
                // Ctrl+N works on the Batch or ProductName columns. It also works on Qty when the
                // Batch column is not configured, has width 0, or the AllowAutoBatch setting is
                // "1".
                if (myGrid.CurrentColumn.GetValue(ExDataGridTextColumn.NameProperty).Equals("Batch") || myGrid.CurrentColumn.GetValue(ExDataGridTextColumn.NameProperty).Equals("ProductName")
                    || ((DataProperty.CurrentProperty("Batch") == null || DataProperty.CurrentProperty("Batch").ColumnWidth == 0 || GlobalVariables.GetConfiguration("AllowAutoBatch").Equals("1")) && myGrid.CurrentColumn.GetValue(ExDataGridTextColumn.NameProperty).Equals("Qty")))
    {
                    if (LabCtrlN.Visibility == System.Windows.Visibility.Visible && Keyboard.IsKeyDown(Key.N) && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                    {
                        // A new batch may only be created when the Batch column is absent or of
                        // type "lov" and LabCtrlN is enabled. Otherwise a permission-denied alert
                        // is shown.
                        if ((DataProperty.CurrentProperty("Batch") == null || DataProperty.CurrentProperty("Batch").ColumnType.Equals("lov")) && LabCtrlN.IsEnabled)
                        {
                            // CurrentRowIndex indexes myGrid.Items. It is updated by
                            // Items_CurrentChanged and myGrid_SelectedCellsChanged.
                            var currentItem = myGrid.Items[CurrentRowIndex] as TransactionData;
                            ShowNewBatchInputWindow(currentItem.ProductCode, currentItem.Packing, currentItem.PackingCode, 0, ""); 
                            // When the Batch column is missing or hidden, the field tips are shown
                            // again after the batch window opens.
                            if (DataProperty.CurrentProperty("Batch") == null || DataProperty.CurrentProperty("Batch").ColumnWidth == 0)
                            {
                                ShowTipsForField();
                            }
                        }
                        else
                        {
                            AppMessages.DisplayAlertMessage("Permission Denied");
                        } 
                        // This returns whether or not permission was granted, so the N keystroke
                        // never reaches the type check below.
                        return;
                    }
                }
            }           

            // Ctrl+M opens the stock adjustment window for the current row's product and batch. It
            // only works on the Qty or Batch columns, when RowMode is 0, 1 or 2 and LabCtrlM is
            // visible.
            if (Keyboard.IsKeyDown(Key.M) && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                if (RowMode == 1 || RowMode == 0 || RowMode == 2)
                {
                    if (myGrid.CurrentColumn.GetValue(ExDataGridTextColumn.NameProperty).Equals("Qty") || myGrid.CurrentColumn.GetValue(ExDataGridTextColumn.NameProperty).Equals("Batch"))
                    {
                        if (LabCtrlM.Visibility == System.Windows.Visibility.Visible)
                        { 
                                if (LabCtrlM.IsEnabled)
                                {
                                    var currentItem = myGrid.Items[CurrentRowIndex] as TransactionData;
                                    ShowStockAdjustmentWindow(currentItem.ProductCode, currentItem.Batch);
                                }
                                else
                                {
                                    AppMessages.DisplayAlertMessage("Permission Denied");
                                }
                            // Once LabCtrlM is visible this returns even after a denial. When it
                            // is hidden the key falls through to the later checks.
                            return;
                        }
                    }
                }

            }

            // Alt+B only sets ShowZeroStockBatch. It requires TransactionId 1 and RowMode 0 or 1,
            // so RowMode 2 is excluded here, unlike the other shortcuts.
            if (Keyboard.IsKeyDown(Key.B) && (Keyboard.Modifiers & ModifierKeys.Alt) == ModifierKeys.Alt)
            {
                if (RowMode == 1 || RowMode == 0)
                {
                    if (myGrid.CurrentColumn.GetValue(ExDataGridTextColumn.NameProperty).Equals("Qty") || myGrid.CurrentColumn.GetValue(ExDataGridTextColumn.NameProperty).Equals("Batch"))
                    {
                        if (TransactionId == 1)
                        {
                            ShowZeroStockBatch = true;
                            return;
                        }
                    }
                }

            }
            
            // Ctrl+W needs the Showofferwindow setting to be "1" and the Free column to be
            // current. For transaction ids other than 2, 12 and 23 the key falls through to the
            // type check.
            if (GlobalVariables.GetConfiguration("Showofferwindow").Equals("1") && Keyboard.IsKeyDown(Key.W) && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && myGrid.CurrentColumn.GetValue(ExDataGridTextColumn.NameProperty).Equals("Free"))
            {
                if (TransactionId == 2 || TransactionId == 12 || TransactionId == 23)
                {
                    var currentItem = myGrid.Items[CurrentRowIndex] as TransactionData;                    
                    ShowOfferWindow(currentItem.CompanyCode, currentItem.ProductCode, currentItem.ProductName, currentItem.BatchCode, currentItem.Batch, currentItem, true);
                    return;
                }
            }

            // In RowMode 4 no character check runs. This local DataModel named CurrentKey hides
            // the Key-typed CurrentKey member that InitTrans sets.
            if (RowMode != 4)
            {
                DataModel CurrentKey = DataProperty.CurrentProperty(myGrid.CurrentColumn.GetValue(ExDataGridTextColumn.NameProperty).ToString());
                // The column type is upper-cased, so "lov" and "LOV" match the same way. Types not
                // listed, such as LOV, leave e.Handled unchanged and accept any character.
                String ColumnDataType = CurrentKey.ColumnType.ToUpper();
                TextBox txtBox = CommonUtil.FindChild<TextBox>(DataGridUtil.GetCell(myGrid.CurrentCell), "txtItem");
                switch (ColumnDataType)
                {
                    case "MONTHYEAR":
                        // IsValidMonthYear and IsValidDate report acceptance, so their result is
                        // negated to block invalid characters.
                        e.Handled = !CommonUtil.IsValidMonthYear(txtBox, e.Text, ColumnDataType);
                        break;
                    case "DATE":
                        e.Handled = !CommonUtil.IsValidDate(txtBox, e.Text);
                        break;
                    case "INT":
                    case "INTEGER":
                    case "NUMBER":
                    case "DECIMAL":
                    case "UNSIGDECIMAL":
                    case "UNSIGINT":
                        // A true result means the new text would exceed MaxValue or the allowed
                        // DecimalPlace, so it is used directly to block the character.
                        e.Handled = CommonUtil.CheckIsExceedMaxValue(txtBox, CurrentKey.MaxValue, e.Text, CurrentKey.DecimalPlace);
                        break;
                    case "LOVWITHTEXT":
                    case "TEXT":
                        // Here the result is negated, so a true return from CheckIsExceedMaxLenght
                        // lets the character through.
                        e.Handled = !CommonUtil.CheckIsExceedMaxLenght(txtBox, CurrentKey.MaxValue, e.Text);
                        break;
                }
            }
        }

        /// <summary>
        /// Closes the batch popup if it is open, re-enables the grid and puts the last selected
        /// cell back into edit focus.
        /// </summary>
        private void NewBatch_BatchFinished()
        {
            if(BatchWindow.IsOpen)
            BatchWindow.IsOpen = false;
            myGrid.IsEnabled = true;
            SetFocusEdit(CurrentSelectedCell);
        }

        /// <summary>
        /// Same reset as InitTrans, except that AutoScreen is set to true. It also does not rebind
        /// ItemsSource, hide messages, handle TransactionId 19 or hide the row buttons.
        /// </summary>
        private void AutoInitTrans()
        {
            CurrentRowIndex = 0;
            RowSerialNo = 1;
            OldBillAmount = 0;
            AutoScreen = true;
            TranData = new ObservableCollection<TransactionData>();
            _BillInformation = new List<KeyValuePair>();

            TranData.Clear();
            CurrentKey = Key.A;
            HeaderDataList = new TransactionHeaderData(2);
            // The transaction starts with one blank row numbered 1, and RowSerialNo then moves to
            // 2 for the next row added.
            TranData.Add(new TransactionData(2) { Sno = RowSerialNo, RowSerial = RowSerialNo });
            RowSerialNo++;
            RowNavaigationActivated = false;
            RowOperationFinished = true;
            // Set last because the RowMode setter calls EnableDisableControls, so the controls
            // update once the other flags are already reset.
            RowMode = 0;
        }

        private void InitTrans()
        {
            CurrentRowIndex = 0;
            RowSerialNo = 1;
            OldBillAmount = 0;
            AutoScreen = false;
            TranData = new ObservableCollection<TransactionData>();
            _BillInformation = new List<KeyValuePair>();

            TranData.Clear();
            CurrentKey = Key.A;
            HeaderDataList = new TransactionHeaderData(2);
            TranData.Add(new TransactionData(2) { Sno = RowSerialNo, RowSerial = RowSerialNo });
            HideMessage();
            HideToolTipMesssage();
            // TranData is a new collection, so the grid must be rebound to it or it would keep
            // showing the old rows.
            myGrid.ItemsSource = TranData;            
            RowSerialNo++;
            RowNavaigationActivated = false;
            RowOperationFinished = true;            
            RowMode = 0;
            if (TransactionId == 19)
            {
                // For TransactionId 19 the repack value is reset by passing null.
                SetrepackValue(null);
            }
            btnEditRow.Visibility = Visibility.Collapsed;
            btnDeleteRow.Visibility = Visibility.Collapsed;
        }
        public TransactionHeaderData HeaderData
        {
            get { return HeaderDataList; }
            // The change notification uses the name "HeaderDataList", not "HeaderData".
            set { HeaderDataList = value; NotifyPropertyChanged("HeaderDataList"); }
        }
        public ObservableCollection<TransactionHeaderData> BillInfo
        {
            // Builds a new collection on every read by casting each pair's Value with "as". Values
            // that are not TransactionHeaderData appear as null, and editing the result does not
            // change BillInformation.
            get
            {
                ObservableCollection<TransactionHeaderData> myBillInfo = new ObservableCollection<TransactionHeaderData>();
                foreach (KeyValuePair KV in BillInformation)
                {
                    myBillInfo.Add(KV.Value as TransactionHeaderData);
                }
                return myBillInfo;
            }
        }
        public List<KeyValuePair> BillInformation
        {
            get
            {
                return _BillInformation;
            }
            set
            {
                // The previous list is emptied before it is replaced, so any other holder of that
                // list also sees it empty.
                _BillInformation.Clear();
                _BillInformation = value;
                NotifyPropertyChanged("BillInformation");
            }
        }
        public ObservableCollection<TransactionData> TransDetailData
        {

            get
            {
                return TranData;
            }

            // The items are copied into the existing TranData instead of replacing it, so the
            // grid's ItemsSource binding stays valid. The notification is raised as "TranData".
            set
            {
                TranData.Clear();

                foreach (TransactionData td in value)
                {
                    TranData.Add(td);
                }
                NotifyPropertyChanged("TranData");
            }

        }

        #region GridEvents
        /// <summary>
        /// Refocuses the editor of the current cell, but only when OperationMode is not 4 and no
        /// row edit is in progress. e.Handled is set in every mode, so the grid never handles the
        /// click itself.
        /// </summary>
        private void myGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (OperationMode != 4)
            {
                if (RowOperationFinished || RowNavaigationActivated)
                {
                    if (myGrid.CurrentColumn != null || CurrentSelectedCell != null)
                    {
                        DataGridCell cell;

                        // The column comes from the current column's DisplayIndex, then the last
                        // selected cell's, then 0. For example, with no current column and a
                        // selected cell in display column 3, the cell at (CurrentRowIndex, 3) is
                        // used.
                        cell = DataGridUtil.GetCell(myGrid, CurrentRowIndex, myGrid.CurrentColumn != null ? myGrid.CurrentColumn.DisplayIndex : CurrentSelectedCell != null ? CurrentSelectedCell.Column.DisplayIndex : 0);
                        if (cell != null)
                        {
                            var textBox = CommonUtil.FindChild<TextBox>(cell, "txtItem");
                            if (textBox != null)
                            {
                                textBox.Focus();
                            }
                            else
                            {
                                // Cells without a txtItem TextBox fall back to the first TextBlock
                                // found with an empty name.
                                var textBlock = CommonUtil.FindChild<TextBlock>(cell, "");
                                if (textBlock != null)
                                {
                                    textBlock.Focus();
                                }
                            }
                        }
                    }
                }
            }
            e.Handled = true;
        }

        private void Items_CurrentChanged(object sender, EventArgs e)
        {
            // Keeps CurrentRowIndex equal to the items view's current position.
            CurrentRowIndex = this.myGrid.Items.CurrentPosition;
        }

        private int RowMode
        {
            get { return _RowMode; }
            // Every assignment also updates the enabled state of the controls through
            // EnableDisableControls.
            set { _RowMode = value; EnableDisableControls(value); }
        }

        #endregion

        private void myGrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        { 

            DataGridCell cell = null;
            if (e.AddedCells.Count > 0)
            {
                // Only the last added cell matters when several cells are selected at once.
                cell = DataGridUtil.GetCell(e.AddedCells.Last());
            }

            if (cell != null)
            {
               
                CurrentColumnIndex = cell.Column.DisplayIndex;
                CurrentSelectedCell = cell;                
                // The row index is reassigned only when it differs, then the newly selected cell
                // enters edit focus.
                if (CurrentRowIndex != DataGridUtil.GetRowIndex(cell))
                {
                    CurrentRowIndex = DataGridUtil.GetRowIndex(cell);
                }
               
                SetFocusEdit(cell);
            }
            // Field tips are shown in every mode except OperationMode 4, even when no cell was
            // added.
            if (OperationMode != 4)
            {
                ShowTipsForField();
            }

        }

        /// <summary>
        /// Later brush assignments overwrite earlier ones. A DC or non-removable row gets
        /// RowBackGround, but the following else-if chain can still replace it.
        /// </summary>
        private void myGrid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            string refno = "";
            DataGridRow row = e.Row;
            var currentItem = row.Item as TransactionData;
            if (!string.IsNullOrEmpty(currentItem.RefNo))
            {
                // Only RefNo values longer than two characters give a suffix. For example,
                // "1234RP" gives "RP", while a RefNo of exactly "DC" gives "".
                refno = currentItem.RefNo.Length > 2 ? currentItem.RefNo.Substring(currentItem.RefNo.Length - 2) : "";
            }
            if (currentItem != null)
            {

                if ((currentItem.IsDcItem == 1 && refno == "DC") || currentItem.Removable == 0)
                {
                    e.Row.Background = this.FindResource("RowBackGround") as Brush;
                }

            }
            // The chain is checked in order: RP suffix on a DC item, then RefNo "RPFS", then
            // indicator level 1. Only if none of these match are the transaction-specific rules
            // below used.
            if (currentItem.IsDcItem == 1 && refno == "RP")
            {
                e.Row.Background = this.FindResource("RowBG") as Brush;
            }
            else if (currentItem.RefNo == "RPFS")
            {
                e.Row.Background = this.FindResource("RowBG") as Brush;
            }
            else  if (currentItem.ShowColorIndicatorLevel == 1)
            {
                e.Row.Background = this.FindResource("Indicator1") as Brush;
            }

            else
            {
                if (TransactionId == 2 || TransactionId == 23 || TransactionId == 26)
                {
                    // For transactions 2, 23 and 26 that are not offline, OrderNo and Qty are
                    // compared as decimals. For example, OrderNo "5" with Qty "8" marks the row
                    // Stkdiff.
                    if (!string.IsNullOrEmpty(currentItem.OrderNo) && HeaderData.Offline != "Y")
                    {
                        if (CommonUtil.ConvertToDecimal(currentItem.OrderNo) < CommonUtil.ConvertToDecimal(currentItem.Qty))
                        {
                            e.Row.Background = this.FindResource("Stkdiff") as Brush;
                        }
                    }
                }
                else if (TransactionId == 24 && currentItem.ReasonCode == 0 && OperationMode == 4)
                {
                    // For TransactionId 24, a row with ReasonCode 0 is highlighted in
                    // OperationMode 4.
                    e.Row.Background = this.FindResource("Stkdiff") as Brush;
                }
                else if (TransactionId == 7 || TransactionId == 18 || TransactionId == 9 || TransactionId == 29 || TransactionId == 30)
                {
                    // LightPink marks a DPCO cash discount. A scheme discount then overrides it
                    // with LavenderBlush.
                    if (currentItem.allowDpcoDisc == 1 && CommonUtil.ConvertToDecimal(HeaderData.DPCODiscountPerc) > 0 &&
                        currentItem.CashDiscAmt > 0)
                    {
                        e.Row.Background = Brushes.LightPink;
                    }
                    if (currentItem.SchDiscount > 0)
                    {
                        e.Row.Background = Brushes.LavenderBlush;
                    }
                    if (TransactionId == 9 || TransactionId == 29 || TransactionId == 30)
                    {
                        if (HeaderData.Offline != "Y")
                        {
                            // Reads the IsStockAffect flag for this row's ReasonCode from the
                            // options table entries named SalRtnType.
                            string stockaffect = new DatabaseUtil().GetValue("Select IsStockAffect from options where optid=" + currentItem.ReasonCode + " and optname='SalRtnType'", "Y", false).ToString();
                            // The row is marked Stkdiff when the return affects stock, the item is
                            // not a bulk item and DueQty is below Qty.
                            if (stockaffect.Equals("Y") && currentItem.BulkItemCode == 0  && CommonUtil.ConvertToDecimal(currentItem.DueQty) < CommonUtil.ConvertToDecimal(currentItem.Qty))
                            {
                                e.Row.Background = this.FindResource("Stkdiff") as Brush;
                            }
                        }
                    }
                }

            }

            /*To show Transaction view mode when opening a new record*/
            try
            {
                // The view-mode popup and margin display are triggered when the row with RowSerial
                // 1 loads. Any exception in this block is swallowed, so row loading carries on.
                if (OperationMode == 4  && currentItem.RowSerial == 1 && GlobalVariables.GetConfiguration("ShowTransPopupViewmode").Equals("1"))
                {
                    showtranspopup();
                }
                if (OperationMode == 4 || OperationMode == 6 || OperationMode == 7)
                {
                    if (currentItem.RowSerial == 1 && currentItem.ProductCode > 0)
                    {
                        Showmargin();
                    }
                }
                if (TransactionId == 19)
                {
                    Showrepackvalue();
                }
            }
            catch { }
        }

        private void myGrid_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded events are ignored until GridLoaded is set. After that, only OperationMode 1
            // or 2 restores edit focus to the last selected cell.
            if (!GridLoaded)
            {
                return;
            }
            if (OperationMode == 1 || OperationMode == 2)
            {
                if (CurrentSelectedCell != null)
                {
                    SetFocusEdit(CurrentSelectedCell);
                }
            }
        }
        /// <summary>
        /// Returns true without looking at the sender or the key.
        /// </summary>
        private bool GridKeyDown(object sender, KeyEventArgs e)
        { 
            
            return true;
        }
    }
}
