/*
 * Presents the test groups and sub-channel device rows of one application on one network, and runs
 * the commands that add, edit, delete, copy and paste groups and add or delete sub-channels. The
 * constructor watches the network service's caches down to this application. Group rows are bound
 * into one collection. Device rows are kept in a keyed source cache, filtered by the checked
 * groups and sorted by the chosen comparer. ViewActivated rebuilds that cache whenever the
 * sub-channel tree changes. The Refresh* methods recompute the "add multiple" form state after
 * each change, and constructor subscriptions are released together in Dispose.
 */
using static Splat.DependencyResolverMixins;
using ActiproSoftware.Windows.Controls.Grids;
using DynamicData;
using DynamicData.Aggregation;
using DynamicData.Binding;
using ReactiveUI;
using IxneNor.CBus.Commission.Classes;
using IxneNor.CBus.Core;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using IxneNor.CBus.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Documents;

namespace IxneNor.CBus.Commission.ViewModels
{
    #region [Type: EmergencyAndExitLightingApplicationViewModel]

    /// <summary>
    /// Relies on BaseViewModel for Log, IsBusy, the ViewActivated hook and the Dispose pattern, all
    /// of which are used or overridden below.
    /// </summary>
    public class EmergencyAndExitLightingApplicationViewModel : BaseViewModel
    {
        #region [Member: Constants]

        /// <summary>
        /// Caps the initial "add multiple" count for groups and sub-channels, and also seeds their
        /// backing fields before the first refresh. For example, with 7 free group addresses the
        /// reset branch sets the count to 7; with 40 free addresses it sets it to 20.
        /// </summary>
        private const int DefaultMultipleCount = 20;
        /// <summary>
        /// Only seeds the group start address; RefreshAddMultipleGroupsData overwrites it during
        /// construction with the lowest free address, or -1 when none is free.
        /// </summary>
        private const int DefaultMultipleStartAddress = 0;

        #endregion

        #region [Member: Declarations]

        private readonly ISchedulerService schedulerservice;
        private readonly INetworkService networkservice;
        private readonly IProjectService projectservice;
        private readonly IDialogService dialogservice;

        /// <summary>
        /// Fixed for the lifetime of the view model; every lookup, create, delete and clipboard
        /// call to the network service is scoped by this network and application pair.
        /// </summary>
        protected readonly int networkaddress;
        protected readonly int applicationaddress;

        /// <summary>
        /// Holds the constructor's pipeline and command subscriptions and is disposed once in
        /// Dispose. Subscriptions made in ViewActivated go to the view's own disposable instead, so
        /// they end when the view deactivates.
        /// </summary>
        private readonly System.Reactive.Disposables.CompositeDisposable disposables = new CompositeDisposable();
        private bool disposed;

        /// <summary>
        /// Both popup helpers start from a default value of true, so the matching popup-closed
        /// properties read true until something replaces these internal helpers.
        /// </summary>
        internal ObservableAsPropertyHelper<bool> isaddmultiplegroupspopupclosedhelper = ObservableAsPropertyHelper<bool>.Default(true);
        internal ObservableAsPropertyHelper<bool> isaddmultipledevicespopupclosedhelper = ObservableAsPropertyHelper<bool>.Default(true);

        private ObservableAsPropertyHelper<int> groupcountpropertyhelper;
        private ObservableAsPropertyHelper<string> grouptitlepropertyhelper;
        private ObservableAsPropertyHelper<int> devicecountpropertyhelper;
        private ObservableAsPropertyHelper<string> devicestitlepropertyhelper;
        private ObservableAsPropertyHelper<string> addmultiplegroupspreviewhelper;
        private ObservableAsPropertyHelper<string> addmultipledevicepreviewhelper;
        private ObservableAsPropertyHelper<string> addmultiplechannelspreviewhelper;
        private ObservableAsPropertyHelper<string> addmultiplesubchannelspreviewhelper;
        private ObservableAsPropertyHelper<bool> istestgroupselectionenabledhelper;
        private ObservableAsPropertyHelper<bool> isdeviceselectionenabledhelper;
        private ObservableAsPropertyHelper<bool> isgroupaddressavailablehelper;

        private ReadOnlyObservableCollection<Channel> observableaddmultiplechannels;
        private ReadOnlyObservableCollection<SubChannel> observableaddmultiplesubchannels;

        /// <summary>
        /// Keyed by (DeviceID, ChannelID, SubChannelID), so each sub-channel yields one row and
        /// AddOrUpdate with an existing triple replaces the old row instead of adding a duplicate.
        /// </summary>
        private SourceCache<BaseDeviceEELRowModel, (int, int, int)> eelsourcecache = new SourceCache<BaseDeviceEELRowModel, (int, int, int)>(row => (row.DeviceID, row.ChannelID, row.SubChannelID));

        /// <summary>
        /// Caches the latest CanExecute value of EnterGroupAddMode, fed by a constructor
        /// subscription, so ExecuteSaveNewGroupAsync can check it synchronously before re-entering
        /// add mode.
        /// </summary>
        private bool canentergroupaddmode;

        /// <summary>
        /// Builds a sub-channel name from a prefix and an address. A null or empty prefix gives the
        /// bare address, for example (null, 5) gives "5", while ("X", 5) gives "X_5". The same
        /// format drives AddMultipleSubChannelPreviewName.
        /// </summary>
        private Func<string, int, string> subchannelname = (subchannelnameprefix, startaddress) => string.IsNullOrEmpty(subchannelnameprefix) ? $"{startaddress}" : $"{subchannelnameprefix}_{startaddress}";

        #endregion

        #region [Constructor]

