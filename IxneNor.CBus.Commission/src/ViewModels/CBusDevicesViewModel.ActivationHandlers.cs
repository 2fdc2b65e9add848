using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using ActiproSoftware.Windows.Controls.Grids;
using DynamicData;
using DynamicData.Kernel;
using FluentValidation;
using Flurl.Http;
using Newtonsoft.Json;
using ReactiveUI;
using IxneNor.CBus.Commission.Classes;
using IxneNor.CBus.Core;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;
using IxneNor.CBus.PropertyEditor;
using IxneNor.CBus.PropertyEditor.Model;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using IxneNor.CBus.Services;
using IxneNor.CBus.Services.Interfaces.Queue;

namespace IxneNor.CBus.Commission.ViewModels
{
    public partial class CBusDevicesViewModel : BaseViewModel
    {
#if OTHER_VERSION
        // Another version's dialogs, shown through window services this version does not have.
        // The copies that build are in CBusDevicesViewModel.ScanAndDialogs.cs.
        private async Task ShowDuplicateDeviceDialogAsync()
        {
            // The main window is enabled before the dialog opens. Nothing in this method disables
            // it again.
            System.Windows.Application.Current.MainWindow.IsEnabled = true;
            await ThreadingService.ExecuteOnUIThread(() =>
            {
                var duplicateDeviceDialog = WindowServices.dialogServiceInstance.ConstructExportDialog(ActiproSoftware.Windows.Controls.Docking.InterfaceObjectFactory.CreateDockSite(System.Windows.Application.Current.MainWindow));
                duplicateDeviceDialog.Content = new DuplicateDeviceDialog(networkaddress, networkservice, deviceservice);
                duplicateDeviceDialog.Width = 700;
                duplicateDeviceDialog.Height = 450;
                duplicateDeviceDialog.Title = Networks.DuplicateDevices;
                duplicateDeviceDialog.CloseReject = false;
                duplicateDeviceDialog.ShowInTaskbar = false;
                duplicateDeviceDialog.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                duplicateDeviceDialog.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                duplicateDeviceDialog.ShowDialog(WindowServices.dialogServiceInstance.dockSite);
            });
            // This line and the reload steps after it run only once the dialog has closed. With no
            // catch here, an exception from the dialog leaves the confirmation flag set and skips
            // the reload.
            liveNetwork.ShowDuplicateDeviceConfirmation = false;
            // The cache is preloaded and updated before the scanned state toggles and the lists
            // refresh, so those later steps see the network as it stands after the dialog.
            await networkservice.PreLoadCacheForNetworkAsync(networkaddress);
            await networkservice.UpdateNetworkCacheAsync(networkaddress);
            ToggleScannedState();
            await ExecuteRefreshAsync();
        }
        private async Task ShowUnravelResult()
        {
            try
            {
                // The main window stays disabled while the dialog is open; the finally below
                // enables it again.
                System.Windows.Application.Current.MainWindow.IsEnabled = false;
                var UnravelDialogModel = new UnravelResultViewModel(liveNetwork, networkaddress, networkservice);
                await ThreadingService.ExecuteOnUIThread(() =>
                {
                    var UnravelResultDialog = WindowServices.dialogServiceInstance.ConstructExportDialog(ActiproSoftware.Windows.Controls.Docking.InterfaceObjectFactory.CreateDockSite(System.Windows.Application.Current.MainWindow));
                    UnravelResultDialog.Content = new UnravelResultDialog(UnravelDialogModel);
                    UnravelResultDialog.Width = 700;
                    UnravelResultDialog.Height = 450;
                    UnravelResultDialog.Title = Networks.UnravelResult;
                    UnravelResultDialog.CloseReject = false;
                    UnravelResultDialog.ShowInTaskbar = false;
                    UnravelResultDialog.Center();
                    UnravelResultDialog.SizeToContent = System.Windows.SizeToContent.WidthAndHeight;
                    UnravelResultDialog.ShowDialog(WindowServices.dialogServiceInstance.dockSite);
                });
                // The flag is cleared only when the dialog returns normally. If anything throws,
                // the exception is logged and swallowed, and the flag stays set.
                liveNetwork.ShowUnravelResult = false;
            }
            catch(Exception e)
            {
                Log.Error(e);
            }
            finally
            {
                System.Windows.Application.Current.MainWindow.IsEnabled = true;
            }
        }
#endif
        private void OnDeploymentQueueJobCompleted(IPropertyEditorObject obj)
        {
            OnDeviceAttributeChangedInPE(obj, true);
        }

