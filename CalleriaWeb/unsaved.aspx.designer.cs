public partial class unsaved
{
    protected global::System.Web.UI.ScriptManager ScriptManager1;
    protected global::System.Web.UI.WebControls.Label lblErrorMsg;
    protected global::System.Web.UI.HtmlControls.HtmlButton Toggle;
    protected global::System.Web.UI.WebControls.Label lblCustName;
    protected global::System.Web.UI.WebControls.ImageButton ImageButton3;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl CustmerInfo;
    protected global::System.Web.UI.WebControls.TextBox CustomerName;
    protected global::System.Web.UI.WebControls.TextBox txtCustomerCode;
    protected global::System.Web.UI.WebControls.Button btnViewData;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl Formtxt;
    protected global::System.Web.UI.WebControls.TextBox SetCustomerName;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl Formctrl;
    protected global::System.Web.UI.WebControls.Label IblAddress;
    protected global::System.Web.UI.WebControls.Label IblCreditLimit;
    protected global::System.Web.UI.WebControls.Label IblDays;
    protected global::System.Web.UI.WebControls.Label IblCrDays;
    protected global::System.Web.UI.WebControls.Label IblPhone;
    protected global::System.Web.UI.WebControls.Label IblBalance;
    protected global::System.Web.UI.WebControls.Label IblBalanceAmt;
    protected global::System.Web.UI.WebControls.Label IblSalesMan;
    protected global::System.Web.UI.WebControls.Label IblTotalQty;
    protected global::System.Web.UI.WebControls.GridView GridView1;
    protected global::System.Web.UI.WebControls.Panel Panel1;
}
