/*
 * Exposes a read-only trigger group and an action selector level as observable C-Bus model
 * objects.
 */
using IxneNor.CBus.PropertyEditor.Model.CBus;

namespace IxneNor.CBus.PropertyEditor
{
    public interface ITriggerGroupActionSelectorWidgetProperty
    {
        public CbusObservableGroup TriggerGroup { get; }
        public CbusObservableLevel ActionSelector { get; }
    }
}
