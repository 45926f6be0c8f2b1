/*
 * Holds one entry-grid line as observable properties. Every setter stores its value and raises
 * PropertyChanged with the property's own name, even when the value has not changed. That way a
 * bound view sees each assignment, including the ones Calculations makes. Calculations reads Qty,
 * Rate, the three discount percents and the two tax percents. It then writes DiscountAmount,
 * SchDiscountAmount, CashDiscAmt, TaxAmount and Amount back through these setters, rounded to
 * DecimalPlaces. SaveData reads ProductCode, Sno, Seqno, CompanyCode and those amounts to check,
 * total and store the line. ResetCurrentData empties the line in place by reflection, so the same
 * object stays bound.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace GarreDor.Common
{
    /// <summary>
    /// One line of a transaction (sales, purchase, order ...): what the entry grid shows and edits,
    /// what SaveData works the amounts out on and saves. Quantities are kept as the text typed.
    /// </summary>
    public class TransactionData : INotifyPropertyChanged
    {
        /// <summary>The transaction ids the sales checks name.</summary>
        public enum TransactionCode { SALE = 1, PUR = 2, CASHSALE = 7, B2B = 11, MSALE = 18, ADJQPUR = 23 }

        /// <summary>
        /// Raised once per setter call, on the thread that made the assignment.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>The decimal places Calculations rounds this line's amounts to.</summary>
        internal int DecimalPlaces = 2;

        /// <summary>
        /// Leaves DecimalPlaces at 2, so the amounts round to cents.
        /// </summary>
        public TransactionData()
        {
        }

        /// <summary>
        /// decimalPlaces goes to Math.Round unchanged. It must lie between 0 and 28, or every later
        /// Calculations run throws ArgumentOutOfRangeException.
        /// </summary>
        public TransactionData(int decimalPlaces)
        {
            DecimalPlaces = decimalPlaces;
        }

        /// <summary>
        /// The handler is copied to a local first. A subscriber removed between the null check and
        /// the call then cannot cause a NullReferenceException.
        /// </summary>
        private void Changed(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        private string _AccountName;
        public string AccountName { get { return _AccountName; } set { _AccountName = value; Changed("AccountName"); } }
        private decimal _ActRate;
        public decimal ActRate { get { return _ActRate; } set { _ActRate = value; Changed("ActRate"); } }
        private decimal _ActualCostRate;
        public decimal ActualCostRate { get { return _ActualCostRate; } set { _ActualCostRate = value; Changed("ActualCostRate"); } }
        private int _allowDpcoDisc;
        public int allowDpcoDisc { get { return _allowDpcoDisc; } set { _allowDpcoDisc = value; Changed("allowDpcoDisc"); } }
        private bool _AllowRateEdit;
        public bool AllowRateEdit { get { return _AllowRateEdit; } set { _AllowRateEdit = value; Changed("AllowRateEdit"); } }
        private decimal _Amount;
        /// <summary>
        /// Written by Calculations as the line's net. With Qty "10", Rate 50, Discount 10,
        /// SchDiscount 5, CashDiscPerc 2, tax 12 % and TaxInclusive 0, the values run as follows.
        /// The gross is 500 and DiscountAmount is 50. SchDiscountAmount is 22.50 and CashDiscAmt is
        /// 8.55, which leaves a taxable 418.95. TaxAmount is 50.27 and Amount is 469.22.
        /// CalculateTotal sums this into the header NetAmount.
        /// </summary>
        public decimal Amount { get { return _Amount; } set { _Amount = value; Changed("Amount"); } }
        private int _BaseUnit;
        /// <summary>
        /// Saved as sod_baseunit. Nothing in SaveData or Calculations uses it to scale the
        /// quantity.
        /// </summary>
        public int BaseUnit { get { return _BaseUnit; } set { _BaseUnit = value; Changed("BaseUnit"); } }
        private string _Batch;
        public string Batch { get { return _Batch; } set { _Batch = value; Changed("Batch"); } }
        private int _BatchCode;
        /// <summary>
        /// Saved as sod_batchcode of the sales order line.
        /// </summary>
        public int BatchCode { get { return _BatchCode; } set { _BatchCode = value; Changed("BatchCode"); } }
        private string _BatchSerial;
        public string BatchSerial { get { return _BatchSerial; } set { _BatchSerial = value; Changed("BatchSerial"); } }
        private int _BatchSerialID;
        public int BatchSerialID { get { return _BatchSerialID; } set { _BatchSerialID = value; Changed("BatchSerialID"); } }
        private decimal _BilledQty;
        public decimal BilledQty { get { return _BilledQty; } set { _BilledQty = value; Changed("BilledQty"); } }
        private string _BoxPacking;
        public string BoxPacking { get { return _BoxPacking; } set { _BoxPacking = value; Changed("BoxPacking"); } }
        private int _BoxUnit;
        public int BoxUnit { get { return _BoxUnit; } set { _BoxUnit = value; Changed("BoxUnit"); } }
        private int _Bulkbatchid;
        public int Bulkbatchid { get { return _Bulkbatchid; } set { _Bulkbatchid = value; Changed("Bulkbatchid"); } }
        private int _BulkItemCode;
        public int BulkItemCode { get { return _BulkItemCode; } set { _BulkItemCode = value; Changed("BulkItemCode"); } }
        private decimal _BulkWeightunit;
        public decimal BulkWeightunit { get { return _BulkWeightunit; } set { _BulkWeightunit = value; Changed("BulkWeightunit"); } }
        private int _Caseunit;
        public int Caseunit { get { return _Caseunit; } set { _Caseunit = value; Changed("Caseunit"); } }
        private decimal _CashDiscAmt;
        /// <summary>
        /// The third discount. It is taken on what remains after DiscountAmount and
        /// SchDiscountAmount, so the three percents compound rather than add. CalculateTotal adds
        /// all three amounts into the header DiscountAmount.
        /// </summary>
        public decimal CashDiscAmt { get { return _CashDiscAmt; } set { _CashDiscAmt = value; Changed("CashDiscAmt"); } }
        private decimal _CashDiscPerc;
        public decimal CashDiscPerc { get { return _CashDiscPerc; } set { _CashDiscPerc = value; Changed("CashDiscPerc"); } }
        private decimal _CGSTPercentage;
        /// <summary>
        /// Added to TaxPercentage to give one tax rate. When both are 0 and TaxCode is above 0,
        /// SaveCurrentRow reloads both from tax_master first.
        /// </summary>
        public decimal CGSTPercentage { get { return _CGSTPercentage; } set { _CGSTPercentage = value; Changed("CGSTPercentage"); } }
        private int _CompanyCode;
        /// <summary>
        /// 0 means the line has no company yet. SaveCurrentRow and SaveTransaction then use the
        /// header's company. CalculateCompanyWiseSummary groups the lines by this value, one bill
        /// per company.
        /// </summary>
        public int CompanyCode { get { return _CompanyCode; } set { _CompanyCode = value; Changed("CompanyCode"); } }
        private string _CompanyShortName;
        public string CompanyShortName { get { return _CompanyShortName; } set { _CompanyShortName = value; Changed("CompanyShortName"); } }
        private decimal _CostRate;
        public decimal CostRate { get { return _CostRate; } set { _CostRate = value; Changed("CostRate"); } }
        private decimal _CurrentFreeStock;
        public decimal CurrentFreeStock { get { return _CurrentFreeStock; } set { _CurrentFreeStock = value; Changed("CurrentFreeStock"); } }
        private decimal _CurrentStock;
        public decimal CurrentStock { get { return _CurrentStock; } set { _CurrentStock = value; Changed("CurrentStock"); } }
        private decimal _DedutPerc;
        public decimal DedutPerc { get { return _DedutPerc; } set { _DedutPerc = value; Changed("DedutPerc"); } }
        private decimal _Discount;
        /// <summary>
        /// A percent of the gross (Qty × Rate), not an amount. Calculations works out
        /// DiscountAmount from it.
        /// </summary>
        public decimal Discount { get { return _Discount; } set { _Discount = value; Changed("Discount"); } }
        private decimal _DiscountAmount;
        public decimal DiscountAmount { get { return _DiscountAmount; } set { _DiscountAmount = value; Changed("DiscountAmount"); } }
        private bool _DontAllowDiscount;
        public bool DontAllowDiscount { get { return _DontAllowDiscount; } set { _DontAllowDiscount = value; Changed("DontAllowDiscount"); } }
        private string _DrugName;
        public string DrugName { get { return _DrugName; } set { _DrugName = value; Changed("DrugName"); } }
        private string _DtSerialCode;
        public string DtSerialCode { get { return _DtSerialCode; } set { _DtSerialCode = value; Changed("DtSerialCode"); } }
        private string _DueQty;
        /// <summary>
        /// Text, like Qty. SaveDueQty parses it with the invariant culture, and text that does not
        /// parse is stored as 0.
        /// </summary>
        public string DueQty { get { return _DueQty; } set { _DueQty = value; Changed("DueQty"); } }
        private string _EANCODE;
        public string EANCODE { get { return _EANCODE; } set { _EANCODE = value; Changed("EANCODE"); } }
        private int _Editable = 1;
        /// <summary>
        /// Starts at 1. ResetCurrentData sets every int property to 0, and that includes this one.
        /// </summary>
        public int Editable { get { return _Editable; } set { _Editable = value; Changed("Editable"); } }
        private int _Expenses;
        public int Expenses { get { return _Expenses; } set { _Expenses = value; Changed("Expenses"); } }
        private string _Expiry;
        public string Expiry { get { return _Expiry; } set { _Expiry = value; Changed("Expiry"); } }
        private string _Free;
        /// <summary>
        /// Counted with Qty in SaveCurrentRow's check that quantity plus free is above 0. The gross
        /// uses Qty alone, so a line with only free goods passes the check but gets every amount 0.
        /// </summary>
        public string Free { get { return _Free; } set { _Free = value; Changed("Free"); } }
        private string _Godown;
        public string Godown { get { return _Godown; } set { _Godown = value; Changed("Godown"); } }
        private int _GodownCode;
        public int GodownCode { get { return _GodownCode; } set { _GodownCode = value; Changed("GodownCode"); } }
        private string _HSNCode;
        public string HSNCode { get { return _HSNCode; } set { _HSNCode = value; Changed("HSNCode"); } }
        private int _HSNid;
        public int HSNid { get { return _HSNid; } set { _HSNid = value; Changed("HSNid"); } }
        private decimal _IncreaseRatePerc;
        public decimal IncreaseRatePerc { get { return _IncreaseRatePerc; } set { _IncreaseRatePerc = value; Changed("IncreaseRatePerc"); } }
        private int _IsassembleProd;
        public int IsassembleProd { get { return _IsassembleProd; } set { _IsassembleProd = value; Changed("IsassembleProd"); } }
        private int _IsDcItem;
        public int IsDcItem { get { return _IsDcItem; } set { _IsDcItem = value; Changed("IsDcItem"); } }
        private bool _IsReadOnly;
        public bool IsReadOnly { get { return _IsReadOnly; } set { _IsReadOnly = value; Changed("IsReadOnly"); } }
        private int _IsScheduleDrug;
        public int IsScheduleDrug { get { return _IsScheduleDrug; } set { _IsScheduleDrug = value; Changed("IsScheduleDrug"); } }
        private string _lessQty;
        public string lessQty { get { return _lessQty; } set { _lessQty = value; Changed("lessQty"); } }
        private string _Marketby;
        public string Marketby { get { return _Marketby; } set { _Marketby = value; Changed("Marketby"); } }
        private int _MarketCode;
        public int MarketCode { get { return _MarketCode; } set { _MarketCode = value; Changed("MarketCode"); } }
        private string _Matrixcode;
        public string Matrixcode { get { return _Matrixcode; } set { _Matrixcode = value; Changed("Matrixcode"); } }
        private int _MatrixGroup;
        public int MatrixGroup { get { return _MatrixGroup; } set { _MatrixGroup = value; Changed("MatrixGroup"); } }
        private string _MaxBillingQty;
        public string MaxBillingQty { get { return _MaxBillingQty; } set { _MaxBillingQty = value; Changed("MaxBillingQty"); } }
        private string _MFR;
        public string MFR { get { return _MFR; } set { _MFR = value; Changed("MFR"); } }
        private int _MfrCode;
        public int MfrCode { get { return _MfrCode; } set { _MfrCode = value; Changed("MfrCode"); } }
        private string _MFRDate;
        public string MFRDate { get { return _MFRDate; } set { _MFRDate = value; Changed("MFRDate"); } }
        private string _MinBillingQty;
        public string MinBillingQty { get { return _MinBillingQty; } set { _MinBillingQty = value; Changed("MinBillingQty"); } }
        private decimal _MRPRate;
        /// <summary>
        /// Saved as sod_mrp. Calculations ignores it and prices on Rate only.
        /// </summary>
        public decimal MRPRate { get { return _MRPRate; } set { _MRPRate = value; Changed("MRPRate"); } }
        private bool _MustExpiry;
        public bool MustExpiry { get { return _MustExpiry; } set { _MustExpiry = value; Changed("MustExpiry"); } }
        private bool _MustMRP;
        public bool MustMRP { get { return _MustMRP; } set { _MustMRP = value; Changed("MustMRP"); } }
        private string _Offer;
        public string Offer { get { return _Offer; } set { _Offer = value; Changed("Offer"); } }
        private decimal _oldRate;
        public decimal oldRate { get { return _oldRate; } set { _oldRate = value; Changed("oldRate"); } }
        private string _OrderNo;
        public string OrderNo { get { return _OrderNo; } set { _OrderNo = value; Changed("OrderNo"); } }
        private int _OrderSeqno;
        public int OrderSeqno { get { return _OrderSeqno; } set { _OrderSeqno = value; Changed("OrderSeqno"); } }
        private string _Packing;
        public string Packing { get { return _Packing; } set { _Packing = value; Changed("Packing"); } }
        private int _PackingCode;
        public int PackingCode { get { return _PackingCode; } set { _PackingCode = value; Changed("PackingCode"); } }
        private decimal _PRate;
        public decimal PRate { get { return _PRate; } set { _PRate = value; Changed("PRate"); } }
        private int _ProdCatCode;
        public int ProdCatCode { get { return _ProdCatCode; } set { _ProdCatCode = value; Changed("ProdCatCode"); } }
        private int _ProductCode;
        /// <summary>
        /// A value of 0 or below means no product. SaveCurrentRow then returns false, and
        /// CalculateTotal leaves the line out of both header totals.
        /// </summary>
        public int ProductCode { get { return _ProductCode; } set { _ProductCode = value; Changed("ProductCode"); } }
        private string _ProductName;
        public string ProductName { get { return _ProductName; } set { _ProductName = value; Changed("ProductName"); } }
        private int _Producttype;
        public int Producttype { get { return _Producttype; } set { _Producttype = value; Changed("Producttype"); } }
        private string _ProdUOM;
        public string ProdUOM { get { return _ProdUOM; } set { _ProdUOM = value; Changed("ProdUOM"); } }
        private string _ProdWeight;
        public string ProdWeight { get { return _ProdWeight; } set { _ProdWeight = value; Changed("ProdWeight"); } }
        private decimal _ProfitPercent;
        public decimal ProfitPercent { get { return _ProfitPercent; } set { _ProfitPercent = value; Changed("ProfitPercent"); } }
        private decimal _ProfitValue;
        public decimal ProfitValue { get { return _ProfitValue; } set { _ProfitValue = value; Changed("ProfitValue"); } }
        private decimal _PTR;
        public decimal PTR { get { return _PTR; } set { _PTR = value; Changed("PTR"); } }
        private decimal _PTS;
        public decimal PTS { get { return _PTS; } set { _PTS = value; Changed("PTS"); } }
        private string _Qty;
        /// <summary>
        /// Kept as typed and parsed with NumberStyles.Any under the invariant culture. "1,000"
        /// reads as 1000, "2.5" as 2.5, and empty or unparseable text as 0.
        /// </summary>
        public string Qty { get { return _Qty; } set { _Qty = value; Changed("Qty"); } }
        private string _QtyFrmFree;
        public string QtyFrmFree { get { return _QtyFrmFree; } set { _QtyFrmFree = value; Changed("QtyFrmFree"); } }
        private decimal _Rate;
        /// <summary>
        /// The price per unit before discounts. It includes tax when TaxInclusive is 1.
        /// </summary>
        public decimal Rate { get { return _Rate; } set { _Rate = value; Changed("Rate"); } }
        private string _Reason;
        public string Reason { get { return _Reason; } set { _Reason = value; Changed("Reason"); } }
        private int _ReasonCode;
        public int ReasonCode { get { return _ReasonCode; } set { _ReasonCode = value; Changed("ReasonCode"); } }
        private string _RefNo;
        public string RefNo { get { return _RefNo; } set { _RefNo = value; Changed("RefNo"); } }
        private string _Remarks;
        public string Remarks { get { return _Remarks; } set { _Remarks = value; Changed("Remarks"); } }
        private int _Removable = 1;
        /// <summary>
        /// Starts at 1 and, like Editable, becomes 0 after ResetCurrentData.
        /// </summary>
        public int Removable { get { return _Removable; } set { _Removable = value; Changed("Removable"); } }
        private decimal _RetailMargin;
        public decimal RetailMargin { get { return _RetailMargin; } set { _RetailMargin = value; Changed("RetailMargin"); } }
        private int _RowSerial;
        public int RowSerial { get { return _RowSerial; } set { _RowSerial = value; Changed("RowSerial"); } }
        private string _SACCode;
        public string SACCode { get { return _SACCode; } set { _SACCode = value; Changed("SACCode"); } }
        private decimal _SalDisPerc;
        public decimal SalDisPerc { get { return _SalDisPerc; } set { _SalDisPerc = value; Changed("SalDisPerc"); } }
        private decimal _SchDiscount;
        /// <summary>
        /// A percent taken on the gross after DiscountAmount, not on the full gross.
        /// </summary>
        public decimal SchDiscount { get { return _SchDiscount; } set { _SchDiscount = value; Changed("SchDiscount"); } }
        private decimal _SchDiscountAmount;
        public decimal SchDiscountAmount { get { return _SchDiscountAmount; } set { _SchDiscountAmount = value; Changed("SchDiscountAmount"); } }
        private int _Seqno;
        /// <summary>
        /// The saved bill's seqno. A value of 0 makes ChkBillMode return false, so a line that has
        /// never been saved always passes the edit and delete checks.
        /// </summary>
        public int Seqno { get { return _Seqno; } set { _Seqno = value; Changed("Seqno"); } }
        private bool _SerialProduct;
        public bool SerialProduct { get { return _SerialProduct; } set { _SerialProduct = value; Changed("SerialProduct"); } }
        private int _ShowColorIndicatorLevel;
        public int ShowColorIndicatorLevel { get { return _ShowColorIndicatorLevel; } set { _ShowColorIndicatorLevel = value; Changed("ShowColorIndicatorLevel"); } }
        private int _Sno;
        /// <summary>
        /// Together with the header's seqno, identifies the stored detail row that SaveDueQty
        /// updates. It is written as sod_sno.
        /// </summary>
        public int Sno { get { return _Sno; } set { _Sno = value; Changed("Sno"); } }
        private decimal _SRate;
        public decimal SRate { get { return _SRate; } set { _SRate = value; Changed("SRate"); } }
        private string _STax;
        public string STax { get { return _STax; } set { _STax = value; Changed("STax"); } }
        private int _STaxCode;
        public int STaxCode { get { return _STaxCode; } set { _STaxCode = value; Changed("STaxCode"); } }
        private int _StkAffBulkItem;
        public int StkAffBulkItem { get { return _StkAffBulkItem; } set { _StkAffBulkItem = value; Changed("StkAffBulkItem"); } }
        private string _StrHSN;
        public string StrHSN { get { return _StrHSN; } set { _StrHSN = value; Changed("StrHSN"); } }
        private string _Tax;
        public string Tax { get { return _Tax; } set { _Tax = value; Changed("Tax"); } }
        private decimal _TaxAmount;
        public decimal TaxAmount { get { return _TaxAmount; } set { _TaxAmount = value; Changed("TaxAmount"); } }
        private int _TaxCode;
        /// <summary>
        /// The tax_master code used to look up TaxPercentage and CGSTPercentage. The lookup is
        /// skipped when either percent is already set.
        /// </summary>
        public int TaxCode { get { return _TaxCode; } set { _TaxCode = value; Changed("TaxCode"); } }
        private int _TaxInclusive;
        /// <summary>
        /// Only the value 1 means the rate includes tax. Then TaxAmount is the tax inside the
        /// taxable value, and Amount is that value unchanged. With taxable 112 and tax 12 %,
        /// TaxAmount is 112 − 112 × 100 / 112 = 12 and Amount is 112. Any other value adds the tax
        /// on top.
        /// </summary>
        public int TaxInclusive { get { return _TaxInclusive; } set { _TaxInclusive = value; Changed("TaxInclusive"); } }
        private decimal _TaxPercentage;
        /// <summary>
        /// A plain percent, so 12 means 12 %.
        /// </summary>
        public decimal TaxPercentage { get { return _TaxPercentage; } set { _TaxPercentage = value; Changed("TaxPercentage"); } }
        private int _Taxtype;
        public int Taxtype { get { return _Taxtype; } set { _Taxtype = value; Changed("Taxtype"); } }
        private bool _Weighingscales;
        public bool Weighingscales { get { return _Weighingscales; } set { _Weighingscales = value; Changed("Weighingscales"); } }
        private decimal _WholeSaleMargin;
        public decimal WholeSaleMargin { get { return _WholeSaleMargin; } set { _WholeSaleMargin = value; Changed("WholeSaleMargin"); } }
        private List<Productkit> _Productkit;
        /// <summary>
        /// The component lines of a kit product. ResetCurrentData sets this to null, not to an
        /// empty list.
        /// </summary>
        public List<Productkit> Productkit { get { return _Productkit; } set { _Productkit = value; Changed("Productkit"); } }

        /// <summary>Clears the product, batch, quantity, rate and amount values of the line; its Sno and RowSerial stay.</summary>
        public void ResetCurrentData()
        {
            // Sno and RowSerial are saved before the loop, because the loop resets them to 0 like
            // every other int.
            int sno = Sno, rowSerial = RowSerial;
            // GetProperties returns only the public properties. The DecimalPlaces field and the
            // PropertyChanged subscribers are left untouched.
            foreach (System.Reflection.PropertyInfo p in GetType().GetProperties())
            {
                if (p.CanWrite)
                {
                    // Value types become their default (0, false or 0m), and strings and lists
                    // become null. Each assignment goes through the setter, so PropertyChanged
                    // fires once for every property.
                    p.SetValue(this, p.PropertyType.IsValueType ? System.Activator.CreateInstance(p.PropertyType) : null, null);
                }
            }
            // Restoring through the setters raises PropertyChanged again with the kept values.
            Sno = sno;
            RowSerial = rowSerial;
        }
    }
}
