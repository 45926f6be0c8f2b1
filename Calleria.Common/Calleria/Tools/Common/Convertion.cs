using System;
using System.Data;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Calleria.Tools.Common
{
    /// <summary>Conversions of DataTables and rows to JSON and XML and back, for the data sync.</summary>
    public static class Convertion
    {
        /// <summary>
        /// The table as a JSON array of objects (Json.NET). Each character of
        /// removeSpecialCharacters is taken out of the text values first.
        /// </summary>
        public static string DataTableToJsonWithJsonNet(DataTable dt, string removeSpecialCharacters)
        {
            if (!String.IsNullOrEmpty(removeSpecialCharacters))
            {
                dt = dt.Copy();
                foreach (DataRow row in dt.Rows)
                {
                    foreach (DataColumn column in dt.Columns)
                    {
                        if (column.DataType == typeof(string) && row[column] != DBNull.Value)
                        {
                            string value = (string)row[column];
                            foreach (char c in removeSpecialCharacters)
                            {
                                value = value.Replace(c.ToString(), "");
                            }
                            row[column] = value;
                        }
                    }
                }
            }
            return JsonConvert.SerializeObject(dt);
        }

        /// <summary>One row as a JSON array holding one object.</summary>
        public static string DataRowToJsonWithJsonNet(DataRow dr, string removeSpecialCharacters)
        {
            DataTable dt = dr.Table.Clone();
            dt.ImportRow(dr);
            return DataTableToJsonWithJsonNet(dt, removeSpecialCharacters);
        }

        public static string DatatableToXML(DataTable dt)
        {
            if (String.IsNullOrEmpty(dt.TableName))
            {
                dt.TableName = "Table";
            }
            using (StringWriter sw = new StringWriter())
            {
                dt.WriteXml(sw);
                return sw.ToString();
            }
        }

        /// <summary>The JSON found under tagName (a Json.NET path) in the document; the whole text when tagName is empty.</summary>
        public static string getJsonDataAfterTagName(string jsonData, string tagName)
        {
            if (String.IsNullOrWhiteSpace(tagName))
            {
                return jsonData;
            }
            JToken token = JToken.Parse(jsonData).SelectToken(tagName.Trim());
            return token == null ? "" : token.ToString(Formatting.None);
        }

        /// <summary>The distinct values of the comma-separated columns in the rows matching the filter.</summary>
        public static DataTable getSelectedColumnFromDataTable(DataTable dt, string columns, string whereCondition)
        {
            string[] columnNames = columns.Split(',');
            for (int i = 0; i < columnNames.Length; i++)
            {
                columnNames[i] = columnNames[i].Trim();
            }
            DataView dv = new DataView(dt, whereCondition, "", DataViewRowState.CurrentRows);
            return dv.ToTable(true, columnNames);
        }

        /// <summary>A JSON array of objects (or one object) as a table.</summary>
        public static DataTable jsonToDataTable(string jsonData)
        {
            JToken token = JToken.Parse(jsonData);
            if (token.Type == JTokenType.Object)
            {
                token = new JArray(token);
            }
            return token.ToObject<DataTable>();
        }
    }
}
