// Stand-in for the Actipro grids library: a multi-column tree list as a plain WPF ListView (own code, written from the callers).
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

[assembly: System.Windows.Markup.XmlnsDefinition("http://schemas.actiprosoftware.com/winfx/xaml/grids", "ActiproSoftware.Windows.Controls.Grids")]
[assembly: System.Windows.Markup.XmlnsDefinition("http://schemas.actiprosoftware.com/winfx/xaml/grids", "ActiproSoftware.Windows.Controls.Grids.PropertyData")]
[assembly: System.Windows.Markup.XmlnsDefinition("http://schemas.actiprosoftware.com/winfx/xaml/grids", "ActiproSoftware.Windows.Controls.Grids.PropertyEditors")]
[assembly: System.Windows.Markup.XmlnsPrefix("http://schemas.actiprosoftware.com/winfx/xaml/grids", "grids")]

namespace ActiproSoftware.Windows.Controls.Grids
{
    /// <summary>Says where an item's children are found.</summary>
    public class TreeListBoxItemAdapter : DependencyObject
    {
        /// <summary>Property path (dotted) from an item to its child collection.</summary>
        public string ChildrenPath { get; set; }

        /// <summary>The children of <paramref name="item"/>, or null.</summary>
        public virtual IEnumerable GetChildren(TreeListView owner, object item) => TreeListView.ReadPath(item, ChildrenPath) as IEnumerable;
    }

    /// <summary>
    /// Shows <see cref="RootItem"/> (optionally) and its descendants, depth first, as the rows of a
    /// ListView whose columns are <see cref="Columns"/>. Child collections that notify changes refresh the rows.
    /// </summary>
    public class TreeListView : ListView
    {
        public static readonly DependencyProperty RootItemProperty = DependencyProperty.Register(nameof(RootItem), typeof(object), typeof(TreeListView), new PropertyMetadata(null, (d, e) => ((TreeListView)d).OnRootItemChanged()));
        public static readonly DependencyProperty IsRootItemVisibleProperty = DependencyProperty.Register(nameof(IsRootItemVisible), typeof(bool), typeof(TreeListView), new PropertyMetadata(true, (d, e) => ((TreeListView)d).OnIsRootItemVisibleChanged()));
        /// <summary>
        /// Nothing reads HasTreeLines, so this stub draws no tree lines, unlike the library
        /// control, which shows lines joining parent and child rows when it is true.
        /// </summary>
        public static readonly DependencyProperty HasTreeLinesProperty = DependencyProperty.Register(nameof(HasTreeLines), typeof(bool), typeof(TreeListView));

        private readonly List<INotifyCollectionChanged> watched = new();
        private readonly GridView gridView = new();
        private bool refreshQueued;
        private readonly RowSource rowSource;

        public TreeListView()
        {
            rowSource = new RowSource(this);
            Columns.CollectionChanged += (s, e) => SyncColumns();
            View = gridView;
            AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(OnHeaderClick));
        }

        public object RootItem { get => GetValue(RootItemProperty); set => SetValue(RootItemProperty, value); }
        public bool IsRootItemVisible { get => (bool)GetValue(IsRootItemVisibleProperty); set => SetValue(IsRootItemVisibleProperty, value); }
        public bool HasTreeLines { get => (bool)GetValue(HasTreeLinesProperty); set => SetValue(HasTreeLinesProperty, value); }

        /// <summary>Binding (its path is used) from an item to its children.</summary>
        public BindingBase ChildrenBinding { get; set; }

        /// <summary>Property path from an item to its children.</summary>
        public string ChildrenPath { get; set; }

        public TreeListBoxItemAdapter ItemAdapter { get; set; }

        public ObservableCollection<TreeListViewColumn> Columns { get; } = new();

        /// <summary>
        /// FilterApplied, ColumnsResized, ColumnHeaderMenuRequested, ColumnIsVisibleChanged and
        /// ColumnReordered are never raised in this stub, unlike the library control, which raises
        /// them when a filter is applied, a column is resized, a header menu is asked for, or a
        /// column is hidden, shown or moved.
        /// </summary>
        public event RoutedEventHandler FilterApplied;
        public event RoutedEventHandler IsRootItemVisibleChanged;
        public event RoutedEventHandler RootItemChanged;
        public event RoutedEventHandler ColumnsResized;
        public event EventHandler<TreeListBoxItemExpansionEventArgs> ItemCollapsed;
        public event EventHandler<TreeListBoxItemExpansionEventArgs> ItemCollapsing;
        public event EventHandler<TreeListBoxItemExpansionEventArgs> ItemExpanded;
        public event EventHandler<TreeListBoxItemExpansionEventArgs> ItemExpanding;
        public event EventHandler<TreeListBoxItemEventArgs> ItemDefaultActionExecuting;
        public event EventHandler<TreeListBoxItemEventArgs> ItemSelecting;
        public event EventHandler<TreeListBoxItemMenuEventArgs> ItemMenuRequested;
        public event EventHandler<TreeListViewColumnMenuEventArgs> ColumnHeaderMenuRequested;
        public event EventHandler<TreeListViewColumnEventArgs> ColumnHeaderTapped;
        public event EventHandler<TreeListViewColumnEventArgs> ColumnIsVisibleChanged;
        public event EventHandler<TreeListViewColumnEventArgs> ColumnReordered;

        /// <summary>Deselects every row.</summary>
        public void ClearSelectedItems() => UnselectAll();

