public partial class InvoiceBill
{
    protected global::AjaxControlToolkit.ToolkitScriptManager ToolkitScriptManager1;
    protected global::System.Web.UI.WebControls.TextBox txtFrom;
    protected global::System.Web.UI.WebControls.ImageButton imgPopup1;
    protected global::AjaxControlToolkit.CalendarExtender CalendarExtender1;
    protected global::System.Web.UI.WebControls.TextBox txtTo;
    protected global::System.Web.UI.WebControls.ImageButton imgPopup2;
    protected global::AjaxControlToolkit.CalendarExtender CalendarExtender2;
    protected global::System.Web.UI.WebControls.Button btnCompare;
    protected global::System.Web.UI.WebControls.Button btnRefresh;
    protected global::System.Web.UI.WebControls.DropDownList DropDownList;
    protected global::System.Web.UI.WebControls.TextBox searchText;
    protected global::System.Web.UI.WebControls.Button SearchButton;
    protected global::System.Web.UI.WebControls.Button ButtonClear;
    protected global::System.Web.UI.WebControls.GridView GridView1;
    protected global::System.Web.UI.WebControls.Panel Panel1;
    protected global::System.Web.UI.WebControls.Label lblValues;
    protected global::System.Web.UI.WebControls.Label lblCompValue;
    protected global::System.Web.UI.WebControls.GridView GridView2;
    protected global::System.Web.UI.WebControls.Button btn_EXCEL;
    protected global::System.Web.UI.WebControls.Button btn_CSV;
    protected global::System.Web.UI.WebControls.Panel Panel2;
}
