using System.Diagnostics.CodeAnalysis;

using DynamicData;
using ReactiveUI;

namespace IxneNor.CBus.Models
{
    /// <summary>
    /// A group address of an application, holding its levels in a cache keyed by Address and
    /// exposed only through a read-only view.
    /// </summary>
    public class Group : BaseModel
    {
        private int address;
        private string name = string.Empty;
        private string description = string.Empty;
        private CustomProperties customProperties;
        private readonly SourceCache<Level, int> levelscache = new(l => l.Address);

        public Group()
        {
            ObservableLevelsCache = levelscache.AsObservableCache();
            customProperties = new CustomProperties();
        }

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

        public CustomProperties CustomProperties
        {
            get => customProperties;
            set => this.RaiseAndSetIfChanged(ref customProperties, value);
        }

        public IObservableCache<Level, int> ObservableLevelsCache { get; }

        /// <summary>
        /// Emits only differences: addresses missing from levels are removed, and items the
        /// comparer finds unequal are replaced.
        /// </summary>
        public void UpdateLevels(IEnumerable<Level> levels, IEqualityComparer<Level> diffcomparer)
        {
            levelscache.EditDiff(levels, diffcomparer);
        }

        /// <summary>
        /// Hands over the levels read from the project (keyed by their index in the project);
        /// unchanged levels keep their instance.
        /// </summary>
        public void LoadLevels(IDictionary<string, Level> levels)
        {
            UpdateLevels(levels.Values, new LevelCoreEqualityComparer());
        }

        /// <summary>
        /// Replaces any level with the same address.
        /// </summary>
        public void AddLevel(Level level)
        {
            levelscache.AddOrUpdate(level);
        }
    }

    /// <summary>
    /// Compares address, name and custom properties; levels are ignored.
    /// </summary>
    public class GroupCoreEqualityComparer : IEqualityComparer<Group>
    {
        public bool Equals(Group x, Group y) => (x, y) switch
        {
            (null, null) => true,
            (null, _) => false,
            (_, null) => false,
            _ =>
                x.Address == y.Address &&
                x.Name == y.Name &&
                new CustomPropertiesCoreEqualityComparer().Equals(x.CustomProperties, y.CustomProperties)
        };

        public int GetHashCode([DisallowNull] Group obj) => HashCode.Combine(obj.Address, obj.Name);
    }
}
