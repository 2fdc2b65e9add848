// Stand-in for the Actipro grids library: a column of a TreeListView (a GridViewColumn with a sort arrow state).
using System.Windows;
using System.Windows.Controls;

namespace ActiproSoftware.Windows.Controls.Grids
{
    public enum ColumnSortDirection
    {
        Ascending,
        Descending,
    }

    /// <summary>A column: header, width, cell template or display binding (from GridViewColumn), and the sort direction shown.</summary>
    public class TreeListViewColumn : GridViewColumn
    {
        public static readonly DependencyProperty SortDirectionProperty = DependencyProperty.Register(nameof(SortDirection), typeof(ColumnSortDirection?), typeof(TreeListViewColumn));
        public static readonly DependencyProperty IsVisibleProperty = DependencyProperty.Register(nameof(IsVisible), typeof(bool), typeof(TreeListViewColumn), new PropertyMetadata(true));

        public ColumnSortDirection? SortDirection { get => (ColumnSortDirection?)GetValue(SortDirectionProperty); set => SetValue(SortDirectionProperty, value); }
        public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
    }
}
