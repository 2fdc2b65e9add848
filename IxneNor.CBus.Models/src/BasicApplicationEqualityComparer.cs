/*
 * Compares two applications by address, name, description and all seven count properties, ignoring
 * network and cache contents. It therefore reports a difference when only the counts changed.
 */
using System.Diagnostics.CodeAnalysis;

namespace IxneNor.CBus.Models
{
    public class BasicApplicationEqualityComparer : IEqualityComparer<Application>
    {
        public bool Equals(Application x, Application y)
        {
            if (x == null && y == null)
            {
                return true;
            }
            else if (x == null || y == null)
            {
                return false;
            }
            else
            {
                return x.Address == y.Address
                    && x.Name == y.Name
                    && x.Description == y.Description
                    && x.GroupCount == y.GroupCount
                    && x.LevelCount == y.LevelCount
                    && x.DeviceCount == y.DeviceCount
                    && x.ChannelCount == y.ChannelCount
                    && x.SubChannelCount == y.SubChannelCount
                    && x.TopLayerCount == y.TopLayerCount
                    && x.BottomLayerCount == y.BottomLayerCount;
            }
        }

        public int GetHashCode([DisallowNull] Application obj)
        {
            // Hashes only the three identity fields. Equal applications always share them, so
            // differing counts only place applications in the same hash bucket without breaking
            // Equals.
            return HashCode.Combine(obj.Address, obj.Name, obj.Description);
        }
    }
}
