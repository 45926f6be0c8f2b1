/*
 * Lists the signed-in customer's sales invoices for a date range, shows the line items stored as
 * XML in a chosen invoice, and exports those items as an HTML table sent as .xls or as CSV.
 * ShowData queries uvw_Sales_Invoice_Detail and keeps the header rows in session through the
 * nested pageCommonVariable. Keyword search then filters that cached table instead of querying
 * again. A Select row command parses an invoice's XML into GridView2 and caches its first table as
 * dtDetail. Both export handlers read that cached table, so they depend on a Select earlier in the
 * same session.
 */
using System;
using System.Configuration;
using System.Data;
using System.Xml;
using System.Data.SqlClient;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using AjaxControlToolkit;

public partial class InvoiceBill : System.Web.UI.Page
{

    protected void Page_Load(object sender, EventArgs e)
    {
        // The grid and panel are set up only on the first GET. Postbacks leave the bound grid as
        // the previous request rendered it.
        if (!Page.IsPostBack)
        {
            Panel2.Visible = false;
            ShowData();
        }
    }
    /// <summary>
    /// Builds an alternation from the space-separated search words, each escaped, so every word is
    /// matched case-insensitively and wrapped by ReplaceKeywords. For example, "abc d.e" becomes
    /// the pattern abc|d\.e, so the dot matches only a literal dot.
    /// </summary>
    public string HighlightText(string InputText)
    {
        string Search_Str = searchText.Text;
        // Setup the regular expression and add the Or operator.
        Regex RegExp = new Regex(string.Join("|", Search_Str.Trim().Split(' ').Select(s => Regex.Escape(s))), RegexOptions.IgnoreCase);
        // Highlight keywords by calling the 
        //delegate each time a keyword is found.
        return RegExp.Replace(InputText, new MatchEvaluator(ReplaceKeywords));
    }
    /// <summary>
    /// Wraps each match in a span with the highlight class. The matched text is kept as-is, so the
    /// original casing of the input survives.
    /// </summary>
    public string ReplaceKeywords(Match m)
    {
        return "<span class=highlight>" + m.Value + "</span>";
    }
    private DataTable GetData(string query)
    {
        string conString = System.Configuration.ConfigurationManager.ConnectionStrings["calleriaConnectionString"].ConnectionString;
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
    /// Filters the session copy of the header table by the chosen column and text through
    /// WebCommon.searchDataTable, without a database round trip. If ShowData last rejected the date
    /// range, that copy is an empty table.
    /// </summary>
    protected void SearchButton_Click(object sender, EventArgs e)
    {
        DataTable dt = new DataTable();
        dt = WebCommon.searchDataTable(pageCommonVariable.dtHeader, DropDownList.SelectedValue, searchText.Text);
        GridView1.DataSource = dt;
        GridView1.DataBind();
    }
    /// <summary>
    /// Resets the search controls and re-queries with the dates still in the text boxes.
    /// </summary>
    protected void ButtonClear_Click(object sender, EventArgs e)
    {
        searchText.Text = " ";
        DropDownList.SelectedValue = "Please select...";
        ShowData();
    }
    /// <summary>
    /// Redirecting to the page itself forces a fresh GET, so Page_Load takes its first-load path
    /// again.
    /// </summary>
    protected void Refresh_Click(object sender, EventArgs e)
    {
        searchText.Text = " ";
        DropDownList.SelectedValue = "Please select...";
        Response.Redirect("InvoiceBill.aspx");
        DateTime yesterday = DateTime.Now.Date;
        DateTime d = yesterday.Date;
        pageCommonVariable.fromDate = d.ToString("dd/MM/yyyy");
        txtFrom.Text = pageCommonVariable.fromDate;
        pageCommonVariable.toDate = DateTime.Now.Date.ToString("dd/MM/yyyy");
        txtTo.Text = pageCommonVariable.toDate;
    }

    /// <summary>
    /// Resolves the date range, validates it, and then binds the customer's invoices. Any
    /// exception, including a missing UserID in session, is turned into a browser alert rather than
    /// an error page.
    /// </summary>
    protected void ShowData()
    {
        try
        {
            //FromDate...
            if (!(txtFrom.Text.Trim().Equals("")))
            {
                pageCommonVariable.fromDate = txtFrom.Text;
            }
            else
            {
                // An empty From box falls back to today in dd/MM/yyyy form and is written back, so
                // the user sees the value that was used.
                pageCommonVariable.fromDate = DateTime.Now.ToString("dd/MM/yyyy");
                txtFrom.Text = pageCommonVariable.fromDate;
            }
            //To Date...
            if (!(txtTo.Text.Trim().Equals("")))
            {
                pageCommonVariable.toDate = txtTo.Text;
            }
            else
            {
                pageCommonVariable.toDate = DateTime.Now.Date.ToString("dd/MM/yyyy");
                txtTo.Text = pageCommonVariable.toDate;
            }

            DateTime dtfrm = WebCommon.DateStringToDate(pageCommonVariable.fromDate, WebCommon.givenDateFormat.ddMMyyyy);
            DateTime dtTo = WebCommon.DateStringToDate(pageCommonVariable.toDate, WebCommon.givenDateFormat.ddMMyyyy);
            // The cached header is cleared before validation. If the range is rejected, the search
            // button works on an empty table rather than on stale rows.
            pageCommonVariable.dtHeader = new DataTable();

    
                
            // When To is earlier than From, only the alert is sent. GridView1 keeps whatever it
            // showed before.
            if (dtTo < dtfrm)
            {
                ScriptManager.RegisterClientScriptBlock(this, this.GetType(), "alertMessage", "alert('From Date should be less than To Date')", true);
            }
            else
            {
                pageCommonVariable.dtHeader = new DataTable();
                string constr = ConfigurationManager.ConnectionStrings["calleriaConnectionString"].ConnectionString;
                using (SqlConnection con = new SqlConnection(constr))
                {
                    con.Open();
                    string query = @" SELECT sid_seqno,cmp_name, sid_billno,sid_ordertype, sid_billdate,sid_billamount, sid_xml FROM uvw_Sales_Invoice_Detail"
                                    + " WHERE flt_sid_billdate between @From and @To"
                                    + " and sid_cust_code=@userid";
                    SqlCommand cmd = new SqlCommand(query, con);
                    // Both dates are sent as yyyy-MM-dd strings, and BETWEEN includes both ends of
                    // the range.
                    cmd.Parameters.AddWithValue("@From", dtfrm.ToString("yyyy-MM-dd"));
                    cmd.Parameters.AddWithValue("@To", dtTo.ToString("yyyy-MM-dd"));
                    // Restricts rows to the customer stored in session. ToString throws if UserID
                    // is absent, and the catch below reports it.
                    cmd.Parameters.AddWithValue("@userid", Session["UserID"].ToString());
                    SqlDataAdapter sda = new SqlDataAdapter(cmd);
                    sda.Fill(pageCommonVariable.dtHeader);
                    GridView1.DataSource = pageCommonVariable.dtHeader;
                    GridView1.DataBind();
                    Panel2.Visible = false;
                }
            }
        }

        catch (Exception e)
        {
            // The message is JavaScript-string-encoded, so quotes or line breaks in it cannot
            // break the alert script.
            ScriptManager.RegisterClientScriptBlock(this, this.GetType(), "alertMessage", "alert('" + HttpUtility.JavaScriptStringEncode(e.Message) + "')", true);
        }
    }

    /// <summary>
    /// Re-queries with the dates now in the text boxes. The detail panel stays hidden until a row
    /// is selected again.
    /// </summary>
    protected void btnSearch_Click(object sender, EventArgs e)
    {
        ShowData();
        Panel2.Visible = false;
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

   

    /// <summary>
    /// Parses the invoice XML into a DataSet, letting ReadXml infer the tables. DTDs are ignored
    /// and the resolver is null, so no external DTD or entity is fetched while reading.
    /// </summary>
    private DataSet LoadXml(string xml)
    {
        StringReader theReader = new StringReader(xml);
        XmlTextReader reader = new XmlTextReader(theReader);
        reader.DtdProcessing = DtdProcessing.Ignore;
        reader.XmlResolver = null;
        DataSet set = new DataSet();
        set.ReadXml(reader);
        return set;
    }

    /// <summary>
    /// Panel2 is shown for any row command. Only Select loads details.
    /// </summary>
    protected void GridView1_RowCommand(object sender, GridViewCommandEventArgs e)
    {
        pageCommonVariable.dtDetail = new DataTable();
        Panel2.Visible = true;
        if (e.CommandName == "Select")
        {
            // The command argument carries the invoice's XML text. If it yields no tables,
            // Tables[0] throws and the handler fails.
            DataSet ds = LoadXml(e.CommandArgument.ToString());
            // The first table is cached for the Excel and CSV exports. GridView2 binds the whole
            // DataSet, which shows its first table by default.
            pageCommonVariable.dtDetail = ds.Tables[0];
            GridView2.DataSource = ds;
            GridView2.DataBind();
        }
    }

    protected void OnSelectedIndexChanged(object sender, EventArgs e)
    {
        // Reads the template labels of the selected row. If a label ID is missing from the row
        // template, the as-cast yields null and .Text throws.
        string id = (GridView1.SelectedRow.FindControl("lblId") as Label).Text;
        string compid = (GridView1.SelectedRow.FindControl("lblCompId") as Label).Text;
        string billdate = (GridView1.SelectedRow.FindControl("lblbilldate") as Label).Text;
        string billamount = (GridView1.SelectedRow.FindControl("lblbillamount") as Label).Text;
        lblValues.Text = "<b>Bill No:</b> " + id;
        lblCompValue.Text = "<b>Company:</b> " + compid;
        lblDate.Text = "<b>Date:</b> " + billdate;
        lblAmount.Text = "<b>Amount:</b> " + billamount;
    }

    /// <summary>
    /// Session-backed page state: each property is stored under this nested type's full name plus
    /// the property name. The ThisWeek page's type of the same name therefore gets separate keys.
    /// </summary>
    public static class pageCommonVariable
    {
        public static string fromDate { get { return Value("fromDate", () => "01/01/1900"); } set { Store("fromDate", value); } }
        public static string toDate { get { return Value("toDate", () => "01/01/1900"); } set { Store("toDate", value); } }

        public static DataTable dtHeader { get { return Value("dtHeader", () => new DataTable()); } set { Store("dtHeader", value); } }
        public static string jsonstring { get { return Value("jsonstring", () => ""); } set { Store("jsonstring", value); } }
        public static string downloadFileName { get { return Value("downloadFileName", () => ""); } set { Store("downloadFileName", value); } }

        /// <summary>
        /// Unlike the other properties, the initial value here is null, so dtDetail reads as null
        /// until a Select row command assigns it.
        /// </summary>
        public static DataTable dtDetail { get { return Value<DataTable>("dtDetail", () => null); } set { Store("dtDetail", value); } }

        /// <summary>
        /// Returns the session value for the key. If none exists, it creates the initial value and
        /// stores it first, so later reads return the same object.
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

    /// <summary>
    /// The empty override stops ASP.NET from throwing when GridView2 is rendered by RenderControl
    /// outside the page's server form during the Excel export.
    /// </summary>
    public override void VerifyRenderingInServerForm(Control control)
    {
        return; 
    }

    protected void btn_Select_Excel_Click(object sender, EventArgs e)
    {
        // Only the first detail row names the file, because the loop breaks at once. With no rows,
        // the previous downloadFileName from session is reused. Example: Billno 57 and Billdate
        // "1/2/3" give "INV57-123".
        foreach (DataRow drow in pageCommonVariable.dtDetail.Rows)
        {
            pageCommonVariable.downloadFileName = "INV" + drow["Billno"].ToString() + "-" + drow["Billdate"].ToString().Replace("/", "");
            break;
        }
        Response.ClearContent();
        Response.AddHeader("content-disposition", "attachment; filename=" + pageCommonVariable.downloadFileName + ".xls");
        Response.ContentType = "application/excel";
        System.IO.StringWriter stringWrite = new System.IO.StringWriter();
        {
            System.Web.UI.HtmlTextWriter htmlWrite = new HtmlTextWriter(stringWrite);
            // The grid's rendered HTML table is the whole body of the .xls download. Response.End
            // stops the rest of the page from being appended.
            GridView2.RenderControl(htmlWrite);
            Response.Write(stringWrite.ToString());
            Response.End();
        }
    }
    protected void btn_Select_CSV_Click(object sender, EventArgs e)
    {
        foreach (DataRow drow in pageCommonVariable.dtDetail.Rows)
        {
            pageCommonVariable.downloadFileName = "INV" + drow["Billno"].ToString() + "-" + drow["Billdate"].ToString().Replace("/", "");
            break;
        }

        Response.ContentType = "application/csv";
        Response.AddHeader("content-disposition", "attachment;filename=" + pageCommonVariable.downloadFileName + ".csv");
        Response.Cache.SetCacheability(HttpCacheability.NoCache);


        // Builds the file as a single string: a header line of column names, then one line per
        // row.
        string CSVContent = "";

        //  Get Header Names
        int columnCount;
        for (columnCount = 0; columnCount < pageCommonVariable.dtDetail.Columns.Count; columnCount++)
        {
            // A comma is added only between names, so there is no leading comma. Example: columns
            // A and B give "A,B".
            if (CSVContent.Length > 0)
                CSVContent += ",";
            CSVContent += pageCommonVariable.dtDetail.Columns[columnCount].ColumnName;
        }

        foreach (DataRow row in pageCommonVariable.dtDetail.Rows)
        {
            if (CSVContent.Length > 0)
                CSVContent += Environment.NewLine;
            // Row values are joined with a comma and a space and written as their ToString text.
            // The row 1, 2 becomes "1, 2".
            CSVContent += string.Join(", ", row.ItemArray);
        }
        Response.Write(CSVContent);
        Response.End();
    }
}
