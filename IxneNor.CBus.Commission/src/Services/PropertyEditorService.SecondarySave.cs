using System.Linq.Expressions;
using IxneNor.CBus.Models;
using IxneNor.CBus.Core;
using IxneNor.CBus.Core.Classes;
using IxneNor.CBus.Services;
using IxneNor.CBus.PropertyEditor;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Reactive.Concurrency;
using ActiproSoftware.Windows.Controls.Grids;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using IxneNor.CBus.Services.Interfaces;
using IxneNor.CBus.Services.Interfaces.Queue;

namespace IxneNor.CBus.Commission.Services
{
    public partial class PropertyEditorService : BaseDataService, IPropertyEditorService
    {
        /// <summary>
        /// Copies a project DALI device to its live line and then saves the line to memory. It
        /// needs non-negative addresses, a DeviceIndex and a ChannelIndex, and a live DALI line for
        /// the given network, device and line number.
        /// </summary>
        private async Task SaveDaliChannelProjectObjectAsync_CopyAndDeployProjectDaliDevice(string projectname, int networkaddress, int deviceaddress, DaliDevice daliDevice)
        {
            //requires a valid live device also
            //- live DALI channel device

            Log.Trace($"Entered ({nameof(SaveDaliChannelProjectObjectAsync_CopyAndDeployProjectDaliDevice)})");

            try
            {
                if (networkaddress < 0) { throw new ArgumentException($"{nameof(networkaddress)} is invalid {networkaddress}"); }
                if (deviceaddress < 0) { throw new ArgumentException($"{nameof(deviceaddress)} is invalid {deviceaddress}"); }

                var shortAddress = daliDevice.ShortAddress;
                if (shortAddress < 0) { throw new ArgumentException($"{nameof(shortAddress)} is invalid {shortAddress}"); }

                // A null index becomes -1, so the negative check below also rejects a missing
                // index.
                var deviceIndex = daliDevice.DeviceIndex ?? -1;
                if (deviceIndex < 0) { throw new ArgumentException($"{nameof(deviceIndex)} is invalid {deviceIndex}"); }

                var channelIndex = daliDevice.ChannelIndex ?? -1;
                if (channelIndex < 0) { throw new ArgumentException($"{nameof(channelIndex)} is invalid {channelIndex}"); }

                var linenumber = daliDevice.LineNumber;
                var daliNetwork = liveNetworkService.LookupLiveDaliNetwork(networkaddress, deviceaddress, linenumber);
                if (daliNetwork == null) { throw new ArgumentException($"{nameof(linenumber)} is invalid {networkaddress}/p/{deviceaddress} {linenumber}"); }

                // If the line has no name, a label built from the line number is used instead.
                var linename = daliNetwork.Name ?? $"Line {DaliConstants.ToLineChar(linenumber)}";
                var liveDeviceList = daliNetwork.LiveDaliDevices.Items.ToList();
                // When this check fails the method only logs and returns, so nothing is queued and
                // the caller sees no error. The checks below throw instead.
                var isMatch = MatchesAnyLiveDaliDevice(liveDeviceList);
                if (!isMatch)
                {
                    Log.Warn($"{nameof(SaveDaliChannelProjectObjectAsync_CopyAndDeployProjectDaliDevice)} network device ({shortAddress}) failed isMatch rule");
                    return;
                }

                // If several live devices share the short address, only the first is checked.
                var liveDaliDevice = daliNetwork.LiveDaliDevices.Items.FirstOrDefault(x => x.ShortAddress == shortAddress);
                if (liveDaliDevice is null)
                {
                    Log.Error($"{nameof(SaveDaliChannelProjectObjectAsync_CopyAndDeployProjectDaliDevice)} network device ({shortAddress}) does not have live device");

                    throw new NotSupportedException(string.Format(Language.Networks.Error_Dali_UnableToDeploy_NotFoundOnLine, shortAddress));
                }

                // The checks run in this order: reconciled, missing, conflicting. The first one
                // that fails throws with the short address in the message.
                if (!liveDaliDevice.IsReconciled)
                {
                    Log.Error($"{nameof(SaveDaliChannelProjectObjectAsync_CopyAndDeployProjectDaliDevice)} network device ({shortAddress}) not reconciled");

                    throw new NotSupportedException(string.Format(Language.Networks.Error_Dali_UnableToDeploy_UnreconciledProjectDevice, shortAddress));
                }

                if (liveDaliDevice.IsMissing)
                {
                    Log.Error($"{nameof(SaveDaliChannelProjectObjectAsync_CopyAndDeployProjectDaliDevice)} network device ({shortAddress}) is missing");

                    throw new NotSupportedException(string.Format(Language.Networks.Error_Dali_UnableToDeploy_MissingProjectDevice, shortAddress));
                }

                if (liveDaliDevice.IsConflicting)
                {
                    Log.Error($"{nameof(SaveDaliChannelProjectObjectAsync_CopyAndDeployProjectDaliDevice)} network device ({shortAddress}) is conflicting");

                    throw new NotSupportedException(string.Format(Language.Networks.Error_Dali_UnableToDeploy_DuplicateProjectDevice, shortAddress));
                }

                // This one tuple ties the project device and channel indexes to the live short
                // address being deployed.
                var updates = new[] { (deviceIndex, channelIndex, shortAddress) };

                // Create copy and deploy job
                var job = deploymentQueueService.CreateDeployDaliDevicesJob(projectname, networkaddress, deviceaddress, linenumber, new[] { shortAddress }, linename, true, updates);

                // Subscribe to job state
                job.WhenAnyValue(x => x.State).Subscribe(s =>
                {
                    // The subscription is made before the job is added so no state change is
                    // missed. Because it fires on both InProgress and Complete, the saved event
                    // can be raised twice for one job.
                    if (s == NetworkJobState.Running || s == NetworkJobState.Completed)
                    {
                        RaisePropertyEditorSaved(daliDevice);
                    }
                });

                await deploymentQueueService.AddJobAsync(job);

                // Create save to NVM job
                Log.Trace($"{nameof(SaveDaliChannelProjectObjectAsync_CopyAndDeployProjectDaliDevice)} Create CreateSaveToNvmDaliJob");
                // This job is queued as soon as the deploy job is added, not after the deploy
                // finishes. It is therefore queued whatever the deploy's outcome.
                var daliSaveToNvmJob = deploymentQueueService.CreateSaveToNvmDaliJob(projectname, networkaddress, deviceaddress, linenumber, linename);
                await deploymentQueueService.AddJobAsync(daliSaveToNvmJob);

            }
            finally
            {
                Log.Trace($"Exited ({nameof(SaveDaliChannelProjectObjectAsync_CopyAndDeployProjectDaliDevice)})");
            }
        }

