public partial class MenuSettings
{
    protected global::UserControl_UniquePageIdControl UniquePageIdControl;
    protected global::System.Web.UI.WebControls.DropDownList ddlUserType;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl systemsearch;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl tblHeaderUser;
    protected global::System.Web.UI.WebControls.CheckBox chkSelectAllUser;
    protected global::System.Web.UI.WebControls.GridView gvUserInfo;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl searchmenu;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl tblMenuHeaderDiv;
    protected global::System.Web.UI.WebControls.CheckBox chkSelectAllMenu;
    protected global::System.Web.UI.WebControls.GridView gvMenuList;
    protected global::System.Web.UI.WebControls.GridView gvMenuPopup;
    protected global::System.Web.UI.WebControls.Button btnSave;
    protected global::System.Web.UI.WebControls.Button btnCancel;
    protected global::System.Web.UI.WebControls.Button btnShow;
}
