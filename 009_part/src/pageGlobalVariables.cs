/*
 * Holds two DataTables, a from/to date string pair defaulting to 01/01/1900, and a download file
 * name.
 */
using System.Web;
using System.Data;

public class pageGlobalVariables
{
    public DataTable dtDetail;
    public DataTable dtHeader;
    public string fromDate = "01/01/1900";
    public string toDate = "01/01/1900";
    public string downloadFileName = "";

    public pageGlobalVariables()
        : base()
    {
    }
}
