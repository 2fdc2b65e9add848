/*
 * A group level whose address, name and description raise change notifications, and a comparer
 * that looks at address and name only.
 */
using System.Diagnostics.CodeAnalysis;

using ReactiveUI;

namespace IxneNor.CBus.Models
{
    /// <summary>
    /// A named level of a group; Address is its key in the group's level cache.
    /// </summary>
    public class Level : BaseModel
    {
        private int address;
        private string name = string.Empty;
        private string description = string.Empty;

        public int Address
        {
            get => address;
            set => this.RaiseAndSetIfChanged(ref address, value);
        }

        public string Name
        {
            get => name;
            set => this.RaiseAndSetIfChanged(ref name, value);
        }

        public string Description
        {
            get => description;
            set => this.RaiseAndSetIfChanged(ref description, value);
        }
    }

    /// <summary>
    /// Compares address and name.
    /// </summary>
    public class LevelCoreEqualityComparer : IEqualityComparer<Level>
    {
        /// <summary>
        /// Description is not compared, so Group.LoadLevels, which diffs with this comparer, keeps
        /// the old instance when only a level's description changed.
        /// </summary>
        public bool Equals(Level x, Level y) => (x, y) switch
        {
            (null, null) => true,
            (null, _) => false,
            (_, null) => false,
            _ => x.Address == y.Address && x.Name == y.Name
        };

        /// <summary>
        /// Uses the same fields as Equals, keeping equal levels on equal hashes.
        /// </summary>
        public int GetHashCode([DisallowNull] Level obj) => HashCode.Combine(obj.Address, obj.Name);
    }
}
