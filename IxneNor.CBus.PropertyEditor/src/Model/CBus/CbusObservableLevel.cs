/*
 * Exposes the levels cached for the group that the observed network, application and group streams
 * currently point at, as a bound collection with a selected level. The constructor can ask
 * networkService to load levels when a newly seen group has an empty cache. It then switches to
 * that group's cache, or to a caller-supplied stream, applies the configured filter and sort, and
 * binds the result into LevelItemsSource. Addresses become dispatcher-scheduled properties. The
 * tooltip and edit-enabled state are built only in ViewActivated and are disposed with the view.
 * LevelConfig carries the construction options.
 */
using System.Collections.ObjectModel;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Text;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;
using IxneNor.CBus.PropertyEditor.Classes;

namespace IxneNor.CBus.PropertyEditor.Model.CBus;

/// <summary>
///     Lets the user select a level from the levels cached for the observed
///     network/application/group address.
/// </summary>
public class CbusObservableLevel : BaseLevelVM, IIndexedDisplayNameSupported
{
#region Constructors

    /// <summary>
    /// Every subscription made here is tied to _modelDisposable, so it lasts as long as the model
    /// rather than any one view.
    /// </summary>
    public CbusObservableLevel(
        IObservable<Network> networkObservable,
        IObservable<Application?> applicationObservable,
        IObservable<Group?> groupObservable,
        IObservable<IChangeSet<Level, int>>? levelOptionsObservable = null,
        LevelConfig? config = null,
        LevelServices? services = null)
        : base(services) {

        Log.Trace("Entered CbusObservableLevel");

        _networkObservable = networkObservable;
        _applicationObservable = applicationObservable;
        _groupObservable = groupObservable;
        
        // A null config is replaced by new LevelConfig(), which runs the parameterless constructor
        // and turns loading and both buttons on. default(LevelConfig) would leave all three flags
        // false.
        _config = config ?? new LevelConfig();
        _editButtonIsVisible = _config.EditButtonIsVisible;
        _addButtonIsVisible = _config.AddButtonIsVisible;

        if (_config.LoadLevelsIfNotLoadedByOwner) {
            Log.Trace("Entered LoadLevelsIfNotLoadedByOwner");
            // Loading runs on a thread-pool scheduler, off the dispatcher. A group passes only
            // when its address changes and its level cache is still empty, so groups already
            // filled by their owner cause no reload. It is then paired with the latest application
            // and network, and group address 255 or a missing application stops it there.
            _groupObservable
                .ObserveOn(schedulerService.ThreadPool.DisableOptimizations(typeof(ISchedulerLongRunning)))
                .DistinctUntilChanged(k => k?.Address)
                .Where(x => x is not null && x.ObservableLevelsCache.Count is 0)
                .CombineLatest(_applicationObservable, _networkObservable)
                .Where(x => x.First is not null && x.First.Address is not 255 && x.Second is not null)
                .Subscribe(async x => {
                    try {
                        (Group group, Application? application, Network network) = x;

                        if (network.Address.CanLoadLevels(application.Address, group.Address)) {
                            await networkService.LoadLevelsForGroupAsync(network.Address, application.Address, group.Address);
                        }
                    }
                    catch (Exception e) {
                        // The catch sits inside the async lambda, so a failed load is logged and
                        // shown in a dialog instead of escaping the subscription.
                        Log.Error(e);
                        await dialogService.ShowErrorDialogAsync(Common.Refresh, Networks.Error_LoadingApplciationData);
                    }
                })
                .DisposeWith(_modelDisposable);
        }

        // A caller-supplied levelOptionsObservable is used as is; Filter and Sort apply only to
        // the fallback built from the group. Switch drops the previous group's cache when the
        // address changes. A null group yields an empty cache, so the list clears instead of
        // keeping the old levels.
        IObservable<IChangeSet<Level, int>> levelsObservable
            = levelOptionsObservable
                ?? _groupObservable
                    .DistinctUntilChanged(k => k?.Address)
                    .Select(group => group?.ObservableLevelsCache
                        ?? new SourceCache<Level, int>(l => l.Address).AsObservableCache())
                    .Switch()
                    .InvokeIfNotNull(_config.Filter!)
                    .InvokeIfNotNull(_config.Sort!);

        // Each change set re-raises SelectedLevelName because the name is looked up in the bound
        // collection. Adding or renaming a level can therefore change the name without the
        // selected address changing.
        levelsObservable
            .DynamicSortBind(out _levelCollection)
            .Subscribe(levelChangeSet => {
                this.RaisePropertyChanged(nameof(SelectedLevelName));
            })
            .DisposeWith(_modelDisposable);

        _networkAddress = _networkObservable
            .Select(x => x.Address)
            .ToProperty(this, x => x.NetworkAddress, scheduler: schedulerService.Dispatcher)
            .DisposeWith(_modelDisposable);

        // A null application or group maps to 255, the same group address the load pipeline skips.
        _applicationAddress = _applicationObservable
            .Select(x => x?.Address ?? 255)
            .ToProperty(this, x => x.ApplicationAddress, scheduler: schedulerService.Dispatcher)
            .DisposeWith(_modelDisposable);

        _groupAddress = _groupObservable
            .Select(x => x?.Address ?? 255)
            .ToProperty(this, x => x.GroupAddress, scheduler: schedulerService.Dispatcher)
            .DisposeWith(_modelDisposable);

        Log.Trace("Exited CbusObservableLevel");
    }

#endregion

#region Interface Methods

