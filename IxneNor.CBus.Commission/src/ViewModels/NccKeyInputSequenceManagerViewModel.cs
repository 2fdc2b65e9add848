/*
 * Runs a dialog for editing a device's key input sequences. It loads labels, saved sequences and
 * shared strings from the window arguments into per-sequence view models. The user can add,
 * remove, move, retype, clear, copy and paste items in the selected sequence, and OK writes
 * everything back into the same data source. A single trigger group picker and action selector
 * level picker hide level values already used by other sequences on the same group, and while both
 * the sequence label and the level name keep their default text, a rename on one side is copied to
 * the other. Counters cap the total item count across all sequences, and per-property validation
 * gates OK; the private constructor must run first because it builds the collections, derived
 * properties, commands and validation that the public constructor then fills.
 */
using DynamicData;
using DynamicData.Aggregation;
using DynamicData.Binding;
using DynamicData.Kernel;

using FluentValidation;
using FluentValidation.Results;

using Newtonsoft.Json;

using ReactiveUI;

using IxneNor.CBus.Commission.Classes;
using IxneNor.CBus.Core;
using IxneNor.CBus.Models;
using IxneNor.CBus.PropertyEditor.Classes;
using IxneNor.CBus.PropertyEditor.Model;
using IxneNor.CBus.PropertyEditor.Model.CBus;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using IxneNor.CBus.Services;

using Splat;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Reactive.Disposables;
using System.Reactive;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Threading;

using CBusResource = IxneNor.CBus.Language.PropertyEditor;

namespace IxneNor.CBus.Commission.ViewModels
{
    public class NccKeyInputSequenceManagerViewModel : ValidatableViewModel
    {
        /// <summary>
        /// Application address used for the trigger group and action selector pickers. The
        /// level-name watcher and the level auto-creation only act while the selector's application
        /// equals this value.
        /// </summary>
        private const int TriggerControlApplicationAddress = 202;
        /// <summary>
        /// Group address that marks a trigger as unassigned. With this value the code excludes no
        /// levels, disables the action selector, skips both rename directions and creates no level.
        /// </summary>
        private const int SelectorDisabledValue = 255;
        /// <summary>
        /// One past the 0 to 255 level range. The selector filter admits it explicitly, and the
        /// exclusion query never removes it, so any number of sequences on one group may use it.
        /// </summary>
        private const int ActionTypeLevelValue = 256;
        private const int MinimumLevelAddress = 0;
        private const int MaximumLevelAddress = 255;
        /// <summary>
        /// Limit on the sum of items across all sequences, not per sequence, because
        /// UsedSequenceItemsCount flattens every sequence's items.
        /// </summary>
        private const int MaximumSequenceItems = 32;
        /// <summary>
        /// Used as the denominator for the sequence usage bar and in its "n/4" text.
        /// </summary>
        private const int MaximumSequenceCount = 4;

