/*
 * Models one dimmer channel of a unit for a property grid, keeping its name, location, dimming
 * mode and group settings, and passing lamp profile and other advanced settings to a nested
 * NCCDimmerChannelAdvanced. All attribute keys are built from the channel index when the object is
 * constructed. InitialiseFromAttributes reads those keys into the properties, and
 * SerialiseAllAttributes writes them back in the same encodings. While loading, flags suppress
 * name validation and lamp profile changes. Whether the dimming mode can be edited follows the
 * parent unit's global section as an observable. The grid asks per property whether it is enabled,
 * read-only or has a list of values.
 */
using IxneNor.CBus.Services;
using IxneNor.CBus.PropertyEditor.Model.CBus;
using System.Reactive.Linq;
using ActiproSoftware.Windows.Controls.Grids.PropertyEditors;
using DynamicData.Binding;
using ReactiveUI;
using IxneNor.CBus.Core;
using IxneNor.CBus.PropertyEditor.Editors;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reactive;
using System.Text.RegularExpressions;

using LangPE = IxneNor.CBus.Language.PropertyEditor;

#pragma warning disable CS8603 // Possible null reference return.
#pragma warning disable CS8602 // Dereference of a possibly null reference.
#pragma warning disable CS8605 // Unboxing a possibly null value.
#pragma warning disable CS8618 // Non-nullable field must contain a non-null value when exiting constructor. Consider declaring as nullable.
namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
    /// <summary>
    /// Lets the property grid expand the channel into its child properties rather than edit it as
    /// one value.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class NCCDimmerChannel : BaseNCCChannel
    {
        #region Fields
        readonly int channelIndex;
        string? attributeApplicationIndex;
        string? attributeGroup;
        string? attributeDimmingMode;
        string? attributeWarnBeforeOffLevel;
        string? dbattributeChannelName;
        /// <summary>
        /// Project attribute keys belonging to this channel, filled by InitializeChannelAttributes
        /// and used to keep only this channel's entries before calling the base initialiser.
        /// </summary>
        List<string> channelSectionPpAttributesName;
        /// <summary>
        /// Database attribute names for this channel, the object id and the channel tag name,
        /// passed to GetEntryForGivenDbAttribute.
        /// </summary>
        List<string> channelDbAttributeName;
        /// <summary>
        /// Holds the latest value of the dimming-mode-allowed observable built in the constructor.
        /// </summary>
        ObservableAsPropertyHelper<bool> dimmingModeEnableStateHelper;
        /// <summary>
        /// The two choices shown for DimmingMode: 0 for trailing edge and 1 for leading edge.
        /// </summary>
        ObservableCollectionExtended<object> DimminModesCollection;
        DimmerChannelLogic dimmerChannelLogic;
        int dimmingMode;
        string channelName;
        string? channelLocation;
        NCCDimmerChannelAdvanced advanced;

        private readonly NccDeviceChannelValidator validator;

        /// <summary>
        /// Read by GetPropertyEnabled, so the grid enables DimmingMode only while the parent's
        /// global section allows changes.
        /// </summary>
        private bool DimmingModeEnableState => dimmingModeEnableStateHelper.Value;
        #endregion

        /// <summary>
        /// Dimmer channel <paramref name="channelIndex"/> of a dimmer unit. The dimming mode can be
        /// changed unless the unit's global section disables it, and the channel name must be
        /// unique among the unit's channels on the network.
        /// </summary>
        public NCCDimmerChannel(
            IPropertyEditorObject parentPEObject,
            ObservableLampProfileAndDimmingCurvesDataSource lampProfileAndDimmingCurvesDataSource,
            int channelIndex,
            int networkAddress,
            IObservable<DynamicData.IChangeSet<CbusObservableApplication>> applications,
            INetworkService nsvc,
            ISchedulerService schsvc,
            IDialogService dgsvc)
            : base(parentPEObject, channelIndex, networkAddress, applications, nsvc, schsvc, dgsvc)
        {
            this.channelIndex = channelIndex;
            this.channelSectionPpAttributesName = new List<string>();
            this.channelDbAttributeName = new List<string>();
            // Must run after both lists are created and before anything reads the attribute key
            // fields, which stay null until this call.
            this.InitializeChannelAttributes();

            this.DimminModesCollection = new ObservableCollectionExtended<object>
            {
                new KeyValueSelectionPair { SelectedValue = 0, DisplayValue = LangPE.TrailingEdge },
                new KeyValueSelectionPair { SelectedValue = 1, DisplayValue = LangPE.LeadingEdge },
            };

            // The current name always passes, so re-entering an unchanged name is accepted. Any
            // other name must not already exist on the network for this group's application
            // address and the parent device address, or 0 when there is no parent device.
            this.validator = new NccDeviceChannelValidator
            {
                IsUniqueChannelNameFunc = name => name == this.ChannelName
                    || !this.networkService.ChannelNameExists(this.NetworkAddress, this.Group.ApplicationAddress, this.parentDevice?.DeviceAddress ?? 0, name)
            };

            // The logic object watches ChannelName through this observable and receives every
            // later rename.
            this.dimmerChannelLogic = new DimmerChannelLogic(parentPEObject, channelIndex, this.WhenAnyValue(x => x.ChannelName), this.schedulerService);
            // The advanced section shares the same DimmerChannelLogic instance, so both see one
            // channel state.
            this.advanced = new NCCDimmerChannelAdvanced(parentPEObject, lampProfileAndDimmingCurvesDataSource, this.dimmerChannelLogic, channelIndex, applications,
                new BaseDimmerChannelAdvancedSection.BaseDimmerServices(this.schedulerService, this.networkService, this.dialogService));

            // The parent is checked only once, here. A dimmer unit that has a global section gives
            // the inverse of its DisableDimmerModeChange flag; any other parent gives a constant
            // true.
            var dimmingModeChangeAllowed = parentPEObject is BaseDIMDDX { GlobalSection: not null } dimmer
                ? dimmer.GlobalSection.WhenAnyValue(x => x.DisableDimmerModeChange).Select(disabled => !disabled)
                : System.Reactive.Linq.Observable.Return(true);
            this.dimmingModeEnableStateHelper = dimmingModeChangeAllowed.ToProperty(this, nameof(this.DimmingModeEnableState));
        }

        #region public properties



        [Browsable(false)]
        public int ChannelIndex
        {
            get { return this.channelIndex; }
        }

        [Browsable(true)]
        [Display(Name = nameof(LangPE.DimmingMode), Description = nameof(LangPE.DimmingModeDescription), ResourceType = typeof(LangPE), Order = 2)]
        [Editor(typeof(CustomComboBoxPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
        public int DimmingMode
        {
            get => this.dimmingMode;
            set
            {
                this.SetPropertyIfChanged(ref this.dimmingMode, value);
                // Runs on every assignment, even when the value is unchanged, so the lamp profile
                // always gets the current mode.
                UpdateLampProfileIfRequired(value);
            }
        }
        /// <summary>
        /// Passes the dimming mode on to the advanced lamp profile, and moves the profile selection
        /// only after loading has finished.
        /// </summary>
        private void UpdateLampProfileIfRequired(int modeValue)
        {
            // Always updated, even while loading, so the lamp profile's mode stays in line with
            // the channel.
            advanced.LampProfile.ChannelDimmingMode = modeValue;
            if (IsInitialising || IsCancel)
                return;
            // Follows the mode only while the selection is 0 or 1. For example, mode 1 with
            // selection 0 sets the selection to 1, but selection 2 is left alone.
            if (advanced.LampProfile.LampProfileViewModel.ProfileSelection <= 1)
                advanced.LampProfile.LampProfileViewModel.ProfileSelection = modeValue;
        }
        [Browsable(true)]
        [Display(Name = nameof(LangPE.ChannelName), Description = nameof(LangPE.ChannelNameDescription), ResourceType = typeof(LangPE), Order = 3)]
        public string ChannelName
        {
            get { return this.channelName; }
            set
            {
                // Validation is skipped while loading or cancelling so stored names are accepted
                // as they are.
                if (!IsInitialising && !this.IsCancel)
                {
                    string validatorMessage;
                    var returnValue = this.validator.ValidateChannelName(value, out validatorMessage);
                    if (!returnValue)
                    {
                        // Throwing stops the assignment, so the field keeps its old name.
                        throw new ArgumentException(validatorMessage);
                    }
                }

                this.SetPropertyIfChanged(ref this.channelName, value);
            }
        }

        [Browsable(true)]
        [Display(Name = nameof(LangPE.ChannelLocation), Description = nameof(LangPE.ChannelLocationDescription), ResourceType = typeof(LangPE), Order = 4)]
        public string? ChannelLocation
        {
            get { return this.channelLocation; }
            set { this.SetPropertyIfChanged(ref this.channelLocation, value); }
        }

        [Browsable(false)]
        public DimmerChannelLogic DimmerChannelLogic
        {
            get { return this.dimmerChannelLogic; }
        }
        [Browsable(true)]
        [Display(Name = nameof(LangPE.DimmerChannelAdvanced), Description = nameof(LangPE.DimmerChannelAdvanced), ResourceType = typeof(LangPE), Order = 5)]
        public NCCDimmerChannelAdvanced Advanced
        {
            get { return this.advanced; }
        }
        #endregion

        #region public method
        /// <summary>
        /// Loads the channel from stored attributes, then the advanced section from the same
        /// unfiltered dictionaries. The initialising and cancel flags are set only for the length
        /// of this call.
        /// </summary>
        public override void InitialiseFromAttributes(IDictionary<AttribueDetail, IDictionary<string, string>>? attributes,
                                                      IDictionary<string, string>? ppattributes, IDictionary<string, string>? customattributes,
                                                      IDictionary<int, IDictionary<string, string>>? daliattributes, bool isInitializing = true, bool isCancel = false)
        {
            var tempdbAttribute = GetEntryForGivenDbAttribute(attributes, channelDbAttributeName);
            // Only this channel's project keys reach the base class, so other channels' entries
            // are not read as this one's.
            var tempPpAttribute = new Dictionary<string, string>(ppattributes.Where(d => channelSectionPpAttributesName.Contains(d.Key)));
            base.InitialiseFromAttributes(tempdbAttribute, tempPpAttribute, customattributes, daliattributes, isInitializing, isCancel);
            // Setting the flags after the base call keeps the ChannelName and DimmingMode setters
            // from validating or changing the profile during the assignments below.
            this.Group.IsInitialising = this.IsInitialising = isInitializing;
            this.IsCancel = isCancel;
            try
            {
                if (attributes != null && attributes.ContainsKey(AttribueDetail.DbOutputChannel) && attributes[AttribueDetail.DbOutputChannel] != null)
                {
                    // Throws KeyNotFoundException if the output channel dictionary lacks this
                    // channel's tag name entry; the finally block still clears the flags.
                    this.ChannelName = attributes[AttribueDetail.DbOutputChannel][this.dbattributeChannelName];
                }

                if (ppattributes != null)
                {
                    if (ppattributes.ContainsKey(this.attributeApplicationIndex))
                    {
                        // Stored as two binary digits in reverse order with spaces, and
                        // zero-based. This reverses the characters, strips the spaces, parses base
                        // 2 and adds 1. It undoes the encoding in SerialiseAllAttributes.
                        this.Group.ApplicationIndex = DataHelper.ConvertToInteger(DataHelper.GetStringWithoutSpace(ppattributes[this.attributeApplicationIndex].Reverse()), 2) + 1;
                    }

                    if (ppattributes.ContainsKey(this.attributeGroup))
                    {
                        // The group address is stored as hexadecimal text.
                        this.Group.SelectedGroupAddress = DataHelper.ConvertToInteger(ppattributes[this.attributeGroup], 16);
                    }

                    if (ppattributes.ContainsKey(this.attributeDimmingMode))
                        this.DimmingMode = Convert.ToInt32(ppattributes[this.attributeDimmingMode]);
                }
                this.Advanced.InitialiseFromAttributes(attributes, ppattributes, customattributes, daliattributes, isInitializing, isCancel);
            }
            finally
            {
                // Runs even when a read above throws, so the object never stays in loading mode.
                this.Group.IsInitialising = this.IsInitialising = false;
                this.IsCancel = false;
            }
        }
        /// <summary>
        /// Writes the base attributes, then this channel's keys, then merges the advanced section's
        /// values into keys that are already present.
        /// </summary>
        public override void SerialiseAllAttributes(out IDictionary<AttribueDetail, IDictionary<string, string>> dbattributes, out IDictionary<string, string> ppattributes, out IDictionary<string, string> customAttr, out IDictionary<int, IDictionary<string, string>>? daliattributes)
        {
            base.SerialiseAllAttributes(out dbattributes, out ppattributes, out customAttr, out daliattributes);
            if (!dbattributes.ContainsKey(AttribueDetail.DbOutputChannel))
            {
                // Ensures the channel name below has a dictionary to go into.
                dbattributes.Add(AttribueDetail.DbOutputChannel, new Dictionary<string, string>());
            }

            dbattributes[AttribueDetail.DbOutputChannel][this.dbattributeChannelName] = this.ChannelName;
            // Inverse of the read in InitialiseFromAttributes. For example, index 2 becomes 1 in
            // binary, is padded to two digits, reversed and space-separated.
            ppattributes[this.attributeApplicationIndex] = DataHelper.GetSpaceSeperatedString(DataHelper.ConvertToBinary(this.Group.ApplicationIndex - 1).PadLeft(2, '0').Reverse());
            ppattributes[this.attributeGroup] = DataHelper.ConvertToHexaDecimal(this.Group.SelectedGroupAddress);
            ppattributes[this.attributeDimmingMode] = Convert.ToString(this.DimmingMode);
            this.Advanced.SerialiseAllAttributes(out var dbChannelAttributes, out var ppChannelAttributes, out var customchannelAttributes, out var daliChannelAttributes);

            // Only entries already present in a category the output holds are overwritten; new
            // keys from the advanced section are dropped.
            foreach (var entry in dbChannelAttributes)
            {
                if (dbattributes.ContainsKey(entry.Key))
                {
                    foreach (var item in entry.Value)

                    {
                        if (dbattributes[entry.Key].ContainsKey(item.Key))
                            dbattributes[entry.Key][item.Key] = item.Value;
                    }
                }
            }

            // When the advanced section leaves out the warn-before-off level, the key is removed
            // so no value for it is written.
            if (!ppChannelAttributes.ContainsKey(this.attributeWarnBeforeOffLevel))
            {
                ppattributes.Remove(this.attributeWarnBeforeOffLevel);
            }

            // As with the database attributes, only keys the output already holds take the
            // advanced section's values.
            foreach (var entry in ppChannelAttributes)
            {
                if (ppattributes.ContainsKey(entry.Key))
                    ppattributes[entry.Key] = entry.Value;
            }
        }
        public override bool GetPropertyEnabled(string propertyname)
        {
            switch (propertyname)
            {
                case nameof(this.DimmingMode):
                    // Follows the parent's global section live, via the helper set up in the
                    // constructor.
                    return this.DimmingModeEnableState;

                case nameof(this.Advanced):
                    return true;

                case nameof(this.ChannelLocation):
                    // Location is always shown disabled and, below, read-only.
                    return false;

                default:
                    return base.GetPropertyEnabled(propertyname);
            }
        }

        public override bool GetPropertyReadOnly(string propertyname)
        {
            switch (propertyname)
            {
                case nameof(this.DimmingMode):
                case nameof(this.Advanced):
                    return false;

                case nameof(this.ChannelLocation):
                    return true;

                default:
                    return base.GetPropertyReadOnly(propertyname);
            }
        }

        public override bool GetPropertyHasStandardValues(string propertyname)
        {
            switch (propertyname)
            {
                case nameof(this.DimmingMode):
                    // Only DimmingMode offers a fixed list of values, supplied by
                    // GetStandardValuesForProperty.
                    return true;

                case nameof(this.ChannelName):
                case nameof(this.ChannelLocation):
                case nameof(this.Advanced):
                    return false;

                default:
                    return base.GetPropertyHasStandardValues(propertyname);
            }
        }

        /// <inheritdoc cref="IPropertyEditorObject.GetStandardValuesForProperty(string)" />
        public override IEnumerable<object> GetStandardValuesForProperty(string propertyname)
        {
            switch (propertyname)
            {
                case nameof(this.DimmingMode):
                    // Items are KeyValueSelectionPair objects whose SelectedValue is the int
                    // stored in DimmingMode.
                    return this.DimminModesCollection;

                default:
                    return base.GetStandardValuesForProperty(propertyname);
            }
        }
        /// <summary>
        /// Builds every key from the channel index. Index 3 gives keys such as "Ch3GroupAddress"
        /// and "Ch3DimmerMode".
        /// </summary>
        private void InitializeChannelAttributes()
        {
            attributeApplicationIndex = $"Ch{this.channelIndex}AppIndexForGroupAddress";
            attributeGroup = $"Ch{this.channelIndex}GroupAddress";
            attributeDimmingMode = $"Ch{this.channelIndex}DimmerMode";
            string attributeMinlevel = $"Ch{this.channelIndex}Minlevel";
            string attributeMaxlevel = $"Ch{this.channelIndex}Maxlevel";
            string attributeWarnBeforeOffTime = $"Ch{this.channelIndex}WarnBeforeOffTime";
            string attributeRestoreLevel = $"Ch{this.channelIndex}RestoreLevel";
            string attributeRestoreToPreviousLevelAtPowerOn = $"Ch{this.channelIndex}RestoreToPreviousLevelAtPowerOn";
            string attributePowerOnDelay = $"Ch{this.channelIndex}PowerOnDelay";
            string attributeChannelProfile = $"Ch{this.channelIndex}ChannelProfileSelection";
            string attributeDimCurveSelection = $"Ch{this.channelIndex}DimCurveSelection";
            this.attributeWarnBeforeOffLevel = $"Ch{this.channelIndex}WarnBeforeOffLevel";
            // The database address is one-based, so index 0 maps to
            // "OutputChannel[Address=1]/TagName".
            this.dbattributeChannelName = $"OutputChannel[Address={this.channelIndex + 1}]/TagName";
            // The list includes the advanced section's keys, which are kept only as locals here.
            // Without them the base initialiser would not receive those entries.
            this.channelSectionPpAttributesName.AddRange(new[]
                {
                    this.attributeApplicationIndex,
                    this.attributeGroup,
                    this.attributeDimmingMode,
                    attributeMaxlevel,
                    attributeMinlevel,
                    attributeWarnBeforeOffTime,
                    this.attributeWarnBeforeOffLevel,
                    attributeRestoreLevel,
                    attributeRestoreToPreviousLevelAtPowerOn,
                    attributePowerOnDelay,
                    attributeChannelProfile,
                    attributeDimCurveSelection
                });
            this.channelDbAttributeName.AddRange(new[]
                {
                    "OID",
                    this.dbattributeChannelName
                });
        }

        /// <summary>
        /// Returns empty so the collapsed channel row in the grid shows no summary text.
        /// </summary>
        public override string ToString() => string.Empty;

        #endregion


    }
}
#pragma warning restore CS8603 // Possible null reference return.
#pragma warning restore CS8602 // Dereference of a possibly null reference.
#pragma warning restore CS8605 // Unboxing a possibly null value.
#pragma warning restore CS8618 // Non-nullable field must contain a non-null value when exiting constructor. Consider declaring as nullable.
