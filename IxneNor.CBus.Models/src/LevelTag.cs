/*
 * One level of a tag map: display text and a numeric value. It is compared by value, with null and
 * empty text treated as equal, and CBusTagmapTag relies on this equality when comparing level
 * arrays.
 */
using System.Text.Json.Serialization;

namespace IxneNor.CBus.Models
{
    public class LevelTag : IEquatable<LevelTag>
    {
        [JsonPropertyName("text")]
        public string Text
        {
            get;
            set;
        }

        [JsonPropertyName("value")]
        public int Value
        {
            get;
            set;
        }

        public bool Equals(LevelTag other)
        {
            if (other == null) return false;
            return (string.Equals(Text, other.Text) || string.IsNullOrEmpty(Text) && string.IsNullOrEmpty(other.Text)) &&
                Value == other.Value;
        }

        public override bool Equals(object obj) => Equals(obj as LevelTag);

        /// <summary>
        /// Null and empty text both hash to 0 before the XOR, which keeps the hash consistent with
        /// Equals.
        /// </summary>
        public override int GetHashCode() => (string.IsNullOrEmpty(Text) ? 0 : Text.GetHashCode()) ^ Value.GetHashCode();
    }
}
