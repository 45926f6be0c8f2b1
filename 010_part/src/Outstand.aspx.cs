/*
 * Lists the outstanding-detail rows for the customer code held in Session["UserID"], with keyword
 * highlighting, search filtering and inline editing. ShowData fills pgv.dtHeader and binds it to
 * GridView1, and the edit, cancel and update handlers set EditIndex before calling ShowData again,
 * so the grid is redrawn in the new mode. Row binding shows or hides each row's edit button from
 * its fourth cell. PreRender locks four text boxes on the row being edited. An update writes to
 * LastDayPrdDetails and then redirects to WebOrder.aspx.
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
using System.Data.Linq.SqlClient;
using calleria;
using Newtonsoft.Json;
using System.Text.RegularExpressions;

public partial class Outstand : System.Web.UI.Page
{
     /// <summary>
     /// A new pgv is made with each page instance, so dtHeader is empty on a postback until
     /// ShowData refills it; that is why SearchButton_Click calls ShowData before filtering.
     /// </summary>
     pageGlobalVariables pgv = new pageGlobalVariables();
     string constr = ConfigurationManager.ConnectionStrings["calleriaConnectionString"].ConnectionString;

    protected void Page_Load(object sender, EventArgs e)
    {
        // Only the first GET queries the database; postbacks rely on view state unless a handler
        // calls ShowData.
        if (!IsPostBack)
        {
            ShowData();
        }
    }

    #region COMMON

    /// <summary>
    /// Regex.Escape turns each space into "\ ", and replacing that with "|" makes every word its
    /// own alternative, so "red box" becomes the pattern "red|box" and matches either word in any
    /// case.
    /// </summary>
    public string HighlightText(string InputText)
    {
        string Search_Str = searchText.Text;
        // Setup the regular expression and add the Or operator.
        Regex RegExp = new Regex(Regex.Escape(Search_Str).Replace("\\ ", "|").Trim(), RegexOptions.IgnoreCase);
        // Highlight keywords by calling the delegate each time a keyword is found.
        return RegExp.Replace(InputText, new MatchEvaluator(ReplaceKeywords));
    }

    /// <summary>
    /// The matched text is placed between the span tags as it stands, so its original casing is
    /// kept.
    /// </summary>
    public string ReplaceKeywords(Match m)
    {
        return "<span class=highlight>" + m.Value + "</span>";
    }

    /// <summary>
    /// The using block closes the connection when the method returns.
    /// </summary>
    private DataTable GetData(string query)
    {
        /// <summary>
        /// To gets the data from database
        /// </summary>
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
    /// <summary>
    /// ShowData binds the full table first, and the filtered result from searchDataTable then
    /// replaces that binding.
    /// </summary>
    protected void SearchButton_Click(object sender, EventArgs e)
    {
        ShowData();
        var dtWatchData = WebCommon.searchDataTable(pgv.dtHeader, DropDownList.SelectedValue, searchText.Text);
        GridView1.DataSource = dtWatchData; GridView1.DataBind();


    }
    protected void ButtonClear_Click(object sender, EventArgs e)
    {
        // The box is set to a single space, not emptied, and the grid is not rebound here.
        searchText.Text = " ";
    }
    protected void Button2_Click(object sender, EventArgs e)
    {
        GridView1.Visible = true;
    }

    protected override void OnInit(EventArgs e)
    {
        // The handler is attached before base.OnInit, so it is in place before any data binding on
        // this request.
        this.GridView1.RowDataBound += new GridViewRowEventHandler(GridView1_RowDataBound);
        base.OnInit(e);
    }
    private void GridView1_RowDataBound(Object sender, GridViewRowEventArgs e)
    {
        // Header, footer and pager rows have no edit button to toggle.
        if (e.Row.RowType != DataControlRowType.DataRow) return;
        int val;
        // Cells[3] is the fourth column; "0" shows btn_Edit and "250" hides it, while text that is
        // not an integer leaves the button as the template set it.
        if (Int32.TryParse(e.Row.Cells[3].Text.ToString(), out val))
        {
            if (val !=0)
            {
                Button btn = (Button)e.Row.FindControl("btn_Edit");
                btn.Visible = false;

            }
            else
            {
                Button btn = (Button)e.Row.FindControl("btn_Edit");
                btn.Visible = true;
            }
        }
        
    }

    protected void ShowData()
    {
        // Each call starts from a fresh table, so repeated calls do not add rows on top of earlier
        // ones.
        pgv.dtHeader = new DataTable();
        var con = new SqlConnection(constr);
        con.Open();

        // sno numbers rows by rowno while the rows are ordered by osd_seqno. A missing session
        // value is sent as DBNull, and "= NULL" matches no row in SQL, so the table comes back
        // empty.
        var objAdpCustomerList = new SqlDataAdapter("select (ROW_NUMBER() Over (Order by rowno)) As sno, * from uvw_outstanding_detail where osd_cus_code=@UserID order by osd_seqno", con);
        objAdpCustomerList.SelectCommand.Parameters.AddWithValue("@UserID", Session["UserID"] ?? DBNull.Value);
        objAdpCustomerList.Fill(pgv.dtHeader);

        // With no rows, GridView1 is not rebound and keeps whatever it showed before.
        if (pgv.dtHeader.Rows.Count > 0)
        {
            GridView1.DataSource = pgv.dtHeader;
            GridView1.DataBind();
        }
        con.Close();
    }

    protected void GridView1_RowEditing(object sender, GridViewEditEventArgs e)
    {
        // EditIndex must be set before rebinding so the chosen row renders with its edit template.
        GridView1.EditIndex = e.NewEditIndex;
        ShowData();
    }


    protected void GridView1_RowUpdating(object sender, GridViewUpdateEventArgs e)
    {
        string con = ConfigurationManager.ConnectionStrings["calleriaConnectionString"].ConnectionString;
        Label ID = ((Label)GridView1.Rows[e.RowIndex].FindControl("lbl_Num"));
        TextBox txt_type = GridView1.Rows[e.RowIndex].FindControl("txt_OrdType") as TextBox;
        TextBox txt_date = GridView1.Rows[e.RowIndex].FindControl("txt_OrderDate") as TextBox;
        TextBox txt_status = GridView1.Rows[e.RowIndex].FindControl("txt_Status") as TextBox;
        TextBox txt_by = GridView1.Rows[e.RowIndex].FindControl("txt_OrdeBy") as TextBox;

        SqlConnection Con = new SqlConnection(con);
        Con.Open();
        // Ord_Date takes the server's time, not the text box. The row is found by the order-by and
        // number pair, and result is the count of rows changed.
        SqlCommand Cmd = new SqlCommand("Update LastDayPrdDetails set  Ord_Date= getdate() ,Ord_Type=@OrdType,Ord_Status=@OrdStatus where Ord_OrderBy=@OrdBy and Ord_Num=@OrdNum", Con);
        Cmd.Parameters.AddWithValue("@OrdType", txt_type.Text);
        Cmd.Parameters.AddWithValue("@OrdStatus", txt_status.Text);
        Cmd.Parameters.AddWithValue("@OrdBy", txt_by.Text);
        Cmd.Parameters.AddWithValue("@OrdNum", ID.Text);
        int result = Cmd.ExecuteNonQuery();
        Con.Close();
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
        //Reset the edit index. 
        GridView1.EditIndex = -1;
        //Bind data to the GridView control.
        ShowData();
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
        // Redirecting to the same page makes a fresh GET, so Page_Load reloads the data and any
        // edit or search state is dropped.
        Response.Redirect("Outstand.aspx");
    }
}
