#region Includes
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using Microsoft.Windows.Controls;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using GarreDor.Common;
using Calleria.Tools;
using KeyEventHandler = System.Windows.Input.KeyEventHandler;
#endregion

namespace TransactionsModel
{
    /// <summary>
    /// Interaction logic for ExtGrid.xaml
    /// </summary>
    public partial class ExtGrid : UserControl, INotifyPropertyChanged
    {
        #region Variables
        public static readonly DependencyProperty TranIdProperty =
                DependencyProperty.Register
                    ("TransactionId", typeof(int), typeof(ExtGrid), new PropertyMetadata(0));
        /// <summary>
        /// Use this when current transaction is editing
        /// </summary>
        public static readonly DependencyProperty ModeProperty =
                DependencyProperty.Register
                    ("OperationMode", typeof(Int32), typeof(ExtGrid), new PropertyMetadata(1));
        /// <summary>
        /// If screen is opened with row editing mode
        /// Set value as true
        /// </summary>
        public static readonly DependencyProperty AutoScreenProperty =
                DependencyProperty.Register
                    ("AutoScreen", typeof(Boolean), typeof(ExtGrid), new PropertyMetadata(false));

        public static readonly DependencyProperty TransDetailDataProperty =
                DependencyProperty.Register
                ("TransDetailData", typeof(ObservableCollection<TransactionData>), typeof(ExtGrid));
        /// <summary>
        /// User can move up and down to see
        /// previously filled rows
        /// Set false to close navigation
        /// </summary>
        public static readonly DependencyProperty RowNavigationProperty =
                DependencyProperty.Register
                ("AllowRowNavigation", typeof(Boolean), typeof(ExtGrid), new PropertyMetadata(true));

        /// <summary>
        /// ""Parameters"" :TransactionData Tempdt
        ///                 long Seqno
        ///                 int transid
        /// </summary>
        public Boolean AutoGradeSetting(TransactionData Tempdt, long Seqno, int transid)
        {
            GradeRateSetting pd = new GradeRateSetting(Tempdt, Seqno, transid, true);
            return pd.AutoSaveData();
        }


