using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI.WebControls;

/// <summary>
/// The report engine of the web portal over the web_report_* tables: the menu, header, column,
/// link, column-group and grid-style queries the pages extend with their where clauses, a
/// report's query run with the screen variables as parameters and turned into grid rows (group
/// rows, group totals, report total), the URLs of menu and linked reports, and number formats.
/// </summary>
public static class webcommon
{
    /// <summary>Menus the user (@userid) has rights to, dividers included.</summary>
    public static string reportMenuSelectQuery = "select wrm.wrm_id, wrm.wrm_name, wrm.wrm_isdivider, wrm.wrm_parent_id, wrm.wrm_screen_id, wrm.wrm_order "
        + "from web_report_menus as wrm where wrm.wrm_visible=1 and (wrm.wrm_isdivider=1 or wrm.wrm_id in "
        + "(select wrum.wrum_menu_id from web_report_user_menu as wrum where wrum.wrum_user_id=@userid))";
    public static string reportHeaderSelectQuery = "select wrh_id, wrh_name, wrh_query, wrh_group_field, wrh_show_total, wrh_grid_width_precentage, wrh_page "
        + "from web_report_header where wrh_id>0";
    public static string reportDetailSelectQuery = "select wrd_id, wrd_wrh_id, wrd_field_name, wrd_caption, wrd_field_datatype, wrd_display_order, wrd_visible, "
        + "wrd_hide_empty_zero, wrd_currency_symbol, wrd_use_roundoff, wrd_roundoff_decimal from web_report_detail";
    public static string linkReportSelectQuery = "select wlr.wlr_id, wlr.wlr_wrh_id, wlr.wlr_wrd_id, wlr.wlr_link_wrh_id, wrd.wrd_caption, wrd.wrd_field_name "
        + "from web_link_report as wlr inner join web_report_detail as wrd on wrd.wrd_id=wlr.wlr_wrd_id";
    public static string reportColumnGroupHeaderSelectQuery = "select wcgh_id, wcgh_wrh_id, wcgh_caption, wcgh_order, wcgh_column_span_count from web_column_group_header";
    /// <summary>Grid styles of one report (@reportid), read by GridProperties.</summary>
    public static string reportGridPropertiesSettingSelectQuery = "select wgps_id, wgps_wrh_id, wgps_child_id, wgps_type, wgps_font_bold, wgps_font_italic, "
        + "wgps_fore_color, wgps_back_color from web_grid_properties_setting where wgps_wrh_id=@reportid";

    public static string getScreenCaption(int screenId)
    {
        object caption = QueryExecuteObject.ExecuteScalar("select wsc_caption from web_screen_caption where wsc_id=" + screenId);
        return caption == null ? "" : caption.ToString();
    }

    /// <summary>
    /// The page a report opens in (web_report_header.wrh_page) with the parameters as its query
    /// string; "" when the report has no page. absolute puts the application's address in front.
    /// </summary>
    public static string getOpenFromMenuReportURL(long reportId, List<Tuple<string, object>> parameters, bool absolute)
    {
        object page = QueryExecuteObject.ExecuteScalar("select wrh_page from web_report_header where wrh_id=" + reportId);
        if (page == null || page.ToString().Trim().Length.Equals(0))
        {
            return "";
        }
        string url = page.ToString().Trim() + "?" + string.Join("&", parameters.Select(p => HttpUtility.UrlEncode(p.Item1) + "=" + HttpUtility.UrlEncode(Convert.ToString(p.Item2, CultureInfo.InvariantCulture))).ToArray());
        if (absolute && HttpContext.Current != null)
        {
            url = HttpContext.Current.Request.Url.GetLeftPart(UriPartial.Authority) + HttpRuntime.AppDomainAppVirtualPath.TrimEnd('/') + "/" + url;
        }
        return url;
    }

