/*
 * Category editor that only assigns the resource key of the template drawing the whole category.
 */
using ActiproSoftware.Windows.Controls.Grids.PropertyEditors;

namespace IxneNor.CBus.PropertyEditor.Editors
{
    public class LogicCategoryEditor : CategoryEditor
    {
        public LogicCategoryEditor()
        {
            EditorTemplateKey = "LogicCategoryEditorTemplate";
        }
    }
}