        #endregion
        /// <summary>
        /// ""Parameters"" :DataTable Dt,
        ///                 TransactionData tranData
        /// </summary>
        public Boolean MatrixDataload(DataTable Dt, TransactionData tranData)
        {
            // Walks the matrix table and turns every row whose Qty plus Free is positive into a
            // grid row. RecutCount counts those rows: the first one overwrites the grid item at
            // CurrentRowIndex and each later one is a new TransactionData(9) appended to TranData.
            // For example, with (Qty, Free) pairs (0,0), (2,0), (0,1), the first is skipped, the
            // second fills the current row and the third becomes a new row.
            var RecutCount = 0;
            Boolean returncond = true;
            var BlnsetLineText = false;
            TransactionData DetailsFilling;
            for (var j = 0; j < Dt.Rows.Count; j++)
            {
                var dr = Dt.Rows[j];
                // Rows whose combined Qty and Free is zero or negative are skipped before
                // RecutCount is raised. They take no grid row and do not count toward the true
                // return value.
                if ((CommonUtil.ConvertToDecimal(dr["Qty"].ToString())
                     + CommonUtil.ConvertToDecimal(dr["Free"].ToString())) <=
                    0)
                {
                    continue;
                }
                // RecutCount is raised before the product and tax checks. A row rejected by those
                // checks still counts, so it still leads to the trailing empty row and a true
                // result at the end.
                RecutCount = RecutCount + 1;
                if (RecutCount == 1)
                {
                    // The first accepted matrix row reuses the row the user was on instead of
                    // adding one. The item is cast with as, so an item that is not a
                    // TransactionData yields null here.
                    DetailsFilling = myGrid.Items[CurrentRowIndex] as TransactionData;

                }
                else
                {
                    // Second and later matrix rows are appended to TranData. This is why each
                    // failure branch below removes the row only when RecutCount is not 1.
                    DetailsFilling = new TransactionData(9);
                    TranData.Add(DetailsFilling);
                }
                returncond = true;
                DetailsFilling.ProductCode = tranData.ProductCode;
                // The matrix caption goes on a second line under the base product name, so each
                // variant row is told apart in the grid.
                DetailsFilling.ProductName = tranData.ProductName + "\n" + dr["MatrixCaption"].ToString();
                // When the product lookup fails, an appended row is taken back out of TranData.
                // The reused first row stays in place with only its code and name changed.
                if (!SetProductValue(DetailsFilling, DetailsFilling.ProductCode.ToString()))
                {
                    if (RecutCount != 1) TranData.Remove(DetailsFilling);
                    continue;

                }
                DetailsFilling.ProductName = DetailsFilling.ProductName;
                DetailsFilling.Batch = dr["MatrixCaption"].ToString();
                DetailsFilling.Qty = dr["Qty"].ToString();
                DetailsFilling.Free = dr["Free"].ToString();
                DetailsFilling.SRate = (CommonUtil.ConvertToDecimal(dr["SRate"].ToString()));
                DetailsFilling.Rate = (CommonUtil.ConvertToDecimal(dr["PRate"].ToString()));
                DetailsFilling.MRPRate = CommonUtil.ConvertToDecimal(dr["MRPRate"].ToString());
                // Batchid goes through Int32.Parse, unlike the amount fields, which use
                // CommonUtil.ConvertToDecimal. A non-numeric batch id throws out of this method
                // instead of being converted.
                DetailsFilling.BatchCode = Int32.Parse(dr["Batchid"].ToString());
                DetailsFilling.Matrixcode = dr["MatrixCode"].ToString();
                DetailsFilling.Discount = CommonUtil.ConvertToDecimal(dr["DisPer"].ToString());
                // With the configuration value "1", tax is looked up through SetTaxHSNCode, and
                // SetCstTax is also applied when the header is marked as a CST customer. A failure
                // in either drops the row the same way a failed product lookup does.
                if (GlobalVariables.GetConfiguration("TaxTakenBasedOnHSNCode").Equals("1"))
                {
                    if (!SetTaxHSNCode(DetailsFilling))
                    {
                           if (RecutCount != 1) TranData.Remove(DetailsFilling);
                           continue;
                    }
                    if (HeaderData.IsCstCustomer)
                    {
                        if (!SetCstTax(DetailsFilling))
                        {
                            if (RecutCount != 1) TranData.Remove(DetailsFilling);
                            continue;
                        }
                    }
                }
                if (returncond)
                {
                    // Set SerialNo to Datalist
                    if (RecutCount != 1)
                    {
                        // Appended rows are numbered one past the current highest Sno and
                        // RowSerial in TransDetailData; for example, a highest Sno of 5 gives 6.
                        // The reused first row keeps its existing numbers.
                        DetailsFilling.Sno = TransDetailData.Max(m => m.Sno) + 1;
                        DetailsFilling.RowSerial = TransDetailData.Max(m => m.RowSerial) + 1;
                    }
                    var saveData = new SaveData(1);
                    // Each row is saved as soon as it is filled. A failed save removes it from
                    // TransDetailData, but totals are recalculated over TranData after every row
                    // either way.
                    var result = saveData.SaveCurrentRow(TransactionId, HeaderData, DetailsFilling);
                    if (result == false)
                    {
                        TransDetailData.Remove(DetailsFilling);
                    }
                    saveData.CalculateTotal(TransactionId, HeaderData, TranData);

                    // CurrentRowIndex moves one step for each row that reaches the save. After
                    // three saved rows it sits three rows past where the method started.
                    CurrentRowIndex = CurrentRowIndex + 1;
                }
            }


            TransactionData temp;
            if (RecutCount != 0)
            {

                BlnsetLineText = true;
                // Once at least one matrix row was counted, a blank TransactionData(9) numbered
                // after the current maximum is appended, giving the user a fresh row to continue
                // entry on.
                temp = new TransactionData(9);
                {
                    temp.Sno = TransDetailData.Max(m => m.Sno) + 1;
                    temp.RowSerial = TransDetailData.Max(m => m.RowSerial) + 1;
                }

                TranData.Add(temp);

                RowSerialNo = TransDetailData.Max(m => m.RowSerial) + 1;
                RowMode = 1;
                // The cell that had focus is taken from the grid, falling back to
                // CurrentSelectedCell. It is deselected and given back its column style from
                // GetStyleName before SetIntialFocus moves focus.
                var objCell = DataGridUtil.GetCell(myGrid.CurrentCell);
                if (objCell == null)
                {
                    if (CurrentSelectedCell != null)
                    {
                        objCell = CurrentSelectedCell;
                    }
                }
                if (objCell != null)
                {
                    objCell.IsSelected = false;
                    objCell.Style = (Style)TryFindResource(GetStyleName(objCell.Column));
                    objCell.OnApplyTemplate();
                }
                // Navigation is switched off and the row operation is marked finished before focus
                // is reset. These flags are set in the reverse way by RowSelect when a search
                // result is shown.
                RowNavaigationActivated = false;
                RowOperationFinished = true;

                RowMode = 1;
                SetIntialFocus();

            }
            else
            {
                BlnsetLineText = false;
            }
            // The result is true only when at least one matrix row passed the quantity filter, and
            // false when every row had zero or negative Qty plus Free.
            return BlnsetLineText;
        }

