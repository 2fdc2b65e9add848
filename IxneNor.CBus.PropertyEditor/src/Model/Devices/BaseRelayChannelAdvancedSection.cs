/*
 * Edits one relay channel's advanced settings in a property grid and converts them to and from pp
 * attribute strings whose keys embed the channel index. The settings are turn-on threshold,
 * warn-before-off time and level, power recovery and restrike delay. The constructor gets its
 * services, builds the option lists, derives the key names and configures the restrike stepper, so
 * it must run before either attribute method. InitialiseFromAttributes parses hex and binary
 * strings into the properties, and SerialiseAllAttributes encodes them back the same way. The
 * warn-before-off level is shown only while the warn time is non-zero, and changes are reported to
 * the parent device.
 */
using Splat;
using ActiproSoftware.Windows.Controls.Grids.PropertyEditors;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using IxneNor.CBus.Core;
using IxneNor.CBus.Language;
using IxneNor.CBus.PropertyEditor.Editors;
using IxneNor.CBus.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reactive.Linq;
namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
    using PropertyEditor = IxneNor.CBus.Language.PropertyEditor;
    using GridPropertyEditor = ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor;

    public class BaseRelayChannelAdvancedSection: BasePropertyEditorObject
    {
        /// <summary>
        /// Read by GetPropertyVisibility and filled by the helper built in the constructor, which
        /// yields true whenever WarnBeforeOffTime is not 0.
        /// </summary>
        private bool WarnBeforeOffLevelVisiblity => warnBeforeOffLevelVisiblityHelper!.Value;

        #region Services

        /// <summary>
        /// Lets a caller pass all three services at once; when the constructor gets null instead,
        /// it resolves each one from the Splat locator.
        /// </summary>
        public record BaseRelayServices(ISchedulerService SchedulerService, INetworkService NetworkService, IDialogService DialogService);
        protected readonly ISchedulerService schedulerService;
        protected readonly INetworkService networkService;
        protected readonly IDialogService dialogService;

        #endregion
        
        #region Private Fields

        protected int channelIndex;
        /// <summary>
        /// Target of SetIsModified's notification; the constructor casts the parent with "as", so
        /// this is null when the parent is not a BasePropertyEditorObject.
        /// </summary>
        protected BasePropertyEditorObject parentDevice;
        /// <summary>
        /// Raw restore level read from the pp attributes, written back unchanged while
        /// PowerRecovery is 1 so the stored level survives choosing restore-to-previous.
        /// </summary>
        private int initialRestoreLevel;

        private ObservableAsPropertyHelper<bool>? warnBeforeOffLevelVisiblityHelper;

        #region Advanced Section Property Backing Fields

        private int turnOnThreshold = 0;
        private int warnBeforeOffTime = 0;
        private int warnBeforeOffLevel = 0;
        /// <summary>
        /// 1 is the value that SerialiseAllAttributes treats as restore-to-previous-level.
        /// </summary>
        private int powerRecovery = 1;

        #endregion

        /// <summary>
        /// Replaced in the constructor and handed to the grid by GetStandardValuesForProperty.
        /// </summary>
        private ObservableCollectionExtended<KeyValueSelectionPair> warnBeforeOffTimeCollection = new();
        private ObservableCollectionExtended<KeyValueSelectionPair> warnBeforeOffLevelCollection = new();
        private ObservableCollectionExtended<KeyValueSelectionPair> powerRecoveryCollection = new();

        /// <summary>
        /// The six keys this section owns; InitialiseFromAttributes passes only these to the base
        /// class.
        /// </summary>
        private List<string> advancedSectionPpAttributesName = new();

        //pp attribute names
        private string attributeTurnOnThreshold = string.Empty;
        private string attributeRestrikeDelay = string.Empty;
        private string attributeWarnBeforeOffTime = string.Empty;
        private string attributeWarnBeforeOffLevel = string.Empty;
        private string attributeChannelRestoreLevel = string.Empty;
        private string attributeChannelRestoreToPreviousLevelAtPowerOn = string.Empty;

        /// <summary>
        /// The constructor limits this stepper to 0:00 through 59:55 and sets 5-second and 1-minute
        /// steps.
        /// </summary>
        private StepperControlVM restrikeDelayVm = new StepperControlVM(false, true, true);

        #endregion

        #region Properties

        #region Advanced Section Visiblity Properties

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.RelayTurnOnThreshold), Description = nameof(PropertyEditor.RelayTurnOnThreshold), ResourceType = typeof(PropertyEditor), Order = 1)]
        [Editor(typeof(CustomComboBoxPropertyEditor), typeof(GridPropertyEditor))]
        public int TurnOnThreshold
        {
            get => turnOnThreshold;
            set
            {
                this.SetPropertyIfChanged(ref turnOnThreshold, value);
                RaiseConnectedPropertyChangeFor(nameof(turnOnThreshold));
            }
        }

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.WarnBeforeOffTime), Description = nameof(PropertyEditor.WarnBeforeOffTimeDescription), ResourceType = typeof(PropertyEditor), Order = 2)]
        [Editor(typeof(CustomComboBoxPropertyEditor), typeof(GridPropertyEditor))]
        public int WarnBeforeOffTime
        {
            get => warnBeforeOffTime;
            set
            {
                this.SetPropertyIfChanged(ref warnBeforeOffTime, value);
                // GetConnectedPropertiesNameList maps this property to WarnBeforeOffLevel, so the
                // level row is refreshed whenever the time changes.
                RaiseConnectedPropertyChangeFor(nameof(WarnBeforeOffTime));
            }
        }

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.WarnBeforeOffLevel), Description = nameof(PropertyEditor.WarnBeforeOffLevelDescription), ResourceType = typeof(PropertyEditor), Order = 3)]
        [Editor(typeof(CustomComboBoxPropertyEditor), typeof(GridPropertyEditor))]
        public int WarnBeforeOffLevel
        {
            get => warnBeforeOffLevel;
            set => this.SetPropertyIfChanged(ref warnBeforeOffLevel, value);
        }

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.PowerRecovery), Description = nameof(PropertyEditor.PowerRecoveryDescription), ResourceType = typeof(PropertyEditor), Order = 4)]
        [Editor(typeof(CustomComboBoxPropertyEditor), typeof(GridPropertyEditor))]
        public int PowerRecovery
        {
            get => powerRecovery;
            set => this.SetPropertyIfChanged(ref powerRecovery, value);
        }

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.RestrikeDelay), Description = nameof(PropertyEditor.RestrikeDelayDescription), ResourceType = typeof(PropertyEditor), Order = 5)]
        [Info(typeof(PropertyEditor), nameof(PropertyEditor.RestrikeDelayInfo))]
        [Editor(typeof(StepperPropertyEditor), typeof(GridPropertyEditor))]
        public StepperControlVM RestrikeDelay => restrikeDelayVm;

        #endregion

        #endregion

        #region Constructors

        /// <summary>
        /// Key names and option lists must exist before any attribute call, because both attribute
        /// methods index the dictionaries by those names.
        /// </summary>
        public BaseRelayChannelAdvancedSection(IPropertyEditorObject parentPEObject, int chIndex, BaseRelayServices? svc)
        {
            (schedulerService, networkService, dialogService) = svc ?? new BaseRelayServices(
                 Splat.Locator.Current.GetService<ISchedulerService>()!,
                 Splat.Locator.Current.GetService<INetworkService>()!,
                 Splat.Locator.Current.GetService<IDialogService>()!);
            // Kept for SetIsModified, which raises IsModified on the parent instead of on this
            // section.
            parentDevice = parentPEObject as BasePropertyEditorObject;
            channelIndex = chIndex;
            warnBeforeOffTimeCollection = DeviceConstants.GetWarnBeforeOffTimeCollection();
            // Uses the local variant, whose first option is 1 % rather than the shared list's
            // first entry.
            warnBeforeOffLevelCollection = GetWarnBeforOffLevelCollection();
            powerRecoveryCollection = DeviceConstants.GetPowerRecoveryCollection();
            // Builds the channel-specific keys, e.g. index 3 gives "Ch3TurnOnThreshold".
            InitializeAdvancedSectionAttribute(chIndex);
            //restrike delay vm config
            restrikeDelayVm.ValidMinValue = TimeSpan.Zero;
            // 59:55 is 3595 seconds, a whole multiple of the 5-second step, and it fits the
            // two-byte value that serialisation writes.
            restrikeDelayVm.ValidMaxValue = new TimeSpan(0, 59, 55);
            restrikeDelayVm.SecondsChangeInterval = new TimeSpan(0, 0, 5);
            restrikeDelayVm.MinutesChangeInterval = new TimeSpan(0, 1, 0);
            // Edits in the stepper mark the parent device as modified.
            restrikeDelayVm.BindIsModifiedTo(parentPEObject);
            // Feeds WarnBeforeOffLevelVisiblity: a time of 0 hides the level row, and any other
            // value shows it.
            warnBeforeOffLevelVisiblityHelper = this.WhenAnyValue(x => x.WarnBeforeOffTime)
                .Select(x => x != 0)
                .ToProperty(this, x => x.WarnBeforeOffLevelVisiblity);
            DisplayName = PropertyEditor.DimmerChannelAdvanced;
        }

        /// <summary>
        /// Replaces the 1st element of WarnBeforeOffLevelCollection with a 1% entry
        /// </summary>
        private ObservableCollectionExtended<KeyValueSelectionPair> GetWarnBeforOffLevelCollection()
        {
            var collection = DeviceConstants.GetWarnBeforeOffLevelCollection();
            // ElementAt(0) throws if the shared collection is empty.
            var currentElement = collection.ElementAt(0);
            currentElement.DisplayValue = $"{currentElement.SelectedValue} %";
            // The first option's display text is rewritten and then that option is replaced by a
            // new pair, so the list starts with 1 / "1 %".
            collection.Replace(currentElement, new KeyValueSelectionPair { SelectedValue = 1, DisplayValue = "1 %" });

            return collection;
        }

        #endregion

        #region Inherited Method Overrides

        /// <inheritdoc/>
        public override void InitialiseFromAttributes(IDictionary<AttribueDetail, IDictionary<string, string>> attributes, IDictionary<string, string> ppattributes, IDictionary<string, string> customattributes, IDictionary<int, IDictionary<string, string>> daliatributes, bool isInitializing = true, bool isCancel = false)
        {
            // Passes only the Advanced section ppattributes to the base class.
            var dbAttributes = GetOidEntryFromDbAttribute(attributes);
            // Keys of other channels or sections are dropped, so the base class only sees this
            // channel's advanced keys.
            var availablePpAttributes = new Dictionary<string, string>(ppattributes.Where(d => advancedSectionPpAttributesName.Contains(d.Key)));
            base.InitialiseFromAttributes(dbAttributes, availablePpAttributes, customattributes, daliatributes, isInitializing, isCancel);
            // These flags hold only while parsing; the finally block clears them even if a
            // conversion throws.
            IsInitialising = isInitializing;
            IsCancel = isCancel;
            try
            {
                if (ppattributes != null)
                {
                    // The hex device level is converted to a percentage so that it matches an
                    // entry in the percentage option list.
                    if (ppattributes.ContainsKey(attributeTurnOnThreshold))
                        TurnOnThreshold = DataHelper.ConvertToInteger(ppattributes[attributeTurnOnThreshold], 16)
                            .LevelToPercentage();

                    // The key holds binary digits in reverse order, possibly space-separated;
                    // reversing and stripping spaces restores normal order, e.g. "1000" read back
                    // gives 0001, which is 1.
                    if (ppattributes.ContainsKey(attributeWarnBeforeOffTime))
                        WarnBeforeOffTime = DataHelper.ConvertToInteger(DataHelper.GetStringWithoutSpace(ppattributes[attributeWarnBeforeOffTime].Reverse()), 2);

                    if (ppattributes.ContainsKey(attributeWarnBeforeOffLevel))
                        WarnBeforeOffLevel = DataHelper.ConvertToInteger(ppattributes[attributeWarnBeforeOffLevel], 16)
                            .LevelToPercentage();

                    // Both keys are required, since the power recovery choice depends on the flag
                    // and the level together.
                    if (ppattributes.ContainsKey(attributeChannelRestoreLevel) && ppattributes.ContainsKey(attributeChannelRestoreToPreviousLevelAtPowerOn))
                    {
                        var isPreviousLevelAtPowerOn = Convert.ToInt32(ppattributes[attributeChannelRestoreToPreviousLevelAtPowerOn]);
                        var chRestoreLevel = DataHelper.ConvertToInteger(ppattributes[attributeChannelRestoreLevel], 16);
                        // A flag of 1 selects option 1 (restore to previous); otherwise the raw
                        // hex level becomes the option value, e.g. "80" gives 128, and it is not
                        // converted to a percentage.
                        PowerRecovery = isPreviousLevelAtPowerOn == 1 ? isPreviousLevelAtPowerOn : chRestoreLevel;
                        initialRestoreLevel = chRestoreLevel;
                    }

                    // The stored value is a hex count of seconds.
                    if (ppattributes.ContainsKey(attributeRestrikeDelay))
                        RestrikeDelay.SelectedTime = ProcessRestrikeDelayPpAttribute(ppattributes[attributeRestrikeDelay]);
                }

                // Runs after every property is set so the notifications reflect the final values.
                UpdateWarnBeofrOffLevelUi(isInitializing, isCancel);
            }
            finally
            {
                IsInitialising = false;
                IsCancel = false;
            }
        }

        /// <inheritdoc/>
        public override void SerialiseAllAttributes(out IDictionary<AttribueDetail, IDictionary<string, string>> dbattributes, out IDictionary<string, string> ppattributes, out IDictionary<string, string> customattributes, out IDictionary<int, IDictionary<string, string>> daliatributes)
        {
            // The base class fills the dictionaries first, and this section then overwrites or
            // removes its own keys.
            base.SerialiseAllAttributes(out dbattributes, out ppattributes, out customattributes, out daliatributes);

            // Inverse of the parsing step: percentage to device level, then hex.
            ppattributes[attributeTurnOnThreshold] = DataHelper.PercentageToLevel(TurnOnThreshold).ConvertToHexaDecimal();

            // Example: 1 becomes binary "1", is padded to "0001" and reversed to "1000" before the
            // digits are space-separated.
            ppattributes[attributeWarnBeforeOffTime] = DataHelper.ConvertToBinary(WarnBeforeOffTime)
                .PadLeft(4, '0').Reverse().GetSpaceSeperatedString();

            if (WarnBeforeOffTime != 0)
            {
                ppattributes[attributeWarnBeforeOffLevel] = DataHelper.PercentageToLevel(WarnBeforeOffLevel).ConvertToHexaDecimal();
            }
            else
            {
                // With no warning time the level key is deleted, so a previously loaded level is
                // not written back.
                ppattributes.Remove(attributeWarnBeforeOffLevel);
            }

            if (PowerRecovery == 1)
            {
                // Writes back the level read at initialisation, since option 1 only means
                // restore-to-previous and carries no level of its own.
                ppattributes[attributeChannelRestoreLevel] = initialRestoreLevel.ConvertToHexaDecimal();
                ppattributes[attributeChannelRestoreToPreviousLevelAtPowerOn] = PowerRecovery.ToString();
            }
            else
            {
                // Any other option value is the restore level itself, written as hex with the flag
                // cleared.
                ppattributes[attributeChannelRestoreLevel] = PowerRecovery.ConvertToHexaDecimal();
                ppattributes[attributeChannelRestoreToPreviousLevelAtPowerOn] = "0";
            }

            // Whole seconds only, e.g. 59:55 gives 3595, encoded as a two-byte hex value.
            ppattributes[attributeRestrikeDelay] = ((int)RestrikeDelay.SelectedTime.TotalSeconds).ConvertToTwoByteHexaDecimalValue();
        }

        /// <inheritdoc/>
        public override IEnumerable<object> GetStandardValuesForProperty(string propertyname)
        {
            // These cases return the same collection instances on every call, so the grid shares
            // them.
            switch (propertyname)
            {
                case nameof(WarnBeforeOffTime):
                    return warnBeforeOffTimeCollection;
                case nameof(WarnBeforeOffLevel):
                    return warnBeforeOffLevelCollection;
                case nameof(PowerRecovery):
                    return powerRecoveryCollection;
                case nameof(TurnOnThreshold):
                    //Percentage value of 100 is not supported by PP manager, so excluded it in the collection
                    return DeviceConstants.GetPercentageList().Where(percentage => percentage.SelectedValue != 100).ToList();
                default:
                    return base.GetStandardValuesForProperty(propertyname);
            }
        }

        /// <inheritdoc/>
        public override bool GetPropertyHasStandardValues(string propertyname)
        {
            // Must agree with GetStandardValuesForProperty so that each combo-box property gets
            // its list.
            switch (propertyname)
            {
                case nameof(TurnOnThreshold):
                case nameof(WarnBeforeOffTime):
                case nameof(WarnBeforeOffLevel):
                case nameof(PowerRecovery):
                    return true;
                default:
                    return base.GetPropertyHasStandardValues(propertyname);
            }
        }

        /// <inheritdoc/>
        public override bool GetPropertyVisibility(string propertyname)
        {
            // Visibility follows the helper value, so it changes as soon as WarnBeforeOffTime
            // changes.
            if (propertyname == nameof(WarnBeforeOffLevel))
            {
                return WarnBeforeOffLevelVisiblity;
            }

            return base.GetPropertyVisibility(propertyname);
        }

        /// <summary>
        /// The modified state is shown on the parent device rather than on this section.
        /// </summary>
        protected override void SetIsModified()
        {
            parentDevice.RaisePropertyChanged(nameof(IsModified));
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Names returned here are re-announced when the given property changes, through
        /// RaiseConnectedPropertyChangeFor.
        /// </summary>
        protected override string[] GetConnectedPropertiesNameList(string propertyName)
        {
            switch (propertyName)
            {
                case nameof(WarnBeforeOffTime):
                    return new string[] { nameof(WarnBeforeOffLevel)};
                default:
                    return base.GetConnectedPropertiesNameList(propertyName);
            }
        }

        /// <summary>
        /// The keys are built once per instance, and the name list is added to rather than
        /// replaced.
        /// </summary>
        private void InitializeAdvancedSectionAttribute(int chIndex)
        {
            attributeTurnOnThreshold = $"Ch{chIndex}TurnOnThreshold";
            attributeRestrikeDelay = $"Ch{chIndex}RestrikeDelay";
            attributeWarnBeforeOffTime = $"Ch{chIndex}WarnBeforeOffTime";
            attributeWarnBeforeOffLevel = $"Ch{chIndex}WarnBeforeOffLevel";
            attributeChannelRestoreLevel = $"Ch{chIndex}RestoreLevel";
            attributeChannelRestoreToPreviousLevelAtPowerOn = $"Ch{chIndex}RestoreToPreviousLevelAtPowerOn";

            advancedSectionPpAttributesName.AddRange(new string[]
            {
                attributeTurnOnThreshold,
                attributeRestrikeDelay,
                attributeWarnBeforeOffTime,
                attributeWarnBeforeOffLevel,
                attributeChannelRestoreLevel,
                attributeChannelRestoreToPreviousLevelAtPowerOn
            });
        }

        /// <summary>
        /// Splits a hex seconds count into minutes and seconds, e.g. 0x12C = 300 gives 5:00 and 95
        /// gives 1:35.
        /// </summary>
        private TimeSpan ProcessRestrikeDelayPpAttribute(string restrikeDelayFromPpAttribute)
        {
            var restrikeDelaySeconds = DataHelper.ConvertToInteger(restrikeDelayFromPpAttribute, 16);
            var minutes = restrikeDelaySeconds / 60;
            var seconds = restrikeDelaySeconds % 60;
            
            return new TimeSpan(0, minutes, seconds);
        }

        /// <summary>
        /// Raising WarnBeforeOffTime on initialise lets the grid re-evaluate the level row's
        /// visibility, and on cancel WarnBeforeOffLevel is re-announced so its editor shows the
        /// restored value.
        /// </summary>
        private void UpdateWarnBeofrOffLevelUi(bool isInitializing, bool isCancel)
        {
            //update WarnBeforeOffLevel UI
            if (isInitializing)
            {
                this.RaisePropertyChanged(nameof(WarnBeforeOffTime));
            }

            if (isCancel)
            {
                this.RaisePropertyChanged(nameof(WarnBeforeOffLevel));
            }
        }

        #endregion
    }
}
