/*
 * Lists a customer's unsaved web orders, which are rows of WebOrderstatus with soh_billmode=1, in
 * GridView1 and lets the user reopen one on OrderPage.aspx. Session["uType"] picks the flow. For
 * "C" the customer code comes from the session, and the grid and customer details load on the
 * first request. For "R" and "RC" a code must be typed into txtCustomerCode, and the grid fills
 * only when btnViewData runs BindGridview and then getCustData. Choosing a row stores the order's
 * items as JSON in a cookie, sets a status cookie and redirects. Several methods call ToString on
 * Session["uType"], so it must be set before the page runs.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data.SqlClient;
using Calleria.Tools.Common;
using System.Data;
using System.Data.Linq;
using System.Configuration;

using System.Data.OleDb;
using Newtonsoft.Json;



public partial class unsaved : System.Web.UI.Page
{
    dbDataContext db = new dbDataContext();
    string sqlConStr = System.Configuration.ConfigurationManager.ConnectionStrings["calleriaConnectionString"].ConnectionString;
    SqlConnection connSql = new SqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["calleriaConnectionString"].ConnectionString);

    /// <summary>
    /// Shared by CustData and getCustData, which reassign it on each call and close it after their
    /// fill.
    /// </summary>
    SqlConnection con;
    /// <summary>
    /// Connection string passed to QueryExecuteObject and SQLConnection.open for every query on the
    /// page.
    /// </summary>
    string cons = System.Configuration.ConfigurationManager.ConnectionStrings["calleriaConnectionString"].ConnectionString;

    protected void Page_Load(object sender, EventArgs e)
    {
        // Initial visibility is set only on the first request, so states chosen by the click
        // handlers survive postbacks.
        if (!Page.IsPostBack)
        {
            lblCustName.Visible = false;
            Panel1.Visible = false;
            ImageButton3.Visible = false;
            // Customers see their own orders right away, keyed by Session["UserID"], so the view
            // button is hidden.
            if (Session["uType"].ToString() == "C")
            {
                CustData();
                Panel1.Visible = true;
                btnViewData.Visible = false;
                Formctrl.Visible = true;
                ImageButton3.Visible = false;
                DataTable unsave = QueryExecuteObject.dataTable(cons, "select soh_seqno, soh_billdate,orderstatus, cmp_name,soh_companyid,soh_tranyear from  WebOrderstatus where soh_billmode=1 and soh_customercode=" + Session["UserID"]);
                GridView1.DataSource = unsave;
                GridView1.DataBind();
                // The grid is still bound when empty, and the alert is added to the page's client
                // script.
                if (unsave.Rows.Count == 0)
                {
                    string msg1 = "Unsaved Records not Found.";
                    ScriptManager.RegisterClientScriptBlock(this, this.GetType(), "alertMessage", "alert('" + msg1 + "')", true);
                }
            }
            else if (Session["uType"].ToString() == "RC")
            {
                // Trim and Replace remove every space, so a box holding "  " counts as empty and
                // the prompt shows. uType "R" takes neither branch and keeps the visibility set
                // above.
                if (txtCustomerCode.Text.Trim().Replace(" ", "").Equals(""))
                {
                    btnViewData.Visible = true;
                    lblErrorMsg.Visible = true;
                    lblErrorMsg.Text = " Please select the customer name.";
                    ImageButton3.Visible = false;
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
    /// Redirecting to the same page makes a fresh request, so Page_Load reruns its first-load setup
    /// and resets the form.
    /// </summary>
    protected void ImageButton3_Click(object sender, EventArgs e)
    {
        Response.Redirect("unsaved.aspx", true);
    }
    protected void Refresh_Click(object sender, EventArgs e)
    {
        Response.Redirect("unsaved.aspx", true);
    }
    /// <summary>
    /// Fills the grid for the code in txtCustomerCode, then sets controls per uType. For "R" and
    /// "RC" it also looks up the customer name. Any exception becomes a browser alert carrying its
    /// message.
    /// </summary>
    private void BindGridview()
    {
        Panel1.Visible = true;
        try
        {
            ImageButton3.Visible = true;
            // Single quotes are doubled because the code is built into a string literal, e.g.
            // O'Neil becomes O''Neil.
            DataTable unsave = QueryExecuteObject.dataTable(cons, "select soh_seqno, soh_billdate,orderstatus, cmp_name,soh_companyid,soh_tranyear from  WebOrderstatus where soh_billmode=1 and soh_customercode='" + txtCustomerCode.Text.Replace("'", "''") + "'");
            GridView1.DataSource = unsave;
            GridView1.DataBind();
            // For "C" the grid here is keyed by the text box, not by the session as in Page_Load.
            if (Session["uType"].ToString() == "C")
            {
                Formctrl.Visible = true;
                Formtxt.Visible = false;
                ImageButton3.Visible = false;
            }
            else if (Session["uType"].ToString() == "R")
            {
                if (unsave.Rows.Count == 0)
                {
                    string msg1 = "Unsaved Records not Found.";
                    ScriptManager.RegisterClientScriptBlock(this, this.GetType(), "alertMessage", "alert('" + msg1 + "')", true);
                }
                // The join with rep_master means only an active customer with a matching rep gives
                // a name. The name is copied into lblCustName below.
                SetCustomerName.Text = (string)QueryExecuteObject.ExecuteScalar(cons, "select cus_name from Customer_Master inner join rep_master R on R.rep_code=Cus_repcode where cus_activemode=1 and cus_code='" + txtCustomerCode.Text.Replace("'", "''") + "'");
                Formctrl.Visible = false;
                lblCustName.Text = SetCustomerName.Text;
                ImageButton3.Visible = true;
            }
            else if (Session["uType"].ToString() == "RC")
            {
                if (unsave.Rows.Count == 0)
                {
                    string msg1 = "Unsaved Records not Found.";
                    ScriptManager.RegisterClientScriptBlock(this, this.GetType(), "alertMessage", "alert('" + msg1 + "')", true);
                }
                // Same lookup as the "R" branch, so both roles end with the same controls shown.
                SetCustomerName.Text = (string)QueryExecuteObject.ExecuteScalar(cons, "select cus_name from Customer_Master inner join rep_master R on R.rep_code=Cus_repcode where cus_activemode=1 and cus_code='" + txtCustomerCode.Text.Replace("'", "''") + "'");
                Formctrl.Visible = false;
                lblCustName.Text = SetCustomerName.Text;
                ImageButton3.Visible = true;
            }
        }
        catch (Exception ex)
        {
            ScriptManager.RegisterClientScriptBlock(this, this.GetType(), "alertMessage", "alert('" + ex.Message + "')", true);
        }
    }
    /// <summary>
    /// Refuses an empty code, otherwise binds the grid before loading the details. Both steps read
    /// txtCustomerCode.
    /// </summary>
    protected void btnViewData_Click(object sender, EventArgs e)
    {
        if (txtCustomerCode.Text.Trim().Replace(" ", "").Equals(""))
        {
            lblErrorMsg.Visible = true;
            lblErrorMsg.Text = " Please select the customer name.";
            return;
        }
        else
        {
            BindGridview();
            getCustData();
            lblCustName.Visible = true;
            btnViewData.Visible = false;
            lblErrorMsg.Visible = false;
            Toggle.Visible = false;
            CustmerInfo.Visible = false;
          
        }
    }
    /// <summary>
    /// Loads the first active matching customer into the detail labels, for uType "C" only.
    /// </summary>
    private void CustData()
    {
        if (Session["uType"].ToString() == "C")
        {
            DataTable dtDefault = new DataTable();
            con = SQLConnection.open(cons);
            SqlCommand sdaDefault = new SqlCommand("select Cus_Name,Cus_Address,Cus_Mobile,Cus_CrLimit,Cus_CrDays,Cus_DueDays,Cus_outstand_amount,Cus_outstand_bill_count,R.rep_name from Customer_Master inner join rep_master R on R.rep_code=Cus_repcode where cus_activemode=1 and cus_code=@cusCode", con);
            // A missing UserId is sent as DBNull, and an SQL equality with NULL matches no row, so
            // the labels keep their text.
            sdaDefault.Parameters.AddWithValue("@cusCode", Session["UserId"] ?? (object)DBNull.Value);
            SqlDataAdapter adpDefault = new SqlDataAdapter(sdaDefault);
            adpDefault.Fill(dtDefault);
            // With no matching row the labels are left unchanged.
            if (dtDefault.Rows.Count > 0)
            {

                IblAddress.Text = dtDefault.Rows[0]["Cus_Address"].ToString();
                IblCreditLimit.Text = dtDefault.Rows[0]["Cus_CrLimit"].ToString();
                IblCrDays.Text = dtDefault.Rows[0]["Cus_CrDays"].ToString();
                IblDays.Text = dtDefault.Rows[0]["Cus_DueDays"].ToString();
                IblPhone.Text = dtDefault.Rows[0]["Cus_Mobile"].ToString();
                IblBalance.Text = dtDefault.Rows[0]["Cus_outstand_amount"].ToString();
                IblBalanceAmt.Text = dtDefault.Rows[0]["Cus_outstand_bill_count"].ToString();
                IblSalesMan.Text = dtDefault.Rows[0]["rep_name"].ToString();
                // No quantity is loaded, so this label is always "N/A" here.
                IblTotalQty.Text = "N/A";
            }
            SQLConnection.close(con);
        }
    }
    /// <summary>
    /// Same query and label filling as CustData, but for "R" and "RC" the code comes from the text
    /// box.
    /// </summary>
    private void getCustData()
    {
        if (Session["uType"].ToString() == "C")
        {
            DataTable dtDefault = new DataTable();
            con = SQLConnection.open(cons);
            SqlCommand sdaDefault = new SqlCommand("select Cus_Name,Cus_Address,Cus_Mobile,Cus_CrLimit,Cus_CrDays,Cus_DueDays,Cus_outstand_amount,Cus_outstand_bill_count,R.rep_name from Customer_Master inner join rep_master R on R.rep_code=Cus_repcode where cus_activemode=1 and cus_code=@cusCode", con);
            sdaDefault.Parameters.AddWithValue("@cusCode", Session["UserId"] ?? (object)DBNull.Value);
            SqlDataAdapter adpDefault = new SqlDataAdapter(sdaDefault);
            adpDefault.Fill(dtDefault);
            if (dtDefault.Rows.Count > 0)
            {
                IblAddress.Text = dtDefault.Rows[0]["Cus_Address"].ToString();
                IblCreditLimit.Text = dtDefault.Rows[0]["Cus_CrLimit"].ToString();
                IblCrDays.Text = dtDefault.Rows[0]["Cus_CrDays"].ToString();
                IblDays.Text = dtDefault.Rows[0]["Cus_DueDays"].ToString();
                IblPhone.Text = dtDefault.Rows[0]["Cus_Mobile"].ToString();
                IblBalance.Text = dtDefault.Rows[0]["Cus_outstand_amount"].ToString();
                IblBalanceAmt.Text = dtDefault.Rows[0]["Cus_outstand_bill_count"].ToString();
                IblSalesMan.Text = dtDefault.Rows[0]["rep_name"].ToString();
                IblTotalQty.Text = "N/A";
            }
            SQLConnection.close(con);
        }
        else if (Session["uType"].ToString() == "R")
        {
            DataTable dtDefault = new DataTable();
            con = SQLConnection.open(cons);
            SqlCommand sdaDefault = new SqlCommand("select Cus_Name,Cus_Address,Cus_Mobile,Cus_CrLimit,Cus_CrDays,Cus_DueDays,Cus_outstand_amount,Cus_outstand_bill_count,R.rep_name from Customer_Master inner join rep_master R on R.rep_code=Cus_repcode where cus_activemode=1 and cus_code=@cusCode", con);
            // The text is sent as a parameter, so it needs no quote doubling, unlike the literal
            // in BindGridview.
            sdaDefault.Parameters.AddWithValue("@cusCode", txtCustomerCode.Text);
            SqlDataAdapter adpDefault = new SqlDataAdapter(sdaDefault);
            adpDefault.Fill(dtDefault);
            if (dtDefault.Rows.Count > 0)
            {
                IblAddress.Text = dtDefault.Rows[0]["Cus_Address"].ToString();
                IblCreditLimit.Text = dtDefault.Rows[0]["Cus_CrLimit"].ToString();
                IblCrDays.Text = dtDefault.Rows[0]["Cus_CrDays"].ToString();
                IblDays.Text = dtDefault.Rows[0]["Cus_DueDays"].ToString();
                IblPhone.Text = dtDefault.Rows[0]["Cus_Mobile"].ToString();
                IblBalance.Text = dtDefault.Rows[0]["Cus_outstand_amount"].ToString();
                IblBalanceAmt.Text = dtDefault.Rows[0]["Cus_outstand_bill_count"].ToString();
                IblSalesMan.Text = dtDefault.Rows[0]["rep_name"].ToString();
                IblTotalQty.Text = "N/A";
            }
            SQLConnection.close(con);
        }
        else if (Session["uType"].ToString() == "RC")
        {
            DataTable dtDefault = new DataTable();
            con = SQLConnection.open(cons);
            SqlCommand sdaDefault = new SqlCommand("select Cus_Name,Cus_Address,Cus_Mobile,Cus_CrLimit,Cus_CrDays,Cus_DueDays,Cus_outstand_amount,Cus_outstand_bill_count,R.rep_name from Customer_Master inner join rep_master R on R.rep_code=Cus_repcode where cus_activemode=1 and cus_code=@cusCode", con);
            sdaDefault.Parameters.AddWithValue("@cusCode", txtCustomerCode.Text);
            SqlDataAdapter adpDefault = new SqlDataAdapter(sdaDefault);
            adpDefault.Fill(dtDefault);
            if (dtDefault.Rows.Count > 0)
            {
                IblAddress.Text = dtDefault.Rows[0]["Cus_Address"].ToString();
                IblCreditLimit.Text = dtDefault.Rows[0]["Cus_CrLimit"].ToString();
                IblCrDays.Text = dtDefault.Rows[0]["Cus_CrDays"].ToString();
                IblDays.Text = dtDefault.Rows[0]["Cus_DueDays"].ToString();
                IblPhone.Text = dtDefault.Rows[0]["Cus_Mobile"].ToString();
                IblBalance.Text = dtDefault.Rows[0]["Cus_outstand_amount"].ToString();
                IblBalanceAmt.Text = dtDefault.Rows[0]["Cus_outstand_bill_count"].ToString();
                IblSalesMan.Text = dtDefault.Rows[0]["rep_name"].ToString();
                IblTotalQty.Text = "N/A";
            }
            SQLConnection.close(con);
        }
    }
    /// <summary>
    /// Reopens the chosen unsaved order by building the cookies the order page reads, then
    /// redirects.
    /// </summary>
    protected void GridView1_RowCommand(object sender, GridViewCommandEventArgs e)
    {
        if (e.CommandName == "Select")
        {
            try
            {

                // Only the first ';'-separated part is used below. The whole argument goes to
                // getList.
                string[] commandArgs = e.CommandArgument.ToString().Split(new char[] { ';' });
                OrderItem orderItem = new OrderItem();
                DataSet dtls = orderItem.getList(e.CommandArgument.ToString(),cons);

                // The first table of the returned set is reshaped by SetCAndQColumn before it is
                // serialised with Json.NET.
                DataTable dt = orderItem.SetCAndQColumn(dtls.Tables[0]);

                string json = JsonConvert.SerializeObject(dt);

                HttpCookie cookies = new HttpCookie(cookiesNameSetting.placedOrderStatusCookieName);
                // For an argument "105;7" the value becomes "105~0~failed~".
                cookies.Value = commandArgs[0] + "~0~failed~";
                // Both cookies expire 20 days after the request.
                cookies.Expires = DateTime.Now.AddDays(20);
                Response.Cookies.Add(cookies);

                HttpCookie cookie = new HttpCookie(cookiesNameSetting.cookieName);
                cookie.Value = json;
                cookie.Expires = DateTime.Now.AddDays(20);
                Response.Cookies.Add(cookie);
                // Users other than "C" carry the customer name and code to the order page in the
                // URL-encoded query string.
                if (Session["uType"].ToString() != "C")
                {
                    Response.Redirect("OrderPage.aspx?CustomerName=" + HttpUtility.UrlEncode(CustomerName.Text) + "&CustomerCode=" + HttpUtility.UrlEncode(txtCustomerCode.Text));

                }
                else
                {
                    Response.Redirect("OrderPage.aspx", true);
                }
            }
            catch (Exception ex)
            {
                // Failures while loading or serialising the order show their message in a browser
                // alert.
                ScriptManager.RegisterClientScriptBlock(this, this.GetType(), "alertMessage", "alert('" + ex.Message + "')", true);
            }
        }
    }
}
