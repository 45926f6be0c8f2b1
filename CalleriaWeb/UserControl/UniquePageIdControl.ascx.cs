/*
 * Reading PageUniqueId lazily creates a GUID and stores it in ViewState, and State turns that id
 * into a session key, creating an empty PageState on first use. The typed grid and table
 * properties all go through Get and Set on that PageState's Values dictionary. The two lists are
 * handed out directly, so callers add to them in place. The id has to be read before view state is
 * saved on the first request. Otherwise it does not reach the next postback, and that postback
 * gets a new id with empty state.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web.UI.WebControls;

/// <summary>
/// Gives a page instance (one open browser page) its own id, kept in view state, and keeps that
/// page's report state under the id in the session, so that it survives postbacks: the screen
/// controls and variables, the report grids and the report's tables.
/// </summary>
public partial class UserControl_UniquePageIdControl : System.Web.UI.UserControl
{
    private class PageState
    {
        /// <summary>
        /// Name/value pairs with no uniqueness check, so the same name can appear more than once.
        /// </summary>
        public List<Tuple<string, object>> ScreenControls = new List<Tuple<string, object>>();
        public List<Tuple<string, object>> ScreenVariable = new List<Tuple<string, object>>();
        /// <summary>
        /// Keyed by the property name that Set is called from.
        /// </summary>
        public Dictionary<string, object> Values = new Dictionary<string, object>();
    }

    public string PageUniqueId
    {
        get
        {
            // The "as" cast gives null when nothing is stored yet, which starts a new id.
            string id = ViewState["PageUniqueId"] as string;
            if (id == null)
            {
                // The "N" format gives 32 hex digits with no hyphens.
                id = Guid.NewGuid().ToString("N");
                ViewState["PageUniqueId"] = id;
            }
            return id;
        }
    }

    private PageState State
    {
        get
        {
            // Two open tabs of the same page carry different ids, so each gets its own PageState
            // under its own key.
            string key = "UniquePageId_" + PageUniqueId;
            PageState state = Session[key] as PageState;
            if (state == null)
            {
                state = new PageState();
                Session[key] = state;
            }
            return state;
        }
    }

    private T Get<T>(string name) where T : class
    {
        object value;
        // Returns null both for a name never set and for one set to null.
        return State.Values.TryGetValue(name, out value) ? (T)value : null;
    }

    private void Set(string name, object value)
    {
        State.Values[name] = value;
    }

    public List<Tuple<string, object>> ScreenControls { get { return State.ScreenControls; } }
    public List<Tuple<string, object>> ScreenVariable { get { return State.ScreenVariable; } }

    /// <summary>The value of the screen variable of that name (any case); null if none.</summary>
    public object getScreenVariableValue(string name)
    {
        // This is a linear scan, and with duplicate names the first one added wins.
        foreach (Tuple<string, object> variable in ScreenVariable)
        {
            if (variable.Item1.Equals(name, StringComparison.OrdinalIgnoreCase))
            {
                return variable.Item2;
            }
        }
        return null;
    }

    /// <summary>
    /// The key strings match the property names exactly, spelling included, so renaming one side
    /// alone loses the stored value.
    /// </summary>
    public GridView OrginalPageGridView { get { return Get<GridView>("OrginalPageGridView"); } set { Set("OrginalPageGridView", value); } }
    public GridView PageGridView { get { return Get<GridView>("PageGridView"); } set { Set("PageGridView", value); } }
    public DataTable ReportResultDataTable { get { return Get<DataTable>("ReportResultDataTable"); } set { Set("ReportResultDataTable", value); } }
    public DataTable OrgionalReportResultDataTable { get { return Get<DataTable>("OrgionalReportResultDataTable"); } set { Set("OrgionalReportResultDataTable", value); } }
    public DataTable ReportHeaderDataTable { get { return Get<DataTable>("ReportHeaderDataTable"); } set { Set("ReportHeaderDataTable", value); } }
    public DataTable ReportDetailDataTable { get { return Get<DataTable>("ReportDetailDataTable"); } set { Set("ReportDetailDataTable", value); } }
    public DataTable ReportLinkPageDataTable { get { return Get<DataTable>("ReportLinkPageDataTable"); } set { Set("ReportLinkPageDataTable", value); } }
    public DataTable ReportLinkPageGroupDataTable { get { return Get<DataTable>("ReportLinkPageGroupDataTable"); } set { Set("ReportLinkPageGroupDataTable", value); } }
    public DataTable ReportGridColumnGroupHeaderDataTable { get { return Get<DataTable>("ReportGridColumnGroupHeaderDataTable"); } set { Set("ReportGridColumnGroupHeaderDataTable", value); } }
    public DataTable ReportGridPropertiesDataTable { get { return Get<DataTable>("ReportGridPropertiesDataTable"); } set { Set("ReportGridPropertiesDataTable", value); } }
}
