using System;
using System.Globalization;

namespace GarreDor.Common
{
    /// <summary>
    /// Works out the amounts of one transaction line from its Qty, Rate, discounts and tax:
    /// gross = Qty x Rate; DiscountAmount = Discount % of gross; SchDiscountAmount = SchDiscount % of
    /// what is left; CashDiscAmt = CashDiscPerc % of what is left after that; TaxAmount = (Tax + CGST) %
    /// of the taxable value, or the tax inside it when TaxInclusive is 1; Amount = the line's net
    /// (taxable value plus tax not already in the rate).
    /// </summary>
    public class Calculations
    {
        public Calculations(TransactionData row, int tranId) : this(row, tranId, true)
        {
        }

        public Calculations(TransactionData row, int tranId, bool showMessage)
        {
            decimal qty;
            decimal.TryParse(row.Qty, NumberStyles.Any, CultureInfo.InvariantCulture, out qty);
            decimal gross = qty * row.Rate;
            row.DiscountAmount = Round(row, gross * row.Discount / 100);
            row.SchDiscountAmount = Round(row, (gross - row.DiscountAmount) * row.SchDiscount / 100);
            row.CashDiscAmt = Round(row, (gross - row.DiscountAmount - row.SchDiscountAmount) * row.CashDiscPerc / 100);
            decimal taxable = gross - row.DiscountAmount - row.SchDiscountAmount - row.CashDiscAmt;
            decimal taxPercent = row.TaxPercentage + row.CGSTPercentage;
            if (row.TaxInclusive == 1)
            {
                row.TaxAmount = Round(row, taxable - taxable * 100 / (100 + taxPercent));
                row.Amount = Round(row, taxable);
            }
            else
            {
                row.TaxAmount = Round(row, taxable * taxPercent / 100);
                row.Amount = Round(row, taxable + row.TaxAmount);
            }
        }

        private static decimal Round(TransactionData row, decimal value)
        {
            return Math.Round(value, row.DecimalPlaces, MidpointRounding.AwayFromZero);
        }
    }
}
