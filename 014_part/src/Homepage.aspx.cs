/*
 * On the first (non-postback) load, runs seven single-value queries for the customer code held in
 * Session["UserID"] and writes each result into its own dashboard label. Each query has its own
 * try block and presets its label to "0" first. A query that throws is logged through
 * Log.writeLog, its label keeps "0", and the remaining queries still run. Postbacks leave the
 * labels as the view state restores them and run no queries.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using CalleriaWeb.classes;
using System.Configuration;
public partial class Homepage : System.Web.UI.Page
{
    /// <summary>
    /// The indexer returns null when no entry has this name, so a missing entry throws while the
    /// page object is being constructed.
    /// </summary>
    string cons = ConfigurationManager.ConnectionStrings["calleriaConnectionString"].ConnectionString;
    protected void Page_Load(object sender, EventArgs e)
    {

        if (!Page.IsPostBack)
        {
            // Convert.ToString turns a missing session value into "", so the queries then match
            // customer code ''. Doubling each single quote keeps a quote in the code from ending
            // the SQL string literal it is placed in.
            string userId = Convert.ToString(Session["UserID"]).Replace("'", "''");

            lbltoday.Text = "0";
            try
            {
                // Counts today's orders with soh_billmode 0, comparing the date column
                // flt_soh_billdate against today's date with the time removed.
                object ss = QueryExecuteObject.ExecuteScalar(cons, "  select COUNT(*) from webOrderStatus where soh_billmode=0 and flt_soh_billdate = convert(date,getdate()) and soh_customercode='" + userId + "'");
              
                    
                    // A null result becomes "0". DBNull.ToString() returns "", so a database NULL
                    // also becomes "0".
                    ss = ss == null ? "0" : ss.ToString()==""?"0":ss.ToString();
                    lbltoday.Text = ss.ToString();
                
            }
            catch (Exception ex)
            {
                Log.writeLog(ex);
            }



            lblyesterday.Text = "0";
            try
            {
                // Unlike the other date filters, this compares the text column soh_billdate with
                // yesterday formatted by style 103 (dd/mm/yyyy). Rows match only if they store
                // exactly that text form.
                object ss = QueryExecuteObject.ExecuteScalar(cons, "select COUNT(*) from webOrderStatus  where soh_billmode=0 and soh_billdate = convert(varchar(10),DATEADD(day, -1, convert(date, GETDATE())),103) and soh_customercode='" + userId + "'");
                
                    ss = ss == null ? "0" : ss.ToString()==""?"0":ss.ToString();
                lblyesterday.Text = ss.ToString();
            }
            catch (Exception ex)
            {
                Log.writeLog(ex);
            }


          
            lblThisWeekcount.Text = "0";
            try
            {
                // DATEDIFF(wk, 0, getdate()) counts week boundaries since the base date. Adding
                // that many weeks to day -1, which falls on a Sunday, gives this week's Sunday,
                // and adding 6 more days gives Saturday. On a Wednesday, for example, the range
                // runs from the preceding Sunday to the following Saturday, inclusive.
                object ss = QueryExecuteObject.ExecuteScalar(cons, " SELECT COUNT(*) FROM webOrderStatus WHERE soh_billmode=0 and flt_soh_billdate between convert(date,DATEADD(wk, DATEDIFF(wk, 0, getdate()), -1)) and convert(date,DATEADD(day,6,DATEADD(wk, DATEDIFF(wk, 0, getdate()),-1))) and soh_customercode='" + userId + "'");
                
                    ss = ss == null ? "0" : ss.ToString()==""?"0":ss.ToString();
                lblThisWeekcount.Text = ss.ToString();
            }
            catch (Exception ex)
            {
                Log.writeLog(ex);
            }
            
            lblFrmTocount.Text = "0";
            try
            {
                // Has no soh_billmode filter, so it counts today's orders of every bill mode.
                object ss = QueryExecuteObject.ExecuteScalar(cons, " select COUNT(*) from webOrderStatus where flt_soh_billdate=convert(date,getdate()) and soh_Customercode='" + userId + "'");
                
                    ss = ss == null ? "0" : ss.ToString()==""?"0":ss.ToString();
                lblFrmTocount.Text = ss.ToString();
            }
            catch (Exception ex)
            {
                Log.writeLog(ex);
            }

            lblInvoice.Text = "0";
            try
            {
                // The direct cast to Int32 requires the boxed int that COUNT(*) returns. Any other
                // result throws, and the catch leaves the label at "0".
                Int32 ss = (Int32)QueryExecuteObject.ExecuteScalar(cons, " select COUNT(*) from uvw_Sales_Invoice_Detail where flt_sid_billdate=convert(date,getdate()) and  sid_cust_code='" + userId + "'");
                
                    lblInvoice.Text = ss.ToString() == "" ? "0" : ss.ToString();
            }
            catch (Exception ex)
            {
                Log.writeLog(ex);
            }
            
            
            lbloutstand.Text = "0";
            try
            {
                // SUM over no rows yields NULL, which the next line shows as "0".
                object ss = QueryExecuteObject.ExecuteScalar(cons, "select sum(osd_billamount) from uvw_outstanding_detail where  osd_cus_code='" + userId + "'");
                
                    ss = ss == null ? "0" : ss.ToString()==""?"0":ss.ToString();
                lbloutstand.Text = ss.ToString();

            }
            catch (Exception ex)
            {
                Log.writeLog(ex);
            }


            lblunsaved.Text = "0";
            try
            {
                // Counts bill mode 1 orders across all dates.
                object ss = QueryExecuteObject.ExecuteScalar(cons, "select COUNT(*) from webOrderStatus where soh_billmode=1 and soh_customercode='" + userId + "'");
                
                    ss = ss == null ? "0" : ss.ToString()==""?"0":ss.ToString();
                lblunsaved.Text = ss.ToString();
                
            }
            catch (Exception ex)
            {
                Log.writeLog(ex);
            }

        }

    }


}
