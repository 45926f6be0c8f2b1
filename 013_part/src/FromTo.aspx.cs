/*
 * Lists the logged-in customer's orders between two dates, lets the user filter that list, open
 * one order's detail lines, export them, and carry them to the order page. Page_Load, Refresh,
 * Search and Clear all go through ShowData, which fills the date boxes, queries the order view and
 * keeps the result in the session-backed dtHeader. SearchButton_Click filters that cached table
 * without another query. Selecting a row binds GridView2, caches its rows in dtDetail and as JSON
 * in jsonstring. The reorder button hands that JSON to WebGlobalVariables before redirecting, and
 * the export buttons write out whatever GridView2 holds.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.Security;
using System.Data;
using GarreDor.Common;
using System.Configuration;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using AjaxControlToolkit;
using System.Web.UI.HtmlControls;
using System.Web.Script.Serialization;
using Newtonsoft.Json;
using System.Data.SqlClient;

public partial class FromTo : System.Web.UI.Page
{

    dbDataContext db = new dbDataContext();

    #region "Variable"

        HttpCookie myCookie = new HttpCookie("DORREZOOrderData");
       
        /// <summary>
        /// Used by the detail query in GridView1_RowCommand; ShowData and GetData read the same
        /// connection setting into locals of their own.
        /// </summary>
        string constr = ConfigurationManager.ConnectionStrings["calleriaConnectionString"].ConnectionString;
        string SearchString = "";
        /// <summary>
        /// The members are static, but every value lives in the current user's Session under a
        /// "FromTo." key, so it is kept per user and survives postbacks.
        /// </summary>
        public static class pageCommonVariable
        {
            /* ########## Common GridView ###########
            ==================================================================================== */
            public static string fromDate { get { return (string)(HttpContext.Current.Session["FromTo.fromDate"] ?? "01/01/1900"); } set { HttpContext.Current.Session["FromTo.fromDate"] = value; } }
            public static string toDate { get { return (string)(HttpContext.Current.Session["FromTo.toDate"] ?? "01/01/1900"); } set { HttpContext.Current.Session["FromTo.toDate"] = value; } }
            public static string jsonstring { get { return (string)(HttpContext.Current.Session["FromTo.jsonstring"] ?? ""); } set { HttpContext.Current.Session["FromTo.jsonstring"] = value; } }
            /// <summary>
            /// A missing table is created and stored on first read, so dtHeader and dtDetail never
            /// return null and later reads get the same instance.
            /// </summary>
            public static System.Data.DataTable dtHeader { get { return (System.Data.DataTable)(HttpContext.Current.Session["FromTo.dtHeader"] ?? (HttpContext.Current.Session["FromTo.dtHeader"] = new System.Data.DataTable())); } set { HttpContext.Current.Session["FromTo.dtHeader"] = value; } }
            public static System.Data.DataTable dtDetail { get { return (System.Data.DataTable)(HttpContext.Current.Session["FromTo.dtDetail"] ?? (HttpContext.Current.Session["FromTo.dtDetail"] = new System.Data.DataTable())); } set { HttpContext.Current.Session["FromTo.dtDetail"] = value; } }
        }

    #endregion "Variable"

    #region "Methods"
        /// <summary>
        /// ShowData runs only on the first request; postbacks rebind through the event handlers.
        /// The detail panel stays hidden until a row is selected.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!Page.IsPostBack)
            {                
                ShowData();
                Panel2.Visible = false;
                
            }
        }
        /// <summary>
        /// Clears the search inputs, sets both dates to today in dd/MM/yyyy and requeries, so the
        /// grid shows only today's orders.
        /// </summary>
        protected void Refresh_Click(object sender, EventArgs e)
        {
            searchText.Text = " ";
            SearchString = "";
            DropDownList.SelectedValue = "Please select...";
            pageCommonVariable.fromDate = DateTime.Now.ToString("dd/MM/yyyy");

            txtFrom.Text = pageCommonVariable.fromDate;
            pageCommonVariable.toDate  = DateTime.Now.Date.ToString("dd/MM/yyyy");
            txtTo.Text = pageCommonVariable.toDate;
            ShowData();
           
        }
        /// <summary>
        /// A blank date box becomes today's date and is written back to the box, so both boxes
        /// always show the range that was used. dtHeader is replaced on every call, so later
        /// filtering always works on the latest query result.
        /// </summary>
        protected void ShowData()
        {
            try
            {
                if (!txtFrom.Text.Trim().Equals(""))
                {
                    pageCommonVariable.fromDate = txtFrom.Text;
                }
                else
                {
                    pageCommonVariable.fromDate = DateTime.Now.ToString("dd/MM/yyyy");
                    txtFrom.Text = pageCommonVariable.fromDate;
                }
                if (!txtTo.Text.Trim().Equals(""))
                {
                    pageCommonVariable.toDate = txtTo.Text;
                }
                else
                {
                    pageCommonVariable.toDate = DateTime.Now.Date.ToString("dd/MM/yyyy");
                    txtTo.Text = pageCommonVariable.toDate;
                }
                 
                DateTime dtFrom = WebCommon.DateStringToDate(pageCommonVariable.fromDate);
                DateTime dtTo = WebCommon.DateStringToDate(pageCommonVariable.toDate);
                pageCommonVariable.dtHeader = new DataTable();

                // For example, From 10/05/2024 and To 09/05/2024 only raise the alert; no query
                // runs and the grid keeps its previous binding.
                if (dtTo < dtFrom)
                    ScriptManager.RegisterClientScriptBlock(this, this.GetType(), "alertMessage", "alert('From Date should be lessthan To Date')", true);
                else
                {
                    string constr = ConfigurationManager.ConnectionStrings["calleriaConnectionString"].ConnectionString;
                    using (SqlConnection con = new SqlConnection(constr))
                    {
                        con.Open();
                        // BETWEEN includes both end dates, rows are limited to the Session UserID,
                        // and the newest bill dates come first.
                        string SqlTxt = @"SELECT * FROM webOrderStatus WHERE flt_soh_billdate BETWEEN @From AND @To and soh_customercode=@userid order by flt_soh_billdate desc";
                        SqlCommand SqlCom = new SqlCommand(SqlTxt, con);
                        SqlCom.Parameters.AddWithValue("@From", dtFrom.ToString("yyyy-MM-dd")); /* HERE IT TAKES THE FIRST DATE & FROM BOX DIALOG BOX */
                        SqlCom.Parameters.AddWithValue("@To", dtTo.ToString("yyyy-MM-dd")); /* HERE IT TAKES THE SECOND DATE & AS TO BOX DIALOG BOX */
                        
                        SqlCom.Parameters.AddWithValue("@userid", Session["UserID"]);
                        SqlDataAdapter objDataAdapter = new SqlDataAdapter(SqlCom);
                        // Fill adds the columns and rows to the session table itself, and
                        // SearchButton_Click later filters that same table.
                        objDataAdapter.Fill(pageCommonVariable.dtHeader);                       
                        GridView1.DataSource = pageCommonVariable.dtHeader;
                        GridView1.DataBind();
                        
                        /* RESET TO INVISIBILITY OF NON CRITICAL PANEL ELEMENTS ..2*/
                        Panel2.Visible = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Parse and query failures end up here and are shown as a browser alert instead of
                // an error page.
                ScriptManager.RegisterClientScriptBlock(this, this.GetType(), "alertMessage", "alert('" + ex.Message + "')", true);
            }
        }

        /// <summary>
        /// Requeries with whatever dates are in the boxes now.
        /// </summary>
        protected void btnSearch_Click(object sender, EventArgs e)
        {
            ShowData();

            /* RESET TO INVISIBILITY OF NON CRITICAL PANEL ELEMENTS ..3 */
            Panel2.Visible = false;
        }

        /// <summary>
        /// Splits the search text on spaces, escapes each word and joins the words with "|" into
        /// one case-insensitive pattern. For example, the search "ab cd" on "xAB&lt;cd" gives
        /// "x&lt;span class=highlight&gt;AB&lt;/span&gt;&amp;lt;&lt;span
        /// class=highlight&gt;cd&lt;/span&gt;". Text between matches is HTML-encoded.
        /// </summary>
        public string HighlightText(string InputText)
        {
            string Search_Str = searchText.Text; // Text to search
            // Highlight keywords by calling the 
            //delegate each time a keyword is found.
            Regex regx = new Regex(string.Join("|", Search_Str.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(Regex.Escape)), RegexOptions.IgnoreCase);
            StringBuilder sbOut = new StringBuilder();
            int last = 0;
            // last marks where the previous match ended, so each gap between matches is copied
            // exactly once.
            foreach (Match m in regx.Matches(InputText))
            {
                sbOut.Append(HttpUtility.HtmlEncode(InputText.Substring(last, m.Index - last)));
                sbOut.Append(ReplaceKeywords(m));
                last = m.Index + m.Length;
            }
            // Copies the text after the final match; when nothing matched, this is the whole
            // encoded input.
            sbOut.Append(HttpUtility.HtmlEncode(InputText.Substring(last)));
            return sbOut.ToString();
        }
        /// <summary>
        /// The matched text is encoded as well, so the span tag is the only raw markup added.
        /// </summary>
        public string ReplaceKeywords(Match m)
        {
            return "<span class=highlight>" + HttpUtility.HtmlEncode(m.Value) + "</span>";
        }
        /// <summary>
        /// Runs the query text as given, with no parameters, on a connection opened inside the
        /// call.
        /// </summary>
        private DataTable GetData(string query)
        {
            string constr = ConfigurationManager.ConnectionStrings["calleriaConnectionString"].ConnectionString;
            using (SqlConnection con = new SqlConnection(constr))
            {
                SqlDataAdapter sda = new SqlDataAdapter(query, con);

                using (DataTable dt = new DataTable())
                {
                    con.Open();
                    sda.Fill(dt);
                    return dt;
                }
            }
        }

        /// <summary>
        /// Filters the cached dtHeader by the chosen dropdown column and search text without going
        /// to the database. dtHeader itself is not replaced, so the next search starts from the
        /// full list again.
        /// </summary>
        protected void SearchButton_Click(object sender, EventArgs e)
        {
            DataTable dt = WebCommon.searchDataTable(pageCommonVariable.dtHeader, DropDownList.SelectedValue, searchText.Text);
            GridView1.DataSource = dt;
            GridView1.DataBind();
        }

        /// <summary>
        /// Keeps the date boxes, so ShowData requeries the same range with the search reset.
        /// </summary>
        protected void ButtonClear_Click(object sender, EventArgs e)
        {
            searchText.Text = " ";
            SearchString = "";
            DropDownList.SelectedValue = "Please select...";
            ShowData();

        }
       
        protected void GridView1_RowDataBound(object sender, GridViewRowEventArgs e)
        {
           if (e.Row.RowType == DataControlRowType.DataRow)
            {
                Object kv = GridView1.DataKeys[e.Row.RowIndex].Value;
                if (kv != null)
                {
                    kv.ToString();
                }
            }         
        }

        /// <summary>
        /// Select clicks load the clicked order's lines into the detail panel. This event comes
        /// before SelectedIndexChanged, so one click fills both the detail grid and the header
        /// labels.
        /// </summary>
        protected void GridView1_RowCommand(object sender, GridViewCommandEventArgs e)
        {  
            
            if (e.CommandName == "Select")
            { 
                Panel2.Visible = true;
                pageCommonVariable.dtDetail = new System.Data.DataTable();
                // CommandArgument carries values separated by ';', for example "12;A;3" becomes
                // three entries, and these go to WebCommon.refreshdata with the query.
                string[] parm = e.CommandArgument.ToString().Split(';');
                // total is sale rate times quantity and Tax is that total times the VAT rate over
                // 100; for example, rate 50 and quantity 4 give total 200, and VAT 5 gives Tax 10.
                string qryh = @"select sod_sno as Row_Number, sod.sod_product_code as Product_Code, pm.Prod_Name as Product_Name, sod.sod_qty as Quantity, sod.sod_free as Free, pm.prod_offer as Offer, pm.prod_recent_salrate as Price, pm.prod_recent_mrp as MRP, (pm.prod_recent_salrate * sod.sod_qty) as total, (((pm.prod_recent_salrate * sod.sod_qty) * pm.Prod_Tax_vat) /100) as Tax, pm.Prod_CompanyID as CompanyID, pm.Prod_totalstock as Stock, sod.sod_billno, sod.sod_tranyear , sod.sod_CompanyID from SalesOrder_detail as sod inner join Product_Master as pm on pm.Prod_Code=sod.sod_product_code where sod.sod_seqno=@arg0 and sod.sod_tranyear='@arg1' and sod.sod_CompanyID = @arg2";
                DataSet dscomp = WebCommon.refreshdata(qryh, parm, constr);               
                // The first table is cached for the session and then serialized, so jsonstring
                // always matches the lines now shown.
                pageCommonVariable.dtDetail = dscomp.Tables[0];
                GridView2.DataSource = dscomp;
                GridView2.DataBind();

                //file json
                pageCommonVariable.jsonstring = JsonConvert.SerializeObject(pageCommonVariable.dtDetail);
            }            
        }
          
        /// <summary>
        /// Copies the selected row's label texts into the header labels above the detail grid; each
        /// of the four label IDs must exist in the row template.
        /// </summary>
        protected void OnSelectedIndexChanged(object sender, EventArgs e)
        {          
            string billNo = ((Label)GridView1.SelectedRow.FindControl("lbl_b_Billno")).Text;
            string billDate = ((Label)GridView1.SelectedRow.FindControl("lbl_billdate")).Text;
            string billAmount = ((Label)GridView1.SelectedRow.FindControl("lbl_amount")).Text;
            string companyName = ((Label)GridView1.SelectedRow.FindControl("lbl_cmp_name")).Text;
            lblBillno.Text = "<b>BillNo:</b> " + billNo;
            lblDate.Text = "<b>Date:</b> " + billDate;
            lblAmtValue.Text = "<b>Bill Amount:</b> " + billAmount;
            lbCmp.Text = "<b>Company:</b> " + companyName;
        }

        /// <summary>
        /// Sends GridView2's rendered HTML as an .xls attachment; Response.End stops the page so no
        /// other markup follows it.
        /// </summary>
        protected void btn_Select_Excel_Click(object sender, EventArgs e)
        {
            Response.ClearContent();
            Response.AddHeader("content-disposition", "attachment; filename=Customer Invoice(EXCEL).xls");
            Response.ContentType = "application/excel";
            StringWriter writer = new StringWriter();
            HtmlTextWriter htw = new HtmlTextWriter(writer);
            GridView2.RenderControl(htw);
            Response.Write(writer.ToString());
            Response.End();

        }
        /// <summary>
        /// Left empty so that RenderControl on GridView2 outside the server form does not throw
        /// during export.
        /// </summary>
        public override void VerifyRenderingInServerForm(Control control)
        {
           
        }
        /// <summary>
        /// Writes the GridView2 column headers and then each row's cell texts. Commas are removed
        /// from cell text so they cannot split a field, for example "1,200" becomes "1200", and
        /// every line ends with a trailing comma and CRLF.
        /// </summary>
        protected void btn_Select_CSV_Click(object sender, EventArgs e)
        {
            Response.Clear();
            Response.Buffer = true;
            Response.AddHeader("content-disposition","attachment;filename=Customer Invoice(CSV).csv");
            Response.Charset = "";
            Response.ContentType = "application/text";

            StringBuilder sb = new StringBuilder();
            for (int k = 0; k < GridView2.Columns.Count; k++)
            {
                //add separator
                sb.Append(GridView2.Columns[k].HeaderText + ',');
            }
            //append new line
            sb.Append("\r\n");
            for (int i = 0; i < GridView2.Rows.Count; i++)
            {
                for (int k = 0; k < GridView2.HeaderRow.Cells.Count; k++)
                {
                    //add separator
                    sb.Append(GridView2.Rows[i].Cells[k].Text.Replace(",","") + ',');
                }
                //append new line
                sb.Append("\r\n");
            }
            Response.Output.Write(sb.ToString());
            Response.Flush();
            Response.End();
        }
        /// <summary>
        /// The JSON has to be saved first, because Redirect with true ends the request.
        /// </summary>
        protected void btn_Select_Reorder_Click(object sender, EventArgs e)
        {
            cookiessave();
            Response.Redirect("OrderPage.aspx", true);
        }
        /// <summary>
        /// Copies the cached detail JSON to WebGlobalVariables. A failure is only logged, so the
        /// redirect still happens.
        /// </summary>
        private void cookiessave()
        {
            try
            {
                WebGlobalVariables.reOrderJsonData = pageCommonVariable.jsonstring;
            }
            catch (Exception ex)
            {
                Log.writeLog(ex);
            }
           
        }
    #endregion "Methods"   
}
