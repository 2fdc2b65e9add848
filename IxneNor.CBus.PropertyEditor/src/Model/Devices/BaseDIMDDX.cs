/*
 * Models a multi-channel dimmer for a property grid. It owns the global, warn-before-off,
 * error-reporting and measurement sections, four logic groups, and aligned per-channel lists of
 * channels, channel logic, remote on/off entries and status rows. InitialiseFromAttributes first
 * loads custom lamp profiles and dimming curves into a data source shared with every channel, then
 * hands the same dictionaries to each part; SerialiseAllAttributes collects each part's output and
 * merges it into the base result. Reactive subscriptions set up in the constructor copy the
 * network address, the project name and the shared error-reporting and measurement settings
 * between parts. They also react to application changes by checking, copying or creating the
 * groups that channels and logic groups use.
 */
using Splat;
using System.Reactive.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.CompilerServices;
using ActiproSoftware.Windows.Controls.Grids;
using ActiproSoftware.Windows.Controls.Grids.PropertyEditors;
using ActiproSoftware.Windows.Extensions;
using DynamicData.Binding;
using ReactiveUI;
using IxneNor.CBus.Core;
using IxneNor.CBus.Core.Classes;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;
using IxneNor.CBus.PropertyEditor.CGate;
using IxneNor.CBus.PropertyEditor.Classes;
using IxneNor.CBus.PropertyEditor.Editors;
using IxneNor.CBus.PropertyEditor.Interfaces;
using IxneNor.CBus.PropertyEditor.Validation;
using IxneNor.CBus.Services;

namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
    using PropertyEditor = IxneNor.CBus.Language.PropertyEditor;

    /// <summary>
    /// Each Display attribute's Name, Description and GroupName are property names on the
    /// PropertyEditor resource class given as ResourceType, so they resolve to localised text. The
    /// grid orders entries within a group by Order.
    /// </summary>
    public class BaseDIMDDX : CbusObservableApplicationSupport, IGroupLevelEditorDevice, IOutputDeviceEssentials, ILogicGroupDeviceSupport
    {
        #region Globals

        /// <summary>
        /// Built once in the constructor with no network address. OnNetworkAddressChange never
        /// updates it, unlike WBO, ErrorReporting and Measurement.
        /// </summary>
        [Browsable(true), Display(Name = "CategoryGlobal", Description = "CategoryGlobal", GroupName = "CategoryGlobal", ResourceType = typeof(PropertyEditor), Order = 1),
         PromoteObject]
        public NccDimmerGlobalSection GlobalSection { get; set; }

        #endregion

        #region Channels

        /// <summary>
        /// InitialiseChannels fills this list together with LogicChannels and RemoteChannels, so
        /// index i in each of the three lists belongs to the same channel. Replacing the list
        /// through the setter does not touch the other two lists.
        /// </summary>
        [Browsable(true), Display(Name = "CategoryChannel", Description = "CategoryChannel", GroupName = "CategoryChannel", ResourceType = typeof(PropertyEditor), Order = 1), IsExpanded(false), PromoteItems]
        public List<NCCDimmerChannel> Channels
        {
            get { return dimmerChannels; }
            set { this.SetPropertyIfChanged(ref dimmerChannels, value); }
        }

        /// <summary>
        /// InitialiseChannels, OnNetworkAddressChange and OnProjectNameChange use this field
        /// directly rather than the Channels property.
        /// </summary>
        private List<NCCDimmerChannel> dimmerChannels;

        #endregion

        #region Warn before OFF

        /// <summary>
        /// The constructor subscribes to this instance for nothing, but OnNetworkAddressChange
        /// writes its NetworkAddress through the property, so that forwarding reaches whatever
        /// instance is current.
        /// </summary>
        [Browsable(true), Display(Name = "CategoryWarnBeforeOff", Description = "CategoryWarnBeforeOff", GroupName = "CategoryWarnBeforeOff", ResourceType = typeof(PropertyEditor), Order = 1),
         PromoteObject]
        public WBOSection WBO { get; set; }

        #endregion

        #region Error Reporting

        /// <summary>
        /// The constructor's cross-link subscriptions observe the instance created there. If a new
        /// section is assigned later, it is not linked to Measurement.
        /// </summary>
        [Browsable(true), Display(Name = "CategoryErrorReporting", Description = "CategoryErrorReporting", GroupName = "CategoryErrorReporting", ResourceType = typeof(PropertyEditor), Order = 1),
         PromoteObject]
        public ErrorReportingSection ErrorReporting { get; set; }

        #endregion

        #region Measurement

        /// <summary>
        /// As with ErrorReporting, the DeviceId, DestinationNetwork and trigger-group links are
        /// attached to the instance built in the constructor.
        /// </summary>
        [Browsable(true), Display(Name = "CategoryMeasurement", Description = "CategoryMeasurement", GroupName = "CategoryMeasurement", ResourceType = typeof(PropertyEditor), Order = 1),
         PromoteObject]
        public MeasurementSection Measurement { get; set; }

        #endregion

        #region Logic Groups

        /// <summary>
        /// Read-only: the four logic groups are created in the constructor and never replaced.
        /// RaiseLogicGroupAddressChanged ties LogicGroup1 to each channel's GA13 flags.
        /// </summary>
        [Display(Name = "LogicGroup1", GroupName = "CategoryLogicGroups", ResourceType = typeof(PropertyEditor), Order = 1)]
        public NCCLogicGroup LogicGroup1 => logicgroup1;

        /// <summary>
        /// Tied to the GA14 flags in RaiseLogicGroupAddressChanged.
        /// </summary>
        [Display(Name = "LogicGroup2", GroupName = "CategoryLogicGroups", ResourceType = typeof(PropertyEditor), Order = 2)]
        public NCCLogicGroup LogicGroup2 => logicgroup2;

        /// <summary>
        /// Tied to the GA15 flags in RaiseLogicGroupAddressChanged.
        /// </summary>
        [Display(Name = "LogicGroup3", GroupName = "CategoryLogicGroups", ResourceType = typeof(PropertyEditor), Order = 3)]
        public NCCLogicGroup LogicGroup3 => logicgroup3;

        /// <summary>
        /// Tied to the GA16 flags in RaiseLogicGroupAddressChanged.
        /// </summary>
        [Display(Name = "LogicGroup4", GroupName = "CategoryLogicGroups", ResourceType = typeof(PropertyEditor), Order = 4)]
        public NCCLogicGroup LogicGroup4 => logicgroup4;

        /// <summary>
        /// Each entry is the DimmerChannelLogic object owned by the matching channel, not a copy,
        /// so an edit here is an edit to the channel. The category editor declared here is matched
        /// by the LogicGroups editor built in GetCategoryEditors.
        /// </summary>
        [Display(Name = "ChannelLogic", GroupName = "CategoryLogicGroups", Description = "ChannelLogicDescription", ResourceType = typeof(PropertyEditor), Order = 5), Editor(typeof(LogicCategoryEditor), typeof(CategoryEditor)),
         MergableProperty(false)]
        public IList<DimmerChannelLogic> LogicChannels => channelLogicData;

        #endregion

        #region On Off

        /// <summary>
        /// One remote on/off entry per channel, created in InitialiseChannels with an observable of
        /// that channel's name.
        /// </summary>
        [Display(Name = "CategoryRemoteOnOff", GroupName = "CategoryRemoteOnOff", Description = "CategoryRemoteOnOff", ResourceType = typeof(PropertyEditor), Order = 6), Editor(typeof(RemoteOnOffCategoryEditor), typeof(CategoryEditor))]
        public IList<DimmerChannelRemote> RemoteChannels => channelRemoteLogicData;

        #endregion

        #region Dimmer Channel Status

        /// <summary>
        /// UpdateChannelStatus replaces the backing list wholesale on each status update and raises
        /// a change notice for this property. Bind to the property rather than holding on to a list
        /// it returned earlier.
        /// </summary>
        [Display(GroupName = "NestedCategoryChannelStatus", ResourceType = typeof(PropertyEditor), Order = 5), Editor(typeof(ChannelStatusCategoryEditor), typeof(CategoryEditor))]
        public IList<ChannelStatus> ChannelStatusValues => channelStatusVal;

        /// <summary>
        /// Not readonly, because UpdateChannelStatus swaps in a new list each time.
        /// </summary>
        protected List<ChannelStatus> channelStatusVal;

        #endregion

        private readonly NCCLogicGroup logicgroup1, logicgroup2, logicgroup3, logicgroup4;
        protected readonly List<DimmerChannelLogic> channelLogicData;
        protected readonly List<DimmerChannelRemote> channelRemoteLogicData;
        /// <summary>
        /// Falls back to the locator in the constructor. Its Dispatcher is the scheduler on which
        /// every cross-link subscription is observed.
        /// </summary>
        protected ISchedulerService? schedulerService;
        private IDeviceService? deviceservice;
        private ILiveNetworkService? livenetworkservice;
        /// <summary>
        /// Used by OnApplicationChange to create groups when the previous application no longer
        /// exists.
        /// </summary>
        private DaliMissingHelper missingHelper;
        /// <summary>
        /// Shared by reference with every channel created in InitialiseChannels. The two Initialise
        /// methods fill its four custom profile and curve slots.
        /// </summary>
        private ObservableLampProfileAndDimmingCurvesDataSource lampProfileAndDimmingCurvesDataSource;
        /// <summary>
        /// Sets how many status columns UpdateChannelStatus builds and how many default tag-name
        /// entries GetChannelNameAttrWithEmptyValue adds. It is independent of the count passed to
        /// InitialiseChannels.
        /// </summary>
        private int supportedChannelsCount;

        /// <summary>
        /// supportedApplicationCount and the network, dialog and scheduler services go to the base
        /// class. lvnsvc is used only here and by the global section.
        /// </summary>
        public BaseDIMDDX(int supportedChannels, int supportedApplicationCount, INetworkService? nsvc, IDialogService? dgsvc, ISchedulerService? schsvc = null, ILiveNetworkService? lvnsvc = null)
            : base(supportedApplicationCount, nsvc, dgsvc, schsvc)
        {
            supportedChannelsCount = supportedChannels;
            // A missing argument is resolved from the Splat locator. A scheduler must be available
            // one way or the other, because its Dispatcher is read when the subscriptions below
            // are made.
            schedulerService = schsvc ?? Locator.Current.GetService<ISchedulerService>();
            // Always taken from the locator; no constructor argument overrides it.
            deviceservice = Locator.Current.GetService<IDeviceService>();
            livenetworkservice = lvnsvc ?? Locator.Current.GetService<ILiveNetworkService>();

            // OnApplicationChange uses this handler to copy groups from a previous application
            // into a new one.
            PasteHandler = new PEPasteHandler(networkService, dialogService, schedulerService);
            // UpdateDeviceStatus casts DeviceStatus back to NccDimmerDeviceStatus, so a derived
            // class that replaces it without overriding that method must keep this type.
            DeviceStatus = new NccDimmerDeviceStatus();

            // The channel lists are filled together by InitialiseChannels, called by the derived
            // unit once this constructor has run.
            dimmerChannels = new List<NCCDimmerChannel>();
            channelLogicData = new List<DimmerChannelLogic>();
            channelRemoteLogicData = new List<DimmerChannelRemote>();
            channelStatusVal = new List<ChannelStatus>();
            // Created before any channel exists, because InitialiseChannels hands this same
            // instance to each channel it builds.
            lampProfileAndDimmingCurvesDataSource = new ObservableLampProfileAndDimmingCurvesDataSource(this);

            // Unlike the three sections below, the global section is not given the network address
            // here.
            GlobalSection = new NccDimmerGlobalSection(this, networkService, livenetworkservice, deviceservice, dialogService, schedulerService);
            // These sections receive NetworkAddress as it is at construction;
            // OnNetworkAddressChange pushes later changes.
            WBO = new WBOSection(this, NetworkAddress, networkService, schedulerService, dialogService, deviceservice);
            ErrorReporting = new ErrorReportingSection(this, NetworkAddress, networkService, schedulerService, dialogService, deviceservice);
            Measurement = new MeasurementSection(this, NetworkAddress, networkService, schedulerService, dialogService, deviceservice);

            // Error reporting and measurement share the device id and destination network, and
            // each shows the other's trigger groups. The initial values are skipped for the shared
            // settings.
            ErrorReporting.WhenAnyValue(x => x.DeviceId).Skip(1).ObserveOn(schedulerService.Dispatcher).Subscribe(OnMeasurementDeviceIdChange);
            Measurement.WhenAnyValue(x => x.DeviceId).Skip(1).ObserveOn(schedulerService.Dispatcher).Subscribe(OnErrorReportOutgoingDeviceIdChange);
            // Skip(1) drops the value WhenAnyValue emits at subscription time, so construction
            // does not copy defaults from one section to the other.
            ErrorReporting.WhenAnyValue(x => x.DestinationNetwork).Skip(1).ObserveOn(schedulerService.Dispatcher).Subscribe(OnMeasurementDestinationNetworkChange);
            Measurement.WhenAnyValue(x => x.DestinationNetwork).Skip(1).ObserveOn(schedulerService.Dispatcher).Subscribe(OnErrorReportDestinationNetworkChange);
            // This link has no Skip, so the current error-reporting trigger group is also copied
            // once to Measurement, and that first copy arrives through the dispatcher rather than
            // inline.
            ErrorReporting.WhenAnyValue(x => x.TriggerGroup.SelectedGroupAddress).ObserveOn(schedulerService.Dispatcher).Subscribe(OnMeasurementErrorReportTriggerGroupAddressChange);
            // Observing two properties yields a (send, clear) tuple whenever either one changes,
            // so both measurement trigger groups are always copied together into ErrorReporting.
            Measurement.WhenAnyValue(x => x.SendTriggerGroup.SelectedGroupAddress, y => y.ClearTriggerGroup.SelectedGroupAddress)
                       .ObserveOn(schedulerService.Dispatcher)
                       .Subscribe(changes => OnErrorReportingTriggerGroupAddressChangeSet(changes));

            // Logic groups are numbered 1 to 4 and named after their properties.
            logicgroup1 = new NCCLogicGroup(this, 1, nameof(LogicGroup1), NetworkAddress, applicationsPropertyChangeSet, networkService, schedulerService);
            logicgroup2 = new NCCLogicGroup(this, 2, nameof(LogicGroup2), NetworkAddress, applicationsPropertyChangeSet, networkService, schedulerService);
            logicgroup3 = new NCCLogicGroup(this, 3, nameof(LogicGroup3), NetworkAddress, applicationsPropertyChangeSet, networkService, schedulerService);
            logicgroup4 = new NCCLogicGroup(this, 4, nameof(LogicGroup4), NetworkAddress, applicationsPropertyChangeSet, networkService, schedulerService);

            // WhenAnyValue fires at once with the current address. At that point dimmerChannels is
            // still empty, so channels made later get the address from InitialiseChannels instead.
            this.WhenAnyValue(x => x.NetworkAddress).Subscribe(OnNetworkAddressChange);

            // Used to create missing groups when no previous application exists to copy from.
            missingHelper = new DaliMissingHelper(this.WhenAnyValue(x => x.NetworkAddress),
                                                  this.WhenAnyValue(x => x.UnitAddress));

            // Fires at once with the current name, but only the logic groups and channels already
            // in dimmerChannels receive it; channels created later wait for the next name change.
            this.WhenAnyValue(x => x.CurrentProjectName).Subscribe(OnProjectNameChange);

            // The registered callback receives a zero-based application index;
            // OnApplicationViewModelChange adds 1 before calling OnApplicationChange, which
            // compares against the one-based ApplicationIndex of channels and logic groups.
            ForEachApplicationAddressChanged(OnApplicationViewModelChange);
        }

        /// <summary>
        /// Order matters here. Custom attribute defaults and tag-name placeholders come first, then
        /// the base class, then the lamp profiles and dimming curves, and only then the sections,
        /// logic groups and per-channel objects. The IsInitialising and IsCancel flags stay set for
        /// the whole run and are cleared in finally, even if a part throws.
        /// </summary>
        public override void InitialiseFromAttributes(IDictionary<AttribueDetail, IDictionary<string, string>> attributes, IDictionary<string, string> ppattributes, IDictionary<string, string> customattributes, IDictionary<int, IDictionary<string, string>> daliattributes, bool isInitializing = true, bool isCancel = false)
        {
            // For a network device the supplied custom attributes are always replaced by defaults.
            // For any other device, defaults are used only when the dictionary is empty.
            if (IsNetworkDevice || !customattributes.Any())
            {
                customattributes = GetCustomLoadProfileAttrWithDefaultvalue();
            }
            if (IsNetworkDevice)
            {
                // Adds empty tag names for every channel under DbOutputChannel, changing the
                // caller's dictionary, and only when that key is not already present.
                if (!attributes.ContainsKey(AttribueDetail.DbOutputChannel))
                    attributes.Add(AttribueDetail.DbOutputChannel, GetChannelNameAttrWithEmptyValue());
            }
            base.InitialiseFromAttributes(attributes, ppattributes, customattributes, daliattributes, isInitializing, isCancel);
            // Set after the base call so the parts below, and the profile and curve loaders that
            // read IsCancel, see these values.
            IsInitialising = isInitializing;
            IsCancel = isCancel;
            try
            {
                if (attributes != null)
                {
                }

                // With no ppattributes, the sections, logic groups, profiles and curves are
                // skipped, but the three channel loops below still run with a null ppattributes.
                if (ppattributes != null)
                {
                    // Profiles and curves go into the shared data source before any channel is
                    // initialised further down.
                    InitialiseCustomLamProfile(attributes, ppattributes, customattributes);
                    InitialiseDimmingCurve(attributes, ppattributes);
                    // The application list is optional; when the key is absent the base class's
                    // applications stay as they were.
                    if (ppattributes.ContainsKey("Application"))
                    {
                        InitializeApplications(ppattributes["Application"]);
                    }

                    // Warn before off
                    WBO.InitialiseFromAttributes(attributes, ppattributes, customattributes, daliattributes, isInitializing, isCancel);

                    // NCC - Error Reporting
                    ErrorReporting.InitialiseFromAttributes(attributes, ppattributes, customattributes, daliattributes, isInitializing, isCancel);

                    // Measurement
                    Measurement.InitialiseFromAttributes(attributes, ppattributes, customattributes, daliattributes, isInitializing, isCancel);

                    //NCC
                    GlobalSection.InitialiseFromAttributes(attributes, ppattributes, customattributes, daliattributes, isInitializing, isCancel);

                    //Logic Groups
                    LogicGroup1.InitialiseFromAttributes(attributes, ppattributes, customattributes, daliattributes, isInitializing, isCancel);
                    LogicGroup2.InitialiseFromAttributes(attributes, ppattributes, customattributes, daliattributes, isInitializing, isCancel);
                    LogicGroup3.InitialiseFromAttributes(attributes, ppattributes, customattributes, daliattributes, isInitializing, isCancel);
                    LogicGroup4.InitialiseFromAttributes(attributes, ppattributes, customattributes, daliattributes, isInitializing, isCancel);
                }

                //Channel logic
                foreach (DimmerChannelLogic channel in LogicChannels)
                {
                    // UpdateUIProperties runs straight after each logic entry is initialised, with
                    // the same flags.
                    channel.InitialiseFromAttributes(attributes, ppattributes, customattributes, daliattributes, isInitializing, isCancel);
                    channel.UpdateUIProperties(isInitializing, isCancel);
                }

                // Channels
                foreach (NCCDimmerChannel channel in Channels)
                {
                    // Reads the IsInitialising and IsCancel properties set above; during this call
                    // they equal the parameters.
                    channel.InitialiseFromAttributes(attributes, ppattributes, customattributes, daliattributes, IsInitialising, IsCancel);
                }

                //RemoteChannel
                foreach (var channel in RemoteChannels)
                {
                    channel.InitialiseFromAttributes(attributes, ppattributes, customattributes, daliattributes, isInitializing, isCancel);
                }
            }
            finally
            {
                // Always cleared, so the flags never stay set once initialisation has ended, even
                // after an exception.
                IsInitialising = false;
                IsCancel = false;
            }
        }

        /// <summary>
        /// Reads the four custom lamp profile slots. Slot i is stored at data-source index
        /// GetLampProfileAndDimmingCurveSelectionIndex(i), for example slot 1 at 4. Text fields
        /// come from customattributes and fall back to defaults when a key is absent. The eight
        /// numeric fields come from ppattributes through the indexer, so all eight DimChProfile
        /// keys must exist for each slot or the lookup throws.
        /// </summary>
        private void InitialiseCustomLamProfile(IDictionary<AttribueDetail, IDictionary<string, string>> attributes, IDictionary<string, string> ppattributes, IDictionary<string, string> customattributes)
        {
            for (var i = 1; i <= 4; i++)
            {
                var lampProfile = GetLampProfileAndDimmingCurveSelectionIndex(i);
                // These eight pp key patterns must stay identical to the ones
                // SerialiseAllAttributes writes back.
                var minconductionLabel = $"DimChProfile{i}MinimumConduction";
                var maxconductionLabel = $"DimChProfile{i}MaximumConduction";
                var fadeWhenOnStepSizeLabel = $"DimChProfile{i}FadeWhenOnStepSize";
                var fadeToOffStepSizeLabel = $"DimChProfile{i}FadeToOffStepSize";
                var startupDurCyclesLabel = $"DimChProfile{i}StartupDurationCycles";
                var startupCondLabel = $"DimChProfile{i}StartupConduction";
                var startupfadeCondLabel = $"DimChProfile{i}StartupFadeStepSize";
                var startupFadeTargetLabel = $"DimChProfile{i}StartupFadeToTargetStepSize";

                // The custom-attribute key names come from StringHelper, the same calls used by
                // SerialiseAllAttributes and GetCustomLoadProfileAttrWithDefaultvalue.
                var loadBrandLabel = StringHelper.GetLoadBrandPropertyNameForLampProfile(i);
                var loadModelLabel = StringHelper.GetLoadModelPropertyNameForLampProfile(i);
                var loadQuantityLabel = StringHelper.GetLoadQuantityPropertyNameForLampProfile(i);
                var notesLabel = StringHelper.GetCustomNotesPropertyNameForLampProfile(i);
                var loadTypeLabel = StringHelper.GetLoadTypePropertyNameForLampProfile(i);
                var dimmingModeLabel = StringHelper.GetDimmingModePropertyNameForLampProfile(i);
                var mainsFreqLabel = StringHelper.GetMainsFrequencyPropertyNameForLampProfile(i);

                // LoadQuantity falls back to 0 and MainsFrequency to 50 both when the key is
                // missing and when StringToNullableInt returns null for its value. These match the
                // defaults in GetCustomLoadProfileAttrWithDefaultvalue; for example, an absent
                // frequency key yields 50.
                var customProfDetInfo = new CustomLoadProfileDetails
                {
                    LoadProfileIndex = lampProfile,
                    LoadBrand = customattributes.ContainsKey(loadBrandLabel) ? customattributes[loadBrandLabel] : string.Empty,
                    LoadModel = customattributes.ContainsKey(loadModelLabel) ? customattributes[loadModelLabel] : string.Empty,
                    LoadTypeName = customattributes.ContainsKey(loadTypeLabel) ? customattributes[loadTypeLabel] : string.Empty,
                    CustomNotes = customattributes.ContainsKey(notesLabel) ? customattributes[notesLabel] : string.Empty,
                    DimmingModeName = customattributes.ContainsKey(dimmingModeLabel) ? customattributes[dimmingModeLabel] : string.Empty,
                    LoadQuantity = customattributes.ContainsKey(loadQuantityLabel) ? DataHelper.StringToNullableInt(customattributes[loadQuantityLabel]) != null ? Convert.ToInt32(customattributes[loadQuantityLabel]) : 0 : 0,
                    MainsFrequency = customattributes.ContainsKey(mainsFreqLabel) ? DataHelper.StringToNullableInt(customattributes[mainsFreqLabel]) != null ?  Convert.ToInt32(customattributes[mainsFreqLabel]) : 50 : 50,

                    MinConduction = DataHelper.ConvertToInteger(ppattributes[minconductionLabel], 16),
                    MaxConduction = DataHelper.ConvertToInteger(ppattributes[maxconductionLabel], 16),
                    FadeWhenOnStepSize = DataHelper.ConvertToInteger(ppattributes[fadeWhenOnStepSizeLabel], 16),
                    FadeToOffStepSize = DataHelper.ConvertToInteger(ppattributes[fadeToOffStepSizeLabel], 16),
                    StartupDuration = DataHelper.ConvertToInteger(ppattributes[startupDurCyclesLabel], 16),
                    StartupConduction = DataHelper.ConvertToInteger(ppattributes[startupCondLabel], 16),
                    StartupFadeStepSize = DataHelper.ConvertToInteger(ppattributes[startupfadeCondLabel], 16),
                    StartupFadeToTargetStepSize = DataHelper.ConvertToInteger(ppattributes[startupFadeTargetLabel], 16)
                };

                //Update the LampProfileAndDimmingDataSource with the custom values
                lampProfileAndDimmingCurvesDataSource.UpdateCustomLampProfileData(lampProfile, customProfDetInfo);
                // On cancel, every channel's profile selection is set to 0 after the slot's data
                // is reloaded. This check sits inside the slot loop, so it repeats for each of the
                // four slots.
                if (IsCancel)
                {
                    foreach (NCCDimmerChannel channel in Channels)
                    {
                        channel.Advanced.LampProfile.LampProfileViewModel.ProfileSelection = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Reads the four custom dimming curves from the UserDimCurveAX/AY to DX/DY pp keys into
        /// the same data-source indexes as the lamp profiles (slot i at index 3 + i). Both keys
        /// must exist for each slot.
        /// </summary>
        private void InitialiseDimmingCurve(IDictionary<AttribueDetail, IDictionary<string, string>> attributes, IDictionary<string, string> ppattributes)
        {
            for (var i = 1; i <= 4; i++)
            {
                var lampProfile = GetLampProfileAndDimmingCurveSelectionIndex(i);
                var keys = GetDimmingCurveXandYattributes(i);
                var xkey = keys.Key;
                var ykey = keys.Value;

                // Values are space-separated tokens, and each point spans two consecutive tokens;
                // SerialiseAllAttributes writes one ConvertToTwoByteHexaDecimalValue result per
                // point, followed by a space.
                var xvalues = ppattributes[xkey].Split(' ');
                var yvalues = ppattributes[ykey].Split(' ');

                // The minimum and maximum conduction on a custom curve are fixed values and are
                // not read from the attributes.
                var customCurveData = new CustomDimmingCurveDetails { CurveIndex = lampProfile, MinConduction = 1800, MaxConduction = 8000 };

                // j steps by 2, so 2n tokens give n points, and x and y are read at the same
                // indexes. An odd token count makes xvalues[j + 1] go out of range, and the y
                // string needs at least as many tokens as the x string.
                for (var j = 0; j < xvalues.Length; j = j + 2)
                {
                    // The two tokens are joined with a space and converted as one base-16 value.
                    var x = DataHelper.ConvertToInteger(xvalues[j] + " " + xvalues[j + 1], 16);
                    var y = DataHelper.ConvertToInteger(yvalues[j] + " " + yvalues[j + 1], 16);

                    customCurveData.AddCurvePoints(x, y);
                }

                //Update the LampProfileAndDimmingDataSource with the custom values
                lampProfileAndDimmingCurvesDataSource.UpdateCustomDimmingCurveData(lampProfile, customCurveData);
                // On cancel, each channel's curve selection is set to 0, as with the lamp
                // profiles.
                if (IsCancel)
                {
                    foreach (NCCDimmerChannel channel in Channels)
                    {
                        channel.Advanced.DimmingCurve.DimmingCurveViewModel.CurveSelection = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Starts from the base result and merges in each part's output through
        /// UpdateRelevantAttributes, which overwrites only keys the base result already has. The
        /// Application entry and the profile and curve keys are written directly with the indexer,
        /// so they are added even when absent. When two parts emit the same key, the later one
        /// wins, and the profile keys are written last.
        /// </summary>
        public override void SerialiseAllAttributes(out IDictionary<AttribueDetail, IDictionary<string, string>> attributes, out IDictionary<string, string> ppattributes, out IDictionary<string, string> customattributes, out IDictionary<int, IDictionary<string, string>> daliattributes)
        {
            base.SerialiseAllAttributes(out attributes, out ppattributes, out customattributes, out daliattributes);
            // The base class may return null, so empty dictionaries are created before anything is
            // written into them.
            if (attributes == null) attributes = new Dictionary<AttribueDetail, IDictionary<string, string>>();
            if (ppattributes == null) ppattributes = new Dictionary<string, string>();
            //Applications
            ppattributes["Application"] = SerializeApplicationValues();

            //Warn before Off
            WBO.SerialiseAllAttributes(out var wboAttributes, out var wboPpattributes, out _, out _);
            UpdateRelevantAttributes(attributes, ppattributes, wboAttributes, wboPpattributes);

            //ErrorReporting
            ErrorReporting.SerialiseAllAttributes(out var ncARepAttributes, out var ppNcARepAttributes, out _, out _);
            UpdateRelevantAttributes(attributes, ppattributes, ncARepAttributes, ppNcARepAttributes);

            Measurement.SerialiseAllAttributes(out var measurementAttributes, out var ppMeasurementAttributes, out _, out _);
            UpdateRelevantAttributes(attributes, ppattributes, measurementAttributes, ppMeasurementAttributes);

            //Global
            GlobalSection.SerialiseAllAttributes(out var globalAttributes, out var ppGlobalAttributes, out _, out _);
            UpdateRelevantAttributes(attributes, ppattributes, globalAttributes, ppGlobalAttributes);

            //Channels
            foreach (var channel in Channels)
            {
                channel.SerialiseAllAttributes(out var dimmerAttributes, out var ppDimmerAttributes, out _, out _);
                UpdateRelevantAttributes(attributes, ppattributes, dimmerAttributes, ppDimmerAttributes);
            }

            //LogicGroups
            LogicGroup1.SerialiseAllAttributes(out var logicGrpAttributes, out var ppLogicGrpAttributes, out _, out _);
            UpdateRelevantAttributes(attributes, ppattributes, logicGrpAttributes, ppLogicGrpAttributes);

            LogicGroup2.SerialiseAllAttributes(out logicGrpAttributes, out ppLogicGrpAttributes, out _, out _);
            UpdateRelevantAttributes(attributes, ppattributes, logicGrpAttributes, ppLogicGrpAttributes);

            LogicGroup3.SerialiseAllAttributes(out logicGrpAttributes, out ppLogicGrpAttributes, out _, out _);
            UpdateRelevantAttributes(attributes, ppattributes, logicGrpAttributes, ppLogicGrpAttributes);

            LogicGroup4.SerialiseAllAttributes(out logicGrpAttributes, out ppLogicGrpAttributes, out _, out _);
            UpdateRelevantAttributes(attributes, ppattributes, logicGrpAttributes, ppLogicGrpAttributes);

            foreach (DimmerChannelLogic channel in LogicChannels)
            {
                channel.SerialiseAllAttributes(out var logicAttributes, out var ppLogicAttributes, out _, out _);
                UpdateRelevantAttributes(attributes, ppattributes, logicAttributes, ppLogicAttributes);
            }

            //RemoteChannel
            foreach (var channel in RemoteChannels)
            {
                channel.SerialiseAllAttributes(out var remoteChAttributes, out var ppRemoteChAttributes, out _, out _);
                UpdateRelevantAttributes(attributes, ppattributes, remoteChAttributes, ppRemoteChAttributes);
            }

            //LampProfileAndDimmingCurve

            for (var lampprofileindx = 1; lampprofileindx <= 4; lampprofileindx++)
            {
                // A slot missing from the data source is skipped, and its keys keep whatever value
                // the base result held.
                var customProfInfo = lampProfileAndDimmingCurvesDataSource.CustomLamProfileDetailsCollection.FirstOrDefault(x => x.LoadProfileIndex.Equals(GetLampProfileAndDimmingCurveSelectionIndex(lampprofileindx)));

                if (customProfInfo == null) continue;

                // These pp key patterns match those read by InitialiseCustomLamProfile, so a saved
                // profile loads back into the same slot.
                var minconductionLabel = $"DimChProfile{lampprofileindx}MinimumConduction";
                var maxconductionLabel = $"DimChProfile{lampprofileindx}MaximumConduction";
                var fadeWhenOnStepSizeLabel = $"DimChProfile{lampprofileindx}FadeWhenOnStepSize";
                var fadeToOffStepSizeLabel = $"DimChProfile{lampprofileindx}FadeToOffStepSize";
                var startupDurCyclesLabel = $"DimChProfile{lampprofileindx}StartupDurationCycles";
                var startupCondLabel = $"DimChProfile{lampprofileindx}StartupConduction";
                var startupfadeCondLabel = $"DimChProfile{lampprofileindx}StartupFadeStepSize";
                var startupFadeTargetLabel = $"DimChProfile{lampprofileindx}StartupFadeToTargetStepSize";

                var loadBrandLabel = StringHelper.GetLoadBrandPropertyNameForLampProfile(lampprofileindx);
                var loadModelLabel = StringHelper.GetLoadModelPropertyNameForLampProfile(lampprofileindx);
                var loadQuantityLabel = StringHelper.GetLoadQuantityPropertyNameForLampProfile(lampprofileindx);
                var notesLabel = StringHelper.GetCustomNotesPropertyNameForLampProfile(lampprofileindx);
                var loadTypeLabel = StringHelper.GetLoadTypePropertyNameForLampProfile(lampprofileindx);
                var dimmingModeLabel = StringHelper.GetDimmingModePropertyNameForLampProfile(lampprofileindx);
                var mainsFreqLabel = StringHelper.GetMainsFrequencyPropertyNameForLampProfile(lampprofileindx);

                // Written with the indexer, so these custom keys are added even when the base
                // result lacked them.
                customattributes[loadBrandLabel] = customProfInfo.LoadBrand;
                customattributes[loadModelLabel] = customProfInfo.LoadModel;
                customattributes[loadQuantityLabel] = customProfInfo.LoadQuantity.ToString();
                customattributes[loadTypeLabel] = customProfInfo.LoadTypeName;
                customattributes[dimmingModeLabel] = customProfInfo.DimmingModeName;
                customattributes[notesLabel] = customProfInfo.CustomNotes;
                customattributes[mainsFreqLabel] = customProfInfo.MainsFrequency.ToString();

                // Numeric profile fields are stored as two-byte hex strings, which
                // InitialiseCustomLamProfile reads back with ConvertToInteger in base 16.
                ppattributes[minconductionLabel] = DataHelper.ConvertToTwoByteHexaDecimalValue(customProfInfo.MinConduction);
                ppattributes[maxconductionLabel] = DataHelper.ConvertToTwoByteHexaDecimalValue(customProfInfo.MaxConduction);
                ppattributes[fadeWhenOnStepSizeLabel] = DataHelper.ConvertToTwoByteHexaDecimalValue(Convert.ToInt32(customProfInfo.FadeWhenOnStepSize));
                ppattributes[fadeToOffStepSizeLabel] = DataHelper.ConvertToTwoByteHexaDecimalValue(Convert.ToInt32(customProfInfo.FadeToOffStepSize));
                ppattributes[startupDurCyclesLabel] = DataHelper.ConvertToTwoByteHexaDecimalValue(Convert.ToInt32(customProfInfo.StartupDuration));
                ppattributes[startupCondLabel] = DataHelper.ConvertToTwoByteHexaDecimalValue(Convert.ToInt32(customProfInfo.StartupConduction));
                ppattributes[startupfadeCondLabel] = DataHelper.ConvertToTwoByteHexaDecimalValue(Convert.ToInt32(customProfInfo.StartupFadeStepSize));
                ppattributes[startupFadeTargetLabel] = DataHelper.ConvertToTwoByteHexaDecimalValue(Convert.ToInt32(customProfInfo.StartupFadeToTargetStepSize));
            }

            for (var dimCurveInx = 1; dimCurveInx <= 4; dimCurveInx++)
            {
                // Curves use the same slot-to-index mapping as profiles, and a slot with no curve
                // in the data source is skipped.
                var customDimmingCurveData = lampProfileAndDimmingCurvesDataSource.CustomDimmingCurveDetailsCollection.FirstOrDefault(x => x.CurveIndex.Equals(GetLampProfileAndDimmingCurveSelectionIndex(dimCurveInx)));

                if (customDimmingCurveData == null) continue;

                var xvalues = string.Empty;
                var yvalues = string.Empty;

                // Each point contributes one hex value, followed by a space, to each string.
                // TrimEnd then removes the final space, so the token layout matches what
                // InitialiseDimmingCurve splits.
                foreach (var point in customDimmingCurveData.CurvePoints)
                {
                    xvalues = xvalues + DataHelper.ConvertToTwoByteHexaDecimalValue(point.X) + " ";
                    yvalues = yvalues + DataHelper.ConvertToTwoByteHexaDecimalValue(point.Y) + " ";
                }
                xvalues = xvalues.TrimEnd();
                yvalues = yvalues.TrimEnd();
                var keys = GetDimmingCurveXandYattributes(dimCurveInx);

                ppattributes[keys.Key] = xvalues;
                ppattributes[keys.Value] = yvalues;
            }
        }

        #region Paste

        [Browsable(false)]
        public PEPasteHandler PasteHandler { get; private set; }

        #endregion

        /// <summary>
        /// Supplies the three category editors named by the Editor attributes on LogicChannels,
        /// RemoteChannels and ChannelStatusValues. Each editor is linked to its list through
        /// PropertyName and to its view through EditorTemplateKey.
        /// </summary>
        public override IEnumerable<CategoryEditor> GetCategoryEditors()
        {
            var logicgroupeditor = new CategoryEditor()
            {
                Category = PropertyEditor.CategoryLogicGroups,
                EditorTemplateKey = "LogicCategoryEditorTemplate",
                DisplayName = PropertyEditor.CategoryLogicGroups,
                Properties = { new CategoryEditorProperty() { PropertyName = nameof(LogicChannels) } }
            };


            var onoffeditor = new CategoryEditor()
            {
                Category = PropertyEditor.CategoryRemoteOnOff,
                EditorTemplateKey = "RemoteCategoryEditorTemplate",
                DisplayName = PropertyEditor.CategoryRemoteOnOff,
                Properties = { new CategoryEditorProperty() { PropertyName = nameof(RemoteChannels) } }
            };

            var channelstatus = new CategoryEditor
            {
                Category = PropertyEditor.ChannelStatus,
                EditorTemplateKey = "ChannelStatusCategoryEditorTemplate",
                DisplayName = PropertyEditor.ChannelStatus,
                Properties = { new CategoryEditorProperty() { PropertyName = nameof(ChannelStatusValues) } }
            };

            return new CategoryEditorCollection { logicgroupeditor, onoffeditor, channelstatus };
        }

        /// <summary>
        /// Maps LogicGroup1 to 4 onto each channel's GA13 to GA16 flags. For the named group, it
        /// raises the enabled-state change on every channel and, when that group's address is 255
        /// (no group selected, as elsewhere in this class), clears the channel's association. Any
        /// other name does nothing.
        /// </summary>
        public void RaiseLogicGroupAddressChanged(string propertyname)
        {
            if (propertyname == nameof(LogicGroup1))
            {
                foreach (DimmerChannelLogic channel in LogicChannels)
                {
                    channel.RaisePropertyChanged(nameof(channel.IsLogicGA13Enabled));
                    if (LogicGroup1.Group.SelectedGroupAddress == 255)
                    {
                        channel.LogicGA13Association = false;
                    }
                }
            }
            else if (propertyname == nameof(LogicGroup2))
            {
                foreach (DimmerChannelLogic channel in LogicChannels)
                {
                    channel.RaisePropertyChanged(nameof(channel.IsLogicGA14Enabled));
                    if (LogicGroup2.Group.SelectedGroupAddress == 255)
                    {
                        channel.LogicGA14Association = false;
                    }
                }
            }
            else if (propertyname == nameof(LogicGroup3))
            {
                foreach (DimmerChannelLogic channel in LogicChannels)
                {
                    channel.RaisePropertyChanged(nameof(channel.IsLogicGA15Enabled));
                    if (LogicGroup3.Group.SelectedGroupAddress == 255)
                    {
                        channel.LogicGA15Association = false;
                    }
                }
            }
            else if (propertyname == nameof(LogicGroup4))
            {
                foreach (DimmerChannelLogic channel in LogicChannels)
                {
                    channel.RaisePropertyChanged(nameof(channel.IsLogicGA16Enabled));
                    if (LogicGroup4.Group.SelectedGroupAddress == 255)
                    {
                        channel.LogicGA16Association = false;
                    }
                }
            }
        }

        /// <summary>
        /// Device-level values are applied first, then the channel table is rebuilt.
        /// IsStatusUpdating is true for the whole update.
        /// </summary>
        public override void UpdateStatus(IDictionary<string, string> attributes, IDictionary<string, string> ppattributes, bool isInitialRequest = false)
        {
            IsStatusUpdating = true;
            UpdateDeviceStatus(attributes, ppattributes, isInitialRequest);
            UpdateChannelStatus(attributes, ppattributes);
            IsStatusUpdating = false;
        }

        /// <summary>
        /// The switch has only a default branch, so every property name gets 255.
        /// </summary>
        public int GetGroupAddress(string propertyname)
        {
            switch (propertyname)
            {
                default:
                    return 255;
            }
        }

        /// <summary>
        /// Builds channelcount channels, numbered from 0, and adds each channel, its own logic
        /// object and a new remote entry to the three lists in the same order, which keeps their
        /// indexes aligned. Calling it again appends more channels. The schedulerService parameter
        /// hides the field of that name, so when the argument is omitted, null is what the channel
        /// and remote objects receive.
        /// </summary>
        protected void InitialiseChannels(int channelcount, ISchedulerService schedulerService = null)
        {
            for (int i = 0; i < channelcount; i++)
            {
                NCCDimmerChannel channel = new(this, lampProfileAndDimmingCurvesDataSource, i, NetworkAddress, applicationsPropertyChangeSet, networkService, schedulerService, null);
                dimmerChannels.Add(channel);

                // The remote entry watches this observable, so it follows later renames of the
                // channel.
                var outputnameobservable = channel.WhenAnyValue(x => x.ChannelName);

                DimmerChannelLogic logicData = channel.DimmerChannelLogic;
                channelLogicData.Add(logicData);

                DimmerChannelRemote remoteOnOffData = new DimmerChannelRemote(this, i, outputnameobservable, schedulerService);
                channelRemoteLogicData.Add(remoteOnOffData);
            }
        }

        /// <summary>
        /// Maps custom slot numbers 1 to 4 to data-source indexes 4 to 7; for example, slot 3 gives
        /// 6. Any other number gives 8.
        /// </summary>
        private int GetLampProfileAndDimmingCurveSelectionIndex(int selection)
        {
            switch (selection)
            {
                case 1:
                    return 4;
                case 2:
                    return 5;
                case 3:
                    return 6;
                case 4:
                    return 7;
                default:
                    //Custom configuration at 0x08
                    return 8;
            }
        }

        /// <summary>
        /// Slots 1 to 4 map to the A to D curve key pairs. Any other number returns a default pair
        /// whose key and value are null.
        /// </summary>
        private KeyValuePair<string, string> GetDimmingCurveXandYattributes(int curveNumber)
        {
            return curveNumber switch
            {
                1 => new KeyValuePair<string, string>("UserDimCurveAX", "UserDimCurveAY"),
                2 => new KeyValuePair<string, string>("UserDimCurveBX", "UserDimCurveBY"),
                3 => new KeyValuePair<string, string>("UserDimCurveCX", "UserDimCurveCY"),
                4 => new KeyValuePair<string, string>("UserDimCurveDX", "UserDimCurveDY"),
                _ => default,
            };
        }

        #region Applications Category

        /// <summary>
        /// Runs after an application slot changes. It collects the groups selected by channels and
        /// logic groups on that slot, checks which of them are missing from the new application,
        /// and then either only refreshes, leaves things untouched, clears the missing groups, or
        /// fills them in by copying from the previous application or creating them. Errors are
        /// logged and reported in a dialog, because as an async void method it has no caller to
        /// receive them.
        /// </summary>
        private async void OnApplicationChange(int? previousapplication, int applicationAddress, int applicationIndex)
        {
            var isApplicationSetToUnused = applicationAddress == 255;

            // PE tries to set unused value to channels followed by appIndex set to 1. This leads to confusion of too many application chnage. Hence return from here if not needed further.
            if (isApplicationSetToUnused)
            {
                // An unused (255) address is replaced by the address at index 1 in the first
                // channel's list, so this path needs at least one channel.
                // isApplicationSetToUnused keeps its value so that the affected items are later
                // moved back to index 1.
                var selectedApp1Address = Channels.First().Group.SelectedAppIndexItemSource.First(app => app.Index.Equals(1)).Address;
                applicationAddress = selectedApp1Address;
            }

            var application = networkService.LookupApplication(NetworkAddress, applicationAddress);

            try
            {
                if (application != null)
                {
                    // Groups are loaded only when CanLoadGroups allows it; otherwise the groups
                    // already cached are used.
                    if (CbusObservableHelper.CanLoadGroups(NetworkAddress, applicationAddress))
                    {
                        await networkService.LoadGroupsForApplicationAsync(NetworkAddress, applicationAddress).ConfigureAwait(true);
                    }

                    // These queries are deferred. Each later use, including each Contains on
                    // missingGroups, rereads the current group addresses and ApplicationIndex of
                    // the channels and logic groups rather than a snapshot, so changes made in the
                    // loops below affect what later iterations see.
                    var channelsWithSelectedApplication = Channels.Where(c => c.Group.ApplicationIndex.Equals(applicationIndex));
                    // 255 means no group, so such entries are left out; for example, channels on
                    // groups 5, 5 and 255 contribute only {5}.
                    var selectedGroupsInChannels = channelsWithSelectedApplication.Select(ch => ch.Group.SelectedGroupAddress).Where(gr => gr != 255).Distinct();


                    var logicGroupsWithSelectedApplication = GetLogicGroups().Where(c => c.Group.ApplicationIndex.Equals(applicationIndex));
                    var selectedGroupsFromLogicGroups = logicGroupsWithSelectedApplication.Select(ch => ch.Group.SelectedGroupAddress).Where(gr => gr != 255).Distinct();

                    var selectedGroupsFromChangedApplication = selectedGroupsInChannels.Union(selectedGroupsFromLogicGroups).Distinct();

                    // With no real group in use there is nothing to check, so the items are only
                    // moved or refreshed.
                    if (!selectedGroupsFromChangedApplication.Any())
                    {
                        SetAppIndexFor(isApplicationSetToUnused, channelsWithSelectedApplication, logicGroupsWithSelectedApplication);
                        return;
                    }


                    // Current selected application may not contain the selected group (Address). This should be displayed in 'equated to' pane. Eg. 189/254.(a/g). Application in this case : 189

                    var groupsInCurrentSelectedApplication = await networkService.GetGroupsAsync(CurrentProjectName, NetworkAddress, applicationAddress, selectedGroupsFromChangedApplication).ConfigureAwait(true);
                    var missingGroups = selectedGroupsFromChangedApplication.Where(x => !groupsInCurrentSelectedApplication.Select(g => g.Address).Contains(x));

                    if (!missingGroups.Any())
                    {
                         SetAppIndexFor(isApplicationSetToUnused, channelsWithSelectedApplication, logicGroupsWithSelectedApplication);
                        return;
                    }

                    // Without a real previous application there is nothing to copy from and no
                    // prompt is shown, so the channels and logic groups keep their groups and
                    // indexes unchanged.
                    if (previousapplication == null || previousapplication == 255)
                    {
                        return;
                    }

                    var usersChoice = await IsUserWillingToCreateGroup(application.Name).ConfigureAwait(true);

                    // When the user declines, only items whose group is missing are cleared to 255
                    // and, for the unused case, moved to index 1. Items whose groups exist are not
                    // refreshed here.
                    if (!usersChoice)
                    {
                        foreach (var channel in channelsWithSelectedApplication)
                        {
                            if (!missingGroups.Contains(channel.Group.SelectedGroupAddress))
                                continue;
                            channel.Group.SelectedGroupAddress = 255;
                            if (isApplicationSetToUnused)
                                channel.Group.ApplicationIndex = 1;
                        }
                        foreach (var logicgrp in logicGroupsWithSelectedApplication)
                        {
                            if (!missingGroups.Contains((logicgrp.Group.SelectedGroupAddress)))
                                continue;
                            logicgrp.Group.SelectedGroupAddress = 255;
                            if (isApplicationSetToUnused)
                                logicgrp.Group.ApplicationIndex = 1;
                        }
                        return;
                    }

                    // When the previous application still exists, its missing groups are copied
                    // into the new one through the paste handler; otherwise the helper creates
                    // them directly.
                    var previousAppAlreadyExists = networkService.LookupApplication(NetworkAddress, (int)previousapplication) != null;
                    if (!previousAppAlreadyExists)
                    {
                        await missingHelper.TryCreateGroups(new Dictionary<int, IEnumerable<int>> { { applicationAddress, missingGroups } });
                    }
                    else
                    {
                        var pastedata = new CommissionPaste(
                            CBusDataFactory.CreateGroupsDataObject(
                                CurrentProjectName,
                                NetworkAddress,
                                Convert.ToInt32(previousapplication),
                                 missingGroups.ToList()));

                        // Limits the target index range for the pasted groups.
                        var targetIndexLimit = new Range(0, 254);
                        await PasteHandler.PasteGroupsForPEApplicationChange(NetworkAddress, applicationAddress, targetIndexLimit, pastedata).ConfigureAwait(true);
                    }

                    // Queried again after creating or pasting, so only groups that still failed to
                    // appear count as missing.
                    groupsInCurrentSelectedApplication = await networkService.GetGroupsAsync(CurrentProjectName, NetworkAddress, applicationAddress, selectedGroupsFromChangedApplication).ConfigureAwait(true);
                    missingGroups = selectedGroupsFromChangedApplication.Where(x => !groupsInCurrentSelectedApplication.Select(g => g.Address).Contains(x));

                    foreach (var channel in channelsWithSelectedApplication)
                    {
                        if (isApplicationSetToUnused)
                            channel.Group.ApplicationIndex = 1;
                        // Only items whose group now exists are notified of the application
                        // change.
                        if (!missingGroups.Contains(channel.Group.SelectedGroupAddress))
                        {
                            channel.OnApplicationvalueChangedInApplicationsCategory();
                        }

                        // Checked against the application's group cache rather than the query
                        // result above; a group not in that cache is cleared to 255.
                        if (!application.ObservableGroupsCache.Items.Any(g => g.Address.Equals(channel.Group.SelectedGroupAddress)))
                            channel.Group.SelectedGroupAddress = 255;
                    }
                    foreach (var logicgrp in logicGroupsWithSelectedApplication)
                    {
                        if (isApplicationSetToUnused)
                            logicgrp.Group.ApplicationIndex = 1;
                        if (!missingGroups.Contains(logicgrp.Group.SelectedGroupAddress))
                        {
                            logicgrp.OnApplicationValueChangedInApplicationsCategory();
                        }

                        if (!application.ObservableGroupsCache.Items.Any(g => g.Address.Equals(logicgrp.Group.SelectedGroupAddress)))
                            logicgrp.Group.SelectedGroupAddress = 255;
                    }
                }
                else
                {
                    Log.Warn($"C-Bus application {applicationAddress} not found in cache for index {applicationIndex}");
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await dialogService.ShowErrorDialogAsync(Common.Refresh, Networks.Error_LoadingApplciationData);
            }
        }

        /// <summary>
        /// Refreshes every given channel and logic group after an application change, first moving
        /// it to index 1 when the application was set to unused. It is static and uses only its
        /// arguments.
        /// </summary>
        internal static void SetAppIndexFor(bool isApplicationSetToUnused, IEnumerable<NCCDimmerChannel> channelsWithSelectedApplication, IEnumerable<NCCLogicGroup> logicGroupsWithSelectedApplication)
        {
            foreach (var channel in channelsWithSelectedApplication)
            {
                if (isApplicationSetToUnused)
                    channel.Group.ApplicationIndex = 1;
                channel.OnApplicationvalueChangedInApplicationsCategory();
            }
            foreach (var logicgrp in logicGroupsWithSelectedApplication)
            {
                if (isApplicationSetToUnused)
                    logicgrp.Group.ApplicationIndex = 1;
                logicgrp.OnApplicationValueChangedInApplicationsCategory();
            }
        }

        /// <summary>
        /// Returns a new list on each call, in order 1 to 4, so adding or removing items does not
        /// affect the device.
        /// </summary>
        public List<NCCLogicGroup> GetLogicGroups()
        {
            return new List<NCCLogicGroup>()
            {
                LogicGroup1,LogicGroup2,LogicGroup3,LogicGroup4
            };
        }
        #endregion


        #region Static methods to update the device attributes with user selected mode for ProductProfileDatabase values

        /// <summary>
        /// Merges a part's output into the target dictionaries, overwriting only keys that already
        /// exist at both levels. For example, with target {A: {x: 1}} and part {A: {x: 2, y: 3}, B:
        /// {z: 4}}, the target becomes {A: {x: 2}}; y and B are dropped. Part pp keys absent from
        /// the target are dropped in the same way.
        /// </summary>
        public static void UpdateRelevantAttributes(
           IDictionary<AttribueDetail, IDictionary<string, string>> attributes, IDictionary<string, string> ppattributes,
           IDictionary<AttribueDetail, IDictionary<string, string>> subCategoryDbAttributes, IDictionary<string, string> subCategoryPpattributes)
        {
            foreach (var attr in subCategoryDbAttributes)
            {
                if (!attributes.ContainsKey(attr.Key))
                    continue;

                foreach (var subAttr in attr.Value)
                {
                    if (!attributes[attr.Key].ContainsKey(subAttr.Key))
                        continue;

                    attributes[attr.Key][subAttr.Key] = subAttr.Value;
                }
            }

            foreach (var subAttr in subCategoryPpattributes)
            {
                if (!ppattributes.ContainsKey(subAttr.Key))
                    continue;

                ppattributes[subAttr.Key] = subAttr.Value;
            }
        }
        #endregion

        #region Status

        /// <summary>
        /// Each status field is set only when its key is present, so a partial reply leaves the
        /// other fields unchanged. On the initial request, firmware version, voltage and
        /// power-supply state are not applied even when present. All keys are read from attributes
        /// except the power-supply control, which comes from ppattributes.
        /// </summary>
        protected virtual void UpdateDeviceStatus(IDictionary<string, string> attributes, IDictionary<string, string> ppattributes, bool isInitialRequest = false)
        {
            NccDimmerDeviceStatus status = (NccDimmerDeviceStatus)DeviceStatus;

            //Hardware Version
            if (attributes.ContainsKey("HardwareVersion"))
            {
                status.HardwareVersion = attributes["HardwareVersion"];
            }
            // NCC FW
            if (attributes.ContainsKey("FirmwareVersion"))
            {
                if (!isInitialRequest)
                    status.NccFirmwareVersion = attributes["FirmwareVersion"];
            }

            //Status
            if (attributes.ContainsKey("ClockGenActive"))
            {
                status.IsClockActive = PPValue.ConvertBoolPPValueToString(attributes["ClockGenActive"]);
            }

            if (attributes.ContainsKey("NetVoltage"))
            {
                if (!isInitialRequest)
                    status.Voltage = Convert.ToDouble(attributes["NetVoltage"]);
            }

            if (ppattributes.ContainsKey("CBusPowerSupplyControl"))
            {
                if (!isInitialRequest)
                    status.InbuiltCbusPowerSupplyActive = ProcessInbuiltCbusPowerSupplyValue(ppattributes["CBusPowerSupplyControl"]);
            }

            if (attributes.ContainsKey("LoadCurrent"))
            {
                status.PowerSupplyLoad = attributes["LoadCurrent"];
            }
            if (attributes.ContainsKey("RegulatorOutVoltage"))
            {
                status.PowerSupplyOutputVoltage = attributes["RegulatorOutVoltage"];
            }

            if (attributes.ContainsKey("RegulatorOutPower"))
            {
                status.LoadPower = attributes["RegulatorOutPower"];
            }

            if (attributes.ContainsKey("Temperature"))
            {
                status.UnitTemperature = attributes["Temperature"];
            }
        }

        /// <summary>
        /// Builds the status table with one row per status field; each row's list has one entry per
        /// channel, indexed from 0. Keys carry the zero-based channel index, so channel 1's mode is
        /// read from Mode0. A missing key yields an empty string, which keeps every row the same
        /// length as the header. The list is swapped in and the property raised so the bound editor
        /// reloads.
        /// </summary>
        protected virtual void UpdateChannelStatus(IDictionary<string, string> attributes, IDictionary<string, string> ppattributes)
        {
            var loadIncompatible = new List<string>();
            var channelOffline = new List<string>();
            var mode = new List<string>();
            var modeerror = new List<string>();
            var overtemperaturewindback = new List<string>();
            var overtemperatureshutdown = new List<string>();
            var overcurrent = new List<string>();
            var channelTemperature = new List<string>();
            var mainsFrequency = new List<string>();

            for (var index = 0; index < supportedChannelsCount; index++)
            {
                var loadincmpKey = string.Format("LoadIncompatible{0}", index.ToString());

                loadIncompatible.Add(attributes.ContainsKey(loadincmpKey) ? DataHelper.ConvertToPascalCase(attributes[loadincmpKey]) : string.Empty);

                var modekey = string.Format("Mode{0}", index.ToString());

                // Mode values go through ProcessModeValue, while most boolean-like fields go
                // through ConvertToPascalCase and temperature is shown as received.
                mode.Add(attributes.ContainsKey(modekey) ? ProcessModeValue(attributes[modekey]) : string.Empty);

                var offlineKey = string.Format("ChannelOffline{0}", index.ToString());

                channelOffline.Add(attributes.ContainsKey(offlineKey) ? DataHelper.ConvertToPascalCase(attributes[offlineKey]) : string.Empty);

                var modeerrorKey = string.Format("ModeError{0}", index.ToString());

                modeerror.Add(attributes.ContainsKey(modeerrorKey) ? DataHelper.ConvertToPascalCase(attributes[modeerrorKey]) : string.Empty);

                var ovtempwindbackKey = string.Format("OverTempWindBackActive{0}", index.ToString());

                overtemperaturewindback.Add(attributes.ContainsKey(ovtempwindbackKey) ? DataHelper.ConvertToPascalCase(attributes[ovtempwindbackKey]) : string.Empty);

                var ovtempshutdownKey = string.Format("OverTemperatureShutdown{0}", index.ToString());

                overtemperatureshutdown.Add(attributes.ContainsKey(ovtempshutdownKey) ? DataHelper.ConvertToPascalCase(attributes[ovtempshutdownKey]) : string.Empty);

                var overcurrentKey = string.Format("OverCurrentShutdown{0}", index.ToString());

                overcurrent.Add(attributes.ContainsKey(overcurrentKey) ? DataHelper.ConvertToPascalCase(attributes[overcurrentKey]) : string.Empty);

                var temperatureKey = string.Format("ChannelTemperature{0}", index.ToString());

                channelTemperature.Add(attributes.ContainsKey(temperatureKey) ? attributes[temperatureKey] : string.Empty);

                var modulatedKey = string.Format("MainPeriod{0}", index.ToString());

                // The mains period value is converted by ConvertMicroSecsToHz and shown as the
                // resulting number.
                mainsFrequency.Add(attributes.ContainsKey(modulatedKey) ? DataHelper.ConvertMicroSecsToHz(attributes[modulatedKey]).ToString() : string.Empty);

            }

            // The header row holds the channel labels from GetAbreviatedChannelListForStatus, and
            // every other row lines up with it by index.
            var channelStatusCollection = new List<ChannelStatus>() {
                new ChannelStatus() { StatusPropertyName = PropertyEditor.Channel, StatusPropertyValue = GetAbreviatedChannelListForStatus(), IsHeader = true },
                new ChannelStatus() { StatusPropertyName = PropertyEditor.LoadIncompatible, StatusPropertyValue = loadIncompatible },
                new ChannelStatus() { StatusPropertyName = PropertyEditor.Mode, StatusPropertyValue = mode },
                new ChannelStatus() { StatusPropertyName = PropertyEditor.Offline, StatusPropertyValue = channelOffline },
                new ChannelStatus() { StatusPropertyName = PropertyEditor.ModeErr, StatusPropertyValue = modeerror },
                new ChannelStatus() { StatusPropertyName = PropertyEditor.TempWbak, StatusPropertyValue = overtemperaturewindback },
                new ChannelStatus() { StatusPropertyName = PropertyEditor.TempShdn, StatusPropertyValue = overtemperatureshutdown },
                new ChannelStatus() { StatusPropertyName = PropertyEditor.OverCurr, StatusPropertyValue = overcurrent },
                new ChannelStatus() { StatusPropertyName = PropertyEditor.Temp, StatusPropertyValue = channelTemperature },
                new ChannelStatus() { StatusPropertyName = PropertyEditor.MainsFrequency, StatusPropertyValue = mainsFrequency },
            };

            channelStatusVal = channelStatusCollection;
            this.RaisePropertyChanged(nameof(ChannelStatusValues));

        }

        /// <summary>
        /// Labels are numbered from 1 while status keys use 0, so the column labelled with 1 shows
        /// the values read from keys ending in 0.
        /// </summary>
        protected List<string> GetAbreviatedChannelListForStatus()
        {
            List<string> abreviatedchannellist = new List<string>();
            for (var index = 0; index < supportedChannelsCount; index++)
            {
                abreviatedchannellist.Add(string.Format(PropertyEditor.ChannelAbreviated, (index + 1).ToString()));
            }

            return abreviatedchannellist;
        }

        /// <summary>
        /// "0" gives the trailing-edge abbreviation and "1" the leading-edge one; any other number
        /// or any unparseable text gives an empty string.
        /// </summary>
        private string ProcessModeValue(string value)
        {
            if (int.TryParse(value, out var modeValue))
            {
                return modeValue switch
                {
                    0 => PropertyEditor.TrailingEdgeAbreviated,
                    1 => PropertyEditor.LeadingEdgeAbreviated,
                    _ => string.Empty,
                };
            }
            else

                return string.Empty;

        }

        /// <summary>
        /// The value is read in base 16; zero shows as Off and any other value as On. For example,
        /// "00" gives Off and "01" gives On.
        /// </summary>
        private string ProcessInbuiltCbusPowerSupplyValue(string value)
        {
            var intvalue = DataHelper.ConvertToInteger(value, 16);
            return intvalue == 0 ? PropertyEditor.Off : PropertyEditor.On;
        }

        #endregion

        #region Custom Load Profile - DDX 
        public override IDictionary<string, string> GetCustomAttributesForDeviceWithDefaultValues()
        {
            return GetCustomLoadProfileAttrWithDefaultvalue();
        }

        /// <summary>
        /// Builds seven custom keys for each of the four slots, 28 in all. Quantity defaults to "0"
        /// and mains frequency to "50", the same fallbacks InitialiseCustomLamProfile uses; the
        /// text fields default to empty.
        /// </summary>
        private IDictionary<string, string> GetCustomLoadProfileAttrWithDefaultvalue()
        {
            var customAttributes = new Dictionary<string, string>();
            for (var lampprofileindx = 1; lampprofileindx <= 4; lampprofileindx++)
            {
                customAttributes.Add(StringHelper.GetLoadBrandPropertyNameForLampProfile(lampprofileindx), "");
                customAttributes.Add(StringHelper.GetLoadModelPropertyNameForLampProfile(lampprofileindx), "");
                customAttributes.Add(StringHelper.GetLoadQuantityPropertyNameForLampProfile(lampprofileindx), "0");
                customAttributes.Add(StringHelper.GetCustomNotesPropertyNameForLampProfile(lampprofileindx), "");
                customAttributes.Add(StringHelper.GetLoadTypePropertyNameForLampProfile(lampprofileindx), "");
                customAttributes.Add(StringHelper.GetDimmingModePropertyNameForLampProfile(lampprofileindx), "");
                customAttributes.Add(StringHelper.GetMainsFrequencyPropertyNameForLampProfile(lampprofileindx), "50");
            }
            return customAttributes;
        }

        /// <summary>
        /// Builds one empty TagName entry per supported channel, with addresses numbered from 1 up
        /// to supportedChannelsCount. InitialiseFromAttributes adds these for a network device when
        /// DbOutputChannel is absent.
        /// </summary>
        private IDictionary<string, string> GetChannelNameAttrWithEmptyValue()
        {
            var defaultAttributes = new Dictionary<string, string>();
            for (int i = 1; i <= supportedChannelsCount; i++)
            {
                defaultAttributes.Add(string.Format($"OutputChannel[Address={i}]/TagName"), string.Empty);
            }

            return defaultAttributes;
        }
        #endregion

        /// <summary>
        /// Lets other objects raise a change notice on this device by property name.
        /// </summary>
        public void AccessRaisePropertyChanged(string propertyName)
        {
            this.RaisePropertyChanged(propertyName);
        }

        /// <summary>
        /// Offers MIN with Id 1 and MAX with Id 0 as anonymous objects; derived units may override
        /// this list.
        /// </summary>
        public virtual ObservableCollection<object> GetLogicFunctions()

        {

            var comboBoxValue = new ObservableCollectionExtended<object>();

            comboBoxValue.Add(new { Id = 1, Name = PropertyEditor.MIN });

            comboBoxValue.Add(new { Id = 0, Name = PropertyEditor.MAX });

            return comboBoxValue;
        }

        /// <summary>
        /// The name is ignored, and the result is always 255.
        /// </summary>
        public int GetApplication(string propertyname)
        {
            return 255;
        }

        #region Callbacks for helper refactoring


        /// <summary>
        /// Subscribed to ErrorReporting.DeviceId; despite the name, it writes the value to
        /// Measurement.
        /// </summary>
        private void OnMeasurementDeviceIdChange(int id) => Measurement.DeviceId = id;
        /// <summary>
        /// Subscribed to Measurement.DeviceId and writes the value to ErrorReporting.
        /// </summary>
        private void OnErrorReportOutgoingDeviceIdChange(int id) => ErrorReporting.DeviceId = id;

        /// <summary>
        /// Subscribed to ErrorReporting.DestinationNetwork and copies the value to Measurement; the
        /// next handler does the reverse.
        /// </summary>
        private void OnMeasurementDestinationNetworkChange(int networkAddr) => Measurement.DestinationNetwork = networkAddr;
        private void OnErrorReportDestinationNetworkChange(int networkAddr) => ErrorReporting.DestinationNetwork = networkAddr;

        /// <summary>
        /// Copies the error-reporting trigger group address into Measurement.
        /// </summary>
        private void OnMeasurementErrorReportTriggerGroupAddressChange(int groupAddr) => Measurement.ErrorReportingTriggerGroupAddress = groupAddr;

        /// <summary>
        /// Receives the (send, clear) tuple from the measurement trigger groups and stores both
        /// values on ErrorReporting.
        /// </summary>
        private void OnErrorReportingTriggerGroupAddressChangeSet((int sendAddr, int clearAddr) changes)
        {
            ErrorReporting.MeasurmentSendTriggerGroupAddress = changes.sendAddr;
            ErrorReporting.MeasurmentClearTriggerGroupAddress = changes.clearAddr;
        }


        /// <summary>
        /// Pushes the device's network address to the four logic groups, to the channels that exist
        /// now, and to the WBO, error-reporting and measurement sections. GlobalSection is not
        /// updated. It first runs inside the constructor, before any channel exists.
        /// </summary>
        private void OnNetworkAddressChange(int networkAddress)
        {
            logicgroup1.NetworkAddress =
            logicgroup2.NetworkAddress =
            logicgroup3.NetworkAddress =
            logicgroup4.NetworkAddress = networkAddress;
            foreach (var channel in dimmerChannels)
                channel.NetworkAddress = networkAddress;

            WBO.NetworkAddress = networkAddress;
            ErrorReporting.NetworkAddress = networkAddress;
            Measurement.NetworkAddress = networkAddress;
        }

        /// <summary>
        /// Pushes the project name to the four logic groups and to the channels present at the
        /// time, which OnApplicationChange relies on when it queries groups by project.
        /// </summary>
        private void OnProjectNameChange(string projectName)
        {
            logicgroup1.CurrentProjectName =
            logicgroup2.CurrentProjectName =
            logicgroup3.CurrentProjectName =
            logicgroup4.CurrentProjectName = projectName;
            foreach (var channel in dimmerChannels)
                channel.CurrentProjectName = projectName;
        }


        /// <summary>
        /// Converts the zero-based index from the base class's callback into the one-based index
        /// OnApplicationChange compares with ApplicationIndex; for example, index 0 becomes 1.
        /// </summary>
        private void OnApplicationViewModelChange(int? previousAddress, int newAddress, int appIndex) => OnApplicationChange(previousAddress, newAddress, appIndex + 1);

        #endregion
    }
}
