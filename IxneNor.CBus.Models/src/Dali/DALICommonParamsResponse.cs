/*
 * Plain data holder for a DALI device's common settings: group and scene membership bitmasks plus
 * four integer level values.
 */
namespace IxneNor.CBus.Models.Dali
{
    public class DALICommonParamsResponse
    {
        public int groupMembershipBitmask16 { get; set; }
        public int sceneMembershipBitmask16 { get; set; }
        public int minimumLevel { get; set; }
        public int failureLevel { get; set; }
        public int recoveryLevel { get; set; }
        public int maximumLevel { get; set; }
    }
}
