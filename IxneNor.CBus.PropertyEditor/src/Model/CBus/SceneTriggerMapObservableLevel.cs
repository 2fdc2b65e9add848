/*
 * View model for picking a level within a group: it turns network, application and group streams
 * into bindable addresses and a level list headed by an "<Unused>" placeholder at address 256. The
 * constructor ties every model-lifetime pipeline to _modelDisposable and can ask the network
 * service to load a group's levels when its cache is empty. ViewActivated adds tooltip and
 * edit-button state derived from SelectedLevelAddress, so those read as null and false until a
 * view activates. LevelConfig tunes filtering, sorting, loading and button visibility.
 */
namespace IxneNor.CBus.PropertyEditor.Model.CBus
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Reactive.Concurrency;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using System.Text;
    using IxneNor.CBus.Models;
    using IxneNor.CBus.PropertyEditor.Classes;
    using IxneNor.CBus.PropertyEditor.Interfaces;
    using DynamicData;
    using DynamicData.Binding;
    using ReactiveUI;
    using Level = IxneNor.CBus.Models.Level;

    public class SceneTriggerMapObservableLevel : BaseLevelVM, IIndexedDisplayNameSupported
    {
        private readonly LevelConfig _config;
        private readonly bool _editButtonIsVisible;
        private readonly bool _addButtonIsVisible;
        private readonly IObservable<Network> _networkObservable;
        private readonly IObservable<Application> _applicationObservable;
        private readonly ReadOnlyObservableCollection<Level> _levelCollection;
        /// <summary>
        /// Starts at 256, the placeholder's address, so a new instance shows "&lt;Unused&gt;"
        /// selected.
        /// </summary>
        private int _levelAddress = 256;
        private IObservable<Group> _groupObservable;
        /// <summary>
        /// These helpers stay null until assigned; the getters below fall back to 0, null or false
        /// in that case.
        /// </summary>
        private ObservableAsPropertyHelper<int>? _networkAddress = null;
        private ObservableAsPropertyHelper<int>? _applicationAddress = null;
        private ObservableAsPropertyHelper<int>? _groupAddress = null;
        private ObservableAsPropertyHelper<string?>? _toolTip = null;
        private ObservableAsPropertyHelper<bool>? _editButtonIsEnabled = null;

        public SceneTriggerMapObservableLevel(
            IObservable<Network> networkObservable,
            IObservable<Application> applicationObservable,
            IObservable<Group> groupObservable,
            IObservable<IChangeSet<Level, int>>? levelOptionsObservable = null,
            LevelConfig? config = null,
            LevelServices? services = null
        ) : base(services)
        {
            Log.Trace("Entered SceneTriggerMapObservableLevel");
            _networkObservable = networkObservable;
            _applicationObservable = applicationObservable;
            _groupObservable = groupObservable;

            // The fallback new LevelConfig() runs the explicit constructor, so the initializers
            // apply and loading and both buttons are on; default(LevelConfig) would leave all
            // three false.
            _config = config ?? new LevelConfig();
            _editButtonIsVisible = _config.EditButtonIsVisible;
            _addButtonIsVisible = _config.AddButtonIsVisible;

            if (_config.LoadLevelsIfNotLoadedByOwner)
            {
                Log.Trace("Entered LoadLevelsIfNotLoadedByOwner");
                // Work runs on the thread pool, off the dispatcher. Repeats of the same group
                // object are ignored. A load starts only when the group's level cache is empty
                // and its address is not 255.
                _groupObservable.ObserveOn(schedulerService.ThreadPool.DisableOptimizations(typeof(ISchedulerLongRunning)))
                    .DistinctUntilChanged()
                    .Where(x => x.ObservableLevelsCache.Count == 0)
                    .CombineLatest(_applicationObservable, _networkObservable)
                    .Where(x => x.Item1 is { } && x.Item1.Address != 255)
                    .Subscribe(async x =>
                    {
                        // CombineLatest waits until group, application and network have each
                        // emitted; a later application or network value re-runs the load for the
                        // last group that passed the cache check.
                        var (group, application, network) = x;
                        await networkService
                            .LoadLevelsForGroupAsync(network.Address, application.Address, group.Address);
                    })
                    .DisposeWith(_modelDisposable);
            }

            // Placeholder one past 255, outside the 0 to 255 range that enables editing.
            var Unused = new Level
            {
                Address = 256,
                Name = "<Unused>",
            };

            // Wrapped as a one-item Add change set so it can be prepended to a change-set stream.
            var levelOptional = new Change<Level, int>(ChangeReason.Add, Unused.Address, Unused);
            var defaultLevel = new ChangeSet<Level, int>(new[] { levelOptional });

            // A caller-supplied levelOptionsObservable is used as is, with no placeholder, filter
            // or sort. Otherwise the current group's level cache is followed, and Switch drops the
            // previous group's cache on each new group. Filter and Sort from the config are
            // chained in through InvokeIfNotNull. The placeholder is emitted first, after those
            // operators, so they never see it.
            var addressObservable = (levelOptionsObservable ?? _groupObservable
                .DistinctUntilChanged()
                .Select(group => group.ObservableLevelsCache)
                .Switch()
                .InvokeIfNotNull(_config.Filter)
                .InvokeIfNotNull(_config.Sort)
                .Prepend(defaultLevel));

            // Binds the change sets into _levelCollection, exposed as LevelItemsSource; the empty
            // Subscribe starts the pipeline, and DisposeWith ends it with the model.
            addressObservable.DynamicSortBind(out _levelCollection)
                .Subscribe()
                .DisposeWith(_modelDisposable);

            // Address properties update on the dispatcher; until a source emits, the helper's
            // Value is 0.
            _networkAddress = _networkObservable.Select(x => x.Address)
                .ToProperty(this, x => x.NetworkAddress, scheduler: schedulerService.Dispatcher)
                .DisposeWith(_modelDisposable);

            _applicationAddress = _applicationObservable.Select(x => x.Address)
                .ToProperty(this, x => x.ApplicationAddress, scheduler: schedulerService.Dispatcher)
                .DisposeWith(_modelDisposable);

            _groupAddress = _groupObservable.Select(x => x.Address)
                .ToProperty(this, x => x.GroupAddress, scheduler: schedulerService.Dispatcher)
                .DisposeWith(_modelDisposable);
            Log.Trace("Exited SceneTriggerMapObservableLevel");
        }

        /// <summary>
        /// Each activation builds fresh tooltip and edit-state helpers tied to viewDisposable, so
        /// they stop when that view lifetime is disposed.
        /// </summary>
        protected override void ViewActivated(CompositeDisposable viewDisposable)
        {
            Log.Trace("Entered ViewActivated");
            base.ViewActivated(viewDisposable);

            // Example: 256 shows "<Unused>", while 42 shows " 42 " with the surrounding spaces.
            _toolTip = this.WhenAnyValue(x => x.SelectedLevelAddress)
                .Select(x => x == 256 ? "<Unused>" : $" {x} ")
                .ToProperty(this, x => x.ToolTip, scheduler: schedulerService.Dispatcher)
                .DisposeWith(viewDisposable);

            // Only 0 to 255 enables editing: 42 gives true, while 256 (the placeholder) and
            // negatives give false.
            _editButtonIsEnabled = this.WhenAnyValue(x => x.SelectedLevelAddress)
                .Select(x => 0 <= x && x < 256)
                .ToProperty(this, x => x.EditButtonIsEnabled, scheduler: schedulerService.Dispatcher)
                .DisposeWith(viewDisposable);
            Log.Trace("Exited ViewActivated");
        }

        public override int NetworkAddress => _networkAddress?.Value ?? 0;
        public override int ApplicationAddress => _applicationAddress?.Value ?? 0;
        public override int GroupAddress => _groupAddress?.Value ?? 0;

        public override int SelectedLevelAddress
        {
            get => _levelAddress;
            // Raises a change notification only when the value differs, which feeds the
            // WhenAnyValue chains in ViewActivated.
            set => this.RaiseAndSetIfChanged(ref _levelAddress, value);
        }

        public override string? ToolTip => _toolTip?.Value;
        public override bool EditButtonIsEnabled => _editButtonIsEnabled?.Value ?? false;
        public override bool EditButtonIsVisible => _editButtonIsVisible;
        public override bool AddButtonIsVisible => _addButtonIsVisible;
        public override ReadOnlyObservableCollection<Level> LevelItemsSource => _levelCollection;

        /// <summary>
        /// Options set through init accessors; as a record struct it compares by value across all
        /// five properties.
        /// </summary>
        public readonly record struct LevelConfig
        {
            public LevelConfig()
            {
            }

            /// <summary>
            /// Ready-made Sort value ordering levels by Name ascending.
            /// </summary>
            public static IObservable<ISortedChangeSet<Level, int>> SortNameAsc(IObservable<IChangeSet<Level, int>> o)
                => o.Sort(SortExpressionComparer<Level>.Ascending(x => x.Name));

            public Func<IObservable<IChangeSet<Level, int>>, IObservable<IChangeSet<Level, int>>>? Filter { get; init; } = null;
            public Func<IObservable<IChangeSet<Level, int>>, IObservable<ISortedChangeSet<Level, int>>>? Sort { get; init; } = null;
            /// <summary>
            /// Set false when the owner loads the group's levels itself; it only gates the load
            /// pipeline in the constructor.
            /// </summary>
            public bool LoadLevelsIfNotLoadedByOwner { get; init; } = true;
            public bool EditButtonIsVisible { get; init; } = true;
            public bool AddButtonIsVisible { get; init; } = true;

            /// <inheritdoc />
            public override string ToString()
            {
                // For defaults this yields "LevelConfig { Filter = , Sort = ,
                // LoadLevelsIfNotLoadedByOwner = True, EditButtonIsVisible = True,
                // AddButtonIsVisible = True }", with null delegates printing as nothing.
                StringBuilder builder = new StringBuilder();
                builder.Append("LevelConfig");
                builder.Append(" { ");
                if (PrintMembers(builder)) builder.Append(' ');
                builder.Append('}');
                return builder.ToString();
            }

            /// <summary>
            /// Returns true every time, so ToString always adds the space before the closing brace.
            /// </summary>
            private bool PrintMembers(StringBuilder builder)
            {
                builder.Append("Filter = ");
                builder.Append(Filter);
                builder.Append(", Sort = ");
                builder.Append(Sort);
                builder.Append(", LoadLevelsIfNotLoadedByOwner = ");
                builder.Append(LoadLevelsIfNotLoadedByOwner.ToString());
                builder.Append(", EditButtonIsVisible = ");
                builder.Append(EditButtonIsVisible.ToString());
                builder.Append(", AddButtonIsVisible = ");
                builder.Append(AddButtonIsVisible.ToString());
                return true;
            }
        }
    }
}
