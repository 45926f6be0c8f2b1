using System;
using System.Web;

public static class WebGlobalVariables
{
    /// <summary>
    /// Kept in the user's session; it starts empty, not null.
    /// </summary>
    public static String reOrderJsonData
    {
        get { return (HttpContext.Current.Session["reOrderJsonData"] as String) ?? ""; }
        set { HttpContext.Current.Session["reOrderJsonData"] = value; }
    }
}
