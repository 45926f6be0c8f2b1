/*
 * Shows sales invoices whose bill date falls in a chosen range, and exports one invoice's line
 * detail as an Excel or CSV download. On every load, ShowData reads the two date boxes, queries
 * the invoice view and binds GridView1, filling pgv.dtHeader for the search handler to filter.
 * Selecting a row parses that invoice's XML into GridView2 and stores the XML in session. On later
 * postbacks, the export handlers rebuild the detail table from that stored XML.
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
using System.Xml;
using System.IO;
using System.Data.Linq.SqlClient;
using calleria;
using Newtonsoft.Json;
using System.Text.RegularExpressions;

public partial class InvoiceBill : System.Web.UI.Page
{
    /// <summary>
    /// The date range, header and detail tables and download file name that the handlers pass to
    /// one another.
    /// </summary>
    pageGlobalVariables pgv = new pageGlobalVariables();
    string SearchString = "";
    protected void Page_Load(object sender, EventArgs e)
    {
        Panel2.Visible = false;
        ShowData();
    }

    #region COMMON

    /// <summary>
    /// Each space in the search box becomes an alternative, so "abc def" becomes the pattern
    /// abc|def. Every case-insensitive match in InputText is wrapped by ReplaceKeywords.
    /// </summary>
    public string HighlightText(string InputText)
    {
        string Search_Str = searchText.Text;
        // Setup the regular expression and add the Or operator.
        Regex RegExp = new Regex(Regex.Escape(Search_Str).Replace("\\ ", "|").Trim(), RegexOptions.IgnoreCase);
        // Highlight keywords by calling the delegate each time a keyword is found.
        return RegExp.Replace(InputText, new MatchEvaluator(ReplaceKeywords));
    }

    public string ReplaceKeywords(Match m)
    {
        return "<span class=highlight>" + m.Value + "</span>";
    }

    /// <summary>
    /// Opens its own connection for each call and fills a table from the given query text.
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
    /// Page_Load has already run ShowData before this handler, so pgv.dtHeader holds the current
    /// range's rows to filter by the chosen column and text.
    /// </summary>
    protected void SearchButton_Click(object sender, EventArgs e)
    {
        var dtWatchData = WebCommon.searchDataTable(pgv.dtHeader, DropDownList.SelectedValue, searchText.Text);
        GridView1.DataSource = dtWatchData; GridView1.DataBind();


    }
    protected void ButtonClear_Click(object sender, EventArgs e)
    {
        searchText.Text = " ";
        SearchString = "";
    }

    /// <summary>
    /// Page_Load already bound the grid with the old box values, so the range is reset to today and
    /// the data loaded again.
    /// </summary>
    protected void Refresh_Click(object sender, EventArgs e)
    {
        pgv.fromDate = DateTime.Now.Date.ToString("dd/MM/yyyy");
        txtFrom.Text = pgv.fromDate;
        pgv.toDate = DateTime.Now.Date.ToString("dd/MM/yyyy");
        txtTo.Text = pgv.toDate;

        ShowData();
    }
    /// <summary>
    /// An empty date box falls back to today's date in dd/MM/yyyy form and is written back to the
    /// box. Both strings are then parsed with WebCommon.DateStringToDate.
    /// </summary>
    protected void ShowData()
    {
        //For Date Manual Entry
        if (!txtFrom.Text.Trim().Equals(""))
            pgv.fromDate = txtFrom.Text;
        else
        {
            pgv.fromDate = DateTime.Now.ToString("dd/MM/yyyy");
            txtFrom.Text = pgv.fromDate;
        }
        if (!txtTo.Text.Trim().Equals(""))
            pgv.toDate = txtTo.Text;
        else
        {
            pgv.toDate = DateTime.Now.Date.ToString("dd/MM/yyyy");
            txtTo.Text = pgv.toDate;
        }

        DateTime datefrom = WebCommon.DateStringToDate(pgv.fromDate);
        DateTime dateto = WebCommon.DateStringToDate(pgv.toDate);

        // Replaced before the range check, so a reversed range leaves an empty header table and
        // the grid is not rebound.
        pgv.dtHeader = new DataTable();
        if (dateto < datefrom)
        {
            ScriptManager.RegisterClientScriptBlock(this, this.GetType(), "alertMessage", "alert('From Date should be lessthan To Date')", true);
        }
        else
        {
            string conString = ConfigurationManager.ConnectionStrings["calleriaConnectionString"].ConnectionString;
            using (SqlConnection Sqlconn = new SqlConnection(conString))
            {
                try
                {
                    Sqlconn.Open();

                    // BETWEEN includes both ends, so a range with the same from and to date
                    // returns that day's bills. The dates are passed as parameters, not joined
                    // into the text.
                    string Query = "SELECT sid_seqno,cmp_name, sid_billno,sid_ordertype,sid_billdate,sid_billamount,sid_xml FROM uvw_Sales_Invoice_Detail WHERE flt_sid_billdate BETWEEN @From AND @To";
                    SqlCommand Command = new SqlCommand(Query, Sqlconn);
                    Command.Parameters.AddWithValue("@From", datefrom);
                    Command.Parameters.AddWithValue("@To", dateto);
                    SqlDataAdapter adap1 = new SqlDataAdapter(Command);
                    adap1.Fill(pgv.dtHeader);
                    GridView1.DataSource = pgv.dtHeader;
                    GridView1.DataBind();
                    Panel2.Visible = false;

                }
                catch (Exception Ex)
                {
                    // A failed query is reported by writing an alert script and the exception
                    // message straight into the response.
                    HttpContext.Current.Response.Write("<script>alert('Not Loaded')</script>" + Ex.Message);
                }
                finally
                {
                    Sqlconn.Close();
                }
            }
        }

    }

    protected void btnSearch_Click(object sender, EventArgs e)
    {
        ShowData();
        Panel2.Visible = false;
    }



    protected void GridView1_RowDataBound(object sender, GridViewRowEventArgs e)
    {
        if (e.Row.RowType == DataControlRowType.DataRow)
        {
            Object custid = GridView1.DataKeys[e.Row.RowIndex].Value;
            if (custid != null)
            {
                String dateString = custid.ToString();
            }
        }
    }

    /// <summary>
    /// Setting XmlResolver to null stops the reader from resolving external resources named in the
    /// XML. ReadXml turns each repeating element into a table of the DataSet.
    /// </summary>
    private DataSet LoadXml(string xml)
    {
        StringReader sr = new StringReader(xml);
        XmlTextReader xr = new XmlTextReader(sr);
        xr.XmlResolver = null;
        DataSet ds = new DataSet();
        ds.ReadXml(xr);
        return ds;
    }

    /// <summary>
    /// Keeps the selected row's command argument in session under a page-prefixed key, so it lasts
    /// across postbacks. The getter returns "" when nothing has been stored.
    /// </summary>
    public static class PageLocalVariable
    {
        public static string aspxPageCommandArgument
        {
            get { return (HttpContext.Current.Session["InvoiceBill.aspxPageCommandArgument"] as string) ?? ""; }
            set { HttpContext.Current.Session["InvoiceBill.aspxPageCommandArgument"] = value; }
        }
    }
    protected void GridView1_RowCommand(object sender, GridViewCommandEventArgs e)
    {

        pgv.dtDetail = null;
        if (e.CommandName == "Select")
        {


            Panel2.Visible = true;
            // The command argument is the invoice's XML, and the export buttons read it back from
            // session.
            PageLocalVariable.aspxPageCommandArgument = e.CommandArgument.ToString();

            DataSet ds = LoadXml(PageLocalVariable.aspxPageCommandArgument);

            // ds.Tables[0] needs the XML to yield at least one table.
            pgv.dtDetail = ds.Tables[0];
            GridView2.DataSource = ds;
            GridView2.DataBind();
        }
    }

    protected void OnSelectedIndexChanged(object sender, EventArgs e)
    {


        // Reads the bill number and company from labels in the selected row's template.
        string Value = ((Label)GridView1.SelectedRow.FindControl("lblId")).Text;
        string Value1 = ((Label)GridView1.SelectedRow.FindControl("lblCompId")).Text;

        lblValues.Text = "<b>Bill No:</b> " + Value;
        lblCompValue.Text = "<b>Company:</b> " + Value1;

    }

    protected void btn_Select_Excel_Click(object sender, EventArgs e)
    {

        DataSet ds = LoadXml(PageLocalVariable.aspxPageCommandArgument);

        pgv.dtDetail = ds.Tables[0];

        // Only the first row names the file. For Billno 42 it starts "INV42-", followed by
        // Billdate with its slashes removed. With no rows, the name is left as it was.
        foreach (DataRow dr in pgv.dtDetail.Rows)
        {
            pgv.downloadFileName = "INV" + dr["Billno"].ToString()+"-"+ dr["Billdate"].ToString().Replace("/", "");
            break;
        }

        
        Response.ClearContent();
        Response.AddHeader("content-disposition", "attachment; filename="+pgv.downloadFileName+".xls");
        Response.ContentType = "application/excel";

        StringWriter sw = new StringWriter();
        HtmlTextWriter htw = new HtmlTextWriter(sw);

        // The detail grid is rendered as HTML and served under an Excel content type.
        GridView2.RenderControl(htw);
        
        Response.Write(sw.ToString());
        // Ends the response so no page markup follows the file content.
        Response.End();
    }

    /// <summary>
    /// Left empty so that RenderControl can render GridView2 outside a server form; the base method
    /// raises an error in that case.
    /// </summary>
    public override void VerifyRenderingInServerForm(Control control)
    {

    }
    protected void btn_Select_CSV_Click(object sender, EventArgs e)
    {


        DataSet ds = LoadXml(PageLocalVariable.aspxPageCommandArgument);

        pgv.dtDetail = ds.Tables[0];

        foreach (DataRow dr in pgv.dtDetail.Rows)
        {
            pgv.downloadFileName = "INV" + dr["Billno"].ToString() + "-" + dr["Billdate"].ToString().Replace("/", "");
            break;
        }

        Response.ContentType = "application/csv";
        Response.AddHeader("content-disposition", "attachment;filename=" + pgv.downloadFileName + ".csv");
        Response.Cache.SetCacheability(HttpCacheability.NoCache);




        string csv = string.Empty;
        // The header row joins the column names with plain commas.
        for (int k = 0; k < pgv.dtDetail.Columns.Count; k++)
        {
            //add separator
            if (csv.Length > 0)
                csv += ',';
            csv += pgv.dtDetail.Columns[k].ColumnName;
        }

        // A newline goes before each data row. The fields are joined with a comma and a space, so
        // a row holding 42 and A gives "42, A".
        foreach (DataRow row in pgv.dtDetail.Rows)
        {
            
            //Add new line.
            if (csv.Length > 0)
                csv += Environment.NewLine;

            //Add the Data rows.
            csv += String.Join(", ", row.ItemArray);
        }
        Response.Write(csv);
        Response.End();

    }
}
