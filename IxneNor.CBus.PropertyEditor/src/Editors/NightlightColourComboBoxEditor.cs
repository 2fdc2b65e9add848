/*
 * Property editor whose appearance comes entirely from the value template resource named in its
 * constructor.
 */
namespace IxneNor.CBus.PropertyEditor.Editors
{
    using ActiproSoftware.Windows.Controls.Grids.PropertyEditors;

    public class NightlightColourComboBoxEditor : PropertyEditor
    {
        public NightlightColourComboBoxEditor()
        {
            ValueTemplateKey = "NightlightColourPropertyEditorCustomTemplate";
        }
    }
}
