/*
 * Actipro property editor whose value cell uses the data template registered under
 * StepperPropertyEditorTemplate; it adds no other behaviour.
 */
using ActiproSoftware.Windows.Controls.Grids.PropertyEditors;
using System.Windows;

namespace IxneNor.CBus.PropertyEditor.Editors
{
    public class StepperPropertyEditor : ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor
    {
        public StepperPropertyEditor()
        {
            ValueTemplateKey = "StepperPropertyEditorTemplate";
        }
    }
}
