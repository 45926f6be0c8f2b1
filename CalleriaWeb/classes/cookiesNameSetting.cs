/// <summary>
/// Names of the web-order cookies: the cart (JSON rows of product code C and quantity Q, read by
/// OrderPage) and the status of the last placed order.
/// </summary>
public static class cookiesNameSetting
{
    public static string cookieName = "DORREZOOrderData";
    public static string placedOrderStatusCookieName = "DORREZOPlacedOrderStatus";
}
