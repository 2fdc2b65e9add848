/*
 * A key input profile with a zero-based Index, a one-based Number, and a name and enabled flag
 * that raise change notifications. Copying, equality, hashing and both operators all use Index,
 * IsEnabled and Name.
 */
using ReactiveUI;
using IxneNor.CBus.Models;

namespace IxneNor.CBus.PropertyEditor.Model;

public class NccKeyInputProfile : ValidatableModel, IEquatable<NccKeyInputProfile>
{
    public int Index { get; init; }
    /// <summary>
    /// For example, Index 0 gives Number 1 and Index 3 gives Number 4.
    /// </summary>
    public int Number => Index + 1;

    /// <summary>
    /// New profiles start enabled.
    /// </summary>
    private bool _isEnabled = true;
    public bool IsEnabled { get => _isEnabled; set => this.RaiseAndSetIfChanged(ref _isEnabled, value); }

    private string _name = null!;
    public string Name { get => _name; set => this.RaiseAndSetIfChanged(ref _name, value); }

    public NccKeyInputProfile() : base()
    {
    }

    public NccKeyInputProfile(NccKeyInputProfile p)
    {
        Index = p.Index;
        IsEnabled = p.IsEnabled;
        Name = p.Name;
    }

    public override bool Equals(object? obj) =>
        obj is NccKeyInputProfile p && Index == p.Index && IsEnabled == p.IsEnabled && Name == p.Name;

    public bool Equals(NccKeyInputProfile? other)
    {
        if (other is not null)
        {
            return Index == other.Index && IsEnabled == other.IsEnabled && Name == other.Name;
        }
        return false;
    }

    /// <summary>
    /// The hash depends on IsEnabled and Name, which can change, so changing either while the
    /// profile is in a hashed collection leaves it under a stale hash.
    /// </summary>
    public override int GetHashCode() =>
        HashCode.Combine(Index, IsEnabled, Name);

    /// <summary>
    /// EqualityComparer.Default treats two nulls as equal and a single null as unequal, and
    /// otherwise calls Equals(NccKeyInputProfile).
    /// </summary>
    public static bool operator ==(NccKeyInputProfile? left, NccKeyInputProfile? right) =>
         EqualityComparer<NccKeyInputProfile>.Default.Equals(left, right);

    public static bool operator !=(NccKeyInputProfile? left, NccKeyInputProfile? right) =>
        !(left == right);
}