        /// <summary>
        /// Each service argument is optional; a null one is resolved from the Splat locator, so
        /// callers can inject their own instances. The caches must exist before the pipelines below
        /// are built, because every pipeline starts from networkservice.
        /// </summary>
        public EmergencyAndExitLightingApplicationViewModel(int networkaddr, int applicationaddr, INetworkService networksvc = null, IProjectService projectsvc = null, IDialogService dialogsvc = null, ISchedulerService schedulersvc = null)
        {
            this.networkaddress = networkaddr;
            this.applicationaddress = applicationaddr;
            this.networkservice = networksvc ?? Splat.Locator.Current.GetService<INetworkService>();
            this.projectservice = projectsvc ?? Splat.Locator.Current.GetService<IProjectService>();
            this.dialogservice = dialogsvc ?? Splat.Locator.Current.GetService<IDialogService>();
            this.schedulerservice = schedulersvc ?? Splat.Locator.Current.GetService<ISchedulerService>();
            // The paste handler receives the same service instances as this view model, so pasted
            // groups go through the same caches the pipelines watch.
            this.PasteHandler = new Classes.PasteHandler(this.projectservice, this.networkservice, this.dialogservice, this.schedulerservice);
            // Preloading is started without awaiting, so the pipelines below are built to react
            // when the caches fill in later rather than reading them once.
            this.networkservice.PreLoadCacheForApplicationAsync(this.networkaddress, this.applicationaddress);

            #region Header Properties & Context

            // Watches the network by address, switches to its applications cache and watches this
            // application. Switch drops the old applications cache whenever the network object is
            // replaced, so the stream always emits the current Application object.
            var application_source = this.networkservice.ObservableNetworksCache
                .WatchValue(this.networkaddress)
                .Select(n => n.ObservableApplicationsCache.Connect())
                .Switch()
                .WatchValue(this.applicationaddress);

            //  Application Title
            this.titlepropertyhelper = application_source
                .Select(a => $"{a.Name} - {this.applicationaddress}")
                .ToProperty(this, x => x.Title);

            #endregion

            #region [Group Management Properties]

            //  Backing Collection - Raw
            this.Groups = groupsobservablecollection;
            // The checkable wrapper tracks the raw group collection, not the Groups property, so
            // it keeps tracking the bound rows even while Groups points at the add-mode copy.
            this.checkablegroups = new CheckableItemGroup<BaseTestGroupRowModel>(this.groupsobservablecollection);

            //  Device Filtering by selected Test Groups
            var filterSelector = this.WhenAnyValue(x => x.CheckableGroups, x => x.CheckableGroups.SelectedItems, x => x.CheckableGroups.CheckedCount, (checkable, items, count) => items)
                .Throttle(TimeSpan.FromSeconds(0.2), this.schedulerservice.Dispatcher)
                .Select(BuildFilter);

            //  Available Test Groups
            var group_source = application_source.Select(application => application.ObservableGroupsCache.Connect()).Switch();
            // Exposes the same instance that the next pipeline binds into. Unlike Groups it keeps
            // the group at address 255, which ToAvailableTestGroupItem shows under the unassigned
            // label.
            this.AvailableTestGroups = groupsavailablecollection;

            // Every group of the application becomes a display/value pair. The list feeds test
            // group choices and the check in RefreshAddMultipleDeviceChannelsData that keeps
            // AddMultipleTestGroupAddress valid.
            group_source
                .Transform(group => ToAvailableTestGroupItem(group))
                .Bind(this.groupsavailablecollection)
                .Subscribe()
                .DisposeWith(this.disposables);

            //  Available TestModes
            this.AvailableTestModes = new ObservableCollectionExtended<KeyValueSelectionPair>();

            //  Sorting - Start
            this.GroupSortParameters = new SortParameterData<BaseTestGroupRowModel>();
            // Must run before the comparer observable is built: it sets SelectedItem to the first
            // entry, so the first value WhenAnyValue emits is a real sort item and reading
            // o.Comparer does not hit a null item.
            this.ConfigureGroupSortParameters();
            // Each time the user picks another sort item, its comparer is emitted and the Sort
            // operator below re-sorts the bound group rows.
            var groupsortcomparer = this.WhenAnyValue(x => x.GroupSortParameters.SelectedItem).Select(o => o.Comparer);

            this.DeviceSortParameters = new SortParameterData<BaseDeviceEELRowModel>();
            // Same ordering rule as for groups: SelectedItem is set here before the device
            // comparer observable reads it.
            this.ConfigureDeviceSortParameters();
            var sorting = this.WhenAnyValue(x => x.DeviceSortParameters.SelectedItem).Select(o => o.Comparer);

            //  Test Groups
            group_source
                .Filter(group => group.Address != 255)
                .Transform(group => (BaseTestGroupRowModel)new TestGroupRowModel(this.networkaddress, this.applicationaddress, group, this.schedulerservice, this.projectservice, this.networkservice))
                .Sort(groupsortcomparer, SortOptimisations.None, 100)
                .Bind(this.groupsobservablecollection)
                .Subscribe(this.RefreshAddMultipleGroupsData)
                .DisposeWith(this.disposables);

            // Counts groups with the same address-255 filter as the row pipeline, so GroupCount
            // matches the number of visible group rows. It drives the group title and the 64-group
            // limit.
            this.groupcountpropertyhelper = group_source
                .Filter(group => group.Address != 255)
                .Count()
                .ToProperty(this, x => x.GroupCount);

            // Re-formats the title whenever the count changes; GetGroupsTitle reads the GroupCount
            // property rather than the emitted value.
            this.grouptitlepropertyhelper = this.WhenAnyValue(x => x.GroupCount)
                .Select(g => this.GetGroupsTitle())
                .ToProperty(this, x => x.GroupTitle);

            // True while fewer than 64 groups exist; for example 63 gives true and 64 gives false,
            // which disables EnterGroupAddMode through its guard.
            this.isgroupaddressavailablehelper = this.WhenAnyValue(x => x.GroupCount)
                .Select(count => count < 64)
                .ToProperty(this, x => x.IsGroupAddressAvailable);

            // Group selection is turned off while a group is being edited or added, and turned
            // back on when IsGroupEditing returns to false.
            this.istestgroupselectionenabledhelper = this.WhenAnyValue(x => x.IsGroupEditing)
                .Select(isediting => isediting == false)
                .ToProperty(this, x => x.IsTestGroupSelectionEnabled);

            this.isdeviceselectionenabledhelper = this.WhenAnyValue(x => x.IsDeviceEditing)
                .Select(isediting => isediting == false)
                .ToProperty(this, x => x.IsDeviceSelectionEnabled);

            // Previews the first name the batch would create, for example name "Test" and start 5
            // give "Test 5", and an empty name gives "5". ExecuteSaveMultipleGroupsAsync uses the
            // same "name address" pattern, but it trims the name and may add a " (n)" suffix.
            this.addmultiplegroupspreviewhelper = this.WhenAnyValue(x => x.AddMultipleGroupsName, x => x.AddMultipleGroupsStartAddress, (grpname, grpstartaddress) => string.IsNullOrEmpty(grpname) ? $"{grpstartaddress}" : $"{grpname} {grpstartaddress}")
                .ToProperty(this, x => x.AddMultipleGroupsPreviewName);

            // The control counts as editing when either groups or devices are being edited. The
            // guards of the add, delete and copy commands all read this combined flag.
            this.iscontrolineditmodehelper = this.WhenAnyValue(x => x.IsGroupEditing, x => x.IsDeviceEditing, (isgroupediting, isdeviceediting) => isgroupediting | isdeviceediting)
                .ToProperty(this, x => x.IsControlInEditMode);

            //  Add Multiple Groups Data
            this.RefreshAddMultipleGroupsData(default);
            // Both calls pass a default change set, which takes each method's reset branch, so the
            // group and sub-channel forms start with their default counts, names, prefixes, light
            // source life and test group 255.
            this.RefreshAddMultipleDeviceChannelsData(default);

            #endregion

            #region [Command Setup]

            //  Refresh
            this.Refresh = ReactiveCommand.CreateFromTask(this.ExecuteRefreshAsync);
            // Assigned before the device-channel pipeline binds into the same instance, so the
            // view sees one collection that fills in as data arrives.
            this.AvailableDeviceChannels = this.devicechannelsavailablecollection;

            //  Selection
            this.groupsobservablecollection.ToObservableChangeSet(g => g.Address)
                .MergeMany(row => row.WhenAnyValue(r => r.IsChecked))
                .Throttle(TimeSpan.FromSeconds(0.2), this.schedulerservice.Dispatcher)
                .Subscribe(_ => this.OnCheckedGroupsChanged())
                .DisposeWith(this.disposables);

            // Besides the per-row IsChecked watch above, any add, remove or reset of the raw group
            // collection also calls OnCheckedGroupsChanged. Both streams are throttled by 0.2 s on
            // the dispatcher, so a burst of changes leads to one call.
            this.groupsobservablecollection.ToObservableChangeSet()
                .Throttle(TimeSpan.FromSeconds(0.2), this.schedulerservice.Dispatcher)  //  To avoid slow selection changes due to UI threading issues
                .Subscribe(_ => this.OnCheckedGroupsChanged())
                .DisposeWith(this.disposables);

            // Emits change sets of the application's devices and switches to the new cache when
            // the application object is replaced. Null emissions are dropped.
            var device_channels_source = application_source.Select(application => application.ObservableDeviceChannelsCache.Connect()).Switch().WhereNotNull();

            //  Device - Device Data 
            device_channels_source
                .Transform(device => ToAvailableDeviceChannelItem(device))
                .Bind(this.devicechannelsavailablecollection)
                .Subscribe()
                .DisposeWith(this.disposables);

            // Exposes the filtered, sorted device collection that the device pipeline binds into.
            this.Devices = this.emergencydeviceobservablecollection;
            // The device pipeline that follows filters the source cache with the predicate rebuilt
            // from the checked groups, sorts it, binds it into this collection and disposes rows
            // as they leave. After a 0.2 s throttle it calls RefreshAddMultipleDeviceChannelsData
            // with a real change set, so prefixes typed by the user are kept.
            this.checkabledevices = new CheckableItemGroup<BaseDeviceEELRowModel>(emergencydeviceobservablecollection);

            //  Devices
            this.eelsourcecache.Connect()
                 .Filter(filterSelector)
                 .Sort(sorting, SortOptimisations.None, 100)
                 .Bind(this.emergencydeviceobservablecollection)
                 .DisposeMany()
                 .Throttle(TimeSpan.FromSeconds(0.2), this.schedulerservice.Dispatcher)
                 .Subscribe(this.RefreshAddMultipleDeviceChannelsData)
                 .DisposeWith(this.disposables);

            //  Count
            this.devicecountpropertyhelper = this.emergencydeviceobservablecollection.ToObservableChangeSet().Count().ToProperty(this, x => x.DeviceCount);

            //  Title
            this.devicestitlepropertyhelper = this.WhenAnyValue(x => x.CheckableGroups, x => x.CheckableGroups.SelectedItems, x => x.CheckableGroups.CheckedCount, x => x.DeviceCount)
                .Select(g => this.GetDevicesTitle(g))
                .ToProperty(this, x => x.DevicesTitle);

            // Add Multiple Devices
            var devicestartaddressobservable = this.WhenAnyValue(x => x.AddMultipleDeviceStartAddress);
            // WhenAnyValue also emits the current value on subscription, so RefreshChannelsData
            // runs once during construction and then on every change of the device start address.
            // Each run resets the channel start address and recomputes the sub-channel
            // availability.
            devicestartaddressobservable.Subscribe(this.RefreshChannelsData).DisposeWith(this.disposables);

            // Restarts the device lookup whenever the application, the device start address or the
            // device channels change, and emits the device at the selected start address.
            // WhereNotNull drops null emissions, so nothing is emitted for a null device.
            var multiplechannels_source = application_source
                .CombineLatest(devicestartaddressobservable)
                .CombineLatest(device_channels_source)
                .DistinctUntilChanged()
                .Select(n =>
                {
                    // The device-channels change set is discarded; it only serves as a trigger so
                    // the lookup is redone when devices are added or removed.
                    var ((application, address), _) = n;
                    return application.ObservableDeviceChannelsCache.WatchValue(address);
                })
                .Switch()
                .WhereNotNull();

            // Switches to the channels of whichever device is currently selected, dropping the
            // previous device's channel stream.
            var multiplechannels_cache = multiplechannels_source
                .Select(device => device.ObservableChannelsCache)
                .Switch()
                .DistinctUntilChanged();

            // Bind(out ...) creates the read-only collection while this call runs, so
            // ExistingChannels can only be assigned after this statement.
            multiplechannels_cache
               .Bind(out this.observableaddmultiplechannels)
               .Subscribe()
               .DisposeWith(this.disposables);
            // Assigned after the Bind above has filled the field; if it came before the Bind,
            // ExistingChannels would be set to null.
            this.ExistingChannels = observableaddmultiplechannels;

            // The channel start address observable is shared by the refresh subscription below and
            // the sub-channel lookup.
            var multiplechannels_startaddressobservable = this.WhenAnyValue(x => x.AddMultipleChannelStartAddress);
            // Skip(1) ignores the value emitted on subscription, because RefreshChannelsData has
            // already computed sub-channel data for the initial channel. Later changes recompute
            // availability for the current device and the new channel.
            multiplechannels_startaddressobservable
                .Skip(1)
                .DistinctUntilChanged()
                .Subscribe(a => this.RefreshSubChannelsData(this.AddMultipleDeviceStartAddress, a))
                .DisposeWith(this.disposables);

            // Mirrors the device lookup one level down: it emits the channel at the selected
            // channel address within the currently selected device, and restarts when either the
            // device or the channel address changes.
            var multiplesubchannels_source = multiplechannels_source
                .CombineLatest(multiplechannels_startaddressobservable)
                .DistinctUntilChanged()
                .Select(n =>
                {
                    // The tuple carries the device emitted above and the channel start address
                    // from the combined stream.
                    var (device, address) = n;
                    return device.ObservableChannelsCache.WatchValue(address);
                })
                .Switch()
                .WhereNotNull();

            // Switches to the sub-channels of the selected channel, so ExistingSubChannels always
            // lists that channel's sub-channels.
            var multiplesubchannels_cache = multiplesubchannels_source
                .Select(channel => channel.ObservableSubChannelsCache)
                .Switch()
                .DistinctUntilChanged();

            multiplesubchannels_cache
                .Bind(out this.observableaddmultiplesubchannels)
                .Subscribe()
                .DisposeWith(this.disposables);
            // Like ExistingChannels, this is assigned only after Bind has created the collection.
            this.ExistingSubChannels = observableaddmultiplesubchannels;

            //  Add Multiple Devices Preview
            this.addmultipledevicepreviewhelper = this.WhenAnyValue(x => x.AddMultipleDeviceNamePrefix, x => x.AddMultipleDeviceStartAddress, (devicenameprefix, startaddress) => string.IsNullOrEmpty(devicenameprefix) ? $"{startaddress}" : $"{devicenameprefix} {startaddress}")
                .ToProperty(this, x => x.AddMultipleDevicePreviewName);

            // The channel address picks one letter of "ABCD" by index, for example 0 gives "A" and
            // 1 gives "B". A prefix "Line" with address 1 gives "Line B", and an empty prefix
            // gives just the letter. ExecuteSaveMultipleSubChannelsAsync uses this preview as the
            // new channel's name.
            this.addmultiplechannelspreviewhelper = this.WhenAnyValue(x => x.AddMultipleChannelNamePrefix, x => x.AddMultipleChannelStartAddress, (channelnameprefix, startaddress) => string.IsNullOrEmpty(channelnameprefix) ? $"{"ABCD".Substring(startaddress, 1) ?? ""}" : $"{channelnameprefix} " + "ABCD".Substring(startaddress, 1))
                .ToProperty(this, x => x.AddMultipleChannelPreviewName);

            // Same format as the subchannelname field, for example prefix "X" and start 3 give
            // "X_3", and an empty prefix gives "3".
            this.addmultiplesubchannelspreviewhelper = this.WhenAnyValue(x => x.AddMultipleSubChannelNamePrefix, x => x.AddMultipleSubChannelStartAddress, (subchannelnameprefix, startaddress) => string.IsNullOrEmpty(subchannelnameprefix) ? $"{startaddress}" : $"{subchannelnameprefix}_{startaddress}")
                .ToProperty(this, x => x.AddMultipleSubChannelPreviewName);

            //Command Setup - Group Creation/Editing
            var canentergroupaddmode = this.WhenAnyValue(x => x.IsControlInEditMode, x => x.IsGroupAddressAvailable, (editing, addressavailable) => editing == false & addressavailable);
            // Used as the guard of DeleteGroups: the control must not be in edit mode and at least
            // one group must be checked.
            var cansavemultiplegroups = this.WhenAnyValue(x => x.IsControlInEditMode, x => x.CheckableGroups.CheckedCount, (editing, count) => editing == false && count > 0);
            // Guards SaveMultipleGroups. The name must pass the utility's parameter check and be
            // at most 22 characters, and the count must be above zero, so a count of 0 disables
            // the command.
            var canaddmultipletestgroups = this.WhenAnyValue(x => x.AddMultipleGroupsName, x => x.AddMultipleGroupsCount, (multiplegroupname, availablegroupscount) => CGateUtilities.IsValidCGateParameter(multiplegroupname) && multiplegroupname.Length <= 22 && availablegroupscount > 0);
            // Copying needs the same state as deleting: no edit mode and at least one checked
            // group.
            var cancopytestgroups = this.WhenAnyValue(x => x.IsControlInEditMode, x => x.CheckableGroups.CheckedCount, (ineditmode, count) => ineditmode == false && count > 0);

            //  Device Commands
            var canaddmultiplesubchannels = this.WhenAnyValue(x => x.AddMultipleDeviceNamePrefix, x => x.AddMultipleChannelNamePrefix, x => x.AddMultipleSubChannelNamePrefix, x => x.AddMultipleSubChannelCount, (devicename, channelname, multiplesubchannelname, availablechannelscount) => CGateUtilities.IsValidCGateParameter(devicename) && CGateUtilities.IsValidCGateParameter(channelname) && CGateUtilities.IsValidCGateParameter(multiplesubchannelname) && devicename.Length <= 22 && channelname.Length <= 22 && multiplesubchannelname.Length <= 22 && availablechannelscount > 0);
            // Deleting devices needs no edit mode and at least one checked device row.
            var candeletedevices = this.WhenAnyValue(x => x.IsControlInEditMode, x => x.CheckableDevices.CheckedCount, (ineditmode, count) => ineditmode == false && count > 0);

            // Add mode is available only when nothing is being edited and fewer than 64 groups
            // exist.
            this.EnterGroupAddMode = ReactiveCommand.Create(this.ExecuteEnterGroupAddMode, canentergroupaddmode);
            this.CancelGroupAddMode = ReactiveCommand.Create(this.ExecuteCancelGroupMode);
            // The bool parameter asks to open a new add row right after a successful save.
            this.SaveNewGroup = ReactiveCommand.CreateFromTask<bool>(this.ExecuteSaveNewGroupAsync);
            this.SaveMultipleGroups = ReactiveCommand.CreateFromTask(this.ExecuteSaveMultipleGroupsAsync, canaddmultipletestgroups);
            this.EditGroup = ReactiveCommand.CreateFromTask<int>(this.ExecuteEditGroupAsync);
            this.DeleteGroups = ReactiveCommand.CreateFromTask(this.ExecuteDeleteGroupsAsync, cansavemultiplegroups);
            // Passes the dispatcher as the output scheduler for this command.
            this.CopyGroupsCommand = ReactiveCommand.CreateFromTask(this.ExecuteGroupsCopy, cancopytestgroups, this.schedulerservice.Dispatcher);
            this.PasteGroupsCommand = ReactiveCommand.CreateFromTask(this.ExtractClipboardExecutePasteGroupsAsync);
            this.PasteExcelGroupsCommand = ReactiveCommand.CreateFromTask(this.ExecutePasteExcelGroupsAsync);
            // Its guard requires the device, channel and sub-channel prefixes to each pass the
            // parameter check and be at most 22 characters, and the sub-channel count to be above
            // zero.
            this.SaveMultipleSubChannels = ReactiveCommand.CreateFromTask(this.ExecuteSaveMultipleSubChannelsAsync, canaddmultiplesubchannels);
            this.EditDevice = ReactiveCommand.CreateFromTask<EELDeviceRowModel>(this.ExecuteEditDeviceAsync);
            // Like copy, delete passes the dispatcher as the command's output scheduler.
            this.DeleteDevices = ReactiveCommand.CreateFromTask(this.ExecuteDeleteDevicesAsync, candeletedevices, this.schedulerservice.Dispatcher);

            //  PipeLine Execution
            this.EnterGroupAddMode.CanExecute.Subscribe(x => this.canentergroupaddmode = x).DisposeWith(this.disposables);

            #endregion
        }