        private bool IsJobInThisNetwork(INetworkJob job) => job.IsInNetwork(networkaddress);

        /// <summary>
        /// The bool value is ignored. Because this is async void, an exception from the dialog
        /// method cannot be observed through a task.
        /// </summary>
        private async void OnShowDuplicateDeviceConfirmation(bool _)
        {
            await ShowDuplicateDeviceDialogAsync();
        }

        private async void OnShowUnravelResult(bool _)
        {
            await ShowUnravelResult();
        }

        #region Network Devices

        /// <summary>
        /// Once a scan finishes, selected project devices whose match status is FULL are pushed to
        /// the property editor. Other statuses are skipped.
        /// </summary>
        private void NetworkStatusStateChanged(NetworkStatusEnum x)
        {
            if (x.Equals(NetworkStatusEnum.Scanned))
            {
                // The query is lazy, so the filter is evaluated once for Any and again for the
                // loop.
                var xs = CheckableProjectDevices.SelectedItems.Where(b => b.MatchStatus.Equals(CBusDeviceMatchStatus.FULL));

                if (!xs.Any())
                    return;

                foreach (var item in xs)
                    propertyeditorservice.UpdateObject(item.Address.Value);
            }
        }

        private void NetworkDevicesSelectionChanged(CBusNetworkDeviceRowModel x)
        {
            UnmatchedBridgeDevice = IsUnMatchedBridgeDevice(x);
        }

        /// <summary>
        /// When CancelScanNetwork emits, the subscription is disposed, which cancels the token
        /// passed to ExecuteScanAsync. Results are delivered on the thread pool.
        /// </summary>
        private IObservable<Unit> StartScanNetwork() =>
            Observable
                .StartAsync(ct => ExecuteScanAsync(ct))
                .TakeUntil(CancelScanNetwork)
                .ObserveOn(schedulerservice.ThreadPool);

        /// <summary>
        /// No cancel observable is attached, so an unravel runs until ExecuteUnravelAsync
        /// completes.
        /// </summary>
        private IObservable<Unit> StartUnravelNetwork() =>
            Observable
                .StartAsync(ct => ExecuteUnravelAsync(ct))
                .ObserveOn(schedulerservice.ThreadPool);

        /// <summary>
        /// Exactly one network device must be checked across the whole list, and the selected row
        /// must be a wired bridge that CheckIfCanMakeNetwork accepts.
        /// </summary>
        private bool ExecuteScanNetworkCanExecuteObservable(CBusNetworkDeviceRowModel netdev, NetworkStatusEnum netstatus)
        {
            return
                (netdev != null) &&
                (netstatus == NetworkStatusEnum.Scanned) &&
                ((NetworkDevices.Count(x => x.IsChecked == true) == 1) && IsWiredBridgeDevice(netdev)) &&
                CheckIfCanMakeNetwork(netdev);
        }

        /// <summary>
        /// Exactly one row must be selected and it must not be a bridge.
        /// </summary>
        private bool ExecuteSingleNetworkDeviceCanExecuteObservable(CBusNetworkDeviceRowModel x, bool y, NetworkStatusEnum netstatus)
        {
            return
                (x != null) &&
                y &&
                (netstatus == NetworkStatusEnum.Scanned) &&
                (CheckableNetworkDevices.SelectedItems.Count() == 1) &&
                !IsBridgeDevice(x);
        }

