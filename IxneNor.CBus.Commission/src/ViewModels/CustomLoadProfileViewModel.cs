/*
 * Provides the editing logic for a custom dimmer load profile. It reads load types from a JSON
 * reference file and filters them by the selected mains frequency. It then exposes brightness,
 * soft-turn and kick-start values, each with allowed ranges that are either fixed or recomputed
 * from the other values. The constructor loads the file, sets default ranges, creates the
 * per-property validation states and then subscribes to changes. ReactiveUI's WhenAnyValue emits
 * the current value on subscription, so every handler runs once at once, and the frequency handler
 * selects a default load type whose defaults then reset the profile. Later edits validate the
 * changed value, recompute the ranges that depend on it and revalidate what those ranges bound.
 */
using IxneNor.CBus.Commission.Classes;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using Splat;
using IxneNor.CBus.Services;
using System.Windows.Ink;
using System.Security.Cryptography;
using static System.IO.Path;
using System.IO;
using static IxneNor.CBus.Core.CommonData;
using System.Windows;
using IxneNor.CBus.CGate;
using FluentValidation;

namespace IxneNor.CBus.Commission.ViewModels
{
    /// <summary>
    /// Overrides Validate and GetIsModified from ValidatableViewModel. Its validator, calculator,
    /// ranges and snapshots are per-instance fields.
    /// </summary>
    public class CustomLoadProfileViewModel : ValidatableViewModel
    {
        #region Private Fields.
        /// <summary>
        /// Supplies the dispatcher given to every PropertyValidationState, so it must be set before
        /// any validation state is created.
        /// </summary>
        private ISchedulerService schedulerService;
        /// <summary>
        /// When true, the kick-start turn-on and recovery bounds are derived from the kick-start
        /// brightness. When false they return to fixed bounds.
        /// </summary>
        private bool kickStartDurationEnabled;
        private string loadBrand;
        private string loadModel;
        private int loadQuantity;
        private string profileNotes;
        /// <summary>
        /// Source of the defaults written by ResetLampProfileToDefaultValue, which reads both this
        /// field and the property.
        /// </summary>
        private LoadTypeInfo selectedLoadType;
        private string selectedDimmingMode;
        /// <summary>
        /// Kept at 50 or 60 by the FiftyHzFrequency handler. The range and step formulas multiply
        /// by it in their divisors, and the constructor sets it before any of them runs.
        /// </summary>
        private int mainsFrequency;
        private bool fiftyHzFrequency;
        private bool isEnabled;
        /// <summary>
        /// Values of 4 or more enable editing through IsEnabled.
        /// </summary>
        private int lampProfileSelection;
        private int minBrightnessValue;
        private int maxBrightnessValue;
        private decimal softTurnOnValue;
        private decimal softTurnOffValue;
        private decimal kickstartDurationValue;
        private int kickstartBrightnessValue;
        private decimal kickstartTurnOnValue;
        private decimal kickstartRecoveryValue;
        /// <summary>
        /// Every load type read from the reference file, for both frequencies.
        /// </summary>
        private IEnumerable<LoadTypeInfo> loadTypes;
        /// <summary>
        /// The subset of loadTypes whose MainsFrequency matches the current selection. The
        /// frequency handler rebuilds it, and LoadTypes exposes it.
        /// </summary>
        private IEnumerable<LoadTypeInfo> frequencyBasedFilteredloadTypes;
        /// <summary>
        /// Current allowed bounds for each value. They start at the fixed values from
        /// InitializePropertyRange, and the Update*DynamicRange methods narrow them as the
        /// brightness values change.
        /// </summary>
        private int minBrightnessMinRange;
        private int minBrightnessMaxRange;
        private int maxBrightnessMinRange;
        private int maxBrightnessMaxRange;
        private decimal softTurnMinRange;
        private decimal softTurnMaxRange;
        private decimal kickstartDurationMinRange;
        private decimal kickstartDurationMaxRange;
        private decimal kickstartRecoveryMaxRange;
        private decimal kickstartRecoveryMinRange;
        private decimal kickstartTurnOnMinRange;
        private decimal kickstartTurnOnMaxRange;
        private int kickstartBrightnessMinRange;
        private int kickstartBrightnessMaxRange;

        /// <summary>
        /// One state per property name. The public *Validator properties hold the same instances,
        /// so Validate updates what the view binds to without reassigning those properties.
        /// </summary>
        private readonly Dictionary<string, PropertyValidationState> validationstates =
            new();
        /// <summary>
        /// Validate runs these rules for one property at a time.
        /// </summary>
        private readonly CustomLoadProfileValidator validator = new();
        /// <summary>
        /// Converts between timing values and step attributes for the GetRecalculated methods.
        /// </summary>
        private readonly LoadProfileDataCalculator dataCalculator = new();
        /// <summary>
        /// Joins a lower and an upper bound into range text, e.g. 500 and 4000 give "500 - 4000".
        /// </summary>
        private readonly string seperator = " - ";
        /// <summary>
        /// The brand, model, quantity and notes setters fill these with the first non-empty or
        /// non-zero value they receive. They are never reset afterwards.
        /// </summary>
        private string initialLampBrand = string.Empty;
        private string initialLampModel = string.Empty;
        private int initialLoadQuantity = default;
        private string initialProfileNotes = string.Empty;
        /// <summary>
        /// Snapshot of the eight profile values. UpdateInitalValues writes it and GetIsModified
        /// compares against it. Three of the kick-start values return to it when kick-start is
        /// switched off.
        /// </summary>
        private int initialMinBrightnessValue = default;
        private int initialMaxBrightnessValue = default;
        private decimal initialSoftTurnOnValue = default;
        private decimal initialSoftTurnOffValue = default;
        private decimal initialKickstartDurationValue = default;
        private int initialKickstartBrightnessValue = default;
        private decimal initialKickstartTurnOnValue = default;
        private decimal initialKickstartRecoveryValue = default;
        #endregion

        #region Public Properties.
        #region Read Write Properties.

        public CustomLoadProfileViewModel(int channelDimmingMode, ISchedulerService schedulersvc = null)
        {
            // An injected scheduler service takes precedence. Otherwise the Splat locator supplies
            // one, and it must not be null, because every validation state is built with its
            // Dispatcher.
            schedulerService = schedulersvc ?? Locator.Current.GetService<ISchedulerService>();
            // Reading the file also sets SelectedDimmingMode and FiftyHzFrequency in its finally
            // block. No WhenAnyValue subscriptions exist yet, so those setters only store the
            // values.
            loadTypes = LoadReferenceFileWithLoadTypeInfo(channelDimmingMode);
            // FiftyHzFrequency is already true at this point, so the initial list holds only 50 Hz
            // types.
            frequencyBasedFilteredloadTypes = loadTypes.Where(load => load.MainsFrequency.Equals(FiftyHzFrequency ? 50 : 60)).ToList()
                ?? new List<LoadTypeInfo>();
            // Fixes 50 Hz as the starting frequency. MainsFrequency is set to match by hand,
            // because the handler that keeps the two in step is only created in OnPropertyChanged.
            FiftyHzFrequency = true;
            MainsFrequency = 50;
            // Must come before OnPropertyChanged, whose handlers run immediately and read
            // MinBrightnessValidator.IsValid and the other states.
            InitializeValidators();
            // Fixed default bounds. They hold until a handler narrows them.
            InitializePropertyRange();
            // The reset command is enabled only while a load type is selected and IsEnabled is
            // true.
            var conditions = this.WhenAnyValue(x => x.SelectedLoadType, x => x.IsEnabled).Select(x => x.Item1 != null && x.Item2);
            ResetLampProfile = ReactiveCommand.Create(ResetLampProfileToDefaultValue, conditions);
            // Must run last. Subscribing runs each handler at once with the current values, and
            // those handlers depend on the validators, ranges and frequency set above.
            OnPropertyChanged();
        }