        #endregion

        #region [Control Infrastructure]

        /// <summary>
        /// Builds subscriptions that live only while the view is active, because they are added to
        /// viewDisposable. Application is populated here, so members that read it rely on the view
        /// having been activated.
        /// </summary>
        protected override void ViewActivated(CompositeDisposable viewDisposable)
        {
            this.Log.Trace("Entered ViewActivated");
            base.ViewActivated(viewDisposable);

            // Network updates are moved onto the thread pool before the application lookup runs.
            var network_source = this.networkservice.ObservableNetworksCache.WatchValue(this.networkaddress).ObserveOn(this.schedulerservice.ThreadPool);
            var application_source = network_source.Select(n => n.ObservableApplicationsCache.Connect()).Switch().WatchValue(this.applicationaddress);
            // Each activation creates a new helper, which replaces the previous one for the
            // Application property.
            this.applicationpropertyhelper = application_source.ToProperty(this, x => x.Application, scheduler: this.schedulerservice.ThreadPool);

            var device_channels_source = application_source.Select(application => application.ObservableDeviceChannelsCache.Connect()).Switch().Do(x => { }).ObserveOn(this.schedulerservice.ThreadPool);

            // Flattens device, channel and sub-channel caches into one change set keyed by
            // (device, channel, sub-channel) address. An add, remove or change at any level emits.
            var subchannel_source = device_channels_source
                .TransformMany(p => p.ObservableChannelsCache, c => c.Address)
                .TransformMany(p => p.ObservableSubChannelsCache, c => c.Address)
                .ChangeKey(x => (x.DeviceAddress, x.ParentAddress, x.Address));

            // The contents of the change set are ignored. After 0.2 s without further changes, the
            // whole device row cache is rebuilt on the dispatcher, so creating many sub-channels
            // at once leads to a single rebuild.
            subchannel_source
                .Transform(subchannel => subchannel)
                .Throttle(TimeSpan.FromSeconds(0.2), this.schedulerservice.Dispatcher)
                .ObserveOn(this.schedulerservice.Dispatcher)
                .Subscribe(x =>
                {
                    this.RefreshEELDeviceData();
                })                
                .DisposeWith(viewDisposable);

            this.Log.Trace("Exited ViewActivated");
        }

        /// <summary>
        /// Backing Observable Property for the Title
        /// </summary>
        private ObservableAsPropertyHelper<string> titlepropertyhelper;

        /// <summary>
        /// Title of this control
        /// </summary>
        public string Title
        {
            // Formatted in the constructor as "<application name> - <application address>", for
            // example "Name - 5".
            get => this.titlepropertyhelper.Value;
        }

        internal ISchedulerService SchedulerService
        {
            get
            {
                return this.schedulerservice;
            }
        }

        /// <summary>
        /// Backing Observable Property for the Application
        /// </summary>
        private ObservableAsPropertyHelper<Application> applicationpropertyhelper;

        /// <summary>
        /// The Application that this ViewModel represents
        /// </summary>
        public Application Application
        {
            get => applicationpropertyhelper.Value;
        }

        /// <summary>
        /// Created in the constructor with this view model's services; used by both paste commands.
        /// </summary>
        internal Classes.PasteHandler PasteHandler { get; set; }

        #endregion

        #region [Group Management]

        /// <summary>
        /// All the Current Groups
        /// </summary>
        private IObservableCollection<BaseTestGroupRowModel> groups;

        /// <summary>
        /// The collection of Current Groups
        /// </summary>
        public IObservableCollection<BaseTestGroupRowModel> Groups
        {
            get => this.groups;
            // Swapped between the raw collection and the add-mode copy. RaiseAndSetIfChanged
            // notifies the view, so the grid switches between them.
            private set => this.RaiseAndSetIfChanged(ref this.groups, value);
        }

        private CheckableItemGroup<BaseTestGroupRowModel> checkablegroups;

        public CheckableItemGroup<BaseTestGroupRowModel> CheckableGroups
        {
            get => this.checkablegroups;
            private set => this.RaiseAndSetIfChanged(ref this.checkablegroups, value);
        }

        public int GroupCount
        {
            get => this.groupcountpropertyhelper.Value;
        }

        public string GroupTitle
        {
            get => this.grouptitlepropertyhelper.Value;
        }

        /// <summary>
        /// Set to true by ExecuteEnterGroupAddMode and back to false by ExecuteCancelGroupMode,
        /// which the save paths also call.
        /// </summary>
        bool isgroupediting;
        public bool IsGroupEditing
        {
            get => this.isgroupediting;
            set => this.RaiseAndSetIfChanged(ref this.isgroupediting, value);
        }

        public SortParameterData<BaseTestGroupRowModel> GroupSortParameters { get; private set; }
        public SortParameterData<BaseDeviceEELRowModel> DeviceSortParameters { get; private set; }

        public bool IsTestGroupSelectionEnabled
        {
            get => this.istestgroupselectionenabledhelper.Value;
        }

        public bool IsGroupAddressAvailable
        {
            get => this.isgroupaddressavailablehelper.Value;
        }

        public bool IsAddMultipleTestGroupsPopupClosed
        {
            get => this.isaddmultiplegroupspopupclosedhelper.Value;
        }

        public string AddMultipleGroupsPreviewName
        {
            get => this.addmultiplegroupspreviewhelper.Value;
        }

        public string AddMultipleDevicePreviewName
        {
            get => this.addmultipledevicepreviewhelper.Value;
        }

        public string AddMultipleChannelPreviewName
        {
            get => this.addmultiplechannelspreviewhelper.Value;
        }

        public string AddMultipleSubChannelPreviewName
        {
            get => this.addmultiplesubchannelspreviewhelper.Value;
        }

        /// <summary>
        /// Number of groups SaveMultipleGroups tries to create; the reset branch of
        /// RefreshAddMultipleGroupsData sets it to min(available, 20).
        /// </summary>
        int addmultiplegroupscount = DefaultMultipleCount;

