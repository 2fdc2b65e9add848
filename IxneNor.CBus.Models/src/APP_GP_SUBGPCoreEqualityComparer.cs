/*
 * Treats two APP_GP_SUBGP items as equal when address, name and custom properties match. The hash
 * combines only address and name, which stays consistent because items judged equal always share
 * both.
 */
using System.Diagnostics.CodeAnalysis;

namespace IxneNor.CBus.Models
{
    public class APP_GP_SUBGPCoreEqualityComparer : IEqualityComparer<APP_GP_SUBGP>
    {
        /// <summary>
        /// Two nulls count as equal, while exactly one null is unequal.
        /// </summary>
        public bool Equals(APP_GP_SUBGP x, APP_GP_SUBGP y)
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

        public int GetHashCode([DisallowNull] APP_GP_SUBGP obj)
        {
            return HashCode.Combine(obj.Address, obj.Name);
        }
    }
}
