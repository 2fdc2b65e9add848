/*
 * Declares the abstract view-model surface for editing nightlight colours: an int selection,
 * editable custom and dynamic colour collections, and a read-only list of named profiles with a
 * selected entry. Subclasses supply all storage and implement the two update methods.
 */
using System.Collections.ObjectModel;
using DynamicData.Binding;

namespace IxneNor.CBus.PropertyEditor.Model;

public abstract class BaseNightlightColourVM : BaseCompositeVM
{
    public abstract int ColourSelection { get; set; }
    /// <summary>
    /// Unlike the read-only profile list, these are DynamicData IObservableCollection instances,
    /// which callers can change in place.
    /// </summary>
    public abstract IObservableCollection<CustomUserColor> CustomUserColors { get; }
    public abstract IObservableCollection<DynamicColor> DynamicColors { get; }
    public abstract NameBasedNightlightColourProfile SelectedNightlightColourProfile { get; set; }
    public abstract ReadOnlyObservableCollection<NameBasedNightlightColourProfile> NightlightColourProfilesList { get; }
    /// <summary>
    /// Receives an index and a colour object separately; nothing here ties currentIndex to the
    /// colour's own ColorIndex.
    /// </summary>
    public abstract void UpdateUserColorDataSource(int currentIndex, CustomUserColor customUserColor);
    public abstract void NotifyUpdatedDynamicColorDataSource();

    /// <summary>
    /// Only these two properties are registered; the custom and dynamic colour collections are not
    /// among them.
    /// </summary>
    protected BaseNightlightColourVM() => TrackProperties(new[]
        {
            nameof(ColourSelection),
            nameof(SelectedNightlightColourProfile)
        });
}
