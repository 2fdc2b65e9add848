/*
 * Edits one lighting-sequence key of a key-input device and keeps the sequence chosen in the label
 * view model in step with a trigger-group picker and an action-selector picker. The data source's
 * SequenceCollection feeds Sequences. Sequences is combined with the label's SelectedSequenceIndex
 * to give SelectedSequence, whose group and selector are pushed into the two pickers. User changes
 * in the pickers are written back into that sequence and re-announced on the data source, which
 * starts the chain again. A shared 100 ms window keeps the programmatic push from being written
 * back as an edit. The sequence index, the off-delay flag and the key function are packed into the
 * first two ints of the widget's bucket.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using Splat;
using IxneNor.CBus.Core;
using IxneNor.CBus.PropertyEditor.Classes;
using IxneNor.CBus.PropertyEditor.Editors;
using IxneNor.CBus.PropertyEditor.Model.CBus;

using LanguagePropertyEditor = IxneNor.CBus.Language.PropertyEditor;
using ActiproPropertyEditor = ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor;
using static IxneNor.CBus.PropertyEditor.Classes.CbusObservableHelper;

namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
    public class NccKeyInputWidgetSequence : BaseNccKeyInputWidget, ILevelSliderOptions
    {
        #region Injected
        private readonly Services.INetworkService networkService;
        private readonly Services.IDialogService dialogService;
        private readonly Services.ISchedulerService schedulerService;
        [Browsable(false)]
        public PEPasteHandler PasteHandler { get; private set; }
        #endregion

        #region Fields
        private readonly NccKeyInputSequencesDataSource _sequencesDataSource;
        private readonly ObservableSequenceLabelVM observableSequenceLabelVM;
        private readonly CbusObservableGroup triggerGroup;
        private readonly CbusObservableLevel actionSelector;
        /// <summary>
        /// Holds the latest non-null sequence list from the data source, updated on the dispatcher
        /// scheduler.
        /// </summary>
        private readonly ObservableAsPropertyHelper<List<NccKeyInputSequence>> sequencesHelper;
        /// <summary>
        /// Holds the sequence at the label's selected index, or null when that index is past the
        /// end of the list.
        /// </summary>
        private readonly ObservableAsPropertyHelper<NccKeyInputSequence> selectedSequenceHelper;
        /// <summary>
        /// Stored in bit 2 of bucket[0]; see InitialiseFromBucket and SerialiseToBucket.
        /// </summary>
        private bool useDelaysForOff;
        #endregion

        #region Properties
        public override NccKeyInputWidgetType ClassWidgetType => NccKeyInputWidgetType.Sequence;

        /// <summary>
        /// A sequence key has the one function.
        /// </summary>
        public override System.Collections.ObjectModel.ReadOnlyCollection<NccKeyInputWidgetCustomFunctionType> ValidKeyFunctions => new System.Collections.ObjectModel.ReadOnlyCollection<NccKeyInputWidgetCustomFunctionType>(
            new List<NccKeyInputWidgetCustomFunctionType>() { NccKeyInputWidgetCustomFunctionType.LIGHTING_SEQUENCE });

        [Browsable(true)]
        [Display(Name = nameof(LanguagePropertyEditor.WidgetType_SequenceLabel), Description = nameof(LanguagePropertyEditor.WidgetType_SequenceLabel), ResourceType = typeof(LanguagePropertyEditor), Order = 1)]
        [Editor(typeof(NccKeyInputSequenceLabelEditor), typeof(ActiproPropertyEditor))]
        public ObservableSequenceLabelVM SequenceLabelVM => observableSequenceLabelVM;

        [Browsable(false)]
        public List<NccKeyInputSequence> Sequences => sequencesHelper?.Value ?? new();

        [Browsable(false)]
        public NccKeyInputSequence SelectedSequence => selectedSequenceHelper?.Value;

        [Browsable(true)]
        [Display(Name = nameof(LanguagePropertyEditor.KeyInputUnit_TriggerGroup), Description = nameof(LanguagePropertyEditor.KeyInputUnit_TriggerGroup), ResourceType = typeof(LanguagePropertyEditor), Order = 4)]
        [Editor(typeof(ObservableGroupCustomPropertyEditor), typeof(ActiproPropertyEditor))]
        public CbusObservableGroup TriggerGroup => triggerGroup;

        [Browsable(true)]
        [Display(Name = nameof(LanguagePropertyEditor.KeyInputUnit_ActionSelector), Description = nameof(LanguagePropertyEditor.KeyInputUnit_ActionSelector), ResourceType = typeof(LanguagePropertyEditor), Order = 5)]
        [Editor(typeof(ObservableLevelCustomPropertyEditor), typeof(ActiproPropertyEditor))]
        public CbusObservableLevel ActionSelector => actionSelector;

        [Browsable(true)]
        [Display(Name = nameof(LanguagePropertyEditor.WidgetType_UseDelayForOff), Description = nameof(LanguagePropertyEditor.WidgetType_UseDelayForOff), ResourceType = typeof(LanguagePropertyEditor), Order = 6)]
        public bool UseDelaysForOff
        {
            get => useDelaysForOff;
            set => this.SetPropertyIfChanged(ref useDelaysForOff, value, nameof(UseDelaysForOff));
        }
        #endregion

        #region Constructors
        public NccKeyInputWidgetSequence(int widgetIndex, ValidatableDevice parentDevice, NccKeyInputSequencesDataSource sequencesDataSource,
            IObservable<Models.Network> networkObservable, IObservable<IChangeSet<CbusObservableApplication>> applicationsChangeSet)
            : base(widgetIndex, parentDevice)
        {
            // True matches the default bucket, where bucket[0] = 4 sets only bit 2.
            this.useDelaysForOff = true;

            // injected services
            this.networkService = Locator.Current.GetService<Services.INetworkService>();
            this.dialogService = Locator.Current.GetService<Services.IDialogService>();
            this.schedulerService = Locator.Current.GetService<Services.ISchedulerService>();
            this.PasteHandler = new PEPasteHandler(this.networkService, this.dialogService, this.schedulerService);

            this._sequencesDataSource = sequencesDataSource;
            // The label view model owns SelectedSequenceIndex, which drives SelectedSequence
            // below.
            this.observableSequenceLabelVM = new ObservableSequenceLabelVM(parentDevice, _sequencesDataSource, networkObservable, applicationsChangeSet);
            this.observableSequenceLabelVM.BindIsModifiedTo(this);

            // notifyOnInitialValue emits the current collection at once. A null collection or a
            // null Sequences value is dropped, so Sequences keeps its previous list.
            this.sequencesHelper = _sequencesDataSource
                .WhenPropertyChanged(x => x.SequenceCollection, notifyOnInitialValue: true)
                .Select(x => (x.Value?.Sequences))
                .Where(x => x != null)
                .ObserveOn(schedulerService.Dispatcher)
                .Do((_) => this.RaisePropertyChanged(nameof(Sequences)))
                .ToProperty(this, nameof(Sequences), scheduler: schedulerService.Dispatcher);

            // CombineLatest emits only after both sources have fired once. A null index is read as
            // 0. ElementAtOrDefault yields null past the end, so index 3 with two sequences gives
            // no selection.
            this.selectedSequenceHelper =
                this
                .WhenAnyPropertyChanged(nameof(Sequences))
                .CombineLatest(observableSequenceLabelVM.WhenAnyPropertyChanged(nameof(ObservableSequenceLabelVM.SelectedSequenceIndex)),
                    (a, b) => a.Sequences.ElementAtOrDefault(b.SelectedSequenceIndex.GetValueOrDefault()))
                .ObserveOn(schedulerService.Dispatcher)
                .Do((_) => this.RaisePropertyChanged(nameof(SelectedSequence)))
                .ToProperty(this, nameof(SelectedSequence), scheduler: schedulerService.Dispatcher);

            // The application is fixed to the TRIGGER application number, so the group picker
            // lists groups of that application only.
            IObservable<int> netObs = Observable.Return((int)KnownApplication.TRIGGER);
            IObservable<Models.Application> appObs = CbusObservableHelper.TryLatestApplicationObservable(networkObservable, netObs, networkService);

            this.triggerGroup = new CbusObservableGroup(networkObservable, appObs, 
                config: new CbusObservableGroup.GroupConfig
                {
                    Sort = CbusObservableGroup.GroupConfig.SortNameAsc
                },
                services: new CbusObservableGroup.GroupServices(schedulerService, networkService, dialogService));
            triggerGroup.BindIsModifiedTo(this);

            // This is the group address chosen in the picker. It selects which group's levels the
            // action selector loads.
            IObservable<int> groupChange = this.WhenAnyValue(x => x.TriggerGroup.SelectedGroupAddress);
            IObservable<Models.Group> grpObs = CbusObservableHelper.TryLatestGroupObservable(networkObservable, appObs, groupChange, networkService);

            // Lists the action selectors already used by other sequences on the same trigger
            // group, so the picker cannot give two sequences the same pair. Example: sequences
            // (group 5, selector 1), (5, 2) and (6, 3), with the first selected, exclude only 2.
            // When the selected group is 255, nothing is excluded.
            IObservable<System.Collections.Generic.IEnumerable<int>> excludedLevelsObservable = 
                this.WhenAnyPropertyChanged(nameof(SelectedSequence))
                .Select(x => x.SelectedSequence)
                .WhereNotNull()
                .Select(selected => Sequences
                    .Where(x => selected.TriggerGroupAddress != 255) // Do not block lighting out while no group is set
                    .Where(x => x.TriggerGroupAddress == selected.TriggerGroupAddress)
                    .Where(x => x.TriggerActionSelector != 256) // Do not block lighting out while no level is set
                    .Where(x => x.TriggerActionSelector != selected.TriggerActionSelector)
                    .Select(x => x.TriggerActionSelector)
                    .Distinct()
                ).DistinctUntilChanged();

            // Levels are limited to addresses 0–255 plus 256. The second DynamicData filter is
            // re-applied each time the excluded set emits.
            this.actionSelector = new CbusObservableLevel(networkObservable, appObs, grpObs,
                config: new CbusObservableLevel.LevelConfig
                {
                    LoadLevelsIfNotLoadedByOwner = true,
                    Sort = CbusObservableLevel.LevelConfig.SortNameAsc,
                    Filter = o => o
                        .Filter(l => l.Address == 256 || 
                               (0 <= l.Address && l.Address <= 255))
                        .Filter(excludedLevelsObservable.Select(
                            (excludedLevels) => new Func<Models.Level, bool>(
                                (l) => !excludedLevels.Any((x) => x == l.Address))
                            ),
                            suppressEmptyChangeSets: true
                            )
                    }, 
                services: new CbusObservableLevel.LevelServices(schedulerService, networkService, dialogService));

            // GetPropertyEnabled for ActionSelector depends on the group address, so a change
            // notification is raised whenever that address changes.
            this.WhenAnyValue(x => x.TriggerGroup.SelectedGroupAddress)
                .DistinctUntilChanged()
                .Subscribe(_ => this.RaisePropertyChanged(nameof(ActionSelector)));

            // Shared by the four subscriptions below: programmatic pushes move it forward, and
            // user-edit handlers ignore changes before it.
            DateTimeOffset ignoreUntilOffsetExpiry = DateTime.Now;

            // Selecting another sequence, or changing its group, pushes the group into the picker.
            // The Do first opens a 100 ms window so the echo from the picker is not treated as a
            // user edit.
            this.WhenAnyValue(x => x.SelectedSequence.TriggerGroupAddress)
                .Do(_ => ignoreUntilOffsetExpiry = DateTimeOffset.Now.AddMilliseconds(100))
                .BindTo(triggerGroup, x => x.SelectedGroupAddress);

            // Does the same for the action selector, pushing the sequence's selector into the
            // level picker under the same window.
            this.WhenAnyValue(x => x.SelectedSequence.TriggerActionSelector)
                .Do(_ => ignoreUntilOffsetExpiry = DateTimeOffset.Now.AddMilliseconds(100))
                .BindTo(actionSelector, x => x.SelectedLevelAddress);

            // Changes triggered by user interation in TriggerGroup combo box
            this.WhenAnyValue(x => x.TriggerGroup.SelectedGroupAddress)
                .DistinctUntilChanged()
                .Skip(1)
                .Where(_ => DateTime.Now > ignoreUntilOffsetExpiry)
                .Subscribe(x =>
                {
                    // With no sequence selected, the picker change is not stored anywhere.
                    var sq = SelectedSequence;
                    if (sq != null)
                    {
                        sq.TriggerGroupAddress = x;
                        // Raising SequenceCollection makes Sequences re-emit, which recomputes
                        // SelectedSequence and the excluded levels.
                        _sequencesDataSource.RaisePropertyChanged(nameof(NccKeyInputSequencesDataSource.SequenceCollection));
                    }
                });

            // Changes triggered by user interation in ActionSelector combo box
            this.WhenAnyValue(x => x.ActionSelector.SelectedLevelAddress)
                .DistinctUntilChanged()
                .Skip(1)
                .Where(_ => DateTime.Now > ignoreUntilOffsetExpiry)
                .Subscribe(x =>
                {
                    var sq = SelectedSequence;
                    if (sq != null)
                    {
                        sq.TriggerActionSelector = x;
                        // Writing the selector back and re-raising the collection updates the
                        // excluded levels of the sibling sequences on the same group.
                        _sequencesDataSource.RaisePropertyChanged(nameof(NccKeyInputSequencesDataSource.SequenceCollection));
                    }
                });

            // NetworkAddress and ProjectName properties are not in the PopulateBucketWithDefault path,
            // as it would too cumbersome to try work out via SequenceCollection lengths
            parentDevice.WhenAnyValue(x => x.NetworkAddress).BindTo(this, x => x.NetworkAddress);
            parentDevice.WhenAnyValue(x => x.CurrentProjectName).BindTo(this, x => x.CurrentProjectName);
        }
        #endregion

        #region Method overrides

        protected override void PopulateBucketWithDefault()
        {
            // bucket[0] = 4 means sequence index 0 with off-delays on. bucket[1] is read as the
            // key function. The remaining entries are 255.
            this.InitialWidgetPropertyStructBucket = new int[] { 4, 23, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255};
        }

        public override void InitialiseFromBucket(int[] bucket)
        {
            base.InitialiseFromBucket(bucket);

            // Bits 0–1 hold the sequence index (0–3) and bit 2 holds the off-delay flag. For
            // example, bucket[0] = 6 gives index 2 with delays on.
            SequenceLabelVM.SelectedSequenceIndex = bucket[0] & 0b00000011;
            int useDelaysForOffInt = (bucket[0] & 0b00000100) >> 2;
            this.UseDelaysForOff = useDelaysForOffInt == 1;

            // A value that parses but is not valid for a sequence key also falls back to
            // LIGHTING_SEQUENCE. Only a parse failure is logged.
            if (NccKeyInputWidgetCustomFunctionTypeHelper.TryParseFromInt(bucket[1],
                    out NccKeyInputWidgetCustomFunctionType keyFunctionInt))
            {
                KeyFunction = ValidKeyFunctions.Contains(keyFunctionInt) ? keyFunctionInt : NccKeyInputWidgetCustomFunctionType.LIGHTING_SEQUENCE;
            }
            else
            {
                KeyFunction = NccKeyInputWidgetCustomFunctionType.LIGHTING_SEQUENCE;
                Log.Warn($"{nameof(InitialiseFromBucket)} failed init bucket {nameof(KeyFunction)} parse {bucket[1]}");
            }

            this.RaisePropertyChanged(nameof(KeyFunction));
        }
        
        public override void InitializeFromWidget(BaseNccKeyInputWidget oldWidget)
        {
            // Resets from the stored initial bucket first, then lets the base copy its state from
            // the old widget. The old key function is kept only if a sequence key allows it. The
            // array from SerialiseToBucket is discarded here.
            InitialiseFromBucket(InitialWidgetPropertyStructBucket);
            base.InitializeFromWidget(oldWidget);
            KeyFunction = ValidKeyFunctions.Contains(oldWidget.KeyFunction) ? oldWidget.KeyFunction : NccKeyInputWidgetCustomFunctionType.LIGHTING_SEQUENCE;
            this.RaisePropertyChanged(nameof(KeyFunction));
            SerialiseToBucket();
        }

        // serialize from the widget back into a bucket
        public override int[] SerialiseToBucket()
        {
            // The base fills the array. Only entries 0 and 1 are overwritten here.
            int[] returnArray = base.SerialiseToBucket();

            int sequenceIndex = (SequenceLabelVM.SelectedSequenceIndex ?? 0);
            int delaysForOff = (UseDelaysForOff ? 1 : 0);
            // The index is masked to two bits, so 5 is stored as 1. Index 2 with delays on gives 2
            // | 4 = 6. A null index is stored as 0.
            returnArray[0] = ((sequenceIndex & 0b00000011) | ((delaysForOff << 2)));

            returnArray[1] = (int)KeyFunction;

            return returnArray;
        }

        public override bool GetPropertyEnabled(string propertyname)
        {
            switch (propertyname)
            {
                case nameof(ActionSelector):
                    // The action selector is disabled when there is no group picker or when the
                    // group address is 255.
                    return (TriggerGroup != null) ? TriggerGroup.SelectedGroupAddress != 255 : false;
            }

            return base.GetPropertyEnabled(propertyname);
        }

        public override bool GetPropertyVisibility(string propertyname)
        {
            switch (propertyname)
            {
                // RestoreLevel is always hidden for sequence keys. Every other property defers to
                // the base class.
                case nameof(RestoreLevel):
                    return false;
            }

            return base.GetPropertyVisibility(propertyname);
        }
        public override bool GetPropertyHasStandardValues(string propertyname)
        {
            switch (propertyname)
            {
                // Has no cases of its own, so every property gets the base class answer.
                default:
                    return base.GetPropertyHasStandardValues(propertyname);
            }
        }

        public override IEnumerable<object> GetStandardValuesForProperty(string propertyname)
        {
            switch (propertyname)
            {
                // Has no cases of its own either, so every property gets the base class standard
                // values.
                default:
                    return base.GetStandardValuesForProperty(propertyname);
            }
        }
        #endregion
    }
}
