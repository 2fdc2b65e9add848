using DynamicData;
using DynamicData.Kernel;
using ReactiveUI;
using System.Reactive;
using System.Reactive.Linq;
using System.Text.Encodings.Web;
using System.Text.RegularExpressions;
using IxneNor.CBus.Core;
using IxneNor.CBus.PropertyEditor;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using IxneNor.CBus.Services;

namespace IxneNor.CBus.Commission.Services
{
    public partial class PropertyEditorService : BaseDataService, IPropertyEditorService
    {
        // Named SaveTemplateAsync in its version; joined as SaveNetworkDevice, which
        // SaveCBusDeviceObjectAsync (PropertyEditorService.CBusDeviceSave.cs) calls for a unit read from the network.
        public async Task<KeyValuePair<bool, bool>> SaveNetworkDevice(IPropertyEditorObject device, PropertyEditorSaveArgs args, IDictionary<AttribueDetail, IDictionary<string, string>> alldb, IDictionary<string, string> allpp, IDictionary<string, string> allcustom)
        {
            var d = (CBusDevice)device;

            // A missing network number falls back to 0 for the device lookup, the jobs and the
            // database paths.
            var network = args.Network ?? 0;
            var address = d.UnitAddress;

            var devices = await deviceservice.GetDevicesAsync(network).ConfigureAwait(false);
            var discoveredDevice = devices.FirstOrDefault(d => d.Address == address);
            var existingDiscoveryDevice = discoveredDevice != null;

            var groupAgent = DeviceRegistry.GetGroupAgents(d.UnitType);
            if (groupAgent != null)
            {
                // The workflow receives true only when the unit was found on the network and the
                // secondary save was chosen. A unit that is not yet discovered always gets false
                // here.
                await groupAgent.ExecutePreDeploymentWorkflow(args.ProjectName, device, existingDiscoveryDevice && SecondarySaveIsSelected).ConfigureAwait(false);
                // A failed pre-deployment check returns (false, false) before anything is queued
                // or written. The key tells the caller whether the save went ahead, and the value
                // tells it whether the secondary save finished.
                if (!groupAgent.HasPreDeploymentCheckPassed)
                {
                    Log.Info($"Deployment cancelled by user for device {d.PartName}");
                    return new KeyValuePair<bool, bool>(false, false);
                }
            }

            device.SerialiseAllAttributes(out _, out var dbattributes, out _, out _);
            allpp = groupAgent != null ? groupAgent.GetValidAttributesForSaving(dbattributes) : dbattributes;

            // No deploy job is queued when the filtered attribute set is null or empty. The method
            // still continues to the secondary save.
            if (allpp != null && allpp.Any())
            {
                var job = deploymentQueueService.CreateDeployCBusJob(args.ProjectName, network, address, d.UnitType, d.FirmwareVersion, d.TagName, allpp, existingDiscoveryDevice);
                await deploymentQueueService.AddJobAsync(job).ConfigureAwait(false);
            }

            if (SecondarySaveIsSelected)
            {
                // At unit address 255 extraction is refused with a dialog. The deployment job
                // above has already been queued, so the result is (true, false) rather than
                // (false, false).
                if (d.UnitAddress == 255)
                {
                    await dialogService.ShowCustomDialogAsync(Language.Networks.ExtractDevice, Language.Networks.CannotExtractDevice, string.Format(Language.Networks.ExtractFailedInfoAtInvalidAddress, d.PartName), [DialogButton.Ok], DialogButton.Ok, DialogType.Information).ConfigureAwait(false);
                    return new KeyValuePair<bool, bool>(true, false);
                }

                var oid = string.Empty;

                if (existingDiscoveryDevice)
                {
                    try
                    {
                        oid = await deviceservice.GetDeviceOidAsync(network, address).ConfigureAwait(false);
                    }
                    catch (Core.MultipleResponseRecievedException ex)
                    {
                        // When several units answer at one address, the save stops after
                        // deployment. No database writes, custom attributes or extract job follow.
                        await dialogService.ShowErrorDialogAsync(Language.PropertyEditor.MultipleResponseRecievedForSameAddressCaption, Language.PropertyEditor.MultipleResponseRecievedForSameAddressErrorMessage).ConfigureAwait(false);
                        return new KeyValuePair<bool, bool>(true, false);
                    }
                }
                else
                {
                    // The unit is added and its name migrated before the OID lookup, so the lookup
                    // runs against the newly registered unit.
                    await deviceservice.AddDevice(network, d.UnitType, d.FirmwareVersion, d.CatalogueNumber, d.SerialNumber, d.UnitAddress, true, d.PartName, d.TagName).ConfigureAwait(false);
                    await deviceservice.MigrateDeviceNameForExistingDevice(d.CatalogueNumber, network, d.UnitAddress).ConfigureAwait(false);
                    try
                    {
                        oid = await deviceservice.GetDeviceOidAsync(device.NetworkAddress, d.UnitAddress).ConfigureAwait(false);
                    }
                    catch (Core.MultipleResponseRecievedException ex)
                    {
                        await dialogService.ShowErrorDialogAsync(Language.PropertyEditor.MultipleResponseRecievedForSameAddressCaption, Language.PropertyEditor.MultipleResponseRecievedForSameAddressErrorMessage).ConfigureAwait(false);
                        return new KeyValuePair<bool, bool>(true, false);
                    }
                }

                // Only modified attributes are written to the database, while the deployment job
                // above carries every attribute that passed the group agent's filter.
                device.SerialiseModifiedAttributes(out var dbchangedattributes, out var ppchangedattributes, out _, out _);
                dbchangedattributes ??= new Dictionary<AttribueDetail, IDictionary<string, string>>();

                // The Core entry must exist and be non-null before it is passed on and reassigned
                // below. It is created here even when no Core attribute changed.
                if (!dbchangedattributes.ContainsKey(AttribueDetail.BaseDbAttribute))
                {
                    dbchangedattributes.Add(AttribueDetail.BaseDbAttribute, new Dictionary<string, string>());
                }

                if (dbchangedattributes[AttribueDetail.BaseDbAttribute] is null)
                {
                    dbchangedattributes[AttribueDetail.BaseDbAttribute] = new Dictionary<string, string>();
                }

                var baseDbAttributes = dbchangedattributes[AttribueDetail.BaseDbAttribute];

                // When both "UnitName" and PartName changed, "UnitName" wins and PartName is
                // ignored.
                if (ppchangedattributes.ContainsKey("UnitName"))
                {
                    baseDbAttributes = await UpdateDbAttributeForPartNameifRequired(baseDbAttributes, args.ProjectName, network, address, ppchangedattributes["UnitName"]).ConfigureAwait(false);
                }
                else if (ppchangedattributes.ContainsKey(nameof(CBusDevice.PartName)))
                {
                    baseDbAttributes = await UpdateDbAttributeForPartNameifRequired(baseDbAttributes, args.ProjectName, network, address, ppchangedattributes[nameof(CBusDevice.PartName)]).ConfigureAwait(false);
                }

                dbchangedattributes[AttribueDetail.BaseDbAttribute] = baseDbAttributes;

                if (dbchangedattributes.Any())
                {
                    // For example, project "P", network 254 and unit 12 give
                    // "//P/Project/Network[Address=254]/Unit[Address=12]/<key>". The attribute
                    // group is not part of the path, so a key that appears in two groups is sent
                    // twice to the same path.
                    var dburl = $"//{args.ProjectName}/Project/Network[Address={network}]/Unit[Address={address}]";
                    foreach (var kvp in dbchangedattributes)
                    {
                        foreach (var item in kvp.Value)
                        {
                            await CGate.SendDBSetCommandAsync($"{dburl}/{item.Key}", item.Value).ConfigureAwait(false);
                        }
                    }
                }

                // Custom attributes are addressed by OID, so they are skipped when no OID came
                // back. The extract job is still queued in that case.
                if (!string.IsNullOrEmpty(oid))
                {
                    if (allcustom != null && allcustom.Any())
                    {
                        await TryUpdateCustomAttributes(allcustom, $"//{args.ProjectName}/!{oid}").ConfigureAwait(false);
                    }
                }
                var job = deploymentQueueService.CreateExtractCBusJob(args.ProjectName, network, address, d.PartName);
                // The subscription is attached before the job is queued, so the handler observes
                // the job's state from the start. WhenAnyValue also emits the current state at
                // once.
                job.WhenAnyValue(x => x.State).Subscribe(_ => RaisePropertyEditorSaved(device));
                await deploymentQueueService.AddJobAsync(job).ConfigureAwait(false);
                return new KeyValuePair<bool, bool>(true, true);
            }
            // Without the secondary save the result is (true, true), even when no deploy job was
            // queued.
            return new KeyValuePair<bool, bool>(true, true);
        }

