/*
 * Edits the settings of one lighting widget on an NCC key input device in a property grid, keeping
 * them as typed properties and converting them to and from a fixed array of byte values (the
 * bucket). InitialiseFromBucket unpacks the bucket into the properties, SerialiseToBucket packs
 * them back in the same layout, and InitializeFromWidget loads the default bucket and then copies
 * over whatever settings a replaced widget shares with this one. Subscriptions set up in the
 * constructor re-announce the dependent properties whenever the key function or its custom events
 * change, so the grid asks GetPropertyVisibility again and shows each field only for key functions
 * that use it. When the group's application index changes outside loading, the code checks that
 * the selected group exists in the new application and then asks the user whether to create or
 * paste it, or clears the selection.
 */
using Splat;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using IxneNor.CBus.Core;
using IxneNor.CBus.Core.Classes;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;
using IxneNor.CBus.PropertyEditor.Editors;
using IxneNor.CBus.PropertyEditor.Interfaces;
using IxneNor.CBus.PropertyEditor.Model.CBus;
using IxneNor.CBus.Services;
using static IxneNor.CBus.Core.CBusConstants;

namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
    using PropertyEditor = IxneNor.CBus.Language.PropertyEditor;

    public class NccKeyInputWidgetLighting : BaseNccKeyInputWidget, ITimerStepperControlOptions, ILevelSliderOptions, IGroupWidgetProperty, IRampRateWidgetProperty, IPresetLevelWidgetProperty, ILightingTimerWidgetProperty
    {
        /// <summary>
        /// Choices offered for ExpiryLevel: a return-to-previous-level entry with value -1, then
        /// the percentage options. Filled once by the constructor and returned as is by
        /// GetStandardValuesForProperty.
        /// </summary>
        private readonly ObservableCollectionExtended<KeyValueSelectionPair> expiryLevels = new();
        /// <summary>
        /// Sixteen ramp rate choices with values 0 to 15, one for each value a 4-bit nibble of
        /// bucket byte 7 can hold. RampRate, RampRateOff and ExpiryRampRate all use this same list.
        /// </summary>
        private readonly ObservableCollectionExtended<KeyValueSelectionPair> rampRates = new();

        /// <summary>
        /// Used to look up applications and groups and to create groups when the application index
        /// changes; it is also handed to the paste handler and the group.
        /// </summary>
        private readonly INetworkService networkService;

        private readonly IDialogService dialogService;

        private readonly ISchedulerService schedulerService;

        /// <summary>
        /// Backing field for Group. It is assigned in the constructor before any subscription reads
        /// Group, so Group is never null inside those subscriptions.
        /// </summary>
        private CbusObservableApplicationGroup group;

        /// <summary>
        /// Shared storage for PresetLevel and NudgeLevel, which read and write the same value and
        /// are stored together in bucket byte 6.
        /// </summary>
        private int presetLevel;

        /// <summary>
        /// Shared storage for RampRate and RampRateOff; it is packed into the low nibble of bucket
        /// byte 7, so only 0 to 15 survive a round trip.
        /// </summary>
        private int rampRate;

        /// <summary>
        /// Whole seconds are stored in bytes 2 and 3 of the bucket, so parts of a second are
        /// dropped on serialising and at most 0xFFFE seconds are accepted on loading.
        /// </summary>
        private TimeSpan timerValueDuration;

        /// <summary>
        /// Either -1, which the combo box lists as return to previous level, or a level value; it
        /// is stored as a 16-bit value in bytes 4 and 5.
        /// </summary>
        private int expiryLevel;

        /// <summary>
        /// Stored as bit 2 of bucket byte 8, alongside the application index bits.
        /// </summary>
        private bool useTimerFlash;

        /// <summary>
        /// Packed into the high nibble of bucket byte 7, so the range is 0 to 15.
        /// </summary>
        private int expiryRampRate;

        /// <summary>
        /// Sections for the custom key functions, supplied by the caller; the section whose
        /// CustomFunctionIndex equals the key function's numeric value becomes
        /// CustomFunctionEvents.
        /// </summary>
        private readonly ReadOnlyObservableCollection<NccKeyInputCustomFunctionEventsSection> customFunctionEventSectionCollection;

        /// <summary>
        /// Reports this widget as the lighting kind to the base class.
        /// </summary>
        public override NccKeyInputWidgetType ClassWidgetType => NccKeyInputWidgetType.Lighting;

        /// <summary>
        /// The lighting key functions; anything else falls back to KEY_FUNC_STRUCT_ADDRESS.
        /// </summary>
        public override System.Collections.ObjectModel.ReadOnlyCollection<NccKeyInputWidgetCustomFunctionType> ValidKeyFunctions => new System.Collections.ObjectModel.ReadOnlyCollection<NccKeyInputWidgetCustomFunctionType>(
            new List<NccKeyInputWidgetCustomFunctionType>() { NccKeyInputWidgetCustomFunctionType.KEY_FUNC_STRUCT_ADDRESS, NccKeyInputWidgetCustomFunctionType.KEY_FUNC_ON, NccKeyInputWidgetCustomFunctionType.KEY_FUNC_FORCED_ON, NccKeyInputWidgetCustomFunctionType.KEY_FUNC_PANIC_ON, NccKeyInputWidgetCustomFunctionType.KEY_FUNC_WARN_ON, NccKeyInputWidgetCustomFunctionType.KEY_FUNC_ZERO_CROSS_SWITCH_ON, NccKeyInputWidgetCustomFunctionType.KEY_FUNC_STEP_ON, NccKeyInputWidgetCustomFunctionType.KEY_FUNC_RAMPING_ON, NccKeyInputWidgetCustomFunctionType.KEY_FUNC_RAMPING_OFF, NccKeyInputWidgetCustomFunctionType.KEY_FUNC_PRESET, NccKeyInputWidgetCustomFunctionType.KEY_FUNC_PRESET_LEVEL, NccKeyInputWidgetCustomFunctionType.KEY_FUNC_RETURN_TO_PREVIOUS_LEVEL, NccKeyInputWidgetCustomFunctionType.KEY_FUNC_SHORT_ON_LONG_OFF_RTP, NccKeyInputWidgetCustomFunctionType.KEY_FUNC_ON_OFF_RTP, NccKeyInputWidgetCustomFunctionType.KEY_FUNC_USER_LEVEL_OFF_ON_RAMP, NccKeyInputWidgetCustomFunctionType.KEY_FUNC_USER_LEVEL_ON_RAMP_OFF_RTL, NccKeyInputWidgetCustomFunctionType.KEY_FUNC_USER_LEVEL_UP, NccKeyInputWidgetCustomFunctionType.KEY_FUNC_USER_LEVEL_DOWN, NccKeyInputWidgetCustomFunctionType.KEY_FUNC_CUSTOM, NccKeyInputWidgetCustomFunctionType.KEY_FUNC_CUSTOM_PTP, NccKeyInputWidgetCustomFunctionType.KEY_FUNC_CUSTOM_OFF_ON_PTP, NccKeyInputWidgetCustomFunctionType.KEY_FUNC_CUSTOM_ON_LONG_OFF_SHORT_PTP });

        /// <summary>
        /// The applications and network observables are passed straight to the group. The events
        /// collection is kept and searched each time the key function changes.
        /// </summary>
        public NccKeyInputWidgetLighting(
            int widgetIndex,
            BasePropertyEditorObject parentObject,
            IObservable<IChangeSet<CbusObservableApplication>> applications,
            IObservable<Network?> networkObservable, ReadOnlyObservableCollection<NccKeyInputCustomFunctionEventsSection> functionEventsObservableCollection)
            : base(widgetIndex, parentObject)
        {
            // The services come from the Splat locator. The null-forgiving operator means a
            // missing registration is not caught here; it only shows up later when the field is
            // used.
            networkService = Splat.Locator.Current.GetService<INetworkService>()!;
            dialogService = Splat.Locator.Current.GetService<IDialogService>()!;
            schedulerService = Splat.Locator.Current.GetService<ISchedulerService>()!;
            // The paste handler needs all three services, so it is created after they are resolved
            // and before anything can trigger OnApplicationIndexChanged, which uses it.
            this.PasteHandler = new PEPasteHandler(networkService, dialogService, schedulerService);

            // The group gets the same observables and services, so its application and group
            // choices follow the network being edited.
            group = new CbusObservableApplicationGroup(networkObservable, applications, schedulerService, networkService, dialogService);
            group.BindIsModifiedTo(this);
            // Buffer(2, 1) emits overlapping pairs, so each change reaches the handler as
            // (previous, current). The first value alone is not emitted, so the initial
            // application index never starts the handler. Errors in the stream are logged instead
            // of being thrown.
            this.Group.WhenAnyValue(x => x.ApplicationIndex)
                .Buffer(2, 1)
                .Subscribe(
                    bfr => this.OnApplicationIndexChanged(bfr[0], bfr[1]),
                    ex => Log.Error(ex)
                );

            // Must be assigned before the next subscription, because WhenAnyValue emits the
            // current KeyFunction at once and the selector reads this collection.
            customFunctionEventSectionCollection = functionEventsObservableCollection;

            // Picks the events section whose CustomFunctionIndex equals the key function cast to
            // int; FirstOrDefault yields null when none matches, and
            // GetCustomFunctionPropertyVisibility then hides the custom-only properties.
            this.WhenAnyValue(x => x.KeyFunction).WhereNotNull().Select(t => customFunctionEventSectionCollection.FirstOrDefault(x => x.CustomFunctionIndex == (int)t)).BindTo(this, x => x.CustomFunctionEvents);

            // GetPropertyVisibility depends on KeyFunction, so every property it rules on is
            // re-announced, which makes the grid ask again whether each one is shown.
            this.WhenAnyValue(x => x.KeyFunction).Subscribe(
                x =>
                {
                    this.RaisePropertyChanged(nameof(this.RampRate));
                    this.RaisePropertyChanged(nameof(this.RampRateOff));
                    this.RaisePropertyChanged(nameof(this.PresetLevel));
                    this.RaisePropertyChanged(nameof(this.ExpiryLevel));
                    this.RaisePropertyChanged(nameof(this.ExpiryRampRate));
                    this.RaisePropertyChanged(nameof(this.TimerValueDuration));
                    this.RaisePropertyChanged(nameof(this.NudgeLevel));
                    this.RaisePropertyChanged(nameof(this.UseTimerFlash));
                    this.RaisePropertyChanged(nameof(this.CustomFunctionEvents));

                    // Only one key function has a side effect. During InitialiseFromBucket the key
                    // function is set before byte 6 is read, so a preset level stored in the
                    // bucket still replaces the 255 forced here.
                    switch (x)
                    {
                        // presets
                        case NccKeyInputWidgetCustomFunctionType.KEY_FUNC_SHORT_ON_LONG_OFF_RTP:
                            // Selecting short-on/long-off-RTP sets the preset level to 255, the
                            // same value the default bucket uses for byte 6.
                            this.PresetLevel = 255;
                            break;
                        default:
                            break;
                    }
                });

            // When any of the four press and release events changes, the properties whose
            // visibility GetCustomFunctionPropertyVisibility derives from those events are
            // re-announced so the grid checks them again.
            this.WhenAnyValue(x => x.CustomFunctionEvents.ShortPress, x => x.CustomFunctionEvents.LongPress, x => x.CustomFunctionEvents.ShortRelease, x => x.CustomFunctionEvents.LongRelease).Subscribe(
                    x =>
                    {
                        this.RaisePropertyChanged(nameof(this.RampRate));
                        this.RaisePropertyChanged(nameof(this.PresetLevel));
                        this.RaisePropertyChanged(nameof(this.TimerValueDuration));
                        this.RaisePropertyChanged(nameof(this.ExpiryLevel));
                        this.RaisePropertyChanged(nameof(this.ExpiryRampRate));
                        this.RaisePropertyChanged(nameof(this.UseTimerFlash));
                    });

            // The option lists are filled here once, so later calls to
            // GetStandardValuesForProperty return the same collection instances.
            this.InitialiseExpiryLevels();
            this.InitialiseRampRates();

            // The parent's network address and project name are mirrored here because
            // OnApplicationIndexChanged and the paste and create calls use them for every lookup.
            parentObject.WhenAnyValue(x => x.NetworkAddress)
                .BindTo(this, x => x.NetworkAddress);
            parentObject.WhenAnyValue(x => x.CurrentProjectName)
                .BindTo(this, x => x.CurrentProjectName);
        }

        /// <summary>
        /// Hidden from the grid; it is used only by OnApplicationIndexChanged to copy groups from
        /// the previous application into the new one.
        /// </summary>
        [Browsable(false)]
        public PEPasteHandler PasteHandler { get; private set; }

        /// <summary>
        /// Gets or sets group.
        /// </summary>
        [Browsable(true)]
        [DisplayAttribute(
            Name = nameof(PropertyEditor.WidgetType_Group),
            Description = nameof(PropertyEditor.WidgetType_Group),
            ResourceType = typeof(PropertyEditor),
            Order = 1)]
        [EditorAttribute(typeof(Editors.ObservableApplicationGroupCustomPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
        public CbusObservableApplicationGroup Group
        {
            get => this.group;
            // SetPropertyIfChanged sends a change notification only when the new value differs,
            // and the other settable properties of this class behave the same way.
            set => this.SetPropertyIfChanged(ref this.group, value);
        }

        /// <summary>
        /// Gets or sets Preset Level.
        /// </summary>
        [Browsable(true)]
        [DisplayAttribute(
            Name = nameof(PropertyEditor.WidgetType_PresetLevel),
            Description = nameof(PropertyEditor.WidgetType_PresetLevel),
            ResourceType = typeof(PropertyEditor),
            Order = 2)]
        [EditorAttribute(typeof(Editors.LevelSliderCustomEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
        public int PresetLevel
        {
            get => this.presetLevel;
            set => this.SetPropertyIfChanged(ref this.presetLevel, value);
        }

        /// <summary>
        /// Gets or sets Nudge Level.
        /// </summary>
        [Browsable(true)]
        [DisplayAttribute(
            Name = nameof(PropertyEditor.WidgetType_NudgeLevel),
            Description = nameof(PropertyEditor.WidgetType_NudgeLevel),
            ResourceType = typeof(PropertyEditor),
            Order = 3)]
        [EditorAttribute(typeof(Editors.LevelSliderCustomEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
        public int NudgeLevel
        {
            // An alias of PresetLevel: nudging and preset functions share bucket byte 6, and
            // GetPropertyVisibility shows at most one of the two for a given key function.
            get => this.PresetLevel;
            set => this.PresetLevel = value;
        }

        /// <summary>
        /// Gets or sets Ramp Rate.
        /// </summary>
        [Browsable(true)]
        [DisplayAttribute(
            Name = nameof(PropertyEditor.WidgetType_RampRate),
            Description = nameof(PropertyEditor.WidgetType_RampRate),
            ResourceType = typeof(PropertyEditor),
            Order = 4)]
        [EditorAttribute(typeof(Editors.CustomComboBoxPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
        public int RampRate
        {
            get => this.rampRate;
            set => this.SetPropertyIfChanged(ref this.rampRate, value);
        }

        /// <summary>
        /// Gets or sets Ramp Rate Off.
        /// </summary>
        [Browsable(true)]
        [DisplayAttribute(
            Name = nameof(PropertyEditor.WidgetType_RampRateOff),
            Description = nameof(PropertyEditor.WidgetType_RampRateOff),
            ResourceType = typeof(PropertyEditor),
            Order = 4)]
        [EditorAttribute(typeof(Editors.CustomComboBoxPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
        public int RampRateOff
        {
            // An alias of RampRate. It is shown in place of RampRate for the on/off-RTP key
            // function, and writing it changes the value RampRate returns.
            get => this.RampRate;
            set => this.RampRate = value;
        }

        /// <summary>
        /// The time stepper takes its limits from ITimerStepperControlOptions below, which caps
        /// this value at 65534 seconds to match the range that InitialiseFromBucket accepts.
        /// </summary>
        [Browsable(true)]
        [DisplayAttribute(
           Name = nameof(PropertyEditor.WidgetType_Duration),
           Description = nameof(PropertyEditor.WidgetType_Duration),
           ResourceType = typeof(PropertyEditor),
           Order = 4)]
        [EditorAttribute(typeof(TimeStepperHourPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
        public TimeSpan TimerValueDuration { get => this.timerValueDuration; set => this.SetPropertyIfChanged(ref this.timerValueDuration, value); }

        /// <summary>
        /// Gets or sets Expiry Level.
        /// </summary>
        [Browsable(true)]
        [DisplayAttribute(
            Name = nameof(PropertyEditor.WidgetType_ExpiryLevel),
            Description = nameof(PropertyEditor.WidgetType_ExpiryLevel),
            ResourceType = typeof(PropertyEditor),
            Order = 5)]
        [EditorAttribute(typeof(Editors.CustomComboBoxPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
        public int ExpiryLevel
        {
            get => this.expiryLevel;
            set => this.SetPropertyIfChanged(ref this.expiryLevel, value);
        }

        /// <summary>
        /// Gets or sets Expiry Ramp Rate.
        /// </summary>
        [Browsable(true)]
        [DisplayAttribute(
            Name = nameof(PropertyEditor.WidgetType_ExpiryRampRate),
            Description = nameof(PropertyEditor.WidgetType_ExpiryRampRate),
            ResourceType = typeof(PropertyEditor),
            Order = 6)]
        [EditorAttribute(typeof(Editors.CustomComboBoxPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
        public int ExpiryRampRate
        {
            get => this.expiryRampRate;
            set => this.SetPropertyIfChanged(ref this.expiryRampRate, value);
        }

        [Browsable(true)]
        [DisplayAttribute(
            Name = nameof(PropertyEditor.WidgetType_EnableTimerFlash),
            Description = nameof(PropertyEditor.WidgetType_EnableTimerFlash),
            ResourceType = typeof(PropertyEditor),
            Order = 7
        )]
        public bool UseTimerFlash { get => this.useTimerFlash; set => this.SetPropertyIfChanged(ref this.useTimerFlash, value); }

        /// <summary>
        /// Has no change notification of its own; the constructor binds it from the events
        /// collection and raises its change explicitly when the key function changes.
        /// </summary>
        [Browsable(true)]
        [DisplayAttribute(
            Name = nameof(PropertyEditor.WidgetType_CustomFunction),
            Description = nameof(PropertyEditor.WidgetType_CustomFunction),
            ResourceType = typeof(PropertyEditor),
            Order = 10
        )]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        [IsExpanded(true)]
        public NccKeyInputCustomFunctionEventsSection CustomFunctionEvents { get; set; }

        /// <summary>
        /// Gives an upper limit only for TimerValueDuration. 65534 seconds equals 0xFFFE, the
        /// largest two-byte value InitialiseFromBucket accepts, so any duration set in the grid can
        /// be loaded back. Other names get null.
        /// </summary>
        TimeSpan? ITimerStepperControlOptions.Maximum(string timerStepperOptionName)
        {
            switch (timerStepperOptionName)
            {
                case nameof(this.TimerValueDuration):
                    return TimeSpan.FromSeconds(65534);
                default:
                    return null;
            }
        }

        /// <summary>
        /// The lower limit is zero for the timer duration; other names get null, as in Maximum.
        /// </summary>
        TimeSpan? ITimerStepperControlOptions.Minimum(string timerStepperOptionName)
        {
            switch (timerStepperOptionName)
            {
                case nameof(this.TimerValueDuration):
                    return TimeSpan.Zero;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Runs for every change of application index made outside loading. If the selected group does not exist in the
        /// new application, the user is asked whether to create it. If the user declines, the group
        /// selection is cleared to 255.
        /// </summary>
        private async void OnApplicationIndexChanged(int previousAppIndex, int currentAppIndex)
        {
            // InitialiseFromBucket and InitializeFromWidget set this flag while they write the
            // application index, so loading saved data never prompts the user or changes the
            // group.
            if (this.Group.IsInitialising)
            {
                return;
            }

            // The method is async void, so an exception it did not catch would not reach any
            // caller; everything after the initialising check is caught and logged.
            try
            {
            // Maps the 1-based index to the application address by searching the group's item
            // source; an index with no entry gives null.
            var previousAppAddress = this.Group.SelectedAppIndexItemSource.FirstOrDefault(x => x.Index.Equals(previousAppIndex))?.Address;
            var currentAppAddress = this.Group.SelectedAppIndexItemSource.FirstOrDefault(x => x.Index.Equals(currentAppIndex))?.Address;

            // If either index does not map to an application, there is nothing to compare, so the
            // selection is left as it is.
            if (!previousAppAddress.HasValue || !currentAppAddress.HasValue)
            {
                return;
            }

            // 255 is the value this class uses for no group selected, so there is no group to
            // carry over.
            if (this.Group.SelectedGroupAddress == 255)
            {
                return;
            }

            var newApplication = this.networkService.LookupApplication(this.NetworkAddress, currentAppAddress.Value);
            // The new application is missing from the service's lookup; this is logged and the
            // selection is left unchanged.
            if (newApplication == null)
            {
                Log.Warn($"C-Bus application {currentAppAddress.Value} not found in cache for index {currentAppIndex}");
                return;
            }

            // Checks whether the new application already holds a group with the selected address;
            // if so, the selection is still valid and nothing more is done.
            var isGroupAvailableInCurrentSelectedApplication = newApplication.ObservableGroupsCache.Items.Any(group => group.Address.Equals(this.Group.SelectedGroupAddress));

            if (!isGroupAvailableInCurrentSelectedApplication)
            {
                // Execution waits here for the dialog; the captured context is kept because the
                // lines after it set bound properties.
                var usersChoice = await this.IsUserWillingToCreateGroup(newApplication.Name);

                if (!usersChoice)
                {
                    // The user declined, so the selection is cleared rather than pointing at a
                    // group that does not exist in the new application.
                    this.Group.SelectedGroupAddress = 255;
                    return;
                }

                // A one-element array, so the filter below can tell whether the single address was
                // found after creating or pasting.
                var missingGroups = new[] { this.Group.SelectedGroupAddress };

                // previousAppAddress was checked for a value above, so the conversion gets a
                // non-null value.
                var previousApplication = this.networkService.LookupApplication(this.NetworkAddress, Convert.ToInt32(previousAppAddress));

                // Without a previous application there is no group data to copy, so a new group is
                // created with a name built from the addresses instead.
                if (previousApplication == null)
                {
                    // The groupAddress parameter is not used; the name is always built from the
                    // new application address and the currently selected group address.
                    string GetCreateName(int groupAddress)
                    {
                        var groupName =
                           GetFormattedGroupName(currentAppAddress.Value, this.Group.SelectedGroupAddress);
                        // If the formatted name is already taken in that application, "(1)" is
                        // appended once; the amended name is not checked again.
                        if (this.networkService.GroupNameExists(this.NetworkAddress, currentAppAddress.Value, groupName))
                        {
                            groupName += "(1)";
                        }

                        return groupName;
                    }

                    var groupName = GetCreateName(this.Group.SelectedGroupAddress);
                    await this.networkService.CreateGroupAsync(this.NetworkAddress, currentAppAddress.Value, this.Group.SelectedGroupAddress, groupName);
                }
                else
                {
                    // Builds paste data holding only the selected group as it is defined in the
                    // previous application, for the current project and network.
                    var pastedata = new CommissionPaste(CBusDataFactory.CreateGroupsDataObject(this.CurrentProjectName, this.NetworkAddress, previousApplication.Address, missingGroups.ToList()));

                    // Pastes that group into the new application, with the range 0..254 passed to
                    // the handler; continuing on the captured context keeps the following property
                    // updates on the same context.
                    await this.PasteHandler.PasteGroupsForPEApplicationChange(
                            this.NetworkAddress,
                            newApplication.Address,
                            0..254,
                            pastedata).ConfigureAwait(true);
                }

                // Check by getting new list as may not be in network service cache yet
                var groupsInCurrentSelectedApplication =
                    await this.networkService.GetGroupsAsync(this.CurrentProjectName, this.NetworkAddress, newApplication.Address, missingGroups).ConfigureAwait(true);
                // After this, missingGroups is empty if the freshly fetched groups contain the
                // address, or still holds that address if they do not.
                missingGroups = missingGroups.Where(x => !groupsInCurrentSelectedApplication.Select(g => g.Address).Contains(x)).ToArray();

                if (!missingGroups.Contains(this.Group.SelectedGroupAddress))
                {
                    // The address did not change but now refers to a group that exists, so its
                    // change is raised to make bound views show it again.
                    this.Group.RaisePropertyChanged(nameof(CbusObservableApplicationGroup.SelectedGroupAddress));
                }

                // This checks the freshly fetched groups. If the address is still absent there, the
                // selection is cleared to 255.
                var isNoGroupsAvailableAfterChange = missingGroups.Contains(this.Group.SelectedGroupAddress);

                // Creating or pasting did not produce the group, so the selection is cleared the
                // same way as when the user declines.
                if (isNoGroupsAvailableAfterChange)
                {
                    this.Group.SelectedGroupAddress = 255;
                }

            }
            }
            catch (Exception ex)
            {
                // Any failure in the lookups, dialog, create or paste is only logged, and the
                // selection keeps whatever value it had reached.
                Log.Error(ex);
            }
        }

        /// <summary>
        /// Shows a Yes/No confirmation naming the new application, with Yes as the default button;
        /// only an explicit Yes returns true, so closing the dialog any other way counts as no.
        /// </summary>
        private async Task<bool> IsUserWillingToCreateGroup(string newApplicationName)
        {
            var dialogResult = await this.dialogService.ShowCustomDialogAsync(
                                                                          Common.Confirmation,
                                                                          PropertyEditor.AddMissingGroupsCaption,
                                                                       string.Format(PropertyEditor.AddMissingGroupsDescription, newApplicationName),
                                                                          new[] { DialogButton.Yes, DialogButton.No },
                                                                          DialogButton.Yes,
                                                                          DialogType.Confirmation,
                                                                          null).ConfigureAwait(true);
            return dialogResult.Reason == DialogReason.Yes;
        }

        /// <summary>
        /// The -1 entry is added first so it appears at the top; -1 is also the only negative value
        /// InitialiseFromBucket keeps for the expiry level.
        /// </summary>
        private void InitialiseExpiryLevels()
        {
            this.expiryLevels.Clear();
            this.expiryLevels.Add(new KeyValueSelectionPair { SelectedValue = -1, DisplayValue = PropertyEditor.WidgetType_ReturnToPreviousLevel });
            this.expiryLevels.AddRange(ComboBoxItemsHelper.MakeAlternateDefaultPercentageOptions());
        }

        private void InitialiseRampRates()
        {
            this.rampRates.Clear();
            // The values 0 to 15 are exactly the range of one nibble of bucket byte 7. The display
            // texts are fixed strings rather than localised resources.
            this.rampRates.Add(new KeyValueSelectionPair { SelectedValue = 0, DisplayValue = "Instant" });
            this.rampRates.Add(new KeyValueSelectionPair { SelectedValue = 1, DisplayValue = "4 seconds" });
            this.rampRates.Add(new KeyValueSelectionPair { SelectedValue = 2, DisplayValue = "8 seconds" });
            this.rampRates.Add(new KeyValueSelectionPair { SelectedValue = 3, DisplayValue = "12 seconds" });
            this.rampRates.Add(new KeyValueSelectionPair { SelectedValue = 4, DisplayValue = "20 seconds" });
            this.rampRates.Add(new KeyValueSelectionPair { SelectedValue = 5, DisplayValue = "30 seconds" });
            this.rampRates.Add(new KeyValueSelectionPair { SelectedValue = 6, DisplayValue = "40 seconds" });
            this.rampRates.Add(new KeyValueSelectionPair { SelectedValue = 7, DisplayValue = "60 seconds" });
            this.rampRates.Add(new KeyValueSelectionPair { SelectedValue = 8, DisplayValue = "90 seconds" });
            this.rampRates.Add(new KeyValueSelectionPair { SelectedValue = 9, DisplayValue = "2 minutes" });
            this.rampRates.Add(new KeyValueSelectionPair { SelectedValue = 10, DisplayValue = "3 minutes" });
            this.rampRates.Add(new KeyValueSelectionPair { SelectedValue = 11, DisplayValue = "5 minutes" });
            this.rampRates.Add(new KeyValueSelectionPair { SelectedValue = 12, DisplayValue = "7 minutes" });
            this.rampRates.Add(new KeyValueSelectionPair { SelectedValue = 13, DisplayValue = "10 minutes" });
            this.rampRates.Add(new KeyValueSelectionPair { SelectedValue = 14, DisplayValue = "15 minutes" });
            this.rampRates.Add(new KeyValueSelectionPair { SelectedValue = 15, DisplayValue = "17 minutes" });
        }

        /// <summary>
        /// Default layout of the 14 bucket values, read by InitializeFromWidget through
        /// InitialiseFromBucket. Worked through InitialiseFromBucket: bytes 2 and 3 give 44 | (1
        /// &lt;&lt; 8) = 300 seconds; byte 7 value 2 gives ramp rate 2 (8 seconds) and expiry ramp
        /// rate 0 (Instant); byte 8 value 4 gives application index (4 &amp; 3) + 1 = 1 and timer
        /// flash (4 &amp; 4) &gt;&gt; 2 = 1, that is on.
        /// </summary>
        protected override void PopulateBucketWithDefault()
        {
            this.InitialWidgetPropertyStructBucket = new int[]
            {
                255,  // group
                8,    // key function
                44,   // timer value low byte
                1,    // timer value high byte
                0,    // expiry level low byte
                0,    // expiry level high byte
                255,  // preset level
                2,    // ramp rate 8 seconds, expiry ramp rate instant
                4,    // application index 1, timer flash on
                255,  // UNUSED
                255,  // UNUSED
                255,  // UNUSED
                255,  // UNUSED
                255,  // UNUSED
            };
        }

        /// <summary>
        /// Reads bytes 0 to 8 of the bucket; the array must hold at least nine entries or the
        /// indexing throws. Each field that is out of range is replaced by a fallback and logged
        /// instead of failing the whole load.
        /// </summary>
        public override void InitialiseFromBucket(int[] bucket)
        {
            base.InitialiseFromBucket(bucket);

            // Byte 0: Group
            int newSelectedGroupAddress = 0xFF;

            // A group address outside 0 to 255 falls back to 255, no selection. The value is kept
            // in a local and applied only after the application index is set, so both change
            // together inside the initialising window.
            if (!(bucket[0] < 0 || bucket[0] > 0xFF))
            {
                newSelectedGroupAddress = bucket[0];
            }
            else
            {
                Log.Warn($"{nameof(InitialiseFromBucket)} failed init bucket {nameof(Group.SelectedGroupAddress)} parse {bucket[0]}");
            }

            // Byte 1: Button Behaviour Function
            if (NccKeyInputWidgetCustomFunctionTypeHelper.TryParseFromInt(bucket[1], out var value))
            {
                // A code that parses but is not a lighting function, or one that does not parse,
                // falls back to KEY_FUNC_STRUCT_ADDRESS, so KeyFunction always ends up in
                // ValidKeyFunctions.
                this.KeyFunction = ValidKeyFunctions.Contains(value) ? value : NccKeyInputWidgetCustomFunctionType.KEY_FUNC_STRUCT_ADDRESS;
            }
            else
            {
                this.KeyFunction = NccKeyInputWidgetCustomFunctionType.KEY_FUNC_STRUCT_ADDRESS;
                Log.Warn($"{nameof(InitialiseFromBucket)} failed init bucket {nameof(this.KeyFunction)} parse {bucket[1]}");
            }

            // Notifies KeyFunction listeners explicitly whether or not the setter did, so the
            // visibility re-announcements in the constructor run for the loaded value.
            this.RaisePropertyChanged(nameof(this.KeyFunction));

            // Byte 2 & 3 Timer Value
            var timeSpanRaw = bucket[2] | (bucket[3] << 8);
            // Little-endian, low byte first. Example: bytes 44 and 1 give 44 + 256 = 300 seconds;
            // bytes 255 and 255 give 65535, which is above 0xFFFE, so the duration becomes zero
            // and a warning is logged.
            if (!(timeSpanRaw < 0 || timeSpanRaw > 0xFFFE))
            {
                this.TimerValueDuration = TimeSpan.FromSeconds(timeSpanRaw);
            }
            else
            {
                this.TimerValueDuration = TimeSpan.Zero;
                Log.Warn($"{nameof(InitialiseFromBucket)} failed init bucket {nameof(this.TimerValueDuration)} parse {bucket[2]} and {bucket[3]}");
            }

            // Byte 4 & 5 Expiry Level
            var expiryLevel = (short)(bucket[4] | (bucket[5] << 8));
            // The cast to short makes the two bytes a signed 16-bit value: 0xFF, 0xFF gives
            // 0xFFFF, which becomes -1 and is kept as return to previous level. Values below -1 or
            // above 255 fall back to 0.
            if (!(expiryLevel < -1 || expiryLevel > 255))
            {
                if (expiryLevel == -1)
                {
                    ExpiryLevel = expiryLevel;
                }
                else
                {
                    // Values from 0 to 255 are passed through
                    // DaliLevelHelper.CbusLevelToNormalisedCbusLevel before being stored; only -1
                    // is stored unchanged.
                    ExpiryLevel = DaliLevelHelper.CbusLevelToNormalisedCbusLevel(expiryLevel, false);
                }
            }
            else
            {
                ExpiryLevel = 0;
                Log.Warn($"{nameof(InitialiseFromBucket)} failed init bucket {nameof(this.ExpiryLevel)} parse {bucket[4]} and {bucket[5]}");
            }

            // Byte 6 Preset Level & Nudge Level
            if (!(bucket[6] < 0 || bucket[6] > 255))
            {
                // Sets the shared preset and nudge value. It is assigned after KeyFunction, so it
                // replaces the 255 that the key function subscription may have just set.
                PresetLevel = bucket[6];
            }
            else
            {
                PresetLevel = 0;
                Log.Warn($"{nameof(InitialiseFromBucket)} failed init bucket {nameof(this.PresetLevel)} and {nameof(this.NudgeLevel)} parse {bucket[6]}");
            }

            // Byte 7 low nibble Ramp Rate type
            var rampRate = bucket[7] & 0b1111;
            // Masking with 0b1111 always yields 0 to 15, so the bucket's low nibble is used as is.
            // Example: byte 7 value 0x32 gives ramp rate 2.
            if (!(rampRate < 0 || rampRate > 15))
            {
                RampRate = rampRate;
            }
            else
            {
                RampRate = 0;
                Log.Warn($"{nameof(InitialiseFromBucket)} failed init bucket {nameof(this.RampRate)} parse {bucket[7]}");
            }

            // Byte 7 high nibble Expiry Ramp Rate
            var expiryRampRate = (bucket[7] & 0b11110000) >> 4;
            // The same 0x32 gives (0x32 & 0xF0) >> 4 = 3, so the expiry ramp rate is 3.
            if (!(expiryRampRate < 0 || expiryRampRate > 15))
            {
                ExpiryRampRate = expiryRampRate;
            }
            else
            {
                ExpiryRampRate = 0;
                Log.Warn($"{nameof(InitialiseFromBucket)} failed init bucket {nameof(this.ExpiryRampRate)} parse {bucket[7]}");
            }

            // Byte 8 low nibble App Index
            this.Group.IsInitialising = true;
            // The two low bits give 0 to 3, stored one higher as 1 to 4. Example: byte 8 value 4
            // gives (4 & 3) + 1 = 1.
            int applicationIndex = (bucket[8] & 0b11) + 1;

            if (!(applicationIndex < 1 || applicationIndex > 4))
            {
                this.Group.ApplicationIndex = applicationIndex;
            }
            else
            {
                this.Group.ApplicationIndex = 1;
                Log.Warn($"{nameof(InitialiseFromBucket)} failed init bucket {nameof(this.Group.ApplicationIndex)} parse {bucket[8]}");
            }

            // The group address is applied while the flag is still set, after the application
            // index, so OnApplicationIndexChanged neither prompts nor clears it.
            this.Group.SelectedGroupAddress = newSelectedGroupAddress;
            // From here on, application index changes made by the user start the group check
            // again.
            this.Group.IsInitialising = false;

            // Byte 8 Use Timer Flash
            var useTimerFlashInt = (bucket[8] & 0b100) >> 2;
            // Bit 2 of byte 8; example value 4 gives (4 & 0b100) >> 2 = 1, so the flash is on.
            this.UseTimerFlash = useTimerFlashInt == 1;
        }

        /// <summary>
        /// Sets up this widget when it replaces another one: defaults first, then the base class's
        /// copy, then any settings the old widget shares through the property interfaces, and last
        /// the key function, so each later step overrides an earlier one.
        /// </summary>
        public override void InitializeFromWidget(BaseNccKeyInputWidget oldWidget)
        {
            // Loads the default bucket, so settings the old widget does not have keep their
            // default values.
            this.InitialiseFromBucket(this.InitialWidgetPropertyStructBucket);
            base.InitializeFromWidget(oldWidget);
            // The application index and group address are copied under the initialising flag so
            // the change of application does not start the group dialog.
            if (oldWidget is IGroupWidgetProperty groupWidget)
            {
                this.Group.IsInitialising = true;
                this.Group.ApplicationIndex = groupWidget.Group.ApplicationIndex;
                this.Group.SelectedGroupAddress = groupWidget.Group.SelectedGroupAddress;
                this.Group.IsInitialising = false;
            }

            // Timer settings are copied only from widgets that offer all four through
            // ILightingTimerWidgetProperty.
            if (oldWidget is ILightingTimerWidgetProperty lightingTimerWidget)
            {
                this.TimerValueDuration = lightingTimerWidget.TimerValueDuration;
                this.ExpiryLevel = lightingTimerWidget.ExpiryLevel;
                this.ExpiryRampRate = lightingTimerWidget.ExpiryRampRate;
                this.UseTimerFlash = lightingTimerWidget.UseTimerFlash;
            }

            if (oldWidget is IPresetLevelWidgetProperty presetLevelWidget)
            {
                this.PresetLevel = presetLevelWidget.PresetLevel;
            }

            if (oldWidget is IRampRateWidgetProperty rampRateWidget)
            {
                this.RampRate = rampRateWidget.RampRate;
            }

            // A key function that is not valid for lighting becomes KEY_FUNC_STRUCT_ADDRESS,
            // matching the fallback used when loading from a bucket.
            this.KeyFunction = ValidKeyFunctions.Contains(oldWidget.KeyFunction) ? oldWidget.KeyFunction : NccKeyInputWidgetCustomFunctionType.KEY_FUNC_STRUCT_ADDRESS;
            this.RaisePropertyChanged(nameof(this.KeyFunction));
            // Packs the final values again; the returned array is not used here.
            this.SerialiseToBucket();
        }

        /// <summary>
        /// Starts from the base class's array and overwrites bytes 0 to 8 in the layout
        /// InitialiseFromBucket reads, so serialising and loading again returns the same values for
        /// in-range properties.
        /// </summary>
        public override int[] SerialiseToBucket()
        {
            var bucket = base.SerialiseToBucket();

            // Byte 0: Group
            bucket[0] = this.Group.SelectedGroupAddress;

            // Byte 1: Button Behaviour Function
            bucket[1] = (int)this.KeyFunction;

            // Byte 2 & 3 Timer Value
            var timeSpan = (int)this.TimerValueDuration.TotalSeconds;
            // Little-endian split of whole seconds: 300 becomes 44 and 1. The Maximum limit of
            // 65534 keeps the value within these two bytes.
            bucket[2] = timeSpan & 0xFF;
            bucket[3] = (timeSpan >> 8) & 0xFF;

            // Byte 4 & 5 Expiry Level
            var expiryLevel = this.ExpiryLevel;
            // -1 becomes 0xFF and 0xFF, because the right shift keeps the sign;
            // InitialiseFromBucket reads that pair back as -1.
            bucket[4] = expiryLevel & 0xFF;
            bucket[5] = (expiryLevel >> 8) & 0xFF;

            // Byte 6 Preset Level / Nudge Level
            var presetLevel = this.PresetLevel;
            bucket[6] = presetLevel;

            // Byte 7 low nibble Ramp Rate, high nibble Expiry Ramp Rate
            var rampRate = this.RampRate;
            var expiryRampRate = this.ExpiryRampRate;
            // Expiry ramp rate goes to the high nibble and ramp rate to the low one; 3 and 2 give
            // (3 << 4) | 2 = 0x32. Each is masked to four bits first, so larger values lose their
            // upper bits.
            bucket[7] = (((expiryRampRate & 0b1111) << 4) | rampRate & 0b1111) & 0xFF;

            // Byte 8 low nibble App Index
            int applicationIndex = this.Group.ApplicationIndex - 1;

            // Byte 8 Use Timer Flash
            var useTimerFlashInt = this.UseTimerFlash ? 1 : 0;

            // Timer flash goes to bit 2 and the zero-based application index to bits 0 and 1:
            // flash on with index 1 gives (1 << 2) | 0 = 4, the default byte 8.
            bucket[8] = ((useTimerFlashInt << 2) | applicationIndex & 0b11) & 0xFF;

            return bucket;
        }

        /// <summary>
        /// Decides the visibility of a property for the custom key functions only: the property is
        /// shown if at least one of the four press and release events uses it. Every other key
        /// function, a null events section, or a property name not listed here gives false.
        /// </summary>
        public bool GetCustomFunctionPropertyVisibility(string propertyname)
        {
            if (this.KeyFunction != NccKeyInputWidgetCustomFunctionType.KEY_FUNC_CUSTOM
                && this.KeyFunction != NccKeyInputWidgetCustomFunctionType.KEY_FUNC_CUSTOM_PTP
                && this.KeyFunction != NccKeyInputWidgetCustomFunctionType.KEY_FUNC_CUSTOM_OFF_ON_PTP
                && this.KeyFunction != NccKeyInputWidgetCustomFunctionType.KEY_FUNC_CUSTOM_ON_LONG_OFF_SHORT_PTP)
            {
                return false;
            }

            var customFunctionEvents = CustomFunctionEvents;

            if (customFunctionEvents == null)
            {
                return false;
            }
            // The four events are checked in the same way; the first event that matches returns
            // true straight away.
            var funcitonEvents = new[]
            {
                customFunctionEvents.ShortPress,
                customFunctionEvents.LongPress,
                customFunctionEvents.ShortRelease,
                customFunctionEvents.LongRelease,
            };

            foreach (var functionEvent in funcitonEvents)
            {
                switch (propertyname)
                {
                    // The ramp rate is shown when any event switches on, steps on, ramps on or
                    // sets a preset level.
                    case nameof(RampRate):
                        switch (functionEvent)
                        {
                            case NccKeyInputWidgetMicroFunctionType.KEY_FUNC_ON:
                            case NccKeyInputWidgetMicroFunctionType.KEY_FUNC_FORCED_ON:
                            case NccKeyInputWidgetMicroFunctionType.KEY_FUNC_PANIC_ON:
                            case NccKeyInputWidgetMicroFunctionType.KEY_FUNC_STEP_ON:
                            case NccKeyInputWidgetMicroFunctionType.KEY_FUNC_RAMPING_ON:
                            case NccKeyInputWidgetMicroFunctionType.KEY_FUNC_PRESET_LEVEL:
                                return true;
                            default:
                                break;
                        }
                        break;
                    // The preset level is shown for events that set or restore a user level or a
                    // preset level.
                    case nameof(PresetLevel):
                        switch (functionEvent) // Preset Level
                        {
                            case NccKeyInputWidgetMicroFunctionType.KEY_FUNC_USER_LEVEL_ON:
                            case NccKeyInputWidgetMicroFunctionType.KEY_FUNC_PRESET_LEVEL:
                            case NccKeyInputWidgetMicroFunctionType.KEY_FUNC_USER_LEVEL_OFF_ON_RAMP: // Key Off With Load Level On With Ramp
                                return true;
                            default:
                                break;
                        }
                        break;
                    // The four timer properties share one rule: each is shown when any event sets
                    // the timer or turns it on.
                    case nameof(TimerValueDuration):
                        switch (functionEvent) // UI Timer Duration
                        {
                            case NccKeyInputWidgetMicroFunctionType.KEY_FUNC_SET_TIMER:
                            case NccKeyInputWidgetMicroFunctionType.KEY_FUNC_TIMER_ON:
                                return true;
                            default:
                                break;
                        }
                        break;
                    case nameof(ExpiryLevel):
                        switch (functionEvent) // UI Timer Expiry Level
                        {
                            case NccKeyInputWidgetMicroFunctionType.KEY_FUNC_SET_TIMER:
                            case NccKeyInputWidgetMicroFunctionType.KEY_FUNC_TIMER_ON:
                                return true;
                            default:
                                break;
                        }
                        break;
                    case nameof(ExpiryRampRate):
                        switch (functionEvent) // UI Timer Expiry Ramp Rate
                        {
                            case NccKeyInputWidgetMicroFunctionType.KEY_FUNC_SET_TIMER:
                            case NccKeyInputWidgetMicroFunctionType.KEY_FUNC_TIMER_ON:
                                return true;
                            default:
                                break;
                        }
                        break;
                    case nameof(UseTimerFlash):
                        switch (functionEvent) // UI Timer Use Flash Warning
                        {
                            case NccKeyInputWidgetMicroFunctionType.KEY_FUNC_SET_TIMER:
                            case NccKeyInputWidgetMicroFunctionType.KEY_FUNC_TIMER_ON:
                                return true;
                            default:
                                break;
                        }
                        break;
                }
            }

            return false;
        }

        /// <summary>
        /// Rules on the lighting properties by key function and hands every other name to the base
        /// class; several cases defer to GetCustomFunctionPropertyVisibility, so the custom key
        /// functions take visibility from their events.
        /// </summary>
        public override bool GetPropertyVisibility(string propertyname)
        {
            switch (propertyname)
            {
                case nameof(RampRate):
                    switch (this.KeyFunction)
                    {
                        case NccKeyInputWidgetCustomFunctionType.KEY_FUNC_WARN_ON:
                        case NccKeyInputWidgetCustomFunctionType.KEY_FUNC_ZERO_CROSS_SWITCH_ON:
                        case NccKeyInputWidgetCustomFunctionType.KEY_FUNC_ON:
                        case NccKeyInputWidgetCustomFunctionType.KEY_FUNC_FORCED_ON:
                        case NccKeyInputWidgetCustomFunctionType.KEY_FUNC_PANIC_ON:
                        case NccKeyInputWidgetCustomFunctionType.KEY_FUNC_STEP_ON:
                        case NccKeyInputWidgetCustomFunctionType.KEY_FUNC_RAMPING_ON:
                        case NccKeyInputWidgetCustomFunctionType.KEY_FUNC_RAMPING_OFF:
                        case NccKeyInputWidgetCustomFunctionType.KEY_FUNC_PRESET:
                        case NccKeyInputWidgetCustomFunctionType.KEY_FUNC_PRESET_LEVEL:
                        case NccKeyInputWidgetCustomFunctionType.KEY_FUNC_RETURN_TO_PREVIOUS_LEVEL:
                        case NccKeyInputWidgetCustomFunctionType.KEY_FUNC_SHORT_ON_LONG_OFF_RTP:
                            return true;
                        default:
                            return this.GetCustomFunctionPropertyVisibility(propertyname);
                    }

                // RampRateOff is shown only for on/off-RTP, which is also the one key function
                // that shows PresetLevel directly but RampRate only by deferring to the custom
                // check.
                case nameof(RampRateOff):
                    switch (this.KeyFunction)
                    {
                        case NccKeyInputWidgetCustomFunctionType.KEY_FUNC_ON_OFF_RTP: // ON_OFF_RTP
                            return true;
                        default:
                            return false;
                    }

                // These three key functions always show the preset level; any other key function
                // shows it only through its custom events.
                case nameof(PresetLevel):
                    switch (this.KeyFunction)
                    {
                        // On Off Return To Previous Level
                        case NccKeyInputWidgetCustomFunctionType.KEY_FUNC_ON_OFF_RTP:
                        // Key Off With Load Level On With Ramp
                        case NccKeyInputWidgetCustomFunctionType.KEY_FUNC_USER_LEVEL_OFF_ON_RAMP:
                        // Key Ramp Off Or Preset Level
                        case NccKeyInputWidgetCustomFunctionType.KEY_FUNC_USER_LEVEL_ON_RAMP_OFF_RTL:
                            return true;
                        default:
                            return this.GetCustomFunctionPropertyVisibility(propertyname);
                    }

                // The timer properties are never shown directly; a custom key function with a
                // timer event is the only way they appear.
                case nameof(TimerValueDuration):
                case nameof(ExpiryLevel):
                case nameof(ExpiryRampRate):
                case nameof(UseTimerFlash):
                    return this.GetCustomFunctionPropertyVisibility(propertyname);
                // NudgeLevel appears only for nudge up and nudge down, which are not listed for
                // PresetLevel, so the shared value is never shown twice.
                case nameof(this.NudgeLevel):
                    switch (this.KeyFunction)
                    {
                        // Preset Level Nudge Up
                        case NccKeyInputWidgetCustomFunctionType.KEY_FUNC_USER_LEVEL_UP:
                        // Preset Level Nudge Down
                        case NccKeyInputWidgetCustomFunctionType.KEY_FUNC_USER_LEVEL_DOWN:
                            return true;
                        default:
                            return false;
                    }

                // The events section is shown for all four custom key functions, matching the list
                // GetCustomFunctionPropertyVisibility accepts.
                case nameof(this.CustomFunctionEvents):
                    switch (this.KeyFunction)
                    {
                        case NccKeyInputWidgetCustomFunctionType.KEY_FUNC_CUSTOM:
                        case NccKeyInputWidgetCustomFunctionType.KEY_FUNC_CUSTOM_PTP:
                        case NccKeyInputWidgetCustomFunctionType.KEY_FUNC_CUSTOM_OFF_ON_PTP:
                            return true;
                        case NccKeyInputWidgetCustomFunctionType.KEY_FUNC_CUSTOM_ON_LONG_OFF_SHORT_PTP:
                            return true;
                        default:
                            return false;
                    }

                default:
                    break;
            }

            // Names not handled above, and any case that leaves the switch with break, are decided
            // by the base class.
            return base.GetPropertyVisibility(propertyname);
        }

        /// <summary>
        /// These four properties are edited with combo boxes, so the grid asks
        /// GetStandardValuesForProperty for their fixed choices.
        /// </summary>
        public override bool GetPropertyHasStandardValues(string propertyname)
        {
            switch (propertyname)
            {
                case nameof(RampRate):
                case nameof(RampRateOff):
                case nameof(ExpiryLevel):
                case nameof(ExpiryRampRate):
                    return true;
                default:
                    return base.GetPropertyHasStandardValues(propertyname);
            }
        }

        /// <summary>
        /// Returns the lists built in the constructor; the names here match those
        /// GetPropertyHasStandardValues reports as true.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<object> GetStandardValuesForProperty(string propertyname)
        {
            switch (propertyname)
            {
                // All three rates use the same 0 to 15 table, in line with their 4-bit storage in
                // byte 7.
                case nameof(this.RampRate):
                case nameof(this.RampRateOff):
                case nameof(this.ExpiryRampRate):
                    return this.rampRates;
                // The expiry list starts with -1, the value InitialiseFromBucket keeps as return
                // to previous level.
                case nameof(this.ExpiryLevel):
                    return this.expiryLevels;
                default:
                    return base.GetStandardValuesForProperty(propertyname);
            }
        }
    }
}