        /// <summary>
        /// Chains to the private constructor first, so SequencesCollection, the derived counters,
        /// commands and validation tracking already exist when the sequences are loaded below;
        /// loading them then fires those pipelines with real data.
        /// </summary>
        public NccKeyInputSequenceManagerViewModel(NccKeyInputSequenceManagerWindowArgs args) : this()
        {
            _initialArgs = args;

            // Shared string table keyed by list position. The for loop adds each entry in its
            // increment clause, so the string at position 3 becomes the pair (3, text). PerformOk
            // writes entries back by that key, so keys must stay equal to positions in
            // StringsCollection.
            stringCollectionSourceCache = new SourceCache<KeyValueSelectionPair, int>(x => x.SelectedValue);
            for (int i = 0; i < _initialArgs.SequencesDataSource.StringsCollection.Count; stringCollectionSourceCache.AddOrUpdate(new KeyValueSelectionPair
            {
                SelectedValue = i,
                DisplayValue = _initialArgs.SequencesDataSource.StringsCollection[i]
            }), i++) ;

            parentDevice = args.ParentDevice;
            networkObservable = args.NetworkObservable;
            applicationsChangeSet = args.ApplicationsChangeSet;
            // A single fixed value, so both pickers always work in the same application.
            IObservable<int> applicationAddressObservable = Observable.Return(TriggerControlApplicationAddress);
            IObservable<Application> applicationObservable = networkObservable
                .TryLatestApplicationObservable(applicationAddressObservable, networkService);

            BaseGroupVM.GroupServices triggerGroupServices = new(schedulerService, networkService, dialogService);
            CbusObservableGroup.GroupConfig triggerGroupConfig = new()
            {
                Sort = CbusObservableGroup.GroupConfig.SortNameAsc,
            };
            // The trigger group picker has no options stream and lists groups by name ascending;
            // its selected group address drives which group the action selector shows.
            _triggerGroup = new CbusObservableGroup(
                networkObservable: networkObservable,
                applicationObservable: applicationObservable,
                groupOptionsObservable: null,
                config: triggerGroupConfig,
                services: triggerGroupServices);

            // Each change of the trigger group's selection re-resolves the group whose levels the
            // action selector lists.
            IObservable<int> selectedGroupAddressObservable = this.WhenAnyValue(x => x._triggerGroup.SelectedGroupAddress);
            IObservable<Group> groupObservable = networkObservable
                .TryLatestGroupObservable(applicationObservable, selectedGroupAddressObservable, networkService);

            // Levels taken by other sequences on the same trigger group, recomputed whenever the
            // selection or any sequence property changes. For example, with A (group 5, selector
            // 1), B (group 5, selector 2) and C (group 7, selector 3), selecting A yields {2}. A
            // selected group of 255 yields nothing, and the level-type value 256 and the selected
            // sequence's own value are never returned. Switch drops the query built for the
            // previous selection.
            IObservable<IEnumerable<int>> excludedLevelsObservable = this
                .WhenAnyValue(x => x.SelectedSequence)
                .WhereNotNull()
                .Select(selected =>
                {
                    // AutoRefresh re-runs the query when any sequence raises a property change, so
                    // editing another sequence's group or selector updates the exclusions straight
                    // away.
                    return SequencesCollection
                        .ToObservableChangeSet()
                        .AutoRefresh()
                        .QueryWhenChanged(x => x
                        .Where(a => selected.GroupAddress != SelectorDisabledValue)
                        .Where(b => b.GroupAddress == selected.GroupAddress)
                        .Where(c => c.ActionSelectorValue != ActionTypeLevelValue)
                        .Where(d => d.ActionSelectorValue != selected.ActionSelectorValue)
                        .Select(e => e.ActionSelectorValue)
                        .Distinct());
                })
                .Switch()
                .DistinctUntilChanged();
            // Two filters in series: the first keeps addresses 0 to 255 plus 256, the second hides
            // every address in the latest exclusion set. With {2} excluded, level 2 disappears
            // from the selector while the others stay listed.
            CbusObservableLevel.LevelConfig actionSelectorLevelConfig = new()
            {
                Sort = CbusObservableLevel.LevelConfig.SortNameAsc,
                LoadLevelsIfNotLoadedByOwner = true,
                Filter = o => o
                    .Filter(l => l.Address == ActionTypeLevelValue ||
                        (l.Address >= MinimumLevelAddress &&
                        l.Address <= MaximumLevelAddress), true)
                    .Filter(excludedLevelsObservable
                        .Select<IEnumerable<int>, Func<Level, bool>>(excludedLevels => l => !excludedLevels.Any(x => x == l.Address)),
                        true)
            };
            BaseLevelVM.LevelServices actionSelectorLevelServices = new(schedulerService, networkService, dialogService);
            _actionSelector = new CbusObservableLevel(
                networkObservable: networkObservable,
                applicationObservable: applicationObservable,
                groupObservable: groupObservable,
                levelOptionsObservable: null,
                config: actionSelectorLevelConfig,
                services: actionSelectorLevelServices);

            // The providers pair each picker with the parent device and are exposed unchanged for
            // the view to bind the editors.
            _triggerGroupModelProvider = new StaticPropertyModelProvider<BaseGroupVM, ValidatableDevice>(_triggerGroup, parentDevice);
            _actionSelectorModelProvider = new StaticPropertyModelProvider<BaseLevelVM, ValidatableDevice>(_actionSelector, parentDevice);
            
            // Calls AutoGenerateMissingActionSelector once the selector's group or application has
            // settled for 50 ms. Skip(1) comes after Throttle, so the first settled pair, which
            // includes the value present at subscription, is ignored and only later changes act.
            _actionSelector
                .WhenAnyValue
                (
                    x => x.GroupAddress,
                    x => x.ApplicationAddress
                )
                .ObserveOn(schedulerService.ThreadPool)
                .Throttle(TimeSpan.FromMilliseconds(50))
                .Skip(1)
                .Subscribe(async x =>
                {
                    await AutoGenerateMissingActionSelector(x);
                });

            // Copies a level rename into the sequence label. It only runs while the selector is in
            // the trigger application and has an assigned group.
            _actionSelector
                .WhenAnyValue
                (
                    x => x.NetworkAddress,
                    x => x.ApplicationAddress,
                    x => x.GroupAddress,
                    x => x.SelectedLevelAddress
                )
                .Where(x => x.Item2 == TriggerControlApplicationAddress && x.Item3 != SelectorDisabledValue)
                .ObserveOn(schedulerService.ThreadPool)
                .Select(x =>
                {
                    // A group not yet known to the network service yields a null that WhereNotNull
                    // drops, so nothing is watched for it.
                    Group group = networkService.LookupGroup(x.Item1, x.Item2, x.Item3);
                    if (group == null)
                    {
                        return Observable.Return<IList<string>>(null);
                    }

                    // Buffer(2, 1) turns the throttled stream of level names into overlapping
                    // [previous, current] pairs, so a rename from "A" to "B" arrives as ["A",
                    // "B"]. Switch discards the watcher for the earlier address when the selection
                    // moves.
                    return group
                        .ObservableLevelsCache
                        .WatchValue(x.Item4)
                        .Select(c => c.Name)
                        .Throttle(TimeSpan.FromMilliseconds(100))
                        .Buffer(count: 2, skip: 1);
                })
                .Switch()
                .WhereNotNull()
                .Subscribe(async bfr =>
                {
                    // The trigger group is checked again here because it may have changed to
                    // unassigned while the name change was being throttled.
                    if (_triggerGroup.SelectedGroupAddress != SelectorDisabledValue)
                    {
                        await UpdateSequenceLabelNameAsync(bfr[0], bfr[1]);
                    }
                });

            // One view model per label, keyed and sorted by its position; a null label becomes a
            // 1-based default, so position 0 shows "Sequence 1". Each model gets UpdateStringCache
            // so its edits reach the shared string table.
            _sequencesCache.AddOrUpdate(_initialArgs.SequencesDataSource.LabelsCollection
                .ToList()
                .Select((x, i) => new NccKeyInputSequenceVM(parentDevice, networkObservable, applicationsChangeSet, stringCollectionSourceCache, UpdateStringCache) {Index = i, Label = x ?? $"Sequence {i+1}" }));

            // Saved sequence i is applied to the model with index i. Saved sequences beyond the
            // label count find no model and are ignored, and labels without saved data keep their
            // defaults.
            List<NccKeyInputSequence> sequences = _initialArgs.SequencesDataSource.SequenceCollection.Sequences.ToList();
            for (int i = 0; i < sequences.Count; i++)
            {
                Optional<NccKeyInputSequenceVM> opt = _sequencesCache.Lookup(i);
                if (opt.HasValue)
                {
                    NccKeyInputSequenceVM model = opt.Value;
                    NccKeyInputSequence data = sequences[i];

                    model.GroupAddress = data.TriggerGroupAddress;
                    model.ActionSelectorValue = data.TriggerActionSelector;

                    foreach (var item in data.SequenceItems)
                    {
                        model.AddSequenceItem(item, false);
                    }
                }
            }

            // An out-of-range starting index falls back to the first sequence; with four sequences
            // an index of 7 or -1 selects index 0. No sequences leaves SelectedSequence null,
            // which disables every sequence command.
            if (SequencesCollection.Count > 0)
            {
                int idx = _initialArgs.InitialSelectedIndex;
                if (idx < 0 || idx >= SequencesCollection.Count)
                {
                    idx = 0;
                }
                SelectedSequence = SequencesCollection[idx];
            }
        }

        /// <summary>
        /// Resolved from the Splat locator in the private constructor; the public constructor
        /// passes them to the pickers.
        /// </summary>
        protected readonly ISchedulerService schedulerService;
        protected readonly INetworkService networkService;
        protected readonly IDialogService dialogService;

        #region Group/Level

        private void ViewModelActivated(CompositeDisposable d)
        {
        }
        #endregion Group/Level

        #region Backdoor Settings

