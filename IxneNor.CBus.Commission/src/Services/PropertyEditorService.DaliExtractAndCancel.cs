using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using IxneNor.CBus.CGate;
using IxneNor.CBus.CGate.CommandApi;
using IxneNor.CBus.Core;
using IxneNor.CBus.Core.Classes;
using IxneNor.CBus.Models;
using IxneNor.CBus.PropertyEditor;
using IxneNor.CBus.PropertyEditor.Model;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using IxneNor.CBus.Services;
using IxneNor.CBus.Services.Interfaces.Queue;

namespace IxneNor.CBus.Commission.Services;

public partial class PropertyEditorService : BaseDataService, IPropertyEditorService
{
    #region Save

    // Called nowhere; from another version (needs DeployObjectAsync, ILiveNetworkService.LookupLiveDevice and CBusDevice.Project, which no part holds).
#if OTHER_VERSION
    public Task SaveNetworkObjectAsync(IPropertyEditorObject device)
    {
        var cbusdevice = device as CBusDevice;
        if (cbusdevice is null) return Task.CompletedTask;
        var liveDevice =
            liveNetworkService.LookupLiveDevice(cbusdevice.NetworkAddress, cbusdevice.UnitAddress);

        // liveDevice of the network has been failed initial sync task, meaning the property editor should be able to force save the project data to network
        if (liveDevice?.Synchronization.IsFailedInitialSync == true)
        {
            // The transfer is awaited before the deploy begins, and its outcome is observed by the
            // returned task.
            // This path passes no state callback, so RaisePropertyEditorSaved is not raised for a
            // device whose initial sync failed.
            return TransferThenDeployAsync();

            async Task TransferThenDeployAsync()
            {
                await cbusdevice.Project.TransferActiveDeviceParamsAsync(cbusdevice.CurrentProjectName,
                    cbusdevice.NetworkAddress, cbusdevice.UnitAddress);
                await DeployObjectAsync(cbusdevice);
            }
        }

        var queueservice = cgate.GetDeploymentQueueService();
        // A queued entry matches on unit address, unit type and equal major firmware version; the
        // network address is not compared.
        var deviceSummary = queueservice.State.FirstOrDefault(x =>
            x.Address == cbusdevice.UnitAddress && IsUnitTypeMatching(cbusdevice.UnitType, x.UnitType) &&
            DataHelper.MajorVersionComparison(x.FirmwareVersion, cbusdevice.FirmwareVersion) == 0);

        // The dialog is only informational; the deploy below still runs when a matching entry is
        // already queued.
        if (deviceSummary != null)
        {
            dialogService.ShowInfoDialog(Interface.Dialog_PropertyEditorCloseDialogTitle,
                Interface.Dialog_PropertyEditorCloseDialogText);
        }

        return DeployObjectAsync(cbusdevice, s =>
        {
            // Saved is raised only on the terminal states, so listeners hear about both success
            // and failure; intermediate states are ignored.
            if (s == NetworkJobState.Completed || s == NetworkJobState.Error)
                RaisePropertyEditorSaved(device);
        });
    }
#endif

