/*
 * Lists the signed-in customer's orders whose bill date falls in a From/To range, lets the user
 * filter and pick one, and shows that order's line items for export or reordering. Every request
 * runs ShowData. It reads the date boxes, using today for any empty box, and queries the order
 * view for the Session UserID. The result is bound to GridView1 and also kept in pgv.dtHeader,
 * which the search button filters in memory. Choosing a row loads its detail lines into GridView2
 * and stores them as JSON in the session. The export buttons download GridView2, and reorder
 * copies the session JSON into a cookie before redirecting.
 */
using AjaxControlToolkit;
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

public partial class FromTo : System.Web.UI.Page
{
    /// <summary>
    /// pgv holds the date strings and the order header table. A new page object is built for each
    /// request, so these values last only for that request and are refilled by ShowData.
    /// </summary>
    pageGlobalVariables pgv = new pageGlobalVariables();
    dbDataContext db = new dbDataContext();
    SqlConnection con;
    SqlDataAdapter adapt;
    SqlConnection connSql = new SqlConnection(ConfigurationManager.ConnectionStrings["calleriaConnectionString"].ToString());
    HttpCookie myCookie = new HttpCookie("DORREZOOrderData");
    string constr = ConfigurationManager.ConnectionStrings["calleriaConnectionString"].ConnectionString;
    private string SearchString = "";

    public static class PageLocalVariable
    {
        /// <summary>
        /// Being static, this one value is shared by every request and user in the application.
        /// </summary>
        public static string jsonstring = "";
    }

