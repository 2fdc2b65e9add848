// Stand-in for the Actipro grids library: property models that read and write values through a PropertyDescriptor (own code, written from the callers).
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace ActiproSoftware.Windows.Controls.Grids.PropertyData
{
    /// <summary>
    /// Base of the property models: value, string form, standard values and read-only state all go
    /// through overridable <c>...Core</c> members; children are built lazily by the factory that made the model.
    /// </summary>
    public abstract class PropertyModelBase : DataModelBase, IPropertyModel
    {
        private DataModelCollection children;
        private bool disposed;

        internal DataFactory Factory { get; set; }
        internal IDataFactoryRequest Request { get; set; }

        public virtual string Category => CategoryCore;
        protected virtual string CategoryCore => null;

        public override string Description => DescriptionCore;
        protected virtual string DescriptionCore => null;

        public override string DisplayName => DisplayNameCore;
        protected virtual string DisplayNameCore => Name;

        public virtual object Target => null;

        public virtual Type ValueType => typeof(object);

        public virtual TypeConverter Converter => ConverterCore;
        protected virtual TypeConverter ConverterCore => TypeDescriptor.GetConverter(ValueType);

        /// <summary>The editor type for the value cell; null leaves the choice to the grid.</summary>
        public virtual Type ValueEditorType => null;

        /// <summary>The editor type for the whole row; null leaves the choice to the grid.</summary>
        public virtual Type TypeEditorType => null;

        public override int SortImportance => 0;

        /// <summary>Gets or sets the value; a change is announced to the tree root (which may cancel it) before and after.</summary>
        public object Value
        {
            get => ValueCore;
            set
            {
                var oldValue = ValueCore;
                if (Equals(oldValue, value))
                    return;
                var root = FindRoot();
                var args = new PropertyModelValueChangeEventArgs(this, oldValue, value);
                root?.RaiseValueChanging(args);
                if (args.Cancel)
                    return;
                ValueCore = value;
                OnValueWritten();
                root?.RaiseValueChanged(args);
            }
        }

        protected abstract object ValueCore { get; set; }

        /// <summary>The value of each object the row stands for (one for a single object).</summary>
        public virtual IList<object> Values => new List<object> { Value };

        /// <summary>The value converted to text by <see cref="Converter"/>; setting it parses the text back.</summary>
        public string ValueAsString
        {
            get
            {
                var value = Value;
                if (value == null)
                    return null;
                var converter = Converter;
                return converter != null && converter.CanConvertTo(CreateContext(), typeof(string))
                    ? converter.ConvertToString(CreateContext(), value)
                    : value.ToString();
            }
            set
            {
                var converter = Converter;
                if (ValueType == typeof(string) || converter == null)
                    Value = value;
                else if (value != null || !ValueType.IsValueType)
                    Value = value == null ? null : converter.ConvertFromString(CreateContext(), value);
            }
        }

        public bool IsValueReadOnly => IsValueReadOnlyCore;
        protected virtual bool IsValueReadOnlyCore => false;

        public bool IsReadOnly => IsReadOnlyCore;
        protected virtual bool IsReadOnlyCore => IsValueReadOnly;

        public bool HasStandardValues => HasStandardValuesCore;
        protected virtual bool HasStandardValuesCore => Converter?.GetStandardValuesSupported(CreateContext()) == true;

        public bool IsLimitedToStandardValues => IsLimitedToStandardValuesCore;
        protected virtual bool IsLimitedToStandardValuesCore => HasStandardValuesCore && Converter?.GetStandardValuesExclusive(CreateContext()) == true;

        public IEnumerable StandardValues => StandardValuesCore;
        protected virtual IEnumerable StandardValuesCore => HasStandardValuesCore ? Converter?.GetStandardValues(CreateContext()) : null;

        /// <summary>The standard values as text, through <see cref="Converter"/>.</summary>
        public IEnumerable<string> StandardValuesAsStrings
        {
            get
            {
                var values = StandardValues;
                if (values == null)
                    return Enumerable.Empty<string>();
                var converter = Converter;
                return values.Cast<object>().Select(v => v == null ? null : converter != null ? converter.ConvertToString(CreateContext(), v) : v.ToString()).ToList();
            }
        }

        /// <summary>Sets the value to the standard value after the current one (wrapping round); false when there is none.</summary>
        public virtual bool CycleToNextStandardValue()
        {
            if (IsValueReadOnly)
                return false;
            var values = StandardValues?.Cast<object>().ToList();
            if (values == null || values.Count == 0)
                return false;
            var index = values.FindIndex(v => Equals(v, Value));
            Value = values[(index + 1) % values.Count];
            return true;
        }

        /// <summary>Child properties: built on first read when the converter exposes sub-properties of a non-null value.</summary>
        public override DataModelCollection Children
        {
            get
            {
                if (children == null)
                {
                    children = new DataModelCollection();
                    if (Factory != null && Value != null && Converter?.GetPropertiesSupported(CreateContext()) == true)
                    {
                        var root = FindRoot();
                        foreach (var child in Factory.CreateChildPropertyModels(this, Request))
                        {
                            var args = new PropertyModelChildChangeEventArgs(this, child);
                            root?.RaiseChildAdding(args);
                            if (args.Cancel)
                                continue;
                            if (child is DataModelBase node)
                                node.Parent = this;
                            children.Add(child);
                            root?.RaiseChildAdded(args);
                        }
                    }
                }
                return children;
            }
        }

        /// <summary>Re-reads the value: raises the change notifications and drops child models built from the old value.</summary>
        public virtual void Refresh()
        {
            if (children != null && children.Count > 0)
            {
                var root = FindRoot();
                foreach (var child in children.OfType<IPropertyModel>().ToList())
                {
                    var args = new PropertyModelChildChangeEventArgs(this, child);
                    root?.RaiseChildRemoving(args);
                    (child as IDisposable)?.Dispose();
                    root?.RaiseChildRemoved(args);
                }
            }
            children = null;
            NotifyPropertyChanged(nameof(Value));
            NotifyPropertyChanged(nameof(ValueAsString));
            NotifyPropertyChanged(nameof(Children));
        }

        /// <summary>Called after <see cref="Value"/> wrote a new value.</summary>
        protected virtual void OnValueWritten() => Refresh();

        /// <summary>The context handed to <see cref="Converter"/>.</summary>
        protected virtual ITypeDescriptorContext CreateContext() => null;

        public void Dispose()
        {
            if (disposed)
                return;
            disposed = true;
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing && children != null)
            {
                foreach (var child in children.OfType<IDisposable>())
                    child.Dispose();
                children = null;
            }
        }
    }

    /// <summary>A property model whose name and display name are read once and then kept.</summary>
    public abstract class CachedPropertyModelBase : PropertyModelBase
    {
        private string name;
        private string displayName;

        public override string Name => name ??= NameCore ?? string.Empty;
        protected abstract string NameCore { get; }

        public override string DisplayName => displayName ??= DisplayNameCore ?? Name;
    }

    /// <summary>
    /// A property of a target object described by a <see cref="System.ComponentModel.PropertyDescriptor"/>:
    /// value get/set through the descriptor, labels, category, description and order from its attributes
    /// (<see cref="DisplayAttribute"/> first, then the component-model attributes), and change notification
    /// from the target when it implements <see cref="INotifyPropertyChanged"/>.
    /// </summary>
    public class PropertyDescriptorPropertyModel : CachedPropertyModelBase
    {
        private readonly object target;
        private readonly PropertyDescriptor propertyDescriptor;

        public PropertyDescriptorPropertyModel(object target, PropertyDescriptor propertyDescriptor)
        {
            this.target = target;
            this.propertyDescriptor = propertyDescriptor ?? throw new ArgumentNullException(nameof(propertyDescriptor));
            if (target is INotifyPropertyChanged notifier)
                notifier.PropertyChanged += OnTargetPropertyChanged;
        }

        public PropertyDescriptor PropertyDescriptor => propertyDescriptor;

        public override object Target => target;

        public override Type ValueType => propertyDescriptor.PropertyType;

        protected override TypeConverter ConverterCore => propertyDescriptor.Converter;

        private DisplayAttribute Display => propertyDescriptor.Attributes.OfType<DisplayAttribute>().FirstOrDefault();

        protected override string NameCore => propertyDescriptor.Name;

        protected override string DisplayNameCore => Display?.GetName() ?? propertyDescriptor.DisplayName;

        protected override string CategoryCore => Display?.GetGroupName() ?? propertyDescriptor.Category;

        protected override string DescriptionCore => Display?.GetDescription() ?? propertyDescriptor.Description;

        protected override int SortOrderCore => Display?.GetOrder() ?? 0;

        /// <summary>The editor named by an <see cref="EditorAttribute"/> whose base type is <see cref="PropertyEditors.PropertyEditor"/>.</summary>
        public override Type TypeEditorType
        {
            get
            {
                foreach (var editor in propertyDescriptor.Attributes.OfType<EditorAttribute>())
                {
                    var baseType = Type.GetType(editor.EditorBaseTypeName ?? string.Empty);
                    if (baseType != null && typeof(PropertyEditors.PropertyEditor).IsAssignableFrom(baseType))
                        return Type.GetType(editor.EditorTypeName);
                }
                return null;
            }
        }

        protected override object ValueCore
        {
            get => target == null ? null : propertyDescriptor.GetValue(target);
            set => propertyDescriptor.SetValue(target, value);
        }

        protected override bool IsValueReadOnlyCore => propertyDescriptor.IsReadOnly;

        /// <summary>A target that notifies announces the change itself; others are refreshed here.</summary>
        protected override void OnValueWritten()
        {
            if (target is not INotifyPropertyChanged)
                Refresh();
        }

        private void OnTargetPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == propertyDescriptor.Name)
                Refresh();
        }

        protected override ITypeDescriptorContext CreateContext() => new DescriptorContext(target, propertyDescriptor);

        protected override void Dispose(bool disposing)
        {
            if (disposing && target is INotifyPropertyChanged notifier)
                notifier.PropertyChanged -= OnTargetPropertyChanged;
            base.Dispose(disposing);
        }

        private sealed class DescriptorContext : ITypeDescriptorContext
        {
            public DescriptorContext(object instance, PropertyDescriptor descriptor)
            {
                Instance = instance;
                PropertyDescriptor = descriptor;
            }

            public IContainer Container => null;
            public object Instance { get; }
            public PropertyDescriptor PropertyDescriptor { get; }
            public object GetService(Type serviceType) => null;
            public void OnComponentChanged() { }
            public bool OnComponentChanging() => true;
        }
    }

    /// <summary>
    /// One row for the same property of several data objects: shows the common value (null when they
    /// differ) and writes a new value to all of them.
    /// </summary>
    public class MergedPropertyModel : CachedPropertyModelBase
    {
        public MergedPropertyModel(IEnumerable<IPropertyModel> propertyModels)
        {
            PropertyModels = propertyModels.ToList();
            if (PropertyModels.Count == 0)
                throw new ArgumentException("At least one property model is needed.", nameof(propertyModels));
            foreach (var model in PropertyModels)
                model.PropertyChanged += OnMemberPropertyChanged;
        }

        /// <summary>The merged models, one per data object.</summary>
        public IList<IPropertyModel> PropertyModels { get; }

        private IPropertyModel First => PropertyModels[0];

        protected override string NameCore => First.Name;
        public override IList<object> Values => PropertyModels.Select(m => m.Value).ToList();
        protected override string DisplayNameCore => First.DisplayName;
        protected override string CategoryCore => First.Category;
        protected override string DescriptionCore => First.Description;
        protected override int SortOrderCore => First.SortOrder;
        public override object Target => First.Target;
        public override Type ValueType => First.ValueType;
        protected override TypeConverter ConverterCore => First.Converter;
        public override Type ValueEditorType => First.ValueEditorType;
        public override Type TypeEditorType => First.TypeEditorType;
        protected override bool IsValueReadOnlyCore => PropertyModels.Any(m => m.IsValueReadOnly);
        protected override bool HasStandardValuesCore => First.HasStandardValues;
        protected override bool IsLimitedToStandardValuesCore => First.IsLimitedToStandardValues;
        protected override IEnumerable StandardValuesCore => First.StandardValues;

        /// <summary>Merged rows have no child rows.</summary>
        public override DataModelCollection Children => empty;
        private readonly DataModelCollection empty = new DataModelCollection();

        protected override object ValueCore
        {
            get
            {
                var value = First.Value;
                return PropertyModels.Skip(1).All(m => Equals(m.Value, value)) ? value : null;
            }
            set
            {
                foreach (var model in PropertyModels)
                    model.Value = value;
            }
        }

        protected override void OnValueWritten()
        {
        }

        private void OnMemberPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Value))
            {
                NotifyPropertyChanged(nameof(Value));
                NotifyPropertyChanged(nameof(ValueAsString));
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (var model in PropertyModels)
                {
                    model.PropertyChanged -= OnMemberPropertyChanged;
                    model.Dispose();
                }
            }
            base.Dispose(disposing);
        }
    }
}
