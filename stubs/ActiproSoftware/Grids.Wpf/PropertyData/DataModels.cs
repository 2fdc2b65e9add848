// Stand-in for the Actipro grids library: the data-model tree behind the property grid (own code, written from the callers).
using System.Collections;
using System.ComponentModel;

namespace ActiproSoftware.Windows.Controls.Grids.PropertyData
{
    /// <summary>A node of the property grid's tree: root, category, category editor or property.</summary>
    public interface IDataModel : INotifyPropertyChanged
    {
        string Name { get; }
        string DisplayName { get; }
        string Description { get; }
        IDataModel Parent { get; }
        bool IsRoot { get; }
        DataModelCollection Children { get; }
        bool IsExpanded { get; set; }
        int SortOrder { get; }
        int SortImportance { get; }
    }

    /// <summary>Child nodes, also reachable by name.</summary>
    public class DataModelCollection : System.Collections.ObjectModel.ObservableCollection<IDataModel>
    {
        /// <summary>The first child whose <see cref="IDataModel.Name"/> is <paramref name="name"/>, or null.</summary>
        public IDataModel this[string name] => this.FirstOrDefault(m => m.Name == name);
    }

    /// <summary>A category node.</summary>
    public interface ICategoryModel : IDataModel
    {
    }

    /// <summary>A node that shows a <see cref="PropertyEditors.CategoryEditor"/> over some properties of its category.</summary>
    public interface ICategoryEditorModel : IDataModel
    {
        PropertyEditors.CategoryEditor CategoryEditor { get; }
    }

    /// <summary>A property node: a value read and written on its target.</summary>
    public interface IPropertyModel : IDataModel, IDisposable
    {
        string Category { get; }
        object Target { get; }
        object Value { get; set; }
        string ValueAsString { get; set; }
        Type ValueType { get; }
        TypeConverter Converter { get; }
        bool IsReadOnly { get; }
        bool IsValueReadOnly { get; }
        bool HasStandardValues { get; }
        bool IsLimitedToStandardValues { get; }
        IEnumerable StandardValues { get; }
        Type ValueEditorType { get; }
        Type TypeEditorType { get; }
        bool CycleToNextStandardValue();
        void Refresh();
    }

    /// <summary>Base of every node: name, parent link, children, expansion and change notification.</summary>
    public abstract class DataModelBase : IDataModel
    {
        private static int nextIndex;
        private bool isExpanded;
        private IDataModel parent;

        /// <summary>Creation order, the last tie-break when sorting.</summary>
        internal int Index { get; } = Interlocked.Increment(ref nextIndex);

        public event PropertyChangedEventHandler PropertyChanged;

        public virtual string Name => DisplayName;

        public virtual string DisplayName => string.Empty;

        public virtual string Description => null;

        /// <summary>The parent node; set when the node is placed in the tree.</summary>
        public IDataModel Parent
        {
            get => parent;
            set
            {
                if (!ReferenceEquals(parent, value))
                {
                    parent = value;
                    NotifyPropertyChanged(nameof(Parent));
                }
            }
        }

        public virtual bool IsRoot => false;

        public virtual DataModelCollection Children { get; protected set; } = new DataModelCollection();

        public bool IsExpanded
        {
            get => isExpanded;
            set
            {
                if (isExpanded != value)
                {
                    isExpanded = value;
                    NotifyPropertyChanged(nameof(IsExpanded));
                }
            }
        }

        public int SortOrder => SortOrderCore;

        /// <summary>Categories sort before category editors, which sort before properties.</summary>
        public virtual int SortImportance => 0;

        protected virtual int SortOrderCore => 0;

        /// <summary>Raises <see cref="PropertyChanged"/> for <paramref name="propertyName"/>.</summary>
        public void NotifyPropertyChanged(string propertyName) => OnPropertyChanged(new PropertyChangedEventArgs(propertyName));

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e) => PropertyChanged?.Invoke(this, e);

        /// <summary>Places <paramref name="child"/> under this node.</summary>
        internal void AddChild(IDataModel child)
        {
            if (child is DataModelBase node)
                node.Parent = this;
            Children.Add(child);
        }

        /// <summary>The root above this node, or null while the node is not in a tree.</summary>
        internal DataModelRoot FindRoot()
        {
            IDataModel node = this;
            while (node != null && node is not DataModelRoot)
                node = node.Parent;
            return node as DataModelRoot;
        }

        public override string ToString() => DisplayName;
    }

    /// <summary>The invisible top of the tree; raises the grid-wide property events.</summary>
    public class DataModelRoot : DataModelBase
    {
        public override bool IsRoot => true;

        public event EventHandler<PropertyModelValueChangeEventArgs> PropertyValueChanging;
        public event EventHandler<PropertyModelValueChangeEventArgs> PropertyValueChanged;
        public event EventHandler<PropertyModelChildChangeEventArgs> ChildPropertyAdding;
        public event EventHandler<PropertyModelChildChangeEventArgs> ChildPropertyAdded;
        public event EventHandler<PropertyModelChildChangeEventArgs> ChildPropertyRemoving;
        public event EventHandler<PropertyModelChildChangeEventArgs> ChildPropertyRemoved;

        internal void RaiseValueChanging(PropertyModelValueChangeEventArgs e) => PropertyValueChanging?.Invoke(this, e);
        internal void RaiseValueChanged(PropertyModelValueChangeEventArgs e) => PropertyValueChanged?.Invoke(this, e);
        internal void RaiseChildAdding(PropertyModelChildChangeEventArgs e) => ChildPropertyAdding?.Invoke(this, e);
        internal void RaiseChildAdded(PropertyModelChildChangeEventArgs e) => ChildPropertyAdded?.Invoke(this, e);
        internal void RaiseChildRemoving(PropertyModelChildChangeEventArgs e) => ChildPropertyRemoving?.Invoke(this, e);
        internal void RaiseChildRemoved(PropertyModelChildChangeEventArgs e) => ChildPropertyRemoved?.Invoke(this, e);
    }

    /// <summary>A category holding properties and category editors.</summary>
    public class CategoryModel : DataModelBase, ICategoryModel
    {
        private readonly string name;

        public CategoryModel(string name)
        {
            this.name = name ?? string.Empty;
        }

        public override string Name => name;

        public override string DisplayName => name;

        public override int SortImportance => -2;
    }

    /// <summary>Shows a category editor; its children are the properties the editor covers.</summary>
    public class CategoryEditorModel : DataModelBase, ICategoryEditorModel
    {
        private int sortOrder;

        public CategoryEditorModel(PropertyEditors.CategoryEditor categoryEditor)
        {
            CategoryEditor = categoryEditor;
        }

        public PropertyEditors.CategoryEditor CategoryEditor { get; }

        public override string Name => CategoryEditor?.DisplayName ?? CategoryEditor?.Category ?? string.Empty;

        public override string DisplayName => Name;

        public override int SortImportance => -1;

        /// <summary>Sort position; settable so a comparer can place the editor among its properties.</summary>
        public new int SortOrder
        {
            get => sortOrder;
            set
            {
                if (sortOrder != value)
                {
                    sortOrder = value;
                    NotifyPropertyChanged(nameof(SortOrder));
                }
            }
        }

        protected override int SortOrderCore => sortOrder;
    }
}
