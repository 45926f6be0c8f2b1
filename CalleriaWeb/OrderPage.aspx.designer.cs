public partial class OrderPage
{
    protected global::System.Web.UI.ScriptManager ScriptManager1;
    protected global::System.Web.UI.WebControls.Label lblError;
    protected global::System.Web.UI.WebControls.Label lblErrorMsg;
    protected global::System.Web.UI.WebControls.TextBox txtCustomerCode;
    protected global::System.Web.UI.WebControls.TextBox Product;
    protected global::System.Web.UI.WebControls.TextBox txtProductCode;
    protected global::System.Web.UI.WebControls.TextBox txtQuantity;
    protected global::System.Web.UI.WebControls.Button btnAdd;
    protected global::System.Web.UI.WebControls.GridView gvProducts;
    protected global::System.Web.UI.WebControls.Label IblTotalItem;
    protected global::System.Web.UI.WebControls.Label IblTotalQty;
    protected global::System.Web.UI.WebControls.Label lblOrderValue;
    protected global::System.Web.UI.WebControls.Label lblstockorder;
    protected global::System.Web.UI.WebControls.Label lblstockorder1;
    protected global::System.Web.UI.WebControls.Button btnPlaceOrder;
    protected global::System.Web.UI.WebControls.Button btnDelete;
}
