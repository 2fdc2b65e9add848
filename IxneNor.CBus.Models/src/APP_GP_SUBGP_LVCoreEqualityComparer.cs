/*
 * Compares two APP_GP_SUBGP_LV entries by address and name. Two nulls count as equal and a single
 * null as unequal.
 */
using System.Diagnostics.CodeAnalysis;

namespace IxneNor.CBus.Models
{
    public class APP_GP_SUBGP_LVCoreEqualityComparer : IEqualityComparer<APP_GP_SUBGP_LV>
    {
        public bool Equals(APP_GP_SUBGP_LV x, APP_GP_SUBGP_LV y)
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
                    && x.Name == y.Name;
            }
        }
        /// <summary>
        /// Hashes the same two fields that Equals compares, so equal entries hash alike. The
        /// argument must not be null.
        /// </summary>
        public int GetHashCode([DisallowNull] APP_GP_SUBGP_LV obj)
        {
            return HashCode.Combine(obj.Address, obj.Name);
        }
    }
}
