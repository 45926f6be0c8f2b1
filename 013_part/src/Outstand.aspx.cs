/*
 * Shows the logged-in customer's outstanding bills from uvw_outstanding_detail, narrowed by two
 * settings in the configurations table, with text filtering and in-row editing. ShowData reads
 * both settings through the LINQ context, builds the WHERE clause, fills the session-backed
 * dtHeader and binds GridView1. Search filters that cached table, and the edit handlers set
 * EditIndex and call ShowData again. While rows are bound, a handler attached in OnInit shows or
 * hides each row's edit button, and PreRender locks four fields of the row being edited.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Profile;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using GarreDor.Common;

public partial class Outstand : System.Web.UI.Page
{
    /// <summary>
    /// LINQ context that ShowData uses only to read the two settings from the configurations table.
    /// </summary>
    dbDataContext db = new dbDataContext();

    #region "Variable"

        string constr = ConfigurationManager.ConnectionStrings["calleriaConnectionString"].ConnectionString;

        /// <summary>
        /// Tables are kept in Session under "Outstand_" keys. A missing entry returns a new table
        /// that is not stored, so ShowData has to assign dtHeader before filling it, or the filled
        /// rows would be lost.
        /// </summary>
        public static class pageCommonVariable
        {
            public static DataTable dtHeader
            {
                get { return (HttpContext.Current.Session["Outstand_dtHeader"] as DataTable) ?? new DataTable(); }
                set { HttpContext.Current.Session["Outstand_dtHeader"] = value; }
            }
            public static DataTable dtDetail
            {
                get { return (HttpContext.Current.Session["Outstand_dtDetail"] as DataTable) ?? new DataTable(); }
                set { HttpContext.Current.Session["Outstand_dtDetail"] = value; }
            }
        }
    #endregion "Variable"

    #region "Methods"

        /// <summary>
        /// Loads the grid only on the first request; later postbacks rebind through the handlers.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!Page.IsPostBack)
            {
                ShowData();

            }
        }

        /// <summary>
        /// The redirect makes the next request a fresh, non-postback load, so Page_Load runs
        /// ShowData again.
        /// </summary>
        protected void Refresh_Click(object sender, EventArgs e)
        {
            searchText.Text = " ";
            DropDownList.SelectedValue = "Please select...";

            Response.Redirect("Outstand.aspx");
        }

        /// <summary>
        /// Regex.Escape turns each space into "\ ", and that is replaced with "|", so "ab cd"
        /// becomes the pattern "ab|cd". Each match is wrapped in a highlight span, and the input
        /// and the matched text are inserted as they are.
        /// </summary>
        public string HighlightText(string InputText)
        {
            string Search_Str = searchText.Text; // Text to search
            // Highlight keywords by calling the 
            //delegate each time a keyword is found.
            Regex regx = new Regex(Regex.Escape(Search_Str).Replace("\\ ","|").Trim(), RegexOptions.IgnoreCase);
            return regx.Replace(InputText, new MatchEvaluator(ReplaceKeywords) );
        }
        public string ReplaceKeywords(Match m)
        {
            return  "<span class=highlight>" + m.Value + "</span>";
        }

        /// <summary>
        /// Runs the query text as given, with no parameters, on a connection opened inside the
        /// call.
        /// </summary>
        private DataTable GetData(string query)
        {
            string constr = ConfigurationManager.ConnectionStrings["calleriaConnectionString"].ConnectionString;
            using (SqlConnection con = new SqlConnection(constr))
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
        /// Filters the cached dtHeader by the chosen column and text; the cache is left as it is
        /// for later searches.
        /// </summary>
        protected void SearchButton_Click(object sender, EventArgs e)
        {
            DataTable dt = WebCommon.searchDataTable(pageCommonVariable.dtHeader, DropDownList.SelectedValue, searchText.Text);
            GridView1.DataSource = dt;
            GridView1.DataBind();
        }

        protected void ButtonClear_Click(object sender, EventArgs e)
        {
            searchText.Text = " ";
            DropDownList.SelectedValue = "Please select...";
            ShowData();

        }
        protected void Button2_Click(object sender, EventArgs e)
        {
            GridView1.Visible = true;
        }

        /// <summary>
        /// Attaches RowDataBound in code before base.OnInit, so it is in place for every binding in
        /// the request.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            this.GridView1.RowDataBound += new GridViewRowEventHandler(this.GridView1_RowDataBound);
            base.OnInit(e);
        }

        /// <summary>
        /// Reads the fourth cell as an integer: "0" shows btn_Edit and "5" hides it. Text that does
        /// not parse, such as "12.50" or an empty cell, leaves the button as the template set it.
        /// </summary>
        private void GridView1_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType != DataControlRowType.DataRow)
                return;

            int num;
            if (Int32.TryParse(e.Row.Cells[3].Text, out num))
            {
                if (num != 0)
                {
                    Button btnNCheck = (Button)e.Row.FindControl("btn_Edit");
                    btnNCheck.Visible = false;
                }
                else
                {
                    Button btnNCheck = (Button)e.Row.FindControl("btn_Edit");
                    btnNCheck.Visible = true;
                }

            }
        }

        /// <summary>
        /// A missing setting becomes "", which matches neither check, so no filter is added for it.
        /// With WOShowpenBills "1", zero balances are dropped; with WONegativeValues "0", only
        /// positive balances stay, and both together give osd_balance&gt;0. The WHERE clause is
        /// built only from fixed text, and the user id is passed as a parameter. When no rows come
        /// back, GridView1 is not rebound and keeps its earlier content.
        /// </summary>
        protected void ShowData()
        {
           SqlConnection con = null;
            try
            {
                #region "Check WOShowpenBills, WONegativeValues config"
                    string showpenBills = (from a in db.configurations where a.Conf_name == "WOShowpenBills" select a.conf_value).FirstOrDefault();
                    string WoNegativeValues = (from a in db.configurations where a.Conf_name == "WONegativeValues" select a.conf_value).FirstOrDefault();
                    
                    if (showpenBills == null) { showpenBills = ""; }
                    if (WoNegativeValues == null) { WoNegativeValues = ""; }

                    pageCommonVariable.dtHeader = new DataTable();
                    con = SQLConnection.open(constr);
                    string where = " where osd_cus_code=@userid";
                    if (showpenBills.Equals("1"))
                    {
                        where += " and osd_balance<>0 ";
                    }
                    if (WoNegativeValues.Equals("0"))
                    {
                        where += " and osd_balance>0 ";
                    }
                    where += " order by osd_seqno";
                    // ROW_NUMBER over rowno adds the running sno column to the front of every row.
                    string SqlTxt = @"select (ROW_NUMBER() Over (Order by rowno)) As sno, * from uvw_outstanding_detail " + where;
                    SqlCommand SqlCom = new SqlCommand(SqlTxt, con);
                    SqlCom.Parameters.AddWithValue("@userid", Session["UserID"]);
                    SqlDataAdapter objDataAdapter = new SqlDataAdapter(SqlCom);
                    objDataAdapter.Fill(pageCommonVariable.dtHeader);
                    if (pageCommonVariable.dtHeader.Rows.Count > 0)
                    {
                        GridView1.DataSource = pageCommonVariable.dtHeader;
                        GridView1.DataBind();
                    }
                #endregion "Check WOShowpenBills, WONegativeValues config"
            }
            catch (Exception ex)
            {
                ScriptManager.RegisterClientScriptBlock(this, this.GetType(), "alertMessage", "alert('" + ex.Message + "')", true);
            }

            SQLConnection.close(con);
        }

        /// <summary>
        /// Setting EditIndex and rebinding makes the grid render that row with its edit template.
        /// </summary>
        protected void GridView1_RowEditing(object sender, GridViewEditEventArgs e)
        {
            GridView1.EditIndex = e.NewEditIndex;
            ShowData();
        }

        protected void GridView1_RowUpdating(object sender, GridViewUpdateEventArgs e)
        {
            string constr = ConfigurationManager.ConnectionStrings["calleriaConnectionString"].ConnectionString;

            Label Lab_J_num = GridView1.Rows[e.RowIndex].FindControl("lbl_Num") as Label;
            TextBox Txt_J_P_T = GridView1.Rows[e.RowIndex].FindControl("txt_OrdType") as TextBox;
            TextBox Txt_J_P_B = GridView1.Rows[e.RowIndex].FindControl("txt_OrderDate") as TextBox;
            TextBox Txt_J_P_Es = GridView1.Rows[e.RowIndex].FindControl("txt_Status") as TextBox;
            TextBox Txt_J_P_Ad = GridView1.Rows[e.RowIndex].FindControl("txt_OrdeBy") as TextBox;
        }

        /// <summary>
        /// EditIndex -1 leaves edit mode, and the rebind brings back the item templates.
        /// </summary>
        protected void GridView1_RowCancelingEdit(object sender, GridViewCancelEditEventArgs e)
        {
            GridView1.EditIndex = -1;
            ShowData();
        }

        /// <summary>
        /// Runs after the edit rebind, so the edit row's text boxes exist. The four listed fields
        /// are disabled, and each ID must be present in the edit template or the cast result is
        /// null.
        /// </summary>
        protected void GridView1_PreRender(object sender, EventArgs e)
        {
            if (GridView1.EditIndex != -1)
            {
                var bill = (TextBox)GridView1.Rows[GridView1.EditIndex].FindControl("txt_billno");
                bill.Enabled = false;
                var billdate = (TextBox)GridView1.Rows[GridView1.EditIndex].FindControl("txt_billdate");
                billdate.Enabled = false;
                var status = (TextBox)GridView1.Rows[GridView1.EditIndex].FindControl("txt_status");
                status.Enabled = false;
                var amount = (TextBox)GridView1.Rows[GridView1.EditIndex].FindControl("txt_amount");
                amount.Enabled = false;
            }
        }

    #endregion "Methods"
}