        /// <summary>
        /// Builds everything that does not depend on the window arguments. The cache binding must
        /// come before any use of SequencesCollection, and InitialiseValidation runs last, after
        /// the tracked properties are registered.
        /// </summary>
        private NccKeyInputSequenceManagerViewModel()
        {
            schedulerService = Locator.Current.GetService<ISchedulerService>();
            networkService = Locator.Current.GetService<INetworkService>();
            dialogService = Locator.Current.GetService<IDialogService>();

            _validActionTypes = new List<NccKeyInputSequenceItemTypeKeyValueSelectionPair>();
            _clipboardSequenceItemsCollection = new ObservableCollectionExtended<BaseNccKeyInputSequenceItem>();

            // The seven item types offered for adding; their order here is the order shown in
            // ActionTypesCollection.
            NccKeyInputSequenceItemType[] incrementalTypes = new NccKeyInputSequenceItemType[]
            {
                NccKeyInputSequenceItemType.Delay,
                NccKeyInputSequenceItemType.Lighting,
                NccKeyInputSequenceItemType.Trigger,
                NccKeyInputSequenceItemType.Enable,
                NccKeyInputSequenceItemType.Security,
                NccKeyInputSequenceItemType.LightingLabel,
                NccKeyInputSequenceItemType.SceneTriggerLabel,
            };
            foreach (NccKeyInputSequenceItemType t in incrementalTypes)
            {
                string ui = NccKeyInputWidgetConstants.ToDisplayNccKeyInputSequenceItemType(t);
                _validActionTypes.Add(new NccKeyInputSequenceItemTypeKeyValueSelectionPair {SelectedValue=t, DisplayValue = ui });
            }
            _actionTypesCollection = new ReadOnlyCollection<NccKeyInputSequenceItemTypeKeyValueSelectionPair>(_validActionTypes);
            
            // Keeps the read-only collection sorted by Index whatever order items enter the cache;
            // Bind assigns _sequencesCollection here, which later lines read.
            _sequencesCache.Connect()
                .SortBy(x => x.Index)
                .Bind(out _sequencesCollection)
                .Subscribe()
                .DisposeWith(_modelDisposable);

            // keep an up to date version that can be used outside of reactive stuff
            _selectedSequenceSelectAllHelper = this
                .WhenAnyValue(x => x.SelectedSequence.SequenceItemsCollection)
                .Select(x => x == null ? Observable.Empty<bool?>() : x.ToObservableChangeSet().AutoRefresh(z => z.IsChecked).QueryWhenChanged(x =>
                {
                    if (x.All(z => z.IsChecked))
                    {
                        return true;
                    }
                    else if (x.All(z => z.IsChecked == false))
                    {
                        return false;
                    }

                    return (bool?)null;
                }))
                .Switch()
                .ToProperty(this, nameof(SelectedSequenceItemsSelectAll), deferSubscription: false, scheduler: schedulerService.Dispatcher)
                .DisposeWith(_modelDisposable);

            // Total items across all sequences, recomputed when a sequence is added or removed or
            // raises ActionsUsed; sequences with 3 and 5 items give 8.
            _usedSequenceItemsCountHelper = SequencesCollection
                .ToObservableChangeSet()
                .AutoRefresh(x => x.ActionsUsed)
                .QueryWhenChanged(x => x.SelectMany(a => a.SequenceItemsCollection).Count())
                .ToProperty(this, nameof(UsedSequenceItemsCount), deferSubscription: false, scheduler: schedulerService.Dispatcher)
                .DisposeWith(_modelDisposable);

            // Shows usage as a percentage of the 32-item limit. For example, 8 items give 25.0.
            _usedSequenceItemsCountProgressValueHelper = this
                .WhenAnyValue(x => x.UsedSequenceItemsCount)
                .Select(x => Convert.ToDouble(x) / Convert.ToDouble(MaximumSequenceItems) * 100)
                .ToProperty(this, nameof(UsedSequenceItemsCountProgressValue), deferSubscription: false, scheduler: schedulerService.Dispatcher)
                .DisposeWith(_modelDisposable);

            // Convert.ToInt32 rounds half to even, so 4 items (12.5) show as "12%".
            _usedSequenceItemsCountTextHelper = this
                .WhenAnyValue(x => x.UsedSequenceItemsCountProgressValue).Select(x => $"{Convert.ToInt32(x)}%")
                .ToProperty(this, nameof(UsedSequenceItemsCountText), deferSubscription: false, scheduler: schedulerService.Dispatcher)
                .DisposeWith(_modelDisposable);

            // Counts sequences with at least one item; two used sequences give 2, shown below as
            // "2/4" and 50 on the progress bar.
            _usedSequencesCountHelper = SequencesCollection
                .ToObservableChangeSet()
                .AutoRefresh(x => x.ActionsUsed)
                .QueryWhenChanged(x => x.Where(a => a.SequenceItemsCollection.Any()).Count())
                .ToProperty(this, nameof(UsedSequencesCount), deferSubscription: false, scheduler: schedulerService.Dispatcher)
                .DisposeWith(_modelDisposable);

            _usedSequencesCountTextHelper = this
                .WhenAnyValue(x => x.UsedSequencesCount)
                .Select(x => $"{x}/{MaximumSequenceCount}")
                .ToProperty(this, nameof(UsedSequencesCountText), deferSubscription: false, scheduler: schedulerService.Dispatcher)
                .DisposeWith(_modelDisposable);

            _usedSequencesCountProgressValueHelper = this
                .WhenAnyValue(x => x.UsedSequencesCount)
                .Select(x => Convert.ToDouble(x) / Convert.ToDouble(MaximumSequenceCount) * 100)
                .ToProperty(this, nameof(UsedSequencesCountProgressValue), deferSubscription: false, scheduler: schedulerService.Dispatcher)
                .DisposeWith(_modelDisposable);

            // The action selector can be edited only while the selected sequence has an assigned
            // trigger group.
            _actionSelectorIsEnabledHelper = this
                .WhenAnyValue(x => x.SelectedSequence.GroupAddress)
                .Select(x => x != SelectorDisabledValue)
                .ToProperty(this, nameof(ActionSelectorIsEnabled), deferSubscription: false, scheduler: schedulerService.Dispatcher)
                .DisposeWith(_modelDisposable);

            // Adding is allowed only when the total after adding stays within 32. For example, 28
            // used plus 4 selected is allowed, and 28 plus 5 is not.
            IObservable<bool> canAddSelectedSequenceItem = this
                .WhenAnyValue(x => x.SelectedSequence, x => x.UsedSequenceItemsCount, x => x.SelectedActionTypes.Count, (a, b, c) => a != null && c > 0 && (b + c <= MaximumSequenceItems))
                .Select(x => x);
            _addSelectedSequenceItemCommand = ReactiveCommand.CreateFromTask(PerformAddSelectedSequenceItem, canAddSelectedSequenceItem)
                .DisposeWith(_modelDisposable);

            // The -1 stands for "no selected sequence or no items" and, like a zero checked count,
            // leaves removal disabled; it needs a selection, at least one item and at least one
            // checked item.
            IObservable<int> canRemoveMultiSelectedSequenceItemCount = this
                .WhenAnyValue(x => x.SelectedSequence, x => x.SelectedSequence.SequenceItemsCollection.Count, x => x.SelectedSequence.SequenceItemsSelectedCount, (a, b, c) => a != null && b > 0 ? c : -1);
            IObservable<bool> canRemoveMultiSelectedSequenceItem = canRemoveMultiSelectedSequenceItemCount
                .Select(x => x > 0);
            _removeMultiSelectedSequenceItemCommand = ReactiveCommand.CreateFromTask(PerformRemoveMultiSelectedSequenceItems, canRemoveMultiSelectedSequenceItem)
                .DisposeWith(_modelDisposable);


            // Moving is only enabled with at least two items in the selected sequence, since a
            // single item has nowhere to go.
            IObservable<int> canMoveSequenceItemCount = this
                .WhenAnyValue(x => x.SelectedSequence, x => x.SelectedSequence.SequenceItemsCollection.Count, (a, b) => a != null ? b : -1);
            IObservable<bool> canMoveSequenceItem = canMoveSequenceItemCount.Select(x => x > 1);
            _moveSequenceItemCommand = ReactiveCommand.CreateFromTask<(int SrcIndex, int DstIndex)>(PerformMoveSequenceItems, canMoveSequenceItem)
                .DisposeWith(_modelDisposable);

            // Retyping needs at least one item; which item, and whether it exists, is checked when
            // the command runs.
            IObservable<int> canChangeTypeSequenceItemCount = this
               .WhenAnyValue(x => x.SelectedSequence, x => x.SelectedSequence.SequenceItemsCollection.Count, (a, b) => a != null ? b : -1);
            IObservable<bool> canChangeTypeSequenceItem = canChangeTypeSequenceItemCount.Select(x => x > 0);
            _changeTypeSequenceItemCommand = ReactiveCommand.CreateFromTask<(int Index, NccKeyInputSequenceItemType Type)>(PerformChangeTypeSequenceItemCommand, canChangeTypeSequenceItem)
                .DisposeWith(_modelDisposable);

            // Clear, copy and paste each use their own copy of this selection-and-count pipeline;
            // clear and copy need at least one item in the selected sequence.
            IObservable<int> canClearSelectedSequenceCount = this
                .WhenAnyValue(x => x.SelectedSequence, x => x.SelectedSequence.SequenceItemsCollection.Count, (a,b) => a != null ? b : -1);
            IObservable<bool> canClearSelectedSequence = canClearSelectedSequenceCount.Select(x => x > 0);
            _clearSelectedSequenceCommand = ReactiveCommand.CreateFromTask(PerformClearSelectedSequenceCommand, canClearSelectedSequence)
                .DisposeWith(_modelDisposable);

            IObservable<int> canCopySelectedSequenceCount = this
                .WhenAnyValue(x => x.SelectedSequence, x => x.SelectedSequence.SequenceItemsCollection.Count, (a, b) => a != null ? b : -1);
            IObservable<bool> canCopySelectedSequence = canCopySelectedSequenceCount.Select(x => x > 0);
            _copySelectedSequenceCommand = ReactiveCommand.CreateFromTask(PerformCopySelectedSequenceCommand, canCopySelectedSequence)
                .DisposeWith(_modelDisposable);

            // Pasting follows the same 32-item rule as adding, using the clipboard size. For
            // example, 30 used plus 3 copied is refused.
            IObservable<bool> canPasteSelectedSequence = this
                .WhenAnyValue(x => x.SelectedSequence, x => x.UsedSequenceItemsCount, x => x._clipboardSequenceItemsCollection.Count, (a, b, c) => a != null && c > 0 && (b + c <= MaximumSequenceItems))
                .Select(x => x);
            _pasteSelectedSequenceCommand = ReactiveCommand.CreateFromTask(PerformPasteSelectedSequenceCommand, canPasteSelectedSequence)
                .DisposeWith(_modelDisposable);

            // OK follows IsValid, which is true only while no tracked property holds errors.
            IObservable<bool> canOk = this.WhenAnyValue(x => x.IsValid);
            this._okCommand = ReactiveCommand.CreateFromTask(PerformOk, canOk)
                .DisposeWith(_modelDisposable);

            this.WhenActivated(ViewModelActivated);

            // Re-validates the sequence collection on any add, remove or item property change.
            // Property changes are throttled to 250 ms on the thread pool, and validation runs
            // back on the dispatcher.
            this.TrackAndValidateWhenObservable(nameof(SequencesCollection),
                SequencesCollection
                    .ToObservableChangeSet()
                    .AutoRefresh(propertyChangeThrottle: TimeSpan.FromMilliseconds(250), scheduler: schedulerService.ThreadPool)
                    .ObserveOn(schedulerService.Dispatcher));
            // Validates SelectedSequence each time the selection or its label changes;
            // UpdateActionSelectorNameAsync reads the result of this entry.
            this.TrackAndValidateWhenAnyValue(nameof(SelectedSequence), x => x.SelectedSequence.Label);

            InitialiseValidation();
        }

