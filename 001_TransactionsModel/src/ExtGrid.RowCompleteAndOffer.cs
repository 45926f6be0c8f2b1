/*
 * Adds the row-completion, profit, search, column-width and offer behaviour of the ExtGrid
 * data-entry grid. Most of it only runs for certain TransactionId values, and several config flags
 * read through GlobalVariables.GetConfiguration change how it behaves. SetOfferValue clears and
 * refills the shared OfferDetails list from a stock-info DataSet and writes a readable offer
 * summary onto the row. GetValidOffer, GetValidOffers, GetOfferValue and GetOfferDiscount then
 * read that list, so SetOfferValue must run for the current product before any of them. The
 * RowCompleted, ResetScreen and GridPopulated events pass the RowOperationFinished flag as their
 * sender instead of the control.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Input;
using System.Timers;
using System.Data.SqlClient;
using GarreDor.Common;
using System.Windows.Documents;
using System.Media;
using System.ComponentModel;
using System.Windows.Controls.Primitives;


namespace TransactionsModel
{
    /// <summary>
    /// Interaction logic for ExtGrid.xaml
    /// </summary>
    public partial class ExtGrid : UserControl, INotifyPropertyChanged
    {

        #region RowComplete event


        /// <summary>
        /// Subscribers get the boxed RowOperationFinished value as sender, so they can tell whether
        /// the row operation finished without holding a reference to the grid.
        /// </summary>
        protected virtual void OnRowComplete()
        {
            
            //Raise the event before you leave the function.
            if (RowCompleted != null)
                RowCompleted(RowOperationFinished, EventArgs.Empty);
        }

        #endregion

        /// <summary>
        /// Shows a popup with the margin of one row, but only for transaction ids 1, 7 and 18. Any
        /// failure in the arithmetic is swallowed, and the message still appears with whatever
        /// values were reached.
        /// </summary>
        private void ShowProfit(TransactionData CurrentRowData)
        {
            decimal profit = 0;
            decimal profitPerc = 0;

            if (TransactionId == 1 || TransactionId == 7 || TransactionId == 18)
            {
                try
                {
                    Calculations cal = new Calculations(CurrentRowData, TransactionId, false);
                    
                    decimal Revenue = 0;
                    // When the rate includes tax, the tax amount is also taken off revenue. Rate *
                    // BaseUnit * (Qty / BaseUnit) reduces to Rate * Qty, so Rate 10, Qty "5" and
                    // discounts totalling 2 give a revenue of 48.
                    if (CurrentRowData.TaxInclusive == 1)
                    {
                        Revenue = (CurrentRowData.Rate * CurrentRowData.BaseUnit * (CommonUtil.ConvertToDecimal(CurrentRowData.Qty) / CurrentRowData.BaseUnit))
                            - (CurrentRowData.DiscountAmount + CurrentRowData.SchDiscountAmount + CurrentRowData.CashDiscAmt + CurrentRowData.TaxAmount);
                    }
                    else
                    {
                        Revenue = (CurrentRowData.Rate * CurrentRowData.BaseUnit * (CommonUtil.ConvertToDecimal(CurrentRowData.Qty) / CurrentRowData.BaseUnit))
                            - (CurrentRowData.DiscountAmount + CurrentRowData.SchDiscountAmount + CurrentRowData.CashDiscAmt);
                    }

                    // CostRate is used when it is positive, otherwise PRate. It is multiplied by
                    // Qty / BaseUnit, so CostRate 8, Qty 5 and BaseUnit 1 give a cost of 40.
                    decimal cost = (CurrentRowData.CostRate > 0 ? CurrentRowData.CostRate : CurrentRowData.PRate)
                         * (CommonUtil.ConvertToDecimal(CurrentRowData.Qty) / CurrentRowData.BaseUnit);


                    profit = Revenue - cost;


                    // With revenue 48 and cost 40 the profit is 8 and the percentage is 20.00. If
                    // cost is zero the division throws after profit is set, so the popup shows the
                    // profit with 0 as the percentage.
                    profitPerc = Math.Round((profit / cost) * 100,2);

                }
                catch
                {
                }
                ShowMessage("profit % :" + profitPerc.ToString(GlobalVariables.GetDecimal) +"\nprofit value   :"+  profit.ToString(GlobalVariables.GetDecimal));
            }
        }

        /// <summary>
        /// Returns true only when the row may pick a batch automatically. The transaction type must
        /// be 1, 7, 18, 8 or 11, its config flag must be "1", BlnAutoBatch must be false, and
        /// RowMode must be neither 2 nor 3.
        /// </summary>
        private bool CheckIsAutoBatch()
        {
            bool Isautobatch = false;
            if (TransactionId == 1 || TransactionId == 7 || TransactionId == 18 || TransactionId == 8|| TransactionId==11)
            {
                string TranId = "AllowAutoBatch";

                // Id 8 reads AllowAutoBatchDC, id 11 reads AllowAutoBatchStockout, and ids 1, 7
                // and 18 share AllowAutoBatch.
                if (TransactionId == 8)
                {
                    TranId = "AllowAutoBatchDC";
                }
                else if(TransactionId==11)
                {
                    TranId = "AllowAutoBatchStockout";
                }
                else
                {
                    TranId = "AllowAutoBatch";
                }



                if (GlobalVariables.GetConfiguration(TranId).Equals("1") && !BlnAutoBatch && RowMode!=2 && RowMode!=3)
                {
                    Isautobatch = true;
                }
            }

            return Isautobatch;
        }


        /// <summary>
        /// With Change true, columns whose Name is in NonEditableColumn get the alternate header
        /// style and all others get the default one. With Change false, every column is reset to
        /// the default style.
        /// </summary>
        private void ChangeEditableColumnHeaderStyle(bool Change)
        {
            try
            {
                TextBlock TB = new TextBlock();
                string Stylename = "";

                // The foreach casts every column to ExDataGridTextColumn. A column of any other
                // type throws, the catch ends the loop, and the columns before it keep their new
                // style.
                foreach (ExDataGridTextColumn ExCol in myGrid.Columns)
                {

                    if (Change && NonEditableColumn.Contains(ExCol.GetValue(ExDataGridTextColumn.NameProperty).ToString()))
                    {
                        Stylename = "tk_ColumnHeaderStyle1";
                    }
                    else
                    {
                        Stylename = "tk_ColumnHeaderStyle";
                    }



                    // TryFindResource returns null when the key is missing, which clears that
                    // header's style instead of failing.
                    ExCol.HeaderStyle = (Style)TryFindResource(Stylename);
                }

            }
            catch
            {

            }
        }


        /// <summary>
        /// Raises PropertyChanged for bindings on this control. prop must match the property name
        /// exactly for WPF to refresh the binding.
        /// </summary>
        protected void NotifyPropertyChanged(String prop)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
            }
        }

        public event EventHandler ResetScreen;

        /// <summary>
        /// Like OnRowComplete, this passes RowOperationFinished as the sender.
        /// </summary>
        protected virtual void OnResetScreen()
        {

            //Raise the event before you leave the function.
            if (ResetScreen != null)
                ResetScreen(RowOperationFinished, EventArgs.Empty);
        }

        public event EventHandler GridPopulated;

        /// <summary>
        /// Raised with the same RowOperationFinished sender convention as the other grid events.
        /// </summary>
        protected virtual void OnGridPopulate()
        {

            //Raise the event before you leave the function.
            if (GridPopulated != null)
                GridPopulated(RowOperationFinished, EventArgs.Empty);
        }

        /// <summary>
        /// Exposes WPF's ApplicationCommands.NotACommand so XAML can bind an input gesture to a
        /// command that is always ignored, which suppresses that key's default action.
        /// </summary>
        public ICommand NotACommand { get { return ApplicationCommands.NotACommand; } }


        /// <summary>
        /// On Return, moves the grid to the first row whose product name contains the search text,
        /// ignoring case. The matching row becomes the current, focused and visible row.
        /// </summary>
        private void txtDocNo_KeyDown(object sender, KeyEventArgs e)
        {
            bool found = false;
            GarreDor.Common.TransactionData TranData1=null;

            try
            {
                // Marking the key handled stops Return from reaching the grid or a default button.
                if (e.Key == Key.Return)
                {
                    e.Handled = true;


                    int K = 0;

                    // The filter is lazy. A null ProductName throws inside the foreach below,
                    // which lies outside the inner try, so the outer catch shows "Data Not Found".
                    var list = TranData.Where(x => x.ProductName.ToUpper().Contains(txtSearch.Text.ToUpper().ToString()));

                    // Only the first match is used. The search box is cleared and the match's
                    // index in TranData is kept in K for CurrentRowIndex.
                    foreach (GarreDor.Common.TransactionData m in list)
                    {
                        txtSearch.Text = "";
                        K = TranData.IndexOf(m);
                        TranData1 = m;
                        found = true;
                        break;
                    }

                    try
                    {
                        if (TranData.Count > 0 && found != false)
                        {
                            // In Addition, Template and UpdatePRate modes the row counts as
                            // finished on arrival; in other modes it is marked unfinished.
                            if (OperationMode != (int)GarreDor.Common.OperationType.Addition && OperationMode != (int)GarreDor.Common.OperationType.Template && OperationMode != (int)GarreDor.Common.OperationType.UpdatePRate)
                            {
                                RowOperationFinished = false;
                            }
                            else
                            {
                                RowOperationFinished = true;
                            }
                            RowNavaigationActivated = true;
                            RowMode = 4;
                            HideToolTipMesssage();


                            // The cell being left gets its normal column style back before focus
                            // moves, so it does not keep an editing or highlight style.
                            Microsoft.Windows.Controls.DataGridCell CurrCell = GarreDor.Common.DataGridUtil.GetCell(myGrid.CurrentCell);


                            if (CurrCell != null)
                            {
                                CurrCell.Style = (Style)TryFindResource(GetStyleName(CurrCell.Column));
                                CurrCell.OnApplyTemplate();
                            }
                           
                            myGrid.Focus();
                            // MoveCurrentTo and CurrentRowIndex must both point at the same row
                            // before SetFocusToCell, which places focus using them.
                            myGrid.Items.MoveCurrentTo(TranData1);
                            CurrentRowIndex = K;
                            
                            SetFocusToCell();
                            // For transaction 19, detailtoHeader runs once the matched row is
                            // current.
                            if(TransactionId==19)
                            {
                                detailtoHeader();
                            }

                            try
                            {

                                // The grid scrolls to the ProductName column of the found row. A
                                // failed lookup or scroll is ignored, because the row is already
                                // selected.
                                myGrid.ScrollIntoView(myGrid.Items[CurrentRowIndex], myGrid.Columns[DataProperty.CurrentProperty("ProductName").ColumnPosition]);
                            }
                            catch
                            {
                            }
                            EnableDisableEditRowButton();
                        }
                        else
                        {
                            // An empty TranData or no match shows the alert and clears the search
                            // box.
                            GarreDor.Common.AppMessages.DisplayAlertMessage("Data Not Found......");
                            txtSearch.Text = "";
                        }
                    }
                    catch
                    {
                    }

                    found = false;


                }
            }
            catch
            {
                GarreDor.Common.AppMessages.DisplayAlertMessage("Data Not Found......");
                txtSearch.Text = "";
            }
        }

        /// <summary>
        /// Despite its name, this saves the width of every visible column into tran_dtl for the
        /// current TransactionId. The row is matched on td_column_name against the column's
        /// SortMemberPath, with single quotes doubled.
        /// </summary>
        private void btnExportExcel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                foreach (ExDataGridTextColumn c in myGrid.Columns)
                {
                    if (c.Visibility==Visibility.Visible)
                    {
                        // The width is stored as an integer, converted from the column's current
                        // DisplayValue.
                        new DatabaseUtil().ExecuteStatement("Update tran_dtl Set td_column_width='" + CommonUtil.ConvertToInt(c.Width.DisplayValue.ToString()).ToString() + "' where td_column_name='" + (c.SortMemberPath ?? "").Replace("'", "''") + "' and td_tran_id='" + TransactionId + "'");
                    }

                   
                }
                AppMessages.DisplayAlertMessage("Saved...Transaction Id" + TransactionId);
            }
            catch
            {
            }
        }

        private void Btnresizesave_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// Reloads the data before the search popup opens, then selects the box's text and focuses
        /// it so typing replaces the previous search.
        /// </summary>
        private void Btnsearch_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            LoadData();

            Popupsearch.IsOpen = true;

            txtsearchvalue.SelectAll = true;
            txtsearchvalue.Focus();
        }


        #region Offer bonus

        /// <summary>
        /// Rebuilds OfferDetails for product d and writes a one-line-per-offer summary to d.Offer.
        /// The list is cleared first, so other transaction ids end up with an empty list.
        /// </summary>
        private void SetOfferValue(DataSet ds, TransactionData d)
        {
            OfferDetails.Clear();
            if (TransactionId == 7 || TransactionId == 18 || TransactionId == 8 || TransactionId==11)
            {
                // With no DataSet supplied, GetStockInfo is called for the row's product and
                // batch, and the free stock from the first row of table 0 is stored. This part is
                // outside the try, so an empty result table throws to the caller. A supplied
                // DataSet leaves CurrentFreeStock unchanged.
                if (ds == null)
                {
                    List<KeyValuePair> _param = new List<KeyValuePair>();
                    _param.Add(new KeyValuePair("@ProductCode", d.ProductCode));
                    _param.Add(new KeyValuePair("@Batchid", d.BatchCode));
                    _param.Add(new KeyValuePair("@Expirycheck", "1"));
                    _param.Add(new KeyValuePair("@companyid", GlobalVariables.companyCode));
                    _param.Add(new KeyValuePair("@RoleID", GlobalVariables.roleId));
                    _param.Add(new KeyValuePair("@ConfigCmpID", GlobalVariables.companyCode));

                    DatabaseUtil dbu = new DatabaseUtil();
                    ds = dbu.ExecuteDataSetProcedure("GetStockInfo", _param, false);
                    DataRow dr = ds.Tables[0].Rows[0];

                    if (dr != null)
                    {
                        d.CurrentFreeStock = decimal.Parse(dr["freestock"].ToString());
                    }
                }

                string Offer = "";
                // Table 1 holds the offer rows. Each row can add up to two OfferInfo entries, one
                // for the offer1 columns and one for the offer2 columns.
                if (ds.Tables[1].Rows.Count > 0)
                {
                    try
                    {

                       

                        foreach (DataRow drOffer in ds.Tables[1].Rows)
                        {
                            var offerInfo = new OfferInfo();
                            // A slot counts only when its qualifying quantity is above zero and it
                            // gives either free units or a discount.
                            if (CommonUtil.ConvertToDecimal(drOffer["off_offer1qty"].ToString()) > 0)
                            {
                                if (CommonUtil.ConvertToDecimal(drOffer["off_offer1fqty"].ToString()) > 0 || CommonUtil.ConvertToDecimal(drOffer["off_offer1Dis"].ToString()) > 0)
                                {
                                    offerInfo.ProdCode = long.Parse(drOffer["off_prodCode"].ToString());
                                    offerInfo.BatchId = long.Parse(drOffer["off_batchid"].ToString());
                                    offerInfo.OfferQty = CommonUtil.ConvertToInt(drOffer["off_offer1qty"].ToString());
                                    offerInfo.OfferFree = CommonUtil.ConvertToInt(drOffer["off_offer1fqty"].ToString());
                                    offerInfo.OfferDiscount = CommonUtil.ConvertToDecimal(drOffer["off_offer1Dis"].ToString());

                                    offerInfo.OfferID = 1;
                                    OfferDetails.Add(offerInfo);
                                }
                            }

                            if (CommonUtil.ConvertToDecimal(drOffer["off_offer2qty"].ToString()) > 0)
                            {
                                if (CommonUtil.ConvertToDecimal(drOffer["off_offer2fqty"].ToString()) > 0 || CommonUtil.ConvertToDecimal(drOffer["off_offer2Dis"].ToString()) > 0)
                                {
                                    // A new OfferInfo is needed here. Reusing the slot-1 object
                                    // would overwrite the entry already added to the list.
                                    offerInfo = new OfferInfo();

                                    offerInfo.ProdCode = long.Parse(drOffer["off_prodCode"].ToString());
                                    offerInfo.BatchId = long.Parse(drOffer["off_batchid"].ToString());
                                    
                                    offerInfo.OfferQty = CommonUtil.ConvertToInt(drOffer["off_offer2qty"].ToString());
                                    offerInfo.OfferFree = CommonUtil.ConvertToInt(drOffer["off_offer2fqty"].ToString());
                                    offerInfo.OfferDiscount = CommonUtil.ConvertToDecimal(drOffer["off_offer2Dis"].ToString());
                                    offerInfo.OfferID = 2;
                                    OfferDetails.Add(offerInfo);
                                }
                            }
                        }
                        string offerdis;
                        string offerfree;

                        // Grouping on quantity, free and discount merges identical offers from
                        // different batches into one summary line. Groups keep the order in which
                        // they first appear.
                        var list = OfferDetails.GroupBy(p => new { p.OfferQty, p.OfferFree, p.OfferDiscount }).Select(g => new OfferInfo { OfferQty = g.Key.OfferQty, OfferFree = g.Key.OfferFree, OfferDiscount = g.Key.OfferDiscount });

                        foreach (OfferInfo oInfo in list)
                        {
                            offerdis = "";
                            offerfree = "";
                            if (oInfo.OfferDiscount > 0)
                            {
                                offerdis = "[ Disc % " + oInfo.OfferDiscount + " ]";
                            }
                            if (oInfo.OfferFree > 0)
                            {
                                offerfree = "+" + oInfo.OfferFree;
                            }
                            // An offer of 10 with 2 free and no discount renders as "10+2". An
                            // offer of 20 with a 5 discount and no free units renders as "20[ Disc
                            // % 5 ]". Each offer ends with a newline.
                            Offer = Offer + oInfo.OfferQty + offerfree + offerdis + "\n";
                        }

                        d.Offer = Offer;
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Works out a free total and a qualifying quantity for each batch row in ProductProp,
        /// applying the largest offers first. It returns null when OfferDetails is null or empty.
        /// </summary>
        private List<KeyValues> GetValidOffer(string Qty, DataTable ProductProp)
        {
            List<KeyValues> _list = null;
            decimal CurrQty= CommonUtil.ConvertToDecimal(Qty);
            bool FoundOffer = true;

            decimal totoffqty = 0, totofffree = 0, totbarttablequantity = 0;
            if (OfferDetails != null && OfferDetails.Count > 0)
            {
                foreach (OfferInfo oInfo in OfferDetails.OrderByDescending(x => x.OfferQty))
                {

                foreach (DataRow drBatch in ProductProp.Rows)
                {
                    long batchid = Int64.Parse(drBatch["bat_batchid"].ToString());
                    
                    // In this first pass, each batch's stock is reduced by the totals already
                    // collected, and CurrQty is reduced after each offer. The CurrQty left at the
                    // end carries into the per-batch pass below.
                    decimal batqty_CBO = CommonUtil.ConvertToDecimal(drBatch["bat_qty"].ToString())-totbarttablequantity;
                    decimal batqty_CBF = CommonUtil.ConvertToDecimal(drBatch["Bat_Fqty"].ToString())-totofffree;
                    if (CurrQty >= (decimal)oInfo.OfferQty)
                    {
                        int noOff = (int)Math.Truncate(CurrQty / oInfo.OfferQty);
                        for (int k = 0; k < noOff; k++)
                        {
                            // The stock check comes before the offer is added. An addition that
                            // pushes the totals past stock plus free stock is rolled back by the
                            // next check, and the loop stops.
                            if (totbarttablequantity + totofffree <= batqty_CBO + batqty_CBF)
                            {
                                totofffree = totofffree + oInfo.OfferFree;
                                totbarttablequantity = totbarttablequantity + oInfo.OfferQty;
                            }

                            if (totbarttablequantity + totofffree > batqty_CBO + batqty_CBF)
                            {
                                FoundOffer = false;
                                totofffree = totofffree - oInfo.OfferFree;
                                totbarttablequantity = totbarttablequantity - oInfo.OfferQty;
                                break;
                            }
                        }
                        CurrQty = CurrQty - totbarttablequantity;
                    }
                }

                }

            _list = new List<KeyValues>();
            foreach (DataRow drBatch in ProductProp.Rows)
                {
                    long batchid = Int64.Parse(drBatch["bat_batchid"].ToString());

                    decimal batqty_CBO = CommonUtil.ConvertToDecimal(drBatch["bat_qty"].ToString());
                    decimal batqty_CBF = CommonUtil.ConvertToDecimal(drBatch["Bat_Fqty"].ToString());       

                // Totals restart at zero for each batch. FoundOffer does not reset, so once any
                // batch runs out of stock, later batches stop after their first offer.
                totoffqty = 0; totofffree = 0; totbarttablequantity = 0;

                    foreach (OfferInfo oInfo in OfferDetails.OrderByDescending(x => x.OfferQty))
                    {
                        if (CurrQty >= (decimal)oInfo.OfferQty)
                        {
                            int noOff = (int)Math.Truncate(CurrQty / oInfo.OfferQty);
                            for (int k = 0; k < noOff; k++)
                            {

                                if (totbarttablequantity + totofffree <= batqty_CBO + batqty_CBF)
                                {
                                    totofffree = totofffree + oInfo.OfferFree;
                                    totbarttablequantity = totbarttablequantity + oInfo.OfferQty;

                                }
                                if (totbarttablequantity + totofffree > batqty_CBO + batqty_CBF)
                                {
                                    FoundOffer = false;
                                    totofffree = totofffree - oInfo.OfferFree;
                                    totbarttablequantity = totbarttablequantity - oInfo.OfferQty;
                                    break;
                                }
                            }
                            CurrQty -= totbarttablequantity;
                        }

                        if (!FoundOffer)
                        {
                            break;
                        }
                    }
                    // Each batch adds one entry: free total first, then qualifying quantity.
                    _list.Add(new KeyValues(totofffree.ToString(), totbarttablequantity.ToString()));
                }
            }
            
            return _list;
        }

        /// <summary>
        /// Applies the offers of one batch, largest first, limited by CurrentStock. It returns the
        /// free total and qualifying quantity, or null when there are no offers.
        /// </summary>
        private KeyValues GetValidOffers(string Qty, int BatchCode,decimal CurrentStock, decimal CurrentFreeStock)
        {
            KeyValues _list = null;
            bool FoundOffer = true;
            
            decimal totbarttablequantity = 0, totofffree = 0,noOff=0;

            decimal CurrQty = CommonUtil.ConvertToDecimal(Qty);
            
            if (OfferDetails != null && OfferDetails.Count > 0)
            {
                // Example with offers 10+2 and 5+1, Qty "23" and CurrentStock 100: the 10 offer
                // applies twice (free 4, qty 20) and CurrQty drops to 3, so the 5 offer is
                // skipped. The result is ("4", "20").
                foreach (OfferInfo oInfo in OfferDetails.Where(w=>w.BatchId== BatchCode).OrderByDescending(x => x.OfferQty))
                {
                    if (CurrQty >= oInfo.OfferQty)
                    {
                        noOff = Math.Truncate(CurrQty / oInfo.OfferQty);
                        for (int k = 0; k < noOff; k++)
                        {
                            // With CurrentStock 15, the second use of the 10 offer reaches 24
                            // units, which is over stock. It is rolled back to free 2 and qty 10,
                            // FoundOffer turns false, and the outer loop stops too.
                            if (totbarttablequantity + totofffree <= CurrentStock)
                            {
                                totofffree = totofffree + oInfo.OfferFree;
                                totbarttablequantity = totbarttablequantity + oInfo.OfferQty;
                            }
                            if (totbarttablequantity + totofffree > CurrentStock)
                            {
                                FoundOffer = false;
                                totofffree = totofffree - oInfo.OfferFree;
                                totbarttablequantity = totbarttablequantity - oInfo.OfferQty;
                                break;
                            }
                        }
                        CurrQty -= totbarttablequantity;
                    }
                    if (!FoundOffer)
                    {
                        break;
                    }
                }

                // When FreeValidation is "1" and the free total is more than CurrentFreeStock, no
                // free units are granted, but the qualifying quantity is kept.
                if (GlobalVariables.GetConfiguration("FreeValidation").Equals("1"))
                {
                    if (totofffree > CurrentFreeStock)
                    {
                        totofffree = 0;
                    }
                }
                _list = new KeyValues(totofffree.ToString(), totbarttablequantity.ToString());
            }

            return _list;
        }

        /// <summary>
        /// Returns the total free units earned by Qty, applying offers greedily from the largest
        /// qualifying quantity down. It also reports the ids used and the quantity and free units
        /// of the last offer applied.
        /// </summary>
        private decimal GetOfferValue(string Qty, int BatchCode,ref string Offerid,int ProdCode,ref string OfferElgQty,ref string OfferFreeQty)
        {
            decimal OfferFree = 0;
            decimal _offQty = 0;

            try
            {
                // When OfferBasedOn is "Prod", offers are matched by product code for every batch.
                // With ProdCode 0 the batch filter still runs, using BatchId 0.
                if (GlobalVariables.GetConfiguration("OfferBasedOn").Equals("Prod"))
                {
                    BatchCode = 0;
                }
                decimal CurrQty = CommonUtil.ConvertToDecimal(Qty);
                if (OfferDetails != null && OfferDetails.Count > 0)
                {
                    if (BatchCode == 0 && ProdCode > 0)
                    {
                        foreach (OfferInfo oInfo in OfferDetails.Where(w=>w.ProdCode== ProdCode).OrderByDescending(x => x.OfferQty))
                        {

                            if (CurrQty >= oInfo.OfferQty)
                            {
                                OfferElgQty = oInfo.OfferQty.ToString();
                                _offQty = Math.Truncate(CurrQty / oInfo.OfferQty);
                                OfferFreeQty = oInfo.OfferFree.ToString();
                                // With offers 10+2 (id 1) and 5+1 (id 2) and Qty 27: the 10 offer
                                // applies twice, giving free 4 and leaving 7; the 5 offer applies
                                // once, giving free 5 and leaving 2. The method returns 5.
                                OfferFree = OfferFree + (oInfo.OfferFree * _offQty);
                                CurrQty -= _offQty * oInfo.OfferQty;

                                // Ids are added to the front of the incoming Offerid, so starting
                                // from "" the example above yields "2,1,". OfferElgQty and
                                // OfferFreeQty end up as "5" and "1".
                                Offerid = oInfo.OfferID.ToString() + "," + Offerid;
                            }

                            if (CurrQty <= 0)
                            {
                                break;
                            }
                        }
                        return OfferFree;
                    }

                    // Batch-level matching follows the same greedy steps. An exception returns the
                    // free units gathered up to that point.
                    foreach (OfferInfo oInfo in OfferDetails.Where(w=>w.BatchId== BatchCode).OrderByDescending(x => x.OfferQty))
                    {

                        if (CurrQty >= oInfo.OfferQty)
                        {
                            OfferElgQty = oInfo.OfferQty.ToString();
                            _offQty = Math.Truncate(CurrQty / oInfo.OfferQty);
                            OfferFreeQty = oInfo.OfferFree.ToString();
                            OfferFree = OfferFree + (oInfo.OfferFree * _offQty);
                            CurrQty -= _offQty * oInfo.OfferQty;

                            Offerid = oInfo.OfferID.ToString() + "," + Offerid;
                        }

                        if (CurrQty <= 0)
                        {
                            break;
                        }
                    }

                }
            }
            catch
            {

            }
            return OfferFree;
        }

        /// <summary>
        /// Returns the discount of the single largest offer that Qty reaches; discounts never add
        /// up. With offers at 20 (5%) and 10 (3%), a Qty of 12 returns 3 and adds one id to the
        /// front of Offerid.
        /// </summary>
        private decimal GetOfferDiscount(string Qty, int BatchCode, ref string Offerid, int ProdCode = 0)
        {
            decimal offerdis = 0;
            try
            {
                if (GlobalVariables.GetConfiguration("OfferBasedOn").Equals("Prod"))
                {
                    BatchCode = 0;
                }
                decimal CurrQty = CommonUtil.ConvertToDecimal(Qty);
                if (OfferDetails != null && OfferDetails.Count > 0)
                {
                    if (BatchCode == 0 && ProdCode > 0)
                    {
                        // The same product-versus-batch choice as GetOfferValue. The first match
                        // in descending quantity order wins.
                        foreach (OfferInfo oInfo in OfferDetails.Where(w=>w.ProdCode == ProdCode).OrderByDescending(x => x.OfferQty))
                        {
                            if (CurrQty >= oInfo.OfferQty)
                            {
                                offerdis = oInfo.OfferDiscount;
                                Offerid = oInfo.OfferID.ToString() + "," + Offerid;
                                break;
                            }
                        }
                        return offerdis;
                    }

                    foreach (OfferInfo oInfo in OfferDetails.Where(w => w.BatchId == BatchCode).OrderByDescending(x => x.OfferQty))
                    {
                        if (CurrQty >= oInfo.OfferQty)
                        {
                            offerdis = oInfo.OfferDiscount;
                            Offerid = oInfo.OfferID.ToString() + "," + Offerid;
                            break;
                        }
                    }
                }
            }
            catch(Exception e)
            {

            }
            return offerdis;
        }


        /// <summary>
        /// Gives the host a way to run its own code when the grid asks for it, passing routed-event
        /// arguments through unchanged.
        /// </summary>
        public delegate void InvokeParentMethodEventHandler(object sender, RoutedEventArgs e);
        public event InvokeParentMethodEventHandler InvokeParentMethodEvent;

        #endregion
        /// <summary>
        /// Forwards sender and e exactly as received, and does nothing when no handler is attached.
        /// </summary>
        public void RaiseFunctionInvokeEvent(object sender, RoutedEventArgs e)
        {
            if (InvokeParentMethodEvent != null)
                InvokeParentMethodEvent(sender, e);//raising event
        }
    }
}
