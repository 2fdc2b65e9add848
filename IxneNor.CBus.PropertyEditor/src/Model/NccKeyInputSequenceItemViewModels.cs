/*
 * View models for the items of an NCC key input sequence; each wraps a serialisable sequence item
 * for editing and turns it back into one through Serialise. A shared base supplies the index, the
 * check state and the list of item types offered for selection. A label base binds a sorted,
 * shared label cache into a combo box, validates label edits and pushes them through a callback.
 * The delay item clamps its value, and the enable item builds group and level pickers over the
 * network observable and serialises their selected addresses.
 */
using Splat;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using IxneNor.CBus.Core;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;
using IxneNor.CBus.Models.Validation;
using IxneNor.CBus.PropertyEditor.Classes;
using IxneNor.CBus.PropertyEditor.Model.CBus;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using IxneNor.CBus.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;

namespace IxneNor.CBus.PropertyEditor.Model
{
    public abstract class BaseNccKeyInputSequenceItemVM : ValidatableModel
    {
        /// <summary>
        /// Resolved from the Splat locator rather than passed in; the enable item uses its
        /// dispatcher for the ValueIsEnabled property.
        /// </summary>
        protected readonly ISchedulerService schedulerService;

        public ReadOnlyCollection<NccKeyInputSequenceItemTypeKeyValueSelectionPair> _typeOptions;

        protected int _index = 0;
        protected bool _isChecked = false;

        public BaseNccKeyInputSequenceItemVM()
        {
            schedulerService = Splat.Locator.Current.GetService<ISchedulerService>();

            // Each instance builds its own list of the seven item types in this fixed order, each
            // paired with its display text from NccKeyInputWidgetConstants.
            var options = new List<NccKeyInputSequenceItemTypeKeyValueSelectionPair>();
            var types = new NccKeyInputSequenceItemType[] {
                NccKeyInputSequenceItemType.Delay,
                NccKeyInputSequenceItemType.Lighting,
                NccKeyInputSequenceItemType.Trigger,
                NccKeyInputSequenceItemType.Enable,
                NccKeyInputSequenceItemType.Security,
                NccKeyInputSequenceItemType.LightingLabel,
                NccKeyInputSequenceItemType.SceneTriggerLabel
            };
            foreach (var type in types)
            {
                var displayValue = NccKeyInputWidgetConstants.ToDisplayNccKeyInputSequenceItemType(type);
                options.Add(new NccKeyInputSequenceItemTypeKeyValueSelectionPair()
                {
                    SelectedValue = type,
                    DisplayValue = displayValue,
                });
            }

            _typeOptions = new ReadOnlyCollection<NccKeyInputSequenceItemTypeKeyValueSelectionPair>(options);
        }

        public int Index
        {
            get => _index;
            set { this.RaiseAndSetIfChanged(ref _index, value); }
        }

        public bool IsChecked
        {
            get => _isChecked;
            set { this.RaiseAndSetIfChanged(ref _isChecked, value); }
        }

        public ReadOnlyCollection<NccKeyInputSequenceItemTypeKeyValueSelectionPair> TypeOptions
        {
            get => _typeOptions;
        }

        /// <summary>
        /// Builds a fresh sequence item from the current state; the overrides declare their
        /// concrete item type as the return type.
        /// </summary>
        public abstract BaseNccKeyInputSequenceItem Serialise();
        public abstract NccKeyInputSequenceItemType Type { get; }
    }

    public abstract class NccKeyInputSequenceItemEditableLabelVM : BaseNccKeyInputSequenceItemVM, IInlineEditableStringComboBox
    {
        private int selectedLabelIndex = 0;

        private string errorMessage;
        private bool isValid;

        public IObservableCollection<KeyValueSelectionPair> ComboBoxItemSource { get; private set; } = new ObservableCollectionExtended<KeyValueSelectionPair>();

        private Action<KeyValueSelectionPair> UpdateAction;

        public NccKeyInputSequenceItemEditableLabelVM(SourceCache<KeyValueSelectionPair, int> sequenceStringSourceCache, int selectedLabelIndex, Action<KeyValueSelectionPair> updateAction)
        {
            // The shared cache is sorted by SelectedValue and bound into ComboBoxItemSource; after
            // each change SelectedLabelIndex is announced again so bindings re-read it against the
            // new item list.
            sequenceStringSourceCache.Connect().SortBy(x => x.SelectedValue).Bind(ComboBoxItemSource).Subscribe(_ =>
                 {
                     this.RaisePropertyChanged(nameof(SelectedLabelIndex));
                 });

            // Starts valid with an empty error; after this, Error changes only when IsValidValue
            // runs.
            SelectedLabelIndex = selectedLabelIndex;
            IsValid = true;
            Error = string.Empty;

            UpdateAction = updateAction;
        }

