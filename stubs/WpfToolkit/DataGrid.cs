// Stand-in for the WPF Toolkit grid (Microsoft.Windows.Controls): each type hands on to WPF's own
// System.Windows.Controls.DataGrid, which grew out of the toolkit. The grid makes the toolkit's row
// and cell types so code written against the toolkit finds them in its visual tree.
using System;
using System.Windows;
using DataGridCellsPresenterBase = System.Windows.Controls.Primitives.DataGridCellsPresenter;
using W = System.Windows.Controls;

namespace Microsoft.Windows.Controls
{
    public enum DataGridSelectionMode { Single, Extended }
    public enum DataGridSelectionUnit { Cell, FullRow, CellOrRowHeader }

    public class DataGrid : W.DataGrid
    {
        public DataGrid()
        {
            base.LoadingRow += (s, e) => LoadingRow?.Invoke(this, new DataGridRowEventArgs((DataGridRow)e.Row));
            base.SelectedCellsChanged += (s, e) => SelectedCellsChanged?.Invoke(this, new SelectedCellsChangedEventArgs(e));
        }

        public new event EventHandler<DataGridRowEventArgs> LoadingRow;
        public new event SelectedCellsChangedEventHandler SelectedCellsChanged;

        public new DataGridSelectionMode SelectionMode
        {
            get { return (DataGridSelectionMode)base.SelectionMode; }
            set { base.SelectionMode = (W.DataGridSelectionMode)value; }
        }

        public new DataGridSelectionUnit SelectionUnit
        {
            get { return (DataGridSelectionUnit)base.SelectionUnit; }
            set { base.SelectionUnit = (W.DataGridSelectionUnit)value; }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new DataGridRow();
        }
    }

    /// <summary>The toolkit's column base: a WPF grid column.</summary>
    public abstract class DataGridColumn : W.DataGridColumn
    {
    }

    /// <summary>A column showing one bound value.</summary>
    public abstract class DataGridBoundColumn : DataGridColumn
    {
        private System.Windows.Data.BindingBase binding;

        /// <summary>The value shown; a path binding also names the column's SortMemberPath, as in the toolkit.</summary>
        public System.Windows.Data.BindingBase Binding
        {
            get { return binding; }
            set
            {
                binding = value;
                var path = value as System.Windows.Data.Binding;
                if (path != null && path.Path != null)
                {
                    SortMemberPath = path.Path.Path;
                }
            }
        }
    }

    /// <summary>A column showing its value as text, edited in a text box.</summary>
    public class DataGridTextColumn : DataGridBoundColumn
    {
        protected override FrameworkElement GenerateElement(W.DataGridCell cell, object dataItem)
        {
            var text = new W.TextBlock();
            if (Binding != null)
            {
                text.SetBinding(W.TextBlock.TextProperty, Binding);
            }
            return text;
        }

        protected override FrameworkElement GenerateEditingElement(W.DataGridCell cell, object dataItem)
        {
            var box = new W.TextBox();
            if (Binding != null)
            {
                box.SetBinding(W.TextBox.TextProperty, Binding);
            }
            return box;
        }
    }

    /// <summary>A column width in pixels, handed on to WPF's DataGridLength.</summary>
    public struct DataGridLength
    {
        private readonly double value;
        public DataGridLength(double pixels) { value = pixels; }
        public double Value { get { return value; } }
        /// <summary>
        /// Only a pixel width is kept. A WPF length converted back keeps just its Value, so an Auto
        /// or star width returns as a plain pixel count. The toolkit's DataGridLength, like WPF's,
        /// also carries its unit type.
        /// </summary>
        public static implicit operator W.DataGridLength(DataGridLength length) { return new W.DataGridLength(length.value); }
        public static implicit operator DataGridLength(W.DataGridLength length) { return new DataGridLength(length.Value); }
    }

    public class DataGridRow : W.DataGridRow
    {
        static DataGridRow()
        {
            // The row's template is only the cells presenter. It has no row header and no details
            // area, unlike the toolkit's default row template.
            var presenter = new FrameworkElementFactory(typeof(DataGridCellsPresenter));
            presenter.SetValue(FrameworkElement.NameProperty, "PART_CellsPresenter");
            TemplateProperty.OverrideMetadata(typeof(DataGridRow), new FrameworkPropertyMetadata(new W.ControlTemplate(typeof(DataGridRow)) { VisualTree = presenter }));
        }
    }

    public class DataGridCellsPresenter : DataGridCellsPresenterBase
    {
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new DataGridCell();
        }
    }

    public class DataGridCell : W.DataGridCell
    {
        public new DataGridColumn Column
        {
            get { return base.Column as DataGridColumn; }
        }
    }

    public class DataGridRowEventArgs : EventArgs
    {
        public DataGridRowEventArgs(DataGridRow row) { Row = row; }
        public DataGridRow Row { get; private set; }
    }

    public delegate void SelectedCellsChangedEventHandler(object sender, SelectedCellsChangedEventArgs e);

    public class SelectedCellsChangedEventArgs : EventArgs
    {
        public SelectedCellsChangedEventArgs(W.SelectedCellsChangedEventArgs e)
        {
            AddedCells = e.AddedCells;
            RemovedCells = e.RemovedCells;
        }
        public System.Collections.Generic.IList<W.DataGridCellInfo> AddedCells { get; private set; }
        public System.Collections.Generic.IList<W.DataGridCellInfo> RemovedCells { get; private set; }
    }
}

namespace Microsoft.Windows.Controls.Primitives
{
    /// <summary>The toolkit's grid parts, handed on to WPF's System.Windows.Controls.Primitives.</summary>
    public class DataGridColumnHeader : System.Windows.Controls.Primitives.DataGridColumnHeader
    {
    }
}
