/*
 * Internal property editor, configured only by the resource key of the template used for its
 * values.
 */
namespace IxneNor.CBus.PropertyEditor.Editors
{
    using ActiproSoftware.Windows.Controls.Grids.PropertyEditors;

    internal class LampProfileComboBoxEditor : PropertyEditor
    {
        public LampProfileComboBoxEditor()
        {
            ValueTemplateKey = "LampProfilePropertyEditorCustomTemplate";
        }
    }
}