        /// <summary>The children of <paramref name="item"/>: adapter, then <see cref="ChildrenPath"/>, then <see cref="ChildrenBinding"/>.</summary>
        protected virtual IEnumerable GetChildren(object item)
        {
            if (ItemAdapter != null)
                return ItemAdapter.GetChildren(this, item);
            // Only the Path of ChildrenBinding is used, read through public instance properties,
            // so converters, sources and other binding settings are ignored, unlike the library,
            // which evaluates the binding on each item.
            var path = ChildrenPath ?? (ChildrenBinding as Binding)?.Path?.Path;
            return ReadPath(item, path) as IEnumerable;
        }

        /// <summary>Whether the children of <paramref name="item"/> are shown.</summary>
        protected virtual bool IsItemExpanded(object item) => true;

        /// <summary>Rebuilds the rows from <see cref="RootItem"/>, keeping the selection when the item is still there.</summary>
        public void RefreshRows()
        {
            refreshQueued = false;
            var selected = SelectedItem;
            if (ReferenceEquals(ItemsSource, rowSource))
                Items.Refresh();
            else
                ItemsSource = rowSource;
            if (selected != null && Items.Contains(selected))
                SelectedItem = selected;
        }

        /// <summary>The rows, read afresh from <see cref="RootItem"/> each time (so <c>Items.Refresh()</c> rebuilds them).</summary>
        private List<object> BuildRows()
        {
            foreach (var collection in watched)
                collection.CollectionChanged -= OnChildrenChanged;
            watched.Clear();
            var rows = new List<object>();
            if (RootItem != null)
            {
                if (IsRootItemVisible)
                    rows.Add(RootItem);
                AddDescendants(RootItem, rows, new HashSet<object>(ReferenceEqualityComparer.Instance));
            }
            return rows;
        }

        /// <summary>A plain enumerable (not a list), so the items view re-reads it on every refresh.</summary>
        private sealed class RowSource : IEnumerable
        {
            private readonly TreeListView owner;

            public RowSource(TreeListView owner)
            {
                this.owner = owner;
            }

            public IEnumerator GetEnumerator() => owner.BuildRows().GetEnumerator();
        }

        private void AddDescendants(object item, List<object> rows, HashSet<object> seen)
        {
            // Unless a subclass overrides IsItemExpanded, every item counts as expanded, and rows
            // get no indent or expander, so this stub shows the whole tree flat, where the library
            // lets users expand and collapse items.
            if (!seen.Add(item) || !IsItemExpanded(item))
                return;
            var children = GetChildren(item);
            if (children is INotifyCollectionChanged notifier)
            {
                notifier.CollectionChanged += OnChildrenChanged;
                watched.Add(notifier);
            }
            if (children == null)
                return;
            foreach (var child in children.Cast<object>().ToList())
            {
                if (child == null)
                    continue;
                rows.Add(child);
                AddDescendants(child, rows, seen);
            }
        }

        private void OnChildrenChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (refreshQueued)
                return;
            refreshQueued = true;
            Dispatcher.BeginInvoke(new Action(RefreshRows));
        }

        /// <summary>Expands or collapses <paramref name="item"/>, raising the expansion events; returns false when cancelled.</summary>
        protected bool RaiseExpansion(object item, bool expand)
        {
            var args = new TreeListBoxItemExpansionEventArgs(item);
            (expand ? ItemExpanding : ItemCollapsing)?.Invoke(this, args);
            // Only the events happen here: no item is expanded or collapsed and the rows stay as
            // they are, unlike the library control.
            if (args.Cancel)
                return false;
            return true;
        }

        protected void RaiseExpanded(object item, bool expanded)
            => (expanded ? ItemExpanded : ItemCollapsed)?.Invoke(this, new TreeListBoxItemExpansionEventArgs(item));

        protected virtual void OnRootItemChanged()
        {
            RefreshRows();
            RootItemChanged?.Invoke(this, new RoutedEventArgs());
        }

        private void OnIsRootItemVisibleChanged()
        {
            RefreshRows();
            IsRootItemVisibleChanged?.Invoke(this, new RoutedEventArgs());
        }

        private void SyncColumns()
        {
            // Columns whose IsVisible is false are added too, so this stub shows them, unlike the
            // library control, which hides them.
            gridView.Columns.Clear();
            foreach (var column in Columns)
                gridView.Columns.Add(column);
        }

        private void OnHeaderClick(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource is GridViewColumnHeader { Column: TreeListViewColumn column })
                ColumnHeaderTapped?.Invoke(this, new TreeListViewColumnEventArgs(column));
        }

        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            if (SelectedItem != null)
                ItemDefaultActionExecuting?.Invoke(this, new TreeListBoxItemEventArgs(SelectedItem));
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            foreach (var item in e.AddedItems)
                ItemSelecting?.Invoke(this, new TreeListBoxItemEventArgs(item));
            base.OnSelectionChanged(e);
        }

        /// <summary>Asks <see cref="ItemMenuRequested"/> for a menu for the selected row and shows it.</summary>
        protected override void OnContextMenuOpening(ContextMenuEventArgs e)
        {
            base.OnContextMenuOpening(e);
            if (e.Handled || ItemMenuRequested == null)
                return;
            var args = new TreeListBoxItemMenuEventArgs(SelectedItem, ContextMenu);
            ItemMenuRequested(this, args);
            if (args.Menu != null && !ReferenceEquals(args.Menu, ContextMenu))
            {
                args.Menu.PlacementTarget = this;
                args.Menu.IsOpen = true;
                e.Handled = true;
            }
        }

        /// <summary>Reads a dotted property path from <paramref name="item"/>; null when any step is missing.</summary>
        internal static object ReadPath(object item, string path)
        {
            if (item == null || string.IsNullOrEmpty(path))
                return null;
            foreach (var name in path.Split('.'))
            {
                var property = item?.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
                if (property == null)
                    return null;
                item = property.GetValue(item);
            }
            return item;
        }
    }
}
