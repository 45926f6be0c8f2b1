// The 010 InvoiceBill designer (compiled beside this) holds the other controls.
public partial class InvoiceBill
{
    protected global::System.Web.UI.WebControls.Label lblDate;
    protected global::System.Web.UI.WebControls.Label lblAmount;
}
