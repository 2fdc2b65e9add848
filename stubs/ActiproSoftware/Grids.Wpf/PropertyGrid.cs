// Stand-in for the Actipro grids library: a property grid as a plain WPF TreeListView over the PropertyData model tree (own code, written from the callers).
using System.Collections;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using ActiproSoftware.Windows.Controls.Grids.PropertyData;
using ActiproSoftware.Windows.Controls.Grids.PropertyEditors;

namespace ActiproSoftware.Windows.Controls.Grids
{
    /// <summary>
    /// Shows the properties of <see cref="DataObjects"/> as rows built by <see cref="DataFactory"/>:
    /// a name column and a value column whose template comes from the row's property editor or
    /// category editor (by template or resource key), else a text box over <c>ValueAsString</c>.
    /// Double-click expands or collapses a row.
    /// </summary>
    public class PropertyGrid : TreeListView
    {
        public static readonly DependencyProperty DataObjectsProperty = DependencyProperty.Register(nameof(DataObjects), typeof(IEnumerable), typeof(PropertyGrid), new PropertyMetadata(null, (d, e) => ((PropertyGrid)d).OnDataObjectsChanged(e.OldValue, e.NewValue)));
        public static readonly DependencyProperty DataFactoryProperty = DependencyProperty.Register(nameof(DataFactory), typeof(DataFactory), typeof(PropertyGrid), new PropertyMetadata(null, (d, e) => ((PropertyGrid)d).QueueRebuild()));
        public static readonly DependencyProperty SortComparerProperty = DependencyProperty.Register(nameof(SortComparer), typeof(DataModelSortComparer), typeof(PropertyGrid), new PropertyMetadata(null, (d, e) => ((PropertyGrid)d).QueueRebuild()));
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register(nameof(IsReadOnly), typeof(bool), typeof(PropertyGrid));
        public static readonly DependencyProperty AreCategoriesVisibleProperty = DependencyProperty.Register(nameof(AreCategoriesVisible), typeof(bool), typeof(PropertyGrid), new PropertyMetadata(true, (d, e) => ((PropertyGrid)d).QueueRebuild()));

        private DataModelRoot root;
        private bool rebuildQueued;

        public PropertyGrid()
        {
            IsRootItemVisible = false;
            CategoryEditors.CollectionChanged += (s, e) => QueueRebuild();
            var rowStyle = new Style(typeof(ListViewItem));
            rowStyle.Setters.Add(new Setter(VisibilityProperty, new Binding("IsVisible") { Converter = new BooleanToVisibilityConverter(), FallbackValue = Visibility.Visible }));
            rowStyle.Setters.Add(new Setter(IsEnabledProperty, new Binding("IsEnabled") { FallbackValue = true }));
            ItemContainerStyle = rowStyle;
            Columns.Add(new TreeListViewColumn { Header = "Name", DisplayMemberBinding = new Binding(nameof(IDataModel.DisplayName)), Width = 160 });
            Columns.Add(new TreeListViewColumn { Header = "Value", CellTemplateSelector = new ValueTemplateSelector(this), Width = 240 });
        }

        public IEnumerable DataObjects { get => (IEnumerable)GetValue(DataObjectsProperty); set => SetValue(DataObjectsProperty, value); }
        public DataFactory DataFactory { get => (DataFactory)GetValue(DataFactoryProperty); set => SetValue(DataFactoryProperty, value); }
        public DataModelSortComparer SortComparer { get => (DataModelSortComparer)GetValue(SortComparerProperty); set => SetValue(SortComparerProperty, value); }
        public bool IsReadOnly { get => (bool)GetValue(IsReadOnlyProperty); set => SetValue(IsReadOnlyProperty, value); }
        public bool AreCategoriesVisible { get => (bool)GetValue(AreCategoriesVisibleProperty); set => SetValue(AreCategoriesVisibleProperty, value); }

        public CategoryEditorCollection CategoryEditors { get; } = new();

        public PropertyEditorCollection PropertyEditors { get; } = new();

        public event EventHandler<PropertyModelValueChangeEventArgs> PropertyValueChanging;
        public event EventHandler<PropertyModelValueChangeEventArgs> PropertyValueChanged;
        public event EventHandler<PropertyModelChildChangeEventArgs> ChildPropertyAdding;
        public event EventHandler<PropertyModelChildChangeEventArgs> ChildPropertyAdded;
        public event EventHandler<PropertyModelChildChangeEventArgs> ChildPropertyRemoving;
        public event EventHandler<PropertyModelChildChangeEventArgs> ChildPropertyRemoved;

        /// <summary>Rebuilds once after the current batch of changes.</summary>
        private void QueueRebuild()
        {
            if (rebuildQueued)
                return;
            rebuildQueued = true;
            Dispatcher.BeginInvoke(new Action(Rebuild));
        }