        /// <summary>
        /// The device must not already be in the project; the check compares case-insensitively
        /// with the localized Yes text. At least one partially matched project device must have a
        /// different address.
        /// </summary>
        private bool ExecuteMatchNetworkDeviceCanExecuteObservable(CBusNetworkDeviceRowModel x, bool y, NetworkStatusEnum netstatus)
        {
            return
                (x != null) &&
                y &&
                (netstatus == NetworkStatusEnum.Scanned) &&
                !IsBridgeDevice(x) &&
                (!x.ExistsInProject.Equals(Networks.DeviceExists_Yes, StringComparison.OrdinalIgnoreCase)) &&
                GetPartiallyMatchedProjectDevices(x).Any(dev => dev.Address != x.Address);
        }

        /// <summary>
        /// The selected unit type must have a registered group agent.
        /// </summary>
        private bool ExecuteGroupAgentCanExecuteObservable(CBusNetworkDeviceRowModel x, bool y, NetworkStatusEnum netstatus)
        {
            return
                (x != null) &&
                y &&
                (netstatus == NetworkStatusEnum.Scanned) &&
                DeviceRegistry.IsGroupAgentRegistered(x.UnitType) &&
                (CheckableNetworkDevices.SelectedItems.Count() == 1);
        }
        #endregion

        #region Project Devices
        /// <summary>
        /// Bridges and child NAC devices cannot be deleted.
        /// </summary>
        private bool ExecuteDeleteProjectDeviceCanExecuteObservable(CBusDeviceRowModel x)
        {
            return
                (x != null) &&
                !IsBridgeDevice(x) &&
                !IsChildNACDevice(x) &&
                CanDeleteProjectDevices();
        }

        private bool ExecuteReAddressBridgeCanExecuteObservable(CBusDeviceRowModel x)
        {
            return
                (x != null) &&
                !IsBridgeDevice(x) &&
                !IsMultipleDeviceSelected() &&
                !IsIPLayer(x);
        }

        private bool ExecuteTransferDeviceCanExecuteObservable(CBusDeviceRowModel x)
        {
            return (x != null && IsConvertUnitSupportedDevice(x) && !IsMultipleDeviceSelected());
        }

        /// <summary>
        /// This mirrors the network-side match rule, and also excludes IP-layer rows and multiple
        /// selection.
        /// </summary>
        private bool ExecuteMatchDeviceCanExecuteObservable(CBusDeviceRowModel x, bool y)
        {
            return
                (x != null) &&
                y &&
                !IsBridgeDevice(x) &&
                !IsMultipleDeviceSelected() &&
                !IsIPLayer(x) &&
                (!x.ExistsOnNetwork.Equals(Networks.DeviceExists_Yes, StringComparison.OrdinalIgnoreCase)) &&
                GetPartiallyMatchedNetworkDevice(x).Any(dev => dev.Address != x.Address);
        }
        #endregion

        private Task UpdatePropertyEditorWithNetworkDeviceAsync(CancellationToken ct) => UpdatePropertyEditorWithNetworkDevice();

        private void DeviceAdditionInProgressChanged(bool x) => OnDeviceAdditioninProgress(x);

        private void OnPropertyEditorObjectChanged(IPropertyEditorObject obj)
        {
            OnDeviceAttributeChangedInPE(obj, false);
        }

        /// <summary>
        /// The previous task is ignored. Only the continuation shape is used.
        /// </summary>
        private Task AddDefaultChannelNameForNccDevice(Task previous) => deviceservice.TryAddDefaultChannelNameForNccDevice(networkaddress);

        /// <summary>
        /// SelectedNetworkDevice must be non-null here, or this throws.
        /// </summary>
        private bool HasOtherAddressThanSelectedNetworkDevice(CBusDeviceRowModel x) => x.Address != SelectedNetworkDevice.Address;

