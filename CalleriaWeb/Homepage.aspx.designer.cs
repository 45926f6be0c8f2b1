public partial class Homepage
{
    protected global::System.Web.UI.WebControls.Label lbltoday;
    protected global::System.Web.UI.WebControls.Label lblyesterday;
    protected global::System.Web.UI.WebControls.Label lblThisWeekcount;
    protected global::System.Web.UI.WebControls.Label lblFrmTocount;
    protected global::System.Web.UI.WebControls.Label lblInvoice;
    protected global::System.Web.UI.WebControls.Label lbloutstand;
    protected global::System.Web.UI.WebControls.Label lblunsaved;
}
