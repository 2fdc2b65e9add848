/*
 * Sets up the devices view model's reactive state each time it is activated. It binds the title to
 * the network cache and configures the project and network device sections. It then derives
 * observables from the deployment queue's active jobs for this network, from NetworkStatus, from
 * the property editor's unsaved state and from the current selections, and turns them into
 * read-only properties and command can-execute conditions. Subscriptions and most commands go to
 * the caller through the dispose callback. Finally it attaches service events and starts
 * processing of the network's new units.
 */
using DynamicData;
using DynamicData.Binding;
using Microsoft.Win32;
using ReactiveUI;
using IxneNor.CBus.Commission.Classes;
using IxneNor.CBus.Commission.Interfaces;
using IxneNor.CBus.Commission.Services;
using IxneNor.CBus.Commission.Views;
using IxneNor.CBus.CGate;
using IxneNor.CBus.Core;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;
using IxneNor.CBus.PropertyEditor;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using IxneNor.CBus.Services;
using IxneNor.CBus.Services.Interfaces.Queue;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using DynamicData.Aggregation;

namespace IxneNor.CBus.Commission.ViewModels
{
    public partial class CBusDevicesViewModel : BaseViewModel
    {
        /// <summary>
        /// Each subscription and command passed to dispose is handed to the caller-supplied
        /// callback, which decides when it ends.
        /// </summary>
        private void ViewModelActivated(Action<IDisposable> dispose)
        {
            Log.Trace("Entered (ViewModelActivated)");

            // WatchValue emits whenever the cache entry for networkaddress changes, so Title
            // follows that entry's TagName.
            titlepropertyhelper = networkservice
                                    .ObservableNetworksCache
                                    .WatchValue(networkaddress)
                                    .Select(x => x.TagName)
                                    .ToProperty(this, x => x.Title);


            ConfigureProjectDevicesSection(dispose);

            ConfigureNetworkDevicesSection(dispose);

            // True when the property editor has no unsaved changes; DistinctUntilChanged stops
            // repeated values from re-firing every condition that combines it.
            var isallpropertiessaved = this.WhenAnyValue(x => x.propertyeditorservice.IsModified)
                                           .Select(x => !x)
                                           .DistinctUntilChanged();

            // Live set of this network's jobs in any state other than Completed or Error.
            // AutoRefresh re-runs the filters when a job's properties change, so a job that moves
            // to Completed drops out without being removed from the queue.
            var deploymentextractjobqueryresult = deploymentqueueservice.Jobs
                                                                        .Connect()
                                                                        .AutoRefresh()
                                                                        .Filter(job => job.State != NetworkJobState.Completed && job.State != NetworkJobState.Error)
                                                                        .Filter(job => job.IsInNetwork(networkaddress));

            // Only deploy and extract jobs for CBus or DALI lines count here. IsNotEmpty gives
            // true once the set has an item and Select inverts it, so one running
            // ExtractDaliLineJob makes HasNoDeploymentExtractinQueue false.
            nodeployextractjobhelper = deploymentextractjobqueryresult.Filter(job => job is DeployCBusJob || job is DeployDaliLineJob || job is ExtractCBusJob || job is ExtractDaliLineJob)
                                   .IsNotEmpty()
                                   .Select(x => !x)
                                   .ToProperty(this, x => x.HasNoDeploymentExtractinQueue);

            // The same test restricted to deploy jobs; it backs HasNoDeploymentinQueue, which in
            // turn gates extraction.
            var projecteditdeployentextractjobs = deploymentextractjobqueryresult.Filter(job => job is DeployCBusJob || job is DeployDaliLineJob)
                                   .IsNotEmpty()
                                   .Select(x => !x);

            nodeployjobhelper = projecteditdeployentextractjobs.ToProperty(this, x => x.HasNoDeploymentinQueue);


            // True while no extract job is active; it is reused below as an And term, blocking
            // project readdressing, selected deploy and deploy-all while extraction runs.
            var extractionjobs = deploymentextractjobqueryresult.Filter(job => job is ExtractCBusJob || job is ExtractDaliLineJob)
                                                               .IsNotEmpty()
                                                               .Select(x => !x);
            noextractjobhelper = extractionjobs.ToProperty(this, x => x.HasNoExtractinQueue);

            UpdateCanExtractProperty();

            // Switch drops the subscription to the previous live network object when the cache
            // entry is replaced, so only the current instance's flag is watched. Where(v => v)
            // ignores resets to false, and the dialog is shown on the dispatcher.
            dispose(livenetworkservice.LiveNetworks
                                    .WatchValue(networkaddress)
                                    .WhereNotNull()
                                    .Select(ln => ln.WhenAnyValue(n => n.ShowDuplicateDeviceConfirmation)).Switch()
                                    .Where(v => v)
                                    .ObserveOn(schedulerservice.Dispatcher)
                                    .Subscribe(async _ => await ShowDuplicateDeviceDialogAsync()));

            //Unravel result notification
            dispose(livenetworkservice.LiveNetworks
                                    .WatchValue(networkaddress)
                                    .WhereNotNull()
                                    .Select(ln => ln.WhenAnyValue(n => n.ShowUnravelResult)).Switch()
                                    .Where(v => v)
                                    .ObserveOn(schedulerservice.Dispatcher)
                                    .Subscribe(async _ => await ShowUnravelResult()));

            ConfigureMatchStatus(dispose);

            // Derived only from NetworkStatus: true for Closed, Open or Scanned and false for any
            // other status, such as Scanning.
            var hasnodeploymentextractioninqueue = this.WhenAnyValue(x => x.NetworkStatus)
                                                .Select(status => status == NetworkStatusEnum.Closed || status == NetworkStatusEnum.Open || status == NetworkStatusEnum.Scanned);

            // True only while Scanning; it is the sole can-execute condition of CancelScanNetwork.
            var hasnocriticaljobsinqueue = this.WhenAnyValue(x => x.NetworkStatus)
                                            .Select(v => v == NetworkStatusEnum.Scanning);

            // Combines three conditions via And: no active deploy or extract job, a status of
            // Closed, Open or Scanned, and no unsaved editor changes.
            canscan = this.WhenAnyValue(x => x.HasNoDeploymentExtractinQueue)
                                .And(hasnodeploymentextractioninqueue)
                                .And(isallpropertiessaved)
                                .DistinctUntilChanged()
                                .ObserveOn(schedulerservice.Dispatcher)
                                .ToProperty(this, x => x.CanScan);

            // Unravelling additionally needs a completed scan; NetworkStatus and the queue flag
            // are combined in one WhenAnyValue and then joined with the saved-edits stream.
            canunravel = this.WhenAnyValue(x => x.NetworkStatus, x => x.HasNoDeploymentExtractinQueue, (status, noiteminqueue) => noiteminqueue && status == NetworkStatusEnum.Scanned)
                                .And(isallpropertiessaved)
                                .DistinctUntilChanged()
                                .ObserveOn(schedulerservice.Dispatcher)
                                .ToProperty(this, x => x.Canunravel);


            // After each transition to Scanned, the address of every selected project device with
            // a FULL match is passed to the property editor. Other statuses and PARTIAL matches
            // are ignored.
            dispose(this.WhenAnyValue(x => x.NetworkStatus)
                        .ObserveOn(schedulerservice.Dispatcher)
                        .Subscribe(x =>
                        {
                            if (!x.Equals(NetworkStatusEnum.Scanned))
                                return;

                            // This is a lazy query, so both Any and the foreach below enumerate
                            // SelectedItems.
                            var matchedonline = CheckableProjectDevices.SelectedItems.Where(b => b.MatchStatus.Equals(CBusDeviceMatchStatus.FULL));
                            if (!matchedonline.Any())
                                return;

                            foreach (var device in matchedonline)
                            {
                                propertyeditorservice.UpdateObject(device.Address.Value);
                            }
                        }));

            // Recomputed on every selection change. When true it blocks CanExtractSelected below.
            dispose(this.WhenAnyValue(x => x.SelectedNetworkDevice)
                        .ObserveOn(schedulerservice.Dispatcher)
                        .Subscribe(x =>
                        {
                            UnmatchedBridgeDevice = IsUnMatchedBridgeDevice(x);
                        }));

            // Refresh has no can-execute condition.
            Refresh = ReactiveCommand.CreateFromTask(ExecuteRefreshAsync);

            // StartAsync passes a token to ExecuteScanAsync and cancels it when the subscription
            // is disposed. TakeUntil disposes that subscription as soon as CancelScanNetwork
            // produces a value, which cancels the scan. The lambda reads CancelScanNetwork only
            // when the command runs, so its assignment further down is already done by then.
            ScanNetwork = ReactiveCommand.CreateFromObservable(() =>
            {
                var execution = Observable.StartAsync(ct => ExecuteScanAsync(ct))
                                         .TakeUntil(CancelScanNetwork)
                                         .ObserveOn(schedulerservice.ThreadPool);

                return execution;
            });

            // Unlike scanning, there is no TakeUntil here, so nothing in this method cancels an
            // unravel once started.
            UnravelNetwork = ReactiveCommand.CreateFromObservable(() =>
            {
                var execution = Observable.StartAsync(ct => ExecuteUnravelAsync(ct))
                                          .ObserveOn(schedulerservice.ThreadPool);

                return execution;
            });

            // IsUnraveling mirrors UnravelNetwork.IsExecuting and is one of the conditions for
            // ConfirmChannelDimmingMode.
            UnravelNetwork.IsExecuting.ToProperty(this, x => x.IsUnraveling, out isunraveling);

            // Makes MakeNetwork executable only for one checked wired bridge device after a scan
            // that passes CheckIfCanMakeNetwork. The checked count is read only when
            // SelectedNetworkDevice or NetworkStatus change, so checking or unchecking a device on
            // its own does not re-evaluate it.
            var isnotscanning = this.WhenAnyValue(x => x.SelectedNetworkDevice, x => x.NetworkStatus, (netdev, netstatus) =>
            {
                return netdev != null
                         && netstatus == NetworkStatusEnum.Scanned
                         && NetworkDevices.Count(x => x.IsChecked) == 1
                         && IsWiredBridgeDevice(netdev)
                         && CheckIfCanMakeNetwork(netdev);

            })
                                        .DistinctUntilChanged();


            var isnotConvertUnitInProgressingUnit = this.WhenAnyValue(x => x.ConvertUnitInProgress, x => !x);

            // Deletion needs a selected project device that is neither a bridge nor a child NAC,
            // approval from CanDeleteProjectDevices, and no unit conversion in progress.
            // CanDeleteProjectDevices is evaluated only on selection change.
            var isnotdeleteable = this.WhenAnyValue(x => x.SelectedProjectDevice, x => x != null && !IsBridgeDevice(x) && !IsChildNACDevice(x) && CanDeleteProjectDevices())
                                        .And(isnotConvertUnitInProgressingUnit);

            // False while a readdress is in progress. It is the only condition of the three
            // readdress commands created below.
            var isnotreaddressable = this.WhenAnyValue(x => x.ReaddressingInProgress, readdressprogressing => !readdressprogressing);

            // Readdressing a project device needs a single selected device that is neither a
            // bridge nor an IP layer, no readdress or conversion in progress, and no active
            // extract job.
            var isnotreaddressmultiple = this.WhenAnyValue(x => x.SelectedProjectDevice, x => x != null && !IsBridgeDevice(x) && !IsMultipleDeviceSelected() && !IsIPLayer(x))
                                             .And(isnotreaddressable.And(isnotConvertUnitInProgressingUnit))
                                             .And(extractionjobs)
                                             .DistinctUntilChanged()
                                             .ObserveOn(schedulerservice.Dispatcher);


            // IsMultipleDeviceSelected is read only when SelectedProjectDevice changes.
            var isconvertableUnit = this.WhenAnyValue(x => x.SelectedProjectDevice, (CBusDeviceRowModel x) => x != null && IsConvertUnitSupportedDevice(x) && !IsMultipleDeviceSelected()).ObserveOn(schedulerservice.Dispatcher);

            // True only when readdressing would change something. The device must not exist on the
            // network (DeviceExists_Yes, compared case-insensitively) and must have a partially
            // matched network device at another address. A project device at 12 with partial
            // matches at 12 and 20 qualifies because of 20; with only 12 it does not.
            canreadresstomatchnetwork = this.WhenAnyValue(x => x.SelectedProjectDevice, x => x.HasNoDeploymentExtractinQueue, (x, y) =>
                                                    x != null && y && !IsBridgeDevice(x) && !IsMultipleDeviceSelected() && !IsIPLayer(x)
                                                        && !x.ExistsOnNetwork.Equals(Networks.DeviceExists_Yes, StringComparison.OrdinalIgnoreCase)
                                                        && GetPartiallyMatchedNetworkDevice(x).Any(dev => dev.Address != x.Address)
                                                        )
                                                     .And(isnotConvertUnitInProgressingUnit)
                                                     .DistinctUntilChanged()
                                                     .ObserveOn(schedulerservice.Dispatcher)
                                                     .ToProperty(this, x => x.CanReadresstoMatchNetwork);

            // Readdressing a network device needs a completed scan, no active deploy or extract
            // job, exactly one selected network device that is not a bridge, and no unsaved edits.
            canreadressnetworkdevice = this.WhenAnyValue(x => x.SelectedNetworkDevice, x => x.HasNoDeploymentExtractinQueue, x => x.NetworkStatus, (x, y, netstatus) => x != null && y && netstatus == NetworkStatusEnum.Scanned
                                                                && CheckableNetworkDevices.SelectedItems.Count == 1 && !IsBridgeDevice(x))
                                                            .And(isallpropertiessaved)
                                                            .DistinctUntilChanged()
                                                            .ObserveOn(schedulerservice.Dispatcher)
                                                            .ToProperty(this, x => x.CanReadressNetworkdevice);

            // Mirror of the project-side rule: the network device must not exist in the project
            // and must have a partially matched project device at a different address.
            canreadresstomatchproject = this.WhenAnyValue(x => x.SelectedNetworkDevice, x => x.HasNoDeploymentExtractinQueue, x => x.NetworkStatus, (x, y, netstatus)
                                                    => x != null && y && netstatus == NetworkStatusEnum.Scanned && !IsBridgeDevice(x)
                                                        && (!x.ExistsInProject.Equals(Networks.DeviceExists_Yes, StringComparison.OrdinalIgnoreCase))
                                                        && (GetPartiallyMatchedProjectDevices(x).Any(dev => dev.Address != x.Address))
                                                    )
                                                .And(isallpropertiessaved)
                                                .DistinctUntilChanged()
                                                .ObserveOn(schedulerservice.Dispatcher)
                                                .ToProperty(this, x => x.CanReadresstoMatchProject);

            // Unlike the readdress conditions, this one does not require saved editor changes. The
            // unit type must pass DeviceRegistry.IsGroupAgentRegistered and exactly one network
            // device must be selected.
            canshownetworkproperties = this.WhenAnyValue(x => x.SelectedNetworkDevice, x => x.HasNoDeploymentExtractinQueue, x => x.NetworkStatus, (x, y, netstatus) => x != null && y && netstatus == NetworkStatusEnum.Scanned
                                                                                        && DeviceRegistry.IsGroupAgentRegistered(x.UnitType) && CheckableNetworkDevices.SelectedItems.Count == 1)
                                            .DistinctUntilChanged()
                                            .ObserveOn(schedulerservice.Dispatcher)
                                            .ToProperty(this, x => x.CanshowNetworkProperties);

            // WhenAnyValue on CheckableNetworkDevices fires when that property is reassigned, not
            // when its contents change. The ToProperty result is discarded because the helper is
            // returned through the out parameter.
            _ = this.WhenAnyValue(x => x.SelectedNetworkDevice, x => x.CheckableNetworkDevices,
                                        (selected, checkable) => checkable.SingleItem != null && selected != null && DeviceRegistry.IsGroupAgentRegistered(selected.UnitType) && DeviceConstants.IsUnitTypeDIMDDX(selected.UnitType))
                .DistinctUntilChanged()
                .ObserveOn(schedulerservice.Dispatcher)
                .ToProperty(this, x => x.IsNetworkDimmerDeviceSelected, out isnetworkdimmerselected);

            // Adds a firmware test to the dimmer check: it passes when
            // DataHelper.VersionComparison("1.3.0", Firmware) returns zero or more.
            _ = this.WhenAnyValue(x => x.SelectedNetworkDevice, x => x.IsNetworkDimmerDeviceSelected, (selected, isdimmer) => selected != null && isdimmer && DataHelper.VersionComparison("1.3.0", selected.Firmware) >= 0)
                .DistinctUntilChanged()
                .ObserveOn(schedulerservice.Dispatcher)
                .ToProperty(this, x => x.IsNetworkDeviceDimmable, out isnetworkdevicedimmable);

            // Only defines the observable; nothing is subscribed until ConfirmChannelDimmingMode
            // uses it. It requires a dimmable device, a completed scan and no active deploy or
            // extract job. It also requires that no readdress, unravel or property-editor load is
            // in progress.
            var isnotreaddressablenetworkunit = this.WhenAnyValue(x => x.IsNetworkDeviceDimmable, x => x.HasNoDeploymentExtractinQueue, x => x.ReaddressingInProgress, x => x.IsUnraveling, x => x.IsNetworkDeviceLoadingInPE, x => x.NetworkStatus, (selected, hasnodeploy, readdressinprogress, unraveling, isloadinginpe, stat) => !readdressinprogress && !unraveling && !isloadinginpe && stat == NetworkStatusEnum.Scanned && hasnodeploy && selected).DistinctUntilChanged().ObserveOn(schedulerservice.Dispatcher);


            // Cancelling is only possible while the status is Scanning.
            CancelScanNetwork = ReactiveCommand.CreateFromTask(ExecuteCancelScanNetwork, hasnocriticaljobsinqueue);

            // Opening or closing uses the same status rule as scanning (Closed, Open or Scanned),
            // joined with the saved-edits stream.
            OpenCloseNetwork = ReactiveCommand.Create(ExecuteOpenCloseNetwork, this.WhenAnyValue(x => x.NetworkStatus, netstatus => netstatus == NetworkStatusEnum.Closed || netstatus == NetworkStatusEnum.Open || netstatus == NetworkStatusEnum.Scanned)
                                                                                    .DistinctUntilChanged()
                                                                                    .And(isallpropertiessaved)
                                                                                    .DistinctUntilChanged());


            MakeNetwork = ReactiveCommand.Create(ExecuteMakeNetwork, isnotscanning);

            DeleteProjectDevice = ReactiveCommand.Create(ExecuteDeleteProjectDevice, isnotdeleteable.DistinctUntilChanged());

            ReaddressProjectDevice = ReactiveCommand.Create(ExecuteReaddressProjectDevice, isnotreaddressmultiple);

            ConvertUnit = ReactiveCommand.Create(ExecuteConvertUnit, isconvertableUnit.DistinctUntilChanged());

            // ReaddressNetworkDevice and the two readdress-to-match commands below depend only on
            // no readdress being in progress. The finer CanReadress… properties above are separate
            // values and are not part of these can-execute streams.
            ReaddressNetworkDevice = ReactiveCommand.CreateFromTask(ExecuteReaddressNetworkDevice, isnotreaddressable);

            ReaddressToMatchNetwork = ReactiveCommand.CreateFromTask(ExecuteReaddressAsync, isnotreaddressable);

            ReaddressToMatchProject = ReactiveCommand.CreateFromTask(ExecuteViewMatchedUnitsAsync, isnotreaddressable);

            // No can-execute condition. While it runs, IsExecuting drives
            // IsNetworkDeviceLoadingInPE, which blocks ConfirmChannelDimmingMode.
            NetworkProperties = ReactiveCommand.CreateFromTask(a => UpdatePropertyEditorWithNetworkDevice());
            NetworkProperties.IsExecuting.ToProperty(this, x => x.IsNetworkDeviceLoadingInPE, out isnetworkdeviceloadinginpe);

            ConfirmChannelDimmingMode = ReactiveCommand.CreateFromTask(ExecuteConfirmChannelDimmingMode, isnotreaddressablenetworkunit);
            // Deploying selected devices needs CanDeployProjectDevice, a completed scan, no
            // readdress or conversion in progress and no active extract job. Pending deploy jobs
            // do not block it.
            candeployselected = this.WhenAnyValue(x => x.NetworkStatus, x => x.CanDeployProjectDevice, x => x.ReaddressingInProgress, (status, candeployprojdvc, readdressinprog) => candeployprojdvc && status == NetworkStatusEnum.Scanned && !readdressinprog)
                                                .And(isnotConvertUnitInProgressingUnit)
                                                .And(extractionjobs)
                                                .DistinctUntilChanged()
                                                .ObserveOn(schedulerservice.Dispatcher)
                                                .ToProperty(this, x => x.CanDeploySelected);

            // The extraction counterpart is blocked by pending deploy jobs
            // (HasNoDeploymentinQueue) and by an unmatched bridge device, but not by extract jobs.
            canextractselected = this.WhenAnyValue(x => x.NetworkStatus, x => x.CanExtractNetworkDevice,
                                               x => x.HasNoDeploymentinQueue, x => x.ReaddressingInProgress, x => x.UnmatchedBridgeDevice,
                                               (status, canextractnetworkdvc, noitemsinqueue, readdressinprog, unmatchedbridgedevice)
                                               => canextractnetworkdvc && status == NetworkStatusEnum.Scanned && noitemsinqueue && !readdressinprog && !unmatchedbridgedevice)
                                            .And(isnotConvertUnitInProgressingUnit)
                                            .DistinctUntilChanged()
                                            .ObserveOn(schedulerservice.Dispatcher)
                                            .ToProperty(this, x => x.CanExtractSelected);

            // Emits a fresh snapshot of the project devices on the dispatcher whenever the
            // collection changes or, through AutoRefresh, any item's property changes.
            var projectdevicesqueryresult = projectdevicesobservablecollection.ToObservableChangeSet()
                                                                           .AutoRefresh()
                                                                           .QueryWhenChanged()
                                                                           .ObserveOn(schedulerservice.Dispatcher);

            // True when at least one project device has a PARTIAL or FULL match. For example, one
            // PARTIAL device is enough.
            var hasprojectswithmatch = projectdevicesqueryresult.Select(devices => devices.Any(d => d.MatchStatus == CBusDeviceMatchStatus.PARTIAL || d.MatchStatus == CBusDeviceMatchStatus.FULL));

            // Deploy-all requires some matched project device and no active extract job. With one
            // PARTIAL device and no extraction running, it is enabled.
            var isdeploymentitemsqueueempty = hasprojectswithmatch
                                                .And(extractionjobs)
                                                .ObserveOn(schedulerservice.Dispatcher);

            // DeploySelectedDevices, ExtractSelectedDevices and ExtractAllDevices are created
            // without a can-execute stream; CanDeploySelected and CanExtractSelected are exposed
            // only as properties.
            DeploySelectedDevices = ReactiveCommand.CreateFromTask(ExecuteDeploySelectedDevicesAsync);

            DeployAllDevices = ReactiveCommand.CreateFromTask(ExecuteDeployAllDevicesAsync, isdeploymentitemsqueueempty);

            ExtractSelectedDevices = ReactiveCommand.CreateFromTask(ExecuteExtractSelectedDevicesAsync);

            ExtractAllDevices = ReactiveCommand.CreateFromTask(ExecuteExtractAllDevicesAsync);

            // These commands are handed to the dispose callback along with the subscriptions.
            dispose(CancelScanNetwork);
            dispose(OpenCloseNetwork);
            dispose(MakeNetwork);
            dispose(ReaddressProjectDevice);
            dispose(ReaddressNetworkDevice);
            dispose(ReaddressToMatchNetwork);
            dispose(ReaddressToMatchProject);
            dispose(DeploySelectedDevices);
            dispose(DeployAllDevices);
            dispose(ExtractSelectedDevices);
            dispose(ExtractAllDevices);

            // These are plain .NET events attached with +=, so dispose does not cover them.
            deviceservice.ProjectDevicesChanged += OnProjectDevicesChanged;
            propertyeditorservice.DeploymentQueueJobComplete += OnDeploymentQueueJobCompleted;
            dispose(deviceservice.AddingDevices.Subscribe(x => OnDeviceAdditioninProgress(x)));
            // Every save reported by the property editor is forwarded with false as the second
            // argument.
            dispose(propertyeditorservice.ChangesSaved.Subscribe(obj => OnDeviceAttributeChangedInPE(obj, false)));

            // ContinueWith without options runs TryAddDefaultChannelNameForNccDevice after
            // ProcessNewunit finishes, whether it succeeded or faulted. The resulting task is not
            // awaited, so activation returns before either step completes.
            ProcessNewunit(networkaddress)
                .ContinueWith(a => deviceservice.TryAddDefaultChannelNameForNccDevice(networkaddress));

            Log.Trace("Exited (ViewModelActivated)");
        }
    }
}