    readonly IObservable<Network> _networkObservable;
    readonly IObservable<Application?> _applicationObservable;
    IObservable<Group?> _groupObservable;
    readonly LevelConfig _config;
    readonly bool _editButtonIsVisible;
    readonly bool _addButtonIsVisible;

    ObservableAsPropertyHelper<int> _networkAddress;
    ObservableAsPropertyHelper<int> _applicationAddress;
    ObservableAsPropertyHelper<int> _groupAddress;
    ObservableAsPropertyHelper<string?> _toolTip;
    /// <summary>
    /// Starts at 256, outside the 0–255 range that EditButtonIsEnabled accepts, so editing stays
    /// disabled until a level address is set.
    /// </summary>
    int _levelAddress = 256;
    ObservableAsPropertyHelper<bool> _editButtonIsEnabled;
    readonly ReadOnlyObservableCollection<Level> _levelCollection;
    
    /// <summary>
    /// The tooltip and edit-enabled helpers are rebuilt on each activation and disposed with the
    /// view. Before the first activation their getters fall back to null and false.
    /// </summary>
    protected override void ViewActivated(CompositeDisposable viewDisposable) {
        Log.Trace("Entered ViewActivated");
        base.ViewActivated(viewDisposable);

        // Pads the address with spaces; for example, address 12 gives the tooltip " 12 ".
        _toolTip = this
            .WhenAnyValue(x => x.SelectedLevelAddress)
            .Select(x => $" {x} ")
            .ToProperty(this, x => x.ToolTip, scheduler: schedulerService.Dispatcher)
            .DisposeWith(viewDisposable);

        // The three addresses are watched too, so the value is recomputed when they change, but
        // only the level range and a non-empty name decide it. For example, level 12 with a name
        // present enables editing, while level 256 or a level missing from the list does not.
        _editButtonIsEnabled = this
            .WhenAnyValue(x => x.SelectedLevelAddress, x => x.SelectedLevelName, x => x.GroupAddress, x => x.ApplicationAddress, x => x.NetworkAddress,
                (level, levelName, group, app, network)
                    => level is >= 0 and < 256 && !string.IsNullOrEmpty(levelName))
            .ToProperty(this, x => x.EditButtonIsEnabled, scheduler: schedulerService.Dispatcher)
            .DisposeWith(viewDisposable);

        Log.Trace("Exited ViewActivated");
    }

    public override int NetworkAddress => _networkAddress?.Value ?? default;
    public override int ApplicationAddress => _applicationAddress?.Value ?? default;
    public override int GroupAddress => _groupAddress?.Value ?? default;

    public override int SelectedLevelAddress {
        get => _levelAddress;
        // The name is raised as well, because SelectedLevelName has no backing field and depends
        // on this address.
        set {
            this.RaiseAndSetIfChanged(ref _levelAddress, value);
            this.RaisePropertyChanged(nameof(SelectedLevelName));
        }
    }

    /// <summary>
    /// Null when no level in the bound list has the selected address, as with the initial 256 or
    /// after a group switch replaces the list.
    /// </summary>
    public string? SelectedLevelName => LevelItemsSource?.FirstOrDefault(x => x.Address == SelectedLevelAddress)?.Name;
    public override string? ToolTip => _toolTip?.Value ?? null!;
    public override bool EditButtonIsEnabled => _editButtonIsEnabled?.Value ?? false;
    public override bool EditButtonIsVisible => _editButtonIsVisible;
    public override bool AddButtonIsVisible => _addButtonIsVisible;
    public override ReadOnlyObservableCollection<Level> LevelItemsSource => _levelCollection!;

#endregion

#region Private Methods

    /// <summary>
    /// True when networkService finds a level for all four addresses; the lookup goes to the
    /// service, not to LevelItemsSource.
    /// </summary>
    private bool IsLevelAvailableAtSelectedAddress(int networkaddress, int applicationaddress, int groupadddress, int leveladdress) =>
        networkService.LookupLevel(networkaddress, applicationaddress, groupadddress, leveladdress) is not null;

#endregion

