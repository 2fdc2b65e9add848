/*
 * Property editor carrying no logic; its one assignment tells the grid which resource template
 * shows this property's value.
 */
namespace IxneNor.CBus.PropertyEditor.Editors
{
    using ActiproSoftware.Windows.Controls.Grids.PropertyEditors;

    public class LightingTypeWidgetKeyFunctionComboBoxPropertyEditor : PropertyEditor
    {
        public LightingTypeWidgetKeyFunctionComboBoxPropertyEditor()
        {
            ValueTemplateKey = "LightingTypeWidgetKeyFunctionComboBoxPropertyEditorTemplate";
        }
    }
}
