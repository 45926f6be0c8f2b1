/*
 * Builds the HTML of the dashboard's navigation bar and writes it into webmenu on the first,
 * uncached load. GetMenuData redirects to Login.aspx when no userid is in the session. Otherwise
 * it loads the user's menu rows and walks the root rows in wrm_order. AddChildItems recursively
 * appends each row's subtree to one list of lines shared by ref. addLoginDetail then appends a
 * user drop-down holding the logout link, and the lines are joined with newlines.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

public partial class MasterPage : System.Web.UI.MasterPage
{
    protected void Page_Load(object sender, EventArgs e)
    {
        if (!this.IsPostBack)
        {
            // These three settings stop the browser from reusing a stored copy of the menu page,
            // for example after logging out.
            Response.Cache.SetCacheability(HttpCacheability.NoCache);
            Response.Cache.SetExpires(DateTime.UtcNow.AddHours(-1));
            Response.Cache.SetNoStore();
            webmenu.InnerHtml = GetMenuData();
        }
      
    }
    /// <summary>
    /// Wraps a value in double quotes for use as an HTML attribute value, without escaping it.
    /// </summary>
    private string dc(string value)
    {
        return "\"" + value + "\"";
    }
    private string GetMenuData()
    {
        /*
         <ul class="nav navbar-nav" style="margin-top:-13px;">
                 UL Start
                 
                 <li> 
	                Level one items
	                 A Li
	  
	                <ul class="dropdown-menu"> 
                          UL Second Level Start
                		   Second Level Items
                	    </ul>
                 </li>
                 ......
                 ......
               </ul>
         */

        if (Session["userid"] == null)
        {
            Response.Redirect("Login.aspx");
            return "";
        }
        String userID = Session["userid"].ToString();
        List<string> html = new List<string>();
        html.Add("<ul class=" + dc("nav navbar-nav") + "style=\"margin-top:-13px;\">");

        // The session's userid is pasted as text wherever "@userid" appears in the shared menu
        // query.
        DataTable dt = QueryExecuteObject.dataTable(webcommon.reportMenuSelectQuery.Replace("@userid", userID));

        // Only root rows are walked here; deeper rows are reached through the recursion in
        // AddChildItems.
        foreach (DataRow drParent in dt.Select("wrm_parent_id=0", "wrm_order"))
        {
            //A-Start if Parent Menu Item (<li>)
            html.Add("<li>");
            AddChildItems(dt, drParent, ref html);//Li-UL Start Level Two Menu Item
                        
        // Catcth changes in html  
            int lastIndex = html.Count - 1;
            // If the call added nothing after "<li>", the opener is dropped; otherwise the item is
            // closed.
            if (html[lastIndex].ToString().Equals("<li>"))
            {
                html.RemoveAt(lastIndex);//Remove if no second  level menu items
            }
            else
            {
                html.Add("</li>");//A End Parent Menu Item </li>   
            }
            
        }
        addLoginDetail(ref html);

        String joinHtml= string.Join(Environment.NewLine, html.ToArray());
        return  joinHtml;
    }
    private void addLoginDetail(ref List<string> html)
    {
        String userCode = Session["userid"].ToString();
        DataTable dtable = QueryExecuteObject.dataTable("execute usp_web_report_user");
        // The code is placed unquoted into the filter, so userid 17 gives "code=17", and the first
        // matching row is assumed to exist.
        DataRow[] dr = dtable.Select("code=" + userCode);
        
     
        html.Add("<ul class=" + "\"nav navbar-nav\"" + ">");
        html.Add("<li class=" + "\"dropdown\"" + ">");
        html.Add("<a class=" + "\"dropdown-toggle\"" + " data-toggle=" + "\"dropdown\"" + " style=" + "\"color:white\"" + "aria-expanded=" + "\"false\"" + "><span class=" + "\"glyphicon glyphicon-user\"" + "style=" + "\"color:yellow\"" + "></span> <b class=" + "\"caret\"" + " ></b></a>");
	    html.Add("<ul class=" + "\"dropdown-menu\"" + ">");
	    html.Add("<li>");
        html.Add("<a" + " target=" + "\"_blank\"" + ">User id : " + dr[0]["code"].ToString() + " <br/> User Name : " + dr[0]["name"].ToString() + "" + " <br/> Designation Name : " + dr[0]["designation"].ToString() + "" + "</a>");
	    html.Add("</li>");
        html.Add("<li>");
        // The logout link returns to Login.aspx with the logout query value, which clears the
        // session there.
        html.Add("<a href=" + "\"Login.aspx?logout=1\"" + "><span class=" + "\"glyphicon glyphicon-logout\"" + "></span>Logout</a>");
        html.Add("</li>");
        html.Add("</ul>");
        html.Add("</li>");
        html.Add("</ul>");
    }

    private void AddChildItems(DataTable cDataTable, DataRow drParent,ref List<string> html)
    {
        // Children are the rows whose wrm_parent_id equals this row's wrm_id, in wrm_order.
        DataRow[] drChilds =cDataTable.Select("wrm_parent_id=" + drParent["wrm_id"], "wrm_order");

        // A row with children becomes a drop-down toggle with a nested list. A row without
        // children becomes a divider, a report link or a "#" link.
        if (drChilds.Length > 0)
        {
            //A Open for Second Level Menu
            html.Add("<a href=" + dc("#") + " class=" + dc("dropdown-toggle") + " data-toggle=" + dc("dropdown") + " Style=" + dc("color:white") + ">" + drParent["wrm_name"] + "<b class=" + dc("caret") + "></b></a>");
            
            html.Add("<ul class=" + dc("dropdown-menu") + ">");
            
            foreach (DataRow drChild in drChilds)
            {
                html.Add("<li>");
                
                #region "recursive call to fetch mulit-level menu items..."
                // Each child's subtree is written inside the "<li>" just opened, so nesting
                // follows the tree's depth.
                AddChildItems(cDataTable, drChild, ref html); 
                #endregion

                int lastIndex = html.Count - 1;
                if (html[lastIndex].ToString().Equals("<li>"))
                {
                    html.RemoveAt(lastIndex);
                }
                else
                {
                    html.Add("</li>");//Close html Second Level Menu Item </li>   
                }
            }
            html.Add("</ul>");
            //A Close for Second Level Menu Item
        }
        else
        {

            // A wrm_screen_id that is not a number leaves reportID at 0, and the row then gets a
            // plain "#" link.
            Boolean isDivider = Convert.ToBoolean(drParent["wrm_isdivider"].ToString());
            int reportID = 0;
            Int32.TryParse(drParent["wrm_screen_id"].ToString(),out reportID );
            

            if (isDivider)
            {
                html.Add("<li class=" + dc("divider") + ">" + "</li>");
            }
            else
            {
                if (reportID > 0)
                {
                    List<Tuple<string, object>> _parameters = new List<Tuple<string, object>>();
                    _parameters.Add(Tuple.Create<string, object>("ReportId", reportID));
                    _parameters.Add(Tuple.Create<string, object>("UserId", Session["userid"]));

                    string _reportUrl = webcommon.getOpenFromMenuReportURL(Convert.ToInt64(reportID), _parameters,false);


                    // An empty URL becomes "#" with no target. A URL such as r.aspx?id=3 becomes
                    // href="r.aspx?id=3" target="_blank", opening in a new tab.
                    if (_reportUrl.Trim().Equals(""))
                    { _reportUrl = "#"; }
                    else
                    { _reportUrl = dc(_reportUrl) + " target=" + dc("_blank"); }

                    html.Add("<a href=" + _reportUrl + ">" + drParent["wrm_name"] + "</a>");
                }
                else
                {
                    html.Add("<a href=" + dc("#") + ">" + drParent["wrm_name"] + "</a>");
                }
            }
        }
    }
    protected void btnMenu_Click(object sender, EventArgs e)
    {
        // The menu button only redirects to the menu settings page.
        Response.Redirect("MenuSettings.aspx");
    }
}
