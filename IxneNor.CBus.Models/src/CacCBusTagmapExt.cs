namespace IxneNor.CBus.Models;

using System;
using System.Text.Json.Serialization;

/// <summary>
/// Defines the <see cref="CacCBusTagmapExt" />
/// </summary>
public class CacCBusTagmapExt : CacCBusTagmap
{
    #region Properties

    /// <summary>
    /// Gets or sets a value indicating whether AddTagmap.
    /// </summary>
    [JsonPropertyName("addtagmap")]
    public bool AddTagmap { get; internal set; } = true;

    #endregion

    #region Methods

    /// <summary>
    /// The Equals.
    /// </summary>
    /// <param name="obj">The obj<see cref="object"/>.</param>
    /// <returns>The <see cref="bool"/>.</returns>
    public override bool Equals(object obj) => base.Equals(obj);

    /// <summary>
    /// The GetHashCode.
    /// </summary>
    /// <returns>The <see cref="int"/>.</returns>
    public override int GetHashCode() => base.GetHashCode();

    #endregion
}
