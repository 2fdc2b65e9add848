/*
 * Builds the rows of a DALI device tree. A device with several channels becomes a parent row that
 * has one child row per channel. A device with one channel becomes a single row, and the device's
 * own name, description, unit type and Oid are kept in ParentInfo. Each constructor gets the
 * scheduler service from Splat's locator, fills the bindable properties and ends with
 * InitBaseStates. InitBaseStates sets the default UI flags and watches each child's IsChecked so
 * that ChildrenCheckedCount stays current. Channel rows copy the sixteen DALI group flags from
 * their channel summary and keep following later changes to them through the dispatcher scheduler.
 */
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;
using IxneNor.CBus.Services;
using Splat;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;

namespace IxneNor.CBus.Commission.ViewModels {
    /// <summary>
    /// One row of the grid, which is either a parent device row or a channel row. Which constructor
    /// built it is recorded in DeviceType, and that value never changes afterwards.
    /// </summary>
    public class DaliDeviceRowModel : ValidatableViewModel, ICheckableItemModel {
        private string name;
        private int networkaddress;
        private int deviceaddress;
        /// <summary>
        /// This is null on parent device rows, which have no short address of their own; on channel
        /// rows it is copied from the channel summary.
        /// </summary>
        private int? shortaddress;
        private int? deviceindex;
        private int? channelindex;
        private int linenumber;
        private int? objectid;
        private string oid;
        private string unittype;
        private string description;
        private bool daligroup1;
        private bool daligroup2;
        private bool daligroup3;
        private bool daligroup4;
        private bool daligroup5;
        private bool daligroup6;
        private bool daligroup7;
        private bool daligroup8;
        private bool daligroup9;
        private bool daligroup10;
        private bool daligroup11;
        private bool daligroup12;
        private bool daligroup13;
        private bool daligroup14;
        private bool daligroup15;
        private bool daligroup16;
        /// <summary>
        /// Holds "Reconciled", "Partial" or an empty string, as set by InitExistsOnNetwork or
        /// InitGroups.
        /// </summary>
        private string existsonnetwork;
        private string existsinproject;
        private bool isexpanded;
        private bool ischeckable;
        private bool isloading;
        private bool hasgroups;
        private IObservableCollection<DaliDeviceRowModel> children;
        private bool ischecked;
        private readonly DaliProjectDeviceType deviceType;
        private readonly DaliProjectParentInfo parentInfo;
        private readonly ISchedulerService schedulerService;
        private string application = "";
        private string cbusgroup = "";
        private bool deviceused = false;
        /// <summary>
        /// Always equals the number of rows in Children whose IsChecked is true;
        /// OnCheckedChildrenChanged keeps it that way.
        /// </summary>
        private int childrenchecked = 0;

        public int? ObjectId {
            get => objectid;
            set => this.RaiseAndSetIfChanged(ref objectid, value);
        }

        public string Oid {
            get => oid;
            set => this.RaiseAndSetIfChanged(ref oid, value);
        }

        public string Name {
            get => name;
            set => this.RaiseAndSetIfChanged(ref name, value);
        }

        public int NetworkAddress {
            get => networkaddress;
            set => this.RaiseAndSetIfChanged(ref networkaddress, value);
        }

        public int DeviceAddress {
            get => deviceaddress;
            set => this.RaiseAndSetIfChanged(ref deviceaddress, value);
        }

        public int LineNumber {
            get => linenumber;
            set => this.RaiseAndSetIfChanged(ref linenumber, value);
        }

        public int? ShortAddress {
            get => shortaddress;
            set => this.RaiseAndSetIfChanged(ref shortaddress, value);
        }

        /// <summary>
        /// A short address of -1 shows the localized "unassigned" text, null gives null, and any
        /// other value gives its digits, so 12 gives "12".
        /// </summary>
        public string DisplayShortAddress {
            get {
                if (ShortAddress == -1) {
                    return Networks.DaliDeviceWorkspace_Unassigned;
                }
                return ShortAddress?.ToString();
            }
        }

        public int? DeviceIndex {
            get => deviceindex;
            set => this.RaiseAndSetIfChanged(ref deviceindex, value);
        }