    /// <summary>
    /// Read only in the constructor, and the struct is copied there, so later changes to a caller's
    /// config do not affect an existing instance.
    /// </summary>
    public struct LevelConfig : IEquatable<LevelConfig>
    {
        /// <summary>
        /// With these defaults, levels load on demand, both buttons show, and no filter or sort is
        /// applied.
        /// </summary>
        public LevelConfig() {
            Filter = null;
            Sort = null;
            LoadLevelsIfNotLoadedByOwner = true;
            EditButtonIsVisible = true;
            AddButtonIsVisible = true;
        }
        
        public Func<IObservable<IChangeSet<Level, int>>, IObservable<IChangeSet<Level, int>>>? Filter { get; set; }

        /// <summary>
        /// Must produce a sorted change set; SortNameAsc matches this signature.
        /// </summary>
        public Func<IObservable<IChangeSet<Level, int>>, IObservable<ISortedChangeSet<Level, int>>>? Sort { get; set; }

        public bool LoadLevelsIfNotLoadedByOwner { get; set; }
        public bool EditButtonIsVisible { get; set; }
        public bool AddButtonIsVisible { get; set; }

        public static IObservable<ISortedChangeSet<Level, int>> SortNameAsc(IObservable<IChangeSet<Level, int>> o) =>
            o.Sort(SortExpressionComparer<Level>.Ascending(x => x.Name));

        /// <summary>
        /// Produces record-style text such as "LevelConfig { Filter = ..., Sort = ...,
        /// LoadLevelsIfNotLoadedByOwner = True, ... }". A delegate prints as its type name, and a
        /// null one prints as empty.
        /// </summary>
        public override string ToString() {
            StringBuilder builder = new StringBuilder();
            builder.Append(nameof(LevelConfig));
            builder.Append(" { ");
            if (PrintMembers(builder)) builder.Append(' ');
            builder.Append('}');
            return builder.ToString();
        }

        private bool PrintMembers(StringBuilder builder) {
            builder.Append($"{nameof(Filter)} = {Filter}");
            builder.Append($", {nameof(Sort)} = {Sort}");
            builder.Append($", {nameof(LoadLevelsIfNotLoadedByOwner)} = {LoadLevelsIfNotLoadedByOwner.ToString()}");
            builder.Append($", {nameof(EditButtonIsVisible)} = {EditButtonIsVisible.ToString()}");
            builder.Append($", {nameof(AddButtonIsVisible)} = {AddButtonIsVisible.ToString()}");
            return true;
        }

        public static bool operator !=(LevelConfig left, LevelConfig right) => !(left == right);

        public static bool operator ==(LevelConfig left, LevelConfig right) => left.Equals(right);

        /// <summary>
        /// Combines the hashes of the same five members that Equals compares, multiplying the
        /// running value by -1521134295 before each addition.
        /// </summary>
        public override int GetHashCode() => (((EqualityComparer<Func<IObservable<IChangeSet<Level, int>>, IObservable<IChangeSet<Level, int>>>?>.Default.GetHashCode(Filter) * -1521134295 + EqualityComparer<Func<IObservable<IChangeSet<Level, int>>, IObservable<ISortedChangeSet<Level, int>>>?>.Default.GetHashCode(Sort)) * -1521134295 + EqualityComparer<bool>.Default.GetHashCode(LoadLevelsIfNotLoadedByOwner)) * -1521134295 + EqualityComparer<bool>.Default.GetHashCode(EditButtonIsVisible)) * -1521134295 + EqualityComparer<bool>.Default.GetHashCode(AddButtonIsVisible);

        public override bool Equals(object? obj) => obj is LevelConfig config && Equals(config);

        /// <summary>
        /// Delegates compare by target and method, so two configs that both use the SortNameAsc
        /// method group for Sort compare equal on that member.
        /// </summary>
        public bool Equals(LevelConfig other) => EqualityComparer<Func<IObservable<IChangeSet<Level, int>>, IObservable<IChangeSet<Level, int>>>?>.Default.Equals(Filter, other.Filter) && EqualityComparer<Func<IObservable<IChangeSet<Level, int>>, IObservable<ISortedChangeSet<Level, int>>>?>.Default.Equals(Sort, other.Sort) && EqualityComparer<bool>.Default.Equals(LoadLevelsIfNotLoadedByOwner, other.LoadLevelsIfNotLoadedByOwner) && EqualityComparer<bool>.Default.Equals(EditButtonIsVisible, other.EditButtonIsVisible) && EqualityComparer<bool>.Default.Equals(AddButtonIsVisible, other.AddButtonIsVisible);
    }
}
