/*
 * Lets the user edit a device's measurement settings in a property grid. The editable values are
 * the device ID, two trigger groups, the regular broadcast interval and its options, and the
 * destination network. Values arrive as hex strings in pp attributes through
 * InitialiseFromAttributes and are held in properties. SerialiseAllAttributes writes them back as
 * hex, then merges in the broadcast options sub-object's own output. Each NetworkAddress change
 * drives a reactive chain: the looked-up network feeds both trigger group lists and the
 * reachable-network list. The two group lists filter each other, and modification is reported to
 * the parent device.
 */
using ActiproSoftware.Windows.Controls.Grids.PropertyEditors;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using IxneNor.CBus.Core;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;
using IxneNor.CBus.PropertyEditor.Classes;
using IxneNor.CBus.PropertyEditor.Editors;
using IxneNor.CBus.PropertyEditor.Model.CBus;
using IxneNor.CBus.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using PropertyEditorResources = IxneNor.CBus.Language.PropertyEditor;
using GridPropertyEditor = ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor;

namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
    /// <summary>
    /// Section object nested under a parent device editor; it also implements INetworkPathSupport
    /// so the shared network-path helpers can read and write its network fields.
    /// </summary>
    public class MeasurementSection : BasePropertyEditorObject, INetworkPathSupport
    {
        private INetworkService networkService;
        private ISchedulerService schedulerService;
        private IDialogService dialogService;
        private IDeviceService deviceService;
        /// <summary>
        /// Held as a plain integer and written back in hex; its choices come from
        /// availabledeviceids.
        /// </summary>
        private int deviceid;
        private CbusObservableGroup sendtriggergroup;
        private CbusObservableGroup cleartriggergroup;
        private int regularbroadcastintervalmeasurement;
        private MeasurmentRegularBroadcastOptions regularbroadcastoption;
        private int destinationnetwork;
        /// <summary>
        /// Backing field for ErrorReportingTriggerGroupAddress; both trigger group filters exclude
        /// this address.
        /// </summary>
        private int triggerGroupId;
        /// <summary>
        /// Pp attribute keys this section owns, including the RegularBroadcastOpt keys that are
        /// only read by the options sub-object.
        /// </summary>
        private List<string> measurementPpAttributeName;
        private ObservableCollectionExtended<KeyValueSelectionPair> availabledeviceids;
        private ObservableCollectionExtended<KeyValueSelectionPair> measurmentRegularBroadCastIntervalList;
        private ObservableCollectionExtended<KeyValueSelectionPair> connectednetworksbindable;
        private TreeNode<Network, int> rootnode;
        /// <summary>
        /// Casts this to the interface so the explicitly implemented INetworkPathSupport members
        /// and the path helpers can be reached from inside the class.
        /// </summary>
        private INetworkPathSupport NetworkPathSupport => this;
        private BasePropertyEditorObject parentDevice;

        /// <summary>
        /// Both trigger groups come from the trigger control application (202); each list leaves
        /// out the group chosen in the other one and the error reporting trigger group.
        /// </summary>
        public MeasurementSection(BasePropertyEditorObject parentPEObject, int networkAddress, INetworkService nsvc, ISchedulerService schsvc, IDialogService dgsvc, IDeviceService dvsvc)
        {
            parentDevice = parentPEObject;
            networkService = nsvc;
            schedulerService = schsvc;
            dialogService = dgsvc;
            deviceService = dvsvc;
            NetworkAddress = networkAddress;

            // Incoming pp attributes are cut down to these keys before going to the base class and
            // the options sub-object, so neither sees keys from other sections.
            measurementPpAttributeName = new List<string>
            {
                "DeviceID",
                "MeasurementRequestTriggerGroup",
                "MeasurementClearTriggerGroup",
                "MeasurementRegularBroadcastInterval",
                "MeasurementRegularBroadcastOptCBusVolt",
                "MeasurementRegularBroadcastOptChTemp",
                "MeasurementRegularBroadcastOptLampHrs",
                "MeasurementRegularBroadcastOptPowerSupplyCurrent",
                "MeasurementRegularBroadcastOptUnitTemp",
                "NetworkPathForErrorReportsAndMeasurements"
            };
            availabledeviceids = new ObservableCollectionExtended<KeyValueSelectionPair>();
            measurmentRegularBroadCastIntervalList = new ObservableCollectionExtended<KeyValueSelectionPair>();
            connectednetworksbindable = new ObservableCollectionExtended<KeyValueSelectionPair>();
            // Fills the interval choices up front so the combo box has entries before any
            // attributes are loaded.
            InitializeRegularBroadcastIntervalForMeasurement();
            // The factory receives the parent object, so the options sub-object is chosen per
            // parent device.
            regularbroadcastoption = new MeasurmentRegularBroadcastOptionsFactory().GetRegularBroadcastOptions(parentPEObject);

            // Every NetworkAddress change is looked up again, and null lookups are dropped so
            // downstream group lists never receive a null network.
            var networkObservable = this.WhenAnyValue(x => x.NetworkAddress)
                                        .Select(networkService.LookupNetwork)
                                        .WhereNotNull();
            // The application number is supplied as a one-value stream, so both group lists track
            // the same application on whichever network is current.
            var triggerApplication = networkObservable.TryLatestApplicationObservable(Observable.Return(202), networkService);
            var groupServices = new BaseGroupVM.GroupServices(schedulerService, networkService, dialogService);
            // Both groups share the network, application and services, and differ only in their
            // filter. A group passes if its address differs from both the other list's selection
            // and the error-reporting address, or if it is 255, the none-selected entry. For
            // example, with the clear selection at 5 and the error-reporting address at 7, the
            // send list hides 5 and 7 but still shows 255.
            sendtriggergroup = new CbusObservableGroup(networkObservable, triggerApplication, null,
                new CbusObservableGroup.GroupConfig { Filter = FilterSendTriggerGroups, Sort = CbusObservableGroup.GroupConfig.SortNameAsc }, groupServices);
            cleartriggergroup = new CbusObservableGroup(networkObservable, triggerApplication, null,
                new CbusObservableGroup.GroupConfig { Filter = FilterClearTriggerGroups, Sort = CbusObservableGroup.GroupConfig.SortNameAsc }, groupServices);
            // Edits made in either group mark this section as modified.
            sendtriggergroup.BindIsModifiedTo(this);
            cleartriggergroup.BindIsModifiedTo(this);

            // WhenAnyValue emits the current address at once, so the reachable-network list is
            // built during construction and rebuilt on every later address change.
            this.WhenAnyValue(x => x.NetworkAddress).Subscribe(UpdateReachableNetworks);
        }

        /// <summary>
        /// Shown as a combo box; GetStandardValuesForProperty supplies its choices from
        /// availabledeviceids.
        /// </summary>
        [Browsable(true),
        Display(Name = "Measurement_DeviceID", Description = "Measurement_DeviceID", GroupName = "CategoryMeasurement", ResourceType = typeof(PropertyEditorResources), Order = 1),
        Info(typeof(PropertyEditorResources), "Measurement_DeviceIDDesc"),
        Editor(typeof(CustomComboBoxPropertyEditor), typeof(GridPropertyEditor))]
        public int DeviceId { get => deviceid; set => this.SetPropertyIfChanged(ref deviceid, value); }

        [Browsable(true),
        Display(Name = "Measurement_SendTriggerGroup", Description = "Measurement_SendTriggerGroup", GroupName = "CategoryMeasurement", ResourceType = typeof(PropertyEditorResources), Order = 2),
        Info(typeof(PropertyEditorResources), "Measurement_SendTriggerGroupDesc"),
        Editor(typeof(ObservableGroupCustomPropertyEditor), typeof(GridPropertyEditor))]
        public CbusObservableGroup SendTriggerGroup => sendtriggergroup;

        [Browsable(true),
        Display(Name = "Measurement_ClearTriggerGroup", Description = "Measurement_ClearTriggerGroup", GroupName = "CategoryMeasurement", ResourceType = typeof(PropertyEditorResources), Order = 3),
        Info(typeof(PropertyEditorResources), "Measurement_ClearTriggerGroupDesc"),
        Editor(typeof(ObservableGroupCustomPropertyEditor), typeof(GridPropertyEditor))]
        public CbusObservableGroup ClearTriggerGroup => cleartriggergroup;

        /// <summary>
        /// Value is in minutes, with 255 meaning disabled; choices come from
        /// measurmentRegularBroadCastIntervalList.
        /// </summary>
        [Browsable(true),
        Display(Name = "RegularBroadCastInterval", Description = "RegularBroadCastInterval", GroupName = "CategoryMeasurement", ResourceType = typeof(PropertyEditorResources), Order = 4),
        Editor(typeof(CustomComboBoxPropertyEditor), typeof(GridPropertyEditor))]
        public int RegularBroadCastIntervalMeasurement { get => regularbroadcastintervalmeasurement; set => this.SetPropertyIfChanged(ref regularbroadcastintervalmeasurement, value); }

        /// <summary>
        /// Read-only reference; the options object is loaded and saved through its own Initialise
        /// and Serialise calls made from this class.
        /// </summary>
        [Browsable(true),
        Display(Name = "RegularBroadCastOption", Description = "RegularBroadCastOption", GroupName = "CategoryMeasurement", ResourceType = typeof(PropertyEditorResources), Order = 5)]
        public MeasurmentRegularBroadcastOptions RegularBroadCastOption => regularbroadcastoption;

        /// <summary>
        /// Stores a single network number; it is turned into and from a path string by the
        /// INetworkPathSupport helpers.
        /// </summary>
        [Browsable(true),
        Display(Name = "Measurement_DestinationNetwork", Description = "Measurement_DestinationNetwork", GroupName = "CategoryMeasurement", ResourceType = typeof(PropertyEditorResources), Order = 6),
        Info(typeof(PropertyEditorResources), "Measurement_DestinationNetworkDesc"),
        Editor(typeof(CustomComboBoxPropertyEditor), typeof(GridPropertyEditor))]
        public int DestinationNetwork { get => destinationnetwork; set => this.SetPropertyIfChanged(ref destinationnetwork, value); }

        /// <summary>
        /// Hidden from the grid; it uses RaiseAndSetIfChanged so the WhenAnyValue in both group
        /// filters sees changes and re-filters.
        /// </summary>
        [Browsable(false)]
        internal int ErrorReportingTriggerGroupAddress { get => triggerGroupId; set => this.RaiseAndSetIfChanged(ref triggerGroupId, value); }

        ObservableCollectionExtended<KeyValueSelectionPair> INetworkPathSupport.ConnectedNetworksBindable => connectednetworksbindable;
        /// <summary>
        /// Root of the network tree that the path helpers build and walk.
        /// </summary>
        TreeNode<Network, int> INetworkPathSupport.NetworkRootNode { get => rootnode; set => this.SetPropertyIfChanged(ref rootnode, value); }
        INetworkService INetworkPathSupport.NetworkService => networkService;

        /// <summary>
        /// Loads this section from saved attributes. The base class and the options object get only
        /// the filtered pp keys, while the specific lookups below read the unfiltered dictionary.
        /// </summary>
        public override void InitialiseFromAttributes(IDictionary<AttribueDetail, IDictionary<string, string>> attributes, IDictionary<string, string> ppattributes, IDictionary<string, string> customattributes, IDictionary<int, IDictionary<string, string>> daliattributes, bool isInitializing = true, bool isCancel = false)
        {
            try
            {
                var filteredAttributes = GetOidEntryFromDbAttribute(attributes);
                // Copies into a new dictionary so the filter does not change the caller's
                // ppattributes.
                var filteredPPAttributes = new Dictionary<string, string>(ppattributes.Where(d => measurementPpAttributeName.Contains(d.Key)));
                base.InitialiseFromAttributes(filteredAttributes, filteredPPAttributes, customattributes, daliattributes, isInitializing, isCancel);

                // Flags are set after the base call and cleared in finally, so they never stay set
                // if parsing throws part way.
                IsInitialising = isInitializing;
                IsCancel = isCancel;

                if (ppattributes.ContainsKey("DeviceID"))
                {
                    // Parsed with base 16 to match ConvertToHexaDecimal on save, so a stored "0A"
                    // loads as 10.
                    DeviceId = DataHelper.ConvertToInteger(ppattributes["DeviceID"], 16);
                    // Started without awaiting, so device ID choices arrive after this method
                    // returns. When the call completes, the field is given a new collection
                    // instance.
                    Observable.StartAsync(async () => { availabledeviceids = await deviceService.GetAvailableDeviceIdsAsync(NetworkAddress, DeviceId); });
                }
                if (ppattributes.ContainsKey("MeasurementRequestTriggerGroup")) { SendTriggerGroup.SelectedGroupAddress = DataHelper.ConvertToInteger(ppattributes["MeasurementRequestTriggerGroup"], 16); }
                if (ppattributes.ContainsKey("MeasurementClearTriggerGroup")) { ClearTriggerGroup.SelectedGroupAddress = DataHelper.ConvertToInteger(ppattributes["MeasurementClearTriggerGroup"], 16); }
                // The explicit raise makes the grid refresh even when the loaded value equals the
                // current one, where SetPropertyIfChanged would stay silent.
                if (ppattributes.ContainsKey("MeasurementRegularBroadcastInterval")) { RegularBroadCastIntervalMeasurement = DataHelper.ConvertToInteger(ppattributes["MeasurementRegularBroadcastInterval"], 16); this.RaisePropertyChanged(nameof(RegularBroadCastIntervalMeasurement)); }
                if (ppattributes.ContainsKey("NetworkPathForErrorReportsAndMeasurements"))
                {
                    // The path is a space-separated list of hex numbers, so "01 FF" becomes the
                    // sequence 1, 255.
                    IEnumerable<int> networkPath = ppattributes["NetworkPathForErrorReportsAndMeasurements"].Split(" ").Select(x => DataHelper.ConvertToInteger(x.Trim(), 16));
                    // Reduces the whole path to the one destination network, relative to this
                    // device's own network address.
                    DestinationNetwork = NetworkPathSupport.ParseInitialiseDestinationNetwork(networkPath, NetworkAddress);
                    this.RaisePropertyChanged(nameof(DestinationNetwork));
                }

                // Runs after the section's own fields, with the same filtered dictionaries, so the
                // options object reads only the RegularBroadcastOpt keys among the owned ones.
                RegularBroadCastOption.InitialiseFromAttributes(filteredAttributes, filteredPPAttributes, customattributes, daliattributes, isInitializing, isCancel);
            }
            finally
            {
                IsInitialising = false;
                IsCancel = false;
            }
        }

        /// <summary>
        /// The base class fills the dictionaries first, and this method then overwrites the owned
        /// keys with hex strings. The options object's output is merged in last.
        /// </summary>
        public override void SerialiseAllAttributes(out IDictionary<AttribueDetail, IDictionary<string, string>> dbattributes, out IDictionary<string, string> ppattributes, out IDictionary<string, string> customattributes, out IDictionary<int, IDictionary<string, string>> daliattributes)
        {
            base.SerialiseAllAttributes(out dbattributes, out ppattributes, out customattributes, out daliattributes);
            ppattributes["DeviceID"] = DataHelper.ConvertToHexaDecimal(DeviceId);
            ppattributes["MeasurementRequestTriggerGroup"] = DataHelper.ConvertToHexaDecimal(SendTriggerGroup.SelectedGroupAddress);
            ppattributes["MeasurementClearTriggerGroup"] = DataHelper.ConvertToHexaDecimal(ClearTriggerGroup.SelectedGroupAddress);
            ppattributes["MeasurementRegularBroadcastInterval"] = DataHelper.ConvertToHexaDecimal(RegularBroadCastIntervalMeasurement);
            // Inverse of ParseInitialiseDestinationNetwork: rebuilds the space-separated path from
            // the own address and the chosen destination.
            ppattributes["NetworkPathForErrorReportsAndMeasurements"] = NetworkPathSupport.GetDestinationNetworkPath(NetworkAddress, DestinationNetwork);
            // Only the db and pp outputs of the options object are used; its custom and DALI
            // outputs are discarded.
            RegularBroadCastOption.SerialiseAllAttributes(out var subCategoryDbAttributes, out var subCategoryPpattributes, out _, out _);
            UpdateRelevantAttributes(dbattributes, ppattributes, subCategoryDbAttributes, subCategoryPpattributes);
        }

        /// <summary>
        /// The three combo box properties report fixed choices, and every other name goes to the
        /// base class.
        /// </summary>
        public override bool GetPropertyHasStandardValues(string propertyname)
        {
            switch (propertyname)
            {
                case nameof(DeviceId):
                case nameof(DestinationNetwork):
                case nameof(RegularBroadCastIntervalMeasurement): return true;
                default: return base.GetPropertyHasStandardValues(propertyname);
            }
        }

        public override IEnumerable<object> GetStandardValuesForProperty(string propertyname)
        {
            switch (propertyname)
            {
                // Returns whatever collection the field holds at call time, which may change once
                // the async device ID lookup completes.
                case nameof(DeviceId): return availabledeviceids;
                case nameof(DestinationNetwork): return connectednetworksbindable;
                case nameof(RegularBroadCastIntervalMeasurement): return measurmentRegularBroadCastIntervalList;
                default: return base.GetStandardValuesForProperty(propertyname);
            }
        }

        /// <summary>
        /// Initialises the available regular BroadCastInterval List.
        /// </summary>
        private void InitializeRegularBroadcastIntervalForMeasurement()
        {
            // Clearing first means a repeat call rebuilds the list instead of adding duplicates.
            measurmentRegularBroadCastIntervalList.Clear();
            // 255 is the disabled entry and sits first in the list.
            measurmentRegularBroadCastIntervalList.Add(new() { SelectedValue = 255, DisplayValue = PropertyEditorResources.Disabled });
            measurmentRegularBroadCastIntervalList.Add(new() { SelectedValue = 1, DisplayValue = $"{1} {PropertyEditorResources.MIN.ToLower()}" });
            measurmentRegularBroadCastIntervalList.Add(new() { SelectedValue = 2, DisplayValue = $"{2} {PropertyEditorResources.mins}" });
            measurmentRegularBroadCastIntervalList.Add(new() { SelectedValue = 5, DisplayValue = $"{5} {PropertyEditorResources.mins}" });
            measurmentRegularBroadCastIntervalList.Add(new() { SelectedValue = 10, DisplayValue = $"{10} {PropertyEditorResources.mins}" });
            measurmentRegularBroadCastIntervalList.Add(new() { SelectedValue = 15, DisplayValue = $"{15} {PropertyEditorResources.mins}" });
            measurmentRegularBroadCastIntervalList.Add(new() { SelectedValue = 20, DisplayValue = $"{20} {PropertyEditorResources.mins}" });
            measurmentRegularBroadCastIntervalList.Add(new() { SelectedValue = 30, DisplayValue = $"{30} {PropertyEditorResources.mins}" });
            measurmentRegularBroadCastIntervalList.Add(new() { SelectedValue = 40, DisplayValue = $"{40} {PropertyEditorResources.mins}" });
            measurmentRegularBroadCastIntervalList.Add(new() { SelectedValue = 50, DisplayValue = $"{50} {PropertyEditorResources.mins}" });
            measurmentRegularBroadCastIntervalList.Add(new() { SelectedValue = 60, DisplayValue = $"{60} {PropertyEditorResources.mins}" });
            measurmentRegularBroadCastIntervalList.Add(new() { SelectedValue = 70, DisplayValue = $"{70} {PropertyEditorResources.mins}" });
            measurmentRegularBroadCastIntervalList.Add(new() { SelectedValue = 80, DisplayValue = $"{80} {PropertyEditorResources.mins}" });
            measurmentRegularBroadCastIntervalList.Add(new() { SelectedValue = 90, DisplayValue = $"{90} {PropertyEditorResources.mins}" });
            // Values above 90 are still minutes but shown as hours, so 150 displays as 2 hours 30
            // mins and 240 as 4 hours.
            measurmentRegularBroadCastIntervalList.Add(new() { SelectedValue = 120, DisplayValue = $"{2} {PropertyEditorResources.hours}" });
            measurmentRegularBroadCastIntervalList.Add(new() { SelectedValue = 150, DisplayValue = $"{2} {PropertyEditorResources.hours} {30} {PropertyEditorResources.mins}" });
            measurmentRegularBroadCastIntervalList.Add(new() { SelectedValue = 180, DisplayValue = $"{3} {PropertyEditorResources.hours}" });
            measurmentRegularBroadCastIntervalList.Add(new() { SelectedValue = 210, DisplayValue = $"{3} {PropertyEditorResources.hours} {30} {PropertyEditorResources.mins}" });
            measurmentRegularBroadCastIntervalList.Add(new() { SelectedValue = 240, DisplayValue = $"{4} {PropertyEditorResources.hours}" });
        }

        /// <summary>
        /// updates the master database and the pp attributes.
        /// </summary>
        /// <param name="attributes">Attributes taken by the base class.</param>
        /// <param name="ppattributes">Attributes taken by the base class.</param>
        /// <param name="subCategoryDbAttributes">Attributes Seriallised by any subcategory.</param>
        /// <param name="subCategoryPpattributes">Attributes Seriallised by any subcategory.</param>
        private void UpdateRelevantAttributes(IDictionary<AttribueDetail, IDictionary<string, string>> attributes, IDictionary<string, string> ppattributes, IDictionary<AttribueDetail, IDictionary<string, string>> subCategoryDbAttributes, IDictionary<string, string> subCategoryPpattributes)
        {
            //Update Db attributes.
            foreach (var item in subCategoryDbAttributes)
            {
                // Only sections and keys already produced by the base class are overwritten.
                // Anything new from the options object is dropped, so the base output fixes which
                // keys get saved.
                if (attributes.ContainsKey(item.Key))
                {
                    foreach (var value in item.Value)
                    {
                        // A sub-object entry with a key missing from this section is ignored, so
                        // no new entry is added.
                        if (attributes[item.Key].ContainsKey(value.Key)) attributes[item.Key][value.Key] = value.Value;
                    }
                }
            }
            //Update PP attributes.
            foreach (var item in subCategoryPpattributes)
            {
                // Same rule for pp attributes: a subcategory key is copied only when ppattributes
                // already holds it.
                if (ppattributes.ContainsKey(item.Key)) ppattributes[item.Key] = item.Value;
            }
        }

        /// <summary>
        /// Rebuilds the reachable-network choices for the given address through the interface
        /// helper.
        /// </summary>
        private void UpdateReachableNetworks(int addr) => NetworkPathSupport.UpdateGetReachableNetworks(addr);

        /// <summary>
        /// Raises IsModified on the parent device rather than on this section, so the parent's
        /// modified state reflects edits made here.
        /// </summary>
        protected override void SetIsModified()
        {
            parentDevice.RaisePropertyChanged(nameof(IsModified));
        }

        #region Sending Trigger Group From error Report.
        // this filter for SendTriggerGroup elements.
        private IObservable<IChangeSet<Group, int>> FilterSendTriggerGroups(IObservable<IChangeSet<Group, int>> o) => o.Filter(this.WhenAnyValue(x => x.ClearTriggerGroup.SelectedGroupAddress, x => x.ErrorReportingTriggerGroupAddress).Select((excludeGroup)
                                            => new Func<Group, bool>(g => (g.Address != excludeGroup.Item1 && g.Address != excludeGroup.Item2) || g.Address == byte.MaxValue)), true); // Address 255 for NoneSelected
        // this filter for ClearTriggerGroup elements.
        private IObservable<IChangeSet<Group, int>> FilterClearTriggerGroups(IObservable<IChangeSet<Group, int>> o) => o.Filter(this.WhenAnyValue(x => x.SendTriggerGroup.SelectedGroupAddress, x => x.ErrorReportingTriggerGroupAddress).Select((excludeGroup)
                                            => new Func<Group, bool>(g => (g.Address != excludeGroup.Item1 && g.Address != excludeGroup.Item2) || g.Address == byte.MaxValue)), true); // Address 255 for NoneSelected
        #endregion
    }
}
