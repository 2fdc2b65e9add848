/*
 * Exposes one read-only integer preset level for a widget.
 */
namespace IxneNor.CBus.PropertyEditor
{
    public interface IPresetLevelWidgetProperty
    {
        public int PresetLevel { get; }
    }
}