        // Another version of ReadDaliGatewayNetworkAttributesAsync (through a data-modifier builder that exists in no part); the one built is in PropertyEditorService.DaliGatewayNetworkReads.cs.
#if OTHER_VERSION
        private async Task<Dictionary<int, IDictionary<string, string>>> ReadDaliGatewayNetworkAttributesAsync(string projectname, int networkaddress, int deviceaddress, string unittype)
        {
            // reads live properties from an existing live or project network
            // projectname, networkaddress and deviceaddress are not validated - the method is private

            Log.Debug("Entered ({FullName})", nameof(ReadDaliGatewayNetworkAttributesAsync));

            try
            {
                var modifieddali = await deviceservice.GetPropertyGridDataModifier()
                                                      .DALI(projectname, networkaddress, deviceaddress)
                                                      .SetUnitType(unittype)
                                                      .BuildAsync();
                return modifieddali;

            }
            finally
            {
                Log.Debug("Exited ({FullName})", nameof(ReadDaliGatewayNetworkAttributesAsync));
            }
        }
#endif

        // Another version of ReadDaliGatewayProjectAttributesAsync (through a data-modifier builder that exists in no part); the one built is in PropertyEditorService.DaliGatewayProjectReads.cs.
#if OTHER_VERSION
        private async Task<Dictionary<int, IDictionary<string, string>>> ReadDaliGatewayProjectAttributesAsync(string projectname, int networkaddress, int deviceaddress, string unittype)
        {
            // reads project properties from an existing live or project network
            // projectname, networkaddress and deviceaddress are not validated - the method is private

            Log.Debug("Entered ({FullName})", nameof(ReadDaliGatewayProjectAttributesAsync));

            try
            {
                var modifieddali = await deviceservice.GetPropertyGridDataModifier()
                                                      .DALI(projectname, networkaddress, deviceaddress)
                                                      .ProjectOnly()
                                                      .SetUnitType(unittype)
                                                      .BuildAsync();
                return modifieddali;

            }
            finally
            {
                Log.Debug("Exited ({FullName})", nameof(ReadDaliGatewayProjectAttributesAsync));
            }
        }
#endif

