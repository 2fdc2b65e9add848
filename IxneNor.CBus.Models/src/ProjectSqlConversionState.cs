/*
 * Conversion states. Unknown is 0, so it is the default value.
 */
namespace IxneNor.CBus.Models
{
    public enum ProjectSqlConversionState
    {
        Unknown,
        NotConverted,
        ConversionInProgress,
        ConversionFailed,
        Converted
    }
}
