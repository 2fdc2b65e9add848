/*
 * Actipro category editor that draws a whole category with the template registered under
 * RemoteCategoryEditorTemplate.
 */
using ActiproSoftware.Windows.Controls.Grids.PropertyEditors;
using System.Windows;

namespace IxneNor.CBus.PropertyEditor.Editors
{
    public class RemoteOnOffCategoryEditor : CategoryEditor
    {
        public RemoteOnOffCategoryEditor()
        {
            EditorTemplateKey = "RemoteCategoryEditorTemplate";
        }
    }
}