        // Another version of WriteDaliGatewayNetworkAttributesAsync (through job builders that exist in no part); the one built is in PropertyEditorService.DaliGatewayNetworkWrites.cs.
#if OTHER_VERSION
        private async Task WriteDaliGatewayNetworkAttributesAsync(CBusDevice device, IDictionary<int, IDictionary<string, string>> modifieddali)
        {
            Log.Debug("Entered ({FullName})", nameof(WriteDaliGatewayNetworkAttributesAsync));

            try
            {
                var unittype = device.UnitType;

                Log.Trace("WriteDaliGatewayNetworkAttributesAsync.Create DeployDaliChannelsJob");
                var job = deploymentQueueService.CreateDeployDaliChannelsJob(device.ProjectName, device.NetworkAddress, DeviceAddress.Gateway, default);

                await job.SetProperties(modifieddali)
                        .SetRxTxPackets(unittype)
                        .AddJobAsync();

                // Waits two seconds after queuing the deploy job before the save-to-memory job is
                // queued.
                await Task.Delay(TimeSpan.FromSeconds(2));

                Log.Trace("WriteDaliGatewayNetworkAttributesAsync.Create SaveToNvmDaliJob");
                var saveToNvmjob = deploymentQueueService.CreateSaveToNvmDaliChannelsJob(device.ProjectName, device.NetworkAddress, 253);
                await deploymentQueueService.AddJobAsync(saveToNvmjob);


                // Only gateway unit types get a reset, and it is queued after the save-to-memory
                // job.
                if (deviceservice.IsGatewayDevice(unittype))
                {
                    Log.Trace("WriteDaliGatewayNetworkAttributesAsync.Create ResetDaliGatewayJob");
                    var resetJob = deploymentQueueService.CreateResetDaliGatewayJob(device.NetworkAddress, DeviceAddress.Gateway, default);
                    await deploymentQueueService.AddJobAsync(resetJob);
                }
            }
            finally
            {
                Log.Debug("Exited ({FullName})", nameof(WriteDaliGatewayNetworkAttributesAsync));
            }
        }
#endif

        // Another version of WriteDaliGatewayProjectAttributesAsync (through a data-modifier builder that exists in no part); the one built is in PropertyEditorService.DaliGatewayProjectWrites.cs.
#if OTHER_VERSION
        private async Task WriteDaliGatewayProjectAttributesAsync(CBusDevice device, PropertyEditorSaveArgs args, IDictionary<int, IDictionary<string, string>> modifieddali)
        {
            // updates project properties on an existing project and transfers them to the network

            Log.Debug("Entered ({FullName})", nameof(WriteDaliGatewayProjectAttributesAsync));

            try
            {
                if (device.UnitAddress < 0) { throw new ArgumentException(nameof(device.UnitAddress)); }

                // Only entry 0 of the map is written to the project, so a map without key 0 fails
                // here before anything is sent to the network.
                await deviceservice.GetDingerDataModifier().DALI(device.ProjectName, device.NetworkAddress, device.UnitAddress).SetDaliDevice(modifieddali[0]).BuildAsync();

                // The project is written first, so if the network write fails the project still
                // keeps the new values.
                if (args.Secondary)
                {
                    await WriteDaliGatewayNetworkAttributesAsync(device, modifieddali);
                }
            }
            finally
            {
                Log.Debug("Exited ({FullName})", nameof(WriteDaliGatewayProjectAttributesAsync));
            }
        }
#endif