        #endregion

        #region Operations

        /// <summary>
        /// Copies a new sequence label onto the action selector level name. Each gate returns
        /// early: unassigned group, lock not obtained within 500 ms, unknown level, old label not
        /// the default, level name not its default, or the label failing validation. A level rename
        /// then feeds the level-name watcher, which finds the label no longer default unless the
        /// new label is itself the default text, so the copy does not bounce back.
        /// </summary>
        public async Task UpdateActionSelectorNameAsync(string originalSequenceName, string changedSequenceName)
        {
            Log.Trace($"Entered {nameof(UpdateActionSelectorNameAsync)}");

            // We can't modify the label name for unassigned levels
            // Only label names for sequence with actual group assigned
            if (_triggerGroup.SelectedGroupAddress == SelectorDisabledValue)
            {
                return;
            }

            // A timed-out wait skips the update silently, and the exit trace is still written.
            if (await _updateLevelSemaphore.WaitAsync(TimeSpan.FromMilliseconds(500)))
            {
                try
                {
                    Level level = networkService
                    .LookupLevel(
                        _actionSelector.NetworkAddress,
                        _actionSelector.ApplicationAddress,
                        _actionSelector.GroupAddress,
                        _actionSelector.SelectedLevelAddress);
                    if (level == null)
                    {
                        Log.Warn($"Can not update null level {_actionSelector.GroupAddress}/{_actionSelector.SelectedLevelAddress}");
                        return;
                    }

                    // The old label must equal the default text for this sequence number, so a
                    // label the user already customised never overwrites the level name.
                    string defaultSequenceName = CBusConstants.GetSequenceDefaultName(SelectedSequence.Number);
                    if (!defaultSequenceName.Equals(originalSequenceName, StringComparison.Ordinal))
                    {
                        Log.Info($"Can not update action selector name for sequence {originalSequenceName} as it is not default sequence name");
                        return;
                    }

                    string defaultLevelName = CBusConstants.GetFormattedLevelName(_actionSelector.ApplicationAddress, _actionSelector.SelectedLevelAddress);
                    string currentLevelName = level.Name ?? string.Empty;
                    if (string.IsNullOrEmpty(defaultLevelName) || string.IsNullOrEmpty(currentLevelName))
                    {
                        Log.Warn($"Can not update empty name level {_actionSelector.GroupAddress}/{_actionSelector.SelectedLevelAddress}");
                        return;
                    }
                    // A missing validation entry counts as invalid, so no level is renamed before
                    // SelectedSequence has been registered.
                    Optional<PropertyValidationState> optPvs = _validationCache.Lookup(nameof(SelectedSequence));
                    if (!optPvs.HasValue || !optPvs.Value.IsValid)
                    {
                        Log.Warn($"Can not update invalid name {_actionSelector.GroupAddress}/{_actionSelector.SelectedLevelAddress} {changedSequenceName}");
                        return;
                    }

                    // Only a level still carrying its default formatted name is renamed; a level
                    // name the user chose is left alone.
                    if (currentLevelName.Equals(defaultLevelName, StringComparison.Ordinal))
                    {
                        await networkService.EditLevelAsync(
                            _actionSelector.NetworkAddress,
                            _actionSelector.ApplicationAddress,
                            _actionSelector.GroupAddress,
                            _actionSelector.SelectedLevelAddress,
                            changedSequenceName);
                    }
                }
                finally
                {
                    _updateLevelSemaphore.Release();
                }
            }
            Log.Trace($"Exited {nameof(UpdateActionSelectorNameAsync)}");
        }

