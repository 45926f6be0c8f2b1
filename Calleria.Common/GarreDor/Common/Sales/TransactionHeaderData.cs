/*
 * Holds the header of a transaction entry as plain settable properties, and both constructors
 * start from the state ClearData sets. ClearData resets every public property by reflection, then
 * writes the few values that must not stay at their type defaults.
 */
using System.Data;

namespace GarreDor.Common
{
    /// <summary>
    /// The header of a transaction being entered: the party, the bill, the settings the entry rules
    /// read, and the totals SaveData.CalculateTotal works out from the lines.
    /// </summary>
    public class TransactionHeaderData
    {
        public TransactionHeaderData()
        {
            ClearData();
        }

        /// <summary>decimalPlace: the decimal places the amounts are rounded to.</summary>
        public TransactionHeaderData(int decimalPlace) : this()
        {
            // this() has already run ClearData, which set 2, so the argument overwrites that
            // default instead of being overwritten by it.
            decimalplace = decimalPlace;
        }

        public string BankName { get; set; }
        public string BillDate { get; set; }
        public int Billno { get; set; }
        public string CashDiscountPerc { get; set; }
        public int CatpricelevelID { get; set; }
        public string ChequeNo { get; set; }
        public int Code { get; set; }
        public int CompanyCode { get; set; }
        public decimal CreditLimit { get; set; }
        public decimal CstTaxPercent { get; set; }
        public int CusGrade { get; set; }
        public string DCNos { get; set; }
        /// <summary>
        /// Set to 2 by ClearData unless the int constructor supplies another value.
        /// </summary>
        public int decimalplace { get; set; }
        public string Deliveryboy { get; set; }
        public decimal DiscountAmount { get; set; }
        public string DPCODiscountPerc { get; set; }
        public int DrCode { get; set; }
        public string DrName { get; set; }
        /// <summary>
        /// Starts as null after ClearData, like every property that is neither a string nor a value
        /// type, so it needs a null check before use.
        /// </summary>
        public DataTable DtRepMaxQty { get; set; }
        public string EwayRefNo { get; set; }
        public string FssaiNo { get; set; }
        public decimal IncRateper { get; set; }
        public bool IsCstCustomer { get; set; }
        public bool IsGSTExempted { get; set; }
        public int MFRCode { get; set; }
        public DataTable MultiCompanyCustomerdetail { get; set; }
        public string Name { get; set; }
        public decimal NetAmount { get; set; }
        public string Offline { get; set; }
        public decimal Outstanding { get; set; }
        public int pricelevelID { get; set; }
        public decimal ProfitValue { get; set; }
        public string PurBillarea { get; set; }
        public int PurBilltypeCode { get; set; }
        public int PurImportNo { get; set; }
        public decimal RemainingBalance { get; set; }
        public string Remarks { get; set; }
        public int RepCode { get; set; }
        public decimal ReturnTenderAmt { get; set; }
        public int SalesbasedOn { get; set; }
        public long Seqno { get; set; }
        public int TaxType { get; set; }
        public decimal TotFQty { get; set; }
        public int TransportCode { get; set; }
        public string TransportName { get; set; }
        public string TranYear { get; set; }
        public int WeborderAPIId { get; set; }
        public string webOrderDate { get; set; }
        public string Weborderno { get; set; }

        /// <summary>Empties the header for a new bill: no party, no bill number, today's company and year.</summary>
        public void ClearData()
        {
            // GetType() returns the runtime type, so an instance of a derived class has the
            // derived class's public properties reset too.
            foreach (System.Reflection.PropertyInfo p in GetType().GetProperties())
            {
                // Strings become "", value types their default (Billno 0, IsCstCustomer false,
                // NetAmount 0m), and reference types such as DataTable become null.
                p.SetValue(this, p.PropertyType == typeof(string) ? "" : p.PropertyType.IsValueType ? System.Activator.CreateInstance(p.PropertyType) : null, null);
            }
            // The loop left this at 0, and it is restored here.
            decimalplace = 2;
            // Read from GlobalVariables at each clear, so a header cleared after the company or
            // year changes picks up the new values.
            CompanyCode = GlobalVariables.companyCode;
            TranYear = GlobalVariables.TranYear;
        }
    }
}
