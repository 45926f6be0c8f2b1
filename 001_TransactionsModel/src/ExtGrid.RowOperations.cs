/*
 * Handles the F5 edit and F8 delete keys for the current row of the transaction grid. It also
 * picks a default stock batch for a product or for a bulk item. DoEditDelete checks bill mode,
 * configuration flags, offline state and a JSON verdict from SaveData validation. It then either
 * puts the grid into edit mode on the current cell, or deletes rows through SaveData, recalculates
 * totals and moves focus. RowNavaigationActivated, RowOperationFinished and RowMode are shared
 * state: a key is acted on only while navigation is active or the last row operation has finished,
 * and an edit or delete clears the first two when it starts. NegativeStock and BulkItemBatchGet
 * both build a batch query from a stored LOV template and take its first row, which is the batch
 * with the largest combined quantity.
 */
namespace TransactionsModel
{
    using Microsoft.Windows.Controls;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using GarreDor.Common;

    public partial class ExtGrid : UserControl, INotifyPropertyChanged
    {
        #region Row Operations

        /// <summary>
        /// Runs the edit branch for F5 and the delete branch for F8; any other key only reaches
        /// EnableDisableEditRowButton. blnValid carries the verdict, blnChecked marks that an
        /// earlier rule already decided it so later rules are skipped, and deleteMessage holds the
        /// text put in front of the refusal alert.
        /// </summary>
        private void DoEditDelete(Key key)
        {
            bool blnValid = false;

            // Set after the grouped delete of an "Auto" row, so the "Delete not Allowed" alert is
            // not shown for that case whatever the user answered.
            bool IsDeletereturn = false;

            bool blnChecked = false;

            string message = "";
            string deleteMessage = "";
            try
            {
                // Keys are ignored while another row operation is still in progress, since both
                // flags are cleared when an edit or delete starts.
                if (RowNavaigationActivated || RowOperationFinished)
                {
                    SaveData Obj = new SaveData(OperationMode);
                    // CurrentRowIndex must index the grid's items; an out-of-range index throws
                    // and ends in the error log at the outer catch.
                    TransactionData CurrentRow = myGrid.Items[CurrentRowIndex] as TransactionData;
                    #region Edit Operation
                    // The shortcut only works while the Edit button is shown, so hiding the button
                    // also disables F5.
                    if (key == Key.F5 && btnEditRow.Visibility == Visibility.Visible)
                    {
                        // Id 18 passes BillInformation to the bill mode check as well; when
                        // ChkBillMode returns true the screen is reset and the row is left alone.
                        if (TransactionId == 18)
                        {
                            if (Obj.ChkBillMode(HeaderData.Seqno, TransactionId, BillInformation))
                            {
                                OnResetScreen();
                                return;
                            }
                        }
                        else
                        {
                            if (Obj.ChkBillMode(HeaderData.Seqno, TransactionId))
                            {
                                OnResetScreen();
                                return;
                            }
                        }

                        // For ids 1, 7, 8 and 9 with BatchwiseSerial set to "1", the batch serial
                        // column is editable only for rows whose product is serial.
                        if (TransactionId == 1 || TransactionId == 7 || TransactionId == 8 || TransactionId == 9)
                        {

                            if (GlobalVariables.GetConfiguration("BatchwiseSerial").Equals("1"))
                            {
                                if (CurrentRow.SerialProduct)
                                {
                                    myGrid.Columns[DataProperty.CurrentProperty("BatchSerial").ColumnPosition].IsReadOnly = false;
                                }
                                else
                                {
                                    myGrid.Columns[DataProperty.CurrentProperty("BatchSerial").ColumnPosition].IsReadOnly = true;
                                }
                            }
                        }
                        // The two settings are applied in order: AllowRateChange sets the rate
                        // column first, and when SALItemWiseRateEdit is "1" the row's own
                        // AllowRateEdit overrides it. Example: AllowRateChange "0" with
                        // AllowRateEdit true leaves the rate editable.
                        if (TransactionId == 1 || TransactionId == 7 || TransactionId == 18)
                        {
                            if (GlobalVariables.GetConfiguration("AllowRateChange").Equals("0"))
                            {
                                myGrid.Columns[DataProperty.CurrentProperty("Rate").ColumnPosition].IsReadOnly = true;
                            }
                            else
                            {
                                myGrid.Columns[DataProperty.CurrentProperty("Rate").ColumnPosition].IsReadOnly = false;
                            }
                            if (GlobalVariables.GetConfiguration("SALItemWiseRateEdit").Equals("1"))
                            {
                                if (CurrentRow.AllowRateEdit)
                                {
                                    myGrid.Columns[DataProperty.CurrentProperty("Rate").ColumnPosition].IsReadOnly = false;
                                }
                                else
                                {
                                    myGrid.Columns[DataProperty.CurrentProperty("Rate").ColumnPosition].IsReadOnly = true;
                                }
                            }
                        }
                        if (TransactionId == 7 || TransactionId == 2)
                        {

                            myGrid.Columns[DataProperty.CurrentProperty("IncreaseRatePerc").ColumnPosition].IsReadOnly = true;


                        }
                        // With an offline header the listed ids may edit with no further checks,
                        // since blnChecked skips every rule below until the DC item test.
                        if (HeaderData.Offline == "Y")
                        {
                            if (TransactionId == 2 || TransactionId == 12 || TransactionId == 26 || TransactionId == 9 || TransactionId == 29 || TransactionId == 30)
                            {
                                blnValid = true;
                                blnChecked = true;
                            }
                        }
                        // Rows with Reason "Auto" cannot be edited for ids 1, 7 and 18; the alert
                        // then reads "Offers applied to split batch, Edit not Allowed".
                        if (!blnChecked && CurrentRow.Reason == "Auto")
                        {
                            if (TransactionId == 1 || TransactionId == 7 || TransactionId == 18)
                            {
                                deleteMessage = "Offers applied to split batch";
                                blnValid = false;
                                blnChecked = true;
                            }
                        }
                        // Ids 25, 27 and 32 skip validation and are always editable here.
                        if (!blnChecked && (TransactionId == 25 || TransactionId == 27 || TransactionId == 32))
                        {
                            blnValid = true;
                        }
                        else if (!blnChecked && (TransactionId == 16 || TransactionId == 15))
                        {
                            // For ids 15 and 16 both the account adjust status check and the
                            // credit note row revert must succeed; a failure returns at once, so
                            // no alert is shown and EnableDisableEditRowButton is not called.
                            // After both pass, a row with Editable 0 is refused.
                            SaveAccountsData obj1 = new SaveAccountsData(TransactionId);
                            if (!obj1.CheckAccountAdjustStatus(HeaderData, TransactionId))
                            {
                                blnValid = false;
                                return;
                            }
                            SaveData obj2 = new SaveData(OperationMode);
                            if (!obj2.RevertCreditNoteRowDetail(TransactionId, HeaderData, CurrentRow))
                            {
                                blnValid = false;
                                return;
                            }
                            else if (CurrentRow.Editable == 0)
                            {
                                blnValid = false;
                            }
                            else
                            {
                                blnValid = true;
                            }
                        }
                        else if (!blnChecked)
                        {
                            // ValidateEditRow returns JSON with "Message" and "result" keys; only
                            // a result of "Success" allows the edit. A null parse keeps blnValid
                            // false with an empty message, and a missing key throws and is logged
                            // by the outer catch.
                            message = Obj.ValidateEditRow(TransactionId, CurrentRow);


                            Dictionary<string, object> jsonResult1 = JsonConvert.DeserializeObject<Dictionary<string, object>>(message.ToString());
                            if (jsonResult1 != null)
                            {
                                deleteMessage = jsonResult1["Message"].ToString();
                                blnValid = (jsonResult1["result"].ToString().Equals("Success") ? true : false);
                            }



                            // For these ids a failed validation becomes a partial edit: the row is
                            // marked IsReadOnly, the editable column headers are restyled and the
                            // user is told only some columns can change.
                            if (TransactionId == 2 || TransactionId == 23 || TransactionId == 12 || TransactionId == 9 || TransactionId == 29 || TransactionId == 30)
                            {
                                if (!blnValid)
                                {
                                    ChangeEditableColumnHeaderStyle(true);
                                    AppMessages.DisplayAlertMessage(null, deleteMessage + ", So can edit few column values only");
                                    blnValid = true;
                                    CurrentRow.IsReadOnly = true;
                                }
                            }
                        }
                        // For ids 2 and 7 a DC item always opens in partial edit, even after a
                        // refused validation, because blnValid is forced true here.
                        if (TransactionId == 2 || TransactionId == 7)
                        {

                            if (CurrentRow.IsDcItem == 1)
                            {
                                ChangeEditableColumnHeaderStyle(true);
                                AppMessages.DisplayAlertMessage(null, "Dc Product, So can edit few column values only");
                                blnValid = true;
                                CurrentRow.IsReadOnly = true;
                            }
                        }
                        if (blnValid)
                        {
                            // A copy of the row as it was before any change is kept in
                            // CurrentRowBackup.
                            CurrentRowBackup = new TransactionData();
                            DataClass.CopyData(CurrentRow, CurrentRowBackup);
                            // When the grid has no current column, the column of the last
                            // remembered selected cell is used; if both are missing, reading
                            // DisplayIndex below throws and the exception is logged.
                            if (myGrid.CurrentColumn == null && CurrentSelectedCell != null)
                            {
                                myGrid.CurrentColumn = CurrentSelectedCell.Column;
                            }
                            // Edit mode starts only on an editable column; otherwise focus returns
                            // to the initial position and the row flags stay unchanged.
                            if (DataProperty.CheckColumnIsEditable(myGrid.CurrentColumn.DisplayIndex, myGrid))
                            {
                                RowOperationFinished = false;
                                RowNavaigationActivated = false;
                                RowMode = (int)RowCurrentMode.Edit;
                                // A failure while copying the row's tax type to the header is
                                // ignored so the edit still starts.
                                try
                                {
                                    HeaderData.TaxType = CurrentRow.Taxtype;
                                }
                                catch
                                {
                                }
                                // Records the row's batch code and serial before editing and
                                // clears BlnBatchChanged for this edit.
                                BlnBatchChanged = false;
                                oldBatchCode = CurrentRow.BatchCode;
                                oldBatchSerial = CurrentRow.BatchSerial;
                                // Prefers the UI cell for the grid's current cell and falls back
                                // to CurrentSelectedCell; the row's DiscountAmount is zeroed only
                                // when a cell is found to focus.
                                Microsoft.Windows.Controls.DataGridCell uiCellSelected = DataGridUtil.GetCell(myGrid.CurrentCell);

                                if (uiCellSelected == null && CurrentSelectedCell != null)
                                {
                                    uiCellSelected = CurrentSelectedCell;
                                }
                                if (uiCellSelected != null)
                                {
                                    CurrentRow.DiscountAmount = 0;
                                    uiCellSelected.IsSelected = true;
                                    SetFocusEdit(uiCellSelected);
                                }
                            }
                            else
                            {
                                SetIntialFocus();
                            }
                        }
                        else
                        {
                            AppMessages.DisplayAlertMessage(null, deleteMessage + ", Edit not Allowed");
                        }
                    }
                    #endregion

                    #region Delete Operation
                    else if (key == Key.F8 && btnDeleteRow.Visibility == Visibility.Visible)
                    {
                        if (TransactionId == 18)
                        {
                            if (Obj.ChkBillMode(HeaderData.Seqno, TransactionId, BillInformation))
                            {
                                OnResetScreen();
                                return;
                            }
                        }
                        else
                        {
                            if (Obj.ChkBillMode(HeaderData.Seqno, TransactionId))
                            {
                                OnResetScreen();
                                return;
                            }
                        }
                        if (HeaderData.Offline == "Y")
                        {
                            if (TransactionId == 2 || TransactionId == 23 || TransactionId == 9 || TransactionId == 12 || TransactionId == 29 || TransactionId == 30)
                            {
                                blnValid = true;
                                blnChecked = true;
                            }
                        }
                        // For ids 1, 7 and 18 an "Auto" row is deleted together with every row
                        // that has the same Reason and ProductCode, after one confirmation.
                        if (!blnChecked && CurrentRow.Reason == "Auto")
                        {
                            if (TransactionId == 1 || TransactionId == 7 || TransactionId == 18)
                            {
                                MessageWindow messageWindow = new MessageWindow(HighlightMode.Success, "Confirmation", "Are You sure to Delete this item \n Offers applied to split batch", true, "No");
                                blnValid = (bool)messageWindow.ShowDialog();
                                if (blnValid)
                                {
                                    RowOperationFinished = false;
                                    RowNavaigationActivated = false;
                                    RowMode = (int)RowCurrentMode.Delete;
                                    // Walks from the last item down so RemoveAt(i) never shifts an
                                    // index still to be visited; this relies on TranData holding
                                    // rows in the same order as myGrid.Items. CurrentRowIndex ends
                                    // at the lowest matching index. Example: matches at 4 and 2
                                    // are removed in that order and leave CurrentRowIndex at 2.
                                    for (int i = myGrid.Items.Count - 1; i >= 0; i--)
                                    {
                                        TransactionData Row = myGrid.Items[i] as TransactionData;
                                        if (CurrentRow.Reason == Row.Reason && CurrentRow.ProductCode == Row.ProductCode)
                                        {
                                            IsDeletereturn = SaveData(Row);
                                            if (IsDeletereturn)
                                            {
                                                TranData.RemoveAt(i);
                                            }
                                            CurrentRowIndex = i;
                                        }
                                    }
                                    RowMode = (int)RowCurrentMode.Normal;
                                    // Totals are recalculated with a SaveData built in Normal mode
                                    // after the loop, whether or not each SaveData call succeeded.
                                    Obj = new SaveData(RowMode);
                                    if (TransactionId == 18)
                                    {
                                        Obj.CalculateCompanyWiseSummary(TransactionId, TranData, false, BillInformation);
                                    }
                                    else
                                    {
                                        Obj.CalculateTotal(TransactionId, HeaderData, TranData, false, false, false);
                                    }
                                    RefreshRowNumber();
                                    RowOperationFinished = true;
                                    // Same focus rule as after a single delete below.
                                    if (CurrentRowIndex == myGrid.Items.Count - 1)
                                    {
                                        RowNavaigationActivated = false;
                                        RowMode = (int)RowCurrentMode.Normal;
                                        SetIntialFocus();
                                    }
                                    else
                                    {
                                        RowNavaigationActivated = true;
                                        RowMode = (int)RowCurrentMode.Navigate;
                                        if (TransactionId == 25 || TransactionId == 27 || TransactionId == 16 || TransactionId == 15)
                                        {
                                            SetFocusToCell(DataProperty.CurrentProperty("AccountName").ColumnPosition);
                                        }
                                        else
                                        {
                                            SetFocusToCell(DataProperty.CurrentProperty("ProductName").ColumnPosition);
                                        }
                                    }
                                }
                                // Clearing blnValid and setting blnChecked and IsDeletereturn skip
                                // validation, the second confirmation and the "Delete not Allowed"
                                // alert, whatever the user answered.
                                blnValid = false;
                                IsDeletereturn = true;
                                blnChecked = true;
                            }
                        }
                        if (!blnChecked)
                        {
                            // Same JSON contract as ValidateEditRow: only a result of "Success"
                            // allows the delete.
                            message = Obj.ValidateDeleteRow(TransactionId, CurrentRow);

                            Dictionary<string, object> jsonResult = JsonConvert.DeserializeObject<Dictionary<string, object>>(message.ToString());
                            if (jsonResult != null)
                            {
                                deleteMessage = jsonResult["Message"].ToString();
                                blnValid = (jsonResult["result"].ToString().Equals("Success") ? true : false);
                            }
                        }
                        if (blnValid)
                        {
                            // Ids other than 1, 7 and 8 always ask for confirmation; for 1, 7 and
                            // 8 the question is asked only when SalItemDeleteConfirmationMSg is
                            // "1". The nullable dialog result is cast to bool.
                            if (TransactionId != 1 && TransactionId != 7 && TransactionId != 8)
                            {
                                MessageWindow messageWindow = new MessageWindow(HighlightMode.Success, "Confirmation", "Are You sure to Delete this item", true, "No");
                                blnValid = (bool)messageWindow.ShowDialog();
                            }
                            else
                            {
                                if (TransactionId == 1 || TransactionId == 7 || TransactionId == 8)
                                {
                                    if (GlobalVariables.GetConfiguration("SalItemDeleteConfirmationMSg").Equals("1"))
                                    {
                                        MessageWindow messageWindow = new MessageWindow(HighlightMode.Success, "Confirmation", "Are You sure to Delete this item", true, "No");
                                        blnValid = (bool)messageWindow.ShowDialog();
                                    }
                                    else
                                    {
                                        blnValid = true;
                                    }

                                }
                                else if (TransactionId == 16 || TransactionId == 15)
                                {
                                    if (CurrentRow.Removable == 0)
                                    {

                                        blnValid = false;
                                    }
                                    else
                                    {
                                        blnValid = true;
                                    }

                                }
                                else
                                {
                                    blnValid = true;
                                }
                            }
                            if (blnValid)
                            {
                                RowOperationFinished = false;
                                RowNavaigationActivated = false;
                                RowMode = (int)RowCurrentMode.Delete;
                                // SaveData persists the delete in Delete mode; the row leaves
                                // TranData only when it returns true, but totals and row numbers
                                // are refreshed either way.
                                bool ret = SaveData(CurrentRow);
                                if (ret)
                                {
                                    TranData.RemoveAt(CurrentRowIndex);
                                }
                                RowMode = (int)RowCurrentMode.Normal;
                                Obj = new SaveData(RowMode);
                                if (TransactionId == 18)
                                {
                                    Obj.CalculateCompanyWiseSummary(TransactionId, TranData, false, BillInformation);
                                }
                                else
                                {
                                    Obj.CalculateTotal(TransactionId, HeaderData, TranData, false, false, false);
                                }
                                RefreshRowNumber();
                                RowOperationFinished = true;
                                // Compares the deleted index with the last index after deletion.
                                // Example: with 5 rows, deleting index 3 leaves 4 rows whose last
                                // index is 3, so focus goes to the initial position; deleting
                                // index 1 enters navigate mode instead. If SaveData failed the
                                // count stays 5, so index 3 also enters navigate mode.
                                if (CurrentRowIndex == myGrid.Items.Count - 1)
                                {
                                    RowNavaigationActivated = false;
                                    RowMode = (int)RowCurrentMode.Normal;
                                    SetIntialFocus();
                                }
                                else
                                {
                                    RowNavaigationActivated = true;
                                    RowMode = (int)RowCurrentMode.Navigate;
                                    // Ids 25, 27, 15 and 16 focus the AccountName column, all
                                    // others ProductName.
                                    if (TransactionId == 25 || TransactionId == 27 || TransactionId == 16 || TransactionId == 15)
                                    {
                                        SetFocusToCell(DataProperty.CurrentProperty("AccountName").ColumnPosition);
                                    }
                                    else
                                    {
                                        SetFocusToCell(DataProperty.CurrentProperty("ProductName").ColumnPosition);
                                    }
                                }
                            }
                        }
                        else if (!IsDeletereturn)
                        {
                            // Shown only when validation refused the delete; a confirmation
                            // answered No sets no message.
                            AppMessages.DisplayAlertMessage(null, deleteMessage + ",  Delete not Allowed");
                        }
                    }
                    #endregion
                    // Runs after either branch but is skipped by the early returns above.
                    EnableDisableEditRowButton();
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so a failure ends the key handling with
                // the flags as they were set at that point.
                CommonUtil.WriteErrorLog(ex);
            }
        }

        /// <summary>
        /// Picks a default saleable batch for the row's product when AllowNegativeStock is "1";
        /// with any other setting it does nothing and returns false. It returns true only when a
        /// batch row was found and BatchCode is nonzero afterwards.
        /// </summary>
        public bool NegativeStock(TransactionData data)
        {
            bool blnReturn = false;
            try
            {
                if (GlobalVariables.GetConfiguration("AllowNegativeStock").Equals("1"))
                {
                    List<KeyValuePair> LovParameters = new List<KeyValuePair>();
                    LovParameters.Add(new KeyValuePair("@lovid", "batch"));
                    // Loads the "batch" LOV query template; Tables[0] throws if the procedure
                    // returns no table, which is logged and yields false.
                    DataTable dtLov = new DatabaseUtil().ExecuteDataSetProcedure("getLovQuery", LovParameters, false).Tables[0];

                    if (dtLov != null && dtLov.Rows.Count > 0)
                    {
                        // The template's <<PRODUCTCODE>> and <<COMPANYCODE>> placeholders are
                        // replaced by text, only batches allowed for sale are kept, and the result
                        // is sorted by stock plus free quantity descending, then by batch id
                        // descending. Example: batches holding 10+0 and 20+5 units put the 25-unit
                        // batch first; on a tie the higher batch id wins.
                        string Query = "Select " + dtLov.Rows[0]["Query"].ToString().Replace("<<PRODUCTCODE>>", data.ProductCode.ToString()) + " and bat_allowsales=1 Order by bat_qty+bat_Fqty desc,bat_batchid desc ";
                        Query = Query.Replace("<<COMPANYCODE>>", GlobalVariables.companyCode.ToString());
                        DataTable Result = new DatabaseUtil().ExecuteQuery(Query, false);
                        if (Result != null && Result.Rows.Count > 0)
                        {
                            decimal intRate = data.Rate;
                            // Takes the first row; the default view has no sort of its own, so
                            // this is the query's top batch.
                            DataRowView currRow = Result.DefaultView[Result.Rows.IndexOf(Result.Rows[0])];
                            // Passes the chosen row to SetLovValue as a "Batch" value; the rate
                            // read just before is put back when AllowRatechangeinnewline is "1",
                            // and data.BatchCode is then read to judge the outcome.
                            SetLovValue(currRow, "Batch");

                            if (GlobalVariables.GetConfiguration("AllowRatechangeinnewline").Equals("1"))
                            {
                                data.Rate = intRate;
                            }

                            // A batch code of 0 counts as no stock and is reported; an empty query
                            // result falls through to false with no message.
                            if (data.BatchCode == 0)
                            {
                                AppMessages.DisplayAlertMessage("Stock Details Not Found (Batch id zero Data Not Found).");
                                return blnReturn;
                            }
                            else
                            {
                                return true;
                            }
                        }
                    }
                    else
                    {
                        AppMessages.DisplayAlertMessage("Stock Details Not Found (Batch Data Not Found).");
                        return blnReturn;
                    }
                }
            }
            catch (Exception ex)
            {
                CommonUtil.WriteErrorLog(ex);
            }
            return blnReturn;
        }

        /// <summary>
        /// Finds a default batch for the row's bulk item and stores its id in Bulkbatchid; rows
        /// with BulkItemCode 0 or less return false at once. Unlike NegativeStock it runs under
        /// either stock setting.
        /// </summary>
        public bool BulkItemBatchGet(TransactionData data)
        {

            bool blnReturn = false;
            try
            {
                if (data.BulkItemCode > 0)
                {
                    List<KeyValuePair> LovParameters = new List<KeyValuePair>();
                    // Allowed negative stock uses the "batch" LOV, otherwise "StockonlyBatch"; the
                    // query building and ordering match NegativeStock.
                    if (GlobalVariables.GetConfiguration("AllowNegativeStock").Equals("1"))
                    {
                        LovParameters.Add(new KeyValuePair("@lovid", "batch"));
                    }
                    else
                    {
                        LovParameters.Add(new KeyValuePair("@lovid", "StockonlyBatch"));
                    }
                    DataTable dtLov = new DatabaseUtil().ExecuteDataSetProcedure("getLovQuery", LovParameters, false).Tables[0];
                    if (dtLov != null && dtLov.Rows.Count > 0)
                    {
                        String Query = "Select " + dtLov.Rows[0]["Query"].ToString().Replace("<<PRODUCTCODE>>", data.BulkItemCode.ToString()) + " and bat_allowsales=1 Order by bat_qty+bat_Fqty desc,bat_batchid desc ";
                        Query = Query.Replace("<<COMPANYCODE>>", GlobalVariables.companyCode.ToString());

                        DataTable Result = new DatabaseUtil().ExecuteQuery(Query, false);
                        if (Result != null && Result.Rows.Count > 0)
                        {
                            DataRowView currRow = Result.DefaultView[Result.Rows.IndexOf(Result.Rows[0])];
                            // A bat_batchid that is not an integer makes Int32.Parse throw, which
                            // is logged and returns false.
                            data.Bulkbatchid = Int32.Parse(currRow["bat_batchid"].ToString());

                            // Same zero check as NegativeStock; an empty query result returns
                            // false without a message.
                            if (data.Bulkbatchid == 0)
                            {
                                AppMessages.DisplayAlertMessage("Stock Details Not Found (Batch id zero Data Not Found).");
                                return blnReturn;
                            }
                            else
                            {
                                return true;
                            }
                        }
                    }
                    else
                    {
                        AppMessages.DisplayAlertMessage("Stock Details Not Found (Batch Data Not Found).");
                        return blnReturn;
                    }
                }
            }
            catch (Exception ex)
            {
                CommonUtil.WriteErrorLog(ex);
            }
            return blnReturn;
        }
        #endregion Row Operations
    }
}
