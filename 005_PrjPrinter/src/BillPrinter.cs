/*
 * Builds a FrmPrint window either for one bill sequence number or a comma-separated bulk list, or
 * for a report from caller-supplied header and detail tables. When AutoPrint is true the form is
 * created but not shown as a dialog. The bulk path stops silently if the sequence and company
 * lists differ in length.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Data;
using GarreDor.Common;
using System.Data.SqlClient;
using System.Data.Common;

namespace PrjPrinter
{
    public class BillPrinter
    {
        private static BillPrinter instance;

        private string _StrPrintFor;
        public string strPrintFor
        {
            get { return this._StrPrintFor; }
            set { this._StrPrintFor = value; }
        }

        private int _intSeqno;
        public int intSeqno
        {
            get { return this._intSeqno; }
            set { this._intSeqno = value; }
        }
        /// <summary>
        /// Creates a new instance on every call, overwriting the static field instead of reusing
        /// it.
        /// </summary>
        public static BillPrinter Instance()
        {
            instance = new BillPrinter();
            return instance;
        }

        public void Print(string PrintFor, int SeqNo, bool AutoPrint = false,string Tranyear = "")
        {
            // Passes empty bulk, company, year and date values, so the overload below takes the
            // single-sequence branch with SeqNo.
            Print(PrintFor, SeqNo, "", "", "", "", "", AutoPrint,Tranyear);
        }
        
        public void ReportPrint(string PrintFor, int ReportID, DataTable DtHeder, DataTable DtDetail, bool AutoPrint = false)
        {
            FrmPrint _frmPrint = new FrmPrint(PrintFor, ReportID, DtHeder, DtDetail, AutoPrint);
            if (!AutoPrint)
            {
                _frmPrint.ShowDialog();
            }
        }

       

        public void Print(string PrintFor, int SeqNo, string bulkseqno = "", string companyid = "", string tranyear = "", string FromDate = "", string ToDate = "", bool AutoPrint = false,string Tranyear = "")
        {
            // bulkseqno, comapanyid, tranyear -comma seperate

            string[] strbulkseqno = null;
            string[] strcompanyid = null;
            string[] strtranyear = null;

            if (bulkseqno == "")
            {
                intSeqno = SeqNo;
            }
            else
            {
                // Example: bulkseqno "5,6" with companyid "1,2" gives two-element arrays and a
                // zero sequence number, but companyid "1" would return before any form is built.
                intSeqno = 0; // from bulk print
                strbulkseqno = bulkseqno.Split(',');

                strcompanyid = companyid.Split(',');
                strtranyear = tranyear.Split(',');

                if (strbulkseqno.Length != strcompanyid.Length)
                {
                    return;
                }
            }


            strPrintFor = PrintFor;
            // This trailing Tranyear differs from the comma-separated tranyear list and falls back
            // to the global transaction year when empty.
            if (string.IsNullOrEmpty(Tranyear))
            {
                Tranyear = GlobalVariables.TranYear;
            }


            FrmPrint _frmPrint = new FrmPrint(PrintFor, intSeqno, strbulkseqno, strcompanyid, strtranyear, FromDate, ToDate, AutoPrint,Tranyear);

            if (!AutoPrint)
            {
                _frmPrint.ShowDialog();
            }
        }
    }
}
