/*
 * Abstract base for a view model over a key input unit's profile-enable group. The constructor
 * keeps the group observable, builds a StaticPropertyModelProvider from it and the parent device,
 * and registers the restore index and profile list names with TrackProperties. The group and the
 * provider are then exposed read-only, while subclasses supply the profile lists, the restore
 * index and the edit dialog command.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using ReactiveUI;
using IxneNor.CBus.Models;
using IxneNor.CBus.PropertyEditor.Model.CBus;
using IxneNor.CBus.PropertyEditor.Model.Devices;

namespace IxneNor.CBus.PropertyEditor.Model;

public abstract class BaseNccKeyInputUnitProfileEnableGroupVM : BaseCompositeVM
{
    protected readonly CbusObservableGroup _profileEnableGroupObservable;
    protected readonly IPropertyModelProvider<BaseGroupVM, ValidatableDevice> _modelProvider;

    public abstract ReadOnlyObservableCollection<NccKeyInputProfile> ProfileList { get; }
    public abstract ReadOnlyObservableCollection<KeyValueSelectionPair> FilteredProfileList { get; }
    public abstract int RestoreProfileIndex { get; set; }
    public abstract ReactiveCommand<Unit, Unit> EditProfilesDialog { get; }

    protected BaseNccKeyInputUnitProfileEnableGroupVM(ValidatableDevice parentDevice, CbusObservableGroup profileEnableGroupObservable)
    {
        Log.Trace($"Entered {nameof(BaseNccKeyInputUnitProfileEnableGroupVM)}");

        // Assignment of parameters to fields and properties.
        _profileEnableGroupObservable = profileEnableGroupObservable;

        // Construction of additional fields and properties.
        _modelProvider = new StaticPropertyModelProvider<BaseGroupVM, ValidatableDevice>(_profileEnableGroupObservable, parentDevice);

        // When these properties change we want to be notified.
        TrackProperties(new[]
        {
            nameof(RestoreProfileIndex),
            nameof(ProfileList)
        });

        Log.Trace($"Exited {nameof(BaseNccKeyInputUnitProfileEnableGroupVM)}");
    }

    public CbusObservableGroup ProfileEnableGroup => _profileEnableGroupObservable;
    public IPropertyModelProvider<BaseGroupVM, ValidatableDevice> ModelProvider => _modelProvider;
}
