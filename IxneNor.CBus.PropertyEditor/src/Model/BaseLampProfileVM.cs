/*
 * Abstract base for lamp profile view models, laid out like the dimming-curve base. Its
 * constructor passes the names ProfileSelection and SelectedLampProfile to TrackProperties.
 * Derived classes supply the profile list, the custom profile details and the selection values.
 */
using System.Collections.ObjectModel;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using DynamicData;
using DynamicData.Binding;
using IxneNor.CBus.Services;

namespace IxneNor.CBus.PropertyEditor.Model;


public abstract class BaseLampProfileVM : BaseCompositeVM
{
    #region Abstract Members
    public abstract int ProfileSelection { get; set; }
    public abstract NameBasedLampProfile SelectedLampProfile { get; set; }

    public abstract IObservableCollection<CustomLoadProfileDetails> CustomProfileDetails { get; }

    public abstract ReadOnlyObservableCollection<NameBasedLampProfile> LampProfilesList { get; }
    #endregion
    protected BaseLampProfileVM()
    {
        // Initialisation
        TrackProperties(new[]
        {
            nameof(ProfileSelection),
            nameof(SelectedLampProfile),
        });
    }

    /// <summary>
    /// Derived classes decide how edited custom profile details at currentIndex are stored back
    /// into their data.
    /// </summary>
    public abstract void UpdateDataSource(int currentIndex, CustomLoadProfileDetails customLampProfileDetails);
}
