using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reactive.Linq;
using System.Text.Json;
using System.Threading.Tasks;

using ActiproSoftware.Windows.Controls.Grids.PropertyEditors;
using ActiproSoftware.Windows.Extensions;

using DynamicData;
using DynamicData.Binding;

using ReactiveUI;

using IxneNor.CBus.Core;
using IxneNor.CBus.Language;
using IxneNor.CBus.PropertyEditor.Classes;
using IxneNor.CBus.PropertyEditor.CGate;
using IxneNor.CBus.PropertyEditor.Editors;
using IxneNor.CBus.PropertyEditor.Interfaces;
using IxneNor.CBus.Services;

using Splat;

using Application = IxneNor.CBus.Models.Application;
using Group = IxneNor.CBus.Models.Group;

namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
    using PropertyEditor = IxneNor.CBus.Language.PropertyEditor;

    /// <summary>
    /// Joins the application support of its base with ILogicGroupDeviceSupport, which exposes
    /// GetLogicGroups and RaiseLogicGroupAddressChanged.
    /// </summary>
    public class BaseRELDN : CbusObservableApplicationSupport, ILogicGroupDeviceSupport
    {
        #region Private Members

        /// <summary>
        /// The four logic groups are created once in the constructor with numbers 1 to 4. They are
        /// exposed through LogicGroup1 to LogicGroup4 and collected in that order by
        /// GetLogicGroups.
        /// </summary>
        private readonly NCCLogicGroup logicgroup1;
        private readonly NCCLogicGroup logicgroup2;
        private readonly NCCLogicGroup logicgroup3;
        private readonly NCCLogicGroup logicgroup4;
        /// <summary>
        /// Set once from the constructor argument. It is the upper bound of the 1-based loop in
        /// GetChannelNameAttrWithEmptyValue and is also handed to InterlockChannelsSection.
        /// </summary>
        private int supportedChannelsCount;
        /// <summary>
        /// Resolved from the Splat Locator in the constructor. It is passed to the WBO, error
        /// reporting, measurement and global sections.
        /// </summary>
        private IDeviceService deviceservice = null;
        /// <summary>
        /// Taken from the constructor argument when one is supplied, otherwise from the Locator.
        /// Only GlobalSection receives it.
        /// </summary>
        private ILiveNetworkService liveNetworkService = null;
        /// <summary>
        /// Built from the NetworkAddress and UnitAddress observables. OnApplicationChange uses it
        /// to create missing groups, but only when the previous application can no longer be looked
        /// up.
        /// </summary>
        private DaliMissingHelper missingHelper;

        #endregion Private Members
        /// <summary>
        /// Caache which contains output channel data.
        /// </summary>
        protected SourceCache<NCCRELDNChannel, int> channelsCache = new(x => x.ChannelNumber);

        /// <summary>
        /// Backing store for Channels. The constructor binds this instance to channelsCache, so its
        /// contents follow the cache rather than being edited directly.
        /// </summary>
        private ObservableCollectionExtended<NCCRELDNChannel> nccreldnChannels = new();

        /// <summary>
        /// List of logic channels
        /// </summary>
        protected readonly List<DimmerChannelLogic> channelLogicData = new();

        /// <summary>
        /// List of remote channels
        /// </summary>
        protected readonly List<DimmerChannelRemote> channelRemoteLogicData = new();

        /// <summary>
        /// Scheduler service provides access for task scheduling. 
        /// </summary>
        protected ISchedulerService schedulerService = null;

        #region Constructor

        /// <summary>
        /// The order of construction matters. Each section and logic group is created before any
        /// WhenAnyValue subscription that touches it, because WhenAnyValue emits the current value
        /// as soon as it is subscribed. For example, the NetworkAddress subscription writes to all
        /// four logic groups at once, so they must already exist.
        /// </summary>
        public BaseRELDN(int supportedChannels, int supportedApplicationCount, INetworkService nsvc, IDialogService dgsvc, ISchedulerService schsvc = null, ILiveNetworkService lvnsvc = null)
            : base(supportedApplicationCount, nsvc, dgsvc, schsvc)
        {
            supportedChannelsCount = supportedChannels;
            // A null scheduler argument falls back to the registered service. Every ObserveOn
            // below uses schedulerService.Dispatcher, so a scheduler has to be available from one
            // of these two sources.
            schedulerService = schsvc ?? Locator.Current.GetService<ISchedulerService>();
            deviceservice = Locator.Current.GetService<IDeviceService>();
            liveNetworkService = lvnsvc ?? Locator.Current.GetService<ILiveNetworkService>();

            // The paste handler shares the network, dialog and scheduler services.
            // OnApplicationChange uses it to copy groups from the previous application into the
            // new one.
            PasteHandler = new PEPasteHandler(networkService, dialogService, schedulerService);
            // DeviceStatus is created here as a RelayDeviceStatus, which is what
            // UpdateDeviceStatus casts it back to.
            DeviceStatus = new RelayDeviceStatus();

            WBO = new WBOSection(this, NetworkAddress, networkService, schedulerService, dialogService, deviceservice);
            ErrorReporting = new ErrorReportingSection(this, NetworkAddress, networkService, schedulerService, dialogService, deviceservice);
            Measurement = new MeasurementSection(this, NetworkAddress, networkService, schedulerService, dialogService, deviceservice);
            // The interlock section receives the channel cache itself, not a snapshot of it, so
            // channels added later by InitialiseChannels reach it through the same cache.
            InterlockChannelsSection = new InterlockChannelsSection(this, supportedChannelsCount, channelsCache, schedulerService);

            // Bind mirrors the cache, keyed by ChannelNumber, into the collection Channels holds
            // at this moment. An AddOrUpdate with an existing channel number replaces that entry
            // in the bound list.
            channelsCache.Connect().Bind(Channels).Subscribe();

            // Updates dependencies
            ErrorReporting.WhenAnyValue(x => x.DeviceId)
                          .Skip(1)
                          .ObserveOn(schedulerService.Dispatcher)
                          .Subscribe(id => Measurement.DeviceId = id);

            // This is the reverse direction of the DeviceId mirror above, so an edit in either
            // section reaches the other.
            Measurement.WhenAnyValue(x => x.DeviceId)
                       .Skip(1)
                       .ObserveOn(schedulerService.Dispatcher)
                       .Subscribe(id => ErrorReporting.DeviceId = id);

            // DestinationNetwork is mirrored both ways in the same way as DeviceId, again skipping
            // the initial emission.
            ErrorReporting.WhenAnyValue(x => x.DestinationNetwork)
                          .Skip(1)
                          .ObserveOn(schedulerService.Dispatcher)
                          .Subscribe(networkAddr => Measurement.DestinationNetwork = networkAddr);

            // This is the reverse link for DestinationNetwork, from Measurement back to
            // ErrorReporting.
            Measurement.WhenAnyValue(x => x.DestinationNetwork)
                       .Skip(1)
                       .ObserveOn(schedulerService.Dispatcher)
                       .Subscribe(networkAddr => ErrorReporting.DestinationNetwork = networkAddr);

            // There is no Skip here. The current error-reporting trigger group address is
            // therefore copied into Measurement right away, and again on each change of the
            // selected group.
            ErrorReporting.WhenAnyValue(x => x.TriggerGroup.SelectedGroupAddress)
                          .ObserveOn(schedulerService.Dispatcher)
                          .Subscribe(groupAddr => Measurement.ErrorReportingTriggerGroupAddress = groupAddr);

            // Watches both measurement trigger groups as a pair. A change to either one pushes
            // both current addresses, Item1 for send and Item2 for clear, into ErrorReporting.
            Measurement.WhenAnyValue(x => x.SendTriggerGroup.SelectedGroupAddress, y => y.ClearTriggerGroup.SelectedGroupAddress)
                       .ObserveOn(schedulerService.Dispatcher)
                       .Subscribe(changes =>
                       {
                           ErrorReporting.MeasurmentSendTriggerGroupAddress = changes.Item1;
                           ErrorReporting.MeasurmentClearTriggerGroupAddress = changes.Item2;
                       });

            // GlobalSection is the only section given the live network service. It is not part of
            // the address or mirror subscriptions.
            GlobalSection = new NccGlobalSection(this, networkService, liveNetworkService, deviceservice, dialogService, schedulerService);

            // Each logic group gets the shared applicationsPropertyChangeSet and a name string
            // made with nameof. RaiseLogicGroupAddressChanged compares against those same strings.
            logicgroup1 = new NCCLogicGroup(this, 1, nameof(LogicGroup1), NetworkAddress, applicationsPropertyChangeSet, networkService, schsvc);
            logicgroup2 = new NCCLogicGroup(this, 2, nameof(LogicGroup2), NetworkAddress, applicationsPropertyChangeSet, networkService, schsvc);
            logicgroup3 = new NCCLogicGroup(this, 3, nameof(LogicGroup3), NetworkAddress, applicationsPropertyChangeSet, networkService, schsvc);
            logicgroup4 = new NCCLogicGroup(this, 4, nameof(LogicGroup4), NetworkAddress, applicationsPropertyChangeSet, networkService, schsvc);

            // This runs once immediately with the current address and then on every change. It
            // reaches only channels already in Channels at that moment; channels created later by
            // InitialiseChannels get NetworkAddress through their constructor instead.
            this.WhenAnyValue(x => x.NetworkAddress).Subscribe(networkAddress =>
            {
                logicgroup1.NetworkAddress = logicgroup2.NetworkAddress = logicgroup3.NetworkAddress = logicgroup4.NetworkAddress = networkAddress;

                foreach (var nccchannels in Channels) nccchannels.NetworkAddress = networkAddress;

                WBO.NetworkAddress = networkAddress;
                ErrorReporting.NetworkAddress = networkAddress;
                Measurement.NetworkAddress = networkAddress;
            });

            // The helper keeps its own observables of the network and unit address, so it needs no
            // updating when they change.
            missingHelper = new DaliMissingHelper(this.WhenAnyValue(x => x.NetworkAddress),
                                                  this.WhenAnyValue(x => x.UnitAddress));

            // Project name changes reach the logic groups and the channels present at that moment.
            // The error reporting and measurement sections are not updated here.
            this.WhenAnyValue(x => x.CurrentProjectName).Subscribe(projectName =>
            {
                logicgroup1.CurrentProjectName = logicgroup2.CurrentProjectName = logicgroup3.CurrentProjectName = logicgroup4.CurrentProjectName = projectName;

                foreach (var nccchannels in Channels) nccchannels.CurrentProjectName = projectName;
            });

            // The base callback's index is shifted by one before it is passed on.
            // OnApplicationChange compares that shifted value with Group.ApplicationIndex, so
            // application 1 in the editor arrives here as appIndex 0.
            ForEachApplicationAddressChanged((previousAddress, newAddress, appIndex) => OnApplicationChange(previousAddress, newAddress, appIndex + 1));
        }

        #endregion Constructor

        #region Properties

        /// <summary>
        ///     Gets the output channels.
        /// </summary>
        [Browsable(true)]
        [Display(
            Name = nameof(PropertyEditor.CategoryChannel),
            Description = nameof(PropertyEditor.CategoryChannel),
            GroupName = nameof(PropertyEditor.CategoryChannel),
            ResourceType = typeof(PropertyEditor), Order = 1)]
        [IsExpanded(false)]
        [PromoteItems]
        public ObservableCollectionExtended<NCCRELDNChannel> Channels
        {
            get => nccreldnChannels;
            // The setter raises Channels only when a different collection is assigned. The cache
            // binding made in the constructor stays attached to the collection that was held then.
            set => this.SetPropertyIfChanged(ref nccreldnChannels, value, nameof(Channels));
        }

        /// <summary>
        /// Gets the value of the interlock configuration settings.
        /// </summary>
        [Browsable(true)]
        [Display(
            Name = nameof(PropertyEditor.CategoryInterlockChannels),
            Description = nameof(PropertyEditor.CategoryInterlockChannels),
            GroupName = nameof(PropertyEditor.CategoryInterlockChannels),
            ResourceType = typeof(PropertyEditor), Order = 1)]
        [PromoteObject]
        public InterlockChannelsSection InterlockChannelsSection
        {
            get;
            set;
        }

        /// <summary>
        ///     Gets the warn before off settings.
        /// </summary>
        [Browsable(true)]
        [Display(
            Name = nameof(PropertyEditor.CategoryWarnBeforeOff),
            Description = nameof(PropertyEditor.CategoryWarnBeforeOff),
            GroupName = nameof(PropertyEditor.CategoryWarnBeforeOff),
            ResourceType = typeof(PropertyEditor),
            Order = 2)]
        [PromoteObject]
        public WBOSection WBO
        {
            get;
            set;
        }

        /// <summary>
        /// Returns the live list that InitialiseChannels appends to, one remote entry per channel
        /// in creation order. The editor shows it through RemoteOnOffCategoryEditor.
        /// </summary>
        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.CategoryRemoteOnOff), GroupName = nameof(PropertyEditor.CategoryRemoteOnOff), Description = nameof(PropertyEditor.CategoryRemoteOnOff),
            ResourceType = typeof(PropertyEditor),
            Order = 6)]
        [Editor(typeof(RemoteOnOffCategoryEditor), typeof(CategoryEditor))]
        public IList<DimmerChannelRemote> RemoteChannels => channelRemoteLogicData;

        /// <summary>
        /// LogicGroup1 to LogicGroup4 return the fields set in the constructor. Their property
        /// names are the keys RaiseLogicGroupAddressChanged matches on.
        /// </summary>
        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.LogicGroup1), GroupName = nameof(PropertyEditor.CategoryLogicGroups), ResourceType = typeof(PropertyEditor), Order = 2)]
        public NCCLogicGroup LogicGroup1 => logicgroup1;

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.LogicGroup2), GroupName = nameof(PropertyEditor.CategoryLogicGroups), ResourceType = typeof(PropertyEditor), Order = 2)]
        public NCCLogicGroup LogicGroup2 => logicgroup2;

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.LogicGroup3), GroupName = nameof(PropertyEditor.CategoryLogicGroups), ResourceType = typeof(PropertyEditor), Order = 2)]
        public NCCLogicGroup LogicGroup3 => logicgroup3;

        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.LogicGroup4), GroupName = nameof(PropertyEditor.CategoryLogicGroups), ResourceType = typeof(PropertyEditor), Order = 2)]
        public NCCLogicGroup LogicGroup4 => logicgroup4;

        /// <summary>
        /// Each entry is the RelayChannelLogic object of a channel, added in the same order as the
        /// channels. MergableProperty(false) keeps the property out of multi-object editing.
        /// </summary>
        [Browsable(true)]
        [Display(Name = nameof(PropertyEditor.ChannelLogic), GroupName = nameof(PropertyEditor.CategoryLogicGroups), Description = nameof(PropertyEditor.ChannelLogicDescription),
            ResourceType = typeof(PropertyEditor), Order = 3)]
        [Editor(typeof(LogicCategoryEditor), typeof(CategoryEditor))]
        [MergableProperty(false)]
        public IList<DimmerChannelLogic> LogicChannels => channelLogicData;

        /// <summary>
        /// ErrorReporting and Measurement are linked in the constructor, so editing device id,
        /// destination network or trigger groups in one updates the other.
        /// </summary>
        [Browsable(true)]
        [Display(
            Name = nameof(PropertyEditor.CategoryErrorReporting),
            Description = nameof(PropertyEditor.CategoryErrorReporting),
            GroupName = nameof(PropertyEditor.CategoryErrorReporting),
            ResourceType = typeof(PropertyEditor), Order = 1)]
        [PromoteObject]
        public ErrorReportingSection ErrorReporting
        {
            get;
            set;
        }

        [Browsable(true)]
        [Display(
            Name = nameof(PropertyEditor.CategoryMeasurement),
            Description = nameof(PropertyEditor.CategoryMeasurement),
            GroupName = nameof(PropertyEditor.CategoryMeasurement),
            ResourceType = typeof(PropertyEditor), Order = 1)]
        [PromoteObject]
        public MeasurementSection Measurement
        {
            get;
            set;
        }

        /// <summary>
        /// Loaded and serialised together with the other sections, but GlobalSection takes no part
        /// in the address or mirror subscriptions.
        /// </summary>
        [Browsable(true)]
        [Display(
            Name = nameof(PropertyEditor.CategoryGlobal),
            Description = nameof(PropertyEditor.CategoryGlobal),
            GroupName = nameof(PropertyEditor.CategoryGlobal),
            ResourceType = typeof(PropertyEditor), Order = 1)]
        [PromoteObject]
        public NccGlobalSection GlobalSection
        {
            get;
            set;
        }

        /// <summary>
        /// Hidden from the grid. It is created once in the constructor and used when groups must be
        /// pasted after an application change.
        /// </summary>
        [Browsable(false)]
        public PEPasteHandler PasteHandler { get; private set; }

        #endregion Properties

        /// <summary>
        /// Runs after an application slot changes, with applicationIndex 1-based. It gathers the
        /// groups chosen by channels and logic groups on that slot and fetches them from the new
        /// application. What happens next depends on how many are missing and on the user's answer:
        /// notify, create or paste groups, or reset the selections. It is async void, so callers
        /// cannot await it, and everything from the lookup onward is inside the try.
        /// </summary>
        private async void OnApplicationChange(int? previousapplication, int applicationAddress, int applicationIndex)
        {
            // Choosing Unused does not leave the channels without an application. For example, if
            // slot 2 is set to Unused and slot 1 holds application 56, the checks below run
            // against application 56, and the affected channels and logic groups are moved to
            // ApplicationIndex 1.
            bool isApplicationSetToUnused = applicationAddress == (int)Addresses.UnusedApplication;

            if (isApplicationSetToUnused)
            {
                // The address of application slot 1 is read from the first channel's item source,
                // taking the entry whose Index is 1.
                int selectedApp1Address = Channels
                                          .First() //This is done as we want to know what application was selected by the user to calculate other appications groups dependency          
                                          .Group.SelectedAppIndexItemSource
                                          .First(app => app.Index.Equals(1)).Address;

                applicationAddress = selectedApp1Address;
            }

            // The lookup uses the possibly replaced address, so in the Unused case it is
            // application slot 1's definition.
            Application application = networkService.LookupApplication(NetworkAddress, applicationAddress);

            try
            {
                // With no application in the cache, nothing is changed; the event is only logged.
                if (application == null)
                {
                    Log.Warn($"C-Bus application {applicationAddress} not found in cache for index {applicationIndex}");
                    return;
                }

                // Load groups if it's not a medium app.
                if (CbusObservableHelper.CanLoadGroups(NetworkAddress, applicationAddress))
                {
                    // ConfigureAwait(true) keeps the continuation on the captured context. The
                    // channel and logic group properties are set after this await, so that context
                    // matters.
                    await networkService.LoadGroupsForApplicationAsync(NetworkAddress, applicationAddress).ConfigureAwait(true);
                }

                // Play nice with dependent properties.
                IEnumerable<NCCRELDNChannel> channelsWithSelectedApplication = Channels.Where(c => c.Group.ApplicationIndex.Equals(applicationIndex));

                //Which groups and logic groups is selected by selected application
                IEnumerable<int> selectedGroupsInChannels = channelsWithSelectedApplication.Select(ch => ch.Group.SelectedGroupAddress).Where(gr => gr != (int)Addresses.UnusedGroup).Distinct();

                //Which logic groups are using the selected application
                IEnumerable<NCCLogicGroup> logicGroupsWithSelectedApplication = GetLogicGroups().Where(c => c.Group.ApplicationIndex.Equals(applicationIndex));
                IEnumerable<int> selectedGroupsFromLogicGroups = logicGroupsWithSelectedApplication.Select(ch => ch.Group.SelectedGroupAddress).Where(gr => gr != (int)Addresses.UnusedGroup).Distinct();

                //All the application in Groups and logic groups are accumulated
                IEnumerable<int> selectedGroupsFromChangedApplication = selectedGroupsInChannels.Union(selectedGroupsFromLogicGroups).Distinct();

                //if no application is using the new selected Application, switch all to another selected application
                if (!selectedGroupsFromChangedApplication.Any())
                {
                    // No group is selected on this slot, so there is nothing to verify. The
                    // affected items are only notified, and moved to slot 1 when the slot was set
                    // to Unused.
                    OnApplyResetSelectedGroup(isApplicationSetToUnused, channelsWithSelectedApplication, logicGroupsWithSelectedApplication);

                    return;
                }

                //Fetch all available group in the selected application
                var groupsInCurrentSelectedApplication = await networkService.GetGroupsAsync(CurrentProjectName, NetworkAddress, applicationAddress, selectedGroupsFromChangedApplication).ConfigureAwait(true);

                //Check wheather or not all the selected groups are present, if not missing gruops will be present
                var missingGroups = selectedGroupsFromChangedApplication.Where(x => !groupsInCurrentSelectedApplication.Select(g => g.Address).Contains(x)).ToList();

                if (!missingGroups.Any())
                {
                    // Every selected group exists in the new application, so the flow is the same
                    // as when nothing is selected.
                    OnApplyResetSelectedGroup(isApplicationSetToUnused, channelsWithSelectedApplication, logicGroupsWithSelectedApplication);

                    return;
                }

                // Without a previous application there is nothing to copy from. The method returns
                // without asking the user and leaves the missing groups selected.
                if (!previousapplication.HasValue || previousapplication == (int)Addresses.UnusedApplication)
                {
                    return;
                }

                // Get confirmation from the user.
                bool usersChoice = await IsUserWillingToCreateGroup(application.Name).ConfigureAwait(true);

                // .. cool. user say no.
                if (!usersChoice)
                {
                    //The group which is in the missing gropup will be reset
                    foreach (var channel in channelsWithSelectedApplication)
                    {
                        if (!missingGroups.Contains(channel.Group.SelectedGroupAddress))
                        {
                            continue;
                        }

                        channel.Group.SelectedGroupAddress = (int)Addresses.UnusedGroup;

                        if (isApplicationSetToUnused) channel.Group.ApplicationIndex = 1;
                    }

                    foreach (var logicgrp in logicGroupsWithSelectedApplication)
                    {
                        if (!missingGroups.Contains(logicgrp.Group.SelectedGroupAddress))
                        {
                            continue;
                        }

                        logicgrp.Group.SelectedGroupAddress = (int)Addresses.UnusedGroup;

                        if (isApplicationSetToUnused) logicgrp.Group.ApplicationIndex = 1;
                    }

                    return;
                }

                //if the visit comes here user need to create groups
                bool isPreviousAppAvailable = networkService.LookupApplication(NetworkAddress, previousapplication.Value) != null;

                if (!isPreviousAppAvailable)
                {
                    await missingHelper.TryCreateGroups(new Dictionary<int, IEnumerable<int>>() { { applicationAddress, missingGroups } });
                }
                else
                {
                    // The value is known to exist after the check above. Only the missing
                    // addresses are packed into the paste data taken from the previous
                    // application.
                    var pastedata = new CommissionPaste(CBusDataFactory.CreateGroupsDataObject(CurrentProjectName, NetworkAddress, Convert.ToInt32(previousapplication), missingGroups.ToList()));
                    //hard coded range for now since this function is only used in dimmer devices.
                    Range group255Range = 0..254;
                    await PasteHandler.PasteGroupsForPEApplicationChange(NetworkAddress, 
                                                                         applicationAddress,
                                                                         group255Range, pastedata).ConfigureAwait(true);
                }

                // The groups are fetched again after creating or pasting, so missingGroups now
                // lists only the addresses that still do not exist.
                groupsInCurrentSelectedApplication = await networkService.GetGroupsAsync(CurrentProjectName, NetworkAddress, applicationAddress, selectedGroupsFromChangedApplication).ConfigureAwait(true);
                missingGroups = selectedGroupsFromChangedApplication.Where(x => !groupsInCurrentSelectedApplication.Select(g => g.Address).Contains(x)).ToList();

                // A channel is notified only when its group now exists. The following check runs
                // against application.ObservableGroupsCache, not the fetched list, and clears the
                // selection when the address is not in that cache.
                foreach (var channel in channelsWithSelectedApplication)
                {
                    if (isApplicationSetToUnused) channel.Group.ApplicationIndex = 1;

                    if (!missingGroups.Contains(channel.Group.SelectedGroupAddress))
                    {
                        channel.OnApplicationvalueChangedInApplicationsCategory();
                    }

                    //At this line if the selected group address is not available it will be changed to unused
                    if (!application.ObservableGroupsCache.Items.Any(g => g.Address.Equals(channel.Group.SelectedGroupAddress)))
                        channel.Group.SelectedGroupAddress = (int)Addresses.UnusedGroup; //Reset selected Group

                }

                // Logic groups are treated the same way as channels: move to slot 1 when the slot
                // was set to Unused, notify when the group is present, and reset when the
                // application's group cache lacks the address.
                foreach (var logicgrp in logicGroupsWithSelectedApplication)
                {
                    if (isApplicationSetToUnused) logicgrp.Group.ApplicationIndex = 1;

                    if (!missingGroups.Contains(logicgrp.Group.SelectedGroupAddress))
                    {
                        logicgrp.OnApplicationValueChangedInApplicationsCategory();
                    }

                    //At this line if the selected group address is not available it will be changed to unused
                    if (!application.ObservableGroupsCache.Items.Any(g => g.Address.Equals(logicgrp.Group.SelectedGroupAddress)))
                        logicgrp.Group.SelectedGroupAddress = (int)Addresses.UnusedGroup; //Reset selected Group
                }

            }
            catch (Exception ex)
            {
                // Any failure in the steps above is logged and shown as an error dialog. Changes
                // already made to channels or logic groups before the failure are kept.
                Log.Error(ex);
                await dialogService.ShowErrorDialogAsync(Common.Refresh, Networks.Error_LoadingApplciationData);
            }
        }

        /// <summary>
        /// Selected group addresses are not changed here. Each given channel and logic group is
        /// only moved to application slot 1 when the slot was set to Unused, then told to refresh
        /// from the applications category.
        /// </summary>
        private static void OnApplyResetSelectedGroup(bool isApplicationSetToUnused, IEnumerable<NCCRELDNChannel> channelsWithSelectedApplication, IEnumerable<NCCLogicGroup> logicGroupsWithSelectedApplication)
        {
            foreach (var channel in channelsWithSelectedApplication)
            {
                if (isApplicationSetToUnused) channel.Group.ApplicationIndex = 1;

                channel.OnApplicationvalueChangedInApplicationsCategory();
            }

            foreach (var logicgrp in logicGroupsWithSelectedApplication)
            {
                if (isApplicationSetToUnused) logicgrp.Group.ApplicationIndex = 1;

                logicgrp.OnApplicationValueChangedInApplicationsCategory();
            }
        }

        /// <summary>
        /// Builds channelcount channels, passing 0 to channelcount-1 as the index. For example, 4
        /// gives indices 0, 1, 2 and 3. Each channel's logic object and a matching remote entry are
        /// appended to channelLogicData and channelRemoteLogicData, which are never cleared, while
        /// the cache itself is cleared and refilled.
        /// </summary>
        protected void InitialiseChannels(int channelcount, ISchedulerService schedulerService = null)
        {
            var chnls = new List<NCCRELDNChannel>();

            for (int i = 0; i < channelcount; i++)
            {
                var nccch = new NCCRELDNChannel(this, i, NetworkAddress, applicationsPropertyChangeSet, networkService, schedulerService);
                chnls.Add(nccch);
                // The remote entry gets the channel's name as an observable, so it follows later
                // renames.
                var observableChannelName = nccch.WhenAnyValue(x => x.ChannelName);
                channelLogicData.Add(nccch.RelayChannelLogic);

                var remoteLogicChannel = new DimmerChannelRemote(this, i, observableChannelName, schedulerService);
                channelRemoteLogicData.Add(remoteLogicChannel);
            }

            // Clear and AddOrUpdate run inside one Edit, so the bound Channels collection receives
            // them as a single change set.
            channelsCache.Edit(x =>
            {
                x.Clear();
                x.AddOrUpdate(chnls);
            });
        }

        /// <summary>
        /// The base class loads first. For network devices, a DbOutputChannel entry with an empty
        /// TagName per channel is added to the caller's attributes dictionary when it is absent.
        /// IsInitialising and IsCancel hold the given flags during loading, and the finally block
        /// clears them even when a part throws.
        /// </summary>
        public override void InitialiseFromAttributes(IDictionary<AttribueDetail, IDictionary<string, string>> attributes, IDictionary<string, string> ppattributes, IDictionary<string, string> customattributes, IDictionary<int, IDictionary<string, string>> daliattributes, bool isInitializing = true, bool isCancel = false)
        {
            base.InitialiseFromAttributes(attributes, ppattributes, customattributes, daliattributes, isInitializing, isCancel);

            if (IsNetworkDevice)
            {
                if (!attributes.ContainsKey(AttribueDetail.DbOutputChannel))
                    attributes.Add(AttribueDetail.DbOutputChannel, GetChannelNameAttrWithEmptyValue());
            }

            IsInitialising = isInitializing;
            IsCancel = isCancel;

            try
            {
                // With null ppattributes, the applications, sections and logic groups are skipped.
                // Channel logic, channels, interlocks and remote channels are still loaded and
                // receive the null.
                if (ppattributes != null)
                {
                    if (ppattributes.ContainsKey(nameof(Application)))
                    {
                        // Applications are restored before the sections and logic groups that
                        // follow are loaded.
                        InitializeApplications(ppattributes[nameof(Application)]);
                    }

                    WBO.InitialiseFromAttributes(attributes, ppattributes, customattributes, daliattributes, isInitializing, isCancel);
                    ErrorReporting.InitialiseFromAttributes(attributes, ppattributes, customattributes, daliattributes, isInitializing, isCancel);
                    Measurement.InitialiseFromAttributes(attributes, ppattributes, customattributes, daliattributes, isInitializing, isCancel);
                    GlobalSection.InitialiseFromAttributes(attributes, ppattributes, customattributes, daliattributes, isInitializing, isCancel);

                    LogicGroup1.InitialiseFromAttributes(attributes, ppattributes, customattributes, daliattributes, isInitializing, isCancel);
                    LogicGroup2.InitialiseFromAttributes(attributes, ppattributes, customattributes, daliattributes, isInitializing, isCancel);
                    LogicGroup3.InitialiseFromAttributes(attributes, ppattributes, customattributes, daliattributes, isInitializing, isCancel);
                    LogicGroup4.InitialiseFromAttributes(attributes, ppattributes, customattributes, daliattributes, isInitializing, isCancel);
                }

                // Each logic channel loads and then refreshes its UI properties right away. This
                // happens before the Channels themselves are loaded.
                foreach (DimmerChannelLogic ch in LogicChannels)
                {
                    ch.InitialiseFromAttributes(attributes, ppattributes, customattributes, daliattributes, isInitializing, isCancel);

                    ch.UpdateUIProperties(isInitializing, isCancel);
                }

                foreach (NCCRELDNChannel ch in Channels)
                {
                    // Channels read the IsInitialising and IsCancel properties, which at this
                    // point hold the same values as the parameters.
                    ch.InitialiseFromAttributes(attributes, ppattributes, customattributes, daliattributes, IsInitialising, IsCancel);
                }

                InterlockChannelsSection.InitialiseFromAttributes(attributes, ppattributes, customattributes, daliattributes, isInitializing, isCancel);

                foreach (DimmerChannelRemote ch in RemoteChannels)
                {
                    ch.InitialiseFromAttributes(attributes, ppattributes, customattributes, daliattributes, isInitializing, isCancel);
                }
            }
            finally
            {
                IsInitialising = false;
                IsCancel = false;
            }
        }

        //Description:This functions serialzes all the channel Name in output channel Attributes
        private IDictionary<string, string> GetChannelNameAttrWithEmptyValue()
        {
            // Builds one entry per channel with 1-based addresses and an empty value. For example,
            // 3 supported channels gives keys "OutputChannel[Address=1]/TagName" through
            // "OutputChannel[Address=3]/TagName". Zero channels gives an empty dictionary.
            Dictionary<string, string> channelattrs = new();

            for (int channelNumber = 1; channelNumber <= supportedChannelsCount; channelNumber++)
            {
                channelattrs.Add($"OutputChannel[Address={channelNumber}]/TagName", string.Empty);
            }

            return channelattrs;
        }

        public override void SerialiseAllAttributes(out IDictionary<AttribueDetail, IDictionary<string, string>> attributes, out IDictionary<string, string> ppattributes, out IDictionary<string, string> customattributes, out IDictionary<int, IDictionary<string, string>> daliattributes)
        {
            // The base result sets which keys exist, and every part below can only overwrite those
            // keys. The custom and DALI outputs of the sub-parts are discarded.
            base.SerialiseAllAttributes(out attributes, out ppattributes, out customattributes, out daliattributes);

            // A null base result is replaced by an empty dictionary. In that case
            // UpdateRelevantAttributes finds no matching keys, so only the Application entry set
            // next ends up in the output.
            if (attributes == null)
                attributes = new Dictionary<AttribueDetail, IDictionary<string, string>>();

            if (ppattributes == null)
                ppattributes = new Dictionary<string, string>();

            // The Application entry is set directly, without the existing-key rule that applies to
            // the sub-parts.
            ppattributes[nameof(Application)] = SerializeApplicationValues();

            // Parts merge in a fixed order: channels, WBO, error reporting, measurement, global,
            // logic groups 1 to 4, interlocks, logic channels, remote channels. When two parts
            // write the same key, the later one wins.
            foreach (NCCRELDNChannel ch in Channels)
            {
                ch.SerialiseAllAttributes(out IDictionary<AttribueDetail, IDictionary<string, string>> channeldbattrs, out IDictionary<string, string> channelpattrs, out IDictionary<string, string> channelcustattrs, out IDictionary<int, IDictionary<string, string>> channeldalistrs);

                UpdateRelevantAttributes(attributes, ppattributes, channeldbattrs, channelpattrs);
            }

            WBO.SerialiseAllAttributes(out IDictionary<AttribueDetail, IDictionary<string, string>> wbodbattrs, out IDictionary<string, string> wbopattrs, out IDictionary<string, string> wbocustattrs, out IDictionary<int, IDictionary<string, string>> wbodalistrs);
            UpdateRelevantAttributes(attributes, ppattributes, wbodbattrs, wbopattrs);

            ErrorReporting.SerialiseAllAttributes(out IDictionary<AttribueDetail, IDictionary<string, string>> errdbattrs, out IDictionary<string, string> errpattrs, out IDictionary<string, string> errcustattrs, out IDictionary<int, IDictionary<string, string>> errdalistrs);
            UpdateRelevantAttributes(attributes, ppattributes, errdbattrs, errpattrs);

            Measurement.SerialiseAllAttributes(out IDictionary<AttribueDetail, IDictionary<string, string>> meadbattrs, out IDictionary<string, string> meapattrs, out IDictionary<string, string> meacustattrs, out IDictionary<int, IDictionary<string, string>> meadalistrs);
            UpdateRelevantAttributes(attributes, ppattributes, meadbattrs, meapattrs);

            GlobalSection.SerialiseAllAttributes(out IDictionary<AttribueDetail, IDictionary<string, string>> gsdbattrs, out IDictionary<string, string> gspattrs, out IDictionary<string, string> gscustattrs, out IDictionary<int, IDictionary<string, string>> gsdalistrs);
            UpdateRelevantAttributes(attributes, ppattributes, gsdbattrs, gspattrs);

            LogicGroup1.SerialiseAllAttributes(out var lgdbattrs, out var lgpattrs, out var lgcustattrs, out var lgdalistrs);
            UpdateRelevantAttributes(attributes, ppattributes, lgdbattrs, lgpattrs);

            LogicGroup2.SerialiseAllAttributes(out lgdbattrs, out lgpattrs, out lgcustattrs, out lgdalistrs);
            UpdateRelevantAttributes(attributes, ppattributes, lgdbattrs, lgpattrs);

            LogicGroup3.SerialiseAllAttributes(out lgdbattrs, out lgpattrs, out lgcustattrs, out lgdalistrs);
            UpdateRelevantAttributes(attributes, ppattributes, lgdbattrs, lgpattrs);

            LogicGroup4.SerialiseAllAttributes(out lgdbattrs, out lgpattrs, out lgcustattrs, out lgdalistrs);
            UpdateRelevantAttributes(attributes, ppattributes, lgdbattrs, lgpattrs);

            InterlockChannelsSection.SerialiseAllAttributes(out var ilsdbattrs, out var ilspattrs, out var ilscustattrs, out var ilsdalistrs);
            UpdateRelevantAttributes(attributes, ppattributes, ilsdbattrs, ilspattrs);

            foreach (DimmerChannelLogic ch in LogicChannels)
            {
                ch.SerialiseAllAttributes(out IDictionary<AttribueDetail, IDictionary<string, string>> channeldbattrs, out IDictionary<string, string> channelpattrs, out IDictionary<string, string> channelcustattrs, out IDictionary<int, IDictionary<string, string>> channeldalistrs);

                UpdateRelevantAttributes(attributes, ppattributes, channeldbattrs, channelpattrs);
            }

            foreach (DimmerChannelRemote ch in RemoteChannels)
            {
                ch.SerialiseAllAttributes(out IDictionary<AttribueDetail, IDictionary<string, string>> channeldbattrs, out IDictionary<string, string> channelpattrs, out IDictionary<string, string> channelcustattrs, out IDictionary<int, IDictionary<string, string>> channeldalistrs);

                UpdateRelevantAttributes(attributes, ppattributes, channeldbattrs, channelpattrs);
            }
        }

        /// <summary>
        /// Copies values from a sub-part only for keys already present in the target dictionaries;
        /// it never adds keys or categories. For example, target {DbOutputChannel: {A: "1"}} merged
        /// with {DbOutputChannel: {A: "2", B: "3"}} leaves A = "2" and drops B. A category missing
        /// from the target is skipped entirely.
        /// </summary>
        public static void UpdateRelevantAttributes(IDictionary<AttribueDetail, IDictionary<string, string>> attributes, IDictionary<string, string> ppattributes, IDictionary<AttribueDetail, IDictionary<string, string>> subCategoryDbAttributes, IDictionary<string, string> subCategoryPpattributes)
        {
            foreach (KeyValuePair<AttribueDetail, IDictionary<string, string>> item in subCategoryDbAttributes)
            {
                if (attributes.TryGetValue(item.Key, out IDictionary<string, string> value))
                {
                    foreach (KeyValuePair<string, string> childitem in item.Value)
                    {
                        if (value.ContainsKey(childitem.Key))
                            value[childitem.Key] = childitem.Value;
                    }
                }
            }

            foreach (KeyValuePair<string, string> ppitem in subCategoryPpattributes)
            {
                if (ppattributes.ContainsKey(ppitem.Key))
                    ppattributes[ppitem.Key] = ppitem.Value;
            }
        }

        /// <summary>
        /// IsStatusUpdating is true only while the status is applied, so code that reads the flag
        /// can tell status-driven changes apart.
        /// </summary>
        public override void UpdateStatus(IDictionary<string, string> attributes, IDictionary<string, string> ppattributes, bool isInitialRequest = false)
        {
            IsStatusUpdating = true;
            UpdateDeviceStatus(attributes, ppattributes, isInitialRequest);
            IsStatusUpdating = false;
        }

        /// <summary>
        /// Each status field changes only when its key is present; other values keep their old
        /// state. Voltage and the power supply state are not updated on the initial request. The
        /// power supply key is read from ppattributes, while all other keys come from attributes.
        /// </summary>
        protected virtual void UpdateDeviceStatus(IDictionary<string, string> attributes, IDictionary<string, string> ppattributes, bool isInitialRequest = false)
        {
            RelayDeviceStatus dimmerDeviceStatus = (RelayDeviceStatus)DeviceStatus;

            if (attributes.ContainsKey("ClockGenActive"))
            {
                dimmerDeviceStatus.IsClockActive = PPValue.ConvertBoolPPValueToString(attributes["ClockGenActive"]);
            }

            if (attributes.ContainsKey("NetVoltage"))
            {
                if (!isInitialRequest) dimmerDeviceStatus.Voltage = Convert.ToDouble(attributes["NetVoltage"]);
            }

            if (ppattributes.ContainsKey("CBusPowerSupplyControl"))
            {
                if (!isInitialRequest) dimmerDeviceStatus.InbuiltCbusPowerSupplyActive = ProcessInbuiltCbusPowerSupplyValue(ppattributes["CBusPowerSupplyControl"]);
            }

            if (attributes.ContainsKey("LoadCurrent"))
            {
                dimmerDeviceStatus.PowerSupplyLoad = attributes["LoadCurrent"];
            }

            if (attributes.ContainsKey("RegulatorOutVoltage"))
            {
                dimmerDeviceStatus.PowerSupplyOutputVoltage = attributes["RegulatorOutVoltage"];
            }

            if (attributes.ContainsKey("RegulatorOutPower"))
            {
                dimmerDeviceStatus.LoadPower = attributes["RegulatorOutPower"];
            }

            if (attributes.ContainsKey("Temperature"))
            {
                dimmerDeviceStatus.UnitTemperature = attributes["Temperature"];
            }
        }

        private string ProcessInbuiltCbusPowerSupplyValue(string value)
        {
            // The value is parsed as base 10 and compared with SelectedPowerState.Off. Any other
            // number shows the On text.
            int pperr = DataHelper.ConvertToInteger(value, 10);
            return pperr == (int)SelectedPowerState.Off ? Language.PropertyEditor.Off : Language.PropertyEditor.On;
        }

        /// <summary>
        /// Returns a new list on each call, always in group order 1 to 4. OnApplicationChange
        /// filters it by application index.
        /// </summary>
        public List<NCCLogicGroup> GetLogicGroups()
        {
            return new()
            {
                LogicGroup1,
                LogicGroup2,
                LogicGroup3,
                LogicGroup4
            };
        }

        /// <summary>
        /// Matches the name of the changed logic group: group 1 maps to GA13, 2 to GA14, 3 to GA15
        /// and 4 to GA16. For that mapped number, every logic channel re-raises its enabled flag.
        /// When the group is now UnusedGroup, each channel's association with it is also cleared.
        /// Any other name does nothing.
        /// </summary>
        public void RaiseLogicGroupAddressChanged(string propertyname)
        {
            if (propertyname == nameof(LogicGroup1))
            {
                foreach (var ch in LogicChannels)
                {
                    ch.RaisePropertyChanged(nameof(DimmerChannelLogic.IsLogicGA13Enabled));

                    if (LogicGroup1.Group.SelectedGroupAddress == (int)Addresses.UnusedGroup)
                    {
                        ch.LogicGA13Association = false;
                    }
                }
            }
            else if (propertyname == nameof(LogicGroup2))
            {
                foreach (var ch in LogicChannels)
                {
                    ch.RaisePropertyChanged(nameof(DimmerChannelLogic.IsLogicGA14Enabled));

                    if (LogicGroup2.Group.SelectedGroupAddress == (int)Addresses.UnusedGroup)
                    {
                        ch.LogicGA14Association = false;
                    }
                }
            }
            else if (propertyname == nameof(LogicGroup3))
            {
                foreach (var ch in LogicChannels)
                {
                    ch.RaisePropertyChanged(nameof(DimmerChannelLogic.IsLogicGA15Enabled));

                    if (LogicGroup3.Group.SelectedGroupAddress == (int)Addresses.UnusedGroup)
                    {
                        ch.LogicGA15Association = false;
                    }
                }
            }
            else if (propertyname == nameof(LogicGroup4))
            {
                foreach (var ch in LogicChannels)
                {
                    ch.RaisePropertyChanged(nameof(DimmerChannelLogic.IsLogicGA16Enabled));

                    if (LogicGroup4.Group.SelectedGroupAddress == (int)Addresses.UnusedGroup)
                    {
                        ch.LogicGA16Association = false;
                    }
                }
            }
        }

        /// <summary>
        /// Builds two category editors, one for LogicChannels and one for RemoteChannels, each tied
        /// to a named template. The interlock section's editors are appended after them. The
        /// PropertyName values must match those property names for the grid to find them.
        /// </summary>
        public override IEnumerable<CategoryEditor> GetCategoryEditors()
        {
            //Logic Category
            CategoryEditor logicCategory = new()
            {
                Category = PropertyEditor.CategoryLogicGroups,
                EditorTemplateKey = "LogicCategoryEditorTemplate",
                DisplayName = PropertyEditor.CategoryLogicGroups
            };
            ListExtensions.AddRange(logicCategory.Properties, new[]
            {
                new CategoryEditorProperty { PropertyName = nameof(LogicChannels) },
            });

            //Remote Category
            CategoryEditor remoteCategory = new()
            {
                Category = PropertyEditor.CategoryRemoteOnOff,
                EditorTemplateKey = "RemoteCategoryEditorTemplate",
                DisplayName = PropertyEditor.CategoryRemoteOnOff
            };
            ListExtensions.AddRange(remoteCategory.Properties, new[]
            {
                new CategoryEditorProperty { PropertyName = nameof(RemoteChannels) },
            });

            var categoryEditors = new CategoryEditorCollection
            {
                logicCategory,
                remoteCategory,
            };

            ListExtensions.AddRange(categoryEditors, InterlockChannelsSection.GetCategoryEditors());

            return categoryEditors;
        }


        #region IDeviceGroup implementation

        public override IEnumerable<object> GetStandardValuesForProperty(string propertyname)
        {
            // Passes straight to the base class; this type adds no standard values of its own.
            return base.GetStandardValuesForProperty(propertyname);
        }

        public override bool GetPropertyVisibility(string propertyname)
        {
            return base.GetPropertyVisibility(propertyname);
        }

        #endregion IDeviceGroup implementation

        #region Access Methods

        /// <summary>
        /// Calls public and protected member RaisePropertyChanged.
        /// Required by child classes.
        /// </summary>
        /// <param name="propertyName"></param>
        public void AccessRaisePropertyChanged(string propertyName)
        {
            // Lets child objects raise change notification for a property of this device, since
            // RaisePropertyChanged is called here on the device itself.
            this.RaisePropertyChanged(propertyName);
        }

        /// <summary>
        /// Gets the collection of logic functions.
        /// </summary>
        /// <returns></returns>
        public virtual ObservableCollection<object> GetLogicFunctions()
        {
            // Offers the logic functions as anonymous objects with AND as ID 1 and OR as ID 0,
            // with AND listed first. Derived devices can override the method to supply a different
            // set.
            ObservableCollectionExtended<object> logicfunctions = new()
            {
                new { ID = 1, Key = $"{PropertyEditor.AND}" },
                new { ID = 0, Key = $"{PropertyEditor.OR}" }
            };

            return logicfunctions;
        }

        #endregion Access Methods
    }
}