        /// <summary>
        /// The reverse of UpdateActionSelectorNameAsync: when the selected level's previous name
        /// was its default and the sequence label is still its default, the label takes the new
        /// level name. For example, a level renamed from its default to "Hall" turns a default
        /// label into "Hall". It shares the same semaphore and 500 ms wait.
        /// </summary>
        async Task UpdateSequenceLabelNameAsync(string originalLevelName, string changedLevelName)
        {
            Log.Trace($"Entered {nameof(UpdateSequenceLabelNameAsync)}");

            if (_triggerGroup.SelectedGroupAddress != SelectorDisabledValue)
            {
                if (await _updateLevelSemaphore.WaitAsync(TimeSpan.FromMilliseconds(500)))
                {
                    try
                    {
                        string defaultLevelName = CBusConstants.GetFormattedLevelName(_actionSelector.ApplicationAddress, _actionSelector.SelectedLevelAddress);
                        if (originalLevelName.Equals(defaultLevelName))
                        {
                            string currentSequenceName = SelectedSequence.Label;
                            string defaultSequenceName = CBusConstants.GetSequenceDefaultName(SelectedSequence.Number);
                            if (currentSequenceName.Equals(defaultSequenceName))
                            {
                                if (currentSequenceName.Equals(changedLevelName, StringComparison.Ordinal))
                                {
                                    ; // Nothing to do
                                }
                                else
                                {
                                    // The label is set on the dispatcher because this method runs
                                    // from a thread-pool subscription and the label is bound to
                                    // the view.
                                    await Observable.Start(() =>
                                    {
                                        SelectedSequence.Label = changedLevelName;
                                    }, schedulerService.Dispatcher);
                                }
                            }
                            else
                            {
                                Log.Info($"Can not update the sequence label to changed action selector name as the current sequence label name is not default");
                            }
                        }
                        else
                        {
                            Log.Info($"Can not update the sequence label to changed action selector name as the default level name [{defaultLevelName}] is not edited.");
                        }
                    }
                    finally
                    {
                        _updateLevelSemaphore.Release();
                    }
                }
            }

            Log.Trace($"Exited {nameof(UpdateSequenceLabelNameAsync)}");
        }
        
        /// <summary>
        /// Commits the dialog. Labels are written back by position, which lines up because the
        /// models were built one per label. A fresh sequence collection replaces the old one, the
        /// shared strings are written back by key, and DialogResult becomes true only if all of
        /// this succeeds.
        /// </summary>
        private async Task PerformOk()
        {
            Log.Trace("Entered");
            try
            {
                ObservableCollectionExtended<string> labels = _initialArgs.SequencesDataSource.LabelsCollection;
                for (int i = 0; i < labels.Count; i++)
                {
                    labels[i] = SequencesCollection[i].Label;
                }

                NccKeyInputSequenceCollection sequenceCollection = new NccKeyInputSequenceCollection();
                for (int i = 0; i < SequencesCollection.Count; i++)
                {
                    var nccKeyInputSequenceItemVm = SequencesCollection[i];
                    // Every saved sequence is marked editable, and its items are added in
                    // collection order, each turned into its model by Serialise.
                    NccKeyInputSequence nccKeyInputSequence = new NccKeyInputSequence
                    {
                        IsEditable = true,
                        TriggerGroupAddress = nccKeyInputSequenceItemVm.GroupAddress,
                        TriggerActionSelector = nccKeyInputSequenceItemVm.ActionSelectorValue
                    };
                    for (int n = 0; n < nccKeyInputSequenceItemVm.SequenceItemsCollection.Count; n++)
                    {
                        var nccKeyInputSequenceCollectionItemVm = nccKeyInputSequenceItemVm.SequenceItemsCollection[n];
                        nccKeyInputSequence.SequenceItems.Add(nccKeyInputSequenceCollectionItemVm.Serialise());
                    }
                    sequenceCollection.Sequences.Add(nccKeyInputSequence);
                }

                _initialArgs.SequencesDataSource.SequenceCollection = sequenceCollection;

                foreach (var item in stringCollectionSourceCache.Items)
                {
                    _initialArgs.SequencesDataSource.StringsCollection[item.SelectedValue] = item.DisplayValue;
                }


                this.DialogResult = true;
            }
            catch (Exception e)
            {
                Log.Error(e);
                await Observable.Start(async () =>
                {
                    await dialogService.ShowErrorDialogAsync(CBusResource.KeyInputUnit_SequenceManagerWindow_FailedOperation, e.Message);
                }, schedulerService.Dispatcher);
            }
            Log.Trace("Exited");
        }