        // Called nowhere; from another version (needs MenuAction, HardwareType, CBusDevice.MenuActions and
        // DebugAllowControlOptions, which no part holds).
#if OTHER_VERSION
        /// <summary>
        /// Ensure the task is run on the UI thread.
        /// </summary>
        public async Task BuildSingleMenuActions(CBusDevice cbusDevice, int networkAddress, int unitAddress, bool existOnNetwork)
        {
            // The whole rebuild runs on the dispatcher scheduler, and awaiting the observable
            // waits until that body has run.
            var awaiter = Observable.Start(async () =>
            {
                // The list is rebuilt from scratch on every call, so repeated calls do not
                // accumulate entries.
                cbusDevice.MenuActions.Clear();

                // A unit already on the network gets only Identify plus registry extras.
                // Type-specific actions and Control apply only to units not on the network.
                if (existOnNetwork)
                    cbusDevice.MenuActions.Add(MenuAction.Identify);
                else
                {
                    switch (cbusDevice.UnitType)
                    {
                        // These types have no type-specific actions. They are listed explicitly so
                        // they do not fall through to default.
                        case HardwareType.INVALID_HARDWARETYPE:
                            break;

                        case HardwareType.C_LV6713:
                        case HardwareType.C_LV6716:
                        case HardwareType.C_LV6790:
                        case HardwareType.C_LV7214:
                            cbusDevice.MenuActions.Add(MenuAction.Switch);
                            cbusDevice.MenuActions.Add(MenuAction.Group);
                            cbusDevice.MenuActions.Add(MenuAction.RampOnOff);
                            break;

                        case HardwareType.C_LV7211:
                        case HardwareType.C_LV6318T:
                        case HardwareType.Unidim_1_10V:
                        case HardwareType.XSceneDim_LV:
                        case HardwareType.C_LV6300:
                            cbusDevice.MenuActions.Add(MenuAction.Switch);
                            cbusDevice.MenuActions.Add(MenuAction.Group);
                            cbusDevice.MenuActions.Add(MenuAction.Dim);
                            cbusDevice.MenuActions.Add(MenuAction.RampOnOff);
                            cbusDevice.MenuActions.Add(MenuAction.RampDim);
                            break;

                        case HardwareType.C_MWD1500T:
                            cbusDevice.MenuActions.Add(MenuAction.Switch);
                            cbusDevice.MenuActions.Add(MenuAction.Group);
                            cbusDevice.MenuActions.Add(MenuAction.Dim);
                            cbusDevice.MenuActions.Add(MenuAction.RampOnOff);
                            cbusDevice.MenuActions.Add(MenuAction.RampDim);
                            cbusDevice.MenuActions.Add(MenuAction.EnableTimers);
                            break;

                        case HardwareType.C_LV6500RIRS:
                            cbusDevice.MenuActions.Add(MenuAction.Switch);
                            cbusDevice.MenuActions.Add(MenuAction.Group);
                            cbusDevice.MenuActions.Add(MenuAction.Dim);
                            cbusDevice.MenuActions.Add(MenuAction.RampOnOff);
                            cbusDevice.MenuActions.Add(MenuAction.Stop);
                            cbusDevice.MenuActions.Add(MenuAction.RampDim);
                            cbusDevice.MenuActions.Add(MenuAction.LongPressStart);
                            cbusDevice.MenuActions.Add(MenuAction.LongPressMedium);
                            cbusDevice.MenuActions.Add(MenuAction.EnableTimers);
                            break;

                        case HardwareType.C_LV7012:
                        case HardwareType.XSceneDim_Green:
                        case HardwareType.XSceneDim_Prema:
                        case HardwareType.XSceneDim_PremaRotary:
                        case HardwareType.C_LV5515T:
                            cbusDevice.MenuActions.Add(MenuAction.Switch);
                            cbusDevice.MenuActions.Add(MenuAction.Group);
                            cbusDevice.MenuActions.Add(MenuAction.Dim);
                            cbusDevice.MenuActions.Add(MenuAction.RampOnOff);
                            cbusDevice.MenuActions.Add(MenuAction.Stop);
                            cbusDevice.MenuActions.Add(MenuAction.RampDim);
                            cbusDevice.MenuActions.Add(MenuAction.LongPressStart);
                            cbusDevice.MenuActions.Add(MenuAction.LongPressMedium);
                            break;

                        case HardwareType.C_L5508D:
                        case HardwareType.C_L5510IRC:
                        case HardwareType.C_L5704RC:
                        case HardwareType.C_DLA1:
                        case HardwareType.Turnkey4:
                        case HardwareType.Turnkey8:
                        case HardwareType.XSVGA_Blue:
                        case HardwareType.XSVGA_Green:
                        case HardwareType.XSVGA_Prema:
                        case HardwareType.XSVGA_PremaRotary:
                        case HardwareType.TOUCHSCREEN:
                        case HardwareType.C_TKSAU2IR:
                            break;

                        case HardwareType.Xenta201:
                        case HardwareType.Xenta201WF:
                            cbusDevice.MenuActions.Add(MenuAction.Switch);
                            cbusDevice.MenuActions.Add(MenuAction.Group);
                            cbusDevice.MenuActions.Add(MenuAction.Dim);
                            cbusDevice.MenuActions.Add(MenuAction.RampOnOff);
                            cbusDevice.MenuActions.Add(MenuAction.RampDim);
                            cbusDevice.MenuActions.Add(MenuAction.Trigger);
                            cbusDevice.MenuActions.Add(MenuAction.TriggerPaired);
                            break;

                        case HardwareType.DINFANCONT:
                        case HardwareType.DINAIRCON:
                        case HardwareType.DINAIRCONNOPIR:
                        case HardwareType.DINAIRCONNOTEMP:
                        case HardwareType.C_DINAMO:
                            break;

                        default:
                            break;
                    }
                }

                if (DebugAllowControlOptions() && !existOnNetwork)
                {
                    cbusDevice.MenuActions.Add(MenuAction.Control);
                }

                // Extras are looked up by the device's runtime type and appended without a
                // duplicate check.
                if (DeviceRegistry.MenuActions.TryGetValue(cbusDevice.GetType(), out var addItems))
                {
                    foreach (var i in addItems)
                        cbusDevice.MenuActions.Add(i);
                }

                // The final order comes from this sort, not from the insertion order above.
                cbusDevice.MenuActions.Sort();
            }, schedulerService.Dispatcher);
            await awaiter;
        }
#endif
    }
}
