/*
 * Control widget events that a key input link can react to.
 */
namespace IxneNor.CBus.Core
{
    public enum NccKeyInputLinkedEventType
    {
        ControlWidgetTurnsOn,
        ControlWidgetTurnsOff,
        ControlWidgetTimerExpiry
    }
}