        public int? ChannelIndex {
            get => channelindex;
            set => this.RaiseAndSetIfChanged(ref channelindex, value);
        }

        public string UnitType {
            get => unittype;
            set => this.RaiseAndSetIfChanged(ref unittype, value);
        }

        public string Description {
            get => description;
            set => this.RaiseAndSetIfChanged(ref description, value);
        }

        public string ExistsOnNetwork {
            get => existsonnetwork;
            set => this.RaiseAndSetIfChanged(ref existsonnetwork, value);
        }

        public string ExistsInProject {
            get => existsinproject;
            set => this.RaiseAndSetIfChanged(ref existsinproject, value);
        }

        public bool DeviceUsed {
            get => deviceused;
            set => this.RaiseAndSetIfChanged(ref deviceused, value);
        }

        public string Application {
            get => application;
            set => this.RaiseAndSetIfChanged(ref application, value);
        }

        public string CBusGroup {
            get => cbusgroup;
            set => this.RaiseAndSetIfChanged(ref cbusgroup, value);
        }

        public bool HasGroups {
            get => hasgroups;
            set => this.RaiseAndSetIfChanged(ref hasgroups, value);
        }

        /// <summary>
        /// The sixteen DaliGroupN flags are copied from the channel summary and then kept in step
        /// with it; on parent device rows they stay false.
        /// </summary>
        public bool DaliGroup1 {
            get => daligroup1;
            set => this.RaiseAndSetIfChanged(ref daligroup1, value);
        }

        public bool DaliGroup2 {
            get => daligroup2;
            set => this.RaiseAndSetIfChanged(ref daligroup2, value);
        }

        public bool DaliGroup3 {
            get => daligroup3;
            set => this.RaiseAndSetIfChanged(ref daligroup3, value);
        }

        public bool DaliGroup4 {
            get => daligroup4;
            set => this.RaiseAndSetIfChanged(ref daligroup4, value);
        }

        public bool DaliGroup5 {
            get => daligroup5;
            set => this.RaiseAndSetIfChanged(ref daligroup5, value);
        }

        public bool DaliGroup6 {
            get => daligroup6;
            set => this.RaiseAndSetIfChanged(ref daligroup6, value);
        }

        public bool DaliGroup7 {
            get => daligroup7;
            set => this.RaiseAndSetIfChanged(ref daligroup7, value);
        }

        public bool DaliGroup8 {
            get => daligroup8;
            set => this.RaiseAndSetIfChanged(ref daligroup8, value);
        }

        public bool DaliGroup9 {
            get => daligroup9;
            set => this.RaiseAndSetIfChanged(ref daligroup9, value);
        }

        public bool DaliGroup10 {
            get => daligroup10;
            set => this.RaiseAndSetIfChanged(ref daligroup10, value);
        }

        public bool DaliGroup11 {
            get => daligroup11;
            set => this.RaiseAndSetIfChanged(ref daligroup11, value);
        }

        public bool DaliGroup12 {
            get => daligroup12;
            set => this.RaiseAndSetIfChanged(ref daligroup12, value);
        }

        public bool DaliGroup13 {
            get => daligroup13;
            set => this.RaiseAndSetIfChanged(ref daligroup13, value);
        }

        public bool DaliGroup14 {
            get => daligroup14;
            set => this.RaiseAndSetIfChanged(ref daligroup14, value);
        }

        public bool DaliGroup15 {
            get => daligroup15;
            set => this.RaiseAndSetIfChanged(ref daligroup15, value);
        }

        public bool DaliGroup16 {
            get => daligroup16;
            set => this.RaiseAndSetIfChanged(ref daligroup16, value);
        }

        /// <summary>
        /// This is always false here; a derived row type may override it.
        /// </summary>
        public virtual bool IsEditable => false;

        public bool IsExpanded {
            get => isexpanded;
            set => this.RaiseAndSetIfChanged(ref isexpanded, value);
        }

        public bool IsLoading {
            get => isloading;
            set => this.RaiseAndSetIfChanged(ref isloading, value);
        }

        public bool IsChecked {
            get => ischecked;
            set => this.RaiseAndSetIfChanged(ref ischecked, value);
        }

