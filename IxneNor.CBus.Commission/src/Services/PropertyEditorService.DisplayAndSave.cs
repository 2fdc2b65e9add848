/*
 * Loads, saves, cancels and refreshes the objects held in the property editor's `dataobjects`
 * cache. The display methods build the new objects and call `CheckIfModifiedAndSaveChanges` for
 * their entries. Only then do they replace the cache contents and call `UpdateSecondarySaveAsync`.
 * Saving writes each cached object, publishes it on `ChangesSaved`, saves the project, then saves
 * DALI sessions and reloads DALI lines. `isDataObjectSaveInProcess` is completed when a save
 * finishes. Failures in the display and remove paths are logged and shown as an error dialog,
 * unless a dialog titled with the common error caption is already open.
 */
using ActiproSoftware.Windows;
using DynamicData;
using ReactiveUI;
using IxneNor.CBus.Commission.Views;
using IxneNor.CBus.Core;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;
using IxneNor.CBus.PropertyEditor;
using IxneNor.CBus.PropertyEditor.Model;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using IxneNor.CBus.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using PropertyEditor_Language = IxneNor.CBus.Language.PropertyEditor;
using Common_Language = IxneNor.CBus.Language.Common;
using Application = System.Windows.Application;

namespace IxneNor.CBus.Commission.Services;