    /// <summary>
    /// Date range of a date type: TD today, YD yesterday, TW this week (from Monday), TM this
    /// month, LM last month, TY this year (from 1 April, the financial year). Dates as yyyy-MM-dd.
    /// </summary>
    public static void getDateType(string dateType, ref string fromDate, ref string toDate)
    {
        DateTime today = DateTime.Today, from = today, to = today;
        switch (dateType)
        {
            case "YD": from = to = today.AddDays(-1); break;
            case "TW": from = today.AddDays(-(((int)today.DayOfWeek + 6) % 7)); break;
            case "TM": from = new DateTime(today.Year, today.Month, 1); break;
            case "LM": to = new DateTime(today.Year, today.Month, 1).AddDays(-1); from = new DateTime(to.Year, to.Month, 1); break;
            case "TY": from = new DateTime(today.Month >= 4 ? today.Year : today.Year - 1, 4, 1); break;
        }
        fromDate = from.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        toDate = to.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// A script opening the report linked to the clicked column (web_link_report), with the screen
    /// variables and the clicked value as parameters; "" when there is none.
    /// </summary>
    public static string getLinkReportURL(long reportId, string fieldName, DataRow row, List<Tuple<string, object>> variables)
    {
        DataTable links = QueryExecuteObject.dataTable(linkReportSelectQuery + " where wlr.wlr_wrh_id=" + reportId
            + " and wrd.wrd_field_name='" + fieldName.Replace("'", "''") + "' order by wlr.wlr_id");
        if (links.Rows.Count.Equals(0))
        {
            return "";
        }
        long linkReportId = Convert.ToInt64(links.Rows[0]["wlr_link_wrh_id"]);
        List<Tuple<string, object>> parameters = variables.Where(v => !v.Item1.Equals("ReportId", StringComparison.OrdinalIgnoreCase)).ToList();
        parameters.Insert(0, Tuple.Create("ReportId", (object)linkReportId));
        parameters.Add(Tuple.Create(fieldName, row[fieldName]));
        string url = getOpenFromMenuReportURL(linkReportId, parameters, false);
        return url.Length.Equals(0) ? "" : "<script type='text/javascript'>window.open('" + HttpUtility.JavaScriptStringEncode(url) + "','_blank');</script>";
    }

    /// <summary>Index of the column whose field or header is the name; -1 if none.</summary>
    public static int GetGridViewColumnIndex(GridView grid, string name)
    {
        for (int i = 0; i < grid.Columns.Count; i++)
        {
            BoundField bound = grid.Columns[i] as BoundField;
            if ((bound != null && name.Equals(bound.DataField, StringComparison.OrdinalIgnoreCase)) || name.Equals(grid.Columns[i].HeaderText, StringComparison.OrdinalIgnoreCase))
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Runs the report's query (web_report_header.wrh_query); each @name in it takes the screen
    /// variable of that name as a parameter. dt gets the rows as they came; the result has them
    /// with the grid's columns GroupColumn, IsGroupRow, IsGroupTotalRow, IsTotalRow: when the report
    /// groups (wrh_group_field), a group row before each group and a group total after it, and when
    /// it totals (wrh_show_total), a report total row; totals sum the "double" columns.
    /// </summary>
    public static DataTable executeReportQuery(long reportId, List<Tuple<string, object>> variables, ref DataTable dt)
    {
        DataTable header = QueryExecuteObject.dataTable(reportHeaderSelectQuery + " and wrh_id=" + reportId);
        DataRow headerRow = header.Rows[0];
        string query = headerRow["wrh_query"].ToString();
        DataTable rows = new DataTable();
        using (SqlConnection con = new SqlConnection(QueryExecuteObject.ConnectionString))
        using (SqlCommand cmd = new SqlCommand(query, con))
        {
            foreach (Match m in Regex.Matches(query, @"@(\w+)"))
            {
                Tuple<string, object> variable = variables.FirstOrDefault(v => v.Item1.Equals(m.Groups[1].Value, StringComparison.OrdinalIgnoreCase));
                if (variable != null && !cmd.Parameters.Contains(m.Value))
                {
                    cmd.Parameters.AddWithValue(m.Value, variable.Item2 ?? DBNull.Value);
                }
            }
            new SqlDataAdapter(cmd).Fill(rows);
        }
        dt = rows;

        DataTable details = QueryExecuteObject.dataTable(reportDetailSelectQuery + " where wrd_wrh_id=" + reportId + " order by wrd_display_order");
        List<string> totalFields = details.AsEnumerable().Where(r => r["wrd_field_datatype"].ToString().ToLower().Equals("double") && rows.Columns.Contains(r["wrd_field_name"].ToString()))
            .Select(r => r["wrd_field_name"].ToString()).ToList();
        string captionField = details.AsEnumerable().Select(r => r["wrd_field_name"].ToString())
            .FirstOrDefault(f => rows.Columns.Contains(f) && rows.Columns[f].DataType == typeof(string));

        DataTable result = rows.Clone();
        foreach (string field in totalFields)
        {
            result.Columns[field].ReadOnly = false;
        }
        result.Columns.Add("GroupColumn", typeof(string));
        result.Columns.Add("IsGroupRow", typeof(bool));
        result.Columns.Add("IsGroupTotalRow", typeof(bool));
        result.Columns.Add("IsTotalRow", typeof(bool));

        string groupField = headerRow["wrh_group_field"].ToString().Trim();
        bool grouped = groupField.Length > 0 && rows.Columns.Contains(groupField);
        foreach (var group in rows.AsEnumerable().GroupBy(r => grouped ? Convert.ToString(r[groupField]) : ""))
        {
            if (grouped)
            {
                DataRow groupRow = NewRow(result, false, false, false);
                groupRow["GroupColumn"] = group.Key;
                groupRow["IsGroupRow"] = true;
                result.Rows.Add(groupRow);
            }
            foreach (DataRow row in group)
            {
                DataRow resultRow = NewRow(result, false, false, false);
                foreach (DataColumn column in rows.Columns)
                {
                    resultRow[column.ColumnName] = row[column];
                }
                result.Rows.Add(resultRow);
            }
            if (grouped)
            {
                result.Rows.Add(TotalRow(result, group, totalFields, captionField, "Total", true));
            }
        }
        if (Convert.ToBoolean(headerRow["wrh_show_total"]) && rows.Rows.Count > 0)
        {
            result.Rows.Add(TotalRow(result, rows.AsEnumerable(), totalFields, captionField, "Grand Total", false));
        }
        return result;
    }

    private static DataRow NewRow(DataTable table, bool isGroupRow, bool isGroupTotalRow, bool isTotalRow)
    {
        DataRow row = table.NewRow();
        row["IsGroupRow"] = isGroupRow;
        row["IsGroupTotalRow"] = isGroupTotalRow;
        row["IsTotalRow"] = isTotalRow;
        return row;
    }

    private static DataRow TotalRow(DataTable table, IEnumerable<DataRow> rows, List<string> totalFields, string captionField, string caption, bool groupTotal)
    {
        DataRow total = NewRow(table, false, groupTotal, !groupTotal);
        foreach (string field in totalFields)
        {
            total[field] = Convert.ChangeType(rows.Sum(r => r[field] == DBNull.Value ? 0m : Convert.ToDecimal(r[field])), table.Columns[field].DataType, CultureInfo.InvariantCulture);
        }
        if (captionField != null)
        {
            total[captionField] = caption;
        }
        return total;
    }

    /// <summary>Adds the column rowid numbering the rows from 1.</summary>
    public static void AddAutoIncrementColumn(DataTable dt)
    {
        if (dt.Columns.Contains("rowid"))
        {
            return;
        }
        dt.Columns.Add("rowid", typeof(int));
        for (int i = 0; i < dt.Rows.Count; i++)
        {
            dt.Rows[i]["rowid"] = i + 1;
        }
    }

    /// <summary>The number rounded to the decimals; "" when the text is no number.</summary>
    public static string roundoffNumber(string number, int decimals)
    {
        decimal value;
        if (!decimal.TryParse(number, NumberStyles.Any, CultureInfo.InvariantCulture, out value))
        {
            return "";
        }
        return Math.Round(value, decimals, MidpointRounding.AwayFromZero).ToString("F" + decimals, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// The number with Indian digit grouping (12,34,567.50), keeping its decimals, with the rupee
    /// sign in front when currency; "" when the text is no number.
    /// </summary>
    public static string numberWithCommaFormat(string number, bool currencySymbol)
    {
        decimal value;
        if (!decimal.TryParse(number, NumberStyles.Any, CultureInfo.InvariantCulture, out value))
        {
            return "";
        }
        int point = number.IndexOf('.');
        int decimals = point < 0 ? 0 : number.Length - point - 1;
        NumberFormatInfo format = (NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat.Clone();
        format.NumberGroupSizes = new[] { 3, 2 };
        return (currencySymbol ? "\u20B9 " : "") + value.ToString("N" + decimals, format);
    }
}