        public int SelectedLabelIndex
        {
            get => selectedLabelIndex;
            set => this.RaiseAndSetIfChanged(ref selectedLabelIndex, value);
        }

        public string Error
        {
            get => errorMessage;
            set => this.RaiseAndSetIfChanged(ref errorMessage, value);
        }

        public bool IsValid
        {
            get => isValid;
            set => this.RaiseAndSetIfChanged(ref isValid, value);
        }

        /// <summary>
        /// Checks run in order and stop at the first failure, leaving its message in Error: empty
        /// or null, longer than 15 characters, then characters rejected by BeValidCGateParameter. A
        /// 16-character name fails on length even if its characters are also invalid.
        /// </summary>
        public bool IsValidValue(string inputText)
        {
            if (string.IsNullOrEmpty(inputText))
            {
                Error = Language.PropertyEditor.EmptyLabelNameMessage;
                return false;
            }

            if (inputText.Length > 15)
            {
                Error = Language.PropertyEditor.MaxCharacterCountExceededForLabelName;
                return false;
            }

            if (!ValidationPredicates.BeValidCGateParameter(inputText))
            {
                Error = Language.PropertyEditor.InvalidCharacterInLableNameMessage;
                return false;
            }

            Error = string.Empty;
            return true;
        }

        /// <summary>
        /// The callback fires only for an index inside the current item list, with the new text as
        /// DisplayValue and the index as SelectedValue. The selection moves to the index even when
        /// it is out of range, so -1 sets SelectedLabelIndex to -1 without any update.
        /// </summary>
        public void UpdateItem(int index, string newItem)
        {
            if (index >= 0 && index < ComboBoxItemSource.Count)
            {
                UpdateAction.Invoke(new KeyValueSelectionPair() { DisplayValue = newItem, SelectedValue = index });
            }

            SelectedLabelIndex = index;
        }
    }

    public class NccKeyInputSequenceItemDelayVM : BaseNccKeyInputSequenceItemVM
    {
        public override NccKeyInputSequenceItemType Type { get => NccKeyInputSequenceItemType.Delay; }

        private int _delay = 0;

        public NccKeyInputSequenceItemDelayVM(NccKeyInputSequenceItemDelay sequenceItem)
        {
            // Copied into the field directly, so a stored delay outside 1 to 255 is kept until
            // Delay is set.
            _delay = sequenceItem.Delay;
        }
        
        public override NccKeyInputSequenceItemDelay Serialise()
        {
            return new NccKeyInputSequenceItemDelay()
            {
                Delay = _delay,
            };
        }

        public int Delay 
        {
            get => _delay;
            set 
            {
                // Clamps into 1 to 255: 0 becomes 1, 300 becomes 255 and 42 stays 42.
                value = value < 1 ? 1 : value;
                value = value > 255 ? 255 : value;
                this.RaiseAndSetIfChanged(ref _delay, value); 
            }
        }
    }

    public class NccKeyInputSequenceItemEnableVM : BaseNccKeyInputSequenceItemVM
    {
        public override NccKeyInputSequenceItemType Type { get => NccKeyInputSequenceItemType.Enable; }

        public bool IsReadOnly { get; set; } = false;

        protected readonly INetworkService networkService;
        protected readonly IDialogService dialogService;
        private readonly CbusObservableGroup _enableGroup;
        private readonly CbusObservableLevel _value;

        private readonly IPropertyModelProvider<BaseGroupVM, ValidatableDevice> _enableGroupModelProvider;
        private readonly IPropertyModelProvider<BaseLevelVM, ValidatableDevice> _valueModelProvider;
        private readonly ObservableAsPropertyHelper<bool> _valueIsEnabledHelper;

        private readonly ValidatableDevice _parentDevice;
        private readonly IObservable<IxneNor.CBus.Models.Network> _networkObservable;

