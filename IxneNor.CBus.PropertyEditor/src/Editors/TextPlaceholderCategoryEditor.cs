/*
 * Actipro category editor whose only setting is TextPlaceholderCustomControlTemplate as the
 * resource key for the category's template.
 */
using ActiproSoftware.Windows.Controls.Grids.PropertyEditors;
using IxneNor.CBus.PropertyEditor;
using System.Windows;

namespace IxneNor.CBus.PropertyEditor.Editors
{
    public class TextPlaceholderCategoryEditor : CategoryEditor
    {
        public TextPlaceholderCategoryEditor()
        {
            EditorTemplateKey = "TextPlaceholderCustomControlTemplate";
        }
    }
}
