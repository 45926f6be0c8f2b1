/*
 * Shows a bar of link buttons, one per dashboard report that the session user may see, and
 * displays the chosen report in a grid. The buttons are rebuilt on every request. On first load
 * the first button's click handler is called directly, so a report appears without a click. The
 * click handler resets the screen variables on UniquePageIdControl and calls BindGrid, which loads
 * report settings and results into tables held on that control. BindGrid then builds the same
 * columns on three grids, binds them and formats the visible one. The off-screen
 * OrginalPageGridView carries extra rowid and flag columns, read by row index in
 * setGridViewRowCellColor and gvReportDetail_RowCommand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using System.Drawing;

public partial class dashboard : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
{
    /// <summary>
    /// Per-page state that all methods share: the button list, the screen variables, the settings
    /// and result tables, and the two off-screen grids.
    /// </summary>
    protected UserControl_UniquePageIdControl UniquePageIdControl;
    protected System.Web.UI.HtmlControls.HtmlGenericControl divDashboardMenuButtons;
    protected GridView gvReportDetail;
    protected System.Web.UI.HtmlControls.HtmlGenericControl gridpanel;
    protected Label lblError;

    /// <summary>
    /// Returns the context profile cast to DefaultProfile; the cast throws on access if the profile
    /// is of another type.
    /// </summary>
    protected new System.Web.Profile.DefaultProfile Profile
    {
        get { return (System.Web.Profile.DefaultProfile)this.Context.Profile; }
    }

    protected new System.Web.HttpApplication ApplicationInstance
    {
        get { return this.Context.ApplicationInstance; }
    }

    /// <summary>
    /// Both branches rebuild the buttons, because they are created in code and must exist again on
    /// postback before ASP.NET can raise their Click event.
    /// </summary>
    public void Page_Load(object sender, EventArgs e)
    {
        try
        {
            if (!IsPostBack)
            {
                string PageUniqueId = UniquePageIdControl.PageUniqueId;
                loadDashboardMenuButtonsControls();
            }
            else
            {
                loadDashboardMenuButtonsControls();
            }
        }
        catch (Exception ex)
        {
            // Exceptions are logged and swallowed, so the page still renders with whatever was
            // built before the failure.
            Log.writeLog(ex);
        }
    }

    protected void loadDashboardMenuButtonsControls()
    {
        try
        {
            // Convert.ToInt32 turns a missing session value (null) into 0, so the query then runs
            // for user 0.
            int userid = Convert.ToInt32(Session["userid"]);
            // Returns the visible child menu entries marked for the dashboard that are assigned to
            // this user. The order by wrm_dashboard_order sets the button order and decides which
            // button is first.
            DataTable dtReportHeader = QueryExecuteObject.dataTable("select wrh_id, wrm_isdashboard_caption " +
                " from web_report_menus as wrm inner join web_report_user_menu as wrum " +
                " on wrum.wrum_menu_id=wrm.wrm_id and wrum.wrum_user_id=" + userid + " " +
                " inner join web_report_header as wrh on wrh.wrh_id=wrm.wrm_screen_id " +
                " where wrm.wrm_parent_id>0 and wrm.wrm_isdashboard=1 and wrm.wrm_visible=1 " +
                " order by wrm_dashboard_order");
            LinkButton lnkBtnFirst = null;
            // Every button goes into this one cell, so they render side by side in a single table
            // row.
            TableCell tableCell = new TableCell();
            // Cleared first, so the list holds only the buttons created by this call, which
            // lnkbutton_Click later walks to restyle them.
            UniquePageIdControl.ScreenControls.Clear();
            foreach (DataRow row in dtReportHeader.Rows)
            {
                // A row that fails to convert is skipped silently and the other buttons still
                // load.
                try
                {
                    int wrh_id = Convert.ToInt32(row["wrh_id"].ToString());
                    string wrm_isdashboard_caption = row["wrm_isdashboard_caption"].ToString();
                    LinkButton lnkButton = new LinkButton();
                    // The ID carries the report id, which lnkbutton_Click recovers by stripping
                    // the prefix: wrh_id 42 gives "lnkb_42" and back to 42. The same ID on each
                    // request lets a postback reach the recreated button.
                    lnkButton.ID = "lnkb_" + wrh_id.ToString();
                    lnkButton.Text = wrm_isdashboard_caption;
                    lnkButton.Click += new System.EventHandler(this.lnkbutton_Click);
                    lnkButton.CssClass = "btn btn-success buttonMargin";
                    UniquePageIdControl.ScreenControls.Add(Tuple.Create(lnkButton.ID, (object)lnkButton));
                    // The first row in dashboard order becomes the default report.
                    if (lnkBtnFirst == null)
                    {
                        lnkBtnFirst = lnkButton;
                    }
                    tableCell.Controls.Add(lnkButton);
                }
                catch
                {
                }
            }

            // With no rows, no table row is added and the div stays empty.
            if (tableCell.Controls.Count > 0)
            {
                TableRow tr = new TableRow();
                tr.Controls.Add(tableCell);
                this.divDashboardMenuButtons.Controls.Add(tr);
            }

            // Only on first load; on postback the real Click event does the binding, and calling
            // it here too would bind twice.
            if (lnkBtnFirst != null && !IsPostBack)
            {
                lnkbutton_Click(lnkBtnFirst, new EventArgs());
            }
        }
        catch (Exception ex)
        {
            Log.writeLog(ex);
        }
    }

    /// <summary>
    /// For a ButtonField, CommandArgument is the clicked row's index. The rowid at that index is
    /// read from OrginalPageGridView, because only that grid has the rowid column. The index lines
    /// up because all grids are bound to the same table in the same order.
    /// </summary>
    protected void gvReportDetail_RowCommand(object sender, GridViewCommandEventArgs e)
    {
        try
        {
            int rowindex = Convert.ToInt32(e.CommandArgument);
            int orginalrowid = Convert.ToInt32(UniquePageIdControl.OrginalPageGridView.Rows[rowindex].Cells[webcommon.GetGridViewColumnIndex(UniquePageIdControl.OrginalPageGridView, "rowid")].Text);
            // No matching result row ends the handler with no output.
            DataRow[] rpt_rows = UniquePageIdControl.ReportResultDataTable.Select("rowid=" + orginalrowid);
            if (rpt_rows.Length.Equals(0))
            {
                return;
            }
            DataRow rpt_row = rpt_rows[0];
            // Only ordinary rows go on to build a link; group total and total rows do nothing. The
            // flags are parsed from their "True"/"False" text.
            if (!Convert.ToBoolean(rpt_row["IsGroupTotalRow"].ToString()) && !Convert.ToBoolean(rpt_row["IsTotalRow"].ToString()))
            {
                string fromdate = "", todate = "";
                // getDateType fills both strings through ref, keyed by the "TM" code.
                webcommon.getDateType("TM", ref fromdate, ref todate);

                // Removes every fromdate/todate entry, ignoring case. After a removal, i is set to
                // -1 so the increment restarts the scan at 0 on the shorter list. Example:
                // [ReportId, FromDate, UserId, ToDate] loses FromDate at i=1, then ToDate at i=2
                // on the rescan, and a last full pass finds nothing.
                for (int i = 0; i < UniquePageIdControl.ScreenVariable.Count; i++)
                {
                    Tuple<string, object> screenvariable = UniquePageIdControl.ScreenVariable[i];
                    if (screenvariable.Item1.ToLower().Equals("fromdate"))
                    {
                        UniquePageIdControl.ScreenVariable.Remove(screenvariable);
                        i = -1;
                    }
                    else if (screenvariable.Item1.ToLower().Equals("todate"))
                    {
                        UniquePageIdControl.ScreenVariable.Remove(screenvariable);
                        i = -1;
                    }
                }
                // Exactly one fresh fromdate/todate pair is appended after the old ones are gone.
                UniquePageIdControl.ScreenVariable.Add(Tuple.Create("fromdate", (object)fromdate));
                UniquePageIdControl.ScreenVariable.Add(Tuple.Create("todate", (object)todate));

                // The value is unboxed as int before widening, because lnkbutton_Click stores
                // reportid as a boxed int, and unboxing it straight to long would throw.
                // CommandName is the field name that GridViewColumnAdded set on the link column,
                // so it names the clicked column.
                string linkreporturl = webcommon.getLinkReportURL((long)(int)UniquePageIdControl.getScreenVariableValue("reportid"), e.CommandName, rpt_row, UniquePageIdControl.ScreenVariable);
                this.Response.Write(linkreporturl);
            }
        }
        catch (Exception ex)
        {
            Log.writeLog(ex);
        }
    }

    /// <summary>
    /// Restyles the buttons, stores the chosen report's screen variables and rebinds the grid.
    /// </summary>
    protected void lnkbutton_Click(object sender, EventArgs e)
    {
        try
        {
            LinkButton lnkbtnCaller = (LinkButton)sender;
            foreach (Tuple<string, object> tup in UniquePageIdControl.ScreenControls)
            {
                // The caller is matched by ID and turns white. Every other stored LinkButton turns
                // black; none stays bold.
                if (tup.Item1.Equals(lnkbtnCaller.ID))
                {
                    lnkbtnCaller.ForeColor = Color.White;
                    lnkbtnCaller.Font.Bold = false;
                }
                else if (tup.Item2 is LinkButton)
                {
                    LinkButton lnkbtn = (LinkButton)tup.Item2;
                    lnkbtn.Font.Bold = false;
                    lnkbtn.ForeColor = Color.Black;
                }
            }
            int reportid = Convert.ToInt32(lnkbtnCaller.ID.Replace("lnkb_", ""));
            // long.Parse on ToString of a missing session value throws. The exception is caught
            // below, so no grid is bound.
            long userid = long.Parse(Session["userid"].ToString());
            long designationid = long.Parse(Session["designationid"].ToString());
            // Clearing drops the previous report's variables, including any fromdate/todate that
            // gvReportDetail_RowCommand added.
            UniquePageIdControl.ScreenVariable.Clear();
            UniquePageIdControl.ScreenVariable.Add(Tuple.Create("ReportId", (object)reportid));
            UniquePageIdControl.ScreenVariable.Add(Tuple.Create("UserId", (object)userid));
            UniquePageIdControl.ScreenVariable.Add(Tuple.Create("DesignationId", (object)designationid));

            BindGrid();
        }
        catch (Exception ex)
        {
            Log.writeLog(ex);
        }
    }

    /// <summary>
    /// Rebuilds all report state for the ReportId held in the screen variables and binds the three
    /// grids. The order matters: settings tables, then results, then columns, then binding, then
    /// formatting, then hiding.
    /// </summary>
    void BindGrid()
    {
        try
        {
            // Binding an empty source after clearing the columns removes the previous report's
            // columns and rows from the visible grid.
            gvReportDetail.DataSource = null;
            this.gvReportDetail.Columns.Clear();
            this.gvReportDetail.DataBind();

            long reportid = long.Parse(UniquePageIdControl.getScreenVariableValue("ReportId").ToString());
            long userid = long.Parse(UniquePageIdControl.getScreenVariableValue("UserId").ToString());

            // New off-screen grids each time, so no columns or rows carry over from the last
            // report; they are not added to the page here.
            UniquePageIdControl.OrginalPageGridView = new GridView();
            UniquePageIdControl.PageGridView = new GridView();

            UniquePageIdControl.ReportHeaderDataTable = QueryExecuteObject.dataTable(webcommon.reportHeaderSelectQuery + " and wrh_id=" + reportid);
            UniquePageIdControl.ReportDetailDataTable = QueryExecuteObject.dataTable(webcommon.reportDetailSelectQuery + " where wrd_wrh_id=" + reportid + " order by wrd_display_order");
            UniquePageIdControl.ReportLinkPageDataTable = QueryExecuteObject.dataTable(webcommon.linkReportSelectQuery + " where wlr_wrh_id=" + reportid + " order by wlr_id");
            UniquePageIdControl.ReportGridColumnGroupHeaderDataTable = QueryExecuteObject.dataTable(webcommon.reportColumnGroupHeaderSelectQuery + " where wcgh_wrh_id=" + reportid + " order by wcgh_order");
            // The report id is placed in the query by text replacement of the @reportid marker.
            UniquePageIdControl.ReportGridPropertiesDataTable = QueryExecuteObject.dataTable(webcommon.reportGridPropertiesSettingSelectQuery.Replace("@reportid", ((object)UniquePageIdControl.getScreenVariableValue("ReportId")).ToString()));

            DataTable dt = new DataTable();
            // executeReportQuery returns the table used for display and also fills dt through ref.
            UniquePageIdControl.ReportResultDataTable = webcommon.executeReportQuery(reportid, UniquePageIdControl.ScreenVariable, ref dt);
            webcommon.AddAutoIncrementColumn(UniquePageIdControl.ReportResultDataTable);

            // Clone copies only the schema and Merge then copies the rows, so this table is a
            // separate object from dt.
            UniquePageIdControl.OrgionalReportResultDataTable = dt.Clone();
            UniquePageIdControl.OrgionalReportResultDataTable.Merge(dt);
            webcommon.AddAutoIncrementColumn(UniquePageIdControl.OrgionalReportResultDataTable);

            DataRow[] dtreportrow = UniquePageIdControl.ReportResultDataTable.Select("IsGroupRow=1");
            // Starts as an empty clone, so the table is never null and keeps the link table's
            // schema. When link rows exist, it is reduced to one row per (wlr_wrd_id, caption,
            // field name), keeping the lowest wlr_id. The count check matters because
            // CopyToDataTable throws on an empty sequence.
            UniquePageIdControl.ReportLinkPageGroupDataTable = UniquePageIdControl.ReportLinkPageDataTable.Clone();
            if (UniquePageIdControl.ReportLinkPageDataTable.Rows.Count > 0)
            {
                UniquePageIdControl.ReportLinkPageGroupDataTable = UniquePageIdControl.ReportLinkPageDataTable.AsEnumerable()
                    .GroupBy(r => new { wlr_wrd_id = r["wlr_wrd_id"], wrd_caption = r["wrd_caption"], wrd_field_name = r["wrd_field_name"] })
                    .Select(g => g.OrderBy(r => r["wlr_id"]).First())
                    .CopyToDataTable();
            }


            // Columns must be in place before DataBind so the grids create their cells from them;
            // the returned indices are hidden later.
            List<int> hidelocks = GridViewColumnAdded();

            UniquePageIdControl.OrginalPageGridView.DataSource = UniquePageIdControl.ReportResultDataTable;
            UniquePageIdControl.OrginalPageGridView.DataBind();

            gvReportDetail.DataSource = UniquePageIdControl.ReportResultDataTable;
            gvReportDetail.DataBind();

            UniquePageIdControl.PageGridView.DataSource = UniquePageIdControl.ReportResultDataTable;
            UniquePageIdControl.PageGridView.DataBind();

            // Formatting works on the bound rows, and the hiding is done only after it.
            setGridViewRowCellColor();
            foreach (int hidelock in hidelocks)
            {
                gvReportDetail.Columns[hidelock].Visible = false;
                // OrginalPageGridView keeps all columns visible.
                UniquePageIdControl.PageGridView.Columns[hidelock].Visible = false;
            }

        }
        catch (Exception ex)
        {
            Log.writeLog(ex);
        }
    }

    /// <summary>
    /// Adds the same field objects, in the same order, to all three grids, so a column index means
    /// the same field on each. Returns the indices of columns to hide.
    /// </summary>
    private List<int> GridViewColumnAdded()
    {
        gvReportDetail.Columns.Clear();
        UniquePageIdControl.PageGridView.Columns.Clear();
        UniquePageIdControl.OrginalPageGridView.Columns.Clear();

        // Group handling is on when any result row is marked as a group row.
        DataRow[] groupheadercolumn = UniquePageIdControl.ReportResultDataTable.Select("IsGroupRow=1");
        bool isgroupheader = false;
        if (groupheadercolumn.Length > 0)
        {
            isgroupheader = true;
        }
        List<int> hidelocks = new List<int>();

        // Sorting visible fields first puts hidden fields after every shown one, so a visible
        // field, if there is one, takes index 0.
        DataRow[] reportcolumndetails = UniquePageIdControl.ReportDetailDataTable.Select("", "wrd_visible desc");
        foreach (DataRow reportcolumndetail in reportcolumndetails)
        {
            bool islinkcolumn = false;
            string fieldtype = reportcolumndetail["wrd_field_datatype"].ToString();
            string fieldname = reportcolumndetail["wrd_field_name"].ToString();
            string caption = reportcolumndetail["wrd_caption"].ToString();
            bool visible = Convert.ToBoolean(reportcolumndetail["wrd_visible"].ToString());
            bool hide_empty_zero = Convert.ToBoolean(reportcolumndetail["wrd_hide_empty_zero"].ToString());

            // A field becomes a link column when the grouped link table has a row for its field
            // name.
            if (UniquePageIdControl.ReportLinkPageGroupDataTable != null)
            {
                DataRow[] rws = UniquePageIdControl.ReportLinkPageGroupDataTable.Select("wrd_field_name='" + fieldname + "'");
                if (rws.Length > 0)
                {
                    islinkcolumn = true;
                }
            }

            bool foundrec = true;
            // With hide_empty_zero, a string field is kept only if some row is non-blank after
            // trimming, and any other field only if some value is above 0. A column that is all 0
            // or negative is left out entirely.
            if (hide_empty_zero)
            {
                DataRow[] result = null;
                if (fieldtype.ToLower().Equals("string"))
                {
                    result = UniquePageIdControl.ReportResultDataTable.Select("ltrim(rtrim(" + fieldname + "))<>''", "");
                }
                else
                {
                    result = UniquePageIdControl.ReportResultDataTable.Select(fieldname + ">0", "");
                }
                foundrec = result.Length > 0 ? true : false;
            }
            if (foundrec)
            {
                if (islinkcolumn)
                {

                    // A ButtonField raises RowCommand when clicked, and its CommandName is the
                    // field name that the handler passes on.
                    ButtonField myLinkbtnTypeField = new ButtonField();
                    myLinkbtnTypeField.ButtonType = ButtonType.Link;
                    myLinkbtnTypeField.DataTextField = fieldname;
                    if (fieldtype.ToLower().Equals("double"))
                    {
                        myLinkbtnTypeField.ItemStyle.HorizontalAlign = HorizontalAlign.Right;
                    }
                    myLinkbtnTypeField.HeaderText = caption;
                    myLinkbtnTypeField.HeaderStyle.CssClass = "gridcaption-align";
                    myLinkbtnTypeField.CommandName = fieldname;
                    gvReportDetail.Columns.Add(myLinkbtnTypeField);
                    UniquePageIdControl.PageGridView.Columns.Add(myLinkbtnTypeField);
                    UniquePageIdControl.OrginalPageGridView.Columns.Add(myLinkbtnTypeField);
                }
                else
                {

                    BoundField myBoundField = new BoundField();
                    myBoundField.DataField = fieldname;
                    if (fieldtype.ToLower().Equals("double"))
                    {
                        myBoundField.ItemStyle.HorizontalAlign = HorizontalAlign.Right;
                    }
                    myBoundField.HeaderText = caption;
                    myBoundField.HeaderStyle.CssClass = "gridcaption-align";
                    gvReportDetail.Columns.Add(myBoundField);
                    UniquePageIdControl.PageGridView.Columns.Add(myBoundField);
                    UniquePageIdControl.OrginalPageGridView.Columns.Add(myBoundField);
                }
            }

            // This is the index of the last column added. If the current field was left out it
            // points at an earlier column, which is why hiding also needs foundrec.
            int currentcolumnid = UniquePageIdControl.OrginalPageGridView.Columns.Count - 1;
            if (!visible && foundrec)
            {
                hidelocks.Add(currentcolumnid);
            }
            // Fires once, right after the first column lands at index 0. GroupColumn then takes
            // index 1 and IsGroupRow index 2, and later fields start at 3; setGridViewRowCellColor
            // relies on cells 0 and 1. If the first field is left out, the count is 0 and the
            // index is -1, so the check waits for the next column added.
            if (currentcolumnid.Equals(0))
            {
                BoundField myBoundField = new BoundField();
                myBoundField.DataField = "GroupColumn";
                myBoundField.HeaderText = "GroupColumn";
                gvReportDetail.Columns.Add(myBoundField);
                UniquePageIdControl.PageGridView.Columns.Add(myBoundField);
                UniquePageIdControl.OrginalPageGridView.Columns.Add(myBoundField);
                currentcolumnid = UniquePageIdControl.OrginalPageGridView.Columns.Count - 1;
                // GroupColumn is hidden only when there are no group rows, while IsGroupRow is
                // always hidden.
                if (!isgroupheader)
                {
                    hidelocks.Add(currentcolumnid);
                }


                myBoundField = new BoundField();
                myBoundField.DataField = "IsGroupRow";
                myBoundField.HeaderText = "IsGroupRow";
                gvReportDetail.Columns.Add(myBoundField);
                UniquePageIdControl.PageGridView.Columns.Add(myBoundField);
                UniquePageIdControl.OrginalPageGridView.Columns.Add(myBoundField);
                currentcolumnid = UniquePageIdControl.OrginalPageGridView.Columns.Count - 1;
                hidelocks.Add(currentcolumnid);

            }
        }
        // The first header row gives the minimum width percent, so a value of 80 becomes
        // "min-width: 80% !important". An empty header table throws here, and BindGrid's catch
        // logs it.
        int qid = Convert.ToInt32(UniquePageIdControl.ReportHeaderDataTable.Rows[0]["wrh_grid_width_precentage"].ToString());
        gvReportDetail.CssClass = "table table-striped table-bordered vertical dashboardgridviewwidth";
        gvReportDetail.Style.Add("min-width", qid + "% !important");

        // These three columns go only on OrginalPageGridView, so the visible grid never shows them
        // while their values stay readable by row index.
        BoundField myBoundField1 = new BoundField();
        myBoundField1.HeaderText = "rowid";
        myBoundField1.DataField = "rowid";
        UniquePageIdControl.OrginalPageGridView.Columns.Add(myBoundField1);

        myBoundField1 = new BoundField();
        myBoundField1.HeaderText = "IsGroupTotalRow";
        myBoundField1.DataField = "IsGroupTotalRow";
        UniquePageIdControl.OrginalPageGridView.Columns.Add(myBoundField1);

        myBoundField1 = new BoundField();
        myBoundField1.HeaderText = "IsTotalRow";
        myBoundField1.DataField = "IsTotalRow";
        UniquePageIdControl.OrginalPageGridView.Columns.Add(myBoundField1);

        return hidelocks;
    }

    /// <summary>
    /// Colors the headers first, then handles each row: it reads the row's flags from
    /// OrginalPageGridView at the same index, merges group rows, picks a style by row kind and
    /// formats number cells.
    /// </summary>
    private void setGridViewRowCellColor()
    {
        try
        {

            for (int gridcolumindex = 0; gridcolumindex < gvReportDetail.Columns.Count; gridcolumindex++)
            {
                string columncaption = gvReportDetail.Columns[gridcolumindex].HeaderText;
                // A column is matched to its settings by caption, and the first matching detail
                // row is used.
                DataRow[] rws = UniquePageIdControl.ReportDetailDataTable.Select("wrd_caption='" + columncaption + "'");
                if (rws.Length > 0)
                {
                    // One column index is used on all three grids; this holds because
                    // GridViewColumnAdded added each field to all three in the same order.
                    GridProperties gridproperties = new GridProperties("CH", Convert.ToInt32(rws[0]["wrd_id"].ToString()), UniquePageIdControl.ReportGridPropertiesDataTable);
                    UniquePageIdControl.OrginalPageGridView.Columns[gridcolumindex].HeaderStyle.ForeColor = ColorTranslator.FromHtml(gridproperties.ForeColor);
                    UniquePageIdControl.PageGridView.Columns[gridcolumindex].HeaderStyle.ForeColor = ColorTranslator.FromHtml(gridproperties.ForeColor);
                    gvReportDetail.Columns[gridcolumindex].HeaderStyle.ForeColor = ColorTranslator.FromHtml(gridproperties.ForeColor);

                    UniquePageIdControl.OrginalPageGridView.Columns[gridcolumindex].HeaderStyle.BackColor = ColorTranslator.FromHtml(gridproperties.BackColor);
                    UniquePageIdControl.PageGridView.Columns[gridcolumindex].HeaderStyle.BackColor = ColorTranslator.FromHtml(gridproperties.BackColor);
                    gvReportDetail.Columns[gridcolumindex].HeaderStyle.BackColor = ColorTranslator.FromHtml(gridproperties.BackColor);

                }

            }

            foreach (GridViewRow gridrow in gvReportDetail.Rows)
            {
                string groupheader = "";
                string grouprow_headervalue = "";
                bool IsGroupRow = false;
                int groupheaderindex = webcommon.GetGridViewColumnIndex(UniquePageIdControl.OrginalPageGridView, "GroupColumn");
                // GroupColumn holds this row's group text, if it has any.
                groupheader = UniquePageIdControl.OrginalPageGridView.Rows[gridrow.RowIndex].Cells[groupheaderindex].Text;
                // GridView renders an empty cell as "&nbsp;", so that text is treated as empty,
                // and empty flag values are read as false.
                groupheader = groupheader.Equals("&nbsp;") ? "" : groupheader;
                grouprow_headervalue = groupheader.Trim().Length > 0 ? groupheader : "";

                groupheaderindex = webcommon.GetGridViewColumnIndex(UniquePageIdControl.OrginalPageGridView, "IsGroupRow");
                groupheader = UniquePageIdControl.OrginalPageGridView.Rows[gridrow.RowIndex].Cells[groupheaderindex].Text;
                groupheader = groupheader.Equals("&nbsp;") ? "" : groupheader;
                groupheader = groupheader.Trim().Length.Equals(0) ? "false" : groupheader;
                IsGroupRow = Convert.ToBoolean(groupheader);

                groupheaderindex = webcommon.GetGridViewColumnIndex(UniquePageIdControl.OrginalPageGridView, "IsGroupTotalRow");
                groupheader = UniquePageIdControl.OrginalPageGridView.Rows[gridrow.RowIndex].Cells[groupheaderindex].Text;
                groupheader = groupheader.Equals("&nbsp;") ? "" : groupheader;
                groupheader = groupheader.Trim().Length.Equals(0) ? "false" : groupheader;
                bool IsGroupTotalRow = Convert.ToBoolean(groupheader);

                groupheaderindex = webcommon.GetGridViewColumnIndex(UniquePageIdControl.OrginalPageGridView, "IsTotalRow");
                groupheader = UniquePageIdControl.OrginalPageGridView.Rows[gridrow.RowIndex].Cells[groupheaderindex].Text;
                groupheader = groupheader.Equals("&nbsp;") ? "" : groupheader;
                groupheader = groupheader.Trim().Length.Equals(0) ? "false" : groupheader;
                bool IsTotalRow = Convert.ToBoolean(groupheader);

                // A row with group text that is not a group row has its text copied from cell 0
                // into cell 1, and cell 1 is hidden.
                if (!grouprow_headervalue.Trim().Equals("") && !IsGroupRow)
                {
                    gridrow.Cells[1].Text = gridrow.Cells[0].Text;
                    gridrow.Cells[0].ColumnSpan = 1;
                    gridrow.Cells[1].Visible = false;
                    grouprow_headervalue = "";
                }
                else if (!grouprow_headervalue.Trim().Equals(""))
                {
                    // A group row shows the group text in cell 0. When it is not also a group
                    // total, that cell spans the whole row and every other cell is hidden; a group
                    // total keeps all its cells and a span of 1. Column 1 is then hidden on the
                    // grid.
                    if (IsGroupRow)
                    {
                        GridProperties gridproperties = new GridProperties("GRP", 0, UniquePageIdControl.ReportGridPropertiesDataTable);
                        gridrow.Cells[0].Text = gridrow.Cells[1].Text;
                        gridrow.Cells[0].ColumnSpan = IsGroupTotalRow ? 1 : gridrow.Cells.Count;
                        gridrow.Cells[0].ForeColor = ColorTranslator.FromHtml(gridproperties.ForeColor);
                        gridrow.Cells[0].Font.Bold = gridproperties.FontBold;
                        gridrow.Cells[0].Font.Italic = gridproperties.FontItalic;
                        gridrow.Cells[0].Font.Underline = false;
                        gridrow.Cells[0].BackColor = ColorTranslator.FromHtml(gridproperties.BackColor);
                        for (int i = 1; i < gridrow.Cells.Count; i++)
                        {
                            gridrow.Cells[i].Visible = IsGroupTotalRow ? true : false;
                        }
                        gvReportDetail.Columns[1].Visible = false;
                    }
                }

                // Despite its name, this counts cells, which is the column index within the row.
                int rownumber = -1;
                foreach (DataControlFieldCell cell in gridrow.Cells)
                {
                    rownumber = rownumber + 1;
                    string columncaption = gvReportDetail.Columns[rownumber].HeaderText;
                    DataRow[] rws = UniquePageIdControl.ReportDetailDataTable.Select("wrd_caption='" + columncaption + "'");
                    if (rws.Length > 0)
                    {
                        int detailid = Convert.ToInt32(rws[0]["wrd_id"].ToString());
                        bool linkdata = false;
                        GridProperties gridproperties = null;
                        // The settings key is chosen by row kind, in this order: group row, group
                        // total, report total, ordinary row. Ordinary rows also check whether the
                        // field has link pages.
                        if (IsGroupRow && !IsGroupTotalRow)
                        {
                            gridproperties = new GridProperties("GRP", detailid, UniquePageIdControl.ReportGridPropertiesDataTable);
                        }
                        else if (IsGroupTotalRow)
                        {
                            if (IsGroupRow)
                            {
                                gridproperties = new GridProperties("GRP", detailid, UniquePageIdControl.ReportGridPropertiesDataTable);
                            }
                            else
                            {
                                gridproperties = new GridProperties("GRPT", detailid, UniquePageIdControl.ReportGridPropertiesDataTable);
                            }
                        }
                        else if (IsTotalRow)
                        {
                            gridproperties = new GridProperties("RPT", detailid, UniquePageIdControl.ReportGridPropertiesDataTable);
                        }
                        else
                        {
                            gridproperties = new GridProperties("RW", detailid, UniquePageIdControl.ReportGridPropertiesDataTable);
                            DataRow[] linkpages = UniquePageIdControl.ReportLinkPageDataTable.Select("wlr_wrd_id=" + detailid);
                            if (linkpages.Length > 0)
                            {
                                linkdata = true;
                            }
                        }
                        if (gridproperties != null)
                        {
                            // Link cells keep their default text color so the configured color
                            // does not override how the link looks.
                            if (!linkdata)
                            {
                                cell.ForeColor = ColorTranslator.FromHtml(gridproperties.ForeColor);
                            }
                            cell.Font.Bold = gridproperties.FontBold;
                            cell.Font.Italic = gridproperties.FontItalic;
                            cell.Font.Underline = false;
                            cell.BackColor = ColorTranslator.FromHtml(gridproperties.BackColor);
                        }
                    }

                    // The number format is looked up by the header cell's text and applies only to
                    // double fields.
                    string gridcolumncaption = gvReportDetail.HeaderRow.Cells[rownumber].Text;
                    DataRow[] rws1 = UniquePageIdControl.ReportDetailDataTable.Select("wrd_caption='" + gridcolumncaption + "'");
                    if (rws1.Length > 0)
                    {
                        string fieldtype = rws1[0]["wrd_field_datatype"].ToString();
                        bool currencysymbol = Convert.ToBoolean(rws1[0]["wrd_currency_symbol"].ToString());
                        bool userouundoff = Convert.ToBoolean(rws1[0]["wrd_use_roundoff"].ToString());
                        int decimalrounoff = Convert.ToInt32(rws1[0]["wrd_roundoff_decimal"].ToString());
                        if (fieldtype.ToLower().Equals("double"))
                        {
                            groupheader = cell.Text;
                            if (userouundoff)
                            {
                                // Rounding, when enabled, runs before comma formatting; cell text
                                // changes only if the formatted result is non-empty.
                                groupheader = webcommon.roundoffNumber(groupheader, decimalrounoff);
                            }
                            groupheader = webcommon.numberWithCommaFormat(groupheader, currencysymbol);

                            if (groupheader.Length > 0)
                            {
                                cell.Text = groupheader;
                            }
                        }

                    }
                }
            }

        }
        catch (Exception ex)
        {
            Log.writeLog(ex);
        }
    }

    /// <summary>
    /// When the header row is created, inserts an extra header row above it with one cell per
    /// column group entry, each spanning its configured number of columns. Controls[0] is the
    /// grid's inner table, and AddAt(0) puts the new row first.
    /// </summary>
    protected void gvReportDetail_RowCreated(object sender, GridViewRowEventArgs e)
    {
        try
        {
            if (e.Row.RowType == DataControlRowType.Header)
            {
                DataRow[] gridcolumngroupheader = UniquePageIdControl.ReportGridColumnGroupHeaderDataTable.Select("", "");
                if (gridcolumngroupheader.Length > 0)
                {
                    GridViewRow row = new GridViewRow(0, 0, DataControlRowType.Header, DataControlRowState.Insert);
                    foreach (DataRow rr in gridcolumngroupheader)
                    {
                        int gridcolumngroupheaderid = Convert.ToInt32(rr["wcgh_id"].ToString());
                        int columnspancount = Convert.ToInt32(rr["wcgh_column_span_count"].ToString());
                        string caption = rr["wcgh_caption"].ToString();
                        GridProperties gridproperties = new GridProperties("CGH", gridcolumngroupheaderid, UniquePageIdControl.ReportGridPropertiesDataTable);
                        TableCell cell = new TableCell();
                        cell.Text = caption;
                        cell.Attributes.CssStyle["text-align"] = "center";
                        cell.Attributes.CssStyle["Border"] = "1px solid #6881c9";
                        cell.Attributes.CssStyle["font-weight"] = "bold";
                        cell.Attributes.CssStyle["background-color"] = gridproperties.BackColor;
                        cell.Attributes.CssStyle["position"] = "static";
                        cell.Attributes.CssStyle["line-height"] = "0.5";
                        cell.Attributes.CssStyle["color"] = gridproperties.ForeColor;
                        cell.ColumnSpan = Convert.ToInt32(columnspancount);
                        row.Cells.Add(cell);
                    }
                    gvReportDetail.Controls[0].Controls.AddAt(0, row);
                }
            }
        }
        catch (Exception ex)
        {
            Log.writeLog(ex);
        }
    }

    /// <summary>
    /// Single quotes in msg are escaped with a backslash so the text stays inside the JavaScript
    /// string; the script is appended to the page's controls and shows an alert.
    /// </summary>
    private void ShowErrorMessageBox(string msg)
    {
        this.Page.Controls.Add(new System.Web.UI.LiteralControl("<script language='javascript'> window.alert(' Error : " + msg.Replace("'", "\\'") + "')</script>"));
    }
}
