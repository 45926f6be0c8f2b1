public partial class MasterPage
{
    protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl webmenu;
    protected global::System.Web.UI.WebControls.Button btnMenu;
    protected global::System.Web.UI.WebControls.ContentPlaceHolder ContentPlaceHolder1;
}
