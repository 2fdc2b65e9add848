/*
 * Presents a device's error-reporting settings as property-grid entries and moves them to and from
 * attribute dictionaries. The constructor derives the network from NetworkAddress and builds group
 * and level pickers that share that network stream. The trigger-group selection drives the two
 * action selectors. InitialiseFromAttributes parses the stored values (hexadecimal except the
 * enable flag), and SerialiseAllAttributes writes them back. Both hand the same filtered key set
 * to the nested ErrorReportAdvanced object and merge its output into this section's dictionaries.
 * Selection changes re-raise property notifications so the grid re-queries the visibility and
 * enabled rules.
 */
namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
    using DynamicData;
    using DynamicData.Binding;
    using FluentValidation;
    using FluentValidation.Results;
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
    using System.Linq.Expressions;
    using System.Reactive;
    using System.Reactive.Linq;

    public class ErrorReportingSection : BasePropertyEditorObject, INetworkPathSupport
    {
        /// <summary>
        /// Casts this object to its interface so the shared network-path members declared on
        /// INetworkPathSupport can be called, such as ParseInitialiseDestinationNetwork,
        /// GetDestinationNetworkPath and UpdateGetReachableNetworks.
        /// </summary>
        INetworkPathSupport NetworkPathSupport => this;

        /// <summary>
        /// Explicit interface implementation that exposes the injected network service to the
        /// INetworkPathSupport members.
        /// </summary>
        INetworkService INetworkPathSupport.NetworkService => networkService;

        INetworkService networkService;
        ISchedulerService schedulerService;
        IDialogService dialogService;
        IDeviceService deviceService;

        /// <summary>
        /// The mode control group comes from the enable control application (203); the trigger
        /// group and both action selectors from the trigger control application (202). The trigger
        /// group list leaves out the groups the measurement section uses as its triggers.
        /// </summary>
        public ErrorReportingSection(BasePropertyEditorObject parentPEObject, int networkAddress, INetworkService nsvc, ISchedulerService schsvc, IDialogService dgsvc, IDeviceService dvsvc)
        {
            // The parent is stored before anything can report a change, because SetIsModified
            // forwards every modification to it.
            parentDevice = parentPEObject;
            networkService = nsvc;
            schedulerService = schsvc;
            dialogService = dgsvc;
            deviceService = dvsvc;
            NetworkAddress = networkAddress;

            // Fills the fixed option lists shown by the combo-box editors; the collections already
            // exist through their field initialisers.
            InitializeRegularReportingModes();
            InitializeRegularReportingIntervals();

            // Each NetworkAddress change is turned into a network lookup; lookups that return null
            // are dropped, so the pickers below keep their previous network instead of receiving
            // null.
            var networkObservable = this.WhenAnyValue(x => x.NetworkAddress)
                                        .Select(networkService.LookupNetwork)
                                        .WhereNotNull();
            var enableControlApplication = networkObservable.TryLatestApplicationObservable(Observable.Return(203), networkService);
            var triggerApplication = networkObservable.TryLatestApplicationObservable(Observable.Return((int)KnownApplication.TRIGGER), networkService);
            var groupServices = new BaseGroupVM.GroupServices(schedulerService, networkService, dialogService);
            var levelServices = new BaseLevelVM.LevelServices(schedulerService, networkService, dialogService);

            modecontrolgroup = new CbusObservableGroup(networkObservable, enableControlApplication, null,
                new CbusObservableGroup.GroupConfig { Sort = CbusObservableGroup.GroupConfig.SortNameAsc }, groupServices);
            triggergroup = new CbusObservableGroup(networkObservable, triggerApplication, null,
                new CbusObservableGroup.GroupConfig { Filter = GenerateObservableExcludingCloneGroup, Sort = CbusObservableGroup.GroupConfig.SortNameAsc }, groupServices);

            // Built after triggergroup exists because it watches that picker's
            // SelectedGroupAddress, so both action selectors follow the chosen trigger group and
            // list its levels.
            var triggerGroupObservable = networkObservable.TryLatestGroupObservable(triggerApplication, triggergroup.WhenAnyValue(x => x.SelectedGroupAddress), networkService);
            resendactionselector = new CbusObservableLevel(networkObservable, triggerApplication, triggerGroupObservable, null,
                new CbusObservableLevel.LevelConfig { Sort = CbusObservableLevel.LevelConfig.SortNameAsc }, levelServices);
            acknowledgeallactionselector = new CbusObservableLevel(networkObservable, triggerApplication, triggerGroupObservable, null,
                new CbusObservableLevel.LevelConfig { Sort = CbusObservableLevel.LevelConfig.SortNameAsc }, levelServices);

            // Created after the pickers, since it is handed this fully built section.
            errorReportingAdvanced = new ErrorReportingAdvanced(this);

            // Any modification in one of the four pickers marks this section modified.
            modecontrolgroup.BindIsModifiedTo(this);
            triggergroup.BindIsModifiedTo(this);
            resendactionselector.BindIsModifiedTo(this);
            acknowledgeallactionselector.BindIsModifiedTo(this);

            // WhenAnyValue emits the current value on subscription, so each handler runs once here
            // and again on every later selection change. The network-path handler likewise fills
            // the reachable-network list for the initial address.
            modecontrolgroup.WhenAnyValue(x => x.SelectedGroupAddress).Subscribe(ModeSelectionChanged);
            triggergroup.WhenAnyValue(x => x.SelectedGroupAddress).Subscribe(TriggerGroupSelectionChanged);
            this.WhenAnyValue(x => x.NetworkAddress).Subscribe(UpdateConnectedNetworksCollection);

            // The interval can be chosen only in a mode that sends regular reports.
            regularReportingIntervalEnabledStateHelper = this.WhenAnyValue(x => x.RegularReporting)
                                                             .Select(mode => mode != 0)
                                                             .ToProperty(this, nameof(RegularReprtingIntervalEnabledState));
        }

        [Browsable(true)]
        [Display(
         Name = "Measurement_DeviceID",
         GroupName = nameof(PropertyEditor.CategoryErrorReporting),
         Description = nameof(PropertyEditor.Measurement_DeviceID),
         ResourceType = typeof(PropertyEditor),
         Order = 1)]
        [Info(typeof(PropertyEditor), nameof(PropertyEditor.ErrorReporting_DeviceIDInfo))]
        [Editor(typeof(CustomComboBoxPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
        public int DeviceId
        {
            // The choices come from availabledeviceids, which InitialiseFromAttributes fills
            // asynchronously after reading a stored DeviceID.
            get => deviceid;
            set => this.SetPropertyIfChanged(ref deviceid, value);
        }
        int deviceid;


        /// <summary>
        /// Picker for the mode control group; when its selection changes, RestoreToPrevious's
        /// visibility is re-evaluated.
        /// </summary>
        CbusObservableGroup modecontrolgroup;
        [Browsable(true)]
        [Display(
        Name = "ErrorReporting_ModeControlGroup",
        GroupName = nameof(PropertyEditor.CategoryErrorReporting),
        Description = nameof(PropertyEditor.ErrorReporting_ModeControlGroup),
        ResourceType = typeof(PropertyEditor),
        Order = 2)]
        [Editor(typeof(ObservableGroupCustomPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
        public CbusObservableGroup ModeControlGroup => modecontrolgroup;


        int regularreporting;
        [Browsable(true)]
        [Display(
         Name = "RegularReporting",
         GroupName = nameof(PropertyEditor.CategoryErrorReporting),
         Description = nameof(PropertyEditor.RegularReporting),
         ResourceType = typeof(PropertyEditor),
         Order = 3)]
        [Info(typeof(PropertyEditor), nameof(PropertyEditor.RegularReportingTooltipMessage))]
        [Editor(typeof(CustomComboBoxPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
        public int RegularReporting
        {
            // Holds a value from regularReportingModes, 0 to 4.
            get => regularreporting;
            set
            {
                // UpdateRegularReportingInterval runs even when the value did not change. Setting
                // mode 0 therefore forces the interval to 0 every time. The extra notification
                // makes the grid refresh the interval's value and its enabled state.
                this.SetPropertyIfChanged(ref regularreporting, value);
                UpdateRegularReportingInterval();
                this.RaisePropertyChanged(nameof(RegularReportingInterval));
            }
        }

        bool restoretoprevious;
        [Browsable(true)]
        [Display(
        Name = "RestoreToPrevious",
        GroupName = nameof(PropertyEditor.CategoryErrorReporting),
        Description = nameof(PropertyEditor.RestoreToPrevious),
        ResourceType = typeof(PropertyEditor),
        Order = 4)]
        public bool RestoreToPrevious
        {
            get => restoretoprevious;
            set => this.SetPropertyIfChanged(ref restoretoprevious, value);
        }

        int regularreportinginterval;
        [Browsable(true)]
        [Display(
         Name = "ErrorReporting_RegularReportingInterval",
         GroupName = nameof(PropertyEditor.CategoryErrorReporting),
         Description = nameof(PropertyEditor.ErrorReporting_RegularReportingInterval),
         ResourceType = typeof(PropertyEditor),
         Order = 5)]
        [Editor(typeof(CustomComboBoxPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
        public int RegularReportingInterval
        {
            // Stores one of the values in regularreportingintervals, counted in 15-minute steps;
            // for example 8 × 15 = 120 minutes, listed as 2 hours.
            get => regularreportinginterval;
            set => this.SetPropertyIfChanged(ref regularreportinginterval, value);
        }

        /// <summary>
        /// Its list is filtered through GenerateObservableExcludingCloneGroup, and its selection
        /// feeds the two action selectors' level lists.
        /// </summary>
        CbusObservableGroup triggergroup = null;
        [Browsable(true)]
        [Display(
         Name = "ErrorReporting_TriggerGroup",
         GroupName = nameof(PropertyEditor.CategoryErrorReporting),
         Description = nameof(PropertyEditor.ErrorReporting_TriggerGroup),
         ResourceType = typeof(PropertyEditor),
         Order = 6)]
        [Editor(typeof(ObservableGroupCustomPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
        public CbusObservableGroup TriggerGroup => triggergroup;

        /// <summary>
        /// Lists levels of the group chosen in TriggerGroup and is hidden while that group's
        /// address is 255.
        /// </summary>
        CbusObservableLevel resendactionselector = null;
        [Browsable(true)]
        [Display(
        Name = "ErrorReporting_ResendActionSelector",
        GroupName = nameof(PropertyEditor.CategoryErrorReporting),
        Description = nameof(PropertyEditor.ErrorReporting_ResendActionSelector),
        ResourceType = typeof(PropertyEditor),
        Order = 7)]
        [Editor(typeof(ObservableLevelCustomPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
        public CbusObservableLevel ResendActionSelector => resendactionselector;

        /// <summary>
        /// Same source and visibility rule as ResendActionSelector.
        /// </summary>
        CbusObservableLevel acknowledgeallactionselector = null;
        [Browsable(true)]
        [Display(
        Name = "ErrorReporting_AcknowledgeAllActionSelector",
        GroupName = nameof(PropertyEditor.CategoryErrorReporting),
        Description = nameof(PropertyEditor.ErrorReporting_AcknowledgeAllActionSelector),
        ResourceType = typeof(PropertyEditor),
        Order = 8)]
        [Editor(typeof(ObservableLevelCustomPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
        public CbusObservableLevel AcknowledgeAllActionSelector => acknowledgeallactionselector;

        int destinationnetwork;
        [Browsable(true)]
        [Display(
         Name = "Measurement_DestinationNetwork",
         GroupName = nameof(PropertyEditor.CategoryErrorReporting),
         Description = nameof(PropertyEditor.Measurement_DestinationNetwork),
         ResourceType = typeof(PropertyEditor),
         Order = 9)]
        [Info(typeof(PropertyEditor), nameof(PropertyEditor.ErrorReporting_DestinationNetworkInfo))]
        [Editor(typeof(CustomComboBoxPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
        public int DestinationNetwork
        {
            // The choices come from connectednetworksbindable, which is refilled whenever
            // NetworkAddress changes.
            get => destinationnetwork;
            set => this.SetPropertyIfChanged(ref destinationnetwork, value);
        }
        ErrorReportingAdvanced errorReportingAdvanced = null;
        [Browsable(true)]
        [Display(
         Name = "Advanced",
         GroupName = nameof(PropertyEditor.CategoryErrorReporting),
         Description = nameof(PropertyEditor.Advanced),
         ResourceType = typeof(PropertyEditor),
         Order = 10)]
        public ErrorReportingAdvanced ErrorReportAdvanced => errorReportingAdvanced;

        /// <summary>
        /// Uses RaiseAndSetIfChanged rather than SetPropertyIfChanged so the trigger-group filter
        /// observes each change through WhenAnyValue. Other code in the assembly sets it.
        /// </summary>
        int sendtriggerGroupId = 0;
        [Browsable(false)]
        internal int MeasurmentSendTriggerGroupAddress
        {
            get => sendtriggerGroupId;
            set => this.RaiseAndSetIfChanged(ref sendtriggerGroupId, value);
        }

        /// <summary>
        /// Second address excluded from the trigger-group list; the filter reacts to either
        /// property changing.
        /// </summary>
        int clearTrigerGroupId = 0;
        [Browsable(false)]
        internal int MeasurmentClearTriggerGroupAddress
        {
            get => clearTrigerGroupId;
            set => this.RaiseAndSetIfChanged(ref clearTrigerGroupId, value);
        }

        /// <summary>
        /// Only these keys from the incoming product-parameter dictionary reach the base class and
        /// ErrorReportAdvanced during initialisation, so keys absent here are ignored by this
        /// section.
        /// </summary>
        List<string> errorSectionPpAttributeName = new List<string>()
        {
            "DeviceID",
            "ErrorReportingEnableGroup",
            "ErrorReportingEnableLevel",
            "ErrorReportingEnable",
            "ErrorReportingRegularReportInterval",
            "ErrorReportingTriggerGroup",
            "ErrorReportingResendActionSelector",
            "ErrorReportingAcknowledgeAllActionSelector",
            "NetworkPathForErrorReportsAndMeasurements",
            // ErrorReportAdvanced's keys: it reads them, and SerialiseAllAttributes keeps only keys listed here.
            "CBusVoltWarningSetThreshold", "CBusVoltWarningClearThreshold", "CBusVoltCriticalSetThreshold", "CBusVoltCriticalClearThreshold",
            "PowerSupplyWarningSetThreshold", "PowerSupplyWarningClearThreshold", "UnitOverTempSetThreshold", "UnitOverTempClearThreshold"
        };

        public override void InitialiseFromAttributes(IDictionary<AttribueDetail, IDictionary<string, string>> attributes,
                                                      IDictionary<string, string> ppattributes,
                                                      IDictionary<string,string> customattributes,
                                                      IDictionary<int, IDictionary< string, string >> daliattributes,
                                                      bool isInitializing = true,
                                                      bool isCancel = false)
        {
            try
            {
                // The database attributes are narrowed through GetOidEntryFromDbAttribute before
                // they reach the base class and the advanced section.
                var errorSectionDbAttributeNames = GetOidEntryFromDbAttribute(attributes);

                // Copies only the listed keys, so the base class and ErrorReportAdvanced each see
                // the same filtered dictionary.
                var errorsectionppattributes = new Dictionary<string, string>(ppattributes.Where(d => errorSectionPpAttributeName.Contains(d.Key)));

                base.InitialiseFromAttributes(errorSectionDbAttributeNames, errorsectionppattributes, customattributes, daliattributes, isInitializing, isCancel);

                // Set after the base call and cleared in the finally block, so the flags hold only
                // while this section's own properties are assigned, and are reset even if parsing
                // throws.
                IsInitialising = isInitializing;
                IsCancel = isCancel;
                if (ppattributes != null)
                {
                    if (ppattributes.ContainsKey("DeviceID"))
                    {
                        // Stored as hexadecimal text, so "1A" gives 26.
                        DeviceId = DataHelper.ConvertToInteger(ppattributes["DeviceID"], 16);
                        // Starts at once without being awaited. The method returns before the list
                        // arrives, and the field is replaced by a new collection when the lookup
                        // completes. GetStandardValuesForProperty returns whichever collection the
                        // field holds when it is called.
                        Observable.StartAsync(async () =>
                        {
                            availabledeviceids = await deviceService.GetAvailableDeviceIdsAsync(NetworkAddress, DeviceId); 
                        });
                    }
                    if (ppattributes.ContainsKey("ErrorReportingEnableGroup"))
                    {
                        ModeControlGroup.SelectedGroupAddress = DataHelper.ConvertToInteger(ppattributes["ErrorReportingEnableGroup"], 16);
                    }
                    if (ppattributes.ContainsKey("ErrorReportingEnableLevel"))
                    {
                        // Assigned before the interval, because a mode of 0 zeroes the interval.
                        // Reading the stored interval afterwards means the loaded interval value
                        // is what remains.
                        RegularReporting = DataHelper.ConvertToInteger(ppattributes["ErrorReportingEnableLevel"], 16);
                        this.RaisePropertyChanged(nameof(RegularReporting));
                    }
                    if (ppattributes.ContainsKey("ErrorReportingEnable"))
                    {
                        // Parsed as decimal: "1" gives true and any other number gives false. Text
                        // that is not a number throws.
                        RestoreToPrevious = Convert.ToInt32(ppattributes["ErrorReportingEnable"]) == 1 ? true : false;
                        this.RaisePropertyChanged(nameof(RestoreToPrevious));
                    }
                    if (ppattributes.ContainsKey("ErrorReportingRegularReportInterval"))
                    {
                        RegularReportingInterval = DataHelper.ConvertToInteger(ppattributes["ErrorReportingRegularReportInterval"], 16);
                        this.RaisePropertyChanged(nameof(RegularReportingInterval));
                    }
                    if (ppattributes.ContainsKey("ErrorReportingTriggerGroup"))
                    {
                        TriggerGroup.SelectedGroupAddress = DataHelper.ConvertToInteger(ppattributes["ErrorReportingTriggerGroup"], 16);
                    }
                    if (ppattributes.ContainsKey("ErrorReportingResendActionSelector"))
                    {
                        ResendActionSelector.SelectedLevelAddress = DataHelper.ConvertToInteger(ppattributes["ErrorReportingResendActionSelector"], 16);
                    }
                    if (ppattributes.ContainsKey("ErrorReportingAcknowledgeAllActionSelector"))
                    {
                        AcknowledgeAllActionSelector.SelectedLevelAddress = DataHelper.ConvertToInteger(ppattributes["ErrorReportingAcknowledgeAllActionSelector"], 16);
                    }
                    if (ppattributes.ContainsKey("NetworkPathForErrorReportsAndMeasurements"))
                    {
                        // The path is space-separated hexadecimal, so "0A 0B" becomes 10 and 11,
                        // and the helper reduces that sequence relative to this device's own
                        // network to the single destination stored in DestinationNetwork.
                        var path = ppattributes["NetworkPathForErrorReportsAndMeasurements"].Split(" ").Select(x => DataHelper.ConvertToInteger(x.Trim(), 16));
                        DestinationNetwork = NetworkPathSupport.ParseInitialiseDestinationNetwork(path, NetworkAddress);
                        this.RaisePropertyChanged(nameof(DestinationNetwork));
                    }

                    // Runs only when ppattributes is present and receives the same filtered
                    // dictionaries as the base class.
                    ErrorReportAdvanced.InitialiseFromAttributes(errorSectionDbAttributeNames, errorsectionppattributes, customattributes, daliattributes, isInitializing, isCancel);
                }
            }
            finally
            {
                IsInitialising = false;
                IsCancel = false;
            }
        }

        public override void SerialiseAllAttributes(out IDictionary<AttribueDetail, IDictionary<string, string>> dbattributes,
                                       out IDictionary<string, string> ppattributes,
                                       out IDictionary<string, string> customattributes,
                                       out IDictionary<int, IDictionary<string, string>> daliattributes)
        {
            // The base call creates the output dictionaries; the lines below then overwrite this
            // section's keys in ppattributes.
            base.SerialiseAllAttributes(out dbattributes, out ppattributes, out customattributes, out daliattributes);

            // Written as hexadecimal to match what InitialiseFromAttributes parses with base 16,
            // so values round-trip.
            ppattributes["DeviceID"] = DataHelper.ConvertToHexaDecimal(DeviceId);
            ppattributes["ErrorReportingEnableGroup"] = DataHelper.ConvertToHexaDecimal(ModeControlGroup.SelectedGroupAddress);
            ppattributes["ErrorReportingEnableLevel"] = DataHelper.ConvertToHexaDecimal(RegularReporting);
            // Written as "1" or "0", the decimal form that InitialiseFromAttributes converts back
            // with Convert.ToInt32.
            ppattributes["ErrorReportingEnable"] = RestoreToPrevious == true ? "1" : "0";
            ppattributes["ErrorReportingRegularReportInterval"] = DataHelper.ConvertToHexaDecimal(RegularReportingInterval);
            ppattributes["ErrorReportingTriggerGroup"] = DataHelper.ConvertToHexaDecimal(TriggerGroup.SelectedGroupAddress);
            ppattributes["ErrorReportingResendActionSelector"] = DataHelper.ConvertToHexaDecimal(ResendActionSelector.SelectedLevelAddress);
            ppattributes["ErrorReportingAcknowledgeAllActionSelector"] = DataHelper.ConvertToHexaDecimal(AcknowledgeAllActionSelector.SelectedLevelAddress);
            // Rebuilds the space-separated path from this device's network to the chosen
            // destination, the inverse of the parsing in InitialiseFromAttributes.
            ppattributes["NetworkPathForErrorReportsAndMeasurements"] = NetworkPathSupport.GetDestinationNetworkPath(NetworkAddress, DestinationNetwork);

            // The advanced section serialises into separate dictionaries. Only its db and pp
            // results are merged below; its custom and DALI outputs are not used.
            ErrorReportAdvanced.SerialiseAllAttributes(out IDictionary<AttribueDetail, IDictionary<string, string>> errorsectiondbattributes,
                                                  out IDictionary<string, string> errorsectionppattributes,
                                                  out IDictionary<string, string> errorsectioncustomattributes,
                                                  out IDictionary<int, IDictionary<string, string>> errorsectiondaliattributes);

            // The merge only overwrites keys that already exist in this section's output, so an
            // advanced key reaches the output only if the base serialisation already produced it.
            UpdateRelevantAttributes(dbattributes, ppattributes, errorsectiondbattributes, errorsectionppattributes);
        }

        ReactiveUI.ObservableAsPropertyHelper<bool> regularReportingIntervalEnabledStateHelper;
        /// <summary>
        /// Cached result of the RegularReporting observable built in the constructor.
        /// </summary>
        bool RegularReprtingIntervalEnabledState => this.regularReportingIntervalEnabledStateHelper.Value;
        BasePropertyEditorObject parentDevice;

        public override bool GetPropertyEnabled(string propertyname)
        {
            switch (propertyname)
            {
                case nameof(RegularReportingInterval):
                    // The interval can be edited only while the mode is non-zero.
                    return RegularReprtingIntervalEnabledState;
                default:
                    return base.GetPropertyEnabled(propertyname);
            }
        }

        public override bool GetPropertyVisibility(string propertyname)
        {
            switch (propertyname)
            {
                case nameof(RestoreToPrevious):
                    // Re-evaluated when ModeSelectionChanged raises RestoreToPrevious, so the grid
                    // hides it while the mode control group address is 255.
                    return ModeControlGroup.SelectedGroupAddress != 255;
                case nameof(ResendActionSelector):
                    // Both action selectors share one rule, refreshed by
                    // TriggerGroupSelectionChanged.
                    return TriggerGroup.SelectedGroupAddress != 255;
                case nameof(AcknowledgeAllActionSelector):
                    return TriggerGroup.SelectedGroupAddress != 255;
                default:
                    return base.GetPropertyVisibility(propertyname);
            }
        }

        public override bool GetPropertyHasStandardValues(string propertyname)
        {
            switch (propertyname)
            {
                // These four use combo-box editors, so they report a fixed list of choices,
                // supplied by GetStandardValuesForProperty.
                case nameof(DeviceId):
                case nameof(DestinationNetwork):
                case nameof(RegularReporting):
                case nameof(RegularReportingInterval):
                    return true;
                default:
                    return base.GetPropertyHasStandardValues(propertyname);
            }
        }

        public override IEnumerable<object> GetStandardValuesForProperty(string propertyname)
        {
            switch (propertyname)
            {
                case nameof(DeviceId):
                    // The field may be swapped by the asynchronous lookup started in
                    // InitialiseFromAttributes, so this returns whichever collection is current at
                    // call time.
                    return availabledeviceids;
                case nameof(DestinationNetwork):
                    // Filled through the network-path interface each time NetworkAddress changes.
                    return connectednetworksbindable;
                case nameof(RegularReporting):
                    return regularReportingModes;
                case nameof(RegularReportingInterval):
                    return regularreportingintervals;
                default:
                    return base.GetStandardValuesForProperty(propertyname);
            }
        }
        ObservableCollectionExtended<KeyValueSelectionPair> availabledeviceids = new ObservableCollectionExtended<KeyValueSelectionPair>();
        ObservableCollectionExtended<KeyValueSelectionPair> regularReportingModes = new ObservableCollectionExtended<KeyValueSelectionPair>();
        ObservableCollectionExtended<KeyValueSelectionPair> regularreportingintervals = new ObservableCollectionExtended<KeyValueSelectionPair>();
        ObservableCollectionExtended<KeyValueSelectionPair> INetworkPathSupport.ConnectedNetworksBindable => connectednetworksbindable;
        ObservableCollectionExtended<KeyValueSelectionPair> connectednetworksbindable = new ObservableCollectionExtended<KeyValueSelectionPair>();
        TreeNode<Network, int> rootnode = null;

        void InitializeRegularReportingModes()
        {
            // Clearing first keeps the five entries from doubling if the method is called again.
            regularReportingModes.Clear();
            regularReportingModes.Add(new KeyValueSelectionPair() { SelectedValue = 0, DisplayValue = PropertyEditor.ErrorReporting_Mode_TriggerOnly });
            regularReportingModes.Add(new KeyValueSelectionPair() { SelectedValue = 1, DisplayValue = PropertyEditor.ErrorReporting_Mode_MostRecentOnly });
            regularReportingModes.Add(new KeyValueSelectionPair() { SelectedValue = 2, DisplayValue = PropertyEditor.ErrorReporting_Mode_MostRecentAndSever });
            regularReportingModes.Add(new KeyValueSelectionPair() { SelectedValue = 3, DisplayValue = PropertyEditor.ErrorReporting_Mode_MinErrorMostRecent });
            regularReportingModes.Add(new KeyValueSelectionPair() { SelectedValue = 4, DisplayValue = PropertyEditor.ErrorReporting_Mode_MinErrorMostRecentMostSevere });
        }

        void InitializeRegularReportingIntervals()
        {
            regularreportingintervals.Clear();
            regularreportingintervals.Add(new KeyValueSelectionPair() { SelectedValue = 0, DisplayValue = PropertyEditor.ErrorReporting_NoRegularReports });
            // Display text pairs a fixed count with a localised unit; the stored value is the
            // number of 15-minute steps, for example 4 × 15 gives 60 minutes.
            regularreportingintervals.Add(new KeyValueSelectionPair() { SelectedValue = 1, DisplayValue = "15 " + PropertyEditor.Minutes.ToLower() });
            regularreportingintervals.Add(new KeyValueSelectionPair() { SelectedValue = 2, DisplayValue = "30 " + PropertyEditor.Minutes.ToLower() });
            regularreportingintervals.Add(new KeyValueSelectionPair() { SelectedValue = 4, DisplayValue = "60 " + PropertyEditor.Minutes.ToLower() });
            regularreportingintervals.Add(new KeyValueSelectionPair() { SelectedValue = 8, DisplayValue = "2 " + PropertyEditor.hours });
            regularreportingintervals.Add(new KeyValueSelectionPair() { SelectedValue = 16, DisplayValue = "4 " + PropertyEditor.hours });
            regularreportingintervals.Add(new KeyValueSelectionPair() { SelectedValue = 48, DisplayValue = "12 " + PropertyEditor.hours });
            regularreportingintervals.Add(new KeyValueSelectionPair() { SelectedValue = 96, DisplayValue = "24 " + PropertyEditor.hours });
            regularreportingintervals.Add(new KeyValueSelectionPair() { SelectedValue = 192, DisplayValue = "48 " + PropertyEditor.hours });
        }

        void UpdateRelevantAttributes(IDictionary<AttribueDetail, IDictionary<string, string>> attributes, IDictionary<string, string> ppattributes, IDictionary<AttribueDetail, IDictionary<string, string>> subCategoryDbAttributes, IDictionary<string, string> subCategoryPpattributes)
        {
            // Merges sub-section results into the main dictionaries without adding keys. For
            // example, if pp holds {A:"1"} and the sub-section returns {A:"2", B:"3"}, the result
            // is {A:"2"} and B is dropped. Database entries follow the same rule per attribute
            // group: a group or key missing from the main dictionary is skipped.
            foreach (var item in subCategoryDbAttributes)
            {
                if (attributes.ContainsKey(item.Key))
                {
                    foreach (var kv in item.Value)
                    {
                        if (attributes[item.Key].ContainsKey(kv.Key))
                            attributes[item.Key][kv.Key] = kv.Value;
                    }
                }
            }

            foreach (var item in subCategoryPpattributes)
            {
                if (ppattributes.ContainsKey(item.Key))
                    ppattributes[item.Key] = item.Value;
            }
        }

        void UpdateRegularReportingInterval()
        {
            // Only clears the interval and never sets a non-zero value; the RegularReporting
            // setter calls this after storing the new mode.
            if (RegularReporting == 0)
            {
                RegularReportingInterval = 0;
            }
        }

        /// <summary>
        /// Explicit implementation that holds the network tree used by the interface's network-path
        /// members.
        /// </summary>
        TreeNode<Network, int> INetworkPathSupport.NetworkRootNode { get => rootnode; set => this.SetPropertyIfChanged(ref rootnode, value); }

        protected override void SetIsModified()
        {
            // Forwards the change to the parent device instead of this section, so the parent
            // raises its own IsModified notification.
            parentDevice.RaisePropertyChanged(nameof(BasePropertyEditorObject.IsModified));
        }

        /// <summary>
        /// Delegates to the interface member that refreshes connectednetworksbindable for the given
        /// network address.
        /// </summary>
        private void UpdateConnectedNetworksCollection(int addr) => this.NetworkPathSupport.UpdateGetReachableNetworks(addr);
        /// <summary>
        /// The predicate is rebuilt whenever either excluded address changes, and DynamicData then
        /// re-filters the list. For example, with send address 5 and clear address 6, groups 5 and
        /// 6 are removed. Group 255 is always kept, even when it matches an excluded address.
        /// </summary>
        private IObservable<IChangeSet<Group, int>> GenerateObservableExcludingCloneGroup(IObservable<IChangeSet<Group, int>> o) => o.Filter(this.WhenAnyValue(x => x.MeasurmentSendTriggerGroupAddress, x => x.MeasurmentClearTriggerGroupAddress).Select(excludeGroup => new Func<Group, bool>(g => !(g.Address == excludeGroup.Item1 || g.Address == excludeGroup.Item2) || g.Address == 255)));
        private void ModeSelectionChanged(int a)
        {
            // The argument is ignored; the notification makes the grid re-query
            // GetPropertyVisibility for RestoreToPrevious.
            this.RaisePropertyChanged(nameof(RestoreToPrevious));
        }
        private void TriggerGroupSelectionChanged(int a)
        {
            // Both selectors depend on the trigger group's address, so both are re-announced for
            // the grid to re-query their visibility.
            this.RaisePropertyChanged(nameof(ResendActionSelector));
            this.RaisePropertyChanged(nameof(AcknowledgeAllActionSelector));
        }
    }
}