        public ReactiveCommand<Unit, Unit> ResetLampProfile { get; private set; }

        /// <summary>
        /// LoadTypes
        /// </summary>
        public IEnumerable<LoadTypeInfo> LoadTypes
        {
            // Returns the frequency-filtered list, not every type from the file. The frequency
            // handler raises a change for it after refiltering.
            get => frequencyBasedFilteredloadTypes;
        }

        /// <summary>
        /// LampProfileSelection
        /// </summary>
        public int LampProfileSelection
        {
            get { return lampProfileSelection; }
            // OnPropertyChanged maps this to IsEnabled: values of 4 and above enable editing,
            // lower values disable it.
            set { this.RaiseAndSetIfChanged(ref lampProfileSelection, value); }
        }

        /// <summary>
        /// LoadBrand
        /// </summary>
        public string LoadBrand
        {
            get { return loadBrand; }
            set 
            {
                // Records the first non-empty brand as the initial value. A null or empty value
                // leaves the initial unset, so a later value can still be captured.
                if (string.IsNullOrEmpty(initialLampBrand))
                    initialLampBrand = value;
                this.RaiseAndSetIfChanged(ref loadBrand, value); 
            }
        }

        /// <summary>
        /// LoadModel
        /// </summary>
        public string LoadModel
        {
            get { return loadModel; }
            set 
            {
                // Same capture rule as LoadBrand: the first non-empty model becomes the initial
                // value.
                if (string.IsNullOrEmpty(initialLampModel))
                    initialLampModel = value;
                this.RaiseAndSetIfChanged(ref loadModel, value); 
            }
        }

        /// <summary>
        /// LoadQuantity
        /// </summary>
        public int LoadQuantity
        {
            get { return loadQuantity; }
            set 
            {
                // Zero means no initial quantity has been recorded yet, so the first non-zero
                // value is kept.
                if (initialLoadQuantity == 0)
                    initialLoadQuantity = value;
                this.RaiseAndSetIfChanged(ref loadQuantity, value); 
            }
        }

        /// <summary>
        /// CustomNotes
        /// </summary>
        public string CustomNotes
        {
            get { return profileNotes; }
            set 
            {
                // Same capture rule for notes: the first non-empty text becomes the initial value.
                if (string.IsNullOrEmpty(initialProfileNotes))
                    initialProfileNotes = value;
                this.RaiseAndSetIfChanged(ref profileNotes, value); 
            }
        }

        /// <summary>
        /// SelectedLoadType
        /// </summary>
        public LoadTypeInfo SelectedLoadType
        {
            get { return selectedLoadType; }
            // A changed selection fires ResetLampProfileToDefaultValue through the subscription in
            // OnPropertyChanged, which overwrites the profile values with the type's defaults.
            set { this.RaiseAndSetIfChanged(ref selectedLoadType, value); }
        }

        /// <summary>
        /// MainsFrequency
        /// </summary>
        public int MainsFrequency
        {
            get { return mainsFrequency; }
            // Read by the range and step formulas. The FiftyHzFrequency handler keeps it at 50 or
            // 60.
            set { this.RaiseAndSetIfChanged(ref mainsFrequency, value); }
        }

        /// <summary>
        /// FiftyHzFrequency
        /// </summary>
        public bool FiftyHzFrequency
        {
            get { return fiftyHzFrequency; }
            set 
            { 
                // A change fires the frequency handler, which recomputes the ranges and refilters
                // LoadTypes.
                this.RaiseAndSetIfChanged(ref fiftyHzFrequency, value); 
            }
        }

        /// <summary>
        /// SixtyHzFrequency
        /// </summary>
        public bool SixtyHzFrequency
        {
            // Has no storage of its own. It is the inverse of FiftyHzFrequency, and setting it
            // writes the negated value there, so the same frequency handler runs.
            get { return !fiftyHzFrequency; }
            set { FiftyHzFrequency = !value; }
        }

        /// <summary>
        /// SelectedDimmingMode
        /// </summary>
        public string SelectedDimmingMode
        {
            // Holds "Trailing Edge (TE)" or "Leading Edge (LE)" when set from the channel mode, or
            // the load type's DimmingMode after a reset. The frequency handler compares it with
            // the TE text to pick a default load type.
            get { return selectedDimmingMode; }
            set 
            { 
                this.RaiseAndSetIfChanged(ref selectedDimmingMode, value); 
            }
        }

        /// <summary>
        /// MinBrightnessRange
        /// </summary>
        public string MinBrightnessRange
        {
            // Has no backing field and is rebuilt on each read. Both bound setters raise a change
            // for it, so the view refreshes it.
            get { return MinBrightnessMinRange.ToString() + seperator + MinBrightnessMaxRange.ToString(); }
        }

        /// <summary>
        /// MaxBrightnessRange
        /// </summary>
        public string MaxBrightnessRange
        {
            get { return MaxBrightnessMinRange.ToString() + seperator + MaxBrightnessMaxRange.ToString(); }
        }

        /// <summary>
        /// SoftTurnOnRange
        /// </summary>
        public string SoftTurnOnRange
        {
            // Uses the N2 format, which follows the current culture; e.g. bounds .01 and 2 give
            // "0.01 - 2.00" under an invariant-style culture.
            get { return string.Format("{0:N2}", SoftTurnMinRange) + seperator + string.Format("{0:N2}", SoftTurnMaxRange); }
        }

        /// <summary>
        /// SoftTurnOffRange
        /// </summary>
        public string SoftTurnOffRange
        {
            // Built from the same two bounds as SoftTurnOnRange, so the two texts are always
            // equal.
            get { return string.Format("{0:N2}", SoftTurnMinRange) + seperator + string.Format("{0:N2}", SoftTurnMaxRange); }
        }

        /// <summary>
        /// KickstartDurationRange
        /// </summary>
        public string KickstartDurationRange
        {
            // Uses one decimal place, e.g. the defaults 0.1 and 150 give "0.1 - 150.0".
            get { return string.Format("{0:N1}", KickstartDurationMinRange) + seperator + string.Format("{0:N1}", KickstartDurationMaxRange); }
        }

