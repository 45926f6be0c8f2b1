namespace GarreDor.Common
{
    /// <summary>One component line of a kit (assembled) product sold on a transaction line.</summary>
    public class Productkit
    {
        public int CompanyCode { get; set; }
        public string TranYear { get; set; }
        public int ProductCode { get; set; }
        public int Seqno { get; set; }
        public int Sno { get; set; }
        public int StkAffect { get; set; }
        public int KitCode { get; set; }
        public string kitQty { get; set; }
        public string kitFree { get; set; }
        public int kitBatchid { get; set; }
    }
}