        /// <summary>
        /// SelectedProjectDevice must be non-null here, or this throws.
        /// </summary>
        private bool HasOtherAddressThanSelectedProjectDevice(CBusNetworkDeviceRowModel x) => x.Address != SelectedProjectDevice.Address;

        private async Task LoadProjectDevicesAsync()
        {
            // Each group id triggers only one IP-layer lookup. For example, devices with group ids
            // 3, 3 and 5 lead to two awaited calls. The lookups happen before Edit because its
            // callback cannot await.
            var NACIPLayer = new Dictionary<string, NacDeviceGroupSummary>();
            var devices = await deviceservice.GetDevicesAsync(networkaddress);
            foreach (var device in devices)
            {
                if (!string.IsNullOrEmpty(device.DeviceGroupId))
                {
                    if (!NACIPLayer.ContainsKey(device.DeviceGroupId))
                    {
                        var ipLayerInfo = await deviceservice.GetNACIPLayerAsync(networkaddress, device.DeviceGroupId);
                        NACIPLayer.Add(device.DeviceGroupId, ipLayerInfo);
                    }
                }
            }
            // The list is cleared and rebuilt in a single Edit, so subscribers receive one change
            // set instead of an empty list followed by the rows.
            projectslist.Edit(c =>
            {
                c.Clear();
                foreach (var device in devices)
                {
                    if (string.IsNullOrEmpty(device.DeviceGroupId))
                    {
                        c.Add(new CBusDeviceRowModel(device, networkaddress, networkservice, catalogservice, schedulerservice, propertyeditorservice));
                        continue;
                    }

                    try
                    {
                        // A group id that is not numeric makes int.Parse throw. That device is
                        // logged and left out of the list.
                        var deviceGroup = c.FirstOrDefault(x => x is CBusGroupDeviceRowModel && x.DeviceGroupId == int.Parse(device.DeviceGroupId));
                        if (deviceGroup == null)
                        {
                            // The group row is created from the first device in the group, using
                            // its catalog number. Later devices in the group become children only.
                            deviceGroup = new CBusGroupDeviceRowModel(NACIPLayer[device.DeviceGroupId], device.CatalogNumber, networkaddress, networkservice, catalogservice, deviceservice);
                            c.Add(deviceGroup);
                        }

                        deviceGroup.Children.Add(new CBusDeviceRowModel(device, networkaddress, networkservice, catalogservice, schedulerservice, propertyeditorservice));
                    }
                    catch (Exception e)
                    {
                        Log.Error(e, "Exception in ExecuteRefreshAsync.Run");
                    }
                }
            });

            await networkservice.GetNetworkStatusAsync(networkaddress);
            await networkservice.PreLoadCacheForNetworkAsync(networkaddress);
        }

        private async Task RefreshOnRequestAsync()
        {
            await ExecuteRefreshAsync();
        }

        private async Task RefreshOnChangeAsync()
        {
            await ExecuteRefreshAsync();
        }

        private async Task OpenAndScanNetworkAsync()
        {
            var network = networkservice.LookupNetwork(networkaddress);

            // Prevent NullReferenceExceptions when attempting to lookup a deleted network
            if (network == null)
            {
                return;
            }

            // When the interface reports Closed, the network is opened and the scan waits
            // OPEN_SCAN_DELAY first. A failure in any of these steps is logged, and no scan runs.
            if (network.InterfaceState == NetworkInterfaceState.CLOSED)
            {
                try
                {
                    await networkservice.OpenNetworkAsync(networkaddress);
                    await Task.Delay(OPEN_SCAN_DELAY);
                    await livenetworkservice.StartNetworkScan(networkaddress);
                }
                catch (Exception e)
                {
                    Log.Error("Exception in ExecuteOpenCloseNetwork.Run", e);
                }
            }
            else
            {
                // Exceptions from this path are not caught here.
                await livenetworkservice.StartNetworkScan(networkaddress);
	        }
        }
    }
}
