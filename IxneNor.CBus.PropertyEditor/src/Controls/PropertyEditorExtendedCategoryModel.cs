using ActiproSoftware.Windows.Controls.Grids.PropertyData;

namespace IxneNor.CBus.PropertyEditor.Controls;

/// <summary>
/// Represents a category element.
/// </summary>
public class PropertyEditorExtendedCategoryModel : CategoryModel
{
    /// <summary>
    /// Initializes a new instance of <see cref="PropertyEditorExtendedCategoryModel"/>.
    /// </summary>
    /// <param name="name">The name of the category.</param>
    public PropertyEditorExtendedCategoryModel(string name)
        : base(name)
    { }

    /// <summary>
    /// Gets whether the category is visible based on its children.
    /// </summary>
    public bool IsVisible
    {
        get
        {
            // A category without children is hidden.
            if (Children == null)
            {
                return false;
            }

            // Visible if any child property or nested category is visible, a category editor has
            // an editor attached, or any merged property exists, whatever its own visibility.
            return
                Children.OfType<PropertyEditorDynamicPropertyModel>().Any(x => x.IsVisible) ||
                Children.OfType<PropertyEditorExtendedCategoryModel>().Any(x => x.IsVisible) ||
                Children.OfType<PropertyEditorExtendedCategoryEditorModel>().Any(x => x.CategoryEditor != null) ||
                Children.OfType<MergedPropertyModel>().Any();
        }

        // The assigned value is ignored. Setting it only raises a change, so bindings re-read the
        // computed getter.
        set => NotifyPropertyChanged("IsVisible");
    }

    /// <summary>
    /// Determines whether the property expander shows or not.
    /// </summary>
    public static bool IsExpandable => true;

    /// <summary>
    /// Determines whether the property is enabled.
    /// </summary>
    public static bool IsEnabled => true;
}
