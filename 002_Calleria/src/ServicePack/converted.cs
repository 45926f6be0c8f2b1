/*
 * Converts strings to decimal or Int64, returning 0 for null or empty input; other text goes to
 * Convert with the current culture, so non-numeric text throws FormatException.
 */
using System;

namespace Calleria.ServicePack
{
    public static class Converted
    {
        public static Decimal convertStringToDecimal(String value)
        {
            if (value != null)
                if (!value.Equals(""))
                    return Convert.ToDecimal(value);
                else
                    return 0;
            else
                return 0;
        }

        public static Int64 convertStringToLong(String value)
        {
            if (value != null)
                if (!value.Equals(""))
                    return Convert.ToInt64(value);
                else
                    return 0;
            else
                return 0;
        }
    }
}
