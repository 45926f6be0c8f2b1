/*
 * Shows a customer's outstanding bills with a summary of the customer's account, adapting the
 * layout to the session's "uType" value. Customer users ("C") get their own bills loaded on the
 * first request. "R" and "RC" users type a customer code and press the view button. Bills come
 * from uvw_outstanding_detail, filtered by two rows of the configurations table. They are kept in
 * the session through pageCommonVariable.dtHeader, so that search, totals and the grid edit events
 * all work on the last loaded set. getCustData fills the account labels from Customer_Master
 * joined to rep_master, keyed by the session user or the typed code.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Data;
using System.Data.SqlClient;
using Calleria.Tools.Common;
using System.Configuration;
using System.Text.RegularExpressions;

public class Outstand : System.Web.UI.Page
{
    /// <summary>
    /// Data context used only to read the "WOShowpenBills" and "WONegativeValues" settings from the
    /// configurations table.
    /// </summary>
    private dbDataContext db = new dbDataContext();
    /// <summary>
    /// constr feeds the bill queries. cons, on the next line, feeds the name lookups and
    /// getCustData. Both read the same connection string.
    /// </summary>
    string constr = ConfigurationManager.ConnectionStrings["calleriaConnectionString"].ConnectionString;
    string cons = ConfigurationManager.ConnectionStrings["calleriaConnectionString"].ConnectionString;
    SqlConnection connSql = new SqlConnection(ConfigurationManager.ConnectionStrings["calleriaConnectionString"].ConnectionString);

    /// <summary>
    /// Shared by getCustData and ShowData, each of which opens it and closes it again. btnViewData
    /// declares its own local con instead.
    /// </summary>
    private SqlConnection con;
    private SqlDataAdapter adapt;

    protected ScriptManager ScriptManager1;
    protected Label lblError;
    protected Label lblPassErr;
    protected Label Label2;
    protected HtmlButton Toggle;
    protected Label lblCustName;
    protected ImageButton ImageButton3;
    protected Label lblCustNameIbl;
    protected Label lblErrorMsg;
    protected HtmlGenericControl Formctrl;
    protected HtmlGenericControl CustmerInfo;
    protected Button btnViewData;
    protected TextBox SetCustomerName;
    protected TextBox txtCustomerCode;
    protected HtmlGenericControl Formtxt;
    protected Label IblAddress;
    protected Label IblCreditLimit;
    protected Label IblDays;
    protected Label IblCrDays;
    protected Label IblPhone;
    protected Label IblBalance;
    protected Label IblBalanceAmt;
    protected Label IblSalesMan;
    protected Label IblTotalQty;
    protected Button ButtonClear;
    protected ImageButton SearchButton;
    protected TextBox searchText;
    protected DropDownList DropDownList;
    protected GridView GridView1;
    protected Panel Panel1;
    protected Label IblTotalAmt;
    protected UpdatePanel UpdatePanel;

    /// <summary>
    /// Only the first GET sets up the layout. Postbacks keep control state through view state, and
    /// the handlers below change it.
    /// </summary>
    protected void Page_Load(object sender, System.EventArgs e)
    {

        if (!Page.IsPostBack)
        {

            // For customer users, ShowData must run before the total loop so that dtHeader holds
            // this customer's rows and not a table left in the session earlier.
            if (Session["uType"].ToString() == "C")
            {
                lblCustNameIbl.Visible = false;
                ShowData();
                getCustData();
                lblCustName.Visible = true;
                btnViewData.Visible = false;
                CustmerInfo.Visible = false;
                ImageButton3.Visible = false;
                Toggle.Visible = true;
                decimal t = 0;
                // Sums osd_billamount over every loaded row. For example, rows of 100.50 and 20
                // give "120.50".
                for (int x = 0; x < (pageCommonVariable.dtHeader.Rows.Count); x++)
                {
                    t = t + Convert.ToDecimal(pageCommonVariable.dtHeader.Rows[x]["osd_billamount"]);
                }
                IblTotalAmt.Text = t.ToString();
                IblTotalAmt.Visible = true;
            }
            else if (Session["uType"].ToString() == "R")
            {
                lblCustNameIbl.Visible = false;
                ImageButton3.Visible = false;
                lblCustName.Visible = false;
                btnViewData.Visible = true;
                Toggle.Visible = false;
                CustmerInfo.Visible = true;
            }
            else if (Session["uType"].ToString() == "RC")
            {
                lblCustNameIbl.Visible = false;
                ImageButton3.Visible = false;
                lblCustName.Visible = false;
                btnViewData.Visible = true;
                Toggle.Visible = false;
                CustmerInfo.Visible = true;
            }
            // Runs for every user type after the branch. It overwrites the name that ShowData
            // placed in lblCustName, using the session UserID. For "R" and "RC" users it fills a
            // label that is hidden.
            lblCustName.Enabled = true;
            lblCustName.Text = (string)QueryExecuteObject.ExecuteScalar(cons, "select cus_name from customer_master where cus_code=" + Session["UserID"]);
        }
    }

    /// <summary>
    /// Response.Redirect ends the request, so the page reloads as a fresh first request and
    /// Page_Load sets the layout again.
    /// </summary>
    protected void Refresh_Click(object sender, EventArgs e)
    {
        searchText.Text = " ";
        DropDownList.SelectedValue = "Please select...";
        Response.Redirect("Outstand.aspx");
    }

    /// <summary>
    /// Splits the search text on spaces, escapes each word and joins the words with "|" into one
    /// case-insensitive alternation. For example, "ab c.d" becomes the pattern "ab|c\.d". Each
    /// match is passed to ReplaceKeywords.
    /// </summary>
    public string HighlightText(string InputText)
    {
        string Search_Str = searchText.Text;
        Regex RegExp = new Regex(string.Join("|", Search_Str.Split(' ').Select(s => Regex.Escape(s))).Trim(), RegexOptions.IgnoreCase);
        return RegExp.Replace(InputText, new MatchEvaluator(ReplaceKeywords));
    }

    /// <summary>
    /// Uses m.Value, so the matched text keeps its original case inside the highlight span.
    /// </summary>
    public string ReplaceKeywords(Match m)
    {
        return "<span class=highlight>" + m.Value + "</span>";
    }

    /// <summary>
    /// Runs an arbitrary query on its own connection. The using block closes that connection when
    /// the filled table is returned.
    /// </summary>
    private DataTable GetData(string query)
    {
        string conString = ConfigurationManager.ConnectionStrings["calleriaConnectionString"].ConnectionString;
        using (SqlConnection con = new SqlConnection(conString))
        {
            SqlDataAdapter dt = new SqlDataAdapter(query, con);
            using (DataTable dtbl = new DataTable())
            {
                con.Open();
                dt.Fill(dtbl);
                return dtbl;
            }
        }
    }

    /// <summary>
    /// Filters the session-held table instead of querying the database again, so results come from
    /// the last customer loaded. The column is the one chosen in the dropdown.
    /// </summary>
    protected void SearchButton_Click(object sender, EventArgs e)
    {
        DataTable dt = WebCommon.searchDataTable(pageCommonVariable.dtHeader, DropDownList.SelectedValue, searchText.Text);
        GridView1.DataSource = dt;
        GridView1.DataBind();
    }

    /// <summary>
    /// ShowData reloads the full list. For "C" users it uses the session UserID, and for others it
    /// uses txtCustomerCode.
    /// </summary>
    protected void ButtonClear_Click(object sender, EventArgs e)
    {
        searchText.Text = " ";
        DropDownList.SelectedValue = "Please select...";
        ShowData();
    }

    /// <summary>
    /// The redirect with endResponse true stops this request and restarts the page in its initial
    /// layout.
    /// </summary>
    protected void ImageButton3_Click(object sender, EventArgs e)
    {
        Response.Redirect("Outstand.aspx", true);
    }


    /// <summary>
    /// Looks up the entered customer, fills the account labels, switches to the result layout, then
    /// loads that customer's bills and the total.
    /// </summary>
    protected void btnViewData_Click(object sender, EventArgs e)
    {
        SetCustomerName.Text = (string)QueryExecuteObject.ExecuteScalar(cons, "select cus_name from Customer_Master inner join rep_master R on R.rep_code=Cus_repcode where cus_activemode=1 and cus_code='" + txtCustomerCode.Text.Replace("'", "''") + "'");
        lblCustNameIbl.Text = SetCustomerName.Text;
        lblCustNameIbl.Visible = true;
        lblCustName.Visible = false;
        getCustData();
        ImageButton3.Visible = true;
        Toggle.Visible = false;
        btnViewData.Visible = false;
        CustmerInfo.Visible = false;

        SqlConnection con = null;
        try
        {
            // Missing settings become "", which adds no filter. "1" here adds osd_balance<>0, and
            // "0" for neg adds osd_balance>0.
            string showPenBills = db.configurations.Where(a => a.Conf_name == "WOShowpenBills").Select(a => a.conf_value).FirstOrDefault();
            string neg = db.configurations.Where(a => a.Conf_name == "WONegativeValues").Select(a => a.conf_value).FirstOrDefault();

            if (showPenBills == null)
            {
                showPenBills = "";
            }

            if (neg == null)
            {
                neg = "";
            }

            // The session table is replaced before the fill. If the query fails afterwards, the
            // old customer's rows are gone and the total below comes out as 0.
            pageCommonVariable.dtHeader = new DataTable();
            con = SQLConnection.open(constr);

            string query = " where osd_cus_code=@custCode";

            if (showPenBills.Equals("1"))
            {
                query = query + " and osd_balance<>0 ";
            }
            if (neg.Equals("0"))
            {
                query = query + " and osd_balance>0 ";
            }

            // With both settings active, the clause reads " where osd_cus_code=@custCode and
            // osd_balance<>0 and osd_balance>0 order by osd_seqno".
            query = query + " order by osd_seqno";

            // ROW_NUMBER over rowno adds an "sno" serial column that starts at 1, separate from
            // the osd_seqno sort.
            SqlDataAdapter da = new SqlDataAdapter("select (ROW_NUMBER() Over (Order by rowno)) As sno, * from uvw_outstanding_detail  " + query + "", con);
            da.SelectCommand.Parameters.AddWithValue("@custCode", txtCustomerCode.Text);
            da.Fill(pageCommonVariable.dtHeader);

            if (pageCommonVariable.dtHeader.Rows.Count > 0)
            {
                GridView1.DataSource = pageCommonVariable.dtHeader;
                GridView1.DataBind();
            }
            else
            {
                string errorMessage = "Records not found";
                // ScriptManager.RegisterClientScriptBlock is used so the alert also runs on
                // partial postbacks within the UpdatePanel. The catch block registers with the
                // same key.
                ScriptManager.RegisterClientScriptBlock(this.Page, this.GetType(), "alertMessage", "alert('" + errorMessage + "')", true);
            }
        }
        catch (Exception ex)
        {
            ScriptManager.RegisterClientScriptBlock(this.Page, this.GetType(), "alertMessage", "alert('" + ex.Message + "')", true);
        }

        // Runs after the try/catch whether or not the load succeeded.
        SQLConnection.close(con);

        // Recomputes the total from whatever dtHeader holds now, which is an empty table (total 0)
        // when no rows were found.
        decimal totalAmt = 0;
        for (int x = 0; x < (pageCommonVariable.dtHeader.Rows.Count); x++)
        {
            totalAmt = totalAmt + Convert.ToDecimal(pageCommonVariable.dtHeader.Rows[x]["osd_billamount"]);
        }
        IblTotalAmt.Text = totalAmt.ToString();
    }

    void getCustData()
    {
        if (Session["uType"].ToString() == "C")
        {
            DataTable dt = new DataTable();
            con = SQLConnection.open(cons);
            SqlCommand cmd = new SqlCommand("select Cus_Name,Cus_Address,Cus_Mobile,Cus_CrLimit,Cus_CrDays,Cus_DueDays,Cus_outstand_amount,Cus_outstand_bill_count,R.rep_name from Customer_Master inner join rep_master R on R.rep_code=Cus_repcode where cus_activemode=1 and cus_code=@custCode", con);
            cmd.Parameters.AddWithValue("@custCode", Session["UserId"]);
            SqlDataAdapter da = new SqlDataAdapter(cmd);
            da.Fill(dt);
            if (dt.Rows.Count > 0)
            {
                IblAddress.Text = dt.Rows[0]["Cus_Address"].ToString();
                IblCreditLimit.Text = dt.Rows[0]["Cus_CrLimit"].ToString();
                IblCrDays.Text = dt.Rows[0]["Cus_CrDays"].ToString();
                IblDays.Text = dt.Rows[0]["Cus_DueDays"].ToString();
                IblPhone.Text = dt.Rows[0]["Cus_Mobile"].ToString();
                IblBalance.Text = dt.Rows[0]["Cus_outstand_amount"].ToString();
                // This label shows the outstanding bill count, not an amount.
                IblBalanceAmt.Text = dt.Rows[0]["Cus_outstand_bill_count"].ToString();
                IblSalesMan.Text = dt.Rows[0]["rep_name"].ToString();
                // No quantity is read from the query, so this label is fixed to "N/A".
                IblTotalQty.Text = "N/A";
            }
            SQLConnection.close(con);
        }
        else if (Session["uType"].ToString() == "R")
        {
            DataTable dt = new DataTable();
            con = SQLConnection.open(cons);
            SqlCommand cmd = new SqlCommand("select Cus_Name,Cus_Address,Cus_Mobile,Cus_CrLimit,Cus_CrDays,Cus_DueDays,Cus_outstand_amount,Cus_outstand_bill_count,R.rep_name from Customer_Master inner join rep_master R on R.rep_code=Cus_repcode where cus_activemode=1 and cus_code=@custCode", con);
            cmd.Parameters.AddWithValue("@custCode", txtCustomerCode.Text);
            SqlDataAdapter da = new SqlDataAdapter(cmd);
            da.Fill(dt);
            if (dt.Rows.Count > 0)
            {
                IblAddress.Text = dt.Rows[0]["Cus_Address"].ToString();
                IblCreditLimit.Text = dt.Rows[0]["Cus_CrLimit"].ToString();
                IblCrDays.Text = dt.Rows[0]["Cus_CrDays"].ToString();
                IblDays.Text = dt.Rows[0]["Cus_DueDays"].ToString();
                IblPhone.Text = dt.Rows[0]["Cus_Mobile"].ToString();
                IblBalance.Text = dt.Rows[0]["Cus_outstand_amount"].ToString();
                IblBalanceAmt.Text = dt.Rows[0]["Cus_outstand_bill_count"].ToString();
                IblSalesMan.Text = dt.Rows[0]["rep_name"].ToString();
                IblTotalQty.Text = "N/A";
            }
            SQLConnection.close(con);
        }
        else if (Session["uType"].ToString() == "RC")
        {
            DataTable dt = new DataTable();
            con = SQLConnection.open(cons);
            SqlCommand cmd = new SqlCommand("select Cus_Name,Cus_Address,Cus_Mobile,Cus_CrLimit,Cus_CrDays,Cus_DueDays,Cus_outstand_amount,Cus_outstand_bill_count,R.rep_name from Customer_Master inner join rep_master R on R.rep_code=Cus_repcode where cus_activemode=1 and cus_code=@custCode", con);
            cmd.Parameters.AddWithValue("@custCode", txtCustomerCode.Text);
            SqlDataAdapter da = new SqlDataAdapter(cmd);
            da.Fill(dt);
            if (dt.Rows.Count > 0)
            {
                IblAddress.Text = dt.Rows[0]["Cus_Address"].ToString();
                IblCreditLimit.Text = dt.Rows[0]["Cus_CrLimit"].ToString();
                IblCrDays.Text = dt.Rows[0]["Cus_CrDays"].ToString();
                IblDays.Text = dt.Rows[0]["Cus_DueDays"].ToString();
                IblPhone.Text = dt.Rows[0]["Cus_Mobile"].ToString();
                IblBalance.Text = dt.Rows[0]["Cus_outstand_amount"].ToString();
                IblBalanceAmt.Text = dt.Rows[0]["Cus_outstand_bill_count"].ToString();
                IblSalesMan.Text = dt.Rows[0]["rep_name"].ToString();
                IblTotalQty.Text = "N/A";
            }
            SQLConnection.close(con);
        }
    }

    protected void Button2_Click(object sender, EventArgs e)
    {
        GridView1.Visible = true;
    }
    /// <summary>
    /// The handler is attached on every request before any DataBind, so RowDataBound fires for each
    /// bound row.
    /// </summary>
    protected override void OnInit(EventArgs e)
    {
        GridView1.RowDataBound += new GridViewRowEventHandler(GridView1_RowDataBound);
        base.OnInit(e);
    }

    /// <summary>
    /// Header, footer and pager rows are skipped. For data rows, the rendered text of the fourth
    /// cell (index 3) decides whether btn_Edit shows.
    /// </summary>
    void GridView1_RowDataBound(object sender, GridViewRowEventArgs e)
    {
        if (e.Row.RowType != DataControlRowType.DataRow)
        {
            return;
        }
        int taxableAmount;
        // Only whole-number text parses. "0" shows the button and "250" hides it. Text such as
        // "12.50" or "&nbsp;" fails the parse and leaves the button as the template set it.
        if (int.TryParse(e.Row.Cells[3].Text, out taxableAmount))
        {
            if (taxableAmount != 0)
            {
                Button editButton = (Button)e.Row.FindControl("btn_Edit");
                editButton.Visible = false;
            }
            else
            {
                Button editButton = (Button)e.Row.FindControl("btn_Edit");
                editButton.Visible = true;
            }
        }
    }

    /// <summary>
    /// Loads bills the same way as btnViewData, but gives no "not found" alert and changes only the
    /// name label and the info panel.
    /// </summary>
    protected void ShowData()
    {
        // The name is looked up from txtCustomerCode even for "C" users. On a first request,
        // Page_Load then replaces lblCustName with the session user's name.
        SetCustomerName.Text = (string)QueryExecuteObject.ExecuteScalar(cons, "select cus_name from Customer_Master inner join rep_master R on R.rep_code=Cus_repcode where cus_activemode=1 and cus_code='" + txtCustomerCode.Text.Replace("'", "''") + "'");
        lblCustName.Text = SetCustomerName.Text;
        lblCustName.Visible = true;
        CustmerInfo.Visible = false;

        try
        {
            string showPenBills = db.configurations.Where(a => a.Conf_name == "WOShowpenBills").Select(a => a.conf_value).FirstOrDefault();
            string neg = db.configurations.Where(a => a.Conf_name == "WONegativeValues").Select(a => a.conf_value).FirstOrDefault();

            if (showPenBills == null)
            {
                showPenBills = "";
            }

            if (neg == null)
            {
                neg = "";
            }

            pageCommonVariable.dtHeader = new System.Data.DataTable();

            con = SQLConnection.open(constr);

            string query = " where osd_cus_code=@userId";

            if (showPenBills.Equals("1"))
            {
                query = query + " and osd_balance<>0 ";
            }

            if (neg.Equals("0"))
            {
                query = query + " and osd_balance>0 ";
            }

            query = query + " order by osd_seqno";

            SqlDataAdapter da = new SqlDataAdapter("select (ROW_NUMBER() Over (Order by rowno)) As sno, * from uvw_outstanding_detail " + query + "", con);
            // Customer users are bound to their own session UserID, and all others to the typed
            // code.
            da.SelectCommand.Parameters.AddWithValue("@userId", Session["uType"].ToString() == "C" ? Session["UserID"] : txtCustomerCode.Text);

            // The grid is rebound only when rows exist. With no rows it keeps the data it had
            // before.
            da.Fill(pageCommonVariable.dtHeader);

            if (pageCommonVariable.dtHeader.Rows.Count > 0)
            {
                GridView1.DataSource = pageCommonVariable.dtHeader;
                GridView1.DataBind();
            }
        }
        catch (Exception ex)
        {
            ScriptManager.RegisterClientScriptBlock(this.Page, this.GetType(), "alertMessage", "alert('" + ex.Message + "')", true);
        }
        SQLConnection.close(con);
    }

    /// <summary>
    /// Setting EditIndex before rebinding through ShowData makes that row render with its edit
    /// template.
    /// </summary>
    protected void GridView1_RowEditing(object sender, GridViewEditEventArgs e)
    {
        GridView1.EditIndex = e.NewEditIndex;
        ShowData();
    }

    protected void GridView1_RowUpdating(object sender, GridViewUpdateEventArgs e)
    {
        string strConnString = ConfigurationManager.ConnectionStrings["calleriaConnectionString"].ConnectionString;
        GridView1.Rows[e.RowIndex].FindControl("lbl_Num");
        GridView1.Rows[e.RowIndex].FindControl("txt_OrdType");
        GridView1.Rows[e.RowIndex].FindControl("txt_OrderDate");
        GridView1.Rows[e.RowIndex].FindControl("txt_Status");
        GridView1.Rows[e.RowIndex].FindControl("txt_OrdeBy");
    }

    protected void GridView1_RowCancelingEdit(object sender, GridViewCancelEditEventArgs e)
    {
        // An EditIndex of -1 means no row is in edit mode, so the rebind returns every row to its
        // item template.
        GridView1.EditIndex = -1;
        ShowData();
    }

    /// <summary>
    /// Runs after binding, so the edit row's controls exist. The bill number, date, status and
    /// amount stay visible but cannot be changed.
    /// </summary>
    protected void GridView1_PreRender(object sender, EventArgs e)
    {
        if (GridView1.EditIndex != -1)
        {
            TextBox TextBox1 = (TextBox)GridView1.Rows[GridView1.EditIndex].FindControl("txt_billno");
            TextBox1.Enabled = false;

            TextBox TextBox2 = (TextBox)GridView1.Rows[GridView1.EditIndex].FindControl("txt_billdate");
            TextBox2.Enabled = false;

            TextBox TextBox3 = (TextBox)GridView1.Rows[GridView1.EditIndex].FindControl("txt_status");
            TextBox3.Enabled = false;

            TextBox TextBox4 = (TextBox)GridView1.Rows[GridView1.EditIndex].FindControl("txt_amount");
            TextBox4.Enabled = false;
        }
    }

    /// <summary>
    /// A static class, but dtHeader lives in the session, so each user session keeps its own bill
    /// table under "Outstand_dtHeader".
    /// </summary>
    public static class pageCommonVariable
    {
        public static DataTable dtHeader
        {
            get
            {
                // The getter stores and returns an empty table when the session has none, so
                // callers never receive null. It needs HttpContext.Current, which exists only
                // while a request is running.
                DataTable t = HttpContext.Current.Session["Outstand_dtHeader"] as DataTable;
                if (t == null)
                {
                    t = new DataTable();
                    HttpContext.Current.Session["Outstand_dtHeader"] = t;
                }
                return t;
            }
            set { HttpContext.Current.Session["Outstand_dtHeader"] = value; }
        }
        /// <summary>
        /// A plain static field, so one instance is shared by every session and request in the
        /// application.
        /// </summary>
        public static DataTable dtDetail = new DataTable();
    }
}
