using System;
using System.Data;

/// <summary>
/// The style of one part of a report grid, read from the report's web_grid_properties_setting rows
/// (webcommon.reportGridPropertiesSettingSelectQuery). Type: CGH column group header, CH column
/// header, GRP group row, GRPT group total, RPT report total, RW row; id: the column (wrd_id) or
/// column group (wcgh_id), 0 for the group row, which takes the type's first setting when it has
/// none of its own. Without a setting the type's default colours are used.
/// </summary>
public class GridProperties
{
    public string ForeColor = "#000000";
    public string BackColor = "#FFFFFF";
    public bool FontBold;
    public bool FontItalic;

    public GridProperties(string type, int id, DataTable settings)
    {
        switch (type)
        {
            case "CGH":
            case "CH":
                ForeColor = "#FFFFFF"; BackColor = "#337AB7"; FontBold = true; break;
            case "GRP":
                BackColor = "#DFF0D8"; FontBold = true; break;
            case "GRPT":
                BackColor = "#F5F5F5"; FontBold = true; break;
            case "RPT":
                BackColor = "#D9EDF7"; FontBold = true; break;
        }
        if (settings == null)
        {
            return;
        }
        DataRow[] rows = settings.Select("wgps_type='" + type + "' and wgps_child_id=" + id);
        if (rows.Length.Equals(0) && id.Equals(0))
        {
            rows = settings.Select("wgps_type='" + type + "'", "wgps_id");
        }
        if (rows.Length > 0)
        {
            ForeColor = Color(rows[0]["wgps_fore_color"], ForeColor);
            BackColor = Color(rows[0]["wgps_back_color"], BackColor);
            FontBold = Convert.ToBoolean(rows[0]["wgps_font_bold"]);
            FontItalic = Convert.ToBoolean(rows[0]["wgps_font_italic"]);
        }
    }

    private static string Color(object value, string fallback)
    {
        string color = value == DBNull.Value ? "" : value.ToString().Trim();
        return color.Length > 0 ? color : fallback;
    }
}
