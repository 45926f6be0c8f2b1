/*
 * Handles keyboard movement through the transaction grid and manages which cell is focused and
 * whether it is shown for display or for editing. MoveCursorPosition takes Up, Down, End, Left or
 * Right and moves CurrentRowIndex or the column. It uses the RowOperationFinished and
 * RowNavaigationActivated flags, and RowMode, to decide whether moving is allowed and whether
 * arriving on the last item starts an insert. SetIntialFocus and SetFocusEdit switch a cell into
 * the edit template and copy its displayed text into the txtItem TextBox, and the SetFocusToCell
 * overloads switch it back. DeleteItem saves a deletion, removes the row, recalculates totals and
 * returns the cursor to the last item in Insert mode.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

using System.Windows.Controls.Primitives;

using GarreDor.Common;
using System.Windows.Markup;
using Microsoft.Windows.Controls;
using DataGridCell = Microsoft.Windows.Controls.DataGridCell;
using RowModeType = GarreDor.Common.RowMode;

namespace TransactionsModel
{
    /// <summary>
    /// Interaction logic for ExtGrid.xaml
    /// </summary>
    public partial class ExtGrid : UserControl, INotifyPropertyChanged
    {
        #region Cell Movement

        /// <summary>
        /// Moves by one navigation key from the current row and column. Up, Down and End change
        /// CurrentRowIndex, while Left and Right change only the column within the same row. Every
        /// key that passes the early returns ends with EnableDisableEditRowButton.
        /// </summary>
        private void MoveCursorPosition(Key e)
        {
            // Ignores the key while a row operation is unfinished and navigation has not been
            // started, which is the state of a row still being entered.
            if (!RowOperationFinished && !RowNavaigationActivated) return;
            // On the last grid item, Down, End, Left and Right are refused unless the operation
            // mode is View or Reply. For example, with 5 items and CurrentRowIndex 4 in any other
            // mode, the method returns here.
            if (e == Key.Down || e == Key.End || e == Key.Left || e == Key.Right)
            {
                if (CurrentRowIndex == myGrid.Items.Count - 1)
                {
                    if (OperationMode != (int)OperationType.View && OperationMode != (int)OperationType.Reply)
                    {
                        return;
                    }
                }
            }
            // Up on the first row is ignored, so CurrentRowIndex never drops below zero.
            if (e == Key.Up && CurrentRowIndex == 0)
            {
                return;
            }

            // In editing modes (anything but View, Reply or Recent), the row operation is marked
            // unfinished while navigating, and read-only modes keep it finished. Together with
            // RowNavaigationActivated being set true, this lets the guard at the top pass on the
            // next key.
            if ((OperationMode != (int)OperationType.View) && (OperationMode != (int)OperationType.Reply) && OperationMode != (int)OperationType.Recent)
            {
                this.RowOperationFinished = false;
            }
            else
            {
                this.RowOperationFinished = true;
            }
            this.RowNavaigationActivated = true;
         
            // Row mode drops to View before any move, so the View checks in the branches below
            // hold unless an intervening call changes RowMode.
            RowMode = (int)RowModeType.View;

            HideToolTipMesssage();

            // The cell being left gets its column's normal style back through GetStyleName, which
            // replaces EditCellStyle if SetFocusEdit applied it.
            DataGridCell NewCurrentCell = DataGridUtil.GetCell(myGrid.CurrentCell);
            if (NewCurrentCell != null)
            {
                NewCurrentCell.Style = (Style)this.TryFindResource(GetStyleName(NewCurrentCell.Column));
                NewCurrentCell.OnApplyTemplate();
            }
            // Moves the items view's current pointer back and keeps CurrentRowIndex in step, then
            // focuses the same column on the new row.
            if (e == Key.Up && CurrentRowIndex > 0)
            {
                myGrid.Items.MoveCurrentToPrevious();
                CurrentRowIndex--;
             
                SetFocusToCell();

                // For Receiveables transactions, detailtoHeader runs on every row change.
                if (this.TransactionId == (int)TransactionType.Receiveables)
                {
                    detailtoHeader();
                }
                Showmargin();

                if (RowMode == (int)RowModeType.View)
                {
                    showtranspopup();
                }

                // Scrolls the new row into view at the ProductName column. Any exception from the
                // property lookup or the scroll is swallowed, so the move still completes.
                try
                {
                    myGrid.ScrollIntoView(myGrid.Items[CurrentRowIndex], myGrid.Columns[DataProperty.CurrentProperty("ProductName").ColumnPosition]);
                }
                catch
                {
                }

            }
            else
                if (e == Key.Down && CurrentRowIndex == myGrid.Items.Count - 2)
                {
                    // Down from the second-to-last item lands on the last one, so with 5 items
                    // index 3 becomes 4. Unlike the general Down branch, MoveCurrentToNext is not
                    // called. In editing modes, navigation is switched off and the row enters
                    // Insert mode.
                    if ((OperationMode != (int)OperationType.View) && (OperationMode != (int)OperationType.Reply) && OperationMode != (int)OperationType.Recent)
                    {
                        this.RowNavaigationActivated = false;
                    }
                    // RowOperationFinished is set true so that the next key still passes the guard
                    // even when navigation has been switched off.
                    this.RowOperationFinished = true;
                    CurrentRowIndex++;
                    if ((OperationMode != (int)OperationType.View) && (OperationMode != (int)OperationType.Reply) && OperationMode != (int)OperationType.Recent)
                    {
                        RowMode = (int)RowModeType.Insert;
                    }
                    if (this.TransactionId == (int)TransactionType.Receiveables)
                    {
                        detailtoHeader();
                    }
                    // Editing modes clear messages and tooltips and hand focus to the first
                    // editable cell of the row through SetIntialFocus. Read-only modes show the
                    // row like any other.
                    if ((OperationMode != (int)OperationType.View) && (OperationMode != (int)OperationType.Reply) && OperationMode != (int)OperationType.Recent)
                    {
                        HideMessage();
                        HideToolTipMesssage();
                       
                        this.SetIntialFocus();
                    }
                    else
                    {
                        if (this.TransactionId == (int)TransactionType.Receiveables)
                        {
                            detailtoHeader();
                        }
                        Showmargin();
                        SetFocusToCell();

                        if (RowMode == (int)RowModeType.View)
                        {
                            showtranspopup();
                        }
                    }
                    try
                    {
                        myGrid.ScrollIntoView(myGrid.Items[CurrentRowIndex], myGrid.Columns[DataProperty.CurrentProperty("ProductName").ColumnPosition]);
                    }
                    catch
                    {
                    }

                }
                else
                    if (e == Key.End)
                    {

                        // End jumps directly to the last item by setting CurrentRowIndex, with the
                        // same mode handling as the Down-to-last branch. Its read-only path does
                        // not call showtranspopup.
                        if ((OperationMode != (int)OperationType.View) && (OperationMode != (int)OperationType.Reply) && OperationMode != (int)OperationType.Recent)
                        {
                            this.RowNavaigationActivated = false;
                        }
                        this.RowOperationFinished = true;
                        CurrentRowIndex = myGrid.Items.Count - 1;
                        if ((OperationMode != (int)OperationType.View) && (OperationMode != (int)OperationType.Reply) && OperationMode != (int)OperationType.Recent)
                        {
                            RowMode = (int)RowModeType.Insert;
                        }
                        if (this.TransactionId == (int)TransactionType.Receiveables)
                        {
                            detailtoHeader();
                        }
                        if ((OperationMode != (int)OperationType.View) && (OperationMode != (int)OperationType.Reply) && OperationMode != (int)OperationType.Recent)
                        {
                            HideMessage();
                            HideToolTipMesssage();
                            
                            this.SetIntialFocus();
                        }
                        else
                        {
                            if (this.TransactionId == (int)TransactionType.Receiveables)
                            {
                                detailtoHeader();
                            }
                            Showmargin();
                            SetFocusToCell();
                        }
                        try
                        {
                            myGrid.ScrollIntoView(myGrid.Items[CurrentRowIndex], myGrid.Columns[DataProperty.CurrentProperty("ProductName").ColumnPosition]);
                        }
                        catch
                        {
                        }
                    }
                    else
                        if (e == Key.Down && CurrentRowIndex < (myGrid.Items.Count - 1))
                        {
                            // This branch is reached only when CurrentRowIndex is below Count-2,
                            // because the second-to-last case is handled above. On the last item
                            // in View or Reply mode, Down falls through every branch and only the
                            // button refresh runs.
                            myGrid.Items.MoveCurrentToNext();
                            CurrentRowIndex++;
                            SetFocusToCell();
                            if (this.TransactionId == (int)TransactionType.Receiveables)
                            {
                                detailtoHeader();
                            }

                            Showmargin();

                            if (RowMode == (int)RowModeType.View)
                            {
                                showtranspopup();
                            }
                        }
                        else if (e == Key.Left)
                        {
                            // Left applies only when the current column is not displayed first.
                            // GetPreviousCell receives CurrentColumnIndex - 1, and the returned
                            // cell is focused without restyling.
                            if (myGrid.CurrentColumn.DisplayIndex > 0)
                            {
                                DataGridCell LeftCell = DataGridUtil.GetPreviousCell(myGrid, CurrentRowIndex, CurrentColumnIndex - 1);
                                SetFocusToCell(LeftCell);
                                if (RowMode == (int)RowModeType.View)
                                {
                                    showtranspopup();
                                }
                            }
                        }
                        else if (e == Key.Right)
                        {

                            // Right applies only when the current column is not displayed last,
                            // and mirrors the Left branch with GetNextCell.
                            if (myGrid.CurrentColumn.DisplayIndex < myGrid.Columns.Count - 1)
                            {
                                DataGridCell RightCell = DataGridUtil.GetNextCell(myGrid, CurrentRowIndex, CurrentColumnIndex + 1);
                                SetFocusToCell(RightCell);

                                if (RowMode == (int)RowModeType.View)
                                {
                                    showtranspopup();
                                }
                            }
                        }
            EnableDisableEditRowButton();
        }
        #endregion

        /// <summary>
        /// Hides the row edit and delete buttons, marks the grid as loaded, and selects the first
        /// editable cell of the current row, searching from column 0 with GetNextEditCell. Any
        /// exception is swallowed and focus stays where it was.
        /// </summary>
        public void SetIntialFocus()
        {
            try
            {
                btnEditRow.Visibility = Visibility.Hidden;
                btnDeleteRow.Visibility = Visibility.Hidden;
                GridLoaded = true;

                DataGridCell FirstCell = Microsoft.Windows.Controls.DataGridHelper.GetNextEditCell(myGrid, CurrentRowIndex, 0, this.DataProperty);
                FirstCell.IsSelected = true;


                // Outside Add operations, a row in Modify mode opens read-only.
                bool Editable = true;
                if (OperationMode != (int)OperationType.Add && RowMode == (int)RowModeType.Modify)
                {
                    Editable = false;
                }
                // When the previously selected cell is in a different column from the first
                // editable cell, the full edit setup runs. Otherwise, including when nothing was
                // selected, focus only moves to the txtItem TextBox, or to a txtItem TextBlock if
                // no TextBox exists.
                if (CurrentSelectedCell != null && CurrentSelectedCell.Column.DisplayIndex != FirstCell.Column.DisplayIndex)
                {
                    SetFocusEdit(FirstCell, Editable);
                }
                else
                {
                    TextBox EditCell = CommonUtil.FindChild<TextBox>(FirstCell, "txtItem");
                    if (EditCell != null)
                    {
                        EditCell.Focus();
                    }
                    else
                    {
                        TextBlock TextCell = CommonUtil.FindChild<TextBlock>(FirstCell, "txtItem");
                        if (TextCell != null)
                        {
                            TextCell.Focus();
                        }
                    }
                }
                
            }
            catch (Exception)
            { 
                
            }
        }

        /// <summary>
        /// Re-enters editing on CurrentSelectedCell and does nothing if no cell is selected.
        /// </summary>
        public void SetFocusEdit()
        {
            if (CurrentSelectedCell != null)
            {
                SetFocusEdit(CurrentSelectedCell);
            }
        }

        private void SetFocusEdit(DataGridCell cell)
        {
            SetFocusEdit(cell, true);
        }
        /// <summary>
        /// Switches a cell from display to editing. It reads the shown text, applies EditCellStyle,
        /// sets IsEditing, and then copies the text into the txtItem TextBox that the edit template
        /// provides. Nothing happens while RowMode is View.
        /// </summary>
        private void SetFocusEdit(DataGridCell cell, bool Editable)
        {
            if (RowMode == (int)RowModeType.View)
            {
                return;
            }

            CurrentColumnKeypress = false;
            string ValueToEdit = "";
            // The column's Name attached property is the key used for DataProperty lookups.
            string ColumnName = cell.Column.GetValue(ExDataGridTextColumn.NameProperty).ToString();
            string ColumnType = DataProperty.CurrentProperty(ColumnName).ColumnType;

            // The text is captured before restyling so that it can be carried into the editing
            // TextBox. The first TextBlock is preferred, with a TextBox as the fallback.
            TextBlock txtValue = CommonUtil.FindChild<TextBlock>(cell, "");
            if (txtValue != null)
            {
                ValueToEdit = txtValue.Text;
            }
            else
            {
                TextBox txtToValue = CommonUtil.FindChild<TextBox>(cell, "");
                if (txtToValue != null)
                {                    
                    ValueToEdit = txtToValue.Text;
                }
            }
                
            cell.Style = (Style)FindResource("EditCellStyle");
            cell.IsEditing = true;
            
            // The template is applied immediately so that the FindChild call below can locate
            // txtItem in the same call.
            cell.OnApplyTemplate();
            cell.InvalidateArrange();
            cell.ApplyTemplate();

            TextBox EditCell = CommonUtil.FindChild<TextBox>(cell, "txtItem");
            if (EditCell != null)
            {
                EditCell.Text = ValueToEdit;
                // SelectAll runs only if the box is not already focused, which keeps an existing
                // caret or selection when editing is re-entered.
                if (!EditCell.IsFocused)
                {
                    EditCell.SelectAll();
                }
                EditCell.Focus();

                // For a read-only entry, the TextBox is locked and focus returns to the current
                // column's cell through SetFocusToCell, which also restores the display style.
                if (!Editable)
                {
                    EditCell.IsReadOnly = true;
                    SetFocusToCell();
                }
                // In Insert or New mode, a "lov" column whose value passes ValidateCell is skipped
                // automatically with MoveNextColumn.
                if (RowMode == (int)RowModeType.Insert || RowMode == (int)RowModeType.New)
                {

                    if (DataProperty.CurrentProperty(cell.Column.GetValue(ExDataGridTextColumn.NameProperty).ToString()).ColumnType.Equals("lov") && ValidateCell(cell.Column))
                    {
                        MoveNextColumn(cell.Column);
                    }
                }
            }
        }

        /// <summary>
        /// Focuses the current row at the grid's current column, falling back to
        /// CurrentSelectedCell's column. Nothing happens when both are null.
        /// </summary>
        public void SetFocusToCell()
        {

            if (myGrid.CurrentColumn != null)
            { 
                SetFocusToCell(myGrid.CurrentColumn.DisplayIndex);
            }
            else
            {
                if (CurrentSelectedCell != null)
                {
                    SetFocusToCell(CurrentSelectedCell.Column.DisplayIndex);
                }
            }
        }
        
        /// <summary>
        /// Takes the cell at CurrentRowIndex and ColIndex out of editing, then selects and focuses
        /// it. It restores the column's display style and gives keyboard focus to its TextBlock.
        /// Exceptions are logged with WriteErrorLog rather than thrown.
        /// </summary>
        public void SetFocusToCell(int ColIndex)
        {
            try
            {
                DataGridCell cell = DataGridUtil.GetCell(myGrid, CurrentRowIndex, ColIndex);
                if (cell != null)
                {
                    cell.IsEditing = false;
                    cell.IsSelected = true;
                    cell.IsEnabled = true;
                    cell.Focusable = true;
                    cell.Focus();
                    cell.Style = (Style)this.TryFindResource(GetStyleName(cell.Column));
                    cell.OnApplyTemplate();
                    TextBlock txtValue = CommonUtil.FindChild<TextBlock>(cell, "");
                    if (txtValue != null)
                    {
                        Keyboard.Focus(txtValue);
                    }
                }
            }
            catch (Exception Ex)
            {
                CommonUtil.WriteErrorLog(Ex);
            }

        }

        /// <summary>
        /// A lighter variant that only clears editing and focuses the given cell, with no restyling
        /// and no TextBlock focus. A null cell is ignored.
        /// </summary>
        public void SetFocusToCell(DataGridCell cell)
        {
            try
            {
                if (cell != null)
                {
                    cell.IsEditing = false;
                    cell.IsSelected = true;
                    cell.IsEnabled = true;
                    cell.Focusable = true;
                    
                    cell.Focus();
                }
            }
            catch (Exception Ex)
            {
                CommonUtil.WriteErrorLog(Ex);
            }

        }


        /// <summary>
        /// Blocks navigation and sets RowMode to Delete while SaveData runs. The row is removed
        /// from TranData at rowindex only when SaveData returns true, while totals and row numbers
        /// are recalculated in either case.
        /// </summary>
        public void DeleteItem(TransactionData DeleteItem, int rowindex)
        {
            SaveData Save=new SaveData(this.OperationMode);
            this.RowOperationFinished = false;
            this.RowNavaigationActivated = false;

            RowMode = (int)RowModeType.Delete;
            bool result=this.SaveData(DeleteItem);
            if (result)
            {
                TranData.RemoveAt(rowindex);
            }
            RowMode = (int)RowModeType.Insert;
            Save = new SaveData(this.RowMode);
            // Recomputes totals over HeaderData and TranData for this transaction type, with all
            // three flags false.
            Save.CalculateTotal(this.TransactionId, this.HeaderData, this.TranData, false, false, false);


            this.RefreshRowNumber();

            this.RowOperationFinished = true;
            
            // Afterward the cursor goes to the last grid item with navigation off and Insert mode,
            // and SetIntialFocus focuses its first editable cell.
            CurrentRowIndex = myGrid.Items.Count - 1;
            if (CurrentRowIndex == myGrid.Items.Count - 1)
            {
                this.RowNavaigationActivated = false;
                RowMode = (int)RowModeType.Insert;
                this.SetIntialFocus();
            }
            else
            {
                RowNavaigationActivated = true;
                this.RowMode = (int)RowModeType.View;
                // Goods received, goods issued, sales order and purchase order transactions focus
                // the AccountName column, and the others focus ProductName.
                if (this.TransactionId == (int)TransactionType.GoodsReceived || this.TransactionId == (int)TransactionType.GoodsIssued || this.TransactionId == (int)TransactionType.SalesOrder || this.TransactionId == (int)TransactionType.PurchaseOrder)
                {
                    this.SetFocusToCell(DataProperty.CurrentProperty("AccountName").ColumnPosition);
                }
                else
                {
                    this.SetFocusToCell(DataProperty.CurrentProperty("ProductName").ColumnPosition);
                }
            }
        }
       
    }
}
