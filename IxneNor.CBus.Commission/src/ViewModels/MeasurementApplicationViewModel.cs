/*
 * Builds the screen for the measurement channels of one application on one network: a sorted list
 * of rows, one per device channel, each showing its latest measurement, plus commands to add one
 * channel, add many at once, delete checked channels and reload. Data comes from INetworkService
 * caches. ViewActivated flattens every device's channel cache and, after a short throttle,
 * rebuilds the row models into a keyed SourceCache, whose sorted output binds to DeviceChannels.
 * Application log lines from IProjectService are parsed and written onto the matching row. The
 * add-multiple popup state is recomputed from the selected device start address and after every
 * row-cache change. Constructor subscriptions last until Dispose, while those made in
 * ViewActivated end with the view.
 */
using ActiproSoftware.Windows.Extensions;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using IxneNor.CBus.Commission.Classes;
using IxneNor.CBus.Core;
using IxneNor.CBus.Core.Classes;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using IxneNor.CBus.Services;
using Splat;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace IxneNor.CBus.Commission.ViewModels
{
    /// <summary>
    /// Overrides ViewActivated and Dispose of BaseViewModel and keeps its long-lived subscriptions
    /// in disposables.
    /// </summary>
    public class MeasurementApplicationViewModel : BaseViewModel
    {
        /// <summary>
        /// Guards Dispose so the cleanup runs only once.
        /// </summary>
        private bool disposed;
        /// <summary>
        /// Last value emitted by EnterDeviceChannelAddMode.CanExecute, read synchronously by
        /// ExecuteSaveNewDeviceChannelAsync when deciding whether to open another new row.
        /// </summary>
        private bool canenterdevicechanneladdmode;

        /// <summary>
        /// Backing field for IsDeviceListChannelEditing. It is true from entering add mode until
        /// the new row is saved or cancelled.
        /// </summary>
        private bool isdevicechannelediting;
        private readonly ObservableAsPropertyHelper<bool> iscontrolineditmodehelper;

        /// <summary>
        /// Rows are keyed by (DeviceID, ChannelID), so each channel has at most one row.
        /// AddOrUpdate with an existing key replaces that row, and Lookup is how measurement logs
        /// find their row.
        /// </summary>
        private SourceCache<BaseDeviceChannelMeasurementRowModel, (int DeviceID, int ChannelID)> devicechannelmeasurementsourcecache = new SourceCache<BaseDeviceChannelMeasurementRowModel, (int DeviceID, int ChannelID)>(row => (row.DeviceID, row.ChannelID));
        private SourceList<BaseDeviceChannelMeasurementRowModel> devicechannelmeasurementsourcelist = new SourceList<BaseDeviceChannelMeasurementRowModel>();
        /// <summary>
        /// Sorted output of the source cache and the collection the view shows. In add mode the
        /// temporary new row is also added here directly, bypassing the cache.
        /// </summary>
        private ObservableCollectionExtended<BaseDeviceChannelMeasurementRowModel> devicechannelsobservablecollection = new ObservableCollectionExtended<BaseDeviceChannelMeasurementRowModel>();
        /// <summary>
        /// One selection pair per device of the application. It also supplies the device names that
        /// a new device name must not repeat.
        /// </summary>
        private ObservableCollectionExtended<StringKeyValueSelectionPair> devicechannelsavailablecollection = new ObservableCollectionExtended<StringKeyValueSelectionPair>();
        private IObservableCollection<BaseDeviceChannelMeasurementRowModel> devicechannels;
        private IObservableCollection<StringKeyValueSelectionPair> availabledevicechannels;
        /// <summary>
        /// Filled by the addmultiplechannels pipeline with the channels of the device at
        /// AddMultipleDeviceStartAddress.
        /// </summary>
        private ReadOnlyObservableCollection<Channel> observableaddmultiplechannels;
        private ReadOnlyObservableCollection<Channel> existingchannels;
        /// <summary>
        /// Wraps the displayed collection, so its CheckedCount refers to the rows shown. That count
        /// gates DeleteDeviceChannels.
        /// </summary>
        private CheckableItemGroup<BaseDeviceChannelMeasurementRowModel> checkabledevicechannels;
      
        private readonly ObservableAsPropertyHelper<string> titlepropertyhelper;
        /// <summary>
        /// Not readonly because it is created in ViewActivated rather than in the constructor.
        /// </summary>
        private ObservableAsPropertyHelper<Application?> applicationpropertyhelper;
        private readonly ObservableAsPropertyHelper<bool> isdeviceselectionenabledpropertyhelper;
        private readonly ObservableAsPropertyHelper<string?> addmultipledevicepreviewhelper;
        private readonly ObservableAsPropertyHelper<string?> addmultiplechannelspreviewhelper;
        /// <summary>
        /// Channel addresses offered in the popup. This is the device's free addresses, or 0 to 254
        /// when the device does not exist yet.
        /// </summary>
        private IEnumerable<int> addmultiplechannelsstartaddresses = new List<int>();
        private bool addmultipledeviceexist = false;
        private int addmultipledevicesstartaddress = 0;
        private int addmultiplechannelsstartaddress = 0;
        /// <summary>
        /// Free channel addresses for the selected device, which also caps the suggested channel
        /// count after a forced refresh.
        /// </summary>
        private int addmultiplechannelsavailablecount = DefaultMultipleCount;
        private int addmultiplechannelcount = DefaultMultipleCount;
        private string addmultipledevicename = string.Empty;
        /// <summary>
        /// Both name prefixes are reset to these resource defaults after each forced refresh.
        /// </summary>
        private string addmultipledevicenameprefix = Networks.DeviceChannel_DeviceNamePrefix;
        private string addmultiplechannelnameprefix = Networks.DeviceChannel_ChannelNamePrefix;
        /// <summary>
        /// Upper bound for the channel count suggested after a forced refresh.
        /// </summary>
        private const int DefaultMultipleCount = 20;
        private const int DefaultMultipleStartAddress = 0;
        protected readonly ISchedulerService schedulerservice;
        protected readonly INetworkService networkservice;
        protected readonly IProjectService projectservice;
        protected readonly IDialogService dialogservice;
        /// <summary>
        /// networkaddress and applicationaddress select the network and application. Every service
        /// call and the measurement log filter use this pair.
        /// </summary>
        protected readonly int networkaddress;
        protected readonly int applicationaddress;
        /// <summary>
        /// Default names handed to each NewDeviceChannelMeasurementRowModel created by
        /// EnterDeviceChannelAddMode.
        /// </summary>
        protected string defaultdevicename = Networks.Group_DefaultDeviceName;
        protected string defaultchannelname = Networks.Group_DefaultChannelName;
        /// <summary>
        /// Caption and message of the confirmation shown before deleting checked channels.
        /// </summary>
        protected string deletedevicechannelcaption = Networks.Confirmation_DeleteChannelCaption;
        protected string deletedevicechannelmessage = Networks.Confirmation_DeleteChannelMessage;
        /// <summary>
        /// Holds the constructor's subscriptions until Dispose.
        /// </summary>
        private readonly CompositeDisposable disposables;
        /// <summary>
        /// Default for AddMultipleUnitCode, sent as the "UnitCode" custom property on every channel
        /// created by SaveMultipleDeviceChannels.
        /// </summary>
        private string addmultipleunitcode = "FE";
        /// <summary>
        /// Sent as the "TimeoutPeriod" custom property on every channel created by
        /// SaveMultipleDeviceChannels.
        /// </summary>
        private int addmultipletimeoutperiod = 0;
        /// <summary>
        /// Starts as a helper whose value is true. Being internal and not readonly, it can be
        /// replaced from elsewhere in the assembly.
        /// </summary>
        internal ObservableAsPropertyHelper<bool> isaddmultiplepopupclosedhelper = ObservableAsPropertyHelper<bool>.Default(true);
        /// <summary>
        /// Unit choices for the popup, each pair showing a unit's Unit text with its dictionary key
        /// as the selected value.
        /// </summary>
        public IEnumerable<StringKeyValueSelectionPair> AddMultipleUnitTypeSource { get; }

        /// <summary>
        /// Any service passed as null is resolved from Splat's Locator, so callers may supply only
        /// some of them.
        /// </summary>
        public MeasurementApplicationViewModel(int networkaddr, int applicationaddr, INetworkService? networksvc = null, IProjectService? projectsvc = null, IDialogService? dialogsvc = null, ISchedulerService? schedulersvc = null)
        {
            // Created first because the subscriptions below are added to it.
            disposables = new CompositeDisposable();

            networkaddress = networkaddr;
            applicationaddress = applicationaddr;

            networkservice = networksvc ?? Locator.Current.GetService<INetworkService>();
            projectservice = projectsvc ?? Locator.Current.GetService<IProjectService>();
            dialogservice = dialogsvc ?? Locator.Current.GetService<IDialogService>();
            schedulerservice = schedulersvc ?? Locator.Current.GetService<ISchedulerService>();
         
            // Emits the network whenever its entry at networkaddress changes in the cache.
            var network = networkservice.ObservableNetworksCache.WatchValue(networkaddress);
            // Switch keeps only the latest network's applications connection, so a replaced
            // network drops the old subscription before WatchValue picks the application.
            var application = network.Select(n => n!.ObservableApplicationsCache.Connect()).Switch().WatchValue(applicationaddress);

            // Subscribed at once, so Title tracks renames. For example, an application named
            // "Sensors" at address 12 gives "Sensors - 12".
            titlepropertyhelper = application
                .Select(a => $"{a.Name} - {applicationaddress}")
                .ToProperty(this, x => x.Title, deferSubscription: false);

            //Device channels
            DeviceChannels = devicechannelsobservablecollection;
            // The group is built on the same collection the view shows, so checking a row is
            // reflected in CheckedCount.
            checkabledevicechannels = new CheckableItemGroup<BaseDeviceChannelMeasurementRowModel>(devicechannelsobservablecollection);
            AvailableDeviceChannels = devicechannelsavailablecollection;
            DeviceChannelsSortParameters = new SortParameterData<BaseDeviceChannelMeasurementRowModel>();
            // Must run before sortComparer is built, because it sets the SelectedItem that the
            // comparer stream starts from.
            ConfigureDeviceChannelsSortParameters();

            // Each change of the selected sort option emits a new comparer, and Sort below
            // re-sorts the whole list with it.
            var sortComparer = DeviceChannelsSortParameters.WhenAnyValue(x => x.SelectedItem).Select(o => o.Comparer);

            // Device change stream of the current application. Switch drops the previous
            // application's stream when the application entry is replaced.
            var channels = application.Select(application => application.ObservableDeviceChannelsCache.Connect()).Switch().WhereNotNull();
            // Keeps AvailableDeviceChannels in step with the application's devices, one pair per
            // device.
            channels.Transform(ToAvailableDeviceChannelItem)
                            .Bind(devicechannelsavailablecollection)
                            .Subscribe()
                            .DisposeWith(disposables);

            //Channels
            devicechannelmeasurementsourcecache.Connect()
                .Sort(sortComparer)
                .Bind(devicechannelsobservablecollection)
                .DisposeMany()
                .Throttle(TimeSpan.FromSeconds(0.2), schedulerservice.Dispatcher)
                .Subscribe(RefreshAddMultipleDeviceChannelsData)
                .DisposeWith(disposables);
            
            ////Measurements
            projectservice.ApplicationLogList.Connect().
                Transform(log => OnApplicationLogRecieved(log.Key))
                .ObserveOn(schedulerservice.Dispatcher)
                .Filter((log) => log != null && log.ApplicationAddress == applicationaddress && log.Networkaddress == networkaddress && devicechannelmeasurementsourcecache.Lookup((log.DeviceID, log.ChannelID)).HasValue)
                .Subscribe((x) =>
                {
                    var LastMeasurementLog = x.FirstOrDefault().Item.Current;
                    if (LastMeasurementLog == null) return;
                    devicechannelmeasurementsourcecache.Edit(app =>
                    {
                        // Checked again inside the edit because the row may have been removed
                        // between the filter and this update.
                        if (!app.Lookup((LastMeasurementLog.DeviceID, LastMeasurementLog.ChannelID)).HasValue) return;
                        //station we work with
                        var channel = app.Lookup((LastMeasurementLog.DeviceID, LastMeasurementLog.ChannelID)).Value;
                        // Rows are keyed by IDs, not by measurement, so the same row object just
                        // receives the new Measurement.
                        channel.Measurement = LastMeasurementLog;
                        // Re-adding under the same key publishes an update, so the sorted list and
                        // its subscribers see the new measurement.
                        app.AddOrUpdate(channel, (channel.DeviceID, channel.ChannelID));
                    });

                }).DisposeWith(disposables);

            //Add multiple devices
            var addmultipledevicestartaddress = this.WhenAnyValue(x => x.AddMultipleDeviceStartAddress); 
            // Device addresses 0 to 254, a total of 255 values.
            AddMultipleAvailableDeviceAddresses = Enumerable.Range(0, 255);

            //Add multiple channels
            // WhenAnyValue emits the current value at once, so the device data is read during
            // construction and again on every start-address change.
            addmultipledevicestartaddress.Subscribe(RefreshChannelsData).DisposeWith(disposables);

            // Re-evaluated whenever the application, the start address or the device set changes.
            // The pipeline watches the device at the start address, and only a non-null device
            // passes. It then switches to that device's channel cache, so ExistingChannels always
            // follows the currently selected device.
            var addmultiplechannels = application.CombineLatest(addmultipledevicestartaddress)
                .CombineLatest(channels)
                .DistinctUntilChanged()
                .Select(n => n.Item1.Item1.ObservableDeviceChannelsCache.WatchValue(n.Item1.Item2))
                .Switch()
                .WhereNotNull()
                .Select(device => device.ObservableChannelsCache)
                .Switch()
                .DistinctUntilChanged();
          
            // Bind creates the read-only collection and keeps it filled for as long as the
            // subscription lives.
            addmultiplechannels.Bind(out observableaddmultiplechannels).Subscribe().DisposeWith(disposables);
            ExistingChannels = observableaddmultiplechannels;

            //Add multiple popup
            addmultipledevicepreviewhelper = this.WhenAnyValue(x => x.AddMultipleDeviceNamePrefix, x => x.AddMultipleDeviceStartAddress).Select((o) => string.IsNullOrEmpty(o.Item1) ? $"{o.Item2}" : $"{o.Item1} {o.Item2}")
                .ToProperty(this, x => x.AddMultipleDevicePreviewName, deferSubscription: false);

            // Preview names join the prefix and start address with a space. A prefix "Channel" and
            // address 3 give "Channel 3", and an empty prefix gives just "3". The device preview
            // above follows the same rule.
            addmultiplechannelspreviewhelper = this.WhenAnyValue(x => x.AddMultipleChannelNamePrefix, x => x.AddMultipleChannelStartAddress).Select((o) => string.IsNullOrEmpty(o.Item1) ? $"{o.Item2}" : $"{o.Item1} {o.Item2}")
               .ToProperty(this, x => x.AddMultipleChannelPreviewName, deferSubscription: false);

            AddMultipleUnitTypeSource = MeasurementLogDataHelper.MeasuremeUnitsWithDecimalValue.Select(x => new StringKeyValueSelectionPair { DisplayValue = x.Value.Unit, SelectedValue = x.Key }).ToList();
            // Mirrors IsDeviceListChannelEditing, which feeds the edit-mode checks used by the
            // delete and add commands.
            iscontrolineditmodehelper = this.WhenAnyValue(x => x.IsDeviceListChannelEditing).ToProperty(this, x => x.IsControlInEditMode, deferSubscription: false);

            // Saving several channels requires both prefixes to pass IsValidCGateParameter and to
            // be at most 22 characters long, with a count above 0. A count of 0 or a 23-character
            // prefix disables the command.
            var issavemultipleenabled = this.WhenAnyValue(x => x.AddMultipleDeviceNamePrefix, x => x.AddMultipleChannelNamePrefix, x => x.AddMultipleChannelCount, (multipledevicename, multiplechannelname, availablechannelscount) =>
                                                    CGateUtilities.IsValidCGateParameter(multipledevicename) &&
                                                    CGateUtilities.IsValidCGateParameter(multiplechannelname) &&
                                                    multipledevicename.Length <= 22 &&
                                                    multiplechannelname.Length <= 22 &&
                                                    availablechannelscount > 0);

            // Deleting needs at least one checked row and no new row being edited.
            var candeletedevices = this.WhenAnyValue(x => x.IsControlInEditMode, x => x.CheckableDeviceChannels.CheckedCount, (editing, count) => !editing && count > 0);
            // Row selection is offered only while no new row is being edited.
            isdeviceselectionenabledpropertyhelper = this.WhenAnyValue(x => x.IsDeviceListChannelEditing, c => !c)
               .ToProperty(this, x => x.IsDeviceListChannelAndMeasurementSelectionEnabled, deferSubscription: false);
            // Add mode can be entered only when not already editing, so the command adds at most
            // one new row at a time.
            var canentereditmode = this.WhenAnyValue(x => x.IsControlInEditMode, editing => !editing);

            Refresh = ReactiveCommand.CreateFromTask(ExecuteRefreshAsync);
            EnterDeviceChannelAddMode = ReactiveCommand.Create(ExecuteEnterDeviceChannelAddMode, canentereditmode);
            CancelDeviceChannelAddMode = ReactiveCommand.Create(ExecuteCancelDeviceChannelMode);
            // The bool argument asks for another new row to be opened after a successful save.
            SaveNewDeviceChannel = ReactiveCommand.CreateFromTask<bool>(ExecuteSaveNewDeviceChannelAsync);
            SaveMultipleDeviceChannels = ReactiveCommand.CreateFromTask(ExecuteSaveMultipleDeviceChannelsAsync, issavemultipleenabled);
            DeleteDeviceChannels = ReactiveCommand.CreateFromTask(ExecuteDeleteDeviceChannelsAsync, candeletedevices);

            // Keeps canenterdevicechanneladdmode current for the synchronous check in
            // ExecuteSaveNewDeviceChannelAsync.
            this.WhenAnyObservable(x => x.EnterDeviceChannelAddMode.CanExecute).Subscribe(x => canenterdevicechanneladdmode = x).DisposeWith(disposables);
          
        }

        /// <summary>
        /// Subscriptions made here are tied to viewDisposable and end when the view deactivates.
        /// The application stream is observed on the thread pool, while row rebuilding is
        /// marshalled to the dispatcher.
        /// </summary>
        protected override void ViewActivated(CompositeDisposable viewDisposable)
        {
            Log.Trace("Entered ViewActivated");
            base.ViewActivated(viewDisposable);

            var network = networkservice.ObservableNetworksCache.WatchValue(networkaddress);
            var application = network.Select(n => n!.ObservableApplicationsCache.Connect()).Switch().ObserveOn(schedulerservice.ThreadPool).WatchValue(applicationaddress);
            // Application becomes readable only from here on, because this is where its helper is
            // created.
            applicationpropertyhelper = application.ToProperty(this, x => x.Application, deferSubscription: false, scheduler: schedulerservice.ThreadPool);

            var channels = application.Select(application => application.ObservableDeviceChannelsCache.Connect()).Switch().WhereNotNull();
            // TransformMany flattens the channel caches of all devices into one stream keyed by
            // channel Address. ChangeKey then re-keys it to (ParentAddress, Address), so channel 0
            // on device 3 and channel 0 on device 5 stay distinct as (3,0) and (5,0).
            var channelcachekeychange = channels.TransformMany(p => p.ObservableChannelsCache, c => c.Address).ChangeKey((p) => (p.ParentAddress, p.Address));
            // Changes arriving within 0.2 s of each other trigger a single rebuild. The change
            // set's content is ignored, because every row is rebuilt from the current caches.
            channelcachekeychange.Transform((channel) => channel).Throttle(TimeSpan.FromSeconds(0.2), schedulerservice.Dispatcher).ObserveOn(schedulerservice.Dispatcher).Subscribe((x) =>
            {
                RefreshDeviceData();
            }).DisposeWith(viewDisposable);

            Log.Trace("Exited ViewActivated");
        }
     
        #region Properties

        public string Title => titlepropertyhelper.Value;

        public string DeviceListChannelAndMeasurementsTitle => Networks.DeviceChannelAndMeasurementsTitle;

        /// <summary>
        /// Inverse of IsDeviceListChannelEditing.
        /// </summary>
        public bool IsDeviceListChannelAndMeasurementSelectionEnabled => isdeviceselectionenabledpropertyhelper.Value;
        public bool IsControlInEditMode => iscontrolineditmodehelper.Value;

        public bool IsDeviceListChannelEditing
        {
            get => isdevicechannelediting;
            set => this.RaiseAndSetIfChanged(ref isdevicechannelediting, value);
        }

        public SortParameterData<BaseDeviceChannelMeasurementRowModel> DeviceChannelsSortParameters { get; private set; }

        /// <summary>
        /// Value of whatever helper isaddmultiplepopupclosedhelper holds at the time of reading.
        /// </summary>
        public bool IsAddMultiplePopupClosed => isaddmultiplepopupclosedhelper.Value;

        public string? AddMultipleDevicePreviewName => addmultipledevicepreviewhelper.Value;

        public string? AddMultipleChannelPreviewName => addmultiplechannelspreviewhelper.Value;

        public IObservableCollection<StringKeyValueSelectionPair> AvailableDeviceChannels
        {
            get => availabledevicechannels;
            private set { this.RaiseAndSetIfChanged(ref availabledevicechannels, value); }
        }

        internal ISchedulerService SchedulerService { get => schedulerservice; }

        /// <summary>
        /// Reading this before ViewActivated has run finds no helper yet.
        /// </summary>
        public Application? Application => applicationpropertyhelper.Value;
        public IObservableCollection<BaseDeviceChannelMeasurementRowModel> DeviceChannels 
        {
            get => devicechannels;
            private set => this.RaiseAndSetIfChanged(ref devicechannels, value);
        }

        public CheckableItemGroup<BaseDeviceChannelMeasurementRowModel> CheckableDeviceChannels
        {
            get => checkabledevicechannels;
            private set
            {
                this.RaiseAndSetIfChanged(ref checkabledevicechannels, value);
            }
        }

        /// <summary>
        /// Fixed range 0 to 254, used to find the first unused device address.
        /// </summary>
        public IEnumerable<int> AddMultipleAvailableDeviceAddresses { get; }

        /// <summary>
        /// Set by RefreshChannelsData from a lookup of the start address. It decides whether
        /// SaveMultipleDeviceChannels adds to an existing device or creates one.
        /// </summary>
        public bool AddMultipleDeviceExists
        {
            get => addmultipledeviceexist;
            set { this.RaiseAndSetIfChanged(ref addmultipledeviceexist, value); }
        }

        public string AddMultipleDeviceName
        {
            get => addmultipledevicename;
            set { this.RaiseAndSetIfChanged(ref addmultipledevicename, value); }
        }

        public string AddMultipleDeviceNamePrefix
        {
            get => addmultipledevicenameprefix;
            set { this.RaiseAndSetIfChanged(ref addmultipledevicenameprefix, value); }
        }

        /// <summary>
        /// A change triggers RefreshChannelsData through the constructor subscription and
        /// re-targets the ExistingChannels pipeline.
        /// </summary>
        public int AddMultipleDeviceStartAddress
        {
            get => addmultipledevicesstartaddress;
            set { this.RaiseAndSetIfChanged(ref addmultipledevicesstartaddress, value); }
        }

        public IEnumerable<int> AddMultipleAvailableChannelAddresses
        {
            get => addmultiplechannelsstartaddresses;
            set { this.RaiseAndSetIfChanged(ref addmultiplechannelsstartaddresses, value); }
        }

        /// <summary>
        /// Set to -1 by RefreshChannelsData when the selected device has no free channel address.
        /// </summary>
        public int AddMultipleChannelStartAddress
        {
            get => addmultiplechannelsstartaddress;
            set { this.RaiseAndSetIfChanged(ref addmultiplechannelsstartaddress, value); }
        }

        public int AddMultipleChannelCount
        {
            get => addmultiplechannelcount;
            set { this.RaiseAndSetIfChanged(ref addmultiplechannelcount, value); }
        }

        public string AddMultipleChannelNamePrefix
        {
            get => addmultiplechannelnameprefix;
            set { this.RaiseAndSetIfChanged(ref addmultiplechannelnameprefix, value); }
        }

        public ReadOnlyObservableCollection<Channel> ExistingChannels
        {
            get => existingchannels;
            private set
            {
                this.RaiseAndSetIfChanged(ref existingchannels, value);
            }
        }

        public int AddMultipleChannelsAvailableCount
        {
            get => addmultiplechannelsavailablecount;
            set { this.RaiseAndSetIfChanged(ref addmultiplechannelsavailablecount, value); }
        }

        public int AddMultipleTimeoutPeriod
        {
            get => addmultipletimeoutperiod;
            set { this.RaiseAndSetIfChanged(ref addmultipletimeoutperiod, value); }
        }

        public string AddMultipleUnitCode
        {
            get => addmultipleunitcode;
            set { this.RaiseAndSetIfChanged(ref addmultipleunitcode, value); }
        }

        public ReactiveCommand<Unit, Unit> Refresh { get; private set; }


        /// <summary>
        /// Reloads the application's devices, then moves the start address to the first device
        /// address with no device. With devices at 0, 1 and 2, the start address becomes 3. If
        /// every address is taken, FirstOrDefault yields 0. Failures are logged and shown as an
        /// error dialog.
        /// </summary>
        private async Task ExecuteRefreshAsync()
        {
            Log.Trace("Entered ExecuteRefreshAsync");
            try
            {
                await networkservice.LoadDeviceChannelsForApplicationAsync(networkaddress, applicationaddress);
                AddMultipleDeviceStartAddress = AddMultipleAvailableDeviceAddresses.FirstOrDefault(x => networkservice.LookupDevice(networkaddress, applicationaddress, x) == null);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await dialogservice.ShowErrorDialogAsync(Common.Refresh, Networks.Error_LoadDevice);
            }
            finally
            {
                Log.Trace("Exited ExecuteRefreshAsync");
            }
        }

        public ReactiveCommand<Unit, Unit> DeleteDeviceChannels { get; private set; }
        /// <summary>
        /// Asks for confirmation, then deletes the checked rows grouped by device, with one
        /// DeleteChannelsAsync call per device. Afterwards it moves the start address to the first
        /// free device address and forces a popup refresh.
        /// </summary>
        private async Task ExecuteDeleteDeviceChannelsAsync()
        {
            Log.Trace("Entered ExecuteDeleteDeviceChannelsAsync");
            try
            {
                // Only a Yes reason proceeds. A null result or any other reason leaves everything
                // unchanged.
                var res = await dialogservice.ShowConfirmationDialogAsync(deletedevicechannelcaption, deletedevicechannelmessage, DialogButton.OKCancel);
                if (res?.Reason == DialogReason.Yes)
                {
                    // Checked rows (2,0), (2,1) and (4,7) become {2: [0,1], 4: [7]}, which means
                    // two delete calls.
                    var addresses = DeviceChannels
                        .Where(device => device.IsChecked)
                        .Select(device => (device.DeviceID, device.ChannelID))
                        .GroupBy(x => x.DeviceID)
                        .ToDictionary(g => g.Key, g => g.Select(x => x.ChannelID));

                    foreach (var address in addresses)
                    {
                        if(!IsBusy)
                        {
                            // IsBusy is raised before the first network call and is cleared in the
                            // catch if any call throws.
                            IsBusy = true;
                        }
                        await networkservice.DeleteChannelsAsync(networkaddress, applicationaddress, address.Key, address.Value);
                    }

                    //Set add multiple device to the first available one
                    AddMultipleDeviceStartAddress = AddMultipleAvailableDeviceAddresses.FirstOrDefault(x => networkservice.LookupDevice(networkaddress, applicationaddress, x) == null);
                    //Force a refresh
                    RefreshAddMultipleDeviceChannelsData(null);
                }
            }
            catch (Exception ex)
            {
                IsBusy = false;
                Log.Error(ex);
                await dialogservice.ShowErrorDialogAsync(Networks.Confirmation_DeleteDevicesCaption, Networks.Error_DeleteDevice);
            }
            finally
            {
                Log.Trace("Exited ExecuteDeleteDeviceChannelsAsync");
            }
        }
        public ReactiveCommand<bool, Unit> SaveNewDeviceChannel { get; private set; }
        /// <summary>
        /// Validates the single new row and, when all four validations pass, creates the channel
        /// with TimeoutPeriod and UnitCode custom properties. It then leaves add mode and, if asked
        /// and allowed, opens a fresh new row. Otherwise it shows every validation error in one
        /// warning.
        /// </summary>
        private async Task ExecuteSaveNewDeviceChannelAsync(bool addanother)
        {
            // Add mode puts at most one NewDeviceChannelMeasurementRowModel in the list, and with
            // none present the method does nothing.
            var newitem = DeviceChannels.FirstOrDefault(c => c is NewDeviceChannelMeasurementRowModel);
            if (newitem is NewDeviceChannelMeasurementRowModel model)
            {
                // The Validate calls fill the validation objects checked next, so they must come
                // before the IsValid test.
                model.Validate(nameof(model.DeviceID));
                model.Validate(nameof(model.DeviceName));
                model.Validate(nameof(model.ChannelID));
                model.Validate(nameof(model.ChannelName));

                if (model.NameValidation.IsValid && model.AddressValidation.IsValid && model.ChannelNameValidation.IsValid && model.ChannelAddressValidation.IsValid)
                {
                    var customProperties = new List<CustomProperty>();
                    // Iterates the shared list of measurement custom property names. Only the
                    // names "TimeoutPeriod" and "UnitCode" produce an entry, and null names are
                    // skipped.
                    foreach (string custom in CBusConstants.MeasurementChannelCustomProperties)
                    {
                        if (custom is null)
                            continue;

                        if ("TimeoutPeriod" == custom)
                        {
                            customProperties.Add(new CustomProperty { Name = custom, Value = model.TimeoutPeriod.ToString() });
                        }

                        if ("UnitCode" == custom)
                        {
                            customProperties.Add(new CustomProperty { Name = custom, Value = model.UnitCode });
                        }
                    }

                    await networkservice.CreateDeviceChannelAsync(networkaddress, applicationaddress, model.DeviceID, model.DeviceName, model.ChannelID, model.ChannelName, customProperties);
                    // The new row is removed before optionally adding another, so the next row
                    // starts from the default names.
                    ExecuteCancelDeviceChannelMode();

                    if (addanother && canenterdevicechanneladdmode)
                    {
                        EnterDeviceChannelAddMode.Execute().Subscribe().DisposeWith(disposables);
                    }
                }
                else
                {
                    // One bullet line per error, grouped in the order device address, device name,
                    // channel address and channel name, with groups separated by CRLF.
                    var errormessage = string.Join("\r\n", model.AddressValidation.Errors.Select(e => Common.Bulletin + " " + e)) + "\r\n" +
                                       string.Join("\r\n", model.NameValidation.Errors.Select(e => Common.Bulletin + " " + e)) + "\r\n" +
                                       string.Join("\r\n", model.ChannelAddressValidation.Errors.Select(e => Common.Bulletin + " " + e)) + "\r\n" +
                                       string.Join("\r\n", model.ChannelNameValidation.Errors.Select(e => Common.Bulletin + " " + e));

                    await dialogservice.ShowWarningDialogAsync(Networks.Group_ValidationFailedCaption, errormessage);
                }
            }
        }
        public ReactiveCommand<Unit, Unit> EnterDeviceChannelAddMode { get; private set; }
        private void ExecuteEnterDeviceChannelAddMode()
        {
            // The new row goes straight into the displayed collection, not into the source cache,
            // so cache rebuilds do not produce it.
            devicechannelsobservablecollection.Add(new NewDeviceChannelMeasurementRowModel(networkaddress, applicationaddress, defaultdevicename, defaultchannelname, schedulerservice, networkservice));
            IsDeviceListChannelEditing = true;
        }

        public ReactiveCommand<Unit, Unit> CancelDeviceChannelAddMode { get; private set; }
        private void ExecuteCancelDeviceChannelMode()
        {
            IsDeviceListChannelEditing = false;
            // Removes every new row and clears editing, which re-enables selection, deletion and
            // entering add mode.
            devicechannelsobservablecollection.RemoveAll(x => x is NewDeviceChannelMeasurementRowModel);
        }

        public ReactiveCommand<Unit, Unit> SaveMultipleDeviceChannels { get; private set; }
        /// <summary>
        /// Builds up to AddMultipleChannelCount channels on the device at the start address. For an
        /// existing device it skips the device's taken addresses and avoids its channel names. For
        /// a new device it first makes the device name unique among the application's device names.
        /// Everything is sent in one CreateMultipleChannelsAsync call, followed by a forced popup
        /// refresh.
        /// </summary>
        private async Task ExecuteSaveMultipleDeviceChannelsAsync()
        {
            try
            {
                var device = new DeviceChannel { Address = AddMultipleDeviceStartAddress, Name = AddMultipleDeviceNamePrefix};
                var existingnames = new HashSet<string>();
                var existingaddresses = new HashSet<int>();
                if (AddMultipleDeviceExists)
                {
                    // Replaces the placeholder device with the real one, so the typed prefix is
                    // not applied to an existing device.
                    device = networkservice.LookupDevice(networkaddress, applicationaddress, AddMultipleDeviceStartAddress);
                    existingaddresses = new HashSet<int>(device.ObservableChannelsCache.Keys);
                    existingnames = new HashSet<string>(device.ObservableChannelsCache.Items.Select(channel => channel.Name));
                }
                else
                {
                    var devicename = new HashSet<string>(AvailableDeviceChannels.Select(x => x.DisplayValue));
                    device.Name = CBusUtilities.GetOrCreateUniqueName(device.Address, device.Name, devicename);
                }
                int address = AddMultipleChannelStartAddress;
                var channels = new List<Channel>();
                var customs = new List<CustomProperty>() { 
                    new CustomProperty("TimeoutPeriod", AddMultipleTimeoutPeriod.ToString()),
                    new CustomProperty("UnitCode", AddMultipleUnitCode),
                };
                // One CustomProperties instance is built and shared by every channel in this
                // batch.
                var customProperties = new CustomProperties();
                customProperties.UpdateCustomproperties(customs, new CustomPropertyCoreEqualityComparer());

                // Start 2, count 3 and taken addresses {3,4} give channel 2 first. The address
                // then becomes 3, and the while loop skips 3 and 4 to give 5, then 6. New
                // addresses are not added to existingaddresses, but the address only increases, so
                // none repeats.
                for(int i = 0; i < AddMultipleChannelCount; i++, address++)
                {
                    //Increment address until an available one is found
                    while(existingaddresses.Contains(address))
                    {
                        address++;
                    }

                    //Address validation
                    if (address > 254)
                        break;

                    //Name validation
                    var name = CBusUtilities.GetOrCreateUniqueName(address, AddMultipleChannelNamePrefix, existingnames);

                    //Add new channel
                    channels.Add(new Channel(device.Address) { Address = address, Name = name, CustomProperties = customProperties });
                    // Recording each new name keeps later channels in the same batch from
                    // receiving the same name.
                    existingnames.Add(name);
                }

                // IsBusy is raised only when at least one channel was built, but the network call
                // below runs either way.
                if(channels.Any() && !IsBusy)
                {
                    IsBusy = true;
                }

                //Save data to the network
                await networkservice.CreateMultipleChannelsAsync(networkaddress, applicationaddress, device, channels);
                //Force a refresh
                RefreshAddMultipleDeviceChannelsData(null);
            }
            catch (Exception ex)
            {
                // A failure clears IsBusy, logs the error and shows an error dialog without
                // rethrowing.
                IsBusy = false;
                Log.Error(ex);
                await dialogservice.ShowErrorDialogAsync(Common.Error, Networks.Error_FailedToCreateDevices);
            }
            finally
            {
                Log.Trace("Exited RefreshAddMultipleDeviceChannelsData");
            }
        }
        #endregion Properties

        #region Methods

        /// <summary>
        /// Rebuilds one row model per channel of every device in Application. Clear and AddOrUpdate
        /// run inside a single Edit, so subscribers receive one change set, and DisposeMany
        /// downstream disposes the replaced rows.
        /// </summary>
        private void RefreshDeviceData()
        {
            Log.Trace("Entered RefreshDeviceData");
            IsBusy = true;
            try
            {
                // Relies on Application, which exists once ViewActivated has run. This method is
                // reached only from the pipeline set up there.
                var devices = Application.ObservableDeviceChannelsCache.Items.SelectMany(device => device.ObservableChannelsCache.Items);
                var rowmodels = devices.Select(channel => new DeviceChannelMeasurementRowModel(networkaddress, applicationaddress, channel, schedulerservice, projectservice, networkservice) as BaseDeviceChannelMeasurementRowModel);
                devicechannelmeasurementsourcecache.Edit(cache =>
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
                Log.Trace("Exited RefreshDeviceData");
            }
        }

        /// <summary>
        /// Strips the marker prefix and returns parsed data only when the text starts with
        /// "measurement". Other text gives null, and so does any exception from parsing, which is
        /// logged with the raw line. The Filter in the constructor drops these nulls.
        /// </summary>
        private MeasurementLogData? OnApplicationLogRecieved(string appLog)
        {
            try
            {
                string response = TrimResponse(appLog);
                bool logIsMeasurement = response.StartsWith("measurement");
                if (!logIsMeasurement) return null;
                return new MeasurementLogData(response);

            }
            catch (Exception e)
            {
                Log.Error(e, "Application Log recieved: " + appLog);
                return null;
            }
        }

        /// <summary>
        /// TrimStart treats its arguments as a set of characters, so after a "#s#" start it removes
        /// every leading '#' or 's'. For example, "#s# measurement 1" becomes " measurement 1", and
        /// Trim then leaves "measurement 1". Other strings lose only their leading '#' characters
        /// before trimming.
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
        /// A null change set marks a forced refresh after a save or delete. In that case the
        /// suggested count and both prefixes are reset as well. Throttled cache changes pass a
        /// non-null set and only refresh the address data.
        /// </summary>
        private void RefreshAddMultipleDeviceChannelsData(IChangeSet<BaseDeviceChannelMeasurementRowModel, ValueTuple<int, int>>? obj)
        {
            Log.Trace("Entered RefreshAddMultipleDeviceChannelsData");
            try
            {
                RefreshChannelsData(AddMultipleDeviceStartAddress);
                //Update the fields only on a forced refresh
                if(obj == null)
                {
                    // The suggested count is the smaller of the free addresses and the default.
                    // With 7 free addresses it is 7, and with 100 free it is 20.
                    AddMultipleChannelCount = AddMultipleChannelsAvailableCount < DefaultMultipleCount ? AddMultipleChannelsAvailableCount : DefaultMultipleCount;
                    AddMultipleDeviceNamePrefix = Networks.DeviceChannel_DeviceNamePrefix;
                    AddMultipleChannelNamePrefix = Networks.DeviceChannel_ChannelNamePrefix;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                // Errors are shown rather than rethrown, because an exception escaping a
                // subscriber would end the throttled subscription that calls this method.
                dialogservice.ShowCustomDialog(Common.Error, Common.Error, Networks.Error_RefreshingAddMultipleData, new DialogButton[1], DialogButton.Ok, DialogType.Error);
            }
            finally
            {
                Log.Trace("Exited RefreshAddMultipleDeviceChannelsData");
            }
        }

        /// <summary>
        /// Registers eight sort options, each with a tie-breaker, and selects the first one, device
        /// ID ascending then channel ID.
        /// </summary>
        private void ConfigureDeviceChannelsSortParameters()
        {
            DeviceChannelsSortParameters.Add(new SortContainer<BaseDeviceChannelMeasurementRowModel>(DeviceChannelsSortParameters, Networks.Sort_DeviceIDAscending,
                SortExpressionComparer<BaseDeviceChannelMeasurementRowModel>.Ascending(m => m.DeviceID).ThenByAscending(m => m.ChannelID)));
            DeviceChannelsSortParameters.Add(new SortContainer<BaseDeviceChannelMeasurementRowModel>(DeviceChannelsSortParameters, Networks.Sort_DeviceIDDescending,
                SortExpressionComparer<BaseDeviceChannelMeasurementRowModel>.Descending(m => m.DeviceID).ThenByAscending(m => m.ChannelID)));
            DeviceChannelsSortParameters.Add(new SortContainer<BaseDeviceChannelMeasurementRowModel>(DeviceChannelsSortParameters, Networks.Sort_DeviceNameAscending,
                SortExpressionComparer<BaseDeviceChannelMeasurementRowModel>.Ascending(m => m.DeviceName).ThenByAscending(m => m.DeviceID)));
            DeviceChannelsSortParameters.Add(new SortContainer<BaseDeviceChannelMeasurementRowModel>(DeviceChannelsSortParameters, Networks.Sort_DeviceNameDescending,
                SortExpressionComparer<BaseDeviceChannelMeasurementRowModel>.Descending(m => m.DeviceName).ThenByAscending(m => m.DeviceID)));
            DeviceChannelsSortParameters.Add(new SortContainer<BaseDeviceChannelMeasurementRowModel>(DeviceChannelsSortParameters, Networks.Sort_ChannelIDAscending,
                SortExpressionComparer<BaseDeviceChannelMeasurementRowModel>.Ascending(m => m.ChannelID).ThenByAscending(m => m.DeviceID)));
            DeviceChannelsSortParameters.Add(new SortContainer<BaseDeviceChannelMeasurementRowModel>(DeviceChannelsSortParameters, Networks.Sort_ChannelIDDescending,
                SortExpressionComparer<BaseDeviceChannelMeasurementRowModel>.Descending(m => m.ChannelID).ThenByAscending(m => m.DeviceID)));
            DeviceChannelsSortParameters.Add(new SortContainer<BaseDeviceChannelMeasurementRowModel>(DeviceChannelsSortParameters, Networks.Sort_ChannelNameAscending,
                SortExpressionComparer<BaseDeviceChannelMeasurementRowModel>.Ascending(m => m.ChannelName).ThenByAscending(m => m.DeviceID)));
            DeviceChannelsSortParameters.Add(new SortContainer<BaseDeviceChannelMeasurementRowModel>(DeviceChannelsSortParameters, Networks.Sort_ChannelNameDescending,
                SortExpressionComparer<BaseDeviceChannelMeasurementRowModel>.Descending(m => m.ChannelName).ThenByAscending(m => m.DeviceID)));

            // Setting SelectedItem provides the first comparer for the Sort in the constructor.
            DeviceChannelsSortParameters.SelectedItem = DeviceChannelsSortParameters.SortItems.FirstOrDefault();
        }

        /// <summary>
        /// An existing device offers its free channel addresses from the network service, and an
        /// unknown address offers 0 to 254. For example, free addresses {9,1,3} give a count of 3
        /// and a start address of 1. A new device gives a count of 255 and a start address of 0.
        /// </summary>
        private void RefreshChannelsData(int deviceid)
        {
            DeviceChannel device = networkservice.LookupDevice(networkaddress, applicationaddress, deviceid);
            AddMultipleDeviceExists = device != null;
            AddMultipleDeviceName = AddMultipleDeviceExists ? device.Name : string.Empty;
            AddMultipleAvailableChannelAddresses = AddMultipleDeviceExists ? networkservice.GetAvailableChannelAddresses(networkaddress, applicationaddress, deviceid) : Enumerable.Range(0, 255);

            // The sequence is enumerated here and again when choosing the start address.
            int availableaddresses = AddMultipleAvailableChannelAddresses.Count();
            AddMultipleChannelsAvailableCount = availableaddresses;
            //If there are no available channel addresses available, we just set -1.  
            AddMultipleChannelStartAddress = availableaddresses == 0 ? -1 : AddMultipleAvailableChannelAddresses.OrderBy(x => x).FirstOrDefault();
        }

        /// <summary>
        /// Address 255 is shown with the unassigned label instead of the device name. Either way,
        /// the address text is the selected value.
        /// </summary>
        private static StringKeyValueSelectionPair ToAvailableDeviceChannelItem(DeviceChannel device)
        {
            return device?.Address switch
            {
                255 => new StringKeyValueSelectionPair { DisplayValue = Networks.DaliDeviceWorkspace_Unassigned, SelectedValue = device.Address.ToString() },
                _ => new StringKeyValueSelectionPair { DisplayValue = device?.Name, SelectedValue = device.Address.ToString() },
            };
        }

        #endregion Methods
        #region Cleanup

        /// <summary>
        /// Disposes the constructor subscriptions only when called with disposing set, then always
        /// lets the base class clean up once.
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
        #endregion Cleanup
    }
}
