/*
 * Shows today's orders for the customer code in Session["UserID"] and lets the user open one
 * order's product lines and carry them into a reorder. Page_Load rebinds GridView1 and hides
 * Panel2 on every request. Selecting a row splits its CommandArgument on ';', runs refreshdata for
 * the detail lines, binds them to GridView2, shows Panel2 and stores the lines as JSON in Session.
 * The reorder button copies that JSON into a cookie and redirects to OrderPage.aspx. Search,
 * highlighting and inline editing work as on the outstanding page, and an update ends by
 * redirecting to WebOrder.aspx.
 */
using System;
using System.Data;
using System.Web;
using System.Configuration;
using System.Web.SessionState;
using System.Web.Security;
using System.Web.UI;
using System.Web.Profile;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using System.Data.SqlClient;
using System.Data.Linq;
using System.Linq.Expressions;
using Calleria;
using calleria;
using Newtonsoft.Json;
using System.Text.RegularExpressions;

public partial class Today : System.Web.UI.Page
{
    /// <summary>
    /// ShowData, GridView1_RowUpdating and refreshdata each assign a new connection to con, so it
    /// only ever holds the most recent one.
    /// </summary>
    SqlConnection con;
    SqlDataAdapter adapt;

    pageGlobalVariables pgv = new pageGlobalVariables();

    dbDataContext db = new dbDataContext();
    SqlConnection connSql = new SqlConnection(ConfigurationManager.ConnectionStrings["calleriaConnectionString"].ToString());

    /// <summary>
    /// cookiessave reuses this one cookie object, so every reorder writes under the same cookie
    /// name.
    /// </summary>
    HttpCookie myCookie = new HttpCookie("DORREZOOrderData");

    string SearchString = "";

    /// <summary>
    /// This runs on postbacks too, so pgv.dtHeader is filled before any click handler uses it.
    /// Event handlers run after Load, which lets GridView1_RowCommand show Panel2 again on a select
    /// postback.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        ShowData();

