using System.Data;

/// <summary>
/// The lines of one web order (sales order detail with the product's name, rates, tax, company and
/// stock), and the cart rows a reorder puts in the order cookie.
/// </summary>
public class OrderItem
{
    /// <summary>orderKey: "seqno;tranyear;companyid" of the order.</summary>
    public DataSet getList(string orderKey, string connectionString)
    {
        return WebCommon.refreshdata("select sod_sno as Row_Number, sod.sod_product_code as Product_Code, pm.Prod_Name as Product_Name, sod.sod_qty as Quantity, sod.sod_free as Free, pm.prod_offer as Offer, pm.prod_recent_salrate as Price, pm.prod_recent_mrp as MRP, (pm.prod_recent_salrate * sod.sod_qty) as total, (((pm.prod_recent_salrate * sod.sod_qty) * pm.Prod_Tax_vat) /100) as Tax, pm.Prod_CompanyID as CompanyID, pm.Prod_totalstock as Stock, sod.sod_billno, sod.sod_tranyear , sod.sod_CompanyID from SalesOrder_detail as sod inner join Product_Master as pm on pm.Prod_Code=sod.sod_product_code where sod.sod_seqno=@arg0 and sod.sod_tranyear=@arg1 and sod.sod_CompanyID = @arg2",
            orderKey.Split(';'), connectionString);
    }

    /// <summary>The order lines as cart rows: C product code, Q quantity.</summary>
    public DataTable SetCAndQColumn(DataTable orderLines)
    {
        DataTable cart = new DataView(orderLines).ToTable("Selected", false, "Product_Code", "Quantity");
        cart.Columns["Product_Code"].ColumnName = "C";
        cart.Columns["Quantity"].ColumnName = "Q";
        return cart;
    }
}
