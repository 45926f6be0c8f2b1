using System.Windows;
using System.Windows.Controls;

namespace TextBoxWatermarked
{
    /// <summary>A text box that shows a hint (Watermark) while empty; SelectAll set selects its text on focus.</summary>
    public class WatermarkTextBox : TextBox
    {
        public string Watermark { get; set; }

        public new bool SelectAll { get; set; }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
            if (SelectAll)
            {
                base.SelectAll();
            }
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            ToolTip = string.IsNullOrEmpty(Text) ? Watermark : null;
        }
    }
}
