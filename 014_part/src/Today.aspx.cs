/*
 * Lists the current day's orders for one customer from webOrderStatus (rows with soh_billmode 0
 * whose flt_soh_billdate equals the server's current date), shows the selected order's items, and
 * hands those items to OrderPage.aspx through a cookie. A customer login ("C") is served from
 * Session["UserID"] on first load, while "R" and "RC" logins pick a customer into txtCustomerCode
 * and press btnViewData. The header table, the chosen order's detail table and its JSON are kept
 * in session through pageCommonVariable, so later postbacks reuse them without querying again. The
 * header grid must be filled before SearchButton_Click can filter it, and a row must be selected
 * through GridView1_RowCommand before btn_Select_Reorder_Click has items to pass on.
 */
using Newtonsoft.Json;
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using Calleria.Tools.Common;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

public partial class Today : System.Web.UI.Page
{
    /// <summary>
    /// Session-backed state for this page, stored under keys prefixed "Today." so they stay apart
    /// from other pages' session entries; the getters never return null.
    /// </summary>
    public static class pageCommonVariable
    {
        /// <summary>
        /// These two are static fields rather than session properties, so one value is shared by
        /// every request in the process.
        /// </summary>
        public static string fromDate = "01/01/1900";
        public static string toDate = "01/01/1900";
        public static string jsonstring
        {
            // The "as" cast gives null for a missing or non-string entry, which becomes "" here.
            get { return (HttpContext.Current.Session["Today.jsonstring"] as string) ?? ""; }
            set { HttpContext.Current.Session["Today.jsonstring"] = value; }
        }
        public static DataTable dtHeader
        {
            // A missing entry yields a fresh empty table that is not stored, so changes to it are
            // lost unless it is assigned back.
            get { return (HttpContext.Current.Session["Today.dtHeader"] as DataTable) ?? new DataTable(); }
            set { HttpContext.Current.Session["Today.dtHeader"] = value; }
        }
        public static DataTable dtDetail
        {
            get { return (HttpContext.Current.Session["Today.dtDetail"] as DataTable) ?? new DataTable(); }
            set { HttpContext.Current.Session["Today.dtDetail"] = value; }
        }
       
    }
    dbDataContext db = new dbDataContext();
    private SqlConnection con;
    private SqlDataAdapter adapt;
    /// <summary>
    /// cons is used for the customer lookups and constr for the order queries; both read the same
    /// connection string.
    /// </summary>
    private string cons = ConfigurationManager.ConnectionStrings["calleriaConnectionString"].ConnectionString;
    private SqlConnection connSql = new SqlConnection(ConfigurationManager.ConnectionStrings["calleriaConnectionString"].ConnectionString);
    private string constr = ConfigurationManager.ConnectionStrings["calleriaConnectionString"].ConnectionString;
    private string SearchString = "";