    // The extract that follows a DALI channel's network save when "Also save to the project" is ticked
    // (PropertyEditorService.DaliChannelNetworkSave.cs); the device carries the project, network and unit addresses.
    public Task SaveDaliChannelNetworkObjectAsync(IPropertyEditorObject device,
        IDictionary<string, object> attributes)
    {
        // A null device throws, but a non-DALI device is silently ignored.
        if (device is null) throw new ArgumentNullException(nameof(device));
        var daliDevice = device as PropertyEditor.Model.Devices.DaliDevice;
        if (daliDevice is null) return Task.CompletedTask;
        LiveDevice? liveDevice = liveNetworkService.LookupLiveNetwork(daliDevice.NetworkAddress)?.LiveDevices.Items.FirstOrDefault(x => x.Address == daliDevice.UnitAddress);
        var networkaddress = daliDevice.NetworkAddress;
        var deviceaddress = daliDevice.UnitAddress;
        var projectname = daliDevice.CurrentProjectName;

        async Task SaveDaliChannelNetworkObjectAsync_ExtractSingleNetworkDaliDeviceAsync()
        {
            try
            {
                try
                {
                    if (networkaddress < 0)
                        throw new ArgumentException($"{nameof(networkaddress)} is invalid {networkaddress}");
                    if (deviceaddress < 0)
                        throw new ArgumentException($"{nameof(deviceaddress)} is invalid {deviceaddress}");
                    var shortAddress = daliDevice.ShortAddress;
                    if (shortAddress < 0)
                        throw new ArgumentException($"{nameof(shortAddress)} is invalid {shortAddress}");
                    var deviceId = daliDevice.ObjectId;
                    // The object id must lie in 0 to 63 inclusive; anything outside that range
                    // aborts the extraction.
                    if (deviceId is < 0 or > 63)
                    {
                        Log.Error(
                            $"{nameof(SaveDaliChannelNetworkObjectAsync_ExtractSingleNetworkDaliDeviceAsync)} network device ({shortAddress}) does not have object id");
                        throw new NotSupportedException(string.Format(
                            Language.Networks.Error_Dali_UnableToExtract_InvalidNetworkDevice, shortAddress));
                    }

                    var lineNumber = daliDevice.LineNumber;
                    var nwdaliline = liveNetworkService.LookupLiveDaliNetwork(networkaddress, deviceaddress, lineNumber);
                    if (nwdaliline == null)
                        throw new ArgumentException(
                            $"linenumber is invalid {networkaddress}/p/{deviceaddress} {lineNumber}");
                    var lineName = nwdaliline.Name ?? $"Line {DaliConstants.ToLineChar(lineNumber)}";
                    var nwdali =
                        nwdaliline.LiveDaliDevices.Items.FirstOrDefault(x => x.ShortAddress == shortAddress);
                    if (nwdali == null)
                    {
                        Log.Error(
                            $"{nameof(SaveDaliChannelNetworkObjectAsync_ExtractSingleNetworkDaliDeviceAsync)} network device ({shortAddress}) does not have live device");
                        throw new NotSupportedException(string.Format(
                            Language.Networks.Error_Dali_UnableToExtract_InvalidNetworkDevice, shortAddress));
                    }

                    var deviceType = nwdali.DeviceType;
                    // The device type is required by the extraction call below, so an empty one
                    // stops here before anything is copied.
                    if (string.IsNullOrEmpty(deviceType))
                        throw new ArgumentException($"deviceType is invalid {deviceType}");

                    Log.Trace(
                        $"{nameof(SaveDaliChannelNetworkObjectAsync_ExtractSingleNetworkDaliDeviceAsync)} Copying Gateway params network to project");
                    // Note: Gateway params are persistent only while the project is activated, therefore the activeProject is the same as opened project
                    await deviceservice.TransferDaliExtParamsGatewayAndSingleLineAsync(projectname, networkaddress,
                        deviceaddress, lineNumber);
                    Log.Trace(
                        $"{nameof(SaveDaliChannelNetworkObjectAsync_ExtractSingleNetworkDaliDeviceAsync)} Copying DALI DEVICE params network to project");
                    await deviceservice.ExtractSingleDaliNetworkDeviceAsync(projectname, networkaddress,
                        deviceaddress, lineNumber, deviceId, shortAddress, deviceType);

                    // Gate Param has been changed, creates a new batch to export the project
                    // this is required in order the export files are containing the changes done in the network
                    await CGate.TrySendSaveDaliSession(projectname, networkaddress, deviceaddress);
                }
                catch (Exception ex)
                {
                    // Failures are logged and shown but not rethrown; the caller's task has
                    // already completed, so this is the only place they surface.
                    var errorTitle = string.Format(Language.Networks.Error_Dali_FailedToExtractDaliDevice,
                        daliDevice.ShortAddress);
                    Log.Error(ex, $"{nameof(SaveDaliChannelNetworkObjectAsync_ExtractSingleNetworkDaliDeviceAsync)} {errorTitle}");
                    await Observable.Start(async () =>
                    {
                        await dialogService.ShowErrorDialogAsync(errorTitle, ex.Message);
                    }, schedulerService.Dispatcher);
                }
            }
            finally
            {
                // The saved event is always raised on the dispatcher, after success or failure, so
                // the editor is released either way.
                await Observable.Start(() =>
                {
                    Log.Trace($"{nameof(SaveDaliChannelNetworkObjectAsync_ExtractSingleNetworkDaliDeviceAsync)} Invoke.RaisePropertyEditorSaved {daliDevice?.NetworkAddress} {daliDevice?.UnitAddress} {daliDevice?.DeviceAddress} {daliDevice?.LineNumber}");
                    RaisePropertyEditorSaved(daliDevice);
                }, schedulerService.Dispatcher);
                Log.Trace($"Exited ({nameof(SaveDaliChannelNetworkObjectAsync_ExtractSingleNetworkDaliDeviceAsync)})");
            }
        }

        // Started without awaiting; the returned task completes before any extraction work, so
        // callers cannot await or catch its result.
        _ = SaveDaliChannelNetworkObjectAsync_ExtractSingleNetworkDaliDeviceAsync();

        return Task.CompletedTask;
    }

