/*
 * Presents the devices and channels of one error-reporting application on one network as a
 * sortable, checkable list of rows, and tracks the live error state of each row. Rows live in a
 * cache keyed by device and channel ID. While the view is active, that cache is rebuilt from the
 * network service's device tree whenever channels change, and it is sorted and bound into the
 * collection the view shows. Incoming application log entries that parse as error reports set or
 * clear the error on the matching row. Commands add one device channel through an inline new row,
 * add a run of channels to a new or existing device, delete checked channels, and reload the
 * application's devices, while a group of add-multiple properties is recomputed from the device at
 * the chosen start address and gates the add-multiple command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DynamicData;
using DynamicData.Binding;
using System.Collections.ObjectModel;
using ActiproSoftware.Windows.Extensions;
using IxneNor.CBus.Services;
using IxneNor.CBus.Language;
using IxneNor.CBus.Commission.Classes;
using IxneNor.CBus.PropertyEditor.Model;
using ReactiveUI;
using IxneNor.CBus.Core;
using IxneNor.CBus.Models;
using Splat;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using System.Reactive.Concurrency;

namespace IxneNor.CBus.Commission.ViewModels
{
    public class ErrorReportingApplicationViewModel : BaseViewModel
    {
        /// <summary>
        /// Upper limit on the channel count proposed when the add-multiple form resets; fewer are
        /// proposed when fewer channel addresses are free.
        /// </summary>
        private const int DefaultMultipleCount = 20; 

        /// <summary>
        /// First device address offered in the add-multiple address list.
        /// </summary>
        private const int DefaultMultipleStartAddress = 0;

        private readonly ISchedulerService schedulerservice;

        private readonly INetworkService networkservice;

        private readonly IProjectService projectservice;

        private readonly IDialogService dialogservice;

        /// <summary>
        /// Together with applicationaddress, this selects which network and application are watched
        /// and which log entries are accepted.
        /// </summary>
        protected readonly int networkaddress;

        protected readonly int applicationaddress;

        /// <summary>
        /// Holds the subscriptions made in the constructor and is released in Dispose;
        /// subscriptions tied to the view go into the view's own disposable instead.
        /// </summary>
        private readonly CompositeDisposable disposables = new CompositeDisposable();

        private bool disposed;

        /// <summary>
        /// Last value of EnterDeviceChannelAddMode.CanExecute, kept so the save command can read it
        /// without subscribing.
        /// </summary>
        private bool canenterdevicechanneladdmode;

        private bool isdevicechannelediting;

        private ObservableAsPropertyHelper<bool> iscontrolineditmodehelper;

        private ObservableAsPropertyHelper<bool> hasaddmultiplevalidationerror;

        /// <summary>
        /// Source of the displayed rows. The key (DeviceID, ChannelID) gives one row per channel of
        /// each device, so equal channel addresses under different devices stay separate, and a log
        /// entry finds its row by the same pair.
        /// </summary>
        private SourceCache<BaseDeviceChannelErrorRowModel, (int DeviceId, int ChannelID)> devicechannelerrorsourcecache = new SourceCache<BaseDeviceChannelErrorRowModel, (int DeviceId, int ChannelID)>(row => (row.DeviceID, row.ChannelID));

        private SourceList<BaseDeviceChannelErrorRowModel> devicechannelerrorsourcelist;

        /// <summary>
        /// Target of the sorted cache binding; the unsaved new row is also added here directly
        /// while in add mode.
        /// </summary>
        private ObservableCollectionExtended<BaseDeviceChannelErrorRowModel> devicechannelsobservablecollection = new ObservableCollectionExtended<BaseDeviceChannelErrorRowModel>();

        /// <summary>
        /// One combo option per device of the application, filled through
        /// ToAvailableDeviceChannelItem.
        /// </summary>
        private ObservableCollectionExtended<BaseMemberComboVM.ComboBoxOption> devicechannelsavailablecollection = new ObservableCollectionExtended<BaseMemberComboVM.ComboBoxOption>();

        private IObservableCollection<BaseDeviceChannelErrorRowModel> devicechannels;

        private IObservableCollection<BaseMemberComboVM.ComboBoxOption> availabledevicechannels;

        /// <summary>
        /// Channels of the device at the add-multiple start address, kept current by a pipeline in
        /// the constructor.
        /// </summary>
        private ReadOnlyObservableCollection<Channel> observableaddmultiplechannels;

        private ReadOnlyObservableCollection<Channel> existingchannels;

        /// <summary>
        /// Wraps the displayed rows so checked rows can be counted; that count enables the delete
        /// command.
        /// </summary>
        private CheckableItemGroup<BaseDeviceChannelErrorRowModel> checkabledevicechannels;

        /// <summary>
        /// Device categories for the type combo box; after construction the first entry is
        /// Not_Defined.
        /// </summary>
        private List<BaseEReportDeviceTypeInfo> availabledevicecategories;

        private List<EReportErrorTypeInfo> allerrortypes;

        private ObservableAsPropertyHelper<string> titlepropertyhelper;

        private ObservableAsPropertyHelper<Application> applicationpropertyhelper;

        private ObservableAsPropertyHelper<bool> isdeviceselectionenabledpropertyhelper;

        private readonly ObservableAsPropertyHelper<bool> canenableaddmultipledevicetyecomboboxpropertyhelper;

        private ObservableAsPropertyHelper<string> addmultipledevicepreviewhelper;

        private ObservableAsPropertyHelper<string> addmultiplechannelspreviewhelper;

        private int addmultipledevicetype;

        private int addmultipleerrortype;

        private bool addmultipleexistingdevicetypemismatch;

        private string addmultiplevalidationerrormessage;

        private IEnumerable<int> addmultiplechannelsstartaddresses;

        private bool addmultipledeviceexist;

        private int addmultipledevicesstartaddress;

        private int addmultiplechannelsstartaddress;

        private int addmultiplechannelsavailablecount;

        private int addmultiplechannelcount;

        private string addmultipledevicename;

        private string addmultipledevicenameprefix;

        private string addmultiplechannelnameprefix;

        /// <summary>
        /// Default device and channel names handed to each new inline row.
        /// </summary>
        protected string defaultdevicename = Networks.Group_DefaultDeviceName;

        protected string defaultchannelname = Networks.Group_DefaultChannelName;

        /// <summary>
        /// Caption and message of the delete confirmation dialog.
        /// </summary>
        protected string deletedevicechannelcaption = Networks.Confirmation_DeleteChannelCaption; 

        protected string deletedevicechannelmessage = Networks.Confirmation_DeleteChannelMessage;

        internal ObservableAsPropertyHelper<bool> isaddmultiplepopupclosedhelper;

        /// <summary>
        /// Services not passed in are resolved from Splat's Locator. Step order matters here: the
        /// sort containers must exist before the comparer stream reads SelectedItem, and
        /// RefreshAddMultipleDeviceChannelsData(null) must run before the add-multiple canExecute
        /// first reads the prefixes and count.
        /// </summary>
        public ErrorReportingApplicationViewModel(int networkaddr, int applicationaddr, INetworkService networksvc = null, IProjectService projectsvc = null, IDialogService dialogsvc = null, ISchedulerService schedulersvc = null)
        {
            networkaddress = networkaddr;
            applicationaddress = applicationaddr;
            networkservice = networksvc ?? Locator.Current.GetService<INetworkService>();
            projectservice = projectsvc ?? Locator.Current.GetService<IProjectService>();
            dialogservice = dialogsvc ?? Locator.Current.GetService<IDialogService>();
            schedulerservice = schedulersvc ?? Locator.Current.GetService<ISchedulerService>();

            // Emits the network with this address each time it is added or replaced in the
            // networks cache.
            var networkobs = networkservice.ObservableNetworksCache.WatchValue(networkaddress);

            // Switch drops the old network's application stream when a new network value arrives,
            // so the application always comes from the current network; WatchValue then picks the
            // entry at this application's address.
            var applicationobs = networkobs.Select(n =>
            {
                return n.ObservableApplicationsCache.Connect();
            }).Switch().WatchValue(applicationaddress);

            // Changes to Application are raised through the scheduler service's thread pool.
            applicationpropertyhelper = applicationobs.ToProperty(
                this,
                x => x.Application,
                false,
                schedulerservice.ThreadPool);

            // For example, an application named Lighting at address 56 gives the title "Lighting -
            // 56".
            titlepropertyhelper = applicationobs.Select(a => $"{a.Name} - {applicationaddress}").ToProperty(
                this,
                x => x.Title);

            // A Not_Defined category with an empty error list is put in front, giving the combo
            // box a "no type" choice that matches the default set below.
            AvailableDeviceCategories = DeviceErrorFactory.LoadAllDevicesSupported().Prepend(new BaseEReportDeviceTypeInfo() { DeviceType = EReportDeviceType.Not_Defined, ErrorTypeIds = new List<int>() }).ToList();

            AllErrorTypes = DeviceErrorFactory.GetAllAvailableErrors();

            // Options are built in the same order as AvailableDeviceCategories, so Not_Defined
            // comes first here too.
            AvailableComboBoxDeviceTypeOptions = AvailableDeviceCategories.Select(NewDeviceChannelErrorRowModel.PopulateDeviceTypes).ToList();

            AddMultipleErrorDeviceType = (int)EReportDeviceType.Not_Defined;

            DeviceChannels = devicechannelsobservablecollection;

            checkabledevicechannels = new CheckableItemGroup<BaseDeviceChannelErrorRowModel>(devicechannelsobservablecollection);

            AvailableDeviceChannels = devicechannelsavailablecollection;

            DeviceChannelsSortParameters = new SortParameterData<BaseDeviceChannelErrorRowModel>();

            ConfigureDeviceChannelsSortParameters();

            // Each time another sort container is selected, its comparer is pushed to the Sort
            // operator below, which re-sorts the bound rows.
            var devicechannelmodelsortcomparer = DeviceChannelsSortParameters.WhenAnyValue(x => x.SelectedItem).Select(o => o.Comparer);

            // Device change sets for the current application; Switch moves to the new
            // application's devices when the application changes.
            var devicechildrenobs = applicationobs.Select(application => application.ObservableDeviceChannelsCache.Connect()).Switch().WhereNotNull();

            // Keeps the device combo list in step with the application's devices.
            devicechildrenobs.Transform(ToAvailableDeviceChannelItem).Bind(devicechannelsavailablecollection).Subscribe().DisposeWith(disposables);

            // Cache changes are sorted and bound to the view's collection, and rows removed from
            // the cache are disposed by DisposeMany. After 0.2 seconds of quiet on the dispatcher,
            // the add-multiple data is refreshed. The change set passed on is non-null, so only
            // channel data is recomputed and the user's count and prefixes are kept.
            devicechannelerrorsourcecache.Connect().Sort(devicechannelmodelsortcomparer).Bind(devicechannelsobservablecollection).DisposeMany().Throttle(TimeSpan.FromSeconds(0.2), schedulerservice.Dispatcher).Subscribe(RefreshAddMultipleDeviceChannelsData).DisposeWith(disposables);

            // Each log key is parsed into ErrorLogData (null when it is not an error report) and
            // moved to the dispatcher. An entry is kept only when it belongs to this network and
            // application and a row exists for its device and channel.
            projectservice.ApplicationLogList.Connect().Transform(log => OnApplicationLogRecieved(log.Key), false).ObserveOn(schedulerservice.Dispatcher).Filter(log => log != null && log.ApplicationAddress == applicationaddress && log.Networkaddress == networkaddress && devicechannelerrorsourcecache.Lookup((log.DeviceID, log.ChannelID)).HasValue).Subscribe(x =>
            { 
                // Only the first change in each change set is applied; a null current item is
                // ignored.
                ErrorLogData LastErrorLog = x.FirstOrDefault().Item.Current;
                if (LastErrorLog == null)
                    return;
            devicechannelerrorsourcecache.Edit(a =>
                {
                    // The cache is checked again at edit time; if the row is no longer there,
                    // nothing changes.
                    if (!a.Lookup((LastErrorLog.DeviceID, LastErrorLog.ChannelID)).HasValue)
                        return;
                    BaseDeviceChannelErrorRowModel row = a.Lookup((LastErrorLog.DeviceID, LastErrorLog.ChannelID)).Value;
                // ERROR_REPORT stores the entry as the row's error and CLEAR removes it; any other
                // message type leaves the error as it was.
                if (LastErrorLog.MessageType == "ERROR_REPORT")
                    {
                        row.Error = LastErrorLog;
                    }
                    else if (LastErrorLog.MessageType == "CLEAR")
                {
                        row.Error = null;
                    }
                    // Re-adding the same row under its key emits an update, so the sorted view
                    // re-evaluates the row's place, for example under an error code sort.
                    a.AddOrUpdate(row, (row.DeviceID, row.ChannelID));
                });
            }).DisposeWith(disposables);

            // Emits the add-multiple start address at once and on every change.
            var addressobs = this.WhenAnyValue(x => x.AddMultipleDeviceStartAddress);

            // Range(0, 255) yields 0 to 254, so address 255, which ToAvailableDeviceChannelItem
            // labels as unassigned, is not offered.
            AddMultipleAvailableDeviceAddresses = Enumerable.Range(DefaultMultipleStartAddress, 255);

            // Each start address change recomputes whether a device exists there, its stored type
            // and the free channel addresses.
            addressobs.Subscribe(RefreshChannelsData).DisposeWith(disposables);

            // Combines the application, the start address and device changes, watches the device
            // at the start address, and switches to that device's channels. A new value from any
            // input rewires the chain to the current device.
            var multiplechanneladdressesobs = applicationobs.CombineLatest(addressobs).CombineLatest(devicechildrenobs).DistinctUntilChanged().Select(n => {
                (var application, var deviceaddress) = n.Item1;
                return application.ObservableDeviceChannelsCache.WatchValue(deviceaddress);
            }).Switch().WhereNotNull().Select(x => {
                return x.ObservableChannelsCache;
            }
            ).Switch().DistinctUntilChanged();

            // ExistingChannels exposes this same read-only collection.
            multiplechanneladdressesobs.Bind(out observableaddmultiplechannels).Subscribe().DisposeWith(disposables);
            ExistingChannels = observableaddmultiplechannels;

            // For example, prefix "Dev" and start address 4 give "Dev 4"; an empty or null prefix
            // gives just "4".
            addmultipledevicepreviewhelper = this.WhenAnyValue(
                                                x => x.AddMultipleDeviceNamePrefix,
                                                x => x.AddMultipleDeviceStartAddress,
                                                (string namePrefix, int startAddress) => (namePrefix, startAddress))
                                                .Select(o => string.IsNullOrEmpty(o.namePrefix) ? $"{o.startAddress}" : $"{o.namePrefix} {o.startAddress}")
                                                .ToProperty(this, x => x.AddMultipleDevicePreviewName);

            // Reduces to: no device at the start address, or a device whose type is Not_Defined.
            // An existing device with a stored type therefore disables the type combo.
            canenableaddmultipledevicetyecomboboxpropertyhelper = this.WhenAnyValue(
                                                x => x.AddMultipleDeviceExists,
                                                x => x.AddMultipleErrorDeviceType,
                                                (bool devexists, int errordevtype) => !devexists || devexists && errordevtype == (int)EReportDeviceType.Not_Defined).ToProperty(this, o => o.CanEnableAddMultipleDeviceTypeComboBox);

            // Same preview rule as for devices, applied to the channel prefix and start address.
            addmultiplechannelspreviewhelper = this.WhenAnyValue(
                                                x => x.AddMultipleChannelNamePrefix,
                                                x => x.AddMultipleChannelStartAddress,
                                                (string namePrefix, int startAddress) => (namePrefix, startAddress))
                                                .Select(o => string.IsNullOrEmpty(o.namePrefix) ? $"{o.startAddress}" : $"{o.namePrefix} {o.startAddress}")
                                                .ToProperty(this, x => x.AddMultipleChannelPreviewName);

            // Mirrors IsDeviceListChannelEditing as a read-only derived property.
            iscontrolineditmodehelper = this.WhenAnyValue(x => x.IsDeviceListChannelEditing).ToProperty(this, x => x.IsControlInEditMode);

            // True only when a device exists at the start address and its stored type is not among
            // the combo options.
            hasaddmultiplevalidationerror = this.WhenAnyValue(
                                                x => x.AddMultipleDeviceExists,
                                                x => x.AddMultipleExistingDeviceTypeMismatch,
                                                (bool deviceexists, bool typemismatch) =>
                                                {
                                                    return deviceexists ? deviceexists && typemismatch : false;
                                                }).ToProperty(this, x => x.HasAddMultipleValidationError);

            // A null change set sets the add-multiple count and name prefixes to their defaults,
            // before the check below first reads them.
            RefreshAddMultipleDeviceChannelsData(null);

            // The add-multiple command runs only when there is no type mismatch, both prefixes
            // pass IsValidCGateParameter and are at most 22 characters, and the channel count is
            // above zero. The fourth lambda value is AddMultipleChannelCount.
            var addmultiplecanexecute = this.WhenAnyValue(x => x.HasAddMultipleValidationError, x => x.AddMultipleDeviceNamePrefix, x => x.AddMultipleChannelNamePrefix, x => x.AddMultipleChannelCount, (hasaddmultipleerror, multipledevicename, multiplechannelname, availablechannelscount) =>
            {
                if (hasaddmultipleerror == true)
                    return false;

                if (!CGateUtilities.IsValidCGateParameter(multipledevicename))
                    return false;

                if (!CGateUtilities.IsValidCGateParameter(multiplechannelname))
                    return false;

                if (multipledevicename.Length > 22)
                    return false;

                if (multiplechannelname.Length > 22)
                    return false;

                if (availablechannelscount <= 0)
                    return false;

                return true;
            });

            // Delete is enabled only outside edit mode and with at least one checked row.
            var savenewdevicechannelcanexecute = this.WhenAnyValue(x => x.IsControlInEditMode, x => x.CheckableDeviceChannels.CheckedCount, (editing, count) => !editing && count > 0);

            // Row and error selection is turned off while a new row is being edited.
            isdeviceselectionenabledpropertyhelper = this.WhenAnyValue(x => x.IsDeviceListChannelEditing, c => !c).ToProperty(this, x => x.IsDeviceListChannelAndErrorSelectionEnabled);

            // A new row can be added only when none is being edited.
            var addanotherdevicechannelcanexecute = this.WhenAnyValue(x => x.IsControlInEditMode, editing => !editing);

            Refresh = ReactiveCommand.CreateFromTask(ExecuteRefreshAsync);

            EnterDeviceChannelAddMode = ReactiveCommand.Create(ExecuteEnterDeviceChannelAddMode, canExecute: addanotherdevicechannelcanexecute);

            CancelDeviceChannelAddMode = ReactiveCommand.Create(ExecuteCancelDeviceChannelMode);

            // The bool argument asks for another new row after a successful save.
            SaveNewDeviceChannel = ReactiveCommand.CreateFromTask<bool>(ExecuteSaveNewDeviceChannelAsync);

            SaveMultipleDeviceChannels = ReactiveCommand.CreateFromTask(ExecuteSaveMultipleDeviceChannelsAsync, addmultiplecanexecute);

            DeleteDeviceChannels = ReactiveCommand.CreateFromTask(ExecuteDeleteDeviceChannelsAsync, savenewdevicechannelcanexecute);

            // Caches CanExecute for ExecuteSaveNewDeviceChannelAsync.
            this.WhenAnyObservable(x => x.EnterDeviceChannelAddMode.CanExecute).Subscribe(x => canenterdevicechanneladdmode = x).DisposeWith(disposables);
        }

        /// <summary>
        /// Subscriptions made here live only while the view is active and are disposed with
        /// viewDisposable. Each activation builds a fresh channel stream that rebuilds all rows
        /// once changes settle.
        /// </summary>
        protected override void ViewActivated(CompositeDisposable viewDisposable)
        {
            Log.Trace($"Entered {nameof(ViewActivated)}");

            base.ViewActivated(viewDisposable);

            var networkobs = networkservice.ObservableNetworksCache.WatchValue(networkaddress);
            // Application change sets are moved to the thread pool before this application's entry
            // is picked out.
            var applicationobs = networkobs.Select(n => n.ObservableApplicationsCache.Connect()).Switch().ObserveOn(schedulerservice.ThreadPool).WatchValue(applicationaddress);

            var devicechildrenobs = applicationobs.Select(application => application.ObservableDeviceChannelsCache.Connect()).Switch().WhereNotNull();

            // Flattens every device's channels into one stream keyed by channel address, then
            // re-keys it by (parent address, address), because the same channel address can occur
            // under several devices.
            var channelcachekeyobs = devicechildrenobs.TransformMany(p => p.ObservableChannelsCache, c => c.Address).ChangeKey(x => (parentaddress: x.ParentAddress, address: x.Address));

            // Bursts of channel changes are throttled to one rebuild after 0.2 seconds of quiet,
            // run on the dispatcher.
            channelcachekeyobs.Transform(channel => channel).Throttle(TimeSpan.FromSeconds(0.2), schedulerservice.Dispatcher).ObserveOn(schedulerservice.Dispatcher).Subscribe(x =>
            {
                RefreshDeviceData();
            }).DisposeWith(viewDisposable);

            Log.Trace($"Exited {nameof(ViewActivated)}");
        }

        public string Title => titlepropertyhelper.Value;

        public string DeviceListChannelAndErrorsTitle => Networks.DeviceChannelAndErrorsTitle;

        public bool IsDeviceListChannelAndErrorSelectionEnabled => isdeviceselectionenabledpropertyhelper.Value;

        public bool IsControlInEditMode => iscontrolineditmodehelper.Value;

        public bool HasAddMultipleValidationError => hasaddmultiplevalidationerror.Value;

        /// <summary>
        /// True while an unsaved new row is in the list; it drives edit mode, selection enablement,
        /// and the add-another and delete commands.
        /// </summary>
        public bool IsDeviceListChannelEditing
        {
            get => isdevicechannelediting;

            set => this.RaiseAndSetIfChanged(ref isdevicechannelediting, value);
        }

        public SortParameterData<BaseDeviceChannelErrorRowModel> DeviceChannelsSortParameters { get; private set; }

        public bool IsAddMultiplePopupClosed => isaddmultiplepopupclosedhelper.Value;

        public string AddMultipleDevicePreviewName => addmultipledevicepreviewhelper.Value;

        public string AddMultipleChannelPreviewName => addmultiplechannelspreviewhelper.Value;

        public IObservableCollection<BaseMemberComboVM.ComboBoxOption> AvailableDeviceChannels
        {
            get => availabledevicechannels;

            private set => this.RaiseAndSetIfChanged(ref availabledevicechannels, value);
        }

        internal ISchedulerService SchedulerService
        {
            get { return schedulerservice; }
        }

        public Application Application => applicationpropertyhelper.Value;

        public IObservableCollection<BaseDeviceChannelErrorRowModel> DeviceChannels
        {
            get => devicechannels;

            private set => this.RaiseAndSetIfChanged(ref devicechannels, value);
        }

        public CheckableItemGroup<BaseDeviceChannelErrorRowModel> CheckableDeviceChannels
        {
            get => checkabledevicechannels;

            private set => this.RaiseAndSetIfChanged(ref checkabledevicechannels, value);
        }

        /// <summary>
        /// Filled once in the constructor from AvailableDeviceCategories.
        /// </summary>
        public List<BaseMemberComboVM.ComboBoxOption> AvailableComboBoxDeviceTypeOptions { get; private set; } = new List<BaseMemberComboVM.ComboBoxOption>();

        /// <summary>
        /// Holds an EReportDeviceType value as an int; Not_Defined means no type property is
        /// written on save.
        /// </summary>
        public int AddMultipleErrorDeviceType
        {
            get => addmultipledevicetype;

            private set => this.RaiseAndSetIfChanged(ref addmultipledevicetype, value);
        }

        /// <summary>
        /// Set by RefreshChannelsData when the existing device's stored type is not one of the
        /// combo options.
        /// </summary>
        public bool AddMultipleExistingDeviceTypeMismatch
        {
            get => addmultipleexistingdevicetypemismatch;

            private set => this.RaiseAndSetIfChanged(ref addmultipleexistingdevicetypemismatch, value);
        }

        public string AddMultipleValidationErrorMessage
        {
            get => addmultiplevalidationerrormessage;

            set => this.RaiseAndSetIfChanged(ref addmultiplevalidationerrormessage, value);
        }

        /// <summary>
        /// Device addresses 0 to 254, fixed at construction.
        /// </summary>
        public IEnumerable<int> AddMultipleAvailableDeviceAddresses { get; }

        /// <summary>
        /// True when a device exists at AddMultipleDeviceStartAddress; set by RefreshChannelsData.
        /// </summary>
        public bool AddMultipleDeviceExists
        {
            get => addmultipledeviceexist;

            set => this.RaiseAndSetIfChanged(ref addmultipledeviceexist, value);
        }

        public bool CanEnableAddMultipleDeviceTypeComboBox => canenableaddmultipledevicetyecomboboxpropertyhelper.Value;

        public string AddMultipleDeviceName
        {
            get => addmultipledevicename;

            set => this.RaiseAndSetIfChanged(ref addmultipledevicename, value);
        }

        public string AddMultipleDeviceNamePrefix
        {
            get => addmultipledevicenameprefix;

            set => this.RaiseAndSetIfChanged(ref addmultipledevicenameprefix, value);
        }

        public int AddMultipleDeviceStartAddress
        {
            get => addmultipledevicesstartaddress;

            set => this.RaiseAndSetIfChanged(ref addmultipledevicesstartaddress, value);
        }

        /// <summary>
        /// Free channel addresses of the start device, or 0 to 255 when no device exists there yet.
        /// </summary>
        public IEnumerable<int> AddMultipleAvailableChannelAddresses
        {
            get => addmultiplechannelsstartaddresses;

            set => this.RaiseAndSetIfChanged(ref addmultiplechannelsstartaddresses, value);
        }

        public int AddMultipleChannelStartAddress
        {
            get => addmultiplechannelsstartaddress;

            set => this.RaiseAndSetIfChanged(ref addmultiplechannelsstartaddress, value);
        }

        /// <summary>
        /// Number of channels to create; reset to the smaller of the free count and 20 when the
        /// form resets.
        /// </summary>
        public int AddMultipleChannelCount
        {
            get => addmultiplechannelcount;

            set => this.RaiseAndSetIfChanged(ref addmultiplechannelcount, value);
        }

        public string AddMultipleChannelNamePrefix
        {
            get => addmultiplechannelnameprefix;

            set => this.RaiseAndSetIfChanged(ref addmultiplechannelnameprefix, value);
        }

        public ReadOnlyObservableCollection<Channel> ExistingChannels
        {
            get => existingchannels;

            private set => this.RaiseAndSetIfChanged(ref existingchannels, value);
        }

        /// <summary>
        /// Count of AddMultipleAvailableChannelAddresses, set in RefreshChannelsData.
        /// </summary>
        public int AddMultipleChannelsAvailableCount
        {
            get => addmultiplechannelsavailablecount;

            set => this.RaiseAndSetIfChanged(ref addmultiplechannelsavailablecount, value);
        }

        public List<BaseEReportDeviceTypeInfo> AvailableDeviceCategories
        {
            get => availabledevicecategories;
            set => this.RaiseAndSetIfChanged(ref availabledevicecategories, value);
        }

        public List<EReportErrorTypeInfo> AllErrorTypes
        {
            get => allerrortypes;
            set => this.RaiseAndSetIfChanged(ref allerrortypes, value);
        }

        public ReactiveCommand<Unit, Unit> Refresh { get; private set; }

        /// <summary>
        /// Reloads the application's devices through the network service, then moves the start
        /// address to the lowest device address that has no device. For example, devices at 0, 1
        /// and 3 give 2; if every address from 0 to 254 is taken, FirstOrDefault returns 0. Errors
        /// are logged and shown in a dialog.
        /// </summary>
        private async Task ExecuteRefreshAsync()
        {
            Log.Trace($"Entered {nameof(ExecuteRefreshAsync)}");

            try
            {
                // Refreshing devices under this application
                await networkservice.LoadDeviceChannelsForApplicationAsync(networkaddress, applicationaddress);
                AddMultipleDeviceStartAddress = AddMultipleAvailableDeviceAddresses.FirstOrDefault(x => networkservice.LookupDevice(networkaddress, applicationaddress, x) == null);
                AddMultipleErrorDeviceType = (int)EReportDeviceType.Not_Defined;
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await dialogservice.ShowErrorDialogAsync(Common.Refresh, Networks.Error_LoadDevice);
            }
            finally
            {
                Log.Trace($"Exited {nameof(ExecuteRefreshAsync)}");
            }
        }

        public ReactiveCommand<Unit, Unit> DeleteDeviceChannels { get; private set; }

        /// <summary>
        /// Asks for confirmation, then deletes the checked rows grouped by device, with one service
        /// call per device. For example, checked rows (5,1), (5,2) and (7,0) give {5: [1, 2], 7:
        /// [0]} and two calls. A null dialog result deletes nothing.
        /// </summary>
        private async Task ExecuteDeleteDeviceChannelsAsync()
        {
            Log.Trace($"Entered {nameof(ExecuteDeleteDeviceChannelsAsync)}");

            try
            {
                var result = await dialogservice.ShowConfirmationDialogAsync(deletedevicechannelcaption, deletedevicechannelmessage, DialogButton.YesNo);

                if (result?.Reason == DialogReason.Yes)
                {
                    var devicestodelete = DeviceChannels.Where(device => device.IsChecked == true).Select(device => (device.DeviceID, device.ChannelID)).GroupBy(x => x.DeviceID).ToDictionary(g => g.Key, g => g.Select(x => x.ChannelID));

                    foreach (var deviceinfotodelete in devicestodelete)
                    {
                        // IsBusy is raised before the first delete call.
                        if (!IsBusy)
                        {
                        IsBusy = true;
                    }

                        await networkservice.DeleteChannelsAsync(networkaddress, applicationaddress, deviceinfotodelete.Key, deviceinfotodelete.Value);
                    }

                    // A null change set resets the add-multiple count and prefixes after the
                    // deletion.
                    RefreshAddMultipleDeviceChannelsData(null);
                }
            }
            catch (Exception ex)
            {
                // On failure, busy is cleared, the exception is logged and an error dialog is
                // shown.
                IsBusy = false;
                Log.Error(ex);
                await dialogservice.ShowErrorDialogAsync(Networks.Confirmation_DeleteDevicesCaption, Networks.Error_DeleteDevice);
            }

            Log.Trace($"Exited {nameof(ExecuteDeleteDeviceChannelsAsync)}");
        }

        public ReactiveCommand<bool, Unit> SaveNewDeviceChannel { get; private set; }

        /// <summary>
        /// Saves the inline new row: validates its device and channel addresses and names, builds a
        /// device holding one channel, and creates both through the network service. Only the first
        /// NewDeviceChannelErrorRowModel in the list is used; without one, nothing happens.
        /// </summary>
        private async Task ExecuteSaveNewDeviceChannelAsync(bool addanother)
        {
            Log.Trace($"Entered {nameof(ExecuteSaveNewDeviceChannelAsync)}");

            try
            {
                var row = DeviceChannels.FirstOrDefault(g => (g is NewDeviceChannelErrorRowModel));

                var model = row as NewDeviceChannelErrorRowModel;
                if (model != null)
                {
                    // All four fields are validated first, so each validation group holds current
                    // errors before IsValid is read.
                    model.Validate(nameof(model.DeviceID));
                    model.Validate(nameof(model.DeviceName));

                    model.Validate(nameof(model.ChannelID));
                    model.Validate(nameof(model.ChannelName));

                    if (model.NameValidation.IsValid && model.AddressValidation.IsValid && model.ChannelNameValidation.IsValid && model.ChannelAddressValidation.IsValid)
                    {
                        List<CustomProperty> customDeviceProperties = new List<CustomProperty>();

                        // ErrorDeviceType is the only custom property filled in, and only when a
                        // type was chosen, so Not_Defined leaves the device without it.
                        foreach (var custom in CBusConstants.ErrorReportingCustomProperties)
                        {
                            if (custom == null)
                                continue;

                            // Custom Property Checks
                            else if ("ErrorDeviceType" == custom)
                            {
                                if (model.ErrorDeviceType != (int)EReportDeviceType.Not_Defined)
                                    customDeviceProperties.Add(new CustomProperty() { Name = custom, Value = model.ErrorDeviceType.ToString() });
                            }
                        }

                        var device = new DeviceChannel() { Address = model.DeviceID, Name = model.DeviceName };
                        device.CustomProperties.UpdateCustomproperties(customDeviceProperties);

                        var channel = new Channel(device.Address) { Address = model.ChannelID, Name = model.ChannelName };

                        var channels = new Channel[] { channel };

                        // The device and its channels go to the service in one call; here the
                        // channel array holds a single channel.
                        await networkservice.CreateMultipleChannelsAsync(networkaddress, applicationaddress, device, channels);

                        // Leaving add mode removes the saved new row before another one can be
                        // added.
                        ExecuteCancelDeviceChannelMode();

                        // With addanother set, a fresh new row is added when the cached CanExecute
                        // allows it.
                        if (addanother && canenterdevicechanneladdmode)
                        {
                            EnterDeviceChannelAddMode.Execute().Subscribe().DisposeWith(disposables);
                        }
                    }
                    else
                    {
                        // Errors are listed in the order device address, device name, channel
                        // address, channel name, with each error as a bulleted line separated by
                        // \r\n.
                        var message = $"{string.Join("\r\n", model.AddressValidation.Errors.Select(e => $"{Common.Bulletin} {e}"))}\r\n{string.Join("\r\n", model.NameValidation.Errors.Select(e => $"{Common.Bulletin} {e}"))}\r\n{string.Join("\r\n", model.ChannelAddressValidation.Errors.Select(e => $"{Common.Bulletin} {e}"))}\r\n{string.Join("\r\n", model.ChannelNameValidation.Errors.Select(e => $"{Common.Bulletin} {e}"))}";
                        await dialogservice.ShowWarningDialogAsync(Networks.Group_ValidationFailedCaption, message);
                    }
                }
            }
            catch (Exception ex)
            {
                IsBusy = false;
                Log.Error(ex);
                await dialogservice.ShowErrorDialogAsync(Common.Error, Networks.Error_FailedToCreateDevices);
            }
            finally
            {
                Log.Trace($"Exited {nameof(ExecuteSaveNewDeviceChannelAsync)}");
            }
        }

        public ReactiveCommand<Unit, Unit> EnterDeviceChannelAddMode { get; private set; }

        /// <summary>
        /// Adds an unsaved row straight to the displayed collection, outside the cache, and enters
        /// edit mode.
        /// </summary>
        private void ExecuteEnterDeviceChannelAddMode()
        {
            devicechannelsobservablecollection.Add(new NewDeviceChannelErrorRowModel(networkaddress, applicationaddress, defaultdevicename, defaultchannelname, AvailableDeviceCategories, AllErrorTypes, schedulerservice, networkservice));

            IsDeviceListChannelEditing = true;
        }

        public ReactiveCommand<Unit, Unit> CancelDeviceChannelAddMode { get; private set; }

        /// <summary>
        /// Leaves edit mode and removes every new row from the displayed collection.
        /// </summary>
        private void ExecuteCancelDeviceChannelMode()
        {
            IsDeviceListChannelEditing = false;

            _ = devicechannelsobservablecollection.RemoveAll(x => x is NewDeviceChannelErrorRowModel);
        }

        public ReactiveCommand<Unit, Unit> SaveMultipleDeviceChannels { get; private set; }

        /// <summary>
        /// Creates up to AddMultipleChannelCount channels under the device at
        /// AddMultipleDeviceStartAddress, and creates that device when none exists there. Custom
        /// properties are built the same way as for a single row.
        /// </summary>
        private async Task ExecuteSaveMultipleDeviceChannelsAsync()
        {
            Log.Trace($"Entered {nameof(ExecuteSaveMultipleDeviceChannelsAsync)}");

            try
            {
                List<CustomProperty> customDeviceProperties = new List<CustomProperty>();

                foreach (var custom in CBusConstants.ErrorReportingCustomProperties)
                {
                    if (custom == null)
                        continue;

                    // Custom Property Checks
                    else if ("ErrorDeviceType" == custom)
                    {
                        if (AddMultipleErrorDeviceType != (int)EReportDeviceType.Not_Defined)
                            customDeviceProperties.Add(new CustomProperty() { Name = custom, Value = AddMultipleErrorDeviceType.ToString() });
                    }
                }


                // The name starts as the prefix and is replaced in both branches below.
                var device = new DeviceChannel() { Address = AddMultipleDeviceStartAddress, Name = AddMultipleDeviceNamePrefix };

                HashSet<string> existingnames = new HashSet<string>();

                HashSet<int> existingaddresses = new HashSet<int>();

                // An existing device keeps its own name, and its channel addresses and names are
                // avoided for the new channels.
                if (AddMultipleDeviceExists)
                {
                    var existing_device = networkservice.LookupDevice(networkaddress, applicationaddress, AddMultipleDeviceStartAddress);

                    device.Name = existing_device.Name;

                    device.CustomProperties.UpdateCustomproperties(customDeviceProperties);

                    existingaddresses = new HashSet<int>(existing_device.ObservableChannelsCache.Keys);

                    existingnames = new HashSet<string>(existing_device.ObservableChannelsCache.Items.Select(channel => channel.Name));
                }
                else
                {
                    // A new device gets a name made unique among the names of the application's
                    // devices, built from its address and the prefix.
                    var devicename = new HashSet<string>(AvailableDeviceChannels.Select(x => x.DisplayValue));
                    device.Name = CBusUtilities.GetOrCreateUniqueName(device.Address, device.Name, devicename);

                    device.CustomProperties.UpdateCustomproperties(customDeviceProperties);
                }

                // Occupied addresses are skipped, and each new name is added to existingnames so
                // later names in the batch stay unique. For example, start 10, count 3 and
                // existing {11} make channels 10, 12 and 13. Going past 255 ends the loop, so
                // fewer channels than requested can be made.
                var address = AddMultipleChannelStartAddress;

                var channels = new List<Channel>();
                for (int i = 0; i < AddMultipleChannelCount; i++, address++)
                {
                    while (existingaddresses.Contains(address))
                    {
                        address++;
                    }

                    if (address > 255)
                    {
                        break;
                    }

                    var name = CBusUtilities.GetOrCreateUniqueName(address, AddMultipleChannelNamePrefix, existingnames);
                    var channel = new Channel(device.Address) { Address = address, Name = name };
                   

                    channels.Add(channel);
                    existingnames.Add(name);
                }

                if (channels.Any() && !IsBusy)
                {
                    IsBusy = true;
                }
                await networkservice.CreateMultipleChannelsAsync(networkaddress, applicationaddress, device, channels);
                // Resets the count and prefixes after the save.
                RefreshAddMultipleDeviceChannelsData(null);
            }
            catch (Exception ex)
            {
                IsBusy = false;
                Log.Error(ex);
                await dialogservice.ShowErrorDialogAsync(Common.Error, Networks.Error_FailedToCreateDevices);
            }
            finally
            {
                Log.Trace($"Exited {nameof(ExecuteSaveMultipleDeviceChannelsAsync)}");
            }
        }

        public SortContainer<BaseDeviceChannelErrorRowModel> DeviceIDAscending { get; private set; }

        public SortContainer<BaseDeviceChannelErrorRowModel> DeviceIDDescending { get; private set; }

        public SortContainer<BaseDeviceChannelErrorRowModel> DeviceNameAscending { get; private set; }

        public SortContainer<BaseDeviceChannelErrorRowModel> DeviceNameDescending { get; private set; }

        public SortContainer<BaseDeviceChannelErrorRowModel> DeviceTypeAscending { get; private set; }

        public SortContainer<BaseDeviceChannelErrorRowModel> DeviceTypeDescending { get; private set; }

        public SortContainer<BaseDeviceChannelErrorRowModel> ChannelIDAscending { get; private set; }

        public SortContainer<BaseDeviceChannelErrorRowModel> ChannelIDDescending { get; private set; }

        public SortContainer<BaseDeviceChannelErrorRowModel> ChannelNameAscending { get; private set; }

        public SortContainer<BaseDeviceChannelErrorRowModel> ChannelNameDescending { get; private set; }

        public SortContainer<BaseDeviceChannelErrorRowModel> ErrorCodeAscending { get; private set; }

        public SortContainer<BaseDeviceChannelErrorRowModel> ErrorCodeDescending { get; private set; }

        /// <summary>
        /// Rebuilds every row from the application's current devices and channels. Clear and
        /// AddOrUpdate run in one Edit, so downstream sees a single change set, and rows dropped by
        /// the clear are disposed by DisposeMany in the constructor pipeline. Errors are logged,
        /// and IsBusy is cleared in every case.
        /// </summary>
        private void RefreshDeviceData()
        {
            Log.Trace($"Entered {nameof(RefreshDeviceData)}");

            IsBusy = true;

            try
            {
                IEnumerable<Channel> devicechildren = Application.ObservableDeviceChannelsCache.Items.SelectMany(device => device.ObservableChannelsCache.Items);

                IEnumerable<BaseDeviceChannelErrorRowModel> rowmodels = devicechildren.Select(channel => new DeviceChannelErrorRowModel(networkaddress, applicationaddress, channel, schedulerservice, projectservice, networkservice));

                devicechannelerrorsourcecache.Edit(cache  =>
                {
                    cache.Clear();
                    cache.AddOrUpdate(rowmodels); 
                });          
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
            finally
            {
                IsBusy = false;

                Log.Trace($"Exited {nameof(RefreshDeviceData)}");
            }
        }

        /// <summary>
        /// Returns ErrorLogData for entries whose trimmed text starts with "ereport". Any other
        /// text, or an exception while parsing, gives null, which the log filter drops.
        /// </summary>
        private ErrorLogData OnApplicationLogRecieved(string appLog)
        {
            try
            {
                string message = TrimResponse(appLog);

                bool trimsuccessful = message.StartsWith("ereport");

                if (!trimsuccessful)
                    return null;

                return new ErrorLogData(message);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Application Log recieved: " + appLog);
                return null;
            }
        }

        /// <summary>
        /// Maps error codes 0 to 7 to localized descriptions; any other code gives an empty string.
        /// </summary>
        private string GetDescription(int errorCode)
        {
            switch (errorCode)
            {
                case 0:
                    return Networks.Network_ErrorMessage_OK;
                case 1:
                    return Networks.Network_ErrorMessage_NoPoweronChannel;
                case 2:
                    return Networks.Network_ErrorMessage_OverTemperature;
                case 3:
                    return Networks.Network_ErrorMessage_OverCurrent;
                case 4:
                    return Networks.Network_ErrorMessage_Controlcommunicationerror;
                case 5:
                    return Networks.Network_ErrorMessage_Statuscommunicationerror;
                case 6:
                    return Networks.Network_ErrorMessage_Reserved;
                case 7:
                    return Networks.Network_ErrorMessage_Nohardware;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// TrimStart takes a set of characters, so every leading '#' or 's' is removed, then
        /// surrounding whitespace. For example, "#s# ereport x" becomes "ereport x", and "#ereport"
        /// becomes "ereport".
        /// </summary>
        private string TrimResponse(string e)
        {
            if (e.StartsWith("#s#"))
            {
                return e.TrimStart('#', 's', '#').Trim();
            }

            return e.TrimStart('#').Trim();
        }

        /// <summary>
        /// Recomputes the add-multiple data for the current start address. A null change set,
        /// passed from the constructor and after a delete or an add-multiple save, also resets the
        /// count and both prefixes; a change set from the row pipeline leaves them as the user set
        /// them.
        /// </summary>
        private void RefreshAddMultipleDeviceChannelsData(IChangeSet<BaseDeviceChannelErrorRowModel, (int DeviceId, int ChannelID)> obj)
        {
            Log.Trace($"Entered {nameof(RefreshAddMultipleDeviceChannelsData)}");

            try
            {
                //Check to refresh add multiple data on channel count change

                RefreshChannelsData(AddMultipleDeviceStartAddress);

                if (obj == null)
                {
                    // For example, 12 free addresses give a count of 12, and 256 give 20.
                    AddMultipleChannelCount = AddMultipleChannelsAvailableCount < DefaultMultipleCount ? AddMultipleChannelsAvailableCount : DefaultMultipleCount;
                    AddMultipleDeviceNamePrefix = Networks.DeviceChannel_DeviceNamePrefix;
                    AddMultipleChannelNamePrefix = Networks.DeviceChannel_ChannelNamePrefix;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                // Failures are logged and shown in an error dialog.
                dialogservice.ShowCustomDialog(Common.Error, Common.Error, Networks.Error_RefreshingAddMultipleData, new DialogButton[1], DialogButton.Center, DialogType.ErrorWarningDialog);
            }
            finally
            {
                Log.Trace($"Exited {nameof(RefreshAddMultipleDeviceChannelsData)}");
            }
        }

        /// <summary>
        /// Defines twelve sort orders, each with a tie-breaker (channel ID for the device ID sorts,
        /// device ID for all others), and selects the first, device ID ascending. This must run
        /// before the comparer stream is built, so SelectedItem already holds a container when it
        /// is first read.
        /// </summary>
        private void ConfigureDeviceChannelsSortParameters()
        {
            DeviceIDAscending = new SortContainer<BaseDeviceChannelErrorRowModel>(DeviceChannelsSortParameters, Networks.Sort_DeviceIDAscending, SortExpressionComparer<BaseDeviceChannelErrorRowModel>.Ascending(m => m.DeviceID).ThenByAscending(m => m.ChannelID));

            DeviceIDDescending = new SortContainer<BaseDeviceChannelErrorRowModel>(DeviceChannelsSortParameters, Networks.Sort_DeviceIDDescending, SortExpressionComparer<BaseDeviceChannelErrorRowModel>.Descending(m => m.DeviceID).ThenByAscending(m => m.ChannelID));

            DeviceNameAscending = new SortContainer<BaseDeviceChannelErrorRowModel>(DeviceChannelsSortParameters, Networks.Sort_DeviceNameAscending, SortExpressionComparer<BaseDeviceChannelErrorRowModel>.Ascending(m => m.DeviceName).ThenByAscending(m => m.DeviceID));

            DeviceNameDescending = new SortContainer<BaseDeviceChannelErrorRowModel>(DeviceChannelsSortParameters, Networks.Sort_DeviceNameDescending, SortExpressionComparer<BaseDeviceChannelErrorRowModel>.Descending(m => m.DeviceName).ThenByAscending(m => m.DeviceID));

            DeviceTypeAscending = new SortContainer<BaseDeviceChannelErrorRowModel>(DeviceChannelsSortParameters, $"{Networks.EReport_DeviceType} {Networks.Sort_Ascending}", SortExpressionComparer<BaseDeviceChannelErrorRowModel>.Ascending(m => m.ErrorDeviceTypeString).ThenByAscending(m => m.DeviceID));

            DeviceTypeDescending = new SortContainer<BaseDeviceChannelErrorRowModel>(DeviceChannelsSortParameters, $"{Networks.EReport_DeviceType} {Networks.Sort_Descending}", SortExpressionComparer<BaseDeviceChannelErrorRowModel>.Descending(m => m.ErrorDeviceTypeString).ThenByAscending(m => m.DeviceID));

            ChannelIDAscending = new SortContainer<BaseDeviceChannelErrorRowModel>(DeviceChannelsSortParameters, Networks.Sort_ChannelIDAscending, SortExpressionComparer<BaseDeviceChannelErrorRowModel>.Ascending(m => m.ChannelID).ThenByAscending(m => m.DeviceID));

            ChannelIDDescending = new SortContainer<BaseDeviceChannelErrorRowModel>(DeviceChannelsSortParameters, Networks.Sort_ChannelIDDescending, SortExpressionComparer<BaseDeviceChannelErrorRowModel>.Descending(m => m.ChannelID).ThenByAscending(m => m.DeviceID));

            ChannelNameAscending = new SortContainer<BaseDeviceChannelErrorRowModel>(DeviceChannelsSortParameters, Networks.Sort_ChannelNameAscending, SortExpressionComparer<BaseDeviceChannelErrorRowModel>.Ascending(m => m.ChannelName).ThenByAscending(m => m.DeviceID));

            ChannelNameDescending = new SortContainer<BaseDeviceChannelErrorRowModel>(DeviceChannelsSortParameters, Networks.Sort_ChannelNameDescending, SortExpressionComparer<BaseDeviceChannelErrorRowModel>.Descending(m => m.ChannelName).ThenByAscending(m => m.DeviceID));

            ErrorCodeAscending = new SortContainer<BaseDeviceChannelErrorRowModel>(DeviceChannelsSortParameters, $"{Networks.DeviceChannel_ErrorCode} {Networks.Sort_Ascending}", SortExpressionComparer<BaseDeviceChannelErrorRowModel>.Ascending(m => m.ErrorCode).ThenByAscending(m => m.DeviceID));

            ErrorCodeDescending = new SortContainer<BaseDeviceChannelErrorRowModel>(DeviceChannelsSortParameters, $"{Networks.DeviceChannel_ErrorCode} {Networks.Sort_Descending}", SortExpressionComparer<BaseDeviceChannelErrorRowModel>.Descending(m => m.ErrorCode).ThenByAscending(m => m.DeviceID));

            DeviceChannelsSortParameters.Add(DeviceIDAscending);
            DeviceChannelsSortParameters.Add(DeviceIDDescending);
            DeviceChannelsSortParameters.Add(DeviceNameAscending);
            DeviceChannelsSortParameters.Add(DeviceNameDescending);
            DeviceChannelsSortParameters.Add(DeviceTypeAscending);
            DeviceChannelsSortParameters.Add(DeviceTypeDescending);
            DeviceChannelsSortParameters.Add(ChannelIDAscending);
            DeviceChannelsSortParameters.Add(ChannelIDDescending);
            DeviceChannelsSortParameters.Add(ChannelNameAscending);
            DeviceChannelsSortParameters.Add(ChannelNameDescending);
            DeviceChannelsSortParameters.Add(ErrorCodeAscending);
            DeviceChannelsSortParameters.Add(ErrorCodeDescending);

            DeviceChannelsSortParameters.SelectedItem = DeviceChannelsSortParameters.SortItems.FirstOrDefault();
        }

        /// <summary>
        /// Resets the validation message and the mismatch flag, then reads the device at deviceid.
        /// For an existing device, its ErrorDeviceType property is parsed with Convert.ToInt32,
        /// which needs integer text. The parsed value becomes AddMultipleErrorDeviceType when it is
        /// a combo option; otherwise a mismatch and a message are set and the type is left
        /// unchanged. With no device, or no stored type, the type returns to Not_Defined.
        /// </summary>
        private void RefreshChannelsData(int deviceid)
        {
            AddMultipleValidationErrorMessage = string.Empty;
            AddMultipleExistingDeviceTypeMismatch = false;

            var device = networkservice.LookupDevice(networkaddress, applicationaddress, deviceid);
            AddMultipleDeviceExists = device != null;

            AddMultipleDeviceName = AddMultipleDeviceExists ? device.Name : string.Empty;

            if (AddMultipleDeviceExists)
            {
                var customdeviceproperties = device?.CustomProperties?.ObservableCustomPropertiesCache?.Items;

                var customdeviceerrdevicetype = customdeviceproperties?.FirstOrDefault(x => x.Name == "ErrorDeviceType")?.Value;

                if (customdeviceproperties != null && !string.IsNullOrEmpty(customdeviceerrdevicetype))
                {
                    var devicetypeint = Convert.ToInt32(customdeviceerrdevicetype);

                    if (AvailableComboBoxDeviceTypeOptions.Any(x => x.SelectedValue == devicetypeint))
                    {
                        AddMultipleErrorDeviceType = devicetypeint;
                        AddMultipleExistingDeviceTypeMismatch = false;
                    }
                    else
                    {
                        var devicetypestring = CBusUtilities.GetDeviceTypeString(devicetypeint);

                        AddMultipleValidationErrorMessage = string.Format(Networks.EReporting_AddMultiple_DeviceAlreadyExistsWithDeviceType, devicetypestring);
                        AddMultipleExistingDeviceTypeMismatch = true;
                    }
                }
                else
                {
                    AddMultipleErrorDeviceType = (int)EReportDeviceType.Not_Defined;
                }
            }
            else {
                AddMultipleErrorDeviceType = (int)EReportDeviceType.Not_Defined;
            }

            // An existing device takes the service's free addresses; a new device takes all of 0
            // to 255.
            AddMultipleAvailableChannelAddresses = AddMultipleDeviceExists ? networkservice.GetAvailableChannelAddresses(networkaddress, applicationaddress, deviceid) : Enumerable.Range(0, 256);

            var availablechannelscount = AddMultipleAvailableChannelAddresses.Count();
            
            AddMultipleChannelsAvailableCount = availablechannelscount;

            // Lowest free address, or -1 when there is none. For example, free addresses {9, 3, 7}
            // give a count of 3 and a start of 3.
            AddMultipleChannelStartAddress = availablechannelscount == 0 ? -1 : AddMultipleAvailableChannelAddresses.OrderBy(x => x).FirstOrDefault();
        }

        /// <summary>
        /// Address 255 is shown with the unassigned label instead of the device name.
        /// </summary>
        private static BaseMemberComboVM.ComboBoxOption ToAvailableDeviceChannelItem(DeviceChannel device)
        {
            return device.Address switch
            {
                255 => new BaseMemberComboVM.ComboBoxOption(Networks.DaliDeviceWorkspace_Unassigned, device.Address),
                _ => new BaseMemberComboVM.ComboBoxOption(device?.Name, device.Address),
            };
        }

        /// <summary>
        /// The body runs once; later calls return at once. Constructor subscriptions are disposed
        /// only when disposing is true.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposed)
                return;

            if (disposing)
            {
                disposables.Dispose();
            }

            base.Dispose(disposing);

            disposed = true;
        }
    }
}
