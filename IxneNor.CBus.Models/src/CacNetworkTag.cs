namespace IxneNor.CBus.Models;

using System;
using System.Text.Json.Serialization;

/// <summary>
/// Defines the <see cref="CacNetworkTag"/>
/// </summary>
public class CacNetworkTag : IEquatable<CacNetworkTag>
{
    #region Properties

    /// <summary>
    /// Gets or sets the Destination
    /// </summary>
    [JsonPropertyName("destination")]
    public long Destination { get; set; }

    /// <summary>
    /// Gets or sets the Route
    /// </summary>
    [JsonPropertyName("route")]
    public string Route { get; set; }

    /// <summary>
    /// The Equals
    /// </summary>
    /// <param name="other">The other<see cref="CacNetworkTag"/></param>
    /// <returns>The <see cref="bool"/></returns>
    public bool Equals(CacNetworkTag other)
    {
        if (other == null)
        {
            return false;
        }

        // Route is compared ordinally and case-sensitively, with null and empty treated as the
        // same route. Because && binds tighter than ||, the both-empty test is one alternative to
        // the string match. Destination must always match exactly.
        return (string.Equals(this.Route, other.Route) || string.IsNullOrEmpty(this.Route) && string.IsNullOrEmpty(other.Route)) && this.Destination == other.Destination;
    }

    /// <summary>
    /// The Equals
    /// </summary>
    /// <param name="obj">The obj<see cref="object"/></param>
    /// <returns>The <see cref="bool"/></returns>
    public override bool Equals(object obj) => this.Equals(obj as CacNetworkTag);

    /// <summary>
    /// The GetHashCode
    /// </summary>
    /// <returns>The <see cref="int"/></returns>
    public override int GetHashCode() => (!string.IsNullOrEmpty(this.Route) ? this.Route.GetHashCode() : 0) ^ this.Destination.GetHashCode();

    #endregion
}
