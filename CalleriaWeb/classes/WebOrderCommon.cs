using System;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;

/// <summary>The web-order pages' helpers: grid search, dates typed as dd/MM/yyyy, and queries with @argN values.</summary>
public static class WebCommon
{
    public enum givenDateFormat { ddMMyyyy }

    /// <summary>
    /// The rows whose column (any column when the column is "Please select..." or unknown) holds
    /// the text, ignoring case; all rows for a blank text.
    /// </summary>
    public static DataTable searchDataTable(DataTable dt, string column, string text)
    {
        string search = (text ?? "").Trim();
        if (dt == null || search.Length.Equals(0))
        {
            return dt;
        }
        DataColumn[] columns = dt.Columns.Contains(column) ? new[] { dt.Columns[column] } : dt.Columns.Cast<DataColumn>().ToArray();
        DataTable found = dt.Clone();
        foreach (DataRow row in dt.Rows)
        {
            if (columns.Any(c => Convert.ToString(row[c]).IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0))
            {
                found.ImportRow(row);
            }
        }
        return found;
    }

    public static DateTime DateStringToDate(string date)
    {
        return DateStringToDate(date, givenDateFormat.ddMMyyyy);
    }

    public static DateTime DateStringToDate(string date, givenDateFormat format)
    {
        return DateTime.ParseExact(date.Trim().Replace("-", "/"), new[] { "dd/MM/yyyy", "d/M/yyyy" }, CultureInfo.InvariantCulture, DateTimeStyles.None);
    }

    /// <summary>
    /// Runs the query with args[i] as parameter @argi (a quoted '@argi' is the same parameter) and
    /// returns its result sets.
    /// </summary>
    public static DataSet refreshdata(string query, string[] args, string connectionString)
    {
        using (SqlConnection con = new SqlConnection(connectionString))
        using (SqlCommand cmd = new SqlCommand(query, con))
        {
            for (int i = args.Length - 1; i >= 0; i--)
            {
                cmd.CommandText = cmd.CommandText.Replace("'@arg" + i + "'", "@arg" + i);
                cmd.Parameters.AddWithValue("@arg" + i, args[i]);
            }
            DataSet ds = new DataSet();
            new SqlDataAdapter(cmd).Fill(ds);
            return ds;
        }
    }
}
