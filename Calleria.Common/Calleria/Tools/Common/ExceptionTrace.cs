using System;

namespace Calleria.Tools.Common
{
    public static class ExceptionTrace
    {
        /// <summary>The exception's type, message, inner exceptions and stack trace as one text.</summary>
        public static string Trace(Exception ex)
        {
            return ex == null ? "" : ex.ToString();
        }
    }
}
