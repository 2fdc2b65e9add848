/// <summary>
/// The error type field indicate the type of error which is being reported, where:
/// FE – Unit error (Current Sense or Temperature Fault)
/// FD – LINE B Error
/// FC – LINE A Error
/// FB – Channel Aggregate Error
/// 7F – Channel Error
/// </summary>
namespace IxneNor.CBus.Core
{
    /// <summary>
    /// The values are the raw error type codes; Channel_Error 0x7F lies outside the 0xFB to 0xFE
    /// run.
    /// </summary>
    public enum EReportErrorType
    {
        Unit_Error = 0xFE,
        Line_B_Error = 0xFD,
        Line_A_Error = 0XFC,
        Channel_Aggregate_Error = 0xFB,
        Channel_Error = 0X7F
    }
}
