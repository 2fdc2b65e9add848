/*
 * Category-level grid editor whose only job is naming the template resource that draws its entire
 * category.
 */
using ActiproSoftware.Windows.Controls.Grids.PropertyEditors;

namespace IxneNor.CBus.PropertyEditor.Editors
{
    public class AddInterlockSetCategoryEditor : CategoryEditor
    {
        public AddInterlockSetCategoryEditor()
        {
            EditorTemplateKey = "AddInterlockSetCustomControlTemplate";
        }
    }
}
