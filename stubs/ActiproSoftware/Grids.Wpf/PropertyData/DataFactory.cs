// Stand-in for the Actipro grids library: builds the property grid's model tree from the data objects (own code, written from the callers).
using System.Collections;
using System.ComponentModel;
using ActiproSoftware.Windows.Controls.Grids.PropertyEditors;

namespace ActiproSoftware.Windows.Controls.Grids.PropertyData
{
    /// <summary>What the grid asks a factory for: the objects to show and how to arrange them.</summary>
    public interface IDataFactoryRequest
    {
        IList<object> DataObjects { get; }
        IEnumerable<CategoryEditor> CategoryEditors { get; }
        bool AreCategoriesVisible { get; }
        IComparer<IDataModel> SortComparer { get; }
    }

    public class DataFactoryRequest : IDataFactoryRequest
    {
        public DataFactoryRequest(IEnumerable dataObjects)
        {
            DataObjects = dataObjects?.Cast<object>().Where(o => o != null).ToList() ?? new List<object>();
        }

        public IList<object> DataObjects { get; }
        public IEnumerable<CategoryEditor> CategoryEditors { get; set; } = Enumerable.Empty<CategoryEditor>();
        public bool AreCategoriesVisible { get; set; } = true;
        public IComparer<IDataModel> SortComparer { get; set; } = new DataModelSortComparer();
    }

    /// <summary>
    /// Builds the tree: one property model per property (merged over several objects), grouped into
    /// categories, with the properties a category editor covers moved under that editor, all sorted.
    /// </summary>
    public abstract class DataFactory
    {
        /// <summary>Builds the whole tree for <paramref name="request"/>.</summary>
        public virtual DataModelRoot GetDataModels(IDataFactoryRequest request)
        {
            var root = new DataModelRoot();
            var objects = request.DataObjects;
            if (objects.Count == 0)
                return root;

            IList<IPropertyModel> properties = objects.Count == 1
                ? GetPropertyModels(objects[0], request) ?? new List<IPropertyModel>()
                : MergePropertyModels(objects, request);
            foreach (var property in properties)
                Attach(property, request);

            if (!request.AreCategoriesVisible)
            {
                foreach (var property in properties)
                    root.AddChild(property);
                Sort(root, request);
                return root;
            }

            foreach (var group in properties.GroupBy(p => string.IsNullOrEmpty(p.Category) ? "Misc" : p.Category))
            {
                var category = CreateCategoryModel(group.Key, request);
                if (category == null)
                    continue;
                var remaining = group.ToList();
                foreach (var editor in request.CategoryEditors ?? Enumerable.Empty<CategoryEditor>())
                {
                    if (editor == null || (editor.Category != null && editor.Category != group.Key))
                        continue;
                    var covered = remaining.Where(p => editor.Covers(p.Name)).ToList();
                    if (covered.Count == 0)
                        continue;
                    var editorModel = CreateCategoryEditorModel(editor, request);
                    if (editorModel == null)
                        continue;
                    foreach (var property in covered)
                    {
                        remaining.Remove(property);
                        Add(editorModel, property);
                    }
                    Add(category, editorModel);
                }
                foreach (var property in remaining)
                    Add(category, property);
                Sort(category, request);
                root.AddChild(category);
            }
            Sort(root, request);
            return root;
        }

        /// <summary>The property models of one object.</summary>
        protected abstract IList<IPropertyModel> GetPropertyModels(object target, IDataFactoryRequest request);

        protected virtual ICategoryModel CreateCategoryModel(string name, IDataFactoryRequest request) => new CategoryModel(name);

        protected virtual ICategoryEditorModel CreateCategoryEditorModel(CategoryEditor categoryEditor, IDataFactoryRequest request)
            => new CategoryEditorModel(categoryEditor);

        /// <summary>
        /// One merged row per property that every object has (same name and type), unless a
        /// <see cref="MergablePropertyAttribute"/> forbids merging it.
        /// </summary>
        protected virtual IList<IPropertyModel> MergePropertyModels(IList<object> dataObjects, IDataFactoryRequest request)
        {
            var perObject = dataObjects.Select(o => GetPropertyModels(o, request) ?? new List<IPropertyModel>()).ToList();
            var merged = new List<IPropertyModel>();
            foreach (var first in perObject[0])
            {
                if (first is PropertyDescriptorPropertyModel { PropertyDescriptor.Attributes: var attributes }
                    && attributes[typeof(MergablePropertyAttribute)] is MergablePropertyAttribute { AllowMerge: false })
                    continue;
                var matches = perObject.Skip(1).Select(list => list.FirstOrDefault(m => m.Name == first.Name && m.ValueType == first.ValueType)).ToList();
                if (matches.All(m => m != null))
                    merged.Add(new MergedPropertyModel(new[] { first }.Concat(matches)));
            }
            foreach (var model in perObject.SelectMany(list => list).Except(merged.OfType<MergedPropertyModel>().SelectMany(m => m.PropertyModels)))
                model.Dispose();
            return merged;
        }

