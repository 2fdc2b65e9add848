/*
 * Edits one lighting step of a key input sequence, made up of an application index and group
 * address, a ramp rate and a level. The constructor builds an application-group picker with its
 * add and edit buttons hidden, fills the ramp-rate and level option lists, and then loads the
 * saved values. Views bind to the picker provider and to the RampRate, Level and LevelPercentage
 * properties. Serialise packs the picker's selection and the two fields into a new step object.
 * Unlike the label steps, it carries no label index.
 */
using System;
using System.Collections.Generic;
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
    public class NccKeyInputSequenceItemLightingVM : BaseNccKeyInputSequenceItemVM
    {
        public override NccKeyInputSequenceItemType Type => NccKeyInputSequenceItemType.Lighting;

        /// <summary>
        /// Field initializers run before the constructor body, so both services are already
        /// resolved when the body hands them to the application-group picker.
        /// </summary>
        protected readonly INetworkService networkService = Locator.Current.GetService<INetworkService>();
        protected readonly IDialogService dialogService = Locator.Current.GetService<IDialogService>();

        /// <summary>
        /// Source of the application index and group address that Serialise writes out.
        /// </summary>
        private readonly CbusObservableApplicationGroup _lightingAppGroup;
        private readonly IPropertyModelProvider<BaseAppGroupVM, ValidatableDevice> _lightingAppIndexGroupModelProvider;
        private readonly ValidatableDevice _parentDevice;

        private readonly IObservable<Network> _networkObservable;
        private readonly IObservable<IChangeSet<CbusObservableApplication>> _applicationsChangeSet;

        /// <summary>
        /// This is an index into the ramp-rate option list, 0 to 15, not a duration; 0 is shown as
        /// "Instant".
        /// </summary>
        private int _rampRate = 0;
        private readonly List<KeyValueSelectionPair> _rampRateOptions = new List<KeyValueSelectionPair>();
        private int _level = 0;
        /// <summary>
        /// The constructor replaces this with the helper's list, so the empty list created here is
        /// discarded.
        /// </summary>
        private readonly List<KeyValueSelectionPair> _levelPercentageOptions = new List<KeyValueSelectionPair>();

        public bool IsReadOnly { get; set; } = false;

        public NccKeyInputSequenceItemLightingVM(
            NccKeyInputSequenceItemLighting sequenceItem,
            ValidatableDevice parentDevice,
            IObservable<Network> networkObservable,
            IObservable<IChangeSet<CbusObservableApplication>> applicationsChangeSet
        )
        {
            _parentDevice = parentDevice;

            _networkObservable = networkObservable;
            _applicationsChangeSet = applicationsChangeSet;

            CbusObservableApplicationGroup.ApplicationGroupConfig appConfig = new()
            {
                AddButtonIsVisible = false,
                EditButtonIsVisible = false
            };

            _lightingAppGroup = new CbusObservableApplicationGroup(_networkObservable, _applicationsChangeSet, schedulerService, networkService, dialogService, appConfig);

            _lightingAppIndexGroupModelProvider = new StaticPropertyModelProvider<BaseAppGroupVM, ValidatableDevice>(
                 _lightingAppGroup, _parentDevice
            );

            // Sixteen fixed entries, each storing its index and displaying literal text: a
            // RampRate of 4 shows as "20 seconds" and 15 as "17 minutes".
            _rampRateOptions.Add(new KeyValueSelectionPair() { SelectedValue = 0, DisplayValue = "Instant" });
            _rampRateOptions.Add(new KeyValueSelectionPair() { SelectedValue = 1, DisplayValue = "4 seconds" });
            _rampRateOptions.Add(new KeyValueSelectionPair() { SelectedValue = 2, DisplayValue = "8 seconds" });
            _rampRateOptions.Add(new KeyValueSelectionPair() { SelectedValue = 3, DisplayValue = "12 seconds" });
            _rampRateOptions.Add(new KeyValueSelectionPair() { SelectedValue = 4, DisplayValue = "20 seconds" });
            _rampRateOptions.Add(new KeyValueSelectionPair() { SelectedValue = 5, DisplayValue = "30 seconds" });
            _rampRateOptions.Add(new KeyValueSelectionPair() { SelectedValue = 6, DisplayValue = "40 seconds" });
            _rampRateOptions.Add(new KeyValueSelectionPair() { SelectedValue = 7, DisplayValue = "60 seconds" });
            _rampRateOptions.Add(new KeyValueSelectionPair() { SelectedValue = 8, DisplayValue = "90 seconds" });
            _rampRateOptions.Add(new KeyValueSelectionPair() { SelectedValue = 9, DisplayValue = "2 minutes" });
            _rampRateOptions.Add(new KeyValueSelectionPair() { SelectedValue = 10, DisplayValue = "3 minutes" });
            _rampRateOptions.Add(new KeyValueSelectionPair() { SelectedValue = 11, DisplayValue = "5 minutes" });
            _rampRateOptions.Add(new KeyValueSelectionPair() { SelectedValue = 12, DisplayValue = "7 minutes" });
            _rampRateOptions.Add(new KeyValueSelectionPair() { SelectedValue = 13, DisplayValue = "10 minutes" });
            _rampRateOptions.Add(new KeyValueSelectionPair() { SelectedValue = 14, DisplayValue = "15 minutes" });
            _rampRateOptions.Add(new KeyValueSelectionPair() { SelectedValue = 15, DisplayValue = "17 minutes" });

            // The level option values and labels come from a shared helper and are not defined in
            // this class.
            _levelPercentageOptions = ComboBoxItemsHelper.MakeAlternateDefaultPercentageOptions();

            // Saved values are applied after the picker exists. Ramp rate and level go straight to
            // their backing fields, so no PropertyChanged events fire during construction,
            // including the LevelPercentage event the Level setter would raise.
            _lightingAppGroup.ApplicationIndex = sequenceItem.ApplicationIndex;
            _lightingAppGroup.SelectedGroupAddress = sequenceItem.GroupAddress;
            _rampRate = sequenceItem.RampRate;
            _level = sequenceItem.Level;
        }

        /// <summary>
        /// Creates a new step from current state on each call; the level written is the stored
        /// _level, not the LevelPercentage value.
        /// </summary>
        public override NccKeyInputSequenceItemLighting Serialise()
        {
            return new NccKeyInputSequenceItemLighting()
            {
                ApplicationIndex = _lightingAppGroup.ApplicationIndex,
                GroupAddress = _lightingAppGroup.SelectedGroupAddress,
                RampRate = _rampRate,
                Level = _level
            };
        }

        #region Bindable Properties

        public IPropertyModelProvider<BaseAppGroupVM, ValidatableDevice> LightingAppIndexGroupModelProvider => _lightingAppIndexGroupModelProvider;

        public int RampRate
        {
            get => _rampRate;
            set => this.RaiseAndSetIfChanged(ref _rampRate, value);
        }

        public List<KeyValueSelectionPair> RampRateOptions => _rampRateOptions;

        public int Level
        {
            get => _level;
            set
            {
                // Returns early on an unchanged value so the extra LevelPercentage notification
                // below is not raised for nothing.
                if (value == _level) return;
                this.RaiseAndSetIfChanged(ref _level, value);
                // LevelPercentage is computed from _level, so views bound to it refresh only
                // because of this notification after Level changes.
                this.RaisePropertyChanged(nameof(LevelPercentage));
            }
        }

        public int LevelPercentage
        {
            // Computed on every read by passing the stored level and false to
            // DaliLevelHelper.CbusLevelToNormalisedCbusLevel; nothing is cached.
            get => DaliLevelHelper.CbusLevelToNormalisedCbusLevel(_level, false);
            // Routes through the Level setter, so a write here stores the value as Level and
            // raises notifications for both Level and LevelPercentage.
            set => Level = value;
        }

        public List<KeyValueSelectionPair> LevelPercentageOptions => _levelPercentageOptions;

        #endregion Bindable Properties
    }
}
