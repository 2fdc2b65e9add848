/*
 * Kinds of error message: a report, its acknowledgement, or a clear.
 */
namespace IxneNor.CBus.Core
{
    public enum ErrorMessageType
    {
        ERROR_REPORT,
        ACK,
        CLEAR,
    }
}
