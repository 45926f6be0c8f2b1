/*
 * Shows the signed-in customer's orders billed yesterday in GridView1, with search, inline
 * editing, a per-order detail view and a reorder step. Page_Load binds the grid only on the first
 * request, and later postbacks rely on view state or call ShowData again. Selecting a row loads
 * its line items into GridView2 and stores them as JSON in Session. The reorder button copies that
 * JSON into a cookie before redirecting, so a row must be selected first for the cookie to carry
 * data. The con field is reassigned by each method that queries.
 */
using System;
using System.Data.SqlClient;
using System.Configuration;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Text.RegularExpressions;
using System.Data;
using CalleriaSoft.Common;
using Newtonsoft.Json;
using System.Web.Security;
using System.Web.SessionState;

public class Yesterday : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
{
    /// <summary>
    /// A new page object, and so a new pgv, is built for every request, so dtHeader only holds rows
    /// after ShowData has run in the current request.
    /// </summary>
    private pageGlobalVariables pgv = new pageGlobalVariables();
    dbDataContext db = new dbDataContext();
    SqlConnection connSql = new SqlConnection(ConfigurationManager.ConnectionStrings["calleriaConnectionString"].ToString());
    /// <summary>
    /// The same cookie object is reused by cookiessave, which sets its value and expiry before
    /// adding it to the response.
    /// </summary>
    HttpCookie myCookie = new HttpCookie("DORREZOOrderData");
    public static class PageLocalVariable
    {
        public static string jsonstring = "";
    }
    SqlConnection con;
    SqlDataAdapter adapt;
    string constr = ConfigurationManager.ConnectionStrings["calleriaConnectionString"].ConnectionString;
    string SearchString = "";

    protected Button btnRefresh;
    protected DropDownList DropDownList;
    protected TextBox searchText;
    protected Button SearchButton;
    protected Button ButtonClear;
    protected GridView GridView1;
    protected Panel Panel1;
    protected Label lblCompValue;
    protected Label lblAmtValue;
    protected Label lblcpm;
    protected GridView GridView2;
    protected Button btn_Reorder;
    protected Panel Panel2;

