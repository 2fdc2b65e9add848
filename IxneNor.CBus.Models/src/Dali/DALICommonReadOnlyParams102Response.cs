/*
 * Plain data holder for three integer read-only values reported for a DALI device.
 */
namespace IxneNor.CBus.Models.Dali
{
    public class DALICommonReadOnlyParams102Response
    {
        public int PhysicalMinimumLevel { get; set; }
        public int DaliVersionSupported { get; set; }
        public int StatusBitmask8 { get; set; }
    }
}
