// Stand-in for AjaxControlToolkit (the package is not served here): ToolkitScriptManager is the
// page's ScriptManager, and CalendarExtender shows on its target text box the Format the date is
// typed in (e.g. dd/MM/yyyy, which the pages parse); it has no popup calendar.
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace AjaxControlToolkit
{
    public class ToolkitScriptManager : ScriptManager
    {
    }

    public class CalendarExtender : Control
    {
        public string TargetControlID { get; set; }
        public string Format { get; set; } = "d";
        public string PopupButtonID { get; set; }
        public string CssClass { get; set; }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            TextBox target = NamingContainer.FindControl(TargetControlID) as TextBox;
            if (target != null)
            {
                target.Attributes["placeholder"] = Format;
                target.Attributes["title"] = Format;
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
        }
    }
}
