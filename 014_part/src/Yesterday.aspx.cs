/*
 * Shows a customer's orders billed yesterday (soh_billmode 0) in GridView1, drills into one
 * order's items in GridView2, and starts a reorder from them. Customer users (uType "C") see their
 * own orders on the first load. Rep users ("R", "RC") must enter a customer code and press
 * btnViewData, which calls BindGridview and getCustData. The header table, the selected order's
 * detail table and its JSON form are kept in session through pageCommonVariable, so search and
 * reorder postbacks reuse them without requerying. The reorder button writes the JSON saved by the
 * last row selection into a cookie, so a row must be selected first; otherwise the cookie holds ""
 * or an earlier selection.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.Security;
using System.Web.UI.HtmlControls;
using CalleriaWeb.classes;
using System.Configuration;

using System.Data;
using System.Data.SqlClient;
using Calleria.Tools.Common;
using System.Text.RegularExpressions;
public partial class Yesterday : System.Web.UI.Page
{
    /// <summary>
    /// fromDate and toDate are plain static fields, so a single value is shared by every request in
    /// the application domain. The properties go through HttpContext.Current.Session, so each user
    /// session keeps its own copy.
    /// </summary>
    public static class pageCommonVariable
    {
        public static string fromDate = "01/01/1900";
        public static string toDate = "01/01/1900";
        public static string jsonstring
        {
            // A missing session entry reads as "".
            get { return (string)HttpContext.Current.Session["Yesterday.jsonstring"] ?? ""; }
            set { HttpContext.Current.Session["Yesterday.jsonstring"] = value; }
        }
        public static System.Data.DataTable dtHeader
        {
            // The getter creates and stores an empty table when the session has none, so readers
            // never get null. This also holds after the setter has stored null.
            get { return (System.Data.DataTable)(HttpContext.Current.Session["Yesterday.dtHeader"] ?? (HttpContext.Current.Session["Yesterday.dtHeader"] = new System.Data.DataTable())); }
            set { HttpContext.Current.Session["Yesterday.dtHeader"] = value; }
        }
        public static System.Data.DataTable dtDetail
        {
            get { return (System.Data.DataTable)(HttpContext.Current.Session["Yesterday.dtDetail"] ?? (HttpContext.Current.Session["Yesterday.dtDetail"] = new System.Data.DataTable())); }
            set { HttpContext.Current.Session["Yesterday.dtDetail"] = value; }
        }
    }

    dbDataContext db = new dbDataContext();
    string cons = ConfigurationManager.ConnectionStrings["calleriaConnectionString"].ConnectionString;
    /// <summary>
    /// Assigned and closed inside getCustData.
    /// </summary>
    private SqlConnection con;
    private SqlConnection connSql = new SqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["calleriaConnectionString"].ConnectionString);
    private SqlDataAdapter adapt;


    string constr = ConfigurationManager.ConnectionStrings["calleriaConnectionString"].ConnectionString;
    /// <summary>
    /// Only ButtonClear_Click assigns this.
    /// </summary>
    private string SearchString = "";
    /// <summary>
    /// Page_Load only does work on the first GET. Session["uType"] must be set, or the ToString
    /// calls throw.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        
        if (!Page.IsPostBack)
        {
            lblCustName.Visible = false;
            lblCustNamelbl.Visible = false;

            Panel2.Visible = false;
            ImageButton3.Visible = false;
            // Customer users are identified by their session UserID, not by the text box.
            if (Session["uType"].ToString() == "C")
            {
                SetCustomerName.Text = (string)QueryExecuteObject.ExecuteScalar(cons, "select cus_name from Customer_Master inner join rep_master R on R.rep_code=Cus_repcode where cus_activemode=1 and cus_code='" + Convert.ToString(Session["UserID"]).Replace("'", "''") + "'");
                lblCustName.Text = SetCustomerName.Text;
                lblCustName.Visible = true;
                CustForm.Visible = false;
                Panel1.Visible = true;
                btnViewData.Visible = false;
                Formctrl.Visible = true;
                getCustData();
                ImageButton3.Visible = false;
                SqlConnection Sqlcon = SQLConnection.open(constr);
                // Same yesterday filter as the dashboard count, but parameterized. DESC applies
                // only to soh_billdate; soh_billno sorts ascending.
                SqlDataAdapter adap = new SqlDataAdapter("select * from webOrderStatus  where soh_billmode=0 and soh_billdate = convert(varchar(10),DATEADD(day, -1, convert(date, GETDATE())),103) and soh_customercode=@customerCode"
                    + " order by soh_billno,soh_billdate DESC", Sqlcon);
                adap.SelectCommand.Parameters.AddWithValue("@customerCode", Convert.ToString(Session["UserId"]));

                // Replaces the session header table with a fresh one before filling it, so search
                // works on this result only.
                pageCommonVariable.dtHeader = null;
                pageCommonVariable.dtHeader = new DataTable();
                adap.Fill(pageCommonVariable.dtHeader);

                // The grid is bound only when rows came back, so an empty result leaves it
                // unbound.
                if (pageCommonVariable.dtHeader.Rows.Count > 0)
                {
                    GridView1.DataSource = pageCommonVariable.dtHeader;
                    GridView1.DataBind();
                }
                SQLConnection.close(Sqlcon);

                // With no rows, shows an alert and stops the rest of the load.
                if (pageCommonVariable.dtHeader.Rows.Count == 0)
                {
                    
                    
                        string msg = " Records not Found.";
                        ScriptManager.RegisterClientScriptBlock(this, this.GetType(), "alertMessage",
                        "alert('" + msg + "')", true);
                        return;
                    }
            }
            else if (Session["uType"].ToString() == "RC")
            {
                // Rep users start with no customer, so the page only shows the prompt and the view
                // button. Data loads later in btnViewData_Click.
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
    /// Redirecting to the page itself starts a fresh GET, so Page_Load's first-load branch runs
    /// again and rebuilds the session tables.
    /// </summary>
    protected void ImageButton3_Click(object sender, EventArgs e)
    {
        Response.Redirect("Yesterday.aspx", true);
    }
    /// <summary>
    /// Loads yesterday's orders for the code in txtCustomerCode into the session header table and
    /// GridView1, then sets the customer name and panel visibility by user type. Any exception is
    /// shown as a browser alert, and JavaScriptStringEncode keeps the message from ending the
    /// script's string literal.
    /// </summary>
    void BindGridview()
    {
        Panel1.Visible = true;
        try
        {
            ImageButton3.Visible = true;

            
            SqlConnection Sqlcon = SQLConnection.open(constr);
            SqlDataAdapter adap = new SqlDataAdapter("select * from webOrderStatus  where soh_billmode=0 and soh_billdate = convert(varchar(10),DATEADD(day, -1, convert(date, GETDATE())),103) and soh_customercode=@customerCode order by [soh_billno],[soh_billdate] DESC", Sqlcon);
            adap.SelectCommand.Parameters.AddWithValue("@customerCode", txtCustomerCode.Text);

            pageCommonVariable.dtHeader = null;
            pageCommonVariable.dtHeader = new DataTable();
            adap.Fill(pageCommonVariable.dtHeader);
            SQLConnection.close(Sqlcon);

            if (pageCommonVariable.dtHeader.Rows.Count > 0)
            {
                GridView1.DataSource = pageCommonVariable.dtHeader;
                GridView1.DataBind();
            }

            // Even for customer users, this path looks up the name from txtCustomerCode, not from
            // the session.
            if (Session["uType"].ToString() == "C")
            {
                SetCustomerName.Text = (string)QueryExecuteObject.ExecuteScalar(cons, "select cus_name from Customer_Master inner join rep_master R on R.rep_code=Cus_repcode where cus_activemode=1 and cus_code='" + txtCustomerCode.Text.Replace("'", "''") + "'");
                lblCustName.Visible = true;
                lblCustName.Text = SetCustomerName.Text;
                CustForm.Visible = false;
                Formtxt.Visible = false;
                ImageButton3.Visible = false;
                Toggle.Visible = true;
               
            }

            else if (Session["uType"].ToString() == "R")
            {
                Toggle.Visible = false;
                // Rep users get an alert on an empty result, but the code goes on to fill in the
                // customer name.
                if (pageCommonVariable.dtHeader.Rows.Count == 0)
                {

                    string msg = " Records not Found.";
                    ScriptManager.RegisterClientScriptBlock(this, this.GetType(), "alertMessage",
                    "alert('" + msg + "')", true);
                  }
                
                SetCustomerName.Text = (string)QueryExecuteObject.ExecuteScalar(cons, "select cus_name from Customer_Master inner join rep_master R on R.rep_code=Cus_repcode where cus_activemode=1 and cus_code='" + txtCustomerCode.Text.Replace("'", "''") + "'");
                lblCustNamelbl.Text = SetCustomerName.Text;
                lblCustNamelbl.Visible = true;
                CustForm.Visible = false;
                ImageButton3.Visible = true;
            }
            else if (Session["uType"].ToString() == "RC")
            {
                Toggle.Visible = false;
                if (pageCommonVariable.dtHeader.Rows.Count == 0)
                {
                    string msg = " Records not Found.";
                    ScriptManager.RegisterClientScriptBlock(this, this.GetType(), "alertMessage",
                    "alert('" + msg + "')", true);
                }
                
                SetCustomerName.Text = (string)QueryExecuteObject.ExecuteScalar(cons, "select cus_name from Customer_Master inner join rep_master R on R.rep_code=Cus_repcode where cus_activemode=1 and cus_code='" + txtCustomerCode.Text.Replace("'", "''") + "'");
                Formctrl.Visible = false;
                lblCustNamelbl.Text = SetCustomerName.Text;

                ImageButton3.Visible = true;
            }

        }
        catch (Exception ex)
        {
            ScriptManager.RegisterClientScriptBlock(this, this.GetType(), "alertMessage",
                    "alert('" + HttpUtility.JavaScriptStringEncode(ex.Message) + "')", true);
        }

    }
    /// <summary>
    /// A blank code, including one made only of spaces, shows the prompt and loads nothing.
    /// Otherwise the grid is bound first, then the name and the customer detail labels are filled.
    /// </summary>
    protected void btnViewData_Click(object sender, EventArgs e)
    {
        if (txtCustomerCode.Text.Trim().Replace(" ", "").Equals(""))
        {
            lblErrorMsg.Visible = true;
            lblErrorMsg.Text = " Please select the customer name.";
            return;
        }
        BindGridview();
        SetCustomerName.Text = (string)QueryExecuteObject.ExecuteScalar(cons, "select cus_name from Customer_Master inner join rep_master R on R.rep_code=Cus_repcode where cus_activemode=1 and cus_code='" + txtCustomerCode.Text.Replace("'", "''") + "'");
        getCustData();
        lblCustNamelbl.Text = SetCustomerName.Text;
        lblCustNamelbl.Visible = true;
        btnViewData.Visible = false;

        lblErrorMsg.Visible = false;
        Toggle.Visible = false;
        CustForm.Visible = false;
    }

  




   

    /// <summary>
    /// Runs for every row as GridView1 binds. Only data rows are looked up in DataKeys, because
    /// header and footer rows have no key entry.
    /// </summary>
    protected void GridView1_RowDataBound(object sender, GridViewRowEventArgs e)
   
        {
     
        if (e.Row.RowType == DataControlRowType.DataRow)
        {
            object soh_billno = GridView1.DataKeys[e.Row.RowIndex].Value;
            
            if (soh_billno != null)
            {
                string ID = soh_billno.ToString();
            }



           

        }
    }
  
    /// <summary>
    /// Handles the "Select" row command. It refreshes the customer header the way the user type
    /// needs, then loads the chosen order's items. The command argument is passed to
    /// OrderItem.getList, which returns a DataSet.
    /// </summary>
    protected void GridView1_RowCommand(object sender, GridViewCommandEventArgs e)
    {
        if (e.CommandName == "Select")
        {
            
            try
            {
                if (Session["uType"].ToString() == "C")
                {
                    CustForm.Visible = false;
                    lblCustNamelbl.Visible = false;
                    SetCustomerName.Text = (string)QueryExecuteObject.ExecuteScalar(cons, "select cus_name from Customer_Master inner join rep_master R on R.rep_code=Cus_repcode where cus_activemode=1 and cus_code='" + Convert.ToString(Session["UserID"]).Replace("'", "''") + "'");
                    getCustData();
                    lblCustName.Text = SetCustomerName.Text;
                    lblCustName.Visible = true;
                }
                else if (Session["uType"].ToString() != "C")
                {
                    CustForm.Visible = false;
                    lblCustName.Visible = false;
                    SetCustomerName.Text = (string)QueryExecuteObject.ExecuteScalar(cons, "select cus_name from Customer_Master inner join rep_master R on R.rep_code=Cus_repcode where cus_activemode=1 and cus_code='" + txtCustomerCode.Text.Replace("'", "''") + "'");
                    getCustData();
              
                    lblCustNamelbl.Text = SetCustomerName.Text;
                    lblCustNamelbl.Visible = true;
                    ImageButton3.Visible = true;

                }

                Panel2.Visible = true;
                // Starts from an empty table, so if getList throws, the session does not keep the
                // previous order's detail.
                pageCommonVariable.dtDetail = new DataTable();
                OrderItem OItem = new OrderItem();
                DataSet ItemDetails = OItem.getList(e.CommandArgument.ToString(), constr);

                pageCommonVariable.dtDetail = ItemDetails.Tables[0];
                // Bound to the DataSet with no DataMember, so the grid shows its first table, the
                // same one stored as dtDetail.
                GridView2.DataSource = ItemDetails;
                GridView2.DataBind();


                #region "setting cookie for the place order and repeat order as cookie"

                // Converts the detail table with SetCAndQColumn and stores its JSON in session.
                // btn_Select_Reorder_Click later copies that JSON into the items cookie.
                DataTable newDT = OItem.SetCAndQColumn(pageCommonVariable.dtDetail);
                pageCommonVariable.jsonstring = Newtonsoft.Json.JsonConvert.SerializeObject(newDT);

                #endregion

            }
            catch (Exception ex)
            {
                // A failed load hides the detail panel so no stale items stay on view.
                Panel2.Visible = false;
                ScriptManager.RegisterClientScriptBlock(this, this.GetType(), "alertMessage",
                    "alert('" + HttpUtility.JavaScriptStringEncode(ex.Message) + "')", true);
            }


        }
    }







    /// <summary>
    /// Splits the search box on spaces, then HTML-encodes and regex-escapes each term, so the
    /// pattern matches the encoded input it is applied to. For example, "a&amp;b c" becomes the
    /// pattern a&amp;amp;b|c, matched case-insensitively. An empty search box gives an empty
    /// pattern, which matches at every position and inserts empty spans. The returned string is
    /// HTML-encoded apart from the inserted span tags.
    /// </summary>
    public string HighlightText(string InputText)
    {
        string Search_Str = searchText.Text;
        // Setup the regular expression and add the Or operator.
        Regex RegExp = new Regex(string.Join("|", Search_Str.Split(' ').Select(s => Regex.Escape(HttpUtility.HtmlEncode(s)))).Trim(), RegexOptions.IgnoreCase);
        // Highlight keywords by calling the 
        //delegate each time a keyword is found.
        return RegExp.Replace(HttpUtility.HtmlEncode(InputText), new MatchEvaluator(ReplaceKeywords));
    }

    /// <summary>
    /// Wraps each matched term in a span with class highlight.
    /// </summary>
    public string ReplaceKeywords(Match m)
    {
        return "<span class=highlight>" + m.Value + "</span>";
    }

    /// <summary>
    /// Runs the given query on a new connection and fills a table. The using block closes the
    /// connection on return or on error.
    /// </summary>
    DataTable GetData(string query)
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


    protected void Refresh_Click(object sender, EventArgs e)
    {

        Response.Redirect("Yesterday.aspx", true);
    }


    /// <summary>
    /// Filters the header table already held in session by the selected column and the search text
    /// through WebCommon.searchDataTable, so no database query runs.
    /// </summary>
    protected void SearchButton_Click(object sender, EventArgs e)
    {
        DataTable dt_r = WebCommon.searchDataTable(pageCommonVariable.dtHeader, DropDownList.SelectedValue, searchText.Text);
        GridView1.DataSource = dt_r;
        GridView1.DataBind();
    }
    /// <summary>
    /// Sets the search box to a single space, not empty. Setting SelectedValue throws unless the
    /// list has an item with the value "Please select...". The grid is not rebound, so any filtered
    /// rows stay until the next bind.
    /// </summary>
    protected void ButtonClear_Click(object sender, EventArgs e)
    {
        searchText.Text = " ";
        SearchString = "";
        DropDownList.SelectedValue = "Please select...";

        ImageButton3.Visible = false;
        
    }

    
    /// <summary>
    /// Fills the customer detail labels from the first matching active customer row. Customer users
    /// are looked up by session UserId, and "R" and "RC" users by txtCustomerCode; any other user
    /// type changes nothing. If no row matches, the labels keep their previous values. IblTotalQty
    /// always shows "N/A".
    /// </summary>
    private void getCustData()
    {
        if (Session["uType"].ToString() == "C")
        {
            DataTable dtAdd = new DataTable();
            con = SQLConnection.open(cons);
            SqlCommand cmdAdd = new SqlCommand("select Cus_Name,Cus_Address,Cus_Mobile,Cus_CrLimit,Cus_CrDays,Cus_DueDays,Cus_outstand_amount,Cus_outstand_bill_count,R.rep_name from Customer_Master inner join rep_master R on R.rep_code=Cus_repcode where cus_activemode=1 and cus_code=@customerCode", con);
            cmdAdd.Parameters.AddWithValue("@customerCode", Convert.ToString(Session["UserId"]));
            SqlDataAdapter adapAdd = new SqlDataAdapter(cmdAdd);
            adapAdd.Fill(dtAdd);
            if (dtAdd.Rows.Count > 0)
            {
                IblAddress.Text = dtAdd.Rows[0]["Cus_Address"].ToString();
                IblCreditLimit.Text = dtAdd.Rows[0]["Cus_CrLimit"].ToString();
                IblCrDays.Text = dtAdd.Rows[0]["Cus_CrDays"].ToString();
                IblDays.Text = dtAdd.Rows[0]["Cus_DueDays"].ToString();
                IblPhone.Text = dtAdd.Rows[0]["Cus_Mobile"].ToString();
                IblBalance.Text = dtAdd.Rows[0]["Cus_outstand_amount"].ToString();
                IblBalanceAmt.Text = dtAdd.Rows[0]["Cus_outstand_bill_count"].ToString();
                IblSalesMan.Text = dtAdd.Rows[0]["rep_name"].ToString();
                IblTotalQty.Text = "N/A";
            }
            SQLConnection.close(con);
        }
        else if (Session["uType"].ToString() == "R")
        {

            DataTable dtAdd = new DataTable();
            con = SQLConnection.open(cons);
            SqlCommand cmdAdd = new SqlCommand("select Cus_Name,Cus_Address,Cus_Mobile,Cus_CrLimit,Cus_CrDays,Cus_DueDays,Cus_outstand_amount,Cus_outstand_bill_count,R.rep_name from Customer_Master inner join rep_master R on R.rep_code=Cus_repcode where cus_activemode=1 and cus_code=@customerCode", con);
            cmdAdd.Parameters.AddWithValue("@customerCode", txtCustomerCode.Text);
            SqlDataAdapter adapAdd = new SqlDataAdapter(cmdAdd);
            adapAdd.Fill(dtAdd);
            if (dtAdd.Rows.Count > 0)
            {
                IblAddress.Text = dtAdd.Rows[0]["Cus_Address"].ToString();
                IblCreditLimit.Text = dtAdd.Rows[0]["Cus_CrLimit"].ToString();
                IblCrDays.Text = dtAdd.Rows[0]["Cus_CrDays"].ToString();
                IblDays.Text = dtAdd.Rows[0]["Cus_DueDays"].ToString();
                IblPhone.Text = dtAdd.Rows[0]["Cus_Mobile"].ToString();
                IblBalance.Text = dtAdd.Rows[0]["Cus_outstand_amount"].ToString();
                IblBalanceAmt.Text = dtAdd.Rows[0]["Cus_outstand_bill_count"].ToString();
                IblSalesMan.Text = dtAdd.Rows[0]["rep_name"].ToString();
                IblTotalQty.Text = "N/A";
            }
            SQLConnection.close(con);

        }
        else if (Session["uType"].ToString() == "RC")
        {
            DataTable dtAdd = new DataTable();
            con = SQLConnection.open(cons);
            SqlCommand cmdAdd = new SqlCommand("select Cus_Name,Cus_Address,Cus_Mobile,Cus_CrLimit,Cus_CrDays,Cus_DueDays,Cus_outstand_amount,Cus_outstand_bill_count,R.rep_name from Customer_Master inner join rep_master R on R.rep_code=Cus_repcode where cus_activemode=1 and cus_code=@customerCode", con);
            cmdAdd.Parameters.AddWithValue("@customerCode", txtCustomerCode.Text);
            SqlDataAdapter adapAdd = new SqlDataAdapter(cmdAdd);
            adapAdd.Fill(dtAdd);
            if (dtAdd.Rows.Count > 0)
            {
                IblAddress.Text = dtAdd.Rows[0]["Cus_Address"].ToString();
                IblCreditLimit.Text = dtAdd.Rows[0]["Cus_CrLimit"].ToString();
                IblCrDays.Text = dtAdd.Rows[0]["Cus_CrDays"].ToString();
                IblDays.Text = dtAdd.Rows[0]["Cus_DueDays"].ToString();
                IblPhone.Text = dtAdd.Rows[0]["Cus_Mobile"].ToString();
                IblBalance.Text = dtAdd.Rows[0]["Cus_outstand_amount"].ToString();
                IblBalanceAmt.Text = dtAdd.Rows[0]["Cus_outstand_bill_count"].ToString();
                IblSalesMan.Text = dtAdd.Rows[0]["rep_name"].ToString();
                IblTotalQty.Text = "N/A";
            }
            SQLConnection.close(con);
        }

    }

    /// <summary>
    /// Writes two cookies that expire in 20 days, then redirects to OrderPage.aspx. One is a status
    /// cookie with the fixed value 0~0~none~, and the other holds the order items JSON saved by the
    /// last row selection. Rep users pass the customer name and code in the query string, while
    /// customer users need none because their code is in the session.
    /// </summary>
    protected void btn_Select_Reorder_Click(object sender, EventArgs e)
    {
        try
        {

            #region "write order status to cookie"

            HttpCookie cookieStatus = new HttpCookie(cookiesNameSetting.placedOrderStatusCookieName);
            cookieStatus.Value = "0" + "~" + "0" + "~" + "none" + "~";
            cookieStatus.Expires = System.DateTime.Now.AddDays(20);
            Response.Cookies.Add(cookieStatus);

            #endregion

            #region "write order items to cookie"

            HttpCookie cookieItems = new HttpCookie(cookiesNameSetting.cookieName);
            cookieItems.Value = pageCommonVariable.jsonstring;
            cookieItems.Expires = System.DateTime.Now.AddDays(20);
            Response.Cookies.Add(cookieItems);
            #endregion

            if (Session["uType"].ToString() != "C")
            {
                Response.Redirect("OrderPage.aspx?CustomerName=" + CustomerName.Text + "&CustomerCode=" + txtCustomerCode.Text);
            }
            else
            {
                Response.Redirect("OrderPage.aspx", true);
            }
        }
        catch (Exception ex)
        {
            ScriptManager.RegisterClientScriptBlock(this, this.GetType(), "alertMessage",
                "alert('" + HttpUtility.JavaScriptStringEncode(ex.Message) + "')", true);
        }

    }

    /// <summary>
    /// Copies bill number, date, amount and company from the selected row's template labels into
    /// the summary labels with bold HTML captions. Each label ID must exist in the row template, or
    /// the cast of FindControl's null result throws when Text is read.
    /// </summary>
    protected void OnSelectedIndexChanged(object sender, EventArgs e)
    {
        string billNo = ((Label)GridView1.SelectedRow.FindControl("lbl_b_Billno")).Text;
        string date = ((Label)GridView1.SelectedRow.FindControl("lbl_billdate")).Text;
        string Amount = ((Label)GridView1.SelectedRow.FindControl("lbl_amount")).Text;
        string Company_name = ((Label)GridView1.SelectedRow.FindControl("lbl_cmp_name")).Text;



        lblBillno.Text = "<b>BillNo:</b> " + billNo;
        lblCompValue.Text = "<b>Date:</b> " + date;
        lblAmtValue.Text = "<b>Bill Amount:</b> " + Amount;
        lbCmpe.Text = "<b>Company:</b> " + Company_name;
    }

   
}