        /// <summary>
        /// This is fixed by the constructor: MultiDevice for parent rows and the parameterless
        /// constructor, MultiChannel for child channel rows, and SingleChannel for single-channel
        /// rows.
        /// </summary>
        public DaliProjectDeviceType DeviceType => deviceType;

        /// <summary>
        /// Set for a row that stands for a hardware unit rather than a DALI device; such rows are
        /// left out of the line's device counts.
        /// </summary>
        public bool IsHardware { get; set; }


        /// <summary>
        /// Only the single-channel constructor sets this; it is null on every other row.
        /// </summary>
        public DaliProjectParentInfo ParentInfo => parentInfo;

        public int ChildrenCheckedCount {
            get => childrenchecked;
            set => this.RaiseAndSetIfChanged(ref childrenchecked, value);
        }

        public bool IsCheckable {
            get => ischeckable;
            set => this.RaiseAndSetIfChanged(ref ischeckable, value);
        }

        public IObservableCollection<DaliDeviceRowModel> Children {
            get => children;
            set => this.RaiseAndSetIfChanged(ref children, value);
        }

        /// <summary>
        /// Builds an empty parent row with no children and no device data, so only the base UI
        /// flags are set.
        /// </summary>
        public DaliDeviceRowModel() {
            schedulerService = Locator.Current.GetService<ISchedulerService>();
            deviceType = DaliProjectDeviceType.MultiDevice;
            InitBaseStates();
        }

        /// <summary>
        /// Builds a parent row for a device with several channels. It throws when the device has
        /// exactly one channel, while zero channels are accepted and simply give no children. Short
        /// address, channel index and object id are left null because they belong to the channels.
        /// </summary>
        public DaliDeviceRowModel(DaliDeviceSummary deviceSummary, int networkAddress, int deviceAddress, int lineNumber) {
            schedulerService = Locator.Current.GetService<ISchedulerService>();
            if (deviceSummary.Channels.Count == 1) {
                throw new InvalidOperationException("invalid constructor for single channel device");
            }
            deviceType = DaliProjectDeviceType.MultiDevice;
            NetworkAddress = networkAddress;
            DeviceAddress = deviceAddress;
            LineNumber = lineNumber;
            ShortAddress = null;
            ChannelIndex = null;
            DeviceIndex = deviceSummary.DeviceIndex;
            Name = deviceSummary.Name;
            Description = deviceSummary.Description;
            UnitType = deviceSummary.UnitType;
            ObjectId = null;
            HasGroups = false;
            Oid = deviceSummary.Oid;
            // The parent takes a combined reconciled status summed up from all its channels,
            // rather than one channel's own flag.
            InitExistsOnNetwork(deviceSummary);

            // Channel numbers start at 1 and follow the order of Channels, so three channels get
            // ChannelIndex 1, 2 and 3.
            var channelNumber = 1;
            var channelRows = new ObservableCollectionExtended<DaliDeviceRowModel>();
            foreach (var channel in deviceSummary.Channels) {
                channelRows.Add(new DaliDeviceRowModel(channel, networkAddress, deviceAddress, lineNumber, deviceSummary.DeviceIndex, channelNumber));
                channelNumber++;
            }
            // The channel rows are passed in here so that the checked-count tracking covers them
            // from the start.
            InitBaseStates(channelRows);
        }

        /// <summary>
        /// Builds a child row for one channel of a multi-channel device. The device index and the
        /// 1-based channel number come from the parent constructor. ExistsOnNetwork is set inside
        /// InitGroups from the channel's Reconciled flag.
        /// </summary>
        public DaliDeviceRowModel(DaliDeviceChannelSummary channelSummary, int networkAddress, int deviceaddress, int linenumber, int deviceindex, int channelindex) {
            schedulerService = Locator.Current.GetService<ISchedulerService>();
            NetworkAddress = networkAddress;
            DeviceAddress = deviceaddress;
            LineNumber = linenumber;
            ShortAddress = channelSummary.ShortAddress;
            DeviceIndex = deviceindex;
            ChannelIndex = channelindex;
            Name = channelSummary.Name;
            Description = channelSummary.Description;
            UnitType = channelSummary.UnitTypes;
            ObjectId = channelSummary.DaliOid;
            Oid = channelSummary.Oid;
            deviceType = DaliProjectDeviceType.MultiChannel;
            // The mapped application and group addresses are stored as their ToString text.
            Application = channelSummary.MappedApplicationAddress.ToString();
            CBusGroup = channelSummary.MappedGroupAddress.ToString();
            DeviceUsed = channelSummary.DeviceUsed;
            InitGroups(channelSummary);
            InitBaseStates();
        }

