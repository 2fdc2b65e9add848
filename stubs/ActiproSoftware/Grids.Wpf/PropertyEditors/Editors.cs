// Stand-in for the Actipro grids library: editor descriptions that tell the property grid which template shows a value or a category.
using System.Collections.ObjectModel;
using System.Windows;

namespace ActiproSoftware.Windows.Controls.Grids.PropertyEditors
{
    /// <summary>Says how a value cell is shown: the template, or the resource key of the template.</summary>
    public class PropertyEditor
    {
        /// <summary>Resource key of the value template, looked up from the grid when <see cref="ValueTemplate"/> is null.</summary>
        public object ValueTemplateKey { get; set; }

        public DataTemplate ValueTemplate { get; set; }

        /// <summary>When set, the editor applies only to the property of this name.</summary>
        public string PropertyName { get; set; }

        /// <summary>When set, the editor applies only to properties of this type.</summary>
        public Type PropertyType { get; set; }
    }

    /// <summary>Generic value editor: the grid shows the value with its default template.</summary>
    public class CustomPropertyEditor : PropertyEditor
    {
    }

    /// <summary>Value editor for collection properties: the grid shows the items as child rows.</summary>
    public class CollectionPropertyEditor : PropertyEditor
    {
    }

    public class PropertyEditorCollection : ObservableCollection<PropertyEditor>
    {
    }

    /// <summary>Names one property that a <see cref="CategoryEditor"/> shows.</summary>
    public class CategoryEditorProperty
    {
        public string PropertyName { get; set; }
    }

    public class CategoryEditorPropertyCollection : Collection<CategoryEditorProperty>
    {
    }

    /// <summary>Shows several properties of one category with one template instead of one row each.</summary>
    public class CategoryEditor
    {
        /// <summary>The category whose properties the editor takes over; null matches any category.</summary>
        public string Category { get; set; }

        public string DisplayName { get; set; }

        /// <summary>Resource key of the editor template, looked up from the grid when <see cref="EditorTemplate"/> is null.</summary>
        public object EditorTemplateKey { get; set; }

        public DataTemplate EditorTemplate { get; set; }

        public CategoryEditorPropertyCollection Properties { get; } = new CategoryEditorPropertyCollection();

        /// <summary>True when the editor takes over the property named <paramref name="propertyName"/>.</summary>
        public bool Covers(string propertyName) => Properties.Any(p => p.PropertyName == propertyName);
    }

    public class CategoryEditorCollection : ObservableCollection<CategoryEditor>
    {
    }
}
