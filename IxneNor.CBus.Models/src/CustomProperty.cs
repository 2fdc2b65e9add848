/*
 * A name/value pair that raises change notifications when either part changes, and a comparer that
 * treats two pairs as equal when both Name and Value match.
 */
using System.Diagnostics.CodeAnalysis;

using ReactiveUI;

namespace IxneNor.CBus.Models
{
    /// <summary>
    /// One name/value pair of a C-Bus object's CustomProperties; Name is its key in the owner's cache.
    /// </summary>
    public class CustomProperty : BaseModel
    {
        private string name = string.Empty;
        private string value = string.Empty;

        public CustomProperty()
        {
        }

        /// <summary>
        /// Sets the fields directly, so building an item this way raises no change notification.
        /// </summary>
        public CustomProperty(string name, string value)
        {
            this.name = name;
            this.value = value;
        }

        public string Name
        {
            get => name;
            set => this.RaiseAndSetIfChanged(ref name, value);
        }

        public string Value
        {
            get => value;
            // The field is written through this. because the setter's value parameter hides it.
            set => this.RaiseAndSetIfChanged(ref this.value, value);
        }
    }

    /// <summary>
    /// Compares name and value.
    /// </summary>
    public class CustomPropertyCoreEqualityComparer : IEqualityComparer<CustomProperty>
    {
        public bool Equals(CustomProperty x, CustomProperty y) => (x, y) switch
        {
            (null, null) => true,
            (null, _) => false,
            (_, null) => false,
            _ => x.Name == y.Name && x.Value == y.Value
        };

        /// <summary>
        /// Hashes the same two fields Equals compares, so equal pairs always hash alike.
        /// </summary>
        public int GetHashCode([DisallowNull] CustomProperty obj) => HashCode.Combine(obj.Name, obj.Value);
    }
}
