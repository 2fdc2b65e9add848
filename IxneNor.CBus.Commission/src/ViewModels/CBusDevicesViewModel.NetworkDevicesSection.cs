/*
 * Keeps the network devices section of the devices view model in step with the cached and live
 * state of the network at networkaddress. ConfigureNetworkDevicesSection derives the error,
 * status, count, progress and status message properties from both sources, and binds the live
 * device list into sorted row models in a collection shared with the checkable selection group.
 * ConfigureMatchStatus recomputes match status for the whole list on project or scan-completion
 * events, and for single rows when they are added or key properties change. Both methods hand
 * their long-lived subscriptions to the supplied dispose callback.
 */
using DynamicData;
using DynamicData.Binding;
using NLog;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using ReactiveUI;
using IxneNor.CBus.Commission.Classes;
using IxneNor.CBus.Core;
using IxneNor.CBus.Models;
using IxneNor.CBus.Services;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using FluentValidation.Results;
using IxneNor.CBus.Language;
using OxyPlot.Annotations;

namespace IxneNor.CBus.Commission.ViewModels
{
    public partial class CBusDevicesViewModel : BaseViewModel
    {
        private void ConfigureNetworkDevicesSection(Action<IDisposable> dispose)
        {
            Log.Trace("Entered (ConfigureNetworkDevicesSection)");
            // NetworkDevices and CheckableNetworkDevices wrap the same collection instance, so the
            // binding below fills both.
            NetworkDevices = networkdevicesobservablecollection;
            NetworkDevicesSortParameters = new SortParameterData<CBusNetworkDeviceRowModel>();
            ConfigureNetworkDevicesSortParameters();

            // Feeds Sort below; choosing another sort parameter re-sorts the existing rows with
            // the new comparer instead of rebuilding them.
            var networkdevicessortcomparer = NetworkDevicesSortParameters.WhenAnyValue(x => x.SelectedItem).Select(o => o.Comparer);

            // Switch drops the inner subscription of the previous network object each time
            // WatchValue yields a new one, so only the current network's error is reported; with
            // two merged sources, whichever changed last sets the message.
            networkerrormessagepropertyhelper = Observable
                .Merge(networkservice.ObservableNetworksCache.WatchValue(networkaddress).WhereNotNull().Select(network => network.WhenAnyValue(n => n.InterfaceOpenError)).Switch(),
                       livenetworkservice.LiveNetworks.WatchValue(networkaddress).WhereNotNull().Select(network => network.WhenAnyValue(x => x.ErrorMessage)).Switch())
                .ToProperty(this, nameof(NetworkErrorMessage), scheduler: schedulerservice.Dispatcher);

            // Both sources are only triggers reduced to Unit; GetNetworkSyncStatus reads current
            // state, so a change in interface state, scan status or unravel status re-evaluates
            // it. The value is Closed until the first emission.
            networkstatuspropertyhelper = Observable
                .Merge(networkservice.ObservableNetworksCache.WatchValue(networkaddress).WhereNotNull().Select(network => network.WhenAnyValue(n => n.InterfaceState)).Switch().Select(_ => Unit.Default),
                       livenetworkservice     .LiveNetworks.WatchValue(networkaddress).WhereNotNull().Select(livenetwork => livenetwork.WhenAnyValue(n => n.ScanStatus, n => n.UnravelStatus)).Switch().Select(_ => Unit.Default))
                .Select(_ => GetNetworkSyncStatus())
                .ObserveOn(schedulerservice.Dispatcher)
                .ToProperty(this, nameof(NetworkStatus), initialValue: NetworkStatusEnum.Closed);

            networkcountstatuspropertyhelper = this.WhenAnyValue(x => x.NetworkStatus, x => x.NetworkDevicesCount)
                .Select(_ => GetNetworkDevicesCountStatus())
                .ObserveOn(schedulerservice.Dispatcher)
                .ToProperty(this, nameof(NetworkDevicesCountStatus));

            networkstatusmessagepropertyhelper = this.WhenAnyValue(x => x.NetworkStatus)
                .Select(status => status switch
                {
                    NetworkStatusEnum.Scanning => Networks.DeviceWorkspace_ScanInProgress,
                    NetworkStatusEnum.Unravelling => Networks.DeviceWorkspace_UnravelInProgress,
                    _ => string.Empty
                })
                .ToProperty(this, nameof(NetworkStatusMessage));

            // Standard deployment jobs are paused while the status is Scanning or Unravelling and
            // resumed for every other status.
            this.WhenAnyValue(x => x.NetworkStatus)
                .Subscribe(x => deploymentqueueservice.PauseStandardJobs(x == NetworkStatusEnum.Scanning || x == NetworkStatusEnum.Unravelling));

            // The pipelines below filter out null, so they never empty the view; this resets the
            // count and rows when the watched value is null.
            dispose(
                livenetworkservice.LiveNetworks.WatchValue(networkaddress)
                .Where(x => x == null)
                .Subscribe(v =>
                {
                    NetworkDevicesCount = 0;
                    this.NetworkDevices.Clear();
                })
            );

            dispose(
                livenetworkservice.LiveNetworks.WatchValue(networkaddress)
                .WhereNotNull()
                .Select(x => x.WhenAnyValue(n => n.DeviceCount)).Switch()
                .ObserveOn(schedulerservice.Dispatcher)
                .Subscribe(v =>
                {
                    NetworkDevicesCount = v;
                })
            );

            // Row models are disposed by DisposeMany when their device leaves the list or the
            // inner list is switched out. Bind applies a change set of more than 25 changes as a
            // reset rather than item by item.
            dispose(
                livenetworkservice.LiveNetworks.WatchValue(networkaddress)
                .WhereNotNull()
                .Select(ln => ln.LiveDevices.Connect()).Switch()
                .Transform(n => new CBusNetworkDeviceRowModel(n, networkaddress, networkservice, catalogservice, schedulerservice) { Address = n.Address })
                .DisposeMany()
                .Sort(networkdevicessortcomparer)
                .ObserveOn(schedulerservice.Dispatcher)
                .Bind(NetworkDevices, 25)
                .SubscribeOn(schedulerservice.Dispatcher)
                .Subscribe()
            );

            networkscanprogresspropertyhelper = livenetworkservice.LiveNetworks.WatchValue(networkaddress)
                .WhereNotNull()
                .Select(network => network.WhenAnyValue(x => x.ScanProgress)).Switch()
                .ObserveOn(schedulerservice.Dispatcher)
                .ToProperty(this, nameof(NetworkScanProgress));

            networkunravelprogresspropertyhelper = livenetworkservice.LiveNetworks.WatchValue(networkaddress)
                .WhereNotNull()
                .Select(network => network.WhenAnyValue(x => x.UnravelProgress)).Switch()
                .ObserveOn(schedulerservice.Dispatcher)
                .ToProperty(this, nameof(NetworkUnravelProgress));

            CheckableNetworkDevices = new CheckableItemGroup<CBusNetworkDeviceRowModel>(networkdevicesobservablecollection);
            dispose(CheckableNetworkDevices);
            // Throttle waits for 50 ms of quiet, so checking several rows quickly updates the
            // property editor once with the last selection.
            dispose(
                CheckableNetworkDevices
                .SelectedItemsChanged
                .Throttle(TimeSpan.FromMilliseconds(50))
                .ObserveOn(schedulerservice.Dispatcher)
                .Subscribe(async x => await UpdatePropertyEditorWithNetworkDevice(x))
                );

            Log.Trace("Exited (ConfigureNetworkDevicesSection)");
        }

