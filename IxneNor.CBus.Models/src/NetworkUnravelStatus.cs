/*
 * Unravel states. None is value 0, so an unset status reads as None.
 */
namespace IxneNor.CBus.Models
{
    public enum NetworkUnravelStatus
    {
        None=default,
        InProgress,
        Completed,
    }
}