        public int AddMultipleGroupsCount
        {
            get => this.addmultiplegroupscount;
            set => this.RaiseAndSetIfChanged(ref this.addmultiplegroupscount, value);
        }

        /// <summary>
        /// Number of free group addresses reported by the network service at the last refresh.
        /// </summary>
        int addmultiplegroupsavailablecount = DefaultMultipleCount;
        public int AddMultipleGroupsAvailableCount
        {
            get => this.addmultiplegroupsavailablecount;
            set => this.RaiseAndSetIfChanged(ref this.addmultiplegroupsavailablecount, value);
        }

        /// <summary>
        /// Free group addresses from the service. They are enumerated several times, by Count,
        /// OrderBy and ElementAtOrDefault.
        /// </summary>
        private IEnumerable<int> availablegroupaddress;
        public IEnumerable<int> AddMultipleGroupsAvailableAddress
        {
            get => availablegroupaddress;
            set => this.RaiseAndSetIfChanged(ref this.availablegroupaddress, value);
        }

        int addmultiplegroupsstartaddress = DefaultMultipleStartAddress;
        public int AddMultipleGroupsStartAddress
        {
            get => this.addmultiplegroupsstartaddress;
            set => this.RaiseAndSetIfChanged(ref this.addmultiplegroupsstartaddress, value);
        }

        int addmultiplegroupsstartaddressindex = -1;

        /// <summary>
        /// The index selects an entry of AddMultipleGroupsAvailableAddress; the setter then copies
        /// that address into AddMultipleGroupsStartAddress.
        /// </summary>
        public int AddMultipleGroupsStartAddressIndex
        {
            get => this.addmultiplegroupsstartaddressindex;

            set
            {
                this.RaiseAndSetIfChanged(ref this.addmultiplegroupsstartaddressindex, value);
                // The setter body runs even when the index is unchanged and no notification fires.
                // For example, with available [2, 5, 9], index 1 sets the start to 5, while index
                // 3 or -1 leaves the start as it was.
                if (value >= 0 && AddMultipleGroupsAvailableAddress.Count() > value)
                {
                    AddMultipleGroupsStartAddress = AddMultipleGroupsAvailableAddress.ElementAtOrDefault(value);
                }
            }
        }

        /// <summary>
        /// Default batch name, restored by the reset branch of RefreshAddMultipleGroupsData.
        /// </summary>
        protected string addmultiplegroupsname = Networks.Application_TestGroupName;
        public string AddMultipleGroupsName
        {
            get => this.addmultiplegroupsname;
            set => this.RaiseAndSetIfChanged(ref this.addmultiplegroupsname, value);
        }

        protected string addmultiplegroupscommandtext = Networks.Multiple_AddTestGroups;
        public string AddMultipleGroupsCommandText
        {
            get => this.addmultiplegroupscommandtext;
            set => this.RaiseAndSetIfChanged(ref this.addmultiplegroupscommandtext, value);
        }

        private ObservableAsPropertyHelper<bool> iscontrolineditmodehelper;
        public bool IsControlInEditMode
        {
            get => this.iscontrolineditmodehelper.Value;
        }

        /// <summary>
        /// All the available TestGroups
        /// </summary>
        private IObservableCollection<KeyValueSelectionPair> availablegroups;

        /// <summary>
        /// The collection of Available Groups
        /// </summary>
        public IObservableCollection<KeyValueSelectionPair> AvailableTestGroups
        {
            get => this.availablegroups;
            private set => this.RaiseAndSetIfChanged(ref this.availablegroups, value);
        }

        /// <summary>
        /// All the available TestModes
        /// </summary>
        private IObservableCollection<KeyValueSelectionPair> testmodes;

        /// <summary>
        /// The collection of Available TestModes
        /// </summary>
        public IObservableCollection<KeyValueSelectionPair> AvailableTestModes
        {
            get => this.testmodes;
            private set => this.RaiseAndSetIfChanged(ref this.testmodes, value);
        }

        /// <summary>
        /// Localized texts for the new-group row and the delete confirmations; they are protected
        /// fields, so derived classes can replace them.
        /// </summary>
        protected string defaultgroupname = Networks.Group_DefaultTestGroupName;
        protected string deletegroupcaption = Networks.Confirmation_DeleteTestGroupsCaption;
        protected string deletegroupmessage = Networks.Confirmation_DeleteTestGroupsMessage;
        protected string deletedevicecaption = Networks.Confirmation_DeleteDevicesCaption;
        protected string deletedevicemessage = Networks.Confirmation_DeleteDevicesMessageEEL;

        /// <summary>
        /// All the available DeviceChannels
        /// </summary>
        private IObservableCollection<KeyValueSelectionPair> availabledevicechannels;

        /// <summary>
        /// The collection of Available DeviceChannels
        /// </summary>
        public IObservableCollection<KeyValueSelectionPair> AvailableDeviceChannels
        {
            get => this.availabledevicechannels;
            private set => this.RaiseAndSetIfChanged(ref this.availabledevicechannels, value);
        }

        /// <summary>
        /// The raw collections that the constructor pipelines bind into. The public properties
        /// point at these same instances, apart from Groups while it is in add mode.
        /// </summary>
        ObservableCollectionExtended<BaseTestGroupRowModel> groupsobservablecollection = new ObservableCollectionExtended<BaseTestGroupRowModel>();
        ObservableCollectionExtended<KeyValueSelectionPair> groupsavailablecollection = new ObservableCollectionExtended<KeyValueSelectionPair>();
        ObservableCollectionExtended<KeyValueSelectionPair> devicechannelsavailablecollection = new ObservableCollectionExtended<KeyValueSelectionPair>();
        ObservableCollectionExtended<BaseDeviceEELRowModel> emergencydeviceobservablecollection = new ObservableCollectionExtended<BaseDeviceEELRowModel>();

        #endregion

        #region [Group Creation/Editing Commands]

        /// <summary>
        /// Backing field for AddMultipleAvailableSubChannelAddresses, which RefreshSubChannelsData
        /// replaces with either the service's free addresses or 0..63.
        /// </summary>
        private IEnumerable<int> addmultiplesubchannelsstartaddresses = new List<int>();

        public ReactiveCommand<Unit, Unit> Refresh { get; private set; }

        /// <summary>
        /// Executes the Refresh Command
        /// </summary>
        private async Task ExecuteRefreshAsync()
        {
            this.Log.Trace("Entered ExecuteRefreshAsync");
            try
            {
                await this.networkservice.LoadGroupsForApplicationAsync(this.networkaddress, this.applicationaddress);
                await this.networkservice.LoadDeviceChannelsForApplicationAsync(this.networkaddress, this.applicationaddress);

                // For example, with devices at 0 and 1, the start address becomes 2. A null
                // (default) lookup result marks the address as free.
                AddMultipleDeviceStartAddress = AddMultipleAvailableDeviceAddresses.FirstOrDefault(x => this.networkservice.LookupDevice(this.networkaddress, this.applicationaddress, x) == default);
                AddMultipleGroupsStartAddress = AddMultipleGroupsAvailableAddress.FirstOrDefault(x => this.networkservice.LookupGroup(this.networkaddress, this.applicationaddress, x) == default);
            }
            catch (Exception e)
            {
                this.Log.Error(e);
                await this.dialogservice.ShowErrorDialogAsync(Common.Refresh, Networks.Error_LoadingApplciationData);
            }
            finally
            {
                this.Log.Trace("Exited ExecuteRefreshAsync");
            }
        }

        public ReactiveCommand<Unit, Unit> EnterGroupAddMode { get; private set; }

        /// <summary>
        /// Executes the Add Command
        /// </summary>
        private void ExecuteEnterGroupAddMode()
        {
            var newgroups = new ObservableCollectionExtended<BaseTestGroupRowModel>(this.groupsobservablecollection);
            newgroups.Add(new NewTestGroupRowModel(this.networkaddress, this.applicationaddress, this.defaultgroupname, this.schedulerservice, this.networkservice));
            this.Groups = newgroups;
            this.IsGroupEditing = true;
        }

        public ReactiveCommand<Unit, Unit> CancelGroupAddMode { get; private set; }

        /// <summary>
        /// Executes the Cancel Command
        /// </summary>
        private void ExecuteCancelGroupMode()
        {
            this.IsGroupEditing = false;
            this.Groups = groupsobservablecollection;
        }

        public ReactiveCommand<int, Unit> EditGroup { get; private set; }

        /// <summary>
        /// Executes the Edit Command
        /// </summary>
        private async Task ExecuteEditGroupAsync(int groupAddressToEdit)
        {
            var group = this.networkservice.LookupGroup(this.networkaddress, this.applicationaddress, groupAddressToEdit);
            var editvm = new AddEditGroupViewModel(default, default, this.networkaddress, this.applicationaddress, group.Name); ;
            var args = new SecondaryWindowArgs(Core.SecondaryWindow.EditGroup, group, editvm);
            await Interactions.DisplaySecondaryWindow.Handle(args);
            this.RefreshEELDeviceData();
        }

        /// <summary>
        /// Refresh Device Data
        /// </summary>
        private void RefreshEELDeviceData()
        {
            this.Log.Trace("Entered RefreshEELDeviceData");
            this.IsBusy = true;
            try
            {
                var subchannels = this.Application.ObservableDeviceChannelsCache.Items.SelectMany(device => device.ObservableChannelsCache.Items.SelectMany(channel => channel.ObservableSubChannelsCache.Items));
                var rowmodels = subchannels.Select(subchannel => (BaseDeviceEELRowModel)new EELDeviceRowModel(this.networkaddress, this.applicationaddress, subchannel, this.schedulerservice, this.projectservice, this.networkservice));

                // Clear and AddOrUpdate inside one Edit produce a single change set, so filter,
                // sort and bind run once. Rows removed by Clear are disposed by the DisposeMany
                // operator in the device pipeline.
                this.eelsourcecache.Edit(cache =>
                {
                    cache.Clear();
                    cache.AddOrUpdate(rowmodels);
                });

            }
            catch (Exception e)
            {
                this.Log.Error(e);
            }
            finally
            {
                this.IsBusy = false;
                this.Log.Trace("Exited RefreshEELDeviceData");
            }
        }

        public ReactiveCommand<Unit, Unit> DeleteGroups { get; private set; }

        /// <summary>
        /// Executes the Delete Command
        /// </summary>
        private async Task ExecuteDeleteGroupsAsync()
        {
            this.Log.Trace("Entered ExecuteDeleteGroupsAsync");
            try
            {
                var confirm = await this.dialogservice.ShowConfirmationDialogAsync(this.deletegroupcaption, this.deletegroupmessage, DialogButton.YesNo);
                // A null dialog result is treated the same as No.
                if (confirm?.Reason == DialogReason.Yes)
                {
                    var groups = this.Groups.Where(group => group.IsChecked).Select(group => group.Address);
                    await this.networkservice.DeleteGroupsAsync(this.networkaddress, this.applicationaddress, groups);
                    this.RefreshAddMultipleGroupsData(default);
                    await this.ExecuteRefreshAsync();
                }
            }
            catch (Exception e)
            {
                this.Log.Error(e, "Error Deleting Groups");
            }
            finally
            {
                this.Log.Trace("Exited ExecuteDeleteGroupsAsync");
            }
        }

