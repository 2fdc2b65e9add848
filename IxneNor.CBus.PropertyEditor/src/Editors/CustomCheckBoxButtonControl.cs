/*
 * Despite the Control suffix, this is a property editor whose sole setting is its value template
 * key.
 */
namespace IxneNor.CBus.PropertyEditor.Editors
{
    using ActiproSoftware.Windows.Controls.Grids.PropertyEditors;

    public class CustomCheckBoxButtonControl : PropertyEditor
    {
        public CustomCheckBoxButtonControl()
        {
            ValueTemplateKey = "CheckBoxWithButtonControlTemplate";
        }
    }
}
