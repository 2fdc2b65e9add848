/*
 * Property editor without overrides; the value template it uses is chosen by key at construction.
 */
namespace IxneNor.CBus.PropertyEditor.Editors
{
    using ActiproSoftware.Windows.Controls.Grids.PropertyEditors;

    public class NCCRelayLogicGroupEditor : PropertyEditor
    {
        public NCCRelayLogicGroupEditor()
        {
            ValueTemplateKey = "NCCRelayLogicGroupEditorTemplate";
        }
    }
}