public partial class PropertyEditorService : BaseDataService, IPropertyEditorService
{
    /// <inheritdoc />
    public async Task DisplayMultipleObjectsAsync(IEnumerable<PropertyEditorDisplayArgs> args)
    {
        IsBusy = false;

        try
        {
            // Objects are collected here first and go into the cache only after the loop, so a
            // failure part way through leaves the previous cache contents in place.
            var objs = new List<IPropertyEditorObject>();

            foreach (var displayargs in args.ToList())
            {
                // Entries without an address are skipped and add nothing to the cache.
                if (!displayargs.Address.HasValue)
                {
                    continue;
                }

                // For a DALI device the address also becomes the device index; an address of 5
                // gives `DeviceIndex` 5.
                if (displayargs.ObjectType == PropertyEditorObjectType.DaliDevice)
                {
                    displayargs.DeviceIndex = displayargs.Address.Value;
                }
                else
                {
                    displayargs.Address = displayargs.Address.Value;
                }

                // When no object is produced for an entry, that entry is skipped and the loop
                // moves on to the next one.
                var obj = DeviceFactory.GetDeviceByUnitType("", "");
                if (obj is null)
                {
                    continue;
                }

                // The address in text form becomes the object's OID; address 12 gives "12".
                obj.OID = displayargs.Address.Value.ToString() ?? string.Empty;

                obj.NetworkAddress = (int)displayargs.NetworkAddress;
                obj.CurrentProjectName = displayargs.ProjectName;
                obj.DeviceAddress = displayargs.Address;
                // Only objects that derive from `BaseDevice` have `IsNetworkDevice` set; other
                // object kinds are left unchanged.
                if (obj is BaseDevice basedevice)
                { basedevice.IsNetworkDevice = false; }

                obj.NetworkAddress = (int)displayargs.NetworkAddress;
                objs.Add(obj);

                // Save arguments are built from this entry's network, project and address before
                // checking for changes to save.
                var save = new PropertyEditorSaveArgs
                {
                    Network = displayargs.NetworkAddress,
                    ProjectName = displayargs.ProjectName,
                    DeviceAddress = displayargs.Address
                };
                IsBusy = false;
                await CheckIfModifiedAndSaveChanges(save);
            }
            
            IsBusy = false;
            
            // Clearing before adding means the cache holds exactly the objects built in this call,
            // so an empty result leaves the cache empty.
            dataobjects.Clear();
            dataobjects.AddOrUpdate(objs);

            await UpdateSecondarySaveAsync();
        }
        catch (PSyncFailedException pex)
        {
            var errowidowcaption = PropertyEditor_Language.OperationFailed;

            var dialog = Application.Current.Windows.OfType<MessageDialogWindow>();

            // send an error dialog if another is not already open
            if (dialog is null || !dialog.Any(c => c.Title.Equals(Common_Language.Error, StringComparison.OrdinalIgnoreCase)))
            {
                await dialogService.ShowErrorDialogAsync(errowidowcaption, pex.Message, null);
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex);

            string errowidowcaption;
            string erromessage;

            // Matching on the exception text picks the network-lock caption and message; any other
            // failure is reported as the device not being ready.
            if (ex.Message.Contains("Unable to lock network"))
            {
                errowidowcaption = PropertyEditor_Language.ErrorWindowcaptionPPLock;
                erromessage = PropertyEditor_Language.ErrorPPLockMessage;
            }
            else
            {
                errowidowcaption = PropertyEditor_Language.OperationFailed;
                erromessage = PropertyEditor_Language.Error_DeviceNotReady;
            }

            var dialog = Application.Current.Windows.OfType<MessageDialogWindow>();

            // send an error dialog if another is not already open
            if (dialog is null || !dialog.Any(c => c.Title.Equals(Common_Language.Error, StringComparison.OrdinalIgnoreCase)))
            {
                await dialogService.ShowErrorDialogAsync(errowidowcaption, erromessage, null);
            }
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <inheritdoc />
    public async Task DisplaySingleObjectAsync(PropertyEditorDisplayArgs args)
    {
        IsBusy = true;

        try
        {
            // Clear the DataObjects, only one DataObject should exist at a time (except for batch edit)
            if (dataobjects.Count > 1)
                dataobjects.Clear();

            // Get the object
            var obj = await GetSingleObjectAsync(args);
            // Object types that map to null in `GetSingleObjectAsync` end here, and the resulting
            // exception is caught below and shown as the device-not-ready dialog.
            if (obj is null)
            {
                throw new PropertyEditorException("Failed to get object for display");
            }

            // The device name list is refreshed for the requested network before the object is
            // shown.
            deviceservice.DeviceNameList = await deviceservice.GetAllDevices((int)args.NetworkAddress);
            obj.NetworkAddress = (int)args.NetworkAddress;
            var save = new PropertyEditorSaveArgs
            {
                Network = args.NetworkAddress,
                ProjectName = args.ProjectName,
                DeviceAddress = args.Address
            };
            // The busy flag is lowered while pending changes are checked and saved, then raised
            // again for the cache update.
            IsBusy = false;
            await CheckIfModifiedAndSaveChanges(save);
            IsBusy = true;

            // Clearing before adding leaves exactly one object in the cache.
            dataobjects.Clear();
            dataobjects.AddOrUpdate(obj);

            await UpdateSecondarySaveAsync();
        }
        catch (PSyncFailedException pex)
        {
            var errowidowcaption = PropertyEditor_Language.OperationFailed;

            var dialog = Application.Current.Windows.OfType<MessageDialogWindow>();

            // send an error dialog if another is not already open
            if (dialog is null || !dialog.Any(c => c.Title.Equals(Common_Language.Error, StringComparison.OrdinalIgnoreCase)))
            {
                await dialogService.ShowErrorDialogAsync(errowidowcaption, pex.Message, null);
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex);

            string errowidowcaption;
            string erromessage;

            if (ex.Message.Contains("Unable to lock network"))
            {
                errowidowcaption = PropertyEditor_Language.ErrorWindowcaptionPPLock;
                erromessage = PropertyEditor_Language.ErrorPPLockMessage;
            }
            else
            {
                errowidowcaption = PropertyEditor_Language.OperationFailed;
                erromessage = PropertyEditor_Language.Error_DeviceNotReady;
            }

            var dialog = Application.Current.Windows.OfType<MessageDialogWindow>();

            // send an error dialog if another is not already open
            if (dialog is null || !dialog.Any(c => c.Title.Equals(Common_Language.Error, StringComparison.OrdinalIgnoreCase)))
            {
                await dialogService.ShowErrorDialogAsync(errowidowcaption, erromessage, null);
            }
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <inheritdoc />
    public async Task RemoveSingleObjectAsync(string oid, PropertyEditorSaveArgs args)
    {
        // A null argument throws before the try block, so the caller receives the exception
        // instead of an error dialog.
        if (args is null)
        {
            throw new ArgumentNullException(nameof(args));
        }

        try
        {
            // Save the changes if necessary
            await CheckIfModifiedAndSaveChanges(args);

            // Remove the object
            dataobjects.Remove(oid);

            await UpdateSecondarySaveAsync();
        }
        catch (Exception ex)
        {
            Log.Error(ex);

            string errowidowcaption;
            string erromessage;

            if (ex.Message.Contains("Unable to lock network"))
            {
                errowidowcaption = PropertyEditor_Language.ErrorWindowcaptionPPLock;
                erromessage = PropertyEditor_Language.ErrorPPLockMessage;
            }
            else
            {
                errowidowcaption = PropertyEditor_Language.OperationFailed;
                erromessage = PropertyEditor_Language.Error_DeviceNotReady;
            }

            var dialog = Application.Current.Windows.OfType<MessageDialogWindow>();

            // send an error dialog if another is not already open
            if (dialog is null || !dialog.Any(c => c.Title.Equals(Common_Language.Error, StringComparison.OrdinalIgnoreCase)))
            {
                await dialogService.ShowErrorDialogAsync(errowidowcaption, erromessage, null);
            }
        }
    }

    /// <summary>
    /// Test method to be revisited.
    /// </summary>
    /// <returns></returns>
    [Obsolete("Test method usage only")]
    public SourceCache<IPropertyEditorObject, string> _Test_ExposeDataobjectsSourceCache()
    {
        // Returns the cache field itself, so changes made through the result affect the editor's
        // objects.
        return dataobjects;
    }

    /// <inheritdoc />
    public async Task SaveChangesAsync(PropertyEditorSaveArgs args)
    {
        try
        {
            if (DataObjects.Count == 0)
            {
                return;
            }

            // A fresh completion source is made for each save, and the finally block completes it
            // even when a save throws.
            isDataObjectSaveInProcess = new TaskCompletionSource();
            // The snapshot keeps the loop stable if the cache changes while saves are awaited.
            var dataObjectList = DataObjects.Items.ToList();
            // The list is emptied so that only addresses added during this save are used to clear
            // and reload DALI lines below.
            args.ReloadDaliUnitAddresses.Clear();
            // Tabs are saved only when every object has tabs; one object without tabs turns this
            // off for the whole save.
            args.SaveTabs = dataObjectList.All(x => x.HasTabs);

            foreach (var item in dataObjectList)
            {
                await SaveChangesToPropertyEditorObjectAsync(item, args);

                // Each object is published right after its own save, before the project save.
                ChangesSaved.OnNext(item);
            }

            await CGate.SendProjectSaveAsync(args.ProjectName);

            // Handle reloading unit and group addresses for DALI managers
            // DALI channels are managed by the DALI line they belong to on the WPF control
            // DALI units and groups are not managed by WPF control

            var daliDeviceAddresses = new List<int>();

            // DALI addresses come from DALI devices by device address and from C-Bus devices of
            // unit type `SYS_DAL2` by unit address.
            foreach (var d in dataObjectList)
            {
                if (d.ObjectType == PropertyEditorObjectType.DaliDevice && d.DeviceAddress.HasValue)
                {
                    daliDeviceAddresses.Add(d.DeviceAddress.Value);
                }

                if (d.ObjectType == PropertyEditorObjectType.CBusDevice &&
                        d is CBusDevice cd && "SYS_DAL2".Equals(cd.UnitType))
                {
                    daliDeviceAddresses.Add(cd.UnitAddress);
                }
            }

            // we manage sessions here
            foreach (var address in daliDeviceAddresses.Distinct())
            {
                await CGate.TrySendSaveDaliSession(args.ProjectName, (int)args.Network, address);
            }

            // We reload DALI for the changed addresses on the WPF control
            foreach (var address in args.ReloadDaliUnitAddresses)
            {
                liveNetworkService.ClearAllDaliLines((int)args.Network, address);
            }

            if (args.ReloadDaliUnitAddresses.Any())
            {
                await liveNetworkService.AddOrUpdateDaliLinesFromGatewayList();
            }

            // Raised so that bindings re-read `IsModified` once all objects have been saved.
            this.RaisePropertyChanged(nameof(IsModified));
        }
        finally
        {
            isDataObjectSaveInProcess.TrySetResult();
        }
    }

    /// <inheritdoc />
    public async Task SaveChangesAsync(IPropertyEditorObject obj, PropertyEditorSaveArgs args)
    {
        await SaveChangesToPropertyEditorObjectAsync(obj, args);
    }

    /// <inheritdoc />
    public async Task CancelChangesAsync()
    {
        // An empty cache makes this a no-op.
        if (DataObjects.Count == 0)
        {
            return;
        }

        foreach (var item in DataObjects.Items)
        {
            await CancelChangesAsync(item);
        }
    }

    /// <inheritdoc />
    public async Task UpdateObjects()
    {
        // The snapshot is taken before the busy flag is set, so objects added during the refresh
        // are not included.
        var dataObjectsList = DataObjects.Items.ToList();

        IsBusy = true;
        try
        {
            foreach (var dataObject in dataObjectsList)
            {
                // Only C-Bus devices are refreshed; all other object kinds are skipped.
                if (dataObject is not CBusDevice cbusDevice)
                {
                    continue;
                }

                // Only networks whose scan status is Completed are refreshed. Devices on other
                // networks keep their current status.
                var scannedLiveNetworks = liveNetworkService.LiveNetworks.Items.Where(x => x.ScanStatus.Equals(NetworkScanStatus.Completed));
                if (scannedLiveNetworks.Any(x => x.Address.Equals(cbusDevice.NetworkAddress)))
                {
                    await UpdateCBusDeviceStatus(cbusDevice, cbusDevice.NetworkAddress, cbusDevice.UnitAddress, cbusDevice.IsNetworkDevice);
                }
            }
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <inheritdoc />
    public async Task UpdateObject(int unitAddress)
    {
        var dataObjectsList = DataObjects.Items.ToList();

        IsBusy = true;
        try
        {
            // The first object whose device address equals the unit address is used, and only a
            // `CBusDevice` match is refreshed.
            var deviceToUpdate = dataObjectsList.FirstOrDefault(x => x.DeviceAddress.HasValue && x.DeviceAddress.Equals(unitAddress));
            if (deviceToUpdate != null)
            {
                if (deviceToUpdate is CBusDevice cbusDevice)
                {
                    // The device is refreshed as a network device whatever its own flag says, so
                    // `UpdateStatus` receives false as its last argument.
                    await UpdateCBusDeviceStatus(cbusDevice, cbusDevice.NetworkAddress, cbusDevice.UnitAddress, true);
                }
            } 
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Reloads a device's live status: the unit is synced, then its attributes and parameter
    /// attributes are read and handed to the device, as CancelChangesAsync does.
    /// </summary>
    private async Task UpdateCBusDeviceStatus(CBusDevice cbusDevice, int networkAddress, int unitAddress, bool isNetworkDevice)
    {
        // The flag stays set for the whole refresh and is cleared in finally, even when a command
        // fails.
        cbusDevice.IsStatusUpdating = true;
        try
        {
            // Network 254 and unit 12 give the path "254/p/12".
            var unitPath = $"{networkAddress}/p/{unitAddress}";
            // The unit is synced before its attributes are read.
            await CGate.SendPSyncCommandAsync(unitPath);
            var attributes = await CGate.SendGetCommandAsync(unitPath, "*");
            var appvars = await deploymentQueueService.ReadPPAttributesAsync(cbusDevice.CurrentProjectName, networkAddress, unitAddress, null);
            // The last argument is the inverse of `isNetworkDevice`.
            cbusDevice.UpdateStatus(attributes, appvars, !isNetworkDevice);
        }
        catch (IxneNor.CBus.CGate.CommandApi.CommandException ex)
        {
            Log.Error(ex);
        }
        finally
        {
            cbusDevice.IsStatusUpdating = false;
        }
    }

    /// <summary>
    /// Get the object to display in the property editor
    /// </summary>
    /// <param name="args">Arguments for object retrieval</param>
    /// <exception cref="ArgumentNullException">Thrown when args is null</exception>
    /// <exception cref="PropertyEditorException">Thrown when ObjectType is not defined</exception>
    /// <returns>Object of type IPropertyEditorObject</returns>
    private async Task<IPropertyEditorObject?> GetSingleObjectAsync(PropertyEditorDisplayArgs args)
    {
        if (args is null)
        {
            throw new ArgumentNullException(nameof(args));
        }

        // Network groups, units and DALI lines yield null, which `DisplaySingleObjectAsync` turns
        // into an exception; a type not listed throws here.
        return args.ObjectType switch
        {
            // Project
            PropertyEditorObjectType.Project => await GetProjectObjectAsync(args.OID),
            // Network
            PropertyEditorObjectType.CBusNetwork => await GetCBusNetworkObjectAsync(args.OID),
            PropertyEditorObjectType.CBusNetworkGroup => null,
            // Application
            PropertyEditorObjectType.Application => await GetApplicationObjectAsync(args.OID),
            // Group
            PropertyEditorObjectType.Group => await GetGroupObjectAsync(args.OID),
            PropertyEditorObjectType.CBusUnit => null,
            // Device
            PropertyEditorObjectType.CBusDevice => await GetCBusDeviceObjectAsync(args),
            PropertyEditorObjectType.DaliLine => null,
            // DALI Channel
            PropertyEditorObjectType.DaliDevice => await GetDaliChannelObjectAsync(args),

            // Device group
            PropertyEditorObjectType.CBusDeviceGroup => await GetCBusDeviceGroupObjectAsync(args),
            _ => throw new PropertyEditorException($"Unknown object type ({args.ObjectType})"),
        };
    }

    private async Task<IPropertyEditorObject?> GetApplicationObjectAsync(string oid)
    {
        return null;
    }

    private async Task<IPropertyEditorObject?> GetCBusDeviceObjectAsync(PropertyEditorDisplayArgs args)
    {
        if (args is null)
        {
            throw new ArgumentNullException(nameof(args));
        }

        // An already loaded device is reused only when both its unit address and its
        // network-or-project origin match the request. For example, project unit 12 in the cache
        // is not reused for network unit 12.
        var deviceWithSameAddressAlreadyLoadedInPE = dataobjects.Items.FirstOrDefault(x => x is CBusDevice b && b.UnitAddress == args.Address && b.IsNetworkDevice == args.FromNetwork);
        if (deviceWithSameAddressAlreadyLoadedInPE is not null) return deviceWithSameAddressAlreadyLoadedInPE;

        // Only a `FromNetwork` value of true reads the device from the network; false or null
        // reads it from the project.
        return args.FromNetwork == true
            ? await GetCBusNetworkDeviceAsync(args)
            : await GetCBusProjectDeviceAsync(args);
    }
}
