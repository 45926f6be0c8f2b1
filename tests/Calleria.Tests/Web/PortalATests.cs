using System.Collections.Generic;
using Calleria.Tests.Support;
using Xunit;

namespace Calleria.Tests.Web
{
    // Portal A through the served site, as a browser: login, dashboard, settings pages.
    public class PortalATests
    {
        /// <summary>
        /// Login.aspx is fetched first so its hidden fields are read and posted back; redirects are
        /// followed, so Url shows where the login landed.
        /// </summary>
        static WebForm Login(string user, string password)
        {
            var web = new WebForm(WebSite.Root);
            web.Get("Login.aspx");
            web.Post("btnLogin", changes: new Dictionary<string, string> { { "txtUserID", user }, { "txtPwd", password } });
            return web;
        }

        [Fact] // The user lands on the dashboard with the menu of their rights, their
               // user box and their first dashboard report's grid
        public void LoginLandsOnDashboardWithMenuAndReport()
        {
            var web = Login("asha", "pw5");
            Assert.EndsWith("dashboard.aspx", web.Url);
            Assert.Contains(">Sales by rep</a>", web.Html);
            Assert.Contains("User Name : Asha", web.Html);
            Assert.Contains("Asha</a></td>", web.Html);
            Assert.Contains("Grand Total", web.Html);

            // The logout link is found by its logout icon; after following it, the dashboard must
            // redirect to Login.aspx, showing the session has ended.
            web.Get(System.Text.RegularExpressions.Regex.Match(web.Html, "<a href=\"([^\"]+)\"><span class=\"glyphicon glyphicon-logout\"").Groups[1].Value);
            web.Get("dashboard.aspx");
            Assert.EndsWith("Login.aspx", web.Url);

            // A client without cookies is also sent back to Login.aspx.
            var signedOut = new WebForm(WebSite.Root);
            signedOut.Get("dashboard.aspx");
            Assert.EndsWith("Login.aspx", signedOut.Url);
        }

        /// <summary>
        /// Unknown user, wrong password and a deactivated user each stay on Login.aspx with their
        /// message in a span.
        /// </summary>
        [Theory] // Refusals
        [InlineData("nobody", "pw5", "Invalid User")]
        [InlineData("asha", "wrong", "Invalid password")]
        [InlineData("ravi", "pw6", "Login portal deactivated.")]
        public void LoginRefusesWithMessage(string user, string password, string message)
        {
            var web = Login(user, password);
            Assert.EndsWith("Login.aspx", web.Url);
            Assert.Contains(">" + message + "</span>", web.Html);
        }

        [Fact] // A report button posts back and shows its grid (column group, formats, a decimal's
               // scale); a linked cell opens the linked report with the row's value
        public void DashboardButtonShowsItsGridAndLinks()
        {
            var web = Login("asha", "pw5");
            // Report 903's button shows a decimal at scale 2 (5.00); report 901's shows its column
            // group and the formatted amount.
            web.Post(target: web.LinkTarget("$lnkb_903"));
            Assert.Contains(">5.00</td>", web.Html);
            web.Post(target: web.LinkTarget("$lnkb_901"));
            Assert.Contains(">Sales team</td>", web.Html);
            Assert.Contains(">Amount</th>", web.Html);
            Assert.Contains("13,657.50</td>", web.Html);
            // The argument names column rep_name and row 0; the reply is a script opening report
            // 902 with that row's value in the query string.
            web.Post(target: "ctl00$ContentPlaceHolder1$gvReportDetail", argument: "rep_name$0");
            Assert.StartsWith("<script type='text/javascript'>window.open('dashboard.aspx?ReportId=902&", web.Html);
            Assert.Contains("&rep_name=Asha'", web.Html);
        }