        #region ExtGrid_Datasources
        /// <summary>
        /// Builds the source for the column combo used by the search bar: one row per visible grid
        /// column, in on-screen order. Each row holds the caption, the column name, a coarse type
        /// and the display index. CboColumns_SelectionChanged reads the type to choose exact or
        /// prefix matching, and Btnfind_Click uses the selected column name as a property name.
        /// </summary>
        private void LoadData()
        {
            ColumnsName = new DataTable();
            ColumnsName.Columns.Clear();
            ColumnsName.Columns.Add("ColumnCaption", typeof(string));
            ColumnsName.Columns.Add("ColumnName", typeof(string));
            ColumnsName.Columns.Add("ColumnType", typeof(string));
            ColumnsName.Columns.Add("Columnindex", typeof(int)); ;
            // Columns are ordered by DisplayIndex so the combo lists them in the order shown on
            // screen. Hidden columns are still looked up in DataProperty but add no row.
            foreach (Microsoft.Windows.Controls.DataGridColumn column in myGrid.Columns.OrderBy(x => x.DisplayIndex).AsEnumerable())
            {

                string colName = column.GetValue(ExDataGridTextColumn.NameProperty).ToString();
                var coltype = DataProperty.CurrentProperty(colName).ColumnType;
                string colcaption = DataProperty.CurrentProperty(colName).ColumnCaption;
                if (column.Visibility == Visibility.Visible)
                {
                    var dr = ColumnsName.NewRow();
                    dr["ColumnCaption"] = colcaption;
                    dr["ColumnName"] = colName;
                    // The comparison is exact and case-sensitive, so only these six spellings map
                    // to "String". Every other column type is recorded as "int", which makes the
                    // search on it exact-match only.
                    if (coltype == "text" || coltype == "lov" || coltype == "monthyear" || coltype == "label" || coltype == "LOVIWITHEXT" || coltype == "lovwithtext")
                    {
                        dr["ColumnType"] = "String";
                    }
                    else
                    {
                        dr["ColumnType"] = "int";
                    }

                    dr["Columnindex"] = column.DisplayIndex;
                    ColumnsName.Rows.Add(dr);
                }
            }
            CboColumns.ItemsSource = ColumnsName.DefaultView;
            CboColumns.DisplayMemberPath = "ColumnCaption";
            CboColumns.SelectedValuePath = "ColumnName";
            // Setting SelectedIndex to 0 raises CboColumns_SelectionChanged, which sets the match
            // checkbox for the first column.
            CboColumns.SelectedIndex = 0;
        }


        private void txtsearchvalue_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {

        }

