/*
 * Property editor that only chooses, by resource key, the template used to show values.
 */
namespace IxneNor.CBus.PropertyEditor.Editors
{
    using ActiproSoftware.Windows.Controls.Grids.PropertyEditors;

    public class LevelSliderCustomEditor : PropertyEditor
    {
        public LevelSliderCustomEditor()
        {
            ValueTemplateKey = "LevelSliderCustomControlTemplate";
        }
    }
}
