using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using IxneNor.CBus.Core;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using IxneNor.CBus.Language;
using IxneNor.CBus.Services;
using IxneNor.CBus.Models;
using IxneNor.CBus.PropertyEditor;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using System;
using System.Reactive.Disposables;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace IxneNor.CBus.Commission.ViewModels
{
    public partial class CBusDevicesViewModel : BaseViewModel
    {
        /// <summary>
        /// The parameter is dynamic, so a row type that has no UnitType member throws a binder
        /// exception at runtime. The catch turns that into false.
        /// </summary>
        private bool IsConvertUnitSupportedDevice(dynamic selectedDevice)
        {
            try
            {
                if (selectedDevice == null)
                    return false;
                if (selectedDevice is GroupRowModel)
                    return false;
                if (selectedDevice.UnitType == null)
                    return false;
                return DeviceConstants.UnitsSupportingConvertUnit.Contains(selectedDevice.UnitType);
            }
            catch (Exception e)
            {
                return false;
            }
        }

        private bool IsChildNACDevice(CBusDeviceRowModel selectedProjectDevice)
        {
            try
            {
                if (!selectedProjectDevice.DeviceGroupId.HasValue) return false;
                // This is true only for rows that belong to a device group, have a unit type, have
                // a catalogue listed as a NAC device, and are checked.
                if (selectedProjectDevice.UnitType != null && DeviceConstants.NACDevices.Contains(selectedProjectDevice.Catalogue))
                {
                    return selectedProjectDevice.IsChecked;
                }

                return false;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        private bool IsIPLayer(CBusDeviceRowModel selectedProjectDevice)
        {
            try
            {
                // A row with no address is treated as an IP layer.
                return selectedProjectDevice.Address == null;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// checked devices count is greater than 1
        /// </summary>
        private bool IsMultipleDeviceSelected()
        {
            try
            {
                var checkCount = 0;
                // Counts checked top-level rows and their direct children only; deeper levels are
                // not counted. The method returns true once the count reaches 2.
                foreach (var item in ProjectDevices)
                {
                    if (item.IsChecked) checkCount++;
                    if(item.Children.Count > 0)
                    {
                        foreach (var child in item.Children)
                        {
                            if ((child).IsChecked) checkCount++;
                        }

                    }
                }
                return (checkCount > 1);
            }
            catch (Exception e)
            {
                return false;
            }
        }

        private bool CanDeleteProjectDevices()
        {
            // Deletion is blocked while any checked top-level row is a bridge. Children are not
            // inspected.
            return !ProjectDevices.Any(x => x.IsChecked && this.IsBridgeDevice(x));
        }

        private void OnDeviceAttributeChangedInPE(IPropertyEditorObject obj, bool isSecondarySave)
        {
            // A device is tested before a group, and only one of the two handlers runs for each
            // event.
            var cbusDevice = obj as CBusDevice;
            if (cbusDevice is { })
            {
                OnChangesInDeviceInPe(cbusDevice, isSecondarySave);
                return;
            }
            var deviceGroup = obj as CBusDeviceGroup;
            if (deviceGroup is { })
            {
                OnChangesInDeviceGroup(deviceGroup);
            }
        }

        private void OnChangesInDeviceInPe(CBusDevice cbusDevice, bool isSecondarySave)
        {

            // Edits made to other networks are ignored.
            if (!(cbusDevice.NetworkAddress.Equals(networkaddress)))
                return;
            // Non-network devices always trigger the reload. Network devices trigger it only on a
            // secondary save. The non-short-circuit & gives the same result as && here.
            if ((cbusDevice.IsNetworkDevice & isSecondarySave) || (!cbusDevice.IsNetworkDevice))
            {
                Observable.Start(async () =>
                {
                    // The device list is read again two seconds after the property editor event.
                    await Task.Delay(TimeSpan.FromSeconds(2));
                    //handling PUN and group address change from PE.Update the projectlist view with PE data
                    Log.Trace("CP - OnDeviceApplicationModified call from OnChangesInDeviceInPe");
                    var devicelist = await deviceservice.GetDevicesAsync(networkaddress);
                    projectslist.Edit(lst =>
                    {
                        foreach (var ad in devicelist)
                        {
                            // Rows are matched by serial number and only the first match has its
                            // address updated. A device whose name appears on no row is added as a
                            // new row, so a renamed device adds a row and the old row is not
                            // removed here.
                            var results = lst.Where(x => x.Serial == ad.SerialNumber);
                            if (results.Any() && ad.Address != null)
                                results.First().Address = ad.Address;
                            //For checking APP or PUN is changed
                            var deviceName = ad.DeviceName;
                            if (!lst.Any(c => c.Name == deviceName))
                            {
                                var newdevice = CBusDeviceRowModel.FromDeviceModel(ad, "", networkaddress, deviceservice);
                                lst.Add(newdevice);
                            }
                        }
                    });

                }, schedulerservice.Dispatcher);
            }
        }

        private void OnChangesInDeviceGroup(CBusDeviceGroup deviceGroup)
        {
            if (!(deviceGroup.NetworkAddress.Equals(networkaddress)))
                return;
            Observable.Start(async () =>
            {
                var devicelist = await deviceservice.GetDevicesAsync(networkaddress);
                var updatedDeviceGroup = await deviceservice.GetNACIPLayerAsync(networkaddress, deviceGroup.GroupNumber.ToString());
                var updatedDeviceViewModel = new CBusGroupDeviceRowModel(updatedDeviceGroup, "", networkaddress, networkservice, catalogservice, deviceservice);
                projectslist.Edit(c =>
                {
                    // First throws InvalidOperationException inside the edit when no group row has
                    // the updated DeviceGroupId.
                    var existingIP = c.First(x => x is CBusGroupDeviceRowModel  && x.DeviceGroupId.Equals(updatedDeviceViewModel.DeviceGroupId));
                   
                    existingIP.Application1 = updatedDeviceViewModel.Application1;
                    existingIP.Application2 = updatedDeviceViewModel.Application2;
                    existingIP.Application3 = updatedDeviceViewModel.Application3;
                    existingIP.Application4 = updatedDeviceViewModel.Application4;
                    existingIP.Name = updatedDeviceViewModel.Name;
                    existingIP.UnitType = updatedDeviceViewModel.UnitType;
                    existingIP.Firmware = updatedDeviceViewModel.Firmware;
                    existingIP.Catalogue = updatedDeviceViewModel.Catalogue;
                    existingIP.Serial = updatedDeviceViewModel.Serial;
                    // ToList takes a snapshot, so the loop does not enumerate Children directly
                    // while it is being edited.
                    foreach (var childObjects in existingIP.Children.ToList())
                    {
                        // Children are matched to service devices by address. A child with no
                        // match gets a null Name.
                        var deviceFromPE = devicelist.FirstOrDefault(x => x.Address.Equals(childObjects.Address) );
                        // This finds the same child instance as childObjects.
                        var NAC = existingIP.Children.First(x => ReferenceEquals(x, childObjects));
                        NAC.Name = deviceFromPE?.DeviceName;
                    }
                });
                await networkservice.GetNetworkStatusAsync(networkaddress);

            }, schedulerservice.Dispatcher);
        }
        public ReactiveCommand<Unit, Unit> MakeNetwork { get; private set; }

        public CBusNetworkDeviceRowModel SelectedNetworkDevice
        {
            get => selectednetworkdevice;
            set => this.RaiseAndSetIfChanged(ref selectednetworkdevice, value);
        }

        public CBusDeviceRowModel SelectedProjectDevice
        {
            get => selectedprojectdevice;
            set => this.RaiseAndSetIfChanged(ref selectedprojectdevice, value);
        }

        public DeviceSummary SelectedPCDevice
        {
            get => selectedPCDevice;
            set => this.RaiseAndSetIfChanged(ref selectedPCDevice, value);
        }

        public bool IsNacIpChecked
        {
            get => isNACIPischecked;
            set => this.RaiseAndSetIfChanged(ref isNACIPischecked, value);
        }

        public bool CanDeployProjectDevice
        {
            get => candeployprojectdevice;
            set => this.RaiseAndSetIfChanged(ref candeployprojectdevice, value);
        }

        public bool CanExtractNetworkDevice
        {
            get => canextractnetworkdevice;
            set => this.RaiseAndSetIfChanged(ref canextractnetworkdevice, value);
        }

        public ReactiveCommand<Unit, Unit> DeleteProjectDevice { get; private set; }
        public ReactiveCommand<Unit, Unit> ReaddressProjectDevice { get; private set; }
        public ReactiveCommand<Unit, Unit> ConvertUnit { get; private set; }
        public ReactiveCommand<Unit, Unit> ReaddressToMatchNetwork { get; private set; }
        public ReactiveCommand<Unit, Unit> ReaddressNetworkDevice { get; private set; }
        public ReactiveCommand<Unit, Unit> ReaddressToMatchProject { get; private set; }
        public ReactiveCommand<Unit, Unit> ConfirmChannelDimmingMode { get; private set; }
        public ReactiveCommand<Unit, Unit> NetworkProperties { get; private set; }

        private void OnProjectDevicesChanged(object sender, DevicesChangedEventArgs e)
        {

            if (e.NetworkAddress != networkaddress)
                return;
            // A Refresh operation also clears this network's property editor objects before the
            // refresh.
            if (e.Operation == OperationTypes.Refresh)
            {
                propertyeditorservice.ClearObjects(new PropertyEditorSaveArgs(networkaddress, projectservice.CurrentProject?.Name));
            }
            // Subscribe is what makes the command run.
            Refresh.Execute().Subscribe();
        }
        private async Task ExecuteRefreshAsync()
        {
            try
            {
                // Checked and expanded state is captured before the list is cleared because the
                // rebuilt list holds new row objects. Group rows are keyed by Name and all others
                // by Serial; rows whose key is null are dropped, so their state is not restored.
                var checkedNames = new HashSet<string>(projectslist.Items
                                                         .Where(x => x.IsChecked)
                                                         .Select(x => (x as CBusGroupDeviceRowModel) != null ? x.Name : x.Serial)
                                                         .Where(x => x != null)
                                                         .Distinct());

                var expandedNames = new HashSet<string>(projectslist.Items
                                                            .Where(x => x.IsExpanded)
                                                            .Select(x => (x as CBusGroupDeviceRowModel) != null ? x.Name : x.Serial)
                                                            .Where(x => x != null)
                                                            .Distinct());

                string selectedDeviceName = (SelectedProjectDevice as CBusGroupDeviceRowModel) != null
                                            ? SelectedProjectDevice.Name
                                            : SelectedProjectDevice?.Serial;

#if OTHER_VERSION
                // Another version's fetch, through services this version does not have (device
                // statuses, network version tags). The copy that builds is the #else branch below,
                // which loads through LoadProjectDevicesAsync (CBusDevicesViewModel.ActivationHandlers.cs).
                var deviceStatuses = await deviceservice.GetDeviceStatuses(networkaddress);

                bool isSuccessful = false;
                try
                {
                    // The list is emptied before the project devices are fetched. If that fetch
                    // fails, the return below leaves the list empty and skips the state restore
                    // and the IsDirty notification.
                    await projectslist.EditAsync(l => l.Clear());
                    long networksync = 0;

                    // Repeats until the version tag is read; each exception is
                    // logged and the loop tries again, so networksync keeps the last tag that was
                    // read successfully.
                    while (!isSuccessful)
                    {
                        try
                        {
                            livenetworkservice.LookupLiveNetwork(networkaddress);
                            networksync = await networkservice.GetNetworkVersionTag(networkaddress);
                            isSuccessful = true;
                        }
                        catch (Exception e)
                        {
                            Log.Error(e, string.Format($"livenetwork or version tag failed network address {networkaddress}"));
                        }
                    }
                    await projectservice.WaitForFinishAsync();

                    Log.Trace($"Completed version tag retrieval for network address {networkaddress} with tag {networksync}");
                    SourceList<CBusDeviceRowModel> projectdevices;

                    try
                    {
                        projectdevices = await deviceservice.GetProjectDevicesAsync(networkaddress, deviceStatuses);
                    }
                    catch (Exception e)
                    {
                        Log.Error(e, $"Failed to get project devices for network {networkaddress}");
                        return;
                    }

                    // Every row added at this point is placed at topology level 0.
                    await projectslist.EditAsync(async l =>
                    {
                        foreach (var item in projectdevices.Items)
                        {
                            item.Topologylevel = 0;
                            l.Add(item);
                        }
                    });
                }
#else
                try
                {
                    await LoadProjectDevicesAsync();
                }
#endif
                catch (Exception e)
                {
                    await dialogservice.ShowErrorDialogAsync(Networks.Error_RefreshNetworkFailedCaption, e.Message);
                }


                // Rows in the rebuilt list take back their expanded, checked and selected state
                // when their key matches, using the same Name or Serial rule as the capture above.
                var newModels = projectslist.Items;

                foreach (var model in newModels)
                {
                    var name = (model as CBusGroupDeviceRowModel) != null ? model.Name : model.Serial;

                    if (expandedNames.Contains(name))
                    {
                        model.IsExpanded = true;
                    }

                    if (checkedNames.Contains(name))
                    {
                        model.IsChecked = true;
                    }

                    if (selectedDeviceName == name)
                    {
                        SelectedProjectDevice = model;
                    }
                }
                this.RaisePropertyChanged("IsDirty");
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
        }
#if OTHER_VERSION
        // Another version's migration: it needs IDeviceService.GetApplicationSettingsDevices,
        // which no part holds. The activation in CBusDevicesViewModel.Activation.cs calls this version's
        // ProcessNewunit (CBusDevicesViewModel.ScanAndDialogs.cs) instead.
        public async Task MigrateExistingDeviceNameIfRequired(int networkaddress)
        {
            try
            {
                var catalogues = await deviceservice.GetApplicationSettingsDevices(networkaddress);
                if (catalogues is not null && catalogues.Count() > 0)
                {
                    // A null or whitespace DeviceName counts as blank. Any exception here is caught
                    // by the outer catch, which ends the whole migration without logging it.
                    var cataloguesWithBlankDeviceName = catalogues.Where(y => string.IsNullOrWhiteSpace(y.DeviceName));
                    var nonUnknownDevices = await deviceservice.GetDevicesAsync(networkaddress);

                    // Migration runs only when at least one catalogue has a blank device name and
                    // at least one device is not an UnknownDevice.
                    if (cataloguesWithBlankDeviceName.Any() && nonUnknownDevices.Any(x => x.Application != (ushort)Application.UnknownDevice))
                    {
                        foreach (var catalogue in catalogues)
                        {
                            var existingApplicationSettings = ApplicationSettingsModel.Deserialize(catalogue.Settings);

                            if (existingApplicationSettings is not null && string.IsNullOrEmpty(existingApplicationSettings.DeviceName))
                            {
                                // If several devices share the catalogue, the one with the highest
                                // address supplies the name. Devices with a null address sort
                                // last.
                                var existingDeviceNameTuple =
                                    nonUnknownDevices.Where(x => x.Catalogue == catalogue.CatalogNumber)
                                        .Select(y => new
                                        {
                                            y.PartName,
                                            y.TagName,
                                            y.Address
                                        }).OrderByDescending(x => x.Address)
                                        .FirstOrDefault();

                                if (existingDeviceNameTuple is not null)
                                {
                                    await MigrateExistingDeviceName(
                                        catalogue.CatalogNumber,
                                        existingDeviceNameTuple.PartName,
                                        existingDeviceNameTuple.TagName,
                                        (int)existingDeviceNameTuple.Address);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                //eat it
            }
        }
#endif

        private async Task MigrateExistingDeviceName(string catalogueNumber, string existingPartName, string existingTagName, int unitaddress)
        {
            string updatedDeviceName = catalogueNumber;
            // The flag is set only around the service call. PartName and TagName are not used in
            // this method.
            this.IsAddDeviceinProgress = true;
            await deviceservice.MigrateDeviceNameForExistingDevice(catalogueNumber, networkaddress, unitaddress);
            this.IsAddDeviceinProgress = false;
        }
#if OTHER_VERSION
        // Another version's scan, through services this version does not have (priority state,
        // the IP layer's driver type). The copy that builds is in CBusDevicesViewModel.ScanAndDialogs.cs.
        private async Task ExecuteScanAsync(CancellationToken ct)
        {

            SelectedProjectDevice = null;
            // While the network is open, a scan is ignored if a blocking job for this network is
            // still active.
            if (NetworkStatus > 0)
            {
                var isAnyOfThemRunning = blockingTasks.AreAnyActiveNetworkJobToComplete(BlockedOperations.Scan, networkaddress);
                if (isAnyOfThemRunning)
                    return;
            }
            Log.Trace("Starting Discovery");
            try
            {
                // An open network is closed and its live state is cleared, so each scan starts
                // from a fresh open.
                if (NetworkStatus > 0)
                {
                    await networkservice.CloseNetworkAsync(networkaddress);
                    livenetworkservice.ClearNetwork(networkaddress);
                }
                {
                    PriorityState unitaddressbeforescan = networkservice.LookupPriorityState(networkaddress);
                    await networkservice.OpenNetworkAsync(networkaddress);
                    livenetworkservice.AddOrGetLiveNetwork(networkaddress);
                    // The driver type of the NAC IP layer decides how the scan is started.
                    var IP = await deviceservice.GetNACIPLayerAsync(networkaddress);
                    await livenetworkservice.StartNetworkScan(networkaddress, IP.DriverType);
                }

            }
            catch (Exception e)
            {
                Log.Error(e, "Exception in ExecuteScanCommand.Run");
            }
            Log.Trace("Exiting ExecuteScanCommand.Run");

        }
#endif

        private async Task ExecuteUnravelAsync(CancellationToken ct)
        {
            Log.Trace("Entered (ExecuteUnravelAsync)");
            {
                var result = await dialogservice.ShowConfirmationDialogAsync(Networks.Confirmation_UnravelCaption, Networks.Confirmation_UnravelMessage, DialogButton.OKCancel);
                // A dismissed dialog (null result) is handled the same as No.
                if (result == null || result.Reason != DialogReason.Yes)
                {
                    Log.Trace("Exited (ExecuteUnravelAsync)");
                    return;
                }
            }

            var network = networkservice.LookupNetwork(networkaddress);
            if (network != null)
            {
                // A failure to open is only logged, and the unravel is still started afterwards.
                if (network.InterfaceState == NetworkInterfaceState.CLOSED)
                {
                    try
                    {
                        await networkservice.OpenNetworkAsync(networkaddress);
                    }
                    catch (Exception e)
                    {
                        Log.Error(e, "Exception in ExecuteUnravelAsync.ExecuteOpenCloseNetwork.Run");
                    }
                }
            }

            await this.livenetworkservice.StartNetworkUnravel(networkaddress);
            Log.Trace("Exited (ExecuteUnravelAsync)");
        }

        private void ExecuteOpenCloseNetwork()
        {
            Log.Trace("Entered ExecuteOpenCloseNetwork");
            var lvnw = livenetworkservice.LookupLiveNetwork(networkaddress);
            if (lvnw != null)
            {
                // The previous error is cleared before the toggle, so it does not remain shown
                // after the new attempt.
                lvnw.ErrorMessage = String.Empty;
                lvnw.ErrorCode = 0;
            }
            if (NetworkStatus > 0)
            {
                // The same blocking-job guard as the scan applies, and it is checked only while
                // the network is open.
                var isAnyOfThemRunning = blockingTasks.AreAnyActiveNetworkJobToComplete(BlockedOperations.Scan, networkaddress);
                if (isAnyOfThemRunning)
                    return;
            }

            // The open or close runs on the thread pool, so this method returns before the network
            // state changes. NetworkStatus is read again inside, at the time the work runs.
            Observable.Start(async () =>
            {
                Log.Trace("Entered ExecuteOpenCloseNetwork.Run");
                try
                {
                    if (NetworkStatus > 0)
                    {
                        await networkservice.CloseNetworkAsync(networkaddress);
                        livenetworkservice.ClearNetwork(networkaddress);
                    }
                    else
                    {
                        await networkservice.OpenNetworkAsync(networkaddress);
                    }
                }
                catch (Exception e)
                {
                    Log.Error(e, "Exception in ExecuteOpenCloseNetwork.Run");
                }
                Log.Trace("Exited ExecuteOpenCloseNetwork.Run");

            }, schedulerservice.ThreadPool);
            Log.Trace("Exited ExecuteOpenCloseNetwork");
        }

        private async Task ExecuteCancelScanNetwork()
        {
            Log.Trace("Entered (ExecuteCancelScanNetwork)");
            await livenetworkservice.StopNetworkScan(networkaddress);
            Log.Trace("Exited (ExecuteCancelScanNetwork)");
        }

        private async Task ExecuteDeploySelectedDevicesAsync()
        {
            Log.Trace("Entered (ExecuteDeploySelectedDevicesAsync)");
            await _ExecuteDeployAsync(
                ProjectDevices
                    .SelectMany(d => FlattenCheckedProjectDevices(d)));
            Log.Trace("Exited (ExecuteDeploySelectedDevicesAsync)");
        }

        /// <summary>
        /// Each row is tested on its own, so a checked child of an unchecked parent is still
        /// deployed. A parent is yielded before its descendants.
        /// </summary>
        private static IEnumerable<CBusDeviceRowModel> FlattenCheckedProjectDevices(CBusDeviceRowModel device)
        {
            // Like FlattenProjectDevices but with filtering and recursion and flattening IEnumerables

            if (device.IsChecked)
                yield return device;

            if (device.Children != null)
            {
                foreach (var childDevice in device.Children)
                {
                    foreach (var childproject in FlattenCheckedProjectDevices(childDevice))
                        if (childproject.IsChecked)
                            yield return childproject;
                }
            }
        }

        /// <summary>
        /// Pre-order walk: a parent comes before its children. Every row is yielded whether or not
        /// it is checked.
        /// </summary>
        private static IEnumerable<CBusDeviceRowModel> FlattenProjectDevices(CBusDeviceRowModel device)
        {
            // Recursively enumerate all devices, including children of bridges
            yield return device;
            if (device.Children != null)
            {
                foreach (var childDevice in device.Children)
                {
                    foreach (var childproject in FlattenProjectDevices(childDevice))
                        yield return childproject;
                }
            }
        }

        private async Task ExecuteDeployAllDevicesAsync()
        {
            Log.Trace("Entered (ExecuteDeployAllDevicesAsync)");
            await _ExecuteDeployAsync(
                ProjectDevices
                    .SelectMany(x => FlattenProjectDevices(x)));
            Log.Trace("Exited (ExecuteDeployAllDevicesAsync)");
        }
    }
}
