using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace TransactionsModel
{
    /// <summary>A text column of the entry grid that carries the tran_dtl column name it shows.</summary>
    public class ExDataGridTextColumn : Microsoft.Windows.Controls.DataGridTextColumn
    {
        public static readonly DependencyProperty NameProperty = DependencyProperty.Register("Name", typeof(string), typeof(ExDataGridTextColumn), new PropertyMetadata(""));
    }
}

namespace TransactionsModel
{
    /// <summary>Shows an expiry date as MM/yy and reads MM/yy back as the first of that month.</summary>
    public class MonthYearFormat : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            DateTime date;
            string text = System.Convert.ToString(value);
            return DateTime.TryParseExact(text, new[] { "dd/MM/yyyy", "MM/yyyy", "yyyy-MM-dd", "dd/MM/yyyy HH:mm:ss" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out date) ? date.ToString("MM/yy") : text;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            DateTime date;
            string text = System.Convert.ToString(value);
            return DateTime.TryParseExact(text, "MM/yy", CultureInfo.InvariantCulture, DateTimeStyles.None, out date) ? date.ToString("dd/MM/yyyy") : text;
        }
    }
}
