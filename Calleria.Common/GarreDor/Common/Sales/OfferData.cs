namespace GarreDor.Common
{
    /// <summary>An offer entered for a product batch on a purchase line: two slabs of qty, free qty and discount %.</summary>
    public class OfferData
    {
        public int CompanyCode { get; set; }
        public int ProductCode { get; set; }
        public int BatchCode { get; set; }
        public decimal Offer1Qty { get; set; }
        public decimal Offer1Free { get; set; }
        public decimal Offer1Disc { get; set; }
        public decimal Offer2Qty { get; set; }
        public decimal Offer2Free { get; set; }
        public decimal Offer2Disc { get; set; }

        public void ClearData()
        {
            CompanyCode = ProductCode = BatchCode = 0;
            Offer1Qty = Offer1Free = Offer1Disc = Offer2Qty = Offer2Free = Offer2Disc = 0;
        }
    }
}
