/*
 * Models a sixteen-channel relay unit for the property editor. It owns one relay channel object
 * per output, keeps their network address and project name in step with its own, and passes their
 * modified state up. Loading and saving go through InitialiseFromAttributes and
 * SerialiseAllAttributes, which handle the unit-wide Application entry and then delegate to each
 * channel. When one of the four application slots changes address, OnApplicationChange re-checks
 * the groups the affected channels use, offers to copy missing ones from the previous application,
 * and resets channels whose group cannot be found.
 */
using ReactiveUI;
using IxneNor.CBus.Core;
using IxneNor.CBus.Models;
using IxneNor.CBus.PropertyEditor.Interfaces;
using IxneNor.CBus.PropertyEditor.Model.CBus;
using IxneNor.CBus.PropertyEditor.Classes;
using IxneNor.CBus.PropertyEditor.Editors;
using IxneNor.CBus.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
    
    public class NCCREL16 : CbusObservableApplicationSupport
    {
        /// <summary>
        /// The constructor builds sixteen channels with indices 0 to 15. Four application slots are
        /// passed to the base class.
        /// </summary>
        private const int supportedChannel = 16;
        private const int supportedApplication = 4;
        /// <summary>
        /// Application indices are one-based here: slot 0 from the base class is reported as index
        /// 1. Index 1 is also the fallback slot when an application is set to unused.
        /// </summary>
        private const int applicationOneIndex = 1;

        private List<NCCRelayChannel> dimmerChannels = new List<NCCRelayChannel>();
        /// <summary>
        /// Service parameters default to null, so the unit can be created without them. The base
        /// constructor receives them first; networkService and dialogService, used below and in
        /// OnApplicationChange, are members of that base.
        /// </summary>
        public NCCREL16(INetworkService nsvc = null, IDialogService dgsvc = null, ISchedulerService schedulerService = null) : base(supportedApplication, nsvc, dgsvc, schedulerService)
        {
            // Custom Paste support
            PasteHandler = new PEPasteHandler(networkService, dialogService, schedulerService);

            // Each channel receives its index, the current NetworkAddress and the shared
            // application change set, so all sixteen see the same application list.
            for (int i = 0; i < supportedChannel; i++)
            {
                var chan = new NCCRelayChannel(this, i, NetworkAddress, applicationsPropertyChangeSet, networkService, schedulerService); ;
                // Throttle collapses a burst of channel edits: the unit raises IsModified once,
                // 2000 ms after the last change reported by that channel, instead of once per
                // edit.
                chan.WhenAnyValue(x => x.IsModified).Throttle(TimeSpan.FromMilliseconds(2000))
                                                    .Subscribe(_ => this.RaisePropertyChanged(nameof(IsModified)));
                dimmerChannels.Add(chan);
            }

            // make sure BasePropertyEditorObject.NetworkAddress has an actual value before setting up below subscriptions
            this.WhenAnyValue(x => x.NetworkAddress)
                .Subscribe(networkAddress =>
                {
                    // WhenAnyValue emits the current address when subscribed and again on every
                    // later change. This brings channels that were constructed with an earlier
                    // address up to date.
                    foreach (var ch in dimmerChannels)
                        ch.NetworkAddress = networkAddress;
                });

            this.WhenAnyValue(x => x.CurrentProjectName)
                .Subscribe(projectName =>
                {
                    // Same pattern for the project name: it is pushed to every channel when
                    // subscribed and on each change.
                    foreach (var ch in dimmerChannels)
                        ch.CurrentProjectName = projectName;
                });

            // The base reports zero-based slot indices. Adding 1 matches the one-based
            // ApplicationIndex that the channels are compared against.
            ForEachApplicationAddressChanged((previousAddress, newAddress, appIndex) => OnApplicationChange(previousAddress, newAddress, appIndex + 1));
        }

        /// <summary>
        /// The base class reads its own entries first. The flags are then held for the rest of the
        /// load and always cleared in finally, even if a channel throws, so later edits are not
        /// treated as initialisation.
        /// </summary>
        public override void InitialiseFromAttributes(IDictionary<AttribueDetail, IDictionary<string, string>> attributes, IDictionary<string, string> ppattributes, IDictionary<string, string> customattributes, IDictionary<int, IDictionary<string,string>> daliattributes, bool isInitializing = true, bool isCancel = false)
        {
            base.InitialiseFromAttributes(attributes, ppattributes, customattributes, daliattributes, isInitializing, isCancel);

            IsInitialising = isInitializing;
            IsCancel = isCancel;
            try
            {
                if (attributes != null)
                {
                }
                if (ppattributes != null)
                {
                    // The unit-wide Application entry is applied to the slots before any channel
                    // is loaded.
                    if (ppattributes.ContainsKey("Application"))
                    {
                        InitializeApplications(ppattributes["Application"]);
                    }
                }
                // Each channel receives the full dictionaries and picks out its own keys itself.
                foreach (var channel in Channels)
                {
                    channel.InitialiseFromAttributes(attributes, ppattributes, customattributes, daliattributes, isInitializing, isCancel);
                }
            }
            finally
            {
                IsInitialising = false;
                IsCancel = false;
            }
        }

        /// <summary>
        /// Starts from the base class output and replaces null dictionaries with empty ones, so the
        /// writes below have a dictionary to write to.
        /// </summary>
        public override void SerialiseAllAttributes(out IDictionary<AttribueDetail, IDictionary<string, string>> attributes, out IDictionary<string, string> ppattributes, out IDictionary<string, string> customattributes, out IDictionary<int, IDictionary<string, string>> daliattributes)
        {
            base.SerialiseAllAttributes(out attributes, out ppattributes, out customattributes, out daliattributes);

            if (attributes == null)
                attributes = new Dictionary<AttribueDetail, IDictionary<string, string>>();
            if (ppattributes == null)
                ppattributes = new Dictionary<string, string>();

            // Always overwrites the Application entry with the current slot values.
            ppattributes["Application"] = SerializeApplicationValues();

            // Channel output is merged only into keys the unit's dictionaries already contain. An
            // existing outer key with an existing inner key is overwritten; anything else from the
            // channel is dropped, and the channels' custom and DALI output is not merged.
            foreach (var chan in Channels)
            {
                chan.SerialiseAllAttributes(out var channelAttributes, out var channelPpAttributes, out var channelCustomAttributes, out var channelDaliAttributes);

                foreach (var kv in channelAttributes)
                {
                    if (attributes.ContainsKey(kv.Key))
                    {
                        foreach (var innerkv in kv.Value)
                        {
                            if (attributes[kv.Key].ContainsKey(innerkv.Key))
                            {
                                attributes[kv.Key][innerkv.Key] = innerkv.Value;
                            }
                        }
                    }
                }

                foreach (var kv in channelPpAttributes)
                {
                    if (ppattributes.ContainsKey(kv.Key))
                        ppattributes[kv.Key] = kv.Value;
                }
            }
        }

        /// <summary>
        /// Fixed display order of the property grid categories, Application first and Status last,
        /// independent of the order in which the properties are declared.
        /// </summary>
        public override IEnumerable<string> GetSortedCategoryList()
        {
            var order = new List<string>() { Language.PropertyEditor.CategoryApplication, Language.PropertyEditor.CategoryChannel, Language.PropertyEditor.CategoryRemoteOnOff, Language.PropertyEditor.CategoryErrorReporting, Language.PropertyEditor.CategoryMeasurement,
                Language.PropertyEditor.CategoryLogicGroups,Language.PropertyEditor.CategoryGlobal, Language.PropertyEditor.CategoryUnitIdentification, Language.PropertyEditor.CategoryStatus };

            return order;
        }

        /// <summary>
        /// The NetworkAddress and project name subscriptions read this field each time they fire,
        /// so they follow a replaced list. The IsModified subscriptions stay on the sixteen
        /// channels created in the constructor.
        /// </summary>
        [Browsable(true)]
        
        [Display(Name = nameof(Language.PropertyEditor.CategoryChannel),
            Description = nameof(Language.PropertyEditor.CategoryChannel),
            GroupName = nameof(Language.PropertyEditor.CategoryChannel),
            ResourceType = typeof(Language.PropertyEditor),
            Order = 1)]
        [IsExpanded(false)]
        [PromoteItems()]
        public List<NCCRelayChannel> Channels
        {
            get => dimmerChannels; set => this.SetPropertyIfChanged(ref dimmerChannels, value);
        }

        #region DimmerChannels
        /// <summary>
        /// Read-only placeholder strings. Each has a GroupName that places it in one of the
        /// categories listed by GetSortedCategoryList.
        /// </summary>
        [Browsable(true)]
        
        [Display(Name = nameof(Language.PropertyEditor.CategoryRemoteOnOff),
            Description = nameof(Language.PropertyEditor.CategoryRemoteOnOff),
            GroupName = nameof(Language.PropertyEditor.CategoryRemoteOnOff),
            ResourceType = typeof(Language.PropertyEditor),
            Order = 2)]
        [IsExpanded(false)]
        [ReadOnly(true)]
        public string RemotePlaceholder { get; set; }

        [Browsable(true)]
        
        [Display(Name = nameof(Language.PropertyEditor.CategoryErrorReporting),
            Description = nameof(Language.PropertyEditor.CategoryErrorReporting),
            GroupName = nameof(Language.PropertyEditor.CategoryErrorReporting),
            ResourceType = typeof(Language.PropertyEditor),
            Order = 3)]
        [IsExpanded(false)]
        [ReadOnly(true)]
        public string ErrorReportingPlaceholder { get; set; }

        [Browsable(true)]
        
        [Display(Name = nameof(Language.PropertyEditor.CategoryMeasurement),
            Description = nameof(Language.PropertyEditor.CategoryMeasurement),
            GroupName = nameof(Language.PropertyEditor.CategoryMeasurement),
            ResourceType = typeof(Language.PropertyEditor),
            Order = 4)]
        [IsExpanded(false)]
        [ReadOnly(true)]
        public string MeasurementPlaceholder { get; set; }

        [Browsable(true)]
        
        [Display(Name = nameof(Language.PropertyEditor.CategoryLogicGroups),
            Description = nameof(Language.PropertyEditor.CategoryLogicGroups),
            GroupName = nameof(Language.PropertyEditor.CategoryLogicGroups),
            ResourceType = typeof(Language.PropertyEditor),
            Order = 5)]
        [IsExpanded(false)]
        [ReadOnly(true)]
        public string LogicGroupPlaceholder { get; set; }

        [Browsable(true)]
        
        [Display(Name = nameof(Language.PropertyEditor.CategoryGlobal),
            Description = nameof(Language.PropertyEditor.CategoryGlobal),
            GroupName = nameof(Language.PropertyEditor.CategoryGlobal),
            ResourceType = typeof(Language.PropertyEditor),
            Order = 5)]
        [IsExpanded(false)]
        [ReadOnly(true)]
        public string GlobalPlaceholder { get; set; }
        #endregion DimmerChannels

        #region PE paste support
        /// <summary>
        /// Hidden from the grid. It is created once in the constructor and used by
        /// OnApplicationChange to copy groups into a newly chosen application.
        /// </summary>
        [Browsable(false)]

        public PEPasteHandler PasteHandler { get; private set; }
        #endregion PE paste support

        /// <summary>
        /// Application and Channel start expanded, in addition to any categories the base class
        /// expands.
        /// </summary>
        public override bool GetIsExpandedDefaultForCategory(string categoryname)
        {
            return base.GetIsExpandedDefaultForCategory(categoryname) ||
                categoryname == Language.PropertyEditor.CategoryApplication || categoryname == Language.PropertyEditor.CategoryChannel;
        }

        /// <summary>
        /// async void, so no caller awaits it, and every failure inside the try is caught below.
        /// Continuations use ConfigureAwait(true), so channel and group properties are set back on
        /// the captured context.
        /// </summary>
        private async void OnApplicationChange(int? previousapplication, int applicationAddress, int applicationIndex)
        {
            // Example: if slot 2 is set to the unused address, the address of index 1, as listed
            // in the first channel's item source, is looked up instead, and the affected channels
            // are moved to index 1 further down.
            bool isApplicationSetToUnused = applicationAddress == CBusDataFactory.UnusedAddress;

            //if application is set to absent or unused or invalid
            //set address to default address1 which is mandatory
            if (isApplicationSetToUnused)
            {
                var selectedApp1Address = Channels.First().Group.SelectedAppIndexItemSource.First(app => app.Index.Equals(applicationOneIndex)).Address;
                applicationAddress = selectedApp1Address;
            }

            Models.Application application = networkService.LookupApplication(NetworkAddress, applicationAddress);
            try
            {
                // A missing application stops the change only when a real address was chosen. The
                // unused case continues with the substituted address.
                if (application == null && !isApplicationSetToUnused)
                {
                    Log.Warn($"C-Bus application {applicationAddress} not found in cache for index {applicationIndex}");
                    return;
                }

                //check if Applications and Groups both empty means
                //Groups not yet loaded, load them
                if (CbusObservableHelper.CanLoadGroups(NetworkAddress, applicationAddress))
                {
                    await networkService.LoadGroupsForApplicationAsync(NetworkAddress, applicationAddress).ConfigureAwait(true);
                }

                //Find channels where the specified application matches the selected application index
                var channelsWithSelectedApplication = Channels.Where(c => c.Group.ApplicationIndex.Equals(applicationIndex));

                //get all the group addresses in those channels, remove duplicate group address. make sure addresses does'nt contain Unused address
                IEnumerable<int> selectedGroupsInChannels = channelsWithSelectedApplication.Select(ch => ch.Group.SelectedGroupAddress).Distinct().Where(gr => gr != CBusDataFactory.UnusedAddress);

                // Both queries above are deferred: every enumeration re-reads the channels'
                // current ApplicationIndex and SelectedGroupAddress. When no real group is
                // selected, the channels are only refreshed and nothing is fetched.
                if (!selectedGroupsInChannels.Any())
                {
                    //no groups configured yet
                    //no group to be saved
                    //on appliaction changed, set selectedApp, groupItemSource, label content and return
                    foreach (var channel in channelsWithSelectedApplication)
                    {
                        if (isApplicationSetToUnused)
                            //keep the selected group app index tothe valid and supported one
                            channel.Group.ApplicationIndex = applicationOneIndex;

                        channel.OnApplicationvalueChangedInApplicationsCategory();
                    }
                    return;
                }

                //groups available is received from the network or cache for selected application.
                var groupsInCurrentSelectedApplication = await networkService.GetGroupsAsync(CurrentProjectName, NetworkAddress, applicationAddress, selectedGroupsInChannels).ConfigureAwait(true);

                //check if the selected groups in channels is available in received groups for selected application
                var missingGroups = selectedGroupsInChannels.Where(x => !groupsInCurrentSelectedApplication.Select(g => g.Address).Contains(x));
                // Example: channels on this slot select groups 5 and 7. If the fetch returns only
                // 5, missingGroups is {7} and the copy path below runs; otherwise the channels are
                // just refreshed.
                if (!missingGroups.Any())
                {
                    foreach (var channel in channelsWithSelectedApplication)
                    {
                        if (isApplicationSetToUnused)
                            //keep the selected group app index tothe valid and supported one
                            channel.Group.ApplicationIndex = applicationOneIndex;

                        channel.OnApplicationvalueChangedInApplicationsCategory();
                    }
                    return;
                }

                //at this point, channel has the group configured, check if the group available in cache for the newly selected application
                //and if not, paste selected groups to the newly selected application
                if (previousapplication == null)
                    return;

                //Ask user if groups are to be created on selected application.
                //If user denies, remove channel from pasting groups list and make channel unused
                if (!await IsUserWillingToCreateGroup(application.Name).ConfigureAwait(true))
                {
                    // Declined: only channels whose group is missing lose it and are set to the
                    // unused address. Channels whose group exists keep it.
                    foreach (var channel in channelsWithSelectedApplication)
                    {
                        if (!missingGroups.Contains(channel.Group.SelectedGroupAddress))
                            continue;

                        channel.Group.SelectedGroupAddress = CBusDataFactory.UnusedAddress;

                        if (isApplicationSetToUnused)
                            //keep the selected group app index tothe valid and supported one
                            channel.Group.ApplicationIndex = applicationOneIndex;
                    }
                    return;
                }

                //user wants to create Groups
                var pastedata = new CommissionPaste(CBusDataFactory.CreateGroupsDataObject(CurrentProjectName, NetworkAddress, Convert.ToInt32(previousapplication), missingGroups.ToList()));

                // Only the missing addresses are copied from the previous application, within the
                // range 0 to 254.
                Range copyGroupRange = new Range(0, 254);
                await PasteHandler.PasteGroupsForPEApplicationChange(NetworkAddress, applicationAddress, copyGroupRange, pastedata).ConfigureAwait(true);

                // Groups are fetched again after the paste and missingGroups is recomputed, so a
                // partial copy is detected group by group.
                groupsInCurrentSelectedApplication = await networkService.GetGroupsAsync(CurrentProjectName, NetworkAddress, applicationAddress, selectedGroupsInChannels).ConfigureAwait(true);

                missingGroups = selectedGroupsInChannels.Where(x => !groupsInCurrentSelectedApplication.Select(g => g.Address).Contains(x));

                foreach (var channel in channelsWithSelectedApplication)
                {
                    if (isApplicationSetToUnused)
                        //keep the selected group app index tothe valid and supported one
                        channel.Group.ApplicationIndex = applicationOneIndex;

                    // Channels whose group now exists are refreshed. The check below then clears
                    // any channel whose group is still not in the application's group cache.
                    if (!missingGroups.Contains(channel.Group.SelectedGroupAddress))
                    {
                        channel.OnApplicationvalueChangedInApplicationsCategory();
                    }

                    //if group paste to new application failed due to absent application or exception, make sure 
                    //selected group is assigned to valid group and absent from the combobox
                    if (!application.ObservableGroupsCache.Items.Any(g => g.Address.Equals(channel.Group.SelectedGroupAddress)))
                        channel.Group.SelectedGroupAddress = CBusDataFactory.UnusedAddress;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and reported through a dialog rather than rethrown, because an
                // async void method has no awaiting caller to receive them.
                Log.Error(ex);
                await dialogService.ShowErrorDialogAsync(IxneNor.CBus.Language.Common.Refresh,
                                                         Language.Networks.Error_LoadingApplciationData);
            }
        }
    }
}