        /// <summary>
        /// Adds one default item of each selected type, in the selection's order, to the selected
        /// sequence. The argument checks throw into the shared catch, so a failure shows the error
        /// dialog instead of escaping the command. The 32-item limit is enforced only by the
        /// command's can-execute.
        /// </summary>
        private async Task PerformAddSelectedSequenceItem()
        {
            Log.Trace("Entered");
            try
            {
                NccKeyInputSequenceVM selected = SelectedSequence;
                if (selected == null)
                {
                    throw new ArgumentNullException(nameof(SelectedSequence));
                }

                IList tmp = SelectedActionTypes;
                if (tmp == null)
                {
                    throw new ArgumentNullException(nameof(SelectedActionTypes));
                }

                // The cast assumes the view fills SelectedActionTypes only with type pairs; any
                // other element type throws here and ends up in the catch.
                List<NccKeyInputSequenceItemTypeKeyValueSelectionPair> items = tmp
                    .Cast<NccKeyInputSequenceItemTypeKeyValueSelectionPair>()
                    .ToList();
                if (items.Count < 1)
                {
                    throw new ArgumentOutOfRangeException(nameof(SelectedActionTypes));
                }

                foreach (var item in items)
                {
                    selected.AddDefaultSequenceItem(item.SelectedValue, true);
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
                await Observable.Start(async () =>
                {
                    await dialogService.ShowErrorDialogAsync(CBusResource.KeyInputUnit_SequenceManagerWindow_FailedOperation, e.Message);
                }, schedulerService.Dispatcher);
            }
            Log.Trace("Exited");
        }

        /// <summary>
        /// Gathers the Index of every checked item and removes them in a single call, so the model
        /// receives the full set at once.
        /// </summary>
        private async Task PerformRemoveMultiSelectedSequenceItems()
        {
            Log.Trace("Entered");
            try
            {
                NccKeyInputSequenceVM selected = SelectedSequence;
                if (selected == null)
                {
                    throw new ArgumentNullException(nameof(SelectedSequence));
                }

                List<int> indexes = selected.SequenceItemsCollection.Where(x => x.IsChecked).Select(x => x.Index).ToList();
                selected.RemoveSequenceItems(indexes);
            }
            catch (Exception e)
            {
                Log.Error(e);
                await Observable.Start(async () =>
                {
                    await dialogService.ShowErrorDialogAsync(CBusResource.KeyInputUnit_SequenceManagerWindow_FailedOperation, e.Message);
                }, schedulerService.Dispatcher);
            }
            Log.Trace("Exited");
        }

        /// <summary>
        /// The source and destination indexes are passed through as given; the sequence model
        /// applies the move.
        /// </summary>
        private async Task PerformMoveSequenceItems((int SrcIndex, int DstIndex) args)
        {
            Log.Trace("Entered");
            try
            {
                NccKeyInputSequenceVM selected = SelectedSequence;
                if (selected == null)
                {
                    throw new ArgumentNullException(nameof(SelectedSequence));
                }

                selected.MoveSequenceItems(args);
            }
            catch (Exception e)
            {
                Log.Error(e);
                await Observable.Start(async () =>
                {
                    await dialogService.ShowErrorDialogAsync(CBusResource.KeyInputUnit_SequenceManagerWindow_FailedOperation, e.Message);
                }, schedulerService.Dispatcher);
            }
            Log.Trace("Exited");
        }

        /// <summary>
        /// Changes one item's type. An index with no item makes ElementAtOrDefault return null,
        /// which is reported as a missing "SrcIndex"; choosing the type the item already has does
        /// nothing.
        /// </summary>
        private async Task PerformChangeTypeSequenceItemCommand((int Index, NccKeyInputSequenceItemType Type) args)
        {
            Log.Trace("Entered");
            try
            {
                NccKeyInputSequenceVM selected = SelectedSequence;
                if (selected == null)
                {
                    throw new ArgumentNullException(nameof(SelectedSequence));
                }

                BaseNccKeyInputSequenceItemVM item = SelectedSequence.SequenceItemsCollection?.ElementAtOrDefault(args.Index);
                if (item == null)
                {
                    throw new ArgumentNullException("SrcIndex");
                }

                if (item.Type != args.Type)
                {
                    selected.ChangeTypeSequenceItem(args);
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
                await Observable.Start(async () =>
                {
                    await dialogService.ShowErrorDialogAsync(CBusResource.KeyInputUnit_SequenceManagerWindow_FailedOperation, e.Message);
                }, schedulerService.Dispatcher);
            }
            Log.Trace("Exited");
        }

        /// <summary>
        /// Setter side of SelectedSequenceItemsSelectAll. A null value, the mixed state, changes
        /// nothing; true or false is written to every item of the selected sequence through a
        /// copied list.
        /// </summary>
        void SelectedSequenceForceSelectedState(bool? isSelected)
        {
            NccKeyInputSequenceVM selected = SelectedSequence;
            if (selected == null || isSelected == null)
            {
                return;
            }

            bool tmp = isSelected.GetValueOrDefault();
            foreach (var item in selected.SequenceItemsCollection.ToList())
            {
                item.IsChecked = tmp;
            }
        }

        private async Task PerformClearSelectedSequenceCommand()
        {
            Log.Trace("Entered");
            try
            {
                NccKeyInputSequenceVM selected = SelectedSequence;
                if (selected == null)
                {
                    throw new ArgumentNullException(nameof(SelectedSequence));
                }
                selected.ClearAllSequenceItems();
            }
            catch (Exception e)
            {
                Log.Error(e);
                await Observable.Start(async () =>
                {
                    await dialogService.ShowErrorDialogAsync(CBusResource.KeyInputUnit_SequenceManagerWindow_FailedOperation, e.Message);
                }, schedulerService.Dispatcher);
            }
            Log.Trace("Exited");
        }

        /// <summary>
        /// Replaces the whole clipboard with copies of the selected sequence's items. The clipboard
        /// is kept when the selection changes, so it can be pasted into another sequence, and its
        /// count drives the paste can-execute.
        /// </summary>
        private async Task PerformCopySelectedSequenceCommand()
        {
            Log.Trace("Entered");
            try
            {
                NccKeyInputSequenceVM selected = SelectedSequence;
                if (selected == null)
                {
                    throw new ArgumentNullException(nameof(SelectedSequence));
                }

                IEnumerable<BaseNccKeyInputSequenceItem> sequenceItems = selected.CreateCopyAllSequenceItems();
                _clipboardSequenceItemsCollection.Clear();
                _clipboardSequenceItemsCollection.AddRange(sequenceItems);
            }
            catch (Exception e)
            {
                Log.Error(e);
                await Observable.Start(async () =>
                {
                    await dialogService.ShowErrorDialogAsync(CBusResource.KeyInputUnit_SequenceManagerWindow_FailedOperation, e.Message);
                }, schedulerService.Dispatcher);
            }
            Log.Trace("Exited");
        }

        /// <summary>
        /// Pastes a snapshot of the clipboard, so the clipboard stays as it was for further pastes.
        /// </summary>
        private async Task PerformPasteSelectedSequenceCommand()
        {
            Log.Trace("Entered");
            try
            {
                NccKeyInputSequenceVM selected = SelectedSequence;
                if (selected == null)
                {
                    throw new ArgumentNullException(nameof(SelectedSequence));
                }

                selected.PasteAllSequenceItems(_clipboardSequenceItemsCollection.ToList());
            }
            catch (Exception e)
            {
                Log.Error(e);
                await Observable.Start(async () =>
                {
                    await dialogService.ShowErrorDialogAsync(CBusResource.KeyInputUnit_SequenceManagerWindow_FailedOperation, e.Message);
                }, schedulerService.Dispatcher);
            }
            Log.Trace("Exited");
        }

        /// <summary>
        /// Keeps the action selector on a usable level after the trigger group changes. It acts
        /// only for an assigned group while the selector's current application is the trigger
        /// application. If the group has no levels, or the selector lists none, level 0 is created
        /// when missing and selected; otherwise level 0 is selected only when the current level is
        /// not listed.
        /// </summary>
        private async Task AutoGenerateMissingActionSelector((int groupAddress, int appAddress) addressPair)
        {
            int groupAddress = addressPair.groupAddress;
            int appAddress = addressPair.appAddress;

            // Action selector level data pre population when selecting a new trigger group
            if (groupAddress != SelectorDisabledValue &&
                _actionSelector.ApplicationAddress == TriggerControlApplicationAddress)
            {
                // The network service may not know the group yet, and then nothing is created or
                // selected.
                IObservableCache<Level, int> cache = networkService.LookupGroup(_actionSelector.NetworkAddress, _actionSelector.ApplicationAddress, groupAddress)?.ObservableLevelsCache;
                if (cache == null)
                {
                    return;
                }

                // LevelItemsSource is the filtered list, so a level hidden because another
                // sequence on this group uses it counts as unavailable here. For example, with
                // listed levels {0, 3, 5} and level 7 selected, the selection moves to 0.
                List<int> levelIsFullList =
                    _actionSelector
                    .LevelItemsSource
                    .Select(x => x.Address)
                    .ToList();

                // Check if we have any level, if not instantly create a level from scratch on behalf of the user
                bool setLevelZero = false;
                if (cache.Count == 0 || !levelIsFullList.Any())
                {
                    Level level = networkService.LookupLevel(_actionSelector.NetworkAddress, _actionSelector.ApplicationAddress, groupAddress, 0);

                    if (level == null)                    
                    {
                        string defaultLevelName = CBusConstants.GetFormattedLevelName(_actionSelector.ApplicationAddress, 0);
                        // The inner await holds back the selection of level 0 until the level
                        // exists. The outer await yields the creation task started on the
                        // dispatcher, and the second await waits for that task to finish.
                        await await Observable.Start(async () =>
                        {
                            await networkService.CreateLevelAsync(_actionSelector.NetworkAddress,
                                    _actionSelector.ApplicationAddress, groupAddress, 0, defaultLevelName);
                        }, schedulerService.Dispatcher);

                        setLevelZero = true;
                    }
                    else
                    {
                        setLevelZero = true;
                    }
                }
                else
                {
                    // select level zero when the currently selected level is not one of the available levels
                    if (!levelIsFullList.Contains(_actionSelector.SelectedLevelAddress))
                    {
                        setLevelZero = true;
                    }
                }

                if (setLevelZero)
                {
                    // The selection is written on the dispatcher because this method runs from a
                    // thread-pool subscription bound to the view.
                    await Observable.Start(() =>
                    {
                        _actionSelector.SelectedLevelAddress = 0;
                    }, schedulerService.Dispatcher);
                }
            }
        }


        #endregion


        #region Bindings

        public IPropertyModelProvider<BaseGroupVM, ValidatableDevice> TriggerGroupModelProvider => _triggerGroupModelProvider;

        public IPropertyModelProvider<BaseLevelVM, ValidatableDevice> ActionSelectorModelProvider => _actionSelectorModelProvider;

        /// <summary>
        /// Reads false until the helper exists.
        /// </summary>
        public bool ActionSelectorIsEnabled => _actionSelectorIsEnabledHelper?.Value ?? default;

        /// <summary>
        /// Null until OK succeeds, then true; GetOutput checks it.
        /// </summary>
        public bool? DialogResult
        {
            get { return _dialogResult; }
            set { this.RaiseAndSetIfChanged(ref _dialogResult, value); }
        }

        public ReadOnlyObservableCollection<NccKeyInputSequenceVM> SequencesCollection => _sequencesCollection;

        public NccKeyInputSequenceVM SelectedSequence
        {
            get { return _selectedSequence; }
            set { this.RaiseAndSetIfChanged(ref _selectedSequence, value); }
        }

        /// <summary>
        /// The getter reports the derived tri-state; the setter pushes a checked state to every
        /// item instead of storing a value.
        /// </summary>
        public bool? SelectedSequenceItemsSelectAll
        {
            get { return _selectedSequenceSelectAllHelper?.Value; }
            set { SelectedSequenceForceSelectedState(value); }
        }

        public int UsedSequenceItemsCount => _usedSequenceItemsCountHelper?.Value ?? 0;

        public string UsedSequenceItemsCountText => _usedSequenceItemsCountTextHelper?.Value ?? $"{0}/{MaximumSequenceCount}";

        public double UsedSequenceItemsCountProgressValue => _usedSequenceItemsCountProgressValueHelper?.Value ?? 0;

        public int UsedSequencesCount => _usedSequencesCountHelper?.Value ?? 0;

        public string UsedSequencesCountText => _usedSequencesCountTextHelper?.Value ?? $"{0}%";

        public double UsedSequencesCountProgressValue => _usedSequencesCountProgressValueHelper?.Value ?? 0;

        public bool IsDefaultSequenceLabelUpdated { get; set; }

        public ReadOnlyCollection<NccKeyInputSequenceItemTypeKeyValueSelectionPair> ActionTypesCollection => _actionTypesCollection;

        /// <summary>
        /// Multi-selection from the view, read by the add command and its can-execute; it stays
        /// null until the view assigns it.
        /// </summary>
        public IList SelectedActionTypes
        {
            get { return _selectedActionTypes; }
            set { this.RaiseAndSetIfChanged(ref _selectedActionTypes, value); }
        }

        public ReactiveCommand<Unit, Unit> AddSelectedSequenceItemCommand => _addSelectedSequenceItemCommand;

        public ReactiveCommand<Unit, Unit> RemoveMultiSelectedSequenceItemCommand => _removeMultiSelectedSequenceItemCommand;

        public ReactiveCommand<(int SrcIndex, int DstIndex), Unit> MoveSequenceItemCommand => _moveSequenceItemCommand;

        public ReactiveCommand<(int Index, NccKeyInputSequenceItemType Type), Unit> ChangeTypeSequenceItemCommand => _changeTypeSequenceItemCommand;

        public ReactiveCommand<Unit, Unit> ClearSelectedSequenceCommand => _clearSelectedSequenceCommand;

        public ReactiveCommand<Unit, Unit> CopySelectedSequenceCommand => _copySelectedSequenceCommand;

        public ReactiveCommand<Unit, Unit> PasteSelectedSequenceCommand => _pasteSelectedSequenceCommand;

        public ReactiveCommand<Unit, Unit> OkCommand => _okCommand;

        /// <summary>
        /// Returns null unless OK succeeded. The returned object carries no data, because PerformOk
        /// has already written the results into the data source passed in the window arguments.
        /// </summary>
        public NccKeyInputSequenceManagerWindowOutput? GetOutput()
        {
            if (this.DialogResult != true)
            {
                return null;
            }

            return new NccKeyInputSequenceManagerWindowOutput();
        }

        #endregion

        #region Validation Management

        /// <summary>
        /// Registers a validation entry for the property once, then re-validates that property on
        /// every emission. Calling it twice for one name reuses the entry but adds a second
        /// subscription; a null name throws.
        /// </summary>
        protected void TrackAndValidateWhenObservable<TDontCare>(string propertyName, IObservable<TDontCare> onPropertyChangedObservable)
        {
            if (propertyName == null)
            {
                throw new ArgumentNullException(nameof(propertyName));
            }

            Optional<PropertyValidationState> optPvs = _validationCache.Lookup(propertyName);
            if (!optPvs.HasValue)
            {
                _validationCache.AddOrUpdate(new PropertyValidationState(propertyName, schedulerService.Dispatcher));
            }

            onPropertyChangedObservable
                .Subscribe(_ => Validate(propertyName))
                .DisposeWith(_modelDisposable);
        }

        /// <summary>
        /// With no argument the caller's member name is used, so a property can register itself
        /// from its own code.
        /// </summary>
        protected void TrackAndValidateWhenPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            IObservable<NccKeyInputSequenceManagerViewModel> observable = this.WhenAnyPropertyChanged(propertyName);
            TrackAndValidateWhenObservable(propertyName, observable);
        }

        protected void TrackAndValidateWhenAnyValue<TRet>(string propertyName, Expression<Func<NccKeyInputSequenceManagerViewModel, TRet>> propertyExpresion)
        {
            IObservable<TRet> observable = this.WhenAnyValue(propertyExpresion);
            TrackAndValidateWhenObservable(propertyName, observable);
        }

        /// <summary>
        /// Runs once, guarded by the flag. IsValid is true when no tracked entry is invalid and
        /// starts true. ErrorMessage joins the error strings of invalid entries with ", ", so two
        /// failures give "A, B", and none gives an empty string.
        /// </summary>
        protected void InitialiseValidation()
        {
            if (_validationInitialised)
            {
                return;
            }

            _validationInitialised = true;

            _isValidHelper = _validationCache.Connect()
                .AutoRefresh(x => x.IsValid)
                .Filter(x => !x.IsValid)
                .IsEmpty()
                .ToProperty(this, nameof(IsValid), true, scheduler: schedulerService.Dispatcher)
                .DisposeWith(_modelDisposable);

            _errorMessageHelper = _validationCache.Connect()
                .AutoRefresh(x => x.ErrorString)
                .Filter(x => !x.IsValid)
                .QueryWhenChanged(x => x.Items.Any() ? string.Join(", ", x.Items.Select(a => a.ErrorString)) : string.Empty)
                .ToProperty(this, nameof(ErrorMessage), string.Empty, scheduler: schedulerService.Dispatcher)
                .DisposeWith(_modelDisposable);
        }

        public bool IsValid => _isValidHelper?.Value ?? true;

        public string ErrorMessage => _errorMessageHelper?.Value ?? string.Empty;

        protected override IValidator GetValidator()
        {
            return new NccKeyInputSequenceManagerViewModelValidator();
        }

        /// <summary>
        /// Validates one tracked property at a time. Untracked names go to the base implementation.
        /// When the validator is not typed for this view model, the entry is cleared and marked
        /// valid. Otherwise only the named property is checked; Error messages and Warning messages
        /// are stored apart, and an entry stays valid when it has no Error messages, so warnings
        /// alone never block OK.
        /// </summary>
        public override void Validate(string propertyname)
        {
            // Use the validation cache to validate the property and then update the results
            Optional<PropertyValidationState> opt = _validationCache.Lookup(propertyname);
            if (!opt.HasValue)
            {
                base.Validate(propertyname);
                return;
            }

            PropertyValidationState pvs = opt.Value;
            string pn = pvs.PropertyName;

            if (Validator is not IValidator<NccKeyInputSequenceManagerViewModel> v)
            {
                Log.Warn($"Validation skipped for ({pn}) Validator is not registered for ({nameof(NccKeyInputSequenceManagerViewModel)})");
                pvs.Errors = PropertyValidationState.Empty;
                pvs.Warnings = PropertyValidationState.Empty;
                pvs.IsValid = true;
                base.Validate(propertyname);
                return;
            }

            ValidationResult? results = v
                .Validate(this, options => options.IncludeProperties(pn));

            pvs.Errors = results.Errors?.Where(x => x.Severity == Severity.Error).Select(f => f.ErrorMessage) ?? PropertyValidationState.Empty;
            pvs.Warnings = results.Errors?.Where(x => x.Severity == Severity.Warning).Select(f => f.ErrorMessage) ?? PropertyValidationState.Empty;
            pvs.IsValid = results.IsValid || !pvs.Errors.Any();
        }

        #endregion Validation Management

        /// <summary>
        /// Callback given to every sequence model; it replaces the string entry with the same
        /// SelectedValue key, and PerformOk copies these entries back on OK.
        /// </summary>
        private void UpdateStringCache(KeyValueSelectionPair updatedValue)
        {
            stringCollectionSourceCache.AddOrUpdate(updatedValue);
        }

        private readonly CbusObservableGroup _triggerGroup;
        private readonly CbusObservableLevel _actionSelector;
        private readonly IPropertyModelProvider<BaseGroupVM, ValidatableDevice> _triggerGroupModelProvider;
        private readonly IPropertyModelProvider<BaseLevelVM, ValidatableDevice> _actionSelectorModelProvider;

        private readonly ObservableAsPropertyHelper<bool> _actionSelectorIsEnabledHelper;
        private readonly ValidatableDevice parentDevice;
        private readonly IObservable<Network> networkObservable;
        private readonly IObservable<IChangeSet<CbusObservableApplication>> applicationsChangeSet;

        // We avoid concurrent level label name updates by maintaining a update semaphore whilst
        // renaming the action selector and / or level name(s).
        private readonly SemaphoreSlim _updateLevelSemaphore = new(1);

        readonly ReactiveCommand<Unit, Unit> _okCommand;
        bool? _dialogResult = null;

        NccKeyInputSequenceManagerWindowArgs _initialArgs = null;

        /// <summary>
        /// Keyed by Index, so adding a model with an Index already present replaces the earlier
        /// one.
        /// </summary>
        private readonly SourceCache<NccKeyInputSequenceVM, int> _sequencesCache = new(x => x.Index);
        readonly ReadOnlyObservableCollection<NccKeyInputSequenceVM> _sequencesCollection;
        NccKeyInputSequenceVM _selectedSequence = null;
        readonly ObservableAsPropertyHelper<bool?> _selectedSequenceSelectAllHelper;

        readonly ObservableAsPropertyHelper<int> _usedSequenceItemsCountHelper;
        readonly ObservableAsPropertyHelper<string> _usedSequenceItemsCountTextHelper;
        readonly ObservableAsPropertyHelper<double> _usedSequenceItemsCountProgressValueHelper;
        readonly ObservableAsPropertyHelper<int> _usedSequencesCountHelper;
        readonly ObservableAsPropertyHelper<string> _usedSequencesCountTextHelper;
        readonly ObservableAsPropertyHelper<double> _usedSequencesCountProgressValueHelper;


        readonly List<NccKeyInputSequenceItemTypeKeyValueSelectionPair> _validActionTypes;
        readonly ReadOnlyCollection<NccKeyInputSequenceItemTypeKeyValueSelectionPair> _actionTypesCollection;
        IList _selectedActionTypes = null;

        readonly ReactiveCommand<Unit, Unit> _addSelectedSequenceItemCommand;

        readonly ReactiveCommand<Unit, Unit> _removeMultiSelectedSequenceItemCommand;

        readonly ReactiveCommand<(int SrcIndex, int DstIndex), Unit> _moveSequenceItemCommand;

        readonly ReactiveCommand<(int Index, NccKeyInputSequenceItemType Type), Unit> _changeTypeSequenceItemCommand;

        readonly ReactiveCommand<Unit, Unit> _clearSelectedSequenceCommand;

        readonly ReactiveCommand<Unit, Unit> _copySelectedSequenceCommand;

        readonly ReactiveCommand<Unit, Unit> _pasteSelectedSequenceCommand;

        /// <summary>
        /// Holds copied item models, not view models, so a paste builds fresh view models in the
        /// target sequence.
        /// </summary>
        readonly ObservableCollectionExtended<BaseNccKeyInputSequenceItem> _clipboardSequenceItemsCollection;

        SourceCache<KeyValueSelectionPair, int> stringCollectionSourceCache;

        protected bool _validationInitialised;
        protected ObservableAsPropertyHelper<bool>? _isValidHelper;
        protected ObservableAsPropertyHelper<string>? _errorMessageHelper;
        /// <summary>
        /// One validation state per property name; IsValid and ErrorMessage are computed from this
        /// cache.
        /// </summary>
        protected readonly SourceCache<PropertyValidationState, string> _validationCache = new SourceCache<PropertyValidationState, string>(x => x.PropertyName);
    }
}
