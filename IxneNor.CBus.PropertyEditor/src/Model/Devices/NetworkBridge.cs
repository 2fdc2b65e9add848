/*
 * Models a network bridge device for the property grid: two application policy rules, an adjacent
 * network flag, a remote network choice, and the burden and clock-generation flags. These are read
 * from and written to the ppattributes dictionary. Constructor subscriptions reload the remote
 * network lookup when NetworkAddress changes, set the linked network text when DeviceAddress
 * changes, and force rule 2 to 255 when rule 1 becomes 255. The two destination setters keep
 * RemoteOrAdjacentNetworkSelected current, and that flag decides through ConnectApplicationlEnable
 * whether the rule rows are enabled.
 */
namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
    using ActiproSoftware.Windows.Controls.Grids.PropertyEditors;
    using DynamicData;
    using DynamicData.Binding;
    using ReactiveUI;
    using IxneNor.CBus.PropertyEditor.Editors;
    using IxneNor.CBus.PropertyEditor.Model.CBus;
    using IxneNor.CBus.Services;
    using IxneNor.CBus.Models;
    using Splat;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;
    using System.Linq;
    using System.Reactive;
    using System.Reactive.Linq;

    using GE = IxneNor.CBus.Language.PropertyEditor;
    using IxneNor.CBus.Core;
    using IxneNor.CBus.PropertyEditor.CGate;

    /// <summary>
    /// Implements both the clock generator and burden device interfaces; the policy rules come from
    /// the base class's application change set.
    /// </summary>
    public class NetworkBridge : CbusObservableBridgeApplicationSupport, IClockGeneratorDevice, IBurdenDevice
    {
        /// <summary>
        /// The number of applications the parameterless constructor passes to the base class,
        /// matching the two policy rules read from elements 0 and 1.
        /// </summary>
        private const int supportedApplication = 2;

        public NetworkBridge()
            : this(supportedApplication, default, default, default)
        {
            // Set after the chained constructor runs; InitialiseFromAttributes casts DeviceStatus
            // to this type, so the casts rely on it.
            this.DeviceStatus = new ClockGeneratorAndBurdenDeviceStatus();
        }

        private bool isburdenenabled;
        private bool sendtoAdjacentnetwork;
        private int sendtootherRemotenetwork;
        /// <summary>
        /// Starts true and is recomputed on every NetworkAddress change; it is false when the
        /// remote network lookup returns no entries, and GetPropertyEnabled then disables the
        /// remote network property.
        /// </summary>
        private bool blnremotenetwork = true;
        private bool isclockgenerationeneabled;
        private string linkstoNetwork;
        private ObservableCollectionExtended<Application> AvailableApplications1 { get; set; } = new();
        /// <summary>
        /// Holds the bridge count as hex text; it is set from BridgeCount when loading and replaced
        /// through the out argument of GetRemoteNetworkPath when saving.
        /// </summary>
        private string bridgeCount = "0x0";
        /// <summary>
        /// The choice list last built for SendtootherRemotenetwork; GetStandardValuesForProperty
        /// returns it unchanged for every other property.
        /// </summary>
        private ObservableCollection<KeyValueSelectionPair> remotenetworklist = new();
        /// <summary>
        /// Maps remote network numbers to names as returned by the network service;
        /// GetPropertyEnabled may add or remove a 255 entry labelled as none available.
        /// </summary>
        private Dictionary<int, string> remotenetworks = new();
        protected ISchedulerService schedulerService = default;
        private ObservableAsPropertyHelper<bool> ConnectApplicationlEnableHelper;

        private readonly ObservableAsPropertyHelper<CbusObservableApplication> policyRule1Helper;
        private readonly ObservableAsPropertyHelper<CbusObservableApplication> policyRule2Helper;
        private bool remoteOrAdjacentNetworkSelected;

        public NetworkBridge(int supportedApplicationCount, INetworkService nsvc, IDialogService dgsvc, ISchedulerService schsvc = default)
        : base(supportedApplicationCount, nsvc, dgsvc, schsvc)
        {
            // An injected scheduler is used when given; otherwise one is resolved from the Splat
            // service locator.
            schedulerService = schsvc ?? Splat.Locator.Current.GetService<ISchedulerService>();
            // Each rule is the element at its index in the base application change set;
            // ElementAtOrDefault yields null while the set has too few entries.
            policyRule1Helper = this.applicationsPropertyChangeSet
            .QueryWhenChanged(x => x.ElementAtOrDefault(0))
            .ToProperty(this, nameof(PolicyRule1));

            policyRule2Helper = this.applicationsPropertyChangeSet
            .QueryWhenChanged(x => x.ElementAtOrDefault(1))
            .ToProperty(this, nameof(PolicyRule2));

            // WhenAnyValue emits the current address at once and then on each change, so the
            // remote network list loads at construction and reloads whenever the address changes.
            this.WhenAnyValue(x => x.NetworkAddress)
                    .Subscribe(
                    networkAddress =>
                    {
                        this.remotenetworks.Clear();
                        this.remotenetworks = this.networkService.GetListofRemoteNetwork(networkAddress);
                        if (this.remotenetworks.Count == 0 || this.remotenetworks == null)
                            blnremotenetwork = false;
                        else
                            blnremotenetwork = true;
                    });

            // Writes the backing field directly, so this path raises no LinkstoNetwork change
            // notification; a null device address gives an empty string.
            this.WhenAnyValue(x => x.DeviceAddress)
                 .Subscribe(
                 deviceaddress =>
                 {
                     if (deviceaddress != null)
                         this.linkstoNetwork = this.networkService.GetLinkedBridgedNetwork(Convert.ToInt32(deviceaddress));
                     else
                         this.linkstoNetwork = string.Empty;
                 });

            // Skip(1) drops the value WhenAnyValue reports on subscribing, so only later edits
            // react. When rule 1 becomes 255, rule 2 is set to 255 too, and rule 2 is refreshed in
            // every case because its enabled state depends on rule 1.
            this.PolicyRule1
                .WhenAnyValue(x => x.SelectedApplicationAddress)
                .Skip(1)
                .Subscribe(
                a =>
                {
                    if (a == 255)
                    {
                        this.PolicyRule2.SelectedApplicationAddress = 255;
                    }

                    this.RaisePropertyChanged(nameof(this.PolicyRule2));
                });

            // ConnectApplicationlEnable mirrors RemoteOrAdjacentNetworkSelected and gates the
            // policy rule rows in GetPropertyEnabled.
            this.ConnectApplicationlEnableHelper = this.WhenAnyValue(x => x.RemoteOrAdjacentNetworkSelected)
            .Select(x => x)
            .ToProperty(this, nameof(this.ConnectApplicationlEnable));
        }

        private bool ConnectApplicationlEnable
        {
            get =>
                this.ConnectApplicationlEnableHelper.Value;
        }

        /// <summary>
        /// Written by both destination setters; after storing, it raises change for both policy
        /// rules, even when the value is unchanged, so their enabled state is read again.
        /// </summary>
        [Browsable(false)]
        public bool RemoteOrAdjacentNetworkSelected
        {
            get => this.remoteOrAdjacentNetworkSelected;
            set
            {
                this.SetPropertyIfChanged(ref this.remoteOrAdjacentNetworkSelected, value);
                this.RaisePropertyChanged(nameof(this.PolicyRule1));
                this.RaisePropertyChanged(nameof(this.PolicyRule2));
            }
        }

        [Browsable(true)]
        [Display(ShortName = nameof(LinkstoNetwork), Description = nameof(LinkstoNetwork), GroupName = nameof(GE.CategoryConnection), ResourceType = typeof(GE), Order = 0)]
        public string LinkstoNetwork
        {
            get =>
                this.linkstoNetwork;
            set =>
                this.SetPropertyIfChanged(ref this.linkstoNetwork, value);
        }

        [Browsable(true)]
        [Display(Name = nameof(PolicyRule1), Description = nameof(GE.ApplicationDescription), GroupName = nameof(GE.CategoryConnectApplications), ResourceType = typeof(GE), Order = 1)]
        [Editor(typeof(ObservableApplicationCustomPropertyEditor), typeof(PropertyEditor))]
        public CbusObservableApplication PolicyRule1 => this.policyRule1Helper?.Value;

        /// <summary>
        /// Applies the same rule as the constructor subscription: 255 for application 1 forces 255
        /// for application 2.
        /// </summary>
        private void SetUnusedForApplication2(int value)
        {
            if (value == 255)
            {
                this.PolicyRule2.SelectedApplicationAddress = 255;
            }
        }

        [Browsable(true)]
        [Display(Name = nameof(PolicyRule2), Description = nameof(GE.ApplicationDescription), GroupName = nameof(GE.CategoryConnectApplications), ResourceType = typeof(GE), Order = 1)]
        [Editor(typeof(ObservableApplicationCustomPropertyEditor), typeof(PropertyEditor))]
        public CbusObservableApplication PolicyRule2 => this.policyRule2Helper?.Value;

        [Browsable(true)]
        [Display(ShortName = nameof(SendtoAdjacentnetwork), Description = nameof(SendtoAdjacentnetwork), GroupName = nameof(GE.CategoryConnectMessageDestinations), ResourceType = typeof(GE), Order = 2)]
        public bool SendtoAdjacentnetwork
        {
            get => this.sendtoAdjacentnetwork;

            // The flag is true when the new value is true or a remote network other than 255 is
            // chosen. It is written before the field, so it reads the other destination's current
            // value. Example: false while SendtootherRemotenetwork is 255 gives false.
            set
            {
                if (value == true)
                {
                    this.RemoteOrAdjacentNetworkSelected = true;
                }
                else if (this.SendtootherRemotenetwork != 255)
                {
                    this.RemoteOrAdjacentNetworkSelected = true;
                }
                else
                {
                    this.RemoteOrAdjacentNetworkSelected = false;
                }

                this.SetPropertyIfChanged(ref this.sendtoAdjacentnetwork, value);
            }
        }

        [Browsable(true)]
        [Display(Name = nameof(SendtootherRemotenetwork), Description = nameof(SendtootherRemotenetwork), GroupName = nameof(GE.CategoryConnectMessageDestinations), ResourceType = typeof(GE), Order = 2)]
        [Editor(typeof(CustomCheckBoxComboBoxEditor), typeof(PropertyEditor))]
        public int SendtootherRemotenetwork
        {
            get => this.sendtootherRemotenetwork;

            // Mirrors the adjacent setter: a value of 5 sets the flag true, while 255 leaves it
            // true only if SendtoAdjacentnetwork is already true.
            set
            {
                if (value != 255)
                {
                    this.RemoteOrAdjacentNetworkSelected = true;
                }
                else if (this.SendtoAdjacentnetwork)
                {
                    this.RemoteOrAdjacentNetworkSelected = true;
                }
                else
                {
                    this.RemoteOrAdjacentNetworkSelected = false;
                }
                this.SetPropertyIfChanged(ref this.sendtootherRemotenetwork, value);
            }
        }

        [Browsable(true)]
        [Display(ShortName = nameof(IsBurdenEnabled), Description = nameof(GE.IsBurdenEnabledDescription), GroupName = nameof(GE.CategoryGlobal), ResourceType = typeof(GE), Order = 2)]
        public bool IsBurdenEnabled
        {
            get => this.isburdenenabled;
            set => this.SetPropertyIfChanged(ref this.isburdenenabled, value);
        }

        [Browsable(true)]
        [Display(ShortName = nameof(IsClockGenerationEnabled), Description = nameof(GE.IsClockGenerationEnabledDescription), GroupName = nameof(GE.CategoryGlobal), ResourceType = typeof(GE), Order = 1)]
        public bool IsClockGenerationEnabled
        {
            get => this.isclockgenerationeneabled;
            set => this.SetPropertyIfChanged(ref this.isclockgenerationeneabled, value);
        }

        /// <summary>
        /// Loads this device's keys after the base class has loaded its own. Application,
        /// BridgeAddress, BridgeCount and ClockGenActive leave their values untouched when the key
        /// is absent. The three boolean flags fall to false instead.
        /// </summary>
        public override void InitialiseFromAttributes(
            IDictionary<AttribueDetail, IDictionary<string, string>> attributes,
            IDictionary<string, string> ppattributes,
            IDictionary<string, string> customattributes,
            IDictionary<int, IDictionary<string, string>> daliattributes,
            bool isInitializing = true,
            bool isCancel = false)
        {
            // Drops any 255 placeholder in remotenetworks before loading starts.
            if (remotenetworks.ContainsKey(255))
                remotenetworks.Remove(255);

            base.InitialiseFromAttributes(attributes, ppattributes, customattributes, daliattributes, isInitializing, isCancel);

            // These flags take the passed values for the duration of the load. The finally block
            // resets both to false whatever was passed, even when a step throws.
            this.IsInitialising = isInitializing;
            this.IsCancel = isCancel;

            try
            {
                if (ppattributes != null)
                {
                    if (ppattributes.ContainsKey("Application"))
                    {
                        // The Application value holds the two policy rule addresses separated by
                        // spaces.
                        this.InitializeApplications(ppattributes["Application"]);
                    }

                    if (ppattributes.ContainsKey("BridgeAddress"))
                    {
                        // Splits on single spaces and removes the 0xff tokens; the last token that
                        // remains becomes the remote network. Example: "0x01 0x05 0xff" leaves
                        // 0x01 and 0x05, so 0x05 is used. The 0xff value is used instead when
                        // remotenetworks holds a 255 entry or no token remains.
                        var bridgeAddresses = ppattributes["BridgeAddress"].Split(" ", StringSplitOptions.None).Where(x => x != "0xff").ToArray();
                        if (remotenetworks.ContainsKey(255))
                        {
                            this.SendtootherRemotenetwork = DataHelper.ConvertToInteger("0xff", 16);
                        }
                        else if (bridgeAddresses.Length >= 1)
                        {
                            this.SendtootherRemotenetwork = DataHelper.ConvertToInteger(bridgeAddresses[bridgeAddresses.Length - 1], 16);
                        }
                        else
                        {
                            this.SendtootherRemotenetwork = DataHelper.ConvertToInteger("0xff", 16);
                        }
                    }

                    if (ppattributes.ContainsKey("BridgeCount"))
                    {
                        // Converted with base 16, then stored back as uppercase hex without a
                        // prefix, so a count of 10 is kept as "A".
                        this.bridgeCount = DataHelper.ConvertToInteger(ppattributes["BridgeCount"], 16).ToString("X");
                    }

                    // The Burden key sets both the editable flag and the status flag; a missing
                    // key makes both false.
                    this.IsBurdenEnabled = ppattributes.ContainsKey("Burden") && PPValue.ConvertPPValueToBool(ppattributes["Burden"]);
                    ((ClockGeneratorAndBurdenDeviceStatus)this.DeviceStatus).IsBurdenActive = ppattributes.ContainsKey("Burden") && PPValue.ConvertPPValueToBool(ppattributes["Burden"]);
                    // The clock active status changes only when the key exists, and is shown as
                    // the localised yes or no text.
                    if (ppattributes.ContainsKey("ClockGenActive"))
                    {
                        ((ClockGeneratorAndBurdenDeviceStatus)this.DeviceStatus).IsClockActive = PPValue.ConvertPPValueToBool(ppattributes["ClockGenActive"]) ? GE.ValueYes : GE.ValueNo;
                    }

                    this.IsClockGenerationEnabled = ppattributes.ContainsKey("ClockGenEnable") && PPValue.ConvertPPValueToBool(ppattributes["ClockGenEnable"]);
                    // Assigned after SendtootherRemotenetwork, so its setter computes
                    // RemoteOrAdjacentNetworkSelected against the remote value just loaded.
                    this.SendtoAdjacentnetwork = ppattributes.ContainsKey("ApplicationConnectEnabled") && PPValue.ConvertPPValueToBool(ppattributes["ApplicationConnectEnabled"]);

                    // Builds the helper that feeds ConnectApplicationlEnable from
                    // RemoteOrAdjacentNetworkSelected again.
                    this.ConnectApplicationlEnableHelper = this.WhenAnyValue(x => x.RemoteOrAdjacentNetworkSelected)
                    .Select(x => x)
                    .ToProperty(this, nameof(this.ConnectApplicationlEnable));
                }
            }
            finally
            {
                this.IsInitialising = false;
                this.IsCancel = false;
            }
        }

        /// <summary>
        /// Connection, and any name that is a substring of the CategoryConnectApplications text,
        /// opens expanded. Global, Unit Identification and Status start collapsed, and every other
        /// category opens expanded.
        /// </summary>
        public override bool GetIsExpandedDefaultForCategory(string categoryname)
        {
            if (categoryname == GE.CategoryConnection || GE.CategoryConnectApplications.Contains(categoryname))
                return true;
            else if (categoryname == GE.CategoryGlobal || categoryname == GE.CategoryUnitIdentification || categoryname == GE.CategoryStatus)
                return false;
            return true;
        }

        public override IEnumerable<object> GetStandardValuesForProperty(string propertyname)
        {
            // Refreshes the network found for this address, if there is one, before answering.
            var network = networkService.LookupNetwork(this.NetworkAddress);
            network?.Refresh();

            // Only the remote network property rebuilds the list from remotenetworks, including
            // any 255 placeholder; other properties get the last list built, which starts empty.
            if (propertyname == nameof(this.SendtootherRemotenetwork))
            {
                remotenetworklist = GetRemoteNetworkCollection(remotenetworks);
            }

            return remotenetworklist;
        }

        #region Device to configuration

        /// <summary>
        /// Writes this device's keys over whatever the base class produced, creating attributes and
        /// ppattributes if the base left them null.
        /// </summary>
        public override void SerialiseAllAttributes(
                    out IDictionary<AttribueDetail, IDictionary<string, string>> attributes,
                    out IDictionary<string, string> ppattributes,
                    out IDictionary<string, string> customattributes,
                    out IDictionary<int, IDictionary<string, string>> daliattributes)
        {
            base.SerialiseAllAttributes(out attributes, out ppattributes, out customattributes, out daliattributes);

            if (attributes == null) attributes = new Dictionary<AttribueDetail, IDictionary<string, string>>();
            if (ppattributes == null) ppattributes = new Dictionary<string, string>();

            ppattributes["ApplicationConnectEnabled"] = PPValue.ConvertToPPValue(SendtoAdjacentnetwork);

            // GetRemoteNetworkPath returns the path for the chosen remote network and writes the
            // bridge count into the field through its out argument, so BridgeCount must be written
            // after this line.
            ppattributes["BridgeAddress"] = networkService.GetRemoteNetworkPath(NetworkAddress, SendtootherRemotenetwork, out this.bridgeCount);
            ppattributes["BridgeCount"] = this.bridgeCount;

            ppattributes["ClockGenEnable"] = PPValue.ConvertToPPValue(IsClockGenerationEnabled);
            ppattributes["Burden"] = PPValue.ConvertToPPValue(IsBurdenEnabled);

            // Two application addresses joined by one space, the same layout
            // InitializeApplications reads.
            ppattributes["Application"] = this.SerializeApplicationValues();
        }

        #endregion Device to configuration

        #region property value and visibility

        /// <summary>
        /// Burden and clock generation stay editable in every case; other properties follow the
        /// base class.
        /// </summary>
        public override bool GetPropertyReadOnly(string propertyname)
        {
            switch (propertyname)
            {
                case nameof(IsBurdenEnabled):
                case nameof(IsClockGenerationEnabled):
                    return false;

                default: return base.GetPropertyReadOnly(propertyname);
            }
        }

        /// <summary>
        /// Besides answering, this call edits remotenetworks. With remote networks available it
        /// removes the 255 entry and returns true. Without them it adds 255 with the none-available
        /// text and returns false, so the next list built shows that entry.
        /// </summary>
        public override bool GetPropertyEnabled(string propertyname)
        {
            if (propertyname == nameof(this.SendtootherRemotenetwork))
            {
                if (blnremotenetwork)

                {
                    if (remotenetworks.ContainsKey(255))
                        remotenetworks.Remove(255);
                    return true;
                }
                else
                {
                    if (!remotenetworks.ContainsKey(255))
                        remotenetworks.Add(255, GE.Noneavailable);
                    return false;
                }
            }

            else if (propertyname == nameof(this.PolicyRule2))
            {
                // Rule 2 is disabled while rule 1 is 255; otherwise both rules follow
                // ConnectApplicationlEnable.
                if (this.PolicyRule1?.SelectedApplicationAddress == 255)
                {
                    return false;
                }

                return this.ConnectApplicationlEnable;
            }
            else if (propertyname == nameof(this.PolicyRule1))
            {
                return this.ConnectApplicationlEnable;
            }
            else
            {
                return base.GetPropertyEnabled(propertyname);
            }
        }

        #endregion property value and visibility

        /// <summary>
        /// This device takes no supported application names from the target; the returned list is
        /// empty.
        /// </summary>
        protected override IList<string> GetSupportedApplicationNameFromTarget()
        {
            return new List<string>() { };
        }

        /// <summary>
        /// Needs at least two space-separated tokens; with fewer, indexing into the list throws.
        /// Rule 2 is set to 255 first, then rule 1, whose 255 handler may reset rule 2. Rule 2 gets
        /// its loaded value last so nothing overwrites it.
        /// </summary>
        protected void InitializeApplications(string values)
        {
            var supportedApplicationAddress = values.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToList();
            this.PolicyRule2.SelectedApplicationAddress = 255;
            this.PolicyRule1.SelectedApplicationAddress = DataHelper.ConvertToInteger(supportedApplicationAddress[0], 16);
            this.PolicyRule2.SelectedApplicationAddress = DataHelper.ConvertToInteger(supportedApplicationAddress[1], 16);
        }

        /// <summary>
        /// Reads both rules directly, so both must be non-null when saving.
        /// </summary>
        protected string SerializeApplicationValues()
        {
            var application1 = DataHelper.ConvertToHexaDecimal(this.PolicyRule1.SelectedApplicationAddress);
            var application2 = DataHelper.ConvertToHexaDecimal(this.PolicyRule2.SelectedApplicationAddress);

            return application1 + " " + application2;
        }

        /// <summary>
        /// Maps each application to a selection pair, with its address as the value and its name as
        /// the display text.
        /// </summary>
        private ObservableCollection<KeyValueSelectionPair> GetApplicationCollection(ObservableCollection<Application> application)
        {
            var lstApplications = new ObservableCollection<KeyValueSelectionPair>();
            foreach (var item in application)
            {
                lstApplications.Add(new KeyValueSelectionPair() { SelectedValue = item.Address, DisplayValue = item.Name });
            }

            return lstApplications;
        }

        /// <summary>
        /// Maps each dictionary entry to a pair, with the network number as the value and its name
        /// as the display text, in the dictionary's enumeration order.
        /// </summary>
        private ObservableCollection<KeyValueSelectionPair> GetRemoteNetworkCollection(Dictionary<int, string> remotenetworklist)
        {
            var lstApplications = new ObservableCollection<KeyValueSelectionPair>();
            foreach (var item in remotenetworklist)
            {
                lstApplications.Add(new KeyValueSelectionPair() { SelectedValue = item.Key, DisplayValue = item.Value });
            }

            return lstApplications;
        }

        /// <summary>
        /// Names the properties tied to the given one. The two policy rules are tied to each other,
        /// and the adjacent network flag is tied to both rules because it changes their enabled
        /// state.
        /// </summary>
        protected override string[] GetConnectedPropertiesNameList(string propertyName)
        {
            switch (propertyName)
            {
                case nameof(PolicyRule1): return new[] { nameof(PolicyRule2) };
                case nameof(PolicyRule2): return new[] { nameof(PolicyRule1) };
                case nameof(SendtoAdjacentnetwork): return new[] { nameof(PolicyRule1), nameof(PolicyRule2) };
                default: return base.GetConnectedPropertiesNameList(propertyName);
            }
        }
    }
}
