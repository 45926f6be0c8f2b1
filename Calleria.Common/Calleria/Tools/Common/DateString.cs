using System;
using System.Globalization;

namespace Calleria.Tools.Common
{
    public static class DateString
    {
        private static readonly string[] formats = { "dd/MM/yyyy", "dd-MM-yyyy", "dd.MM.yyyy", "yyyy-MM-dd", "yyyy/MM/dd", "dd/MM/yyyy HH:mm:ss", "dd-MM-yyyy HH:mm:ss", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-ddTHH:mm:ss.fff", "yyyyMMdd" };

        /// <summary>A date given by an outside system (day first, or ISO) as yyyy-MM-dd; text that is no date comes back unchanged.</summary>
        public static string validate(string dateText)
        {
            DateTime date;
            if (DateTime.TryParseExact((dateText ?? "").Trim(), formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
            {
                return date.ToString("yyyy-MM-dd");
            }
            return dateText;
        }
    }
}
