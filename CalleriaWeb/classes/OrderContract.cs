using System;

/// <summary>One order line of the cart as OrderPage places it (one SaveData transaction per product company).</summary>
public class OrderContract
{
    public int BillNo;
    public int Custcompanyid;
    public int CustomerCode;
    public DateTime DateTime;
    public int OrderCount;
    public int OrderNo;
    public string OrderRemark;
    public int prodcompanyid;
    public int ProductCode;
    public double ProductMRP;
    public double ProductSaleRate;
    public int UserId;
}