        /// <summary>
        /// KickstartBrightnessRange
        /// </summary>
        public string KickstartBrightnessRange
        {
            get { return KickstartBrightnessMinRange.ToString() + seperator + KickstartBrightnessMaxRange.ToString(); }
        }

        /// <summary>
        /// KickstartTurnOnRange
        /// </summary>
        public string KickstartTurnOnRange
        {
            get { return string.Format("{0:N2}", KickstartTurnOnMinRange) + seperator + string.Format("{0:N2}", KickstartTurnOnMaxRange); }
        }

        /// <summary>
        /// KickstartRecoveryRange
        /// </summary>
        public string KickstartRecoveryRange
        {
            // Uses one decimal place, matching the one-decimal rounding of the recovery value in
            // ResetLampProfileToDefaultValue and of its dynamic maximum.
            get { return string.Format("{0:N1}", KickstartRecoveryMinRange) + seperator + string.Format("{0:N1}", KickstartRecoveryMaxRange); }
        }

        /// <summary>
        /// MinBrightnessMinRange
        /// </summary>
        public int MinBrightnessMinRange
        {
            get { return minBrightnessMinRange; }
            // Only this class sets the bounds. The extra RaisePropertyChanged refreshes the
            // composite text property that is built from them.
            private set 
            { 
                this.RaiseAndSetIfChanged(ref minBrightnessMinRange, value);
                this.RaisePropertyChanged(nameof(MinBrightnessRange));
            }
        }

        /// <summary>
        /// MinBrightnessMaxRange
        /// </summary>
        public int MinBrightnessMaxRange
        {
            get { return minBrightnessMaxRange; }
            private set 
            { 
                this.RaiseAndSetIfChanged(ref minBrightnessMaxRange, value);
                this.RaisePropertyChanged(nameof(MinBrightnessRange));
            }
        }

        /// <summary>
        /// MaxBrightnessMinRange
        /// </summary>
        public int MaxBrightnessMinRange
        {
            get { return maxBrightnessMinRange; }
            private set 
            { 
                this.RaiseAndSetIfChanged(ref maxBrightnessMinRange, value);
                this.RaisePropertyChanged(nameof(MaxBrightnessRange));
            }
        }

        /// <summary>
        /// MaxBrightnessMaxRange
        /// </summary>
        public int MaxBrightnessMaxRange
        {
            get { return maxBrightnessMaxRange; }
            private set 
            { 
                this.RaiseAndSetIfChanged(ref maxBrightnessMaxRange, value);
                this.RaisePropertyChanged(nameof(MaxBrightnessRange));
            }
        }

        /// <summary>
        /// SoftTurnMinRange
        /// </summary>
        public decimal SoftTurnMinRange
        {
            get { return softTurnMinRange; }
            private set 
            { 
                // Both soft-turn texts are refreshed because they share these bounds.
                this.RaiseAndSetIfChanged(ref softTurnMinRange, value);
                this.RaisePropertyChanged(nameof(SoftTurnOnRange));
                this.RaisePropertyChanged(nameof(SoftTurnOffRange));
            }
        }

        /// <summary>
        /// SoftTurnMaxRange
        /// </summary>
        public decimal SoftTurnMaxRange
        {
            get { return softTurnMaxRange; }
            private set 
            { 
                this.RaiseAndSetIfChanged(ref softTurnMaxRange, value);
                this.RaisePropertyChanged(nameof(SoftTurnOnRange));
                this.RaisePropertyChanged(nameof(SoftTurnOffRange));
            }
        }

        /// <summary>
        /// KickstartDurationMinRange
        /// </summary>
        public decimal KickstartDurationMinRange
        {
            get { return kickstartDurationMinRange; }
            private set 
            { 
                this.RaiseAndSetIfChanged(ref kickstartDurationMinRange, value);
                this.RaisePropertyChanged(nameof(KickstartDurationRange));
            }
        }

        /// <summary>
        /// KickstartDurationMaxRange
        /// </summary>
        public decimal KickstartDurationMaxRange
        {
            get { return kickstartDurationMaxRange; }
            private set 
            { 
                this.RaiseAndSetIfChanged(ref kickstartDurationMaxRange, value);
                this.RaisePropertyChanged(nameof(KickstartDurationRange));
            }
        }

        /// <summary>
        /// KickstartBrightnessMinRange
        /// </summary>
        public int KickstartBrightnessMinRange
        {
            get { return kickstartBrightnessMinRange; }
            private set 
            { 
                this.RaiseAndSetIfChanged(ref kickstartBrightnessMinRange, value);
                this.RaisePropertyChanged(nameof(KickstartBrightnessRange));
            }
        }

        /// <summary>
        /// KickstartBrightnessMaxRange
        /// </summary>
        public int KickstartBrightnessMaxRange
        {
            get { return kickstartBrightnessMaxRange; }
            private set 
            { 
                this.RaiseAndSetIfChanged(ref kickstartBrightnessMaxRange, value);
                this.RaisePropertyChanged(nameof(KickstartBrightnessRange));
            }
        }

        /// <summary>
        /// KickstartTurnOnMinRange
        /// </summary>
        public decimal KickstartTurnOnMinRange
        {
            get { return kickstartTurnOnMinRange; }
            private set 
            { 
                this.RaiseAndSetIfChanged(ref kickstartTurnOnMinRange, value);
                this.RaisePropertyChanged(nameof(KickstartTurnOnRange));
            }
        }

        /// <summary>
        /// KickstartTurnOnMaxRange
        /// </summary>
        public decimal KickstartTurnOnMaxRange
        {
            get { return kickstartTurnOnMaxRange; }
            private set 
            { 
                this.RaiseAndSetIfChanged(ref kickstartTurnOnMaxRange, value);
                this.RaisePropertyChanged(nameof(KickstartTurnOnRange));
            }
        }

        /// <summary>
        /// KickstartRecoveryMinRange
        /// </summary>
        public decimal KickstartRecoveryMinRange
        {
            get { return kickstartRecoveryMinRange; }
            private set 
            { 
                this.RaiseAndSetIfChanged(ref kickstartRecoveryMinRange, value);
                this.RaisePropertyChanged(nameof(KickstartRecoveryRange));
            }
        }

        /// <summary>
        /// KickstartRecoveryMaxRange
        /// </summary>
        public decimal KickstartRecoveryMaxRange
        {
            get { return kickstartRecoveryMaxRange; }
            private set 
            { 
                this.RaiseAndSetIfChanged(ref kickstartRecoveryMaxRange, value);
                this.RaisePropertyChanged(nameof(KickstartRecoveryRange));
            }
        }

        /// <summary>
        /// LampBrandValidator
        /// </summary>
        public PropertyValidationState LampBrandValidator { get; private set; }

        /// <summary>
        /// LampModelValidator
        /// </summary>
        public PropertyValidationState LampModelValidator { get; private set; }

        /// <summary>
        /// LampQuantityValidator
        /// </summary>
        public PropertyValidationState LampQuantityValidator { get; private set; }

