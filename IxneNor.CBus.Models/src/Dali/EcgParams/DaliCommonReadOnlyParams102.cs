/*
 * Holds three read-only DALI parameters as settable ints, with no range checks.
 */
namespace IxneNor.CBus.Models.Dali.EcgParams
{
    public class DaliCommonReadOnlyParams102
    {
        public int DaliVersionSupported { get; set; }
        public int PhysicalMinimumLevel { get; set; }
        public int StatusBitmask8 { get; set; }
    }
}
