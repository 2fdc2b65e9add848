// Members of CBusDevicesViewModel from another version of the program. They call services this
// version does not have (device statuses, version tags, priority state); this version refreshes
// through LoadProjectDevicesAsync and scans through OpenAndScanNetworkAsync. Left out of the build.
namespace IxneNor.CBus.Commission.ViewModels
{
    public partial class CBusDevicesViewModel
    {
        private async Task ExecuteRefreshAsyncFetch()
        {
                var deviceStatuses = await deviceservice.GetDeviceStatuses(networkaddress);

                bool isSuccessful = false;
                try
                {
                    // The list is emptied before the project devices are fetched. If that fetch
                    // fails, the return below leaves the list empty and skips the state restore
                    // and the IsDirty notification.
                    projectslist.Edit(l => l.Clear());
                    long networksync = 0;

                    // Repeats until the live network lookup returns a value; each exception is
                    // logged and the loop tries again, so networksync keeps the last tag that was
                    // read successfully.
                    while (!isSuccessful)
                    {
                        try
                        {
                            isSuccessful = livenetworkservice.LookupLiveNetwork(networkaddress) != null;
                            networksync = await networkservice.GetNetworkVersionTag(networkaddress);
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
                    projectslist.Edit(l =>
                    {
                        foreach (var item in projectdevices.Items)
                        {
                            item.Topologylevel = 0;
                            l.Add(item);
                        }
                    });
                }
                catch (Exception e)
                {
                    await dialogservice.ShowErrorDialogAsync(Networks.Error_RefreshNetworkFailedCaption, e.Message);
                }


        }

        public async Task MigrateExistingDeviceNameIfRequired(int networkaddress)
        {
            try
            {
                var catalogues = await deviceservice.GetApplicationSettingsDevices(networkaddress);
                if (catalogues is not null && catalogues.Count() > 0)
                {
                    // Trim throws when a DeviceName is null. The outer catch then ends the whole
                    // migration without logging it.
                    var cataloguesWithBlankDeviceName = catalogues.Where(y => string.IsNullOrEmpty(y.DeviceName.Trim()));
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
                                    nonUnknownDevices.Where(x => x.CatalogNumber == catalogue.CatalogNumber)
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

    }
}
