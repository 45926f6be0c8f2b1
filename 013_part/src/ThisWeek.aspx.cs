/*
 * Shows the signed-in customer's orders from webOrderStatus for the current Sunday-to-Saturday
 * week, then loads a selected order's line items and can hand them to the order page as JSON for
 * re-ordering. ShowData caches the header rows in session through the nested pageCommonVariable.
 * Keyword search filters that cached table, and the grid's edit and cancel handlers re-query
 * through ShowData. A Select row command fills GridView2 and serializes the detail table into
 * jsonstring. The reorder button copies that string to WebGlobalVariables before redirecting, so
 * it depends on a Select earlier in the session.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Calleria.Tools.Common;
using System.Configuration;

using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using System.Text.RegularExpressions;

using System.Net.Mail;
using System.Net.Security;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;




public partial class ThisWeek : System.Web.UI.Page
{
    dbDataContext db = new dbDataContext();
    /// <summary>
    /// Shared by ShowData and the row command's detail query.
    /// </summary>
    string constr = ConfigurationManager.ConnectionStrings["calleriaConnectionString"].ConnectionString;
    string SearchString = "";
    /// <summary>
    /// Opened and closed inside ShowData. It is held as a field only so the close after the
    /// try/catch can reach it.
    /// </summary>
    SqlConnection con;
    SqlDataAdapter adapt;

    /// <summary>
    /// Session-backed page state keyed by this nested type's full name plus the property name. Its
    /// keys therefore do not clash with the InvoiceBill page's type of the same name. Unlike that
    /// type, dtDetail here starts as an empty table.
    /// </summary>
    public static class pageCommonVariable
    {
        public static string fromDate { get { return Value("fromDate", () => "01/01/1900"); } set { Store("fromDate", value); } }
        public static string toDate { get { return Value("toDate", () => "01/01/1900"); } set { Store("toDate", value); } }

        public static string jsonstring { get { return Value("jsonstring", () => ""); } set { Store("jsonstring", value); } }

        public static DataTable dtHeader { get { return Value("dtHeader", () => new DataTable()); } set { Store("dtHeader", value); } }
        public static DataTable dtDetail { get { return Value("dtDetail", () => new DataTable()); } set { Store("dtDetail", value); } }

        /// <summary>
        /// Returns the stored session value. On the first read it stores the initial value, so
        /// later reads share that object.
        /// </summary>
        private static T Value<T>(string name, Func<T> initial)
        {
            System.Web.SessionState.HttpSessionState session = HttpContext.Current.Session;
            string key = typeof(pageCommonVariable).FullName + "." + name;
            object value = session[key];
            if (value == null)
            {
                value = initial();
                session[key] = value;
            }
            return (T)value;
        }

        private static void Store(string name, object value)
        {
            HttpContext.Current.Session[typeof(pageCommonVariable).FullName + "." + name] = value;
        }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        if (!Page.IsPostBack)
        {
            ShowData();
            Panel2.Visible = false;
        }
    }

    /// <summary>
    /// Binds this week's orders for the session's customer. Errors become a browser alert, and the
    /// connection is closed after the try/catch on both paths.
    /// </summary>
    protected void ShowData()
    {
        try
        {
            pageCommonVariable.dtHeader = new DataTable();

            con = SQLConnection.open(constr);
            // In SQL Server, DATEDIFF(wk, 0, getdate()) counts Sunday boundaries since day 0,
            // which is a Monday. Adding that many weeks to day -1, a Sunday, gives the Sunday that
            // starts the current week. Adding 6 days gives the Saturday, and BETWEEN includes both
            // ends.
            SqlCommand cmd = new SqlCommand("SELECT * FROM webOrderStatus WHERE flt_soh_billdate " +
                        "between convert(date,DATEADD(wk, DATEDIFF(wk, 0, getdate()), -1)) and convert(date,DATEADD(day,6,DATEADD(wk, DATEDIFF(wk, 0, getdate()),-1))) and soh_customercode="
                        + "@userid order by soh_billno,soh_billdate desc ", con);
            cmd.Parameters.AddWithValue("@userid", Convert.ToString(Session["UserID"]));
            adapt = new SqlDataAdapter(cmd);
            adapt.Fill(pageCommonVariable.dtHeader);
            // When the week has no orders, the grid is not rebound and keeps its previous rows.
            if (pageCommonVariable.dtHeader.Rows.Count > 0)
            {
                GridView1.DataSource = pageCommonVariable.dtHeader;
                GridView1.DataBind();
            }
        }
        catch (Exception ex)
        {
            ScriptManager.RegisterClientScriptBlock(this, this.GetType(), "alertMessage", "alert('" + HttpUtility.JavaScriptStringEncode(ex.Message) + "')", true);
        }
        SQLConnection.close(con);
    }
    /// <summary>
    /// Regex.Escape turns each space into "\ ". Replacing that with "|" makes every word an
    /// alternative, so "foo bar" becomes foo|bar and each word is highlighted case-insensitively.
    /// </summary>
    public string HighlightText(string InputText)
    {
        string Search_Str = searchText.Text;
        // Setup the regular expression and add the Or operator.
        Regex RegExp = new Regex(Regex.Escape(Search_Str).Replace("\\ ", "|").Trim(), RegexOptions.IgnoreCase);
        // Highlight keywords by calling the 
        //delegate each time a keyword is found.
        return RegExp.Replace(InputText, new MatchEvaluator(ReplaceKeywords));
    }
    public string ReplaceKeywords(Match m)
    {
        return "<span class=highlight>" + m.Value + "</span>";
    }
    private DataTable GetData(string query)
    {
        string conString = ConfigurationManager.ConnectionStrings["calleriaConnectionString"].ConnectionString;
        using (SqlConnection con = new SqlConnection(conString))
        {
            SqlDataAdapter adapt = new SqlDataAdapter(query, con);
            using (DataTable dt = new DataTable())
            {
                con.Open();
                adapt.Fill(dt);
                return dt;
            }
        }
    }

    /// <summary>
    /// Filters the session copy of this week's rows by the chosen column and text, without querying
    /// the database.
    /// </summary>
    protected void SearchButton_Click(object sender, EventArgs e)
    {
        DataTable dt = new DataTable();
        dt = WebCommon.searchDataTable(pageCommonVariable.dtHeader, DropDownList.SelectedValue, searchText.Text);
        GridView1.DataSource = dt;
        GridView1.DataBind();
    }
    protected void ButtonClear_Click(object sender, EventArgs e)
    {

        searchText.Text = " ";
        SearchString = "";
        DropDownList.SelectedValue = "Please select...";
        ShowData();
    }
    /// <summary>
    /// Setting EditIndex only takes effect after rebinding, which is why ShowData runs again.
    /// </summary>
    protected void GridView1_RowEditing(object sender, GridViewEditEventArgs e)
    {
        GridView1.EditIndex = e.NewEditIndex;
        ShowData();
    }
    protected void GridView1_RowUpdating(object sender, GridViewUpdateEventArgs e)
    {
        string constr = ConfigurationManager.ConnectionStrings["calleriaConnectionString"].ConnectionString;
        Label lbl_Num = (Label)GridView1.Rows[e.RowIndex].FindControl("lbl_Num");
        TextBox txt_OrdType = (TextBox)GridView1.Rows[e.RowIndex].FindControl("txt_OrdType");
        TextBox txt_OrderDate = (TextBox)GridView1.Rows[e.RowIndex].FindControl("txt_OrderDate");
        TextBox txt_Status = (TextBox)GridView1.Rows[e.RowIndex].FindControl("txt_Status");
        TextBox txt_OrdeBy = (TextBox)GridView1.Rows[e.RowIndex].FindControl("txt_OrdeBy");
    }
    /// <summary>
    /// An EditIndex of -1 leaves edit mode, and the rebind shows the row read-only again.
    /// </summary>
    protected void GridView1_RowCancelingEdit(object sender, GridViewCancelEditEventArgs e)
    {
        GridView1.EditIndex = -1;
        ShowData();
    }

    protected void GridView1_RowDataBound(object sender, GridViewRowEventArgs e)
    {
        if (e.Row.RowType == DataControlRowType.DataRow)
        {
            Object value = GridView1.DataKeys[e.Row.RowIndex].Value;

            if (value != null)
            {
                String primaryKey = value.ToString();
            }
        }
    }

    protected void GridView1_RowCommand(object sender, GridViewCommandEventArgs e)
    {
        if (e.CommandName == "Select")
        {
            try
            {
                Panel2.Visible = true;

                pageCommonVariable.dtDetail = new DataTable();

                DataSet ds = WebCommon.refreshdata("select sod_sno as Row_Number, sod.sod_product_code as Product_Code, pm.Prod_Name as Product_Name, sod.sod_qty as Quantity, sod.sod_free as Free, pm.prod_offer as Offer, pm.prod_recent_salrate as Price, pm.prod_recent_mrp as MRP, (pm.prod_recent_salrate * sod.sod_qty) as total, (((pm.prod_recent_salrate * sod.sod_qty) * pm.Prod_Tax_vat) /100) as Tax, pm.Prod_CompanyID as CompanyID, pm.Prod_totalstock as Stock, sod.sod_billno, sod.sod_tranyear , sod.sod_CompanyID from SalesOrder_detail as sod inner join Product_Master as pm on pm.Prod_Code=sod.sod_product_code where sod.sod_seqno=@arg0 and sod.sod_tranyear='@arg1' and sod.sod_CompanyID = @arg2", e.CommandArgument.ToString().Split(';'), constr);

                pageCommonVariable.dtDetail = ds.Tables[0];
                GridView2.DataSource = ds;
                GridView2.DataBind();
                // The detail rows are kept as JSON in session for the reorder button. A failed
                // load hides the panel and leaves jsonstring at its earlier value.
                pageCommonVariable.jsonstring = JsonConvert.SerializeObject(pageCommonVariable.dtDetail);
            }
            catch (Exception ex)
            {
                Panel2.Visible = false;
                ScriptManager.RegisterClientScriptBlock(this, this.GetType(), "alertMessage", "alert('" + HttpUtility.JavaScriptStringEncode(ex.Message) + "')", true);
            }
        }
    }
    /// <summary>
    /// Copies the selected row's label texts into the summary labels as bold-prefixed HTML. A
    /// missing label ID makes .Text throw.
    /// </summary>
    protected void OnSelectedIndexChanged(object sender, EventArgs e)
    {
        string billno = (GridView1.SelectedRow.FindControl("lbl_b_Billno") as Label).Text;
        string date = (GridView1.SelectedRow.FindControl("lbl_billdate") as Label).Text;
        string amount = (GridView1.SelectedRow.FindControl("lbl_amount") as Label).Text;
        string compid = (GridView1.SelectedRow.FindControl("lbl_cmp_name") as Label).Text;
        lblBillno.Text = "<b>Billno:</b> " + billno;
        lblCompValue.Text = "<b>Date:</b> " + date;
        lblAmtValue.Text = "<b>Bill Amount:</b> " + amount;
        lbCmpe.Text = "<b>Company:</b> " + compid;
    }

    /// <summary>
    /// While a row is in edit mode, its bill number, date, status and amount text boxes are
    /// disabled before rendering.
    /// </summary>
    protected void GridView1_PreRender(object sender, EventArgs e)
    {
        if (this.GridView1.EditIndex != -1)
        {
            TextBox txtInvNo = (TextBox)GridView1.Rows[GridView1.EditIndex].FindControl("txt_billno");
            txtInvNo.Enabled = false;
            TextBox txtInvDt = (TextBox)GridView1.Rows[GridView1.EditIndex].FindControl("txt_billdate");
            txtInvDt.Enabled = false;
            TextBox txtStatus = (TextBox)GridView1.Rows[GridView1.EditIndex].FindControl("txt_status");
            txtStatus.Enabled = false;
            TextBox txtAmt = (TextBox)GridView1.Rows[GridView1.EditIndex].FindControl("txt_amount");
            txtAmt.Enabled = false;
        }
    }

    /// <summary>
    /// Redirecting to the page itself forces a fresh GET, so ShowData runs through Page_Load again.
    /// </summary>
    protected void Refresh_Click(object sender, EventArgs e)
    {
        searchText.Text = " ";
        SearchString = "";
        DropDownList.SelectedValue = "Please select...";
        Response.Redirect("ThisWeek.aspx");
    }

    protected void btn_Select_Reorder_Click(object sender, EventArgs e)
    {
        cookiessave();
        Response.Redirect("OrderPage.aspx", true);
    }
    /// <summary>
    /// Passes the cached JSON to WebGlobalVariables. Any exception is logged and swallowed, so the
    /// redirect to the order page still happens.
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
}
