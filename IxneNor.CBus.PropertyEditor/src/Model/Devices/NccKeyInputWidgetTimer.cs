/*
 * Holds the settings of a key-input widget that sends a timed lighting command, and converts them
 * to and from a fixed integer bucket. The bucket stores the group address, key function, a 16-bit
 * duration in seconds, a 16-bit expiry level, the preset level, two ramp-rate nibbles, and a byte
 * holding the application index and timer-flash bit. InitialiseFromBucket and SerialiseToBucket
 * are the two halves of that round trip. The property-grid editors read limits and combo-box
 * choices through the option interfaces and the standard-value overrides. When the group's
 * application index changes, the user can copy or create the selected group in the new
 * application.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using Splat;
using IxneNor.CBus.Core;
using IxneNor.CBus.Core.Classes;
using IxneNor.CBus.Models;
using IxneNor.CBus.PropertyEditor.Editors;
using IxneNor.CBus.PropertyEditor.Model.CBus;
using IxneNor.CBus.Services;
using DialogResult = IxneNor.CBus.Services.DialogResult;

namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
    /// <summary>
    /// Implements the shared widget-property interfaces that InitializeFromWidget tests on an old
    /// widget, so these values can carry over between widget types that implement the same
    /// interfaces.
    /// </summary>
    public class NccKeyInputWidgetTimer
        : BaseNccKeyInputWidget, ITimerStepperControlOptions, ILevelSliderOptions,
          IGroupWidgetProperty, IRampRateWidgetProperty, IPresetLevelWidgetProperty,
          ILightingTimerWidgetProperty
    {
        public override NccKeyInputWidgetType ClassWidgetType => NccKeyInputWidgetType.Timer;

        /// <summary>
        /// The timer functions; anything else falls back to SendLevel.
        /// </summary>
        public override System.Collections.ObjectModel.ReadOnlyCollection<NccKeyInputWidgetCustomFunctionType> ValidKeyFunctions => new System.Collections.ObjectModel.ReadOnlyCollection<NccKeyInputWidgetCustomFunctionType>(
            new List<NccKeyInputWidgetCustomFunctionType>() { NccKeyInputWidgetCustomFunctionType.SendLevel, NccKeyInputWidgetCustomFunctionType.OnOffAndLevelSend, NccKeyInputWidgetCustomFunctionType.FadeStopAndLevelSend });

        private readonly INetworkService networkService;
        private readonly IDialogService dialogService;
        private readonly ISchedulerService schedulerService;

        /// <summary>
        /// Copies one group between applications when OnApplicationIndexChanged accepts a missing
        /// group; it is built in the constructor from the same located services.
        /// </summary>
        [Browsable(false)]
        public PEPasteHandler PasteHandler { get; private set; }

        private CbusObservableApplicationGroup group;
        /// <summary>
        /// Backs PresetLevel, which is the level the editor shows under the timer-level caption.
        /// </summary>
        private int timerLevel;
        private int rampRate;
        private TimeSpan timerValueDuration;
        private int expiryLevel;
        private int expiryRampRate;
        /// <summary>
        /// Stored as bit 2 of bucket byte 8.
        /// </summary>
        private bool useTimerFlash;
        /// <summary>
        /// Choices for ExpiryLevel: a -1 "return to previous level" entry followed by percentage
        /// options; filled once in the constructor.
        /// </summary>
        private readonly ObservableCollectionExtended<KeyValueSelectionPair> expiryLevels
            = new ObservableCollectionExtended<KeyValueSelectionPair>();
        /// <summary>
        /// Sixteen ramp choices keyed 0 to 15, one for each 4-bit nibble value; RampRate and
        /// ExpiryRampRate share this list.
        /// </summary>
        private readonly ObservableCollectionExtended<KeyValueSelectionPair> rampRates
            = new ObservableCollectionExtended<KeyValueSelectionPair>();

        [Browsable(true)]
        [Display(ResourceType = typeof(Language.PropertyEditor), Name = nameof(Language.PropertyEditor.WidgetType_Group),
            Description = nameof(Language.PropertyEditor.WidgetType_Group), Order = 1)]
        [Editor(typeof(ObservableApplicationGroupCustomPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
        public CbusObservableApplicationGroup Group
        {
            get => group;
            set => this.SetPropertyIfChanged(ref group, value);
        }

        [Browsable(true)]
        [Display(ResourceType = typeof(Language.PropertyEditor), Name = nameof(Language.PropertyEditor.WidgetType_TimerLevel),
            Description = nameof(Language.PropertyEditor.WidgetType_TimerLevel), Order = 2)]
        [Editor(typeof(LevelSliderCustomEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
        public int PresetLevel
        {
            get => timerLevel;
            set => this.SetPropertyIfChanged(ref timerLevel, value);
        }

        [Browsable(true)]
        [Display(ResourceType = typeof(Language.PropertyEditor), Name = nameof(Language.PropertyEditor.WidgetType_RampRate),
            Description = nameof(Language.PropertyEditor.WidgetType_RampRate), Order = 3)]
        [Editor(typeof(CustomComboBoxPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
        public int RampRate
        {
            get => rampRate;
            set => this.SetPropertyIfChanged(ref rampRate, value);
        }

        [Browsable(true)]
        [Display(ResourceType = typeof(Language.PropertyEditor), Name = nameof(Language.PropertyEditor.WidgetType_Duration),
            Description = nameof(Language.PropertyEditor.WidgetType_Duration), Order = 4)]
        [Editor(typeof(TimeStepperHourPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
        public TimeSpan TimerValueDuration
        {
            get => timerValueDuration;
            set => this.SetPropertyIfChanged(ref timerValueDuration, value);
        }

        [Browsable(true)]
        [Display(ResourceType = typeof(Language.PropertyEditor), Name = nameof(Language.PropertyEditor.WidgetType_ExpiryLevel),
            Description = nameof(Language.PropertyEditor.WidgetType_ExpiryLevel), Order = 5)]
        [Editor(typeof(CustomComboBoxPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
        public int ExpiryLevel
        {
            get => expiryLevel;
            set => this.SetPropertyIfChanged(ref expiryLevel, value);
        }

        [Browsable(true)]
        [Display(ResourceType = typeof(Language.PropertyEditor), Name = nameof(Language.PropertyEditor.WidgetType_ExpiryRampRate),
            Description = nameof(Language.PropertyEditor.WidgetType_ExpiryRampRate), Order = 6)]
        [Editor(typeof(CustomComboBoxPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
        public int ExpiryRampRate
        {
            get => expiryRampRate;
            set => this.SetPropertyIfChanged(ref expiryRampRate, value);
        }


        [Browsable(true)]
        [Display(ResourceType = typeof(Language.PropertyEditor), Name = nameof(Language.PropertyEditor.WidgetType_EnableTimerFlash),
            Description = nameof(Language.PropertyEditor.WidgetType_EnableTimerFlash), Order = 7)]
        public bool UseTimerFlash
        {
            get => useTimerFlash;
            set => this.SetPropertyIfChanged(ref useTimerFlash, value);
        }


        public NccKeyInputWidgetTimer(int widgetIndex, BasePropertyEditorObject parentObject,
            IObservable<IChangeSet<CbusObservableApplication>> applications,
            IObservable<Models.Network> networkObservable)
            : base(widgetIndex, parentObject)
        {
            // Services come from the Splat locator rather than from constructor parameters, so
            // they must be registered before any timer widget is created.
            networkService = Locator.Current.GetService<INetworkService>();
            dialogService = Locator.Current.GetService<IDialogService>();
            schedulerService = Locator.Current.GetService<ISchedulerService>();
            PasteHandler = new PEPasteHandler(networkService, dialogService, schedulerService);

            //These are used in the editors for groups and levels because they need to be able to change based on selection
            group = new CbusObservableApplicationGroup(
                networkObservable,
                applications,
                schedulerService,
                networkService,
                dialogService);

            group.BindIsModifiedTo(this);

            // Buffer(2, 1) emits overlapping pairs of consecutive values, so each pair holds the
            // previous and current index; with values 1 then 3, the handler gets (1, 3).
            // WhenAnyValue's initial value only fills the first slot, so nothing fires until the
            // first real change.
            Group.WhenAnyValue(x => x.ApplicationIndex)
                .Buffer(2, 1)
                .Subscribe(
                    bfr => OnApplicationIndexChanged(bfr[0], bfr[1]),
                    ex => Log.Error(ex)
                );

            // Runs on every KeyFunction change, including the explicit notifications raised after
            // loading, so the PresetLevel and RampRate editors re-read their visibility and slider
            // limits.
            this.WhenAnyValue(x => x.KeyFunction).Subscribe(x =>
                {
                    this.RaisePropertyChanged(nameof(PresetLevel));
                    this.RaisePropertyChanged(nameof(RampRate));

                    switch (x)
                    {
                        case NccKeyInputWidgetCustomFunctionType.SendLevel:
                        case NccKeyInputWidgetCustomFunctionType.OnOffAndLevelSend:
                            // Keeps the preset level within the slider minimum of 1 that
                            // ILevelSliderOptions gives these two functions; FadeStopAndLevelSend
                            // keeps a level of 0.
                            if (PresetLevel <= 0)
                            {
                                PresetLevel = 1;
                            }
                            break;
                    }
                });

            // Both lists are filled after the subscriptions; a later call clears each list first,
            // so entries are not duplicated.
            InitialiseExpiryLevels();
            InitialiseRampRates();

            // Mirrors the parent's NetworkAddress and CurrentProjectName.
            // OnApplicationIndexChanged uses both for its lookups, paste and fetch.
            parentObject.WhenAnyValue(x => x.NetworkAddress).BindTo(this, x => x.NetworkAddress);
            parentObject.WhenAnyValue(x => x.CurrentProjectName).BindTo(this, x => x.CurrentProjectName);
        }

        /// <summary>
        /// The 18h12m14s upper bound equals 64800 + 720 + 14 = 65534 seconds, which is the largest
        /// duration InitialiseFromBucket accepts and fits the 16-bit bucket field. Any other option
        /// name gets null.
        /// </summary>
        Nullable<TimeSpan> ITimerStepperControlOptions.Maximum(string timerStepperOptionName)
        {
            switch (timerStepperOptionName)
            {
                case nameof(TimerValueDuration):
                    return new TimeSpan(18, 12, 14);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Zero is the lower bound for the duration stepper; any other option name gets null.
        /// </summary>
        Nullable<TimeSpan> ITimerStepperControlOptions.Minimum(string timerStepperOptionName)
        {
            switch (timerStepperOptionName)
            {
                case nameof(TimerValueDuration):
                    return TimeSpan.Zero;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Returns a live stream, so the slider minimum follows KeyFunction: 1 for SendLevel and
        /// OnOffAndLevelSend, 0 for anything else. Names other than PresetLevel get null.
        /// </summary>
        IObservable<int> ILevelSliderOptions.Minimum(string levelSiderParamName)
        {
            switch (levelSiderParamName)
            {
                case nameof(PresetLevel):
                    return this.WhenAnyValue(x => x.KeyFunction).Select(x => (x == NccKeyInputWidgetCustomFunctionType.SendLevel || x == NccKeyInputWidgetCustomFunctionType.OnOffAndLevelSend) ? 1 : 0);
                default:
                    return null;
            }
        }

        /// <summary>
        /// A constant 255 that matches the 0 to 255 range InitialiseFromBucket accepts for the
        /// preset byte.
        /// </summary>
        IObservable<int> ILevelSliderOptions.Maximum(string levelSiderParamName)
        {
            switch (levelSiderParamName)
            {
                case nameof(PresetLevel):
                    return Observable.Return(255);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Runs only outside loading, when both indexes map to an application address and a group is selected. 255
        /// is this class's "no group" value. If the group is missing from the new application, the
        /// user is asked. Declining clears the selection. Accepting copies the group from the
        /// previous application, or creates it when that application is not in the cache.
        /// </summary>
        private async void OnApplicationIndexChanged(int previousAppIndex, int currentAppIndex)
        {
            // Set by InitialiseFromBucket and InitializeFromWidget around their index and address
            // writes, so loading a stored widget never opens the dialog or touches the network.
            if (Group.IsInitialising)
            {
                return;
            }
            try
            {
            // Maps both indexes to application addresses through the group's item source. An index
            // with no entry yields null, and the check below then ends the method.
            var previousAppAddress = Group.SelectedAppIndexItemSource.FirstOrDefault(x => x.Index.Equals(previousAppIndex))?.Address;
            var currentAppAddress = Group.SelectedAppIndexItemSource.FirstOrDefault(x => x.Index.Equals(currentAppIndex))?.Address;

            if (!previousAppAddress.HasValue ||
                !currentAppAddress.HasValue ||
                Group.SelectedGroupAddress == 255)
            {
                return;
            }

            // Uses the cached application for the new address. If it is missing, a warning is
            // logged and the selection is left as it was.
            var newApplication = networkService.LookupApplication(NetworkAddress, currentAppAddress.Value);
            if (newApplication == null)
            {
                Log.Warn($"C-Bus application {currentAppAddress.Value} not found in cache for index {currentAppIndex}");
                return;
            }

            // Checks only the cached groups of the new application for the selected address.
            var isGroupAvailableInCurrentSelectedApplication =
                newApplication.ObservableGroupsCache.Items.Any(group => group.Address.Equals(Group.SelectedGroupAddress));

            if (!isGroupAvailableInCurrentSelectedApplication)
            {
                // Awaits the user's answer. Because the method is async void, any exception after
                // this point is caught by the surrounding handler and only logged.
                var usersChoice = await IsUserWillingToCreateGroup(newApplication.Name);
                if (!usersChoice)
                {
                    Group.SelectedGroupAddress = 255;
                    return;
                }

                // A one-element array holding the selected address. It drives the paste and the
                // fetch, and then shrinks to whatever is still missing.
                var missingGroups = new[] { Group.SelectedGroupAddress };

                //Copy the missing group from previously selected application to currently selected application
                var previousApplication = networkService.LookupApplication(NetworkAddress, Convert.ToInt32(previousAppAddress));

                // The previous address is known to have a value here, but its application may be
                // absent from the cache. In that case the group is created fresh instead of
                // copied.
                if (previousApplication == null)
                {
                    // Either this is the first application chosen, or the previous application doesn't exist in the Network cache
                    // In either case, just create the group in the selected application

                    // A name in the form of `Application x01-Group xFF` will be generated.
                    // If that name exists, the form `Application x01-Group xFF(1)` will be used instead.
                    var groupName = CBusConstants.GetFormattedGroupName(currentAppAddress.Value, Group.SelectedGroupAddress);
                    if (networkService.GroupNameExists(NetworkAddress, currentAppAddress.Value, groupName))
                    {
                        // Only one "(1)" suffix is added, and only when the generated name already
                        // exists.
                        groupName += "(1)";
                    }

                    await networkService.CreateGroupAsync(NetworkAddress, currentAppAddress.Value, Group.SelectedGroupAddress, groupName);
                }
                else
                {
                    // Packs the single missing group from the previous application into paste data
                    // built for the current project and network.
                    var pastedata = new CommissionPaste(
                        CBusDataFactory.CreateGroupsDataObject(CurrentProjectName, NetworkAddress, previousApplication.Address, missingGroups.ToList())
                    );

                    // ConfigureAwait(true) returns to the captured context, because the steps
                    // after it set bound properties on Group.
                    await PasteHandler
                        .PasteGroupsForPEApplicationChange(NetworkAddress, newApplication.Address, new Range(0, 254), pastedata)
                        .ConfigureAwait(true);
                }

                // Reads the groups back from the network service for the new application, so the
                // result reflects what now exists rather than the older cache check.
                var groupsInCurrentSelectedApplication = await networkService
                    .GetGroupsAsync(CurrentProjectName, NetworkAddress, newApplication.Address, missingGroups)
                    .ConfigureAwait(true);

                // Keeps only addresses the fetch did not return. With a selected address of 5: if
                // group 5 came back, the array becomes empty; otherwise it stays [5].
                missingGroups = missingGroups.Where(x => !groupsInCurrentSelectedApplication.Select(g => g.Address).Contains(x)).ToArray();

                // When the group now exists, the address value has not changed, so a change is
                // raised explicitly to make bound editors re-read it.
                if (!missingGroups.Contains(Group.SelectedGroupAddress))
                    Group.RaisePropertyChanged(nameof(Group.SelectedGroupAddress));

                // Falls back to no group if the freshly fetched groups still lack the
                // address.
                if (missingGroups.Contains(Group.SelectedGroupAddress))
                    Group.SelectedGroupAddress = 255;
            }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        /// <summary>
        /// Resolves to true only when the dialog reason is Ok; any other reason returns false, and
        /// the caller then resets the selection to 255.
        /// </summary>
        private async Task<bool> IsUserWillingToCreateGroup(string newApplicationName)
        {
            var dialogResult = await dialogService.ShowCustomDialogAsync(
                Language.Common.Confirmation,
                Language.PropertyEditor.AddMissingGroupsCaption, // Add Missing Groups
                // This group does not exist in {0}. Would you like to add this group?
                string.Format(Language.PropertyEditor.AddMissingGroupsDescription, newApplicationName),
                new[] { DialogButton.Ok, DialogButton.Cancel },
                DialogButton.Ok,
                DialogType.Information
            ).ConfigureAwait(true);

            return dialogResult.Reason == DialogReason.Ok;
        }

        private void InitialiseExpiryLevels()
        {
            // The -1 entry comes first, and InitialiseFromBucket and SerialiseToBucket both keep
            // -1 as a distinct expiry value.
            expiryLevels.Clear();
            expiryLevels.Add(new KeyValueSelectionPair { SelectedValue = -1, DisplayValue = Language.PropertyEditor.WidgetType_ReturnToPreviousLevel });
            expiryLevels.AddRange(ComboBoxItemsHelper.MakeAlternateDefaultPercentageOptions());
        }

        private void InitialiseRampRates()
        {
            // Each SelectedValue is the 0 to 15 nibble stored in bucket byte 7, so the list order
            // must stay aligned with those codes.
            rampRates.Clear();
            rampRates.Add(new KeyValueSelectionPair { SelectedValue = 0, DisplayValue = "Instant" });
            rampRates.Add(new KeyValueSelectionPair { SelectedValue = 1, DisplayValue = "4 seconds" });
            rampRates.Add(new KeyValueSelectionPair { SelectedValue = 2, DisplayValue = "8 seconds" });
            rampRates.Add(new KeyValueSelectionPair { SelectedValue = 3, DisplayValue = "12 seconds" });
            rampRates.Add(new KeyValueSelectionPair { SelectedValue = 4, DisplayValue = "20 seconds" });
            rampRates.Add(new KeyValueSelectionPair { SelectedValue = 5, DisplayValue = "30 seconds" });
            rampRates.Add(new KeyValueSelectionPair { SelectedValue = 6, DisplayValue = "40 seconds" });
            rampRates.Add(new KeyValueSelectionPair { SelectedValue = 7, DisplayValue = "60 seconds" });
            rampRates.Add(new KeyValueSelectionPair { SelectedValue = 8, DisplayValue = "90 seconds" });
            rampRates.Add(new KeyValueSelectionPair { SelectedValue = 9, DisplayValue = "2 minutes" });
            rampRates.Add(new KeyValueSelectionPair { SelectedValue = 10, DisplayValue = "3 minutes" });
            rampRates.Add(new KeyValueSelectionPair { SelectedValue = 11, DisplayValue = "5 minutes" });
            rampRates.Add(new KeyValueSelectionPair { SelectedValue = 12, DisplayValue = "7 minutes" });
            rampRates.Add(new KeyValueSelectionPair { SelectedValue = 13, DisplayValue = "10 minutes" });
            rampRates.Add(new KeyValueSelectionPair { SelectedValue = 14, DisplayValue = "15 minutes" });
            rampRates.Add(new KeyValueSelectionPair { SelectedValue = 15, DisplayValue = "17 minutes" });
        }

        protected override void PopulateBucketWithDefault()
        {
            // Default bucket: group 255 (none), SendLevel, a duration of 44 | (1 << 8) = 300
            // seconds, an expiry level of 0, a preset of 255, and a ramp byte of 2 (ramp code 2,
            // expiry ramp code 0). Byte 8 is 4: application bits 0 give index 1, and bit 2 sets
            // timer flash. The trailing 0xFF entries are not read by this class.
            InitialWidgetPropertyStructBucket = new[]
            {
                255, // SelectedGroupAddress
                (int)NccKeyInputWidgetCustomFunctionType.SendLevel, // Key function
                44, // Timer value in seconds
                1, // Timer value in seconds
                0, // expiry level high nibble
                0, // expiry level low nibble
                255, // Preset Level
                2, // Ramp rates
                4, // Application index and timer flash bit
                0xFF,
                0xFF,
                0xFF,
                0xFF,
                0xFF
            };
        }

        /// <summary>
        /// Each field is range-checked. A field out of range gets a fallback value and a warning,
        /// so a corrupt bucket still loads. The base fields are read first, and this class then
        /// reads indexes 0 to 8.
        /// </summary>
        public override void InitialiseFromBucket(int[] bucket)
        {
            base.InitialiseFromBucket(bucket);

            // Read now but applied only after the application index is set, inside the
            // IsInitialising window.
            var selectedGroupAddress = 255;
            if (bucket[0] >= 0 && bucket[0] <= 255)
            {
                selectedGroupAddress = bucket[0];
            }
            else
            {
                Log.Warn($"{nameof(InitialiseFromBucket)} failed init bucket {nameof(Group.SelectedGroupAddress)} parse {bucket[0]}");
            }

            // A function that parses but is not in ValidKeyFunctions becomes SendLevel; for
            // example, a bucket saved by another widget type with a different function loads as
            // SendLevel.
            if (NccKeyInputWidgetCustomFunctionTypeHelper.TryParseFromInt(bucket[1], out var widgetType))
            {
                // Ensure that levels are backward compatible
                KeyFunction = ValidKeyFunctions.Contains(widgetType)
                    ? widgetType
                    : NccKeyInputWidgetCustomFunctionType.SendLevel;
            }
            else
            {
                KeyFunction = NccKeyInputWidgetCustomFunctionType.SendLevel;
                Log.Warn($"{nameof(InitialiseFromBucket)} failed init bucket {nameof(KeyFunction)} parse {bucket[1]}");
            }
            // Raised explicitly so that the constructor's KeyFunction subscription and the editors
            // run even when the assignment did not change the value.
            this.RaisePropertyChanged(nameof(KeyFunction));

            // Little-endian pair: bucket[2] = 44 and bucket[3] = 1 give 44 + 256 = 300 seconds.
            var tempDuration = bucket[2] | (bucket[2 + 1] << 8);

            if (tempDuration >= 0 && tempDuration <= 65534)
            {
                TimerValueDuration = TimeSpan.FromSeconds(tempDuration);
            }
            else
            {
                TimerValueDuration = TimeSpan.Zero;
                Log.Warn($"{nameof(InitialiseFromBucket)} failed init bucket {nameof(TimerValueDuration)} parse {bucket[2]} and {bucket[2 + 1]}");
            }

            // The cast to short turns the pair 255, 255 (0xFFFF) into -1, the "return to previous
            // level" value. Any value from 0 to 255 is passed through the level normaliser.
            var tempLevel = (short)(bucket[4] | (bucket[4 + 1] << 8));
            if (tempLevel >= -1 && tempLevel <= 255)
            {
                ExpiryLevel = tempLevel == -1 ? tempLevel : DaliLevelHelper.CbusLevelToNormalisedCbusLevel(tempLevel);
            }
            else
            {
                ExpiryLevel = 0;
                Log.Warn($"{nameof(InitialiseFromBucket)} failed init bucket {nameof(ExpiryLevel)} parse {bucket[4]} and {bucket[4 + 1]}");
            }

            if (bucket[6] >= 0 && bucket[6] <= 255)
            {
                PresetLevel = bucket[6];
            }
            else
            {
                PresetLevel = 0;
                Log.Warn($"{nameof(InitialiseFromBucket)} failed init bucket {nameof(PresetLevel)} parse {bucket[6]}");
            }

            // RampRate
            var rate = bucket[7] & 0x0F;
            // The low nibble of byte 7 is the ramp rate; for example, 0x52 gives 2.
            if (rate >= 0 && rate <= 15)
            {
                RampRate = rate;
            }
            else
            {
                RampRate = 0;
                Log.Warn($"{nameof(InitialiseFromBucket)} failed init bucket {nameof(RampRate)} parse {bucket[7]}");
            }

            // ExpiryRampRate
            var exprate = (bucket[7] & 0xF0) >> 4;
            if (exprate >= 0 && exprate <= 15)
            {
                ExpiryRampRate = exprate;
            }
            else
            {
                ExpiryRampRate = 0;
                Log.Warn($"{nameof(InitialiseFromBucket)} failed init bucket {nameof(ExpiryRampRate)} parse {bucket[7]}");
            }

            // Guards the two Group writes below, so the resulting index change returns early in
            // OnApplicationIndexChanged.
            Group.IsInitialising = true;
            // Application Index
            var appbits = (bucket[8] & 0x03) + 1;
            if (appbits >= 1 && appbits <= 4)
            {
                Group.ApplicationIndex = appbits;
            }
            else
            {
                Group.ApplicationIndex = 1;
                Log.Warn($"{nameof(InitialiseFromBucket)} failed init bucket {nameof(Group.ApplicationIndex)} parse {bucket[8]}");
            }

            // SelectedGroupAddress
            Group.SelectedGroupAddress = selectedGroupAddress;
            Group.IsInitialising = false;

            // Timer Flash
            var timerbits = (bucket[8] & 0x04) >> 2;
            UseTimerFlash = timerbits == 1;
        }

        /// <summary>
        /// Resets every field to the defaults first, so properties the old widget lacks keep
        /// default values rather than stale ones. It then copies whatever the old widget's
        /// interfaces expose.
        /// </summary>
        public override void InitializeFromWidget(BaseNccKeyInputWidget oldWidget)
        {
            InitialiseFromBucket(InitialWidgetPropertyStructBucket);
            base.InitializeFromWidget(oldWidget);
            if (oldWidget is IGroupWidgetProperty groupWidgetProperty)
            {
                // Wrapped in IsInitialising, so copying the old widget's group does not prompt the
                // user about a missing group.
                Group.IsInitialising = true;
                Group.ApplicationIndex = groupWidgetProperty.Group.ApplicationIndex;
                Group.SelectedGroupAddress = groupWidgetProperty.Group.SelectedGroupAddress;
                Group.IsInitialising = false;
            }
            if (oldWidget is ILightingTimerWidgetProperty timerWidgetProperty)
            {
                TimerValueDuration = timerWidgetProperty.TimerValueDuration;
                ExpiryLevel = timerWidgetProperty.ExpiryLevel;
                ExpiryRampRate = timerWidgetProperty.ExpiryRampRate;
                UseTimerFlash = timerWidgetProperty.UseTimerFlash;
            }
            if (oldWidget is IPresetLevelWidgetProperty levelWidgetProperty)
            {
                PresetLevel = levelWidgetProperty.PresetLevel;
            }
            if (oldWidget is IRampRateWidgetProperty rampWidgetProperty)
            {
                RampRate = rampWidgetProperty.RampRate;
            }

            // Ensure that levels are backward compatible
            KeyFunction = (ValidKeyFunctions.Contains(oldWidget.KeyFunction))
                    ? oldWidget.KeyFunction
                    : NccKeyInputWidgetCustomFunctionType.SendLevel;
            this.RaisePropertyChanged(nameof(KeyFunction));

            SerialiseToBucket();
        }

        /// <summary>
        /// Starts from the base bucket and overwrites indexes 0 to 8, the inverse of
        /// InitialiseFromBucket. Unchanged values should load back equal, except expiry levels,
        /// which the loader normalises.
        /// </summary>
        public override int[] SerialiseToBucket()
        {
            var basebucket = base.SerialiseToBucket();
            // SelectedGroupAddress
            basebucket[0] = Group.SelectedGroupAddress;
            // Key function parameters
            basebucket[1] = (int)KeyFunction;
            // Timer value in seconds
            var time = (int)TimerValueDuration.TotalSeconds;
            basebucket[2] = time & 0xFF;
            basebucket[2 + 1] = (time >> 8) & 0xFF;
            // Expiry level low byte and high byte
            basebucket[4] = ExpiryLevel & 0xFF;
            basebucket[4 + 1] = (ExpiryLevel >> 8) & 0xFF;
            // Send/Toggle level
            basebucket[6] = PresetLevel;
            // Ramp rate and expiry ramp rate
            basebucket[7] = (RampRate & 0x0F) | ((ExpiryRampRate & 0x0F) << 4);
            // Application index and timer flash bit
            basebucket[8] = ((Group.ApplicationIndex - 1) & 0x03) | (((UseTimerFlash ? 1 : 0) & 0x01) << 2);
            return basebucket;
        }

        public override bool GetPropertyVisibility(string propertyname)
        {
            switch (propertyname)
            {
                case nameof(RampRate):
                    // RampRate and PresetLevel are shown only for the three functions in
                    // ValidKeyFunctions; other names use the base rule.
                    return (KeyFunction == NccKeyInputWidgetCustomFunctionType.SendLevel) ||
                           (KeyFunction == NccKeyInputWidgetCustomFunctionType.OnOffAndLevelSend) ||
                           (KeyFunction == NccKeyInputWidgetCustomFunctionType.FadeStopAndLevelSend);
                case nameof(PresetLevel):
                    return (KeyFunction == NccKeyInputWidgetCustomFunctionType.SendLevel) ||
                           (KeyFunction == NccKeyInputWidgetCustomFunctionType.OnOffAndLevelSend) ||
                           (KeyFunction == NccKeyInputWidgetCustomFunctionType.FadeStopAndLevelSend);
                default:
                    return base.GetPropertyVisibility(propertyname);
            }
        }

        public override bool GetPropertyHasStandardValues(string propertyname)
        {
            switch (propertyname)
            {
                // These three properties use CustomComboBoxPropertyEditor, which takes its choices
                // from GetStandardValuesForProperty.
                case nameof(RampRate):
                case nameof(ExpiryRampRate):
                case nameof(ExpiryLevel):
                    return true;
                default:
                    return base.GetPropertyHasStandardValues(propertyname);
            }
        }

        public override IEnumerable<object> GetStandardValuesForProperty(string propertyname)
        {
            switch (propertyname)
            {
                case nameof(RampRate):
                case nameof(ExpiryRampRate):
                    // Both ramp properties share the same sixteen-entry list, because both are
                    // stored as 4-bit codes.
                    return rampRates;
                case nameof(ExpiryLevel):
                    return expiryLevels;
                default:
                    return base.GetStandardValuesForProperty(propertyname);
            }
        }
    }
}