        public ReactiveCommand<Unit, Unit> CopyGroupsCommand { get; private set; }

        /// <summary>
        /// Sends the addresses of the checked groups to the clipboard through the network service.
        /// Nothing is awaited, so the body runs synchronously.
        /// </summary>
        private async Task ExecuteGroupsCopy()
        {
            Log.Trace("Entered ExecuteGroupsCopy");
            var groups = Groups.Where(group => group.IsChecked).Select(group => group.Address);
            networkservice.CopyGroupsToClipboard(networkaddress, applicationaddress, groups);
            Log.Trace("Exited ExecuteGroupsCopy");
        }

        public ReactiveCommand<Unit, Unit> PasteGroupsCommand { get; private set; }

        /// <summary>
        /// Reads the clipboard copy data and does nothing when there is none. The project name is
        /// kept for the load-error message. Only group pastes are checked for compatibility; any
        /// other node type leaves isUiCompatible false and ends in the incompatible-paste dialog.
        /// </summary>
        private async Task ExtractClipboardExecutePasteGroupsAsync()
        {
            Log.Trace("Entered ExtractClipboardExecutePasteGroupsAsync");
            var project = string.Empty;
            try
            {
                var cbusCopyData = networkservice.GetCopyDataFromClipboard();
                if (cbusCopyData is not null)
                {
                    var paste = new CommissionPaste(cbusCopyData);
                    project = paste.CBusCopyData.Project.Name;
                    var isUiCompatible = false;
                    if (paste.PasteNodeType == CommissionPasteNodeType.Group)
                    {
                        // Takes the application address from the copied data; SingleOrDefault
                        // throws when the data holds more than one network or application, and the
                        // general handler catches that.
                        var CopyDataApplication = paste.CBusCopyData.Project.Networks.SingleOrDefault().Applications.SingleOrDefault().Address;
                        var appAddress = applicationaddress;
                        // A target application with a device/channel/sub-channel or device/channel
                        // structure accepts only data copied from the same application address.
                        // Otherwise, data from a sub-channel-structured application is rejected
                        // and anything else is accepted. For example, a plain target application
                        // with data from a sub-channel application gives false.
                        isUiCompatible = appAddress switch
                        {
                            var x when CBusConstants.APPLICATIONS_DEVICE_CHANNEL_SUBCHANNEL_STRUCTURES.Contains(x)
                            => applicationaddress == CopyDataApplication,
                            var x when CBusConstants.APPLICATIONS_DEVICE_CHANNEL_STRUCTURES.Contains(x)
                            => applicationaddress == CopyDataApplication,
                            _ when CBusConstants.APPLICATIONS_DEVICE_CHANNEL_SUBCHANNEL_STRUCTURES.Contains(CopyDataApplication) =>
                            false,
                            _ => true,
                        };
                    }

                    if (isUiCompatible)
                    {
                        await PasteHandler.PasteGroups(networkaddress, applicationaddress, 0..63, paste);
                    }
                    else
                    {
                        // Routes the incompatible case to the NotSupportedException handler, which
                        // shows the incompatible-paste message.
                        throw new NotSupportedException();
                    }
                }
            }
            catch (CBus.CGate.CommandApi.CommandException e) when (Language.CGate.Error_Project_Load == e.Message)
            {
                // This handler catches only command exceptions whose message equals the localized
                // project-load error. The dialog adds the project name captured above, which stays
                // empty if the failure happened before it was read.
                this.Log.Error($"Project Load failed. Server response: {e.ServerCode} {e.ServerMessage}");
                await dialogservice.ShowErrorDialogAsync(
                        Networks.Group_PasteGroup,
                        $"{Language.CGate.Error_Project_Load} \"{project}\""
                        );
            }
            catch (NotSupportedException e)
            {
                this.Log.Info($"{Networks.Error_InCompatiblePaste}: {e.Message}");
                await dialogservice.ShowErrorDialogAsync(
                        Networks.Group_PasteGroup,
                        Networks.Error_InCompatiblePaste ?? "");
            }
            catch (Exception e)
            {
                await dialogservice.ShowErrorDialogAsync(
                        Networks.Group_PasteGroup,
                        "Failed to complete operation");
            }
            finally
            {
                Log.Trace("Exited ExtractClipboardExecutePasteGroupsAsync");
            }
        }

        public ReactiveCommand<Unit, Unit> PasteExcelGroupsCommand { get; private set; }

        /// <summary>
        /// The network service turns the clipboard contents into group data for this network and
        /// application; when the result is null nothing is pasted.
        /// </summary>
        private async Task ExecutePasteExcelGroupsAsync()
        {
            Log.Trace("Entered ExecutePasteExcelGroupsAsync");
            try
            {
                var excelcopydata = networkservice.GetExcelGroupsFromClipboard(networkaddress, applicationaddress);
                if (excelcopydata is not null)
                {
                    await this.PasteHandler.ExecutePasteExcelGroupsAsync(networkaddress, applicationaddress, 0..63, excelcopydata);
                }
            }
            catch (Exception e)
            {
                await dialogservice.ShowErrorDialogAsync(
                        Networks.Group_PasteGroup,
                        "Failed to complete operation");
            }
            finally
            {
                Log.Trace("Exited ExecutePasteExcelGroupsAsync");
            }
        }

        public ReactiveCommand<bool, Unit> SaveNewGroup { get; private set; }

