/*
 * Internal property editor; its constructor's single step picks the value template by resource
 * key.
 */
namespace IxneNor.CBus.PropertyEditor.Editors
{
    using ActiproSoftware.Windows.Controls.Grids.PropertyEditors;

    internal class CustomCheckBoxComboBoxEditor : PropertyEditor
    {
        public CustomCheckBoxComboBoxEditor()
        {
            ValueTemplateKey = "CheckBoxWithComboBoxControlTemplate";
        }
    }
}
