using System;
using System.Web;

public static class WebGlobalVariables
{
    /// <summary>
    /// Static, so every request and user shares one value; it starts empty, not null.
    /// </summary>
    public static String reOrderJsonData = "";
}