        /// <summary>
        /// Executes the save command
        /// </summary>
        private async Task ExecuteSaveNewGroupAsync(bool addanother)
        {
            this.Log.Info("Entered ExecuteSaveNewGroupAsync");

            try
            {
                var m = this.Groups.FirstOrDefault(a => a is NewTestGroupRowModel);
                if (m is NewTestGroupRowModel model)
                {
                    model.Validate(nameof(NewTestGroupRowModel.Address));
                    model.Validate(nameof(NewTestGroupRowModel.Name));
                    model.Validate(nameof(NewTestGroupRowModel.DTT));

                    if (model.NameValidation.IsValid && model.AddressValidation.IsValid && model.DTTValidation.IsValid)
                    {
                        await this.networkservice.CreateTestGroupAsync(this.networkaddress, model.Address, model.Name, model.DTT);
                        this.ExecuteCancelGroupMode();
                        // Re-entering uses the last cached CanExecute of EnterGroupAddMode, so it
                        // is skipped when that guard last reported false, for example at 64
                        // groups.
                        if (addanother && canentergroupaddmode == true)
                        {
                            // Execute() does nothing until it is subscribed. The subscription is
                            // kept in the view model's disposables, so add mode is re-entered
                            // right after the save.
                            this.EnterGroupAddMode.Execute().Subscribe().DisposeWith(this.disposables);
                        }
                    }
                    else
                    {
                        // The message lists address errors, then name errors, then DTT errors, one
                        // bulleted line each.
                        var errormessage =
                            string.Join("\r\n", model.AddressValidation.Errors.Select(e => "• " + e)) + "\r\n" +
                            string.Join("\r\n", model.NameValidation.Errors.Select(e => "• " + e)) + "\r\n" +
                            string.Join("\r\n", model.DTTValidation.Errors.Select(e => "• " + e));
                        await this.dialogservice.ShowWarningDialogAsync(Networks.Group_ValidationFailedCaption, errormessage);
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure leaves add mode, which discards the unsaved new row.
                this.ExecuteCancelGroupMode();
                this.Log.Error(e, "Failed to Save new group");
            }
            finally
            {
                this.Log.Info("Exited ExecuteSaveNewGroupAsync");
            }
        }

        public ReactiveCommand<Unit, Unit> SaveMultipleGroups { get; private set; }

        /// <summary>
        /// Executes the Save Multiple command
        /// </summary>
        private async Task ExecuteSaveMultipleGroupsAsync()
        {
            this.Log.Info("Entered ExecuteSaveMultipleGroupsAsync");

            try
            {
                var application = networkservice.LookupApplication(networkaddress, applicationaddress);
                var existingaddresses = new HashSet<int>(application.ObservableGroupsCache.Keys);
                var existingnames = new HashSet<string>(application.ObservableGroupsCache.Items.Select(group => group.Name));
                var address = AddMultipleGroupsStartAddress;

                var groups = new List<Group>();
                // The DTT custom property is set to the string "240" for every group in the batch.
                var customs = new List<CustomProperty>
                {
                    new CustomProperty("DTT", 240.ToString())
                };

                var CustomProperties = new CBus.Models.CustomProperties();
                CustomProperties.UpdateCustomproperties(customs, new CustomPropertyCoreEqualityComparer());

                // Address and count advance together, and used addresses are skipped. For example,
                // with existing {3, 4}, start 2 and count 3, the batch gets addresses 2, 5 and 6.
                for (var count = 0; count < AddMultipleGroupsCount; address++, count++)
                {
                    while (existingaddresses.Contains(address))
                    {
                        address++;
                    }

                    // The first address above 63 ends the batch, so it can hold fewer groups than
                    // requested.
                    if (address <= 63)
                    {
                        var basename = $"{AddMultipleGroupsName.Trim()} {address}";
                        if (string.IsNullOrEmpty(AddMultipleGroupsName.Trim()))
                            basename = $"{address}";
                        var uniquenumber = 1;
                        var name = basename;
                        // Duplicate names get a numbered suffix, for example when "Test 5" exists
                        // the new name becomes "Test 5 (1)", then "Test 5 (2)".
                        while (existingnames.Contains(name))
                            name = basename + $" ({uniquenumber++})";

                        groups.Add(new Group()
                        {
                            Address = address,
                            Name = name,
                            CustomProperties= CustomProperties
                        });
                        // Recording the name makes later groups in the same batch avoid it as
                        // well.
                        existingnames.Add(name);
                    }
                    else
                    {
                        break;
                    }
                }

                await this.networkservice.CreateMultipleGroupsAsync(this.networkaddress, this.applicationaddress, groups);
                // A default change set resets the count to min(available, 20) and restores the
                // default name.
                this.RefreshAddMultipleGroupsData(default);
            }
            catch (Exception e)
            {
                this.Log.Error(e, "Failed to save multiple groups");
            }
            finally
            {
                this.Log.Info("Exited ExecuteSaveMultipleGroupsAsync");
            }
        }

        public ReactiveCommand<Unit, Unit> SaveMultipleSubChannels { get; private set; }

        /// <summary>
        /// Executes the Save Multiple command
        /// </summary>
        private async Task ExecuteSaveMultipleSubChannelsAsync()
        {
            try
            {
                var device = new DeviceChannel() { Address = AddMultipleDeviceStartAddress, Name = AddMultipleDeviceNamePrefix };
                // The new channel takes the preview name, the prefix plus the channel letter.
                var channel = new Channel(device.Address) { Address = AddMultipleChannelStartAddress, Name = AddMultipleChannelPreviewName };

                var existingnames = new HashSet<string>();
                var existingaddresses = new HashSet<int>();
                // The two Exists flags come from RefreshChannelsData and RefreshSubChannelsData,
                // which run whenever the start addresses change.
                if (!AddMultipleDeviceExists)
                {
                    // Uniqueness is checked against the display values of all device choices,
                    // including the unassigned label used for address 255.
                    var devicename = new HashSet<string>(AvailableDeviceChannels.Select(x => x.DisplayValue));
                    device.Name = CBusUtilities.GetOrCreateUniqueName(device.Address, device.Name, devicename);
                }
                else
                {
                    // For an existing device, the device object from the cache replaces the new
                    // one.
                    device = networkservice.LookupDevice(networkaddress, applicationaddress, AddMultipleDeviceStartAddress);
                    if (AddMultipleChannelExists)
                    {
                        channel = networkservice.LookupChannel(networkaddress, applicationaddress, AddMultipleDeviceStartAddress, AddMultipleChannelStartAddress);
                        existingaddresses = new HashSet<int>(channel.ObservableSubChannelsCache.Keys);
                        existingnames = new HashSet<string>(channel.ObservableSubChannelsCache.Items.Select(sub => sub.Name));
                    }
                    else
                    {
                        var channelname = new HashSet<string>(this.observableaddmultiplechannels.Select(x => x.Name));
                        channel.Name = DaliUtilities.GetOrCreateUniqueName(channel.Name, channelname);
                    }
                }

                var address = AddMultipleSubChannelStartAddress;

                var subchannels = new List<SubChannel>();
                var customs = new List<CustomProperty>
                {
                    new CustomProperty("LightSourceLife", AddMultipleLightSourceLife.ToString()),
                    new CustomProperty("TestGroupAddress", AddMultipleTestGroupAddress.ToString())
                };

                var CustomProperties = new CustomProperties();
                CustomProperties.UpdateCustomproperties(customs, new CustomPropertyCoreEqualityComparer());

                // Same stepping as for groups: with existing {0, 1}, start 0, count 3 and prefix
                // "X", the new sub-channels are 2, 3 and 4, named "X_2", "X_3" and "X_4".
                // Generation stops at the first address above 63.
                for (var i = 0; i < AddMultipleSubChannelCount; address++, i++)
                {
                    while (existingaddresses.Contains(address))
                    {
                        address++;
                    }

                    if (address <= 63)
                    {
                        // Names already present on the channel, and names chosen earlier in this
                        // batch, go into the uniqueness check.
                        var name = DaliUtilities.GetOrCreateUniqueName(this.subchannelname(AddMultipleSubChannelNamePrefix, address), existingnames);
                        subchannels.Add(new SubChannel(device.Address, channel.Address) { Address = address, Name = name, CustomProperties = CustomProperties });
                        existingnames.Add(name);
                    }
                    else
                    {
                        break;
                    }
                }

                // IsBusy is raised only when there is something to create.
                if (subchannels.Any() && !IsBusy)
                {
                    IsBusy = true;
                }
                await this.networkservice.CreateMultipleSubChannelsAsync(networkaddress, applicationaddress, device, channel, subchannels);
                this.RefreshAddMultipleDeviceChannelsData(default);
            }
            catch (Exception e)
            {
                // Clears IsBusy on failure before the error is logged and shown.
                this.IsBusy = false;
                this.Log.Error(e);
                await this.dialogservice.ShowErrorDialogAsync(Common.Error, Networks.Error_FailedToCreateDevices);
            }
            finally
            {
                this.Log.Trace("Exited RefreshAddMultipleDeviceChannelsData");
            }
        }

        public ReactiveCommand<EELDeviceRowModel, Unit> EditDevice { get; private set; }

        /// <summary>
        /// Executes the Edit Command
        /// </summary>
        private async Task ExecuteEditDeviceAsync(EELDeviceRowModel deviceidentifier)
        {
            try
            {
                var deviceaddress = deviceidentifier.DeviceID;
                var channeladdress = deviceidentifier.ChannelID;
                var subchanneladdress = deviceidentifier.SubChannelID;
                var subchannel = this.networkservice.LookupSubChannel(networkaddress, applicationaddress, deviceaddress, channeladdress, subchanneladdress);
                var editvm = new EditEELDeviceViewModel(this.networkaddress, this.applicationaddress, deviceidentifier, subchannel, networkservice, schedulerservice); ;
                var args = new SecondaryWindowArgs(Core.SecondaryWindow.EditEELDevice, subchannel, editvm);
                await Interactions.DisplaySecondaryWindow.Handle(args);
            }
            catch (Exception e)
            {
                this.Log.Error(e);
                await this.dialogservice.ShowErrorDialogAsync(Networks.EEL_EditDevice, Networks.EEL_EditDeviceError);
            }
        }

        public ReactiveCommand<Unit, Unit> DeleteDevices { get; private set; }

        /// <summary>
        /// Executes the Delete Command
        /// </summary>
        private async Task ExecuteDeleteDevicesAsync()
        {
            this.Log.Trace("Entered ExecuteDeleteDevicesAsync");
            try
            {
                var confirm = await this.dialogservice.ShowConfirmationDialogAsync(this.deletedevicecaption, this.deletedevicemessage, DialogButton.YesNo);
                if (confirm?.Reason == DialogReason.Yes)
                {
                    // For example, selected rows (1,0,3), (1,0,4) and (1,1,2) give {1: {0: [3, 4],
                    // 1: [2]}}.
                    var subchannels = this.checkabledevices.SelectedItems
                        .Select(device => (device.DeviceID, device.ChannelID, device.SubChannelID))
                        .GroupBy(x => x.DeviceID)
                        .ToDictionary(
                            x => x.Key,
                            x => x.GroupBy(x => x.Item2).ToDictionary(a => a.Key, b => b.Select(x => x.Item3)));

                    foreach (var device in subchannels)
                    {
                        foreach (var channel in device.Value)
                        {
                            if (!this.IsBusy)
                            {
                                this.IsBusy = true;
                            }
                            // The flag is true only for the last channel enumerated for a device
                            // whose sub-channel list starts and ends with the same value. In the
                            // example, channel 0 of device 1 gives false, and channel 1 with [2]
                            // gives true.
                            var setAddressToUnassigned = device.Value.LastOrDefault().Equals(channel) && channel.Value.LastOrDefault().Equals(channel.Value.ToList().FirstOrDefault());
                            await this.networkservice.DeleteSubChannelsAsync(this.networkaddress, this.applicationaddress, device.Key, channel.Key, channel.Value, setAddressToUnassigned);
                        }
                    }
                    this.RefreshAddMultipleDeviceChannelsData(default);
                }
            }
            catch (Exception e)
            {
                // Clears IsBusy on failure before the error is shown.
                this.IsBusy = false;
                this.Log.Error(e);
                await this.dialogservice.ShowErrorDialogAsync(this.deletedevicecaption, Networks.Error_DeleteDevice);
            }
            finally
            {
                this.Log.Trace("Exited ExecuteDeleteDevicesAsync");
            }
        }

        private void OnCheckedGroupsChanged()
        {
            var count = this.CheckableGroups.CheckedCount;
            var group = this.CheckableGroups.SingleItem;
            if (group is not null)
            {
                var address = group.Address;
            }
        }

        /// <summary>
        /// Converts a Group to a KeyValues for Available Test Groups & Modes
        /// </summary>
        internal static KeyValueSelectionPair ToAvailableTestGroupItem(Group group)
        {
            return group.Address switch
            {
                255 => new KeyValueSelectionPair() { DisplayValue = Networks.DaliDeviceWorkspace_Unassigned, SelectedValue = group.Address },
                _ => new KeyValueSelectionPair() { DisplayValue = group?.Name, SelectedValue = group.Address },
            };
        }

        /// <summary>
        /// Converts a DeviceChannel to an KeyValue Pair for Channels
        /// </summary>
        private static KeyValueSelectionPair ToAvailableDeviceChannelItem(DeviceChannel device)
        {
            return device.Address switch
            {
                255 => new KeyValueSelectionPair() { DisplayValue = Networks.DaliDeviceWorkspace_Unassigned, SelectedValue = device.Address },
                _ => new KeyValueSelectionPair() { DisplayValue = device?.Name, SelectedValue = device.Address },
            };
        }

        /// <summary>
        /// A null selection is treated as empty, and an empty selection lets every row pass.
        /// Otherwise a row passes when its TestGroup equals the address of any selected group. For
        /// example, with groups 2 and 5 selected, a row with test group 5 is shown and one with 255
        /// is hidden.
        /// </summary>
        internal static Func<BaseDeviceEELRowModel, bool> BuildFilter(IEnumerable<BaseTestGroupRowModel> searchfor)
        {
            if (searchfor == null)
            {
                searchfor = new List<BaseTestGroupRowModel>();
            }

            Func<BaseDeviceEELRowModel, bool> containsSelectedTestGroup = (d) => searchfor.Any(x => x.Address == d.TestGroup);

            return d => searchfor.Any() ? containsSelectedTestGroup(d) : true;
        }

        /// <summary>
        /// Fills the localized group title pattern with the current group count.
        /// </summary>
        protected string GetGroupsTitle()
        {
            return string.Format(Networks.TestGroup_Title, this.GroupCount);
        }
        protected string GetDevicesTitle()
        {
            return string.Format(Networks.TestGroup_Title, this.GroupCount);
        }

        /// <summary>
        /// The tuple holds the checkable group, its selected items, the checked count and the
        /// device count. For example, no checked groups and 12 rows give the title with "All: 12";
        /// one checked group uses its name with ": 12"; two or more checked groups give the plain
        /// title.
        /// </summary>
        private string GetDevicesTitle((CheckableItemGroup<BaseTestGroupRowModel>, IObservableCollection<BaseTestGroupRowModel>, int, int) g)
        {
            return g.Item3 switch
            {
                0 => $"{Networks.EmergencyWorskpace_DeviceTitle} ({Common.All}: {g.Item4})",
                1 => $"{Networks.EmergencyWorskpace_DeviceTitle} ({string.Format(Networks.EmergencyWorskpace_AssociatedToTitle, g.Item2.First(i => i.IsChecked).Name)}: {g.Item4})",
                _ => Networks.EmergencyWorskpace_DeviceTitle,
            };
        }

        /// <summary>
        /// Called with each sorted change set from the group pipeline, and with default after
        /// construction, deletes and batch saves. It always recomputes the free addresses, their
        /// count, the start address and the index. The count and name are reset only on default, so
        /// values the user entered survive ordinary group updates.
        /// </summary>
        private void RefreshAddMultipleGroupsData(ISortedChangeSet<BaseTestGroupRowModel, int> changeset)
        {
            this.AddMultipleGroupsAvailableAddress = this.networkservice.GetAvailableGroupAddresses(this.networkaddress, this.applicationaddress);
            var availableaddresses = this.AddMultipleGroupsAvailableAddress.Count();
            this.AddMultipleGroupsAvailableCount = availableaddresses;
            // For example, with free addresses [10, 11, 12, 40, 41], the available count becomes 5
            // and the start becomes 10. With none free, the start becomes -1.
            this.AddMultipleGroupsStartAddress = availableaddresses == 0 ? -1 : this.AddMultipleGroupsAvailableAddress.OrderBy(x => x).FirstOrDefault();
            this.AddMultipleGroupsStartAddressIndex = availableaddresses > 0 ? 0 : -1;

            if (changeset == default)
            {
                // For example, with 5 free addresses the count becomes 5; with 50 free addresses
                // it becomes 20.
                this.AddMultipleGroupsCount = this.AddMultipleGroupsAvailableCount < DefaultMultipleCount ? this.AddMultipleGroupsAvailableCount : DefaultMultipleCount;
                this.AddMultipleGroupsName = Networks.Application_TestGroupName;
            }
        }

        /// <summary>
        /// Offers four group orders and selects the first, ascending address, so the group comparer
        /// observable has a comparer from the start.
        /// </summary>
        private void ConfigureGroupSortParameters()
        {
            this.GroupSortParameters.Add(new SortContainer<BaseTestGroupRowModel>(this.GroupSortParameters, Networks.Sort_AddressAscending, SortExpressionComparer<BaseTestGroupRowModel>.Ascending(m => m.Address)));
            this.GroupSortParameters.Add(new SortContainer<BaseTestGroupRowModel>(this.GroupSortParameters, Networks.Sort_AddressDescending, SortExpressionComparer<BaseTestGroupRowModel>.Descending(m => m.Address)));
            this.GroupSortParameters.Add(new SortContainer<BaseTestGroupRowModel>(this.GroupSortParameters, Networks.Sort_NameAscending, SortExpressionComparer<BaseTestGroupRowModel>.Ascending(m => m.Name)));
            this.GroupSortParameters.Add(new SortContainer<BaseTestGroupRowModel>(this.GroupSortParameters, Networks.Sort_NameDescending, SortExpressionComparer<BaseTestGroupRowModel>.Descending(m => m.Name)));
            this.GroupSortParameters.SelectedItem = this.GroupSortParameters.SortItems.FirstOrDefault();
        }

        #endregion

        #region [Device Commands]

        /// <summary>
        /// All the current Backing Devices
        /// </summary>
        private IObservableCollection<BaseDeviceEELRowModel> devices;

        /// <summary>
        /// The collection of Current Devices
        /// </summary>
        public IObservableCollection<BaseDeviceEELRowModel> Devices
        {
            get => this.devices;
            private set => this.RaiseAndSetIfChanged(ref this.devices, value);
        }

        private CheckableItemGroup<BaseDeviceEELRowModel> checkabledevices;

        public CheckableItemGroup<BaseDeviceEELRowModel> CheckableDevices
        {
            get => this.checkabledevices;
            private set => this.RaiseAndSetIfChanged(ref this.checkabledevices, value);
        }

        public int DeviceCount
        {
            get => this.devicecountpropertyhelper.Value;
        }

        public string DevicesTitle
        {
            get => this.devicestitlepropertyhelper.Value;
        }

        public bool IsAddMultipleDevicesPopupClosed
        {
            get => this.isaddmultipledevicespopupclosedhelper.Value;
        }

        bool isdeviceediting;

        public bool IsDeviceEditing
        {
            get => this.isdeviceediting;
            set => this.RaiseAndSetIfChanged(ref this.isdeviceediting, value);
        }

        public bool IsDeviceSelectionEnabled
        {
            get => this.isdeviceselectionenabledhelper.Value;
        }

        /// <summary>
        /// Enumerable.Range(0, 255) yields the 255 addresses 0 through 254, so address 255 is never
        /// offered for a new device.
        /// </summary>
        public IEnumerable<int> AddMultipleAvailableDeviceAddresses
        {
            get => Enumerable.Range(0, 255);
        }

        /// <summary>
        /// Set by RefreshChannelsData from the device lookup at the current start address.
        /// </summary>
        bool addmultipledeviceexist = false;
        public bool AddMultipleDeviceExists
        {
            get => this.addmultipledeviceexist;
            set => this.RaiseAndSetIfChanged(ref this.addmultipledeviceexist, value);
        }

        private string addmultipledevicename = string.Empty;
        public string AddMultipleDeviceName
        {
            get => this.addmultipledevicename;
            set => this.RaiseAndSetIfChanged(ref this.addmultipledevicename, value);
        }

        private string addmultipledevicenameprefix = Networks.DALI_2_Gateway_Prefix;
        public string AddMultipleDeviceNamePrefix
        {
            get => this.addmultipledevicenameprefix;
            set => this.RaiseAndSetIfChanged(ref this.addmultipledevicenameprefix, value);
        }

        private int addmultipledevicesstartaddress = 0;
        public int AddMultipleDeviceStartAddress
        {
            get => this.addmultipledevicesstartaddress;
            set => this.RaiseAndSetIfChanged(ref this.addmultipledevicesstartaddress, value);
        }


        private bool addmultiplechannelexist = false;
        public bool AddMultipleChannelExists
        {
            get => this.addmultiplechannelexist;
            set => this.RaiseAndSetIfChanged(ref this.addmultiplechannelexist, value);
        }

        private string addmultiplechannelname = string.Empty;
        public string AddMultipleChannelName
        {
            get => this.addmultiplechannelname;
            set => this.RaiseAndSetIfChanged(ref this.addmultiplechannelname, value);
        }

        /// <summary>
        /// Offers two channel addresses, 0 shown as "A" and 1 shown as "B", and builds a new list
        /// on every read.
        /// </summary>
        public IEnumerable<KeyValueSelectionPair> AddMultipleAvailableChannelAddresses
        {
            get => Enumerable.Range(0, 2).Select(x => new KeyValueSelectionPair() { DisplayValue = "ABCD".Substring(x, 1), SelectedValue = x }).ToList();
        }

        private int addmultiplechannelsstartaddress = 0;
        public int AddMultipleChannelStartAddress
        {
            get => this.addmultiplechannelsstartaddress;
            set => this.RaiseAndSetIfChanged(ref this.addmultiplechannelsstartaddress, value);
        }


        private int addmultiplesubchannelsstartaddress = 0;

        public IEnumerable<int> AddMultipleAvailableSubChannelAddresses
        {
            get => this.addmultiplesubchannelsstartaddresses;
            set => this.RaiseAndSetIfChanged(ref this.addmultiplesubchannelsstartaddresses, value);
        }

        public int AddMultipleSubChannelStartAddress
        {
            get => this.addmultiplesubchannelsstartaddress;
            set => this.RaiseAndSetIfChanged(ref this.addmultiplesubchannelsstartaddress, value);
        }

        int addmultiplesubchannelsavailablecount = DefaultMultipleCount;
        int addmultiplesubchannelcount = DefaultMultipleCount;
        string addmultiplechannelnameprefix = Networks.EEL_Line;
        string addmultiplesubchannelnameprefix = Networks.DALI_ECG_DT1_Prefix;
        public int AddMultipleSubChannelCount
        {
            get => this.addmultiplesubchannelcount;
            set => this.RaiseAndSetIfChanged(ref this.addmultiplesubchannelcount, value);
        }

        public string AddMultipleChannelNamePrefix
        {
            get => this.addmultiplechannelnameprefix;
            set => this.RaiseAndSetIfChanged(ref this.addmultiplechannelnameprefix, value);
        }

        public string AddMultipleSubChannelNamePrefix
        {
            get => this.addmultiplesubchannelnameprefix;
            set => this.RaiseAndSetIfChanged(ref this.addmultiplesubchannelnameprefix, value);
        }

        private ReadOnlyObservableCollection<Channel> existingchannels;
        public ReadOnlyObservableCollection<Channel> ExistingChannels
        {
            get => this.existingchannels;
            private set => this.RaiseAndSetIfChanged(ref this.existingchannels, value);
        }

        private ReadOnlyObservableCollection<SubChannel> existingsubchannels;
        public ReadOnlyObservableCollection<SubChannel> ExistingSubChannels
        {
            get => this.existingsubchannels;
            private set => this.RaiseAndSetIfChanged(ref this.existingsubchannels, value);
        }

        public int AddMultipleSubChannelsAvailableCount
        {
            get => this.addmultiplesubchannelsavailablecount;
            set => this.RaiseAndSetIfChanged(ref this.addmultiplesubchannelsavailablecount, value);
        }

        /// <summary>
        /// Default light source life. The reset branch of RefreshAddMultipleDeviceChannelsData
        /// restores the same value, and it is stored on every created sub-channel.
        /// </summary>
        int addmultiplelightsourcelife = 1825;
        public int AddMultipleLightSourceLife
        {
            get => this.addmultiplelightsourcelife;
            set => this.RaiseAndSetIfChanged(ref this.addmultiplelightsourcelife, value);
        }

        /// <summary>
        /// 255 is the address that the choice lists show under the unassigned label. It is also the
        /// fallback when the chosen test group disappears.
        /// </summary>
        int addmultipletestgroupaddress = 255;
        public int AddMultipleTestGroupAddress
        {
            get => this.addmultipletestgroupaddress;
            set => this.RaiseAndSetIfChanged(ref this.addmultipletestgroupaddress, value);
        }

        /// <summary>
        /// Refreshes the Add MultipleDevices ComboBoxes Data
        /// </summary>
        private void RefreshAddMultipleDeviceChannelsData(IChangeSet<BaseDeviceEELRowModel, (int, int, int)> changeset)
        {
            this.Log.Trace("Entered RefreshAddMultipleDeviceChannelsData");
            try
            {
                this.RefreshChannelsData(AddMultipleDeviceStartAddress);
                // For example, if test group 7 was chosen and is then deleted, the address falls
                // back to 255.
                AddMultipleTestGroupAddress = AvailableTestGroups.Any(x => x.SelectedValue == AddMultipleTestGroupAddress) ? AddMultipleTestGroupAddress : 255;

                if (changeset == default)
                {
                    // Uses the available count that RefreshChannelsData computed just above, so
                    // those two steps must stay in this order. For example, 12 free addresses give
                    // a count of 12.
                    AddMultipleSubChannelCount = AddMultipleSubChannelsAvailableCount < DefaultMultipleCount ? AddMultipleSubChannelsAvailableCount : DefaultMultipleCount;
                    AddMultipleDeviceNamePrefix = Networks.DALI_2_Gateway_Prefix;
                    AddMultipleChannelNamePrefix = Networks.EEL_Line;
                    AddMultipleSubChannelNamePrefix = Networks.DALI_ECG_DT1_Prefix;
                    AddMultipleLightSourceLife = 1825;
                    AddMultipleTestGroupAddress = 255;
                }
            }
            catch (Exception e)
            {
                this.Log.Error(e);
                dialogservice.ShowCustomDialog(Common.Error, Common.Error, Networks.Error_RefreshingAddMultipleData, new DialogButton[1], DialogButton.Ok, DialogType.Error);
            }
            finally
            {
                this.Log.Trace("Exited RefreshAddMultipleDeviceChannelsData");
            }
        }

        /// <summary>
        /// Refreshes the Add Multiple Channels Data for a device
        /// </summary>
        private void RefreshChannelsData(int deviceid)
        {
            var device = this.networkservice.LookupDevice(networkaddress, applicationaddress, deviceid);
            this.AddMultipleDeviceExists = device != null;
            this.AddMultipleDeviceName = AddMultipleDeviceExists ? device.Name : string.Empty;
            AddMultipleChannelStartAddress = this.AddMultipleAvailableChannelAddresses.OrderBy(x => x.SelectedValue).FirstOrDefault().SelectedValue;
            RefreshSubChannelsData(deviceid, AddMultipleChannelStartAddress);
        }

        /// <summary>
        /// For an existing channel, the service reports the free sub-channel addresses; a channel
        /// that does not exist yet offers all of 0..63. The start becomes the lowest free address,
        /// or -1 when none is free.
        /// </summary>
        private void RefreshSubChannelsData(int deviceid, int channelid)
        {
            var channel = this.networkservice.LookupChannel(networkaddress, applicationaddress, deviceid, channelid);
            this.AddMultipleChannelExists = channel != null;
            this.AddMultipleChannelName = AddMultipleChannelExists ? channel.Name : string.Empty;

            // For example, a new channel gives 64 addresses with start 0, while a channel that
            // already uses 0 to 9 gives whatever free addresses the service returns.
            this.AddMultipleAvailableSubChannelAddresses = AddMultipleChannelExists ? this.networkservice.GetAvailableSubChannelAddresses(networkaddress, applicationaddress, deviceid, channelid) : Enumerable.Range(0, 64);
            var availableaddresses = this.AddMultipleAvailableSubChannelAddresses.Count();
            this.AddMultipleSubChannelsAvailableCount = availableaddresses;
            this.AddMultipleSubChannelStartAddress = availableaddresses == 0 ? -1 : this.AddMultipleAvailableSubChannelAddresses.OrderBy(x => x).FirstOrDefault();
        }

        /// <summary>
        /// Each device sort item is also exposed as its own property, besides being added to
        /// DeviceSortParameters.
        /// </summary>
        public SortContainer<BaseDeviceEELRowModel> CDGAddressColumnAscending { get; private set; }
        public SortContainer<BaseDeviceEELRowModel> CDGAddressColumnDescending { get; private set; }
        public SortContainer<BaseDeviceEELRowModel> CDGNameColumnAscending { get; private set; }
        public SortContainer<BaseDeviceEELRowModel> CDGNameColumnDescending { get; private set; }
        public SortContainer<BaseDeviceEELRowModel> LineABColumnAscending { get; private set; }
        public SortContainer<BaseDeviceEELRowModel> LineABColumnDescending { get; private set; }
        public SortContainer<BaseDeviceEELRowModel> LineNameColumnAscending { get; private set; }
        public SortContainer<BaseDeviceEELRowModel> LineNameColumnDescending { get; private set; }
        public SortContainer<BaseDeviceEELRowModel> ObjectIDColumnAscending { get; private set; }
        public SortContainer<BaseDeviceEELRowModel> ObjectIDColumnDescending { get; private set; }
        public SortContainer<BaseDeviceEELRowModel> EELNameColumnAscending { get; private set; }
        public SortContainer<BaseDeviceEELRowModel> EELNameColumnDescending { get; private set; }
        public SortContainer<BaseDeviceEELRowModel> LightSourceLifeColumnAscending { get; private set; }
        public SortContainer<BaseDeviceEELRowModel> LightSourceLifeColumnDescending { get; private set; }
        public SortContainer<BaseDeviceEELRowModel> TestGroupColumnAscending { get; private set; }
        public SortContainer<BaseDeviceEELRowModel> TestGroupColumnDescending { get; private set; }

        /// <summary>
        /// Builds 16 comparers, an ascending and a descending one for each of eight row fields,
        /// adds them in that order and selects the first one, ascending device address.
        /// </summary>
        private void ConfigureDeviceSortParameters()
        {
            CDGAddressColumnAscending = new(this.DeviceSortParameters, Networks.EEL_CDGAddress + " " + Networks.Sort_Ascending, DynamicData.Binding.SortExpressionComparer<BaseDeviceEELRowModel>.Ascending(m => m.DeviceID));
            CDGAddressColumnDescending = new(this.DeviceSortParameters, Networks.EEL_CDGAddress + " " + Networks.Sort_Descending, DynamicData.Binding.SortExpressionComparer<BaseDeviceEELRowModel>.Descending(m => m.DeviceID));
            CDGNameColumnAscending = new(this.DeviceSortParameters, Networks.EEL_CDGName + " " + Networks.Sort_Ascending, DynamicData.Binding.SortExpressionComparer<BaseDeviceEELRowModel>.Ascending(m => m.DeviceName));
            CDGNameColumnDescending = new(this.DeviceSortParameters, Networks.EEL_CDGName + " " + Networks.Sort_Descending, DynamicData.Binding.SortExpressionComparer<BaseDeviceEELRowModel>.Descending(m => m.DeviceName));
            LineABColumnAscending = new(this.DeviceSortParameters, Networks.EEL_Line + " " + Networks.Sort_Ascending, DynamicData.Binding.SortExpressionComparer<BaseDeviceEELRowModel>.Ascending(m => m.ChannelID));
            LineABColumnDescending = new(this.DeviceSortParameters, Networks.EEL_Line + " " + Networks.Sort_Descending, DynamicData.Binding.SortExpressionComparer<BaseDeviceEELRowModel>.Descending(m => m.ChannelID));
            LineNameColumnAscending = new(this.DeviceSortParameters, Networks.EEL_LineName + " " + Networks.Sort_Ascending, DynamicData.Binding.SortExpressionComparer<BaseDeviceEELRowModel>.Ascending(m => m.ChannelName));
            LineNameColumnDescending = new(this.DeviceSortParameters, Networks.EEL_LineName + " " + Networks.Sort_Descending, DynamicData.Binding.SortExpressionComparer<BaseDeviceEELRowModel>.Descending(m => m.ChannelName));
            ObjectIDColumnAscending = new(this.DeviceSortParameters, Networks.Dali_Sort_ObjectIdAscending, DynamicData.Binding.SortExpressionComparer<BaseDeviceEELRowModel>.Ascending(m => m.SubChannelID));
            ObjectIDColumnDescending = new(this.DeviceSortParameters, Networks.Dali_Sort_ObjectIdDescending, DynamicData.Binding.SortExpressionComparer<BaseDeviceEELRowModel>.Descending(m => m.SubChannelID));
            EELNameColumnAscending = new(this.DeviceSortParameters, Networks.DaliDevice_EELNameColumnHeader + " " + Networks.Sort_Ascending, DynamicData.Binding.SortExpressionComparer<BaseDeviceEELRowModel>.Ascending(m => m.SubChannelName));
            EELNameColumnDescending = new(this.DeviceSortParameters, Networks.DaliDevice_EELNameColumnHeader + " " + Networks.Sort_Descending, DynamicData.Binding.SortExpressionComparer<BaseDeviceEELRowModel>.Descending(m => m.SubChannelName));
            LightSourceLifeColumnAscending = new(this.DeviceSortParameters, Networks.DaliDevice_LightSourceLifeColumnHeader + " " + Networks.Sort_Ascending, DynamicData.Binding.SortExpressionComparer<BaseDeviceEELRowModel>.Ascending(m => m.LightSourceLife));
            LightSourceLifeColumnDescending = new(this.DeviceSortParameters, Networks.DaliDevice_LightSourceLifeColumnHeader + " " + Networks.Sort_Descending, DynamicData.Binding.SortExpressionComparer<BaseDeviceEELRowModel>.Descending(m => m.LightSourceLife));
            TestGroupColumnAscending = new(this.DeviceSortParameters, Networks.DaliDevice_TestGroupColumnHeader + " " + Networks.Sort_Ascending, DynamicData.Binding.SortExpressionComparer<BaseDeviceEELRowModel>.Ascending(m => m.TestGroup));
            TestGroupColumnDescending = new(this.DeviceSortParameters, Networks.DaliDevice_TestGroupColumnHeader + " " + Networks.Sort_Descending, DynamicData.Binding.SortExpressionComparer<BaseDeviceEELRowModel>.Descending(m => m.TestGroup));
            this.DeviceSortParameters.Add(CDGAddressColumnAscending);
            this.DeviceSortParameters.Add(CDGAddressColumnDescending);
            this.DeviceSortParameters.Add(CDGNameColumnAscending);
            this.DeviceSortParameters.Add(CDGNameColumnDescending);
            this.DeviceSortParameters.Add(LineABColumnAscending);
            this.DeviceSortParameters.Add(LineABColumnDescending);
            this.DeviceSortParameters.Add(LineNameColumnAscending);
            this.DeviceSortParameters.Add(LineNameColumnDescending);
            this.DeviceSortParameters.Add(ObjectIDColumnAscending);
            this.DeviceSortParameters.Add(ObjectIDColumnDescending);
            this.DeviceSortParameters.Add(EELNameColumnAscending);
            this.DeviceSortParameters.Add(EELNameColumnDescending);
            this.DeviceSortParameters.Add(LightSourceLifeColumnAscending);
            this.DeviceSortParameters.Add(LightSourceLifeColumnDescending);
            this.DeviceSortParameters.Add(TestGroupColumnAscending);
            this.DeviceSortParameters.Add(TestGroupColumnDescending);
            this.DeviceSortParameters.SelectedItem = this.DeviceSortParameters.SortItems.FirstOrDefault();
        }
        #endregion

        #region [Disposable]

        /// <summary>
        /// The disposed flag makes repeated calls do nothing. Constructor subscriptions are
        /// released only when disposing is true, while base disposal runs in both cases before the
        /// flag is set.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (this.disposed)
            {
                return;
            }
            else
            {
                // dispose of managed resources
                if (disposing)
                {
                    this.disposables.Dispose();
                }

                base.Dispose(disposing);
                this.disposed = true;
            }
        }

        #endregion
    }

    #endregion
}