        /// <summary>Child rows of an expandable property: the properties of its value.</summary>
        internal IEnumerable<IPropertyModel> CreateChildPropertyModels(IPropertyModel parent, IDataFactoryRequest request)
        {
            var models = GetPropertyModels(parent.Value, request) ?? new List<IPropertyModel>();
            foreach (var model in models)
                Attach(model, request);
            return request?.SortComparer == null ? models : models.OrderBy(m => m, request.SortComparer).ToList();
        }

        private void Attach(IPropertyModel model, IDataFactoryRequest request)
        {
            if (model is PropertyModelBase node)
            {
                node.Factory = this;
                node.Request = request;
            }
            if (model is MergedPropertyModel merged)
                foreach (var member in merged.PropertyModels)
                    Attach(member, request);
        }

        private static void Add(IDataModel parent, IDataModel child)
        {
            if (parent is DataModelBase node)
                node.AddChild(child);
            else
                parent.Children.Add(child);
        }

        private static void Sort(IDataModel parent, IDataFactoryRequest request)
        {
            if (request.SortComparer == null || parent.Children.Count < 2)
                return;
            var sorted = parent.Children.OrderBy(c => c, request.SortComparer).ToList();
            parent.Children.Clear();
            foreach (var child in sorted)
                parent.Children.Add(child);
        }
    }

    /// <summary>Makes a property model for each browsable property that <see cref="TypeDescriptor"/> reports for the target.</summary>
    public class TypeDescriptorFactory : DataFactory
    {
        protected override IList<IPropertyModel> GetPropertyModels(object target, IDataFactoryRequest request)
        {
            var models = new List<IPropertyModel>();
            if (target == null)
                return models;
            foreach (PropertyDescriptor descriptor in TypeDescriptor.GetProperties(target, new Attribute[] { BrowsableAttribute.Yes }))
            {
                var isCollection = descriptor.PropertyType != typeof(string) && typeof(IEnumerable).IsAssignableFrom(descriptor.PropertyType);
                var model = isCollection
                    ? CreateCollectionPropertyModel(target, descriptor, request)
                    : CreatePropertyModel(target, descriptor, request);
                if (model != null)
                    models.Add(model);
            }
            return models;
        }

        protected virtual IPropertyModel CreatePropertyModel(object target, PropertyDescriptor propertyDescriptor, IDataFactoryRequest request)
            => new PropertyDescriptorPropertyModel(target, propertyDescriptor);

        protected virtual IPropertyModel CreateCollectionPropertyModel(object target, PropertyDescriptor propertyDescriptor, IDataFactoryRequest request)
            => CreatePropertyModel(target, propertyDescriptor, request);
    }

    /// <summary>
    /// Orders sibling nodes by sort importance (categories, then category editors, then properties),
    /// sort order, display name and finally creation order; each step can be switched off.
    /// </summary>
    public class DataModelSortComparer : IComparer<IDataModel>
    {
        public bool CanCompareSortImportance { get; set; } = true;
        public bool CanCompareSortOrder { get; set; } = true;
        public bool CanCompareDisplayName { get; set; } = true;
        public bool CanCompareIndex { get; set; } = true;

        public virtual int Compare(IDataModel left, IDataModel right)
        {
            if (ReferenceEquals(left, right))
                return 0;
            if (left == null || right == null)
                return left == null ? -1 : 1;
            int result;
            if (CanCompareSortImportance && (result = left.SortImportance.CompareTo(right.SortImportance)) != 0)
                return result;
            if (CanCompareSortOrder && (result = left.SortOrder.CompareTo(right.SortOrder)) != 0)
                return result;
            if (CanCompareDisplayName && (result = string.Compare(left.DisplayName, right.DisplayName, StringComparison.CurrentCulture)) != 0)
                return result;
            if (CanCompareIndex && left is DataModelBase l && right is DataModelBase r)
                return l.Index.CompareTo(r.Index);
            return 0;
        }
    }
}