        public NccKeyInputSequenceItemEnableVM(NccKeyInputSequenceItemEnable sequenceItem, ValidatableDevice parentDevice, IObservable<IxneNor.CBus.Models.Network> networkObservable)
        {
            networkService = Splat.Locator.Current.GetService<INetworkService>();
            dialogService = Splat.Locator.Current.GetService<IDialogService>();

            _parentDevice = parentDevice;
            _networkObservable = networkObservable;

            // The application is fixed at 203; it is combined with the network to give the latest
            // application that the group picker works from.
            IObservable<int> applicationObservable = Observable.Return<int>(203);

            IObservable<IxneNor.CBus.Models.Application> latestApplicationObservable = CbusObservableHelper.TryLatestApplicationObservable(_networkObservable, applicationObservable, networkService);

            BaseGroupVM.GroupServices groupServices = new BaseGroupVM.GroupServices(schedulerService, networkService, dialogService);
            CbusObservableGroup.GroupConfig groupConfig = new CbusObservableGroup.GroupConfig()
            {
                Sort = CbusObservableGroup.GroupConfig.SortNameAsc,
                AddButtonIsVisible = false,
                EditButtonIsVisible = false
            };
            // Group picker sorted by name, with no add or edit buttons and no group options
            // observable.
            _enableGroup = new CbusObservableGroup(_networkObservable, latestApplicationObservable, groupOptionsObservable: null, config: groupConfig, services: groupServices);

            IObservable<int> groupSelectedGroupAddressOservable = _enableGroup.WhenAnyValue(x => x.SelectedGroupAddress);
            // The level picker follows the group chosen here, because the latest group is derived
            // from the group picker's SelectedGroupAddress.
            IObservable<IxneNor.CBus.Models.Group> latestGroupObservable = CbusObservableHelper.TryLatestGroupObservable(_networkObservable, latestApplicationObservable, groupSelectedGroupAddressOservable, networkService);

            CbusObservableLevel.LevelConfig levelConfig = new CbusObservableLevel.LevelConfig()
            {
                Sort = CbusObservableLevel.LevelConfig.SortNameAsc,
                LoadLevelsIfNotLoadedByOwner = true,

                // We need ObservableLevel to work the way it does to bind, but we don't need any modification UI
                AddButtonIsVisible = false,
                EditButtonIsVisible = false,
            };

            BaseLevelVM.LevelServices levelServices = new BaseLevelVM.LevelServices(schedulerService, networkService, dialogService);
            _value = new CbusObservableLevel(_networkObservable, latestApplicationObservable, latestGroupObservable, levelOptionsObservable: null, config: levelConfig, services: levelServices);

            // Exposed through EnableGroupModelProvider and ValueModelProvider, each pairing a
            // picker with the parent device.
            _enableGroupModelProvider = new StaticPropertyModelProvider<BaseGroupVM, ValidatableDevice>(_enableGroup, _parentDevice);
            _valueModelProvider = new StaticPropertyModelProvider<BaseLevelVM, ValidatableDevice>(_value, _parentDevice);

            // ValueIsEnabled is true for any selected group address except 255 and is raised on
            // the dispatcher scheduler.
            _valueIsEnabledHelper = _enableGroup
                .WhenAnyValue(x => x.SelectedGroupAddress)
                .Select(x => x != 255)
                .ToProperty(this, x => x.ValueIsEnabled, scheduler: schedulerService.Dispatcher);

            // The addresses are applied after the helper subscribes, so the starting group also
            // drives ValueIsEnabled and the latest group that the level picker is built on; the
            // group is set before the level.
            _enableGroup.SelectedGroupAddress = sequenceItem.GroupAddress;
            _value.SelectedLevelAddress = sequenceItem.Level;
        }

        public override NccKeyInputSequenceItemEnable Serialise()
        {
            // Reads back the pickers' current selections, so edits made through the providers are
            // what gets saved.
            return new NccKeyInputSequenceItemEnable()
            {
                GroupAddress = _enableGroup.SelectedGroupAddress,
                Level = _value.SelectedLevelAddress,
            };
        }

        public IPropertyModelProvider<BaseGroupVM, ValidatableDevice> EnableGroupModelProvider
        {
            get => _enableGroupModelProvider;
        }

        public IPropertyModelProvider<BaseLevelVM, ValidatableDevice> ValueModelProvider
        {
            get => _valueModelProvider;
        }

        public bool ValueIsEnabled
        {
            // Falls back to false while the helper is not yet assigned.
            get => _valueIsEnabledHelper?.Value ?? false;
        }
    }
}
