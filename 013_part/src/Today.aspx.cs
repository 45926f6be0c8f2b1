/*
 * Lists the signed-in customer's orders billed today from webOrderStatus in GridView1, lets the
 * user filter them, view an order's lines and pass those lines to the order page for reordering.
 * ShowData runs the query with the customer code from Session["UserID"] and keeps the result table
 * in session. The search handler filters that cached table rather than querying again. Selecting a
 * row loads its detail lines into GridView2 and stores them as JSON in session. The reorder button
 * copies that JSON into WebGlobalVariables.reOrderJsonData before redirecting, so a row must be
 * selected first for any lines to carry over.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Linq;
using System.Data.Linq;
using System.Data.OleDb;
using System.Configuration;
using System.Text.RegularExpressions;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using Newtonsoft.Json;

public partial class Today : System.Web.UI.Page
{
    dbDataContext db = new dbDataContext();
    /// <summary>
    /// Read once per page instance from configuration. ShowData and the detail query both use it.
    /// </summary>
    string constr = ConfigurationManager.ConnectionStrings["calleriaConnectionString"].ConnectionString;
    SqlConnection con;
    SqlDataAdapter adapt;
    string SearchString = "";
    /// <summary>
    /// Static members are shared by every request and user in the application, not held per
    /// session.
    /// </summary>
    public static class pageCommonVariable
    {
        public static string fromDate = "01/01/1900";
        public static string toDate = "01/01/1900";
        public static string jsonstring = "";
        public static DataTable dtHeader = new DataTable();
        public static DataTable dtDetail = new DataTable();
    }

    /// <summary>
    /// The keys are prefixed with the page name so that this page and the Yesterday page keep
    /// separate session entries.
    /// </summary>
    private const string HeaderSessionKey = "Today.dtHeader";
    private const string JsonSessionKey = "Today.jsonstring";

        protected void Page_Load(object sender, EventArgs e)
        {
        // Loads only on the first GET. Postbacks rely on view state, and each handler rebinds when
        // it needs to.
        if (!Page.IsPostBack)
        {
            ShowData();
            Panel2.Visible = false;
        }
    }
    /// <summary>
    /// Stores the empty table in session before Fill. The session entry refers to the same object
    /// that Fill then populates, so SearchButton_Click later sees today's rows. Each call replaces
    /// the cached table.
    /// </summary>
    protected void ShowData()
    {
        try
        {
            DataTable dtHeader = new DataTable();
            Session[HeaderSessionKey] = dtHeader;
            con = SQLConnection.open(constr);
            // When Session["UserID"] is missing, DBNull is bound. An equality test with NULL
            // matches no rows, so the grid stays empty.
            adapt = new SqlDataAdapter("select * from webOrderStatus where flt_soh_billdate = convert(date,getdate()) and soh_customercode=@customerCode order by soh_billno,soh_billdate desc ", con);
            adapt.SelectCommand.Parameters.AddWithValue("@customerCode", Session["UserID"] ?? DBNull.Value);
            adapt.Fill(dtHeader);
            // With zero rows the grid is not rebound and keeps whatever view state it already had.
            if (dtHeader.Rows.Count > 0)
            {
            GridView1.DataSource = dtHeader;
            GridView1.DataBind();
                }
        }
        catch (Exception err)
        {
            ScriptManager.RegisterClientScriptBlock((Page)this, this.GetType(), "alertMessage", "alert('" + err.Message + "')", true);
        }
        // Runs after the catch, so the close is attempted whether the query succeeded or failed.
        SQLConnection.close(con);
    }

    #region Highlight SearchText

    /// <summary>
    /// Splits the search box text on single spaces and escapes each word. The words are joined as
    /// alternatives, so "red box" becomes the pattern red|box, matched without regard to case.
    /// </summary>
    public string HighlightText(string InputText)
    {
        string keyWord = searchText.Text;
        Regex processText = new Regex(string.Join("|", keyWord.Trim().Split(' ').Select(Regex.Escape)), RegexOptions.IgnoreCase);
        return processText.Replace(InputText, new MatchEvaluator(ReplaceKeywords));
    }

    /// <summary>
    /// Wraps each match in a span with the highlight class, so the returned text is HTML markup.
    /// </summary>
    public string ReplaceKeywords(Match m)
    {
        return "<span class=highlight>" + m.Value + "</span>";

    }
    #endregion

    #region GetData SQl Query-------FOR SEARCH
    /// <summary>
    /// Opens its own connection for each call, and the using block closes it on return.
    /// </summary>
    private DataTable GetData(string query)
    {
        string strCon = System.Configuration.ConfigurationManager.ConnectionStrings["calleriaConnectionString"].ConnectionString;
        using (SqlConnection sqlCon = new SqlConnection(strCon))
        {
            SqlDataAdapter sqlDa = new SqlDataAdapter(query, sqlCon);
            using (DataTable dtbl = new DataTable())
            {
                sqlCon.Open();
                sqlDa.Fill(dtbl);
                return dtbl;
            }
        }

    }
    #endregion-------------------------------------------------
    /// <summary>
    /// Filters the cached header table by the chosen column and the search text, without another
    /// database round trip. If the session entry is lost, an empty table is searched.
    /// </summary>
    protected void SearchButton_Click(object sender, EventArgs e)
    {
        DataTable dtHeader = Session[HeaderSessionKey] as DataTable ?? new DataTable();
        DataTable dtd = WebCommon.searchDataTable(dtHeader, DropDownList.SelectedValue, searchText.Text);     // get the table by searching 
        GridView1.DataSource = dtd;     // bind the table to the datagrid
        GridView1.DataBind();
    }
    #region Refresh The Search Text
    /// <summary>
    /// Sets the box to a single space and requeries. Setting SelectedValue requires the list to
    /// contain an item with the value "Please select...", or ASP.NET throws.
    /// </summary>
    protected void ButtonClear_Click(object sender, EventArgs e)
    {
        searchText.Text = " ";
        SearchString = "";
        DropDownList.SelectedValue = "Please select...";
        ShowData();
    }
    #endregion---------------------

    #region  GridView1

    #region Close Button

    /// <summary>
    /// The grid must be rebound after EditIndex changes so that the row renders with its edit
    /// template.
    /// </summary>
    protected void GridView1_RowEditing(object sender, GridViewEditEventArgs e)
    {
        GridView1.EditIndex = e.NewEditIndex;
        ShowData();
    }
    #endregion-------------------

    #region Cancel Button

    /// <summary>
    /// Looks up the edit-template controls of the row being updated by their IDs. A cast of a
    /// missing control gives null.
    /// </summary>
    protected void GridView1_RowUpdating(object sender, GridViewUpdateEventArgs e)
    {
        string constr = ConfigurationManager.ConnectionStrings["calleriaConnectionString"].ConnectionString;

        Label lbl_Num = (Label)GridView1.Rows[e.RowIndex].FindControl("lbl_Num");
        TextBox txt_OrdType = (TextBox)GridView1.Rows[e.RowIndex].FindControl("txt_OrdType");
        TextBox txt_OrderDate = (TextBox)GridView1.Rows[e.RowIndex].FindControl("txt_OrderDate");
        TextBox txt_Status = (TextBox)GridView1.Rows[e.RowIndex].FindControl("txt_Status");
        TextBox txt_OrdeBy = (TextBox)GridView1.Rows[e.RowIndex].FindControl("txt_OrdeBy");
    }
    #endregion-------------------------

    #region RowCanceling

    /// <summary>
    /// An EditIndex of -1 leaves edit mode, and the rebind then shows every row read-only.
    /// </summary>
    protected void GridView1_RowCancelingEdit(object sender, GridViewCancelEditEventArgs e)
    {

        GridView1.EditIndex = -1;
        ShowData();
    }
    #endregion----------------

    #region RowDataBound

    protected void GridView1_RowDataBound(object sender, GridViewRowEventArgs e)
    {
        if (e.Row.RowType == DataControlRowType.DataRow)
        {
            // Requires DataKeyNames on GridView1. Without it, DataKeys has no entry for the row
            // index.
            object idValue = GridView1.DataKeys[e.Row.RowIndex].Value;

            if (idValue != null)
            {
                string str = idValue.ToString();
            }

        }
    }
    #endregion-----------------

    #region RowCommand

    protected void GridView1_RowCommand(object sender, GridViewCommandEventArgs e)
    {
        if (e.CommandName == "Select")
        {
            try
            {
                Panel2.Visible = true;

                DataTable dtDetail = new DataTable();

                // CommandArgument is split on ';', and the parts are passed with the query and
                // connection string. An argument of "a;b;c" gives three strings, in the order of
                // the numbered placeholders @arg0 to @arg2.
                DataSet ds = WebCommon.refreshdata("select sod_sno as Row_Number, sod.sod_product_code as Product_Code, pm.Prod_Name as Product_Name, sod.sod_qty as Quantity, sod.sod_free as Free, pm.prod_offer as Offer, pm.prod_recent_salrate as Price, pm.prod_recent_mrp as MRP, (pm.prod_recent_salrate * sod.sod_qty) as total, (((pm.prod_recent_salrate * sod.sod_qty) * pm.Prod_Tax_vat) /100) as Tax, pm.Prod_CompanyID as CompanyID, pm.Prod_totalstock as Stock, sod.sod_billno, sod.sod_tranyear , sod.sod_CompanyID from SalesOrder_detail as sod inner join Product_Master as pm on pm.Prod_Code=sod.sod_product_code where sod.sod_seqno=@arg0 and sod.sod_tranyear='@arg1' and sod.sod_CompanyID = @arg2", e.CommandArgument.ToString().Split(';'), this.constr);

                dtDetail = ds.Tables[0];
                // Binding to the DataSet shows its first table, which is the same table held in
                // dtDetail.
                GridView2.DataSource = ds;
                GridView2.DataBind();

                // Stores the serialized lines for the reorder button. Each new selection
                // overwrites the previous one.
                Session[JsonSessionKey] = Newtonsoft.Json.JsonConvert.SerializeObject(dtDetail);
            }
            catch (Exception err)
            {
                // Hides the detail panel so a failed lookup shows no lines left from an earlier
                // selection.
                Panel2.Visible = false;
                ScriptManager.RegisterClientScriptBlock((Page)this, this.GetType(), "alertMessage", "alert('" + err.Message + "')", true);
            }

        }
    }
    #endregion--------------------

    protected void OnSelectedIndexChanged(object sender, EventArgs e)
    {
        // Each label must exist in the selected row's template, or the "as" cast yields null and
        // reading Text throws.
        string billnoutput = (GridView1.SelectedRow.FindControl("lbl_b_Billno") as Label).Text;
        string dateoutput = (GridView1.SelectedRow.FindControl("lbl_billdate") as Label).Text;
        string amountoutput = (GridView1.SelectedRow.FindControl("lbl_amount") as Label).Text;
        string compoutput = (GridView1.SelectedRow.FindControl("lbl_cmp_name") as Label).Text;

        lblBillno.Text = "<b>BillNo:</b> " + billnoutput;
        lblCompValue.Text = "<b>Date:</b> " + dateoutput;
        lblAmtValue.Text = "<b>Bill Amount:</b> " + amountoutput;
        lbCmpe.Text = "<b>Company:</b> " + compoutput;
    }

    protected void GridView1_PreRender(object sender, EventArgs e)
    {
            // Runs on every render while a row is being edited. It locks the bill number, date,
            // status and amount boxes so they show but cannot be changed.
            if (GridView1.EditIndex != -1)
            {
                TextBox txtBillNum = (TextBox)GridView1.Rows[GridView1.EditIndex].FindControl("txt_billno");
                txtBillNum.Enabled = false;
                TextBox txtDAte = (TextBox)GridView1.Rows[GridView1.EditIndex].FindControl("txt_billdate");
                txtDAte.Enabled = false;

                TextBox txtStatus = (TextBox)GridView1.Rows[GridView1.EditIndex].FindControl("txt_status");
                txtStatus.Enabled = false;
                TextBox txtAmt = (TextBox)GridView1.Rows[GridView1.EditIndex].FindControl("txt_amount");
                txtAmt.Enabled = false;

            }
        }
    #endregion

    /// <summary>
    /// The redirect starts a fresh GET, so Page_Load reloads the data and hides the detail panel.
    /// </summary>
    protected void Refresh_Click(object sender, EventArgs e)
    {
        searchText.Text = " ";
        SearchString = "";
        DropDownList.SelectedValue = "Please select...";
        Response.Redirect("Today.aspx");
    }

    protected void btn_Select_Reorder_Click(object sender, EventArgs e)
    {
        // Must run before the redirect, because Redirect with true ends the response and nothing
        // after it executes.
        cookiessave();
        Response.Redirect("OrderPage.aspx", true);
    }
    /// <summary>
    /// Copies the selected order's JSON into WebGlobalVariables.reOrderJsonData for the order page.
    /// It gives an empty string when nothing has been selected. Errors are logged and not rethrown,
    /// so the redirect still happens.
    /// </summary>
    private void cookiessave()
    {
        try
        {
            WebGlobalVariables.reOrderJsonData = Session[JsonSessionKey] as string ?? "";
        }
        catch (Exception Ex)
        {
            Log.writeLog(Ex);
        }
    }
}