        /// <summary>Builds the model tree again from the current data objects.</summary>
        public void Rebuild()
        {
            rebuildQueued = false;
            if (root != null)
            {
                foreach (var model in Flatten(root).OfType<IDisposable>())
                    model.Dispose();
            }
            var request = new DataFactoryRequest(DataObjects)
            {
                CategoryEditors = CategoryEditors.ToList(),
                AreCategoriesVisible = AreCategoriesVisible,
                SortComparer = SortComparer ?? new DataModelSortComparer(),
            };
            root = (DataFactory ?? new TypeDescriptorFactory()).GetDataModels(request);
            root.PropertyValueChanging += (s, e) => { if (IsReadOnly) e.Cancel = true; else PropertyValueChanging?.Invoke(this, e); };
            root.PropertyValueChanged += (s, e) => PropertyValueChanged?.Invoke(this, e);
            root.ChildPropertyAdding += (s, e) => ChildPropertyAdding?.Invoke(this, e);
            root.ChildPropertyAdded += (s, e) => ChildPropertyAdded?.Invoke(this, e);
            root.ChildPropertyRemoving += (s, e) => ChildPropertyRemoving?.Invoke(this, e);
            root.ChildPropertyRemoved += (s, e) => ChildPropertyRemoved?.Invoke(this, e);
            RootItem = root;
        }

        private static IEnumerable<IDataModel> Flatten(IDataModel node)
            => node.Children.SelectMany(c => new[] { c }.Concat(c is IPropertyModel ? Enumerable.Empty<IDataModel>() : Flatten(c)));

        protected override IEnumerable GetChildren(object item) => (item as IDataModel)?.Children;

        /// <summary>Categories and category editors always show their rows; properties only when expanded.</summary>
        protected override bool IsItemExpanded(object item) => item is not IPropertyModel model || model.IsExpanded;

        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            if (SelectedItem is IPropertyModel model && model.Children.Count > 0 && RaiseExpansion(model, !model.IsExpanded))
            {
                model.IsExpanded = !model.IsExpanded;
                RefreshRows();
                RaiseExpanded(model, model.IsExpanded);
            }
        }

        private void OnDataObjectsChanged(object oldValue, object newValue)
        {
            if (oldValue is INotifyCollectionChanged oldCollection)
                oldCollection.CollectionChanged -= OnDataObjectsCollectionChanged;
            if (newValue is INotifyCollectionChanged newCollection)
                newCollection.CollectionChanged += OnDataObjectsCollectionChanged;
            QueueRebuild();
        }

        private void OnDataObjectsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => QueueRebuild();

        /// <summary>Picks the value-cell template of a row.</summary>
        private sealed class ValueTemplateSelector : DataTemplateSelector
        {
            private readonly PropertyGrid grid;

            public ValueTemplateSelector(PropertyGrid grid)
            {
                this.grid = grid;
            }

            public override DataTemplate SelectTemplate(object item, DependencyObject container)
            {
                switch (item)
                {
                    case ICategoryEditorModel { CategoryEditor: { } editor }:
                        return editor.EditorTemplate ?? Find(editor.EditorTemplateKey, container);
                    case IPropertyModel model:
                        var editorType = model.TypeEditorType ?? model.ValueEditorType;
                        var propertyEditor = grid.PropertyEditors.FirstOrDefault(p => p.PropertyName == model.Name || (p.PropertyName == null && p.PropertyType == model.ValueType))
                            ?? (editorType != null && typeof(PropertyEditor).IsAssignableFrom(editorType) ? Activator.CreateInstance(editorType) as PropertyEditor : null);
                        return propertyEditor?.ValueTemplate ?? Find(propertyEditor?.ValueTemplateKey, container) ?? DefaultTemplate(model);
                    default:
                        return null;
                }
            }

            private DataTemplate Find(object key, DependencyObject container)
                => key == null ? null : ((container as FrameworkElement)?.TryFindResource(key) ?? grid.TryFindResource(key)) as DataTemplate;

            private static DataTemplate DefaultTemplate(IPropertyModel model)
            {
                FrameworkElementFactory factory;
                if (model.HasStandardValues)
                {
                    factory = new FrameworkElementFactory(typeof(ComboBox));
                    factory.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(nameof(IPropertyModel.StandardValues)));
                    factory.SetBinding(Selector.SelectedItemProperty, new Binding(nameof(IPropertyModel.Value)) { Mode = BindingMode.TwoWay });
                }
                else
                {
                    factory = new FrameworkElementFactory(typeof(TextBox));
                    factory.SetBinding(TextBox.TextProperty, new Binding(nameof(IPropertyModel.ValueAsString)) { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.LostFocus });
                    factory.SetBinding(TextBoxBase.IsReadOnlyProperty, new Binding(nameof(IPropertyModel.IsValueReadOnly)) { Mode = BindingMode.OneWay });
                }
                return new DataTemplate { VisualTree = factory };
            }
        }
    }
}
