/*
 * Fills a transaction grid row from product master data when a product code is entered, and loads
 * return rows from a chosen sales bill. SetProductValue first resets the row's batch and quantity
 * fields when the code changes. It then fetches the product through the getProductData procedure
 * and runs a chain of validations that set ProductCode to 0 on failure. After that it copies
 * fields into the row depending on TransactionId and configuration flags, toggles grid columns
 * between read-only and editable, and fills godown, tax and rate values. GetSRFrmSales and
 * GetSRFrmFullSales both pass a DataTable to SalesToSR, and GetSRFrmSales gets its table from an
 * SRAdjustBill dialog. All three rely on control state (TransactionId, HeaderData,
 * TransDetailData, AutoScreen, RowMode and IsMatrixopen) that the caller must have set beforehand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.ComponentModel;
using System.Data;
using GarreDor.Common;
using Microsoft.Win32;
using Microsoft.Windows.Controls;
using Microsoft.Windows.Controls.Primitives;

namespace TransactionsModel
{
    public partial class ExtGrid : UserControl,INotifyPropertyChanged
    {
        /// <summary>
        /// Hands the table directly to SalesToSR, with none of the transaction id check, column
        /// check or dialog that GetSRFrmSales applies.
        /// </summary>
        public void GetSRFrmFullSales( DataTable DtSales)
        {
            SalesToSR(DtSales);
        }

        /// <summary>
        /// Does anything only for transaction ids 9, 29 and 30, and only while the grid's current
        /// column index is 2; in every other case it returns at once.
        /// </summary>
        public void GetSRFrmSales()
        {
            if (TransactionId == 9 || TransactionId == 29 || TransactionId == 30)
            {
                if (CurrentColumnIndex.Equals(2))
                {
                    // The dialog is built from the header Code and shown modally, so Rtndata is
                    // read only after the user closes it.
                    SRAdjustBill f = new SRAdjustBill(HeaderData.Code);
                    f.ShowDialog();
                    if (f.Rtndata != null && f.Rtndata.Rows.Count > 0)
                    {
                        SalesToSR(f.Rtndata);
                    }
                    else
                    {
                        // When the dialog returns nothing, focus goes back into edit mode on the
                        // current cell so entry can continue; GetCell can return null, hence the
                        // check before SetFocusEdit.
                        Microsoft.Windows.Controls.DataGridCell cell = DataGridUtil.GetCell(myGrid.CurrentCell);
                        if (cell != null)
                            SetFocusEdit(cell);
                    }
                    f = null;
                }
            }
        }

        /// <summary>
        /// Returns true when the row is accepted. The early checks (allowed-to-transaction, banned
        /// product, HSN code, FSSAI and bulk weight units) return false at once with ProductCode
        /// set to 0. The later checks (HSN tax, CST, GST exemption, duplicate row, matrix dialog)
        /// set false but let the method run to the end. int.Parse throws when productcode is not
        /// numeric. When getProductData returns no rows, the row keeps the new code and the reset
        /// fields, and the method returns true.
        /// </summary>
        public bool SetProductValue(TransactionData selectedRow, string productcode)
        {
            bool rtnValue = true;
            // Clears the fields only when the code differs, so entering the same product again
            // keeps its batch, quantity and rate; for example, moving from 1001 to 1002 sets
            // BatchCode 0, Batch "", Qty "0", Free "0" and Rate 0.
            if (int.Parse(productcode) != selectedRow.ProductCode)
            {
                selectedRow.BatchCode = 0;
                selectedRow.Batch = "";
                selectedRow.Qty = "0";
                selectedRow.Free = "0";
                selectedRow.Rate = 0;
            }
            // The code is stored before any validation runs, which is why each failing check below
            // has to overwrite it with 0.
            selectedRow.ProductCode = int.Parse(productcode);           

            List<KeyValuePair> Args = new List<KeyValuePair>();
            Args.Add(new KeyValuePair("@ProductCode", productcode));
            // Transaction id 18 queries across the multi-company code list; every other id uses
            // the single current company code.
            if (TransactionId == 18)
                Args.Add(new KeyValuePair("@companyCode", GlobalVariables.MulticompanyCodes));
            else
                Args.Add(new KeyValuePair("@companyCode", GlobalVariables.companyCode));

            // Only the first table and, below, only its first row are read; every column access
            // after this point assumes that row has the named column.
            DataTable dt = new DatabaseUtil().ExecuteDataSetProcedure("getProductData", Args, false).Tables[0];
            
            if (dt.Rows.Count > 0)
            {
               // SaveData is created here solely to call ValidateProductAllowedToTransaction with
               // the product row; a false result shows the screen caption for this transaction id
               // and rejects the product.
               SaveData save = new SaveData(1);
               if(!save.ValidateProductAllowedToTransaction(TransactionId,dt.Rows[0])){
                       AppMessages.DisplayAlertMessage("Product Not Allowed to do " + TransactionScreen.ScreenCaption[TransactionId]);
                       selectedRow.ProductCode = 0;
                       rtnValue  = false;
                       return rtnValue;
                }

                // When the CustomerBannedProduct flag is "1", ids 1, 7, 18 and 8 count matching
                // rows in Cust_BannedProduct for the header customer, header company and this
                // product with CBP_Flag 1; any count above 0 rejects.
                if (GlobalVariables.GetConfiguration("CustomerBannedProduct").Equals("1"))
                {
                    if (TransactionId == 1 || TransactionId == 7 || TransactionId == 18 || TransactionId == 8 )
                    {
                        int CBPprodCnt = CommonUtil.ConvertToInt(new DatabaseUtil().GetValue(" Select Count(0) from Cust_BannedProduct where CBP_CustCode=" + HeaderData.Code + " and CBP_Companyid=" + HeaderData.CompanyCode + " and CBP_prodCode=" + selectedRow.ProductCode + " and CBP_Flag=1", "0", false).ToString());
                        if (CBPprodCnt > 0)
                        {
                            AppMessages.DisplayAlertMessage("Product Banned For this Customer " + HeaderData.Name);
                            selectedRow.ProductCode = 0;
                            rtnValue = false;
                            return rtnValue;
                        }
                    }
                }

                // ConvertToInt turns an empty or non-numeric Prod_HSNCode into 0, so with
                // HSNCodeValidateinsales on, a product with no HSN code is refused for ids 1, 7
                // and 18.
                if (TransactionId == 1 || TransactionId == 7 || TransactionId == 18)
                {
                    if (GlobalVariables.GetConfiguration("HSNCodeValidateinsales").Equals("1") && CommonUtil.ConvertToInt(dt.Rows[0]["Prod_HSNCode"].ToString()).Equals(0))
                    {
                        AppMessages.DisplayAlertMessage("HSN Code Not Available in Product Master \nProduct Not Allowed to do " + TransactionScreen.ScreenCaption[TransactionId]);
                        selectedRow.ProductCode = 0;
                        rtnValue = false;
                        return rtnValue;
                    }
                }

                if (TransactionId == 8 || TransactionId == 7)
                {
                    // The (bool) cast needs Prod_IsFssai to hold a bit value; a flagged product is
                    // refused when the customer's FssaiNo is null, empty or shorter than 5
                    // characters.
                    if ((bool)dt.Rows[0]["Prod_IsFssai"] && GlobalVariables.GetConfiguration("SALFSSAIValidate").Equals("1"))
                    {
                        if (string.IsNullOrEmpty(HeaderData.FssaiNo) || HeaderData.FssaiNo.Length < 5)
                        {
                            AppMessages.DisplayAlertMessage("Fssai License Number not Available in Customer \n Fssai Product Not Allowed to do " + TransactionScreen.ScreenCaption[TransactionId]);
                            selectedRow.ProductCode = 0;
                            rtnValue = false;
                            return rtnValue;
                        }
                    }
                }

                // For ids 8, 7, 18 and 9 the product's company code is stored; for all other ids
                // the rack number is appended on a second line, e.g. "name\nRack :A3".
                selectedRow.ProductName = dt.Rows[0]["prod_name"].ToString();
                
                if (TransactionId == 8 || TransactionId == 7 || TransactionId == 18 || TransactionId == 9)
                {
                        selectedRow.CompanyCode = int.Parse(dt.Rows[0]["Prod_CompanyID"].ToString());

                        if (TransactionId == 18)
                        {
                            // Only id 18 looks up the company short name; when GetCompanyInfo
                            // returns null, CompanyShortName keeps its previous value.
                            DataRow drcompnay = GlobalVariables.GetCompanyInfo(selectedRow.CompanyCode);
                            if (drcompnay != null)
                            {
                                selectedRow.CompanyShortName = drcompnay["cmp_shortname"].ToString();
                            }
                        }

                }
                else {
                        selectedRow.ProductName += "\nRack :" + dt.Rows[0]["prod_rackno"];
                }

                selectedRow.ProdUOM = dt.Rows[0]["Prod_UOM"].ToString();
                selectedRow.ProdWeight = dt.Rows[0]["Prod_WeightPerUnit"].ToString();

                // These three fields are zeroed first so that values from a previously chosen
                // product do not remain when the branch below does not run.
                selectedRow.StkAffBulkItem = 0;
                selectedRow.BulkItemCode = 0;
                selectedRow.IsassembleProd =0;

                if (TransactionId == 7 || TransactionId == 18 || TransactionId == 9 || TransactionId == 1 )
                {
                    selectedRow.IsassembleProd = CommonUtil.ConvertToInt(dt.Rows[0]["Prdd_Isassemble"].ToString());
                    selectedRow.StkAffBulkItem = CommonUtil.ConvertToInt(dt.Rows[0]["Prod_BulkStkAff"].ToString());
                    // For a bulk stock-affecting product, both weight units come from the
                    // dbo.GetProductWeightUnit function. ProdWeight is overwritten by that result
                    // instead of keeping Prod_WeightPerUnit. Either value being 0 rejects the
                    // product.
                    if (selectedRow.StkAffBulkItem == 1)
                    {
                        selectedRow.BulkItemCode = CommonUtil.ConvertToInt(dt.Rows[0]["Prod_BulkItemCode"].ToString());
                        selectedRow.BulkWeightunit = CommonUtil.ConvertToDecimal(new DatabaseUtil().GetValue("Select dbo.GetProductWeightUnit('" + selectedRow.BulkItemCode + "',0)", "0",false).ToString());
                        selectedRow.ProdWeight = new DatabaseUtil().GetValue("Select dbo.GetProductWeightUnit('" + selectedRow.ProductCode + "',0)", "0",false).ToString();
                        if (selectedRow.BulkWeightunit == 0 || CommonUtil.ConvertToDecimal(selectedRow.ProdWeight) == 0)
                        {
                            AppMessages.DisplayAlertMessage("Weight Unit Not Found Please  Check it..");
                            selectedRow.ProductCode = 0;
                            rtnValue = false;
                            return rtnValue;                            
                        }                       
                    }
                }

                
                selectedRow.Packing = dt.Rows[0]["prod_pack"].ToString();
                selectedRow.EANCODE = dt.Rows[0]["Prod_EANCODE"].ToString();
                // With AllowMultiplePacking on, the packing text from prod_pack is replaced by the
                // packing column and PackingCode is set.
                if (GlobalVariables.GetConfiguration("AllowMultiplePacking").Equals("1"))
                {
                    selectedRow.PackingCode = int.Parse(dt.Rows[0]["packingcode"].ToString());
                    selectedRow.Packing = dt.Rows[0]["packing"].ToString();
                }
                selectedRow.BoxPacking = dt.Rows[0]["prod_boxpack"].ToString();
                selectedRow.BaseUnit = int.Parse(dt.Rows[0]["prod_baseunit"].ToString());
                selectedRow.BoxUnit = int.Parse(dt.Rows[0]["Prod_BoxUnit"].ToString());
                // A box unit of 0 is stored as 1, so BoxUnit never stays 0 on the row.
                if (selectedRow.BoxUnit == 0)
                {
                    selectedRow.BoxUnit = 1;
                }

                // HSNCode and HSNid hold the same numeric Prod_HSNCode, as text and as int, while
                // StrHSN takes the vcm_Code column.
                selectedRow.HSNCode = CommonUtil.ConvertToInt(dt.Rows[0]["Prod_HSNCode"].ToString()).ToString();
                selectedRow.HSNid = CommonUtil.ConvertToInt(dt.Rows[0]["Prod_HSNCode"].ToString());
                selectedRow.StrHSN = dt.Rows[0]["vcm_Code"].ToString();

                selectedRow.MustMRP = dt.Rows[0]["Prod_MustMRP"].ToString() == "1" ? true : false;

                selectedRow.MustExpiry = dt.Rows[0]["Prod_MustExpiry"].ToString() == "1" ? true : false;

                // decimal.Parse throws when Currentstock is null or empty, unlike the
                // ConvertToDecimal calls used elsewhere.
                selectedRow.CurrentFreeStock = decimal.Parse(dt.Rows[0]["Currentstock"].ToString());

                // For ids 2 and 23, DontAllowDiscount is the inverse of Prod_AllowPurDisc ("1"
                // gives false). PurAutoCalcRate additionally loads the retail and wholesale
                // margins.
                if (TransactionId == 2 || TransactionId == 23)
                {
                    selectedRow.DontAllowDiscount = dt.Rows[0]["Prod_AllowPurDisc"].ToString() == "1" ? false : true;

                    if (GlobalVariables.GetConfiguration("PurAutoCalcRate").Equals("1"))
                    {
                        selectedRow.RetailMargin = CommonUtil.ConvertToDecimal(dt.Rows[0]["Prdd_Retail_Margin"].ToString());
                        selectedRow.WholeSaleMargin = CommonUtil.ConvertToDecimal(dt.Rows[0]["Prdd_WholeSale_Margin"].ToString());
                    }

                }
                else
                {
                    // Here the column value is copied without inversion, unlike the branch for ids
                    // 2 and 23; the cast needs a bit value.
                    selectedRow.DontAllowDiscount = (bool)dt.Rows[0]["prod_allowanydisc"];
                }

                selectedRow.IsScheduleDrug = int.Parse(dt.Rows[0]["IsSchduled"].ToString());

                // A base unit of 0 or less is treated as 1 so the division cannot fail. For
                // example, a recent sales rate of 120 with base unit 10 gives Rate 12.
                int baseunit = selectedRow.BaseUnit > 0 ? selectedRow.BaseUnit : 1;
                selectedRow.Rate = decimal.Parse(dt.Rows[0]["PROD_Recent_salrate"].ToString()) / baseunit;
                selectedRow.MRPRate = decimal.Parse(dt.Rows[0]["prod_recent_MRP"].ToString());
                selectedRow.CostRate = decimal.Parse(dt.Rows[0]["Prod_Recent_CostRate"].ToString());

                selectedRow.MinBillingQty = dt.Rows[0]["Prod_MinBillQty"].ToString();
                selectedRow.MaxBillingQty = dt.Rows[0]["Prod_MaxBillQty"].ToString();
                selectedRow.allowDpcoDisc = CommonUtil.ConvertToInt(dt.Rows[0]["Prod_Dpco"].ToString());

                // For id 19, PTR and PTS keep whatever the row already had; the id 19 branch
                // further down divides by PTS / PTR.
                if (TransactionId != 19)
                {
                    selectedRow.PTR = CommonUtil.ConvertToDecimal(dt.Rows[0]["Prod_Recent_PTR"].ToString());
                    selectedRow.PTS = CommonUtil.ConvertToDecimal(dt.Rows[0]["Prod_recent_PTS"].ToString());
                }
                
                // For id 7 on a manual screen, IncreaseRatePerc is loaded only when that column is
                // present with a non-zero width, while Expenses always takes Prdd_NewItem as an
                // int.
                if (TransactionId == 7 && !AutoScreen) {
                    // ColumnWidth is read only when the property exists, so a missing property
                    // skips this line.
                    if(DataProperty.CurrentProperty("IncreaseRatePerc") != null && DataProperty.CurrentProperty("IncreaseRatePerc").ColumnWidth !=0)
                        selectedRow.IncreaseRatePerc = CommonUtil.ConvertToDecimal(dt.Rows[0]["prod_IncreaseRatePerc"].ToString());
                    selectedRow.Expenses = CommonUtil.ConvertToInt(dt.Rows[0]["Prdd_NewItem"].ToString());    
                }

                if (TransactionId == 1)
                {
                    selectedRow.DrugName = dt.Rows[0]["prod_drugname"].ToString();
                }

                selectedRow.Caseunit = CommonUtil.ConvertToInt(dt.Rows[0]["Prod_Caseunit"].ToString());
                // The cast throws when Prdd_AllowRateEdit is DBNull; the serial and weighing-scale
                // flags are true only when their column text is exactly "1".
                selectedRow.AllowRateEdit = (bool)dt.Rows[0]["Prdd_AllowRateEdit"];
                selectedRow.SerialProduct = dt.Rows[0]["Prod_Serial"].ToString().Equals("1") ? true : false;
                selectedRow.Weighingscales = dt.Rows[0]["Prod_Weighingscales"].ToString().Equals("1") ? true : false;
                
                if(TransactionId == 1  || TransactionId == 7 || TransactionId == 8  ||TransactionId == 9)
                {
                    if (GlobalVariables.GetConfiguration("BatchwiseSerial").Equals("1") && !AutoScreen)
                    {
                        if (selectedRow.SerialProduct)
                        {

                            // This sets IsReadOnly on the whole BatchSerial column, not on one
                            // cell, so editability follows the product selected most recently.
                            myGrid.Columns[DataProperty.CurrentProperty("BatchSerial").ColumnPosition].IsReadOnly = false;
                        }
                        else
                        {
                            myGrid.Columns[DataProperty.CurrentProperty("BatchSerial").ColumnPosition].IsReadOnly = true;
                        }
                    }
                }


                if (TransactionId == 1  || TransactionId == 7 || TransactionId == 18)
                {
                    if (!AutoScreen)
                    {
                        // AllowRatechangeinnewline sets the base editability of the Rate column.
                        // Because SALItemWiseRateEdit is checked afterwards, that flag's
                        // per-product AllowRateEdit result overrides it.
                        if (GlobalVariables.GetConfiguration("AllowRatechangeinnewline").Equals("0"))
                        {
                            myGrid.Columns[DataProperty.CurrentProperty("Rate").ColumnPosition].IsReadOnly = true;
                        }
                        else
                        {
                            myGrid.Columns[DataProperty.CurrentProperty("Rate").ColumnPosition].IsReadOnly = false;
                        }

                        if (GlobalVariables.GetConfiguration("SALItemWiseRateEdit").Equals("1"))
                        {
                            if (selectedRow.AllowRateEdit)
                                myGrid.Columns[DataProperty.CurrentProperty("Rate").ColumnPosition].IsReadOnly = false;
                            else
                                myGrid.Columns[DataProperty.CurrentProperty("Rate").ColumnPosition].IsReadOnly = true;
                        }
                    }
                }

                // In Add or Edit mode for ids 7 and 2, the IncreaseRatePerc column is made
                // editable; this method never sets it back to read-only.
                if (RowMode == (int)GlobalEnum.TransactionMode.Add || RowMode == (int)GlobalEnum.TransactionMode.Edit)
                {
                    if (TransactionId == 7 || TransactionId==2)
                    {
                        if (!AutoScreen && DataProperty.CurrentProperty("IncreaseRatePerc") != null) {
                            myGrid.Columns[DataProperty.CurrentProperty("IncreaseRatePerc").ColumnPosition].IsReadOnly = false;
                        }
                    }
                }

                //Sales Return and Purchase Return
                if (TransactionId == 20 || TransactionId == 9 || TransactionId== 5  || TransactionId ==29 || TransactionId == 28 || TransactionId == 30 || TransactionId==31)
                {
                    // Only id 20 with ExpiryRateBasedMRP uses MRP per base unit as the rate,
                    // falling back to the sales rate per base unit when MRP is 0; e.g. MRP 50 with
                    // base unit 10 gives Rate 5.
                    if (GlobalVariables.GetConfiguration("ExpiryRateBasedMRP").ToString().Equals("1") && TransactionId == 20)
                    {
                        if (selectedRow.MRPRate > 0)
                        {
                            selectedRow.Rate = selectedRow.MRPRate / baseunit;
                        }
                        else
                        {
                            selectedRow.Rate = CommonUtil.ConvertToDecimal(dt.Rows[0]["PROD_Recent_salrate"].ToString()) / baseunit;
                        }
                    }

                    
                    // The deduction percentage comes from configuration. ActRate prefers MRP and
                    // falls back to Rate. RetailMargin takes Rate as it stands at this point.
                    selectedRow.DedutPerc = CommonUtil.ConvertToDecimal(GlobalVariables.GetConfiguration("Ratededutperpercentage").ToString());
                    if (selectedRow.MRPRate > 0)
                        selectedRow.ActRate = selectedRow.MRPRate;
                    else
                        selectedRow.ActRate = selectedRow.Rate;
                            selectedRow.RetailMargin = selectedRow.Rate; 

                    // Ids 5, 28 and 31 override the values just set: no deduction, ActRate falls
                    // back to the recent purchase rate instead of Rate, and RetailMargin also
                    // becomes that purchase rate.
                    if(TransactionId == 5 || TransactionId == 28 || TransactionId== 31)
                    {
                        selectedRow.DedutPerc = 0;
                        if (selectedRow.MRPRate > 0)
                            selectedRow.ActRate = selectedRow.MRPRate;
                        else
                            selectedRow.ActRate = CommonUtil.ConvertToDecimal(dt.Rows[0]["PROD_Recent_purrate"].ToString());
                        selectedRow.RetailMargin = CommonUtil.ConvertToDecimal(dt.Rows[0]["PROD_Recent_purrate"].ToString());
                    }
                    
                }
                
                //Set Godown
                if (TransactionId == 9 || TransactionId == 29 || TransactionId ==30)
                {
                    // The product's own Godownid is used when non-zero; otherwise the default
                    // godown from Godown_Master is used. A missing default only shows an alert and
                    // leaves GodownCode 0, and the name lookup then runs with code 0.
                    if (CommonUtil.ConvertToInt(dt.Rows[0]["Godownid"].ToString()) == 0)
                    {
                        selectedRow.GodownCode = CommonUtil.ConvertToInt(new DatabaseUtil().GetValue(" Select Godown_code from Godown_Master where Godown_isdefault=1", "", false).ToString());
                        if (selectedRow.GodownCode == 0)
                        {
                            AppMessages.DisplayAlertMessage("Please Set Default Godown in Godown Master...!");
                        }
                    }
                    else
                    {
                        selectedRow.GodownCode = CommonUtil.ConvertToInt(dt.Rows[0]["Godownid"].ToString());
                    }

                    selectedRow.Godown = new DatabaseUtil().GetValue("Select Godown_Name from godown_master where godown_code=" + selectedRow.GodownCode, "", false).ToString();
                }
                
                //Set Godown for Purchase 
                if (TransactionId == 2 || TransactionId == 23 || TransactionId == 6 || TransactionId == 3 || TransactionId == 12 || TransactionId == 19 || (TransactionId == 22 && HeaderData.PurImportNo == 1))
                {
                   // For this purchase group (including id 22 when PurImportNo is 1), Rate becomes
                   // the recent purchase rate not divided by base unit. This replaces the
                   // sales-based rate set earlier, and MRP and cost rate are reloaded as well.
                   selectedRow.Rate = decimal.Parse(dt.Rows[0]["PROD_Recent_purrate"].ToString());
                   selectedRow.PRate = decimal.Parse(dt.Rows[0]["PROD_Recent_purrate"].ToString());
                   selectedRow.SRate = decimal.Parse(dt.Rows[0]["PROD_Recent_salrate"].ToString());
                   selectedRow.MRPRate = decimal.Parse(dt.Rows[0]["prod_recent_MRP"].ToString());
                   selectedRow.CostRate = decimal.Parse(dt.Rows[0]["Prod_Recent_CostRate"].ToString());
                   selectedRow.TaxCode = int.Parse(dt.Rows[0]["Prod_recent_PurTax"].ToString());
                   selectedRow.Taxtype = int.Parse(dt.Rows[0]["Ptaxtype"].ToString());
                   selectedRow.Tax = dt.Rows[0]["tax_description"].ToString();
                   selectedRow.ProdCatCode = CommonUtil.ConvertToInt(dt.Rows[0]["prod_catcode"].ToString());
                   selectedRow.STaxCode = int.Parse(dt.Rows[0]["Prod_recent_SalTax"].ToString());
                   selectedRow.STax = dt.Rows[0]["SalTax"].ToString();
                   selectedRow.MFR = dt.Rows[0]["Prod_MfrShortName"].ToString();
                   selectedRow.MfrCode = int.Parse(dt.Rows[0]["prod_mfrcode"].ToString());
                   // Marketby and MarketCode are filled from the same manufacturer columns as MFR
                   // and MfrCode.
                   selectedRow.Marketby = dt.Rows[0]["Prod_MfrShortName"].ToString();
                   selectedRow.MarketCode = int.Parse(dt.Rows[0]["prod_mfrcode"].ToString());
                   // Same godown choice as above: the product's godown, otherwise the default from
                   // Godown_Master, with an alert when neither exists.
                   if (CommonUtil.ConvertToInt(dt.Rows[0]["Godownid"].ToString()) == 0)
                   {
                       selectedRow.GodownCode = CommonUtil.ConvertToInt(new DatabaseUtil().GetValue(" Select Godown_code from Godown_Master where Godown_isdefault=1", "",false).ToString());
                       if (selectedRow.GodownCode == 0)
                       {
                           AppMessages.DisplayAlertMessage("Please Set Default Godown in Godown Master...!");
                       }
                   }
                   else {
                       selectedRow.GodownCode = CommonUtil.ConvertToInt(dt.Rows[0]["Godownid"].ToString());
                   }
                   selectedRow.Godown = new DatabaseUtil().GetValue("Select Godown_Name from godown_master where godown_code=" + selectedRow.GodownCode,"",false).ToString();

                   if (TransactionId == 3)
                       selectedRow.Reason = "OPEN";

                   // For id 19 a second getProductData call uses the row's ReasonCode as the
                   // product code. Only fields still 0 are filled from it, and rates are divided
                   // by PTS / PTR. E.g. sales rate 100 with PTS 80 and PTR 100 gives 100 / 0.8 =
                   // 125.
                   if (TransactionId == 19)
                   {
                       List<KeyValuePair> Argsm = new List<KeyValuePair>();
                       Argsm.Add(new KeyValuePair("@ProductCode", selectedRow.ReasonCode));
                       if (TransactionId == 18)
                           Argsm.Add(new KeyValuePair("@companyCode", GlobalVariables.MulticompanyCodes));
                       else
                           Argsm.Add(new KeyValuePair("@companyCode", GlobalVariables.companyCode));

                       DataTable dtm = new DatabaseUtil().ExecuteDataSetProcedure("getProductData", Argsm, false).Tables[0];

                       if (dtm.Rows.Count > 0)
                       {
                           if (selectedRow.Rate == 0)
                           {
                              selectedRow.Rate = decimal.Parse(dtm.Rows[0]["PROD_Recent_salrate"].ToString()) / (selectedRow.PTS / selectedRow.PTR);
                              selectedRow.SRate = selectedRow.Rate;
                           }
                           if (selectedRow.PRate == 0)
                           {
                               selectedRow.PRate = decimal.Parse(dtm.Rows[0]["PROD_Recent_purrate"].ToString()) / (selectedRow.PTS / selectedRow.PTR);
                           }
                           if (selectedRow.MRPRate == 0)
                           {
                               selectedRow.MRPRate = decimal.Parse(dtm.Rows[0]["prod_recent_MRP"].ToString()) / (selectedRow.PTS / selectedRow.PTR);
                           }
                           if (selectedRow.STaxCode == 0)
                           {
                               selectedRow.STaxCode = int.Parse(dtm.Rows[0]["Prod_recent_SalTax"].ToString());
                           }
                           if (selectedRow.TaxCode == 0)
                           {
                               selectedRow.TaxCode = int.Parse(dtm.Rows[0]["Prod_recent_PurTax"].ToString());
                               selectedRow.Taxtype = int.Parse(dt.Rows[0]["Ptaxtype"].ToString());
                           }
                           // Takes the latest batch of the ReasonCode product by descending batch
                           // id. prodexpr cuts the style 103 date (dd/mm/yyyy) down to "mm/"
                           // followed by the last two digits of the year.
                           DataTable dtbat = new DatabaseUtil().ExecuteQuery("select Top 1 *,substring(convert(varchar(10),Bat_Expiry,103),4,3)+substring(convert(varchar,year(Bat_Expiry)),3,2)  prodexpr" +
                               " from batch_master where Bat_prodcode=" + selectedRow.ReasonCode + " Order by bat_batchid desc", false);
                           if (dtbat.Rows.Count > 0)
                           {
                               selectedRow.Expiry = dtbat.Rows[0]["prodexpr"].ToString();
                               selectedRow.Batch = dtbat.Rows[0]["bat_batchno"].ToString();
                               // IsDcItem receives the source batch id, while BatchCode gets the
                               // highest batch id of the row's own ProductCode, or 0 when it has
                               // none.
                               selectedRow.IsDcItem = int.Parse(dtbat.Rows[0]["Bat_BatchId"].ToString());
                               selectedRow.BatchCode = int.Parse(new DatabaseUtil().GetValue("select isnull(max(bat_batchid),0) from batch_master where bat_prodcode=" + selectedRow.ProductCode, null, false).ToString());
                           }
                       }
                   }

                }
                else if (TransactionId == 10)
                {
                    // Id 10 keeps the undivided sales rate and fixes PRate, SRate and CostRate at
                    // 1.
                    selectedRow.Rate = decimal.Parse(dt.Rows[0]["PROD_Recent_salrate"].ToString());
                    selectedRow.PRate = 1;
                    selectedRow.SRate = 1;
                    selectedRow.MRPRate = CommonUtil.ConvertToDecimal(dt.Rows[0]["prod_recent_MRP"].ToString());
                    selectedRow.CostRate = 1;
                }
                else if (TransactionId == 4)
                {
                    // For id 4, the Batch field carries the manufacturer short name.
                    selectedRow.Batch = dt.Rows[0]["Prod_MfrShortName"].ToString();
                }
                else if (TransactionId == 1 || TransactionId == 7 || TransactionId == 18 || TransactionId == 8 || TransactionId == 11 || TransactionId==24)
                {
                    // The product's sales discount is used, falling back to the category discount
                    // when it is 0. With AutoLoadMinimumQty on, a positive minimum billing
                    // quantity is preloaded as Qty.
                    selectedRow.Discount = decimal.Parse(dt.Rows[0]["Prod_SalesDisc"].ToString());
                    if (selectedRow.Discount == 0)
                    {
                        selectedRow.Discount = CommonUtil.ConvertToDecimal(dt.Rows[0]["PCat_Discount"].ToString());
                    }

                    if (GlobalVariables.GetConfiguration("AutoLoadMinimumQty").Equals("1") && CommonUtil.ConvertToDecimal(selectedRow.MinBillingQty) > 0)
                    {
                        selectedRow.Qty = selectedRow.MinBillingQty;
                    }

                }
                else if (TransactionId == 13)
                {
                    // Ids 13 and 22 without import number take the sales tax as TaxCode; id 22
                    // with PurImportNo 1 was handled by the purchase branch, so these else-if
                    // branches give each id 22 row at most one path.
                    selectedRow.TaxCode = int.Parse(dt.Rows[0]["Prod_recent_SalTax"].ToString());
                    selectedRow.Taxtype = int.Parse(dt.Rows[0]["staxtype"].ToString());
                    selectedRow.Tax = dt.Rows[0]["SalTax"].ToString();
                }
                else if (TransactionId == 22 && HeaderData.PurImportNo == 0)
                {
                    selectedRow.TaxCode = int.Parse(dt.Rows[0]["Prod_recent_SalTax"].ToString());
                    selectedRow.Taxtype = int.Parse(dt.Rows[0]["staxtype"].ToString());
                    selectedRow.Tax = dt.Rows[0]["SalTax"].ToString();
                }
                if (TransactionId == 2)
                {
                    // For id 2, the pending quantity in QryTempPurDetail rows with no adjustment
                    // status is summed; the message is shown unless the result is "0" or empty.
                    string tmppurqty = new DatabaseUtil().GetValue("select sum(osd_qty) From QryTempPurDetail Where isnull(osd_adjStatus,'')=''" +
                        " and osd_product_code='" + selectedRow.ProductCode + "'", "0", false).ToString();
                    if (tmppurqty != "0" && !string.IsNullOrEmpty(tmppurqty))
                        ShowMessage("Pending temp Stock : " + tmppurqty);
                }


                if (GlobalVariables.GetConfiguration("TaxTakenBasedOnHSNCode").Equals("1"))
                {
                    // A failed HSN tax lookup clears the product for all ids except 2 and 23.
                    // After this block, rtnValue is only ever set to false, so no later step can
                    // turn a rejection back into acceptance.
                    rtnValue = SetTaxHSNCode(selectedRow);  
                    if (rtnValue == false)
                    {
                        if (TransactionId != 2 && TransactionId != 23)
                        {
                            selectedRow.ProductCode = 0;
                            selectedRow.ProductName = "";                            
                            rtnValue = false;
                        }else {
                            rtnValue = true; // Purchase and purchase return No HSN code validation need of usage
                        }
                    }
                }

                if (GlobalVariables.GetConfiguration("SalesMRPInRetails").Equals("1") && TransactionId == 1)
                {
                    // For id 1 with SalesMRPInRetails, the rate is taken out of MRP using the tax
                    // percentages left by the steps above, rounded to 2 places, then reduced by
                    // 0.01; e.g. MRP 118 at 9 + 9 gives 100.00 - 0.01 = 99.99.
                    selectedRow.Rate = Math.Round((selectedRow.MRPRate / (100 + selectedRow.TaxPercentage + selectedRow.CGSTPercentage)) * 100, 2) - CommonUtil.ConvertToDecimal("0.01");
                }


                if (HeaderData.IsCstCustomer)
                {
                    // A CST customer whose tax cannot be applied has the product cleared;
                    // processing continues with rtnValue false.
                    if (!SetCstTax(selectedRow))
                    {
                        selectedRow.ProductCode = 0;
                        selectedRow.ProductName = "";
                        rtnValue = false;
                    }
                }

                if (HeaderData.IsGSTExempted)
                {
                    // The same applies to GST-exempted customers: a failed SetGSTExempted clears
                    // the product and code but does not stop the method.
                    if (!SetGSTExempted(selectedRow))
                    {
                        selectedRow.ProductCode = 0;
                        selectedRow.ProductName = "";
                        rtnValue = false;
                    }
                }

                //Check Same Product already used Row Validation
                if (TransactionId == 33 || TransactionId == 1 || TransactionId == 7 || TransactionId == 18 || TransactionId == 2 || TransactionId == 23 || TransactionId == 32)
                {
                    if (TransDetailData != null && TransDetailData.Count > 0)
                    {
                        if (!AutoScreen)
                        {
                            // Looks for another row (different Sno) with the same product code.
                            // Any match shows its row serial and billed quantity, but only id 33
                            // actually rejects; the other ids merely warn.
                            TransactionData tdata = TransDetailData.FirstOrDefault(x => x.ProductCode == int.Parse(productcode) && x.Sno != selectedRow.Sno);
                            if (tdata != null)
                            {
                                AppMessages.DisplayAlertMessage("This Product Already Entered in Row " + tdata.RowSerial + "\n Billed Quantity " + tdata.Qty);
                                if (TransactionId == 33)
                                {
                                    selectedRow.ProductCode = 0;
                                    selectedRow.ProductName = "";
                                    rtnValue = false;
                                }
                            }
                        }
                        //fix Based Order Delivery product not allowed for fix (based product excuding)
                        if (TransactionId == 33 && !AutoScreen)
                        {
                            // For id 33, the product is rejected if any detail row, this one
                            // included, has a ProductCode equal to the header Code.
                            TransactionData tdata = TransDetailData.FirstOrDefault(x => x.ProductCode == HeaderData.Code);
                            if (tdata != null)
                            {
                                AppMessages.DisplayAlertMessage("Based Product  Not allowed...");
                                selectedRow.ProductCode = 0;
                                selectedRow.ProductName = "";
                                rtnValue = false;
                            }
                        }
                    }
                }


                //Document Type
                selectedRow.Producttype = CommonUtil.ConvertToInt(dt.Rows[0]["Prdd_Type"].ToString());
                // A product with a matrix group keeps only its plain name, dropping any rack line
                // appended earlier.
                selectedRow.MatrixGroup = CommonUtil.ConvertToInt(dt.Rows[0]["Prdd_MatrixCode"].ToString());
                if (selectedRow.MatrixGroup > 0)
                {
                    selectedRow.ProductName = dt.Rows[0]["prod_name"].ToString();
                }

                // IsMatrixopen is true only while the modal MatrixProduct dialog is open, so a
                // nested call during that dialog does not open a second one. Ids 2, 3 and 12 open
                // it for products of type 2 with a matrix code. Either outcome returns false: on
                // confirm the row operation is closed and the mode reset to Add, and on cancel the
                // product is cleared.
                if (!IsMatrixopen)
                {
                    if (TransactionId == 2 || TransactionId == 3 || TransactionId == 12)
                    {
                        if (CommonUtil.ConvertToInt(dt.Rows[0]["Prdd_Type"].ToString()) == 2 && CommonUtil.ConvertToInt(dt.Rows[0]["Prdd_MatrixCode"].ToString()) > 0)
                        {
                            IsMatrixopen = true;
                            MatrixProduct ss = new MatrixProduct(selectedRow,HeaderData,TransactionId,this);
                            ss.ShowDialog();
                            IsMatrixopen = false;
                            if (ss.RtnValue)
                            {
                                RowNavaigationActivated = false;
                                RowOperationFinished = true;
                                RowMode = (int)GlobalEnum.TransactionMode.Add;
                                SetIntialFocus();
                                rtnValue = false;
                            }else
                            {
                                selectedRow.ProductCode = 0;
                                selectedRow.ProductName = "";
                                rtnValue = false;
                            }
                        } 
                    }
                }
            }

            // Reached with true only when no check above set it to false, including the case where
            // getProductData found no product.
            return rtnValue;
        }


    }
}
