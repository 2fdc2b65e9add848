/*
 * Flattens one DALI channel from a catalog response into a row-like summary. It keeps the name and
 * description with schema fallbacks, a comma-joined list of display device types, and the address
 * and reconciliation flags. It also holds sixteen booleans for DALI group membership, decoded from
 * a 16-bit bitmask. The parameterless constructor leaves the group flags false and the mapped
 * addresses at their defaults, for callers that fill the object themselves.
 */
using IxneNor.CBus.Core.Classes;
using IxneNor.CBus.Models.Dali;
using System.Linq;

namespace IxneNor.CBus.Models
{
    public class DaliDeviceChannelSummary
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public string UnitTypes { get; set; }

        public string Oid { get; set; }

        public int DaliOid { get; set; }

        public int ShortAddress { get; set; }

        public bool Reconciled { get; set; }

        public bool Unallocated { get; set; }
        /// <summary>
        /// Without assignment, the mapped application address is 0 and the mapped group address is
        /// 255.
        /// </summary>
        public int MappedApplicationAddress { get; set; } = 0;
        public int MappedGroupAddress { get; set; } = 255;

        /// <summary>
        /// DaliGroupN holds entry N-1 of the parsed group-membership bitmask, so groups numbered 1
        /// to 16 match entries 0 to 15.
        /// </summary>
        public bool DaliGroup1 { get; set; }

        public bool DaliGroup2 { get; set; }

        public bool DaliGroup3 { get; set; }

        public bool DaliGroup4 { get; set; }

        public bool DaliGroup5 { get; set; }

        public bool DaliGroup6 { get; set; }

        public bool DaliGroup7 { get; set; }

        public bool DaliGroup8 { get; set; }

        public bool DaliGroup9 { get; set; }

        public bool DaliGroup10 { get; set; }

        public bool DaliGroup11 { get; set; }

        public bool DaliGroup12 { get; set; }

        public bool DaliGroup13 { get; set; }

        public bool DaliGroup14 { get; set; }

        public bool DaliGroup15 { get; set; }

        public bool DaliGroup16 { get; set; }
        /// <summary>
        /// Defaults to true, and neither constructor changes it.
        /// </summary>
        public bool DeviceUsed { get; set; } = true;

        public DaliDeviceChannelSummary()
        {
        }

        public DaliDeviceChannelSummary(DaliCatalogChannelResponse channel)
        {
            // A missing name parameter yields 'untitled ' plus the schema name, e.g. 'untitled
            // Sensor'; a missing description parameter falls back to the schema description.
            Name = channel.DbParams?.PARAM_COMMON_NAME?.Value ?? "untitled " + channel.Schema.Name;
            Description = channel.DbParams?.PARAM_COMMON_DESCRIPTION?.Value ?? channel.Schema.Desc;
            // A null schema type list gives an empty string instead of throwing; otherwise the
            // types appear in display form, separated by ', '.
            UnitTypes = string.Join(", ", channel.Schema.Types?.Select(x => DaliConstants.ToDaliDisplayDeviceType(x)) ?? Enumerable.Empty<string>());
            Oid = channel.Oid;
            DaliOid = channel.DaliOid;
            ShortAddress = channel.ShortAddress;
            Reconciled = channel.Reconciled;
            Unallocated = channel.Unallocated;

            // A missing ECG, missing common parameters or a bitmask of zero or less all take the
            // else branch, so every group flag ends up false.
            if (channel.DaliEcg != null && channel.DaliEcg.CommonParams102 != null && channel.DaliEcg.CommonParams102.groupMembershipBitmask16 > 0)
            {
                // ParseBitmask16 must return at least 16 entries, or the indexing below throws.
                var bit = BitmaskUtilities.ParseBitmask16(channel.DaliEcg.CommonParams102.groupMembershipBitmask16);
                DaliGroup1 = bit[0];
                DaliGroup2 = bit[1];
                DaliGroup3 = bit[2];
                DaliGroup4 = bit[3];
                DaliGroup5 = bit[4];
                DaliGroup6 = bit[5];
                DaliGroup7 = bit[6];
                DaliGroup8 = bit[7];
                DaliGroup9 = bit[8];
                DaliGroup10 = bit[9];
                DaliGroup11 = bit[10];
                DaliGroup12 = bit[11];
                DaliGroup13 = bit[12];
                DaliGroup14 = bit[13];
                DaliGroup15 = bit[14];
                DaliGroup16 = bit[15];
            }
            else
            {
                // The flags are set explicitly even though bool properties already default to
                // false.
                DaliGroup1 = false;
                DaliGroup2 = false;
                DaliGroup3 = false;
                DaliGroup4 = false;
                DaliGroup5 = false;
                DaliGroup6 = false;
                DaliGroup7 = false;
                DaliGroup8 = false;
                DaliGroup9 = false;
                DaliGroup10 = false;
                DaliGroup11 = false;
                DaliGroup12 = false;
                DaliGroup13 = false;
                DaliGroup14 = false;
                DaliGroup15 = false;
                DaliGroup16 = false;
            }
        }
    }
}
