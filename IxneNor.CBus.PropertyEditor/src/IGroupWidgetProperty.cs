/*
 * Lets a widget property expose the observable application group it targets, read-only.
 */
using IxneNor.CBus.PropertyEditor.Model.CBus;

namespace IxneNor.CBus.PropertyEditor
{
    public interface IGroupWidgetProperty
    {
        public CbusObservableApplicationGroup Group { get; }
    }
}
