/*
 * Lets a user pick a report and then either edit per-element grid formatting (bold, italic, font
 * and back color) or edit column visibility and display order, all stored in database tables.
 * Choosing a report row puts its id in lblReportId. A tab link then fills gvReport or
 * gvCustomColumn and records the current mode in lblColorSettingType. Save, reset and delete read
 * those two labels, the ticked grid rows and the master inputs, build a list of SQL statements and
 * pass the whole list to QueryExecuteObject.BeginCommit. Every handler catches exceptions and
 * sends them to ErrorMessage, so a report and a tab must be chosen before saving, or the labels
 * hold empty or stale values.
 */
using System;
using System.Data;
using System.Drawing;
using System.Web.UI;
using System.Web.UI.WebControls;

public partial class GridColorSettings : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            // Only the first request binds the report list and selects the color tab; postbacks
            // keep the state the grids and labels already hold.
            if (!IsPostBack)
            {
                BingReportList();

                btnColorSettings.CssClass = "Clicked";
                MainView.ActiveViewIndex = 0;
            }
        }

        catch (Exception exp)
        {
            ErrorMessage(exp);
        }
    }

    /// <summary>
    /// Shared error sink for every handler: the exception is logged first, then turned into the
    /// text shown in lblError.
    /// </summary>
    private void ErrorMessage(Exception exp)
    {
        Log.writeLog(exp);
        // A database duplicate-key failure, which a save can raise, is replaced by a readable
        // message; any other exception shows its own message.
        if (exp.Message.Contains("duplicate key in object"))
        {
            lblError.Text = "Duplicate value not allowed. Please check the value in changed row.";
        }
        else
        {
            lblError.Text = exp.Message;
        }
    }

    /// <summary>
    /// Doubles each single quote so a value can sit inside a quoted SQL literal, e.g. a'b becomes
    /// a''b; null becomes an empty string.
    /// </summary>
    private static string SqlText(string value)
    {
        return value == null ? "" : value.Replace("'", "''");
    }

    protected void gvReportTitle_RowCommand(object sender, GridViewCommandEventArgs e)
    {
        try
        {
            string[] arg = new string[2];
            // CommandArgument is expected as "id;title", e.g. "7;Sales" gives report id 7 and
            // title Sales. With no ';' in it, arg[1] throws and the error goes to ErrorMessage.
            arg = e.CommandArgument.ToString().Split(';');
            // lblReportId is the page's record of the selected report; every later query and save
            // reads it from here.
            lblReportId.Text = arg[0];
            lblTitle.Text = arg[1];
        }
        catch (Exception exp)
        {
            ErrorMessage(exp);
        }
    }

    public void BingReportList()
    {
        try
        {
            // Loads every report header row into the report picker grid, with no filter.
            DataTable dtCheck = QueryExecuteObject.dataTable("select wrh_id,wrh_name from dbo.web_report_header");

            gvReportTitle.DataSource = dtCheck;
            gvReportTitle.DataBind();
        }
        catch (Exception exp)
        {
            ErrorMessage(exp);
        }
    }

    /// <summary>
    /// Binds gvReport to the column group headers of ticked report rows. Each bind replaces the
    /// previous data source, so the grid ends up showing the last query run.
    /// </summary>
    public void BindColorSettings()
    {
        try
        {

            System.Collections.Generic.List<string> reportIds = new System.Collections.Generic.List<string>();
            string strReportID;

            DataTable dtCheck;
            foreach (GridViewRow grid in gvReportTitle.Rows)
            {
                strReportID = ((Label)grid.Cells[0].FindControl("lblWrhID")).Text;
                reportIds.Add(strReportID);

                foreach (string str in reportIds)
                {
                    if (((CheckBox)grid.FindControl("chkRowReport")).Checked)
                    {
                        dtCheck = QueryExecuteObject.dataTable("select wcgh_wrh_id as ReportID,wcgh_caption as ReportCaption,wcgh_order as Visible from web_column_group_header where wcgh_wrh_id=" + str);

                        gvReport.DataSource = dtCheck;
                        gvReport.DataBind();
                    }
                }
            }

        }
        catch (Exception exp)
        {
            ErrorMessage(exp);
        }
    }


    /// <summary>
    /// Handles all tab links. Resets every tab to green, marks the clicked one blue, sets the mode
    /// text in lblColorSettingType and binds the grid that mode uses.
    /// </summary>
    private void buttonClickSetting(object sender)
    {
        try
        {
            lblError.Text = "";
            gvReport.Visible = false;
            gvCustomColumn.Visible = false;
            LinkButton btn = (LinkButton)sender;

            btnHeaderColumn.BackColor = Color.ForestGreen;
            lnkColumn.BackColor = Color.ForestGreen;
            lnkGroup.BackColor = Color.ForestGreen;
            lnkGroupTotal.BackColor = Color.ForestGreen;
            lnkReportTotal.BackColor = Color.ForestGreen;
            lnkRow.BackColor = Color.ForestGreen;
            lnkColumnAlign.BackColor = Color.ForestGreen;

            string colorSettingType = "";
            // Column-order mode shows gvCustomColumn and turns off delete and reset, since those
            // act on color settings only.
            if (btn == lnkColumnAlign)
            {
                hideColorControls();
                btn.BackColor = Color.Blue;
                gvCustomColumn.Visible = true;
                btnDelete.Enabled = false;
                btnResetDefaultSetting.Enabled = false;
                colorSettingType = "select wrd_id,wrd_wrh_id as ID,wrd_caption as ColumnName, wrd_display_order as ColumnOrder, wrd_visible as Visible from dbo.web_report_detail where wrd_wrh_id=" + lblReportId.Text + " order by wrd_display_order";
                lblColorSettingType.Text = "COLUMNORDER";
                DataTable dtColumns = QueryExecuteObject.dataTable(colorSettingType);
                gvCustomColumn.DataSource = dtColumns;
                gvCustomColumn.DataBind();
            }
            else
            {
                showColorControls();
                btn.BackColor = Color.Blue;
                gvReport.Visible = true;
                btnDelete.Enabled = true;
                btnResetDefaultSetting.Enabled = true;

                // Color modes need a selected report. The throw lands in the catch below, so the
                // grid stays hidden and the message shows in lblError.
                if (lblReportId.Text.Trim().Equals(""))
                {
                    throw new Exception("Please select the report and try again.");
                }


                string strTitle = "";
                if (btn == btnHeaderColumn)
                {
                    lblColorSettingType.Text = "CGH";
                    // strTitle carries the closing quote of the type literal, so the query below
                    // reads, for report 42 and this tab, ufn_web_report_grid_properties('CGH',42).
                    strTitle = lblColorSettingType.Text + "'," + lblReportId.Text;
                }
                else if (btn == lnkColumn)
                {
                    lblColorSettingType.Text = "CH";
                    strTitle = lblColorSettingType.Text + "'," + lblReportId.Text;
                }
                else if (btn == lnkGroup)
                {
                    lblColorSettingType.Text = "GRP";
                    strTitle = lblColorSettingType.Text + "'," + lblReportId.Text;
                }
                else if (btn == lnkGroupTotal)
                {
                    lblColorSettingType.Text = "GRPT";
                    strTitle = lblColorSettingType.Text + "'," + lblReportId.Text;
                }
                else if (btn == lnkReportTotal)
                {
                    lblColorSettingType.Text = "RPT";
                    strTitle = lblColorSettingType.Text + "'," + lblReportId.Text;
                }
                else if (btn == lnkRow)
                {
                    lblColorSettingType.Text = "RW";
                    strTitle = lblColorSettingType.Text + "'," + lblReportId.Text;
                }

                // strTitle stays empty if the sender matches none of the color tabs, and then the
                // grid is not rebound.
                if (strTitle.Trim().Length > 0)
                {
                    colorSettingType = "select id, reportid, reportcaption, wgps_id, bold, italic, fontcolor, backcolor from dbo.ufn_web_report_grid_properties('" + strTitle + ")";
                    DataTable dt = QueryExecuteObject.dataTable(colorSettingType);
                    gvReport.DataSource = dt;
                    gvReport.DataBind();
                }
            }
        }
        catch (Exception exp)
        {
            ErrorMessage(exp);
        }
    }

    protected void btnHeaderColumn_Click(object sender, EventArgs e)
    {
        buttonClickSetting(sender);
    }
    protected void lnkColumn_Click(object sender, EventArgs e)
    {
        buttonClickSetting(sender);
    }
    protected void lnkGroup_Click(object sender, EventArgs e)
    {
        buttonClickSetting(sender);
    }

    protected void lnkGroupTotal_Click(object sender, EventArgs e)
    {
        buttonClickSetting(sender);
    }
    protected void btnReportTotal_Click(object sender, EventArgs e)
    {
        buttonClickSetting(sender);
    }
    protected void lnkRow_Click(object sender, EventArgs e)
    {
        buttonClickSetting(sender);
    }

    /// <summary>
    /// Sets the row checkbox of every gvReport row to the header checkbox's state.
    /// </summary>
    protected void chkSelectAllColumn_CheckedChanged(object sender, EventArgs e)
    {
        try
        {
            CheckBox HeaderCheck;
            HeaderCheck = (CheckBox)gvReport.HeaderRow.FindControl("chkSelectAllColumn");
            foreach (GridViewRow grid in gvReport.Rows)
            {
                if (HeaderCheck.Checked)
                {
                    foreach (GridViewRow r in gvReport.Rows)
                    {
                        ((CheckBox)r.FindControl("chkReportColumns")).Checked = true;
                    }
                }
                else
                {
                    foreach (GridViewRow r in gvReport.Rows)
                    {
                        ((CheckBox)r.FindControl("chkReportColumns")).Checked = false;
                    }
                }
            }
        }
        catch (Exception exp)
        {
            ErrorMessage(exp);
        }
    }

    protected void btnClose_Click(object sender, EventArgs e)
    {
        Response.Redirect("dashboard.aspx");
    }

    /// <summary>
    /// Builds the whole batch of statements first and sends it in one BeginCommit call, so nothing
    /// is written while rows are still being read.
    /// </summary>
    protected void btnSave_Click(object sender, EventArgs e)
    {
        try
        {
            lblError.Text = "";

            System.Collections.Generic.List<string> strCommands = new System.Collections.Generic.List<string>();
            bool saveCheck = false;

            if (lblColorSettingType.Text.Equals("COLUMNORDER"))
            {
                // Every stored order for the report is first made negative, so a new positive
                // order written row by row never equals an order still held by a row not yet
                // updated. Swapping orders 1 and 2 goes 1,2 → -1,-2 → 2,-2 → 2,1.
                strCommands.Add("update web_report_detail set wrd_display_order = wrd_display_order * -1 where wrd_wrh_id=" + lblReportId.Text);
                foreach (GridViewRow grid in gvCustomColumn.Rows)
                {
                    Label lblwrdID = (Label)grid.FindControl("lblwrdID");
                    bool chkCusColumns = ((CheckBox)grid.FindControl("chkCusColumns")).Checked;
                    DropDownList ddlOrder = (DropDownList)grid.FindControl("ddlOrder");

                    // The dropdown values come from stored display orders (see
                    // gvCustomColumn_RowDataBound), so they are parsed as invariant integers.
                    int displayOrder = int.Parse(ddlOrder.SelectedValue, System.Globalization.CultureInfo.InvariantCulture);

                    strCommands.Add("update web_report_detail set wrd_visible=" + (chkCusColumns == true ? 1 : 0) + ", wrd_display_order =" + displayOrder.ToString(System.Globalization.CultureInfo.InvariantCulture) + " where wrd_wrh_id=" + lblReportId.Text + " and wrd_id=" + lblwrdID.Text);
                }
            }
            else
            {
                foreach (GridViewRow grid in gvReport.Rows)
                {
                    if (((CheckBox)grid.FindControl("chkReportColumns")).Checked)
                    {
                        saveCheck = true;
                        string widId = ((Label)grid.Cells[0].FindControl("lblwrdID")).Text;
                        // A settings id of "0" means the row has no stored setting yet and gets an
                        // insert; any other id updates that setting row.
                        string grdWgpsId = ((Label)grid.Cells[0].FindControl("lblgrdsettingID")).Text;

                        if (!grdWgpsId.Equals("0"))
                        {
                            // Bold and italic use the checkboxes only if lblFB or lblFI was set by
                            // their CheckedChanged handlers. Otherwise the column is set to itself
                            // and keeps its value, e.g. an empty lblFB gives
                            // wgps_font_bold=wgps_font_bold. Empty color boxes likewise keep the
                            // stored colors.
                            strCommands.Add("update web_grid_properties_setting set wgps_font_name='Arial', wgps_font_bold=" + (lblFB.Text.Trim().Equals("") ? "wgps_font_bold" : (chkBoldM.Checked == true ? 1 : 0).ToString()) + ", wgps_font_italic=" + (lblFI.Text.Trim().Equals("") ? "wgps_font_italic" : (chkItalicM.Checked == true ? 1 : 0).ToString()) + ", wgps_font_size='small', wgps_fore_color=" + (txtFontColorM.Text.Trim().Length.Equals(0) ? "wgps_fore_color" : "'#" + SqlText(txtFontColorM.Text) + "'") + ", wgps_back_color=" + (txtBackColorM.Text.Trim().Length.Equals(0) ? "wgps_back_color" : "'#" + SqlText(txtBackColorM.Text) + "'") + ", wgps_createddate=getdate() where wgps_id=" + grdWgpsId + "");
                        }
                        else
                        {
                            // The insert always takes the checkbox states. Empty color boxes fall
                            // back to fixed text after the '#'.
                            strCommands.Add("insert into web_grid_properties_setting (wgps_wrh_id, wgps_child_id, wgps_type, wgps_font_name, wgps_font_bold, wgps_font_italic, wgps_font_size, wgps_fore_color, wgps_back_color, wgps_createddate) values(" + lblReportId.Text + "," + widId + ",'" + lblColorSettingType.Text + "','Arial'," +
                            (chkBoldM.Checked == true ? 1 : 0) + "," + (chkItalicM.Checked == true ? 1 : 0) + ",'small','#" + (txtFontColorM.Text.Trim().Length.Equals(0) ? "0000" : SqlText(txtFontColorM.Text)) + "','#" + (txtBackColorM.Text.Trim().Length.Equals(0) ? "ffff" : SqlText(txtBackColorM.Text)) + "',getdate())");
                        }
                    }
                }
                // Color mode needs at least one ticked row. The list is emptied and the message
                // shown instead of writing anything.
                if (!saveCheck)
                {
                    strCommands.Clear();
                    throw new System.Exception("Please tick any one column then try again.");
                }
            }

            // In column-order mode the list always holds at least the negating update, so this
            // test only matters when no statements were added.
            if (strCommands.Count > 0)
            {
                QueryExecuteObject.BeginCommit(strCommands, new vstplsqlserver().connection);
                resetcontrols();
            }

        }
        catch (Exception exp)
        {
            ErrorMessage(exp);
        }
    }

    protected void btnResetDefaultSetting_Click(object sender, EventArgs e)
    {
        try
        {
            System.Collections.Generic.List<string> strCommands = new System.Collections.Generic.List<string>();

            // Removes every stored setting of the current mode's type for the selected report,
            // which brings the grid back to its defaults.
            strCommands.Add("delete from web_grid_properties_setting where wgps_wrh_id=" + lblReportId.Text + " and wgps_type='" + lblColorSettingType.Text + "'");

            QueryExecuteObject.BeginCommit(strCommands, new vstplsqlserver().connection);
            resetcontrols();
        }
        catch (Exception exp)
        {
            ErrorMessage(exp);
        }

    }

    /// <summary>
    /// Deletes the stored setting row behind each ticked gvReport row, sent as one batch.
    /// </summary>
    protected void btnDelete_Click(object sender, EventArgs e)
    {
        try
        {
            System.Collections.Generic.List<string> strCommands = new System.Collections.Generic.List<string>();

            foreach (GridViewRow grid in gvReport.Rows)
            {
                if (((CheckBox)grid.FindControl("chkReportColumns")).Checked)
                {
                    string grdWgpsId = ((Label)grid.Cells[0].FindControl("lblgrdsettingID")).Text;
                    strCommands.Add("delete from web_grid_properties_setting where wgps_id=" + grdWgpsId + "");
                }
            }
            if (strCommands.Count > 0)
            {
                QueryExecuteObject.BeginCommit(strCommands, new vstplsqlserver().connection);
                resetcontrols();
            }
        }
        catch (Exception exp)
        {
            ErrorMessage(exp);
        }
    }

    /// <summary>
    /// Clears the row inputs, the master inputs and the lblFB/lblFI flags, so the next save treats
    /// bold and italic as unchanged until they are clicked again.
    /// </summary>
    public void resetcontrols()
    {
        try
        {

            foreach (GridViewRow grid in gvReport.Rows)
            {
                TextBox txtBackColor = (TextBox)grid.FindControl("txtBackColor");
                TextBox txtFontColor = (TextBox)grid.FindControl("txtFontColor");
                CheckBox chkBold = (CheckBox)grid.FindControl("chkBold");
                CheckBox chkSel = (CheckBox)grid.FindControl("chkReportColumns");
                CheckBox chkItalic = (CheckBox)grid.FindControl("chkItalic");

                CheckBox HeaderCheck;
                HeaderCheck = (CheckBox)gvReport.HeaderRow.FindControl("chkSelectAllColumn");
                txtBackColor.Text = "";
                txtFontColor.Text = "";
                chkSel.Checked = false;
                chkBold.Checked = false;
                chkItalic.Checked = false;
                HeaderCheck.Checked = false;
            }
            txtBackColorM.Text = "";
            txtFontColorM.Text = "";
            chkBoldM.Checked = false;
            chkItalicM.Checked = false;
            lblFB.Text = "";
            lblFI.Text = "";
        }

        catch (Exception exp)
        {
            ErrorMessage(exp);
        }
    }

    /// <summary>
    /// Each data row runs its own query for all display orders of the report to fill its dropdown,
    /// then selects the row's current order from lblOrder.
    /// </summary>
    protected void gvCustomColumn_RowDataBound(object sender, GridViewRowEventArgs e)
    {
        try
        {
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                Label lblOrder = (Label)e.Row.FindControl("lblOrder");
                DropDownList ddlOrder = e.Row.FindControl("ddlOrder") as DropDownList;

                DataTable dt = QueryExecuteObject.dataTable("select wrd_display_order from dbo.web_report_detail where wrd_wrh_id=" + lblReportId.Text);
                ddlOrder.DataSource = dt;
                ddlOrder.DataTextField = "wrd_display_order";
                ddlOrder.DataValueField = "wrd_display_order";
                ddlOrder.DataBind();
                ddlOrder.Text = lblOrder.Text;
            }
        }
        catch (Exception exp)
        {
            ErrorMessage(exp);
        }

    }
    /// <summary>
    /// The color text bound into each row is turned into the box's background color, and the text
    /// is cleared, so the box shows a color swatch instead of a code.
    /// </summary>
    protected void gvReport_RowDataBound(object sender, GridViewRowEventArgs e)
    {
        try
        {
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                TextBox txtFontColor = (TextBox)e.Row.FindControl("txtFontColor");
                txtFontColor.BackColor = System.Drawing.ColorTranslator.FromHtml(txtFontColor.Text);
                txtFontColor.Text = "";
                TextBox txtBackColor = (TextBox)e.Row.FindControl("txtBackColor");
                txtBackColor.BackColor = System.Drawing.ColorTranslator.FromHtml(txtBackColor.Text);
                txtBackColor.Text = "";
            }
        }
        catch (Exception exp)
        {
            ErrorMessage(exp);
        }
    }
    /// <summary>
    /// Sets the checkbox of every gvCustomColumn row to the header checkbox's state.
    /// </summary>
    protected void chkSelectAllCustomColumn_CheckedChanged(object sender, EventArgs e)
    {
        try
        {
            CheckBox HeaderCheck;
            HeaderCheck = (CheckBox)gvCustomColumn.HeaderRow.FindControl("chkSelectAllCustomColumn");
            foreach (GridViewRow grid in gvCustomColumn.Rows)
            {
                if (HeaderCheck.Checked)
                {
                    foreach (GridViewRow r in gvCustomColumn.Rows)
                    {
                        ((CheckBox)r.FindControl("chkCusColumns")).Checked = true;
                    }
                }
                else
                {
                    foreach (GridViewRow r in gvCustomColumn.Rows)
                    {
                        ((CheckBox)r.FindControl("chkCusColumns")).Checked = false;
                    }
                }
            }
        }
        catch (Exception exp)
        {
            ErrorMessage(exp);
        }
    }
    /// <summary>
    /// Switches to view 0, the color settings, and swaps the tab CSS classes.
    /// </summary>
    protected void btnColorSettings_Click(object sender, EventArgs e)
    {
        try
        {
            showColorControls();
            gvCustomColumn.Visible = false;
            btnColorSettings.CssClass = "Clicked";
            btnColumnSettings.CssClass = "Initial";
            MainView.ActiveViewIndex = 0;
        }
        catch (Exception exp)
        {
            ErrorMessage(exp);
        }
    }
    /// <summary>
    /// Switches to view 1, the column settings, and hides the color-only inputs and grid.
    /// </summary>
    protected void btnColumnSettings_Click(object sender, EventArgs e)
    {
        try
        {
            hideColorControls();
            gvReport.Visible = false;
            btnColorSettings.CssClass = "Initial";
            btnColumnSettings.CssClass = "Clicked";
            MainView.ActiveViewIndex = 1;
        }
        catch (Exception exp)
        {
            ErrorMessage(exp);
        }
    }
    protected void lnkColumnAlign_Click(object sender, EventArgs e)
    {
        buttonClickSetting(sender);
    }

    /// <summary>
    /// Hides the master color and font inputs that only color modes use; showColorControls below
    /// reverses this.
    /// </summary>
    public void hideColorControls()
    {
        lblBackColor.Visible = false;
        lblFontColor.Visible = false;
        chkBoldM.Visible = false;
        chkItalicM.Visible = false;
        txtBackColorM.Visible = false;
        txtFontColorM.Visible = false;
        lblItalic.Visible = false;
        lblBold.Visible = false;
    }
    public void showColorControls()
    {
        lblBackColor.Visible = true;
        lblFontColor.Visible = true;
        chkBoldM.Visible = true;
        chkItalicM.Visible = true;
        txtBackColorM.Visible = true;
        txtFontColorM.Visible = true;
        lblItalic.Visible = true;
        lblBold.Visible = true;
    }
    protected void chkBoldM_CheckedChanged(object sender, EventArgs e)
    {
        // Marks bold as changed so btnSave writes the checkbox value rather than keeping the
        // stored one.
        lblFB.Text = "1";
    }
    protected void chkItalicM_CheckedChanged(object sender, EventArgs e)
    {
        // Marks italic as changed, used by btnSave in the same way as lblFB.
        lblFI.Text = "1";
    }
}
