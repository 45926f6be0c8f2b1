/*
 * Drives a WPF user control built around a DataGrid where transaction rows are keyed in cell by
 * cell. The constructor either calls AutoInitTrans alone, or loads the XAML, wires the grid's key,
 * text, load, row and selection handlers plus the batch window's finish event, and then calls
 * InitTrans. The key-up handler reads the current column's name, the TransactionId, OperationMode,
 * RowMode and RowOperationFinished, and the row at CurrentRowIndex to choose an action. Those
 * actions include recomputing quantities and totals, clearing the cell, prompting for a due
 * quantity, opening product lookups, and copying the previous row's product. TranData and
 * HeaderData are shared with the calculation and save helpers that these paths call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using GarreDor.Common;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Input;
using System.Data.SqlClient;
using Microsoft.Windows.Controls;
using TransactionsModel;
namespace TransactionsModel
{
    /// <summary>
    /// Interaction logic for ExtGrid.xaml
    /// </summary>
    public partial class ExtGrid : UserControl, INotifyPropertyChanged
    {
        #region Variables
        /// <summary>
        /// Passes false, so constructing the control without arguments, as XAML does, takes the
        /// full initialization path.
        /// </summary>
        public ExtGrid() : this(false)
        {
        }

        public ExtGrid(bool Autobil = false)
        {
            // When Autobil is true only AutoInitTrans runs. InitializeComponent is not called and
            // none of the handlers below are attached, so myGrid and the other XAML-named elements
            // are not set up by this constructor.
            if (Autobil)
            {
                AutoInitTrans();
            }
            else
            {
                // This has to run before the subscriptions below, because myGrid and NewBatch are
                // created by the XAML load.
                InitializeComponent();
                // With single selection and a cell selection unit, CurrentCell is one cell at a
                // time. The key handlers depend on that when they look up the "txtItem" text box
                // inside the current cell.
                myGrid.SelectionMode = Microsoft.Windows.Controls.DataGridSelectionMode.Single;
                myGrid.SelectionUnit = Microsoft.Windows.Controls.DataGridSelectionUnit.Cell;
                myGrid.PreviewKeyDown += new KeyEventHandler(myGrid_PreviewKeyDown);
                myGrid.PreviewKeyUp += new KeyEventHandler(myGrid_PreviewKeyUp);
                myGrid.PreviewTextInput += new TextCompositionEventHandler(myGrid_PreviewTextInput);
                myGrid.Loaded += new RoutedEventHandler(myGrid_Loaded);
                myGrid.LoadingRow += new EventHandler<Microsoft.Windows.Controls.DataGridRowEventArgs>(myGrid_LoadingRow);
                myGrid.SelectedCellsChanged += new Microsoft.Windows.Controls.SelectedCellsChangedEventHandler(myGrid_SelectedCellsChanged);
                myGrid.MouseDown += new MouseButtonEventHandler(myGrid_MouseDown);
                NewBatch.BatchFinished += new NewBatchWindow.BatchFinishedEventHandler(NewBatch_BatchFinished);
                InitTrans();
            }
        }


        public DataClass DataProperty = new DataClass();
        private ObservableCollection<TransactionData> TranData;
        string _BillingOn = "Sales Rate";
        private TransactionHeaderData HeaderDataList;

        DataTable DtSalesRateSetting;

        List<KeyValuePair> _BillInformation;
        private int _RowMode;
        int _BillingMRPDeductPer;
        public int RowSerialNo = 0;
        public int CurrentRowIndex = 0;
        public decimal OldBillAmount = 0;


        /// <summary>
        /// These are column names matched against the grid columns' Name values. Keep them in step
        /// with the names set in XAML.
        /// </summary>
        string[] NonEditableColumn = new string[] { "ProductCode", "ProductName", "BatchCode", "Batch", "Qty", "Free", "BaseUnit", "Reason" };
        Microsoft.Windows.Controls.DataGridCell CurrentSelectedCell;
        bool LovOpened;
        bool GridLoaded;
        /// <summary>
        /// Set through the backing field, so the setter's search-box visibility change and its
        /// OnRowComplete call do not happen at construction.
        /// </summary>
        private bool _RowOperationFinished = true;
        private string oldBatchSerial = "";

        List<OfferInfo> OfferDetails = new List<OfferInfo>();

        Key CurrentKey = Key.A;


        List<TransactionData> result = new List<TransactionData>();

        public bool RowNavaigationActivated = false;

        #endregion


        #region Properties
        /// <summary>
        /// Setting this to true shows txtSearch only when TranData holds more than one row, so with
        /// a single row the visibility stays as it was. Setting it to false collapses txtSearch.
        /// Any exception from the visibility update is swallowed, so OnRowComplete runs on every
        /// assignment.
        /// </summary>
        private bool RowOperationFinished
        {
            get { return _RowOperationFinished; }
            set
            {
                _RowOperationFinished = value;
                try
                {
                    if (value == true)
                    {
                        if (TranData.Count > 1)
                        {
                            txtSearch.Visibility = Visibility.Visible;

                        }
                    }
                    else
                    {
                        txtSearch.Visibility = Visibility.Collapsed;
                    }
                }
                catch { }
                OnRowComplete();
            }
        }

        /// <summary>
        /// Gives a one-based position for display: a CurrentRowIndex of 0 reads as 1.
        /// </summary>
        public int CurrentRowPosition
        {
            get
            {
                return CurrentRowIndex + 1;
            }
        }

        /// <summary>
        /// Only assignments through this CLR setter call ModeChangedEvent. A value set on
        /// ModeProperty directly with SetValue, including by a binding, skips it.
        /// </summary>
        public int OperationMode
        {
            get
            {
                return (int)GetValue(ModeProperty);
            }
            set
            {
                SetValue(ModeProperty, value);
                ModeChangedEvent(value);
            }
        }
        public bool AutoScreen
        {
            get
            {
                return (bool)GetValue(AutoScreenProperty);
            }
            set
            {
                SetValue(AutoScreenProperty, value);
            }
        }
        /// <summary>
        /// Setting false hides the edit and delete buttons. Setting true does not make them visible
        /// again here.
        /// </summary>
        public bool AllowRowNavigation
        {
            get
            {
                return (bool)GetValue(RowNavigationProperty);
            }
            set
            {
                SetValue(RowNavigationProperty, value);
                if (value == false)
                {
                    btnEditRow.Visibility = System.Windows.Visibility.Hidden;
                    btnDeleteRow.Visibility = System.Windows.Visibility.Hidden;
                }
            }
        }

        public string BillingOn
        {
            get { return _BillingOn; }
            set { _BillingOn = value; }
        }

        public int BillingMRPDeductPer
        {
            get { return _BillingMRPDeductPer; }
            set { _BillingMRPDeductPer = value; }
        }
        #endregion

        #region Events
        private static string _StrRateFrom;
        private static decimal _Rateanddis;

        private TransactionData CurrentRowBackup;
        private int CurrentColumnIndex;
        private DataSet colProp;
        bool ShowZeroStockBatch = false;
        bool BlnAutoBatch = false;
        bool BlnBatchChanged;

        int oldBatchCode=0;
        private bool CurrentColumnKeypress = false;
        bool IsMatrixopen = false;
        public OfferData offData;

        /// <summary>
        /// Each event starts with an empty delegate, so it can be raised without a null check even
        /// when nobody has subscribed.
        /// </summary>
        public event EventHandler AfterOperationModeChange = delegate { };

        public event EventHandler RowCompleted = delegate { };             // null event handler pattern
        public event EventHandler DataModified = delegate { };
        public event PropertyChangedEventHandler PropertyChanged = delegate { };
        public event InvokeParentMethodEventHandler InvokeParentMethod = delegate { };

        #endregion
        DataTable ColumnsName;
        int FindRowNumber;
        int FindTotalRowCount = 0;
        int findRno = 0;
        /// <summary>
        /// Runs on key-up, so the cell's text box already contains the character just typed. Each
        /// branch below works out which cell is current from the column's Name value.
        /// </summary>
        private void myGrid_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Every branch reads the current column's name, so without a current column there is
            // nothing to do.
            if (myGrid.CurrentColumn == null) return;
            if (myGrid.CurrentColumn.GetValue(ExDataGridTextColumn.NameProperty).Equals("Qty"))
            {

                // For TransactionId 1, a typed quantity greater than zero is copied into the
                // current row. Calculations then recomputes that row, and CalculateTotal refreshes
                // the header totals over all of TranData. A quantity of zero or text that does not
                // convert leaves the row untouched.
                if (TransactionId == 1)
                {
                    TextBox txt = CommonUtil.FindChild<TextBox>(DataGridUtil.GetCell(myGrid.CurrentCell), "txtItem");
                    if (txt != null)
                    {

                        if (CommonUtil.ConvertToDecimal(txt.Text.ToString()) > 0)
                        {
                            SaveData sv = new SaveData(this.OperationMode);
                            // The SaveData object used for CalculateTotal is the one constructed
                            // with RowMode, which replaces the one built from OperationMode on the
                            // line above.
                            sv = new SaveData(this.RowMode);
                            TransactionData obj = myGrid.Items[CurrentRowIndex] as TransactionData;
                        obj.Qty = txt.Text.ToString();
                            // The Calculations object is created only for its effect on obj; it is
                            // not kept.
                            new Calculations(obj, TransactionId);
                            sv.CalculateTotal(TransactionId, this.HeaderData, TranData);
                        }
                    }
                }

                // For TransactionId 19 the text is copied without any check, even when it is empty
                // or zero, and SetrepackValue then recomputes the row from it.
                if (TransactionId == 19)
                {
                    TextBox txt = CommonUtil.FindChild<TextBox>(DataGridUtil.GetCell(myGrid.CurrentCell), "txtItem");
                    if (txt != null)
                    {


                        TransactionData obj = myGrid.Items[CurrentRowIndex] as TransactionData;
                        obj.Qty = txt.Text.ToString();
                        SetrepackValue(obj);
                    }
                }



            }
            // This branch applies while a row is still being entered, outside mode 4 and row mode
            // 4. In that state only Delete and Backspace are handled, and the shortcut keys
            // further down do not apply.
            if (this.OperationMode != 4 && this.RowMode != 4 && !this.RowOperationFinished)
            {

                // Delete or Backspace clears the cell through ClearTextBoxValue, and the handler
                // stops there.
                if (e.Key == System.Windows.Input.Key.Delete || e.Key == System.Windows.Input.Key.Back)
                {
                    ClearTextBoxValue();
                    return;
                }
            }
            else
            {

                // The rest of the handler is reached only in mode 4, in row mode 4, or once the
                // row operation has finished.
                if (e.Key == Key.F4)
                {
                    if (myGrid.CurrentColumn.GetValue(ExDataGridTextColumn.NameProperty).Equals("Qty"))
                    {
                        // F4 on the Qty cell for TransactionId 2 opens a due-quantity prompt. In
                        // mode 4, rows whose due quantity is zero are skipped.
                        if (TransactionId == 2)
                        {
                            TransactionData obj = myGrid.Items[CurrentRowIndex] as TransactionData;
                            if (this.OperationMode == 4 && CommonUtil.ConvertToDecimal(obj.DueQty) == 0)
                                return;
                            TextBox txt = CommonUtil.FindChild<TextBox>(DataGridUtil.GetCell(myGrid.CurrentCell), "txtItem");
                            if (txt != null)
                            {
                                // The live text is copied before the prompt is built, so its third
                                // argument is the current quantity plus free quantity. For
                                // example, Qty "10" and Free "2" pass "12".
                                obj.Qty = txt.Text;
                            }
                            InputBox inb = new InputBox("Due quantity", obj.DueQty, (CommonUtil.ConvertToDecimal(obj.Qty) + CommonUtil.ConvertToDecimal(obj.Free)).ToString());
                            bool? showDialog = inb.ShowDialog();
                            bool inp1 = showDialog.Value;
                            if (inp1 == true)
                            {
                                obj.DueQty = inb.StrRtn;
                            }
                            // Only in mode 4 is an accepted due quantity saved straight away with
                            // SaveDueQty. In other modes it stays on the row object.
                            if (this.OperationMode == 4)
                            {
                                if (inp1 == true)
                                {
                                    SaveData sv = new SaveData(this.OperationMode);
                                    sv.SaveDueQty(obj, this.HeaderData);
                                }
                            }
                            inb = null;
                            return;
                        }
                    }
                }
                else if (e.Key == Key.Next && myGrid.CurrentColumn.GetValue(ExDataGridTextColumn.NameProperty).Equals("ProductName") && myGrid.Items.IndexOf(myGrid.CurrentItem) > 0 && this.OperationMode != 4 && this.RowMode != 4)
                {

                    // This is PageDown in an empty ProductName cell on any row after the first,
                    // outside mode 4. It opens a lookup whose search text is the previous row's
                    // product name cut to at most five characters. "Paracetamol" gives "Parac",
                    // while "Gel" is passed whole because of Math.Min.
                    TextBox txt = CommonUtil.FindChild<TextBox>(DataGridUtil.GetCell(myGrid.CurrentCell), "txtItem");
                    if (string.IsNullOrEmpty(txt.Text.Trim()))
                    {
                        TransactionData obj = myGrid.Items[CurrentRowIndex] as TransactionData;
                        TransactionData fObj = myGrid.Items[CurrentRowIndex - 1] as TransactionData;
                        string lovName = "";
                        // For these transaction types, the stock-only lookup name is chosen when
                        // the "showstockonlyproduct" setting is "1". Otherwise lovName stays empty
                        // for the generic call at the end.
                        if (TransactionId == 1|| TransactionId ==7 || TransactionId == 18 || TransactionId == 8 || TransactionId == 11)
                        {
                            if (GlobalVariables.GetConfiguration("showstockonlyproduct").Equals("1"))
                            {
                                if (TransactionId == 18)
                                    lovName = "Allstockonlyproduct";
                                else
                                    lovName = "stockonlyproduct";
                            }
                        }

                        // For TransactionId 26, each placeholder in the lookup query (<<Godown>>,
                        // <<StockValidate>>, <<MFRCODE>>) gets either a filter fragment or blank
                        // text, so every placeholder is always replaced.
                        if (TransactionId == 26)
                        {
                            lovName = "Godownproduct";
                            Dictionary<string, string> dlst = new Dictionary<string, string>();
                            //<<Godown>>'      <<StockValidate>>
                            if (GlobalVariables.GetConfiguration("GodownShowOtherProduct").Equals("1"))
                            {
                                // This fragment excludes batches held in the godown whose id
                                // equals the header's Code.
                                dlst.Add("<<Godown>>", " and Bat_GodownId<>'" + this.HeaderData.Code + "' ");
                            }
                            else
                            {
                                dlst.Add("<<Godown>>", "  ");
                            }
                            if (GlobalVariables.GetConfiguration("GodownShowStockProduct").Equals("1"))
                            {
                                dlst.Add("<<StockValidate>>", " and ((bat_qty+bat_fqty)-bat_dueqty)>0 ");
                            }
                            else
                            {
                                dlst.Add("<<StockValidate>>", "  ");
                            }
                            dlst.Add("<<MFRCODE>>", " ");

                            // When the lookup succeeds and the cell validates, focus moves to the
                            // next column. Either way the method returns, so the generic lookup at
                            // the end never runs for this type.
                            if (CallLov(fObj.ProductName.Substring(0, Math.Min(5, fObj.ProductName.Length)), dlst, lovName, ""))
                            {
                                if (ValidateCellValue(txt))
                                {
                                    MoveNextColumn(myGrid.CurrentColumn);
                                    return;
                                }
                            }
                            return;
                        }

                        else if (TransactionId == 24)
                        {
                            // After this alert the lookup still opens. It uses whatever Code the
                            // header has.
                            if (this.HeaderData.Code == 0)
                            {
                                AppMessages.DisplayAlertMessage("Please Select Profile...!");
                            }

                            lovName = "barCodeProduct";
                            Dictionary<string, string> profileFilter = new Dictionary<string, string>();
                            // The profile filter uses the header Code only when DrCode is zero.
                            // Otherwise <<ProfileID>> is replaced with an empty string.
                            if (this.HeaderData.DrCode == 0)
                            {
                                profileFilter.Add("<<ProfileID>>", this.HeaderData.Code.ToString());
                            }
                            else
                            {
                                profileFilter.Add("<<ProfileID>>", "");
                            }
                            if (CallLov(fObj.ProductName.Substring(0, Math.Min(5, fObj.ProductName.Length)), profileFilter, lovName, ""))
                            {
                                if (ValidateCellValue(txt))
                                {
                                    MoveNextColumn(myGrid.CurrentColumn);
                                    return;
                                }
                            }
                            return;

                        }
                        else if (TransactionId == 7 || TransactionId == 9 || TransactionId == 29 || TransactionId == 30)
                        {
                            // The godown-aware lookup is used only when SalesbasedOn is non-zero
                            // and MFRCode is positive. Otherwise control falls through to the
                            // generic lookup below, using the lovName chosen earlier.
                            if (this.HeaderData.SalesbasedOn != 0 && this.HeaderData.MFRCode > 0)
                            {
                                lovName = "Godownproduct";
                                Dictionary<string, string> dgod1 = new Dictionary<string, string>();

                                // Value 2 filters batches by godown id and value 1 filters
                                // products by manufacturer code, with the unused placeholder
                                // blanked in each case. Any other non-zero value opens the lookup
                                // with an empty replacement dictionary.
                                if (this.HeaderData.SalesbasedOn == 2)  //if sales based on 1= company,2=godown
                                {
                                    dgod1.Add("<<Godown>>", " and Bat_GodownId='" + this.HeaderData.MFRCode + "' ");
                                    // The positive-stock filter is added only when the type is 7
                                    // and the "showstockonlyproduct" setting is "1". Types 9, 29
                                    // and 30 always get a blank stock filter.
                                    if (GlobalVariables.GetConfiguration("showstockonlyproduct").Equals("1") && TransactionId == 7)
                                        dgod1.Add("<<StockValidate>>", " and ((bat_qty+bat_fqty)-bat_dueqty)>0 ");
                                    else
                                        dgod1.Add("<<StockValidate>>", " ");
                                    dgod1.Add("<<MFRCODE>>", " ");
                                }
                                else if (this.HeaderData.SalesbasedOn == 1)
                                {
                                    dgod1.Add("<<MFRCODE>>", " and prod_mfrcode='" + this.HeaderData.MFRCode + "' ");
                                    if (GlobalVariables.GetConfiguration("showstockonlyproduct").Equals("1") && TransactionId == 7)
                                        dgod1.Add("<<StockValidate>>", " and ((bat_qty+bat_fqty)-bat_dueqty)>0 ");
                                    else
                                        dgod1.Add("<<StockValidate>>", " ");
                                    dgod1.Add("<<Godown>>", " ");
                                }
                                if (CallLov(fObj.ProductName.Substring(0, Math.Min(5, fObj.ProductName.Length)), dgod1, lovName, ""))
                                {
                                    if (ValidateCellValue(txt))
                                    {
                                        MoveNextColumn(myGrid.CurrentColumn);
                                        return;
                                    }
                                }

                                return;
                            }
                        }
                        // Generic lookup with no placeholder replacements. If the lookup or the
                        // validation fails, the handler just ends and focus stays in the cell.
                        if (CallLov(fObj.ProductName.Substring(0, Math.Min(5, fObj.ProductName.Length)), null, lovName, ""))
                        {
                            if (ValidateCellValue(txt))
                            {
                                MoveNextColumn(myGrid.CurrentColumn);
                                return;
                            }
                        }

                    }
                }
                else
                {
                    // This is PageUp in an empty ProductName cell for the listed types. It opens
                    // the "Soldproduct" lookup with empty search text, filtered by the header Code
                    // as <<CUSTOMERCODE>>. Unlike PageDown it has no row-index check, so it also
                    // works on the first row.
                    if (e.Key == Key.Prior && myGrid.CurrentColumn.GetValue(ExDataGridTextColumn.NameProperty).Equals("ProductName") && this.OperationMode != 4 && this.RowMode != 4)
                    {


                        if (TransactionId == 1|| TransactionId == 7 || TransactionId == 18 || TransactionId == 13 || TransactionId == 8 || TransactionId == 9 || TransactionId == 29 || TransactionId == 30)
                        {
                            // The key is marked handled before the text box check, so PageUp never
                            // reaches the grid's own paging for these types, even when the cell
                            // has text.
                            e.Handled = true;
                            TextBox txt = CommonUtil.FindChild<TextBox>(DataGridUtil.GetCell(myGrid.CurrentCell), "txtItem");

                            if (string.IsNullOrEmpty(txt.Text.Trim()))
                            {
                                TransactionData obj = myGrid.Items[CurrentRowIndex] as TransactionData;
                                Dictionary<string, string> dlst = new Dictionary<string, string>();
                                dlst.Add("<<CUSTOMERCODE>>", this.HeaderData.Code.ToString());
                                if (CallLov("", dlst, "Soldproduct", ""))
                                {
                                    if (ValidateCellValue(txt))
                                    {
                                        MoveNextColumn(myGrid.CurrentColumn);
                                        return;
                                    }
                                }
                            }

                        }
                    }


                    // The remaining shortcuts are skipped in mode 6 as well as in mode 4 and row
                    // mode 4.
                    if (this.OperationMode != 4 && this.RowMode != 4 && this.OperationMode != 6)
                    {
                        // Space in an empty ProductName cell, on a row after the first, copies the
                        // previous row's product by its code.
                        if (e.Key == Key.Space && myGrid.CurrentColumn.GetValue(ExDataGridTextColumn.NameProperty).Equals("ProductName") && myGrid.Items.IndexOf(myGrid.CurrentItem) > 0)
                        {

                            TextBox txt = CommonUtil.FindChild<TextBox>(DataGridUtil.GetCell(myGrid.CurrentCell), "txtItem");
                            if (string.IsNullOrEmpty(txt.Text.Trim()))
                            {


                                TransactionData obj = myGrid.Items[CurrentRowIndex] as TransactionData;
                                TransactionData fObj = myGrid.Items[CurrentRowIndex - 1] as TransactionData;
                                SetProductValue(obj, fObj.ProductCode.ToString());
                                if (ValidateCellValue(txt))

                                {
                                    e.Handled = true;
                                    // When the copied product validates, focus advances as if
                                    // Return had been pressed. Setting RowOperationFinished to
                                    // false then collapses txtSearch and raises OnRowComplete.
                                    ValidateAndMoveNext(myGrid.CurrentColumn, Key.Return);

                                    RowOperationFinished = false;
                                }
                                else
                                {
                                    // When the copied product fails validation, the key is
                                    // swallowed and focus goes back to the text box so the value
                                    // can be corrected.
                                    e.Handled = true;
                                    txt.Focus();
                                }

                            }
                        }
                        else if (myGrid.CurrentColumn.GetValue(ExDataGridTextColumn.NameProperty).Equals("ProductName"))
                        {
                            // Only when the "BarcodeEnable" setting is "0" does typing a letter
                            // A–Z into a ProductName cell that already has text trigger validation
                            // and a move. ValidateAndMoveNext receives that letter key.
                            string bc = GlobalVariables.GetConfiguration("BarcodeEnable");
                            if (bc.Equals("0"))
                            {
                                if (e.Key >= Key.A && e.Key <= Key.Z)
                                {
                                    TextBox txt = CommonUtil.FindChild<TextBox>(DataGridUtil.GetCell(myGrid.CurrentCell), "txtItem");
                                    // An empty cell means nothing has been typed yet, so the
                                    // handler stops without validating.
                                    if (string.IsNullOrEmpty(txt.Text))
                                    {
                                        return;
                                    }
                                    ValidateAndMoveNext(myGrid.CurrentColumn, e.Key);
                                }
                            }
                        }

                    }

                }
            }


        }
    }
}
