public partial class ThisWeek
{
    protected global::System.Web.UI.ScriptManager ScriptManager1;
    protected global::System.Web.UI.WebControls.ImageButton btnRefresh;
    protected global::System.Web.UI.WebControls.DropDownList DropDownList;
    protected global::System.Web.UI.WebControls.TextBox searchText;
    protected global::System.Web.UI.WebControls.ImageButton SearchButton;
    protected global::System.Web.UI.WebControls.Button ButtonClear;
    protected global::System.Web.UI.WebControls.GridView GridView1;
    protected global::System.Web.UI.WebControls.Panel Panel1;
    protected global::System.Web.UI.WebControls.Label lblBillno;
    protected global::System.Web.UI.WebControls.Label lblCompValue;
    protected global::System.Web.UI.WebControls.Label lblAmtValue;
    protected global::System.Web.UI.WebControls.Label lbCmpe;
    protected global::System.Web.UI.WebControls.GridView GridView2;
    protected global::System.Web.UI.WebControls.Button btn_Reorder;
    protected global::System.Web.UI.WebControls.Panel Panel2;
}
