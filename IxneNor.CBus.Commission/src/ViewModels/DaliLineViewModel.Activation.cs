/*
 * Builds the title binding, the enable conditions and the commands of the view model each time the
 * DALI line view is activated. Network status and checked-item properties become boolean
 * observables, and these gate the commands. The scan-style commands run their async work on the
 * thread pool and stop when CancelScanNetwork fires. The commands, the title helper and the
 * ChangesSaved subscription are handed to the activation's dispose callback. The device service
 * and property editor events are hooked last, after every command exists.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Net.Http.Headers;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Automation.Peers;
using DynamicData;
using DynamicData.PLinq;
using FluentValidation.Validators;
using Newtonsoft.Json;
using NLog;
using OxyPlot.Wpf;
using ReactiveUI;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;
using IxneNor.CBus.Models.Dali;
using IxneNor.CBus.PropertyEditor;
using IxneNor.CBus.Services;
using Unit = System.Reactive.Unit;

namespace IxneNor.CBus.Commission.ViewModels
{
    public partial class DaliLineViewModel : BaseViewModel
    {

        /// <summary>
        /// Called with the activation's registration callback. Anything passed to dispose lives
        /// only as long as this activation, so each resource created here that must end on
        /// deactivation has to go through it.
        /// </summary>
        private void ViewModelActivated(Action<IDisposable> dispose)
        {
            Log.Trace("Entered (ViewModelActivated)");

            // Looks up the live network for the (network, device, line) key and keeps following
            // it. WhereNotNull skips empty lookups, and Switch drops the previous network's name
            // stream when a new instance arrives. For Name "Floor 2" and GatewayName "GW1" the
            // title becomes "Floor 2 (GW1)". Updates are marshalled to the dispatcher scheduler
            // because Title is read by the UI.
            titlepropertyhelper = livenetworkservice.LiveDaliNetworks
                .WatchValue(new ValueTuple<int, int, int>(networkaddress, deviceaddress, linenumber))
                .WhereNotNull()
                .Select(dalinetwork => dalinetwork.WhenAnyValue(x => x.Name, x => x.GatewayName,
                    (a, b) => a + " (" + b + ")")).Switch()
                .ToProperty(this, x => x.Title, scheduler: schedulerservice.Dispatcher);
            dispose(titlepropertyhelper);

            // Both sections are configured before the conditions below, which read
            // CheckableNetworkDevices and the checked project counts.
            ConfigureProjectDevicesSection(dispose);
            ConfigureNetworkDevicesSection(dispose);

            // Open, Closed and Scanned all give true. Any other status, such as Scanning, gives
            // false.
            var isNetworkOpenOrClosedObservable = this.WhenAnyValue(x => x.NetworkStatus).Select(status =>
                status == NetworkStatusEnum.Open || status == NetworkStatusEnum.Closed ||
                status == NetworkStatusEnum.Scanned);
            // True only while the status is Scanning, which is when CancelScanNetwork is enabled.
            var isNotScanningObservable = this.WhenAnyValue(x => x.NetworkStatus).Select(v => v == NetworkStatusEnum.Scanning);
            var isScannedNetworkObservable = this.WhenAnyValue(x => x.NetworkStatus).Select(status =>
                status == NetworkStatusEnum.Open || status == NetworkStatusEnum.Closed ||
                status == NetworkStatusEnum.Scanned);
            // Most network-facing commands use this gate. They stay disabled until the status is
            // exactly Scanned.
            var isScanned = this.WhenAnyValue(x => x.NetworkStatus).Select(status =>
                status == NetworkStatusEnum.Scanned);
            // CombineLatest emits only after both sources have produced a value. WhenAnyValue
            // emits the current value at once, so each combined condition has a value as soon as
            // it is built.
            var isOneCheckedNetworkDevicePlusScanned = isScanned.CombineLatest(this.WhenAnyValue(x => x.CheckableNetworkDevices.CheckedCount)).Select(x => x.First && x.Second > 0);
            var isOneOneUnIdentifiable = isScanned.CombineLatest(this.WhenAnyValue(x => x.CheckableNetworkDevices.SingleItem)).Select(x => x.First && x.Second != null && x.Second.IsIdentifiable);
            // Ignores network status. It is true when exactly one project channel is checked and
            // the selected channel is not "Reconciled". With a count of 1 and no selected item,
            // the null-conditional yields null, which is not "Reconciled", so the result is true.
            var isOneProjectChannelScanned = this.WhenAnyValue(x => x.CheckedProjectChannelsCount).CombineLatest(this.WhenAnyValue(x => x.SelectedProjectChannelSingleItem)).Select(x => x.First == 1 && x.Second?.ExistsOnNetwork != "Reconciled");
            var isOneCheckedNetworkMissing = isScanned.CombineLatest(this.WhenAnyValue(x => x.CheckableNetworkDevices.SingleItem)).Select(x => x.First && x.Second != null && x.Second.IsMissing);
            // True only for a one-to-one pairing. One project channel with one network device
            // gives true, while two channels with one device gives false.
            var isOneChannelOnOneNetworkConnection = this.WhenAnyValue(x => x.CheckedProjectChannelsCount).CombineLatest(this.WhenAnyValue(x => x.CheckableNetworkDevices.CheckedCount)).Select(x => x.First == 1 && x.Second == 1);
            var isSelectedChannelNotReconciled = isScanned.CombineLatest(this.WhenAnyValue(x => x.SelectedProjectChannelSingleItem)).Select(x => x.First && x.Second != null && x.Second?.ExistsOnNetwork != "Reconciled");
            // The All check reads SelectedItems only when the scan status or CheckedCount emits. A
            // change to an item's ExistsInProject alone does not re-evaluate it.
            var isTwoCheckedAndReadyNetworkDevices =isScanned.CombineLatest(this.WhenAnyValue(x => x.CheckableNetworkDevices.CheckedCount)).Select(x => x.First && x.Second == 2 && CheckableNetworkDevices.SelectedItems.All(i => i.ExistsInProject != "Reconciled"));
            // Depends only on the selected project channel, not on the scan status.
            var isAtLeastOneReconciledChannelChecked = this.WhenAnyValue(x => x.SelectedProjectChannelSingleItem).Select(x => x != null && x.ExistsOnNetwork == "Reconciled");
            // True when scanned and the single checked network device has ExistsInProject equal to
            // "Reconciled".
            var isSelectedNetworkChannelNotReconciled = isScanned.CombineLatest(this.WhenAnyValue(x => x.CheckableNetworkDevices.SingleItem)).Select(x => x.First && x.Second != null && x.Second.ExistsInProject == "Reconciled");
            // Checked devices and checked channels count together, so 0 devices and 2 channels
            // still gives true.
            var isAtLeastOneDeviceChecked = this.WhenAnyValue(x => x.CheckedProjectDevicesCount, x => x.CheckedProjectChannelsCount, (checkeddevicecount, checkedchannelcount) => (checkeddevicecount > 0 || checkedchannelcount > 0));
            var isOneCheckedNetworkDevice = isScanned.CombineLatest(this.WhenAnyValue(x => x.CheckableNetworkDevices.CheckedCount)).Select(x => x.First && x.Second > 0);

            // Shares its scanned and single-item inputs with the next two conditions.
            // isReadyToUpdateAddress leaves out the IsConflicting test, so a conflicting device
            // can still have its address reset.
            var isOneCheckedAndReadyNetworkDevice =isScanned.CombineLatest(this.WhenAnyValue(x => x.CheckableNetworkDevices.SingleItem)).Select(x => x.First && x.Second != null && !x.Second.IsConflicting);
            var isReadyToUpdateAddress =isScanned.CombineLatest(this.WhenAnyValue(x => x.CheckableNetworkDevices.SingleItem)).Select(x => x.First && x.Second != null);
            var isOneCheckedAndNotConflictingNetworkDevice =isScanned.CombineLatest(this.WhenAnyValue(x => x.CheckableNetworkDevices.SingleItem)).Select(x => x.First && x.Second != null && !x.Second.IsConflicting);
            // Requires the Scanned status and a non-null single checked network device.
            var hasCheckedDevicesAndReversible = this.WhenAnyValue(x => x.CheckableNetworkDevices.SingleItem, x => x.NetworkStatus, (selectedNetworkDevice, netStatus) =>
                netStatus == NetworkStatusEnum.Scanned && selectedNetworkDevice != null);

            // Created first because each scan command below reads CancelScanNetwork in its
            // TakeUntil at execution time.
            CancelScanNetwork =
                ReactiveCommand.CreateFromTask(ExecuteCancelScanNetwork, isNotScanningObservable);

            OpenCloseNetwork =
                ReactiveCommand.Create(ExecuteOpenCloseNetwork, isNetworkOpenOrClosedObservable);

            // StartAsync passes a token that is cancelled when its subscription is disposed.
            // TakeUntil disposes that subscription as soon as CancelScanNetwork emits, so
            // cancelling reaches the running work through the token. ObserveOn delivers the result
            // on the thread pool rather than the dispatcher. The same pattern repeats for each
            // command down to RefreshFaultInfoNetwork.
            QuickScanNetwork =
                ReactiveCommand.CreateFromObservable(() =>
                    Observable.StartAsync(ct => ExecuteQuickScanAsync(ct)).TakeUntil(CancelScanNetwork)
                        .ObserveOn(schedulerservice.ThreadPool), isScannedNetworkObservable);

            ExtendedScanNetwork =
                ReactiveCommand.CreateFromObservable(() =>
                    Observable.StartAsync(ct => ExecuteExtendedScanAsync(ct)).TakeUntil(CancelScanNetwork)
                        .ObserveOn(schedulerservice.ThreadPool), isScannedNetworkObservable);

            FullScanNetwork =
                ReactiveCommand.CreateFromObservable(() =>
                    Observable.StartAsync(ct => ExecuteFullScanAsync()).TakeUntil(CancelScanNetwork)
                        .ObserveOn(schedulerservice.ThreadPool), isScannedNetworkObservable);

            RefreshNetwork =
                ReactiveCommand.CreateFromObservable(() =>
                    Observable.StartAsync(ct => ExecuteQuickRefreshAsync(ct)).TakeUntil(CancelScanNetwork)
                        .ObserveOn(schedulerservice.ThreadPool), isScanned);

            ResetAll =
                ReactiveCommand.CreateFromObservable(() =>
                    Observable.StartAsync(ct => ExecuteResetAllAsync(ct)).TakeUntil(CancelScanNetwork)
                        .ObserveOn(schedulerservice.ThreadPool), isScanned);

            // Enabled when scanned and any number of network devices above zero is checked.
            ResetDevice =
                ReactiveCommand.CreateFromObservable(() =>
                        Observable.StartAsync(ct => ExecuteFactoryResetAsync(ct)).TakeUntil(CancelScanNetwork)
                            .ObserveOn(schedulerservice.ThreadPool),
                    isOneCheckedNetworkDevicePlusScanned);

            AddressUnaddressedNetwork =
                ReactiveCommand.CreateFromObservable(() =>
                    Observable.StartAsync(ct => ExecuteAddressUnaddressedAsync(ct)).TakeUntil(CancelScanNetwork)
                        .ObserveOn(schedulerservice.ThreadPool), isScanned);

            DiscoverFaults =
                ReactiveCommand.CreateFromObservable(() =>
                    Observable.StartAsync(ct => ExecuteDiscoverFaultsAsync(ct)).TakeUntil(CancelScanNetwork)
                        .ObserveOn(schedulerservice.ThreadPool), isScanned);

            // Gated on one checked project channel rather than on the scan status.
            ProjectDeviceReaddressOne =
                ReactiveCommand.CreateFromObservable(() =>
                    Observable.StartAsync(ct => ExecuteProjectDeviceReaddressOneAsync(ct))
                        .TakeUntil(CancelScanNetwork)
                        .ObserveOn(schedulerservice.ThreadPool), isOneProjectChannelScanned);

            NetworkDeviceReaddressOne = ReactiveCommand.CreateFromObservable(() =>
                Observable.StartAsync(ct => ExecuteNetworkDeviceReaddressOneAsync(ct)).TakeUntil(CancelScanNetwork)
                    .ObserveOn(schedulerservice.ThreadPool), isOneCheckedAndReadyNetworkDevice);

            NetworkDeviceResetAddress =
                ReactiveCommand.CreateFromObservable(() =>
                        Observable.StartAsync(ct => ExecuteNetworkDeviceResetAddressAsync(ct))
                            .TakeUntil(CancelScanNetwork)
                            .ObserveOn(schedulerservice.ThreadPool),
                    isReadyToUpdateAddress);

            NetworkDeviceReplace =
                ReactiveCommand.CreateFromObservable(() =>
                    Observable.StartAsync(ct => ExecuteNetworkDeviceReplaceAsync(ct)).TakeUntil(CancelScanNetwork)
                        .ObserveOn(schedulerservice.ThreadPool), isOneCheckedNetworkMissing);

            SwapTwo =
                ReactiveCommand.CreateFromObservable(() =>
                    Observable.StartAsync(ct => ExecuteNetworkDeviceSwapTwoAsync(ct)).TakeUntil(CancelScanNetwork)
                        .ObserveOn(schedulerservice.ThreadPool), isTwoCheckedAndReadyNetworkDevices);

            RefreshFaultInfoNetwork = ReactiveCommand.CreateFromObservable(() =>
                Observable.StartAsync(ct => ExecuteRefreshStatusInfoScanAsync(ct)).TakeUntil(CancelScanNetwork)
                    .ObserveOn(schedulerservice.ThreadPool), isOneCheckedAndNotConflictingNetworkDevice);

            // Refresh has no condition, so it is available whenever it is not already running.
            // Deploy and the commands after it run on the calling context, not the thread pool,
            // and are not tied to CancelScanNetwork.
            Refresh = ReactiveCommand.CreateFromTask(ExecuteRefreshAsync);
            Deploy = ReactiveCommand.CreateFromTask(ExecuteDeployAllAsync, isScanned);
            DeploySelected = ReactiveCommand.CreateFromTask(ExecuteDeploySelectedDevicesAsync, isScanned);
            Identify = ReactiveCommand.CreateFromTask(ExecuteIdentifyAsync, isOneOneUnIdentifiable);
            StopIdentify = ReactiveCommand.CreateFromTask(ExecuteStopIdentifyAsync, isScanned);
            // A synchronous command, gated on Scanned like the deploy and extract commands.
            AutoIdentify = ReactiveCommand.Create(ExecuteToggleAutoIdentifyAsync,isScanned);
            Reconcile = ReactiveCommand.CreateFromTask(ExecuteReconcileAsync, isOneChannelOnOneNetworkConnection);
            UnReconcile = ReactiveCommand.CreateFromTask(ExecuteUnReconcileAsync, isAtLeastOneReconciledChannelChecked);
            UnReconcileNetwork = ReactiveCommand.CreateFromTask(ExecuteUnReconcileNetworkAsync, isSelectedNetworkChannelNotReconciled);
            FiftyFiftyTransaction = ReactiveCommand.CreateFromTask(ExecuteFiftyFiftyTransactionAsync, isSelectedChannelNotReconciled);
            RemoveDevices = ReactiveCommand.CreateFromTask(ExecuteRemoveDevicesAsync, isAtLeastOneDeviceChecked);
            RemoveNetworkDevices = ReactiveCommand.CreateFromTask(ExecuteRemoveNetworkDevicesAsync, isOneCheckedNetworkDevice);
            ExtractAll = ReactiveCommand.CreateFromTask(ExecuteExtractAllAsync, isScanned);
            ExtractSelected = ReactiveCommand.CreateFromTask(ExecuteExtractSelectedAsync, isScanned);
            NetworkProperties = ReactiveCommand.CreateFromTask(UpdatePropertyEditorWithNetworkDevice,
                hasCheckedDevicesAndReversible);

            // Disposing the commands on deactivation releases their subscriptions to the condition
            // observables, which observe this view model's properties.
            dispose(QuickScanNetwork);
            dispose(ExtendedScanNetwork);
            dispose(FullScanNetwork);
            dispose(RefreshNetwork);
            dispose(ResetAll);
            dispose(ResetDevice);
            dispose(AddressUnaddressedNetwork);
            dispose(DiscoverFaults);
            dispose(ProjectDeviceReaddressOne);
            dispose(NetworkDeviceReaddressOne);
            dispose(NetworkDeviceResetAddress);
            dispose(NetworkDeviceReplace);
            dispose(SwapTwo);
            dispose(CancelScanNetwork);
            dispose(OpenCloseNetwork);
            dispose(Refresh);
            dispose(Deploy);
            dispose(DeploySelected);
            dispose(Identify);
            dispose(StopIdentify);
            dispose(AutoIdentify);
            dispose(Reconcile);
            dispose(UnReconcile);
            dispose(UnReconcileNetwork);
            dispose(FiftyFiftyTransaction);
            dispose(RemoveDevices);
            dispose(RemoveNetworkDevices);
            dispose(ExtractAll);
            dispose(ExtractSelected);
            dispose(RefreshFaultInfoNetwork);
            dispose(NetworkProperties);

            // Device-list changes from the device service reach the view model through these two
            // handlers.
            deviceservice.ProjectDevicesChanged += Deviceservice_ProjectDevicesChanged;
            deviceservice.ProjectDaliDevicesChanged += Deviceservice_DaliProjectDevicesChanged;

            // A finished deployment-queue job and a saved property-editor change reach the view
            // model by separate routes. The first arrives through this event handler, and the
            // second through the ChangesSaved stream, whose subscription ends with the activation.
            propertyeditorservice.DeploymentQueueJobComplete += PropertyeditorservicePropertyEditorSaved;
            dispose(propertyeditorservice.ChangesSaved.Subscribe(OnDeviceChanged));

            Log.Trace("Exited (ViewModelActivated)");
        }

    }
}
