using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Controls;

namespace GarreDor.Common
{
    /// <summary>How the grid shows and edits one column: a row of tran_dtl as getTranData returns it.</summary>
    public class DataModel
    {
        public string ColumnName { get; set; }
        public string ColumnCaption { get; set; }
        public int ColumnPosition { get; set; }
        public string ColumnType { get; set; }
        public double ColumnWidth { get; set; }
        public string ColumnAlign { get; set; }
        public int SkipColumn { get; set; }
        public string ColumnLovName { get; set; }
        public string ValidateFunction { get; set; }
        public string warningmsg { get; set; }
        public string MaxValue { get; set; }
        public int DecimalPlace { get; set; }
        public bool Visible { get; set; }

        public override string ToString()
        {
            return ColumnName;
        }
    }

    /// <summary>The column settings of the transaction on the grid, in the order the columns are shown.</summary>
    public class DataClass
    {
        private List<DataModel> columns = new List<DataModel>();
        private DataTable columnProperties;

        public DataTable ColumnProperties
        {
            get { return columnProperties; }
            set
            {
                columnProperties = value;
                columns = new List<DataModel>();
                foreach (DataRow row in value.Rows)
                {
                    columns.Add(new DataModel
                    {
                        ColumnName = row["td_column_name"].ToString(),
                        ColumnCaption = row["langstring"].ToString(),
                        ColumnPosition = columns.Count,
                        ColumnType = row["td_column_type"].ToString(),
                        ColumnWidth = CommonUtil.ConvertToDouble(row["td_column_width"]),
                        ColumnAlign = row["td_column_align"].ToString(),
                        SkipColumn = CommonUtil.ConvertToInt(row["td_skip_column"]),
                        ColumnLovName = row["td_lov_name"].ToString(),
                        ValidateFunction = row["td_validate_function"].ToString(),
                        warningmsg = row["td_warning_msg"].ToString(),
                        MaxValue = row["td_max_value"].ToString(),
                        DecimalPlace = CommonUtil.ConvertToInt(row["td_decimal_place"]),
                        Visible = !row["td_column_visible"].ToString().Equals("0") && CommonUtil.ConvertToDouble(row["td_column_width"]) > 0
                    });
                }
            }
        }

        /// <summary>The settings of the named column, or null when the transaction has no such column.</summary>
        public DataModel CurrentProperty(string columnName)
        {
            return columns.FirstOrDefault(c => c.ColumnName == columnName);
        }

        private bool Editable(DataModel column)
        {
            return column.Visible && !column.ColumnType.Equals("label");
        }

        /// <summary>The next shown, editable column after displayIndex; the last such column when none follows.</summary>
        public DataModel NextColumn(int displayIndex, DataGrid grid)
        {
            return columns.Where(c => c.ColumnPosition > displayIndex && Editable(c)).FirstOrDefault() ?? columns.Where(Editable).LastOrDefault();
        }

        /// <summary>The shown, editable column before displayIndex; the first such column when none comes before.</summary>
        public DataModel PreviousColumn(int displayIndex, DataGrid grid)
        {
            return columns.Where(c => c.ColumnPosition < displayIndex && Editable(c)).LastOrDefault() ?? columns.Where(Editable).FirstOrDefault();
        }

        /// <summary>True when the column at displayIndex is marked to be skipped (td_skip_column 1).</summary>
        public bool CanSkipColumn(int displayIndex, DataGrid grid)
        {
            DataModel column = columns.FirstOrDefault(c => c.ColumnPosition == displayIndex);
            return column != null && column.SkipColumn == 1;
        }

        public bool CheckColumnIsEditable(int displayIndex, DataGrid grid)
        {
            DataModel column = columns.FirstOrDefault(c => c.ColumnPosition == displayIndex);
            return column != null && Editable(column);
        }

        /// <summary>Copies every value of one line onto another (the backup of a line being edited).</summary>
        public static void CopyData(TransactionData from, TransactionData to)
        {
            foreach (System.Reflection.PropertyInfo p in typeof(TransactionData).GetProperties())
            {
                if (p.CanWrite)
                {
                    p.SetValue(to, p.GetValue(from, null), null);
                }
            }
        }
    }

    public enum RowMode { New = 0, Insert = 1, Modify = 2, Delete = 3, View = 4 }
}

namespace TransactionsModel
{
    /// <summary>A pair of texts: an offer's free qty and the qty it is given on.</summary>
    public class KeyValues
    {
        public KeyValues(string key, string value)
        {
            Key = key;
            Value = value;
        }

        public string Key { get; set; }
        public string Value { get; set; }
    }

    /// <summary>One offer slab of a product batch: on OfferQty, OfferFree free and/or OfferDiscount %.</summary>
    public class OfferInfo
    {
        public long ProdCode { get; set; }
        public long BatchId { get; set; }
        public int OfferQty { get; set; }
        public int OfferFree { get; set; }
        public decimal OfferDiscount { get; set; }
        public int OfferID { get; set; }
    }
}
