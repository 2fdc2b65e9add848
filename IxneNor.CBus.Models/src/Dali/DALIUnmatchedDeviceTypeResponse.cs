/*
 * Holds unmatched device types as a plain integer array, duplicates allowed.
 */
namespace IxneNor.CBus.Models.Dali
{
    public class DALIUnmatchedDeviceTypeResponse
    {
        public int[] UnmatchedDeviceTypes { get; set; }
    }
}
