/*
 * Pushes an edited C-Bus unit to the live network after a project save, but only when secondary
 * save is selected and the live network has a device at the unit's address. An optional group
 * agent first runs a pre-deployment workflow that can stop the process. The live firmware version
 * is then checked against the project. For dimmer and relay units, the live power-supply setting
 * is copied into the project database. Finally, deploy jobs are queued, and each raises the saved
 * event as its state changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ReactiveUI;
using IxneNor.CBus.CGate.CommandApi;
using IxneNor.CBus.Core;
using IxneNor.CBus.Models;
using IxneNor.CBus.Services;
using IxneNor.CBus.Services.Interfaces;
using IxneNor.CBus.Services.Interfaces.Queue;
using IxneNor.CBus.Language;
using IxneNor.CBus.PropertyEditor;
using IxneNor.CBus.PropertyEditor.Model.Devices;

namespace IxneNor.CBus.Commission.Services
{
    public partial class PropertyEditorService : BaseDataService, IPropertyEditorService
    {
        // Named SaveCBusDeviceObjectAsync in its version; joined as DbSecondarysave, the secondary save
        // ("also save to the network") that SaveCBusDeviceObjectAsync (PropertyEditorService.CBusDeviceSave.cs) runs
        // for a project unit.
        public async Task DbSecondarysave(IPropertyEditorObject device,PropertyEditorSaveArgs args)
        {
            // When secondary save is off, the method returns without sending any network command.
            if (SecondarySaveIsSelected)
            {

                // This cast is unchecked, so a device that is not a CBusDevice throws here.
                var cbusdevice = (CBusDevice) device;
                // A null network falls back to 0, so commands would then target paths such as
                // "0/p/{address}".
                var network = args.Network ?? 0;
                var address = cbusdevice.UnitAddress;
                // If the network lookup returns null, the result is false and nothing is deployed.
                var deployDevice = liveNetworkService.LookupLiveNetwork(network)?.LiveDevices.Items.Any(d => d.Address==cbusdevice.UnitAddress) ?? false;
                if (deployDevice)
                {
                    string switchableSupplyEnabled = string.Empty;

                    var groupAgent = DeviceRegistry.GetGroupAgents(((CBusDevice)device).UnitType);

                    // A RELDN16A unit skips the pre-deployment workflow, but its agent still
                    // filters attributes further down.
                    if (groupAgent != null && (cbusdevice.UnitType != "RELDN16A"))
                    {
                        await groupAgent.ExecutePreDeploymentWorkflow(args.ProjectName, device, deployDevice);

                        // A failed check returns before any command is sent or job is queued, so
                        // the changes stay only in the project.
                        if (!groupAgent.HasPreDeploymentCheckPassed)
                        {
                            await dialogService.ShowInformationDialogAsync(
                                Language.PropertyEditor.DeploymentCancelled, Language.PropertyEditor.DeploymentCancelledChangesSavedToProject);

                            Log.Info(string.Concat("Deployment cancelled by user for device ", cbusdevice.PartName));
                            return;
                        }
                    }

                    // This reads the version attribute from the live unit at path
                    // network/p/address.
                    var result = await CGate.SendGetCommandAsync($"{network}/p/{address}", "Version");

                    if (result != null)
                    {
                        // Any nonzero comparison result only shows an information dialog;
                        // deployment still continues.
                        var isUpgraded = DataHelper.VersionComparison(result["Version"], cbusdevice.FirmwareVersion);

                        //Warn user about device upgrade
                        if (isUpgraded != 0)
                        {
                            await dialogService.ShowInformationDialogAsync(
                                Networks.DeviceWorkspace_DeploySelectedDevice, string.Format(Networks.Confirmation_UpdateMatchNetworkFMVersionToProject));
                        }
                    }

                    // CBusPowerSupplyControl is relevant only for DIMDDx and relay devices
                    if (DeviceConstants.IsUnitTypeDIMDDX(cbusdevice.UnitType) || DeviceConstants.IsUnitTypeRelay(cbusdevice.UnitType))
                    {
                        try
                        {
                            // The live value's text is lowercased before being written to the
                            // project database, so True becomes "true". Any failure in reading or
                            // writing is logged and swallowed so that the deployment still goes
                            // ahead.
                            var powerSupplyEnabled  = await GetCbusPowerSupplyFromLiveDevice(args.ProjectName, network, address);
                            switchableSupplyEnabled = powerSupplyEnabled.ToString().ToLower();

                            var url = $"//{args.ProjectName}/Project/Network[Address={network}]/Unit[Address={address}]";
                            await CGate.SendDBSetCommandAsync( $"{url}/SwitchablePowerSupplyEnabled", switchableSupplyEnabled);
                        }
                        catch (Exception ex)
                        {
                            this.Log.Error(ex,$"Error While fetching pp attribute CBusPowerSupplyControl from unit at address {address}");
                        }
                    }

                    // Only the device attributes are used below; the other serialised attribute
                    // sets are not deployed.
                    cbusdevice.SerialiseAllAttributes(out var componentattributes, out var deviceAttributes,out var engineeringAttributes, out var sortedDaliAttributes);
                    // When a group agent exists, it narrows the attributes to those it accepts for
                    // saving.
                    deviceAttributes = groupAgent != null ? groupAgent.GetValidAttributesForSaving(deviceAttributes) : deviceAttributes;
                    var jobs = new List<INetworkJob>();
                    var updateCbusJob = deploymentQueueService.CreateDeployCBusJob(args.ProjectName, network, address, cbusdevice.UnitType, cbusdevice.FirmwareVersion,
                        cbusdevice.TagName, deviceAttributes, true);
                    jobs.Add(updateCbusJob);


                    // A SYS_DAL2 unit gets two extra jobs after the C-Bus job, a gateway deploy
                    // and then an NVM save, both named by tag name or, when that is null, by Name.
                    if ("SYS_DAL2".Equals(cbusdevice.UnitType))
                    {
                        Log.Trace("SaveCBusDeviceObjectAsync Create CreateDeployDaliGatewayJob");
                        var deployDaliGatewayJob = deploymentQueueService.CreateDeployDaliGatewayJob(args.ProjectName, network, address, -1, cbusdevice.TagName ?? cbusdevice.Name, true);
                        jobs.Add(deployDaliGatewayJob);
                        Log.Trace("SaveCBusDeviceObjectAsync Create CreateSaveToNvmDaliJob");
                        var saveToNvm = deploymentQueueService.CreateSaveToNvmDaliJob(args.ProjectName, network, address, -1, cbusdevice.TagName ?? cbusdevice.Name);
                        jobs.Add(saveToNvm);
                    }


                    foreach (var networkJob in jobs)
                    {
                        // The subscription is made before the job is queued, so no state change is
                        // missed. Because WhenAnyValue also emits the current value, the saved
                        // event fires once straight away and again on every state change.
                        networkJob.WhenAnyValue(x => x.State).Subscribe(_ =>
                            {
                                RaisePropertyEditorSaved(device);
                            });
                        // Jobs are added one at a time in list order, each awaited before the
                        // next.
                        await deploymentQueueService.AddJobAsync(networkJob);
                    }
                }
            }
        }
    }
}
