/*
 * Edits the four profile names of a key input unit, the enabled state of profiles 2 to 4 and a
 * power recovery profile choice, and on OK writes the names as levels of a selected network group.
 * The four profiles live in a SourceCache keyed by index. Reactive helpers turn each profile's
 * Name and IsEnabled into view-model properties, into a uniqueness check that gates OkCommand, and
 * into a sorted list of recovery choices. The public constructor wires these to a group selector
 * and reloads names from the network whenever the selected group or application changes. It then
 * seeds state from the dialog arguments on the dispatcher. PerformOk upserts the levels and sets
 * DialogResult, after which GetOutput returns the chosen settings.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ActiproSoftware.Windows.Controls.Grids;
using DynamicData;
using DynamicData.Binding;
using DynamicData.Kernel;
using ReactiveUI;
using IxneNor.CBus.Core;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;
using IxneNor.CBus.PropertyEditor.Classes;
using IxneNor.CBus.PropertyEditor.Model;
using IxneNor.CBus.PropertyEditor.Model.CBus;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using IxneNor.CBus.Services;
using Splat;

namespace IxneNor.CBus.Commission.ViewModels;

public class EditNccKeyInputUnitProfilesViewModel : ValidatableViewModel
{
    /// <summary>
    /// Shared setup for the public constructor, which chains to it and so always runs after it. The
    /// profile cache and the helpers built here are read by everything that constructor wires up.
    /// Services come from the Splat locator.
    /// </summary>
    private EditNccKeyInputUnitProfilesViewModel()
    {
        schedulerService = Locator.Current.GetService<ISchedulerService>();
        networkService = Locator.Current.GetService<INetworkService>();
        dialogService = Locator.Current.GetService<IDialogService>();
        
        // Profile 1 (index 0) starts enabled and the others start disabled. Each name comes from
        // the defaults table by position, so the table must hold at least four entries.
        NccKeyInputProfile[] tmpAddedInputProfiles = new NccKeyInputProfile[4];
        for (int i = 0; i < 4; i++)
        {
            tmpAddedInputProfiles[i] = new NccKeyInputProfile
            {
                Index = i,
                Name = CBusConstants.KeyInputUnitProfileNameDefaultValues[i],
                IsEnabled = i == 0
            };
        }
        // The cache is keyed by Index, so it holds exactly indices 0 to 3. Every Lookup(n).Value
        // below and in the property setters relies on these four entries being present.
        profileCache.AddOrUpdate(tmpAddedInputProfiles);

        // Each IsEnabled helper mirrors one cached profile's flag and is updated on the
        // dispatcher. Its getter can therefore briefly lag a value just written through the
        // setter.
        _isProfile2EnabledHelper = profileCache.Lookup(1).Value.WhenAnyValue(x => x.IsEnabled)
                                                         .ToProperty(this,
                                                                     nameof(IsProfile2Enabled),
                                                                     scheduler: schedulerService.Dispatcher);
        _isProfile3EnabledHelper = profileCache.Lookup(2).Value.WhenAnyValue(x => x.IsEnabled)
                                                         .ToProperty(this,
                                                                     nameof(IsProfile3Enabled),
                                                                     scheduler: schedulerService.Dispatcher);
        _isProfile4EnabledHelper = profileCache.Lookup(3).Value.WhenAnyValue(x => x.IsEnabled)
                                                         .ToProperty(this,
                                                                     nameof(IsProfile4Enabled),
                                                                     scheduler: schedulerService.Dispatcher);

        // Name helpers start from the default names, so the uniqueness check has four values
        // before the first change notification arrives.
        _profile1NameHelper = profileCache.Lookup(0).Value.WhenAnyValue(x => x.Name)
                                          .ToProperty(this,
                                                      nameof(Profile1Name),
                                                      CBusConstants.KeyInputUnitProfileNameDefaultValues[0],
                                                      scheduler: schedulerService.Dispatcher);
        _profile2NameHelper = profileCache.Lookup(1).Value.WhenAnyValue(x => x.Name)
                                          .ToProperty(this,
                                                      nameof(Profile2Name),
                                                      CBusConstants.KeyInputUnitProfileNameDefaultValues[1],
                                                      scheduler: schedulerService.Dispatcher);
        _profile3NameHelper = profileCache.Lookup(2).Value.WhenAnyValue(x => x.Name)
                                          .ToProperty(this,
                                                      nameof(Profile3Name),
                                                      CBusConstants.KeyInputUnitProfileNameDefaultValues[2],
                                                      scheduler: schedulerService.Dispatcher);
        _profile4NameHelper = profileCache.Lookup(3).Value.WhenAnyValue(x => x.Name)
                                          .ToProperty(this,
                                                      nameof(Profile4Name),
                                                      CBusConstants.KeyInputUnitProfileNameDefaultValues[3],
                                                      scheduler: schedulerService.Dispatcher);

        // A HashSet drops duplicates, so a count of 4 means all four names differ. For example,
        // "A", "B", "A", "C" gives a count of 3 and fails. The default string comparer is
        // case-sensitive, so "Lounge" and "lounge" count as distinct.
        var doProfilesHaveUniqueNames = this.WhenAnyValue(x => x.Profile1Name, x => x.Profile2Name,
                                                     x => x.Profile3Name, x => x.Profile4Name,
                                                     (a, b, c, d) =>
                                                     {
                                                         var hashSet = new HashSet<string>() { a, b, c, d };
                                                         return hashSet.Count == 4;
                                                     });

        // ErrorMessage is null while the names are unique; otherwise it holds the localized
        // duplicate-name message.
        _errorMessageHelper = doProfilesHaveUniqueNames.Select(x => x
            ? null
            : Language.PropertyEditor.ErrorUniqueProfileName)
                                                      .ToProperty(this,
                                                                  nameof(ErrorMessage),
                                                                  scheduler: schedulerService.Dispatcher);


        // OK can execute only while the names are unique.
        _okCommand = ReactiveCommand.CreateFromTask(PerformOk, doProfilesHaveUniqueNames);

        this.WhenActivated(ViewModelActivated);
    }

    /// <summary>
    /// Adds the group selector, edit permissions, the recovery list and the reload subscriptions on
    /// top of the shared setup. It then applies the incoming arguments.
    /// </summary>
    public EditNccKeyInputUnitProfilesViewModel(NccKeyInputEditProfilesDialogArgs args) : this()
    {
        // Application address passed to the network service when resolving the application that
        // the group selector observes.
        const int APPLICATION_ADDRESS = 203;

        var networkObservable = Observable
                                .Return(args.NetworkAddress)
                                .TryLatestNetworkObservable(networkService);
        var applicationObservable = networkObservable
                                    .TryLatestApplicationObservable(Observable.Return(APPLICATION_ADDRESS), networkService);

        // Groups offered by the selector are sorted by name, ascending.
        var profileEnableGroupObservableGrouping = new CbusObservableGroup.GroupConfig
        {
            Sort = CbusObservableGroup.GroupConfig.SortNameAsc,
        };

        _profileEnableGroupObservable = new CbusObservableGroup(networkObservable,
                                                                applicationObservable,
                                                                null,
                                                                profileEnableGroupObservableGrouping,
                                                            null);

        _modelProvider = new StaticPropertyModelProvider<BaseGroupVM,
                                       ValidatableDevice>(_profileEnableGroupObservable, null);

        // Profile editing is allowed only while the selected group address is not 255. For
        // example, selecting 255 makes CanModifyProfiles and all three CanModifyProfileN values
        // false.
        _canModifyProfilesHelper = _profileEnableGroupObservable.WhenAnyValue(x => x.SelectedGroupAddress)
                                                                .Select(x => x != 255)
                                                                .ToProperty(this,
                                                                            nameof(CanModifyProfiles),
                                                                            scheduler: schedulerService.Dispatcher);


        // Profile 2 is editable only when editing is allowed and the profile is enabled. Here & on
        // two bools gives the same result as &&.
        _canModifyProfile2Helper = this.WhenAnyValue(x => x.CanModifyProfiles, x => x.IsProfile2Enabled, (a, b) => a & b)
                                       .ToProperty(this,
                                                   nameof(CanModifyProfile2),
                                                   scheduler: schedulerService.Dispatcher);
        _canModifyProfile3Helper = this.WhenAnyValue(x => x.CanModifyProfiles, x => x.IsProfile3Enabled, (a, b) => a & b)
                                           .ToProperty(this,
                                                       nameof(CanModifyProfile3),
                                                       scheduler: schedulerService.Dispatcher);
        _canModifyProfile4Helper = this.WhenAnyValue(x => x.CanModifyProfiles, x => x.IsProfile4Enabled, (a, b) => a & b)
                                       .ToProperty(this,
                                                   nameof(CanModifyProfile4),
                                                   scheduler: schedulerService.Dispatcher);

        // AutoRefresh re-evaluates an item when its properties change, batching changes within 150
        // ms. Toggling IsEnabled therefore adds the profile to the filter or removes it. Index 0
        // passes whatever its flag is.
        var profilesChangeSet = profileCache
                                .Connect()
                                .AutoRefresh(changeSetBuffer: TimeSpan.FromMilliseconds(150))
                                .Filter(x => x.Index == 0 || x.IsEnabled);

        // Each visible profile becomes a pair that shows its name and carries its index as the
        // value. The true argument re-transforms items on refresh, so renames appear in the list.
        // The list is sorted by index and bound on the dispatcher.
        profilesChangeSet
            .Transform(x => new KeyValueSelectionPair()
            {
                DisplayValue = x.Name,
                SelectedValue = x.Index,
                
            }, true)
            .SortBy(x => x.SelectedValue)
            .ObserveOn(SchedulerDispatcher)
            .Bind(out _powerRecoveryList)
            .Subscribe();

        // After a list change (the first notification is skipped), a recovery choice that points
        // at a disabled profile falls back to index 0. For example, choosing 3 and then disabling
        // profile 4 resets the choice to 0. A null choice is left alone; any other value is looked
        // up in the cache, so it must be 0 to 3.
        PowerRecoveryList.ObserveCollectionChanges()
                         .Skip(1)
                         .ObserveOn(SchedulerDispatcher)
                         .Subscribe(_ => {
                             var tmp = PowerRecoveryValue;
                             if (tmp == null) return;
                             var isEnabled = profileCache.Lookup(tmp.GetValueOrDefault()).Value.IsEnabled;
                             if (isEnabled == false)
                             {
                                 PowerRecoveryValue = 0;
                             }
                         });


        // WhenAnyValue emits the current values on subscription, and Skip(1) drops that emission,
        // so names reload only on later changes such as the seeding step below. The async lambda
        // runs fire-and-forget; LoadProfileNames catches its own exceptions.
        _profileEnableGroupObservable.WhenAnyValue(x => x.SelectedGroupAddress, x => x.ApplicationAddress,
                                                   (a, b) => a)
                                     .Skip(1)
                                     .Subscribe(async _ => await LoadProfileNames());

        // Moving the selection to the unused group address resets the recovery choice to profile
        // index 0.
        _profileEnableGroupObservable.WhenAnyValue(x => x.SelectedGroupAddress)
                                     .Skip(1)
                                     .Where(x => x == CBusConstants.UNUSED_GROUP_ADDRESS)
                                     .Subscribe(_ =>
                                     {
                                         if (PowerRecoveryValue != 0)
                                         {
                                             PowerRecoveryValue = 0;
                                         }
                                     });

        // Observable.Start runs this on the dispatcher without a subscriber, after all the wiring
        // above exists, so setting the group address triggers LoadProfileNames. The enable flags
        // are set before the recovery value, so the list update they cause checks the seeded value
        // against them.
        Observable
            .Start(() =>
            {
                _profileEnableGroupObservable.SelectedGroupAddress = args.ProfileGroupAddress;
                IsProfile2Enabled = args.Profile2Enabled;
                IsProfile3Enabled = args.Profile3Enabled;
                IsProfile4Enabled = args.Profile4Enabled;
                PowerRecoveryValue = args.RestoreProfileValue;
                return Unit.Default;
            }, schedulerService.Dispatcher);
    }

    /// <summary>
    /// Group selector that supplies the network, application and selected group addresses used by
    /// loading, saving and GetOutput.
    /// </summary>
    private readonly CbusObservableGroup _profileEnableGroupObservable;

    /// <summary>
    /// Writes the profile names to the selected group as levels, then sets DialogResult to true. If
    /// the selection is the unused group address or the group is not found, nothing is written but
    /// DialogResult still becomes true. On any exception the error is logged and shown, and
    /// DialogResult keeps its previous value.
    /// </summary>
    private async Task PerformOk()
    {
        Log.Trace("Entered");
        try
        {
            if (_profileEnableGroupObservable.SelectedGroupAddress != CBusConstants.UNUSED_GROUP_ADDRESS)
            {
                var group = networkService.LookupGroup(_profileEnableGroupObservable.NetworkAddress,
                                                       _profileEnableGroupObservable.ApplicationAddress,
                                                       _profileEnableGroupObservable.SelectedGroupAddress);
            
                if (group != null)
                {
                    string[] profileNames = new[] { Profile1Name, Profile2Name, Profile3Name, Profile4Name };
                    
                    // Attempt to load the levels for this group if needed.
                    if (group.ObservableLevelsCache.Count == 0)
                    {
                        // Filling an empty level cache first lets UpsertLevel tell existing levels
                        // from missing ones, instead of treating every level as absent and
                        // creating it.
                        await networkService.LoadLevelsForGroupAsync(
                            _profileEnableGroupObservable.NetworkAddress,
                            _profileEnableGroupObservable.ApplicationAddress,
                            _profileEnableGroupObservable.SelectedGroupAddress
                        );
                    }
                    
                    // Edits a level whose cached name differs under ordinal comparison, creates a
                    // level missing from the cache, and leaves an identical level untouched. For
                    // example, cached "Day" against a new "day" triggers an edit.
                    async Task UpsertLevel(Level level)
                    {
                        var cacheLevel = group.ObservableLevelsCache.Lookup(level.Address);
                        if (cacheLevel.HasValue)
                        {
                            if (!String.Equals(cacheLevel.Value.Name, level.Name, StringComparison.Ordinal))
                            {
                                // Level exists in cache but names differ.
                                await networkService.EditLevelAsync(
                                    _profileEnableGroupObservable.NetworkAddress,
                                    _profileEnableGroupObservable.ApplicationAddress,
                                    _profileEnableGroupObservable.SelectedGroupAddress,
                                    level.Address,
                                    level.Name
                                );
                            }
                            else
                            {
                                // Level exists and names are same, so no action required.
                            }
                        }
                        else
                        {
                            // Level doesn't exist at all, so create it.
                            await networkService.CreateLevelAsync(
                                _profileEnableGroupObservable.NetworkAddress,
                                _profileEnableGroupObservable.ApplicationAddress,
                                _profileEnableGroupObservable.SelectedGroupAddress,
                                level.Address,
                                level.Name
                            );
                        }
                    }
                    
                    // This sends the action to the console to edit the level name if needed.
                    {
                        // Profile 1 goes to level 0 unconditionally. Profiles 2 to 4 map to levels
                        // 1 to 3 and are written only when enabled, so levels belonging to
                        // disabled profiles are left as they are.
                        await UpsertLevel(new Level
                        {
                        Address = 0,
                        Name = Profile1Name
                        });
                    }
                    if (IsProfile2Enabled)
                    {
                        await UpsertLevel(new Level
                        {
                        Address = 1,
                        Name = Profile2Name
                        });
                    }
                    if (IsProfile3Enabled)
                    {
                        await UpsertLevel(new Level
                        {
                        Address = 2,
                        Name = Profile3Name
                        });
                    }
                    if (IsProfile4Enabled)
                    {
                        await UpsertLevel(new Level
                        {
                        Address = 3,
                        Name = Profile4Name
                        });
                    }

                    // Special case for IsDisableKeysEnabled, which is always stored at address 254 for KeyInputUnits.
                    if (group.ObservableLevelsCache.Lookup(CBusConstants.KEY_UNIT_DIM_DISABLE_TOGGLE_LEVEL).HasValue == false && IsDisableKeysEnabled)
                    {
                        // The disable-keys level is only created, when it is absent and the option
                        // is on; an existing level at that address is never renamed or removed
                        // here.
                        await UpsertLevel(new Level
                        {
                            Address = CBusConstants.KEY_UNIT_DIM_DISABLE_TOGGLE_LEVEL,
                            Name = "Disable All Keys",
                        });
                    }
                }
            }
                
            DialogResult = true;
        }
        catch (Exception e)
        {
            Log.Error(e);
            // Shows the save-failure message with the exception text, starting the dialog call on
            // the dispatcher scheduler.
            await Observable.Start(
                async () => await dialogService.ShowErrorDialogAsync(
                    Language.PropertyEditor.KeyInputUnit_EditProfilesWindow_Error_FailedUpdateSave,
                    e.Message),
                SchedulerDispatcher);
        }

        Log.Trace("Exited");
    }

    #region Observable Private Helpers

    /// <summary>
    /// Keyed by Index; the private constructor fills keys 0 to 3.
    /// </summary>
    private readonly SourceCache<NccKeyInputProfile, int> profileCache = new(x => x.Index);
        
    private readonly ObservableAsPropertyHelper<bool>? _isProfile2EnabledHelper;
    private readonly ObservableAsPropertyHelper<bool>? _isProfile3EnabledHelper;
    private readonly ObservableAsPropertyHelper<bool>? _isProfile4EnabledHelper;

    /// <summary>
    /// Filled by Bind in the public constructor. It holds profile 1 plus every enabled profile as
    /// name and index pairs, ordered by index.
    /// </summary>
    private readonly ReadOnlyObservableCollection<KeyValueSelectionPair> _powerRecoveryList;

    private readonly ObservableAsPropertyHelper<bool>? _canModifyProfilesHelper;
    private readonly ObservableAsPropertyHelper<bool>? _canModifyProfile2Helper;
    private readonly ObservableAsPropertyHelper<bool>? _canModifyProfile3Helper;
    private readonly ObservableAsPropertyHelper<bool>? _canModifyProfile4Helper;

    private readonly ObservableAsPropertyHelper<string>? _profile1NameHelper;
    private readonly ObservableAsPropertyHelper<string>? _profile2NameHelper;
    private readonly ObservableAsPropertyHelper<string>? _profile3NameHelper;
    private readonly ObservableAsPropertyHelper<string>? _profile4NameHelper;
    
    private readonly ObservableAsPropertyHelper<string?>? _errorMessageHelper;

    /// <summary>
    /// Reads the names of the four profile levels from the selected group's level cache, loading
    /// levels from the network first if the cache is empty. A missing level yields null, which the
    /// name setters turn into the default name. For example, a group holding only profile 1's level
    /// shows defaults for profiles 2 to 4. The unused group address resets all four names to their
    /// defaults. On failure the error is logged and shown with the load message, and the names keep
    /// their previous values.
    /// </summary>
    private async Task LoadProfileNames()
    {
        Log.Trace("Entered");
        try
        {
            if (_profileEnableGroupObservable.SelectedGroupAddress != CBusConstants.UNUSED_GROUP_ADDRESS)
            {
                var group = networkService.LookupGroup(_profileEnableGroupObservable.NetworkAddress,
                                                       _profileEnableGroupObservable.ApplicationAddress,
                                                       _profileEnableGroupObservable.SelectedGroupAddress);
            
                if (group != null)
                {
                    // Attempt to load the levels for this group if needed.
                    if (group.ObservableLevelsCache.Count == 0)
                    {
                        await networkService.LoadLevelsForGroupAsync(
                            _profileEnableGroupObservable.NetworkAddress,
                            _profileEnableGroupObservable.ApplicationAddress,
                            _profileEnableGroupObservable.SelectedGroupAddress
                            );
                    }
                    
                    var profile1 = group.ObservableLevelsCache
                                        .Lookup(CBusConstants.KEY_UNIT_PROFILE1_LEVEL);
                    var profile2 = group.ObservableLevelsCache
                                        .Lookup(CBusConstants.KEY_UNIT_PROFILE2_LEVEL);
                    var profile3 = group.ObservableLevelsCache
                                        .Lookup(CBusConstants.KEY_UNIT_PROFILE3_LEVEL);
                    var profile4 = group.ObservableLevelsCache
                                        .Lookup(CBusConstants.KEY_UNIT_PROFILE4_LEVEL);
                    
                    // ValueOrDefault returns null for an absent level, which the setter replaces
                    // with the default name.
                    Profile1Name = profile1.ValueOrDefault()?.Name;
                    Profile2Name = profile2.ValueOrDefault()?.Name;
                    Profile3Name = profile3.ValueOrDefault()?.Name;
                    Profile4Name = profile4.ValueOrDefault()?.Name;
                }
            }
            else
            {
                // Null passes through the setters, which restore each profile's default name.
                Profile1Name = null;
                Profile2Name = null;
                Profile3Name = null;
                Profile4Name = null;
            }
        }
        catch (Exception e)
        {
            Log.Error(e);
            await Observable.Start(
                async () => await dialogService.ShowErrorDialogAsync(
                    Language.PropertyEditor.KeyInputUnit_EditProfilesWindow_Error_FailedLoad,
                    e.Message),
                SchedulerDispatcher);
        }
        Log.Trace("Exited");
    }
    #endregion

    #region Properties

    /// <summary>
    /// Each reads false until its helper has been assigned in the public constructor.
    /// </summary>
    public bool CanModifyProfiles => _canModifyProfilesHelper?.Value ?? false;
    public bool CanModifyProfile2 => _canModifyProfile2Helper?.Value ?? false;
    public bool CanModifyProfile3 => _canModifyProfile3Helper?.Value ?? false;
    public bool CanModifyProfile4 => _canModifyProfile4Helper?.Value ?? false;

    /// <summary>
    /// The setter writes straight into the cached profile. The getter reflects the change only
    /// after the helper's dispatcher update, and the change also flows into PowerRecoveryList
    /// through AutoRefresh.
    /// </summary>
    public bool IsProfile2Enabled
    {
        get => _isProfile2EnabledHelper?.Value ?? false;
        set => profileCache.Lookup(1).Value.IsEnabled = value;
    }

    public bool IsProfile3Enabled
    {
        get => _isProfile3EnabledHelper?.Value ?? false;
        set => profileCache.Lookup(2).Value.IsEnabled = value;
    }

    public bool IsProfile4Enabled
    {
        get => _isProfile4EnabledHelper?.Value ?? false;
        set => profileCache.Lookup(3).Value.IsEnabled = value;
    }

    /// <summary>
    /// Starts false and is not seeded from the dialog arguments; PerformOk reads it to decide
    /// whether to create the disable-keys level.
    /// </summary>
    private bool _isDisableKeysEnabled = false;

    public bool IsDisableKeysEnabled
    {
        get => _isDisableKeysEnabled;
        set => this.RaiseAndSetIfChanged(ref _isDisableKeysEnabled, value);
    }

    /// <summary>
    /// Null or empty input is replaced with profile 1's default name, so this setter never leaves
    /// the cached name empty. The getter follows through the dispatcher-scheduled helper.
    /// </summary>
    public string? Profile1Name
    {
        get => _profile1NameHelper?.Value;
        set => profileCache.Lookup(0).Value.Name = string.IsNullOrEmpty(value)
            ? CBusConstants.KeyInputUnitProfileNameDefaultValues[0] : value;
    }

    public string? Profile2Name
    {
        get => _profile2NameHelper?.Value;
        set => profileCache.Lookup(1).Value.Name = string.IsNullOrEmpty(value)
            ? CBusConstants.KeyInputUnitProfileNameDefaultValues[1] : value;
    }

    public string? Profile3Name
    {
        get => _profile3NameHelper?.Value;
        set => profileCache.Lookup(2).Value.Name = string.IsNullOrEmpty(value)
            ? CBusConstants.KeyInputUnitProfileNameDefaultValues[2] : value;
    }

    public string? Profile4Name
    {
        get => _profile4NameHelper?.Value;
        set => profileCache.Lookup(3).Value.Name = string.IsNullOrEmpty(value)
            ? CBusConstants.KeyInputUnitProfileNameDefaultValues[3] : value;
    }

    /// <summary>
    /// Profile index chosen from PowerRecoveryList; null means no choice and is reported as 0 by
    /// GetOutput.
    /// </summary>
    private int? _powerRecoveryValue = null;

    public int? PowerRecoveryValue
    {
        get => _powerRecoveryValue;
        set => this.RaiseAndSetIfChanged(ref _powerRecoveryValue, value);
    }
    
    public ReadOnlyObservableCollection<KeyValueSelectionPair> PowerRecoveryList => _powerRecoveryList;

    public IPropertyModelProvider<BaseGroupVM, ValidatableDevice> ModelProvider => _modelProvider;
    private readonly IPropertyModelProvider<BaseGroupVM, ValidatableDevice> _modelProvider;

    private bool? _dialogResult = null;

    public bool? DialogResult
    {
        get => _dialogResult;
        set => this.RaiseAndSetIfChanged(ref _dialogResult, value);
    }

    /// <summary>
    /// Dispatcher scheduler used for list binding and for error dialogs.
    /// </summary>
    public IScheduler SchedulerDispatcher => schedulerService.Dispatcher;
    
    public ReactiveCommand<Unit, Unit> OkCommand => _okCommand;

    private readonly ReactiveCommand<Unit, Unit> _okCommand;

    public string? ErrorMessage => _errorMessageHelper?.Value;

    #endregion

    private void ViewModelActivated(CompositeDisposable d)
    {
        
    }

    /// <summary>
    /// Returns null unless DialogResult is true. The result carries only the addresses, the enable
    /// flags and the recovery index, because PerformOk has already written the names to the
    /// network. The network address is read from the group selector.
    /// </summary>
    public NccKeyInputEditProfilesDialogArgs? GetOutput()
    {
        return DialogResult is true
            ? new NccKeyInputEditProfilesDialogArgs(_profileEnableGroupObservable.NetworkAddress,
                                                    _profileEnableGroupObservable.SelectedGroupAddress,
                                                    IsProfile2Enabled, IsProfile3Enabled, IsProfile4Enabled,
                                                    PowerRecoveryValue ?? 0)
            : null;
    }

    #region IOC

    /// <summary>
    /// Resolved through the Splat locator in the private constructor.
    /// </summary>
    protected readonly ISchedulerService schedulerService;
    protected readonly INetworkService networkService;
    protected readonly IDialogService dialogService;

    #endregion
}