        [Fact] // Rights given to a user of a designation, then deleted
        public void MenuSettingsSavesAndDeletesAUsersRights()
        {
            var web = Login("asha", "pw5");
            web.Get("MenuSettings.aspx");
            // Posting the drop-down as its own target raises its auto-postback, which fills the
            // user grid for designation 42.
            web.Post(target: web.Name("$ddlUserType"), changes: new Dictionary<string, string> { { web.Name("$ddlUserType"), "42" } });
            Assert.Contains("Ravi", web.Html);
            // Ticks the first user row (ctl02, the first data row after the header) and two menu
            // rows, so the save stores two rows for user 9106.
            var ticks = new Dictionary<string, string> { { web.Name("gvUserInfo$ctl02$chkRowUser"), "on" } };
            foreach (var row in new[] { "ctl02", "ctl03" }) ticks[web.Name("gvMenuList$" + row + "$chkRowMenu")] = "on";
            web.Post("ctl00$ContentPlaceHolder1$btnSave", changes: ticks);
            Assert.Contains("Menu Settings Changed Successfully", web.Html);
            Assert.Equal(2, SqlStandIn.Query("select * from web_report_user_menu where wrum_user_id=9106 and wrum_user_designation_id=42").Rows.Count);

            // The grid is reloaded for designation 42 before the delete link is clicked;
            // afterwards user 9106 has no rows under any designation.
            web.Post(target: web.Name("$ddlUserType"), changes: new Dictionary<string, string> { { web.Name("$ddlUserType"), "42" } });
            web.Post(target: web.LinkTarget("gvUserInfo$ctl02$lnkDelete"));
            Assert.Equal(0, SqlStandIn.Query("select * from web_report_user_menu where wrum_user_id=9106").Rows.Count);
        }

        [Fact] // A column header colour saved for a report paints that column's header only, then
               // reset to the default; two columns given the same order are refused
        public void GridColorSettingsSavesAndResetsAColour()
        {
            var web = Login("asha", "pw5");
            web.Get("GridColorSettings.aspx");
            web.Post(target: web.LinkTarget("gvReportTitle$ctl02$lnkReport"));
            web.Post(target: web.LinkTarget("$lnkColumn"));
            Assert.Contains("Amount", web.Html);
            // Ticks the second column row (ctl03) with font colour ff0000, saved as "#ff0000"; a
            // fresh login shows Amount red while Name keeps white.
            web.Post("ctl00$ContentPlaceHolder1$btnSave", changes: new Dictionary<string, string>
            {
                { web.Name("gvReport$ctl03$chkReportColumns"), "on" }, { web.Name("$txtFontColorM"), "ff0000" }
            });
            Assert.Equal("#ff0000", SqlStandIn.Query("select wgps_fore_color from web_grid_properties_setting where wgps_wrh_id=901 and wgps_child_id=9012 and wgps_type='CH'").Rows[0][0]);
            string dashboard = Login("asha", "pw5").Html;
            Assert.Contains("color:Red;\">Amount</th>", dashboard);
            Assert.Contains("color:White;\">Name</th>", dashboard);

            // Bold saved once stays when a later save changes only the back colour.
            web.Post(target: web.LinkTarget("$lnkColumn"));
            // Bold is ticked through its own auto-postback and saved, then a later save sets only
            // the back colour; both must be in the stored row.
            web.Post(target: web.Name("$chkBoldM"), changes: new Dictionary<string, string> { { web.Name("$chkBoldM"), "on" } });
            web.Post("ctl00$ContentPlaceHolder1$btnSave", changes: new Dictionary<string, string> { { web.Name("gvReport$ctl03$chkReportColumns"), "on" } });
            web.Post(target: web.LinkTarget("$lnkColumn"));
            web.Post("ctl00$ContentPlaceHolder1$btnSave", changes: new Dictionary<string, string>
            {
                { web.Name("gvReport$ctl03$chkReportColumns"), "on" }, { web.Name("$txtBackColorM"), "00ff00" }
            });
            Assert.Equal(new object[] { true, "#00ff00" }, SqlStandIn.Query("select wgps_font_bold, wgps_back_color from web_grid_properties_setting where wgps_wrh_id=901 and wgps_child_id=9012 and wgps_type='CH'").Rows[0].ItemArray);

            // The reset deletes every setting row of report 901.
            web.Post("ctl00$ContentPlaceHolder1$btnResetDefaultSetting");
            Assert.Equal(0, SqlStandIn.Query("select * from web_grid_properties_setting where wgps_wrh_id=901").Rows.Count);

            web.Post("ctl00$ContentPlaceHolder1$btnColumnSettings");
            web.Post(target: web.LinkTarget("$lnkColumnAlign"));
            // Giving the second column order 1 clashes with another column's order, so the save is
            // refused.
            web.Post("ctl00$ContentPlaceHolder1$btnSave", changes: new Dictionary<string, string> { { web.Name("gvCustomColumn$ctl03$ddlOrder"), "1" } });
            Assert.Contains("Duplicate value not allowed", web.Html);
        }

        [Fact]
        public void DashboardSettingsOpens()
        {
            // Only checks that the page opens with its title and the user's name.
            var web = Login("asha", "pw5");
            web.Get("DashboardSettings.aspx");
            Assert.Contains("Dashboard Settings", web.Html);
            Assert.Contains("User Name : Asha", web.Html);
        }
    }
}
