public partial class Outstand
{
    protected global::System.Web.UI.WebControls.DropDownList DropDownList;
    protected global::System.Web.UI.WebControls.TextBox searchText;
    protected global::System.Web.UI.WebControls.Button SearchButton;
    protected global::System.Web.UI.WebControls.Button ButtonClear;
    protected global::System.Web.UI.WebControls.Button btnRefresh;
    protected global::System.Web.UI.ScriptManager script1;
    protected global::System.Web.UI.WebControls.GridView GridView1;
    protected global::System.Web.UI.UpdatePanel UpdatePanel;
    protected global::System.Web.UI.WebControls.Panel Panel1;
}
