/*
 * Value editor for the property grid; the constructor's key assignment is its whole configuration.
 */
namespace IxneNor.CBus.PropertyEditor.Editors
{
    using ActiproSoftware.Windows.Controls.Grids.PropertyEditors;

    public class InterlockSetHeaderPropertyEditor : PropertyEditor
    {
        public InterlockSetHeaderPropertyEditor()
        {
            ValueTemplateKey = "InterlockSetHeaderCustomControlTemplate";
        }
    }
}
