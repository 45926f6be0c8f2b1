using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using GarreDor.Common;
using DataGrid = System.Windows.Controls.DataGrid;
using DataGridCell = Microsoft.Windows.Controls.DataGridCell;
using DataGridCellInfo = System.Windows.Controls.DataGridCellInfo;
using DataGridRow = System.Windows.Controls.DataGridRow;

namespace GarreDor.Common
{
    /// <summary>Finds the cells of the grid (toolkit cells, see stubs/WpfToolkit) by position.</summary>
    public static class DataGridUtil
    {
        public static DataGridCell GetCell(DataGridCellInfo cellInfo)
        {
            if (cellInfo.Column == null)
            {
                return null;
            }
            FrameworkElementHolder content = new FrameworkElementHolder(cellInfo.Column.GetCellContent(cellInfo.Item));
            return content.Parent<DataGridCell>();
        }

        public static DataGridCell GetCell(DataGrid grid, int rowIndex, int columnIndex)
        {
            if (rowIndex < 0 || columnIndex < 0 || rowIndex >= grid.Items.Count || columnIndex >= grid.Columns.Count)
            {
                return null;
            }
            DataGridRow row = grid.ItemContainerGenerator.ContainerFromIndex(rowIndex) as DataGridRow;
            if (row == null)
            {
                grid.ScrollIntoView(grid.Items[rowIndex]);
                grid.UpdateLayout();
                row = grid.ItemContainerGenerator.ContainerFromIndex(rowIndex) as DataGridRow;
            }
            DataGridCellsPresenter presenter = CommonUtil.FindChild<DataGridCellsPresenter>(row, "");
            if (presenter == null)
            {
                return null;
            }
            return presenter.ItemContainerGenerator.ContainerFromIndex(columnIndex) as DataGridCell;
        }

        public static DataGridCell GetNextCell(DataGrid grid, int rowIndex, int columnIndex)
        {
            return GetCell(grid, rowIndex, columnIndex);
        }

        public static DataGridCell GetPreviousCell(DataGrid grid, int rowIndex, int columnIndex)
        {
            return GetCell(grid, rowIndex, columnIndex < 0 ? 0 : columnIndex);
        }

        public static int GetRowIndex(DataGridCell cell)
        {
            DataGridRow row = new FrameworkElementHolder(cell).Parent<DataGridRow>();
            return row == null ? -1 : row.GetIndex();
        }

        private class FrameworkElementHolder
        {
            private readonly System.Windows.DependencyObject element;
            public FrameworkElementHolder(System.Windows.DependencyObject element) { this.element = element; }

            public T Parent<T>() where T : class
            {
                System.Windows.DependencyObject current = element;
                while (current != null && !(current is T))
                {
                    current = VisualTreeHelper.GetParent(current);
                }
                return current as T;
            }
        }
    }
}

namespace Microsoft.Windows.Controls
{
    /// <summary>The first cell of a row that the grid can edit, from a column on (or back).</summary>
    public static class DataGridHelper
    {
        public static DataGridCell GetNextEditCell(DataGrid grid, int rowIndex, int columnIndex, DataClass columns, bool moveBack = false)
        {
            int index = columnIndex;
            while (index >= 0 && index < grid.Columns.Count && !columns.CheckColumnIsEditable(index, grid))
            {
                index += moveBack ? -1 : 1;
            }
            return DataGridUtil.GetCell(grid, rowIndex, index);
        }
    }
}
