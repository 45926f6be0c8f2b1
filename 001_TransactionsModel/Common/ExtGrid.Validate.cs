using System;
using System.Globalization;
using System.Reflection;
using System.Windows.Controls;
using GarreDor.Common;
using DataGridCell = Microsoft.Windows.Controls.DataGridCell;

namespace TransactionsModel
{
    /// <summary>ValidateCell and ValidateCellValue: called by the grid's key handlers, written from those calls.</summary>
    public partial class ExtGrid
    {
        /// <summary>Validates the edit box of the current row's cell in col.</summary>
        private bool ValidateCell(DataGridColumn col)
        {
            DataGridCell cell = DataGridUtil.GetCell(myGrid, CurrentRowIndex, col.DisplayIndex);
            return ValidateCellValue(CommonUtil.FindChild<TextBox>(cell, "txtItem"), col);
        }

        /// <summary>Validates the text of the current cell's edit box.</summary>
        private bool ValidateCellValue(TextBox txt)
        {
            return myGrid.CurrentColumn != null && ValidateCellValue(txt, myGrid.CurrentColumn);
        }

        /// <summary>
        /// A lookup (lov) column is valid once the row holds a value for it; text typed that differs
        /// from it opens the lookup. Any other column takes the typed text into the row when it fits
        /// the column's type, and runs the column's validate function.
        /// </summary>
        private bool ValidateCellValue(TextBox txt, DataGridColumn col)
        {
            string name = Convert.ToString(col.GetValue(ExDataGridTextColumn.NameProperty));
            DataModel column = DataProperty.CurrentProperty(name);
            TransactionData row = CurrentRowIndex >= 0 && CurrentRowIndex < myGrid.Items.Count ? myGrid.Items[CurrentRowIndex] as TransactionData : null;
            PropertyInfo property = typeof(TransactionData).GetProperty(name);
            if (column == null || row == null || property == null)
            {
                return false;
            }
            string value = Convert.ToString(property.GetValue(row, null));
            string text = txt == null ? value : txt.Text.Trim();
            if (column.ColumnType.Equals("label"))
            {
                return true;
            }
            if (column.ColumnType.Equals("lov"))
            {
                if (text.Length > 0 && text != value)
                {
                    return CallLov(text);
                }
                return value.Length > 0;
            }
            object converted;
            try
            {
                converted = property.PropertyType == typeof(string) ? text : Convert.ChangeType(text.Length == 0 ? "0" : text, property.PropertyType, CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
                AppMessages.DisplayAlertMessage(null, "Invalid " + column.ColumnCaption);
                return false;
            }
            property.SetValue(row, converted, null);
            CallFunction(name);
            return true;
        }
    }
}
