/*
 * Decides what the property editor shows when project or network devices are checked, and works
 * out how project devices match devices found on the live network. On the project path,
 * UpdatePropertyEditorWithProjectDevice sets shared flags and the deploy permission. It then calls
 * UpdatePEWithProjectDevice, which turns the checked rows into a map from object type to addresses
 * and either clears the editor or displays one or several objects. On the network path, the
 * parameterless UpdatePropertyEditorWithNetworkDevice sets the same flags the other way, and
 * UpdatePEWithNetworkDevice displays a single network device. Both update methods read
 * updaterequired and isnetworklistactive, write propertyeditorsource, and run one at a time
 * through peupdatesemaphorelock. UpdateMatchStatus resets every status, then walks the project
 * tree once for each network row, marking pairs FULL or PARTIAL and the rest NONE.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using IxneNor.CBus.Core;
using IxneNor.CBus.Models;
using IxneNor.CBus.PropertyEditor;
using IxneNor.CBus.PropertyEditor.Model.Devices;

namespace IxneNor.CBus.Commission.ViewModels;

public partial class CBusDevicesViewModel : BaseViewModel
{
    #region Public Methods
    /// <summary>
    /// Updates the Property Editor with the selected project device(s).
    /// The logic is as follows:
    /// If one device is selected in the list, update PE with the selected device.
    /// If more then one device is selected:
    ///     If all of them are of same type, update PE with the device type and array of addresses.
    ///     If they are of different types, update PE with the addresses with a different object type for each device type.
    /// If no device is selected:
    ///     If PE is empty or holds no device, do nothing.
    ///     If PE holds a project device, clear it.
    /// </summary>
    private async Task UpdatePropertyEditorWithProjectDevice()
    {
        // UpdatePEWithProjectDevice only does work while updaterequired is true and
        // isnetworklistactive is false, so both flags are set before it is awaited.
        updaterequired = true;
        isnetworklistactive = false;

        // A row counts as unchecked when it has no children and is not checked, or when it has
        // children and none of them is checked. A parent whose own box is ticked but whose
        // children are all clear still counts as unchecked.
        var allunchecked = ProjectDevices.All(x => (!(x.Children.Count != 0 || x.IsChecked)) || (x.Children.Count > 0 && x.Children.All(y => !y.IsChecked)));
        // True when any checked leaf row, or any checked child of a parent row, has a unit type
        // with a registered group agent.
        var validchecked = ProjectDevices.Any(
            x => (!(!x.IsChecked || x.Children.Count != 0 || !DeviceRegistry.IsGroupAgentRegistered(x.UnitType)))
                || (x.Children.Count > 0 && x.Children.Any(y => y.IsChecked && DeviceRegistry.IsGroupAgentRegistered(y.UnitType))));
        // Deploying is allowed when nothing is checked or when at least one checked device has a
        // registered type. For example, a single checked leaf whose type is unregistered makes
        // both values false, so deploying is disabled.
        CanDeployProjectDevice = allunchecked || validchecked;
        await UpdatePEWithProjectDevice();
    }

    private async Task UpdatePEWithProjectDevice()
    {
        try
        {
            // make sure only one executes at a time even if multiple messages being sent to this
            await peupdatesemaphorelock.WaitAsync();
            // If the network path set isnetworklistactive after this call was queued, nothing is
            // done here, but the finally block still releases the semaphore.
            if ((updaterequired == true) && (isnetworklistactive == false))
            {
                // The map has a key only for object types that have at least one checked address,
                // so an empty map means nothing is checked.
                var dictObjectAndAddressList = GetSelectedObjectAddressAndType();
                if (!dictObjectAndAddressList.Any())
                {
                    // With nothing checked, the editor is left as it is unless its first object is
                    // a project CBusDevice. An empty editor, a device group, any other type, or a
                    // network device all stay loaded.
                    if (!propertyeditorservice.DataObjects.Items.Any())
                    {
                        return;
                    }

                    var loadedObjectInPE = propertyeditorservice.DataObjects.Items.FirstOrDefault();
                    var loadedDeviceInPE = loadedObjectInPE as CBusDevice;
                    var loadedDeviceGroupInPE = loadedObjectInPE as CBusDeviceGroup;
                    if (loadedDeviceInPE == null && loadedDeviceGroupInPE == null)
                    {
                        return;
                    }

                    if (loadedDeviceInPE != null && !loadedDeviceInPE.IsNetworkDevice && loadedDeviceGroupInPE == null)
                    {
                        await propertyeditorservice.ClearObjectsAsync(new PropertyEditorSaveArgs(networkaddress, this.projectservice.CurrentProject?.Name));
                    }

                    return;
                }

                // This takes only checked top-level rows that have an address; checked children of
                // group rows are not in this sequence. The query is lazy and is enumerated again
                // on each use below.
                var devices = ProjectDevices.Where(x => x.IsChecked && x.Address.HasValue).Select(x => x);
                // Checked SYS_DAL2 rows get their DALI scans started before the editor is filled.
                await ReloadDaliExtractedIfNeeded(devices);

                if (!dictObjectAndAddressList.Any() && this.propertyeditorsource == PropertyEditorSource.Project)
                {
                    this.propertyeditorsource = PropertyEditorSource.None;
                    await propertyeditorservice.ClearObjectsAsync(new PropertyEditorSaveArgs(networkaddress, this.projectservice.CurrentProject?.Name));
                }
                // if only one project device is selected
                else if (dictObjectAndAddressList.SelectMany(x => x.Value).Count().Equals(1))
                {
                    // One address in total across both object types means the map holds a single
                    // entry with a one-item list. That entry's key is found at the next step but
                    // one.
                    this.propertyeditorsource = PropertyEditorSource.Project;
                    var displayArgValue = dictObjectAndAddressList.SelectMany(x => x.Value).First();
                    var displayArgKey = dictObjectAndAddressList.Where(x => x.Value.Count == 1).First().Key;
                    // The match flag is true only when a top-level checked row with this address
                    // has FULL or PARTIAL status. A child address finds no row and so gives false.
                    var devicehavingMatchingNetworkDevice = GetDeviceMatchStatusForPE(devices.FirstOrDefault(x => x.Address.Equals(displayArgValue)));
                    await propertyeditorservice.DisplaySingleObjectAsync(new PropertyEditorDisplayArgs(displayArgKey, null, networkaddress, displayArgValue, fromnetwork: false, this.projectservice.CurrentProject?.Name, devicehavingMatchingNetworkDevice));
                }
                else
                {
                    // multiple project devices are selected
                    this.propertyeditorsource = PropertyEditorSource.Project;
                    // Each address gets its own display argument carrying its object type, so
                    // groups and devices can be shown together in one multi-object call.
                    var displayargslist = new List<PropertyEditorDisplayArgs>();
                    foreach (var propertyeditorobjecttype in dictObjectAndAddressList)
                    {
                        var addresslist = propertyeditorobjecttype.Value;

                        foreach (var deviceaddress in addresslist)
                        {
                            var devicehavingMatchingNetworkDevice = GetDeviceMatchStatusForPE(devices.FirstOrDefault(x => x.Address.Equals(deviceaddress)));
                            displayargslist.Add(new PropertyEditorDisplayArgs(propertyeditorobjecttype.Key, null, networkaddress, deviceaddress, fromnetwork: false, this.projectservice.CurrentProject?.Name, devicehavingMatchingNetworkDevice));
                        }
                    }

                    await propertyeditorservice.DisplayMultipleObjectsAsync(displayargslist);
                }

                // update
                if (dictObjectAndAddressList.Any(x => x.Value.Any()))
                {
                    // Only entries holding exactly one address are refreshed; longer lists are
                    // skipped. For example, {CBusDevice: [5], CBusDeviceGroup: [2, 3]} refreshes
                    // just address 5, and only if a top-level project row with address 5 is FULL.
                    foreach (var propertyeditorobjecttype in dictObjectAndAddressList)
                    {
                        var addresslist = propertyeditorobjecttype.Value;
                        if (addresslist.Count > 1)
                        {
                            continue;
                        }

                        foreach (var deviceaddress in addresslist)
                        {
                            if (ProjectDevices.Any(x => x.Address.HasValue && x.Address.Value == deviceaddress && x.MatchStatus == CBusDeviceMatchStatus.FULL))
                            {
                                await propertyeditorservice.UpdateObject(deviceaddress);
                            }
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Any failure in the update is logged here and not passed on to the caller.
            Log.Error(ex);
        }
        finally
        {
            // Always releasing the semaphore when done.
            peupdatesemaphorelock.Release();
        }
    }

    private bool GetDeviceMatchStatusForPE(CBusDeviceRowModel? deviceRowModel)
    {
        // Null, NONE and UNKNOWN all give false; only FULL and PARTIAL count as having a matching
        // device.
        return deviceRowModel is not null && (deviceRowModel.MatchStatus.Equals(CBusDeviceMatchStatus.FULL) || deviceRowModel.MatchStatus.Equals(CBusDeviceMatchStatus.PARTIAL));
    }

    private Dictionary<PropertyEditorObjectType, List<int>> GetSelectedObjectAddressAndType()
    {
        var nacdevices = new List<CBusDeviceRowModel>();  // Nac device list
        var checkeditemlist = ProjectDevices.Where(x => x.IsChecked); // all checked items in project

        // The list created above is replaced by the result of GetSelectedNacDevices.
        nacdevices = GetSelectedNacDevices();

        // IsNacIpChecked follows whether any checked top-level row is a group row.
        if (!checkeditemlist.Where(x => x is CBusGroupDeviceRowModel).Any())
        {
            IsNacIpChecked = false;
        }
        else
        {
            IsNacIpChecked = true;
        }

        var propertyeditorobjecttypelist = new Dictionary<PropertyEditorObjectType, List<int>>();

        var projectdevicelist = new List<int>();
        var devicegrouplist = new List<int>();

        // A checked group row must have a DeviceGroupId and any other checked row an Address,
        // because .Value is read with no check.
        foreach (var item in checkeditemlist)
        {
            if (item is CBusGroupDeviceRowModel)
            {
                var cBusGroup = (CBusGroupDeviceRowModel)item;
                devicegrouplist.Add(cBusGroup.DeviceGroupId.Value);
            }
            else
            {
                var singledevice = item;
                projectdevicelist.Add(singledevice.Address.Value);
            }
        }

        // add nac devices
        foreach (var device in nacdevices)
        {
            // Checked children of group rows are added to the same CBusDevice list as top-level
            // devices, after them. The same address is not removed if it appears twice.
            projectdevicelist.Add(device.Address.Value);
        }

        // The group entry is added before the device entry, and only non-empty lists become
        // entries.
        if (devicegrouplist.Any())
            propertyeditorobjecttypelist.Add(PropertyEditorObjectType.CBusDeviceGroup, devicegrouplist);
        if (projectdevicelist.Any())
            propertyeditorobjecttypelist.Add(PropertyEditorObjectType.CBusDevice, projectdevicelist);

        return propertyeditorobjecttypelist;
    }

    private List<CBusDeviceRowModel> GetSelectedNacDevices()
    {
        var nacdevices = new List<CBusDeviceRowModel>();  // Nac device list
        // A child's checked state counts whether or not its parent group row is checked.
        var cBusGroupDevices = ProjectDevices.Where(x => x is CBusGroupDeviceRowModel).ToList(); // get all Nac devices

        if (cBusGroupDevices.Any())
        {
            foreach (CBusGroupDeviceRowModel device in cBusGroupDevices)
            {
                var childdevice = device.Children.ToList().Where(x => x.IsChecked == true);
                if (childdevice.Any())
                    nacdevices.AddRange(childdevice);
            }
        }

        return nacdevices;
    }

    public async Task UpdatePropertyEditorWithNetworkDevice(object obj)
    {
        // The editor is cleared only in the two cases decided below. A project device loaded in
        // the editor is never cleared by this method.
        var clearPE = false;
        this.UpdateCanExtractProperty();

        // The source is reset to None even when the editor keeps its object.
        propertyeditorsource = PropertyEditorSource.None;

        if (propertyeditorservice.DataObjects.Items.Any()) // a object exist in PE
        {
            var loadedObjectInPE = propertyeditorservice.DataObjects.Items.FirstOrDefault(); // get the first object in PE
            var loadedDevice = loadedObjectInPE as CBusDevice;
            if (loadedDevice == null) // if the object isn't CBusDevice type, something went wrong so clear up PE
            {
                clearPE = true;
            }
            else if (loadedDevice.IsNetworkDevice) // if PE Object is a Network device
            {
                // obj must be an EventPattern<object, object>, since the cast is not guarded. Its
                // sender is expected to be the collection of changed network rows.
                var networkDeviceChangedList = ((EventPattern<object, object>)obj).Sender as ObservableCollection<CBusNetworkDeviceRowModel>; // Check for list!
                var networkDeviceChanged = networkDeviceChangedList?.FirstOrDefault();
                // The loaded network device stays only when the sender is a collection of exactly
                // one non-null row whose Address equals the loaded device's UnitAddress; every
                // other case clears it.
                clearPE = networkDeviceChangedList == null || networkDeviceChangedList.Count() != 1 || networkDeviceChanged == null || !loadedDevice.UnitAddress.Equals(networkDeviceChanged.Address);
            }
        }

        // if network scan no selected, currently selected a device and clear down last selection
        if (clearPE)
        {
            await propertyeditorservice.ClearObjectsAsync(new PropertyEditorSaveArgs(networkaddress, this.projectservice.CurrentProject?.Name));
        }
    }

    /// <summary>
    /// Validation to extract networkdevice to project.
    /// </summary>
    private void UpdateCanExtractProperty()
    {
        // This is the same rule as CanDeployProjectDevice, applied to the flat network list:
        // allowed when nothing is checked or when a checked row has a registered type.
        this.CanExtractNetworkDevice = this.NetworkDevices.All(x => x.IsChecked is false)
            || this.NetworkDevices.Any(x => x.IsChecked && DeviceRegistry.IsGroupAgentRegistered(x.UnitType));
    }
    /// <summary>
    /// Method for Project devices to invoke when checking onto the Network Devices.
    /// </summary>
    public async Task UpdatePropertyEditorWithNetworkDevice()
    {
        if (NetworkStatus == NetworkStatusEnum.Scanning)
        {
            // The cancel is started by subscribing and is not awaited, so the update goes on
            // without waiting for the scan to stop.
            CancelScanNetwork.Execute().Subscribe();
        }

        updaterequired = true;
        // Setting isnetworklistactive makes any queued project update skip its work once it gets
        // the semaphore.
        isnetworklistactive = true;
        await UpdatePEWithNetworkDevice();
    }
    #endregion

    #region Private methods
    private async Task UpdatePEWithNetworkDevice()
    {
        try
        {
            await peupdatesemaphorelock.WaitAsync(); // make sure only one executes at a time even if multiple messages being sent to this
            if ((this.updaterequired == true) && (this.isnetworklistactive == true))
            {
                // The flag is cleared so that a later network update does nothing unless a new
                // request sets it again.
                this.updaterequired = false;
                var devices = this.CheckableNetworkDevices.SelectedItems;
                await this.ReloadDaliExtractedNetworkIfNeeded(devices);

                // if only one device is selected update PE
                if ((devices != null) && (devices.Count().Equals(1) == true))
                {
                    var device = devices.FirstOrDefault();
                    // Zero or several selected rows, or a single row whose type is unregistered,
                    // leave the editor unchanged.
                    if ((device != null) && (DeviceRegistry.IsGroupAgentRegistered(device.UnitType)))
                    {
                        // This uses the same FULL or PARTIAL rule as GetDeviceMatchStatusForPE,
                        // applied to the network row.
                        var deviceHaveMatchingProjectDevice = device.MatchStatus.Equals(CBusDeviceMatchStatus.FULL) || device.MatchStatus.Equals(CBusDeviceMatchStatus.PARTIAL);
                        this.propertyeditorsource = PropertyEditorSource.Network;
                        await this.propertyeditorservice.DisplaySingleObjectAsync(new PropertyEditorDisplayArgs(PropertyEditorObjectType.CBusDevice, null, this.networkaddress, device.Address, fromnetwork: true, this.projectservice.CurrentProject?.Name, deviceHaveMatchingProjectDevice));
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex);
        }
        finally
        {
            this.peupdatesemaphorelock.Release(); // Always releasing the semaphore when done.
        }
    }

    private void UpdateMatchStatus()
    {
        foreach (var item in this.ProjectDevices.ToList())
        {
            // A row with no address is treated as a container, so its children are reset while its
            // own status is left alone.
            if (item.Address == null)
            {
                foreach (var child in item.Children)
                {
                    child.MatchStatus = CBusDeviceMatchStatus.UNKNOWN;
                }
            }
            else
            {
                item.MatchStatus = CBusDeviceMatchStatus.UNKNOWN;
            }
        }

        var network = this.livenetworkservice.LookupLiveNetwork(this.networkaddress);
        // With no live network, or one that was never scanned, every project status stays UNKNOWN
        // and no network row is touched.
        if (network == null || network.ScanStatus == NetworkScanStatus.None)
            return;
        // Match status projectdevices with network devices
        foreach (var device in this.networkdevicesobservablecollection.ToList())
        {
            // Each network row searches the project tree and, on a match, sets the status of the
            // project row as well.
            this.UpdateRowMatchStatus(device);
        }

        foreach (var item in this.ProjectDevices.ToList())
        {
            if (item.Address == null)
            {
                foreach (var child in item.Children.ToList())
                {
                    // A project row with a blank ExistsOnNetwork becomes NONE even if the matching
                    // pass above marked it FULL or PARTIAL.
                    if (string.IsNullOrWhiteSpace(child.ExistsOnNetwork))
                    {
                        child.MatchStatus = CBusDeviceMatchStatus.NONE;
                    }
                }
            }
            else
            {
                if (string.IsNullOrWhiteSpace(item.ExistsOnNetwork))
                {
                    item.MatchStatus = CBusDeviceMatchStatus.NONE;
                }
            }
        }
    }

    private void UpdateRowMatchStatus(CBusNetworkDeviceRowModel networkDeviceRowModel)
    {
        try
        {
            // A network row that lacks a type, firmware or serial cannot be compared, so it stays
            // UNKNOWN and no search is made.
            if (string.IsNullOrEmpty(networkDeviceRowModel.UnitType) || string.IsNullOrEmpty(networkDeviceRowModel.Firmware) || string.IsNullOrEmpty(networkDeviceRowModel.Serial))
            {
                networkDeviceRowModel.MatchStatus = CBusDeviceMatchStatus.UNKNOWN;

                return;
            }

            // The search stops at the first match, setting FULL or PARTIAL on both rows.
            var result = this.CheckForMacthDeviceInProjectDevices(networkDeviceRowModel, this.ProjectDevices?.ToList());

            // An unmatched row ends up NONE. For example, a row that was FULL on an earlier pass
            // but now finds no match is reset to NONE by the check below.
            if (networkDeviceRowModel.MatchStatus == CBusDeviceMatchStatus.UNKNOWN)
            {
                networkDeviceRowModel.MatchStatus = CBusDeviceMatchStatus.NONE;
            }

            if (!result && networkDeviceRowModel.MatchStatus != CBusDeviceMatchStatus.NONE)
            {
                networkDeviceRowModel.MatchStatus = CBusDeviceMatchStatus.NONE;
            }
        }
        catch (Exception)
        {
            // Only a fixed message is logged; the exception itself is dropped, and the row keeps
            // whatever status it had reached.
            Log.Error("Exited (UpdateRowMatchStatus)");
        }
    }

    /// <summary>
    /// A depth-first search: rows with no address and group rows are not compared themselves, only
    /// their children are. Null rows are skipped, and the first matching leaf ends the whole
    /// search.
    /// </summary>
    private bool CheckForMacthDeviceInProjectDevices(CBusNetworkDeviceRowModel networkDevice, IEnumerable<CBusDeviceRowModel>? projdevices)
    {
        if (networkDevice == null || projdevices == null)
            return false;

        foreach (var projDevice in projdevices)
        {
            if (projDevice == null)
            {
                continue;
            }

            if (!projDevice.Address.HasValue || (projDevice is CBusGroupDeviceRowModel))
            {
                if (this.CheckForMacthDeviceInProjectDevices(networkDevice, projDevice.Children.ToList()))
                    return true;
            }
            else
            {
                if (this.CheckAndUpdateDeviceMatchStatus(networkDevice, projDevice))
                    return true;
            }
        }

        return false;
    }

    private bool CheckAndUpdateDeviceMatchStatus(CBusNetworkDeviceRowModel networkDevice, CBusDeviceRowModel projDevice)
    {
        // A match needs equal addresses, compatible unit types, and a result of 0 from
        // DataHelper.MajorVersionComparison on the two firmware strings.
        if (networkDevice.Address == projDevice.Address
            && this.CheckUnitType(networkDevice, projDevice)
            && DataHelper.MajorVersionComparison(networkDevice.Firmware, projDevice.Firmware) == 0)
        {
            // An equal serial makes the match FULL; a different serial on an otherwise matching
            // device makes it PARTIAL.
            if (networkDevice.Serial.Equals(projDevice.Serial))
            {
                networkDevice.MatchStatus = CBusDeviceMatchStatus.FULL;
                projDevice.MatchStatus = CBusDeviceMatchStatus.FULL;
            }
            else
            {
                networkDevice.MatchStatus = CBusDeviceMatchStatus.PARTIAL;
                projDevice.MatchStatus = CBusDeviceMatchStatus.PARTIAL;
            }

            return true;
        }

        return false;
    }

    private bool CheckUnitType(CBusNetworkDeviceRowModel networkDevice, CBusDeviceRowModel projDevice)
    {
        if (string.IsNullOrEmpty(networkDevice?.UnitType) || string.IsNullOrEmpty(projDevice?.UnitType))
            return false;

        // Types match when they are equal strings or when CBusUtilities.CompareDynamicUnitType
        // accepts the pair; an empty type on either side never matches.
        return networkDevice.UnitType.Equals(projDevice.UnitType) || CBusUtilities.CompareDynamicUnitType(networkDevice.UnitType, projDevice.UnitType);
    }

    private async Task ReloadDaliExtractedIfNeeded(IEnumerable<CBusDeviceRowModel> devices)
    {
        foreach (var item in devices.ToList())
        {
            if ("SYS_DAL2".Equals(item.UnitType))
            {
                // For each SYS_DAL2 row, one scan is started for each value 0 and 1 of the last
                // argument, awaited in turn.
                for (var i = 0; i < 2; i++)
                {
                    // item.Address.Value is read with no check; the caller passes only rows whose
                    // Address has a value.
                    await this.livenetworkservice.StartDaliNetworkAlreadyExtractedScan(this.networkaddress, item.Address.Value, i);
                }
            }
        }
    }

    private async Task ReloadDaliExtractedNetworkIfNeeded(IEnumerable<CBusNetworkDeviceRowModel> devices)
    {
        foreach (var item in devices.ToList())
        {
            if ("SYS_DAL2".Equals(item.UnitType))
            {
                for (var i = 0; i < 2; i++)
                {
                    // The network version passes the address directly, with the same two scans for
                    // each SYS_DAL2 row.
                    await this.livenetworkservice.StartDaliNetworkAlreadyExtractedScan(this.networkaddress, item.Address, i);
                }
            }
        }
    }
    #endregion
}
