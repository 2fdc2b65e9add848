/*
 * Grid category editor; all it does is point the category at one template resource by key.
 */
using ActiproSoftware.Windows.Controls.Grids.PropertyEditors;

namespace IxneNor.CBus.PropertyEditor.Editors
{
    public class ChannelStatusCategoryEditor : CategoryEditor
    {
        public ChannelStatusCategoryEditor()
        {
            EditorTemplateKey = "ChannelStatusCategoryEditorTemplate";
        }
    }
}
