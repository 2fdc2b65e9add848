/*
 * Internal property editor; the grid renders values it handles with the template found under its
 * key.
 */
namespace IxneNor.CBus.PropertyEditor.Editors
{
    using ActiproSoftware.Windows.Controls.Grids.PropertyEditors;

    internal class DimmingCurveComboBoxEditor : PropertyEditor
    {
        public DimmingCurveComboBoxEditor()
        {
            ValueTemplateKey = "DimmingCurvePropertyEditorCustomTemplate";
        }
    }
}
