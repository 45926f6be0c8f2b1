/*
 * Turns a sequence of objects into a DataTable by reflection: the public instance properties of T
 * give both the columns and, read once per item, each row's values.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;

namespace Calleria.Tools.Common
{
    public static class LINEQ
    {
        /// <summary>A table with one column per public property of T and one row per item.</summary>
        public static DataTable convertToDataTable<T>(IEnumerable<T> items)
        {
            DataTable dt = new DataTable(typeof(T).Name);
            PropertyInfo[] properties = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance);
            foreach (PropertyInfo property in properties)
            {
                // DataColumn does not accept Nullable<T>, so an int? property becomes an int
                // column.
                Type type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                dt.Columns.Add(property.Name, type);
            }
            foreach (T item in items)
            {
                DataRow row = dt.NewRow();
                foreach (PropertyInfo property in properties)
                {
                    // A null property value, such as an empty int?, is stored as DBNull.
                    row[property.Name] = property.GetValue(item, null) ?? DBNull.Value;
                }
                dt.Rows.Add(row);
            }
            return dt;
        }
    }
}
