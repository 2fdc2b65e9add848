/*
 * Holds six integer parameters. The two Bitmask16 values are plain ints, so nothing here limits
 * them to sixteen bits.
 */
namespace IxneNor.CBus.Models.Dali.EcgParams
{
    public class DaliCommonParams102Response
    {
        public int FailureLevel { get; set; }
        public int MaximumLevel { get; set; }
        public int MinimumLevel { get; set; }
        public int RecoveryLevel { get; set; }
        public int SceneMembershipBitmask16 { get; set; }
        public int GroupMembershipBitmask16 { get; set; }
    }
}