        /// <summary>
        /// Enter only moves focus to the Find button. The search itself runs when that button is
        /// clicked.
        /// </summary>
        private void txtsearchvalue_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                Btnfind.Focus();
            }
        }
        private void ChkMatch_Checked(object sender, RoutedEventArgs e)
        {

        }

        private void ChkMatch_Unchecked(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// FindRowNumber indexes the result list and findRno drives the "Search Result n/N" label,
        /// so both move together. For example, going back from the second of five results gives
        /// FindRowNumber 0, selects result[0] and shows "Search Result 1/5".
        /// </summary>
        private void btnprevis_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

            FindRowNumber -= 1;
            findRno -= 1;
            if (FindRowNumber >= 0)
            {


                var index = TranData.IndexOf(result[FindRowNumber]);
                RowSelect(index, result[FindRowNumber]);
            }
        }

        /// <summary>
        /// Advances through the same result list. The bound check uses FindTotalRowCount, which
        /// Btnfind_Click sets to result.Count.
        /// </summary>
        private void btnNext_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            FindRowNumber += 1;
            findRno += 1;
            if (FindRowNumber < FindTotalRowCount)
            {

                var index = TranData.IndexOf(result[FindRowNumber]);
                RowSelect(index, result[FindRowNumber]);
            }


        }
        /// <summary>
        /// Reads the property named by columnName through reflection and compares its ToString text
        /// for an exact, case-sensitive match. The Where is deferred, so an unknown property name
        /// or a null property value throws only when the caller enumerates the result.
        /// </summary>
        public static IEnumerable<TransactionData> WhereQueryEquals(IEnumerable<TransactionData> source, string columnName,
            String propertyValue)
        {
            return source.Where(m => m.GetType().GetProperty(columnName).GetValue(m, null).ToString().Equals(propertyValue));

        }
        /// <summary>
        /// Prefix match on the property's text using the default culture-sensitive, case-sensitive
        /// StartsWith. Because Btnfind_Click upper-cases the input, typing "abc" matches a stored
        /// "ABC123" but not "abc123".
        /// </summary>
        public static IEnumerable<TransactionData> WhereQuery(IEnumerable<TransactionData> source, string columnName,
            String propertyValue)
        {
            return source.Where(m => m.GetType().GetProperty(columnName).GetValue(m, null).ToString().StartsWith(propertyValue));

        }

        /// <summary>
        /// Runs a search over TranData on the column chosen in CboColumns and stores the hits in
        /// result for the previous and next buttons. Empty input returns at once and leaves the
        /// earlier label and result untouched. Exceptions, such as those thrown for an unknown
        /// property, are swallowed, so a failed search just shows nothing new.
        /// </summary>
        private void Btnfind_Click(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrEmpty(txtsearchvalue.Text))
            {
                return;
            }
            try
            {
                int index = 0;

                FindRowNumber = 0;
                findRno = 0;
                LabError.Content = "";
                // Prefix search is used only while ChkMatch is unchecked.
                // CboColumns_SelectionChanged forces it checked for non-String columns, so those
                // columns always get exact matching.
                if (ChkMatch.IsChecked == false)
                {
                    result = WhereQuery(TranData, CboColumns.SelectedValue.ToString(), txtsearchvalue.Text.ToUpper()).ToList();

                }
                else
                {
                    result = WhereQueryEquals(TranData, CboColumns.SelectedValue.ToString(), txtsearchvalue.Text.ToUpper()).ToList();

                }
                if (result.Count == 0)
                {
                    LabError.Content = "Not Data Found..!";
                    LabError.Foreground = Brushes.Red;
                    return;
                }
                LabError.Content = "Search Result 1/" + result.Count.ToString();
                LabError.Foreground = Brushes.Green;
                FindTotalRowCount = result.Count;
                // The previous and next buttons are shown only for more than one hit. RowSelect
                // then hides whichever one points past an end.
                if (result.Count > 1)
                {
                    btnprevis.Visibility = Visibility.Visible;
                    btnNext.Visibility = Visibility.Visible;
                }
                else
                {
                    btnprevis.Visibility = Visibility.Hidden;
                    btnNext.Visibility = Visibility.Hidden;
                }
                // The hit's position in TranData is passed to RowSelect as the grid row index.
                index = TranData.IndexOf(result[0]);
                RowSelect(index, result[0]);


            }
            catch
            {

            }
        }
        /// <summary>
        /// Moves the grid to a search hit and puts the edit cell on the searched column. It
        /// switches row navigation on with RowMode 4, restores the style of the old current cell,
        /// then focuses and scrolls to the new one. The label and the button visibility are
        /// refreshed from findRno and FindTotalRowCount. An empty TranData only shows "Data Not
        /// Found...!".
        /// </summary>
        private void RowSelect(int index, TransactionData Cur)
        {
            try
            {

                if (TranData.Count > 0)
                {
                    // Operation modes 4, 6 and 7 mark the row operation as finished; every other
                    // mode leaves it open.
                    if (OperationMode != 4 && OperationMode != 6 && OperationMode != 7)
                    {
                        RowOperationFinished = false;
                    }
                    else
                    {
                        RowOperationFinished = true;
                    }
                    LabError.Content = "Search Result " + (findRno + 1).ToString() + "/" + result.Count.ToString();

                    RowNavaigationActivated = true;
                    RowMode = 4;
                    HideToolTipMesssage();
                    var cellObj = DataGridUtil.GetCell(myGrid.CurrentCell);
                    if (cellObj != null)
                    {
                        cellObj.Style = (Style)TryFindResource(GetStyleName(cellObj.Column));
                        cellObj.OnApplyTemplate();
                    }
                    myGrid.Focus();
                    myGrid.Items.MoveCurrentTo(Cur);
                    CurrentRowIndex = index;
                    if (TransactionId == 19)
                    {
                        detailtoHeader();
                    }
                    try
                    {
                        // The target cell is found from the searched column's ColumnPosition.
                        // Failures in this focusing step are caught here, so the buttons and label
                        // below still update.
                        var Cell_EDIT = DataGridUtil.GetCell(myGrid, CurrentRowIndex, DataProperty.CurrentProperty(CboColumns.SelectedValue.ToString()).ColumnPosition);
                        if (Cell_EDIT != null)
                        {
                            CurrentColumnIndex = Cell_EDIT.Column.DisplayIndex;
                            CurrentSelectedCell = Cell_EDIT;
                            // The cell's own row index wins over the one taken from TranData,
                            // keeping CurrentRowIndex in step with the row actually focused.
                            if (CurrentRowIndex != DataGridUtil.GetRowIndex(Cell_EDIT))
                            {
                                CurrentRowIndex = DataGridUtil.GetRowIndex(Cell_EDIT);
                            }
                            
                            SetFocusEdit(Cell_EDIT);
                        }
                        SetFocusToCell();
                        myGrid.ScrollIntoView(myGrid.Items[CurrentRowIndex], myGrid.Columns[DataProperty.CurrentProperty(CboColumns.SelectedValue.ToString()).ColumnPosition]);
                    }
                    catch
                    {

                    }

                    EnableDisableEditRowButton();
                    // Next is hidden on the last hit and Previous on the first. For example, with
                    // three hits and findRno 2, the sum 2 + 1 equals 3, so Next hides and Previous
                    // shows.
                    if (findRno + 1 == FindTotalRowCount)
                    {
                        btnNext.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        btnNext.Visibility = Visibility.Visible;
                    }
                    if (findRno == 0)
                    {
                        btnprevis.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        btnprevis.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    LabError.Content = "Data Not Found...!";
                    LabError.Foreground = Brushes.Red;
                }
            }
            catch
            {

            }
        }
        /// <summary>
        /// Resets the search bar whenever the column changes: it clears the text and label, hides
        /// navigation, and forces exact matching. Only columns that LoadData typed as "String"
        /// re-enable the checkbox and start with prefix matching. A null selection throws on the
        /// cast row and is swallowed by the catch.
        /// </summary>
        private void CboColumns_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                DataRowView rowselected = (System.Data.DataRowView)CboColumns.SelectedItem;

                ChkMatch.IsEnabled = false;
                ChkMatch.IsChecked = true;
                btnprevis.Visibility = Visibility.Hidden;
                btnNext.Visibility = Visibility.Hidden;
                LabError.Content = "";
                txtsearchvalue.Text = "";
                if (rowselected["ColumnType"].ToString() == "String")
                {
                    ChkMatch.IsEnabled = true;
                    ChkMatch.IsChecked = false;
                }
            }
            catch
            {

            }

        }

        #endregion

    }
    internal static class searchByEnter
    {
        /// <summary>
        /// Reads the active query text stored for lovId, fills its placeholders from the search
        /// value and configuration, runs it and returns the rows. Each query uses its own
        /// connection that is opened and closed around it. When no active query exists, an empty
        /// table with no columns is returned.
        /// </summary>
        public static DataTable getValue(string searchValue, string lovId)
        {
            DataTable retLOVStr = new DataTable();
            SqlConnection VConn = new SqlConnection(GlobalVariables.SqlConnectionString);
            VConn.Open();
            SqlCommand cmd = new SqlCommand(
            "select hlsh_query from Hierarchal_LOV_Setting_Head with(nolock) where hlsh_status=1 and hlsh_lovid=@lovId", VConn);
            // A null lovId is sent as DBNull. Comparing with = against NULL matches no row in SQL,
            // so ExecuteScalar returns null and the empty table is returned.
            cmd.Parameters.AddWithValue("@lovId", (object)lovId ?? DBNull.Value);
            var obj = cmd.ExecuteScalar();
            cmd.Dispose();
            VConn.Close();
            VConn.Dispose();
            if (obj != null)
            {
                // Single quotes in the search value are doubled before it is pasted into the query
                // text, and a null value becomes empty. For example, O'Neil is inserted as
                // O''Neil.
                obj = obj.ToString().Replace("<<SEARCHVALUE>>", (searchValue ?? string.Empty).Replace("'", "''"));
                // Only the exact value "FIFO" selects MIN. Any other BatchOrder setting, including
                // an empty one, selects MAX.
                if (GlobalVariables.GetConfiguration("BatchOrder").Equals("FIFO"))
                {
                    obj = obj.ToString().Replace("<<MINMAX>>", "MIN");
                }
                else
                {
                    obj = obj.ToString().Replace("<<MINMAX>>", "MAX");
                }
                // The value "1" inserts "=0" and any other value inserts "0" in place of the
                // quantity placeholder.
                if (GlobalVariables.GetConfiguration("AllowNegativeStock").Equals("1"))
                {
                    obj = obj.ToString().Replace("<<QTYCONDITION>>", "=0");
                }
                else
                {
                    obj = obj.ToString().Replace("<<QTYCONDITION>>", "0");
                }
                // In multi-company mode with a non-empty code list, that list replaces the company
                // placeholder. Otherwise the single companyCode is used.
                if (GlobalVariables.BlnmultiCompany && !string.IsNullOrEmpty(GlobalVariables.MulticompanyCodes))
                {
                    obj = obj.ToString().Replace("<<COMPANYID>>", GlobalVariables.MulticompanyCodes.ToString());
                }
                else
                {
                    obj = obj.ToString().Replace("<<COMPANYID>>", GlobalVariables.companyCode.ToString());
                }
                VConn = new SqlConnection(GlobalVariables.SqlConnectionString);
                VConn.Open();
                cmd = new SqlCommand("select hlsd_fieldname,hlsd_fielddatatype from Hierarchal_LOV_Setting_Detail with(nolock) where hlsd_status=1 order by hlsd_order ", VConn);
                DataTable dtcolumn = new DataTable();
                dtcolumn.Load(cmd.ExecuteReader());
                cmd.Dispose();
                VConn.Close();
                VConn.Dispose();
                VConn = new SqlConnection(GlobalVariables.SqlConnectionString);
                VConn.Open();
                // The fully substituted text is executed as a command, and its reader fills the
                // table that is returned. Database errors propagate to the caller.
                cmd = new SqlCommand(obj.ToString(), VConn);
                retLOVStr.Load(cmd.ExecuteReader());
                cmd.Dispose();
                VConn.Close();
                VConn.Dispose();
            }
            return retLOVStr;
        }
          
        
       

    }
    public class FilteringDataGrid : System.Windows.Controls.DataGrid
    {
        bool LovOpened = false;
        string CurrentItemDataType = "varchar";
        string mode = "add";
        public FilteringDataGrid()
        { }
        protected override void OnAutoGeneratedColumns(EventArgs e)
        {
            base.OnAutoGeneratedColumns(e);
            if (mode.Equals("add"))
            {
                var count = Columns.Count;
            }
        }
    }
}
