/*
 * Shows the signed-in customer's orders billed in the current week, and lets the user filter,
 * edit, inspect and reorder them. On every request, Page_Load calls ShowData, which reloads the
 * orders into pgv.dtHeader and binds GridView1. Control events run after that, so the search and
 * grid handlers work on freshly loaded data. Selecting an order loads its product lines into
 * GridView2 and keeps them as JSON in ViewState. The reorder button copies that JSON into a cookie
 * before moving to OrderPage.aspx.
 */
using AjaxControlToolkit;
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

public partial class ThisWeek : System.Web.UI.Page
{
    /// <summary>
    /// A new instance is created with each page object, so dtHeader holds only what ShowData loaded
    /// during the current request.
    /// </summary>
    pageGlobalVariables pgv = new pageGlobalVariables();
    dbDataContext db = new dbDataContext();

    /// <summary>
    /// ShowData, GridView1_RowUpdating and refreshdata each replace this field with a new
    /// connection before opening it.
    /// </summary>
    SqlConnection con;
    SqlDataAdapter adapt;
    SqlConnection connSql = new SqlConnection(ConfigurationManager.ConnectionStrings["calleriaConnectionString"].ToString());
    HttpCookie myCookie = new HttpCookie("DORREZOOrderData");
    string constr = ConfigurationManager.ConnectionStrings["calleriaConnectionString"].ConnectionString;
    private string SearchString = "";


    /// <summary>
    /// jsonstring is static, so it is one value shared by every request in the application, not one
    /// per user.
    /// </summary>
    public static class PageLocalVariable
    {
        public static string jsonstring = "";
    }

    protected void Page_Load(object sender, EventArgs e)
    {        
        ShowData();
        // Panel2 is hidden on each load; GridView1_RowCommand runs later in the same request and
        // shows it again when an order is selected.
        Panel2.Visible = false;
    }
    protected void ShowData()
    {   
        pgv.dtHeader = new DataTable();
        
        con = new SqlConnection(constr);
        con.Open();
        // The window runs from Sunday of this week to the Saturday six days later. DATEDIFF(wk, 0,
        // getdate()) counts Sunday week boundaries since 1900-01-01, and adding that many weeks to
        // day -1 (Sunday 1899-12-31) lands on this week's Sunday.
        adapt = new SqlDataAdapter("SELECT * FROM webOrderStatus WHERE flt_soh_billdate between DATEADD(wk, DATEDIFF(wk, 0, getdate()), -1) and DATEADD(day,6,DATEADD(wk, DATEDIFF(wk, 0, getdate()),-1)) and soh_customercode=@userid order by soh_billno,soh_billdate desc ", con);
        // With no UserID in session the parameter is NULL, which equals no customer code, so no
        // orders are returned.
        adapt.SelectCommand.Parameters.AddWithValue("@userid", Session["UserID"] ?? DBNull.Value);
        adapt.Fill(pgv.dtHeader);

        // When no orders match, GridView1 is not bound during this call.
        if (pgv.dtHeader.Rows.Count > 0)
        {            
            GridView1.DataSource = pgv.dtHeader;
            GridView1.DataBind();
        }
        con.Close();    
        
    }
    public string HighlightText(string InputText)
    {
        string Search_Str = this.searchText.Text;
        // Each space-separated word is escaped and joined into one alternation, so "ab c" becomes
        // the pattern ab|c and matches either word in any case.
        Regex RegExp = new Regex(string.Join("|", Search_Str.Split(' ').Select(Regex.Escape)).Trim(), RegexOptions.IgnoreCase);
        return RegExp.Replace(InputText, new MatchEvaluator(this.ReplaceKeywords));
    }
    public string ReplaceKeywords(Match m)
    {
        // HighlightText calls this once per match; it returns the matched text unchanged inside a
        // highlight span.
        return "<span class=highlight>" + m.Value + "</span>";
    }

    /// <summary>
    /// Runs the query text as given on its own connection, which the using block closes when the
    /// table is returned.
    /// </summary>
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
       
