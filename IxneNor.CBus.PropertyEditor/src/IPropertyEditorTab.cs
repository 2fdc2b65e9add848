/*
 * A tab is itself a full property editor object, plus the header that names it.
 */
namespace IxneNor.CBus.PropertyEditor
{
    public interface IPropertyEditorTab : IPropertyEditorObject
    {
        IPropertyEditorTabHeader TabHeader { get; }
    }
}