        private async Task UpdateSecondarySaveAsync()
        {
            // The previous watch is disposed so that only the current selection drives
            // SecondarySaveIsEnabled.
            secondarysavedisposable?.Dispose();
            secondarysavedisposable = default;

            if (DataObjects.Items.Count() == 0)
            {
                SecondarySaveIsVisible = false;
                SecondarySaveText = string.Empty;
                SecondarySaveIsEnabled = false;
                SecondarySaveIsSelectedInitialValue = false;
            }
            else if (DataObjects.Items.All(x => x is CBusDevice { IsNetworkDevice: true }))
            {
                await UpdateSecondarySaveForNetworkCBusAsync();
            }
            else if (DataObjects.Items.All(x => x is CBusDevice { IsNetworkDevice: false }))
            {
                UpdateSecondarySaveForProjectCBus();
            }
            else if (DataObjects.Items.All(x => x is DaliDevice { IsNetworkDevice: true }))
            {
                await UpdateSecondarySaveForDaliChannelNetworkAsync();
            }
            else if (DataObjects.Items.All(x => x is DaliDevice { IsNetworkDevice: false }))
            {
                UpdateSecondarySaveForDaliChannelProject();
            }
            else
            {
                SecondarySaveIsVisible = false;
                SecondarySaveText = string.Empty;
                SecondarySaveIsEnabled = false;
                SecondarySaveIsSelectedInitialValue = false;
            }
        }

        private async Task UpdateSecondarySaveForNetworkCBusAsync()
        {
            SecondarySaveIsVisible = true;
            SecondarySaveText = Language.PropertyEditor.SecondarySaveToProject;
            SecondarySaveIsEnabled = false;

            // Items that are not a CBusDevice count as a null address here. A mismatch only logs a
            // warning, and the first device's address is used.
            var uniformaddress = DataObjects.Items.Select(device => (device as CBusDevice)?.NetworkAddress).Distinct().Count() == 1;
            if (!uniformaddress)
            {
                Log.Warn("Devices must have same network address. Using address of first device");
            }


            if ((DataObjects.Items.FirstOrDefault() as CBusDevice)?.NetworkAddress is int networkaddress)
            {
                var projectdevices = await deviceservice.GetDevicesAsync(networkaddress);

                // True if at least one selected device matches a project device on address, unit
                // type and major firmware version. It does not require every selected device to
                // match.
                SecondarySaveIsSelectedInitialValue = DataObjects.Items.All(x => x is CBusDevice) &&
                                                      projectdevices.Any(x => DataObjects.Items.Cast<CBusDevice>().Any(c => c.UnitAddress == x.Address && IsUnitTypeMatching(c.UnitType, x.UnitType) && DataHelper.MajorVersionComparison(c.FirmwareVersion, x.FirmwareVersion) == 0));
                var IsUnMatchedBridgeDevice = await IsUnMatachedBridgeDevice(networkaddress);
                SecondarySaveIsSelected = SecondarySaveIsSelectedInitialValue && !IsUnMatchedBridgeDevice;
                // Enabled when a selected device matches a project device, or when no project
                // device uses any selected address. An address held by a non-matching device
                // disables it, and so does an unmatched bridge.
                SecondarySaveIsEnabled = (SecondarySaveIsSelectedInitialValue || !projectdevices.Any(x => DataObjects.Items.Cast<CBusDevice>().Any(c => c.UnitAddress == x.Address))) && !IsUnMatchedBridgeDevice;
            }

        }

        private bool IsUnitTypeMatching(string liveDeviceUnitType, string projectDeviceUnitType)
        {
            // The map is only looked up with the live unit type as key and the project type as
            // value, never the other way. Both comparisons are case-sensitive.
            return liveDeviceUnitType.Equals(projectDeviceUnitType) || (CBusUtilities.DynamicDeviceMapDictionary.ContainsKey(liveDeviceUnitType) && CBusUtilities.DynamicDeviceMapDictionary[liveDeviceUnitType].Equals(projectDeviceUnitType));
        }

