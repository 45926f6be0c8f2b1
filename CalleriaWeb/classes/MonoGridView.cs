using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace CalleriaWeb.classes
{
    /// <summary>
    /// The site's GridView where Mono's differs from .NET's in what the pages rely on
    /// (cw:MonoGridView in the markup):
    /// - Mono takes the CommandArgument of a "Select" command as the row index and throws when it is
    ///   not a number; .NET takes the row the button stands in. The order lists' Select buttons carry
    ///   "seqno;tranyear;companyid" or the invoice XML: for such a command this raises RowCommand and
    ///   then selects the button's row, as .NET does.
    /// - Mono's HeaderRow is the first header-type row of the table; .NET's is the header the grid
    ///   made. The dashboard inserts its column-group row above that header: this returns the grid's
    ///   own header (row index -1), as .NET does.
    /// </summary>
    public class MonoGridView : GridView
    {
        public override GridViewRow HeaderRow
        {
            get
            {
                GridViewRow header = base.HeaderRow;
                if (header == null || header.RowIndex == -1 || Controls.Count.Equals(0))
                {
                    return header;
                }
                foreach (Control control in Controls[0].Controls)
                {
                    GridViewRow row = control as GridViewRow;
                    if (row != null && row.RowType == DataControlRowType.Header && row.RowIndex == -1)
                    {
                        return row;
                    }
                }
                return header;
            }
        }

        protected override bool OnBubbleEvent(object source, EventArgs e)
        {
            GridViewCommandEventArgs args = e as GridViewCommandEventArgs;
            int index;
            if (args == null || !args.CommandName.Equals("Select") || int.TryParse(Convert.ToString(args.CommandArgument), out index))
            {
                return base.OnBubbleEvent(source, e);
            }
            OnRowCommand(args);
            Control button = args.CommandSource as Control;
            GridViewRow row = button == null ? null : button.NamingContainer as GridViewRow;
            if (row != null)
            {
                GridViewSelectEventArgs selecting = new GridViewSelectEventArgs(row.RowIndex);
                OnSelectedIndexChanging(selecting);
                if (!selecting.Cancel)
                {
                    SelectedIndex = selecting.NewSelectedIndex;
                    OnSelectedIndexChanged(EventArgs.Empty);
                }
            }
            return true;
        }
    }
}
