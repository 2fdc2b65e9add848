/*
 * Exposes a device's key input profiles to the property editor as two sorted, bound lists and a
 * command that edits profile enablement in a secondary window. The constructor shares one
 * connection to the supplied profile cache between both lists, so a property change on a cached
 * profile flows into each of them. The command reads the enabled flags of cache keys 1 to 3 and
 * the restore index, then writes the dialog's answers back into those same cache entries, which
 * the pipelines pick up. Only after that does it ask the parent device to update its profile
 * names.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData.Binding;
using DynamicData;
using ReactiveUI;
using IxneNor.CBus.Core;
using IxneNor.CBus.Models;
using IxneNor.CBus.PropertyEditor.Model.CBus;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using System.Reactive.Threading.Tasks;
using IxneNor.CBus.Language;

namespace IxneNor.CBus.PropertyEditor.Model
{
    public class ObservableNccKeyInputUnitProfileEnableGroupVM : BaseNccKeyInputUnitProfileEnableGroupVM
    {
        private readonly SourceCache<NccKeyInputProfile, int> _profileCache;
        private readonly BaseNccKeyInputDevice _parentDevice;

        private readonly ReadOnlyObservableCollection<NccKeyInputProfile> _profileCollection;
        public override ReadOnlyObservableCollection<NccKeyInputProfile> ProfileList => _profileCollection;

        private readonly ReadOnlyObservableCollection<KeyValueSelectionPair> _filteredProfileCollection;
        public override ReadOnlyObservableCollection<KeyValueSelectionPair> FilteredProfileList => _filteredProfileCollection;

        private int _restoreProfileIndex = 0;
        public override int RestoreProfileIndex
        {
            get => _restoreProfileIndex;
            set => this.RaiseAndSetIfChanged(ref _restoreProfileIndex, value);
        }

        private readonly ReactiveCommand<Unit, Unit> _editProfilesDialog;
        public override ReactiveCommand<Unit, Unit> EditProfilesDialog => _editProfilesDialog;



        public ObservableNccKeyInputUnitProfileEnableGroupVM(
            BaseNccKeyInputDevice parentDevice,
            CbusObservableGroup profileEnableGroupObservable,
            SourceCache<NccKeyInputProfile, int> profileCache)
            : base(parentDevice, profileEnableGroupObservable)
        {
            Log.Trace($"Entered {nameof(ObservableNccKeyInputUnitProfileEnableGroupVM)}");
            _profileCache = profileCache;
            _parentDevice = parentDevice;

            // AutoRefresh turns property changes on cached profiles into refresh notifications,
            // and RefCount lets the two pipelines below share a single upstream connection instead
            // of each connecting to the cache.
            var wiseInteronProfileCache = _profileCache.Connect().AutoRefresh().RefCount();

            // transformOnRefresh rebuilds the wrapped profile whenever a refresh arrives, so
            // ProfileList reflects current values, sorted by Index.
            wiseInteronProfileCache
                .Transform(x => new NccKeyInputProfile(x), transformOnRefresh: true)
                .SortBy(x => x.Index)
                .Bind(out _profileCollection)
                .Subscribe()
                .DisposeWith(_modelDisposable);

            // Profile 0 is always listed, and the others only while enabled; thanks to AutoRefresh
            // an IsEnabled change adds or removes them. For example, with keys 0 to 3 and only key
            // 2 enabled, the list holds entries with SelectedValue 0 and 2.
            wiseInteronProfileCache
                .Filter(x => x.Index == 0 || x.IsEnabled)
                .Transform(x => new KeyValueSelectionPair()
                {
                    DisplayValue = x.Name,
                    SelectedValue = x.Index,
                }, transformOnRefresh: true)
                .SortBy(x => x.SelectedValue)
                .Bind(out _filteredProfileCollection)
                .Subscribe()
                .DisposeWith(_modelDisposable);

            _editProfilesDialog = ReactiveCommand.CreateFromTask(ShowEditProfilesDialog).DisposeWith(_modelDisposable);

            Log.Trace($"Exited {nameof(ObservableNccKeyInputUnitProfileEnableGroupVM)}");
        }

        private async Task ShowEditProfilesDialog()
        {
            // The dialog reads entries for keys 1 to 3, so with fewer than four profiles this logs
            // an error and does nothing.
            if (_profileCache.Count < 4)
            {
                Log.Error("Edit Profiles cant be run with less than 4 profiles");
                return;
            }

            // Cache key 1 feeds the dialog's second profile, key 2 the third and key 3 the fourth;
            // key 0 gets no flag, matching its unconditional place in FilteredProfileList.
            NccKeyInputEditProfilesDialogArgs dataContext = new NccKeyInputEditProfilesDialogArgs(
            ProfileEnableGroup.NetworkAddress,
            ProfileEnableGroup.SelectedGroupAddress,
            _profileCache.Lookup(1).Value.IsEnabled,
            _profileCache.Lookup(2).Value.IsEnabled,
            _profileCache.Lookup(3).Value.IsEnabled,
            RestoreProfileIndex);

            var args = new SecondaryWindowArgs(SecondaryWindow.EditNccKeyInputUnitProfiles, dataContext);

            var result = await Interactions.DisplaySecondaryWindow.Handle(args);

            // Any other result, including null, leaves the group address, the enabled flags and
            // the restore index unchanged.
            if (result is NccKeyInputEditProfilesDialogArgs dialogArgsResult)
            {
                ProfileEnableGroup.SelectedGroupAddress = dialogArgsResult.ProfileGroupAddress;
                _profileCache.Lookup(1).Value.IsEnabled = dialogArgsResult.Profile2Enabled;
                _profileCache.Lookup(2).Value.IsEnabled = dialogArgsResult.Profile3Enabled;
                _profileCache.Lookup(3).Value.IsEnabled = dialogArgsResult.Profile4Enabled;
                this.RaisePropertyChanged(nameof(ProfileList));//Used to force reevaluate the profile list after update
                RestoreProfileIndex = dialogArgsResult.RestoreProfileValue;
                // Profile names on the parent are updated only after the enabled flags and the
                // restore index have been written back.
                await _parentDevice.UpdateProfileNames();
            }
        }
    }
}
