using ActiproSoftware.Windows.Controls.Grids.PropertyData;
using ActiproSoftware.Windows.Controls.Grids.PropertyEditors;


namespace IxneNor.CBus.PropertyEditor.Controls;

/// <summary>
/// Represents a category editor element.
/// </summary>
public class PropertyEditorExtendedCategoryEditorModel : CategoryEditorModel
{
    /// <summary>
    /// Initializes a new instance of <see cref="PropertyEditorExtendedCategoryEditorModel"/>.
    /// </summary>
    /// <param name="categoryEditor">The target <see cref="CategoryEditor"/>.</param>
    public PropertyEditorExtendedCategoryEditorModel(CategoryEditor categoryEditor)
        : base(categoryEditor) { }
}
