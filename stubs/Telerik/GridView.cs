/*
 * Stand-in for Telerik UI for WPF's grid (RadGridView, GridViewDataColumn, GridViewRow,
 * GridViewCell). RadGridView is a WPF DataGrid whose rows are GridViewRow and whose cells are
 * GridViewCell (Themes/Generic.xaml gives the row a cells presenter that makes them).
 */
using System.Collections;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Markup;
using Telerik.Windows.Controls.GridView;

namespace Telerik.Windows.Controls
{
    public class SelectionChangeEventArgs : EventArgs
    {
        public SelectionChangeEventArgs(IList addedItems)
        {
            AddedItems = addedItems;
        }

        public IList AddedItems { get; private set; }
    }

    public class RadGridView : DataGrid
    {
        /// <summary>
        /// Raised with the rows just selected after each change of selection.
        /// </summary>
        public new event EventHandler<SelectionChangeEventArgs> SelectionChanged;

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new GridViewRow();
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            if (SelectionChanged != null)
                SelectionChanged(this, new SelectionChangeEventArgs(e.AddedItems));
        }
    }

    /// <summary>
    /// A text column bound through DataMemberBinding; Name is the column's x:Name.
    /// </summary>
    [RuntimeNameProperty("Name")]
    public class GridViewDataColumn : DataGridTextColumn
    {
        public string Name { get; set; }

        public BindingBase DataMemberBinding
        {
            get { return Binding; }
            set { Binding = value; }
        }
    }
}

namespace Telerik.Windows.Controls.GridView
{
    public class GridViewRow : DataGridRow
    {
        static GridViewRow()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(GridViewRow), new FrameworkPropertyMetadata(typeof(GridViewRow)));
        }

        /// <summary>
        /// True when the row's item is the grid's current item; setting it makes it so.
        /// </summary>
        public bool IsCurrent
        {
            get { DataGrid grid = this.ParentOfType<DataGrid>(); return grid != null && grid.CurrentItem == Item; }
            set { DataGrid grid = this.ParentOfType<DataGrid>(); if (grid != null && value) grid.CurrentItem = Item; }
        }
    }

    public class GridViewCell : DataGridCell
    {
        public new GridViewDataColumn Column
        {
            get { return base.Column as GridViewDataColumn; }
        }

        /// <summary>
        /// True when this is the grid's current cell; setting it makes it so.
        /// </summary>
        public bool IsCurrent
        {
            get { DataGrid grid = this.ParentOfType<DataGrid>(); return grid != null && grid.CurrentCell.Column == base.Column && grid.CurrentCell.Item == DataContext; }
            set { DataGrid grid = this.ParentOfType<DataGrid>(); if (grid != null && value) grid.CurrentCell = new DataGridCellInfo(this); }
        }
    }

    /// <summary>
    /// The cells presenter of GridViewRow's template: it makes GridViewCell cells.
    /// </summary>
    public class GridViewCellsPresenter : DataGridCellsPresenter
    {
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new GridViewCell();
        }
    }
}