        private void ConfigureMatchStatus(Action<IDisposable> dispose)
        {
            Log.Trace("Entered (ConfigureMatchStatus)");

            // One change-set source shared by the add/replace subscription and the property watch
            // below.
            IObservable<IChangeSet<CBusNetworkDeviceRowModel>> networkdeviceslistchangeset = networkdevicesobservablecollection.ToObservableChangeSet();

            // A project list change or a completed scan triggers a full UpdateMatchStatus. The
            // scan trigger fires 500 ms after completion, and the merged stream is throttled by
            // 100 ms so a burst of events yields one call.
            dispose(
                Observable.Merge(
                    // Update network devices matching status when we see a project change
                    projectslist.Connect().Select(_ => Unit.Default),
                    // Update network devices after a scan only as tracking matchstatus on every property change has a performance penalty
                    // and updating only when a scan completes should suffice for matching to occur
                    livenetworkservice.LiveNetworks.WatchValue(networkaddress).WhereNotNull().Select(n => n.WhenAnyValue(network => network.ScanStatus)).Switch().Where(status => status == NetworkScanStatus.Completed).Delay(TimeSpan.FromMilliseconds(500)).Select(_ => Unit.Default)
                    ).Throttle(TimeSpan.FromMilliseconds(100))
                .ObserveOn(schedulerservice.Dispatcher)
                .Subscribe(_ => UpdateMatchStatus())
            );

            // Only added or replaced rows need matching; removals and moves leave other rows'
            // status unchanged.
            dispose(
                networkdeviceslistchangeset.ObserveOn(schedulerservice.Dispatcher).WhereReasonsAre(ListChangeReason.Add, ListChangeReason.Replace, ListChangeReason.AddRange).ForEachItemChange(change => UpdateRowMatchStatus(change.Current)).Subscribe()
            );

            // Only these four row properties cause a single row to be re-matched; other property
            // changes are ignored.
            IObservable<CBusNetworkDeviceRowModel> deviceproperties = networkdeviceslistchangeset.WhenAnyPropertyChanged(nameof(CBusNetworkDeviceRowModel.Serial), nameof(CBusNetworkDeviceRowModel.UnitType), nameof(CBusNetworkDeviceRowModel.Catalogue), nameof(CBusNetworkDeviceRowModel.Firmware));
            dispose(
                deviceproperties.ObserveOn(schedulerservice.Dispatcher).Subscribe(x => UpdateRowMatchStatus(x))
            );
            Log.Trace("Exited (ConfigureMatchStatus)");
        }

        private bool IsWiredBridgeDevice(CBusNetworkDeviceRowModel selectedNetwDevice)
        {
            // Case-insensitive substring test, so a unit type such as "bridge2n" or "XBRIDGE1N"
            // counts as a wired bridge.
            var isWiredBridgeDevice = selectedNetwDevice.UnitType.Contains("BRIDGE1N", StringComparison.OrdinalIgnoreCase) || selectedNetwDevice.UnitType.Contains("BRIDGE2N", StringComparison.OrdinalIgnoreCase);
            return isWiredBridgeDevice;
        }
    }
}