        /// <summary>
        /// Builds the only row for a device that has exactly one channel, and throws for any other
        /// count. The channel supplies the row's data and ChannelIndex is fixed at 1, while the
        /// device's own details go into ParentInfo.
        /// </summary>
        public DaliDeviceRowModel(DaliDeviceSummary deviceSummary, DaliDeviceChannelSummary channelSummary, int networkAddress, int deviceaddress, int linenumber) {
            schedulerService = Locator.Current.GetService<ISchedulerService>();
            if (deviceSummary.Channels.Count != 1) {
                throw new InvalidOperationException("invalid constructor for multi-channel device");
            }
            DeviceIndex = deviceSummary.DeviceIndex;
            parentInfo = new DaliProjectParentInfo(deviceSummary.Name, deviceSummary.Description, deviceSummary.UnitType, deviceSummary.Oid);
            NetworkAddress = networkAddress;
            DeviceAddress = deviceaddress;
            LineNumber = linenumber;
            ShortAddress = channelSummary.ShortAddress;
            ChannelIndex = 1;
            Name = channelSummary.Name;
            Description = channelSummary.Description;
            UnitType = channelSummary.UnitTypes;
            ObjectId = channelSummary.DaliOid;
            Oid = channelSummary.Oid;
            Application = channelSummary.MappedApplicationAddress.ToString();
            CBusGroup = channelSummary.MappedGroupAddress.ToString();
            DeviceUsed = channelSummary.DeviceUsed;
            deviceType = DaliProjectDeviceType.SingleChannel;
            InitGroups(channelSummary);
            InitBaseStates();
        }

        /// <summary>
        /// Every constructor calls this last. It clears the checked and loading flags, makes the
        /// row checkable and expanded, and installs the children collection. Calling it again would
        /// replace Children with a new collection.
        /// </summary>
        internal void InitBaseStates(ObservableCollectionExtended<DaliDeviceRowModel> initChildren = null) {
            IsChecked = false;
            IsCheckable = true;
            IsExpanded = true;
            IsLoading = false;
            var items = initChildren ?? new ObservableCollectionExtended<DaliDeviceRowModel>();
            Children = items;
            // The collection is typed as ObservableCollection so that DynamicData's change-set
            // extension for that type is the one used.
            ObservableCollection<DaliDeviceRowModel> source = items;
            // MergeMany subscribes to each child as it is added and drops it when it is removed.
            // WhenAnyValue also emits the current value on subscribe, so adding a child triggers a
            // recount as well.
            source.ToObservableChangeSet()
                .MergeMany(row => row.WhenAnyValue(r => r.IsChecked))
                .Subscribe(_ => OnCheckedChildrenChanged());
        }

