/*
 * Lets a user pick a designation, tick reps and report menus, and save which menus each rep may
 * see in web_report_user_menu. On first load the designation dropdown and the menu grid are
 * filled, the menus flattened from a parent/child table into tree order. Choosing a designation
 * lists its reps, and a rep's link swaps the page into a single-rep popup grid whose checkboxes
 * show that rep's current menus. Save works on whichever grid is visible, replacing each target
 * rep's rows for every listed menu in one batch. btnShow_Click restores the layout that
 * BindPopupGrid hides.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data.SqlClient;
using System.IO;
using System.Net.Mail;
using System.Drawing;

public partial class MenuSettings : System.Web.UI.Page
{
    /// <summary>
    /// Runs setup only on the first request; on postbacks the grids keep their rows and checkbox
    /// states through view state.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        if (!IsPostBack)
        {
            string _UniquePageId = UniquePageIdControl.PageUniqueId;
            BindUserInfo();
            GetMenuData();
            // The back-to-list button only makes sense once BindPopupGrid has shown the popup
            // grid.
            btnShow.Visible = false;
        }
    }
    /// <summary>
    /// Fills the designation dropdown from the stored procedure, showing DSM_Name and posting
    /// DSM_ID.
    /// </summary>
    public void BindUserInfo()
    {
        DataTable reps = QueryExecuteObject.dataTable(@"usp_web_designation_master");
        ddlUserType.DataSource = reps;
        ddlUserType.DataTextField = "DSM_Name";
        ddlUserType.DataValueField = "DSM_ID";
        ddlUserType.DataBind();
        // Insert with a plain string gives the placeholder the same text and value, so selecting
        // it posts that text as the value.
        ddlUserType.Items.Insert(0, "--Select Designation--");
    }

    /// <summary>
    /// Makes a SQL string literal by wrapping the value in single quotes and doubling any embedded
    /// quote; for example O'Neil becomes 'O''Neil'. A null value throws NullReferenceException.
    /// </summary>
    private static string Quote(string value)
    {
        return "'" + value.Replace("'", "''") + "'";
    }

    private void GetMenuData()
    {
        DataTable dtMenu = QueryExecuteObject.dataTable("select wrm_id, wrm_name, wrm_isdivider, wrm_parent_id, wrm_screen_id, "
           + "wrm_order, wrm_visible, wrm_isdashboard, wrm_isdashboard_caption from web_report_menus where wrm_isdivider=0");

        DataTable BindDtMenu = new DataTable();
        // Clone copies the columns but no rows, so the ItemArray rows added by AddChildItems line
        // up with this schema.
        BindDtMenu = dtMenu.Clone();
        // Roots are rows with parent 0 in wrm_order; a row whose parent is absent from dtMenu
        // (such as a divider filtered out above) is never reached and is not shown.
        DataRow[] drParents = dtMenu.Select("wrm_parent_id=0", "wrm_order");

        foreach (var drParentId in drParents)
        {
            AddChildItems(dtMenu, drParentId, ref BindDtMenu);
        }
        gvMenuList.DataSource = BindDtMenu;
        gvMenuList.DataBind();

    }
    /// <summary>
    /// Appends drParent and then, depth-first, each child in wrm_order, so every subtree follows
    /// its parent. Example: root 1 with children 5 (order 2) and 3 (order 1), then root 2, yields
    /// rows 1, 3, 5, 2. Both branches add the parent; only rows with children recurse.
    /// </summary>
    private void AddChildItems(DataTable cDataTable, DataRow drParent, ref DataTable BinddtMenu)
    {
        DataRow[] drChild = cDataTable.Select("wrm_parent_id=" + drParent["wrm_id"], "wrm_order");
        if (drChild.Length > 0)
        {
            BinddtMenu.Rows.Add(drParent.ItemArray);
            foreach (var drItem in drChild)
            {
                AddChildItems(cDataTable, drItem, ref BinddtMenu);
            }
        }
        else
        {
            BinddtMenu.Rows.Add(drParent.ItemArray);
        }
    }

    /// <summary>
    /// Sets every user row's checkbox to the header's state; the outer loop repeats the same pass
    /// once per row, so the end state is the same, and with no rows nothing changes.
    /// </summary>
    protected void chkSelectAllUser_CheckedChanged(object sender, EventArgs e)
    {
        CheckBox ChkBxHeaderUser = (CheckBox)chkSelectAllUser.FindControl("chkSelectAllUser");
        foreach (GridViewRow row1 in gvUserInfo.Rows)
        {
            if (ChkBxHeaderUser.Checked)
            {
                foreach (GridViewRow rowuser in gvUserInfo.Rows)
                {
                    CheckBox ChkBoxRowsUser = (CheckBox)rowuser.FindControl("chkRowUser");
                    ChkBoxRowsUser.Checked = true;
                }
            }
            else
            {
                foreach (GridViewRow rowuser in gvUserInfo.Rows)
                {
                    CheckBox ChkBoxRowsUser = (CheckBox)rowuser.FindControl("chkRowUser");
                    ChkBoxRowsUser.Checked = false;

                }
            }
        }
    }

    /// <summary>
    /// Same as the user header handler, applied to the menu grid's chkRowMenu checkboxes.
    /// </summary>
    protected void chkSelectAllMenu_CheckedChanged(object sender, EventArgs e)
    {
        CheckBox ChkBxHeaderMenu = (CheckBox)chkSelectAllMenu.FindControl("chkSelectAllMenu");
        foreach (GridViewRow row1 in gvMenuList.Rows)
        {
            if (ChkBxHeaderMenu.Checked)
            {
                foreach (GridViewRow rowmenu in gvMenuList.Rows)
                {
                    CheckBox ChkBoxRowsMenu = (CheckBox)rowmenu.FindControl("chkRowMenu");
                    ChkBoxRowsMenu.Checked = true;

                }
            }
            else
            {
                foreach (GridViewRow rowmenu in gvMenuList.Rows)
                {
                    CheckBox ChkBoxRowsMenu = (CheckBox)rowmenu.FindControl("chkRowMenu");
                    ChkBoxRowsMenu.Checked = false;
                }
            }
        }
    }

    /// <summary>
    /// Copies the toggled row's checked state to every row whose wrm_parent_id label equals the
    /// toggled row's menu id, which covers direct children only; grandchildren are not changed.
    /// </summary>
    protected void chkRowMenu_CheckedChanged(object sender, EventArgs e)
    {
        CheckBox chkparent = (CheckBox)sender;
        // The checkbox sits in a template cell whose parent is the row; nesting it deeper in
        // markup would make this cast fail.
        GridViewRow gvrow = (GridViewRow)chkparent.Parent.Parent;
        string parentid = ((Label)gvrow.Cells[0].FindControl("lblMenuID")).Text;
        int cparentid;
        int length = parentid.Trim().Length;
        // A blank label is treated as 0, which skips propagation below; non-numeric text makes
        // Convert.ToInt32 throw FormatException.
        if (length.Equals(0))
        {
            parentid = "0";
        }

        cparentid = Convert.ToInt32(parentid);
        string childchkid = ((Label)gvrow.Cells[0].FindControl("wrm_parent_id")).Text;
        int length1 = childchkid.Trim().Length;
        if (length1.Equals(0))
        {
            childchkid = "0";
        }
        int parentMenuId = Convert.ToInt32(childchkid);

        // Only a row with a real id can have children to update.
        if (cparentid > 0)
        {
            int selectedParentId = 0;
            for (int i = 0; i < gvMenuList.Rows.Count; i++)
            {
                var gvRows = gvMenuList.Rows[i];
                string parentIdToCheck = ((Label)gvRows.Cells[0].FindControl("wrm_parent_id")).Text;
                int length11 = parentIdToCheck.Trim().Length;
                if (length11.Equals(0))
                {
                    parentIdToCheck = "0";
                }
                int cparentidingrid = Convert.ToInt32(parentIdToCheck);
                if (cparentidingrid.Equals(cparentid))
                {
                    if (selectedParentId.Equals(0))
                        selectedParentId = cparentid;
                    CheckBox chkitem = (CheckBox)gvRows.Cells[0].FindControl("chkRowMenu");
                    chkitem.Checked = chkparent.Checked;
                }
                // selectedParentId is only ever set to cparentid, so this condition stays false
                // and every row is scanned.
                if (selectedParentId > 0 && !selectedParentId.Equals(cparentid))
                {
                    break;
                }
            }
        }
    }

    protected void btnCancel_Click(object sender, EventArgs e)
    {
        Response.Redirect("dashboard.aspx");
    }

    /// <summary>
    /// Builds three lists: checked menu ids, unchecked menu ids and the rep ids to update, filled
    /// from the popup grid when it is showing and from the main grids otherwise.
    /// </summary>
    protected void btnSave_Click(object sender, EventArgs e)
    {
        List<string> lstrptcheckmenuids = new List<string>();
        List<string> lstrptuncheckmenuids = new List<string>();
        List<string> lstrptsaveuserids = new List<string>();   // rep user id
        

        if (gvMenuPopup.Visible)
        {
            foreach (GridViewRow rowheader in gvMenuPopup.Rows)
            {
                string headchkmenuid = ((Label)rowheader.Cells[0].FindControl("lblMenuID1")).Text;
                CheckBox ChkBxHeaderMenu = (CheckBox)rowheader.FindControl("chkRowMenu1");
                if (ChkBxHeaderMenu.Checked)
                {
                    lstrptcheckmenuids.Add(headchkmenuid);
                }
                else
                {
                    lstrptuncheckmenuids.Add(headchkmenuid); // to delete
                }
            }
            // In popup mode the single rep is the one lnkMenu_Click stored as a screen variable,
            // since the link's argument is gone by this postback.
            string userId = UniquePageIdControl.getScreenVariableValue("UserId").ToString();
            lstrptsaveuserids.Add(userId);

        }
        else
        {
            foreach (GridViewRow row in gvMenuList.Rows)
            {
                string chkmenuid = ((Label)row.Cells[0].FindControl("lblMenuID")).Text;
                CheckBox ChkBxRows = (CheckBox)row.FindControl("chkRowMenu");
                if (ChkBxRows.Checked)
                {
                    lstrptcheckmenuids.Add(chkmenuid);
                }
                else
                {
                    lstrptuncheckmenuids.Add(chkmenuid); // to delete
                }

            }

            // Only ticked reps are updated; with none ticked, nothing is written.
            foreach (GridViewRow rowuser in gvUserInfo.Rows)
            {
                CheckBox ChkBxRowsUser = (CheckBox)rowuser.FindControl("chkRowUser");
                if (ChkBxRowsUser.Checked)
                {
                    string chkuserid = ((Label)rowuser.Cells[0].FindControl("lblRepID")).Text;

                    lstrptsaveuserids.Add(chkuserid);

                }


            }
        }
        // For each rep one batch deletes unchecked and checked menus, then reinserts the checked
        // ones, so saving twice leaves no duplicates. Example: menus 1 and 2 checked, 3 unchecked
        // gives deletes for 3, 1, 2 and inserts for 1, 2, five statements.
        foreach (string s in lstrptsaveuserids)
        {
            List<string> lstrptqrys = new List<string>();

            foreach (string stodelmenu in lstrptuncheckmenuids) //revoked menu
            {
                lstrptqrys.Add("delete from web_report_user_menu where wrum_user_id=" + Quote(s) + " and wrum_menu_id=" + Quote(stodelmenu));
            }
            foreach (string stodelmenu1 in lstrptcheckmenuids)
            {
                lstrptqrys.Add("delete from web_report_user_menu where wrum_user_id=" + Quote(s) + " and wrum_menu_id=" + Quote(stodelmenu1));
            }
            foreach (string stoinsertmenu in lstrptcheckmenuids)
            {
                lstrptqrys.Add("insert into web_report_user_menu "
                             + "(wrum_user_id,wrum_menu_id,wrum_user_designation_id,wrum_createddate) "
                             + "values(" + Quote(s) + "," + Quote(stoinsertmenu) + "," + Quote(ddlUserType.SelectedValue) + ",getdate())");
            }
            QueryExecuteObject.BeginCommit(lstrptqrys, new vstplsqlserver().connection);
        }

        // After the alert the script reloads the page, so it starts again as a first request with
        // fresh grids.
        ClientScript.RegisterStartupScript(this.Page.GetType(), "alert", "alert('Menu Settings Changed Successfully');" +
            "window.location='MenuSettings.aspx';", true);
    }
    /// <summary>
    /// Lists the reps whose designation matches the selected DSM_ID.
    /// </summary>
    protected void ddlUserType_SelectedIndexChanged(object sender, EventArgs e)
    {
        DataTable dt = QueryExecuteObject.dataTable("select desig.DSM_ID,rep.rep_name,rep.rep_code from rep_master as rep "
            + "inner join designation_master as desig on rep.rep_designation=desig.dsm_id where DSM_ID=" + Quote(ddlUserType.SelectedValue));
        gvUserInfo.DataSource = dt;
        gvUserInfo.DataBind();

    }
    protected void gvMenuList_RowDataBound(object sender, GridViewRowEventArgs e)
    {
        if (e.Row.RowType == DataControlRowType.DataRow)
        {
            // The unboxing cast only succeeds when the column holds an Int32; a DBNull or another
            // numeric type throws InvalidCastException. Root rows get a bold, darker background.
            if ((int)DataBinder.Eval(e.Row.DataItem, "wrm_parent_id") <= 0)
            {
                e.Row.BackColor = Color.DeepSkyBlue;
                e.Row.Font.Bold = true;
            }
            else
            {
                e.Row.BackColor = Color.Aquamarine;
            }
        }
    }
    /// <summary>
    /// The link's CommandArgument carries the rep id; after deleting, the link is given a CSS class
    /// that hides it.
    /// </summary>
    protected void lnkDelete_Click(object sender, EventArgs e)
    {
        LinkButton lnkDelete = (LinkButton)sender;
        DeleteMenuListItem(lnkDelete.CommandArgument);
        lnkDelete.CssClass = "hidespacedltlink";

    }
    public void DeleteMenuListItem(string userid)
    {
        if (userid.Trim().Length > 0)
        {
            // Removes every menu assignment for the rep, then binds whatever table the call
            // returns to the popup grid.
            DataTable dt = QueryExecuteObject.dataTable("delete from web_report_user_menu where wrum_user_id=" + Quote(userid));
            gvMenuPopup.DataSource = dt;
            gvMenuPopup.DataBind();
        }
    }
    /// <summary>
    /// Stores the rep id as the only screen variable so btnSave_Click can read it on a later
    /// postback, then opens the popup grid.
    /// </summary>
    protected void lnkMenu_Click(object sender, EventArgs e)
    {
        LinkButton lnkDelete = (LinkButton)sender;
        UniquePageIdControl.ScreenVariable.Clear();
        UniquePageIdControl.ScreenVariable.Add(Tuple.Create<string, object>("UserId", lnkDelete.CommandArgument));
        BindPopupGrid(lnkDelete.CommandArgument);
    }
    public void BindPopupGrid(string userId)
    {
        if (userId.Trim().Length > 0)
        {
            // The left join returns every menu, dividers included, with wrum_menu_id 0 where the
            // rep has no assignment; isnull turns a missing match into 0.
            DataTable dtMenu = QueryExecuteObject.dataTable("select wrm.wrm_id,wrm.wrm_name,wrm.wrm_parent_id,wrm.wrm_order, isnull(wrum.wrum_menu_id,0) as wrum_menu_id from web_report_menus as wrm "
            + "left join web_report_user_menu as wrum on wrum.wrum_menu_id=wrm.wrm_id and wrum.wrum_user_id=" + Quote(userId));

            DataTable BindDtMenu = new DataTable();
            BindDtMenu = dtMenu.Clone();
            DataRow[] drParents = dtMenu.Select("wrm_parent_id=0", "wrm_order");

            foreach (var drParentId in drParents)
            {
                AddChildItems(dtMenu, drParentId, ref BindDtMenu);
            }
            gvMenuPopup.DataSource = BindDtMenu;
            gvMenuPopup.DataBind();

            foreach (GridViewRow menupopuprow in gvMenuPopup.Rows)
            {
                Label lblUserMenuID = (Label)menupopuprow.FindControl("lblUserMenuID");
                CheckBox ChkBoxRowsPopup = (CheckBox)menupopuprow.FindControl("chkRowMenu1");
                // A label other than "0" means the join found an assignment, so the box starts
                // checked.
                if (!lblUserMenuID.Text.Equals("0"))
                {
                    ChkBoxRowsPopup.Checked = true;

                }
                else
                {
                    ChkBoxRowsPopup.Checked = false;
                }
            }
            // Switches to popup mode: the main menu grid, search areas and user header are hidden,
            // and the dropdown, user grid and Cancel are disabled, leaving btnShow as the way
            // back.
            gvMenuList.Visible = false;
            tblMenuHeaderDiv.Visible = false;
            btnSave.Enabled = true;
            btnCancel.Enabled = false;
            gvUserInfo.Enabled = false;
            ddlUserType.Enabled = false;
            systemsearch.Visible = false;
            searchmenu.Visible = false;
            tblHeaderUser.Visible = false;
            gvMenuPopup.Visible = true;
            btnShow.Visible = true;
            gvUserInfo.HeaderRow.Visible = true;

            // Hides every rep's delete link while the popup is open; btnShow_Click makes them
            // visible again.
            foreach (GridViewRow gvusr in gvUserInfo.Rows)
            {
                LinkButton lnkD = (LinkButton)gvusr.FindControl("lnkDelete");
                lnkD.Visible = false;
            }

        }
    }
    protected void gvMenuPopup_RowDataBound(object sender, GridViewRowEventArgs e)
    {
        if (e.Row.RowType == DataControlRowType.DataRow)
        {
            // Same root highlighting as the main grid, with the same Int32 requirement on
            // wrm_parent_id.
            if ((int)DataBinder.Eval(e.Row.DataItem, "wrm_parent_id") <= 0)
            {
                e.Row.BackColor = Color.DeepSkyBlue;
                e.Row.Font.Bold = true;
            }
            else
            {
                e.Row.BackColor = Color.Aquamarine;
            }
        }
    }
    /// <summary>
    /// Popup version of chkRowMenu_CheckedChanged, reading lblMenuID1 and setting chkRowMenu1 on
    /// the direct children of the toggled menu.
    /// </summary>
    protected void chkRowMenuPopup_CheckedChanged(object sender, EventArgs e)
    {
        CheckBox chkparent = (CheckBox)sender;
        GridViewRow gvrow = (GridViewRow)chkparent.Parent.Parent;
        string parentid = ((Label)gvrow.Cells[0].FindControl("lblMenuID1")).Text;
        int cparentid;
        int length = parentid.Trim().Length;
        if (length.Equals(0))
        {
            parentid = "0";
        }

        cparentid = Convert.ToInt32(parentid);
        string childchkid = ((Label)gvrow.Cells[0].FindControl("wrm_parent_id")).Text;
        int length1 = childchkid.Trim().Length;
        if (length1.Equals(0))
        {
            childchkid = "0";
        }
        int parentMenuId = Convert.ToInt32(childchkid);

        if (cparentid > 0)
        {
            int selectedParentId = 0;
            for (int i = 0; i < gvMenuPopup.Rows.Count; i++)
            {
                var gvRows = gvMenuPopup.Rows[i];
                string parentIdToCheck = ((Label)gvRows.Cells[0].FindControl("wrm_parent_id")).Text;
                int length11 = parentIdToCheck.Trim().Length;
                if (length11.Equals(0))
                {
                    parentIdToCheck = "0";
                }
                int cparentidingrid = Convert.ToInt32(parentIdToCheck);
                if (cparentidingrid.Equals(cparentid))
                {
                    if (selectedParentId.Equals(0))
                        selectedParentId = cparentid;
                    CheckBox chkitem = (CheckBox)gvRows.Cells[0].FindControl("chkRowMenu1");
                    chkitem.Checked = chkparent.Checked;
                }
                if (selectedParentId > 0 && !selectedParentId.Equals(cparentid))
                {
                    break;
                }
            }
        }
    }
    /// <summary>
    /// Undoes BindPopupGrid's layout changes without rebinding, so the main grids show the state
    /// kept in view state; unlike popup mode, the user grid's header row is hidden here.
    /// </summary>
    protected void btnShow_Click(object sender, EventArgs e)
    {
        gvMenuPopup.Visible = false;
        btnShow.Visible = false;
        systemsearch.Visible = true;
        searchmenu.Visible = true;
        ddlUserType.Enabled = true;
        gvMenuList.Visible = true;
        tblMenuHeaderDiv.Visible = true;
        tblHeaderUser.Visible = true;
        btnSave.Enabled = true;
        btnCancel.Enabled = true;
        gvUserInfo.Enabled = true;
        gvUserInfo.HeaderRow.Visible = false;
        foreach (GridViewRow gvusr in gvUserInfo.Rows)
        {
            LinkButton lnkD = (LinkButton)gvusr.FindControl("lnkDelete");
            lnkD.Visible = true;
        }
    }
}
