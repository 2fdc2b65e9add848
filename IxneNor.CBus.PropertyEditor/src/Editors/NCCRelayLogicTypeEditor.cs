/*
 * Property editor identified by its value template key alone, set once when the editor is created.
 */
namespace IxneNor.CBus.PropertyEditor.Editors
{
    using ActiproSoftware.Windows.Controls.Grids.PropertyEditors;

    public class NCCRelayLogicTypeEditor : PropertyEditor
    {
        public NCCRelayLogicTypeEditor()
        {
            ValueTemplateKey = "NCCRelayLogicTypeEditorTemplate";
        }
    }
}