        /// <summary>
        /// Copies the channel's sixteen group flags and its reconciled status, then keeps the flags
        /// in step with later changes on the channel summary.
        /// </summary>
        internal void InitGroups(DaliDeviceChannelSummary channelSummary) {
            ExistsOnNetwork = channelSummary.Reconciled ? "Reconciled" : string.Empty;
            // This writes the field directly, so no change notification is raised for HasGroups.
            hasgroups = true;
            DaliGroup1 = channelSummary.DaliGroup1;
            DaliGroup2 = channelSummary.DaliGroup2;
            DaliGroup3 = channelSummary.DaliGroup3;
            DaliGroup4 = channelSummary.DaliGroup4;
            DaliGroup5 = channelSummary.DaliGroup5;
            DaliGroup6 = channelSummary.DaliGroup6;
            DaliGroup7 = channelSummary.DaliGroup7;
            DaliGroup8 = channelSummary.DaliGroup8;
            DaliGroup9 = channelSummary.DaliGroup9;
            DaliGroup10 = channelSummary.DaliGroup10;
            DaliGroup11 = channelSummary.DaliGroup11;
            DaliGroup12 = channelSummary.DaliGroup12;
            DaliGroup13 = channelSummary.DaliGroup13;
            DaliGroup14 = channelSummary.DaliGroup14;
            DaliGroup15 = channelSummary.DaliGroup15;
            DaliGroup16 = channelSummary.DaliGroup16;

            // These subscriptions deliver updates on the dispatcher scheduler from ISchedulerService.
            var scheduler = schedulerService.Dispatcher;
            // WhenAnyValue emits the current value first, so each flag is assigned once more on
            // the dispatcher after the direct copy above.
            channelSummary.WhenAnyValue(x => x.DaliGroup1).ObserveOn(scheduler).Subscribe(v => DaliGroup1 = v);
            channelSummary.WhenAnyValue(x => x.DaliGroup2).ObserveOn(scheduler).Subscribe(v => DaliGroup2 = v);
            channelSummary.WhenAnyValue(x => x.DaliGroup3).ObserveOn(scheduler).Subscribe(v => DaliGroup3 = v);
            channelSummary.WhenAnyValue(x => x.DaliGroup4).ObserveOn(scheduler).Subscribe(v => DaliGroup4 = v);
            channelSummary.WhenAnyValue(x => x.DaliGroup5).ObserveOn(scheduler).Subscribe(v => DaliGroup5 = v);
            channelSummary.WhenAnyValue(x => x.DaliGroup6).ObserveOn(scheduler).Subscribe(v => DaliGroup6 = v);
            channelSummary.WhenAnyValue(x => x.DaliGroup7).ObserveOn(scheduler).Subscribe(v => DaliGroup7 = v);
            channelSummary.WhenAnyValue(x => x.DaliGroup8).ObserveOn(scheduler).Subscribe(v => DaliGroup8 = v);
            channelSummary.WhenAnyValue(x => x.DaliGroup9).ObserveOn(scheduler).Subscribe(v => DaliGroup9 = v);
            channelSummary.WhenAnyValue(x => x.DaliGroup10).ObserveOn(scheduler).Subscribe(v => DaliGroup10 = v);
            channelSummary.WhenAnyValue(x => x.DaliGroup11).ObserveOn(scheduler).Subscribe(v => DaliGroup11 = v);
            channelSummary.WhenAnyValue(x => x.DaliGroup12).ObserveOn(scheduler).Subscribe(v => DaliGroup12 = v);
            channelSummary.WhenAnyValue(x => x.DaliGroup13).ObserveOn(scheduler).Subscribe(v => DaliGroup13 = v);
            channelSummary.WhenAnyValue(x => x.DaliGroup14).ObserveOn(scheduler).Subscribe(v => DaliGroup14 = v);
            channelSummary.WhenAnyValue(x => x.DaliGroup15).ObserveOn(scheduler).Subscribe(v => DaliGroup15 = v);
            channelSummary.WhenAnyValue(x => x.DaliGroup16).ObserveOn(scheduler).Subscribe(v => DaliGroup16 = v);
        }

        /// <summary>
        /// Sums up the channels' Reconciled flags for a parent row. With three channels, three
        /// reconciled gives "Reconciled", two gives "Partial" and none gives an empty string; a
        /// device with no channels also gives an empty string.
        /// </summary>
        internal void InitExistsOnNetwork(DaliDeviceSummary deviceSummary) {
            var channelCount = deviceSummary.Channels.Count;
            if (channelCount == 0) {
                ExistsOnNetwork = string.Empty;
                return;
            }

            var reconciledCount = deviceSummary.Channels.Count(x => x.Reconciled);
            if (reconciledCount == channelCount) {
                ExistsOnNetwork = "Reconciled";
            }
            else if (reconciledCount > 0) {
                ExistsOnNetwork = "Partial";
            }
            else {
                ExistsOnNetwork = "";
            }
        }

        /// <summary>
        /// Recounts all children rather than tracking differences, so four children with two
        /// checked give 2 whatever change caused the call.
        /// </summary>
        private void OnCheckedChildrenChanged() {
            ChildrenCheckedCount = Children.Count(x => x.IsChecked);
        }
    }
}