    /// <summary>
    /// Panel2 is hidden on every request, and only a Select row command in the same request shows
    /// it again.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        if (!IsPostBack)
        {
            ShowData();
        }
        Panel2.Visible = false;
    }
    protected void ShowData()
    {
        // A fresh table on each call keeps repeated calls from appending duplicate rows.
        pgv.dtHeader = new DataTable();
        con = new SqlConnection(constr);
        con.Open();
        // Style 103 turns yesterday's date into a dd/mm/yyyy string, so the match against
        // soh_billdate is a text comparison, not a date comparison.
        adapt = new SqlDataAdapter("select * from webOrderStatus " +
                                    " where soh_billdate = convert(varchar(10),DATEADD(day, -1, convert(date, GETDATE())),103) and soh_customercode=@customerCode order by [soh_billno],[soh_billdate] DESC ", con);
        // When no UserID is in Session the parameter is NULL, and with default ANSI_NULLS the
        // equality test matches no rows.
        adapt.SelectCommand.Parameters.AddWithValue("@customerCode", Session["UserID"] ?? DBNull.Value);
        adapt.Fill(pgv.dtHeader);
        // for getting data
        if (pgv.dtHeader.Rows.Count > 0)
        {
            GridView1.DataSource = pgv.dtHeader;
            GridView1.DataBind();
        }
        con.Close();
    }

    public string HighlightText(string InputText)
    {
        string Search_Str = searchText.Text;
        // Regex.Escape turns each space into "\ ", and replacing that with "|" makes each word an
        // alternative, so "red box" becomes "red|box" and matches either word anywhere, ignoring
        // case.
        Regex RegExp = new Regex(Regex.Escape(Search_Str.Trim()).Replace("\\ ", "|"), RegexOptions.IgnoreCase);//---Any word,any position,any order.
        return RegExp.Replace(InputText, new MatchEvaluator(ReplaceKeywords));
    }
    public string ReplaceKeywords(Match m)  //---Highlight Options
    {
        return "<span class=highlight>" + m.Value + "</span>";

    }

    // customer search
    private DataTable GetData(string query)
    {
        string strConnString = ConfigurationManager.ConnectionStrings["calleriaConnectionString"].ConnectionString;
        using (SqlConnection con = new SqlConnection(strConnString))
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
    /// ShowData runs first because dtHeader is empty on a postback, and the filter then works on
    /// the freshly loaded rows.
    /// </summary>
    protected void SearchButton_Click(object sender, EventArgs e)
    {
        ShowData();
        // The header table, the dropdown's selected value and the raw search text are passed on
        // unchanged.
        DataTable dt1 = WebCommon.searchDataTable(pgv.dtHeader, DropDownList.SelectedValue, searchText.Text);
        GridView1.DataSource = dt1;
        GridView1.DataBind();
    }
    protected void ButtonClear_Click(object sender, EventArgs e)
    {
        searchText.Text = " ";
        SearchString = string.Empty;
    }

    protected void GridView1_RowEditing(object sender, GridViewEditEventArgs e)
    {
        // The edit index must be set before rebinding so that row renders with its edit template.
        GridView1.EditIndex = e.NewEditIndex;
        ShowData();
    }
    protected void GridView1_RowUpdating(object sender, GridViewUpdateEventArgs e)
    {
        string constr = ConfigurationManager.ConnectionStrings["calleriaConnectionString"].ConnectionString;

        // The IDs must match the controls in the grid's templates; each "as" cast yields null if a
        // control is missing.
        Label lbl_soh_billno = (Label)GridView1.Rows[e.RowIndex].FindControl("lbl_Num");
        TextBox txt_soh_billtype = GridView1.Rows[e.RowIndex].FindControl("txt_OrdType") as TextBox;
        TextBox txt_OrderDate = GridView1.Rows[e.RowIndex].FindControl("txt_OrderDate") as TextBox;
        TextBox txt_Status = GridView1.Rows[e.RowIndex].FindControl("txt_Status") as TextBox;
        TextBox txt_OrdBy = GridView1.Rows[e.RowIndex].FindControl("txt_OrdeBy") as TextBox;

        //Open the Database Connection
        con = new SqlConnection(constr);
        con.Open();

        // The row is matched on Ord_OrderBy and Ord_Num, and Ord_Date is set to the database
        // server's current time rather than to the edited date.
        SqlCommand cmd = new SqlCommand(
            "Update LastDayPrdDetails set  Ord_Date= getdate() ,Ord_Type=@ordType,Ord_Status=@ordStatus where Ord_OrderBy=@ordBy and Ord_Num=@ordNum", con);
        cmd.Parameters.AddWithValue("@ordType", txt_soh_billtype.Text);
        cmd.Parameters.AddWithValue("@ordStatus", txt_Status.Text);
        cmd.Parameters.AddWithValue("@ordBy", txt_OrdBy.Text);
        cmd.Parameters.AddWithValue("@ordNum", lbl_soh_billno.Text);
        // a is the number of rows the update changed.
        var a = cmd.ExecuteNonQuery();

        //Close the Database Connection
        con.Close();
        GridView1.EditIndex = -1;
        ShowData();

        // The alert is only registered when exactly one row matched; zero or several matches skip
        // it.
        if (a == 1)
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
    public DataSet refreshdata(string Query, String[] argument)
    {
        string sqlQuery = Query;

        //Open the Database Connection
        con = new SqlConnection(constr);
        con.Open();
        SqlDataAdapter dataadp = new SqlDataAdapter(sqlQuery, con);
        if (argument != null)
        {
            for (int i = 0; i < argument.Length; i++)
            {
                dataadp.SelectCommand.Parameters.AddWithValue("@arg" + i, argument[i].ToString());
            }
        }
        DataSet ds = new DataSet();
        dataadp.Fill(ds);
        //Close the Database Connection
        con.Close();
        return ds;
    }
    protected void GridView1_RowDataBound(object sender, GridViewRowEventArgs e)
    {
        // Only data rows have entries in DataKeys, which are indexed by RowIndex and need
        // DataKeyNames set on the grid.
        if (e.Row.RowType == System.Web.UI.WebControls.DataControlRowType.DataRow)
        {
            object DataKey = GridView1.DataKeys[e.Row.RowIndex].Value;
            if (DataKey != null)
            {
                string s = DataKey.ToString();
            }
        }
    }

    protected void GridView1_RowCommand(object sender, GridViewCommandEventArgs e)
    {
        // The command argument is split on ';' into bill number, transaction year and company ID
        // for @arg0 to @arg2; fewer than three parts leaves a query parameter without a value.
        if (e.CommandName == "Select")
        {
            Panel2.Visible = true;
            // Tax is total times VAT percent over 100, so a price of 50 and a quantity of 4 give a
            // total of 200, and a VAT of 5 gives a tax of 10.
            DataSet ds = refreshdata("select sod_sno as Row_Number, sod.sod_product_code as Product_Code, pm.Prod_Name as Product_Name, sod.sod_qty as Quantity, sod.sod_free as Free, pm.prod_offer as Offer, pm.prod_recent_salrate as Price, pm.prod_recent_mrp as MRP, (pm.prod_recent_salrate * sod.sod_qty) as total, (((pm.prod_recent_salrate * sod.sod_qty) * pm.Prod_Tax_vat) /100) as Tax, pm.Prod_CompanyID as CompanyID, pm.Prod_totalstock as Stock, sod.sod_billno, sod.sod_tranyear , sod.sod_CompanyID from SalesOrder_detail as sod " +
                                            "inner join Product_Master as pm on pm.Prod_Code=sod.sod_product_code " +
                                            "where sod.sod_billno=@arg0 and sod.sod_tranyear=@arg1 and sod.sod_CompanyID = @arg2", e.CommandArgument.ToString().Split(';'));
            DataTable dt = ds.Tables[0];
            GridView2.DataSource = ds;
            GridView2.DataBind();
            // The detail rows are kept as JSON under this session key so cookiessave can read them
            // after later postbacks.
            Session["PageLocalVariable.jsonstring"] = JsonConvert.SerializeObject(dt);
        }
    }
    protected void OnSelectedIndexChanged(object sender, EventArgs e)
    {
        // Each value comes from a template Label in the selected row, and a missing label ID
        // throws here.
        string billdate = ((Label)GridView1.SelectedRow.FindControl("lbl_billdate")).Text;
        string amount = ((Label)GridView1.SelectedRow.FindControl("lbl_amount")).Text;
        string cmpname = ((Label)GridView1.SelectedRow.FindControl("lbl_cmp_name")).Text;
        lblCompValue.Text = "<b>Company:</b> " + billdate;
        lblAmtValue.Text = "<b>Bill Amount:</b> " + amount;
        lblcpm.Text= "<b>Company:</b> " + cmpname;
    }

    protected void GridView1_PreRender(object sender, EventArgs e)
    {
        // In edit mode, bill number, date, status and amount are disabled so they can't be changed
        // in that row.
        if (GridView1.EditIndex != -1)
        {
            TextBox Text_So_billno = (TextBox)(GridView1.Rows[GridView1.EditIndex].FindControl("txt_billno"));
            Text_So_billno.Enabled = false;
            TextBox Text_So_date = (TextBox)(GridView1.Rows[GridView1.EditIndex].FindControl("txt_billdate"));
            Text_So_date.Enabled = false;
            TextBox Text_So_status = (TextBox)(GridView1.Rows[GridView1.EditIndex].FindControl("txt_status"));
            Text_So_status.Enabled = false;
            TextBox Text_So_amt = (TextBox)(GridView1.Rows[GridView1.EditIndex].FindControl("txt_amount"));
            Text_So_amt.Enabled = false;

        }
    }

    protected void Refresh_Click(object sender, EventArgs e)
    {
        // Redirecting to the same page makes a fresh GET, so IsPostBack is false and ShowData
        // reloads the grid.
        Response.Redirect("Yesterday.aspx");
    }
    protected void btn_Select_Reorder_Click(object sender, EventArgs e)
    {
        // The cookie is added to the response before the redirect, so it is sent with the redirect
        // reply.
        cookiessave();
        Response.Redirect("OrderPage.aspx", true);
    }

    private void cookiessave()
    {
        try
        {
            myCookie.Value = "";
            Response.Cookies.Add(myCookie);

            // Falls back to an empty value when no detail JSON is in Session, for example when
            // reorder is clicked before any row was selected.
            myCookie.Value = (Session["PageLocalVariable.jsonstring"] as string) ?? "";
            myCookie.Expires = DateTime.Now.AddDays(20);
            Response.Cookies.Add(myCookie);
        }
        catch (Exception ex)
        {
            // Failures are only logged, so the redirect to OrderPage.aspx still happens without
            // the cookie data.
            Log.writeLog(ex);
        }
    }
}