        private async Task<bool> IsUnMatachedBridgeDevice(int networkaddress)
        {
            var projectdevices = await deviceservice.GetDevicesAsync(networkaddress);
            var livenetwork = liveNetworkService.LookupLiveNetwork(networkaddress);

            // With no live network for this address, no device is treated as an unmatched bridge.
            if (livenetwork is not null)
            {
                // The Cast assumes every selected item is a CBusDevice, which the caller's branch
                // guarantees. Bridge types are found by a case-insensitive substring match.
                if (DataObjects.Items.Cast<CBusDevice>().Any(x => x.UnitType.Contains("BRIDGE1N", StringComparison.OrdinalIgnoreCase) || x.UnitType.Contains("BRIDGE1F", StringComparison.OrdinalIgnoreCase) || x.UnitType.Contains("BRIDGE2N", StringComparison.OrdinalIgnoreCase) || x.UnitType.Contains("BRIDGE2F", StringComparison.OrdinalIgnoreCase)))
                {
                    //if any of the devices is a bridge, compare it against the project devices
                    var livedevice = DataObjects.Items.Cast<CBusDevice>();
                    // Only the first selected device is compared, even when a different selected
                    // device is the bridge. Unit types must be exactly equal here, without the
                    // dynamic device map.
                    return !projectdevices.Any(x => x.Address == livedevice.FirstOrDefault().UnitAddress && x.UnitType == livedevice.FirstOrDefault().UnitType && DataHelper.MajorVersionComparison(x.FirmwareVersion, livedevice.FirstOrDefault().FirmwareVersion) == 0);
                }
                return false;
            }
            return false;
        }

        private void UpdateSecondarySaveForProjectCBus()
        {
            SecondarySaveIsVisible = true;
            SecondarySaveText = Language.PropertyEditor.SecondarySaveToNetwork;
            SecondarySaveIsEnabled = false;

            var uniformaddress = DataObjects.Items.Select(device => (device as CBusDevice)?.NetworkAddress).Distinct().Count() == 1;
            if (!uniformaddress)
            {
                Log.Warn("Devices must have same network address. Using address of first device");
            }

            if ((DataObjects.Items.FirstOrDefault() as CBusDevice)?.NetworkAddress is int networkaddress)
            {
                // Whenever the live network for this address, or any of its devices, changes, this
                // recomputes whether any live device partially matches the selection. Switch drops
                // the old network's stream when the network is replaced. A missing network gives
                // false.
                secondarysavedisposable = liveNetworkService.LiveNetworks.WatchValue(networkaddress)
                                                                         .Select(network => network is null ? Observable.Return(false) :
                                                                                                              network.LiveDevices.Connect().AutoRefresh().QueryWhenChanged().Select(liveDeviceList =>
                                                                                                              {
                                                                                                                  foreach (var livedevice in liveDeviceList)
                                                                                                                  {
                                                                                                                      // The cast holds because this method is only reached
                                                                                                                      // when every selected item is a CBusDevice.
                                                                                                                      if (DataObjects.Items.Any(cbusdevice => IsPartialMatch((CBusDevice)cbusdevice, livedevice)))
                                                                                                                      {
                                                                                                                          return true;
                                                                                                                      }
                                                                                                                  }
                                                                                                                  return false;
                                                                                                              })).Switch()
                                                                         .Subscribe(v => SecondarySaveIsEnabled = v);

                if (liveNetworkService.LookupLiveNetwork(networkaddress) is LiveNetwork network)
                {
                    // The initial selection comes from the current snapshot only.
                    // SecondarySaveIsEnabled keeps following the subscription above.
                    SecondarySaveIsSelectedInitialValue = AnyPartialMatches(network.LiveDevices.Items, DataObjects.Items.Cast<CBusDevice>());
                }
                else
                {
                    SecondarySaveIsSelectedInitialValue = false;
                }
                SecondarySaveIsSelected = SecondarySaveIsSelectedInitialValue;
            }
        }

        private bool IsPartialMatch(CBusDevice cbusdevice, LiveDevice livedevice)
        {
            // Minor firmware differences are ignored. Address, unit type (direct or mapped) and
            // major version must all agree.
            return cbusdevice.UnitAddress == livedevice.Address && IsUnitTypeMatching(livedevice.UnitType, cbusdevice.UnitType) && DataHelper.MajorVersionComparison(cbusdevice.FirmwareVersion, livedevice.FirmwareVersion) == 0;
        }

        private bool AnyPartialMatches(IEnumerable<LiveDevice> livedevices, IEnumerable<CBusDevice> cbusdevices)
        {
            return livedevices.Any(livedevice => cbusdevices.Any(cbusdevice => IsPartialMatch(cbusdevice, livedevice)));
        }
    }
}
