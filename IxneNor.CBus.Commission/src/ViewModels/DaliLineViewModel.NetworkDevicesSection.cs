/*
 * Wires the network-devices section of a DALI line view model to reactive sources keyed by network
 * address, device address and line number: the cached network, the live network and the live DALI
 * line. Error, interface, scan and device-count changes from these sources become view-model
 * properties raised on the dispatcher. Live devices become sorted row models bound into
 * NetworkDevices, and checking rows triggers either auto-identify or clearing of the property
 * editor. GetNetworkSyncStatus folds interface and scan state into one status, which the
 * count-status and message streams build on.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using IxneNor.CBus.Commission.Classes;
using IxneNor.CBus.Core;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;
using IxneNor.CBus.Services;

namespace IxneNor.CBus.Commission.ViewModels
{
    public partial class DaliLineViewModel : BaseViewModel
    {
        /// <summary>
        /// Every helper and subscription made here is handed to dispose, so the caller controls
        /// when they are torn down. The collection, services and address fields must already be
        /// set, because each stream below reads them as it is built.
        /// </summary>
        private void ConfigureNetworkDevicesSection(Action<IDisposable> dispose)
        {
            Log.Trace("Entered (ConfigureNetworkDevicesSection)");

            // NetworkDevices and the checkable group at the end wrap the same collection, so rows
            // bound here are the rows that can be checked.
            NetworkDevices = networkdevicesobservablecollection;
            NetworkDevicesSortParameters = new SortParameterData<DaliNetworkDeviceRowModel>();
            // The sort options are filled before SelectedItem is read, and the comparer stream
            // feeds Sort below, so picking another option re-sorts the rows.
            ConfigureNetworkDevicesSortParameters();
            var sort = NetworkDevicesSortParameters.WhenAnyValue(x => x.SelectedItem).Select(o => o.Comparer);

            // Three error sources are merged, and the property shows whichever emitted last. A
            // later message from one source therefore replaces an earlier one from another. Switch
            // drops the old entry's stream when the watched network or line object is replaced.
            networkerrormessagepropertyhelper = Observable
                .Merge(
                    networkservice.ObservableNetworksCache
                        .WatchValue(networkaddress)
                        .Select(network => network.WhenAnyValue(n => n.InterfaceOpenError)).Switch(),

                    livenetworkservice.LiveNetworks.WatchValue(networkaddress)
                        .Select(network => network.WhenAnyValue(x => x.ErrorMessage)).Switch(),

                    livenetworkservice.LiveDaliNetworks.WatchValue((networkaddress, deviceaddress, linenumber)).WhereNotNull()
                        .Select(dalinetwork => dalinetwork.WhenAnyValue(x => x.ErrorMessage)).Switch())
                .ToProperty(this, nameof(NetworkErrorMessage), scheduler: schedulerservice.Dispatcher);

            dispose(networkerrormessagepropertyhelper);

            // Interface-state and scan-status changes only act as triggers. GetNetworkSyncStatus
            // re-reads both through lookups, so the result reflects current state rather than the
            // emitted value. Until the first emission the property reads Closed.
            networkstatuspropertyhelper = Observable
                .Merge(
                    networkservice.ObservableNetworksCache
                        .WatchValue(networkaddress)
                        .WhereNotNull()
                        .Select(network => network.WhenAnyValue(n => n.InterfaceState)).Switch()
                        .Select(_ => Unit.Default),

                    livenetworkservice.LiveDaliNetworks.WatchValue((networkaddress, deviceaddress, linenumber)).WhereNotNull()
                        .Select(livenetwork => livenetwork.WhenAnyValue(n => n.ScanStatus)).Switch()
                        .Select(_ => Unit.Default))
                .Select(_ => GetNetworkSyncStatus())
                .ObserveOn(schedulerservice.Dispatcher)
                .ToProperty(this, x => x.NetworkStatus, NetworkStatusEnum.Closed);

            dispose(networkstatuspropertyhelper);

            // The property follows the current live line's FullScanSuccess flag and gets no value
            // until a live line exists.
            fullScanSuccessPropertyHelper = livenetworkservice.LiveDaliNetworks.WatchValue((networkaddress, deviceaddress, linenumber))
                .WhereNotNull()
                .Select(livenetwork => livenetwork.WhenAnyValue(n => n.FullScanSuccess)).Switch()
                .ObserveOn(schedulerservice.Dispatcher)
                .ToProperty(this, x => x.FullScanSuccess, scheduler: schedulerservice.Dispatcher);

            dispose(fullScanSuccessPropertyHelper);

            // The count status is recomputed whenever either NetworkStatus or NetworkDevicesCount
            // changes.
            networkcountstatuspropertyhelper = this
                .WhenAnyValue(x => x.NetworkStatus, x => x.NetworkDevicesCount, (_, _) => Unit.Default)
                .Select(_ => GetNetworkDevicesCountStatus())
                .ObserveOn(schedulerservice.Dispatcher)
                .ToProperty(this, x => x.NetworkDevicesCountStatus, scheduler: schedulerservice.Dispatcher);

            dispose(networkcountstatuspropertyhelper);

            // CombineLatest emits only after both the quick-scan status and NetworkStatus have
            // produced a value, so no message appears before a live line exists.
            networkstatusmessagepropertyhelper = livenetworkservice.LiveDaliNetworks.WatchValue((networkaddress, deviceaddress, linenumber))
                .WhereNotNull()
                .Select(livenetwork => livenetwork.WhenAnyValue(n => n.DaliQuickScanStatus))
                .Switch()
                .CombineLatest(this.WhenAnyValue(x => x.NetworkStatus))
                .Select(x =>
                {
                    // Arms are tried in order, so Unravelling wins whatever the quick-scan status
                    // is. With Scanning, Search gives the searching text and an unlisted status
                    // falls through to the generic scanning text. Any other network status, for
                    // example Open or Scanned, gives an empty string.
                    return x.Item1 switch
                    {
                        _ when x.Item2 == NetworkStatusEnum.Unravelling => Networks.DeviceWorkspace_UnravelInProgress,

                        DaliQuickScanCommandStatus.Quick when x.Item2 == NetworkStatusEnum.Scanning => Networks.DeviceWorkspace_ScanInProgress,

                        DaliQuickScanCommandStatus.Search or DaliQuickScanCommandStatus.SearchCompleted or
                            DaliQuickScanCommandStatus.SearchFailed when x.Item2 == NetworkStatusEnum.Scanning =>
                                Networks.DaliDeviceWorkspace_SearchingForDaliDevices,
                        DaliQuickScanCommandStatus.BrokenParams or DaliQuickScanCommandStatus.BrokenParamsCompleted
                            when x.Item2 == NetworkStatusEnum.Scanning =>
                                Networks.DaliDeviceWorkspace_ScanningBrokenParams,
                        DaliQuickScanCommandStatus.ExtendedParams
                            when x.Item2 == NetworkStatusEnum.Scanning =>
                                Networks.DaliDeviceWorkspace_ScanningExtendedParams,
                        DaliQuickScanCommandStatus.CdgParam or DaliQuickScanCommandStatus.CdgParamCompleted when
                            x.Item2 == NetworkStatusEnum.Scanning => Networks.DaliDeviceWorkspace_ScanningCdgParams,
                        DaliQuickScanCommandStatus.AllFaults or DaliQuickScanCommandStatus.DecodeFaults or DaliQuickScanCommandStatus.AllFaultsCompleted
                            or DaliQuickScanCommandStatus.AllFaultsFailed when x.Item2 == NetworkStatusEnum.Scanning => Networks.DaliDeviceWorkspace_ScanningForFaults,
                        DaliQuickScanCommandStatus.ReconcileReset or DaliQuickScanCommandStatus.ReconcileResetCompleted or
                            DaliQuickScanCommandStatus.ReconcileSearch or DaliQuickScanCommandStatus.ReconcileSearchCompleted or
                            DaliQuickScanCommandStatus.ReconcileWriteStart or DaliQuickScanCommandStatus.ReconcileWriteStartCompleted
                            when x.Item2 == NetworkStatusEnum.Scanning =>
                                Networks.DaliDeviceWorkspace_ScanningForReconcile,
                        _ when x.Item2 == NetworkStatusEnum.Scanning => Networks.DaliDeviceWorkspace_ScanningDaliDevices,
                        _ => string.Empty,
                    };
                })
                .ToProperty(this, nameof(NetworkStatusMessage), scheduler: schedulerservice.Dispatcher);

            dispose(networkstatusmessagepropertyhelper);

            // update network devices count
            dispose(
                livenetworkservice.LiveDaliNetworks.WatchValue((networkaddress, deviceaddress, linenumber))
                    .Where(x => x == null)
                    .Subscribe(_ =>
                    {
                        // When the live line disappears, the count is zeroed and the rows are
                        // cleared, so no devices from a gone line stay on screen.
                        NetworkDevicesCount = 0;
                        NetworkDevices.Clear();
                    }));
            // The count comes from the live line's DeviceCount, not from the number of bound rows,
            // so the two can differ while rows are still arriving.
            dispose(
                livenetworkservice.LiveDaliNetworks.WatchValue((networkaddress, deviceaddress, linenumber))
                    .WhereNotNull()
                    .Select(x => x.WhenAnyValue(n => n.DeviceCount)).Switch()
                    .ObserveOn(schedulerservice.Dispatcher)
                    .Subscribe(v => NetworkDevicesCount = v));

            // LiveDaliNetwork is null while no live line exists for this address triple.
            livedalinetworkhelper = livenetworkservice.LiveDaliNetworks.WatchValue((networkaddress, deviceaddress, linenumber))
                .ToProperty(this, x => x.LiveDaliNetwork, scheduler: schedulerservice.Dispatcher);

            dispose(livedalinetworkhelper);


            // One row model is built per live device. Switch drops the devices of a replaced live
            // line. DisposeMany disposes a row when its device leaves the cache. ObserveOn comes
            // before Bind so NetworkDevices is only mutated on the dispatcher.
            dispose(
                livenetworkservice.LiveDaliNetworks.WatchValue((networkaddress, deviceaddress, linenumber))
                .WhereNotNull()
                .Select(ln => ln.LiveDaliDevices.Connect())
                .Switch()
                .Transform(n => new DaliNetworkDeviceRowModel(n, networkaddress, networkservice, catalogservice)
                    {
                        ShortAddress = n.ShortAddress
                    })
                .DisposeMany()
                .Sort(sort)
                .ObserveOn(schedulerservice.Dispatcher)
                .Bind(NetworkDevices)
                .SubscribeOn(schedulerservice.Dispatcher)
                .Subscribe());

            // Built after the Bind pipeline above, over the same collection that NetworkDevices
            // refers to.
            CheckableNetworkDevices = new CheckableItemGroup<DaliNetworkDeviceRowModel>(networkdevicesobservablecollection);
            dispose(CheckableNetworkDevices);

            // The 50 ms throttle collapses a burst of check changes into one action, run on the
            // dispatcher. Auto-identify runs only when IsAutoIdentifyEnabled is true at that
            // moment; otherwise the property editor is cleared.
            dispose(
                CheckableNetworkDevices.SelectedItemsChanged
                    .Throttle(TimeSpan.FromMilliseconds(50))
                    .ObserveOn(schedulerservice.Dispatcher)
                    .Subscribe(async _ => await (IsAutoIdentifyEnabled 
                        ? ExecAutoIdentifyWithNetworkDevice() 
                        : UpdatePropertyEditorWithClearNetworkDevice())));

            Log.Trace("Exited (ConfigureNetworkDevicesSection)");
        }

        /// <summary>
        /// Maps interface state and scan state to one status. Scan state only counts once the
        /// interface is OPEN; a completed scan reads as Scanned. A missing network reads as Closed.
        /// A missing live line reads as None, giving Open. Failed and unknown states give Closed.
        /// </summary>
        private NetworkStatusEnum GetNetworkSyncStatus()
        {
            Log.Trace("Entered (GetNetworkSyncStatus)");
            // The finally block makes sure the exit trace is written even if a lookup throws.
            try
            {
                // A network missing from the cache is treated as CLOSED.
                var networkstate = networkservice.LookupNetwork(networkaddress)?.InterfaceState ?? NetworkInterfaceState.CLOSED;
                var network = livenetworkservice.LookupLiveDaliNetwork(networkaddress, deviceaddress, linenumber);
                var scanstatus = network?.ScanStatus ?? NetworkScanStatus.None;
                // Scan status matters only under OPEN. For example, OPEN with InProgress gives
                // Scanning, but CLOSED with InProgress still gives Closed.
                return networkstate switch
                {
                    NetworkInterfaceState.CLOSED => NetworkStatusEnum.Closed,
                    NetworkInterfaceState.OPENING => NetworkStatusEnum.Opening,
                    NetworkInterfaceState.Accessible => NetworkStatusEnum.Access,
                    NetworkInterfaceState.NotAccessible => NetworkStatusEnum.NotAccess,
                    NetworkInterfaceState.OPEN => scanstatus switch
                    {
                        NetworkScanStatus.None => NetworkStatusEnum.Open,
                        NetworkScanStatus.InProgress => NetworkStatusEnum.Scanning,
                        NetworkScanStatus.Completed => NetworkStatusEnum.Scanned,
                        _ => NetworkStatusEnum.Open
                    },
                    NetworkInterfaceState.Failed => NetworkStatusEnum.Closed,
                    _ => NetworkStatusEnum.Closed
                };
            }
            finally
            {
                Log.Trace("Exited (GetNetworkSyncStatus)");
            }
        }

        /// <summary>
        /// Returns a predicate that matches a device when its short address text or its name
        /// contains the term, ignoring case. For example, the term "1" matches short address 12 and
        /// also the name "Room 1". An empty term matches every device.
        /// </summary>
        private Func<DaliDeviceRowModel, bool> BuildProjectDevicesFilter(string searchterm)
        {
            bool Filter(DaliDeviceRowModel device)
            {
                var containsinfo =
                    device.ShortAddress.ToString().Contains(searchterm, StringComparison.OrdinalIgnoreCase) ||
                    device.Name.Contains(searchterm, StringComparison.OrdinalIgnoreCase);

                return containsinfo;
            }

            return Filter;
        }
    }
}
