/*
 * Compares two applications by identity only (address, name and description), ignoring counts,
 * network and cache contents. Two nulls are equal; a single null is not.
 */
using System.Diagnostics.CodeAnalysis;

namespace IxneNor.CBus.Models
{
    public class ApplicationCoreEqualityComparer : IEqualityComparer<Application>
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
                    && x.Description == y.Description;
            }
        }

        public int GetHashCode([DisallowNull] Application obj)
        {
            // Hashes exactly the three fields that Equals compares.
            return HashCode.Combine(obj.Address, obj.Name, obj.Description);
        }
    }
}