        /// <summary>
        /// CustomNotesValidator
        /// </summary>
        public PropertyValidationState CustomNotesValidator { get; private set; }

        /// <summary>
        /// MinBrightnessValidator
        /// </summary>
        public PropertyValidationState MinBrightnessValidator { get; private set; }

        /// <summary>
        /// MaxBrightnessValidator
        /// </summary>
        public PropertyValidationState MaxBrightnessValidator { get; private set; }

        /// <summary>
        /// SoftTurnOnValidator
        /// </summary>
        public PropertyValidationState SoftTurnOnValidator { get; private set; }

        /// <summary>
        /// SoftTurnOffValidator
        /// </summary>
        public PropertyValidationState SoftTurnOffValidator { get; private set; }

        /// <summary>
        /// KickStartDurationValidator
        /// </summary>
        public PropertyValidationState KickStartDurationValidator { get; private set; }

        /// <summary>
        /// KickStartBrightnessValidator
        /// </summary>
        public PropertyValidationState KickStartBrightnessValidator { get; private set; }

        /// <summary>
        /// KickStartTurnOnValidator
        /// </summary>
        public PropertyValidationState KickStartTurnOnValidator { get; private set; }

        /// <summary>
        /// KickStartRecoveryValidator
        /// </summary>
        public PropertyValidationState KickStartRecoveryValidator { get; private set; }

        /// <summary>
        /// MinBrightness
        /// </summary>
        public int MinBrightness
        {
            get { return minBrightnessValue; }
            // A change runs the full chain in OnPropertyChanged, which validates both brightness
            // values and recomputes every range that depends on them.
            set { this.RaiseAndSetIfChanged(ref minBrightnessValue, value); }
        }

        /// <summary>
        /// MaxBrightness
        /// </summary>
        public int MaxBrightness
        {
            get { return maxBrightnessValue; }
            // A change runs the same chain as MinBrightness, but it starts with this value's own
            // range.
            set { this.RaiseAndSetIfChanged(ref maxBrightnessValue, value); }
        }

        /// <summary>
        /// SoftTurnOn
        /// </summary>
        public decimal SoftTurnOn
        {
            get { return softTurnOnValue; }
            // Only validated on change. Its bounds come from the brightness values.
            set { this.RaiseAndSetIfChanged(ref softTurnOnValue, value); }
        }

        /// <summary>
        /// SoftTurnOff
        /// </summary>
        public decimal SoftTurnOff
        {
            get { return softTurnOffValue; }
            set { this.RaiseAndSetIfChanged(ref softTurnOffValue, value); }
        }

        /// <summary>
        /// KickStartDurationEnabled
        /// </summary>
        public bool KickStartDurationEnabled
        {
            get { return kickStartDurationEnabled; }
            // Toggling this makes the handler in OnPropertyChanged either load kick-start defaults
            // or restore snapshots. It then recomputes the turn-on and recovery bounds.
            set { this.RaiseAndSetIfChanged(ref kickStartDurationEnabled, value); }
        }

        /// <summary>
        /// KickstartDuration
        /// </summary>
        public decimal KickstartDuration
        {
            get { return kickstartDurationValue; }
            // Set to zero whenever kick-start is switched off.
            set { this.RaiseAndSetIfChanged(ref kickstartDurationValue, value); }
        }

        /// <summary>
        /// KickstartBrightness
        /// </summary>
        public int KickstartBrightness
        {
            get { return kickstartBrightnessValue; }
            // A change recomputes the turn-on and recovery bounds, which depend on this value's
            // distance above MinBrightness.
            set { this.RaiseAndSetIfChanged(ref kickstartBrightnessValue, value); }
        }

        /// <summary>
        /// KickstartTurnOn
        /// </summary>
        public decimal KickstartTurnOn
        {
            get { return kickstartTurnOnValue; }
            set { this.RaiseAndSetIfChanged(ref kickstartTurnOnValue, value); }
        }

        /// <summary>
        /// KickstartRecovery
        /// </summary>
        public decimal KickstartRecovery
        {
            get { return kickstartRecoveryValue; }
            set { this.RaiseAndSetIfChanged(ref kickstartRecoveryValue, value); }
        }

        /// <summary>
        /// IsEnabled
        /// </summary>
        public bool IsEnabled
        {
            get { return isEnabled; }
            // Combined with SelectedLoadType to enable the ResetLampProfile command.
            set { this.RaiseAndSetIfChanged(ref isEnabled, value); }
        }
        #endregion
        #endregion

        #region Public Methods
        /// <summary>
        /// Updates the Initial Values of the Lamp Properties for Modification
        /// </summary>
        public void UpdateInitalValues()
        {
            // Sets the baseline that GetIsModified compares against and that the kick-start-off
            // handler restores. Until it is called the baseline is all zeros, so any non-zero
            // profile reads as modified.
            initialMinBrightnessValue = minBrightnessValue;
            initialMaxBrightnessValue = maxBrightnessValue;
            initialSoftTurnOnValue = softTurnOnValue;
            initialSoftTurnOffValue = softTurnOffValue;
            initialKickstartDurationValue = kickstartDurationValue;
            initialKickstartBrightnessValue = kickstartBrightnessValue;
            initialKickstartTurnOnValue = kickstartTurnOnValue;
            initialKickstartRecoveryValue = kickstartRecoveryValue;
        }

        /// <summary>
        /// Gets Recalculated Soft turn value to be displayd on the UI
        /// </summary>
        public decimal GetRecalculatedUiValueForSoftTurn(decimal value)
        {
            // Snaps the value only when both brightness values are valid, because the calculator
            // works from MinBrightness and MaxBrightness. Otherwise it only rounds to two
            // decimals, e.g. 0.456 becomes 0.46.
            return MinBrightnessValidator.IsValid && MaxBrightnessValidator.IsValid 
                ? RecalculateSoftTurnValueForUI(value) 
                : Math.Round(value, 2);
        }

        /// <summary>
        /// Gets Recalculated KickStart Duration value to be displayd on the UI
        /// </summary>
        public decimal GetRecalculatedUiValueForKickStartDuration(decimal value)
        {
            // Unlike the other two methods, this always runs the calculator, since the duration
            // depends only on the value and MainsFrequency.
            return RecalculateKickStartDurationValueForUI(value);
        }

        /// <summary>
        /// Gets Recalculated KickStart value to be displayd on the UI
        /// </summary>
        public decimal GetRecalculatedUiValueForKickStart(decimal value)
        {
            // Snapping needs a valid MinBrightness, a valid kick-start duration and kick-start
            // switched on. In every other case the value is only rounded to two decimals.
            return MinBrightnessValidator.IsValid && KickStartDurationValidator.IsValid && KickStartDurationEnabled
                ? RecalculateKickStartValueForUI(value)
                : Math.Round(value, 2);
        }
        #endregion

