using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace GarreDor.Common
{
    /// <summary>Conversions, visual-tree lookups and keystroke checks of the entry grid.</summary>
    public static class CommonUtil
    {
        public static decimal ConvertToDecimal(object value)
        {
            decimal d;
            return decimal.TryParse(Convert.ToString(value), NumberStyles.Any, CultureInfo.InvariantCulture, out d) ? d : 0;
        }

        public static int ConvertToInt(object value)
        {
            return (int)Math.Truncate(ConvertToDecimal(value));
        }

        public static double ConvertToDouble(object value)
        {
            return (double)ConvertToDecimal(value);
        }

        /// <summary>The first child of type T under parent whose Name is childName (any name when childName is empty).</summary>
        public static T FindChild<T>(DependencyObject parent, string childName) where T : FrameworkElement
        {
            if (parent == null)
            {
                return null;
            }
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                T found = child as T;
                if (found != null && (string.IsNullOrEmpty(childName) || found.Name == childName))
                {
                    return found;
                }
                found = FindChild<T>(child, childName);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>Appends the error to ErrorLog.txt in the install folder.</summary>
        public static void WriteErrorLog(Exception ex)
        {
            try
            {
                File.AppendAllText(Path.Combine(GlobalVariables.installpath ?? "", "ErrorLog.txt"), DateTime.Now + " " + ex + Environment.NewLine);
            }
            catch
            {
            }
        }

        public static void WriteErrorLog(string source, string error)
        {
            WriteErrorLog(new Exception(source + ": " + error));
        }

        private static bool IsDigitKey(Key key)
        {
            return (key >= Key.D0 && key <= Key.D9) || (key >= Key.NumPad0 && key <= Key.NumPad9);
        }

        private static bool IsEditKey(Key key)
        {
            return key == Key.Back || key == Key.Delete || key == Key.Tab || key == Key.Left || key == Key.Right || key == Key.Return;
        }

        public static bool CheckIsInteger(KeyEventArgs e)
        {
            return IsDigitKey(e.Key) || IsEditKey(e.Key) || e.Key == Key.OemMinus || e.Key == Key.Subtract;
        }

        /// <summary>Digits only; no sign when unsigned.</summary>
        public static bool CheckIsInteger(TextBox textBox, KeyEventArgs e, bool unsigned)
        {
            return IsDigitKey(e.Key) || IsEditKey(e.Key) || (!unsigned && (e.Key == Key.OemMinus || e.Key == Key.Subtract) && textBox.CaretIndex == 0);
        }

        /// <summary>Digits and one decimal point; a leading minus unless unsigned.</summary>
        public static bool CheckIsNumber(TextBox textBox, KeyEventArgs e, bool unsigned = false)
        {
            if ((e.Key == Key.OemPeriod || e.Key == Key.Decimal) && textBox != null)
            {
                return !textBox.Text.Contains(".");
            }
            return CheckIsInteger(textBox, e, unsigned);
        }

        /// <summary>Digits and the / of a date.</summary>
        public static bool CheckIsDate(KeyEventArgs e)
        {
            return IsDigitKey(e.Key) || IsEditKey(e.Key) || e.Key == Key.Oem2 || e.Key == Key.Divide;
        }

        private static string NewText(TextBox textBox, string typed)
        {
            if (textBox == null)
            {
                return typed;
            }
            string text = textBox.Text.Remove(textBox.SelectionStart, textBox.SelectionLength);
            return text.Insert(Math.Min(textBox.CaretIndex, text.Length), typed);
        }

        /// <summary>True when the typed text makes the value longer than maxLength characters.</summary>
        public static bool CheckIsExceedMaxLenght(TextBox textBox, string maxLength, string typed)
        {
            int max = ConvertToInt(maxLength);
            return max <= 0 || NewText(textBox, typed).Length <= max;
        }

        /// <summary>True (refuse) when the typed text is not a number, goes over maxValue or has more than decimalPlace decimals.</summary>
        public static bool CheckIsExceedMaxValue(TextBox textBox, string maxValue, string typed, int decimalPlace)
        {
            string text = NewText(textBox, typed);
            decimal value;
            if (!decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out value))
            {
                return text != "-" && text != ".";
            }
            int dot = text.IndexOf('.');
            if (dot >= 0 && text.Length - dot - 1 > decimalPlace)
            {
                return true;
            }
            return ConvertToDecimal(maxValue) > 0 && value > ConvertToDecimal(maxValue);
        }

        /// <summary>True while the text can still become a dd/MM/yyyy date.</summary>
        public static bool IsValidDate(TextBox textBox, string typed)
        {
            return Fits(NewText(textBox, typed), "00/00/0000");
        }

        /// <summary>True while the text can still become an MM/yy month and year.</summary>
        public static bool IsValidMonthYear(TextBox textBox, string typed, string columnType)
        {
            return Fits(NewText(textBox, typed), "00/00");
        }

        private static bool Fits(string text, string mask)
        {
            if (text.Length > mask.Length)
            {
                return false;
            }
            for (int i = 0; i < text.Length; i++)
            {
                if (mask[i] == '0' ? !char.IsDigit(text[i]) : text[i] != mask[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>A dd/MM/yyyy bill date as a date (today when it is not one).</summary>
        public static DateTime GetDate(string date)
        {
            DateTime d;
            return DateTime.TryParseExact(date, new[] { "dd/MM/yyyy", "d/M/yyyy", "yyyy-MM-dd" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out d) ? d : DateTime.Today;
        }

        /// <summary>The zero-rate tax codes (tax_vat and tax_CGST 0) for purchase ("P") or sales ("S"); for a CST party the CST (type 2) ones.</summary>
        public static DataTable GetZeroTax(string taxFor, bool isCstCustomer)
        {
            return new DatabaseUtil().ExecuteQuery("select * from tax_master where tax_vat=0 and tax_CGST=0 and tax_taxfor='" + taxFor.Replace("'", "''") + "' and tax_type" + (isCstCustomer ? "=2" : "<>2"), false);
        }
    }
}