        // Page_Load refilled pgv.dtHeader earlier in this request, so the search filters the
        // current week's orders by the column chosen in DropDownList.
        DataTable table = WebCommon.searchDataTable(pgv.dtHeader, DropDownList.SelectedValue, searchText.Text);
        GridView1.DataSource = table;
        GridView1.DataBind();
    }
    protected void ButtonClear_Click(object sender, EventArgs e)
    {
        // No rebind happens here; GridView1 keeps what Page_Load bound for this request.
        searchText.Text = " ";
        SearchString = "";
    }
    protected void GridView1_RowEditing(object sender, GridViewEditEventArgs e)
    {
        // EditIndex must be set before rebinding so that the chosen row renders with its edit
        // template.
        GridView1.EditIndex = e.NewEditIndex;
        ShowData();
    }

    protected void GridView1_RowUpdating(object sender, GridViewUpdateEventArgs e)
    {
        string constr = ConfigurationManager.ConnectionStrings["calleriaConnectionString"].ConnectionString;

        // Controls are looked up by ID in the row being saved; the update matches on the order
        // number and order-by values read from that row.
        Label Num = (Label)GridView1.Rows[e.RowIndex].FindControl("lbl_Num");
        TextBox Type = GridView1.Rows[e.RowIndex].FindControl("txt_OrdType") as TextBox;
        TextBox OrdDate = (TextBox)GridView1.Rows[e.RowIndex].FindControl("txt_OrderDate");
        TextBox Status = GridView1.Rows[e.RowIndex].FindControl("txt_Status") as TextBox;
        TextBox by = GridView1.Rows[e.RowIndex].FindControl("txt_OrdeBy") as TextBox;
        con = new SqlConnection(constr);
        con.Open();
        // Ord_Date is set to the database server's current time, not to the value typed in
        // txt_OrderDate.
        SqlCommand sqlcmd = new SqlCommand("Update LastDayPrdDetails set  Ord_Date= getdate() ,Ord_Type=@type,Ord_Status=@status where Ord_OrderBy=@by and Ord_Num=@num", con);
        sqlcmd.Parameters.AddWithValue("@type", Type.Text);
        sqlcmd.Parameters.AddWithValue("@status", Status.Text);
        sqlcmd.Parameters.AddWithValue("@by", by.Text);
        sqlcmd.Parameters.AddWithValue("@num", Num.Text);
        int res = sqlcmd.ExecuteNonQuery();
        con.Close();
        GridView1.EditIndex = -1;
        ShowData();
        // res counts affected rows, so the alert script is registered only when exactly one row
        // changed.
        if (res == 1)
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
        string sqlquery = Query;

        con = new SqlConnection(constr);
        SqlDataAdapter adp = new SqlDataAdapter(sqlquery, con);
        // Each argument is bound to a positional parameter: {"A","B"} sets @arg0 to A and @arg1 to
        // B. A null array adds no parameters.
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
  
    //Product Edit Section
    protected void GridView1_RowDataBound(object sender, GridViewRowEventArgs e)
    {
        // Header and footer rows are skipped because DataKeys holds entries only for data rows.
        if (e.Row.RowType == DataControlRowType.DataRow)
        {

            object key = this.GridView1.DataKeys[e.Row.RowIndex].Value;
            if (key != null)
            {
                string _billNo = key.ToString();
            }

        }

    }
    protected void GridView1_RowCommand(object sender, GridViewCommandEventArgs e)
    {
        if (e.CommandName == "Select")
        {            
            Panel2.Visible = true;
            // CommandArgument is split on semicolons into bill number, transaction year and
            // company ID, which become @arg0 to @arg2 in that order.
            string[] bill = e.CommandArgument.ToString().Split(';');
            // Tax is the total times Prod_Tax_vat divided by 100, so price 50, quantity 2 and VAT
            // 5 give a total of 100 and a tax of 5. The exists clause returns lines only when the
            // bill belongs to the session's customer, passed as @arg3.
            DataSet ds = refreshdata("select sod_sno as Row_Number, sod.sod_product_code as Product_Code, pm.Prod_Name as Product_Name, sod.sod_qty as Quantity, sod.sod_free as Free, pm.prod_offer as Offer, pm.prod_recent_salrate as Price, pm.prod_recent_mrp as MRP, (pm.prod_recent_salrate * sod.sod_qty) as total, (((pm.prod_recent_salrate * sod.sod_qty) * pm.Prod_Tax_vat) /100) as Tax, pm.Prod_CompanyID as CompanyID, pm.Prod_totalstock as Stock, sod.sod_billno, sod.sod_tranyear , sod.sod_CompanyID from SalesOrder_detail as sod inner join Product_Master as pm on pm.Prod_Code=sod.sod_product_code where sod.sod_billno=@arg0 and sod.sod_tranyear=@arg1 and sod.sod_CompanyID = @arg2 and exists (select 1 from webOrderStatus where soh_billno = sod.sod_billno and soh_customercode = @arg3)", new string[] { bill[0], bill[1], bill[2], Convert.ToString(Session["UserID"]) });
            DataTable dt = ds.Tables[0];
            GridView2.DataSource = ds;
            GridView2.DataBind();

            // The detail table is kept in ViewState so that cookiessave can read it on a later
            // postback from the reorder button.
            ViewState["jsonstring"] = Newtonsoft.Json.JsonConvert.SerializeObject(dt);
            
        }
    }
    protected void OnSelectedIndexChanged(object sender, EventArgs e)
    {
        // Reads the bill date, amount and company from labels in the selected row and shows them,
        // with bold captions, in the detail header labels.
        Label bdate = GridView1.SelectedRow.FindControl("lbl_billdate") as Label;
        string billdate = bdate.Text;

        Label bil_amt = GridView1.SelectedRow.FindControl("lbl_amount") as Label;
        string billamt = bil_amt.Text;

        Label cmp_name = GridView1.SelectedRow.FindControl("lbl_cmp_name") as Label;
        string CmpName = cmp_name.Text;

        lblCompValue.Text = "<b>Date:</b> " + billdate;
        lblAmtValue.Text = "<b>Bill Amount:</b> " + billamt;
        lbCmpe.Text = "<b>Company:</b> " + CmpName;
     }


    protected void GridView1_PreRender(object sender, EventArgs e)
    {

        // Only while a row is in edit mode, the bill number, bill date, status and amount boxes
        // are disabled so those values cannot be typed over.
        if (GridView1.EditIndex != -1)
        {
            TextBox UserID = (TextBox)GridView1.Rows[GridView1.EditIndex].FindControl("txt_billno");
            UserID.Enabled = false;
            TextBox Password = (TextBox)GridView1.Rows[GridView1.EditIndex].FindControl("txt_billdate");
            Password.Enabled = false;
            TextBox Type = (TextBox)GridView1.Rows[GridView1.EditIndex].FindControl("txt_status");
            Type.Enabled = false;
            TextBox by = (TextBox)GridView1.Rows[GridView1.EditIndex].FindControl("txt_amount");
            by.Enabled = false;
        }
    }
    protected void Refresh_Click(object sender, EventArgs e)
    {
        // Redirecting to the page itself reloads it with a fresh GET instead of a postback.
        Response.Redirect("ThisWeek.aspx");
    }
    
    protected void btn_Select_Reorder_Click(object sender, EventArgs e)
    {
        // The cookie has to be written before the redirect, which ends the response.
        cookiessave();
        Response.Redirect("OrderPage.aspx", true);
    }
    //cookie part
    private void cookiessave()
    {
        try
        {
            myCookie.Value = ""; ;
            Response.Cookies.Add(myCookie);
            // With no order selected, ViewState holds nothing and Convert.ToString yields an empty
            // string, so the cookie is saved empty.
            myCookie.Value = Convert.ToString(ViewState["jsonstring"]);
            // The cookie stays on the client for 20 days from the current server time.
            myCookie.Expires = DateTime.Now.AddDays(20);
            Response.Cookies.Add(myCookie);
        }
        catch (Exception ex)
        {
            // Failures are logged and swallowed, so the redirect to OrderPage.aspx still happens.
            Log.writeLog(ex);
        }
    }

}