        # region Private/Override Methods
        /// <summary>
        /// Gets LoadTypeInfo for the reference data json file 
        /// </summary>
        /// <returns>IEnumerable<LoadTypeInfo></returns>
        private IEnumerable<LoadTypeInfo> LoadReferenceFileWithLoadTypeInfo(int channelDimmingMode)
        {
            // Starts as an empty list, so a read or parse exception leaves no load types instead
            // of propagating.
            IEnumerable<LoadTypeInfo> loadTyeInfos = new List<LoadTypeInfo>(); ;
            // DataDirectory comes from the statically imported CommonData. The file name is fixed.
            string customloadFilePath = Combine(DataDirectory, @"DIMDDCustomLoadType.json");
            try
            {
                using (StreamReader reader = new StreamReader(customloadFilePath))
                {
                    string text = reader.ReadToEnd();
                    var opts = new JsonSerializerOptions
                    {
                        WriteIndented = true,
                        ReferenceHandler = ReferenceHandler.IgnoreCycles
                    };
                    // The JSON must be an array of LoadTypeInfo objects. Entries for both
                    // frequencies are kept here and filtered later.
                    List<LoadTypeInfo> loadTypeInfo = System.Text.Json.JsonSerializer.Deserialize<List<LoadTypeInfo>>(text, opts);
                    loadTyeInfos = loadTypeInfo;
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a missing file, is logged and swallowed, so the empty
                // list is returned.
                Log.Error(ex, $"failed to load reference load type file from data directory.");
            }
            finally
            {
                // Runs whether or not loading succeeded. Channel mode 0 maps to the trailing-edge
                // text and any other value to leading edge, and this text later picks the default
                // load type name.
                SelectedDimmingMode = channelDimmingMode == 0 ? "Trailing Edge (TE)" : "Leading Edge (LE)";
                // Makes 50 Hz the starting frequency even when loading fails.
                FiftyHzFrequency = true;
            }
            return loadTyeInfos;
        }

        /// <summary>
        /// Initializes Lamp Property Validators
        /// </summary>
        private void InitializeValidators()
        {
            // GetValidationState creates each state once per name. These names must match the
            // nameof values passed to Validate, or Validate would update a different state from
            // the one the view binds to.
            LampBrandValidator = GetValidationState("LoadBrand");
            LampModelValidator = GetValidationState("LoadModel");
            LampQuantityValidator = GetValidationState("LoadQuantity");
            CustomNotesValidator = GetValidationState("CustomNotes");
            MinBrightnessValidator = GetValidationState("MinBrightness");
            MaxBrightnessValidator = GetValidationState("MaxBrightness");
            SoftTurnOnValidator = GetValidationState("SoftTurnOn");
            SoftTurnOffValidator = GetValidationState("SoftTurnOff");
            KickStartDurationValidator = GetValidationState("KickstartDuration");
            KickStartBrightnessValidator = GetValidationState("KickstartBrightness");
            KickStartTurnOnValidator = GetValidationState("KickstartTurnOn");
            KickStartRecoveryValidator = GetValidationState("KickstartRecovery");
        }

        /// <summary>
        /// Initializes Lamp Property Now Range 
        /// </summary>
        private void InitializePropertyRange()
        {
            // Min Brightness 
            MinBrightnessMinRange = 500;
            // At 60 Hz the upper bounds are lower: 3330 instead of 4000 here, and 7830 instead of
            // 9500 below.
            MinBrightnessMaxRange = FiftyHzFrequency ? 4000 : 3330;

            // Max Brightness
            MaxBrightnessMinRange = 600;
            MaxBrightnessMaxRange = FiftyHzFrequency ? 9500 : 7830;

            // Soft Turn On & Soft Turn Off
            SoftTurnMinRange = .01M;
            SoftTurnMaxRange = 2.00M;

            // Kick Start Duration
            KickstartDurationMinRange = 0.1M;
            KickstartDurationMaxRange = 150M;

            // Kick Start Brightness
            KickstartBrightnessMinRange = MinBrightnessMinRange + 10;
            // Kick-start brightness starts 10 above the lowest allowed minimum brightness, giving
            // 510, and can reach the maximum brightness ceiling.
            KickstartBrightnessMaxRange = MaxBrightnessMaxRange;

            // Kick Start Turn On
            KickstartTurnOnMinRange = .01M;
            KickstartTurnOnMaxRange = 4.00M;

            // Kick Start Recovery
            KickstartRecoveryMinRange = .1M;
            // Turn-on and recovery get the same fixed bounds that
            // UpdateDynamicMaxRangeForKickstart restores when kick-start is off.
            KickstartRecoveryMaxRange = 120M;
        }

        /// <summary>
        /// On Property Changed
        /// </summary>
        private void OnPropertyChanged()
        {
            // IsEnabled follows LampProfileSelection: 4 or more enables editing.
            this.WhenAnyValue(x => x.LampProfileSelection).Subscribe(selection => { IsEnabled = selection >= 4; });
            // The text and quantity fields are only validated, because no range depends on them.
            this.WhenAnyValue(v => v.LoadBrand).Subscribe(val => Validate(nameof(LoadBrand)));
            this.WhenAnyValue(v => v.LoadModel).Subscribe(val => Validate(nameof(LoadModel)));
            this.WhenAnyValue(v => v.LoadQuantity).Subscribe(val => Validate(nameof(LoadQuantity)));
            this.WhenAnyValue(v => v.CustomNotes).Subscribe(val => Validate(nameof(CustomNotes)));
            // Subscribed before the frequency handler below, so the default load type chosen there
            // resets the profile values immediately.
            this.WhenAnyValue(x => x.SelectedLoadType).Subscribe(val => ResetLampProfileToDefaultValue());

            // Min Brightness
            this.WhenAnyValue(v => v.MinBrightness).Subscribe(val =>
            {
                // Validating both values first decides, through IsValid, whether each Update step
                // uses a dynamic bound or its fixed fallback. Each revalidation after an update
                // keeps the state current for the next step that reads it.
                Validate(nameof(MinBrightness));
                Validate(nameof(MaxBrightness));
                UpdateMinBrightnessDynamicRange();
                Validate(nameof(MinBrightness));
                // MinBrightness sets the lower bound of MaxBrightness (MinBrightness + 100) and of
                // kick-start brightness (MinBrightness + 10), so those ranges are recomputed too.
                UpdateMaxBrightnessDynamicRange();
                Validate(nameof(MaxBrightness));
                UpdateSoftTurnOnDynamicRange();
                Validate(nameof(SoftTurnOn));
                Validate(nameof(SoftTurnOff));
                // The kick-start brightness range must be updated before the turn-on and recovery
                // bounds, which are computed from kick-start brightness minus MinBrightness.
                UpdateKickStartBrightnessDynamicRange();
                Validate(nameof(KickstartBrightness));
                UpdateDynamicMaxRangeForKickstart();
                Validate(nameof(KickstartTurnOn));
                Validate(nameof(KickstartRecovery));
            });

            // Max Brightness
            this.WhenAnyValue(v => v.MaxBrightness).Subscribe(val =>
            {
                // Mirrors the MinBrightness chain but starts with this value's own range.
                // MaxBrightness limits MinBrightness from above: MaxBrightness - 100, capped at
                // 4000 or 3330.
                Validate(nameof(MaxBrightness));
                Validate(nameof(MinBrightness));
                UpdateMaxBrightnessDynamicRange();
                Validate(nameof(MaxBrightness));
                UpdateMinBrightnessDynamicRange();
                Validate(nameof(MinBrightness));
                UpdateSoftTurnOnDynamicRange();
                Validate(nameof(SoftTurnOn));
                Validate(nameof(SoftTurnOff));
                UpdateKickStartBrightnessDynamicRange();
                Validate(nameof(KickstartBrightness));
                UpdateDynamicMaxRangeForKickstart();
                Validate(nameof(KickstartTurnOn));
                Validate(nameof(KickstartRecovery));
            });

            // Soft-TurnOn
            this.WhenAnyValue(x => x.SoftTurnOn).Subscribe(val => Validate(nameof(SoftTurnOn)));

            // Soft-TurnOff
            this.WhenAnyValue(x => x.SoftTurnOff).Subscribe(val => Validate(nameof(SoftTurnOff)));

            // Kick-Start Duration
            this.WhenAnyValue(x => x.KickstartDuration).Subscribe(val => Validate(nameof(KickstartDuration)));

            // Kick-Start Brightness
            this.WhenAnyValue(x => x.KickstartBrightness).Subscribe(val =>
            {
                // Only the turn-on and recovery bounds depend on kick-start brightness, so only
                // those are recomputed.
                Validate(nameof(KickstartBrightness));

                // Update Dynamic Range for KickstartTurnOn & KickstartRecovery.
                UpdateDynamicMaxRangeForKickstart();
                Validate(nameof(KickstartTurnOn));
                Validate(nameof(KickstartRecovery));
            });

            // Kick-Start TurnOn
            this.WhenAnyValue(x => x.KickstartTurnOn).Subscribe(val => Validate(nameof(KickstartTurnOn)));

            // Kick-Start Recovery
            this.WhenAnyValue(x => x.KickstartRecovery).Subscribe(val => Validate(nameof(KickstartRecovery)));

            /// Mains Frequency
            this.WhenAnyValue(x => x.FiftyHzFrequency).Subscribe(frequency50Hz =>
            {                
                // Runs once at subscription and on every frequency switch. MainsFrequency is
                // updated first because every range formula below uses it.
                MainsFrequency = frequency50Hz ? 50 : 60;
                // Update Dynamic Range for All Lamp Properties which are affected by the Mains Frequency.
                UpdateMinBrightnessDynamicRange();
                Validate(nameof(MinBrightness));
                UpdateMaxBrightnessDynamicRange();
                Validate(nameof(MaxBrightness));
                UpdateSoftTurnOnDynamicRange();
                Validate(nameof(SoftTurnOn));
                Validate(nameof(SoftTurnOff));
                UpdateKickStartBrightnessDynamicRange();
                Validate(nameof(KickstartBrightness));
                UpdateDynamicMaxRangeForKickstart();
                Validate(nameof(KickstartTurnOn));
                Validate(nameof(KickstartRecovery));

                // Update Load Types based on Mains Frequency Selection.
                var selectedLoadTypeName = SelectedLoadType?.Name ?? string.Empty;
                frequencyBasedFilteredloadTypes = loadTypes.Where(load => load.MainsFrequency.Equals(frequency50Hz ? 50 : 60)).ToList()
                ?? new List<LoadTypeInfo>();
                // The list is replaced rather than changed in place, so the view is told
                // explicitly to rebind LoadTypes.
                this.RaisePropertyChanged(nameof(LoadTypes));

                // Update Load Selection Based on Mains Frequency Selection.
                if (string.IsNullOrEmpty(selectedLoadTypeName))
                {
                    // With no previous selection, a default name is chosen from the dimming-mode
                    // text. Any text other than the trailing-edge one picks the leading-edge
                    // default.
                    selectedLoadTypeName = SelectedDimmingMode == "Trailing Edge (TE)" ? $"LED Lighting (TE Dimmable)" : $"Iron Core Transformer (LE)";
                }
                // Selects the first type with exactly that name, or null if the new list has none.
                // A changed selection fires the reset handler and loads that type's defaults.
                SelectedLoadType = LoadTypes.Where(x => x.Name.Equals(selectedLoadTypeName)).ElementAtOrDefault(0);
            });

            /// KickStart Duration Enabled
            this.WhenAnyValue(x => x.KickStartDurationEnabled).Subscribe(val =>
            {
                // When enabled, the defaults come from the selected load type, or from fixed
                // fallbacks (4.5, 3000, .02 and 2.0) when none is selected. When disabled, the
                // duration becomes zero and the other three return to the snapshot from
                // UpdateInitalValues.
                KickstartDuration = val ? SelectedLoadType == null ? 4.5M : SelectedLoadType.KickStartDurationDefault : decimal.Zero;
                KickstartBrightness = val ? SelectedLoadType == null ? 3000 : SelectedLoadType.KickStartBrightness : initialKickstartBrightnessValue;
                KickstartTurnOn = val ? SelectedLoadType == null ? .02M : SelectedLoadType.KickStartTurnOnDefault : initialKickstartTurnOnValue;
                KickstartRecovery = val ? SelectedLoadType == null ? 2.0M : SelectedLoadType.KickstartRecoveryDefault : initialKickstartRecoveryValue;
                
                // Update KickstartBrightness validation
                Validate(nameof(KickstartBrightness));

                // Update Dynamic Range for KickstartTurnOn & KickstartRecovery.
                UpdateDynamicMaxRangeForKickstart();
                // Revalidated after the bounds are recomputed, because enabling or disabling
                // kick-start swaps between dynamic and fixed bounds.
                Validate(nameof(KickstartTurnOn));
                Validate(nameof(KickstartRecovery));
            });
        }

        private void ResetLampProfileToDefaultValue()
        {
            // Nothing to reset without a selection.
            if (SelectedLoadType == null) return;
            // Skips a type whose frequency differs from the current MainsFrequency, e.g. a 60 Hz
            // type while 50 Hz is active.
            if (!selectedLoadType.MainsFrequency.Equals(MainsFrequency)) return;
            // Restores the fixed bounds first, so the recomputation below starts from them and not
            // from the ranges left by the previous type.
            InitializePropertyRange();
            // Each changed assignment fires its own handler from OnPropertyChanged, so the ranges
            // are recomputed several times during a reset. The full pass at the end settles them
            // once every default is in place.
            MinBrightness = SelectedLoadType.MinBrightnessDefault;
            MaxBrightness = SelectedLoadType.MaxBrightnessDefault;
            SoftTurnOn = SelectedLoadType.SoftTurnOnDefault;
            SoftTurnOff = SelectedLoadType.SoftTurnOffDefault;
            // Setting this may fire the kick-start handler, which writes its own defaults. The
            // next four lines then set the kick-start values explicitly either way.
            KickStartDurationEnabled = selectedLoadType.KickStartEnabled;
            KickstartDuration = KickStartDurationEnabled ? SelectedLoadType.KickStartDurationDefault : decimal.Zero;
            KickstartBrightness = SelectedLoadType.KickStartBrightness;
            KickstartTurnOn = SelectedLoadType.KickStartTurnOnDefault;
            // Recovery is rounded to one decimal, e.g. 2.46 becomes 2.5.
            KickstartRecovery = decimal.Round(SelectedLoadType.KickstartRecoveryDefault, 1);
            SelectedDimmingMode = selectedLoadType.DimmingMode;
            // Given the guard above, this agrees with the current MainsFrequency.
            FiftyHzFrequency = SelectedLoadType.MainsFrequency == 50;
            // The same validate, update and revalidate pass as the MinBrightness handler, run
            // after all defaults are set.
            Validate(nameof(MinBrightness));
            Validate(nameof(MaxBrightness));
            UpdateMinBrightnessDynamicRange();
            Validate(nameof(MinBrightness));
            UpdateMaxBrightnessDynamicRange();
            Validate(nameof(MaxBrightness));
            UpdateSoftTurnOnDynamicRange();
            Validate(nameof(SoftTurnOn));
            Validate(nameof(SoftTurnOff));
            UpdateKickStartBrightnessDynamicRange();
            Validate(nameof(KickstartBrightness));
            UpdateDynamicMaxRangeForKickstart();
            Validate(nameof(KickstartTurnOn));
            Validate(nameof(KickstartRecovery));
        }

        /// <summary>
        /// A null name is ignored.
        /// </summary>
        public override void Validate(string propertyname)
        {
            if (propertyname != null)
            {
                // IncludeProperties limits the run to the rules for the named property, so other
                // properties' states are left unchanged.
                var validationresult = validator.Validate(this, strategy => strategy.IncludeProperties(propertyname));
                // A name with no state yet gets a new one, which is then updated in place.
                var state = GetValidationState(propertyname);
                state.IsValid = validationresult.IsValid;
                // Falls back to PropertyValidationState.Empty when the result's error list is
                // null.
                state.Errors = validationresult.Errors?.Select(f => f.ErrorMessage) ?? PropertyValidationState.Empty;
            }
        }

        public override bool GetIsModified()
        {
            // Reports an edit when any of the eight profile values differs from its
            // UpdateInitalValues snapshot. Brand, model, quantity and notes are not compared.
            return initialMinBrightnessValue == minBrightnessValue
                && initialMaxBrightnessValue == maxBrightnessValue
                && initialSoftTurnOnValue == softTurnOnValue
                && initialSoftTurnOffValue == softTurnOffValue
                && initialKickstartDurationValue == kickstartDurationValue
                && initialKickstartBrightnessValue == kickstartBrightnessValue
                && initialKickstartTurnOnValue == kickstartTurnOnValue
                && initialKickstartRecoveryValue == kickstartRecoveryValue ? false : true;
        }

        private PropertyValidationState GetValidationState(string propertyname)
        {
            // Creates each name's state on first request, using the scheduler's dispatcher, and
            // returns that same instance on every later call.
            if (!validationstates.ContainsKey(propertyname))
            {
                validationstates[propertyname] = new PropertyValidationState(propertyname, schedulerService.Dispatcher);                
            }
            return validationstates[propertyname];
        }

        private void UpdateMinBrightnessDynamicRange()
        {
            // With a valid MaxBrightness the upper bound is MaxBrightness - 100, capped at 4000
            // (50 Hz) or 3330 (60 Hz). Otherwise it is the cap alone. Example at 50 Hz:
            // MaxBrightness 3000 gives 2900 and 5000 gives 4000.
            int MinimumBrightnessMaxValue = MaxBrightnessValidator.IsValid 
                ? FiftyHzFrequency
                ? MaxBrightness - 100 <= 4000 ? MaxBrightness - 100 : 4000
                : MaxBrightness - 100 <= 3330 ? MaxBrightness - 100 : 3330 
                : FiftyHzFrequency ? 4000 : 3330;
            // Keeps the upper bound from falling below the fixed lower bound: MaxBrightness 550
            // gives 450, which is raised to MinBrightnessMinRange (500).
            MinBrightnessMaxRange = MinBrightnessMinRange > MinimumBrightnessMaxValue
                ? MinBrightnessMinRange
                : MinimumBrightnessMaxValue;
        }

        private void UpdateMaxBrightnessDynamicRange()
        {
            // With a valid MinBrightness the lower bound is MinBrightness + 100. Otherwise the
            // current lower bound is kept.
            int MinimumBrightnessMinValue = MinBrightnessValidator.IsValid
                ? MinBrightness + 100
                : MaxBrightnessMinRange;
            // Floored at 600: MinBrightness 450 gives 550, which is raised to 600, while
            // MinBrightness 1000 gives 1100.
            MaxBrightnessMinRange = MinimumBrightnessMinValue < 600
                ? 600
                : MinimumBrightnessMinValue;
            // The upper bound depends only on frequency.
            MaxBrightnessMaxRange = FiftyHzFrequency ? 9500 : 7830;
        }

        private void UpdateSoftTurnOnDynamicRange()
        {            
            // The previous bounds are kept when either brightness value is invalid.
            if (MinBrightnessValidator.IsValid 
                && MaxBrightnessValidator.IsValid)
            {
                int DifferenceBetweenMinMaxBrigtness = MaxBrightness - MinBrightness;
                // The step count is the brightness span capped at 1000 (50 Hz) or 833 (60 Hz). A
                // zero span uses the cap, so the divisor below is never zero.
                int PercentSteps = FiftyHzFrequency 
                    ? DifferenceBetweenMinMaxBrigtness == 0 ? 1000 : DifferenceBetweenMinMaxBrigtness < 1000 ? DifferenceBetweenMinMaxBrigtness : 1000 
                    : DifferenceBetweenMinMaxBrigtness == 0 ? 833 : DifferenceBetweenMinMaxBrigtness < 833 ? DifferenceBetweenMinMaxBrigtness : 833;
                // Example at 50 Hz with MinBrightness 1000 and MaxBrightness 9000: span 8000 and
                // steps 1000, so FormulaOne = 8000 / (1000 × 50 × 2) = 0.08 and FormulaTwo = 8000
                // / 100 = 80.
                decimal FormulaOne = Math.Round((DifferenceBetweenMinMaxBrigtness / (decimal)(PercentSteps * MainsFrequency * 2)), 2);
                decimal FormulaTwo = Math.Round((DifferenceBetweenMinMaxBrigtness / (decimal)(MainsFrequency * 2)), 2);
                // Floors the lower bound at .01, e.g. for a zero span, where FormulaOne is 0.
                if (FormulaOne < .01M) 
                    FormulaOne = .01M;
                // The upper bound is FormulaTwo capped at 2.00, so the example gives a range of
                // 0.08 - 2.00.
                decimal DynamicMaxRange = FormulaTwo < 2.00M ? FormulaTwo : 2.00M;
                // The lower bound never exceeds the upper one. With a zero span, FormulaOne is
                // raised to .01 but FormulaTwo is 0, so both bounds end at 0.
                decimal DynamicMinRange = FormulaOne < DynamicMaxRange ? FormulaOne : DynamicMaxRange;
                SoftTurnMinRange = DynamicMinRange;
                SoftTurnMaxRange = DynamicMaxRange;
            }
        }

        private void UpdateKickStartBrightnessDynamicRange()
        {
            if (MinBrightnessValidator.IsValid 
                && MaxBrightnessValidator.IsValid)
            {
                // Kick-start brightness may range from 10 above MinBrightness up to MaxBrightness,
                // e.g. 1000 and 9000 give 1010 - 9000. If either brightness value is invalid, the
                // old bounds stay.
                KickstartBrightnessMinRange = MinBrightness + 10;
                KickstartBrightnessMaxRange = MaxBrightness;
            }
        }

        private void UpdateDynamicMaxRangeForKickstart()
        {
            // If MinBrightness or kick-start brightness is invalid, the turn-on and recovery
            // bounds are left unchanged.
            if (MinBrightnessValidator.IsValid 
                && KickStartBrightnessValidator.IsValid)
            {
                // If Kick Start Enabled
                if (KickStartDurationEnabled)
                {
                    // Uses the same step-count rule as the soft-turn range, but over the span from
                    // MinBrightness to kick-start brightness.
                    int KickstartDifferenceBetweenMinMaxBrigtness = KickstartBrightness - MinBrightness;
                    int PercentSteps = FiftyHzFrequency
                        ? KickstartDifferenceBetweenMinMaxBrigtness == 0 
                        ? 1000 
                        : KickstartDifferenceBetweenMinMaxBrigtness < 1000 
                        ? KickstartDifferenceBetweenMinMaxBrigtness 
                        : 1000
                        : KickstartDifferenceBetweenMinMaxBrigtness == 0 
                        ? 833 
                        : KickstartDifferenceBetweenMinMaxBrigtness < 833 
                        ? KickstartDifferenceBetweenMinMaxBrigtness : 833;
                    // Example at 50 Hz with MinBrightness 1000 and kick-start brightness 3000:
                    // span 2000 and steps 1000, so FormulaOne = 2000 / 100000 = 0.02.
                    decimal FormulaOne = Math.Round(KickstartDifferenceBetweenMinMaxBrigtness / (decimal)(PercentSteps * MainsFrequency * 2), 2);
                    FormulaOne = IsValidMinRangeForKickstartTurnOn(FormulaOne);
                    // In that example DynamicRange = 2000 / 100 = 20. It is rounded to two
                    // decimals for turn-on and to one decimal for recovery.
                    decimal DynamicRange = KickstartDifferenceBetweenMinMaxBrigtness / (decimal)(MainsFrequency * 2);
                    decimal DynamicLargeRangeOne = Math.Round(DynamicRange, 1);
                    decimal DynamicLargeRangeTwo = Math.Round(DynamicRange, 2);
                    // The turn-on maximum is capped at 4.00, so the example gives 0.02 - 4.00. The
                    // minimum is then capped at that maximum, so the range never inverts.
                    decimal DynamicMaxRange = DynamicLargeRangeTwo < 4.00M ? DynamicLargeRangeTwo : 4.00M;
                    if (FormulaOne > DynamicMaxRange)
                        FormulaOne = DynamicMaxRange;
                    // The recovery maximum is capped at 120 and floored at .1, so the example
                    // gives 0.1 - 20.0.
                    decimal DynamicRecoveryMaxRange = DynamicLargeRangeOne < 120M 
                        ? DynamicLargeRangeOne 
                        : 120M;
                    DynamicRecoveryMaxRange = IsValidMaxRangeForKickstartRecovery(DynamicRecoveryMaxRange);
                    KickstartTurnOnMinRange = FormulaOne;
                    KickstartTurnOnMaxRange = DynamicMaxRange;
                    KickstartRecoveryMinRange = .1M;
                    KickstartRecoveryMaxRange = DynamicRecoveryMaxRange;
                }
                else // If Kick Start Disabled
                {
                    // With kick-start off, the fixed default bounds from InitializePropertyRange
                    // are restored.
                    KickstartTurnOnMinRange = .01M;
                    KickstartTurnOnMaxRange = 4.00M;
                    KickstartRecoveryMinRange = .1M;
                    KickstartRecoveryMaxRange = 120M;
                }
            }
        }

        private decimal RecalculateSoftTurnValueForUI(decimal value)
        {
            // Converts the requested time into a step attribute from the brightness span and
            // frequency, makes it a whole number with Convert.ToInt32 and converts it back. The UI
            // then shows the time that a whole step value produces.
            decimal StepSize = Convert.ToInt32(
                dataCalculator
                .CalculateFadeStepSizePpAttribute(MinBrightness, MaxBrightness, value, MainsFrequency));
            decimal NewSoftTurnValue = dataCalculator.CalculateSoftTurnFromRespectivePpAttribute(
                MinBrightness,
                MaxBrightness,
                StepSize,
                MainsFrequency);
            return NewSoftTurnValue;
        }

        private decimal RecalculateKickStartDurationValueForUI(decimal value)
        {
            // The same round trip for the kick-start duration, which needs only the value and the
            // frequency.
            decimal StepSizeCalculation = Convert.ToInt32(
                dataCalculator
                .CalculateStartUpDuration(
                    value,
                    MainsFrequency));
            return dataCalculator.CalculateKickStartDuration(StepSizeCalculation, MainsFrequency);
        }

        private decimal RecalculateKickStartValueForUI(decimal value)
        {
            // The same round trip over the span from MinBrightness to kick-start brightness.
            decimal StepSize = Convert.ToInt32(
                dataCalculator
                .CalculateStartUpFadeStepSizePpAttribute(
                    MinBrightness, 
                    KickstartBrightness, 
                    value, 
                    MainsFrequency));
            decimal NewValue = dataCalculator.CalculateKickStartFromRespectivePpAttribute(
                MinBrightness,
                KickstartBrightness,
                StepSize,
                MainsFrequency);            
            return NewValue;
        }

        private decimal IsValidMinRangeForKickstartTurnOn(decimal minrange)
        {
            // Floors a computed turn-on minimum at .01.
            return minrange < 0.01M ? .01M : minrange;
        }

        private decimal IsValidMaxRangeForKickstartRecovery(decimal maxrange)
        {
            // Floors a computed recovery maximum at .1. For example, a span of 5 at 50 Hz gives
            // 0.05, which Math.Round to one decimal (ties to even) makes 0.0, and this raises it
            // to 0.1.
            return maxrange < 0.1M ? .1M : maxrange;
        }
        #endregion
    }
}