        Panel2.Visible = false;
    }

    string constr = ConfigurationManager.ConnectionStrings["calleriaConnectionString"].ConnectionString;


    protected void ShowData()
    {
        pgv.dtHeader = new DataTable();
        con = new SqlConnection(constr);
        con.Open();

        // Style 103 formats today as ten characters of day/month/year text, so soh_billdate
        // matches only when it is stored in that same form.
        adapt = new SqlDataAdapter("select * from webOrderStatus where soh_billdate = convert(varchar(10),getdate(),103) and soh_customercode=@UserID order by soh_billno,soh_billdate desc ", con);
        adapt.SelectCommand.Parameters.AddWithValue("@UserID", Session["UserID"] ?? DBNull.Value);
        adapt.Fill(pgv.dtHeader);
       
        if (pgv.dtHeader.Rows.Count > 0)
        {
            GridView1.DataSource = pgv.dtHeader;
            GridView1.DataBind();
        }
        con.Close();
    }

    #region COMMON

    /// <summary>
    /// Trimming before escaping keeps outer spaces from becoming empty alternatives; "red box"
    /// becomes "red|box".
    /// </summary>
    public string HighlightText(string InputText)
    {
        string Search_Str = searchText.Text;
        // Setup the regular expression and add the Or operator.
        Regex RegExp = new Regex(Regex.Escape(Search_Str.Trim()).Replace("\\ ", "|"), RegexOptions.IgnoreCase);
        // Highlight keywords by calling the delegate each time a keyword is found.
        return RegExp.Replace(InputText, new MatchEvaluator(ReplaceKeywords));
    }

    public string ReplaceKeywords(Match m)
    {
        return "<span class=highlight>" + m.Value + "</span>";
    }

    /// <summary>
    /// Opens its own connection from the configured string, and the using block closes it when the
    /// method returns.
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
    #endregion
    protected void SearchButton_Click(object sender, EventArgs e)
    {
        // This filters the table that Page_Load's ShowData filled earlier in the same request.
        var dtWatchData = WebCommon.searchDataTable(pgv.dtHeader, DropDownList.SelectedValue, searchText.Text);
        GridView1.DataSource = dtWatchData; GridView1.DataBind();
    }
    protected void ButtonClear_Click(object sender, EventArgs e)
    {
        searchText.Text = " ";
        SearchString = "";
    }
    protected void GridView1_RowEditing(object sender, GridViewEditEventArgs e)
    {
        // EditIndex is set before rebinding so the chosen row renders with its edit template.
        GridView1.EditIndex = e.NewEditIndex;
        ShowData();
    }

    protected void GridView1_RowUpdating(object sender, GridViewUpdateEventArgs e)
    {
        string conString = ConfigurationManager.ConnectionStrings["calleriaConnectionString"].ConnectionString;
        Label ID = ((Label)GridView1.Rows[e.RowIndex].FindControl("lbl_Num"));
        TextBox txt_type = GridView1.Rows[e.RowIndex].FindControl("txt_OrdType") as TextBox;
        TextBox txt_date = GridView1.Rows[e.RowIndex].FindControl("txt_OrderDate") as TextBox;
        TextBox txt_status = GridView1.Rows[e.RowIndex].FindControl("txt_Status") as TextBox;
        TextBox txt_by = GridView1.Rows[e.RowIndex].FindControl("txt_OrdeBy") as TextBox;

        con = new SqlConnection(conString);
        con.Open();
        // Ord_Date takes the server's time. The row is found by the order-by and number pair, and
        // result is the count of rows changed.
        SqlCommand Cmd = new SqlCommand("Update LastDayPrdDetails set  Ord_Date= getdate() ,Ord_Type=@OrdType,Ord_Status=@OrdStatus where Ord_OrderBy=@OrdBy and Ord_Num=@OrdNum", con);
        Cmd.Parameters.AddWithValue("@OrdType", txt_type.Text);
        Cmd.Parameters.AddWithValue("@OrdStatus", txt_status.Text);
        Cmd.Parameters.AddWithValue("@OrdBy", txt_by.Text);
        Cmd.Parameters.AddWithValue("@OrdNum", ID.Text);
        int result = Cmd.ExecuteNonQuery();
        con.Close();
        // Edit mode is cleared before rebinding so the grid goes back to read-only rows.
        GridView1.EditIndex = -1;
        ShowData();
        if (result == 1)
        {
            ScriptManager.RegisterStartupScript(this, this.GetType(), "ShowSuccess", "javascript:alert('Record Updated Successfully');", true);
        }

        Response.Redirect("WebOrder.aspx");
    }

    protected void GridView1_RowCancelingEdit(object sender, GridViewCancelEditEventArgs e)
    {
        GridView1.EditIndex = -1;
        ShowData();
    }

    public DataSet refreshdata(string Query, string[] argument)
    {
        string ExecuteQuery = Query;
        SqlCommand Command = new SqlCommand();
        if (argument != null)
        {
            for (int i = 0; i < argument.Length; i++)
            {
                ExecuteQuery = ExecuteQuery.Replace("'@arg" + i + "'", "@arg" + i);
                Command.Parameters.AddWithValue("@arg" + i, argument[i].ToString());
            }

        }

        con = new SqlConnection(constr);
        con.Open();
        Command.CommandText = ExecuteQuery;
        Command.Connection = con;
        SqlDataAdapter adp = new SqlDataAdapter(Command);
        DataSet ds = new DataSet();
        // The query's result set becomes ds.Tables[0].
        adp.Fill(ds);
        con.Close();
        return ds;
    }

    protected void GridView1_RowDataBound(object sender, GridViewRowEventArgs e)
    {
        if (e.Row.RowType == DataControlRowType.DataRow)
        {
            // For data rows, RowIndex lines up with the DataKeys collection.
            Object custid = GridView1.DataKeys[e.Row.RowIndex].Value;
            if (custid != null)
            {
                String dateString = custid.ToString();
            }
        }
    }

    protected void GridView1_RowCommand(object sender, GridViewCommandEventArgs e)
    {
        // CommandArgument is read as "seqno;tranyear;companyId", filling @arg0 to @arg2 in that
        // order. With fewer than three parts, an unfilled parameter stays undeclared and the query
        // fails.
        if (e.CommandName == "Select")
        {

            Panel2.Visible = true;

            // total is rate times quantity, and Tax is total times Prod_Tax_vat divided by 100.
            // With a rate of 50, a quantity of 4 and a VAT of 5, total is 200 and Tax is 10.
            DataSet ds = refreshdata("select sod_sno as Row_Number, sod.sod_product_code as Product_Code, pm.Prod_Name as Product_Name, sod.sod_qty as Quantity, sod.sod_free as Free, pm.prod_offer as Offer, pm.prod_recent_salrate as Price, pm.prod_recent_mrp as MRP, (pm.prod_recent_salrate * sod.sod_qty) as total, (((pm.prod_recent_salrate * sod.sod_qty) * pm.Prod_Tax_vat) /100) as Tax, pm.Prod_CompanyID as CompanyID, pm.Prod_totalstock as Stock, sod.sod_billno, sod.sod_tranyear , sod.sod_CompanyID from SalesOrder_detail as sod inner join Product_Master as pm on pm.Prod_Code=sod.sod_product_code where sod.sod_seqno=@arg0 and sod.sod_tranyear='@arg1' and sod.sod_CompanyID = @arg2", e.CommandArgument.ToString().Split(';'));

            DataTable dtRow = ds.Tables[0];
            GridView2.DataSource = ds;
            GridView2.DataBind();
            // Newtonsoft writes a DataTable as an array of row objects, and this JSON is what the
            // reorder button later puts into the cookie.
            Session["ReorderJsonString"] = JsonConvert.SerializeObject(dtRow);

        }
    }

    protected void OnSelectedIndexChanged(object sender, EventArgs e)
    {
        // Each label's text goes after an HTML caption, so the text is rendered as markup.
        string Value = ((Label)GridView1.SelectedRow.FindControl("lbl_billdate")).Text;
        string Value1 = ((Label)GridView1.SelectedRow.FindControl("lbl_amount")).Text;
        string Value2 = ((Label)GridView1.SelectedRow.FindControl("lbl_cmp_name")).Text;
        lblCompValue.Text = "<b>Date:</b> " + Value;
        lblAmtValue.Text = "<b>Bill Amount:</b> " + Value1;
        lbCmpe.Text = "<b>Company:</b> " + Value2;
       
    }

    protected void GridView1_PreRender(object sender, EventArgs e)
    {
        // An EditIndex of -1 means no row is in edit mode, so there are no text boxes to lock.
        if (GridView1.EditIndex != -1)
        {
            TextBox txt_ID = (TextBox)GridView1.Rows[GridView1.EditIndex].FindControl("txt_billno");
            txt_ID.Enabled = false;
            TextBox txt_First = (TextBox)GridView1.Rows[GridView1.EditIndex].FindControl("txt_billdate");
            txt_First.Enabled = false;
            TextBox txt_Middle = (TextBox)GridView1.Rows[GridView1.EditIndex].FindControl("txt_status");
            txt_Middle.Enabled = false;
            TextBox txt_Last = (TextBox)GridView1.Rows[GridView1.EditIndex].FindControl("txt_amount");
            txt_Last.Enabled = false;
        }
    }
    protected void Refresh_Click(object sender, EventArgs e)
    {
        // A fresh GET clears the selection, so Panel2 is hidden again by Page_Load.
        Response.Redirect("Today.aspx");
    }
    /// <summary>
    /// Static members are shared by every request and user in the application, not kept per page.
    /// </summary>
    public static class PageLocalVariable
    {
        public static string jsonstring = "";
    }
    protected void btn_Select_Reorder_Click(object sender, EventArgs e)
    {
        // The cookie must be written before the redirect, because Redirect with true ends the
        // response.
        cookiessave();
        Response.Redirect("OrderPage.aspx", true);
    }

    private void cookiessave()
    {
        try
        {
            myCookie.Value = "";
            Response.Cookies.Add(myCookie);

            // If no row has been selected in this session, the value is an empty string.
            myCookie.Value = Session["ReorderJsonString"] as string ?? "";
            // The expiry is 20 days from the server's local time.
            myCookie.Expires = System.DateTime.Now.AddDays(20);
            Response.Cookies.Add(myCookie);
        }
        catch (Exception Ex)
        {
            // Failures are logged and not rethrown, so the redirect to OrderPage.aspx still
            // happens.
            Log.writeLog(Ex);
        }
    }
}
