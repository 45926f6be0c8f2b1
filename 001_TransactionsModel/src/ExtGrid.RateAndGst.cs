/*
 * Picks a per-unit sale rate for a grid row and sets GST tax codes on it, using configuration
 * flags, the database, and the row and header objects. SetRate is the entry point for rates.
 * Depending on TransactionId, it applies a percentage increase, backs the rate out of MRP, or
 * walks the DtSalesRateSetting rows and calls, by reflection, the private Set*Rate method each row
 * names, keeping the first positive result. Those methods return a rate and report its source and
 * a suggested discount through the static StrRateFrom and Rateanddis, which SetRate clears before
 * it starts. SetTaxHSNCode resolves a type-3 tax from the product's HSN entry, SetIGSTTax maps the
 * row's current type-3 tax to the type-4 tax with the same combined percentage, and SetGSTExempted
 * loads a fixed exempt tax code. SetRate and each public method return false with an alert when
 * the row cannot proceed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.ComponentModel;
using GarreDor.Common;
using System.Data;
using System.Windows.Controls.Primitives;

namespace TransactionsModel
{
    /// <summary>
    /// Interaction logic for ExtGrid.xaml
    /// </summary>
    public partial class ExtGrid
    {
        #region Custom Rate Selection

        /// <summary>
        /// Converts the row price named by BillingOn ("MRP", "PTR", "PTS" or "Purchase Rate") into
        /// a per-base-unit rate. A null BillingOn, an unmatched value, or MRP billing with no
        /// positive MRP returns 0. SetRate invokes it with two extra arguments, BillingOn and
        /// BillingMRPDeductPer, that no other setting receives.
        /// </summary>
        private decimal SetCategoryRate(TransactionData selectedRow, TransactionHeaderData HeaderData, int TransactionId, string BillingOn, int BillingMRPDeductPer)
        {
            decimal Rate = 0;

            if (BillingOn != null)
            {
                decimal MRPRateAmt, DeductAmt;
                // A BaseUnit of zero or less is treated as 1, so the divisions below never divide
                // by zero.
                int BaseUnit = selectedRow.BaseUnit > 0 ? selectedRow.BaseUnit : 1;
                if (BillingOn.Equals("MRP") && selectedRow.MRPRate > 0)
                {
                    // With a deduction percent, the MRP per base unit is reduced by that percent:
                    // MRP 120, BaseUnit 12 and 10% give 10 - 1 = 9.
                    if (BillingMRPDeductPer > 0)
                    {
                        MRPRateAmt = selectedRow.MRPRate / BaseUnit;
                        DeductAmt = (MRPRateAmt * BillingMRPDeductPer / 100);
                        Rate = MRPRateAmt - DeductAmt;
                    }
                    else
                    {
                        // Without a deduction, the row's Rate is written directly here and the
                        // method returns 0, so SetRate moves on to its next setting.
                        selectedRow.Rate = selectedRow.MRPRate / BaseUnit;
                    }
                }
                else if (BillingOn.Equals("PTR"))
                {
                    if (selectedRow.PTR > 0)
                    {
                        StrRateFrom = "Rate Taken from Category(PTR)";
                        Rate = selectedRow.PTR / BaseUnit;
                    }
                    else
                    {
                        // A zero PTR only shows an alert, and the method still returns 0.
                        AppMessages.DisplayAlertMessage("PTR is Zero.");
                    }
                }
                else if (BillingOn.Equals("PTS"))
                {
                    if (selectedRow.PTS > 0)
                    {
                        StrRateFrom = "Rate Taken from Category(PTS)";
                        Rate = selectedRow.PTS / BaseUnit;
                    }
                    else
                    {
                        AppMessages.DisplayAlertMessage("PTS is Zero.");
                    }
                }
                else if (BillingOn.Equals("Purchase Rate"))
                {
                    // The purchase rate is returned even when it is zero; SetRate ignores a zero
                    // result.
                    Rate = selectedRow.PRate / BaseUnit;
                }
            }
            return Rate;
        }

        /// <summary>
        /// When RateFromPriceLevel is "1", looks up a sales rate through the GetProductRate
        /// procedure. The customer's price level is tried first, the category price level only when
        /// the customer has none, and a level-0 lookup last when AlwaysRateFromPriceLevel is "1"
        /// and no rate has been found. Each hit records its source text and, when the row has no
        /// discount yet, stores the level's discount percent in Rateanddis.
        /// </summary>
        private decimal SetPriceLevelRate(TransactionData selectedRow, TransactionHeaderData HeaderData, int TransactionId)
        {
            decimal Rate = 0;
            if (GlobalVariables.GetConfiguration("RateFromPriceLevel").Equals("1"))
            {
                if (HeaderData.pricelevelID != 0)
                {
                    List<KeyValuePair> lstComPara = new List<KeyValuePair>();
                    lstComPara.Add(new KeyValuePair("@productcode", selectedRow.ProductCode));
                    // When SkipMRPonRatefrompricelevel is "1", MRP 0 is sent to the procedure;
                    // otherwise the row's MRP is sent when positive, else 0.
                    if (GlobalVariables.GetConfiguration("SkipMRPonRatefrompricelevel").Equals("1"))
                    {
                        lstComPara.Add(new KeyValuePair("@mrp", "0"));
                    }
                    else if (selectedRow.MRPRate > 0)
                    {
                        lstComPara.Add(new KeyValuePair("@mrp", selectedRow.MRPRate));
                    }
                    else
                    {
                        lstComPara.Add(new KeyValuePair("@mrp", "0"));
                    }
                    lstComPara.Add(new KeyValuePair("@billdate", CommonUtil.GetDate(HeaderData.BillDate)));
                    lstComPara.Add(new KeyValuePair("@seqno", HeaderData.pricelevelID));
                    // Only the first returned row is read.
                    DataTable dt = new DatabaseUtil().ExecuteDataSetProcedure("GetProductRate", lstComPara).Tables[0];
                    if (dt.Rows.Count > 0)
                    {
                        StrRateFrom = "Rate Taken from PriceLevel(Customer)";
                        Rate = CommonUtil.ConvertToDecimal(dt.Rows[0]["pld_salrate"].ToString());
                        if (selectedRow.Discount == 0)
                        {
                            Rateanddis = CommonUtil.ConvertToDecimal(dt.Rows[0]["pld_discpercent"].ToString());
                        }
                    }
                }
                // This lookup is skipped whenever a customer price level exists, even if that
                // lookup found no row; in that case only the fallback below can supply a rate.
                if (HeaderData.CatpricelevelID != 0 && HeaderData.pricelevelID == 0)
                {
                    List<KeyValuePair> lstComPara = new List<KeyValuePair>();
                    lstComPara.Add(new KeyValuePair("@productcode", selectedRow.ProductCode));
                    if (GlobalVariables.GetConfiguration("SkipMRPonRatefrompricelevel").Equals("1"))
                    {
                        lstComPara.Add(new KeyValuePair("@mrp", "0"));
                    }
                    else if (selectedRow.MRPRate > 0)
                    {
                        lstComPara.Add(new KeyValuePair("@mrp", selectedRow.MRPRate));
                    }
                    else
                    {
                        lstComPara.Add(new KeyValuePair("@mrp", "0"));
                    }
                    lstComPara.Add(new KeyValuePair("@billdate", CommonUtil.GetDate(HeaderData.BillDate)));
                    lstComPara.Add(new KeyValuePair("@seqno", HeaderData.CatpricelevelID));
                    DataTable dt = new DatabaseUtil().ExecuteDataSetProcedure("GetProductRate", lstComPara).Tables[0];
                    if (dt.Rows.Count > 0)
                    {
                        StrRateFrom = "Rate Taken from PriceLevel(Category)";
                        Rate = CommonUtil.ConvertToDecimal(dt.Rows[0]["pld_salrate"].ToString());
                        if (selectedRow.Discount == 0)
                        {
                            Rateanddis = CommonUtil.ConvertToDecimal(dt.Rows[0]["pld_discpercent"].ToString());
                        }
                    }
                }
                // Rate is still 0 here when neither level matched, or when a matched level's
                // pld_salrate was 0.
                if (GlobalVariables.GetConfiguration("AlwaysRateFromPriceLevel").Equals("1") && Rate == 0)
                {
                    List<KeyValuePair> lstComPara = new List<KeyValuePair>();
                    lstComPara.Add(new KeyValuePair("@productcode", selectedRow.ProductCode));
                    if (GlobalVariables.GetConfiguration("SkipMRPonRatefrompricelevel").Equals("1"))
                    {
                        lstComPara.Add(new KeyValuePair("@mrp", "0"));
                    }
                    else
                    {
                        // Unlike the two lookups above, the row's MRP is passed as it stands,
                        // including zero.
                        lstComPara.Add(new KeyValuePair("@mrp", selectedRow.MRPRate));
                    }
                    lstComPara.Add(new KeyValuePair("@billdate", CommonUtil.GetDate(HeaderData.BillDate)));
                    // Sequence 0 is sent as the price level for this fallback lookup.
                    lstComPara.Add(new KeyValuePair("@seqno", "0"));
                    DataTable dt = new DatabaseUtil().ExecuteDataSetProcedure("GetProductRate", lstComPara).Tables[0];
                    if (dt.Rows.Count > 0)
                    {
                        StrRateFrom = "Rate Taken from PriceLevel(Always)";
                        Rate = CommonUtil.ConvertToDecimal(dt.Rows[0]["pld_salrate"].ToString());
                        if (selectedRow.Discount == 0)
                        {
                            Rateanddis = CommonUtil.ConvertToDecimal(dt.Rows[0]["pld_discpercent"].ToString());
                        }
                    }
                }
            }
            return Rate;
        }

        /// <summary>
        /// Raises a base rate by a percentage, but only for TransactionId 7 and only when the
        /// product's category has pcat_allowrateincrease set to "1". The percentage is the first
        /// nonzero of three sources, tried in order: the product, the header's IncRateper, then the
        /// customer master. HeaderData.PurBillarea picks the base: cost, purchase, MRP (falling
        /// back to the sales rate when MRP is not positive), or the sales rate for any other value.
        /// </summary>
        private decimal SetIncreaseRate(TransactionData selectedRow, TransactionHeaderData HeaderData, int TransactionId)
        {
            decimal Rate = 0;
            string buyrate = new DatabaseUtil().GetValue("Select  pcat_allowrateincrease from prod_category where PCat_Code in (Select Prod_Catcode from product_master  where Prod_code='"
                + SqlText(selectedRow.ProductCode) + "')").ToString();
            // The category query runs for every transaction type, before TransactionId is checked.
            if (buyrate == "1" && TransactionId == 7)
            {
                decimal IncRateper = 0;
                decimal prod_IncreaseRatePerc = decimal.Parse(new DatabaseUtil().GetValue("Select  prod_IncreaseRatePerc from product_master where   Prod_code='"
                    + SqlText(selectedRow.ProductCode) + "'", "0").ToString());
                if (prod_IncreaseRatePerc != 0)
                {
                    IncRateper = prod_IncreaseRatePerc;
                }
                else if (HeaderData.IncRateper != 0)
                {
                    IncRateper = HeaderData.IncRateper;
                }
                else if (HeaderData.IncRateper == 0)
                {
                    IncRateper = decimal.Parse(new DatabaseUtil().GetValue("Select  cus_IncreaseRatePerc from customer_master where   cus_code='"
                        + SqlText(HeaderData.Code) + "'", "0").ToString());
                }
                // An empty PurBillarea is filled from IncRatePercDefault and stays on the header
                // for later rows.
                if (string.IsNullOrEmpty(HeaderData.PurBillarea))
                {
                    HeaderData.PurBillarea = GlobalVariables.GetConfiguration("IncRatePercDefault");
                }
                bool IsRateIncreased = false;
                if (IncRateper != 0)
                {
                    IsRateIncreased = true;
                }
                // With dntSkipIncreaseRate set to "1", the rate is computed even at 0%, so the
                // result is just the base rate per unit.
                if (GlobalVariables.GetConfiguration("dntSkipIncreaseRate").Equals("1") && IsRateIncreased == false)
                {
                    IsRateIncreased = true;
                }
                if (IsRateIncreased)
                {
                    StrRateFrom = "IncreaseRate For " + HeaderData.PurBillarea + " " + IncRateper.ToString() + " % ";
                    decimal OldRate, IncRate;
                    int BaseUnit = selectedRow.BaseUnit > 0 ? selectedRow.BaseUnit : 1;
                    if (HeaderData.PurBillarea.Equals("COST"))
                    {
                        OldRate = selectedRow.CostRate / BaseUnit;
                    }
                    else if (HeaderData.PurBillarea.Equals("PUR"))
                    {
                        OldRate = selectedRow.PRate / BaseUnit;
                    }
                    else if (HeaderData.PurBillarea.Equals("MRP"))
                    {
                        if (selectedRow.MRPRate > 0)
                        {
                            OldRate = selectedRow.MRPRate / BaseUnit;
                        }
                        else
                        {
                            OldRate = selectedRow.SRate / BaseUnit;
                        }
                    }
                    else
                    {
                        OldRate = selectedRow.SRate / BaseUnit;
                    }

                    // Example: SRate 240, BaseUnit 2 and 5% give OldRate 120, IncRate 6 and Rate
                    // 126.
                    IncRate = OldRate * (IncRateper / 100);
                    Rate = OldRate + IncRate;
                }
            }

            return Rate;
        }
        /// <summary>
        /// When SRateFrmQuotation is "1", returns the rate from the most recent quotation line (by
        /// qd_billdate) for this customer, product and exact MRP. It returns 0 when no line is
        /// found or that line's rate is 0.
        /// </summary>
        private decimal SetQuotationRate(TransactionData selectedRow, TransactionHeaderData HeaderData, int TransactionId)
        {
            decimal Rate = 0;
            if (GlobalVariables.GetConfiguration("SRateFrmQuotation").Equals("1"))
            {
                decimal SRate = CommonUtil.ConvertToDecimal(new DatabaseUtil().GetValue("Select top 1 qd_Rate from quotation_detail D " +
                    "inner join quotation_header H on H.qh_seqno=D.qd_seqno where  h.qh_Customercode='" + SqlText(HeaderData.Code) + "' and D.qd_product_code='" + SqlText(selectedRow.ProductCode) + "'" +
                    " and D.qd_mrp='" + SqlText(selectedRow.MRPRate) + "' Order by qd_billdate desc ", "0").ToString());
                if (SRate != 0)
                {
                    StrRateFrom = "Rate Taken from Quotation";
                    Rate = SRate;
                }
            }
            return Rate;
        }
        /// <summary>
        /// When SRateFrmSalOrder is "1" and the row came from a sales order (OrderSeqno above 0),
        /// returns that order line's rate for the product within the current company and year. A
        /// null rate reads as 0 through isnull, and non-positive rates are ignored.
        /// </summary>
        private decimal SetOrderRate(TransactionData selectedRow, TransactionHeaderData HeaderData, int TransactionId)
        {
            decimal Rate = 0;
            if (GlobalVariables.GetConfiguration("SRateFrmSalOrder").Equals("1") && selectedRow.OrderSeqno > 0)
            {
                string Srate = new DatabaseUtil().GetValue("Select isnull(Sod_Rate,0) From Salesorder_detail Where  sod_product_code='" + SqlText(selectedRow.ProductCode) +
                  "' and sod_seqno='" + selectedRow.OrderSeqno + "'  and sod_CompanyID='" + SqlText(GlobalVariables.companyCode) +
                  "' and sod_tranyear='" + SqlText(GlobalVariables.TranYear) + "'", "0").ToString();
                if (CommonUtil.ConvertToDecimal(Srate) > 0)
                {
                    StrRateFrom = "Rate Taken from Sales Order";
                    Rate = CommonUtil.ConvertToDecimal(Srate);
                }
            }
            return Rate;
        }
        /// <summary>
        /// For TransactionId 7 with GetrecentsalesRate set to "1", returns the rate of the last
        /// sale of this product to this customer. The newest bill date comes first, and the higher
        /// seqno breaks ties.
        /// </summary>
        private decimal SetRecentRate(TransactionData selectedRow, TransactionHeaderData HeaderData, int TransactionId)
        {
            decimal Rate = 0;
            if (GlobalVariables.GetConfiguration("GetrecentsalesRate").Equals("1") && TransactionId == 7)
            {
                decimal SRate = CommonUtil.ConvertToDecimal(new DatabaseUtil().GetValue("Select top 1 sd_Rate from Sales_detail D Where  sd_custcode='" + SqlText(HeaderData.Code) +
                    "' and sd_product_code='" + SqlText(selectedRow.ProductCode) + "' Order by sd_billdate desc,sd_seqno desc", "0").ToString());
                // Any nonzero value is returned here, but SetRate only applies positive ones.
                if (SRate != 0)
                {
                    Rate = SRate;
                    StrRateFrom = "Rate Taken from Recent Sales";
                }
            }
            return Rate;
        }
        /// <summary>
        /// When RateFromGrade is "1", returns PGrd_SRate from the GetGradeRate procedure for the
        /// customer's grade, the product and the company.
        /// </summary>
        private decimal SetGradeRate(TransactionData selectedRow, TransactionHeaderData HeaderData, int TransactionId)
        {
            decimal Rate = 0;
            if (GlobalVariables.GetConfiguration("RateFromGrade").Equals("1"))
            {
                // A zero grade on the header is looked up from the customer master and cached on
                // the header, so later rows skip the query once a grade is found. A customer whose
                // grade is still 0 gets no grade rate.
                if (HeaderData.CusGrade == 0)
                {
                    HeaderData.CusGrade = CommonUtil.ConvertToInt(new DatabaseUtil().GetValue("Select  Cus_Grade from customer_master where   cus_code='"
                    + SqlText(HeaderData.Code) + "'", "0").ToString());
                }
                if (HeaderData.CusGrade > 0)
                {
                    List<KeyValuePair> lstComPara = new List<KeyValuePair>();
                    lstComPara.Add(new KeyValuePair("@productcode", selectedRow.ProductCode));
                    lstComPara.Add(new KeyValuePair("@GradeCode", HeaderData.CusGrade));
                    lstComPara.Add(new KeyValuePair("@CompanyCode", GlobalVariables.companyCode));
                    DataTable dt = new DatabaseUtil().ExecuteDataSetProcedure("GetGradeRate", lstComPara).Tables[0];
                    if (dt.Rows.Count > 0)
                    {
                        Rate = CommonUtil.ConvertToDecimal(dt.Rows[0]["PGrd_SRate"].ToString());
                        StrRateFrom = "Rate Taken from Customer Grade";
                    }
                }
            }
            return Rate;
        }

        /// <summary>
        /// When RateFromQtyRange is "1" and the row quantity is positive, asks GetQtyRaneRate for a
        /// rate matching the product, quantity, company and customer. It also takes the returned
        /// discount percent when the row has no discount.
        /// </summary>
        private decimal SetQtyRateRate(TransactionData selectedRow, TransactionHeaderData HeaderData, int TransactionId)
        {
            decimal Rate = 0;
            if (GlobalVariables.GetConfiguration("RateFromQtyRange").Equals("1") && CommonUtil.ConvertToDecimal(selectedRow.Qty) > 0)
            {
                List<KeyValuePair> lstComPara = new List<KeyValuePair>();
                lstComPara.Add(new KeyValuePair("@productcode", selectedRow.ProductCode));
                lstComPara.Add(new KeyValuePair("@Qty", selectedRow.Qty));
                lstComPara.Add(new KeyValuePair("@CompanyCode", GlobalVariables.companyCode));
                lstComPara.Add(new KeyValuePair("@CustCode", HeaderData.Code));
                DataTable dt = new DatabaseUtil().ExecuteDataSetProcedure("GetQtyRaneRate", lstComPara).Tables[0];
                if (dt.Rows.Count > 0)
                {
                    Rate = CommonUtil.ConvertToDecimal(dt.Rows[0]["QRR_Rate"].ToString());
                    if (selectedRow.Discount == 0)
                    {
                        Rateanddis = CommonUtil.ConvertToDecimal(dt.Rows[0]["QRR_DisPre"].ToString());
                    }
                    StrRateFrom = "Rate Taken from Qty Range";
                }
            }
            return Rate;
        }

        /// <summary>
        /// Text naming where the current rate came from. Each rate setting writes it, and SetRate
        /// shows it in LabRateFrom. It is static, so one value is shared by every ExtGrid instance.
        /// </summary>
        public static string StrRateFrom
        {
            get
            {
                return _StrRateFrom;
            }
            set
            {
                _StrRateFrom = value;
            }
        }

        /// <summary>
        /// Discount percent suggested by the setting that supplied the rate; SetRate copies it to
        /// the row only when the row discount is 0. Like StrRateFrom it is static, and neither is
        /// reset between settings inside SetRate's loop. A value left by a setting that returned 0
        /// therefore stays until a later setting overwrites it.
        /// </summary>
        public static decimal Rateanddis
        {
            get
            {
                return _Rateanddis;
            }
            set
            {
                _Rateanddis = value;
            }
        }

        /// <summary>
        /// Sets selectedRow.Rate according to TransactionId and configuration, then rejects the row
        /// when the rate is not positive. Transactions 1, 7, 18 and 8 use the increase-percent
        /// path, the MRP back-out or the rate-setting chain. Transactions 11 and 26 copy a stored
        /// rate chosen by configuration. Any other TransactionId keeps its rate and only gets the
        /// final check.
        /// </summary>
        private bool SetRate(TransactionData selectedRow)
        {
            bool Continue = true;
            // These are cleared first so that source text and discount from a previous row are not
            // reused.
            StrRateFrom = "";
            Rateanddis = 0;
            if (TransactionId == 1
                || TransactionId == 7
                || TransactionId == 18
                || TransactionId == 8)
            {
                // For auto-batch rows of TransactionId 7, a per-row IncreaseRatePerc overrides the
                // setting chain. The previous Rate is kept in oldRate, and the base is picked by
                // PurBillarea as in SetIncreaseRate.
                if (CheckIsAutoBatch() && TransactionId == 7 && selectedRow.IncreaseRatePerc > 0)
                {
                    selectedRow.oldRate = selectedRow.Rate;
                    if (string.IsNullOrEmpty(HeaderData.PurBillarea))
                    {
                        HeaderData.PurBillarea = GlobalVariables.GetConfiguration("IncRatePercDefault");
                    }
                    decimal OldRate = 0, IncRate;
                    int BaseUnit = selectedRow.BaseUnit > 0 ? selectedRow.BaseUnit : 1;
                    if (HeaderData.PurBillarea.Equals("COST"))
                    {
                        OldRate = selectedRow.CostRate / BaseUnit;
                    }
                    else if (HeaderData.PurBillarea.Equals("PUR"))
                    {
                        OldRate = selectedRow.PRate / BaseUnit;
                    }
                    else if (HeaderData.PurBillarea.Equals("MRP"))
                    {
                        if (selectedRow.MRPRate > 0)
                        {
                            OldRate = selectedRow.MRPRate / BaseUnit;
                        }
                        else
                        {
                            OldRate = selectedRow.SRate / BaseUnit;
                        }
                    }
                    else
                    {
                        OldRate = selectedRow.SRate / BaseUnit;
                    }
                    IncRate = OldRate * (selectedRow.IncreaseRatePerc / 100);
                    selectedRow.Rate = OldRate + IncRate;
                }
                else if (GlobalVariables.GetConfiguration("SalesMRPInRetails").Equals("1") && TransactionId == 1)
                {
                    // Removes both tax percentages from MRP and subtracts 0.01: MRP 118 with 9%
                    // and 9% gives round(118 / 118 * 100, 2) - 0.01 = 99.99.
                    selectedRow.Rate = Math.Round(((selectedRow.MRPRate / (100 + selectedRow.TaxPercentage + selectedRow.CGSTPercentage)) * 100), 2) - CommonUtil.ConvertToDecimal("0.01");
                }
                else if (DtSalesRateSetting != null && DtSalesRateSetting.Rows.Count > 0 && RowMode != 2)
                {
                    // Rows are tried in table order; the first setting that returns a positive
                    // rate wins, and the loop stops.
                    foreach (DataRow dr in DtSalesRateSetting.Rows)
                    {
                        try
                        {
                            Type thisType = this.GetType();
                            // SRS_Function must name a private instance method of this class; an
                            // unknown name yields null and is skipped.
                            System.Reflection.MethodInfo theMethod = thisType.GetMethod(dr["SRS_Function"].ToString(), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

                            if (theMethod != null)
                            {
                                string Rate = "0";
                                if (dr["SRS_Function"].ToString() == "SetCategoryRate")
                                {
                                    // Every setting other than SetCategoryRate must accept exactly
                                    // the three arguments passed below; otherwise Invoke throws
                                    // and the catch logs it.
                                    Rate = theMethod.Invoke(this, new object[] { selectedRow, HeaderData, TransactionId, BillingOn, BillingMRPDeductPer }).ToString();
                                }
                                else
                                {
                                    Rate = theMethod.Invoke(this, new object[] { selectedRow, HeaderData, TransactionId }).ToString();
                                }
                                if (CommonUtil.ConvertToDecimal(Rate) > 0)
                                {
                                    // The label is updated only when the screen is not AutoScreen
                                    // and the setting reported a source.
                                    if (StrRateFrom != "" && !AutoScreen)
                                    {
                                        LabRateFrom.Text = StrRateFrom;
                                    }
                                    selectedRow.Rate = CommonUtil.ConvertToDecimal(Rate);
                                    if (selectedRow.Discount == 0 && Rateanddis != 0)
                                    {
                                        selectedRow.Discount = Rateanddis;
                                    }
                                    break;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failing setting is logged, and the loop continues with the next
                            // row.
                            CommonUtil.WriteErrorLog("SetRate Setting", ex.ToString());
                        }
                    }
                }
            }
            else if (TransactionId == 11)
            {
                // For TransactionId 11, STORate picks the cost or purchase rate; any other value
                // leaves the row's rate unchanged.
                string STORate = GlobalVariables.GetConfiguration("STORate");
                if (!string.IsNullOrEmpty(STORate) && STORate.Equals("COST"))
                {
                    selectedRow.Rate = selectedRow.CostRate;
                }
                else if (!string.IsNullOrEmpty(STORate) && STORate.Equals("PUR"))
                {
                    selectedRow.Rate = selectedRow.PRate;
                }
            }
            else if (TransactionId == 26)
            {
                // For TransactionId 26, GodownBatchRate picks the purchase, sales or MRP rate,
                // copied without dividing by BaseUnit.
                string GodownBatchRate = GlobalVariables.GetConfiguration("GodownBatchRate");
                if (!string.IsNullOrEmpty(GodownBatchRate) && GodownBatchRate.Equals("PUR"))
                {
                    selectedRow.Rate = selectedRow.PRate;
                }
                else if (!string.IsNullOrEmpty(GodownBatchRate) && GodownBatchRate.Equals("SAL"))
                {
                    selectedRow.Rate = selectedRow.SRate;
                }
                else if (!string.IsNullOrEmpty(GodownBatchRate) && GodownBatchRate.Equals("MRP"))
                {
                    if (selectedRow.MRPRate > 0)
                    {
                        selectedRow.Rate = selectedRow.MRPRate;
                    }
                    else
                    {
                        selectedRow.Rate = selectedRow.SRate;
                    }
                    // The MRP choice also switches the row to the first zero tax of kind "P"
                    // returned for the header's CST flag.
                    DataTable dtZeroTax = CommonUtil.GetZeroTax("P", HeaderData.IsCstCustomer);
                    if (dtZeroTax != null && dtZeroTax.Rows.Count > 0)
                    {
                        selectedRow.TaxCode = int.Parse(dtZeroTax.Rows[0]["tax_code"].ToString());
                        selectedRow.Tax = dtZeroTax.Rows[0]["tax_description"].ToString();
                        selectedRow.Taxtype = int.Parse(dtZeroTax.Rows[0]["tax_type"].ToString());
                    }
                }
            }

            // This check applies to every transaction type. A zero or negative rate clears the
            // batch so it must be chosen again, and false tells the caller to stop.
            if (selectedRow.Rate <= 0)
            {
                AppMessages.DisplayAlertMessage(null, "Can't Bill this Batch, Rate Should be Greater than Zero", 2);
                selectedRow.BatchCode = 0;
                selectedRow.Batch = "";
                Continue = false;
            }

            return Continue;
        }

        #endregion

        #region GSTMethods

        /// <summary>
        /// For TransactionId 7, 18, 8, 9 and 20 with TaxTakenBasedOnHSNCode set to "1", puts a
        /// fixed sales tax on the row: code 102, or 134 when the header marks a CST customer. If
        /// that code is missing from tax_master, the row's tax is cleared and false is returned.
        /// Other transactions return true with the row untouched.
        /// </summary>
        public bool SetGSTExempted(TransactionData selectedRow)
        {
            bool Continue = true;
            if (TransactionId == 7 ||
                TransactionId == 18 ||
                TransactionId == 8 ||
                TransactionId == 9
                || TransactionId == 20)
            {
                if (GlobalVariables.GetConfiguration("TaxTakenBasedOnHSNCode").Equals("1"))
                {
                    string TaxCode = "102";
                    if (HeaderData.IsCstCustomer)
                    {
                        TaxCode = "134";
                    }
                    DataTable dt = new DatabaseUtil().ExecuteQuery("Select * from tax_master  where  tax_Code='" + TaxCode + "' and tax_taxfor='S'", false);
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        selectedRow.TaxCode = int.Parse(dt.Rows[0]["tax_code"].ToString());
                        selectedRow.Tax = dt.Rows[0]["tax_description"].ToString();
                        selectedRow.Taxtype = int.Parse(dt.Rows[0]["tax_type"].ToString());
                    }
                    else
                    {
                        selectedRow.TaxCode = 0;
                        selectedRow.Tax = "";
                        selectedRow.Taxtype = 0;
                        AppMessages.DisplayAlertMessage(null, "GST Exempted Tax Not Available in Tax Master.", 2);
                        Continue = false;
                    }
                }
            }
            return Continue;
        }

        /// <summary>
        /// Sets the row's type-3 tax from the product's HSN entry in Vatcommodity_master. It
        /// returns false with an alert when the HSN code is empty or "0", or has no tax mapped.
        /// When no matching tax row is found, the row's tax stays as it was and the method still
        /// returns true.
        /// </summary>
        public bool SetTaxHSNCode(TransactionData selectedRow)
        {
            bool Continue = true;

            // With two or more rows in TranData, HSN tax is applied only when the reference tax
            // type is 3 or 4: the header's in RowMode 2, otherwise the first row's. With zero or
            // one row it always proceeds.
            if (TranData.Count != 1 && TranData.Count != 0)
            {
                if (RowMode == 2 && HeaderData.TaxType != 3 && HeaderData.TaxType != 4)
                {
                    return true;
                }
                else if (RowMode != 2 && TranData[0].Taxtype != 3 && TranData[0].Taxtype != 4)
                {
                    return true;
                }
            }
            if (selectedRow.HSNCode == "0" || selectedRow.HSNCode == "")
            {
                AppMessages.DisplayAlertMessage(null, "HSN Code Not Available in Product Master \n" + selectedRow.ProductName, 2);
                return false;
            }
            // A result of 0 stops the row, and the message shows the entry's Vcm_Code rather than
            // its id.
            int TaxCode = CommonUtil.ConvertToInt(new DatabaseUtil().GetValue("Select Vcm_taxCode From Vatcommodity_master where VCM_ID='" + SqlText(selectedRow.HSNCode) + "'", "0").ToString());
            if (TaxCode == 0)
            {
                string HSNCode = new DatabaseUtil().GetValue("Select Vcm_Code From Vatcommodity_master where VCM_ID='" + SqlText(selectedRow.HSNCode) + "'", "0").ToString();
                AppMessages.DisplayAlertMessage(null, HSNCode + " HSN Code Tax Not Mapped...", 2);
                return false;

            }
            if (TransactionId == 1 ||
           TransactionId == 7 ||
           TransactionId == 18 ||
           TransactionId == 8 ||
           TransactionId == 9 ||
           TransactionId == 5 ||
           TransactionId == 2 ||
           TransactionId == 20 ||
           TransactionId == 23 ||
           TransactionId == 11 ||
           TransactionId == 12 ||
           TransactionId == 6 ||
           TransactionId == 13 ||
           TransactionId == 14 ||
           TransactionId == 22 ||
           TransactionId == 26 ||
           TransactionId == 29 ||
           TransactionId == 28 ||
           TransactionId == 30 ||
           TransactionId == 31)
            {
                // The purchase-side transactions listed here use tax_taxfor "P"; all others in the
                // list above use "S".
                string TaxFor = TransactionId == 5 ||
                    TransactionId == 2 ||
                     TransactionId == 23 ||
                     TransactionId == 12 ||
                     TransactionId == 6 ||
                     TransactionId == 26 ||
                     TransactionId == 29 ||
                     TransactionId == 31
                    ? "P" : "S";
                // For 20 and 22, PurImportNo 0 or 1 chooses sales or purchase; any other value
                // keeps "S".
                if ((TransactionId == 20 || TransactionId == 22) && HeaderData.PurImportNo == 0)
                {
                    TaxFor = "S";
                }
                else if ((TransactionId == 20 || TransactionId == 22) && HeaderData.PurImportNo == 1)
                {
                    TaxFor = "P";
                }
                DataTable dt;
                if (TaxFor == "P")
                {
                    // Purchase taxes are matched by combined percentage: any type-3 purchase tax
                    // whose vat + CGST + cess equals that of the HSN's mapped tax. Code 102 is
                    // excluded in both queries.
                    dt = new DatabaseUtil().ExecuteQuery("Select * from tax_master where tax_type=3 and (tax_vat+tax_CGST+tax_cess) " +
                   "in (Select (tax_vat+tax_CGST+tax_cess) from tax_master where tax_type=3   and  tax_code in (Select Vcm_taxCode From Vatcommodity_master " +
                   "  where VCM_ID='" + SqlText(selectedRow.HSNCode) + "')) and tax_taxfor='" + TaxFor + "' and tax_code<>102", false);
                }
                else
                {
                    dt = new DatabaseUtil().ExecuteQuery("Select * from tax_master where tax_type=3 and tax_Code in (Select Vcm_taxCode From Vatcommodity_master " +
                "where VCM_ID='" + SqlText(selectedRow.HSNCode) + "') and tax_taxfor='" + TaxFor + "' and tax_code<>102", false);
                }

                // Only the first row is used when several taxes match.
                if (dt != null && dt.Rows.Count > 0)
                {
                    selectedRow.TaxCode = int.Parse(dt.Rows[0]["tax_code"].ToString());
                    selectedRow.Tax = dt.Rows[0]["tax_description"].ToString();
                    selectedRow.Taxtype = int.Parse(dt.Rows[0]["tax_type"].ToString());
                    selectedRow.TaxPercentage = Convert.ToDecimal(dt.Rows[0]["tax_vat"].ToString());
                    selectedRow.CGSTPercentage = Convert.ToDecimal(dt.Rows[0]["tax_cgst"].ToString());
                }
                // For TransactionId 2, 23, 12 and 26, the matching sales tax is also stored in
                // STaxCode and STax.
                if (TransactionId == 2 ||
                    TransactionId == 23 || TransactionId == 12 || TransactionId == 26)
                {
                    DataTable dt1 = new DatabaseUtil().ExecuteQuery("Select * from tax_master where tax_type=3 and tax_Code in (Select Vcm_taxCode From Vatcommodity_master " +
                        "where VCM_ID='" + SqlText(selectedRow.HSNCode) + "') and tax_taxfor='S' and tax_code<>102", false);
                    if (dt1 != null && dt1.Rows.Count > 0)
                    {
                        selectedRow.STaxCode = int.Parse(dt1.Rows[0]["tax_code"].ToString());
                        selectedRow.STax = dt1.Rows[0]["tax_description"].ToString();
                    }
                }

            }
            return Continue;
        }

        /// <summary>
        /// Replaces the row's tax with the type-4 tax whose tax_vat equals vat + CGST of the row's
        /// current type-3 tax, with the same cess and the same tax_taxfor. It only matches when
        /// selectedRow.TaxCode is already a type-3 code, such as one set by SetTaxHSNCode. Example:
        /// a type-3 tax of 9% + 9% with no cess maps to a type-4 tax of 18% with no cess.
        /// </summary>
        public bool SetIGSTTax(TransactionData selectedRow)
        {
            // This list lacks 26, so TransactionId 26 uses "S" here, while SetTaxHSNCode uses "P"
            // for it.
            string TaxFor = TransactionId == 5 ||
                 TransactionId == 2 ||
                  TransactionId == 23 ||
                  TransactionId == 12 ||
                  TransactionId == 6 ||
                 TransactionId == 29 ||
                 TransactionId == 31
                 ? "P" : "S";
            if ((TransactionId == 20 || TransactionId == 22) && HeaderData.PurImportNo == 0)
            {
                TaxFor = "S";
            }
            else if ((TransactionId == 20 || TransactionId == 22) && HeaderData.PurImportNo == 1)
            {
                TaxFor = "P";
            }
            bool Continue = true;
            DataTable dt = new DatabaseUtil().ExecuteQuery("Select * from tax_master  where " +
                "tax_vat in (Select tax_vat+tax_CGST from tax_master where tax_type=3   and  tax_code='" + selectedRow.TaxCode + "' and tax_taxfor='" + TaxFor + "' ) and   " +
                "tax_cess in (Select tax_cess from tax_master where tax_type=3   and  tax_code='" + selectedRow.TaxCode + "' and tax_taxfor='" + TaxFor + "' ) and tax_type=4 and tax_taxfor='" + TaxFor + "' ", false);
            if (dt != null && dt.Rows.Count > 0)
            {
                selectedRow.TaxCode = int.Parse(dt.Rows[0]["tax_code"].ToString());
                selectedRow.Tax = dt.Rows[0]["tax_description"].ToString();
                selectedRow.Taxtype = int.Parse(dt.Rows[0]["tax_type"].ToString());
            }
            else
            {
                // With no match, the row's tax is cleared and false is returned.
                selectedRow.TaxCode = 0;
                selectedRow.Tax = "";
                selectedRow.Taxtype = 0;
                AppMessages.DisplayAlertMessage(null, "IGST Tax Not Available in Tax Master.", 2);
                Continue = false;
            }
            return Continue;
        }
        #endregion
    }
}