    /// <summary>
    /// All setup happens on the first GET only; postbacks leave control state to view state and the
    /// event handlers. Session["uType"] must be set, since ToString on a missing entry throws.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        if (!IsPostBack)
        {
            lblCustName.Visible = false;
            lblCustNamelbl.Visible = false;
            Panel2.Visible = false;
            ImageButton3.Visible = false;
            // A customer login sees only its own data, so the customer search form is hidden and
            // the name, profile and today's orders load at once.
            if (Session["uType"].ToString() == "C")
            {
                SetCustomerName.Text = (String)QueryExecuteObject.ExecuteScalar(cons, "select cus_name from Customer_Master inner join rep_master R on R.rep_code=Cus_repcode where cus_activemode=1 and cus_code=" + Session["UserID"]);
                lblCustName.Text = SetCustomerName.Text;
                lblCustName.Visible = true;
                CustForm.Visible = false;
                Panel1.Visible = true;
                btnViewData.Visible = false;
                Formctrl.Visible = true;
                getCustData();
                ImageButton3.Visible = false;

                SqlConnection conn = SQLConnection.open(constr);
                // Same query as BindGridview, but keyed by the logged-in customer's id from
                // session instead of the text box.
                SqlDataAdapter adapter = new SqlDataAdapter("select * from webOrderStatus where soh_billmode=0 and flt_soh_billdate = convert(date,getdate()) and soh_customercode=" + Session["UserID"] + " order by soh_billno,soh_billdate desc", conn);

                pageCommonVariable.dtHeader = null;
                // Fill then populates the table the getter returns, which is the one just stored
                // in session, so SearchButton_Click later filters these same rows.
                pageCommonVariable.dtHeader = new DataTable();
                adapter.Fill(pageCommonVariable.dtHeader);
                if (pageCommonVariable.dtHeader.Rows.Count > 0)
                {
                    GridView1.DataSource = pageCommonVariable.dtHeader;
                    GridView1.DataBind();
                }
                SQLConnection.close(conn);
                // With no rows the grid is left unbound and the user gets a browser alert.
                if (pageCommonVariable.dtHeader.Rows.Count == 0)
                {
                    string msg = " Records not Found.";
                    System.Web.UI.ScriptManager.RegisterClientScriptBlock(this, this.GetType(), "alertMessage", "alert('" + msg + "')", true);
                    return;
                }

            }
            else if (Session["uType"].ToString() == "RC")
            {
                // Whitespace-only input counts as empty, because spaces are removed before the
                // comparison; on a fresh load the box is normally empty, so representatives are
                // asked to choose a customer first.
                if (txtCustomerCode.Text.Trim().Replace(" ", "").Equals(""))
                {
                    btnViewData.Visible = true;
                    lblErrorMsg.Visible = true;
                    lblErrorMsg.Text = " Please select the customer name.";
                    ImageButton3.Visible = false;
                    Toggle.Visible = false;
                    return;
                }
                else
                {
                    lblErrorMsg.Visible = false;
                    return;
                }
            }
            else if (Session["uType"].ToString() == "R")
            {
                if (txtCustomerCode.Text.Trim().Replace(" ", "").Equals(""))
                {
                    btnViewData.Visible = true;
                    lblErrorMsg.Visible = true;
                    lblErrorMsg.Text = " Please select the customer name.";
                    ImageButton3.Visible = false;
                    Toggle.Visible = false;
                    return;
                }
                else
                {
                    lblErrorMsg.Visible = false;
                }
            }
        }
    }

    /// <summary>
    /// Redirecting with endResponse true ends this request; the new GET runs Page_Load with
    /// IsPostBack false, which resets the page layout, while session values remain.
    /// </summary>
    protected void ImageButton3_Click(object sender, EventArgs e)
    {
        Response.Redirect("Today.aspx", true);
    }

    /// <summary>
    /// Loads today's orders for the customer code typed in txtCustomerCode and sets panel
    /// visibility and the customer name for each login type. Any exception is caught and shown as a
    /// browser alert with its message.
    /// </summary>
    private void BindGridview()
    {
        Panel1.Visible = true;
        try
        {
            ImageButton3.Visible = true;
            SqlConnection conn = SQLConnection.open(constr);
            SqlDataAdapter adapter = new SqlDataAdapter("select * from webOrderStatus where soh_billmode=0 and flt_soh_billdate = convert(date,getdate()) and soh_customercode=@customerCode order by soh_billno,soh_billdate desc", conn);
            // The code goes in as a parameter, so quotes or other characters in the text box are
            // not parsed as SQL.
            adapter.SelectCommand.Parameters.AddWithValue("@customerCode", txtCustomerCode.Text);
            pageCommonVariable.dtHeader = null;
            pageCommonVariable.dtHeader = new DataTable();
            try
            {
                adapter.Fill(pageCommonVariable.dtHeader);
            }
            finally
            {
                // The finally block closes the connection even when Fill throws; the outer catch
                // then reports the error.
                SQLConnection.close(conn);
            }

            // An empty result does not rebind GridView1.
            if (pageCommonVariable.dtHeader.Rows.Count > 0)
            {
                GridView1.DataSource = pageCommonVariable.dtHeader;
                GridView1.DataBind();

            }
            // The customer branch gives no alert on an empty result, unlike the R and RC branches
            // below.
            if (Session["uType"].ToString() == "C")
            {// hiding the Search Detail bar For customer Login
                // Doubling single quotes keeps the typed code inside the SQL string literal; for
                // example, O'B becomes 'O''B'.
                SetCustomerName.Text = (String)QueryExecuteObject.ExecuteScalar(cons, "select cus_name from Customer_Master inner join rep_master R on R.rep_code=Cus_repcode where cus_activemode=1 and cus_code='" + txtCustomerCode.Text.Replace("'", "''") + "'");
                lblCustName.Visible = true;
                lblCustName.Text = SetCustomerName.Text;
                Formctrl.Visible = false;
                Formtxt.Visible = false;
                ImageButton3.Visible = false;
            }
            else if (Session["uType"].ToString() == "R")
            {
                Toggle.Visible = false;

                if (pageCommonVariable.dtHeader.Rows.Count == 0)
                {
                    string msg = " Records not Found.";
                    System.Web.UI.ScriptManager.RegisterClientScriptBlock(this, this.GetType(), "alertMessage", "alert('" + msg + "')", true);
                }
                SetCustomerName.Text = (String)QueryExecuteObject.ExecuteScalar(cons, "select cus_name from Customer_Master inner join rep_master R on R.rep_code=Cus_repcode where cus_activemode=1 and cus_code='" + txtCustomerCode.Text.Replace("'", "''") + "'");
                CustForm.Visible = false;
                lblCustNamelbl.Text = SetCustomerName.Text;
                ImageButton3.Visible = true;
                Toggle.Visible = false;
            }
            else if (Session["uType"].ToString() == "RC")
            {
                Toggle.Visible = false;

                if (pageCommonVariable.dtHeader.Rows.Count == 0)
                {
                    string msg = " Records not Found.";
                    System.Web.UI.ScriptManager.RegisterClientScriptBlock(this, this.GetType(), "alertMessage", "alert('" + msg + "')", true);
                }
                SetCustomerName.Text = (String)QueryExecuteObject.ExecuteScalar(cons, "select cus_name from Customer_Master inner join rep_master R on R.rep_code=Cus_repcode where cus_activemode=1 and cus_code='" + txtCustomerCode.Text.Replace("'", "''") + "'");
                CustForm.Visible = false;
                lblCustNamelbl.Text = SetCustomerName.Text;
                ImageButton3.Visible = true;
                Toggle.Visible = false;

            }
        }
        catch (Exception ex)
        {
            System.Web.UI.ScriptManager.RegisterClientScriptBlock(this, this.GetType(), "alertMessage", "alert('" + ex.Message + "')", true);
        }
    }

    /// <summary>
    /// Checks that a customer code was entered, loads that customer's orders and profile, then
    /// hides the selection controls so the view switches to the loaded customer.
    /// </summary>
    protected void btnViewData_Click(object sender, EventArgs e)
    {
        if (txtCustomerCode.Text.Trim().Replace(" ", "").Equals(""))
        {
            lblErrorMsg.Visible = true;
            lblErrorMsg.Text = " Please refresh & select the customer name.";
            return;
        }
        BindGridview();
        // The name is looked up again after BindGridview, which fills SetCustomerName only for the
        // C, R and RC types.
        SetCustomerName.Text = (String)QueryExecuteObject.ExecuteScalar(cons, "select cus_name from Customer_Master inner join rep_master R on R.rep_code=Cus_repcode where cus_activemode=1 and cus_code='" + txtCustomerCode.Text.Replace("'", "''") + "'");
        getCustData();
        lblCustNamelbl.Text = SetCustomerName.Text;
        lblCustNamelbl.Visible = true;
        btnViewData.Visible = false;
        lblErrorMsg.Visible = false;
        Formctrl.Visible = false;
    }


    protected void GridView1_RowDataBound(object sender, GridViewRowEventArgs e)
    {
        // Header, footer and pager rows are skipped because only data rows have an entry in
        // DataKeys.
        if (e.Row.RowType == DataControlRowType.DataRow)
        {
            Object objExpSlno = GridView1.DataKeys[e.Row.RowIndex].Value;

            if (objExpSlno != null)
            {
                string ExpSlno = objExpSlno.ToString();
            }
        }

    }

    /// <summary>
    /// On a row's "Select" command, refreshes the customer panel for the login type, loads that
    /// order's items into GridView2, and stores them in session both as a table and as JSON. Any
    /// failure hides the detail panel and shows the exception message as an alert.
    /// </summary>
    protected void GridView1_RowCommand(object sender, GridViewCommandEventArgs e)
    {
        try
        {
            if (e.CommandName == "Select")
            {
                if (Session["uType"].ToString() == "C")
                {// hiding the Search Detail bar For customer Login
                    CustForm.Visible = false;
                    lblCustNamelbl.Visible = false;
                    // For customer logins the code comes from the session id, not the text box.
                    SetCustomerName.Text = (String)QueryExecuteObject.ExecuteScalar(cons, "select cus_name from Customer_Master inner join rep_master R on R.rep_code=Cus_repcode where cus_activemode=1 and cus_code='" + Convert.ToString(Session["UserID"]).Replace("'", "''") + "'");
                    getCustData();
                    lblCustName.Text = SetCustomerName.Text;
                    lblCustName.Visible = true;
                }
                else
                    if (Session["uType"].ToString() != "C")
                    {
                        CustForm.Visible = false;
                        lblCustName.Visible = false;
                        SetCustomerName.Text = (String)QueryExecuteObject.ExecuteScalar(cons, "select cus_name from Customer_Master inner join rep_master R on R.rep_code=Cus_repcode where cus_activemode=1 and cus_code='" + txtCustomerCode.Text.Replace("'", "''") + "'");
                        getCustData();
                        lblCustNamelbl.Text = SetCustomerName.Text;
                        lblCustNamelbl.Visible = true;
                        ImageButton3.Visible = true;
                    }

                Panel2.Visible = true;
                pageCommonVariable.dtDetail = new DataTable();


                OrderItem orderItem = new OrderItem();
                // The clicked row's CommandArgument is passed unchanged to OrderItem.getList along
                // with the order connection string.
                DataSet ds = orderItem.getList(e.CommandArgument.ToString(), constr);

                // Only the first table of the returned DataSet is kept as the detail table; the
                // grid is bound to the DataSet itself.
                pageCommonVariable.dtDetail = ds.Tables[0];
                GridView2.DataSource = ds;
                GridView2.DataBind();

                // The JSON stored here is what btn_Select_Reorder_Click later writes into the
                // order cookie, so reorder carries the last selected order.
                DataTable tmp = orderItem.SetCAndQColumn(pageCommonVariable.dtDetail);
                pageCommonVariable.jsonstring = JsonConvert.SerializeObject(tmp);
            }

        }
        catch (Exception ex)
        {
            Panel2.Visible = false;
            System.Web.UI.ScriptManager.RegisterClientScriptBlock(this, this.GetType(), "alertMessage", "alert('" + ex.Message + "')", true);
        }
    }

    /// <summary>
    /// Builds a case-insensitive pattern from searchText by splitting on spaces, escaping each word
    /// and joining the words with "|". For example, "ab c" gives the pattern ab|c, and the input
    /// "Cab" becomes two highlighted spans, one around "C" and one around "ab".
    /// </summary>
    public string HighlightText(string InputText)
    {
        string Search_Str = searchText.Text; // what to search
        Regex RegExp = new Regex(string.Join("|", Search_Str.Split(' ').Select(Regex.Escape)).Trim(), RegexOptions.IgnoreCase);
        return RegExp.Replace(InputText, new MatchEvaluator(ReplaceKeywords));
        //highlight the searched key
    }

    /// <summary>
    /// The matched text is kept as it is and only wrapped in a span that carries the highlight
    /// class.
    /// </summary>
    public string ReplaceKeywords(Match m)
    {
        return "<span class=highlight>" + m.Value + "</span>";
    }

    /// <summary>
    /// Runs the given SQL text on its own connection, which the using block closes when the method
    /// returns.
    /// </summary>
    private DataTable GetData(String query)
    {
        string conString = System.Configuration.ConfigurationManager.ConnectionStrings["calleriaConnectionString"].ConnectionString;
        using (SqlConnection con = new SqlConnection(conString))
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
    /// Clears the search inputs and redirects to a fresh first load of the page; the session tables
    /// stay until the next query replaces them.
    /// </summary>
    protected void Refresh_Click(object sender, EventArgs e)
    {
        searchText.Text = " ";
        SearchString = "";
        // DropDownList must contain an item with this value for the assignment to succeed.
        DropDownList.SelectedValue = "Please select...";
        Response.Redirect("Today.aspx", true);
    }

    /// <summary>
    /// Filters the cached session header table instead of querying again: the table, the selected
    /// DropDownList value and the search text go to WebCommon.searchDataTable, and its result is
    /// bound to GridView1.
    /// </summary>
    protected void SearchButton_Click(object sender, EventArgs e)
    {

        DataTable dt = WebCommon.searchDataTable(pageCommonVariable.dtHeader, DropDownList.SelectedValue, searchText.Text);
        GridView1.DataSource = dt;
        GridView1.DataBind();

    }

    /// <summary>
    /// Resets the search inputs without rebinding, so GridView1 keeps showing its last results
    /// until another search or load.
    /// </summary>
    protected void ButtonClear_Click(object sender, EventArgs e)
    {
        searchText.Text = " ";
        SearchString = "";
        DropDownList.SelectedValue = "Please select...";
        ImageButton3.Visible = false;

    }

    /// <summary>
    /// Fills the customer profile labels from the first matching active row of Customer_Master
    /// joined with rep_master. C logins use the session id and R and RC logins use txtCustomerCode.
    /// Any other uType does nothing. When no row matches, the labels keep their earlier text. The
    /// connection is held in the class field con between opening and closing.
    /// </summary>
    private void getCustData()
    {
        if (Session["uType"].ToString() == "C")
        {
            DataTable dtCust = new DataTable();
            con = SQLConnection.open(cons);
            SqlCommand cmd = new SqlCommand("select Cus_Name,Cus_Address,Cus_Mobile,Cus_CrLimit,Cus_CrDays,Cus_DueDays,Cus_outstand_amount,Cus_outstand_bill_count,R.rep_name from Customer_Master inner join rep_master R on R.rep_code=Cus_repcode where cus_activemode=1 and cus_code=" + Session["UserId"] + "", con);
            SqlDataAdapter ad = new SqlDataAdapter(cmd);
            ad.Fill(dtCust);
            if (dtCust.Rows.Count > 0)
            {
                IblAddress.Text = dtCust.Rows[0]["Cus_Address"].ToString();
                IblCreditLimit.Text = dtCust.Rows[0]["Cus_CrLimit"].ToString();
                IblCrDays.Text = dtCust.Rows[0]["Cus_CrDays"].ToString();
                IblDays.Text = dtCust.Rows[0]["Cus_DueDays"].ToString();
                IblPhone.Text = dtCust.Rows[0]["Cus_Mobile"].ToString();
                IblBalance.Text = dtCust.Rows[0]["Cus_outstand_amount"].ToString();
                IblBalanceAmt.Text = dtCust.Rows[0]["Cus_outstand_bill_count"].ToString();
                IblSalesMan.Text = dtCust.Rows[0]["rep_name"].ToString();
                // Total quantity is not read from the query and is always shown as "N/A".
                IblTotalQty.Text = "N/A";
            }
            SQLConnection.close(con);
        }
        else
            if (Session["uType"].ToString() == "R")
            {
                DataTable dtCust = new DataTable();
                con = SQLConnection.open(cons);
                SqlCommand cmd = new SqlCommand("select Cus_Name,Cus_Address,Cus_Mobile,Cus_CrLimit,Cus_CrDays,Cus_DueDays,Cus_outstand_amount,Cus_outstand_bill_count,R.rep_name from Customer_Master inner join rep_master R on R.rep_code=Cus_repcode where cus_activemode=1 and cus_code=@customerCode", con);
                cmd.Parameters.AddWithValue("@customerCode", txtCustomerCode.Text);
                SqlDataAdapter ad = new SqlDataAdapter(cmd);
                ad.Fill(dtCust);
                if (dtCust.Rows.Count > 0)
                {
                    IblAddress.Text = dtCust.Rows[0]["Cus_Address"].ToString();
                    IblCreditLimit.Text = dtCust.Rows[0]["Cus_CrLimit"].ToString();
                    IblCrDays.Text = dtCust.Rows[0]["Cus_CrDays"].ToString();
                    IblDays.Text = dtCust.Rows[0]["Cus_DueDays"].ToString();
                    IblPhone.Text = dtCust.Rows[0]["Cus_Mobile"].ToString();
                    IblBalance.Text = dtCust.Rows[0]["Cus_outstand_amount"].ToString();
                    IblBalanceAmt.Text = dtCust.Rows[0]["Cus_outstand_bill_count"].ToString();
                    IblSalesMan.Text = dtCust.Rows[0]["rep_name"].ToString();
                    IblTotalQty.Text = "N/A";
                }
                SQLConnection.close(con);
            } else
                
                if (Session["uType"].ToString() == "RC")
            {
                DataTable dtCust = new DataTable();
                con = SQLConnection.open(cons);
                SqlCommand cmd = new SqlCommand("select Cus_Name,Cus_Address,Cus_Mobile,Cus_CrLimit,Cus_CrDays,Cus_DueDays,Cus_outstand_amount,Cus_outstand_bill_count,R.rep_name from Customer_Master inner join rep_master R on R.rep_code=Cus_repcode where cus_activemode=1 and cus_code=@customerCode", con);
                cmd.Parameters.AddWithValue("@customerCode", txtCustomerCode.Text);
                SqlDataAdapter ad = new SqlDataAdapter(cmd);
                ad.Fill(dtCust);
                if (dtCust.Rows.Count > 0)
                {
                    IblAddress.Text = dtCust.Rows[0]["Cus_Address"].ToString();
                    IblCreditLimit.Text = dtCust.Rows[0]["Cus_CrLimit"].ToString();
                    IblCrDays.Text = dtCust.Rows[0]["Cus_CrDays"].ToString();
                    IblDays.Text = dtCust.Rows[0]["Cus_DueDays"].ToString();
                    IblPhone.Text = dtCust.Rows[0]["Cus_Mobile"].ToString();
                    IblBalance.Text = dtCust.Rows[0]["Cus_outstand_amount"].ToString();
                    IblBalanceAmt.Text = dtCust.Rows[0]["Cus_outstand_bill_count"].ToString();
                    IblSalesMan.Text = dtCust.Rows[0]["rep_name"].ToString();
                    IblTotalQty.Text = "N/A";
                }
                SQLConnection.close(con);
            }
    }

    /// <summary>
    /// Writes two cookies that expire in 20 days, then opens OrderPage.aspx. Customer logins go
    /// there with no query string. Other logins also pass the customer name and code in the query
    /// string. If no order was selected earlier, the order cookie gets an empty string.
    /// </summary>
    protected void btn_Select_Reorder_Click(object sender, EventArgs e)
    {
        try
        {
            // Updating placded cookie with default placedOrder status value
            HttpCookie placedCookie = new HttpCookie(cookiesNameSetting.placedOrderStatusCookieName);
            // The placed-order cookie is reset to this fixed default value before every reorder.
            placedCookie.Value = "0~0~none~";
            placedCookie.Expires = DateTime.Now.AddDays(20);
            Response.Cookies.Add(placedCookie);


            HttpCookie cookie = new HttpCookie(cookiesNameSetting.cookieName);
            // The items of the order last selected in GridView1_RowCommand, serialized to JSON
            // there.
            cookie.Value = pageCommonVariable.jsonstring;
            cookie.Expires = DateTime.Now.AddDays(20);
            Response.Cookies.Add(cookie);
            if(Session["uType"].ToString() != "C")
            { Response.Redirect("OrderPage.aspx?CustomerName=" + CustomerName.Text + "&CustomerCode=" + txtCustomerCode.Text); }
            else
            {
                Response.Redirect("OrderPage.aspx", true);
            }
            Response.Redirect("OrderPage.aspx", true);
        }
        catch (Exception er)
        {
            System.Web.UI.ScriptManager.RegisterClientScriptBlock(this, this.GetType(), "alertMessage", "alert('" + er.Message + "')", true);
        }
    }

    /// <summary>
    /// Copies bill number, date, amount and company from the selected row's template labels into
    /// the summary labels. Each of the four Label ids must exist in the row template, or the "as"
    /// cast yields null and .Text throws.
    /// </summary>
    protected void OnSelectedIndexChanged(object sender, EventArgs e)
    {
        string bilNo = (GridView1.SelectedRow.FindControl("lbl_b_Billno") as Label).Text;

        string billDate = (GridView1.SelectedRow.FindControl("lbl_billdate") as Label).Text;
        string bilAmount = (GridView1.SelectedRow.FindControl("lbl_amount") as Label).Text;
        string bilCompany = (GridView1.SelectedRow.FindControl("lbl_cmp_name") as Label).Text;


        // The bold tags are written as markup inside the label text, so each caption renders bold
        // ahead of its value.
        lblBillno.Text = "<b>BillNo:</b> " + bilNo;
        lblCompValue.Text = "<b>Date:</b> " + billDate;
        lblAmtValue.Text = "<b>Bill Amount:</b> " + bilAmount;
        lbCmpe.Text = "<b>Company:</b> " + bilCompany;

    }

}
