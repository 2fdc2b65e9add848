/*
 * Actipro property editor whose value cell uses the data template registered under
 * ObservableApplicationGroupPECustomPropertyEditorTemplate; it adds no other behaviour of its own.
 */
using ActiproSoftware.Windows.Controls.Grids.PropertyEditors;
using System.Windows;

namespace IxneNor.CBus.PropertyEditor.Editors
{
    public class ObservableApplicationGroupCustomPropertyEditor : ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor
    {
        public ObservableApplicationGroupCustomPropertyEditor()
        {
            ValueTemplateKey = "ObservableApplicationGroupPECustomPropertyEditorTemplate";
            
        }
    }
}
