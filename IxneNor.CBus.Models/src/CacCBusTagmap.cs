namespace IxneNor.CBus.Models;

using System;
using System.Text.Json.Serialization;

/// <summary>
/// Defines the <see cref="CacCBusTagmap"/>
/// </summary>
public class CacCBusTagmap : IEquatable<CacCBusTagmap>
{
    #region Properties

    /// <summary>
    /// Gets or sets the Address
    /// </summary>
    [JsonPropertyName("address")]
    public string Address { get; set; }

    /// <summary>
    /// Gets or sets the CBusTagmap
    /// </summary>
    [JsonPropertyName("cbustagmap")]
    public CBusTagmapTag CBusTagmap { get; set; }

    /// <summary>
    /// The Equals
    /// </summary>
    /// <param name="other">The other<see cref="CacCBusTagmap"/></param>
    /// <returns>The <see cref="bool"/></returns>
    public bool Equals(CacCBusTagmap other)
    {
        // A null other is never equal.
        if (other == null)
        {
            return false;
        }

        // Addresses compare ordinally and case-sensitively, with null and empty treated as the
        // same address.
        if (!string.Equals(this.Address, other.Address) && (!string.IsNullOrEmpty(this.Address) || !string.IsNullOrEmpty(other.Address)))
        {
            return false;
        }

        // Two null tagmaps are equal, and a null on only one side is unequal. Otherwise
        // CBusTagmapTag.Equals decides.
        return this.CBusTagmap != null ? this.CBusTagmap.Equals(other.CBusTagmap) : other.CBusTagmap == null;
    }

    /// <summary>
    /// The Equals
    /// </summary>
    /// <param name="obj">The obj<see cref="object"/></param>
    /// <returns>The <see cref="bool"/></returns>
    public override bool Equals(object obj) => this.Equals(obj as CacCBusTagmap);

    /// <summary>
    /// The GetHashCode
    /// </summary>
    /// <returns>The <see cref="int"/></returns>
    public override int GetHashCode() => (!string.IsNullOrEmpty(this.Address) ? this.Address.GetHashCode() : 0) ^ (this.CBusTagmap != null ? this.CBusTagmap.GetHashCode() : 0);

    #endregion
}
