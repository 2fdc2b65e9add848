/*
 * Holds a tab's integer index and display name, both of them settable.
 */
namespace IxneNor.CBus.PropertyEditor
{
    public interface IPropertyEditorTabHeader
    {
        int TabIndex { get; set; }

        string DisplayName { get; set; }
    }
}
