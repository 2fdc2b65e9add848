/*
 * Error parameters attached to an object tag: a device type string and a native flag. They are
 * compared by value, with null and empty device types treated as equal.
 */
using System.Text.Json.Serialization;

namespace IxneNor.CBus.Models
{
    public class Errorparams : IEquatable<Errorparams>
    {
        [JsonPropertyName("cbe_devicetype")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string CbeDevicetype { get; set; }

        /// <summary>
        /// The flag takes part in Equals and the hash even though ErrorparamsConverter never writes
        /// it.
        /// </summary>
        [JsonPropertyName("is_native")]
        public bool IsNative { internal get; set; }

        #region Equality
        public bool Equals(Errorparams other)
        {
            if (other == null) return false;
            return (string.Equals(CbeDevicetype, other.CbeDevicetype) || string.IsNullOrEmpty(CbeDevicetype) && string.IsNullOrEmpty(other.CbeDevicetype)) &&
                IsNative == other.IsNative;
        }

        public override bool Equals(object obj) => Equals(obj as Errorparams);

        public override int GetHashCode() => (string.IsNullOrEmpty(CbeDevicetype) ? 0 : CbeDevicetype.GetHashCode()) ^ IsNative.GetHashCode();

        #endregion
    }
}
