/*
 * Decides whether two APP_GP nodes carry the same core data by comparing address, name and custom
 * properties, but not the child cache. Diff updates use it to decide which nodes to keep.
 */
using System.Diagnostics.CodeAnalysis;

namespace IxneNor.CBus.Models
{
    public class APP_GPCoreEqualityComparer : IEqualityComparer<APP_GP>
    {
        public bool Equals(APP_GP x, APP_GP y)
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
                var custompropertiescomparer = new CustomPropertiesCoreEqualityComparer();
                return x.Address == y.Address
                    && x.Name == y.Name
                    && custompropertiescomparer.Equals(x.CustomProperties, y.CustomProperties);
            }
        }

        public int GetHashCode([DisallowNull] APP_GP obj)
        {
            // Hashes only Address and Name. Nodes that are equal under Equals always share these,
            // so leaving custom properties out keeps the hash consistent.
            return HashCode.Combine(obj.Address, obj.Name);
        }
    }
}
