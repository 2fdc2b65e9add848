/*
 * Exposes one read-only integer ramp rate for a widget.
 */
namespace IxneNor.CBus.PropertyEditor
{
    public interface IRampRateWidgetProperty
    {
        public int RampRate { get; }
    }
}
