/*
 * Network scan states. None is 0, so it is the default value.
 */
namespace IxneNor.CBus.Models
{
    public enum NetworkScanStatus
    {
        None,
        InProgress,
        Cancelling,
        Completed,
        Error
    }
}
