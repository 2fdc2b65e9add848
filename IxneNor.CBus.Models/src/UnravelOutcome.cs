/*
 * Unravel outcomes. NONE is 0, so it is the default value.
 */
namespace IxneNor.CBus.Models
{
    public enum UnravelOutcome
    {
        NONE,
        MOVED,
        NOT_MOVED,
        RESTORED
    }
}
