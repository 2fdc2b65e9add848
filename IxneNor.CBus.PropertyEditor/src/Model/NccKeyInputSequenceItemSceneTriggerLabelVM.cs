/*
 * Edits one scene-trigger label step of a key input sequence: a group address, a level, a variant
 * and a language, plus the label index handled by the base class. The constructor derives an
 * observable for the trigger application from the network and builds a group picker on it. It then
 * builds a level picker fed by that same application and by a stream that follows the group
 * picker's selection. Saved values are loaded into both pickers and the fields, views bind through
 * the two model providers and the option lists, and Serialise reads everything back into a new
 * step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ReactiveUI;
using DynamicData;
using Splat;
using IxneNor.CBus.Models;
using IxneNor.CBus.Core;
using IxneNor.CBus.Services;
using System.Reactive.Disposables;
using static IxneNor.CBus.Language.PropertyEditor;
using IxneNor.CBus.PropertyEditor.Classes;
using System.Reactive.Linq;
using System.Reactive;
using NLog;
using IxneNor.CBus.Core.Classes;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using IxneNor.CBus.PropertyEditor.Model.CBus;
using System.Reactive.Subjects;
using FluentValidation.Validators;

namespace IxneNor.CBus.PropertyEditor.Model
{
    public class NccKeyInputSequenceItemSceneTriggerLabelVM : NccKeyInputSequenceItemEditableLabelVM
    {
        public override NccKeyInputSequenceItemType Type => NccKeyInputSequenceItemType.SceneTriggerLabel;

        /// <summary>
        /// Field initializers, resolved before the constructor body, which passes both services to
        /// the group and level pickers.
        /// </summary>
        protected readonly INetworkService networkService = Locator.Current.GetService<INetworkService>();
        protected readonly IDialogService dialogService = Locator.Current.GetService<IDialogService>();

        /// <summary>
        /// _group supplies the group address and _level the level address that Serialise writes;
        /// each is wrapped in its own model provider for binding.
        /// </summary>
        private readonly CbusObservableGroup _group;
        private readonly CbusObservableLevel _level;

        private readonly IPropertyModelProvider<BaseGroupVM, ValidatableDevice> _groupModelProvider;
        private readonly IPropertyModelProvider<BaseLevelVM, ValidatableDevice> _levelModelProvider;
        private readonly ValidatableDevice _parentDevice;

        private readonly IObservable<Network> _networkObservable;

        private int _variant = 0;

        private readonly List<KeyValueSelectionPair> _variantOptions = new List<KeyValueSelectionPair>();
        private int _language = 0;

        private readonly List<KeyValueSelectionPair> _languageOptions = new List<KeyValueSelectionPair>();

        public bool IsReadOnly { get; set; } = false;

        public NccKeyInputSequenceItemSceneTriggerLabelVM(
            NccKeyInputSequenceItemSceneTriggerLabel sequenceItem,
            ValidatableDevice parentDevice,
            IObservable<Network> networkObservable,            
            SourceCache<KeyValueSelectionPair, int> sequenceStringSourceCache,
            Action<KeyValueSelectionPair> updateAction
        ) : base(sequenceStringSourceCache, sequenceItem.LabelIndex, updateAction)
        {
            _parentDevice = parentDevice;

            _networkObservable = networkObservable;

            CbusObservableGroup.GroupConfig groupConfig = new()
            {
                AddButtonIsVisible = false,
                EditButtonIsVisible = false
            };

            // Asks the helper for the network's application with the fixed TRIGGER application
            // number; the group picker and the level picker both receive this same observable.
            var groupApp = CbusObservableHelper.TryLatestApplicationObservable(networkObservable, Observable.Return((int)KnownApplication.TRIGGER), networkService);

            _group = new CbusObservableGroup(_networkObservable, groupApp, null, groupConfig, new BaseGroupVM.GroupServices(schedulerService, networkService, dialogService));

            _groupModelProvider = new StaticPropertyModelProvider<BaseGroupVM, ValidatableDevice>(
                _group, _parentDevice
           );

            CbusObservableLevel.LevelConfig levelConfig = new()
            {
                EditButtonIsVisible = false,
                AddButtonIsVisible = false
            };

            // Each value of the selected group address, starting with the current one when
            // subscribed, is mapped to the first entry in the group picker's GroupItemsSource with
            // that address, or to null when none matches; this stream is passed to the level
            // picker.
            var app = _group.WhenAnyValue(x => x.SelectedGroupAddress).Select(x => _group.GroupItemsSource.FirstOrDefault(gr => gr.Address == x));

            _level = new CbusObservableLevel(_networkObservable, groupApp, app, null, levelConfig, new BaseLevelVM.LevelServices(schedulerService, networkService, dialogService));

            _levelModelProvider = new StaticPropertyModelProvider<BaseLevelVM, ValidatableDevice>(
                _level, _parentDevice
            );

            // Stored values run 0 to 3 while the displayed text runs 1 to 4, so a saved Variant of
            // 3 appears as "4".
            _variantOptions.Add(new KeyValueSelectionPair() { SelectedValue = 0, DisplayValue = "1" });
            _variantOptions.Add(new KeyValueSelectionPair() { SelectedValue = 1, DisplayValue = "2" });
            _variantOptions.Add(new KeyValueSelectionPair() { SelectedValue = 2, DisplayValue = "3" });
            _variantOptions.Add(new KeyValueSelectionPair() { SelectedValue = 3, DisplayValue = "4" });

            // Only one language option, value 0, with literal display text; a loaded Language of
            // any other value is kept and serialised as is.
            _languageOptions.Add(new KeyValueSelectionPair() { SelectedValue = 0, DisplayValue = "English" });

            // The group address is restored before the level address. Variant and language go
            // straight to their backing fields, so their setters and notifications are skipped.
            _group.SelectedGroupAddress = sequenceItem.GroupAddress;
            _level.SelectedLevelAddress = sequenceItem.Level;
            _variant = sequenceItem.Variant;
            _language = sequenceItem.Language;
            
        }

        /// <summary>
        /// Builds a new step from current state on every call, with the label index from the base
        /// class and the level taken from the level picker's selected level address.
        /// </summary>
        public override NccKeyInputSequenceItemSceneTriggerLabel Serialise()
        {
            return new NccKeyInputSequenceItemSceneTriggerLabel()
            {
                LabelIndex = SelectedLabelIndex,
                GroupAddress = _group.SelectedGroupAddress,
                Level = _level.SelectedLevelAddress,
                Variant = _variant,
                Language = _language,
            };
        }

        #region Bindable Properties

        public IPropertyModelProvider<BaseGroupVM, ValidatableDevice> GroupModelProvider => _groupModelProvider;
        public IPropertyModelProvider<BaseLevelVM, ValidatableDevice> LevelModelProvider => _levelModelProvider;

        public int Variant
        {
            get => _variant;
            set => this.RaiseAndSetIfChanged(ref _variant, value);
        }

        public List<KeyValueSelectionPair> VariantOptions => _variantOptions;

        public int Language
        {
            get => _language;
            set
            {
                if (value == _language) return;
                this.RaiseAndSetIfChanged(ref _language, value);
            }
        }

        public List<KeyValueSelectionPair> LanguageOptions => _languageOptions;

        #endregion Bindable Properties
    }
}