    #endregion

    #region Discard

    public Task CancelChangesAsync(IPropertyEditorObject? obj)
    {
        if (obj is not CBusDevice cbusDevice) return Task.CompletedTask;

        // Edits are reverted first, so the editor shows initial values even if the status reload
        // below fails.
        obj.ResetToInitialAttributes();

        var networkAddress = cbusDevice.NetworkAddress;
        var unitAddress = cbusDevice.UnitAddress;
        var existOnNetwork = liveNetworkService.LookupLiveNetwork(networkAddress)?.LiveDevices.Items.Any(x => x.Address == unitAddress) == true;
        // Devices known to the network reload their live status; project-only devices are only
        // reset again on the dispatcher.
        return Task.WhenAll(
            cbusDevice.IsNetworkDevice || existOnNetwork
                ? RequestUnitStatusAsync()
                : DisposeProjectObjectAsync(obj));

        async Task RequestUnitStatusAsync()
        {
            // Cleared in the finally block, so the flag never stays set after a failed reload.
            cbusDevice.IsStatusUpdating = true;

            try
            {
                // Force the network status to clear
                var unitPath = $"{networkAddress}/p/{unitAddress}";
                // The PSync must finish before the get, so the attributes read reflect a freshly
                // cleared status.
                await CGate.SendPSyncCommandAsync(unitPath);
                var attributes = await CGate.SendGetCommandAsync(unitPath, "*");

                // checkExist on network
                if (cbusDevice.IsNetworkDevice || existOnNetwork ||
                    IfProjectDeviceHaveAFullMatchInNetwork(cbusDevice, attributes))
                {
                    var appvars =
                        await deploymentQueueService.ReadPPAttributesAsync(cbusDevice.CurrentProjectName, networkAddress,
                            unitAddress, null);

                    // Since the status is cleared from loading, we don't need to smart clear it
                    cbusDevice.UpdateStatus(attributes, appvars, false);
                }
            }
            catch (CommandException? ex)
            {
                // Command failures are only logged; PSync failures show a dialog; any other
                // exception faults the returned task.
                Log.Error(ex);
            }
            catch (PSyncFailedException ex)
            {
                await dialogService.ShowErrorDialogAsync(Language.PropertyEditor.FailedToLoadStatusCaption, ex.Message);
            }
            finally
            {
                cbusDevice.IsStatusUpdating = false;
            }
        }
    }

    #endregion

    #region Helpers

    /// <summary>
    /// The reset runs on the dispatcher because it updates bound objects; a null object is a no-op.
    /// </summary>
    private async Task DisposeProjectObjectAsync(IPropertyEditorObject? obj)
    {
        // clears the binding objects
        await Observable.Start(() =>
        {
            obj?.ResetToInitialAttributes();
        }, schedulerService.Dispatcher);
    }

    #endregion
}