    /// <summary>
    /// Page_Load runs before postback event handlers, so the grid is rebound from the current date
    /// boxes first. Handlers that make Panel2 visible run after this and override the hide.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
            Panel2.Visible = false;
            ShowData();
    }
    protected void Refresh_Click(object sender, EventArgs e)
    {
        // Sets both bounds to today, so the grid shows only today's orders.
        pgv.fromDate = DateTime.Now.ToString("dd/MM/yyyy");
        txtFrom.Text = pgv.fromDate;

        pgv.toDate = DateTime.Now.Date.ToString("dd/MM/yyyy");
        txtTo.Text = pgv.toDate;

        ShowData();
    }
    protected void ShowData()
    {   
        // A blank box defaults to today, and the value is written back so the user sees the range
        // that was actually used.
        if (!txtFrom.Text.Trim().Equals(""))
        {
            pgv.fromDate = txtFrom.Text;
        }
        else
        {
            pgv.fromDate = DateTime.Now.ToString("dd/MM/yyyy");
            txtFrom.Text = pgv.fromDate;
        }

        if (!txtTo.Text.Trim().Equals(""))
        {
            pgv.toDate = txtTo.Text;
        }
        else
        {            
            pgv.toDate = DateTime.Now.Date.ToString("dd/MM/yyyy");
            txtTo.Text = pgv.toDate;
        }

        DateTime _fDate = WebCommon.DateStringToDate(pgv.fromDate);
        DateTime _tDate = WebCommon.DateStringToDate(pgv.toDate);
        // A fresh table on every call, so rows from an earlier range never carry over.
        pgv.dtHeader = new DataTable();
       
        // When To is earlier than From, for example From 10/05/2024 and To 01/05/2024, only an
        // alert is sent. No query runs and dtHeader stays empty.
        if (_tDate < _fDate)
        {
            ScriptManager.RegisterClientScriptBlock(this, GetType(), "alertMessage", "alert('From Date should be lessthan To Date')", true);
        }
        else
        {
            string constring = ConfigurationManager.ConnectionStrings["calleriaConnectionString"].ConnectionString;
            using (SqlConnection myConnection = new SqlConnection(constring))

                try
                {
                    myConnection.Open();
                    // BETWEEN includes both bounds. The extra filter on customer code limits the
                    // list to the session user's own orders.
                    string query = "SELECT * FROM webOrderStatus WHERE flt_soh_billdate BETWEEN @From AND @To and soh_customercode=@userid order by soh_billdate";

                    SqlCommand myCommand = new SqlCommand(query, myConnection);
                    myCommand.Parameters.AddWithValue("@From", _fDate);
                    myCommand.Parameters.AddWithValue("@To", _tDate);
                    myCommand.Parameters.AddWithValue("@userid", Session["UserID"]);

                    SqlDataAdapter da = new SqlDataAdapter(myCommand);
                    // Fills the same table that SearchButton_Click filters later in the request.
                    da.Fill(pgv.dtHeader);

                    GridView1.DataSource = pgv.dtHeader;
                    GridView1.DataBind();
                    Panel2.Visible = false;
                }
                catch (Exception ex)
                {
                    HttpContext.Current.Response.Write("<script>alert('Not Loaded)</script>" + ex.Message);
                }
                finally
                {
                    myConnection.Close();
                }
        }
    }

    protected void btnSearch_Click(object sender, EventArgs e)
    {
        ShowData();
        Panel2.Visible = false;
    }
    public string HighlightText(string InputText)
    {
        string Search_Str = this.searchText.Text;
        // Splits the search text on spaces and escapes each word, then joins the words with | into
        // one case-insensitive pattern. For example, "ab c" becomes "ab|c", so either word
        // matches.
        Regex RegExp = new Regex(string.Join("|", Search_Str.Split(' ').Select(s => Regex.Escape(s))).Trim(), RegexOptions.IgnoreCase);
        return RegExp.Replace(InputText, new MatchEvaluator(this.ReplaceKeywords));
    }
    public string ReplaceKeywords(Match m)
    {
        // Wraps each match in a span with the highlight class.
        return "<span class=highlight>" + m.Value + "</span>";
    }

    private DataTable GetData(string query)
    {
        string constr = ConfigurationManager.ConnectionStrings["calleriaConnectionString"].ConnectionString;
        using (SqlConnection con = new SqlConnection(constr))
        {
            SqlDataAdapter adapt = new SqlDataAdapter(query, con);
            using (DataTable table = new DataTable())
            {
                con.Open();
                adapt.Fill(table);

                return table;
            }
        }
    }

    protected void SearchButton_Click(object sender, EventArgs e)
    {
        // Filters the rows ShowData has already loaded in this request by the chosen column and
        // text, without querying the database again.
        DataTable table = WebCommon.searchDataTable(pgv.dtHeader, DropDownList.SelectedValue, searchText.Text);
        GridView1.DataSource = table;
        GridView1.DataBind();
    }
    protected void ButtonClear_Click(object sender, EventArgs e)
    {
        searchText.Text = " ";
        SearchString = "";
    }

    protected void GridView1_RowDataBound(object sender, GridViewRowEventArgs e)
    {
        if (e.Row.RowType == DataControlRowType.DataRow)
        {

            // Only data rows are handled, because DataKeys is indexed by data-row position and
            // header or footer rows have no entry.
            object key = this.GridView1.DataKeys[e.Row.RowIndex].Value;
            if (key != null)
            {
                string _billNo = key.ToString();
            }
        }
    }

    public DataSet refreshdata(string Query, string[] argument)
    {
        string sqlquery = Query;

        con = new SqlConnection(constr);
        SqlDataAdapter adp = new SqlDataAdapter(sqlquery, con);
        if (argument != null)
        {
            for (int i = 0; i < argument.Length; i++)
            {
                adp.SelectCommand.Parameters.AddWithValue("@arg" + i, argument[i]);
            }
        }
        con.Open();

        DataSet ds = new DataSet();
        adp.Fill(ds);
        con.Close();

        return ds;
    }
    //Products Gridview Edit Section
    protected void GridView1_RowCommand(object sender, GridViewCommandEventArgs e)
    {
        if (e.CommandName == "Select")
        {
            // CommandArgument is expected as bill number, transaction year and company ID
            // separated by semicolons. With fewer than three parts, the indexing below throws.
            string[] bill = e.CommandArgument.ToString().Split(';');
            // The EXISTS clause returns lines only for a bill that belongs to the session user.
            // Total is price times quantity, and Tax is that total times the tax rate over 100.
            // For example, price 50, quantity 4 and rate 5 give a total of 200 and tax of 10.
            DataSet ds = refreshdata("select sod_sno as Row_Number, sod.sod_product_code as Product_Code, pm.Prod_Name as Product_Name, sod.sod_qty as Quantity, sod.sod_free as Free, pm.prod_offer as Offer, pm.prod_recent_salrate as Price, pm.prod_recent_mrp as MRP, (pm.prod_recent_salrate * sod.sod_qty) as total, (((pm.prod_recent_salrate * sod.sod_qty) * pm.Prod_Tax_vat) /100) as Tax, pm.Prod_CompanyID as CompanyID, pm.Prod_totalstock as Stock, sod.sod_billno, sod.sod_tranyear , sod.sod_CompanyID from SalesOrder_detail as sod inner join Product_Master as pm on pm.Prod_Code=sod.sod_product_code where sod.sod_billno=@arg0 and sod.sod_tranyear=@arg1 and sod.sod_CompanyID = @arg2 and exists (select 1 from webOrderStatus where soh_billno = sod.sod_billno and soh_customercode = @arg3)", new string[] { bill[0], bill[1], bill[2], Convert.ToString(Session["UserID"]) });
            DataTable dt = ds.Tables[0];
            GridView2.DataSource = ds;
            GridView2.DataBind();
            // The serialized detail table is what cookiessave later puts into the reorder cookie.
            Session["DORREZOOrderJson"] = Newtonsoft.Json.JsonConvert.SerializeObject(dt);
            Panel2.Visible = true;
        }
    }

    protected void OnSelectedIndexChanged(object sender, EventArgs e)
    {
        // Copies the date, amount and company from the selected row's template labels into the
        // summary labels.
        Label bdate = GridView1.SelectedRow.FindControl("lbl_billdate") as Label;
        string billdate = bdate.Text;

        Label bil_amt = GridView1.SelectedRow.FindControl("lbl_amount") as Label;
        string billamt = bil_amt.Text;

        Label cmp_name = GridView1.SelectedRow.FindControl("lbl_cmp_name") as Label;
        string CmpName = cmp_name.Text;

        lblCompValue.Text = "<b>Date:</b> " + billdate;
        lblAmtValue.Text = "<b>Bill Amount:</b> " + billamt;
        lblcpm.Text = "<b>Company:</b> " + CmpName;
    }
 
    protected void btn_Select_Excel_Click(object sender, EventArgs e)
    {
        Response.ClearContent();
        Response.AddHeader("content-disposition", "attachment; filename=Customer Invoice(EXCEL).xls");
        Response.ContentType = "application/excel";
        StringWriter sw = new StringWriter();
        HtmlTextWriter htw = new HtmlTextWriter(sw);
        // Writes GridView2's HTML markup into the response under an .xls name. Response.End stops
        // the rest of the page from rendering.
        GridView2.RenderControl(htw);
        Response.Write(sw.ToString());
        Response.End();
    }


    /// <summary>
    /// Left empty so GridView2 can be rendered outside the server form during export. The base
    /// method would throw there.
    /// </summary>
    public override void VerifyRenderingInServerForm(Control control)
    {
    }

    protected void btn_Select_CSV_Click(object sender, EventArgs e)
    {
        Response.Clear();
        Response.Buffer = true;
        Response.AddHeader("content-disposition",
         "attachment;filename=Customer Invoice(CSV).csv");
        Response.Charset = "";
        Response.ContentType = "application/text";

        StringBuilder sb = new StringBuilder();
        // Header names come from GridView2's declared columns, each followed by a comma.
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
                sb.Append(GridView2.Rows[i].Cells[k].Text.Replace(",", "") + ',');
            }
            //append new line
            sb.Append("\r\n");
        }
        Response.Output.Write(sb.ToString());
        Response.Flush();
        Response.End();
    }

    protected void btn_Select_Reorder_Click(object sender, EventArgs e)
    {
        cookiessave();
        // Passing true ends the response, so nothing on this page runs after the redirect.
        Response.Redirect("OrderPage.aspx", true);
    }
    //cookie part
    private void cookiessave()
    {
        try
        {
            // The cookie is first added with an empty value, then filled with the session JSON and
            // given a 20-day expiry before being added again.
            myCookie.Value = ""; ;
            Response.Cookies.Add(myCookie);
            myCookie.Value = Convert.ToString(Session["DORREZOOrderJson"]);
            myCookie.Expires = DateTime.Now.AddDays(20);
            Response.Cookies.Add(myCookie);
        }
        catch (Exception ex)
        {
            // Errors are only logged, so the redirect to the order page still takes place.
            Log.writeLog(ex);
        }
    }
}
